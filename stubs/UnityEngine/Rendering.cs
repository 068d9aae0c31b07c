// Stand-in for Unity's rendering types. Nothing is drawn here: Camera, Shader, Material,
// RenderTexture, Graphics.Blit and LineRenderer only keep what they are given. Texture2D holds
// real pixels (row-major, row 0 at the bottom) and Sprite keeps its texture.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Draws nothing.
    public class Camera : Behaviour
    {
    }

    // Draws nothing; Find gives a shader of that name (the start's stand-in for an asset).
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    // Keeps its shader and the colours set on it; draws nothing.
    public class Material : Object
    {
        internal Shader shader;
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }
    }

    public class Texture : Object
    {
        internal int w;
        internal int h;

        public int width { get { return w; } }
        public int height { get { return h; } }
        public int anisoLevel { get; set; }
        public FilterMode filterMode { get; set; }
    }

    // Holds no pixels; nothing renders into it.
    public class RenderTexture : Texture
    {
    }

    public class Texture2D : Texture
    {
        internal Color[] pixels;

        public Texture2D(int width, int height)
        {
            Reinitialize(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        // New size, all pixels cleared (used by ImageConversion).
        internal void Reinitialize(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        // Coordinates outside the texture wrap around (Unity's default repeat mode).
        public Color GetPixel(int x, int y)
        {
            return pixels[((y % h + h) % h) * w + (x % w + w) % w];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++) Array.Copy(pixels, (y + row) * w + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            for (int row = 0; row < blockHeight; row++) Array.Copy(colors, row * blockWidth, pixels, (y + row) * w + x, blockWidth);
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Uploads to the GPU in Unity; the pixels are already in place here.
        public void Apply()
        {
        }

        // Unity fails on a block outside the texture.
        void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
                throw new ArgumentException("Texture rectangle is out of bounds");
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture };
        }
    }

    // Draws nothing.
    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
        {
        }
    }

    public class Renderer : Component
    {
    }

    // Keeps its widths, colours and points; draws nothing.
    public class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[2];

        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }

    public static class RectTransformUtility
    {
        // No camera: the point relative to the rect's centre, which is the transform's position.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - rect.position;
            return true;
        }
    }
}
