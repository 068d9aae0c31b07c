// Colour picker and presets, clock and fixed bitmap, and the rules they rest on: HSVToRGB's
// sectors, Barycentric, the clock's pixel ranges and blink, and the fixed bitmap sending the
// strip's own buffer.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PickerClockTests
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    [Fact]
    public void PickerAndPresetsSetTheSelectedColour()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            Main main = run.Main;
            LedSettings led = ctl.OpenStrips(run);
            led.OnColor1Clicked();
            Assert.True(main.colorpickerGO.activeInHierarchy);

            // Hexagon dragged from the top (red) to the bottom: hue 0.5, cyan, mixed at the
            // triangle's centre (0.537 cyan + 0.231 white, rounded down).
            Drag(run, main.outerColorSelector, new Vector2(0, 150), new Vector2(0, -150));
            Assert.Equal("59,195,195", Chip(led));
            // Triangle dragged to near its black corner: 0.028 cyan + 0.012 white.
            Drag(run, main.innerColorSelector, new Vector2(-150, -150), new Vector2(150, -150));
            Assert.Equal("3,10,10", Chip(led));

            // Long press on preset 1 stores the colour; short press on preset 2 (black) applies it.
            PresetButton preset1 = main.preset_1_image.GetComponent<PresetButton>();
            preset1.OnPointerDown(null);
            run.RunFor(0.7f);
            preset1.OnPointerUp(null);
            Assert.Equal("3,10,10", Rgb(main.preset_1_image.color));
            Press(run, main.preset_2_image.GetComponent<PresetButton>());
            Assert.Equal("0,0,0", Chip(led));
            Press(run, preset1);
            Assert.Equal("3,10,10", Chip(led));

            main.OnSendenButton();
            Assert.Contains(" c1=3,10,10 ", ctl.WaitFor(l => l.StartsWith("K strip=1"), 5, run));

            run.Restart();
            run.RunFor(0.3f);
            Assert.Equal("3,10,10", Rgb(run.Main.preset_1_image.color));
        }
    }

    [Fact]
    public void ClockSendsTheHourPixelsEveryHalfSecond()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            LedSettings led = ctl.OpenStrips(run);
            led.effekt.value = Effekte.getEffektDropdownIndex(Main.Part.DIGITAL, 38);
            led.OnEffektDropdown();
            Assert.Equal("24", led.ledAnzahlInput.text);  // 30 LEDs held at 24
            Assert.True(led.clockContainer.activeInHierarchy);
            foreach (string[] entry in new[] { new[] { "5", "12" }, new[] { "50", "24" }, new[] { "61", "60" } })
            {
                run.RunFor(0.1f);
                led.ledAnzahlInput.text = entry[0];
                led.OnLedAnzahlInput();
                Assert.Equal(entry[1], led.ledAnzahlInput.text);
            }

            // 60 LEDs, hour mode, pixel setting on: the hour's five pixels (hour - 1) * 5 .. + 4 in colour 1.
            ctl.Clear();
            run.RunFor(2.1f);
            string[] frames = ctl.Lines.Where(l => l.StartsWith("T slot=0 po2=8 count=256 px=")).ToArray();
            Assert.InRange(frames.Length, 2, 6);
            int hour = DateTime.Now.Hour % 12 == 0 ? 12 : DateTime.Now.Hour % 12;
            string px = frames.Last().Substring(frames.Last().IndexOf("px=") + 3);
            Assert.Equal(Pixels(256, (hour - 1) * 5, hour * 5 - 1, "ff0000"), px);

            // Sent at 24 LEDs, then the minute setting (60 LEDs) left unsent: opened after a
            // restart, the strip is held at 60 LEDs.
            run.Type(led.ledAnzahlInput, "24", led.OnLedAnzahlInput);
            run.Main.OnSendenButton();
            ctl.WaitFor(l => l.StartsWith("K strip=1 ") && l.Contains(" leds=24 "), 5, run);
            led.minuteToggle.isOn = true;
            led.OnMinuteToggle();
            run.Restart();
            ctl.OpenStrips(run);
            run.Main.OnSendenButton();
            Assert.Contains(" leds=60 ", ctl.WaitFor(l => l.StartsWith("K strip=1 "), 5, run));
        }
    }

    [Fact]
    public void FixedBitmapSendsTheStripsOwnBuffer()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            Main main = run.Main;
            ctl.OpenStrips(run);
            main.led_2_preview.OnPanelClicked();
            run.RunFor(0.3f);
            main.led_settings.effekt.value = Effekte.getEffektDropdownIndex(Main.Part.DIGITAL, 38);
            main.led_settings.OnEffektDropdown();
            string clock = ctl.WaitFor(l => l.StartsWith("T slot=1 po2=7"), 3, run);

            // Strip 2's own buffer goes out, holding the clock's pixels (strip 1's buffer is
            // empty).
            main.bitmapFixedToggle.isOn = true;
            main.OnBitmapFixedToggle();
            string fixedLine = ctl.WaitFor(l => l.StartsWith("Q "), 3, run);
            string px = clock.Substring(clock.IndexOf("px=") + 3);
            Assert.Equal("Q slot=1 count=256 px=" + px + new string('0', 1536 - px.Length), fixedLine);
            Assert.Contains("ff0000", px);
        }
    }

    [Fact]
    public void HsvSectorsAndBarycentricWeights()
    {
        // A quarter into each sector at full saturation, the wrap-around below 0 and from 1.
        Assert.Equal("255,64,0", Rgb(Main.HSVToRGB(0.25f / 6, 1, 1)));
        Assert.Equal("191,255,0", Rgb(Main.HSVToRGB(1.25f / 6, 1, 1)));
        Assert.Equal("0,255,64", Rgb(Main.HSVToRGB(2.25f / 6, 1, 1)));
        Assert.Equal("0,191,255", Rgb(Main.HSVToRGB(3.25f / 6, 1, 1)));
        Assert.Equal("64,0,255", Rgb(Main.HSVToRGB(4.25f / 6, 1, 1)));
        Assert.Equal("255,0,191", Rgb(Main.HSVToRGB(5.25f / 6, 1, 1)));
        Assert.Equal("255,0,64", Rgb(Main.HSVToRGB(-0.25f / 6, 1, 1)));
        Assert.Equal("255,64,0", Rgb(Main.HSVToRGB(6.25f / 6, 1, 1)));
        Assert.Equal("255,0,0", Rgb(Main.HSVToRGB(1f, 1, 1)));
        // Saturation and value below 1: grey and black.
        Assert.Equal("102,204,204", Rgb(Main.HSVToRGB(0.5f, 0.5f, 0.8f)));
        Assert.Equal("153,153,153", Rgb(Main.HSVToRGB(0.3f, 0, 0.6f)));
        Assert.Equal("0,0,0", Rgb(Main.HSVToRGB(0.3f, 1, 0)));

        // Weights of the corners a (0, 0.125), b and c (±0.145, -0.145), the centroid and a point
        // outside below the base.
        Assert.Equal("1,0,0", Weights(0, 0.125f));
        Assert.Equal("0,1,0", Weights(-0.145f, -0.145f));
        Assert.Equal("0,0,1", Weights(0.145f, -0.145f));
        Assert.Equal("0.333,0.333,0.333", Weights(0, -0.055f));
        Assert.Equal("-0.5,0.75,0.75", Weights(0, -0.28f));
    }

    [Fact]
    public void ClockPixelRangesAndBlink()
    {
        using (SceneRun run = new SceneRun(false))
        {
            run.RunFor(0.1f);
            Main main = run.Main;
            RainPOW pow = main.rainPOW;
            typeof(Main).GetField("DEBUG_CLOCK", Private).SetValue(main, true);
            byte[] buffer = (byte[])typeof(Main).GetField("bitmap256_Array1", Private).GetValue(main);
            pow.SetEffektNummer(Main.Part.DIGITAL, 1, 38);
            pow.SetColorFor(Main.Part.DIGITAL, 1, 1, 10, 20, 30);
            pow.SetColorFor(Main.Part.DIGITAL, 1, 2, 40, 50, 60);
            main.debugHourSlider.value = 2;    // 3 o'clock
            main.debugMinuteSlider.value = 6;  // minute 7 lights pixel 6
            Func<int, string> lit = count =>
            {
                pow.SetLedCount(1, count);
                typeof(Main).GetMethod("UpdateLedClock", Private).Invoke(main, null);
                return string.Join(",", Enumerable.Range(0, 256).Where(p => buffer[p * 3] + buffer[p * 3 + 1] + buffer[p * 3 + 2] > 0));
            };

            // Hours, one section per hour, in colour 1; never blinks.
            Assert.Equal("2", lit(12));
            Assert.Equal("4,5", lit(24));
            Assert.Equal("10,11,12,13,14", lit(60));
            Assert.Equal("10,11,12,13,14", lit(60));
            Assert.Equal("10,20,30", string.Join(",", buffer.Skip(30).Take(3)));
            main.clockPixelSetting[0] = 0;
            Assert.Equal(Range(0, 14), lit(60));
            main.debugHourSlider.value = 11;   // 12 o'clock: the last section
            Assert.Equal(Range(0, 59), lit(60));
            main.clockPixelSetting[0] = 1;
            Assert.Equal("55,56,57,58,59", lit(60));

            // Minutes in colour 2: the last lit pixel blinks from one call to the next.
            main.clockHourSetting[0] = 0;
            main.clockMinuteSetting[0] = 1;
            string[] single = { lit(60), lit(60) };
            Assert.Equal(new[] { "", "6" }, single.OrderBy(s => s));
            if (single[1] == "")
                lit(60);
            Assert.Equal("40,50,60", string.Join(",", buffer.Skip(18).Take(3)));
            main.clockPixelSetting[0] = 0;
            Assert.Equal(new[] { Range(0, 5), Range(0, 6) }, new[] { lit(60), lit(60) }.OrderBy(s => s.Length));
        }
    }

    static void Drag(SceneRun run, MonoBehaviour picker, Vector2 from, Vector2 to)
    {
        Input.mousePosition = new Vector3(from.x, from.y, 0);
        ((IPointerDownHandler)picker).OnPointerDown(null);
        run.RunFor(0.1f);
        Input.mousePosition = new Vector3(to.x, to.y, 0);
        run.RunFor(0.1f);
        ((IPointerUpHandler)picker).OnPointerUp(null);
    }

    static void Press(SceneRun run, PresetButton preset)
    {
        preset.OnPointerDown(null);
        run.RunFor(0.1f);
        preset.OnPointerUp(null);
    }

    // The colour chip's colour, checked against the R/G/B inputs beside it.
    static string Chip(LedSettings led)
    {
        string rgb = Rgb(led.color1_chip.color);
        Assert.Equal(rgb, led.color1_R.text + "," + led.color1_G.text + "," + led.color1_B.text);
        return rgb;
    }

    static string Rgb(Color c)
    {
        return Mathf.RoundToInt(c.r * 255) + "," + Mathf.RoundToInt(c.g * 255) + "," + Mathf.RoundToInt(c.b * 255);
    }

    static string Weights(float x, float y)
    {
        float u = 0, v = 0, w = 0;
        Main.Barycentric(new Vector2(x, y), ref u, ref v, ref w);
        // + 0 turns a rounded -0 into 0.
        return (Math.Round(u, 3) + 0) + "," + (Math.Round(v, 3) + 0) + "," + (Math.Round(w, 3) + 0);
    }

    static string Range(int first, int last)
    {
        return string.Join(",", Enumerable.Range(first, last - first + 1));
    }

    // HEX of count pixels, pixels first..last lit in rgb, the rest dark.
    static string Pixels(int count, int first, int last, string rgb)
    {
        return string.Concat(Enumerable.Range(0, count).Select(p => p >= first && p <= last ? rgb : "000000"));
    }
}
