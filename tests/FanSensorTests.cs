// Fans and pumps, and the controller's sensors, then the rules of their frames:
// the #F-#I and #O layouts as the controller reads them, the pump +100 rule, the offset's +128 bias
// both ways, and fan modes 7 and 8 showing sensor 4's limits.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FanSensorTests
{
    static string Text(Component preview, string child)
    {
        return SceneRun.Child<Text>(preview, child).text;
    }

    /// <summary>
    /// Clears the controller's lines, presses Send and waits up to 5 s for the frame with the given
    /// letter, returning its line.
    /// </summary>
    static string Send(SceneRun run, ControllerRun ctl, string letter)
    {
        ctl.Clear();
        run.Main.OnSendenButton();
        string line = ctl.WaitFor(l => l.StartsWith(letter + " "), 5, run);
        run.RunFor(1.6f); // the Send button shows again after 1.5 s
        return line;
    }

    [Fact]
    public void FansAndPumpsEditedAndSent()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            ctl.Connect(run);
            Main main = run.Main;
            PwmSettings pwm = main.pwm_settings;
            main.OnFanpumpsSelected();
            run.RunFor(0.2f);
            Assert.Equal("Fan/Pump 1", Text(main.pwm_1_preview, "Name"));
            Assert.Equal("Constant Speed\n\n30%\n", Text(main.pwm_1_preview, "Modus_Name"));
            // The fan or pump choice is hidden for channel 1 and shown for channel 4 below.
            Assert.False(pwm.typeContainer.activeInHierarchy);

            main.pwm_4_preview.OnPanelClicked();
            run.RunFor(0.2f);
            Assert.True(pwm.typeContainer.activeInHierarchy);
            pwm.typeDropdown.value = Main.PWM_PUMP;
            pwm.OnTypeDropdown();
            pwm.pwmMode.value = 2;
            pwm.OnModusDropdown();
            run.RunFor(0.1f);
            // Slider values are tens of percent: 9 shows as 90%, and the raw 2, 5 and 9 go into s1
            // to s3.
            pwm.speed_1_slider.value = 2;
            pwm.OnSpeedSlider1();
            pwm.speed_2_slider.value = 5;
            pwm.OnSpeedSlider2();
            pwm.speed_3_slider.value = 9;
            pwm.OnSpeedSlider3();
            Assert.Equal("Speed (90%)", pwm.speed_3.text);
            // The range comes from sensor 1's limits, 30 and 50 by default.
            Assert.Equal("Speed from 30°C up to 50°C", pwm.title_2.text);

            // A pump adds 100 to the mode, so dropdown value 2 is sent as 102 in frame I, the one
            // for channel 4.
            Assert.Equal("I fan=4 mode=102 s1=2 s2=5 s3=9", Send(run, ctl, "I"));
            Assert.Equal("Sensor 1 w/ 2 Thresholds\n\n20% | 50% | 90%\n", Text(main.pwm_4_preview, "Modus_Name"));
            Assert.DoesNotContain("Exception", run.Output);
        }
    }

    [Fact]
    public void SensorsShowReadingsClampAndSend()
    {
        // Sensors 1 and 2 read 31 and 26; -1 leaves sensors 3 and 4 without a reading.
        using (ControllerRun ctl = new ControllerRun("--sensors", "31", "26", "-1", "-1"))
        using (SceneRun run = new SceneRun())
        {
            ctl.Connect(run);
            Main main = run.Main;
            NtcSettings ntc = main.ntc_settings;
            main.OnNtcsSelected();
            ctl.Clear();
            run.RunFor(2.3f);
            Assert.True(ctl.Lines.Count(l => l == "J") >= 2);
            Assert.Equal("Sensor 1", Text(main.ntc_1_preview, "Name"));
            Assert.Equal("Current: 31°C\n\n30°C | 50°C", Text(main.ntc_1_preview, "Settings_Name"));
            Assert.Equal("-not connected-\n\n30°C | 50°C", Text(main.ntc_3_preview, "Settings_Name"));

            main.ntc_2_preview.OnPanelClicked();
            run.RunFor(0.2f);
            // The offset is clamped to -20 at the low end.
            run.Type(ntc.offset_input, "-25", ntc.OnOffsetInput);
            Assert.Equal("-20", ntc.offset_input.text);
            // A is clamped to 100, and B, which must stay at least 5 above A, is pushed to 105.
            run.Type(ntc.param_A_input, "120", ntc.OnParamAInput);
            Assert.Equal("100", ntc.param_A_input.text);
            Assert.Equal("105", ntc.param_B_input.text);
            // Lowering A leaves B as it is: B only moves when it would fall below A + 5.
            run.Type(ntc.param_A_input, "40", ntc.OnParamAInput);
            Assert.Equal("105", ntc.param_B_input.text);
            // B below A + 5 is raised to it: 40 + 5 = 45.
            run.Type(ntc.param_B_input, "10", ntc.OnParamBInput);
            Assert.Equal("45", ntc.param_B_input.text);

            // The O frame carries the offset as typed, -20, without the handshake's +128 bias.
            Assert.Equal("O sensor=2 a=40 b=45 offset=-20", Send(run, ctl, "O"));
            // The preview keeps sensor 2's reading, 26, with its new limits.
            Assert.Equal("Current: 26°C\n\n40°C | 45°C", Text(main.ntc_2_preview, "Settings_Name"));
            Assert.DoesNotContain("Exception", run.Output);
        }
    }

    // Frames F-I and O as the controller stores them, read back by the next start's handshake:
    // the pump's +100 on channel 4 only, the sensor number and the offset's bias; then fan modes 7
    // and 8 show sensor 4's limits (60/70), not sensor 3's (30/50).
    [Fact]
    public void FanAndSensorFramesComeBackThroughHandshake()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            ctl.Connect(run);
            Main main = run.Main;
            PwmSettings pwm = main.pwm_settings;
            NtcSettings ntc = main.ntc_settings;
            main.OnNtcsSelected();
            run.RunFor(0.2f);
            main.ntc_4_preview.OnPanelClicked();
            run.RunFor(0.2f);
            // These values are stored in the controller and checked again after the restart below.
            run.Type(ntc.offset_input, "7", ntc.OnOffsetInput);
            run.Type(ntc.param_A_input, "60", ntc.OnParamAInput);
            run.Type(ntc.param_B_input, "70", ntc.OnParamBInput);
            Assert.Equal("O sensor=4 a=60 b=70 offset=7", Send(run, ctl, "O"));

            main.OnFanpumpsSelected();
            run.RunFor(0.2f);
            main.pwm_3_preview.OnPanelClicked();
            run.RunFor(0.2f);
            // Channel 3 offers no pump choice, so its frame H sends mode 6 unchanged.
            Assert.False(pwm.typeContainer.activeInHierarchy);
            pwm.pwmMode.value = 6;
            pwm.OnModusDropdown();
            // s1 to s3 are the untouched defaults, 3, 6 and 10.
            Assert.Equal("H fan=3 mode=6 s1=3 s2=6 s3=10", Send(run, ctl, "H"));
            main.pwm_4_preview.OnPanelClicked();
            run.RunFor(0.2f);
            pwm.typeDropdown.value = Main.PWM_PUMP;
            pwm.OnTypeDropdown();
            pwm.pwmMode.value = 7;
            pwm.OnModusDropdown();
            // Pump mode 7 on channel 4 goes out as 107.
            Assert.Equal("I fan=4 mode=107 s1=3 s2=6 s3=10", Send(run, ctl, "I"));

            ctl.Clear();
            // Restart gives new objects, fetched again from run.Main, while the controller process
            // keeps running, so the state below must come from its handshake reply.
            run.Restart();
            ctl.Connect(run);
            main = run.Main;
            pwm = main.pwm_settings;
            ntc = main.ntc_settings;
            main.OnNtcsSelected();
            run.RunFor(0.2f);
            main.ntc_4_preview.OnPanelClicked();
            run.RunFor(0.2f);
            // The stored offset comes back as 7 after the bias is removed again.
            Assert.Equal("7", ntc.offset_input.text);
            Assert.Equal("-not connected-\n\n60°C | 70°C", Text(main.ntc_4_preview, "Settings_Name"));

            main.OnFanpumpsSelected();
            run.RunFor(0.2f);
            main.pwm_4_preview.OnPanelClicked();
            run.RunFor(0.2f);
            // Mode 107 is read back as pump type with mode 7.
            Assert.Equal(Main.PWM_PUMP, pwm.typeDropdown.value);
            Assert.Equal(7, pwm.pwmMode.value);
            // Mode 7 uses only sensor 4's first limit, 60, the one threshold shown.
            Assert.Equal("Sensor 4 w/ 1 Threshold\n\n30% | 60%\n", Text(main.pwm_4_preview, "Modus_Name"));
            Assert.Equal("Speed up to 60°C", pwm.title_1.text);
            Assert.Equal("Speed from 60°C", pwm.title_2.text);
            // Mode 8 uses both of sensor 4's limits, 60 and 70.
            pwm.pwmMode.value = 8;
            pwm.OnModusDropdown();
            Assert.Equal("Speed from 60°C up to 70°C", pwm.title_2.text);
            Assert.Equal("Speed from 70°C", pwm.title_3.text);
            run.RunFor(0.1f);
            // Switching back to fan drops the 100, so mode 8 goes out as 8.
            pwm.typeDropdown.value = Main.PWM_FAN;
            pwm.OnTypeDropdown();
            Assert.Equal("I fan=4 mode=8 s1=3 s2=6 s3=10", Send(run, ctl, "I"));

            main.pwm_3_preview.OnPanelClicked();
            run.RunFor(0.2f);
            // Channel 3's mode 6 still shows 30 and 50, not sensor 4's new limits.
            Assert.Equal("Speed from 30°C up to 50°C", pwm.title_2.text);
            Assert.DoesNotContain("Exception", run.Output);
        }
    }
}
