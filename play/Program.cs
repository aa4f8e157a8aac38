// The start: a console host that does the engine's part for the game. It loads the game's scenes
// (Scenes.cs) and prefabs (Assets.cs), steps frames of simulated time, and reads the device's lines
// from standard input (Device.cs).
//
//   dotnet run --project play [-- --prefs FILE] [--settings FILE] [--flags no-ads,no-gmg,no-promo]
using System;
using System.Collections.Generic;
using System.IO;
using LordaRel;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string prefs = "opencity.prefs";
        string settings = Path.Combine(AppContext.BaseDirectory, "ads.settings");
        List<string> flags = new List<string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--prefs")
                prefs = args[i + 1];
            else if (args[i] == "--settings")
                settings = args[i + 1];
            else if (args[i] == "--flags")
                flags.AddRange(args[i + 1].Split(','));
        }

        Start(prefs, settings, flags);
        string line;
        while ((line = Console.ReadLine()) != null && Device.Run(line))
        {
        }
        Engine.Quit();
        return 0;
    }

    /// <summary>
    /// A fresh engine with the game's assets and scenes, the ad settings and the preferences file,
    /// and the first scene loaded.
    /// </summary>
    public static void Start(string prefsFile, string settingsFile, IEnumerable<string> flags)
    {
        Engine.Reset(1280, 720, 320, prefsFile);
        CxApi.Settings = Settings.Read(settingsFile, flags);
        Assets.Make();
        Scenes.Register();
        Engine.LoadLevel("MainMenu");
        Engine.Step();
    }
}
