/*
 * Drives the start screen shown while waiting for the device. Update does nothing while waitingGO
 * is hidden. Otherwise it shows an initializing message until the HardwareMonitor on the same
 * object reports initialized, then spins the model. After that it either animates a dotted waiting
 * message or, once detected, keeps five line renderers stretched from each button to its cube.
 * stateChanged applies a detection result to the camera effect, the buttons, the cubes and the
 * lines. Pointer enter and exit, matched by button name, reveal or hide one cube and its line.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StartScreen : MonoBehaviour {
    public GameObject waitingGO;
    public GameObject startAbdecker;

    public Button digitalButton;
    public Button analogButton;
    public Button pwmButton;
    public Button ntcButton;
    public Button monitorButton;

    public Main main;

    public Transform RainpowCamera;
    public Transform digitalCube;
    public Transform analogCube;
    public Transform pwmCube;
    public Transform ntcCube;
    public Transform monitorCube;

    public LineRenderer digitalLine;
    public LineRenderer analogLine;
    public LineRenderer pwmLine;
    public LineRenderer ntcLine;
    public LineRenderer monitorLine;

    /// <summary>
    /// Latest value passed to stateChanged; Update uses it to choose between the found view and the
    /// dotted waiting text.
    /// </summary>
    private bool detected;

    /// <summary>
    /// Number of dots appended to the waiting text, cycling 0, 1, 2, 3 and back to 0.
    /// </summary>
    private int anzahlPunkte;
    /// <summary>
    /// Realtime timestamp after which the waiting text is rebuilt; each rebuild pushes it 0.6 s
    /// further.
    /// </summary>
    private float nextWaitingUpdateTime;
    public Text waitingText;

    public Transform rainpowModel;
    /// <summary>
    /// Fraction of a full model turn, kept in the range 0 to 1 and multiplied by 360 for the Z
    /// angle.
    /// </summary>
    private float rotationDelta;

    HardwareMonitor hwMonitor;

    void Start() {
        hwMonitor = GetComponent<HardwareMonitor>();
        //Setup the connection-lines
        float lineWidth = 0.5f;
        Color lineColor = Main.greenColor;
        digitalLine.startWidth = lineWidth;
        digitalLine.endWidth = lineWidth;
        digitalLine.startColor = lineColor;
        digitalLine.endColor = lineColor;
        analogLine.startWidth = lineWidth;
        analogLine.endWidth = lineWidth;
        analogLine.startColor = lineColor;
        analogLine.endColor = lineColor;
        pwmLine.startWidth = lineWidth;
        pwmLine.endWidth = lineWidth;
        pwmLine.startColor = lineColor;
        pwmLine.endColor = lineColor;
        ntcLine.startWidth = lineWidth;
        ntcLine.endWidth = lineWidth;
        ntcLine.startColor = lineColor;
        ntcLine.endColor = lineColor;
        monitorLine.startWidth = lineWidth;
        monitorLine.endWidth = lineWidth;
        monitorLine.startColor = lineColor;
        monitorLine.endColor = lineColor;
        
        // Start in the undetected state, so the buttons, cubes and lines are hidden and the image
        // effect is on, then show the waiting screen.
        stateChanged(false);
        showStartScreen(true);
        StartCoroutine(initRest());
    }

    /// <summary>
    /// Hides startAbdecker 0.4 seconds after Start, leaving it visible only for the first moments
    /// of the screen.
    /// </summary>
    IEnumerator initRest() {
        yield return new WaitForSeconds(0.4f);
        startAbdecker.SetActive(false);
    }

    void Update() {
        // While the waiting screen is hidden, the model stops turning, the text freezes and the
        // lines stop updating.
        if(waitingGO.activeInHierarchy) {
            if(!hwMonitor.initialized) {
                waitingText.text = " Initializing sensors";
            } else {
                // One full turn takes ten seconds: adding deltaTime/10 each frame reaches 1 after
                // 10 s (about 600 frames at 60 fps), then wraps to 0 so the Z angle restarts at 0
                // degrees.
                rotationDelta += Time.deltaTime / 10f;
                if(rotationDelta > 1f) {
                    rotationDelta = 0;
                }
                Vector3 rot = rainpowModel.localEulerAngles;
                rainpowModel.localEulerAngles = new Vector3(rot.x, rot.y, rotationDelta * 360f);

                if(detected) {
                    waitingText.text = "  RainPOW 2 found!";
                    // Each line runs from the button's local position to its cube's world position
                    // plus a fixed (3, 0, 250) offset, refreshed every frame while detected so
                    // moving objects stay connected.
                    digitalLine.SetPosition(0, digitalButton.transform.localPosition);
                    digitalLine.SetPosition(1, digitalCube.position + new Vector3(3.0f, 0f, 250f));

                    analogLine.SetPosition(0, analogButton.transform.localPosition);
                    analogLine.SetPosition(1, analogCube.position + new Vector3(3.0f, 0f, 250f));

                    pwmLine.SetPosition(0, pwmButton.transform.localPosition);
                    pwmLine.SetPosition(1, pwmCube.position + new Vector3(3.0f, 0f, 250f));

                    ntcLine.SetPosition(0, ntcButton.transform.localPosition);
                    ntcLine.SetPosition(1, ntcCube.position + new Vector3(3.0f, 0f, 250f));

                    monitorLine.SetPosition(0, monitorButton.transform.localPosition);
                    monitorLine.SetPosition(1, monitorCube.position + new Vector3(3.0f, 0f, 250f));

                    return;
                } else {
                    // Realtime is used, so Time.timeScale does not affect the pace. The text is
                    // rebuilt at most every 0.6 s as "Waiting for RainPOW 2" followed by zero to
                    // three dots, then the count advances and wraps after 3.
                    if(Time.realtimeSinceStartup > nextWaitingUpdateTime) {
                        nextWaitingUpdateTime = Time.realtimeSinceStartup + 0.6f;
                        waitingText.text = "Waiting for RainPOW 2";
                        for(int i = 0; i < anzahlPunkte; i++) {
                            waitingText.text += ".";
                        }
                        anzahlPunkte++;
                        if(anzahlPunkte == 4) {
                            anzahlPunkte = 0;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on every detection change. The ApplyImageEffect is switched off when detected and on
    /// otherwise, and the five buttons follow the flag. All cubes and lines are hidden in both
    /// cases, so a cube shown by an earlier hover does not stay visible.
    /// </summary>
    public void stateChanged(bool pDetected) {
        detected = pDetected;
        if(detected) {
            RainpowCamera.GetComponent<ApplyImageEffect>().enabled = false;
        } else {
            RainpowCamera.GetComponent<ApplyImageEffect>().enabled = true;
        }

        digitalButton.gameObject.SetActive(detected);
        analogButton.gameObject.SetActive(detected);
        pwmButton.gameObject.SetActive(detected);
        ntcButton.gameObject.SetActive(detected);
        monitorButton.gameObject.SetActive(detected);

        digitalCube.gameObject.SetActive(false);
        analogCube.gameObject.SetActive(false);
        pwmCube.gameObject.SetActive(false);
        ntcCube.gameObject.SetActive(false);
        monitorCube.gameObject.SetActive(false);

        digitalLine.gameObject.SetActive(false);
        analogLine.gameObject.SetActive(false);
        pwmLine.gameObject.SetActive(false);
        ntcLine.gameObject.SetActive(false);
        monitorLine.gameObject.SetActive(false);

        // The text stays active in both states; Update decides whether it reads initializing,
        // waiting or found.
        waitingText.gameObject.SetActive(true);
    }

    public void showStartScreen(bool active) {
        waitingGO.SetActive(active);
    }

    /// <summary>
    /// Compares the hovered object's name with each button's name and shows every matching cube and
    /// line; a name that matches no button changes nothing.
    /// </summary>
    public void OnPointerEnter(string buttonName) {
        if(buttonName == digitalButton.name) {
            digitalCube.gameObject.SetActive(true);
            digitalLine.gameObject.SetActive(true);
        }
        if(buttonName == analogButton.name) {
            analogCube.gameObject.SetActive(true);
            analogLine.gameObject.SetActive(true);
        }
        if(buttonName == pwmButton.name) {
            pwmCube.gameObject.SetActive(true);
            pwmLine.gameObject.SetActive(true);
        }
        if(buttonName == ntcButton.name) {
            ntcCube.gameObject.SetActive(true);
            ntcLine.gameObject.SetActive(true);
        }
        if(buttonName == monitorButton.name) {
            monitorCube.gameObject.SetActive(true);
            monitorLine.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Counterpart of OnPointerEnter: hides the cube and line of each button whose name matches.
    /// </summary>
    public void OnPointerExit(string buttonName) {
        if(buttonName == digitalButton.name) {
            digitalCube.gameObject.SetActive(false);
            digitalLine.gameObject.SetActive(false);
        }
        if(buttonName == analogButton.name) {
            analogCube.gameObject.SetActive(false);
            analogLine.gameObject.SetActive(false);
        }
        if(buttonName == pwmButton.name) {
            pwmCube.gameObject.SetActive(false);
            pwmLine.gameObject.SetActive(false);
        }
        if(buttonName == ntcButton.name) {
            ntcCube.gameObject.SetActive(false);
            ntcLine.gameObject.SetActive(false);
        }
        if(buttonName == monitorButton.name) {
            monitorCube.gameObject.SetActive(false);
            monitorLine.gameObject.SetActive(false);
        }
    }
}
