// Replacement for outside code (PowerGif's GifFrame): written from its callers; one composed frame.
using UnityEngine;

namespace Assets.GifAssets.PowerGif
{
    public class GifFrame
    {
        public Texture2D Texture;
        public float Delay; // seconds
    }
}
