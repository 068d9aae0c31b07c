/*
 * Forwards pointer enter and exit on this object to StartScreen, passing the object's name, which
 * StartScreen matches against its buttons' names.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TurnToCamera : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public Camera cam;
    public StartScreen startScript;

    public void OnPointerEnter(PointerEventData pointerEventData) {
        startScript.OnPointerEnter(transform.name);
    }

    public void OnPointerExit(PointerEventData pointerEventData) {
        startScript.OnPointerExit(transform.name);
    }
}
