/*
 * Loads one image per LED channel 1–4 through SimpleFileBrowser, builds a matrix-ready texture
 * from it and shows a cropped preview. ShowLoadDialogCoroutine stores every GIF frame in the
 * channel's loadedFrames list, and frame 0 or the decoded still in loadedTexture. It then calls
 * CreateAdjustedImage, CreatePreviewImage and main.SendLedMatrixPixels in that order, because the
 * preview crops the adjusted texture. The per-channel arrays are indexed by kanalNr − 1, so
 * kanalNr must be 1 to 4 or the array access throws. The Get methods read adjustedTexture and
 * return 0 or black until imageLoaded is set for that channel.
 */
using Assets.GifAssets.PowerGif;
using SimpleFileBrowser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FileBrowserForImage : MonoBehaviour
{
    public Image previewImage;
    /// <summary>
    /// Cached in Start; CreatePreviewImage resizes it so the preview fits in 220 units.
    /// </summary>
    private RectTransform previewRT;

    [HideInInspector]
    public Texture2D[] loadedTexture = new Texture2D[4];
    [HideInInspector]
    public Texture2D[] adjustedTexture = new Texture2D[4];
    /// <summary>
    /// Kept per channel so the previous preview texture can be destroyed when a new one replaces
    /// it.
    /// </summary>
    Texture2D[] previewTexture = new Texture2D[4];
    [HideInInspector]
    public bool[] imageLoaded = new bool[4];

    [HideInInspector]
    public List<Texture2D> loadedFrames_1 = new List<Texture2D>(); //for gif animations
    [HideInInspector]
    public List<Texture2D> loadedFrames_2 = new List<Texture2D>(); //for gif animations
    [HideInInspector]
    public List<Texture2D> loadedFrames_3 = new List<Texture2D>(); //for gif animations
    [HideInInspector]
    public List<Texture2D> loadedFrames_4 = new List<Texture2D>(); //for gif animations

    private Main main;

    public Texture2D blackTexture;

    void Start()
    {
        // Main has to be on the same GameObject, because every successful load ends with a call to
        // it.
        main = GetComponent<Main>();
        previewRT = previewImage.rectTransform;

        // Restricts the dialog to the extensions the loader handles: GIFs by frame decoding and
        // the rest through ImageConversion.LoadImage.
        SimpleFileBrowser.FileBrowser.SetFilters(true, new SimpleFileBrowser.FileBrowser.Filter("Images", ".jpg", ".jpeg", ".png", ".gif"));
        SimpleFileBrowser.FileBrowser.SetDefaultFilter(".png");
        SimpleFileBrowser.FileBrowser.SetExcludedExtensions(".lnk", ".tmp", ".zip", ".rar", ".exe");

        FileBrowser.AddQuickLink("Users", "C:\\Users", null);
    }

    /// <summary>
    /// Waits for the dialog to close and does nothing if it was cancelled. Only the first selected
    /// path is loaded. The matrix size and start offsets are passed straight on to the adjust and
    /// preview steps.
    /// </summary>
    public System.Collections.IEnumerator ShowLoadDialogCoroutine(int kanalNr, int matrixX, int matrixY, int startX, int startY)
    {
        yield return FileBrowser.WaitForLoadDialog(false, false, null, "Load Image", "Load");
        if (FileBrowser.Success == true)
        {
            for (int i = 0; i < FileBrowser.Result.Length; i++) Debug.Log(FileBrowser.Result[i]);

            // The chosen channel's frame list is swapped for a new empty list before the file is
            // read, so frames from an earlier GIF are dropped; for a non-GIF the list stays empty.
            List<Texture2D> frames = loadedFrames_1;
            if (kanalNr == 1) { loadedFrames_1 = new List<Texture2D>(); frames = loadedFrames_1; }
            if (kanalNr == 2) { loadedFrames_2 = new List<Texture2D>(); frames = loadedFrames_2; }
            if (kanalNr == 3) { loadedFrames_3 = new List<Texture2D>(); frames = loadedFrames_3; }
            if (kanalNr == 4) { loadedFrames_4 = new List<Texture2D>(); frames = loadedFrames_4; }
            byte[] bytes = FileBrowserHelpers.ReadBytesFromFile(FileBrowser.Result[0]);

            // A GIF is detected by its file extension, not by content. Frame 0 becomes the still
            // texture, and all frames stay in the channel's list.
            if (Path.GetExtension(FileBrowser.Result[0]).Equals(".gif", StringComparison.OrdinalIgnoreCase))
            {
                foreach (GifFrame item in Gif.DecodeIterator(bytes))
                {
                    frames.Add( item.Texture);
                }
                // loadedTexture refers to the same Texture2D object as frames[0]. A GIF that
                // yields no frames makes frames[0] throw.
                loadedTexture[kanalNr - 1] = frames[0];
            }
            else

            {
                Texture2D texture2D = new Texture2D(2, 2);
                // LoadImage resizes the 2x2 placeholder to the decoded image's size. A file that
                // doesn't decode leaves the channel as it was.
                if (!ImageConversion.LoadImage(texture2D, bytes)) yield break;
                loadedTexture[kanalNr - 1] = texture2D;
            }

            // Set only once loadedTexture holds a texture, since both following methods return
            // early without it.
            imageLoaded[kanalNr - 1] = true;
            CreateAdjustedImage(kanalNr, matrixX, matrixY, startX, startY);
            CreatePreviewImage(kanalNr, matrixX, matrixY, startX, startY);

            main.SendLedMatrixPixels(kanalNr);
        }
    }

    /// <summary>
    /// Builds a canvas at least matrixX by matrixY and copies the image into its lower-left corner,
    /// where Unity's texture origin lies. A 10×8 image on a 16×16 matrix gives a 16×16 canvas, with
    /// columns 10–15 and rows 8–15 left as fill. A 64×32 image keeps its 64×32 size.
    /// </summary>
    public void CreateAdjustedImage(int kanalNr, int matrixX, int matrixY, int startX, int startY)
    {
        if (imageLoaded[kanalNr - 1] == false) return;

        Texture2D texture2D = loadedTexture[kanalNr - 1];

        int newTextureWidth = texture2D.width;
        if (newTextureWidth < matrixX) newTextureWidth = matrixX;
        int newTextureHeight = texture2D.height;
        if (newTextureHeight < matrixY) newTextureHeight = matrixY;

        Texture2D newTexture = new Texture2D(newTextureWidth, newTextureHeight, TextureFormat.RGBA32, false); //last bool = mipChain
        // The canvas is filled with blackTexture's colour, whatever the size of either.
        Color[] newtexturePixels = Enumerable.Repeat(blackTexture.GetPixel(0, 0), newTextureWidth * newTextureHeight).ToArray();
        newTexture.SetPixels(newtexturePixels, 0);
        newTexture.Apply();

        Color[] texturePixels = texture2D.GetPixels(0, 0, texture2D.width, texture2D.height);
        newTexture.SetPixels(0, 0, texture2D.width, texture2D.height, texturePixels);
        newTexture.Apply();

        // Textures aren't freed by garbage collection alone, so the old adjusted texture is
        // destroyed before its slot is overwritten.
        if (adjustedTexture[kanalNr - 1] != null) Destroy(adjustedTexture[kanalNr - 1]);
        adjustedTexture[kanalNr - 1] = newTexture;
    }

    /// <summary>
    /// Copies the matrixX by matrixY window starting at (startX, startY) out of the adjusted
    /// texture, so the window must lie inside it; the padding ensures this at offset 0,0. All
    /// channels share one preview sprite, so it shows whichever channel was processed last.
    /// </summary>
    public void CreatePreviewImage(int kanalNr, int matrixX, int matrixY, int startX, int startY)
    {
        if (imageLoaded[kanalNr - 1] == false) return;

        Texture2D texture = adjustedTexture[kanalNr - 1];

        Texture2D texture2D = new Texture2D(matrixX, matrixY, TextureFormat.RGBA32, false);
        texture2D.anisoLevel = 1;
        // Point filtering keeps each LED pixel a sharp block when the small texture is scaled up.
        texture2D.filterMode = FilterMode.Point;
        Color[] texturePixels = texture.GetPixels(startX, startY, matrixX, matrixY);
        texture2D.SetPixels(0, 0, matrixX, matrixY, texturePixels);
        texture2D.Apply();

        Rect rect = new Rect(0f, 0f, texture2D.width, texture2D.height);
        Sprite sprite = Sprite.Create(texture2D, rect, Vector2.zero);
        previewImage.sprite = sprite;
        if (previewTexture[kanalNr - 1] != null) Destroy(previewTexture[kanalNr - 1]);
        previewTexture[kanalNr - 1] = texture2D;

        // Fits the preview in a 220 by 220 box while keeping its aspect ratio. A 32×16 window
        // gives factors 6.875 and 13.75; the smaller one wins, so the preview becomes 220×110.
        float afactor = 220.0f / texture2D.width;
        float bfactor = 220.0f / texture2D.height;
        float factor = Mathf.Min(afactor, bfactor);
        previewRT.sizeDelta = new Vector2(texture2D.width * factor, texture2D.height * factor);
    }

    /// <summary>
    /// Width of the padded texture, which is never below the matrix width it was built with; 0 when
    /// the channel has no image.
    /// </summary>
    public int GetImageX(int kanalNr)
    {
        if (imageLoaded[kanalNr - 1] == false) return 0;
        return adjustedTexture[kanalNr - 1].width;
    }

    public int GetImageY(int kanalNr)
    {
        if (imageLoaded[kanalNr - 1] == false) return 0;
        return adjustedTexture[kanalNr - 1].height;
    }

    /// <summary>
    /// Reads from the padded adjusted texture, whose (0,0) is bottom-left; returns black for a
    /// channel without an image.
    /// </summary>
    public Color GetPixelFromTexture(int kanalNr, int x, int y)
    {
        if (imageLoaded[kanalNr - 1] == false) return Color.black;
        return adjustedTexture[kanalNr - 1].GetPixel(x, y);
    }
}
