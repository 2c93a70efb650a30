/*
 * Checks SaveManager by creating a Scene over given settings file contents. Settings must survive
 * a save and load, a missing, truncated or empty file must give defaults, and out-of-range scale
 * and volume must be clamped on load.
 */
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SavedSettingsAreReadBack()
    {
        using var scene = new Scene();
        AppSettings settings = SaveManager.instance.settings;
        settings.scale = 0.7f;
        settings.animationState = AnimationState.Sit;
        settings.shadowEnabled = false;
        SaveManager.instance.SaveSettings(settings);
        AppSettings read = SaveManager.instance.LoadSettings();
        // idleVoiceEnabled is never changed here, so its default of true must survive the round
        // trip.
        Assert.Equal((0.7f, AnimationState.Sit, false, true), (read.scale, read.animationState, read.shadowEnabled, read.idleVoiceEnabled));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{\"scale\": 0.9,")]
    [InlineData("")]
    public void MissingOrMalformedFileGivesDefaults(string file)
    {
        using var scene = new Scene(file);
        AppSettings settings = SaveManager.instance.settings;
        Assert.Equal((1f, 1f, AnimationState.Stand, true), (settings.scale, settings.volume, settings.animationState, settings.randomVideoEnabled));
    }

    [Theory]
    [InlineData("{\"scale\": 3, \"volume\": 1.5}", 1.2f, 1f)]
    [InlineData("{\"scale\": 0.1, \"volume\": -1}", 0.5f, 0f)]
    public void OutOfRangeScaleAndVolumeComeBackClamped(string file, float scale, float volume)
    {
        using var scene = new Scene(file);
        Assert.Equal((scale, volume), (SaveManager.instance.settings.scale, SaveManager.instance.settings.volume));
    }
}
