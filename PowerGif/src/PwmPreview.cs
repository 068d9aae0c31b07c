/*
 * Shows a compact summary panel for one PWM output: its number, its name, its mode name with the
 * speed percentages that mode uses, and a highlight when the output is in a given list. Setup runs
 * in a coroutine after Start, which finds the Main component on the "_Scripts" object and the
 * child Text and Image elements. Activate then reads the mode and speeds from main.rainPOW and
 * fills the texts. Clicking the panel passes the output number back to Main.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PwmPreview : MonoBehaviour
{
    private int pwmNr;
    private Image PanelImage;
    private Text pwmNrText, pwmName, modusNameText;
    private Main main;
    private bool initialized = false;

    private void Start()
    {
        StartCoroutine(initPreview());
    }

    /// <summary>
    /// Waits for two end-of-frame points before the lookups. The output number comes from the text
    /// after the first underscore in the object's name, so a name like "Pwm_3" gives 3; a name with
    /// no underscore or a non-numeric part throws here.
    /// </summary>
    IEnumerator initPreview()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        var _scripts = GameObject.Find("_Scripts");
        main = _scripts.transform.GetComponent<Main>();

        var feldName = name.Split('_');
        pwmNr = int.Parse(feldName[1]);
        pwmNrText = transform.Find("PwmNr").GetComponent<Text>();
        pwmNrText.text = pwmNr.ToString();
        pwmName = transform.Find("Name").GetComponent<Text>();
        modusNameText = transform.Find("Modus_Name").GetComponent<Text>();

        PanelImage = transform.Find("Panel").GetComponent<Image>();
        initialized = true;
    }

    public void OnPanelClicked()
    {
        main.UpdatePwmPreviews(pwmNr, true);
    }

    public IEnumerator Activate(List<int> pKanalListe, string pPwmName)
    {
        // Yields a single frame when setup is still pending, then continues without checking the
        // flag again.
        if (!initialized) yield return new WaitForEndOfFrame();
        pwmName.text = pPwmName;

        var index = main.rainPOW.GetPwmModusNummer(pwmNr);
        // Stored mode numbers of 100 and above carry the pump flag, so 104 becomes plain mode
        // index 4 for the name and speed layout.
        if (index >= 100) index -= 100;
        modusNameText.text = main.rainPOW.GetPwmModusName(index);
        modusNameText.text += "\n\n";
        int speed_1_value = main.rainPOW.GetSpeedFor(pwmNr, 1);
        int speed_2_value = main.rainPOW.GetSpeedFor(pwmNr, 2);
        int speed_3_value = main.rainPOW.GetSpeedFor(pwmNr, 3);

        // Stored speeds are tenths, so a value of 7 shows as 70%. Mode 0 lists one speed, odd
        // modes list two, and even modes 2 to 8 list three.
        if (index == 0) modusNameText.text += (speed_1_value * 10) + "%";
        if (index == 1 || index == 3 || index == 5 || index == 7) modusNameText.text += (speed_1_value * 10) + "% | " + (speed_2_value * 10) + "%";
        if (index == 2 || index == 4 || index == 6 || index == 8) modusNameText.text += (speed_1_value * 10) + "% | " + (speed_2_value * 10) + "% | " + (speed_3_value * 10) + "%";

        modusNameText.text += "\n";

        // The panel is highlighted only when this output's number is in the passed list.
        if (pKanalListe.Contains(pwmNr)) PanelImage.color = Main.activeColor;
        else PanelImage.color = Main.normalColor;
    }

    public void SetName(string pPwmName)
    {
        pwmName.text = pPwmName;
    }
}
