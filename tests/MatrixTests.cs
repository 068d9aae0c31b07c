// The LED matrix (effect 39): a PNG and a GIF loaded on digital strip 1 through the file
// dialog, sent as #T frames in each layout's LED order; size/start clamps, X/Y scrolling, GIF
// frames at the animation speed. AnimatedImage plays a GIF on an Image and loops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Assets.GifAssets.PowerGif;
using SkiaSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatrixTests
{
    // 2x2, top row red, green; bottom row blue, white (0.1 s); frame 2 paints the top-left white (0.5 s).
    const string GifHex = "47494638396102000200810000ff000000ff000000ffffffff21f904040a0000002c0000000002000200000204044371050021f90404320000002c00000000010001000002025c01003b";
    static readonly uint[,] GifA = { { 0xff0000, 0x00ff00 }, { 0x0000ff, 0xffffff } };
    static readonly uint[,] GifB = { { 0xffffff, 0x00ff00 }, { 0x0000ff, 0xffffff } };

    [Fact]
    public void LedMatrixSendsPngAndGifInLayoutOrder()
    {
        uint[,] png = new uint[8, 8]; // [row from the top, x], every pixel different
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++)
                png[y, x] = (uint)((x * 30 + 5) << 16 | (y * 30 + 7) << 8 | (x + y) * 12 + 1);
        string dir = Directory.CreateTempSubdirectory("matrix").FullName;
        TextReader stdin = Console.In;
        try
        {
            using (ControllerRun ctl = new ControllerRun())
            using (SceneRun run = new SceneRun())
            {
                Main main = run.Main;
                LedSettings led = ctl.OpenStrips(run);
                led.effekt.value = Effekte.getEffektDropdownIndex(Main.Part.DIGITAL, 39);
                led.OnEffektDropdown();
                run.RunFor(0.1f);
                main.OnSendenButton();
                ctl.WaitFor(l => l.StartsWith("K strip=1 ") && l.Contains(" effect=39 ") && l.Contains(" leds=64 "), 5, run);
                Assert.True(led.matrixContainer.activeInHierarchy);

                // PNG: layout 0 (columns), then the other layout (rows)
                Load(run, led, Path.Combine(dir, "image.png"), Png(png));
                ctl.WaitFor(l => l == Frame(6, Px(png, 8, 8, 8, 8, 0, 0, 0)), 5, run);
                AssertPreview(led, png, 8, 0);
                led.matrixLayout.value = 1;
                led.OnMatrixLayoutDropdown();
                ctl.WaitFor(l => l == Frame(6, Px(png, 8, 8, 8, 8, 0, 0, 1)), 5, run);

                // Size at most 256 LEDs, start within the image
                run.Type(led.matrixSizeX, "99", led.OnSizeXInput);
                Assert.Equal("32", led.matrixSizeX.text);
                ctl.WaitFor(l => l.StartsWith("K strip=1 ") && l.Contains(" leds=256 "), 5, run);
                run.Type(led.matrixSizeX, "0", led.OnSizeXInput);
                Assert.Equal("1", led.matrixSizeX.text);
                run.Type(led.matrixSizeX, "4", led.OnSizeXInput);
                run.Type(led.matrixStartX, "9", led.OnStartXInput);
                Assert.Equal("4", led.matrixStartX.text);
                run.Type(led.matrixStartY, "-1", led.OnStartYInput);
                Assert.Equal("0", led.matrixStartY.text);
                AssertPreview(led, png, 4, 4);
                ctl.WaitFor(l => l.StartsWith(Frame(6, Px(png, 4, 8, 8, 8, 4, 0, 1))), 5, run);

                // X scrolling moves the window right a column per step, wrapping; then Y scrolling
                led.animXDropdown.value = 1;
                led.OnAnimXDropdown();
                ctl.WaitFor(l => l.StartsWith(Frame(6, Px(png, 4, 8, 8, 8, 5, 0, 1))), 5, run);
                ctl.WaitFor(l => l.StartsWith(Frame(6, Px(png, 4, 8, 8, 8, 6, 0, 1))), 5, run);
                led.animXDropdown.value = 0;
                led.OnAnimXDropdown();
                led.animYDropdown.value = 1;
                led.OnAnimYDropdown();
                ctl.WaitFor(l => l.StartsWith(Frame(6, Px(png, 4, 8, 8, 8, 4, 1, 1))), 5, run);
                ctl.WaitFor(l => l.StartsWith(Frame(6, Px(png, 4, 8, 8, 8, 4, 2, 1))), 5, run);
                led.animYDropdown.value = 0;
                led.OnAnimYDropdown();

                // GIF on the 4x8 matrix (padded black): both frames sent in turn, in either layout
                Load(run, led, Path.Combine(dir, "anim.gif"), Convert.FromHexString(GifHex));
                ctl.WaitFor(l => l == Frame(5, Px(GifA, 4, 8, 4, 8, 0, 0, 1)), 5, run);
                ctl.WaitFor(l => l == Frame(5, Px(GifB, 4, 8, 4, 8, 0, 0, 1)), 5, run);
                led.matrixLayout.value = 0;
                led.OnMatrixLayoutDropdown();
                string a = Frame(5, Px(GifA, 4, 8, 4, 8, 0, 0, 0)), b = Frame(5, Px(GifB, 4, 8, 4, 8, 0, 0, 0));
                // speed 5 steps every 0.7 s, speed 10 every 0.2 s
                Assert.InRange(Frames(ctl, run, a, b), 1, 3);
                led.animSpeedSlider.value = 10;
                led.OnAnimSpeedChanged();
                Assert.InRange(Frames(ctl, run, a, b), 5, 8);

                // A capital extension is a GIF too; a PNG in a folder named like a GIF, wider than
                // the 512-pixel black texture, is a still image.
                Load(run, led, Path.Combine(dir, "ANIM.GIF"), Convert.FromHexString(GifHex));
                ctl.Clear();
                ctl.WaitFor(l => l == b, 5, run);
                uint[,] wide = new uint[8, 520];
                for (int i = 0; i < wide.Length; i++) wide[i / 520, i % 520] = 0x336699;
                Load(run, led, Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "more.gif")).FullName, "wide.png"), Png(wide));
                ctl.WaitFor(l => l.StartsWith(Frame(8, string.Concat(Enumerable.Repeat("336699", 32)))), 5, run);
                Assert.DoesNotContain("Exception", run.Output);

                // A count that doesn't fit the 4x8 matrix, sent: opened after a restart, the strip
                // takes the matrix's 32 LEDs.
                run.Type(led.ledAnzahlInput, "30", led.OnLedAnzahlInput);
                main.OnSendenButton();
                ctl.WaitFor(l => l.StartsWith("K strip=1 ") && l.Contains(" leds=30 "), 5, run);
                run.Restart();
                ctl.OpenStrips(run);
                run.Main.OnSendenButton();
                Assert.Contains(" leds=32 ", ctl.WaitFor(l => l.StartsWith("K strip=1 "), 5, run));
            }
        }
        finally
        {
            Console.SetIn(stdin);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AnimatedImageShowsEachFrameForItsDelayAndLoops()
    {
        byte[] bytes = Convert.FromHexString(GifHex);
        bytes[29] = 1; // frame 1: 0.01 s, played as 0.1 s
        using (SceneRun run = new SceneRun(false))
        {
            GameObject go = new GameObject("GifImage", typeof(RectTransform));
            Image image = go.AddComponent<Image>();
            AnimatedImage anim = go.AddComponent<AnimatedImage>();
            run.RunFor(0.05f); // started with no Gif, as in a loaded scene
            List<GifFrame> frames = Gif.DecodeIterator(bytes).ToList();
            anim.Play(new Gif(frames));

            List<(float time, Sprite sprite)> shown = new List<(float, Sprite)>();
            while (shown.Count < 7)
            {
                run.RunFor(0.005f);
                if (shown.Count == 0 || shown[^1].sprite != image.sprite)
                    shown.Add((Time.realtimeSinceStartup, image.sprite));
            }
            for (int i = 0; i < 6; i++)
            {
                Texture2D tex = shown[i].sprite.texture;
                Assert.Same(frames[i % 2].Texture, tex);
                Assert.Equal(i % 2 == 0 ? Color.red : Color.white, tex.GetPixel(0, 1));
                Assert.Equal(new Color(0, 1, 0, 1), tex.GetPixel(1, 1));
                float seconds = shown[i + 1].time - shown[i].time;
                if (i % 2 == 0)
                    Assert.InRange(seconds, 0.08f, 0.3f);
                else
                    Assert.InRange(seconds, 0.45f, 0.8f);
            }
        }
    }

    // LED i's colour as hex: layout 0 snakes down the first column, up the next; any other layout
    // snakes along the top row left to right, the next right to left. (ox, oy) shift the window in
    // the texW x texH texture, counted from its bottom-left, wrapping; the image sits at the bottom-left.
    static string Px(uint[,] img, int w, int h, int texW, int texH, int ox, int oy, int layout)
    {
        int imgH = img.GetLength(0), imgW = img.GetLength(1);
        StringBuilder hex = new StringBuilder();
        for (int i = 0; i < w * h; i++)
        {
            int x, top;
            if (layout == 0)
            {
                x = i / h;
                top = x % 2 == 0 ? i % h : h - 1 - i % h;
            }
            else
            {
                top = i / w;
                x = top % 2 == 0 ? i % w : w - 1 - i % w;
            }
            int tx = (x + ox) % texW, ty = (h - 1 - top + oy) % texH;
            hex.Append((tx < imgW && ty < imgH ? img[imgH - 1 - ty, tx] : 0).ToString("x6"));
        }
        return hex.ToString();
    }

    static string Frame(int po2, string px)
    {
        return "T slot=0 po2=" + po2 + " count=" + (1 << po2) + " px=" + px;
    }

    // Counts the frames sent in 1.4 s; each is frame a or b and differs from the one before.
    static int Frames(ControllerRun ctl, SceneRun run, string a, string b)
    {
        run.RunFor(0.3f);
        ctl.Clear();
        run.RunFor(1.4f);
        List<string> sent = ctl.Lines.Where(l => l.StartsWith("T ")).ToList();
        for (int i = 0; i < sent.Count; i++)
        {
            Assert.True(sent[i] == a || sent[i] == b, sent[i]);
            Assert.True(i == 0 || sent[i] != sent[i - 1]);
        }
        return sent.Count;
    }

    // The panel's preview holds the w x 8 crop of the 8-row image from column ox.
    static void AssertPreview(LedSettings led, uint[,] img, int w, int ox)
    {
        Texture2D tex = led.previewImage.sprite.texture;
        Assert.Equal((w, 8), (tex.width, tex.height));
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < w; x++)
            {
                Color c = tex.GetPixel(x, 7 - y);
                uint rgb = (uint)(Mathf.RoundToInt(c.r * 255) << 16 | Mathf.RoundToInt(c.g * 255) << 8 | Mathf.RoundToInt(c.b * 255));
                Assert.Equal(img[y, x + ox], rgb);
            }
    }

    // Load Image, with the path typed into the console dialog.
    static void Load(SceneRun run, LedSettings led, string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
        Console.SetIn(new StringReader(path + "\n"));
        led.OnLoadImageClicked();
        run.RunFor(0.3f);
    }

    static byte[] Png(uint[,] img)
    {
        using SKBitmap bmp = new SKBitmap(img.GetLength(1), img.GetLength(0), SKColorType.Rgba8888, SKAlphaType.Unpremul);
        for (int y = 0; y < bmp.Height; y++)
            for (int x = 0; x < bmp.Width; x++)
                bmp.SetPixel(x, y, new SKColor((byte)(img[y, x] >> 16), (byte)(img[y, x] >> 8), (byte)img[y, x]));
        using SKData data = bmp.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
