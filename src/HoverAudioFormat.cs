/*
 * Resolves a configured hover sound to a file path and maps file extensions to Unity audio types.
 * Describe combines both steps into one diagnostic line and turns any exception into "invalid file
 * path".
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class HoverAudioFormat
    {
        // Resolve an extensionless configured file to a playable sibling;
        // exact paths remain strict when no supported sibling exists.
        internal static string Resolve(string configured)
        {
            if (string.IsNullOrWhiteSpace(configured)) return "";
            // Relative paths are taken from the BepInEx config folder; GetFullPath throws on
            // malformed paths, which Describe catches.
            string path = Path.GetFullPath(Path.IsPathRooted(configured.Trim()) ? configured.Trim() : Path.Combine(BepInEx.Paths.ConfigPath, configured.Trim()));
            // A path with any extension is returned as is, even when the file is missing or the
            // extension is unsupported.
            if (Path.HasExtension(path)) return path;
            // The extensions are tried in this priority order. For "hover" with hover.ogg and
            // HOVER.WAV present, the case-insensitive .wav match wins before .ogg is tried.
            foreach (string extension in new[] { ".wav", ".ogg", ".mp3" })
            {
                string exact = path + extension;
                if (File.Exists(exact)) return exact;
                string directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory)) continue;
                string name = Path.GetFileName(path) + extension;
                // Sorting ordinally makes the pick deterministic when several names differ only by
                // case.
                var match = Directory.GetFiles(directory).OrderBy(p => p, StringComparer.Ordinal).FirstOrDefault(p =>
                    string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase));
                if (match is not null) return match;
            }
            // With no sibling found, the extensionless path is returned, and Describe then usually
            // reports it as not found.
            return path;
        }

        // Describes the configured audio file for configuration diagnostics.
        internal static string Describe(string configured, float startSeconds)
        {
            try
            {
                string path = Resolve(configured);
                if (path.Length == 0) return "off";
                string name = Path.GetFileName(path);
                if (!File.Exists(path)) return name + " (not found; cached audio may remain)";
                if (!TryGetType(path, out _)) return name + " (unsupported format)";
                return name + "; start at " + startSeconds.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " s";
            }
            catch
            {
                return "invalid file path";
            }
        }

        // Maps a path's extension to the audio type used for loading it.
        internal static bool TryGetType(string path, out AudioType type)
        {
            // The extension is lowercased, so ".WAV" maps to WAV; a null path yields an empty
            // extension and returns false.
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".mp3": case ".mp2": type = AudioType.MPEG; return true;
                case ".wav": case ".wave": type = AudioType.WAV; return true;
                case ".ogg": case ".oga": type = AudioType.OGGVORBIS; return true;
                default: type = AudioType.UNKNOWN; return false;
            }
        }
    }
}
