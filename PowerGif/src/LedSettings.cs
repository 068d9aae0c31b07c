/*
 * Drives the settings panel for one LED stripe or analog channel. Activate loads the stripe's
 * name, LED count, RGB order, effect and colors from main.rainPOW into the widgets, and the On...
 * handlers write user edits back through rainPOW or Main's per-stripe arrays, mostly after calling
 * main.userMadeChanges. UpdateEffektAndColors picks which widget groups are visible from the
 * effect's Effekt settings. Effect numbers 38 and 39 open the clock and matrix groups, which force
 * the LED count to values those effects accept. A shared ignoreChanges flag makes input handlers
 * return while the panel fills fields itself, and per-stripe music flags decide main.sendMusic.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

/// <summary>
/// Every handler acts on the stripe last passed to Activate, held in aktiverPart and aktiverStripe,
/// so Activate must run before any On... method.
/// </summary>
public class LedSettings : MonoBehaviour
{
  /// <summary>
  /// One-based stripe number; code subtracts one to index per-stripe arrays, and the four-entry
  /// music arrays allow stripe numbers 1 to 4.
  /// </summary>
  [HideInInspector]
  public int aktiverStripe = 1;
  public Text ledAnzahlTitle;
  public Text rgbOrderTitle;
  public InputField nameInput;
  public InputField ledAnzahlInput;
  public Toggle activeToggle;
  public Dropdown ledRgbOrder;
  public Dropdown effekt;
  public GameObject color0container;
  public Text color0name;
  public GameObject color1container;
  public Text color1name;
  public InputField color1_R;
  public InputField color1_G;
  public InputField color1_B;
  public GameObject color1_selected;
  public Image color1_chip;
  public GameObject color2container;
  public Text color2name;
  public InputField color2_R;
  public InputField color2_G;
  public InputField color2_B;
  public GameObject color2_selected;
  public Image color2_chip;
  public GameObject color3container;
  public Text color3name;
  public InputField color3_R;
  public InputField color3_G;
  public InputField color3_B;
  public GameObject color3_selected;
  public Image color3_chip;
  public GameObject paramAcontainer;
  public Text paramA_text;
  public Slider paramA_slider;
  public GameObject audioContainer;
  public RectTransform volumeBar;
  public Image volumeBarImage;
  public Image audioOnOffButtonImage;
  public Sprite audio_OFF_sprite;
  public Sprite audio_ON_sprite;
  [HideInInspector]
  public bool sendMusic;
  public GameObject noAudioDeviceWarning;
  public GameObject clockContainer;
  public Text clockInfoText;
  public Toggle hourToggle;
  public Toggle minuteToggle;
  public Toggle pixelToggle;
  public GameObject matrixContainer;
  public Dropdown matrixType;
  public Dropdown matrixLayout;
  public Image previewImage;
  public Dropdown animXDropdown;
  public Dropdown animYDropdown;
  public InputField matrixSizeX;
  public InputField matrixSizeY;
  public InputField matrixStartX;
  public InputField matrixStartY;
  public Slider animSpeedSlider;
  public Sprite colSchema;
  public Sprite rowSchema;
  /// <summary>
  /// Cached copies of the matrix settings read in UpdateMatrixDisplay; the matrix handlers compare
  /// new widget values against them to skip edits that change nothing.
  /// </summary>
  int currMatrixType;
  int currMatrixLayout;
  int currMatrixSizeX;
  int currMatrixSizeY;
  int currMatrixStartX;
  int currMatrixStartY;
  int currAnimSpeed;
  int currAnimXvalue;
  int currAnimYvalue;
  /// <summary>
  /// Effect number as rainPOW stores it, which is not the dropdown index;
  /// Effekte.getEffektDropdownIndex and getEffektTeensyNr convert between the two.
  /// </summary>
  int aktiverEffektTeensyNr;
  Main.Part aktiverPart;
  Effekt effektSettings;
  /// <summary>
  /// 0 means no color slot is selected, 1 to 3 pick the slot that SetActiveColor writes and
  /// GetActiveColor returns.
  /// </summary>
  int selectedColor;
  /// <summary>
  /// Holds the raw value from rainPOW, which is ten times the slider position.
  /// </summary>
  int aktiverParamA;
  Color color1;
  Color color2;
  Color color3;
  /// <summary>
  /// While true, OnLedAnzahlInput and UpdateColorValue return at once, so text the panel writes
  /// into their fields is not taken as user input.
  /// </summary>
  bool ignoreChanges;
  bool initialized;
  Main main;
  AudioVolume audioDLL;
  FileBrowserForImage fileBrowser;

  /// <summary>
  /// 1 while music drives that stripe, 0 otherwise, indexed by stripe number minus one; the digital
  /// and analog parts keep separate flags.
  /// </summary>
  int[] musicOn_DIG = new int[4];
  int[] musicOn_ANA = new int[4];

  /// <summary>
  /// Hides the optional groups so nothing shows until an effect has been loaded; the component
  /// lookups wait for initSettings.
  /// </summary>
  void Start()
  {
    color2container.SetActive(false);
    color3container.SetActive(false);
    paramAcontainer.SetActive(false);
    audioContainer.SetActive(false);
    noAudioDeviceWarning.SetActive(false);
    clockContainer.SetActive(false);
    clockInfoText.gameObject.SetActive(false);
    StartCoroutine(initSettings());
  }

  /// <summary>
  /// Waits for the end of the first frame before looking up Main, AudioVolume and
  /// FileBrowserForImage on the object named _Scripts; initialized tells Activate that these
  /// references are set.
  /// </summary>
  IEnumerator initSettings()
  {
    yield return new WaitForEndOfFrame();
    GameObject script = GameObject.Find("_Scripts");
    main = script.transform.GetComponent<Main>();
    audioDLL = script.transform.GetComponent<AudioVolume>();
    fileBrowser = script.GetComponent<FileBrowserForImage>();
    initialized = true;
  }

  /// <summary>
  /// Two frame ends pass before the flag drops, so change events raised by fields the code has just
  /// filled in still find ignoreChanges set and are dropped.
  /// </summary>
  IEnumerator enableChanges()
  {
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    ignoreChanges = false;
  }

  /// <summary>
  /// Runs as a coroutine and rebuilds the effect dropdown for the given part, then fills every
  /// widget from rainPOW while ignoreChanges is set, and clears the flag two frames later through
  /// enableChanges.
  /// </summary>
  public IEnumerator Activate(Main.Part part, int pStripeNr, string pStripeName)
  {
    // If initSettings has not finished, waits one frame end before touching main.
    if (!initialized)
    {
    	yield return new WaitForEndOfFrame();
    }
    aktiverPart = part;
    nameInput.text = pStripeName;
    aktiverStripe = pStripeNr;
    ignoreChanges = true;
    // Clearing first means repeated activations do not stack duplicate options.
    effekt.options.Clear();
    if (part == Main.Part.DIGITAL)
    {
      // LED count and RGB order only exist for digital stripes; the analog branch greys their
      // titles and hides the inputs instead.
      ledAnzahlTitle.color = Main.typoColor;
      rgbOrderTitle.color = Main.typoColor;
      ledAnzahlInput.gameObject.SetActive(true);
      ledRgbOrder.gameObject.SetActive(true);
      ledAnzahlInput.text = main.rainPOW.GetLedCount(aktiverStripe).ToString();
      ledRgbOrder.value = main.rainPOW.GetRgbOrder(aktiverStripe);
      int count = Effekte.getEffektCount(Main.Part.DIGITAL);
      // Dropdown index i runs over every effect of the part; indices 1 to 8 take their labels from
      // rainPOW, the rest from Effekte.
      for (int i = 0; i < count; i++)
      {
        // the effects from PWM mode get their name from the teensy
        if (i >= 1 && i <= 8)
        {
        	effekt.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(i)));
        }
        else
        {
        	effekt.options.Add(new Dropdown.OptionData(Effekte.getEffektname(Main.Part.DIGITAL, i)));
        }
      }
    }
    else
    {
      ledAnzahlTitle.color = Color.grey;
      rgbOrderTitle.color = Color.grey;
      ledAnzahlInput.gameObject.SetActive(false);
      ledRgbOrder.gameObject.SetActive(false);
      int count = Effekte.getEffektCount(Main.Part.ANALOG);
      for (int i = 0; i < count; i++)
      {
        // the effects from PWM mode get their name from the teensy
        if (i >= 1 && i <= 8)
        {
        	effekt.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(i)));
        }
        else
        {
        	effekt.options.Add(new Dropdown.OptionData(Effekte.getEffektname(Main.Part.ANALOG, i)));
        }
      }
    }
    // UpdateSelectedColor receives the current selectedColor, and because an equal number toggles
    // off, this always resets the selection to 0 and hides the color picker; for example, 2 passed
    // while 2 is selected yields 0.
    UpdateEffektAndColors();
    UpdateActiveToggle();
    UpdateSelectedColor(selectedColor);
    StartCoroutine(enableChanges());
  }

  /// <summary>
  /// Reads the stripe's effect number from rainPOW, shows its dropdown entry and loads its Effekt
  /// settings, then shows one color group per color the effect uses and the param, audio, clock and
  /// matrix groups it needs. With numColors 0 only the label-only color0 group shows, and a
  /// negative count hides both first groups; for example, numColors 2 shows color1 and color2 and
  /// hides color3.
  /// </summary>
  void UpdateEffektAndColors()
  {
    aktiverEffektTeensyNr = main.rainPOW.GetEffektNummer(aktiverPart, aktiverStripe);
    effekt.value = Effekte.getEffektDropdownIndex(aktiverPart, aktiverEffektTeensyNr);
    effektSettings = Effekte.getEffektSettings(aktiverPart, aktiverEffektTeensyNr);
    if (effektSettings.numColors > 0)
    {
      color0container.SetActive(false);
      color1container.SetActive(true);
      color1name.text = effektSettings.nameColor1;
      // Color slots are numbered 1 to 3 in rainPOW, matching color1 to color3 here.
      color1 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 1);
      main.UpdateColorImageAndText(color1, color1_chip, color1_R, color1_G, color1_B);
    }
    else if (effektSettings.numColors == 0)
    {
      color0container.SetActive(true);
      color0name.text = effektSettings.nameColor1;
      color1container.SetActive(false);
    }
    else
    {
      color0container.SetActive(false);
      color1container.SetActive(false);
    }
    if (effektSettings.numColors > 1)
    {
      color2container.SetActive(true);
      color2name.text = effektSettings.nameColor2;
      color2 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 2);
      main.UpdateColorImageAndText(color2, color2_chip, color2_R, color2_G, color2_B);
    }
    else
    {
      color2container.SetActive(false);
    }
    if (effektSettings.numColors > 2)
    {
      color3container.SetActive(true);
      color3name.text = effektSettings.nameColor3;
      color3 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 3);
      main.UpdateColorImageAndText(color3, color3_chip, color3_R, color3_G, color3_B);
    }
    else
    {
      color3container.SetActive(false);
    }
    if (effektSettings.showParamA)
    {
      paramAcontainer.SetActive(true);
      UpdateParamSlider();
    }
    else
    {
      paramAcontainer.SetActive(false);
    }
    if (effektSettings.showAudio)
    {
      audioContainer.SetActive(true);
      audioOnOffButtonImage.sprite = audio_ON_sprite;
      // A red button marks that the audio DLL failed to start; pressing it then shows the warning
      // instead of toggling music.
      if (!audioDLL.dllInitSuccessful)
      {
        audioOnOffButtonImage.color = Color.red;
      }
      else
      {
        audioOnOffButtonImage.color = Main.greyColor;
      }
      volumeBarImage.color = new Color(0.9f, 0.9f, 0.9f);
      // The green bar and the OFF sprite mark a stripe whose music flag is already on, so the
      // button offers to switch it off.
      if (aktiverPart == Main.Part.ANALOG && musicOn_ANA[aktiverStripe - 1] == 1)
      {
        audioOnOffButtonImage.sprite = audio_OFF_sprite;
        volumeBarImage.color = Main.greenColor;
      }
      if (aktiverPart == Main.Part.DIGITAL && musicOn_DIG[aktiverStripe - 1] == 1)
      {
        audioOnOffButtonImage.sprite = audio_OFF_sprite;
        volumeBarImage.color = Main.greenColor;
      }
    }
    else
    {
      // An effect without audio switches music off for this stripe: the flag is cleared and ParamC
      // is set to 0 in rainPOW.
      audioContainer.SetActive(false);
      noAudioDeviceWarning.SetActive(false);
      if (aktiverPart == Main.Part.ANALOG)
      {
      	musicOn_ANA[aktiverStripe - 1] = 0;
      }
      if (aktiverPart == Main.Part.DIGITAL)
      {
      	musicOn_DIG[aktiverStripe - 1] = 0;
      }
      main.rainPOW.SetParamC(aktiverPart, aktiverStripe, 0);
    }
    // Effect number 38 is the one that shows the clock controls, and UpdateClockDisplay may change
    // the LED count to suit it.
    if (aktiverEffektTeensyNr == 38)
    {
      clockContainer.SetActive(true);
      clockInfoText.gameObject.SetActive(true);
      UpdateClockDisplay();
    }
    else
    {
      clockContainer.SetActive(false);
      clockInfoText.gameObject.SetActive(false);
    }
    // Effect number 39 shows the matrix controls; UpdateMatrixDisplay sets the LED count to width
    // times height and sends pixels.
    if (aktiverEffektTeensyNr == 39)
    {
      matrixContainer.SetActive(true);
      UpdateMatrixDisplay();
    }
    else
    {
      matrixContainer.SetActive(false);
    }
    // Runs last because the branch above may have cleared a music flag.
    UpdateMainSendMusic();
  }

  /// <summary>
  /// The slider shows the stored value divided by ten and rounded; for example, 47 gives 4.7 and
  /// the slider shows 5. SetValueWithoutNotify keeps OnParamASlider from firing.
  /// </summary>
  void UpdateParamSlider()
  {
    aktiverParamA = main.rainPOW.GetParamA(aktiverPart, aktiverStripe);
    paramA_slider.SetValueWithoutNotify(Mathf.RoundToInt(aktiverParamA / 10f));
  }

  /// <summary>
  /// An empty name is ignored, so the stripe keeps its previous name.
  /// </summary>
  public void OnNameInput()
  {
    if (nameInput.text == "")
    {
      return;
    }
    main.ChangePartName(aktiverPart, aktiverStripe, nameInput.text);
  }

  public void OnColor1Clicked()
  {
    UpdateSelectedColor(1);
  }

  public void OnColor2Clicked()
  {
    UpdateSelectedColor(2);
  }

  public void OnColor3Clicked()
  {
    UpdateSelectedColor(3);
  }

  /// <summary>
  /// Clicking the selected swatch again deselects it; the selection markers and the color picker
  /// follow selectedColor, and the picker only shows while a slot is selected.
  /// </summary>
  void UpdateSelectedColor(int nr)
  {
    if (nr == selectedColor)
    {
      selectedColor = 0;
    }
    else
    {
      selectedColor = nr;
    }
    color1_selected.SetActive(selectedColor == 1);
    color2_selected.SetActive(selectedColor == 2);
    color3_selected.SetActive(selectedColor == 3);
    main.colorpickerGO.SetActive(selectedColor > 0);
  }

  /// <summary>
  /// Takes the typed LED count, limits it and stores it in rainPOW only when it differs.
  /// ignoreChanges is set for the whole call because writing the field back could raise this
  /// handler again, and enableChanges clears it two frames later.
  /// </summary>
  public void OnLedAnzahlInput()
  {
    if (ignoreChanges)
    {
      return;
    }
    ignoreChanges = true;
    int ledAnzahl = 0;
    // Input that cannot be parsed leaves 0. The count is then limited to the range 0 to
    // RainPOW.MAX_NUM_LEDS.
    Int32.TryParse(ledAnzahlInput.text, out ledAnzahl);
    if (ledAnzahl < 0)
    {
      ledAnzahl = 0;
    }
    if (ledAnzahl > RainPOW.MAX_NUM_LEDS)
    {
      ledAnzahl = RainPOW.MAX_NUM_LEDS;
    }
    // the clock effect only supports values of 12, 24, or 60
    if (aktiverEffektTeensyNr == 38)
    {
      // Counts that are not allowed move to the nearest allowed step at or below them, with 12 as
      // the floor; for example, 30 becomes 24, 61 becomes 60, and 5 becomes 12.
      if (ledAnzahl != 12 && ledAnzahl != 24 && ledAnzahl != 60)
      {
        if (ledAnzahl > 60)
        {
          ledAnzahl = 60;
        }
        else if (ledAnzahl > 24)
        {
          ledAnzahl = 24;
        }
        else
        {
          ledAnzahl = 12;
        }
      }
    }
    ledAnzahlInput.text = ledAnzahl.ToString();
    // userMadeChanges runs only when the count really changes, so retyping the same value marks
    // nothing.
    if (ledAnzahl != main.rainPOW.GetLedCount(aktiverStripe))
    {
      main.userMadeChanges(aktiverPart, aktiverStripe);
      main.rainPOW.SetLedCount(aktiverStripe, ledAnzahl);
    }
    StartCoroutine(enableChanges());
  }

  /// <summary>
  /// The dropdown index is stored as the RGB order value, so the dropdown entries must stay in the
  /// order rainPOW expects.
  /// </summary>
  public void OnRgbOrderDropdown()
  {
    int rgbOrder = ledRgbOrder.value;
    if (rgbOrder != main.rainPOW.GetRgbOrder(aktiverStripe))
    {
      main.userMadeChanges(aktiverPart, aktiverStripe);
      main.rainPOW.SetRgbOrder(aktiverStripe, rgbOrder);
    }
  }

  /// <summary>
  /// Converts the dropdown index to rainPOW's effect number; on a real change it stores the number
  /// and rebuilds the visible groups for the new effect.
  /// </summary>
  public void OnEffektDropdown()
  {
    int newEffektNr = Effekte.getEffektTeensyNr(aktiverPart, effekt.value);
    if (newEffektNr != aktiverEffektTeensyNr)
    {
      main.userMadeChanges(aktiverPart, aktiverStripe);
      main.rainPOW.SetEffektNummer(aktiverPart, aktiverStripe, newEffektNr);
      UpdateEffektAndColors();
    }
  }

  public void OnColor1_R()
  {
    UpdateColorValue(1, color1_R);
  }

  public void OnColor1_G()
  {
    UpdateColorValue(1, color1_G);
  }

  public void OnColor1_B()
  {
    UpdateColorValue(1, color1_B);
  }

  public void OnColor2_R()
  {
    UpdateColorValue(2, color2_R);
  }

  public void OnColor2_G()
  {
    UpdateColorValue(2, color2_G);
  }

  public void OnColor2_B()
  {
    UpdateColorValue(2, color2_B);
  }

  public void OnColor3_R()
  {
    UpdateColorValue(3, color3_R);
  }

  public void OnColor3_G()
  {
    UpdateColorValue(3, color3_G);
  }

  public void OnColor3_B()
  {
    UpdateColorValue(3, color3_B);
  }

  /// <summary>
  /// Limits the edited field to 0 to 255, then rereads all three fields of that slot and stores
  /// them in rainPOW. For example, "300" becomes 255 and unparseable text becomes 0. The color read
  /// back from rainPOW then refreshes the chip and the fields.
  /// </summary>
  void UpdateColorValue(int num, InputField input)
  {
    if (ignoreChanges)
    {
      return;
    }
    ignoreChanges = true;
    int value = 0;
    Int32.TryParse(input.text, out value);
    if (value < 0)
    {
      value = 0;
    }
    if (value > 255)
    {
      value = 255;
    }
    input.text = value.ToString();
    int r = 0;
    int g = 0;
    int b = 0;
    if (num == 1)
    {
      Int32.TryParse(color1_R.text, out r);
      Int32.TryParse(color1_G.text, out g);
      Int32.TryParse(color1_B.text, out b);
      main.rainPOW.SetColorFor(aktiverPart, aktiverStripe, num, r, g, b);
      color1 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 1);
      main.UpdateColorImageAndText(color1, color1_chip, color1_R, color1_G, color1_B);
    }
    if (num == 2)
    {
      Int32.TryParse(color2_R.text, out r);
      Int32.TryParse(color2_G.text, out g);
      Int32.TryParse(color2_B.text, out b);
      main.rainPOW.SetColorFor(aktiverPart, aktiverStripe, num, r, g, b);
      color2 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 2);
      main.UpdateColorImageAndText(color2, color2_chip, color2_R, color2_G, color2_B);
    }
    if (num == 3)
    {
      Int32.TryParse(color3_R.text, out r);
      Int32.TryParse(color3_G.text, out g);
      Int32.TryParse(color3_B.text, out b);
      main.rainPOW.SetColorFor(aktiverPart, aktiverStripe, num, r, g, b);
      color3 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 3);
      main.UpdateColorImageAndText(color3, color3_chip, color3_R, color3_G, color3_B);
    }
    // Marks the stripe as changed even when the value is the same as before.
    main.userMadeChanges(aktiverPart, aktiverStripe);
    StartCoroutine(enableChanges());
  }

  /// <summary>
  /// Takes a color from the color picker for the selected slot; each channel is scaled to 0 to 255
  /// and floored, so 0.5 becomes 127 and 1.0 becomes 255. ignoreChanges blocks UpdateColorValue
  /// while UpdateColorImageAndText rewrites the fields.
  /// </summary>
  public void SetActiveColor(Color col)
  {
    ignoreChanges = true;
    int r = Mathf.FloorToInt(col.r * 255f);
    int g = Mathf.FloorToInt(col.g * 255f);
    int b = Mathf.FloorToInt(col.b * 255f);
    main.userMadeChanges(aktiverPart, aktiverStripe);
    main.rainPOW.SetColorFor(aktiverPart, aktiverStripe, selectedColor, r, g, b);
    if (selectedColor == 1)
    {
      color1 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 1);
      main.UpdateColorImageAndText(color1, color1_chip, color1_R, color1_G, color1_B);
    }
    if (selectedColor == 2)
    {
      color2 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 2);
      main.UpdateColorImageAndText(color2, color2_chip, color2_R, color2_G, color2_B);
    }
    if (selectedColor == 3)
    {
      color3 = main.rainPOW.GetColorFor(aktiverPart, aktiverStripe, 3);
      main.UpdateColorImageAndText(color3, color3_chip, color3_R, color3_G, color3_B);
    }
    StartCoroutine(enableChanges());
  }

  /// <summary>
  /// Returns the cached color of the selected slot, or black when no slot is selected.
  /// </summary>
  public Color GetActiveColor()
  {
    if (selectedColor == 1)
    {
      return color1;
    }
    if (selectedColor == 2)
    {
      return color2;
    }
    if (selectedColor == 3)
    {
      return color3;
    }
    return Color.black;
  }

  /// <summary>
  /// Stores the slider position times ten, so position 7 is sent as 70, and then reloads the slider
  /// from the stored value.
  /// </summary>
  public void OnParamASlider()
  {
    int newValue = (int)paramA_slider.value;
    if (newValue != aktiverParamA)
    {
      main.userMadeChanges(aktiverPart, aktiverStripe);
      main.rainPOW.SetParamA(aktiverPart, aktiverStripe, newValue * 10);
      UpdateParamSlider();
    }
  }

  /// <summary>
  /// Switches music on or off for the current stripe and copies the new flag to the stripe numbers
  /// in main.aktiveKanaele from index 1 onward. ParamC in rainPOW is set to LED_MUSIC_MARKER or 0
  /// for the current stripe only. When the audio DLL failed to start, the warning shows for two
  /// seconds and nothing changes.
  /// </summary>
  public void OnAudioButton()
  {
    if (!audioDLL.dllInitSuccessful)
    {
      StartCoroutine(showAudioDeviceWarning());
      return;
    }
    main.userMadeChanges(aktiverPart, aktiverStripe);
    if (aktiverPart == Main.Part.ANALOG)
    {
      if (musicOn_ANA[aktiverStripe - 1] == 0)
      {
        // sound on
        musicOn_ANA[aktiverStripe - 1] = 1;
        // all active channels have the same settings
        for (int i = 1; i < main.aktiveKanaele.Count; i++)
        {
          musicOn_ANA[main.aktiveKanaele[i] - 1] = 1;
        }
        main.rainPOW.SetParamC(aktiverPart, aktiverStripe, RainPOW.LED_MUSIC_MARKER);
        audioOnOffButtonImage.sprite = audio_OFF_sprite;
        audioOnOffButtonImage.color = Main.greyColor;
        volumeBarImage.color = Main.greenColor;
      }
      else
      {
        // sound off
        musicOn_ANA[aktiverStripe - 1] = 0;
        // all active channels have the same settings
        for (int i = 1; i < main.aktiveKanaele.Count; i++)
        {
          musicOn_ANA[main.aktiveKanaele[i] - 1] = 0;
        }
        main.rainPOW.SetParamC(aktiverPart, aktiverStripe, 0);
        audioOnOffButtonImage.sprite = audio_ON_sprite;
        audioOnOffButtonImage.color = Main.greyColor;
        volumeBarImage.color = new Color(0.9f, 0.9f, 0.9f);
      }
    }
    if (aktiverPart == Main.Part.DIGITAL)
    {
      if (musicOn_DIG[aktiverStripe - 1] == 0)
      {
        // sound on
        musicOn_DIG[aktiverStripe - 1] = 1;
        // all active channels have the same settings
        for (int i = 1; i < main.aktiveKanaele.Count; i++)
        {
          musicOn_DIG[main.aktiveKanaele[i] - 1] = 1;
        }
        main.rainPOW.SetParamC(aktiverPart, aktiverStripe, RainPOW.LED_MUSIC_MARKER);
        audioOnOffButtonImage.sprite = audio_OFF_sprite;
        audioOnOffButtonImage.color = Main.greyColor;
        volumeBarImage.color = Main.greenColor;
      }
      else
      {
        // sound off
        musicOn_DIG[aktiverStripe - 1] = 0;
        // all active channels have the same settings
        for (int i = 1; i < main.aktiveKanaele.Count; i++)
        {
          musicOn_DIG[main.aktiveKanaele[i] - 1] = 0;
        }
        main.rainPOW.SetParamC(Main.Part.DIGITAL, aktiverStripe, 0);
        audioOnOffButtonImage.sprite = audio_ON_sprite;
        audioOnOffButtonImage.color = Main.greyColor;
        volumeBarImage.color = new Color(0.9f, 0.9f, 0.9f);
      }
    }
  }

  /// <summary>
  /// A volume of 0 hides the bar; any other value becomes the bar's width, with its height fixed at
  /// 10.
  /// </summary>
  public void UpdateVolumeBar(int volume)
  {
    if (volume == 0)
    {
      volumeBar.gameObject.SetActive(false);
      return;
    }
    volumeBar.gameObject.SetActive(true);
    volumeBar.sizeDelta = new Vector2(volume, 10);
  }

  /// <summary>
  /// Adds up the eight music flags of both parts, so main.sendMusic is true as long as any stripe
  /// of either part has music on.
  /// </summary>
  public void UpdateMainSendMusic()
  {
    int sumMusic = 0;
    for (int i = 0; i < 4; i++)
    {
      sumMusic += musicOn_ANA[i];
      sumMusic += musicOn_DIG[i];
    }
    if (sumMusic > 0)
    {
      main.sendMusic = true;
      return;
    }
    main.sendMusic = false;
  }

  /// <summary>
  /// Swaps the audio group for the warning for two seconds, then restores it.
  /// </summary>
  IEnumerator showAudioDeviceWarning()
  {
    noAudioDeviceWarning.SetActive(true);
    audioContainer.SetActive(false);
    yield return new WaitForSeconds(2f);
    noAudioDeviceWarning.SetActive(false);
    audioContainer.SetActive(true);
    yield break;
  }

  /// <summary>
  /// Writes the toggle state straight to rainPOW; unlike most handlers it does not call
  /// main.userMadeChanges.
  /// </summary>
  public void OnActiveToggle()
  {
    if (activeToggle.isOn)
    {
      main.rainPOW.SetStripeActive(aktiverPart, aktiverStripe, true);
      return;
    }
    main.rainPOW.SetStripeActive(aktiverPart, aktiverStripe, false);
  }

  /// <summary>
  /// SetIsOnWithoutNotify keeps OnActiveToggle from firing and writing the loaded value back.
  /// </summary>
  void UpdateActiveToggle()
  {
    bool isActive = main.rainPOW.GetStripeActive(aktiverPart, aktiverStripe);
    activeToggle.SetIsOnWithoutNotify(isActive);
  }

  /// <summary>
  /// The hour and minute settings stay opposite: turning one on turns the other off and turning it
  /// off turns the other on. After saving, UpdateClockDisplay may change the LED count to suit the
  /// new mode.
  /// </summary>
  public void OnHourToggle()
  {
    if (hourToggle.isOn)
    {
      main.clockHourSetting[aktiverStripe - 1] = 1;
      main.clockMinuteSetting[aktiverStripe - 1] = 0;
    }
    else
    {
      main.clockHourSetting[aktiverStripe - 1] = 0;
      main.clockMinuteSetting[aktiverStripe - 1] = 1;
    }
    main.SaveSettings();
    UpdateClockDisplay();
  }

  public void OnMinuteToggle()
  {
    if (minuteToggle.isOn)
    {
      main.clockMinuteSetting[aktiverStripe - 1] = 1;
      main.clockHourSetting[aktiverStripe - 1] = 0;
    }
    else
    {
      main.clockMinuteSetting[aktiverStripe - 1] = 0;
      main.clockHourSetting[aktiverStripe - 1] = 1;
    }
    main.SaveSettings();
    UpdateClockDisplay();
  }

  /// <summary>
  /// The pixel setting is independent of the hour and minute pair and does not affect the LED
  /// count.
  /// </summary>
  public void OnPixelToggle()
  {
    if (pixelToggle.isOn)
    {
      main.clockPixelSetting[aktiverStripe - 1] = 1;
    }
    else
    {
      main.clockPixelSetting[aktiverStripe - 1] = 0;
    }
    main.SaveSettings();
  }

  /// <summary>
  /// Checks the LED count against the clock mode and corrects it through OnLedAnzahlInput, then
  /// sets the three toggles from Main's settings without firing their handlers. When the minute
  /// setting is 0, the count may be 12, 24 or 60; otherwise only 60 is accepted. For example, 30
  /// LEDs become 24 in the first case and 60 in the second.
  /// </summary>
  void UpdateClockDisplay()
  {
    int ledCount = main.rainPOW.GetLedCount(aktiverStripe);
    if (main.clockMinuteSetting[aktiverStripe - 1] == 0)
    {
      switch(ledCount)
      {
        case 12:
        case 24:
        case 60:
          break;
        default:
          // Lowered so that OnLedAnzahlInput stores the corrected count while a stripe is opened.
          ignoreChanges = false;
          if (ledCount > 60)
          {
            ledAnzahlInput.text = "60";
            OnLedAnzahlInput();
          }
          else if (ledCount > 24)
          {
            ledAnzahlInput.text = "24";
            OnLedAnzahlInput();
          }
          else
          {
            ledAnzahlInput.text = "12";
            OnLedAnzahlInput();
          }
          break;
      }
      clockInfoText.text = "Only 12, 24 or 60 LEDs\nare possible for this effect\nwith the \"Hours\" settings";
    }
    else
    {
      // Any count other than 60 is replaced with 60, using the same path through OnLedAnzahlInput.
      if (ledCount != 60)
      {
        ignoreChanges = false;
        ledAnzahlInput.text = "60";
        OnLedAnzahlInput();
      }
      clockInfoText.text = "Only 60 LEDs\nare possible for this effect\nwith the \"Minute\" settings";
    }
    // Toggles are set without notify so OnHourToggle, OnMinuteToggle and OnPixelToggle do not fire
    // and save again.
    if (main.clockHourSetting[aktiverStripe - 1] == 1)
    {
      hourToggle.SetIsOnWithoutNotify(true);
    }
    else
    {
      hourToggle.SetIsOnWithoutNotify(false);
    }
    if (main.clockMinuteSetting[aktiverStripe - 1] == 1)
    {
      minuteToggle.SetIsOnWithoutNotify(true);
    }
    else
    {
      minuteToggle.SetIsOnWithoutNotify(false);
    }
    if (main.clockPixelSetting[aktiverStripe - 1] == 1)
    {
      pixelToggle.SetIsOnWithoutNotify(true);
    }
    else
    {
      pixelToggle.SetIsOnWithoutNotify(false);
    }
  }

  /// <summary>
  /// Reloads the stripe's matrix settings from Main into the curr fields and widgets, sets the LED
  /// count to width times height, rebuilds the adjusted and preview images and sends the pixels.
  /// Almost every matrix handler ends here, so this is where a change takes effect. A size that
  /// matches none of the three presets selects type 3.
  /// </summary>
  void UpdateMatrixDisplay()
  {
    currMatrixLayout = main.matrixLayout[aktiverStripe - 1];
    currMatrixSizeX = (int)main.matrixSize[aktiverStripe - 1].x;
    currMatrixSizeY = (int)main.matrixSize[aktiverStripe - 1].y;
    currMatrixStartX = (int)main.matrixStart[aktiverStripe - 1].x;
    currMatrixStartY = (int)main.matrixStart[aktiverStripe - 1].y;
    currAnimSpeed = main.matrixSpeed[aktiverStripe - 1];
    currAnimXvalue = (int)main.matrixAnim[aktiverStripe - 1].x;
    currAnimYvalue = (int)main.matrixAnim[aktiverStripe - 1].y;
    
    // setup matrix dropdowns to current status of active stripe
    if (currMatrixSizeX == 8 && currMatrixSizeY == 8) // 8x8
    {
      currMatrixType = 0;
      matrixType.SetValueWithoutNotify(0);
    }
    else if (currMatrixSizeX == 32 && currMatrixSizeY == 8) // 32x8
    {
      currMatrixType = 1;
      matrixType.SetValueWithoutNotify(1);
    }
    else if (currMatrixSizeX == 16 && currMatrixSizeY == 16) // 16x16
    {
      currMatrixType = 2;
      matrixType.SetValueWithoutNotify(2);
    }
    else
    {
      currMatrixType = 3;
      matrixType.SetValueWithoutNotify(3);
    }
    matrixLayout.SetValueWithoutNotify(currMatrixLayout);
    // OnLedAnzahlInput also applies the clock rules when the effect is 38, but here the effect is
    // 39, so only the range limits apply.
    int ledCount = main.rainPOW.GetLedCount(aktiverStripe);
    int matrixCount = currMatrixSizeX * currMatrixSizeY;
    // The stripe's LED count must equal the matrix width times the height. For example, a 32x8
    // matrix forces 256 LEDs, and the count goes through OnLedAnzahlInput so it is still limited
    // by RainPOW.MAX_NUM_LEDS.
    if (matrixCount != ledCount)
    {
      // Lowered so that OnLedAnzahlInput stores the count while a stripe is opened.
      ignoreChanges = false;
      ledAnzahlInput.text = matrixCount.ToString();
      OnLedAnzahlInput();
    }
    // Runs after the LED count update so the preview schema uses the layout already read above.
    UpdateMatrixLayoutImage();

    // setup values for the matrix image settings
    matrixSizeX.SetTextWithoutNotify(currMatrixSizeX.ToString());
    matrixSizeY.SetTextWithoutNotify(currMatrixSizeY.ToString());
    matrixStartX.SetTextWithoutNotify(((int)main.matrixStart[aktiverStripe - 1].x).ToString());
    matrixStartY.SetTextWithoutNotify(((int)main.matrixStart[aktiverStripe - 1].y).ToString());

    // create adjusted image and preview image
    fileBrowser.CreateAdjustedImage(aktiverStripe, currMatrixSizeX, currMatrixSizeY, 
      currMatrixStartX, currMatrixStartY);
    fileBrowser.CreatePreviewImage(aktiverStripe, currMatrixSizeX, currMatrixSizeY, 
      currMatrixStartX, currMatrixStartY);
    
    // setup values for the matrix animation settings
    animSpeedSlider.SetValueWithoutNotify(main.matrixSpeed[aktiverStripe - 1]);
    animXDropdown.SetValueWithoutNotify((int)main.matrixAnim[aktiverStripe - 1].x);
    animYDropdown.SetValueWithoutNotify((int)main.matrixAnim[aktiverStripe - 1].y);
    
    // send pixels to teensy
    main.SendLedMatrixPixels(aktiverStripe);
  }

  /// <summary>
  /// Type indices 0, 1 and 2 set sizes of 8x8, 32x8 and 16x16; index 3 keeps the current size. Any
  /// change still goes through UpdateMatrixSize, which resets the start offset to 0,0 and
  /// redisplays.
  /// </summary>
  public void OnMatrixTypeDropdown()
  {
    int newTypeNr = matrixType.value;
    if (newTypeNr != currMatrixType)
    {
      if (newTypeNr == 0)
      {
        main.matrixSize[aktiverStripe - 1] = new Vector2(8f, 8f);
      }
      if (newTypeNr == 1)
      {
        main.matrixSize[aktiverStripe - 1] = new Vector2(32f, 8f);
      }
      if (newTypeNr == 2)
      {
        main.matrixSize[aktiverStripe - 1] = new Vector2(16f, 16f);
      }
      UpdateMatrixSize();
    }
  }

  /// <summary>
  /// Stores and saves the new layout, then refreshes the schema and sends the pixels again.
  /// </summary>
  public void OnMatrixLayoutDropdown()
  {
    int newLayoutNr = matrixLayout.value;
    if (newLayoutNr != currMatrixLayout)
    {
      currMatrixLayout = newLayoutNr;
      main.matrixLayout[aktiverStripe - 1] = currMatrixLayout;
      main.SaveSettings();
      UpdateMatrixLayoutImage();
      main.SendLedMatrixPixels(aktiverStripe);
    }
  }

  /// <summary>
  /// Shows the column or row schema only while no image is loaded for this stripe; a loaded image
  /// stays in the preview.
  /// </summary>
  void UpdateMatrixLayoutImage()
  {
    if (!fileBrowser.imageLoaded[aktiverStripe - 1])
    {
      if (currMatrixLayout == 0) // match column layout
      {
        previewImage.sprite = colSchema;
        return;
      }
      previewImage.sprite = rowSchema; // match row layout
    }
  }

  /// <summary>
  /// The start offset and animation are reset before the dialog opens, so a new image is placed
  /// from its top-left corner with the current matrix size.
  /// </summary>
  public void OnLoadImageClicked()
  {
    ResetMatrixStart();
    StartCoroutine(fileBrowser.ShowLoadDialogCoroutine(aktiverStripe, currMatrixSizeX, 
      currMatrixSizeY, currMatrixStartX, currMatrixStartY));
  }

  /// <summary>
  /// Resets the animation through Main and the start offset to 0,0 in the fields and in Main, then
  /// saves.
  /// </summary>
  void ResetMatrixStart()
  {
    main.ResetMatrixAnim(aktiverStripe);
    currMatrixStartX = 0;
    currMatrixStartY = 0;
    matrixStartX.SetTextWithoutNotify(currMatrixStartX.ToString());
    matrixStartY.SetTextWithoutNotify(currMatrixStartY.ToString());
    main.matrixStart[aktiverStripe - 1] = new Vector2(currMatrixStartX, currMatrixStartY);
    main.SaveSettings();
  }

  /// <summary>
  /// Limits the width so that width times height stays at or below 256 pixels and the width is at
  /// least 1. Integer division gives the upper limit: with height 8 the limit is 32, and with
  /// height 10 it is 25. Unparseable text becomes 0, and so 1.
  /// </summary>
  public void OnSizeXInput()
  {
    int newSize = 0;
    Int32.TryParse(matrixSizeX.text, out newSize);
    if (Double.IsNaN(newSize))
    {
      return;
    }
    // max possible size: max. 256 pixels
    int maxSizeX = Mathf.FloorToInt(256 / currMatrixSizeY);
    if (newSize < 1 || newSize > maxSizeX)
    {
      if (newSize < 1)
      {
        newSize = 1;
      }
      if (newSize > maxSizeX)
      {
        newSize = maxSizeX;
      }
    }
    matrixSizeX.SetTextWithoutNotify(newSize.ToString());
    if (newSize != currMatrixSizeX)
    {
      main.matrixSize[aktiverStripe - 1] = new Vector2(newSize, currMatrixSizeY);
      UpdateMatrixSize();
    }
  }

  /// <summary>
  /// Same rule as OnSizeXInput with the axes swapped; for example, width 32 allows heights 1 to 8.
  /// </summary>
  public void OnSizeYInput()
  {
    int newSize = 0;
    Int32.TryParse(matrixSizeY.text, out newSize);
    if (Double.IsNaN(newSize))
    {
      return;
    }
    // max possible size: max. 256 pixels
    int maxSizeY = Mathf.FloorToInt(256 / currMatrixSizeX);
    if (newSize < 1 || newSize > maxSizeY)
    {
      if (newSize < 1)
      {
        newSize = 1;
      }
      if (newSize > maxSizeY)
      {
        newSize = maxSizeY;
      }
    }
    matrixSizeY.SetTextWithoutNotify(newSize.ToString());
    if (newSize != currMatrixSizeY)
    {
      main.matrixSize[aktiverStripe - 1] = new Vector2(currMatrixSizeX, newSize);
      UpdateMatrixSize();
    }
  }

  /// <summary>
  /// Resets the start offset before redisplaying, because the old offset may not fit the new size,
  /// and only then calls main.OnSendenButton.
  /// </summary>
  void UpdateMatrixSize()
  {
    ResetMatrixStart();
    UpdateMatrixDisplay();
    main.OnSendenButton();
  }

  /// <summary>
  /// Keeps the horizontal offset between 0 and image width minus matrix width; for example, an
  /// image 100 wide with a 32-wide matrix allows 0 to 68. An image narrower than the matrix allows
  /// only 0.
  /// </summary>
  public void OnStartXInput()
  {
    int newValue = 0;
    Int32.TryParse(matrixStartX.text, out newValue);
    if (Double.IsNaN(newValue))
    {
      return;
    }
    int maxValueX = fileBrowser.GetImageX(aktiverStripe) - currMatrixSizeX;
    if (maxValueX < 0)
    {
      maxValueX = 0;
    }
    if (newValue < 0)
    {
      newValue = 0;
    }
    if (newValue > maxValueX)
    {
      newValue = maxValueX;
    }
    matrixStartX.SetTextWithoutNotify(newValue.ToString());
    if (newValue != currMatrixStartX)
    {
      main.matrixStart[aktiverStripe - 1] = new Vector2(newValue, currMatrixStartY);
      main.SaveSettings();
      UpdateMatrixDisplay();
    }
  }

  /// <summary>
  /// Same limits as OnStartXInput on the vertical axis, using the image height and the matrix
  /// height.
  /// </summary>
  public void OnStartYInput()
  {
    int newValue = 0;
    Int32.TryParse(matrixStartY.text, out newValue);
    if (Double.IsNaN(newValue))
    {
      return;
    }
    int maxValueY = fileBrowser.GetImageY(aktiverStripe) - currMatrixSizeY;
    if (maxValueY < 0)
    {
      maxValueY = 0;
    }
    if (newValue < 0)
    {
      newValue = 0;
    }
    if (newValue > maxValueY)
    {
      newValue = maxValueY;
    }
    matrixStartY.SetTextWithoutNotify(newValue.ToString());
    if (newValue != currMatrixStartY)
    {
      main.matrixStart[aktiverStripe - 1] = new Vector2(currMatrixStartX, newValue);
      main.SaveSettings();
      UpdateMatrixDisplay();
    }
  }

  /// <summary>
  /// Stores and saves the new speed, then redisplays so the pixels are sent again.
  /// </summary>
  public void OnAnimSpeedChanged()
  {
    int newValue = (int)animSpeedSlider.value;
    if (newValue != currAnimSpeed)
    {
      main.matrixSpeed[aktiverStripe - 1] = newValue;
      main.SaveSettings();
      UpdateMatrixDisplay();
    }
  }

  /// <summary>
  /// Passes the new X value with the cached Y value to main.SetMatrixAnim; UpdateMatrixDisplay then
  /// reads both back into the curr fields.
  /// </summary>
  public void OnAnimXDropdown()
  {
    int newValue = animXDropdown.value;
    if (newValue != currAnimXvalue)
    {
      main.SetMatrixAnim(aktiverStripe, new Vector2(newValue, currAnimYvalue));
      UpdateMatrixDisplay();
    }
  }

  /// <summary>
  /// Mirror of OnAnimXDropdown that keeps the cached X value.
  /// </summary>
  public void OnAnimYDropdown()
  {
    int newValue = animYDropdown.value;
    if (newValue != currAnimYvalue)
    {
      main.SetMatrixAnim(aktiverStripe, new Vector2(currAnimXvalue, newValue));
      UpdateMatrixDisplay();
    }
  }
}
