/*
 * Drives the mascot scene through Scene with player commands and checks the random video slot only
 * by what the player logs. A middle click (button 2) over the character opens one slot, fetches
 * its thumbnail info and image, and has the character speak. A tap closes a slot, and a slot left
 * open plays its close animation. Slots open unprompted only while the setting is on, and failed
 * fetches destroy the slot without a voice line.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RandomVideoTests
{
    [Fact]
    public void MiddleClickShowsOneThumbnailAndTheCharacterSpeaksOfIt()
    {
        using var scene = new Scene();
        // Two middle-click presses over the character at 960,500; the single instantiate asserted
        // below shows the second press opens no further slot.
        string log = scene.Next("wait 3", "move 960 500", "down 2", "up 2", "down 2", "up 2", "wait 0.5");
        // Takes the video id from the thumbnail info request in the log; with no match,
        // Groups[1].Value is empty and the asserts that follow fail.
        string id = Regex.Match(log, @"GET /api/getthumbinfo/(\w+) 200").Groups[1].Value;
        Assert.Contains(id, DownloadManager.instance.randomVideos);
        Assert.Contains($"GET /thumb/{id}.png 200", log);
        Assert.Single(Regex.Matches(log, @"\[instantiate\] RandomVideo"));
        Assert.Contains("[animator] RandomVideo: Open", log);
        Assert.Contains("[audio] Character: video", log);
        Assert.Equal(160, Scene.Get<RawImage>("Thumbnail").texture.width);
        Assert.Contains("[open] https://www.nicovideo.jp/watch/" + id, scene.Next("click Video"));
        Assert.Contains("[destroy] RandomVideo", scene.Next("click RandomVideo/Close"));
    }

    [Fact]
    public void ATapClosesTheSlotAndOneLeftOpenPlaysItsCloseAnimation()
    {
        using var scene = new Scene();
        // Opens a slot and presses button 0 on it; the release in the next step is the tap that
        // destroys it.
        scene.Run("wait 3", "move 960 500", "down 2", "up 2", "wait 0.5", "down 0");
        Assert.Contains("[destroy] RandomVideo", scene.Next("up 0"));
        // A newly opened slot left alone must not play its close animation within these 3 plus
        // 29.5 seconds, yet must within one second more.
        Assert.DoesNotContain("RandomVideo: Close", scene.Next("wait 3", "down 2", "up 2", "wait 29.5"));
        Assert.Contains("[animator] RandomVideo: Close", scene.Next("wait 1"));
    }

    [Fact]
    public void SlotsOpenByThemselvesOnlyWhileTheSettingIsOn()
    {
        using var scene = new Scene();
        Assert.Contains("[instantiate] RandomVideo", scene.Next("wait 600"));
        // Button 1 presses bracket the MainMenu/RandomVideo toggle, which must be written to the
        // settings file read back through Scene.Saved.
        scene.Run("move 960 500", "down 1", "up 1", "toggle MainMenu/RandomVideo", "down 1", "up 1");
        Assert.False(Scene.Saved.randomVideoEnabled);
        Assert.DoesNotContain("[instantiate] RandomVideo", scene.Next("wait 600"));
    }

    [Fact]
    public void FailuresRemoveTheSlotWithoutAVoice()
    {
        // serverUp false points web requests at a port with nothing listening, so the first fetch
        // fails before any thumbnail info request.
        using (var scene = new Scene(serverUp: false))
        {
            string log = scene.Next("wait 3", "move 960 500", "down 2", "up 2", "wait 0.5");
            Assert.Contains("[destroy] RandomVideo", log);
            Assert.DoesNotContain("getthumbinfo", log);
            Assert.DoesNotContain("Character: video", log);
        }
        using (var scene = new Scene())
        {
            scene.Run("wait 3");
            // Replaces the id list by reflection with one id, so the error comes after a
            // getthumbinfo response of 200.
            typeof(DownloadManager).GetProperty("randomVideos").SetValue(DownloadManager.instance, new[] { "sm9999" });
            string log = scene.Next("move 960 500", "down 2", "up 2", "wait 0.5");
            Assert.Contains("GET /api/getthumbinfo/sm9999 200", log);
            Assert.Matches(@"\[error\].*\n.*\[destroy\] RandomVideo", log);
            Assert.DoesNotContain("[audio]", log);
            // Sends later requests in this scene to another unused port, and the slot must still
            // be destroyed without audio.
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", $"http://127.0.0.1:{Scene.FreePort()}");
            log = scene.Next("down 2", "up 2", "wait 0.5");
            Assert.Matches(@"\[error\].*\n.*\[destroy\] RandomVideo", log);
            Assert.DoesNotContain("[audio]", log);
        }
    }
}
