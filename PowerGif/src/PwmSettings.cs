/*
 * Edits the settings of one PWM output: its name, mode, fan or pump type and up to three speed
 * values. Each change is written through main.rainPOW and reported with main.userMadeChanges.
 * Activate fills the mode dropdown with nine names and calls UpdateSpeedSliders, which reads the
 * stored mode and speeds back and rebuilds the dropdowns, slider values, titles and visible speed
 * rows. While the UI is being filled, ignoreChanges is set, and enableChanges clears it two frames
 * later so the mode handler skips events raised by the refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PwmSettings : MonoBehaviour
{
    /// <summary>
    /// This is the output being edited; Activate sets it and every handler writes to it.
    /// </summary>
    private int aktiverPwm = 1;
    private int aktiverType = Main.PWM_FAN;

    public InputField nameInput;


    public Dropdown pwmMode;

    public GameObject typeContainer;
    public Dropdown typeDropdown;

    public Text title_1;
    public Text speed_1;
    public Slider speed_1_slider;

    public GameObject speed2GO;
    public Text title_2;
    public Text speed_2;
    public Slider speed_2_slider;

    public GameObject speed3GO;
    public Text title_3;
    public Text speed_3;
    public Slider speed_3_slider;

    /// <summary>
    /// These cache the stored values from the last UpdateSpeedSliders call. The handlers compare
    /// new UI values against them, so an unchanged value writes nothing.
    /// </summary>
    private int aktiverModus, speed_1_value, speed_2_value, speed_3_value;

    /// <summary>
    /// Only OnModusDropdown checks this flag; the type dropdown and the sliders do not.
    /// </summary>
    private bool ignoreChanges = false;
    private bool initialized = false;

    Main main;

    // Start is called before the first frame update
    void Start()
    {
        speed2GO.SetActive(false);
        speed3GO.SetActive(false);
        StartCoroutine(initSettings());
    }

    IEnumerator initSettings()
    {
        yield return new WaitForEndOfFrame();
        var _scripts = GameObject.Find("_Scripts");
        main = _scripts.transform.GetComponent<Main>();

        initialized = true;
    }

    /// <summary>
    /// Clears ignoreChanges two frames later, so change events raised while refreshing the dropdown
    /// arrive while the flag is still set.
    /// </summary>
    IEnumerator enableChanges()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ignoreChanges = false;
    }

    public IEnumerator Activate(int pPwmNr, string pName)
    {
        // Yields a single frame when setup is pending, then goes on without checking again.
        if (!initialized) yield return new WaitForEndOfFrame();
        nameInput.text = pName;
        aktiverPwm = pPwmNr;
        ignoreChanges = true;
        // Rebuilds the option list so that dropdown index 0 to 8 matches mode index 0 to 8 as read
        // back in UpdateSpeedSliders.
        pwmMode.options.Clear();
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(0)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(1)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(2)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(3)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(4)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(5)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(6)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(7)));
        pwmMode.options.Add(new Dropdown.OptionData(main.rainPOW.GetPwmModusName(8)));

        UpdateSpeedSliders();
        StartCoroutine(enableChanges());
    }

    private void UpdateSpeedSliders()
    {
        // A stored mode of 100 or more means pump type. For example, 103 becomes mode 3 with
        // PWM_PUMP, and anything below 100 gives PWM_FAN.
        aktiverModus = main.rainPOW.GetPwmModusNummer(aktiverPwm);
        if (aktiverModus >= 100)
        {
            aktiverModus -= 100;
            aktiverType = Main.PWM_PUMP;
        }
        else aktiverType = Main.PWM_FAN;


        pwmMode.SetValueWithoutNotify(aktiverModus);
        // Only output 4 shows the fan or pump selector.
        typeContainer.SetActive(aktiverPwm == 4);
        typeDropdown.SetValueWithoutNotify(aktiverType);
        speed_1_value = main.rainPOW.GetSpeedFor(aktiverPwm, 1);
        speed_2_value = main.rainPOW.GetSpeedFor(aktiverPwm, 2);
        speed_3_value = main.rainPOW.GetSpeedFor(aktiverPwm, 3);

        title_1.text = "Static PWM value";
        speed_1.text = "Speed (" + (speed_1_value * 10) + "%)";
        speed_1_slider.value = speed_1_value;

        int ntc_min = 0, ntc_max = 0;

        // Modes are paired with NTC parameter sets: 1 and 2 use set 1, 3 and 4 use set 2, 5 and 6
        // use set 3, and 7 and 8 use set 4. Parameter 1 fills ntc_min and parameter 2 fills
        // ntc_max, while mode 0 leaves both at 0.
        if (aktiverModus == 1 || aktiverModus == 2)
        {
            ntc_min = main.rainPOW.GetNtcParam(1, 1);
            ntc_max = main.rainPOW.GetNtcParam(1, 2);
        }
        if (aktiverModus == 3 || aktiverModus == 4)
        {
            ntc_min = main.rainPOW.GetNtcParam(2, 1);
            ntc_max = main.rainPOW.GetNtcParam(2, 2);
        }
        if (aktiverModus == 5 || aktiverModus == 6)
        {
            ntc_min = main.rainPOW.GetNtcParam(3, 1);
            ntc_max = main.rainPOW.GetNtcParam(3, 2);
        }
        if (aktiverModus == 7 || aktiverModus == 8)
        {
            ntc_min = main.rainPOW.GetNtcParam(4, 1);
            ntc_max = main.rainPOW.GetNtcParam(4, 2);
        }


        // Every mode above 0 shows a second row. For example, mode 1 with an ntc_min of 40 titles
        // row 1 "Speed up to 40°C" and row 2 "Speed from 40°C".
        if (aktiverModus > 0)
        {
            title_1.text = "Speed up to " + ntc_min + "°C";
            speed2GO.SetActive(true);
            title_2.text = "Speed from " + ntc_min + "°C";
            speed_2.text = "Speed (" + (speed_2_value * 10) + "%)";
            speed_2_slider.value = speed_2_value;
        }
        else speed2GO.SetActive(false);

        // Even modes add a third row and retitle row 2 as the range between the two bounds.
        if (aktiverModus == 2 || aktiverModus == 4 || aktiverModus == 6 || aktiverModus == 8)
        {
            title_2.text = "Speed from " + ntc_min + "°C up to " + ntc_max + "°C";
            speed3GO.SetActive(true);
            title_3.text = "Speed from " + ntc_max + "°C";
            speed_3.text = "Speed (" + (speed_3_value * 10) + "%)";
            speed_3_slider.value = speed_3_value;
        }
        else speed3GO.SetActive(false);
    }

    public void OnNameInput()
    {
        // An empty name is not sent on.
        if (nameInput.text == "") return;
        main.ChangePartName(Main.Part.FAN, aktiverPwm, nameInput.text);
    }

    public void OnModusDropdown()
    {
        if (ignoreChanges) return;
        int newModus = pwmMode.value;
        if (newModus != aktiverModus)
        {
            main.userMadeChanges(Main.Part.FAN, aktiverPwm);
            // This is set before the refresh so that UpdateSpeedSliders setting the dropdown is
            // not taken as a new user choice.
            ignoreChanges = true;

            // Keeps the pump flag when the mode changes, so choosing mode 2 on a pump output
            // stores 102.
            if (aktiverType == Main.PWM_PUMP)
            {
                newModus += 100;
            }
            main.rainPOW.SetPwmModusNummer(aktiverPwm, newModus);
            UpdateSpeedSliders();
            StartCoroutine(enableChanges());
        }
    }

    public void OnTypeDropdown()
    {
        // The dropdown index is used directly as the type, matching how UpdateSpeedSliders sets
        // the dropdown from aktiverType.
        int newType = typeDropdown.value;
        if (newType != aktiverType)
        {
            main.userMadeChanges(Main.Part.FAN, aktiverPwm);
            aktiverType = newType;

            // aktiverModus is already below 100 here, so the pump branch adds 100 and the fan
            // branch leaves it unchanged. For example, mode 5 becomes 105 for a pump.
            int newMode = aktiverModus;
            if (aktiverType == Main.PWM_PUMP)
            {
                if (newMode < 100) newMode += 100;
            }
            else
            {
                if (newMode >= 100) newMode -= 100;
            }

            main.rainPOW.SetPwmModusNummer(aktiverPwm, newMode);
            UpdateSpeedSliders();
        }
    }

    public void OnSpeedSlider1()
    {
        // The slider value is cast to int. Only a changed value is stored, and then every row is
        // rebuilt from the stored data.
        int newSpeed1 = (int)speed_1_slider.value;
        if (newSpeed1 != speed_1_value)
        {
            main.userMadeChanges(Main.Part.FAN, aktiverPwm);
            main.rainPOW.SetSpeedFor(aktiverPwm, 1, newSpeed1);
            UpdateSpeedSliders();
        }
    }

    public void OnSpeedSlider2()
    {
        // Same flow as slider 1, for speed index 2.
        int newSpeed2 = (int)speed_2_slider.value;
        if (newSpeed2 != speed_2_value)
        {
            main.userMadeChanges(Main.Part.FAN, aktiverPwm);
            main.rainPOW.SetSpeedFor(aktiverPwm, 2, newSpeed2);
            UpdateSpeedSliders();
        }

    }

    public void OnSpeedSlider3()
    {
        // Same flow as slider 1, for speed index 3, which is used only by even modes.
        int newSpeed3 = (int)speed_3_slider.value;
        if (newSpeed3 != speed_3_value)
        {
            main.userMadeChanges(Main.Part.FAN, aktiverPwm);
            main.rainPOW.SetSpeedFor(aktiverPwm, 3, newSpeed3);
            UpdateSpeedSliders();
        }
    }
}
