/*
 * Forces a 1024x768 window whenever either screen dimension is smaller.
 */
using UnityEngine;

public class SetWindowSize : MonoBehaviour {
    private void Awake() {
        if(Screen.width < 1024 || Screen.height < 768) {
            Screen.SetResolution(1024, 768, false);
        }
    }

}
