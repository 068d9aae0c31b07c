/*
 * Reads CPU, GPU and other hardware temperatures, shows each sensor in a scrollable preview list,
 * lets the user edit one selected sensor's settings, and drives LED and fan/pump outputs on
 * main.rainPOW when readings cross that sensor's thresholds. Start caches the toggles and starts a
 * coroutine that registers the sensors, loads their saved settings and builds the previews before
 * setting initialized. From then on Update polls every 1.5 seconds of real time: it refreshes
 * readings, moves each active sensor between states 0 to 3 with an optional delay, sends overrides
 * on upward changes and then ends overrides on channels no sensor still claims. The UI handlers
 * all edit aktiverSensor in the slot picked by aktiverThreshold, and UpdateColorChipAndInputs
 * pushes those values back into the widgets and saves the settings.
 */
using OpenHardwareMonitor.Hardware;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HardwareMonitor : MonoBehaviour
{
    /// <summary>
    /// When true, Start writes each registered sensor name, one per line, into debugText, which
    /// Start also hides.
    /// </summary>
    public bool DEBUG_ON = true;
    private Computer computer = new Computer();
    /// <summary>
    /// Seconds of real time between two sensor polls in Update.
    /// </summary>
    private float SENSOR_UPDATE_INTERVAL = 1.5f;
    /// <summary>
    /// Flags (0 or 1) for the LED channels that some sensor overrode on the previous poll;
    /// ClearSensorOverrides compares against them to know which overrides to end.
    /// </summary>
    private int[] lastLedChannelsOverride = new int[8];
    /// <summary>
    /// Same as the LED flags above, for the four PWM channels.
    /// </summary>
    private int[] lastPwmChannelsOverride = new int[4];
    /// <summary>
    /// One preview panel per sensor, in the same order as TempSensoren.sensoren, so a panel's index
    /// is its sensor's index.
    /// </summary>
    private List<Transform> sensorPreviews = new List<Transform>();

    public InputField debugText;
    public GameObject sensorPreviewPrefab;
    public Transform scrollViewContent;
    public GameObject activeSettingsContainer;

    //Sensoren
    public Text sensorName;
    public Text sensorCurrent;
    public Dropdown thresholdDropdown;
    public InputField thresholdInput;
    public Toggle activeToggle;

    //Output
    public Text pwmSpeedText;
    public Slider pwmSpeed;
    public Text pwmDelayText;
    public Slider pwmDelay;
    public Image colorChip;
    public GameObject color_selected;
    public InputField ledR;
    public InputField ledG;
    public InputField ledB;

    public GameObject ledChannelSelection;
    public GameObject pwmChannelSelection;
    public Text ledChannelbuttonText;
    public Text pwmChannelbuttonText;

    public Toggle ledToggle_X, ledToggle_0, ledToggle_1, ledToggle_2, ledToggle_3, ledToggle_4, ledToggle_5, ledToggle_6, ledToggle_7;
    public Toggle pwmToggle_X, pwmToggle_0, pwmToggle_1, pwmToggle_2, pwmToggle_3;

    //Hardware Monitor

    private Text textLedToggle_0, textLedToggle_1, textLedToggle_2, textLedToggle_3, textLedToggle_4, textLedToggle_5, textLedToggle_6, textLedToggle_7;
    private Text textPwmToggle_0, textPwmToggle_1, textPwmToggle_2, textPwmToggle_3;

    public GameObject AdminPrivText;
    public GameObject UI_Beta;
    public GameObject UI_Left;
    public GameObject UI_Center;
    public Slider TempSimSlider;

    /// <summary>
    /// Filled in Start so a channel number can index its toggle directly.
    /// </summary>
    private Toggle[] ledToggles = new Toggle[8];
    private Toggle[] pwmToggles = new Toggle[4];

    /// <summary>
    /// Index into TempSensoren.sensoren of the sensor shown in the settings panel; aktiverSensor
    /// holds that entry once UpdateSensorSettings has run.
    /// </summary>
    private int aktiverSensorIndex = 0;
    private TempSensor aktiverSensor;
    /// <summary>
    /// Which of the three threshold slots (0 to 2) the threshold, color and speed editors are
    /// showing; it follows thresholdDropdown.
    /// </summary>
    private int aktiverThreshold = 0;
    private bool colorSelectorActive = false;
    /// <summary>
    /// Real time after which Update may poll again; starting at 0 lets the first poll run on the
    /// first frame.
    /// </summary>
    private float nextSensorReadTime = 0;
    [HideInInspector]
    public bool initialized = false;
    private UpdateVisitor updateVisitor = new UpdateVisitor();

    private List<ISensor> temperatureSensorList = new List<ISensor>();
    private Main main;

    private void Start()
    {
        // Main must sit on the same GameObject; its rainPOW, colorpickerGO and channel names are
        // used throughout.
        main = GetComponent<Main>();

        AdminPrivText.SetActive(false);
        TempSimSlider.gameObject.SetActive(false);

        // The numbered toggles go into arrays so channel loops can address them by index.
        ledToggles[0] = ledToggle_0;
        ledToggles[1] = ledToggle_1;
        ledToggles[2] = ledToggle_2;
        ledToggles[3] = ledToggle_3;
        ledToggles[4] = ledToggle_4;
        ledToggles[5] = ledToggle_5;
        ledToggles[6] = ledToggle_6;
        ledToggles[7] = ledToggle_7;
        
        pwmToggles[0] = pwmToggle_0;
        pwmToggles[1] = pwmToggle_1;
        pwmToggles[2] = pwmToggle_2;
        pwmToggles[3] = pwmToggle_3;

        // Each channel toggle needs a child named "Title" with a Text; OnLedChannelSelection and
        // OnPwmChannelSelection write the channel names there.
        textLedToggle_0 = ledToggle_0.transform.Find("Title").GetComponent<Text>();
        textLedToggle_1 = ledToggle_1.transform.Find("Title").GetComponent<Text>();
        textLedToggle_2 = ledToggle_2.transform.Find("Title").GetComponent<Text>();
        textLedToggle_3 = ledToggle_3.transform.Find("Title").GetComponent<Text>();
        textLedToggle_4 = ledToggle_4.transform.Find("Title").GetComponent<Text>();
        textLedToggle_5 = ledToggle_5.transform.Find("Title").GetComponent<Text>();
        textLedToggle_6 = ledToggle_6.transform.Find("Title").GetComponent<Text>();
        textLedToggle_7 = ledToggle_7.transform.Find("Title").GetComponent<Text>();
        textPwmToggle_0 = pwmToggle_0.transform.Find("Title").GetComponent<Text>();
        textPwmToggle_1 = pwmToggle_1.transform.Find("Title").GetComponent<Text>();
        textPwmToggle_2 = pwmToggle_2.transform.Find("Title").GetComponent<Text>();
        textPwmToggle_3 = pwmToggle_3.transform.Find("Title").GetComponent<Text>();

        debugText.gameObject.SetActive(false);
        if (DEBUG_ON)
        {
            foreach (TempSensor s in TempSensoren.sensoren)
            {
                debugText.text += s.name + "\n";
            }
        }

        // Sensors are read in a coroutine so they are fetched after the short wait below rather
        // than inside Start.
        StartCoroutine(GetSensorsFromComputer());
    }

    /// <summary>
    /// Registers the sensors, applies saved settings and builds the preview list, then marks the
    /// monitor ready for Update.
    /// </summary>
    private IEnumerator GetSensorsFromComputer()
    {
        //Warte mit dem Sensoren Einlesen, damit der Computer auf jeden Fall verbunden ist
        yield return new WaitForSeconds(0.5f);

        // In the macOS editor, fixed sensor names with no hardware sensor are registered, and the
        // revealed TempSimSlider supplies their readings in GetSensorsAndValues.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            //Debug Sensoren für den macOS Editor
            TempSensoren.AddSensor("Intel Core i5-4590 / CPU Core #1", null);
            TempSensoren.AddSensor("Intel Core i5-4590 / CPU Core #2", null);
            TempSensoren.AddSensor("Intel Core i5-4590 / CPU Core #3", null);
            TempSensoren.AddSensor("Intel Core i5-4590 / CPU Core #4", null);
            TempSensoren.AddSensor("NVIDIA GeForce GTX 970 / GPU Core", null);

            TempSimSlider.gameObject.SetActive(true);
        }
        else
        {
            // Otherwise the enabled hardware groups are opened and walked with updateVisitor.
            computer.MainboardEnabled = true;
            computer.CPUEnabled = true;
            computer.GPUEnabled = true;
            computer.RAMEnabled = true;
            computer.HDDEnabled = true;
            computer.Open();
            computer.Accept(updateVisitor);
        }
        // Settings are loaded only after the sensor list is filled, and the previews are built
        // from that list afterwards.
        TempSensoren.loadSensorSettings();

        BuildSensorPreviews();

        // Set last, so Update never polls a half-built sensor list.
        initialized = true;
    }

    /// <summary>
    /// Copies fresh readings into TempSensoren by sensor name, either from the simulation slider or
    /// from the hardware.
    /// </summary>
    private void GetSensorsAndValues()
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            TempSensoren.SetReading("Intel Core i5-4590 / CPU Core #1", TempSimSlider.value);
            TempSensoren.SetReading("Intel Core i5-4590 / CPU Core #2", TempSimSlider.value);
            TempSensoren.SetReading("Intel Core i5-4590 / CPU Core #3", TempSimSlider.value);
            TempSensoren.SetReading("Intel Core i5-4590 / CPU Core #4", TempSimSlider.value);
            TempSensoren.SetReading("NVIDIA GeForce GTX 970 / GPU Core", TempSimSlider.value);
        }
        else
        {
            foreach (TempSensor s in TempSensoren.sensoren)
            {
                // The owning hardware is refreshed before each read, so a hardware item with
                // several sensors is refreshed once per sensor.
                s.sensor.Hardware.Update();
                // A sensor with no value counts as 0; if every sensor reads 0, Update shows
                // AdminPrivText.
                float value = s.sensor.Value.HasValue ? s.sensor.Value.GetValueOrDefault() : 0;
                TempSensoren.SetReading(s.name, value);
            }
        }
    }

    private void Update()
    {
        // Throttles all sensor work to one pass per SENSOR_UPDATE_INTERVAL of real time, whatever
        // the frame rate.
        if(Time.realtimeSinceStartup > nextSensorReadTime)
        {
            // The next time is set before the work runs, so the interval is measured from the
            // start of this pass.
            nextSensorReadTime = Time.realtimeSinceStartup + SENSOR_UPDATE_INTERVAL;

            if (initialized)
            {
                GetSensorsAndValues();

                UpdateSensorPreviews();

                // No sensor is shown when none was found; the admin hint below shows then.
                if (aktiverSensor != null) sensorCurrent.text = aktiverSensor.currentReading + "°C";

                // Sum of all readings; it is only checked for being 0 at the end of the pass.
                int gemessendeTemps = 0;
                for ( int i = 0; i < TempSensoren.sensoren.Count; i++)
                {
                    TempSensor sensor = TempSensoren.sensoren[i];
                    gemessendeTemps += sensor.currentReading;

                    if(sensor.active == 1)
                    {

                        // State is 0, or the number of the highest enabled threshold reached; a
                        // threshold of 0 is disabled. Example: thresholds 50/70/0 and a reading of
                        // 72 give state 2, since the third check is skipped.
                        int newState = 0;

                        //Threshold checken
                        if (sensor.threshold[0] > 0 && sensor.currentReading >= sensor.threshold[0])
                        {
                            newState = 1;
                        }
                        if (sensor.threshold[1] > 0 && sensor.currentReading >= sensor.threshold[1])
                        {
                            newState = 2;
                        }
                        if (sensor.threshold[2] > 0 && sensor.currentReading >= sensor.threshold[2])
                        {
                            newState = 3;
                        }
                        
                        //Änderung am Output ausführen wenn Entprellen aktuell nicht aktiv ist und
                        //entweder die Delay auf 0 steht oder Delay ok
                        if (newState != sensor.currentState)
                        {
                            // Delay is stored in half-second steps, hence the factor 2. Example:
                            // delay 4 (2.0 s) with a wait started at t=100: at t=101.5 elapsed is
                            // 3, not over 4; at t=103 it is 6, so the state is applied then.
                            sensor.nextState = newState;
                            float delayRealtimePassed = (Time.realtimeSinceStartup - sensor.delayStartWaitTime) * 2;

                            // With delay 0 and no wait running, elapsed is twice the full run
                            // time, which is over 0, so the change is applied at once. Otherwise a
                            // change first starts a wait in the else branch and is applied on a
                            // later poll.
                            if (sensor.delay == 0 || sensor.delayStartWaitTime > 0)
                            {
                                if (delayRealtimePassed > sensor.delay)
                                {
                                    sensor.delayStartWaitTime = 0;
                                    sensor.currentState = sensor.nextState;
                                    // Only states above 0 are sent; when a sensor drops to 0 it
                                    // stops claiming its channels, and ClearSensorOverrides ends
                                    // those overrides in the same pass.
                                    if (sensor.currentState > 0)
                                    {
                                        SendSensorDataToRainPOW(sensor, sensor.currentState, sensor.currentState);
                                    }
                                }
                            } else
                            {
                                sensor.delayStartWaitTime = Time.realtimeSinceStartup;
                            }
                        }
                        else
                        {
                            // Back at the current state before the delay passed: the wait ends.
                            sensor.delayStartWaitTime = 0;
                        }

                    }

                }

                // Runs after every sensor has been evaluated, so a channel still claimed by any
                // active sensor in state 1 to 3 keeps its override.
                ClearSensorOverrides();
                AdminPrivText.SetActive(gemessendeTemps == 0);

            }
        }
    }

    public void OnApplicationQuit() {
        // Closes the hardware Computer opened in GetSensorsFromComputer.
        computer.Close();
    }

    /// <summary>
    /// Creates one clickable panel per sensor under scrollViewContent.
    /// </summary>
    private void BuildSensorPreviews()
    {
        for(int i = 0; i < TempSensoren.sensoren.Count; i++)
        {
            Transform panel = Instantiate(sensorPreviewPrefab).transform;
            panel.SetParent(scrollViewContent);

            // The index is copied into a local inside the loop, so each click delegate captures
            // its own number and not the final loop value.
            int buttonNr = i;
            panel.Find("PanelButton").GetComponent<Button>().onClick.AddListener(delegate { SensorPreviewClicked(buttonNr); });

            sensorPreviews.Add(panel);
        }

        // With no sensors, aktiverSensor stays null, because UpdateSensorSettings would index an
        // empty list; Update checks for that null.
        if(TempSensoren.sensoren.Count > 0)
        {
            UpdateSensorPreviews();
            UpdateSensorSettings();
        }
    }
    
    /// <summary>
    /// Rewrites every panel's text and highlights the selected one. Example: an active sensor at 45
    /// with thresholds 50/70/0 and at least one LED channel shows "Current: 45°C", then "Active:
    /// 50/70°C", then "LED".
    /// </summary>
    private void UpdateSensorPreviews()
    {
        for(int i = 0; i < sensorPreviews.Count; i++){
            // Sensors are indexed by panel index, so the panel list must not outgrow the sensor
            // list.
            TempSensor sensor = TempSensoren.sensoren[i];

            Transform preview = sensorPreviews[i];
            preview.Find("Name").GetComponent<Text>().text = sensor.name;

            Text textComponent = preview.Find("Settings_Name").GetComponent<Text>();
            textComponent.text = "Current: " + sensor.currentReading + "°C\n";
            if(sensor.active == 0)
            {
                textComponent.text += "\nInactive";
            } else {
                textComponent.text += "Active";
                if(sensor.threshold[0] > 0)
                {
                    textComponent.text += ": " + sensor.threshold[0];
                }
                if (sensor.threshold[1] > 0)
                {
                    textComponent.text += "/" + sensor.threshold[1];
                }
                if (sensor.threshold[2] > 0)
                {
                    textComponent.text += "/" + sensor.threshold[2];
                }
                textComponent.text += "°C\n";

                string output = "-no output-";
                int ledOutput = 0;
                // Channel entries are 0/1 flags, so their sum is the number of selected channels.
                for (int j = 0; j < sensor.ledChannels.Length; j++)
                {
                    ledOutput += sensor.ledChannels[j];
                }
                int pwmOutput = 0;
                for (int j = 0; j < sensor.pwmChannels.Length; j++)
                {
                    pwmOutput += sensor.pwmChannels[j];
                }

                if (ledOutput > 0 && pwmOutput > 0)
                {
                    output = "LED + FAN/PUMP";
                } else if (ledOutput > 0)
                {
                    output = "LED";
                } else if (pwmOutput > 0)
                {
                    output = "FAN/PUMP";
                }
                textComponent.text += output;
            }

            Image panel = preview.Find("Panel").GetComponent<Image>();
            if (i == aktiverSensorIndex)
            {
                panel.color = Main.activeColor;
            } else
            {
                panel.color = Main.normalColor;
            }
        }
    }

    /// <summary>
    /// Clicking the already selected panel does nothing; switching sensors also closes the color
    /// picker.
    /// </summary>
    public void SensorPreviewClicked(int buttonNr)
    {
        if(buttonNr != aktiverSensorIndex)
        {
            colorSelectorActive = false;
            aktiverSensorIndex = buttonNr;

            UpdateSensorPreviews();
            UpdateSensorSettings();

        }
    }

    /// <summary>
    /// Points aktiverSensor at the selected entry and resets the editors to the first threshold
    /// slot.
    /// </summary>
    private void UpdateSensorSettings()
    {
        aktiverSensor = TempSensoren.sensoren[aktiverSensorIndex];
        aktiverThreshold = 0;

        sensorName.text = aktiverSensor.name;
        sensorCurrent.text = aktiverSensor.currentReading + "°C";

        UpdateColorChipAndInputs();
    }

    /// <summary>
    /// Turning a sensor off means it claims no channels in ClearSensorOverrides, so its overrides
    /// end on the next poll.
    /// </summary>
    public void OnActiveToggle()
    {
        if (activeToggle.isOn)
        {
            aktiverSensor.active = 1;
            activeSettingsContainer.SetActive(true);
        }
        else
        {
            aktiverSensor.active = 0;
            SendSensorDataToRainPOW(aktiverSensor, 0, 0);
            activeSettingsContainer.SetActive(false);
        }
        UpdateSensorPreviews();
        UpdateColorChipAndInputs();
    }

    public void OnThresholdDropdown()
    {
        int newVal = thresholdDropdown.value;
        if (newVal != aktiverThreshold)
        {
            aktiverThreshold = newVal;
            UpdateColorChipAndInputs();
        }
    }

    /// <summary>
    /// Empty text is ignored; any other text that does not parse becomes 0, because TryParse writes
    /// 0 on failure. The value is clamped to 0..100.
    /// </summary>
    public void OnThresholdInput()
    {
        if (thresholdInput.text == "") return;
        int newVal = aktiverSensor.threshold[aktiverThreshold];
        int.TryParse(thresholdInput.text, out newVal);
        if (newVal < 0) newVal = 0;
        if (newVal > 100) newVal = 100;
        thresholdInput.SetTextWithoutNotify(newVal.ToString());

        //wenn threshold0 runter/rauf wird, auch andere thresholds runter/rauf schieben
        if(aktiverThreshold == 0)
        {
            if (aktiverSensor.threshold[1] < newVal) aktiverSensor.threshold[1] = newVal;
            if (aktiverSensor.threshold[2] < newVal) aktiverSensor.threshold[2] = newVal;
        }
        if (aktiverThreshold == 1)
        {
            if (aktiverSensor.threshold[2] < newVal) aktiverSensor.threshold[2] = newVal;
        }

        // Stores, redraws and saves only when the clamped value differs from the stored one.
        if (newVal != aktiverSensor.threshold[aktiverThreshold])
        {
            aktiverSensor.threshold[aktiverThreshold] = newVal;
            thresholdInput.SetTextWithoutNotify(aktiverSensor.threshold[aktiverThreshold].ToString());
            UpdateColorChipAndInputs();
        }
    }

    /// <summary>
    /// Speed is kept per threshold slot as the slider's integer value; it is shown times 10 as a
    /// percentage, so a stored 7 reads "70%".
    /// </summary>
    public void OnSpeedSlider()
    {
        int newVal = (int)pwmSpeed.value;
        if (newVal != aktiverSensor.pwmSpeed[aktiverThreshold])
        {
            aktiverSensor.pwmSpeed[aktiverThreshold] = newVal;
            UpdateColorChipAndInputs();
        }
    }

    /// <summary>
    /// One delay applies to all thresholds of the sensor, in half-second steps.
    /// </summary>
    public void OnDelaySlider()
    {
        int newVal = (int)pwmDelay.value;
        if (newVal != aktiverSensor.delay)
        {
            aktiverSensor.delay = newVal;
            UpdateColorChipAndInputs();
        }
    }

    /// <summary>
    /// Shows or hides the color picker and its selection marker.
    /// </summary>
    public void OnColorClicked()
    {
        colorSelectorActive = !colorSelectorActive;
        UpdateColorChipAndInputs();
    }
    public void OnColor_R()
    {
        UpdateColorValue(ledR);
    }
    public void OnColor_G()
    {
        UpdateColorValue(ledG);
    }
    public void OnColor_B()
    {
        UpdateColorValue(ledB);
    }
    /// <summary>
    /// Clamps the edited field to 0..255 and writes it back, then re-reads all three fields into
    /// the current slot's color; text that does not parse becomes 0.
    /// </summary>
    private void UpdateColorValue(InputField input)
    {
        int newVal = 0;
        int.TryParse(input.text, out newVal);
        if (newVal < 0) newVal = 0;
        if (newVal > 255) newVal = 255;
        input.SetTextWithoutNotify(newVal.ToString());

        int.TryParse(ledR.text, out aktiverSensor.ledR[aktiverThreshold]);
        int.TryParse(ledG.text, out aktiverSensor.ledG[aktiverThreshold]);
        int.TryParse(ledB.text, out aktiverSensor.ledB[aktiverThreshold]);
        UpdateColorChipAndInputs();
    }
    /// <summary>
    /// Takes a color with components from 0 to 1 and stores floored 0..255 values in the current
    /// slot. Example: r = 0.5 gives 127.
    /// </summary>
    public void SetLedColor(Color col)
    {

        aktiverSensor.ledR[aktiverThreshold] = Mathf.FloorToInt(col.r * 255);
        aktiverSensor.ledG[aktiverThreshold] = Mathf.FloorToInt(col.g * 255);
        aktiverSensor.ledB[aktiverThreshold] = Mathf.FloorToInt(col.b * 255);
        UpdateColorChipAndInputs();
    }

    /// <summary>
    /// Pulls every settings widget from aktiverSensor and aktiverThreshold using the WithoutNotify
    /// setters, so the UI handlers are not fired again. It saves the settings on every call, so
    /// each edit that goes through here is saved at once.
    /// </summary>
    private void UpdateColorChipAndInputs()
    {
        // Needs a selected sensor; aktiverSensor must not be null here.
        if (aktiverSensor.active == 1)
        {
            activeToggle.SetIsOnWithoutNotify(true);
            activeSettingsContainer.SetActive(true);
        }
        else
        {
            activeToggle.SetIsOnWithoutNotify(false);
            activeSettingsContainer.SetActive(false);
        }

        int anzChannels = 0;
        for (int i = 0; i < 8; i++)
        {
            anzChannels += aktiverSensor.ledChannels[i];
        }
        ledChannelbuttonText.text = "Select (" + anzChannels + " selected)";

        int anzPwmChannels = 0;
        for (int i = 0; i < 4; i++)
        {
            anzPwmChannels += aktiverSensor.pwmChannels[i];
        }
        pwmChannelbuttonText.text = "Select (" + anzPwmChannels + " selected)";

        ledR.SetTextWithoutNotify(aktiverSensor.ledR[aktiverThreshold].ToString());
        ledG.SetTextWithoutNotify(aktiverSensor.ledG[aktiverThreshold].ToString());
        ledB.SetTextWithoutNotify(aktiverSensor.ledB[aktiverThreshold].ToString());
        colorChip.color = new Color(aktiverSensor.ledR[aktiverThreshold] / 255.0f, aktiverSensor.ledG[aktiverThreshold] / 255.0f, aktiverSensor.ledB[aktiverThreshold] / 255.0f);
        
        color_selected.SetActive(colorSelectorActive);
        main.colorpickerGO.SetActive(colorSelectorActive);

        pwmSpeed.SetValueWithoutNotify(aktiverSensor.pwmSpeed[aktiverThreshold]);
        pwmSpeedText.text = "Speed: " + aktiverSensor.pwmSpeed[aktiverThreshold] * 10 + "%";
        pwmDelay.SetValueWithoutNotify(aktiverSensor.delay);
        // Delay is in half-second steps. Example: a stored 3 shows "1.5s".
        pwmDelayText.text = "Delay (all thresholds): " + (aktiverSensor.delay / 2.0f).ToString("N1") + "s";

        thresholdDropdown.SetValueWithoutNotify(aktiverThreshold);
        thresholdInput.SetTextWithoutNotify(aktiverSensor.threshold[aktiverThreshold].ToString());

        TempSensoren.saveSensorSettings();
    }

    /// <summary>
    /// Works out which channels any active sensor with state above 0 still claims, and sends an
    /// override end (mode 0) for each channel that was claimed on the previous poll but is not
    /// claimed now. Example: a sensor on LED channel 3 drops from state 2 to 0, so channel 3 gets
    /// SendMonitorOverrideLed(3, 0, ...).
    /// </summary>
    private void ClearSensorOverrides()
    {
        int[] ledChannelsOverride = new int[8];
        int[] pwmChannelsOverride = new int[4];
        for (int i = 0; i < TempSensoren.sensoren.Count; i++)
        {
            TempSensor sensor = TempSensoren.sensoren[i];
            if (sensor.active == 1)
            {
                for (int j = 0; j < 8; j++) {
                    if (sensor.ledChannels[j] == 1 && sensor.currentState > 0)
                    {
                        ledChannelsOverride[j] = 1;
                    }
                }
                for (int j = 0; j < 4; j++)
                {
                    if (sensor.pwmChannels[j] == 1 && sensor.currentState > 0)
                    {
                        pwmChannelsOverride[j] = 1;
                    }
                }

            }
        }

        for (int i = 0; i < 8; i++)
        {
            if(ledChannelsOverride[i] == 0 && lastLedChannelsOverride[i] == 1)
            {
                //Override-Mode beenden
                main.rainPOW.SendMonitorOverrideLed((byte)i, 0, 0, 0, 0);
            }
        }
        for (int i = 0; i < 4; i++)
        {
            if(pwmChannelsOverride[i] == 0 && lastPwmChannelsOverride[i] == 1)
            {
                //Override-Mode beenden
                main.rainPOW.SendMonitorOverridePwm((byte)i, 0, 0);
            }
        }
        // The current claims are copied into the persistent arrays for the next poll's comparison.
        ledChannelsOverride.CopyTo(lastLedChannelsOverride, 0);
        pwmChannelsOverride.CopyTo(lastPwmChannelsOverride, 0);
    }

    /// <summary>
    /// Sends mode 1 overrides to every selected channel, taking the color and speed from slot state
    /// minus 1. Example: state 2 uses ledR[1] and pwmSpeed[1]. A state of 0 sends nothing.
    /// </summary>
    private void SendSensorDataToRainPOW(TempSensor pSensor, int stateLED, int statePWM)
    {
        for (int i = 0; i < 8; i++)
        {
            if (pSensor.ledChannels[i] == 1 && stateLED > 0)
            {
                // The color values stay within 0..255 because the editing paths clamp them, so the
                // byte casts keep their values.
                main.rainPOW.SendMonitorOverrideLed((byte)i, 1, (byte)pSensor.ledR[stateLED - 1], (byte)pSensor.ledG[stateLED - 1], (byte)pSensor.ledB[stateLED - 1]);
            }
        }
        for (int i = 0; i < 4; i++)
        {
            if (pSensor.pwmChannels[i] == 1 && statePWM > 0)
            {
                main.rainPOW.SendMonitorOverridePwm((byte)i, 1, (byte)pSensor.pwmSpeed[statePWM - 1]);
            }
        }

    }

    /// <summary>
    /// Labels LED channels 0 to 3 with the DIGITAL names and 4 to 7 with the ANALOG names from
    /// Main, syncs the toggles to the selected sensor, then opens the selection panel.
    /// </summary>
    public void OnLedChannelSelection()
    {
        textLedToggle_0.text = main.GetKanalName(Main.Part.DIGITAL, 0);
        textLedToggle_1.text = main.GetKanalName(Main.Part.DIGITAL, 1);
        textLedToggle_2.text = main.GetKanalName(Main.Part.DIGITAL, 2);
        textLedToggle_3.text = main.GetKanalName(Main.Part.DIGITAL, 3);
        textLedToggle_4.text = main.GetKanalName(Main.Part.ANALOG, 4);
        textLedToggle_5.text = main.GetKanalName(Main.Part.ANALOG, 5);
        textLedToggle_6.text = main.GetKanalName(Main.Part.ANALOG, 6);
        textLedToggle_7.text = main.GetKanalName(Main.Part.ANALOG, 7);

        UpdateLedToggles();
        ledChannelSelection.SetActive(true);
    }

    /// <summary>
    /// Mirrors the sensor's LED flags onto the toggles; the X toggle is on exactly when no channel
    /// is selected.
    /// </summary>
    private void UpdateLedToggles()
    {
        bool noneSelected = true;
        for (int i = 0; i < 8; i++)
        {
            if (aktiverSensor.ledChannels[i] == 1)
            {
                ledToggles[i].SetIsOnWithoutNotify(true);
                noneSelected = false;
            } else
            {
                ledToggles[i].SetIsOnWithoutNotify(false);
            }
        }
        ledToggle_X.SetIsOnWithoutNotify(noneSelected);
    }

    /// <summary>
    /// Labels the four PWM channels with the FAN names from Main, syncs the toggles, and opens the
    /// panel.
    /// </summary>
    public void OnPwmChannelSelection()
    {
        textPwmToggle_0.text = main.GetKanalName(Main.Part.FAN, 0);
        textPwmToggle_1.text = main.GetKanalName(Main.Part.FAN, 1);
        textPwmToggle_2.text = main.GetKanalName(Main.Part.FAN, 2);
        textPwmToggle_3.text = main.GetKanalName(Main.Part.FAN, 3);

        UpdatePwmToggles();
        pwmChannelSelection.SetActive(true);
    }

    private void UpdatePwmToggles()
    {
        bool noneSelected = true;
        for (int i = 0; i < 4; i++)
        {
            if (aktiverSensor.pwmChannels[i] == 1)
            {
                pwmToggles[i].SetIsOnWithoutNotify(true);
                noneSelected = false;
            }
            else
            {
                pwmToggles[i].SetIsOnWithoutNotify(false);
            }
        }
        pwmToggle_X.SetIsOnWithoutNotify(noneSelected);
    }

    /// <summary>
    /// Closes both channel panels and refreshes the "n selected" button texts, which also saves the
    /// settings.
    /// </summary>
    public void OnSelectionOK()
    {
        ledChannelSelection.SetActive(false);
        pwmChannelSelection.SetActive(false);
        UpdateColorChipAndInputs();
    }

    public void OnToggleLedX()
    {
        SetLedChannel(-1, ledToggle_X.isOn);
    }

    public void OnToggleLed0()
    {
        SetLedChannel(0, ledToggle_0.isOn);
    }
    public void OnToggleLed1()
    {
        SetLedChannel(1, ledToggle_1.isOn);
    }
    public void OnToggleLed2()
    {
        SetLedChannel(2, ledToggle_2.isOn);
    }
    public void OnToggleLed3()
    {
        SetLedChannel(3, ledToggle_3.isOn);
    }
    public void OnToggleLed4()
    {
        SetLedChannel(4, ledToggle_4.isOn);
    }
    public void OnToggleLed5()
    {
        SetLedChannel(5, ledToggle_5.isOn);
    }
    public void OnToggleLed6()
    {
        SetLedChannel(6, ledToggle_6.isOn);
    }
    public void OnToggleLed7()
    {
        SetLedChannel(7, ledToggle_7.isOn);
    }

    /// <summary>
    /// Index -1 is the X (none) toggle: switching it on clears every LED channel, and switching it
    /// off changes nothing, so UpdateLedToggles turns it back on while no channel is selected.
    /// </summary>
    private void SetLedChannel(int toggleNr, bool isOn)
    {
        if(toggleNr == -1)
        {
            if (isOn)
            {
                aktiverSensor.ledChannels = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            }
        }
        else
        {
            ledToggles[toggleNr].SetIsOnWithoutNotify(isOn);
            aktiverSensor.ledChannels[toggleNr] = (isOn == true ? 1 : 0);
        }
        UpdateLedToggles();
        // The settings are saved here, because this path does not go through
        // UpdateColorChipAndInputs; the button count text updates when OnSelectionOK runs.
        TempSensoren.saveSensorSettings();
    }

    public void OnTogglePwmX()
    {
        SetPwmChannel(-1, pwmToggle_X.isOn);
    }

    public void OnTogglePwm0()
    {
        SetPwmChannel(0, pwmToggle_0.isOn);
    }
    public void OnTogglePwm1()
    {
        SetPwmChannel(1, pwmToggle_1.isOn);
    }
    public void OnTogglePwm2()
    {
        SetPwmChannel(2, pwmToggle_2.isOn);
    }
    public void OnTogglePwm3()
    {
        SetPwmChannel(3, pwmToggle_3.isOn);
    }

    /// <summary>
    /// Same scheme as SetLedChannel for the four PWM channels: -1 is the X toggle, which clears all
    /// channels when switched on.
    /// </summary>
    private void SetPwmChannel(int toggleNr, bool isOn)
    {
        if(toggleNr == -1)
        {
            if (isOn)
            {
                aktiverSensor.pwmChannels = new int[] { 0, 0, 0, 0 };
            }
        }
        else
        {
            pwmToggles[toggleNr].SetIsOnWithoutNotify(isOn);
            aktiverSensor.pwmChannels[toggleNr] = (isOn == true ? 1 : 0);
        }
        UpdatePwmToggles();
        TempSensoren.saveSensorSettings();
    }
}
