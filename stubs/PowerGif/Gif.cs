// Replacement for outside code (PowerGif's Gif): written from its callers; decodes GIF frames with SkiaSharp.
using System.Collections.Generic;
using SkiaSharp;
using UnityEngine;

namespace Assets.GifAssets.PowerGif
{
    public class Gif
    {
        public List<GifFrame> Frames;

        public Gif(List<GifFrame> frames)
        {
            Frames = frames;
        }

        // Yields every frame fully composed (earlier frames under it), in order; rows bottom-up.
        public static IEnumerable<GifFrame> DecodeIterator(byte[] bytes)
        {
            using SKCodec codec = SKCodec.Create(new SKMemoryStream(bytes));
            SKImageInfo info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            SKCodecFrameInfo[] infos = codec.FrameInfo;
            List<SKBitmap> composed = new List<SKBitmap>();
            try
            {
                for (int f = 0; f < codec.FrameCount; f++)
                {
                    int required = f < infos.Length ? infos[f].RequiredFrame : -1;
                    SKBitmap bmp = required == -1 ? new SKBitmap(info) : composed[required].Copy();
                    if (required == -1) bmp.Erase(SKColors.Transparent);
                    composed.Add(bmp);
                    codec.GetPixels(info, bmp.GetPixels(), new SKCodecOptions(f, required));

                    byte[] p = bmp.Bytes;
                    Color[] colors = new Color[info.Width * info.Height];
                    for (int y = 0; y < info.Height; y++)
                        for (int x = 0; x < info.Width; x++)
                        {
                            int i = ((info.Height - 1 - y) * info.Width + x) * 4;
                            colors[y * info.Width + x] = new Color(p[i] / 255f, p[i + 1] / 255f, p[i + 2] / 255f, p[i + 3] / 255f);
                        }
                    Texture2D tex = new Texture2D(info.Width, info.Height);
                    tex.SetPixels(0, 0, info.Width, info.Height, colors);
                    tex.Apply();
                    yield return new GifFrame { Texture = tex, Delay = f < infos.Length ? infos[f].Duration / 1000f : 0f };
                }
            }
            finally
            {
                foreach (SKBitmap b in composed) b.Dispose();
            }
        }
    }
}
