// Digital strips, analog strips and unsent changes, then the rules they rest on: the strip
// frames' layout, the effect lists' index <-> number mapping, the send dialog's channel and the
// analog music flag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LedStripTests
{
    static string Label(Component preview, string name) => SceneRun.Child<Text>(preview, name).text;

    /// <summary>
    /// Returns the chip's color as R,G,B rounded to 0..255, or "off" when the chip object itself is
    /// inactive.
    /// </summary>
    static string Chip(Component preview, int n)
    {
        Image chip = SceneRun.Child<Image>(preview, "Col" + n + "_Chip");
        Color c = chip.color;
        return chip.gameObject.activeSelf ? $"{Mathf.RoundToInt(c.r * 255)},{Mathf.RoundToInt(c.g * 255)},{Mathf.RoundToInt(c.b * 255)}" : "off";
    }

    /// <summary>
    /// Holds LeftShift for one frame before the clicks so the held key is seen, then releases it
    /// and lets the panels update.
    /// </summary>
    static void ShiftClick(SceneRun run, params LedPreview[] previews)
    {
        Input.keysHeld.Add(KeyCode.LeftShift);
        run.RunFor(0.05f);
        foreach (LedPreview p in previews)
            p.OnPanelClicked();
        Input.keysHeld.Clear();
        run.RunFor(0.2f);
    }

    [Fact]
    public void DigitalStripsAreShownEditedSentAndKeepTheirNames()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            Main main = run.Main;
            LedPreview p1 = main.led_1_preview;
            LedSettings ls = ctl.OpenStrips(run);
            Assert.Equal("Digital 1", Label(p1, "Name"));
            Assert.Equal("Digital 4", Label(main.led_4_preview, "Name"));
            Assert.Equal("30/GRB", Label(p1, "Info"));
            Assert.Equal("Sensor 1 / 2 Farben", Label(p1, "Effekt_Name"));
            // Only two chips show for the default effect.
            Assert.Equal(new[] { "255,0,0", "0,255,0", "off" }, new[] { Chip(p1, 1), Chip(p1, 2), Chip(p1, 3) });

            run.Type(ls.nameInput, "Desk", ls.OnNameInput);
            Assert.Equal("Desk", Label(p1, "Name"));
            // Each pair is typed text and the text shown afterwards: letters and empty both become
            // 0, and 5000 is clamped to 768.
            foreach (string[] entry in new[] { new[] { "abc", "0" }, new[] { "", "0" }, new[] { "5000", "768" } })
            {
                run.Type(ls.ledAnzahlInput, entry[0], ls.OnLedAnzahlInput);
                Assert.Equal(entry[1], ls.ledAnzahlInput.text);
            }
            // Order value 5 later shows as BGR in the Info label.
            ls.ledRgbOrder.value = 5;
            ls.OnRgbOrderDropdown();
            // Digital strips offer 40 effects; index 11 is Color Change, which is sent as effect
            // number 14.
            Assert.Equal(40, ls.effekt.options.Count);
            Assert.Equal("Color Change", ls.effekt.options[11].text);
            ls.effekt.value = 11;
            ls.OnEffektDropdown();
            // This effect shows parameter A and a second color but hides the third.
            Assert.True(ls.paramAcontainer.activeSelf && ls.color2container.activeSelf && !ls.color3container.activeSelf);
            run.Type(ls.color1_R, "12", ls.OnColor1_R);
            run.Type(ls.color1_G, "34", ls.OnColor1_G);
            // 300 is clamped to 255.
            run.Type(ls.color1_B, "300", ls.OnColor1_B);
            Assert.Equal("255", ls.color1_B.text);
            // Slider value 7 is sent as a=70.
            ls.paramA_slider.value = 7;
            ls.OnParamASlider();
            // The active toggle sends its E frame at once, without Send: 202 when off, 0 when on.
            ls.activeToggle.isOn = false;
            ls.OnActiveToggle();
            ctl.WaitFor(l => l == "E strip=1 value=202", 3, run);
            ls.activeToggle.isOn = true;
            ls.OnActiveToggle();
            ctl.WaitFor(l => l == "E strip=1 value=0", 3, run);

            // Color 3 was never edited but still goes out with its stored 0,0,255 even though the
            // effect hides it.
            string sent = " c1=12,34,255 c2=0,255,0 c3=0,0,255 effect=14 a=70 b=0 c=0 leds=768 order=5";
            main.OnSendenButton();
            // Digital strip 1's edits go out as frame K; strips 2 to 4 use L, M and N.
            ctl.WaitFor(l => l == "K strip=1" + sent, 3, run);
            Assert.Equal("768/BGR", Label(p1, "Info"));
            Assert.Equal("Color Change", Label(p1, "Effekt_Name"));
            Assert.Equal("12,34,255", Chip(p1, 1));

            // Shift-click adds strips 3 and 4; Send copies strip 1's settings to them.
            ShiftClick(run, main.led_3_preview, main.led_4_preview);
            Assert.Equal(Main.activeColor, SceneRun.Child<Image>(main.led_4_preview, "Panel").color);
            // Clearing here lets the checks see only the copies: N for strip 4, M for strip 3, and
            // no L, since strip 2 was not picked.
            ctl.Clear();
            main.OnSendenButton();
            ctl.WaitFor(l => l == "N strip=4" + sent, 3, run);
            Assert.Contains("M strip=3" + sent, ctl.Lines);
            Assert.DoesNotContain(ctl.Lines, l => l.StartsWith("L "));

            // After Restart the name and strip 3's copied count and order are still there.
            run.Restart();
            ctl.OpenStrips(run);
            Assert.Equal("Desk", Label(run.Main.led_1_preview, "Name"));
            Assert.Equal("768/BGR", Label(run.Main.led_3_preview, "Info"));
        }
    }

    [Fact]
    public void AnalogStripsAreShownEditedSentAndKeepTheirNames()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            Main main = run.Main;
            LedPreview p1 = main.led_1_preview;
            LedSettings ls = ctl.OpenStrips(run, true);
            Assert.Equal("Analog 1", Label(p1, "Name"));
            // Analog strips show no count or order, so Info is empty and both inputs are hidden.
            Assert.Equal("", Label(p1, "Info"));
            Assert.Equal("Sensor 1 / 2 Farben", Label(p1, "Effekt_Name"));
            Assert.Equal(new[] { "255,0,0", "0,255,0", "off" }, new[] { Chip(p1, 1), Chip(p1, 2), Chip(p1, 3) });
            Assert.False(ls.ledAnzahlInput.gameObject.activeSelf || ls.ledRgbOrder.gameObject.activeSelf);

            run.Type(ls.nameInput, "Shelf", ls.OnNameInput);
            Assert.Equal("Shelf", Label(p1, "Name"));
            // Analog strips have 13 effects; index 9, Color Change, is sent as effect 10.
            Assert.Equal(13, ls.effekt.options.Count);
            Assert.Equal("Color Change", ls.effekt.options[9].text);
            ls.effekt.value = 9;
            ls.OnEffektDropdown();
            run.Type(ls.color2_R, "7", ls.OnColor2_R);
            run.Type(ls.color2_G, "8", ls.OnColor2_G);
            // Negative color values are clamped to 0.
            run.Type(ls.color2_B, "-4", ls.OnColor2_B);
            Assert.Equal("0", ls.color2_B.text);
            ls.paramA_slider.value = 3;
            ls.OnParamASlider();
            ls.activeToggle.isOn = false;
            ls.OnActiveToggle();
            // Analog strip 1's E frame uses strip number 5, where digital strip 1 used 1.
            ctl.WaitFor(l => l == "E strip=5 value=202", 3, run);
            ls.activeToggle.isOn = true;
            ls.OnActiveToggle();
            ctl.WaitFor(l => l == "E strip=5 value=0", 3, run);

            // Unlike digital frames this one has no leds or order fields.
            string sent = " c1=255,0,0 c2=7,8,0 c3=0,0,255 effect=10 a=30 b=0 c=0";
            main.OnSendenButton();
            ctl.WaitFor(l => l == "A strip=1" + sent, 3, run);
            Assert.Equal("Color Change", Label(p1, "Effekt_Name"));
            Assert.Equal("7,8,0", Chip(p1, 2));

            // With strip 3 added, Send sends frame C for it and frame A again for strip 1.
            ShiftClick(run, main.led_3_preview);
            ctl.Clear();
            main.OnSendenButton();
            ctl.WaitFor(l => l == "C strip=3" + sent, 3, run);
            Assert.Contains("A strip=1" + sent, ctl.Lines);

            run.Restart();
            ctl.OpenStrips(run, true);
            Assert.Equal("Shelf", Label(run.Main.led_1_preview, "Name"));
        }
    }

    // The dialog's Send sends the edited strip, not the one just picked.
    [Fact]
    public void UnsentChangesAskAndSendTheEditedStripOrDropThem()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            Main main = run.Main;
            LedSettings ls = ctl.OpenStrips(run);
            // An edit on strip 3 followed by a click on strip 1 raises the dialog.
            main.led_3_preview.OnPanelClicked();
            run.RunFor(0.2f);
            run.Type(ls.color1_G, "99", ls.OnColor1_G);
            main.led_1_preview.OnPanelClicked();
            run.RunFor(0.2f);
            Assert.True(main.dialogSendenGO.activeSelf);
            ctl.Clear();
            main.OnSendenSync();
            // M is strip 3's frame, carrying its red with the 99 typed for green.
            ctl.WaitFor(l => l.StartsWith("M strip=3 c1=255,99,0 "), 3, run);
            Assert.False(main.dialogSendenGO.activeSelf);

            // Cancel (here after picking another menu) sends nothing; no K line at all since the Clear.
            run.Type(ls.color1_B, "77", ls.OnColor1_B);
            main.OnAnalogSelected();
            run.RunFor(0.2f);
            Assert.True(main.dialogSendenGO.activeSelf);
            main.OnAbbrechenSync();
            run.RunFor(1f);
            Assert.False(main.dialogSendenGO.activeSelf);
            Assert.DoesNotContain(ctl.Lines, l => l.StartsWith("K ") || l.StartsWith("A "));
        }
    }

    [Fact]
    public void StripFramesCarryEachFieldInItsPlace()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            ctl.Connect(run);
            RainPOW r = run.Main.rainPOW;
            foreach (Main.Part part in new[] { Main.Part.DIGITAL, Main.Part.ANALOG })
            {
                // Analog values are offset by 100 so the two strips' frames can be told apart.
                int o = part == Main.Part.ANALOG ? 100 : 0;
                for (int c = 1; c <= 3; c++)
                    r.SetColorFor(part, 2, c, o + 3 * c - 2, o + 3 * c - 1, o + 3 * c);
                r.SetEffektNummer(part, 2, o + 10);
                r.SetParamA(part, 2, o + 11);
                r.SetParamB(part, 2, o + 12);
                r.SetParamC(part, 2, o + 13);
            }
            r.SetLedCount(2, 300);
            r.SetRgbOrder(2, 4);
            ctl.Clear();
            // Both frames go out in call order; waiting for L, the later one, lets the check
            // expect B first.
            r.SendLedDataStrip(Main.Part.ANALOG, 2);
            r.SendLedDataStrip(Main.Part.DIGITAL, 2);
            string dig = "L strip=2 c1=1,2,3 c2=4,5,6 c3=7,8,9 effect=10 a=11 b=12 c=13 leds=300 order=4";
            ctl.WaitFor(l => l.StartsWith("L "), 3, run);
            // With J polls removed exactly two lines remain; the analog B frame carries no leds or
            // order.
            Assert.Equal(new[] { "B strip=2 c1=101,102,103 c2=104,105,106 c3=107,108,109 effect=110 a=111 b=112 c=113", dig },
                ctl.Lines.Where(l => l != "J"));
        }
    }

    [Fact]
    public void EffectDropdownIndexAndEffectNumberMapBothWays()
    {
        using (SceneRun run = new SceneRun(false))
        {
            run.RunFor(0.05f);
            foreach (Main.Part part in new[] { Main.Part.DIGITAL, Main.Part.ANALOG })
            {
                int count = Effekte.getEffektCount(part);
                Assert.Equal(part == Main.Part.DIGITAL ? 40 : 13, count);
                List<int> numbers = new List<int>();
                for (int i = 0; i < count; i++)
                {
                    numbers.Add(Effekte.getEffektTeensyNr(part, i));
                    // Each dropdown index turns into an effect number and back to the same index.
                    Assert.Equal(i, Effekte.getEffektDropdownIndex(part, numbers[i]));
                }
                // The numbers are a permutation of 0 to count - 1, and the first nine indexes keep
                // numbers 0 to 8.
                Assert.Equal(Enumerable.Range(0, count), numbers.OrderBy(n => n));
                Assert.Equal(Enumerable.Range(0, 9), numbers.Take(9));
                // After the nine that keep their numbers the names run alphabetically (digital: up to Clock).
                List<string> named = Enumerable.Range(9, count - 9).Select(i => Effekte.getEffektname(part, i)).ToList();
                if (part == Main.Part.DIGITAL)
                    named.RemoveRange(named.Count - 2, 2);
                Assert.Equal(named.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), named);
                // 99 lies outside 0 to count - 1 and maps to index 0.
                Assert.Equal(0, Effekte.getEffektDropdownIndex(part, 99));
            }
            // Digital index 9 is number 23 and index 38 keeps 38; analog index 9 is 10 and number
            // 9 sits at index 11.
            Assert.Equal(23, Effekte.getEffektTeensyNr(Main.Part.DIGITAL, 9));
            Assert.Equal(38, Effekte.getEffektTeensyNr(Main.Part.DIGITAL, 38));
            Assert.Equal(10, Effekte.getEffektTeensyNr(Main.Part.ANALOG, 9));
            Assert.Equal(11, Effekte.getEffektDropdownIndex(Main.Part.ANALOG, 9));
        }
    }

    // On analog strip N, sound off and choosing an effect without audio
    // clear that strip's music flag (C); digital strip N's C stays as it was.
    [Fact]
    public void AnalogMusicOffClearsOnlyTheAnalogStrip()
    {
        using (ControllerRun ctl = new ControllerRun())
        using (SceneRun run = new SceneRun())
        {
            // The scene gets a sound buffer of 8820 zero bytes before the analog panel opens.
            run.Sound(new byte[8820]);
            Main main = run.Main;
            RainPOW r = main.rainPOW;
            LedSettings ls = ctl.OpenStrips(run, true);
            main.led_2_preview.OnPanelClicked();
            run.RunFor(0.2f);
            // Digital strip 2's C is set to 77 to show later that the analog buttons leave it
            // alone.
            r.SetParamC(Main.Part.DIGITAL, 2, 77);
            // Each audio button press toggles music: first on, writing the marker into analog C,
            // then off, writing 0.
            ls.OnAudioButton();
            Assert.Equal(RainPOW.LED_MUSIC_MARKER, r.GetParamC(Main.Part.ANALOG, 2));
            ls.OnAudioButton();
            Assert.Equal(new[] { 0, 77 }, new[] { r.GetParamC(Main.Part.ANALOG, 2), r.GetParamC(Main.Part.DIGITAL, 2) });

            // Music is turned on once more so the effect change can be seen clearing it.
            ls.OnAudioButton();
            // The index for analog effect number 12 is looked up rather than hard-coded.
            ls.effekt.value = Effekte.getEffektDropdownIndex(Main.Part.ANALOG, 12);
            ls.OnEffektDropdown();
            Assert.False(ls.audioContainer.activeSelf);
            Assert.Equal(new[] { 0, 77 }, new[] { r.GetParamC(Main.Part.ANALOG, 2), r.GetParamC(Main.Part.DIGITAL, 2) });
        }
    }
}
