// Shared by the scene tests: a fresh start of the program (its own prefs and hwmon folders, the engine
// reset, the scene built as the start builds it), frames at ~60 fps, and the captured console output.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneRun : IDisposable
{
    public readonly string Config = Temp(), Hwmon = Temp();
    public GameObject Scripts;
    public Main Main;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    // hwmon: one CPU sensor at 40 °C unless false (then no sensor); tests may add more with Sensor
    // before the first 0.5 s of frames, when the monitor reads them.
    public SceneRun(bool hwmon = true)
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);
        Environment.SetEnvironmentVariable("HWMON_ROOT", Hwmon);
        if (hwmon)
            Sensor(0, "coretemp", 1, "Core 0", 40000);
        Console.SetOut(TextWriter.Synchronized(output));
        Restart();
    }

    public string Output => output.ToString();

    // Quits and starts the program again, keeping its prefs (static lists start empty, as in a new process).
    public void Restart()
    {
        if (Scripts != null)
            Engine.Shutdown();
        Engine.Reset();
        TempSensoren.sensoren.Clear();
        foreach (FieldInfo f in typeof(Effekte).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            ((IList)f.GetValue(null)).Clear();
        Scripts = Scene.Build();
        Main = Scripts.GetComponent<Main>();
    }

    public void RunFor(float seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            Engine.Tick();
            Thread.Sleep(16);
        }
    }

    // A user types into a field (or moves a control) and its binding calls the handler.
    public void Type(UnityEngine.UI.InputField field, string text, Action handler)
    {
        field.text = text;
        handler();
        RunFor(0.2f);
    }

    // Writes temperature sensor k of hwmon folder n (millidegrees Celsius).
    public void Sensor(int n, string chip, int k, string label, int millidegrees)
    {
        string dir = Directory.CreateDirectory(Path.Combine(Hwmon, "hwmon" + n)).FullName;
        File.WriteAllText(Path.Combine(dir, "name"), chip + "\n");
        File.WriteAllText(Path.Combine(dir, "temp" + k + "_label"), label + "\n");
        File.WriteAllText(Path.Combine(dir, "temp" + k + "_input"), millidegrees + "\n");
    }

    public static T Child<T>(Component parent, string name) where T : Component
    {
        return parent.transform.Find(name).GetComponent<T>();
    }

    // The audio plugin stand-in plays this sound file from its next start (null: no sound device).
    // It reads the variable with the C library's getenv, which .NET's own setter leaves unchanged.
    public void Sound(byte[] pcm)
    {
        string path = Path.Combine(Config, "sound.pcm");
        if (pcm == null)
        {
            unsetenv("AUDIOVOLUME_PCM");
            return;
        }
        File.WriteAllBytes(path, pcm);
        setenv("AUDIOVOLUME_PCM", path, 1);
    }

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")]
    static extern int unsetenv(string name);

    public void Dispose()
    {
        Sound(null);
        Engine.Shutdown();
        Engine.Reset();
        Console.SetOut(console);
        Directory.Delete(Config, true);
        Directory.Delete(Hwmon, true);
    }

    static string Temp()
    {
        return Directory.CreateTempSubdirectory("scene").FullName;
    }
}
