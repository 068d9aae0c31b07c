/*
 * Reads a live audio level from the native AudioVolume plugin and hands it out through
 * audioLevel(), with a gain added from a slider and the result capped at 1.0. Start initialises
 * the plugin once. With DEBUG_ON it also starts a coroutine that writes the raw level into a text
 * field. In the macOS editor the plugin is never called, and audioLevel returns a random value
 * instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Runtime.InteropServices;

public class AudioVolume : MonoBehaviour
{
    public Text audioVolumeText;
    public bool DEBUG_ON = true;

    public Slider gainSlider;
    private float gain = 0;
    [DllImport("AudioVolume")]
    public static extern int initAudioLevelPlugin();
    [DllImport("AudioVolume")]
    public static extern float getAudioLevel();
    public bool dllInitSuccessful = false;

    void Start()
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
        {
            Debug.Log("Init C++ AudioVolume Plugin");
            // The plugin reports success by returning 0. Any other value leaves dllInitSuccessful
            // false, so audioLevel then returns only the gain.
            if (initAudioLevelPlugin() == 0) dllInitSuccessful = true;

            if (DEBUG_ON)
            {
                if (dllInitSuccessful) StartCoroutine(displayAudio());
            }
            else
            {
                audioVolumeText.gameObject.SetActive(false);
            }
        }
        else //if OSX - a mac is in use
        {
            audioVolumeText.gameObject.SetActive(false);
        }
    }

    IEnumerator displayAudio()
    {
        while (true)
        {
            // Refreshes the text roughly every 0.02 seconds for as long as the coroutine runs.
            yield return new WaitForSeconds(0.02f);
            if (dllInitSuccessful)
            {
                audioVolumeText.text = getAudioLevel().ToString();
            }
        }
    }

    public void OnGainSlider()
    {
        gain = gainSlider.value / 10.0f;
    }

    public float audioLevel()
    {
        if (Application.platform != RuntimePlatform.OSXEditor) //if NOT OSX
        {
            float tempAudio = 0.0f;
            if (dllInitSuccessful) tempAudio = getAudioLevel();
            tempAudio += gain;

            // Only the top of the range is clamped. A level of 0.85 with the slider at 3 (gain
            // 0.3) gives 1.15, which is returned as 1.0.
            if (tempAudio > 1.0f) tempAudio = 1.0f;
            return tempAudio;
        }
        else //if OSX - a mac is in use
            return UnityEngine.Random.value; //random value for debugging on a Mac
    }
}
