/*
 * Drives the mascot scene through the Scene harness with scripted steps ("wait s", "move x y",
 * "down n" and "up n" for a mouse button, and "click", "toggle", "slide", "press", "release" on
 * named controls). The tests then check the log text Next returns for its steps, live components,
 * or the AppSettings saved on close. A right click (button 1) at 960 500 opens MainMenu and a
 * second one closes it, while button 0 taps or drags the character. Some tests call
 * PlayerLoop.RunFrame directly to sample values on every frame, and the last starts two scene
 * processes that greet each other over a pipe.
 */
using System;
using System.Diagnostics;
using System.Linq;
using TMPro;
using TorteDor.AppWindowUtility;
using UnityEngine;
using Xunit;

public class MascotTests
{
    [Fact]
    public void ComesUpWithItsVoiceMotionAndSavedSettings()
    {
        // These settings start the character sitting, hence Sit_Startup, and scale 0.8, volume 0.5
        // and shadow off must already hold 0.1 s in.
        using var scene = new Scene("{\"animationState\": 1, \"scale\": 0.8, \"volume\": 0.5, \"shadowEnabled\": false}");
        string log = scene.Next("wait 0.1");
        Assert.Matches(@"\[audio\] Character: startup_\d", log);
        Assert.Contains("[animator] Character: Sit_Startup", log);
        Assert.Equal((0.8f, 0.5f, false), (scene.character.transform.localScale.x, scene.character.GetComponent<AudioSource>().volume, Scene.Find("ShadowPlane").activeSelf));
        Assert.EndsWith("[animator] Character: Sit", scene.Next("wait 2").Trim());
    }

    [Fact]
    public void RightClickOpensAndClosesTheMenuAndLosingFocusClosesIt()
    {
        using var scene = new Scene();
        Assert.Contains("[instantiate] MainMenu", scene.Next("wait 3", "move 960 500", "down 1", "up 1"));
        Assert.Contains("[destroy] MainMenu", scene.Next("down 1", "up 1"));
        // With the pointer over the open menu at 1200 400, click-through must be off; losing focus
        // then closes the menu and turns click-through back on.
        scene.Run("down 1", "up 1", "move 1200 400");
        Assert.False(AppWindowUtility.ClickThrough);
        Assert.Contains("[destroy] MainMenu", scene.Next("focus off"));
        Assert.True(AppWindowUtility.ClickThrough);
    }

    [Fact]
    public void ATapPlaysAVoiceAndAReactionAndAgainOnceTheReactionEnded()
    {
        using var scene = new Scene();
        string log = scene.Next("wait 3", "move 960 500", "down 0", "up 0");
        Assert.Contains("[audio] Character:", log);
        Assert.Matches(@"\[animator\] Character: Stand_Reaction\d", log);
        // A tap while the first reaction still plays must log nothing at all; two seconds later
        // that reaction has ended and a tap reacts again.
        Assert.Empty(scene.Next("down 0", "up 0"));
        Assert.Matches(@"\[animator\] Character: Stand_Reaction\d", scene.Next("wait 2", "down 0", "up 0"));
    }

    [Fact]
    public void MenuControlsChangeTheCharacterAndAreSavedOnClose()
    {
        using var scene = new Scene();
        // All controls run in one Next; StateChange turns the standing character to sitting, so
        // the Sit motion is followed by the Sitting text.
        string log = scene.Next("wait 3", "move 960 500", "down 1", "up 1", "move 1200 400", "slide Scale 1.1", "slide Volume 0.3",
            "toggle IdleVoice", "toggle SignalVoice", "toggle MouseFollow", "toggle MainMenu/RandomVideo", "toggle Shadow", "toggle MoveAnimation",
            "click StateChange", "click HomePage", "click Twitter", "click Credit");
        Assert.Equal((1.1f, 0.3f, false), (scene.character.transform.localScale.x, scene.character.GetComponent<AudioSource>().volume, Scene.Find("ShadowPlane").activeSelf));
        Assert.Contains("[animator] Character: Sit\n[text] StateText: Sitting", log);
        Assert.Contains("[open] https://homepage.example/public/\n[open] https://x.com/sample_creator\n[instantiate] Credit", log);
        Assert.Contains("[destroy] Credit", scene.Next("click Credit/Close"));
        scene.Run("click MainMenu/Close");
        AppSettings saved = Scene.Saved;
        Assert.Equal((1.1f, 0.3f, AnimationState.Sit), (saved.scale, saved.volume, saved.animationState));
        // Each of the six toggles was flipped once, and closing the menu must have saved every one
        // of them as false.
        Assert.DoesNotContain(true, new[] { saved.idleVoiceEnabled, saved.signalVoiceEnabled, saved.mouseFollowEnabled, saved.randomVideoEnabled, saved.shadowEnabled, saved.moveAnimationEnabled });
    }

    [Fact]
    public void TheTimerCountsUpWhileHeldAndRunsDownToItsVoice()
    {
        using var scene = new Scene();
        string log = scene.Next("wait 3", "move 960 500", "down 1", "up 1", "click Timer");
        Assert.Contains("[instantiate] TimerWindow", log);
        Assert.Contains("[destroy] MainMenu", log);
        var text = Scene.Get<TextMeshProUGUI>("TimerText");
        // Holding Plus keeps raising the time: 09:00 after half a second, then 10:00 at release
        // after another half second with the pointer at 100 900.
        scene.Run("press Plus", "wait 0.5");
        Assert.Equal("09:00", text.text);
        scene.Run("move 100 900", "wait 0.5", "release Plus");
        Assert.Equal("10:00", text.text);
        // Twelve Minus clicks bring 10:00 down to 01:00, and Start must log 00:59 right after it.
        log = scene.Next(Enumerable.Repeat("click Minus", 12).Append("click Start").ToArray());
        Assert.Contains("[text] TimerText: 01:00\n[text] TimerText: 00:59", log);
        // 62.5 s is more than the minute left on the timer, so both 00:00 and the timer voice must
        // appear within this wait.
        log = scene.Next("wait 62.5");
        Assert.Contains("[text] TimerText: 00:00", log);
        Assert.Contains("[audio] Character: timer", log);
    }

    [Fact]
    public void ShutdownPlaysItsMotionAndVoiceThenQuits()
    {
        using var scene = new Scene();
        // There is no quit by 4.5 s after Shutdown but there is one by 5.1 s, which places the
        // quit between the two.
        string log = scene.Next("wait 3", "move 960 500", "down 1", "up 1", "click Shutdown", "wait 4.5");
        Assert.Contains("[destroy] MainMenu\n[animator] Character: Stand_Shutdown\n[audio] Character: shutdown", log);
        Assert.False(Application.quitRequested);
        Assert.Contains("[quit]", scene.Next("wait 0.6"));
    }

    [Fact]
    public void LeftDragPlaysTheDragMotionUnlessSittingTheMenuIsOpenOrMoveAnimationIsOff()
    {
        using var scene = new Scene();
        Assert.Contains("[animator] Character: Drag", scene.Next("wait 3", "move 960 500", "down 0", "move 990 520"));
        Assert.EndsWith("[animator] Character: Stand", scene.Next("up 0").Trim());
        // Three drags follow that must not log Drag: one with the menu open, one with the
        // character sitting, and one standing again with MoveAnimation off.
        scene.Run("wait 1", "down 1", "up 1", "move 1200 400");
        Assert.DoesNotContain("Drag", scene.Next("down 0", "move 960 500", "up 0"));
        scene.Run("move 1200 400", "click StateChange", "move 960 500", "down 1", "up 1", "wait 1");
        Assert.DoesNotContain("Drag", scene.Next("down 0", "move 990 520", "up 0"));
        scene.Run("down 1", "up 1", "move 1200 400", "click StateChange", "toggle MoveAnimation", "move 960 500", "down 1", "up 1", "wait 1");
        Assert.DoesNotContain("Drag", scene.Next("down 0", "move 990 520", "up 0"));
    }

    [Fact]
    public void TheFaceBlinksChangesExpressionAndTalksWhileAVoicePlays()
    {
        using var scene = new Scene();
        var mesh = scene.character.GetComponent<SkinnedMeshRenderer>();
        scene.Run("wait 0.5");
        Assert.True(mesh.GetBlendShapeWeight(0) > 50);
        scene.Run("wait 2");
        Assert.Equal(0, mesh.GetBlendShapeWeight(0));
        float blink = 0, expression = 0;
        // 60 × 55 frames of 1/60 s cover 55 s, in which blend shape 1 and the larger of shapes 2
        // and 3 must each reach 100 at some frame.
        for (int frame = 0; frame < 60 * 55; frame++)
        {
            PlayerLoop.RunFrame(1f / 60);
            blink = Math.Max(blink, mesh.GetBlendShapeWeight(1));
            expression = Math.Max(expression, Math.Max(mesh.GetBlendShapeWeight(2), mesh.GetBlendShapeWeight(3)));
        }
        Assert.Equal((100f, 100f), (blink, expression));
    }

    [Fact]
    public void TheHeadFollowsTheMouseLooksAheadWithoutAndGlancesAbout()
    {
        using var scene = new Scene();
        Transform neck = Scene.Find("Neck").transform;
        scene.Run("wait 3", "move 1800 1000", "wait 1");
        Assert.True(neck.forward.x > 0.2f && neck.forward.y > 0.1f);
        scene.Run("move 100 1000", "wait 1");
        Assert.True(neck.forward.x < -0.2f);
        // With MouseFollow off, the neck must face within 1° of straight ahead, yet over 60 × 125
        // = 7,500 frames (125 s) it must turn more than 5° at some frame.
        scene.Run("move 960 500", "down 1", "up 1", "toggle MouseFollow", "down 1", "up 1", "move 100 1000", "wait 1");
        Assert.True(Vector3.Angle(neck.forward, Vector3.forward) < 1);
        float glance = 0;
        for (int frame = 0; frame < 60 * 125; frame++)
        {
            PlayerLoop.RunFrame(1f / 60);
            glance = Math.Max(glance, Vector3.Angle(neck.forward, Vector3.forward));
        }
        Assert.True(glance > 5);
    }

    [Fact]
    public void IdleVoicesAndMotionsComeAtTheirIntervalsAndNoVoiceWhileOff()
    {
        using var scene = new Scene();
        string log = scene.Next("wait 3", "wait 121");
        Assert.Contains("[audio] Character:", log);
        Assert.Matches(@"\[animator\] Character: Stand_Idle\d", log);
        // With IdleVoice and RandomVideo both off, the 250 s that follow a further 121 s must log
        // no audio.
        scene.Run("move 960 500", "down 1", "up 1", "toggle IdleVoice", "toggle MainMenu/RandomVideo", "down 1", "up 1", "move 300 500", "wait 121");
        Assert.DoesNotContain("[audio]", scene.Next("wait 250"));
    }

    [Fact]
    public void TheHourChimePlaysTheNewHoursClip()
    {
        // The hour is set before the scene is built; the change to 11 must bring chime_11 within
        // 10.1 s, and with SignalVoice off the change to 12 brings no chime in 20 s.
        Scene.SetLocalHour(10);
        using var scene = new Scene();
        scene.Run("wait 3");
        Scene.SetLocalHour(11);
        Assert.Contains("[audio] Character: chime_11", scene.Next("wait 10.1"));
        scene.Run("move 960 500", "down 1", "up 1", "toggle SignalVoice", "down 1", "up 1");
        Scene.SetLocalHour(12);
        Assert.DoesNotContain("chime", scene.Next("wait 20"));
    }

    [Fact]
    public void TheShadowProjectorFeedsItsCameraAndMaterial()
    {
        using var scene = new Scene();
        scene.Run("wait 0.1");
        var projector = Scene.Get<ShadowProjector>("ShadowPlane");
        Assert.Equal(2048, projector.shadowRT.width);
        Assert.Same(projector.shadowRT, projector.shadowCamera.targetTexture);
        Assert.Equal((true, CameraClearFlags.SolidColor, 1 << 6), (projector.shadowCamera.orthographic, projector.shadowCamera.clearFlags, projector.shadowCamera.cullingMask));
        Assert.Same(projector.shadowRT, projector.shadowMaterial.properties["_MainTex"]);
        Assert.Equal(0.6f, projector.shadowMaterial.properties["_Strength"]);
        Assert.Equal(projector.shadowColor, projector.shadowMaterial.properties["_ShadowColor"]);
    }

    [Fact]
    public void ThePipeScenesGreetEachOther()
    {
        Process Start(string scene) => Process.Start(new ProcessStartInfo("dotnet", $"\"{typeof(Player).Assembly.Location}\" {scene}") { RedirectStandardOutput = true, RedirectStandardInput = true });
        using Process server = Start("pipe-server"), client = Start("pipe-client");
        // ReadToEnd returns only once a process has closed its output, so each read covers that
        // process's whole run.
        server.StandardInput.Close();
        client.StandardInput.Close();
        Assert.Contains("[log] Client says: Hello from Unity Client!", server.StandardOutput.ReadToEnd());
        string response = client.StandardOutput.ReadToEnd();
        Assert.Contains("[log] Server response: Hello from Unity Server!", response);
        Assert.DoesNotContain("[error]", response);
    }
}
