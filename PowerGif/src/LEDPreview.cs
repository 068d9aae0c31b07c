/*
 * Fills one LED-strip preview panel with its number, name, effect name, color chips and highlight.
 * Start launches a coroutine that waits two frames, finds Main under _Scripts and caches the child
 * widgets. Activate, also a coroutine, then reads the strip's effect and colors from main.rainPOW.
 * A click on the panel hands the active part and strip number back to
 * Main.UpdateLedstripePreviews.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LedPreview : MonoBehaviour
{
	int stripeNr;
	Image PanelImage;
	Text stripeNrText;
	Text stripName;
	GameObject color1;
	GameObject color2;
	GameObject color3;
	Image color0image;
	Image color1image;
	Image color2image;
	Image color3image;
	Text stripInfoText;
	Text effektNameText;

	Main main;
	Main.Part aktiverPart;

	/// <summary>
	/// Set only at the end of initPreview; until then the cached widgets and main are null.
	/// </summary>
	bool initialized;

	void Start ()
	{
		StartCoroutine (initPreview ());
	}

	IEnumerator initPreview ()
	{
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		GameObject scriptsObj = GameObject.Find ("_Scripts");
		main = scriptsObj.transform.GetComponent<Main> ();

		// The strip number is the second underscore-separated part of the object name, so an
		// object named Preview_3 gets stripeNr 3.
		string[] pName = transform.name.Split ('_');
		stripeNr = int.Parse (pName [1]);
		stripeNrText = transform.Find ("StripeNr").GetComponent<Text> ();
		stripeNrText.text = stripeNr.ToString ();
		stripName = transform.Find ("Name").GetComponent<Text> ();
		color1 = transform.Find ("Col1_HG").gameObject;
		color2 = transform.Find ("Col2_HG").gameObject;
		color3 = transform.Find ("Col3_HG").gameObject;
		color0image = transform.Find ("Col0_Chip").GetComponent<Image> ();
		color1image = transform.Find ("Col1_Chip").GetComponent<Image> ();
		color2image = transform.Find ("Col2_Chip").GetComponent<Image> ();
		color3image = transform.Find ("Col3_Chip").GetComponent<Image> ();
		stripInfoText = transform.Find ("Info").GetComponent<Text> ();
		effektNameText = transform.Find ("Effekt_Name").GetComponent<Text> ();
		PanelImage = transform.Find ("Panel").GetComponent<Image> ();
		initialized = true;
	}

	public void OnPanelClicked ()
	{
		// Sends the part last given to Activate, so this reflects whatever Activate was called
		// with most recently.
		main.UpdateLedstripePreviews (aktiverPart, stripeNr, true);
	}

	public IEnumerator Activate (Main.Part part, List<int> pKanalListe, string pStripName)
	{
		// Waits one frame at most and does not loop until initialized turns true; the code below
		// then uses the cached fields after that single wait.
		if (!initialized) {
			yield return new WaitForEndOfFrame ();
		}

		aktiverPart = part;

		stripName.text = pStripName;

		// Only DIGITAL strips show info: the LED count and the RGB order name joined by a slash.
		if (part == Main.Part.DIGITAL) {
			int supposedLedAmount = main.rainPOW.GetLedCount (stripeNr);
			string rgbOrderName = main.rainPOW.GetRgbOrderName(stripeNr);
			stripInfoText.text = supposedLedAmount + "/" + rgbOrderName;
		} else {
			stripInfoText.text = "";
		}

		int effektNummer = main.rainPOW.GetEffektNummer (aktiverPart, stripeNr);
		Effekt effektzeugs = Effekte.getEffektSettings (aktiverPart, effektNummer);

		// The effect's numColors decides the chips: 0 shows only the Col0 chip, while 2 shows
		// chips 1 and 2 filled with colors 1 and 2 and hides chip 3 and its background.
		if (effektzeugs.numColors > 0) {
			color0image.gameObject.SetActive (false);
			color1image.gameObject.SetActive (true);
			color1.SetActive (true);
			color1image.color = main.rainPOW.GetColorFor (aktiverPart, stripeNr, 1);
		} else {
			color0image.gameObject.SetActive (true);
			color1image.gameObject.SetActive (false);
		}
		if (effektzeugs.numColors > 1) {
			color2image.gameObject.SetActive (true);
			color2.SetActive (true);
			color2image.color = main.rainPOW.GetColorFor (aktiverPart, stripeNr, 2);
		} else {
			color2image.gameObject.SetActive (false);
			color2.SetActive (false);
		}
		if (effektzeugs.numColors > 2) {
			color3image.gameObject.SetActive (true);
			color3.SetActive (true);
			color3image.color = main.rainPOW.GetColorFor (aktiverPart, stripeNr, 3);
		} else {
			color3image.gameObject.SetActive (false);
			color3.SetActive (false);
		}

		effektNameText.text = effektzeugs.name;

		// The panel takes the active color when this strip's number is in the passed channel list,
		// otherwise the normal color.
		if (pKanalListe.Contains (stripeNr)) {
			PanelImage.color = Main.activeColor;
		} else {
			PanelImage.color = Main.normalColor;
		}
	}

	public void SetName (string pStripName)
	{
		stripName.text = pStripName;
	}
}
