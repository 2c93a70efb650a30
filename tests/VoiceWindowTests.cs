/*
 * Checks when hour-window and date-window voices can play on a tap. The character's voice arrays
 * are set through Player.Set, and the local hour is faked through the time zone. Every other voice
 * array is emptied first, so the probe clip is the only candidate. Plays sets the hour, installs
 * the entries, taps with button 0 and looks for the probe in the log.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class VoiceWindowTests
{
    static readonly AudioClip probe = AudioClip.Create("probe", 8000, 1, 8000, false);

    /// <summary>
    /// With no end, EndMonth and EndDay stay 0, and the asserts expect a window of the start day
    /// alone.
    /// </summary>
    static Character.VoiceDate[] Dates(DateTime start, DateTime? end = null) => new[] { new Character.VoiceDate { clip = probe, StartMonth = start.Month, StartDay = start.Day, EndMonth = end?.Month ?? 0, EndDay = end?.Day ?? 0 } };

    static bool Plays(Scene scene, int hour, string field, Array entries)
    {
        Scene.SetLocalHour(hour);
        Player.Set(scene.character, (field, entries));
        // A tap that picks no clip leaves the probe out of the log.
        return scene.Next("down 0", "up 0", "wait 1.5").Contains("[audio] Character: probe");
    }

    [Fact]
    public void HourAndDateVoicesJoinATapsPoolForTheirWholeWindow()
    {
        using var scene = new Scene();
        scene.Run("wait 3", "move 960 500");
        Player.Set(scene.character, ("randomVoices", new AudioClip[0]), ("voiceDayOfWeeks", new Character.VoiceDayOfWeek[0]), ("voiceDays", new Character.VoiceDay[0]),
            ("voiceMonths", new Character.VoiceMonth[0]), ("voiceBirthdays", new Character.VoiceBirthday[0]), ("voiceDates", new Character.VoiceDate[0]));

        var lateNight = new[] { new Character.VoiceHour { clip = probe, startHour = 22, endHour = 1 } };
        // The window from 22 to 1 wraps past midnight, so hours 0 and 23 play and hours 2 and 21
        // do not.
        Assert.Equal(new[] { true, true, false, false }, new[] { 0, 23, 2, 21 }.Select(hour => Plays(scene, hour, "voiceHours", lateNight)));

        Player.Set(scene.character, ("voiceHours", new Character.VoiceHour[0]));
        Scene.SetLocalHour(12);
        DateTime today = DateTime.Today, yesterday = today.AddDays(-1), tomorrow = today.AddDays(1);
        Assert.True(Plays(scene, 12, "voiceDates", Dates(today)));
        Assert.False(Plays(scene, 12, "voiceDates", Dates(tomorrow)));
        Assert.True(Plays(scene, 12, "voiceDates", Dates(yesterday, today)));
        // A start after the end wraps over the new year: tomorrow through today covers every day,
        // while tomorrow through yesterday leaves out only today.
        Assert.True(Plays(scene, 12, "voiceDates", Dates(tomorrow, today)));
        Assert.False(Plays(scene, 12, "voiceDates", Dates(tomorrow, yesterday)));
        // A 29 February start, a month and day that not every year has, still opens a window
        // ending today.
        Assert.True(Plays(scene, 12, "voiceDates", Dates(new DateTime(2028, 2, 29), today)));
    }
}
