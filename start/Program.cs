// The start: Unity's part for this game. It registers the scenes, loads scene 0 and runs frames in
// real time until Application.Quit; each line of standard input is a tap (see Taps).
using System;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        var input = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string tap = line;
                EngineHost.Post(() => Taps.Run(tap));
            }
        });
        input.IsBackground = true;
        input.Start();
        EngineHost.Run();
    }
}
