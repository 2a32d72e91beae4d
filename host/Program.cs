// Plays Unity's part: runs the project's scenes in the engine stand-in, starting with the first scene named in the arguments.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // ConfigReader reads -configFile, -title and -roundCount itself from Environment.GetCommandLineArgs.
        Scenes.SceneBuilders.RegisterAll();
        EngineLoop.Run(args.FirstOrDefault(a => a == "Menu" || a == "Game" || a == "Training") ?? "Menu");
    }
}
