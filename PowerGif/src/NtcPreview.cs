/*
 * Shows one sensor panel whose number comes from its object name, filled from main.rainPOW
 * readings and highlighted when the caller's list contains that number. Start defers setup by two
 * frames, then finds Main on "_Scripts" and the child Text and Image components. Activate and
 * SetName write to those components, so they rely on that setup having run. Clicking the panel
 * passes the number back to main.UpdateNtcPreviews.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NtcPreview:MonoBehaviour {

	//################################################################# FELDER

	int ntcNr;
	Image PanelImage;
	Text ntcNrText;
	Text ntcName;
	Text settingsNameText;

	Main main;
	bool initialized;

	//################################################################# UNITY METHODEN

	void Start() {
		StartCoroutine(initPreview());
	}

	IEnumerator initPreview() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		GameObject scriptsObj=GameObject.Find("_Scripts");
		main=scriptsObj.transform.GetComponent<Main>();


		// An object named "Ntc_3" splits into "Ntc" and "3", so ntcNr becomes 3.
		string[] nameParts=transform.name.Split('_');
		ntcNr=int.Parse(nameParts[1]);

		ntcNrText=transform.Find("NtcNr").GetComponent<Text>();
		ntcNrText.text=ntcNr.ToString();

		ntcName=transform.Find("Name").GetComponent<Text>();
		settingsNameText=transform.Find("Settings_Name").GetComponent<Text>();

		PanelImage=transform.Find("Panel").GetComponent<Image>();

		initialized=true;
	}

	//################################################################# EVENTS

	public void OnPanelClicked() {
		main.UpdateNtcPreviews(ntcNr,true);
	}

	//################################################################# ÖFF. METHODEN

	public IEnumerator Activate(List<int> pKanalListe,string pNtcName) {
		if(!initialized) {
			yield return new WaitForEndOfFrame();
		}
		ntcName.text=pNtcName;

		int minTemp=main.rainPOW.GetNtcParam(ntcNr,1);
		int maxTemp=main.rainPOW.GetNtcParam(ntcNr,2);

		int temp=main.rainPOW.GetNtcAktuell(ntcNr);
		// A negative reading is shown as not connected. Otherwise, for example, temp 23 with min
		// 10 and max 40 gives "Current: 23°C", a blank line, then "10°C | 40°C".
		if(temp<0) {
			settingsNameText.text="-not connected-\n\n";
		}
		else {
			settingsNameText.text="Current: "+temp+"°C\n\n";
		}
		settingsNameText.text=settingsNameText.text+minTemp+"°C | "+maxTemp+"°C";
		
		if(pKanalListe.Contains(ntcNr)) {
			PanelImage.color=Main.activeColor;
		}
		else {
			PanelImage.color=Main.normalColor;
		}
	}

	//################################################################# ÖFF. UNABHÄNGIGE METHODEN

	public void SetName(string pNtcName) {
		ntcName.text=pNtcName;
	}

}
