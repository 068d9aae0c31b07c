/*
 * Edits the offset and two parameters of the sensor chosen by Activate, which stores its number
 * and loads the current values from main.rainPOW through UpdateParamInputs. The value fields cache
 * what was last loaded. Each input handler parses and clamps its text and compares the result with
 * that cache. Only on a real change does it report to main.userMadeChanges, write to rainPOW and
 * reload every field. ignoreChanges is raised around each write and cleared two frames later by
 * enableChanges.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NtcSettings:MonoBehaviour {

	//################################################################# FELDER

	public InputField nameInput;
	public InputField offset_input;
	public InputField param_A_input;
	public InputField param_B_input;

	int offset_value;
	int param_A_value;
	int param_B_value;

	int aktiverNtc;
	bool ignoreChanges;

	bool initialized;
	Main main;

	//################################################################# UNITY METHODEN

	void Start() {
		StartCoroutine(initSettings());
	}

	IEnumerator initSettings() {
		yield return new WaitForEndOfFrame();

		GameObject scriptsObj=GameObject.Find("_Scripts");
		main=scriptsObj.transform.GetComponent<Main>();

		initialized=true;
	}

	IEnumerator enableChanges() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		ignoreChanges=false;
	}

	//################################################################# ÖFF. METHODEN

	public IEnumerator Activate(int pNtcNr,string pName) {
		if(!initialized) {
			yield return new WaitForEndOfFrame();
		}
		nameInput.text=pName;
		aktiverNtc=pNtcNr;
		ignoreChanges=true;

		UpdateParamInputs();

		StartCoroutine(enableChanges());
	}

	//################################################################# INTERN
	
	void UpdateParamInputs() {
		// All three values are reloaded from rainPOW instead of keeping the typed text, so the
		// fields show what rainPOW holds. This includes any B adjustment made by OnParamAInput.
		offset_value=main.rainPOW.GetNtcOffset(aktiverNtc);
		offset_input.text=offset_value.ToString();

		param_A_value=main.rainPOW.GetNtcParam(aktiverNtc,1);
		param_A_input.text=param_A_value.ToString();

		param_B_value=main.rainPOW.GetNtcParam(aktiverNtc,2);
		param_B_input.text=param_B_value.ToString();
	}

	//################################################################# EVENTS

	public void OnNameInput() {
		if(nameInput.text=="") {
			return;
		}
		main.ChangePartName(Main.Part.NTC,aktiverNtc,nameInput.text);
	}

	public void OnOffsetInput() {
		if(offset_input.text=="") {
			return;
		}
		int oldValue=offset_value;
		// Text that fails to parse leaves offset_value at 0, which passes the -20 to 20 clamp;
		// typing 35 is stored as 20.
		int.TryParse(offset_input.text,out offset_value);
		if(offset_value<-20) {
			offset_value=-20;
		}
		if(offset_value>20) {
			offset_value=20;
		}

		if(offset_value!=oldValue) {
			main.userMadeChanges(Main.Part.NTC,aktiverNtc);
			ignoreChanges=true;
			main.rainPOW.SetNtcOffset(aktiverNtc,offset_value);

			UpdateParamInputs();

			StartCoroutine(enableChanges());
		}
	}

	public void OnParamAInput() {
		if(param_A_input.text=="") {
			return;
		}
		int oldValue=param_A_value;
		int.TryParse(param_A_input.text,out param_A_value);
		if(param_A_value<0) {
			param_A_value=0;
		}
		if(param_A_value>100) {
			param_A_value=100;
		}

		if(param_A_value!=oldValue) {
			main.userMadeChanges(Main.Part.NTC,aktiverNtc);
			ignoreChanges=true;
			main.rainPOW.SetNtcParam(aktiverNtc,1,param_A_value);

			// Keeps B at least five above A: with B cached at 42 and A set to 40, B is written as
			// 45 before the reload.
			if(param_B_value<param_A_value+5) {
				main.rainPOW.SetNtcParam(aktiverNtc,2,param_A_value+5);
			}

			UpdateParamInputs();

			StartCoroutine(enableChanges());
		}
	}

	public void OnParamBInput() {
		if(param_B_input.text=="") {
			return;
		}
		int oldValue=param_B_value;
		int.TryParse(param_B_input.text,out param_B_value);
		if(param_B_value<0) {
			param_B_value=0;
		}
		if(param_B_value>100) {
			param_B_value=100;
		}
		// For example, with A at 30, entering 20 is raised to 35.
		int minB=param_A_value+5;
		if(param_B_value<minB) {
			param_B_value=minB;
		}

		if(param_B_value!=oldValue) {
			main.userMadeChanges(Main.Part.NTC,aktiverNtc);
			ignoreChanges=true;
			main.rainPOW.SetNtcParam(aktiverNtc,2,param_B_value);

			UpdateParamInputs();

			StartCoroutine(enableChanges());
		}
	}
}
