// The start: builds the scene that Unity would load, then runs the frame loop until Application.Quit
// (Escape) or Ctrl+C.
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scene.Build();
        Engine.Run(60);
    }
}
