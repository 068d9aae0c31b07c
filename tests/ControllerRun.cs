// Shared by the scene tests: the controller stand-in (stubs/controller) started on its own
// /dev/ttyACM link, with every line it prints kept for the test to read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

public class ControllerRun : IDisposable
{
    static int next;
    public readonly string Path = "/dev/ttyACM" + (90 + next++ % 10);
    readonly Process process;
    readonly List<string> lines = new List<string>();

    public ControllerRun(params string[] args)
    {
        string script = System.IO.Path.Combine(Root(), "stubs", "controller", "controller.py");
        ProcessStartInfo start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string a in new[] { "-u", script, Path }.Concat(args))
            start.ArgumentList.Add(a);
        process = Process.Start(start);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        WaitFor(l => l.StartsWith("ready"), 10);
    }

    // The lines printed so far.
    public List<string> Lines
    {
        get { lock (lines) return lines.ToList(); }
    }

    public void Clear()
    {
        lock (lines) lines.Clear();
    }

    // Runs frames of the scene (when given) until a printed line matches; returns it.
    public string WaitFor(Func<string, bool> match, float seconds, SceneRun run = null)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            string found = Lines.FirstOrDefault(match);
            if (found != null)
                return found;
            if (run != null)
                run.RunFor(0.05f);
            else
                Thread.Sleep(20);
        }
        throw new TimeoutException("controller printed no such line; it printed:\n" + string.Join("\n", Lines));
    }

    // Runs frames until the program has found the controller (handshake answered, start screen done).
    public void Connect(SceneRun run)
    {
        WaitFor(l => l == "RPW2", 30, run);
        for (int i = 0; i < 200 && !run.Main.rainPOW.rainpowConnected; i++)
            run.RunFor(0.05f);
        run.RunFor(1f);
    }

    // Connects, then opens the digital (or analog) strips' panel, as a user's click on its tab.
    public LedSettings OpenStrips(SceneRun run, bool analog = false)
    {
        Clear();
        Connect(run);
        if (analog)
            run.Main.OnAnalogSelected();
        else
            run.Main.OnDigitalSelected();
        run.RunFor(0.3f);
        return run.Main.led_settings;
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        process.WaitForExit();
        File.Delete(Path);
    }

    static string Root()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(System.IO.Path.Combine(dir, "PowerGif.sln")))
            dir = System.IO.Path.GetDirectoryName(dir);
        return dir;
    }
}
