/*
 * Tests the startup download through the Scene harness. With the server up, the server's version
 * and three video ids land on DownloadManager.instance, and the opened menu shows the version.
 * NewVersion appears only after Application.version becomes 0.9.0 and the menu is reopened. With
 * the server down, two errors are logged and the videos are invalid, yet the menu still opens with
 * NewVersion shown.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class DownloadTests
{
    [Fact]
    public void StartFetchesTheVersionAndTheVideoList()
    {
        using var scene = new Scene();
        scene.Run("wait 0.1");
        Assert.Equal("1.0.0", DownloadManager.instance.serverVersion);
        Assert.Equal(new[] { "sm1001", "sm1002", "sm1003" }, DownloadManager.instance.randomVideos);
        Assert.True(DownloadManager.instance.isValidVideos);
        Assert.Contains("[text] VersionText: 1.0.0", scene.Next("move 960 500", "down 1", "up 1"));
        Assert.False(Scene.Find("NewVersion").activeSelf);
        Application.version = "0.9.0";
        scene.Run("down 1", "up 1", "down 1", "up 1");
        Assert.True(Scene.Find("NewVersion").activeSelf);
    }

    [Fact]
    public void WithTheServerDownTheStartLogsBothFailuresAndGoesOn()
    {
        using var scene = new Scene(serverUp: false);
        scene.Run("wait 3");
        Assert.Equal(2, Regex.Matches(scene.log, @"\[error\]").Count);
        Assert.False(DownloadManager.instance.isValidVideos);
        Assert.Contains("[instantiate] MainMenu", scene.Next("move 960 500", "down 1", "up 1"));
        Assert.True(Scene.Find("NewVersion").activeSelf);
    }
}
