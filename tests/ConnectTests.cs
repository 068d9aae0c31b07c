// Start and connect, with the controller stand-in, and reset; and the rule of
// RainPOW.Init: the reply's field order and its C-over-100 rule.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ConnectTests
{
    [Fact]
    public void ConnectsShowsReadingsAndFindsControllerAgain()
    {
        // Everything below, both connections and the disconnect, runs in this one scene, so
        // run.Output logs the whole test.
        using (SceneRun run = new SceneRun())
        {
            Main main = run.Main;
            StartScreen start = run.Scripts.GetComponent<StartScreen>();
            UnitySerialPort serial = run.Scripts.GetComponent<UnitySerialPort>();
            Button[] buttons = { start.digitalButton, start.analogButton, start.pwmButton, start.ntcButton, start.monitorButton };
            Transform[] cubes = { start.digitalCube, start.analogCube, start.pwmCube, start.ntcCube, start.monitorCube };
            LineRenderer[] lines = { start.digitalLine, start.analogLine, start.pwmLine, start.ntcLine, start.monitorLine };
            string path;
            // Sensors 1 and 2 report 25 and 26; the -1 for sensors 3 and 4 shows as "-not
            // connected-" in their previews.
            using (ControllerRun ctl = new ControllerRun("--sensors", "25", "26", "-1", "-1"))
            {
                path = ctl.Path;
                ctl.Connect(run);

                // Every port up to the controller's was probed and logged, then the handshake on its port.
                foreach (string port in serial.comPorts.TakeWhile(p => p != ctl.Path).Append(ctl.Path))
                    Assert.Contains("Teste COM Port: " + port + "\n", run.Output);
                Assert.Contains("Handshake mit " + ctl.Path + "\n", run.Output);
                // The status comes from the version in the handshake reply; the controller's
                // default gives v2.15, while --version 216 later gives v2.16.
                Assert.Equal("Firmware v2.15", main.rainpowStatus.text);
                Assert.Equal("  RainPOW 2 found!", start.waitingText.text);
                Assert.All(buttons, b => Assert.True(b.gameObject.activeInHierarchy));

                // Hovering a start button shows its own cube and line only; leaving hides them.
                for (int i = 0; i < 5; i++)
                {
                    // The handlers are called directly with null event data rather than through
                    // the event system.
                    buttons[i].GetComponent<TurnToCamera>().OnPointerEnter(null);
                    for (int k = 0; k < 5; k++)
                    {
                        Assert.Equal(i == k, cubes[k].gameObject.activeSelf);
                        Assert.Equal(i == k, lines[k].gameObject.activeSelf);
                    }
                    buttons[i].GetComponent<TurnToCamera>().OnPointerExit(null);
                    Assert.False(cubes[i].gameObject.activeSelf || lines[i].gameObject.activeSelf);
                }

                // The Sensors start button: previews show the #J readings, polled once a second.
                main.OnNtcsSelected();
                // Clearing right after opening the sensors panel leaves only the J polls sent in
                // the next 3.5 s to be counted.
                ctl.Clear();
                run.RunFor(3.5f);
                // One poll a second gives about three in 3.5 s; the range 2 to 5 allows for frame
                // timing.
                Assert.InRange(ctl.Lines.Count(l => l == "J"), 2, 5);
                Assert.StartsWith("Current: 25°C", SensorText(main.ntc_1_preview));
                Assert.StartsWith("Current: 26°C", SensorText(main.ntc_2_preview));
                Assert.StartsWith("-not connected-", SensorText(main.ntc_3_preview));
                Assert.StartsWith("-not connected-", SensorText(main.ntc_4_preview));

                // The info and logo buttons of the menu's common panel open their addresses.
                Assert.True(main.commonGO.activeInHierarchy);
                main.OnInfoClicked();
                main.OnLogoClicked();
                Assert.Contains("OpenURL: https://www.ledvendor.example/produkte/rainpow-2/\n", run.Output);
                Assert.Contains("OpenURL: https://www.ledvendor.example/\n", run.Output);
            }

            // The controller gone: back to the waiting screen within the 2 s check.
            for (int i = 0; i < 60 && !start.waitingGO.activeInHierarchy; i++)
                run.RunFor(0.1f);
            run.RunFor(0.7f);
            Assert.True(start.waitingGO.activeInHierarchy);
            Assert.False(main.ntcsGO.activeInHierarchy);
            Assert.StartsWith("Waiting for RainPOW 2", start.waitingText.text);
            Assert.Equal("Waiting for RainPOW2...", main.rainpowStatus.text);
            Assert.All(buttons, b => Assert.False(b.gameObject.activeInHierarchy));

            // A controller started anew (on another port, another firmware) is found by itself.
            using (ControllerRun ctl = new ControllerRun("--version", "216"))
            {
                // Path takes a static counter modulo 10, and consecutive values never share a
                // remainder, so this run always gets a device name other than the last one.
                Assert.NotEqual(path, ctl.Path);
                ctl.Connect(run);
                Assert.Contains("Handshake mit " + ctl.Path + "\n", run.Output);
                Assert.Equal("Firmware v2.16", main.rainpowStatus.text);
                Assert.Equal("  RainPOW 2 found!", start.waitingText.text);
                Assert.All(buttons, b => Assert.True(b.gameObject.activeInHierarchy));
            }
            Assert.DoesNotContain("Exception", run.Output);
        }
    }

    [Fact]
    public void ResetSendsZHandshakeAndReadsStateAgain()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            Main main = run.Main;
            ctl.OpenStrips(run);
            Text info = SceneRun.Child<Text>(main.led_1_preview, "Info");
            // Info shows strip 1's LED count and color order, 30 and GRB in the controller's
            // default state.
            Assert.Equal("30/GRB", info.text);

            // An edit left unsent: the program's mirror differs from the controller.
            main.led_settings.ledAnzahlInput.text = "99";
            // The handler alone updates the program's copy, so after 0.3 s GetLedCount already
            // gives 99.
            main.led_settings.OnLedAnzahlInput();
            run.RunFor(0.3f);
            Assert.Equal(99, main.rainPOW.GetLedCount(1));

            ctl.Clear();
            main.OnResetClicked();
            // RPW2 shows the handshake was repeated after the reset; the 0.8 s after it let the
            // program read the reply.
            ctl.WaitFor(l => l == "RPW2", 3, run);
            run.RunFor(0.8f);
            // J polls may run meanwhile and are filtered out; what remains must be exactly Z then
            // RPW2, so no frame carried the 99.
            Assert.Equal(new[] { "Z", "RPW2" }, ctl.Lines.Where(l => l != "J"));
            // The handshake reply replaced the program's copy, bringing back the controller's 30.
            Assert.Equal(30, main.rainPOW.GetLedCount(1));
            Assert.Equal("30/GRB", info.text);
            Assert.True(main.resetButton.gameObject.activeInHierarchy);
            Assert.Equal("Firmware v2.15", main.rainpowStatus.text);
        }
    }

    [Fact]
    public void InitReadsFieldsInOrderAndLimitsDigitalC()
    {
        using (SceneRun run = new SceneRun(false))
        {
            // Field n (1..141) holds n, but for two C fields: digital strip 3's C is 100 (kept),
            // so field 100 holds 150 instead; digital strip 4's C is 101 (becomes 50).
            int[] f = Enumerable.Range(0, 142).ToArray();
            f[95] = 100;
            f[100] = 150;
            RainPOW rp = run.Main.rainPOW;
            Assert.True(rp.Init("R;" + string.Join(";", f.Skip(1)) + ";#"));

            Assert.Equal(1, rp.rpw2_version);
            for (int n = 1; n <= 4; n++)
            {
                // Fields 2 to 5 hold the four PWM mode numbers, so channel n reads field 1 + n.
                Assert.Equal(1 + n, rp.GetPwmModusNummer(n));
                for (int c = 1; c <= 3; c++)
                {
                    // Colors run nine fields per strip from field 6 for analog and 36 fields later
                    // for digital; n = 2, c = 3 gives ana = 6 + 9 + 6 = 21 and dig = 57.
                    int ana = 6 + (n - 1) * 9 + (c - 1) * 3, dig = ana + 36;
                    Assert.Equal(new Color(f[ana] / 255f, f[ana + 1] / 255f, f[ana + 2] / 255f), rp.GetColorFor(Main.Part.ANALOG, n, c));
                    Assert.Equal(new Color(f[dig] / 255f, f[dig + 1] / 255f, f[dig + 2] / 255f), rp.GetColorFor(Main.Part.DIGITAL, n, c));
                    // The twelve speeds fill fields 126 to 137, three per channel; n = 1, c = 1
                    // reads field 126.
                    Assert.Equal(f[125 + (n - 1) * 3 + c], rp.GetSpeedFor(n, c));
                }
                // Each digital strip has six fields from 78 + 6(n - 1): strip 3's C is field 95,
                // strip 4's is field 101.
                int d = 78 + (n - 1) * 6;
                Assert.Equal(f[d], rp.GetLedCount(n));
                Assert.Equal(f[d + 1], rp.GetRgbOrder(n));
                Assert.Equal(f[d + 2], rp.GetEffektNummer(Main.Part.DIGITAL, n));
                Assert.Equal(f[d + 3], rp.GetParamA(Main.Part.DIGITAL, n));
                Assert.Equal(f[d + 4], rp.GetParamB(Main.Part.DIGITAL, n));
                // Only strip 4's C, 101, exceeds 100, and Init replaces it with 50.
                Assert.Equal(n == 4 ? 50 : f[d + 5], rp.GetParamC(Main.Part.DIGITAL, n));
                int a = 102 + (n - 1) * 4;
                Assert.Equal(f[a], rp.GetEffektNummer(Main.Part.ANALOG, n));
                Assert.Equal(f[a + 1], rp.GetParamA(Main.Part.ANALOG, n));
                Assert.Equal(f[a + 2], rp.GetParamB(Main.Part.ANALOG, n));
                Assert.Equal(f[a + 3], rp.GetParamC(Main.Part.ANALOG, n)); // 105..117: above 100, kept
                // Sensor n's two parameters sit at fields 116 + 2n and 117 + 2n, 118 to 125 in
                // all.
                Assert.Equal(f[116 + n * 2], rp.GetNtcParam(n, 1));
                Assert.Equal(f[117 + n * 2], rp.GetNtcParam(n, 2));
                // Offsets carry a bias of 128: field 138 holds 138 and sensor 1 reads back 10.
                Assert.Equal(f[137 + n] - 128, rp.GetNtcOffset(n));
            }
            Assert.Equal(100, rp.GetParamC(Main.Part.DIGITAL, 3));
        }
    }

    static string SensorText(NtcPreview preview)
    {
        return SceneRun.Child<Text>(preview, "Settings_Name").text;
    }
}
