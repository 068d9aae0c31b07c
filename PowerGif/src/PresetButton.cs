/*
 * Forwards a press on this preset to Main.OnPresetDown with its transform, and both release and
 * drag end to OnPresetUp; without a "_Scripts" object, all events are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PresetButton:MonoBehaviour, IPointerDownHandler, IEndDragHandler, IPointerUpHandler {

	Main main;

	void Start() {
		GameObject scriptsObj=GameObject.Find("_Scripts");
		if(scriptsObj!=null) {
			main=scriptsObj.GetComponent<Main>();
		}
	}

	public void OnPointerDown(PointerEventData data) {
		if(main!=null) {
			main.OnPresetDown(transform);
		}
	}

	public void OnPointerUp(PointerEventData data) {
		if(main!=null) {
			main.OnPresetUp();
		}
	}

	public void OnEndDrag(PointerEventData data) {
		if(main!=null) {
			main.OnPresetUp();
		}
	}
}
