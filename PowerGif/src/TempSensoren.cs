/*
 * Keeps a static list of temperature sensors identified by a name string. Each sensor carries
 * settings for thresholds, PWM channels and speeds, LED channels and RGB values, plus a delay,
 * state fields and the latest reading. UpdateVisitor adds sensors while walking the hardware, and
 * readings are written by name. loadSensorSettings and saveSensorSettings move each sensor's
 * settings to and from PlayerPrefs under keys made of the sensor name plus a fixed suffix.
 */
using System.Collections.Generic;
using UnityEngine;
using OpenHardwareMonitor.Hardware;

public class TempSensor {
    public string name = "";
    public ISensor sensor;
    /// <summary>
    /// Array lengths here (3 thresholds, 4 PWM channels, 3 speeds, 8 LED channels, 3 per colour)
    /// match the lengths passed to GetIntArray when loading.
    /// </summary>
    public int[] threshold = new int[3] { 50, 0, 0 };
    public int active;
    public int[] pwmChannels = new int[4];
    public int[] pwmSpeed = new int[3] { 5, 5, 5 };
    public int[] ledChannels = new int[8];
    public int[] ledR = new int[3] { 255, 255, 255 };
    public int[] ledG = new int[3] { 0, 0, 0 };
    public int[] ledB = new int[3] { 0, 0, 0 };
    public int delay;
    public int currentState;
    public int nextState;
    public float delayStartWaitTime;
    public int currentReading;
}


public class TempSensoren : MonoBehaviour {
    /// <summary>
    /// Static, so every caller shares one list that exists independently of any TempSensoren
    /// component; AddSensor does not reject duplicate names, so callers check HasSensor first.
    /// </summary>
    public static List<TempSensor> sensoren = new List<TempSensor>();

    public static void AddSensor(string name, ISensor sensor) {
        TempSensor s = new TempSensor();
        s.name = name;
        s.sensor = sensor;
        sensoren.Add(s);
    }

    /// <summary>
    /// Scans the whole list even after a match; returns false for an empty list.
    /// </summary>
    public static bool HasSensor(string name) {
        bool found = false;
        foreach(TempSensor sensor in sensoren) {
            if(sensor.name == name) {
                found = true;
            }
        }
        return found;
    }

    /// <summary>
    /// The reading is truncated toward zero, so 47.9 is stored as 47. Every sensor with that name
    /// is updated, and an unknown name changes nothing.
    /// </summary>
    public static void SetReading(string name, float value) {
        foreach(TempSensor sensor in sensoren) {
            if(sensor.name == name) {
                sensor.currentReading = (int)value;
            }
        }
    }

    public static void loadSensorSettings() {
        foreach(TempSensor sensor in sensoren) {
            string n = sensor.name;
            // PlayerPrefs.GetInt returns the sensor's current active and delay values when the key
            // has never been stored.
            sensor.active = PlayerPrefs.GetInt(n + "_active", sensor.active);
            sensor.delay = PlayerPrefs.GetInt(n + "_delay", sensor.delay);
            sensor.threshold = PlayerPrefsX.GetIntArray(n + "_thresholds", 0, 3);
            sensor.pwmChannels = PlayerPrefsX.GetIntArray(n + "_pwmChannel", 0, 4);
            sensor.pwmSpeed = PlayerPrefsX.GetIntArray(n + "_pwmSpeeds", 5, 3);
            sensor.ledChannels = PlayerPrefsX.GetIntArray(n + "_ledChannel", 0, 8);
            sensor.ledR = PlayerPrefsX.GetIntArray(n + "_ledRs", 255, 3);
            sensor.ledG = PlayerPrefsX.GetIntArray(n + "_ledGs", 0, 3);
            sensor.ledB = PlayerPrefsX.GetIntArray(n + "_ledBs", 0, 3);
        }
    }

    public static void saveSensorSettings() {
        foreach(TempSensor sensor in sensoren) {
            string n = sensor.name;
            PlayerPrefs.SetInt(n + "_active", sensor.active);
            PlayerPrefs.SetInt(n + "_delay", sensor.delay);
            PlayerPrefsX.SetIntArray(n + "_thresholds", sensor.threshold);
            PlayerPrefsX.SetIntArray(n + "_pwmChannel", sensor.pwmChannels);
            PlayerPrefsX.SetIntArray(n + "_pwmSpeeds", sensor.pwmSpeed);
            PlayerPrefsX.SetIntArray(n + "_ledChannel", sensor.ledChannels);
            PlayerPrefsX.SetIntArray(n + "_ledRs", sensor.ledR);
            PlayerPrefsX.SetIntArray(n + "_ledGs", sensor.ledG);
            PlayerPrefsX.SetIntArray(n + "_ledBs", sensor.ledB);
        }
        // Flushes PlayerPrefs to storage once, after every sensor has been written.
        PlayerPrefs.Save();
    }

}
