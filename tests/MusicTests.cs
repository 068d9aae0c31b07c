// Music: an audio effect on a strip, the audio button and Send make the program send the
// strip with C = 200, then the sound level as #V frames (and show it as the volume bar). The level
// comes from AUDIOVOLUME_PCM, a raw file made here: 1 s of a square tone at half scale, 1 s of silence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("HWMON_ROOT")]
public class MusicTests
{
    [Fact]
    public void AudioButtonSendsTheFileLevelAsVolumeFrames()
    {
        byte[] bytes = new byte[2 * 88200];
        for (int i = 0; i < 44100; i++)
            BitConverter.GetBytes((short)(i / 50 % 2 == 0 ? 16384 : -16384)).CopyTo(bytes, 2 * i);
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            run.Sound(bytes);
            LedSettings led = ChoosePulse(ctl, run);
            led.OnAudioButton();
            run.Main.OnSendenButton();
            ctl.WaitFor(l => l.StartsWith("K strip=1 ") && l.Contains(" effect=10 ") && l.Contains(" c=200 "), 3, run);

            // The level follows the file: 50 while loud, 0 while silent; so does the volume bar.
            Assert.Equal(new[] { 0, 50 }, Levels(ctl, run, led, out int[] bar));
            Assert.Equal(new[] { 0, 50 }, bar);

            // Gain 3 adds 0.3 to the level.
            AudioVolume audio = run.Scripts.GetComponent<AudioVolume>();
            audio.gainSlider.value = 3;
            audio.OnGainSlider();
            Assert.Equal(new[] { 30, 80 }, Levels(ctl, run, led, out bar));
            Assert.Equal(new[] { 30, 80 }, bar);

            // No sound device: the button shows the warning and nothing is sent.
            run.Sound(null);
            ctl.Clear();
            run.Restart();
            led = ChoosePulse(ctl, run);
            Assert.True(led.audioContainer.activeInHierarchy);
            led.OnAudioButton();
            Assert.True(led.noAudioDeviceWarning.activeInHierarchy);
            Assert.False(led.audioContainer.activeInHierarchy);
            run.Main.OnSendenButton();
            run.RunFor(1f);
            Assert.DoesNotContain(ctl.Lines, l => l.StartsWith("V"));
        }
    }

    // Connects, opens the Digital menu and chooses Pulse (an audio effect) on strip 1.
    static LedSettings ChoosePulse(ControllerRun ctl, SceneRun run)
    {
        LedSettings led = ctl.OpenStrips(run);
        led.effekt.value = 26;
        led.OnEffektDropdown();
        Assert.Equal("Pulse", led.effekt.options[26].text);
        return led;
    }

    // The levels of the #V frames sent over 2.5 s (longer than the file), and the volume bar's
    // widths seen meanwhile (0: hidden).
    static int[] Levels(ControllerRun ctl, SceneRun run, LedSettings led, out int[] bar)
    {
        ctl.Clear();
        HashSet<int> widths = new HashSet<int>();
        for (int i = 0; i < 50; i++)
        {
            run.RunFor(0.05f);
            widths.Add(led.volumeBar.gameObject.activeSelf ? (int)led.volumeBar.sizeDelta.x : 0);
        }
        bar = widths.OrderBy(w => w).ToArray();
        List<int> levels = ctl.Lines.Where(l => l.StartsWith("V level=")).Select(l => int.Parse(l.Substring(8))).ToList();
        Assert.True(levels.Count > 40, "V frames: " + levels.Count);
        return levels.Distinct().OrderBy(v => v).ToArray();
    }
}
