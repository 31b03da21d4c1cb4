using System;
using UnityEngine;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The start of the game: does the part of the engine that Unity's player does (the scenes, the frame loop),
    /// loads "MainMenu" and reads the input device from standard input, one event a line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Game.Start();
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                Device.Run(line, Console.Out);
            }
            // The player quits: every object is destroyed (OnDestroy runs, as in Unity; settings are saved there).
            Engine.Reset();
            return 0;
        }
    }
}
