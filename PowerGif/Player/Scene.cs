// The start's scene: creates the objects that the Unity scene would hold (the _Scripts object with its
// seven components, the camera, the panels, the previews, the colour picker and every object that a
// script's public field names), as the engine would load them, before the first frame.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Found once per Build and shared: the camera effect's private field and the triangle's
    /// material both get this same object.
    /// </summary>
    static Shader shader;
    /// <summary>
    /// An 8×8 white sprite put on every Image that Add or Fill creates and on each still-null
    /// Sprite field Fill meets, so no created Image is left without a sprite.
    /// </summary>
    static Sprite blank;

    public static GameObject Build()
    {
        // Set first because the camera effect and the triangle material further down both read
        // shader.
        shader = Shader.Find("Hidden/Placeholder");
        blank = MakeSprite(8, Color.white);

        // All seven scripts share one object; the two assignments right after link scripts on it
        // (Main to RainPOW, StartScreen to Main).
        GameObject scripts = new GameObject("_Scripts");
        scripts.AddComponent<UnitySerialPort>();
        AudioVolume audio = scripts.AddComponent<AudioVolume>();
        HardwareMonitor monitor = scripts.AddComponent<HardwareMonitor>();
        FileBrowserForImage files = scripts.AddComponent<FileBrowserForImage>();
        StartScreen start = scripts.AddComponent<StartScreen>();
        RainPOW rainPOW = scripts.AddComponent<RainPOW>();
        Main main = scripts.AddComponent<Main>();
        main.rainPOW = rainPOW;
        start.main = main;

        // The camera with its image effect; the effect's shader is an inspector reference.
        GameObject camObj = new GameObject("Main Camera");
        Camera cam = camObj.AddComponent<Camera>();
        ApplyImageEffect effect = camObj.AddComponent<ApplyImageEffect>();
        // The effect's shader field is non-public, so it is set by reflection; if no instance
        // non-public field of that name exists, GetField returns null and the SetValue call
        // throws.
        typeof(ApplyImageEffect).GetField("shader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(effect, shader);
        camObj.AddComponent<SetWindowSize>();
        start.RainpowCamera = camObj.transform;

        // Start screen: the waiting panel with its text and the five start buttons, the cover,
        // the turning model, and the hover cubes and lines in the 3D scene.
        GameObject canvas = UI(null, "Canvas");
        // Main and StartScreen hold the same GameObject, so activating or hiding the waiting panel
        // from either script acts on the one panel.
        main.waitingGO = start.waitingGO = UI(canvas, "Waiting");
        start.waitingText = Add<Text>(UI(start.waitingGO, "WaitingText"));
        start.rainpowModel = new GameObject("RainpowModel").transform;
        // Field names are built by suffixing each kind: "digital" gives digitalButton, digitalCube
        // and digitalLine on StartScreen. Set looks them up by exact public name, so every kind
        // listed here needs all three fields.
        foreach (string kind in new[] { "digital", "analog", "pwm", "ntc", "monitor" })
        {
            Button button = Add<Button>(UI(start.waitingGO, kind + "Button"));
            // The TurnToCamera sits on the button's own object and is given the camera and
            // StartScreen directly.
            TurnToCamera turn = button.gameObject.AddComponent<TurnToCamera>();
            turn.cam = cam;
            turn.startScript = start;
            Set(start, kind + "Button", button);
            Set(start, kind + "Cube", new GameObject(kind + "Cube").transform);
            Set(start, kind + "Line", new GameObject(kind + "Line").AddComponent<LineRenderer>());
        }
        start.startAbdecker = UI(canvas, "StartAbdecker");

        // Main's panels, all active until initMain hides them.
        main.commonGO = UI(canvas, "Common");
        main.mainMenuGO = UI(canvas, "MainMenu");
        main.ledstripesGO = UI(canvas, "LedStripes");
        main.fanpumpsGO = UI(canvas, "FanPumps");
        main.ntcsGO = UI(canvas, "Ntcs");
        main.monitorGO = UI(canvas, "Monitor");
        main.anwendenGO = UI(canvas, "Anwenden");
        // A child of the Anwenden panel, so it is inactive in the hierarchy whenever that panel
        // is.
        main.datenSendenBtn = UI(main.anwendenGO, "datenSendenBtn");
        main.dialogSendenGO = UI(canvas, "DialogSenden");
        main.colorpickerGO = UI(canvas, "Colorpicker");
        // Each name is an exact public Button field on Main, filled through Set.
        foreach (string menu in new[] { "digital_btn", "analog_btn", "fanpumps_btn", "ntc_btn", "monitor_btn" })
            Set(main, menu, Add<Button>(UI(main.mainMenuGO, menu)));
        main.bitmapFlexibleToggle = Add<Toggle>(UI(main.ledstripesGO, "bitmapFlexibleToggle"));
        main.bitmapFixedToggle = Add<Toggle>(UI(main.ledstripesGO, "bitmapFixedToggle"));

        // Settings panels and the previews, whose names carry their channel after the '_'.
        main.led_settings = UI(main.ledstripesGO, "LedSettings").AddComponent<LedSettings>();
        Fill(main.led_settings, main.led_settings.gameObject);
        // Options appends in the order given, which sets the option indexes: "RGB" is 0 and "BGR"
        // is 5.
        Options(main.led_settings.ledRgbOrder, "RGB", "RBG", "GRB", "GBR", "BRG", "BGR");
        Options(main.led_settings.matrixType, "8x8", "32x8", "16x16", "Custom");
        Options(main.led_settings.matrixLayout, "Columns", "Rows");
        Options(main.led_settings.animXDropdown, "Off", "Right", "Left");
        Options(main.led_settings.animYDropdown, "Off", "Up", "Down");
        // Read after Fill, which is what gives previewImage an object if the field was null, so
        // the file browser holds that same Image.
        files.previewImage = main.led_settings.previewImage; // one preview: the layout schema until an image is loaded
        main.pwm_settings = UI(main.fanpumpsGO, "PwmSettings").AddComponent<PwmSettings>();
        Fill(main.pwm_settings, main.pwm_settings.gameObject);
        Options(main.pwm_settings.typeDropdown, "Fan", "Pump");
        main.ntc_settings = UI(main.ntcsGO, "NtcSettings").AddComponent<NtcSettings>();
        Fill(main.ntc_settings, main.ntc_settings.gameObject);
        // Channels run 1 to 4, giving fields led_1_preview to ntc_4_preview. Each preview's text
        // and image children exist before its component is added.
        for (int i = 1; i <= 4; i++)
        {
            Set(main, "led_" + i + "_preview", Preview<LedPreview>(main.ledstripesGO, "LedPreview_" + i,
                new[] { "StripeNr", "Name", "Info", "Effekt_Name" },
                new[] { "Panel", "Col0_Chip", "Col1_Chip", "Col2_Chip", "Col3_Chip", "Col1_HG", "Col2_HG", "Col3_HG" }));
            Set(main, "pwm_" + i + "_preview", Preview<PwmPreview>(main.fanpumpsGO, "PwmPreview_" + i,
                new[] { "PwmNr", "Name", "Modus_Name" }, new[] { "Panel" }));
            Set(main, "ntc_" + i + "_preview", Preview<NtcPreview>(main.ntcsGO, "NtcPreview_" + i,
                new[] { "NtcNr", "Name", "Settings_Name" }, new[] { "Panel" }));
        }

        // Hardware monitor: its sensor preview is a prefab, outside the scene's hierarchy; the
        // channel toggles carry their "Title".
        GameObject prefab = UI(null, "SensorPreview");
        Add<Button>(UI(prefab, "PanelButton"));
        Add<Text>(UI(prefab, "Name"));
        Add<Text>(UI(prefab, "Settings_Name"));
        Add<Image>(UI(prefab, "Panel"));
        monitor.sensorPreviewPrefab = prefab;
        // Fill creates the monitor's null fields under the monitor panel, including ledToggle_0 to
        // ledToggle_7 and pwmToggle_0 to pwmToggle_3, which the loops below look up by name and
        // give a Title child. These indexes start at 0, unlike the previews.
        Fill(monitor, main.monitorGO);
        Options(monitor.thresholdDropdown, "Threshold 1", "Threshold 2", "Threshold 3");
        for (int i = 0; i < 8; i++)
            Add<Text>(UI(((Toggle)Get(monitor, "ledToggle_" + i)).gameObject, "Title"));
        for (int i = 0; i < 4; i++)
            Add<Text>(UI(((Toggle)Get(monitor, "pwmToggle_" + i)).gameObject, "Title"));

        // Colour picker: hexagon (hue) and triangle (shade) with their cursors, and the presets.
        Sprite picker = MakeSprite(256, Color.white);
        GameObject hex = UI(main.colorpickerGO, "Hexagon");
        Add<Image>(hex).sprite = picker;
        hex.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
        main.outerColorSelector = hex.AddComponent<HexagonButton>();
        main.outerColorSelector.cursor = Cursor(main.colorpickerGO, "HexagonCursor");
        GameObject tri = UI(main.colorpickerGO, "Triangle");
        Image triImage = Add<Image>(tri);
        triImage.sprite = picker;
        // The triangle gets its own Material made from the shared shader; the hexagon keeps the
        // Image's default.
        triImage.material = new Material(shader);
        tri.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
        main.innerColorSelector = tri.AddComponent<TriangleButton>();
        main.innerColorSelector.cursor = Cursor(main.colorpickerGO, "TriangleCursor");
        // Presets 1 to 8 fill preset_1_image to preset_8_image on Main, each with a PresetButton
        // on the same object.
        for (int i = 1; i <= 8; i++)
        {
            GameObject preset = UI(main.colorpickerGO, "Preset_" + i);
            Set(main, "preset_" + i + "_image", Add<Image>(preset));
            preset.AddComponent<PresetButton>();
        }

        // Main is filled last so Fill touches only fields that no earlier step set. Run first, it
        // would make extra objects under Common that the later assignments would then replace.
        Fill(main, main.commonGO);
        Fill(audio, main.commonGO);
        // A 512×512 all-black texture taken from a fresh sprite.
        files.blackTexture = MakeSprite(512, Color.black).texture;
        // Program.Main ignores the returned object.
        return scripts;
    }

    // A UI object (with a RectTransform), under parent or at the root.
    static GameObject UI(GameObject parent, string name)
    {
        // Passing typeof(RectTransform) gives the object a RectTransform, which Cursor and the
        // sizeDelta settings fetch with GetComponent.
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Only an Image gets the blank sprite; any other component comes back as AddComponent made it.
    /// </summary>
    static T Add<T>(GameObject go) where T : Component
    {
        T c = go.AddComponent<T>();
        if (c is Image)
            (c as Image).sprite = blank;
        return c;
    }

    static RectTransform Cursor(GameObject parent, string name)
    {
        RectTransform cursor = UI(parent, name).GetComponent<RectTransform>();
        cursor.sizeDelta = new Vector2(20, 20);
        return cursor;
    }

    /// <summary>
    /// Children are named exactly as the given strings, and the preview component is added after
    /// them, on the parent object.
    /// </summary>
    static T Preview<T>(GameObject parent, string name, string[] texts, string[] images) where T : Component
    {
        GameObject go = UI(parent, name);
        foreach (string t in texts)
            Add<Text>(UI(go, t));
        foreach (string i in images)
            Add<Image>(UI(go, i));
        return go.AddComponent<T>();
    }

    // Gives each still-empty public field of an engine type (GameObject, Sprite or a component) a
    // new object named as the field, under parent.
    static void Fill(Component script, GameObject parent)
    {
        // Public instance fields only. A field is skipped if it already holds a value (value types
        // such as Color are never null, so they are always skipped) or if its type comes from
        // another assembly than GameObject's, such as int or string. An engine type that no branch
        // matches stays null. Example: a null public Dropdown named x gets a child "x" carrying an
        // empty Dropdown.
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.GetValue(script) != null || f.FieldType.Assembly != typeof(GameObject).Assembly)
                continue;
            if (f.FieldType == typeof(GameObject))
                f.SetValue(script, UI(parent, f.Name));
            else if (f.FieldType == typeof(Sprite))
                f.SetValue(script, blank);
            else if (f.FieldType == typeof(RectTransform) || f.FieldType == typeof(Transform))
                f.SetValue(script, UI(parent, f.Name).transform);
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
            {
                // Covers every other component type (Text, Button, Toggle, Dropdown and the like)
                // through the non-generic AddComponent; an Image gets the blank sprite, as in Add.
                Component c = UI(parent, f.Name).AddComponent(f.FieldType);
                if (c is Image)
                    (c as Image).sprite = blank;
                f.SetValue(script, c);
            }
        }
    }

    /// <summary>
    /// Appends to any options already present rather than replacing them.
    /// </summary>
    static void Options(Dropdown dropdown, params string[] labels)
    {
        foreach (string label in labels)
            dropdown.options.Add(new Dropdown.OptionData(label));
    }

    /// <summary>
    /// Public instance fields only, by exact name; a missing name makes GetField return null and
    /// the call throw. Get behaves the same way.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field).SetValue(target, value);
    }

    static object Get(object target, string field)
    {
        return target.GetType().GetField(field).GetValue(target);
    }

    /// <summary>
    /// Every pixel gets the given colour, for example 8 gives 64 pixels. Apply follows SetPixels,
    /// as Unity requires before the texture is used, and the sprite covers the whole texture with a
    /// centred pivot.
    /// </summary>
    static Sprite MakeSprite(int size, Color color)
    {
        Texture2D tex = new Texture2D(size, size);
        Color[] pixels = new Color[size * size];
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = color;
        tex.SetPixels(pixels, 0);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }
}
