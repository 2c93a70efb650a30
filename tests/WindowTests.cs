/*
 * Checks the window set up through AppWindowUtility. At start it must be transparent, frameless,
 * always on top and click-through, with a logged opacity fade. Click-through is off only while the
 * pointer is over the character, and a press that moves more than five pixels is no tap.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TorteDor.AppWindowUtility;
using Xunit;

public class WindowTests
{
    [Fact]
    public void StartMakesTheWindowFloatAndFadesItIn()
    {
        using var scene = new Scene();
        Assert.Equal((true, false, true, true), (AppWindowUtility.Transparent, AppWindowUtility.FrameVisibility, AppWindowUtility.AlwaysOnTop, AppWindowUtility.ClickThrough));
        scene.Run("wait 0.5");
        // Collects every logged opacity in order: the first must be 0, the last after half a
        // second between 100 and 150, and none may fall.
        int[] opacity = Regex.Matches(scene.log, @"opacity: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.Equal(0, opacity[0]);
        Assert.InRange(opacity[^1], 100, 150);
        Assert.Equal(opacity.OrderBy(o => o), opacity);
        Assert.EndsWith("opacity: 255", scene.Next("wait 0.6").Trim());
    }

    [Fact]
    public void ClickThroughIsOffOnlyOverTheCharacter()
    {
        using var scene = new Scene();
        scene.Run("wait 1", "move 960 500");
        Assert.False(AppWindowUtility.ClickThrough);
        scene.Run("move 300 500");
        Assert.True(AppWindowUtility.ClickThrough);
    }

    [Fact]
    public void APressMovedMoreThanFivePixelsIsNoTap()
    {
        using var scene = new Scene();
        scene.Run("wait 3", "move 960 500");
        Assert.DoesNotContain("[audio]", scene.Next("down 0", "move 970 500", "up 0"));
        // A move of exactly five pixels still counts as a tap, so only larger moves cancel one.
        Assert.Contains("[audio]", scene.Next("wait 0.2", "down 0", "move 965 500", "up 0"));
    }
}
