// The start without a controller: the waiting start screen, then Escape quits.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsWaitingScreenAndEscapeQuits()
    {
        // Default run: fresh prefs and one CPU sensor at 40 °C; disposing it restores the console
        // and deletes both temporary folders.
        using (SceneRun run = new SceneRun())
        {
            StartScreen start = run.Scripts.GetComponent<StartScreen>();
            HashSet<string> shown = new HashSet<string>();
            // Thirty samples 0.1 s apart cover about three seconds, so the set collects each text
            // the waiting animation shows.
            for (int i = 0; i < 30; i++)
            {
                run.RunFor(0.1f);
                shown.Add(start.waitingText.text);
            }

            Assert.Contains("Waiting for RainPOW 2", shown);
            Assert.Contains("Waiting for RainPOW 2.", shown);
            Assert.Contains("Waiting for RainPOW 2..", shown);
            Assert.True(start.waitingGO.activeInHierarchy);
            Assert.False(start.startAbdecker.activeInHierarchy);
            Assert.False(start.digitalButton.gameObject.activeInHierarchy);
            Assert.True(start.RainpowCamera.GetComponent<ApplyImageEffect>().enabled);
            Main main = run.Main;
            // No panel of the main program may be visible while waiting; the panel's name labels
            // any failure.
            foreach (GameObject panel in new[] { main.commonGO, main.mainMenuGO, main.ledstripesGO, main.fanpumpsGO,
                main.ntcsGO, main.monitorGO, main.anwendenGO, main.dialogSendenGO, main.colorpickerGO })
                Assert.False(panel.activeInHierarchy, panel.name);
            Assert.True(Screen.width >= 1024 && Screen.height >= 768);
            // The console output captured by SceneRun must hold no exception text.
            Assert.DoesNotContain("Exception", run.Output);

            Assert.False(Engine.QuitRequested);
            // Escape held down for a single tick must set the quit request.
            Input.keysDown.Add(KeyCode.Escape);
            Engine.Tick();
            Assert.True(Engine.QuitRequested);
        }
    }
}
