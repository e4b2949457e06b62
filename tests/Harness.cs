using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

// The plugin and the stand-ins keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlbeRel.ScrubbedTitleScreen.Tests
{
    /// <summary>
    /// Starts the stand-in game with a fresh BepInEx config folder and loads the plugin as BepInEx
    /// does. Afterwards the plugin is unloaded, and nothing may have thrown inside the game loop.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        protected const string ConfigName = Plugin.Guid + ".cfg";
        protected readonly string Folder;
        protected BaseUnityPlugin Loaded;
        private readonly TextWriter _error = System.Console.Error;
        private readonly StringWriter _warnings = new StringWriter();

        protected Harness()
        {
            ValheimStandIn.Reset();
            Chainloader.Reset();
            Folder = Directory.CreateTempSubdirectory("sts-test-").FullName;
            Paths.ConfigPath = Folder;
            System.Console.SetError(_warnings);
        }

        protected string Warnings => _warnings.ToString();
        protected string ConfigText => File.ReadAllText(Path.Combine(Folder, ConfigName));
        protected static string Screen => StandIn.Describe();

        /// <summary>The title screen first, then the plugin, as the README's start runs it.</summary>
        protected void Start(string config = null, params string[] characters)
        {
            if (config != null) Write(ConfigName, config);
            foreach (string character in characters) ValheimStandIn.AddCharacter(character);
            // The first character named is the one played most recently.
            if (characters.Length > 0) PlatformPrefs.SetString("profile", characters[0].ToLowerInvariant());
            ValheimStandIn.StartGame();
            StandIn.Step();
            LoadPlugin();
        }

        protected void LoadPlugin()
        {
            Loaded = Chainloader.LoadPlugins(typeof(Plugin).Assembly).Single();
            StandIn.Step(2);
        }

        protected void Unload()
        {
            UnityEngine.Object.Destroy(Loaded);
            StandIn.Step();
            Loaded = null;
        }

        /// <summary>A setting as a configuration manager reaches it: the plugin's own entry.</summary>
        protected ConfigEntry<T> Setting<T>(string section, string key) =>
            ((ConfigFile)AccessTools.Property(typeof(BaseUnityPlugin), "Config").GetValue(Loaded)).Bind(section, key, default(T));

        /// <summary>The page entry or image, then Join, then the frames the connection takes.</summary>
        protected void JoinFromTitle(string entry)
        {
            Click(entry);
            Click("Text \"Join\"", 30);
        }

        /// <summary>The game's own join: the address queued, then Start on the character selection.</summary>
        protected static void JoinThroughTheGame(string address)
        {
            ZSteamMatchmaking.instance.QueueServerJoin(address);
            StandIn.Step();
            Press(KeyCode.Return, 30);
        }

        protected void Click(string fragment, int frames = 2)
        {
            Vector2 centre = Centre(fragment);
            StandIn.Click(centre.x, centre.y);
            StandIn.Step(frames);
        }

        protected static void Press(KeyCode key, int frames = 2)
        {
            StandIn.PressKey(key);
            StandIn.Step(frames);
        }

        protected static string Type(string line)
        {
            string printed = ValheimStandIn.RunConsole(line);
            StandIn.Step();
            return printed;
        }

        /// <summary>The centre, in screen pixels, of the first drawn graphic whose line holds the fragment.</summary>
        protected static Vector2 Centre(string fragment)
        {
            string screen = Screen;
            string line = screen.Split('\n').FirstOrDefault(item => item.Contains(fragment)) ??
                throw new Xunit.Sdk.XunitException("Not on screen: " + fragment + "\n" + screen);
            Match area = Regex.Match(line, @"at \((-?\d+),(-?\d+) (\d+)x(\d+)\)");
            return new Vector2(float.Parse(area.Groups[1].Value) + float.Parse(area.Groups[3].Value) / 2f,
                float.Parse(area.Groups[2].Value) + float.Parse(area.Groups[4].Value) / 2f);
        }

        protected string Write(string relative, string text)
        {
            string path = Path.Combine(Folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A PNG whose pixel (x, y), y counted from the top, has the colour 0xRRGGBBAA.</summary>
        protected void Png(string relative, int width, int height, Func<int, int, uint> colour)
        {
            var pixels = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(colour(x, y)))
                        .CopyTo(pixels, (y * width + x) * 4);
            string path = Path.Combine(Folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var stream = File.Create(path);
            new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
        }

        protected void Png(string relative, int width, int height, uint colour) => Png(relative, width, height, (x, y) => colour);

        /// <summary>A mono 16-bit WAV of silence.</summary>
        protected void Wav(string relative, float seconds, int rate = 44100)
        {
            int samples = (int)(seconds * rate);
            string path = Path.Combine(Folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var writer = new BinaryWriter(File.Create(path));
            writer.Write("RIFF"u8.ToArray());
            writer.Write(36 + samples * 2);
            writer.Write("WAVEfmt "u8.ToArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8.ToArray());
            writer.Write(samples * 2);
            writer.Write(new byte[samples * 2]);
        }

        public void Dispose()
        {
            try
            {
                if (Loaded) Unload();
            }
            finally
            {
                var thrown = StandIn.Exceptions.ToList();
                ValheimStandIn.Reset();
                Chainloader.Reset();
                System.Console.SetError(_error);
                Directory.Delete(Folder, true);
                Assert.Empty(thrown);
            }
        }
    }
}
