// Stand-in for the game Valheim: character profiles, where their files live, and the platform
// preferences (kept in memory; "profile" is the file name of the character used last).
using System.Collections.Generic;

public static class FileHelpers
{
    public enum FileSource
    {
        Local = 1
    }
}

public class PlayerProfile
{
    public FileHelpers.FileSource m_fileSource;

    private readonly string m_filename;
    private readonly string m_playerName;
    private readonly long m_playerID;

    internal PlayerProfile(string filename, string playerName, long playerId, FileHelpers.FileSource fileSource)
    {
        m_filename = filename;
        m_playerName = playerName;
        m_playerID = playerId;
        m_fileSource = fileSource;
    }

    public long GetPlayerID() => m_playerID;
    public string GetFilename() => m_filename;
    public string GetName() => m_playerName;
}

public static class PlatformPrefs
{
    private static readonly Dictionary<string, string> s_values = new Dictionary<string, string>();

    public static string GetString(string key, string defaultValue) =>
        s_values.TryGetValue(key, out string value) ? value : defaultValue;

    public static void SetString(string key, string value) => s_values[key] = value;

    internal static void ResetStatics() => s_values.Clear();
}
