/*
 * Runs the desktop control panel for an LED, fan and temperature-sensor controller. It shows one
 * of five pages (digital strips, analog strips, fans/pumps, sensors, monitor) and tracks which of
 * four channels are selected and whether edits are unsent. It pushes settings and live pixel data
 * through the rainPOW object. Two timers run from initMain: one draws a clock into per-stripe RGB
 * buffers every 0.5 s, and one steps image or GIF animations every 0.1 s. These buffers are shared
 * with the fixed-bitmap send. Channel names, clock and matrix options and eight colour presets
 * persist through PlayerPrefs; they are loaded in Start and saved after each change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;

public class Main : MonoBehaviour {
  public static bool LOG_SERIAL = false;
  private bool DEBUG_ON = true;
  /// <summary>
  /// Size in bytes of one stripe buffer: 256 LEDs times 3 bytes (R, G, B), so 768. SetMatrixPixel
  /// refuses byte offsets at or beyond this value.
  /// </summary>
  public static int MAX_NUM_LEDS = 256 * 3;
  /// <summary>
  /// Version shown in the GUI as a two-decimal number: 108 becomes "1.08".
  /// </summary>
  private int exeVersion = 108;


  public static Color typoColor = new Color(50 / 255f, 50 / 255f, 50 / 255f);
  public static Color greenColor = new Color(194 / 255f, 218 / 255f, 42 / 255f);
  public static Color greyColor = new Color(0.4f, 0.4f, 0.4f);

  public static int PWM_FAN = 0;
  public static int PWM_PUMP = 1;

  public static Color normalColor = Color.white;
  public static Color activeColor = new Color(194 / 255f, 211 / 255f, 79 / 255f);

  //// Layouts /////
  public Text exeVersionText;
  public Text messageDump;
  public Text rainpowStatus;
  public Button resetButton;

  // Menu Buttons
  public Button digital_btn;
  public Button analog_btn;
  public Button fanpumps_btn;
  public Button ntc_btn;
  public Button monitor_btn;

  // Presets
  public Image preset_1_image;
  public Image preset_2_image;
  public Image preset_3_image;
  public Image preset_4_image;
  public Image preset_5_image;
  public Image preset_6_image;
  public Image preset_7_image;
  public Image preset_8_image;

  // Interface Elements
  public GameObject waitingGO;
  public GameObject commonGO;
  public GameObject mainMenuGO;
  public GameObject ledstripesGO;
  public GameObject fanpumpsGO;
  public GameObject ntcsGO;
  public GameObject monitorGO;
  public GameObject anwendenGO;
  public GameObject dialogSendenGO;
  public GameObject datenSendenBtn;

  // Main Settings
  public LedSettings led_settings;
  public LedPreview led_1_preview;
  public LedPreview led_2_preview;
  public LedPreview led_3_preview;
  public LedPreview led_4_preview;
  /// <summary>
  /// One RGB byte buffer per digital stripe (channels 1 to 4). LED n occupies bytes 3n to 3n+2. The
  /// clock, the matrix renderer and OnBitmapFixedToggle all write or send these same arrays, so
  /// whichever ran last decides what the next send carries.
  /// </summary>
  private byte[] bitmap256_Array1 = new byte[MAX_NUM_LEDS];
  private byte[] bitmap256_Array2 = new byte[MAX_NUM_LEDS];
  private byte[] bitmap256_Array3 = new byte[MAX_NUM_LEDS];
  private byte[] bitmap256_Array4 = new byte[MAX_NUM_LEDS];


  // PWM Settings 
  public PwmSettings pwm_settings;
  public PwmPreview pwm_1_preview;
  public PwmPreview pwm_2_preview;
  public PwmPreview pwm_3_preview;
  public PwmPreview pwm_4_preview;

  // NTC Settings
  public NtcSettings ntc_settings;
  public NtcPreview ntc_1_preview;
  public NtcPreview ntc_2_preview;
  public NtcPreview ntc_3_preview;
  public NtcPreview ntc_4_preview;

  // Monitor Settings
  private HardwareMonitor monitor_settings;

  // Colorpicker
  public GameObject colorpickerGO;

  // Bitmaps
  public Toggle bitmapFlexibleToggle;
  public Toggle bitmapFixedToggle;

  // Picker Parameters
  private Image currentPicker;
  private Color currentColor;

  // UI-Status
  private UIState uiStatus;
  /// <summary>
  /// Selected page; WAITING is forced while no device is connected and hides the main menu and
  /// apply panel.
  /// </summary>
  private enum UIState {
    WAITING,
    DIGITAL,
    ANALOG,
    FANPUMPS,
    NTCS,
    MONITOR
  }

  // Modified Status
  private Part aktiverPart;
  /// <summary>
  /// Channel shown in the settings panel, 1-based (1 to 4); each page change resets it to 1.
  /// </summary>
  private int aktiverKanal = 1;
  /// <summary>
  /// The first entry is always aktiverKanal. Shift-clicking a preview appends further channels. A
  /// plain click on another channel, or any click while several are selected, shrinks the list back
  /// to one entry.
  /// </summary>
  [HideInInspector]
  // Enthaelt alle ausgewaehlte LED-Strips (beim Muehle Effekt)
  public List<int> aktiveKanaele = new List<int>();
  /// <summary>
  /// Set by userMadeChanges and cleared on send or channel switch. When it is still set at a
  /// switch, the send/discard dialog is shown instead of losing the edit silently.
  /// </summary>
  private bool userChangedValues;
  /// <summary>
  /// Raised in UpdateInterface and lowered two frames later by reenableChangedValues.
  /// </summary>
  private bool ignoreChangedValues = true;
  private bool shiftKeyDown;

  // Changed Values Data
  private UIState changedStatus;
  /// <summary>
  /// Snapshot taken by userMadeChanges, together with changedStatus, so OnSendenSync can send the
  /// edited channel after the user has already moved to another one.
  /// </summary>
  private Part changedPart;
  private int changedKanal = 1;

  // Namen der Kanaele
  private string name_dig_1 = "";
  private string name_dig_2 = "";
  private string name_dig_3 = "";
  private string name_dig_4 = "";
  private string name_ana_1 = "";
  private string name_ana_2 = "";
  private string name_ana_3 = "";
  private string name_ana_4 = "";
  [HideInInspector]
  public string name_fan_1 = "";
  [HideInInspector]
  public string name_fan_2 = "";
  [HideInInspector]
  public string name_fan_3 = "";
  [HideInInspector]
  public string name_fan_4 = "";
  [HideInInspector]
  public string name_ntc_1 = "";
  [HideInInspector]
  public string name_ntc_2 = "";
  [HideInInspector]
  public string name_ntc_3 = "";
  [HideInInspector]
  public string name_ntc_4 = "";

  /// <summary>
  /// Device part a setting belongs to; NONE is used on the monitor page, which has no per-channel
  /// settings.
  /// </summary>
  public enum Part {
    NONE,
    DIGITAL,
    ANALOG,
    FAN,
    NTC
  }

  // Rainpow
  public RainPOW rainPOW;
  /// <summary>
  /// Previous connection state, so UpdateStatusText only rebuilds the UI when the state actually
  /// flips.
  /// </summary>
  private bool rainPOWlastState;

  public HexagonButton outerColorSelector;
  public TriangleButton innerColorSelector;

  public bool sendMusic = false;
  /// <summary>
  /// Real-time deadline for the next audio-level sample. Update moves it 0.03 s ahead, giving about
  /// 33 samples per second independent of frame rate.
  /// </summary>
  private float nextMusikSendTime;

  // Presets
  private Color preset_1 = Color.black;
  private Color preset_2 = Color.black;
  private Color preset_3 = Color.black;
  private Color preset_4 = Color.black;
  private Color preset_5 = Color.black;
  private Color preset_6 = Color.black;
  private Color preset_7 = Color.black;
  private Color preset_8 = Color.black;

  /// <summary>
  /// Real time when a preset button was pressed. Zero means no press is in progress, which stops
  /// the long-press check in Update.
  /// </summary>
  private float presetDownStartTime;
  private float LONG_PRESS_DURATION = 0.5f;
  private bool presetWasSet;
  private string presetDownName = "";
  private int presetActiveNr;

  AudioVolume audioVolume;
  StartScreen startScreen;

  /// <summary>
  /// Per stripe (index = stripe - 1): 1 draws the hour with colour slot 1; any other value draws
  /// the minute with colour slot 2.
  /// </summary>
  [HideInInspector]
  public int[] clockHourSetting = new int[]{1, 1, 1, 1};
  /// <summary>
  /// Per stripe: 1 makes the last lit clock pixel blink by blanking it on every other 0.5 s tick.
  /// </summary>
  [HideInInspector]
  public int[] clockMinuteSetting = new int[]{0, 0, 0, 0};
  /// <summary>
  /// Per stripe: 0 fills all pixels up to the current hour or minute, any other value lights only
  /// the current one.
  /// </summary>
  [HideInInspector]
  public int[] clockPixelSetting = new int[]{1, 1, 1, 1};
  public Slider debugHourSlider;
  public Slider debugMinuteSlider;
  /// <summary>
  /// When true, the clock reads hour and minute from the two debug sliders instead of the system
  /// time.
  /// </summary>
  private bool DEBUG_CLOCK = false;
  /// <summary>
  /// Toggled at the end of every clock tick, giving the blink a one-second period.
  /// </summary>
  private bool secondVisible = true;

  FileBrowserForImage fileBrowser;

  /// <summary>
  /// Per stripe wiring of the matrix: 0 snakes column by column, anything else snakes row by row
  /// (see SendLedMatrixPixels).
  /// </summary>
  [HideInInspector]
  public int[] matrixLayout = new int[4];
  /// <summary>
  /// Visible matrix size in LEDs per stripe. width*height must stay within 256 LEDs, or
  /// SetMatrixPixel drops the overflowing pixels.
  /// </summary>
  [HideInInspector]
  public Vector2[] matrixSize = new Vector2[]{new Vector2(8, 8), new Vector2(8, 8), new Vector2(8, 8), new Vector2(8, 8)};
  /// <summary>
  /// matrixStart is the top-left texture offset of the visible window; matrixAnim holds the scroll
  /// direction per axis (0 none, 1 increasing, 2 decreasing).
  /// </summary>
  [HideInInspector]
  public Vector2[] matrixStart = new Vector2[4];
  [HideInInspector]
  public Vector2[] matrixAnim = new Vector2[4];
  /// <summary>
  /// Speed per stripe. Higher is faster: a step happens after (11 - speed) / 10 seconds, e.g. speed
  /// 5 gives 0.6 s.
  /// </summary>
  [HideInInspector]
  public int[] matrixSpeed = new int[]{5, 5, 5, 5};
  /// <summary>
  /// Current scroll offsets added to matrixStart; they wrap at the adjusted texture's width and
  /// height.
  /// </summary>
  private int[] animDX = new int[4];
  private int[] animDY = new int[4];
  /// <summary>
  /// Seconds accumulated toward the next matrix step, advanced by a fixed 0.1 per UpdateLedMatrix
  /// call rather than measured.
  /// </summary>
  private float[] timeElapsed = new float[4];
  /// <summary>
  /// Index of the GIF frame currently shown per stripe; it wraps to 0 past the last frame.
  /// </summary>
  private int[] gifFrameCounter = new int[4];

  /// <summary>
  /// Caches sibling components first, because Update and the timers use audioVolume, fileBrowser
  /// and monitor_settings without null checks.
  /// </summary>
  public void Start() {
    startScreen = GetComponent<StartScreen>();
    audioVolume = GetComponent<AudioVolume>();
    monitor_settings = GetComponent<HardwareMonitor>();
    fileBrowser = GetComponent<FileBrowserForImage>();

    // Strip, fan and sensor panels start active and are hidden by initMain three frames later.
    // Their components are therefore enabled once, while the user still sees only the start
    // screen.
    commonGO.SetActive(false);
    mainMenuGO.SetActive(false);
    ledstripesGO.SetActive(true);
    fanpumpsGO.SetActive(true);
    ntcsGO.SetActive(true);
    monitorGO.SetActive(false);
    anwendenGO.SetActive(false);
    dialogSendenGO.SetActive(false);

    // Settings must be loaded before the timers start, since the clock and matrix read the loaded
    // arrays.
    Effekte.initEffekte();
    LoadSettings();

    // Formats 108 as "1.08"; the Replace keeps a dot in cultures whose decimal separator is a
    // comma.
    exeVersionText.text = "GUI v" + (exeVersion / 100f).ToString("N2").Replace(",", ".");

    StartCoroutine(initMain());
  }

  /// <summary>
  /// Waits three frames, then hides every panel and starts the two timers.
  /// </summary>
  private IEnumerator initMain() {
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    colorpickerGO.SetActive(false);
    dialogSendenGO.SetActive(false);
    mainMenuGO.SetActive(false);
    ledstripesGO.SetActive(false);
    fanpumpsGO.SetActive(false);
    ntcsGO.SetActive(false);
    monitorGO.SetActive(false);
    UpdateColorPickerPresets();

    // InvokeRepeating looks methods up by name, so renaming UpdateLedClock or UpdateLedMatrix
    // silently stops the clock (every 0.5 s) or the matrix (every 0.1 s).
    InvokeRepeating("UpdateLedClock", 1f, 0.5f);
    InvokeRepeating("UpdateLedMatrix", 1f, 0.10f);
  }

  /// <summary>
  /// Polls the keyboard for quit and shift, samples audio for the level bar and music sync, and
  /// detects long presses on preset buttons.
  /// </summary>
  public void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Application.Quit();
    }

    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
      shiftKeyDown = true;
    }
    else {
      shiftKeyDown = false;
    }

    // AudioVolume in LedStrips senden
    if (Time.realtimeSinceStartup > nextMusikSendTime) {
      // The level from audioLevel is scaled by 100 and truncated, so a level of 0.427 is sent as
      // 42. It always drives the bar, but reaches the device only while sendMusic is set.
      nextMusikSendTime = Time.realtimeSinceStartup + 0.03f;
      float vol = audioVolume.audioLevel() * 100;
       led_settings.UpdateVolumeBar((int)vol);

      if (sendMusic) {
        rainPOW.SendMusicVolume((int)vol);
      }
    }

    // Check if long press
    if (!presetWasSet && presetDownStartTime > 0 && Time.realtimeSinceStartup - presetDownStartTime > LONG_PRESS_DURATION) {
      SetPresetColor();
    }
  }

  /// <summary>
  /// Rebuilds the visible panels for uiStatus and selects channel kanal as the only active one. Any
  /// unsent edit raises the send dialog before the edit flag is cleared. Each page branch sets
  /// aktiverPart and refreshes its previews. The MONITOR branch runs last and so sets aktiverPart
  /// to NONE.
  /// </summary>
  public void UpdateInterface(int kanal) {
    startScreen.showStartScreen(false);

    commonGO.SetActive(true);

    // The dialog keeps its snapshot from userMadeChanges, so it can still send the old channel's
    // edit after the flag is reset below.
    if (userChangedValues) {
      dialogSendenGO.SetActive(true);
    }

    userChangedValues = false;

    aktiverKanal = kanal;
    aktiveKanaele.Clear();
    aktiveKanaele.Add(aktiverKanal);
    // Raised before the previews are refreshed and lowered two frames later by
    // reenableChangedValues.
    ignoreChangedValues = true;

    // The strip panel is hidden first and only the digital or analog branch shows it again, since
    // both pages share it.
    mainMenuGO.SetActive(uiStatus != UIState.WAITING);
    ledstripesGO.SetActive(false);
    colorpickerGO.SetActive(false);

    if (uiStatus == UIState.DIGITAL) {
      aktiverPart = Part.DIGITAL;
      ledstripesGO.SetActive(true);
      SetButtonNormalColor(digital_btn, activeColor);
      UpdateLedstripePreviews(aktiverPart, aktiverKanal, false);
    }
    else {
      SetButtonNormalColor(digital_btn, normalColor);
    }

    if (uiStatus == UIState.ANALOG) {
      aktiverPart = Part.ANALOG;
      ledstripesGO.SetActive(true);
      SetButtonNormalColor(analog_btn, activeColor);
      UpdateLedstripePreviews(aktiverPart, aktiverKanal, false);
    }
    else {
      SetButtonNormalColor(analog_btn, normalColor);
    }

    if (uiStatus == UIState.FANPUMPS) {
      aktiverPart = Part.FAN;
      fanpumpsGO.SetActive(true);
      SetButtonNormalColor(fanpumps_btn, activeColor);
      UpdatePwmPreviews(aktiverKanal, false);
    }
    else {
      fanpumpsGO.SetActive(false);
      SetButtonNormalColor(fanpumps_btn, normalColor);
    }

    if (uiStatus == UIState.NTCS) {
      aktiverPart = Part.NTC;
      ntcsGO.SetActive(true);
      SetButtonNormalColor(ntc_btn, activeColor);
      UpdateNtcPreviews(aktiverKanal, false);
    }
    else {
      ntcsGO.SetActive(false);
      SetButtonNormalColor(ntc_btn, normalColor);
    }

    if (uiStatus == UIState.MONITOR) {
      aktiverPart = Part.NONE;
      monitorGO.SetActive(true);
      SetButtonNormalColor(monitor_btn, activeColor);
    }
    else {
      monitorGO.SetActive(false);
      SetButtonNormalColor(monitor_btn, normalColor);
    }

    // The apply panel appears only on the four editing pages.
    anwendenGO.SetActive(uiStatus != UIState.MONITOR && uiStatus != UIState.WAITING);

    // Two frames are waited so the panel refreshes started above run before ignoreChangedValues is
    // cleared.
    StartCoroutine(reenableChangedValues());
  }

  private IEnumerator reenableChangedValues() {
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    ignoreChangedValues = false;
  }

  /// <summary>
  /// ColorBlock is a struct, so it must be copied, modified and assigned back; changing
  /// btn.colors.normalColor directly would not compile.
  /// </summary>
  public static void SetButtonNormalColor(Button btn, Color col) {
    ColorBlock cb = btn.colors;
    cb.normalColor = col;
    btn.colors = cb;
  }

  /// <summary>
  /// Refreshes sensor previews only while the sensor page is visible.
  /// </summary>
  public void UpdateNtcAktuell() {
    if (uiStatus == UIState.NTCS) {
      ActivateNtcPreviews();
    }
  }

  /// <summary>
  /// Always updates the status text. The UI is rebuilt only when rainpowConnected differs from the
  /// last seen value, so repeated calls with the same state do nothing further.
  /// </summary>
  public void UpdateStatusText(string status) {
    rainpowStatus.text = status;

    if (rainPOWlastState != rainPOW.rainpowConnected) {
      rainPOWlastState = rainPOW.rainpowConnected;

      if (!rainPOW.rainpowConnected) {
        print("NOT CONNECTED");

        // On disconnect the page is forced to WAITING and all panels are hidden. The next menu
        // selection then always differs from uiStatus and rebuilds the interface.
        uiStatus = UIState.WAITING;
        startScreen.showStartScreen(true);
        startScreen.stateChanged(false);

        colorpickerGO.SetActive(false);
        dialogSendenGO.SetActive(false);

        commonGO.SetActive(false);
        mainMenuGO.SetActive(false);
        ledstripesGO.SetActive(false);
        fanpumpsGO.SetActive(false);
        ntcsGO.SetActive(false);
        monitorGO.SetActive(false);
        anwendenGO.SetActive(false);
        dialogSendenGO.SetActive(false);
      }
      else {
        print("CONNECTED");
        startScreen.stateChanged(true);
      }
    }
  }

  ////////////////////////////////////////////////////////////////////////////////// Hauptmenu

  #region MAINMENU
  public void OnDigitalSelected() {
    // Selecting the page already shown does nothing, so the current channel selection and any
    // unsent edits stay untouched.
    if (uiStatus != UIState.DIGITAL) {
      uiStatus = UIState.DIGITAL;
      UpdateInterface(1);
    }
  }

  public void OnAnalogSelected() {
    if (uiStatus != UIState.ANALOG) {
      uiStatus = UIState.ANALOG;
      UpdateInterface(1);
    }
  }

  public void OnFanpumpsSelected() {
    if (uiStatus != UIState.FANPUMPS) {
      uiStatus = UIState.FANPUMPS;
      UpdateInterface(1);
    }
  }

  public void OnNtcsSelected() {
    if (uiStatus != UIState.NTCS) {
      uiStatus = UIState.NTCS;
      UpdateInterface(1);
    }
  }

  public void OnMonitorSelected() {
    if (uiStatus != UIState.MONITOR) {
      uiStatus = UIState.MONITOR;
      UpdateInterface(1);
    }
  }


  public void OnBitmapFlexibleToggle() {
    if (uiStatus != UIState.DIGITAL) {
      return;
    }
  }


  /// <summary>
  /// Only on the digital page: when the fixed toggle is on, sends the active channel's buffer
  /// as-is. Any channel number other than 2 to 4 uses buffer 1.
  /// </summary>
  public void OnBitmapFixedToggle() {
    if (uiStatus != UIState.DIGITAL) {
      return;
    }

    if (bitmapFixedToggle.isOn) {
      byte[] bitmapArray = bitmap256_Array1;
      if (aktiverKanal == 2) bitmapArray = bitmap256_Array2;
      if (aktiverKanal == 3) bitmapArray = bitmap256_Array3;
      if (aktiverKanal == 4) bitmapArray = bitmap256_Array4;
      rainPOW.SendFixedPixelData(aktiverKanal, bitmapArray);
    }
  }

  public void OnInfoClicked(){
    Application.OpenURL("https://www.ledvendor.example/produkte/rainpow-2/");
  }

  public void OnLogoClicked(){
    Application.OpenURL("https://www.ledvendor.example/");
  }

  #endregion

  ////////////////////////////////////////////////////////////////////////////////// SENDEN

  #region SENDEN

  public void userMadeChanges(Part part, int kanal) {
    // Store current values of status so the "changes" can easily be send
    changedStatus = uiStatus;
    // Records where the last edit happened and marks the UI as dirty.
    changedPart = part;
    changedKanal = kanal;
    userChangedValues = true;
  }

  /// <summary>
  /// Dialog "send" path: sends the snapshot channel rather than the current selection.
  /// </summary>
  public void OnSendenSync() {
    SendDataToRainpow(changedStatus, changedPart, new List<int> { changedKanal });

    // Aktualisieren falls Kanaele geaendert wurden
    if (uiStatus == UIState.DIGITAL && changedStatus == uiStatus && changedKanal == aktiverKanal) {
      // The settings panel is reloaded only if the user is still looking at the channel that was
      // just sent.
      ActivateLedSetting(Part.DIGITAL);
    }

    // Aktualisieren falls Kanaele geaendert wurden
    if (uiStatus == UIState.ANALOG && changedStatus == uiStatus && changedKanal == aktiverKanal) {
      ActivateLedSetting(Part.ANALOG);
    }

    OnAbbrechenSync();
  }


  /// <summary>
  /// Sends the current page's settings to every selected channel, then reloads the strip settings
  /// panel on LED pages.
  /// </summary>
  public void OnSendenButton() {
    SendDataToRainpow(uiStatus, aktiverPart, aktiveKanaele);

    if (uiStatus == UIState.DIGITAL) {
      ActivateLedSetting(Part.DIGITAL);
    }


    if (uiStatus == UIState.ANALOG) {
      ActivateLedSetting(Part.ANALOG);
    }
  }

  /// <summary>
  /// Dispatches on the page: LED pages send LED data, the fan page PWM data, and the sensor page
  /// NTC data. Each then refreshes its previews. The monitor and waiting states send nothing but
  /// still clear the dirty flag and run the button delay.
  /// </summary>
  void SendDataToRainpow(UIState status, Part part, List<int> kanaele) {
    if (status == UIState.DIGITAL) {
      rainPOW.SendLedData(part, kanaele);
      ActivateLedstripePreviews(part);
      led_settings.UpdateMainSendMusic();
    }

    if (status == UIState.ANALOG) {
      rainPOW.SendLedData(part, kanaele);
      ActivateLedstripePreviews(part);
      led_settings.UpdateMainSendMusic();
    }

    if (status == UIState.FANPUMPS) {
      rainPOW.SendPwmData(part, kanaele);
      ActivatePwmPreviews();
    }

    if (status == UIState.NTCS) {
      rainPOW.SendNtcData(part, kanaele);
      ActivateNtcPreviews();
    }

    userChangedValues = false;

    // Trick, dass Senden-Button nicht direkt angezeigt wird
    datenSendenBtn.SetActive(false);
    // The send button reappears 1.5 s later through ShowSendenButton, so a send cannot be repeated
    // immediately.
    StartCoroutine(ShowSendenButton());
  }

  private IEnumerator ShowSendenButton() {
    yield return new WaitForSeconds(1.5f);
    datenSendenBtn.SetActive(true);
  }

  /// <summary>
  /// Discarding only closes the dialog; the edited values are not reverted here.
  /// </summary>
  public void OnAbbrechenSync() {
    // Diesen State betrachten (ggf. veraenderte Werte wurden verworfen)
    dialogSendenGO.SetActive(false);
  }

  public void OnResetClicked() {
    StartCoroutine(resetRainPow());
  }

  /// <summary>
  /// Sends reset, waits 0.5 s, then sends the handshake. The reset button stays hidden for the
  /// whole second, so a second reset cannot overlap. Finally the current page is rebuilt with the
  /// current channel.
  /// </summary>
  private IEnumerator resetRainPow() {
    rainPOW.SendResetCommand();

    resetButton.gameObject.SetActive(false);
    yield return new WaitForSeconds(0.5f);

    rainPOW.SendRainpowHandshake();
    yield return new WaitForSeconds(0.5f);
    resetButton.gameObject.SetActive(true);

    // Update Interface --> Hack, um die Verbindung aufrecht zu erhalten
    UpdateInterface(aktiverKanal);
  }

  #endregion

  // Strip Selected
  //////////////////////////////////////////////////////////////////////////////////

  #region STRIP LED
  public void UpdateLedstripePreviews(Part part, int previewNr, bool userInteraction) {
    // Neue Einstellungen uebertragen ?
    if (previewNr != aktiverKanal || aktiveKanaele.Count > 1) {
      // Selection rules: clicking the only selected channel keeps the selection. Shift-clicking
      // adds a channel; if it is already selected, the method returns without refreshing. A plain
      // click, or any call not made by the user, makes previewNr the sole selection, after raising
      // the send dialog for pending edits.
      bool newActive = true;

      if (userInteraction) {
        if (shiftKeyDown) {
          if (aktiveKanaele.Contains(previewNr)) return;

          aktiveKanaele.Add(previewNr);
          newActive = false;
        }
      }

      if (newActive) {
        if (userChangedValues) {
          dialogSendenGO.SetActive(true);
        }

        userChangedValues = false;
        aktiverKanal = previewNr;
        // Alle anderen Kanaele deselektieren
        aktiveKanaele.Clear();
        aktiveKanaele.Add(aktiverKanal);
      }
    }

    // The settings panel always follows aktiverKanal (the first selected channel), while the
    // previews show the whole selection.
    ActivateLedSetting(part);
    ActivateLedstripePreviews(part);
  }

  /// <summary>
  /// Loads the settings panel for aktiverKanal with that channel's stored name; any channel outside
  /// 1 to 4, or a part other than DIGITAL or ANALOG, starts nothing.
  /// </summary>
  void ActivateLedSetting(Part part) {
    if (part == Part.DIGITAL) {
      if (aktiverKanal == 1) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_dig_1));
      }

      if (aktiverKanal == 2) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_dig_2));
      }

      if (aktiverKanal == 3) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_dig_3));
      }

      if (aktiverKanal == 4) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_dig_4));
      }
    }

    if (part == Part.ANALOG) {
      if (aktiverKanal == 1) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_ana_1));
      }

      if (aktiverKanal == 2) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_ana_2));
      }

      if (aktiverKanal == 3) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_ana_3));
      }

      if (aktiverKanal == 4) {
        StartCoroutine(led_settings.Activate(part, aktiverKanal, name_ana_4));
      }
    }
  }

  /// <summary>
  /// kanalNr is 0-based here, unlike aktiverKanal. For FAN, 0 to 3 map to the fan names. For other
  /// parts, 0 to 3 are digital and 4 to 7 are analog, so kanalNr 5 returns the second analog name.
  /// Anything else returns an empty string.
  /// </summary>
  public string GetKanalName(Part part, int kanalNr) {
    if (part == Part.FAN) {
      if (kanalNr == 0) return name_fan_1;
      if (kanalNr == 1) return name_fan_2;
      if (kanalNr == 2) return name_fan_3;
      if (kanalNr == 3) return name_fan_4;
    }
    else {
      if (kanalNr == 0) return name_dig_1;
      if (kanalNr == 1) return name_dig_2;
      if (kanalNr == 2) return name_dig_3;
      if (kanalNr == 3) return name_dig_4;

      if (kanalNr == 4) return name_ana_1;
      if (kanalNr == 5) return name_ana_2;
      if (kanalNr == 6) return name_ana_3;
      if (kanalNr == 7) return name_ana_4;
    }
    return "";
  }


  /// <summary>
  /// All four previews receive the full selection list so each can mark itself selected or not;
  /// digital and analog pages share the same preview objects with different names.
  /// </summary>
  public void ActivateLedstripePreviews(Part part) {
    if (part == Part.DIGITAL) {
      StartCoroutine(led_1_preview.Activate(part, aktiveKanaele, name_dig_1));
      StartCoroutine(led_2_preview.Activate(part, aktiveKanaele, name_dig_2));
      StartCoroutine(led_3_preview.Activate(part, aktiveKanaele, name_dig_3));
      StartCoroutine(led_4_preview.Activate(part, aktiveKanaele, name_dig_4));
    }

    if (part == Part.ANALOG) {
      StartCoroutine(led_1_preview.Activate(part, aktiveKanaele, name_ana_1));
      StartCoroutine(led_2_preview.Activate(part, aktiveKanaele, name_ana_2));
      StartCoroutine(led_3_preview.Activate(part, aktiveKanaele, name_ana_3));
      StartCoroutine(led_4_preview.Activate(part, aktiveKanaele, name_ana_4));
    }
  }

#endregion

  #region Clock

  /// <summary>
  /// Draws a clock into the buffer of each digital stripe whose effect number is 38 and sends it.
  /// Every call clears the buffer and computes a pixel range from the hour or minute. It fills that
  /// range with the stripe's clock colour and toggles the blink phase.
  /// </summary>
  void UpdateLedClock() {
    DateTime now = System.DateTime.Now;
    // 12-hour value in 1 to 12: 0 and 12 o'clock both become 12, 15:00 becomes 3.
    int curHour = now.Hour % 12;
    if (curHour == 0) curHour = 12;
    // Minute shifted to 1 to 60, so minute 0 still lights one pixel in fill mode.
    int curMinute = now.Minute + 1;

    // Slider values are also shifted by one, matching the system-time ranges.
    if (DEBUG_CLOCK) {
      curHour = (int)debugHourSlider.value + 1;
      curMinute = (int)debugMinuteSlider.value + 1;
    }

    for (int i = 1; i < 5; i++) {
      if (rainPOW.GetEffektNummer(Part.DIGITAL, i) == 38) {
        int ledCounter = rainPOW.GetLedCount(i);
        int ledSection = 0;
        // Only 12, 24 and 60 LEDs get a nonzero value; other counts send 0.
        if (ledCounter == 12) ledSection = 6;
        if (ledCounter == 24) ledSection = 7;
        if (ledCounter == 60) ledSection = 8;

        // The whole 768-byte buffer is cleared, so leftover matrix or earlier clock pixels vanish.
        for (int l = 0; l < MAX_NUM_LEDS; l++) {
          if (i == 1) bitmap256_Array1[l] = 0;
          if (i == 2) bitmap256_Array2[l] = 0;
          if (i == 3) bitmap256_Array3[l] = 0;
          if (i == 4) bitmap256_Array4[l] = 0;
        }

        // Get Color
        Color clockColor = Color.black;
        // The colour slot follows the hour/minute choice; components are rounded to bytes, e.g.
        // 0.5 becomes 128.
        if (clockHourSetting[i - 1] == 1) {
          clockColor = rainPOW.GetColorFor(Part.DIGITAL, i, 1);
        }
        else {
          clockColor = rainPOW.GetColorFor(Part.DIGITAL, i, 2);
        }

        byte r = (byte)Mathf.RoundToInt(clockColor.r * 255f);
        byte g = (byte)Mathf.RoundToInt(clockColor.g * 255f);
        byte b = (byte)Mathf.RoundToInt(clockColor.b * 255f);

        int pixelStart = 0;
        int pixelEnd = 0;

        // LEDs per hour step: 1 for 12 LEDs, 2 for 24, 5 for 60; any other count keeps 1.
        if (clockHourSetting[i - 1] == 1) {
          int ledFactor = 1;
          if (ledCounter == 24) ledFactor = 2;
          if (ledCounter == 60) ledFactor = 5;

          // Example with 60 LEDs at 3 o'clock: fill mode lights 0 to 14 (end 15), single mode
          // lights 10 to 14 (start 2*5, end 15).
          if (clockPixelSetting[i-1] == 0) {
            pixelStart = 0;
            pixelEnd = curHour * ledFactor;
          }
          else {
            pixelStart = (curHour -1) * ledFactor;
            pixelEnd = pixelStart + ledFactor;
          }
        }
        else {
          // Minute mode ignores the LED count. At 14:37 curMinute is 38, so fill lights pixels 0
          // to 37 and single lights pixel 37 only.
          if (clockPixelSetting[i-1] == 0) {
            // Alle Pixel von 0 bis min einfaerben
            pixelStart = 0;
            pixelEnd = curMinute;
          }
          else {
            // Alle Pixel von index bis anzahl pixel leg, index = minute 
            pixelStart = curMinute - 1;
            pixelEnd = curMinute;
          }
        }

        for (int p = pixelStart; p < pixelEnd; p++) {
          // In blink mode the final pixel of the range is written black every other tick. Because
          // it is the last loop pass, the zeroed r, g, b affect no other pixel.
          if (clockMinuteSetting[i - 1] == 1 && p == pixelEnd - 1 && !secondVisible) {
            r = g = b = 0;
          }

          if (i == 1) {
            bitmap256_Array1[p * 3 + 0] = r;
            bitmap256_Array1[p * 3 + 1] = g;
            bitmap256_Array1[p * 3 + 2] = b;
          }
          if (i == 2) {
            bitmap256_Array2[p * 3 + 0] = r;
            bitmap256_Array2[p * 3 + 1] = g;
            bitmap256_Array2[p * 3 + 2] = b;
          }
          if (i == 3) {
            bitmap256_Array3[p * 3 + 0] = r;
            bitmap256_Array3[p * 3 + 1] = g;
            bitmap256_Array3[p * 3 + 2] = b;
          }
          if (i == 4) {
            bitmap256_Array4[p * 3 + 0] = r;
            bitmap256_Array4[p * 3 + 1] = g;
            bitmap256_Array4[p * 3 + 2] = b;
          }
        }

        // Each matching stripe sends its own buffer, with the LED-count-dependent value as the
        // third argument.
        if (i == 1) {
          rainPOW.SendPo2PixelData(1, bitmap256_Array1, ledSection);
        }
        if (i == 2) {
          rainPOW.SendPo2PixelData(2, bitmap256_Array2, ledSection);
        }
        if (i == 3) {
          rainPOW.SendPo2PixelData(3, bitmap256_Array3, ledSection);
        }
        if (i == 4) {
          rainPOW.SendPo2PixelData(4, bitmap256_Array4, ledSection);
        }
      }
    }

    // Flipped once per call, after all stripes, so every stripe blinks in the same phase.
    secondVisible = !secondVisible;
  }
  #endregion

  #region Matrix Animationen

  /// <summary>
  /// Stores the scroll direction for a 1-based stripe. An axis set to 0 has its offset reset so the
  /// image returns to its start position. Saves at once.
  /// </summary>
  public void SetMatrixAnim(int stripe, Vector2 animParams) {
    matrixAnim[stripe - 1] = animParams;
    if ((int)animParams.x == 0) animDX[stripe - 1] = 0;
    if ((int)animParams.y == 0) animDY[stripe - 1] = 0;
    SaveSettings();
  }

/// <summary>
/// Zeroes both offsets and the step timer of a 1-based stripe, restarting its scroll from
/// matrixStart.
/// </summary>
public void ResetMatrixAnim(int stripe) {
    animDX[stripe -1] = 0;
    animDY[stripe-1] = 0;
    timeElapsed[stripe -1] = 0;
  }

    /// <summary>
    /// Every 0.1 s, for each stripe with a loaded image: accumulates time until the speed threshold
    /// is passed. It then advances the GIF frame if there are frames, rebuilding the adjusted
    /// texture and, for the stripe open in the panel, the preview. It also steps the scroll offsets
    /// and sends pixels when the stripe runs effect 39 and something changed.
    /// </summary>
    void UpdateLedMatrix() {
    for (int i = 1; i <= 4; i++) {
      if (fileBrowser.imageLoaded[i - 1]) {
        int idx = i - 1;

        // Time is counted in fixed 0.1 steps to match the InvokeRepeating interval. Speed 10 gives
        // a 0.1 threshold, which 0.1 does not exceed, so the fastest rate is one step every other
        // call.
        timeElapsed[idx] += 0.1f;
        float valInSec = (11 - matrixSpeed[idx]) / 10f;
        if (timeElapsed[idx] > valInSec) {
          timeElapsed[idx] = 0;
          int width = (int)matrixSize[idx].x;
          int height = (int)matrixSize[idx].y;
          int offsetX = (int)matrixStart[idx].x;
          int offsetY = (int)matrixStart[idx].y;

          bool nextMatrixFrame = false;
          // Check GIF Player Status
          if (i == 1 && fileBrowser.loadedFrames_1.Count > 0) {
            // Counter wraps at the frame count: with 4 frames it cycles 1, 2, 3, 0, ...
            gifFrameCounter[idx]++;
            if (gifFrameCounter[idx] >= fileBrowser.loadedFrames_1.Count) gifFrameCounter[idx] = 0;
            fileBrowser.loadedTexture[idx] = fileBrowser.loadedFrames_1[gifFrameCounter[idx]];
            nextMatrixFrame = true;
          }
          if (i == 2 && fileBrowser.loadedFrames_2.Count > 0) {
            gifFrameCounter[idx]++;
            if (gifFrameCounter[idx] >= fileBrowser.loadedFrames_2.Count) gifFrameCounter[idx] = 0;
            fileBrowser.loadedTexture[idx] = fileBrowser.loadedFrames_2[gifFrameCounter[idx]];
            nextMatrixFrame = true;
          }
          if (i == 3 && fileBrowser.loadedFrames_3.Count > 0) {
            gifFrameCounter[idx]++;
            if (gifFrameCounter[idx] >= fileBrowser.loadedFrames_3.Count) gifFrameCounter[idx] = 0;
            fileBrowser.loadedTexture[idx] = fileBrowser.loadedFrames_3[gifFrameCounter[idx]];
            nextMatrixFrame = true;
          }
          if (i == 4 && fileBrowser.loadedFrames_4.Count > 0) {
            gifFrameCounter[idx]++;
            if (gifFrameCounter[idx] >= fileBrowser.loadedFrames_4.Count) gifFrameCounter[idx] = 0;
            fileBrowser.loadedTexture[idx] = fileBrowser.loadedFrames_4[gifFrameCounter[idx]];
            nextMatrixFrame = true;
          }

          // Still images (no frames) skip the rebuild and only scroll.
          if (nextMatrixFrame) {
            fileBrowser.CreateAdjustedImage(i, width, height, offsetX, offsetY);

            // Only the stripe currently open in the LED settings panel gets its preview rebuilt.
            if (i == led_settings.aktiverStripe) {
              fileBrowser.CreatePreviewImage(i, width, height, offsetX, offsetY);
            }
          }

          // X and/or Y Offset Animation
          int animDirX = (int)matrixAnim[idx].x;
          // Direction 1 counts up and wraps to 0 at the texture width; direction 2 counts down and
          // wraps from -1 to width - 1. On a 16-pixel-wide texture, 15 steps up to 0 and 0 steps
          // down to 15.
          if (animDirX == 1) {
            animDX[idx] += 1;
            if (animDX[idx] == fileBrowser.adjustedTexture[idx].width) animDX[idx] = 0;
          }
          if (animDirX == 2) {
            animDX[idx] -= 1;
            if (animDX[idx] < 0) animDX[idx] = fileBrowser.adjustedTexture[idx].width - 1;
          }

          int animDirY = (int)matrixAnim[idx].y;
          if (animDirY == 1) {
            animDY[idx] += 1;
            if (animDY[idx] == fileBrowser.adjustedTexture[idx].height) animDY[idx] = 0;
          }
          if (animDirY == 2) {
            animDY[idx] -= 1;
            if (animDY[idx] < 0) animDY[idx] = fileBrowser.adjustedTexture[idx].height - 1;
          }

          // Only send image data if its a matrix effect
          if (rainPOW.GetEffektNummer(Part.DIGITAL, i) == 39) {
            // A static, non-scrolling image is never resent by the timer; it changes on the device
            // only through a direct SendLedMatrixPixels call.
            if ((animDirX != 0 || animDirY != 0) || nextMatrixFrame) {
              SendLedMatrixPixels(i);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Samples a width x height window of the stripe's adjusted texture, starting at matrixStart plus
  /// the scroll offset. It writes each sample into the stripe buffer in the order the LEDs are
  /// wired, then sends the buffer. Does nothing if no image is loaded for the 1-based stripe s.
  /// </summary>
  public void SendLedMatrixPixels(int s) {
    if (!fileBrowser.imageLoaded[s - 1]) return;

    int idx = s - 1;
    byte[] bitmapArray = bitmap256_Array1;
    if (s == 2) bitmapArray = bitmap256_Array2;
    if (s == 3) bitmapArray = bitmap256_Array3;
    if (s == 4) bitmapArray = bitmap256_Array4;

    int width = (int)matrixSize[idx].x;
    int height = (int)matrixSize[idx].y;
    int texWidth = fileBrowser.adjustedTexture[idx].width;
    int texHeight = fileBrowser.adjustedTexture[idx].height;

    // Offsets combine the fixed start with the animated scroll; the single subtraction below wraps
    // coordinates that overrun the texture by less than one full width or height.
    int offsetX = (int)matrixStart[idx].x + animDX[idx];
    int offsetY = (int)matrixStart[idx].y + animDY[idx];

    // Column serpentine: even columns run reversed, odd columns forward. With height 8, pixel
    // (0,0) becomes LED 7 and (1,0) becomes LED 8. idx is reused as the LED index here, so it no
    // longer holds the stripe index after the loops.
    if (matrixLayout[idx] == 0) {
      for (int x = 0; x < width; x++) {
        for (int y = 0; y < height; y++) {
          int posX = x + offsetX;
          if (posX >= texWidth) posX -= texWidth;
          int posY = y + offsetY;
          if (posY >= texHeight) posY -= texHeight;

          Color col = fileBrowser.GetPixelFromTexture(s, posX, posY);
          if (x % 2 == 0) {
            idx = x * height + (height - y - 1);
          }
          else {
            idx = x * height + y;
          }

          SetMatrixPixel(col, idx * 3, bitmapArray);
        }
      }
    }
    else {
      // Row serpentine starting from the highest y as LED row 0: rows where y is even run right to
      // left. With an 8x8 matrix, y=7 maps x straight to LEDs 0 to 7, and y=6 maps x=0 to LED 15.
      for (int y = height - 1; y >= 0; y--) {
        for (int x = 0; x < width; x++) {
          int posX = x + offsetX;
          if (posX >= texWidth) posX -= texWidth;
          int posY = y + offsetY;
          if (posY >= texHeight) posY -= texHeight;

          Color col = fileBrowser.GetPixelFromTexture(s, posX, posY);
          if (y % 2 == 0) {
            idx = (height - y - 1) * width + (width - x - 1);
          }
          else {
            idx = (height - y - 1) * width + x;
          }
          SetMatrixPixel(col, idx * 3, bitmapArray);
        }
      }
    }

    // Determine PIXEL AMOUNT
    int maxPixels = texWidth * texHeight;

    // Exponent of the smallest power-of-two bucket holding the texture's pixels (from 16 up to
    // 256). It is based on the texture size, not the visible window. A 16x16 texture (256) gives
    // 8, an 8x8 one (64) gives 6, and 4x4 or smaller gives 4.
    int po2 = 4;
    if (maxPixels > 128) po2 = 8;
    else if (maxPixels > 64) po2 = 7;
    else if (maxPixels > 32) po2 = 6;
    else if (maxPixels > 16) po2 = 5;

    rainPOW.SendPo2PixelData(s, bitmapArray, po2);
  }

  /// <summary>
  /// idx is a byte offset (LED index times 3). Offsets at or past the buffer end are logged with
  /// their LED number and skipped, so an oversize matrix loses its tail pixels instead of throwing.
  /// </summary>
  private void SetMatrixPixel(Color col, int idx, byte[] bitmapArray) {
    if (idx >= MAX_NUM_LEDS) {
      Debug.LogError("SetMatrixPixel " + idx / 3);
      return;
    }

    int r = Mathf.RoundToInt(col.r * 255f);
    int g = Mathf.RoundToInt(col.g * 255f);
    int b = Mathf.RoundToInt(col.b * 255f);

    bitmapArray[idx + 0] = (byte)r;
    bitmapArray[idx + 1] = (byte)g;
    bitmapArray[idx + 2] = (byte)b;
  }
  #endregion

  #region PWM

  /// <summary>
  /// Same selection rules as UpdateLedstripePreviews. Afterwards all fan previews are refreshed,
  /// and the fan settings panel is loaded for aktiverKanal with its stored name.
  /// </summary>
  public void UpdatePwmPreviews(int previewNr, bool userInteraction) {
    // Neue Einstellungen uebertragen ?
    if (previewNr != aktiverKanal || aktiveKanaele.Count > 1) {
      bool newActive = true;

      if (userInteraction) {
        if (shiftKeyDown) {
          if (aktiveKanaele.Contains(previewNr)) return;

          aktiveKanaele.Add(previewNr);
          newActive = false;
        }
      }

      if (newActive) {
        if (userChangedValues) {
          dialogSendenGO.SetActive(true);
        }

        userChangedValues = false;
        aktiverKanal = previewNr;
        // Alle anderen Kanaele deselektieren
        aktiveKanaele.Clear();
        aktiveKanaele.Add(aktiverKanal);
      }
    }

    ActivatePwmPreviews();

    if (aktiverKanal == 1) {
      StartCoroutine(pwm_settings.Activate(aktiverKanal, name_fan_1));
    }

    if (aktiverKanal == 2) {
      StartCoroutine(pwm_settings.Activate(aktiverKanal, name_fan_2));
    }

    if (aktiverKanal == 3) {
      StartCoroutine(pwm_settings.Activate(aktiverKanal, name_fan_3));
    }

    if (aktiverKanal == 4) {
      StartCoroutine(pwm_settings.Activate(aktiverKanal, name_fan_4));
    }
  }

  /// <summary>
  /// Each fan preview gets the full selection list and its own name.
  /// </summary>
  public void ActivatePwmPreviews() {
    StartCoroutine(pwm_1_preview.Activate(aktiveKanaele, name_fan_1));
    StartCoroutine(pwm_2_preview.Activate(aktiveKanaele, name_fan_2));
    StartCoroutine(pwm_3_preview.Activate(aktiveKanaele, name_fan_3));
    StartCoroutine(pwm_4_preview.Activate(aktiveKanaele, name_fan_4));
  }

  #endregion

  #region NTC
  /// <summary>
  /// Same selection rules as the strip and fan pages. It then refreshes the sensor previews and
  /// loads the sensor panel for aktiverKanal.
  /// </summary>
  public void UpdateNtcPreviews(int previewNr, bool userInteraction) {
    // Neue Einstellungen uebertragen ?
    if (previewNr != aktiverKanal || aktiveKanaele.Count > 1) {
      bool newActive = true;

      if (userInteraction) {
        if (shiftKeyDown) {
          if (aktiveKanaele.Contains(previewNr)) return;

          aktiveKanaele.Add(previewNr);
          newActive = false;
        }
      }

      if (newActive) {
        if (userChangedValues) {
          dialogSendenGO.SetActive(true);
        }

        userChangedValues = false;
        aktiverKanal = previewNr;
        // Alle anderen Kanaele deselektieren
        aktiveKanaele.Clear();
        aktiveKanaele.Add(aktiverKanal);
      }
    }

    ActivateNtcPreviews();

    if (aktiverKanal == 1) {
      StartCoroutine(ntc_settings.Activate(aktiverKanal, name_ntc_1));
    }

    if (aktiverKanal == 2) {
      StartCoroutine(ntc_settings.Activate(aktiverKanal, name_ntc_2));
    }

    if (aktiverKanal == 3) {
      StartCoroutine(ntc_settings.Activate(aktiverKanal, name_ntc_3));
    }

    if (aktiverKanal == 4) {
      StartCoroutine(ntc_settings.Activate(aktiverKanal, name_ntc_4));
    }
  }

  /// <summary>
  /// Also called by UpdateNtcAktuell while the sensor page is shown, to refresh displayed values.
  /// </summary>
  public void ActivateNtcPreviews() {
    StartCoroutine(ntc_1_preview.Activate(aktiveKanaele, name_ntc_1));
    StartCoroutine(ntc_2_preview.Activate(aktiveKanaele, name_ntc_2));
    StartCoroutine(ntc_3_preview.Activate(aktiveKanaele, name_ntc_3));
    StartCoroutine(ntc_4_preview.Activate(aktiveKanaele, name_ntc_4));
  }
  #endregion

  /// <summary>
  /// partNr is 1-based here. Digital and analog names feed the same four LED previews, so renaming
  /// one of those relabels the shared previews with that part's names. Every call ends with a save.
  /// </summary>
  public void ChangePartName(Part part, int partNr, string newName) {
    if (part == Part.DIGITAL) {
      if (partNr == 1) name_dig_1 = newName;
      if (partNr == 2) name_dig_2 = newName;
      if (partNr == 3) name_dig_3 = newName;
      if (partNr == 4) name_dig_4 = newName;

      led_1_preview.SetName(name_dig_1);
      led_2_preview.SetName(name_dig_2);
      led_3_preview.SetName(name_dig_3);
      led_4_preview.SetName(name_dig_4);
    }

    if (part == Part.ANALOG) {
      if (partNr == 1) name_ana_1 = newName;
      if (partNr == 2) name_ana_2 = newName;
      if (partNr == 3) name_ana_3 = newName;
      if (partNr == 4) name_ana_4 = newName;

      led_1_preview.SetName(name_ana_1);
      led_2_preview.SetName(name_ana_2);
      led_3_preview.SetName(name_ana_3);
      led_4_preview.SetName(name_ana_4);
    }

    if (part == Part.FAN) {
      if (partNr == 1) name_fan_1 = newName;
      if (partNr == 2) name_fan_2 = newName;
      if (partNr == 3) name_fan_3 = newName;
      if (partNr == 4) name_fan_4 = newName;

      pwm_1_preview.SetName(name_fan_1);
      pwm_2_preview.SetName(name_fan_2);
      pwm_3_preview.SetName(name_fan_3);
      pwm_4_preview.SetName(name_fan_4);
    }

    if (part == Part.NTC) {
      if (partNr == 1) name_ntc_1 = newName;
      if (partNr == 2) name_ntc_2 = newName;
      if (partNr == 3) name_ntc_3 = newName;
      if (partNr == 4) name_ntc_4 = newName;

      ntc_1_preview.SetName(name_ntc_1);
      ntc_2_preview.SetName(name_ntc_2);
      ntc_3_preview.SetName(name_ntc_3);
      ntc_4_preview.SetName(name_ntc_4);

    }

    SaveSettings();
  }

  #region COLORPICKER

  /// <summary>
  /// Copies the eight stored preset colours onto their swatch images; called at startup and after a
  /// long press stores a colour.
  /// </summary>
  public void UpdateColorPickerPresets() {
    preset_1_image.color = preset_1;
    preset_2_image.color = preset_2;
    preset_3_image.color = preset_3;
    preset_4_image.color = preset_4;
    preset_5_image.color = preset_5;
    preset_6_image.color = preset_6;
    preset_7_image.color = preset_7;
    preset_8_image.color = preset_8;
  }


  /// <summary>
  /// The outer selector's pick becomes the base hue of the inner selector.
  /// </summary>
  public void UpdateOuterColor(Color col) {
    innerColorSelector.UpdateInnerColor(col);
  }

  /// <summary>
  /// Routes the picked colour by page: both LED pages share led_settings, the monitor page goes to
  /// the hardware monitor, and other pages ignore it.
  /// </summary>
  public void UpdateSelectedColor(Color col) {
    if (uiStatus == UIState.DIGITAL) {
      led_settings.SetActiveColor(col);
    }

    if (uiStatus == UIState.ANALOG) {
      led_settings.SetActiveColor(col);
    }

    if (uiStatus == UIState.MONITOR) {
      monitor_settings.SetLedColor(col);
    }
  }

  /// <summary>
  /// Text fields show truncated byte values, unlike the rounding used for LED data: 0.999 gives 254
  /// here.
  /// </summary>
  public void UpdateColorImageAndText(Color col, Image img, InputField r, InputField g, InputField b) {
    img.color = col;
    r.text = ((int)(col.r * 255f)).ToString();
    g.text = ((int)(col.g * 255f)).ToString();
    b.text = ((int)(col.b * 255f)).ToString();
  }
  #endregion

  public void OnPresetDown(Transform transform) {
    presetDownStartTime = Time.realtimeSinceStartup;
    // Set to active if up
    presetActiveNr = int.Parse((transform.name.Split('_'))[1]);
    // The preset number is parsed from the text after the first underscore of the button's name,
    // e.g. "Preset_3" gives 3. A name without an underscore and a number makes this throw.
    presetWasSet = false;
  }
  /// <summary>
  /// Ends a press: clears the start time so Update stops checking. A short press, where no long
  /// press stored a colour, applies the preset to the active colour.
  /// </summary>
  public void OnPresetUp() {
    presetDownStartTime = 0;
    if (!presetWasSet) {
      if (presetActiveNr == 1) led_settings.SetActiveColor(preset_1);
      if (presetActiveNr == 2) led_settings.SetActiveColor(preset_2);
      if (presetActiveNr == 3) led_settings.SetActiveColor(preset_3);
      if (presetActiveNr == 4) led_settings.SetActiveColor(preset_4);
      if (presetActiveNr == 5) led_settings.SetActiveColor(preset_5);
      if (presetActiveNr == 6) led_settings.SetActiveColor(preset_6);
      if (presetActiveNr == 7) led_settings.SetActiveColor(preset_7);
      if (presetActiveNr == 8) led_settings.SetActiveColor(preset_8);
    }
  }

  /// <summary>
  /// Long-press action: stores the active colour in the pressed preset slot, refreshes the swatches
  /// and saves. presetWasSet keeps the release from also applying the preset.
  /// </summary>
  void SetPresetColor() {
    presetWasSet = true;
    Color curCol = led_settings.GetActiveColor();

    if (presetActiveNr == 1) preset_1 = curCol;
    if (presetActiveNr == 2) preset_2 = curCol;
    if (presetActiveNr == 3) preset_3 = curCol;
    if (presetActiveNr == 4) preset_4 = curCol;
    if (presetActiveNr == 5) preset_5 = curCol;
    if (presetActiveNr == 6) preset_6 = curCol;
    if (presetActiveNr == 7) preset_7 = curCol;
    if (presetActiveNr == 8) preset_8 = curCol;

    UpdateColorPickerPresets();
    SaveSettings();
  }


  /// <summary>
  /// Converts hue, saturation and value in 0..1 to RGB by hue sector. Grey and black are returned
  /// early. Example: H=0.5, S=1, V=1 gives sector 3 with mod 0, so r=v1=0, g=v2=1, b=1, which is
  /// cyan.
  /// </summary>
  public static Color HSVToRGB(float H, float S, float V) {
    if (S == 0f) {
      return new Color(V, V, V);
    }
    else if (V == 0f) {
      return Color.black;
    }
    else {
      Color col = Color.black;
      // sel is the hue sector; mod is the position inside it. v3 rises and v2 falls across the
      // sector between V*(1-S) and V.
      float Hval = H * 6f;
      int sel = Mathf.FloorToInt(Hval);
      float mod = Hval - sel;
      float v1 = V * (1f - S);
      float v2 = V * (1f - S * mod);
      float v3 = V * (1f - S * (1f - mod));
      // The switch uses sel+1, so case 0 covers hues just below 0 and cases 6 and 7 cover H from
      // 5/6 up to about 7/6, wrapping to the red sectors. H=1 lands in case 7 with mod 0 and
      // yields pure red.
      switch (sel + 1) {
        case 0:
          col.r = V;
          col.g = v1;
          col.b = v2;
          break;
        case 1:
          col.r = V;
          col.g = v3;
          col.b = v1;
          break;
        case 2:
          col.r = v2;
          col.g = V;
          col.b = v1;
          break;
        case 3:
          col.r = v1;
          col.g = V;
          col.b = v3;
          break;
        case 4:
          col.r = v1;
          col.g = v2;
          col.b = V;
          break;
        case 5:
          col.r = v3;
          col.g = v1;
          col.b = V;
          break;
        case 6:
          col.r = V;
          col.g = v1;
          col.b = v2;
          break;
        case 7:
          col.r = V;
          col.g = v3;
          col.b = v1;
          break;
      }
      // Clamping keeps the channels in 0..1.
      col.r = Mathf.Clamp(col.r, 0f, 1f);
      col.g = Mathf.Clamp(col.g, 0f, 1f);
      col.b = Mathf.Clamp(col.b, 0f, 1f);
      return col;
    }
  }

  /// <summary>
  /// Computes barycentric weights of point relative to a fixed triangle. a at (0, 0.125) gets u, b
  /// at (-0.145, -0.145) gets v, c at (0.145, -0.145) gets w. The point lies inside when all three
  /// are between 0 and 1; point a itself gives u=1, v=w=0.
  /// </summary>
  public static void Barycentric(Vector2 point, ref float u, ref float v, ref float w) {
    Vector2 a = new Vector2(0, 25f / 200f);
    Vector2 b = new Vector2(-29f / 200f, -29f / 200f);
    Vector2 c = new Vector2(29f / 200f, -29f / 200f);
    Vector2 v0 = b - a;
    Vector2 v1 = c - a;
    Vector2 v2 = point - a;
    float dot00 = Vector2.Dot(v0, v0);
    float dot01 = Vector2.Dot(v0, v1);
    float dot11 = Vector2.Dot(v1, v1);
    float dot20 = Vector2.Dot(v2, v0);
    float dot21 = Vector2.Dot(v2, v1);
    // Twice-area term of the triangle; it is nonzero because the three corners are fixed and not
    // collinear.
    float temp = dot00 * dot11 - dot01 * dot01;
    v = (dot11 * dot20 - dot01 * dot21) / temp;
    w = (dot00 * dot21 - dot01 * dot20) / temp;
    u = 1f - v - w;
  }


  #region LOAD AND SAVE

  #region SAVE

  /// <summary>
  /// Writes all names, clock and matrix options and presets, then flushes to disk; every change
  /// path calls this, so each edit is written in full.
  /// </summary>
  public void SaveSettings() {
    PlayerPrefs.SetString("name_dig_1", name_dig_1);
    PlayerPrefs.SetString("name_dig_2", name_dig_2);
    PlayerPrefs.SetString("name_dig_3", name_dig_3);
    PlayerPrefs.SetString("name_dig_4", name_dig_4);

    PlayerPrefs.SetString("name_ana_1", name_ana_1);
    PlayerPrefs.SetString("name_ana_2", name_ana_2);
    PlayerPrefs.SetString("name_ana_3", name_ana_3);
    PlayerPrefs.SetString("name_ana_4", name_ana_4);

    PlayerPrefs.SetString("name_fan_1", name_fan_1);
    PlayerPrefs.SetString("name_fan_2", name_fan_2);
    PlayerPrefs.SetString("name_fan_3", name_fan_3);
    PlayerPrefs.SetString("name_fan_4", name_fan_4);

    PlayerPrefs.SetString("name_ntc_1", name_ntc_1);
    PlayerPrefs.SetString("name_ntc_2", name_ntc_2);
    PlayerPrefs.SetString("name_ntc_3", name_ntc_3);
    PlayerPrefs.SetString("name_ntc_4", name_ntc_4);

    // PlayerPrefsX stores the arrays and colours that plain PlayerPrefs cannot; their keys must
    // match those read in LoadSettings.
    PlayerPrefsX.SetIntArray("clockHourSetting", clockHourSetting);
    PlayerPrefsX.SetIntArray("clockMinuteSetting", clockMinuteSetting);
    PlayerPrefsX.SetIntArray("clockPixelSetting", clockPixelSetting);
    PlayerPrefsX.SetIntArray("matrixLayout", matrixLayout);
    PlayerPrefsX.SetVector2Array("matrixSize", matrixSize);
    PlayerPrefsX.SetVector2Array("matrixStart", matrixStart);
    PlayerPrefsX.SetVector2Array("matrixAnim", matrixAnim);
    PlayerPrefsX.SetIntArray("matrixSpeed", matrixSpeed);

    PlayerPrefsX.SetColor("preset_1", preset_1);
    PlayerPrefsX.SetColor("preset_2", preset_2);
    PlayerPrefsX.SetColor("preset_3", preset_3);
    PlayerPrefsX.SetColor("preset_4", preset_4);
    PlayerPrefsX.SetColor("preset_5", preset_5);
    PlayerPrefsX.SetColor("preset_6", preset_6);
    PlayerPrefsX.SetColor("preset_7", preset_7);
    PlayerPrefsX.SetColor("preset_8", preset_8);

    PlayerPrefs.Save();
  }
  #endregion

  #region LOAD

  /// <summary>
  /// Restores persisted values, falling back to defaults for keys never saved. It replaces the
  /// field initializers, so those defaults only matter if this method is not called.
  /// </summary>
  void LoadSettings() {
    name_dig_1 = PlayerPrefs.GetString("name_dig_1", "Digital 1");
    name_dig_2 = PlayerPrefs.GetString("name_dig_2", "Digital 2");
    name_dig_3 = PlayerPrefs.GetString("name_dig_3", "Digital 3");
    name_dig_4 = PlayerPrefs.GetString("name_dig_4", "Digital 4");

    name_ana_1 = PlayerPrefs.GetString("name_ana_1", "Analog 1");
    name_ana_2 = PlayerPrefs.GetString("name_ana_2", "Analog 2");
    name_ana_3 = PlayerPrefs.GetString("name_ana_3", "Analog 3");
    name_ana_4 = PlayerPrefs.GetString("name_ana_4", "Analog 4");

    name_fan_1 = PlayerPrefs.GetString("name_fan_1", "Fan/Pump 1");
    name_fan_2 = PlayerPrefs.GetString("name_fan_2", "Fan/Pump 2");
    name_fan_3 = PlayerPrefs.GetString("name_fan_3", "Fan/Pump 3");
    name_fan_4 = PlayerPrefs.GetString("name_fan_4", "Fan/Pump 4");

    name_ntc_1 = PlayerPrefs.GetString("name_ntc_1", "Sensor 1");
    name_ntc_2 = PlayerPrefs.GetString("name_ntc_2", "Sensor 2");
    name_ntc_3 = PlayerPrefs.GetString("name_ntc_3", "Sensor 3");
    name_ntc_4 = PlayerPrefs.GetString("name_ntc_4", "Sensor 4");

    // Each array is read with a default element and a count of 4, one entry per stripe, matching
    // the field initializers.
    clockHourSetting = PlayerPrefsX.GetIntArray("clockHourSetting", 1, 4);
    clockMinuteSetting = PlayerPrefsX.GetIntArray("clockMinuteSetting", 0, 4);
    clockPixelSetting = PlayerPrefsX.GetIntArray("clockPixelSetting", 1, 4);
    matrixLayout = PlayerPrefsX.GetIntArray("matrixLayout", 0, 4);
    matrixSize = PlayerPrefsX.GetVector2Array("matrixSize", new Vector2(8, 8), 4);
    matrixStart = PlayerPrefsX.GetVector2Array("matrixStart", Vector2.zero, 4);
    matrixAnim = PlayerPrefsX.GetVector2Array("matrixAnim", Vector2.zero, 4);
    matrixSpeed = PlayerPrefsX.GetIntArray("matrixSpeed", 5, 4);

    preset_1 = PlayerPrefsX.GetColor("preset_1", Color.black);
    preset_2 = PlayerPrefsX.GetColor("preset_2", Color.black);
    preset_3 = PlayerPrefsX.GetColor("preset_3", Color.black);
    preset_4 = PlayerPrefsX.GetColor("preset_4", Color.black);
    preset_5 = PlayerPrefsX.GetColor("preset_5", Color.black);
    preset_6 = PlayerPrefsX.GetColor("preset_6", Color.black);
    preset_7 = PlayerPrefsX.GetColor("preset_7", Color.black);
    preset_8 = PlayerPrefsX.GetColor("preset_8", Color.black);
  }
  #endregion

  #endregion
}
