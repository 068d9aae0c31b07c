// The PC hardware monitor, and the rules it rests on: the limits, the state a reading gives
// and the delay (HardwareMonitor/TempSensoren); PlayerPrefsX's defaults when a key is missing.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Sharing the HWMON_ROOT collection with MusicTests makes xUnit run these tests one at a time with
/// that class, not in parallel.
/// </summary>
[Collection("HWMON_ROOT")]
public class MonitorTests
{
    [Fact]
    public void MonitorListsSensorsAndOverridesChannelsWhenHot()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            // Readings are in thousandths of a degree: 42000 shows as 42°C. Core 0 is never added
            // here, yet it is listed first, so the scene starts with it.
            run.Sensor(0, "coretemp", 2, "Core 1", 42000);
            run.Sensor(1, "amdgpu", 1, "edge", 50000);
            ctl.Connect(run);
            run.Main.OnMonitorSelected();
            // Long enough for a read to fill the previews before they are counted.
            run.RunFor(1.6f);
            HardwareMonitor mon = run.Scripts.GetComponent<HardwareMonitor>();
            List<Transform> previews = Previews(mon);
            Assert.Equal(3, previews.Count);
            Assert.Equal("coretemp / Core 0", Text(previews[0], "Name"));
            Assert.Equal("coretemp / Core 1", Text(previews[1], "Name"));
            Assert.Equal("amdgpu / edge", Text(previews[2], "Name"));
            // Core 1 was never configured, so its summary ends in "Inactive" rather than limits
            // and channels.
            Assert.Equal("Current: 42°C\n\nInactive", Text(previews[1], "Settings_Name"));
            Assert.StartsWith("Current: 50°C", Text(previews[2], "Settings_Name"));

            // The GPU sensor: active, limit 60 (then 90 for limits 2 and 3), colour 0,128,255,
            // speed 8, delay 2 (1 s), LED channel 1 and fan channel 2.
            Click(previews[2]);
            Assert.Equal("amdgpu / edge", mon.sensorName.text);
            // Limit 3 is never typed. The summary after the restart reads 60/90/90 because raising
            // limit 2 to 90 pushes limit 3 up with it.
            Configure(mon, 60, 90);
            Input(mon.ledR, "0", mon.OnColor_R);
            Input(mon.ledG, "128", mon.OnColor_G);
            Input(mon.ledB, "255", mon.OnColor_B);
            // Speed 8 comes back as "Speed: 80%" after the restart and goes out as speed=8 in the
            // fan frame.
            mon.pwmSpeed.value = 8;
            mon.OnSpeedSlider();
            // Each delay step is half a second: 2 shows as 1.0s, and 4 in the next test means 2 s.
            mon.pwmDelay.value = 2;
            mon.OnDelaySlider();
            // Each selection is opened, toggled and confirmed with OK. Toggle 1 yields the "X
            // strip=1" frames, and toggle 2 below yields "Y fan=2".
            mon.OnLedChannelSelection();
            mon.ledToggle_1.isOn = true;
            mon.OnToggleLed1();
            mon.OnSelectionOK();
            mon.OnPwmChannelSelection();
            mon.pwmToggle_2.isOn = true;
            mon.OnTogglePwm2();
            mon.OnSelectionOK();

            // Hot: the first read that sees it only starts the delay; a later one sends.
            ctl.Clear();
            // 65°C is at or above limit 1 (60) but below limit 2 (90), so the override uses limit
            // 1's colour and speed.
            run.Sensor(1, "amdgpu", 1, "edge", 65000);
            WaitForText(run, previews[2], "Current: 65°C");
            // Only 0.3 s after the new reading shows, well inside the 1 s delay, so no override
            // may be out yet.
            run.RunFor(0.3f);
            Assert.DoesNotContain(ctl.Lines, l => l.StartsWith("X") || l.StartsWith("Y"));
            ctl.WaitFor(l => l == "X strip=1 active=1 rgb=0,128,255", 3, run);
            ctl.WaitFor(l => l == "Y fan=2 active=1 speed=8", 1, run);
            // Channels left unselected must get no override frame at all.
            Assert.DoesNotContain(ctl.Lines, l => l.StartsWith("X strip=0") || l.StartsWith("Y fan=0"));

            // Cool again: the overrides end.
            run.Sensor(1, "amdgpu", 1, "edge", 45000);
            // Ending an override sends active=0 with a zero colour and speed.
            ctl.WaitFor(l => l == "X strip=1 active=0 rgb=0,0,0", 5, run);
            ctl.WaitFor(l => l == "Y fan=2 active=0 speed=0", 1, run);

            // Every reading 0: the admin-rights hint.
            Assert.False(mon.AdminPrivText.activeInHierarchy);
            // Core 0 is zeroed too; the hint needs every reading at 0, not just one.
            run.Sensor(0, "coretemp", 1, "Core 0", 0);
            run.Sensor(0, "coretemp", 2, "Core 1", 0);
            run.Sensor(1, "amdgpu", 1, "edge", 0);
            run.RunFor(1.6f);
            Assert.True(mon.AdminPrivText.activeInHierarchy);

            // The settings survive a restart.
            ctl.Clear();
            // Only the stored settings carry over. The sensors still read 0, hence "Current: 0°C"
            // below.
            run.Restart();
            ctl.Connect(run);
            run.Main.OnMonitorSelected();
            run.RunFor(0.5f);
            mon = run.Scripts.GetComponent<HardwareMonitor>();
            previews = Previews(mon);
            Assert.Equal("Current: 0°C\nActive: 60/90/90°C\nLED + FAN/PUMP", Text(previews[2], "Settings_Name"));
            Click(previews[2]);
            Assert.Equal("60", mon.thresholdInput.text);
            Assert.Equal("0,128,255", mon.ledR.text + "," + mon.ledG.text + "," + mon.ledB.text);
            Assert.Equal("Speed: 80%", mon.pwmSpeedText.text);
            Assert.Equal("Delay (all thresholds): 1.0s", mon.pwmDelayText.text);
            Assert.Equal("Select (1 selected)", mon.ledChannelbuttonText.text);
            Assert.Equal("Select (1 selected)", mon.pwmChannelbuttonText.text);
        }
    }

    // Limits are clamped to 0..100 and push the higher ones up; a reading at a limit gives that
    // limit's state, with its own colour and speed; a change shorter than the delay sends nothing.
    [Fact]
    public void LimitsPickTheStateAndTheDelayIgnoresShortSpikes()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            ctl.Connect(run);
            run.Main.OnMonitorSelected();
            HardwareMonitor mon = run.Scripts.GetComponent<HardwareMonitor>();
            Transform preview = Previews(mon)[0];
            // Red stays at its default 255, so the three states differ only in green and speed.
            mon.activeToggle.isOn = true;
            mon.OnActiveToggle();
            // 150 is clamped to 100. Switching to limit 3 next still shows 100 because limit 1
            // pushed it up.
            Input(mon.thresholdInput, "150", mon.OnThresholdInput);
            Assert.Equal("100", mon.thresholdInput.text);
            Limit(mon, 2);
            Assert.Equal("100", mon.thresholdInput.text);
            // Limit k+1 gets 60 + 10k degrees, green k+1 and speed k+1, giving 60/70/80 with
            // greens 1, 2, 3. Each later limit is set after the one below it, so none is pushed
            // again.
            for (int k = 0; k < 3; k++)
            {
                Limit(mon, k);
                Input(mon.thresholdInput, (60 + 10 * k).ToString(), mon.OnThresholdInput);
                Input(mon.ledG, (k + 1).ToString(), mon.OnColor_G);
                mon.pwmSpeed.value = k + 1;
                mon.OnSpeedSlider();
            }
            mon.OnLedChannelSelection();
            mon.ledToggle_0.isOn = true;
            mon.OnToggleLed0();
            mon.OnSelectionOK();
            mon.OnPwmChannelSelection();
            mon.pwmToggle_0.isOn = true;
            mon.OnTogglePwm0();
            mon.OnSelectionOK();
            run.RunFor(1.6f);
            Assert.Equal("Current: 40°C\nActive: 60/70/80°C\nLED + FAN/PUMP", Text(preview, "Settings_Name"));

            // 70°C equals limit 2 exactly, and a reading at a limit takes that limit's state:
            // green 2, speed 2.
            run.Sensor(0, "coretemp", 1, "Core 0", 70000);
            ctl.WaitFor(l => l == "X strip=0 active=1 rgb=255,2,0", 3, run);
            ctl.WaitFor(l => l == "Y fan=0 active=1 speed=2", 1, run);
            run.Sensor(0, "coretemp", 1, "Core 0", 80000);
            ctl.WaitFor(l => l == "X strip=0 active=1 rgb=255,3,0", 3, run);
            ctl.WaitFor(l => l == "Y fan=0 active=1 speed=3", 1, run);

            // Delay 4 (2 s): one read at 65 between reads at 80 changes nothing.
            mon.pwmDelay.value = 4;
            mon.OnDelaySlider();
            ctl.Clear();
            // The state dips to limit 1 for one read, then returns to limit 3, which was already
            // sent.
            run.Sensor(0, "coretemp", 1, "Core 0", 65000);
            WaitForText(run, preview, "Current: 65°C");
            run.Sensor(0, "coretemp", 1, "Core 0", 80000);
            WaitForText(run, preview, "Current: 80°C");
            // 1.6 s is less than the 2 s delay measured from the dip; with no X or Y line in it,
            // the dip sent nothing.
            run.RunFor(1.6f);
            Assert.DoesNotContain(ctl.Lines, l => l.StartsWith("X") || l.StartsWith("Y"));
            // A later change waits the whole delay again: the spike's wait ended with it.
            run.Sensor(0, "coretemp", 1, "Core 0", 65000);
            WaitForText(run, preview, "Current: 65°C");
            run.RunFor(0.3f);
            Assert.DoesNotContain(ctl.Lines, l => l.StartsWith("X") || l.StartsWith("Y"));
            ctl.WaitFor(l => l == "X strip=0 active=1 rgb=255,1,0", 5, run);
        }
    }

    // No sensor found: the monitor reads on without failing and shows the admin-rights hint.
    [Fact]
    public void NoSensorShowsTheAdminHint()
    {
        // No controller is created; the test only checks that reading keeps going quietly.
        using (SceneRun run = new SceneRun(false))
        {
            run.RunFor(2.5f);
            // activeSelf is used because the monitor panel is never opened. activeInHierarchy
            // would be false while a parent is hidden.
            Assert.True(run.Scripts.GetComponent<HardwareMonitor>().AdminPrivText.activeSelf);
            Assert.DoesNotContain("Exception", run.Output);
        }
    }

    // A first start (no prefs) takes the defaults given for each missing key.
    [Fact]
    public void FirstStartTakesTheDefaultsOfMissingKeys()
    {
        using (SceneRun run = new SceneRun())
        {
            run.RunFor(1f);
            Main main = run.Main;
            Assert.Equal(new[] { 1, 1, 1, 1 }, main.clockHourSetting);
            Assert.Equal(new[] { 5, 5, 5, 5 }, main.matrixSpeed);
            Assert.Equal(new[] { new Vector2(8, 8), new Vector2(8, 8), new Vector2(8, 8), new Vector2(8, 8) }, main.matrixSize);
            // A new Vector2[4] holds four zero vectors, so every matrix start defaults to (0, 0).
            Assert.Equal(new Vector2[4], main.matrixStart);
            Assert.Equal(Color.black, main.preset_1_image.color);
            HardwareMonitor mon = run.Scripts.GetComponent<HardwareMonitor>();
            Assert.Equal("0", mon.thresholdInput.text);
            Assert.Equal("255,0,0", mon.ledR.text + "," + mon.ledG.text + "," + mon.ledB.text);
            Assert.Equal("Speed: 50%", mon.pwmSpeedText.text);
            Assert.Equal("Select (0 selected)", mon.ledChannelbuttonText.text);
            Assert.Equal("Select (0 selected)", mon.pwmChannelbuttonText.text);
        }
    }

    // Turns the shown sensor active with limit 1 = first and limit 2 = second.
    static void Configure(HardwareMonitor mon, int first, int second)
    {
        mon.activeToggle.isOn = true;
        mon.OnActiveToggle();
        Input(mon.thresholdInput, first.ToString(), mon.OnThresholdInput);
        Limit(mon, 1);
        Input(mon.thresholdInput, second.ToString(), mon.OnThresholdInput);
        Limit(mon, 0);
    }

    /// <summary>
    /// Each helper sets the control's value and then calls its handler by hand.
    /// </summary>
    static void Limit(HardwareMonitor mon, int index)
    {
        mon.thresholdDropdown.value = index;
        mon.OnThresholdDropdown();
    }

    static void Input(InputField field, string text, System.Action handler)
    {
        field.text = text;
        handler();
    }

    static List<Transform> Previews(HardwareMonitor mon)
    {
        // The private sensorPreviews list is read by reflection. If the field is renamed, GetField
        // returns null and this throws NullReferenceException.
        return (List<Transform>)typeof(HardwareMonitor).GetField("sensorPreviews", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mon);
    }

    static string Text(Transform preview, string name)
    {
        // Transform.Find with a plain name only searches direct children of the preview.
        return preview.Find(name).GetComponent<Text>().text;
    }

    static void Click(Transform preview)
    {
        // UnityEvent.Invoke calls the listeners directly, with no pointer event and regardless of
        // whether the button is interactable.
        preview.Find("PanelButton").GetComponent<Button>().onClick.Invoke();
    }

    static void WaitForText(SceneRun run, Transform preview, string start)
    {
        // Polls in 0.03 s steps, at most 100 of them (about 3 s). The final assert then fails
        // showing the actual text instead of hanging.
        for (int i = 0; i < 100 && !Text(preview, "Settings_Name").StartsWith(start); i++)
            run.RunFor(0.03f);
        Assert.StartsWith(start, Text(preview, "Settings_Name"));
    }
}
