// Stand-in for UnityEngine.ImageConversion: decodes PNG/JPEG bytes with SkiaSharp into a Texture2D.
using SkiaSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // Resizes tex to the image's size; rows go bottom-up, as in Unity textures. False if the bytes don't decode.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            using SKCodec codec = SKCodec.Create(new SKMemoryStream(data));
            if (codec == null) return false;
            SKImageInfo info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using SKBitmap bmp = new SKBitmap(info);
            SKCodecResult res = codec.GetPixels(info, bmp.GetPixels());
            if (res != SKCodecResult.Success && res != SKCodecResult.IncompleteInput) return false;
            tex.Reinitialize(info.Width, info.Height);
            byte[] p = bmp.Bytes;
            for (int y = 0; y < info.Height; y++)
                for (int x = 0; x < info.Width; x++)
                {
                    int i = ((info.Height - 1 - y) * info.Width + x) * 4;
                    tex.pixels[y * info.Width + x] = new Color(p[i] / 255f, p[i + 1] / 255f, p[i + 2] / 255f, p[i + 3] / 255f);
                }
            return true;
        }
    }
}
