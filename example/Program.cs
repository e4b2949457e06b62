// The example host: plays BepInEx's and the player's part around the stand-in game. It sets the config
// folder, starts the title screen, loads the plugin as BepInEx does, then reads commands from standard
// input and prints what the screen shows after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

internal static class Program
{
    private const string Usage =
        "Usage: Example [config folder] [--server host:port] [--password text] [--character name]...\n" +
        "Then one command per line: move X Y | click X Y | key NAME | wait N | anything else goes to the game's console.";

    private static int Main(string[] args)
    {
        // Any argument that is not a recognised flag replaces this folder, so the last bare
        // argument wins; a flag given last, with no value after it, fails its when clause and
        // falls to default, becoming the folder.
        string folder = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        string server = null, password = "";
        var characters = new List<string>();
        for (int index = 0; index < args.Length; index++)
        {
            switch (args[index])
            {
                case "--server" when index + 1 < args.Length: server = args[++index]; break;
                case "--password" when index + 1 < args.Length: password = args[++index]; break;
                case "--character" when index + 1 < args.Length: characters.Add(args[++index]); break;
                // Help is printed before any setup, and arguments after it are never read.
                case "--help": System.Console.WriteLine(Usage); return 0;
                default: folder = Path.GetFullPath(args[index]); break;
            }
        }
        // Falls back to one character so characters[0] below always exists.
        if (characters.Count == 0) characters.Add("Viking");

        // Must be set before plugins load, because the plugin base class builds its .cfg path from
        // it in its constructor.
        Paths.ConfigPath = folder;
        Directory.CreateDirectory(folder);
        if (server != null) ValheimStandIn.RegisterServer(server, password);
        foreach (string name in characters) ValheimStandIn.AddCharacter(name);
        // The first character named is the one played most recently.
        PlatformPrefs.SetString("profile", characters[0].ToLowerInvariant());
        ValheimStandIn.StartGame();
        // One step before loading means the plugin arrives after the title screen has started, the
        // case Plugin.Awake handles by applying its work itself.
        StandIn.Step();
        List<BaseUnityPlugin> plugins = Chainloader.LoadPlugins(Assembly.Load("ScrubbedTitleScreen"));
        StandIn.Step(5);
        Print("loaded", "");

        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            // Empty entries are removed, so repeated spaces make no empty words and a blank line
            // is skipped.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            string printed = "";
            // A malformed command, such as "move 10" or "move a b", fails here and goes to the
            // game's console instead.
            if (words[0] == "move" && words.Length == 3 && Number(words[1], out float x) && Number(words[2], out float y))
            {
                StandIn.MovePointer(x, y);
                StandIn.Step(2);
            }
            else if (words[0] == "click" && words.Length == 3 && Number(words[1], out x) && Number(words[2], out y))
            {
                StandIn.Click(x, y);
                StandIn.Step(2);
            }
            else if (words[0] == "key" && words.Length == 2 && Enum.TryParse(words[1], true, out KeyCode key))
            {
                StandIn.PressKey(key);
                StandIn.Step(2);
            }
            else if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], out int frames) && frames >= 0)
                StandIn.Step(frames);
            else
            {
                printed = ValheimStandIn.RunConsole(line.Trim());
                StandIn.Step();
            }
            Print(line.Trim(), printed);
        }

        // Unity destroys objects at the end of a frame, so the step after this lets each plugin's
        // OnDestroy run before the last screen is printed.
        foreach (BaseUnityPlugin plugin in plugins) UnityEngine.Object.Destroy(plugin);
        StandIn.Step();
        Print("unloaded", "");
        return 0;
    }

    /// <summary>
    /// Invariant culture reads "1.5" as one and a half on any system locale; Float also accepts a
    /// sign and an exponent.
    /// </summary>
    private static bool Number(string text, out float value) =>
        float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

    private static void Print(string command, string console)
    {
        System.Console.WriteLine("> " + command);
        // Multi-line console output gets the prefix on every line, so "a\nb" prints as "Console:
        // a" and "Console: b"; no output prints nothing.
        if (console.Length > 0) System.Console.WriteLine("Console: " + console.Replace("\n", "\nConsole: "));
        System.Console.Write(StandIn.Describe());
        System.Console.WriteLine();
    }
}
