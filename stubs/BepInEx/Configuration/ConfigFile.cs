// Stand-in for BepInEx: the config file, which binds settings and reads and writes them as INI text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // A list keeps the bind order, which is the order Save writes a section's entries in.
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // Values read from the file that nothing has bound yet; kept so Save does not lose them.
        private Dictionary<ConfigDefinition, string> _orphans;
        private bool _reloading;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            _orphans = Read();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntryBase existing = _entries.Find(entry => entry.Definition.Equals(configDefinition));
            if (existing != null)
            {
                return existing as ConfigEntry<T> ?? throw new InvalidOperationException(
                    $"{configDefinition} is already bound as {existing.SettingType.Name}, not {typeof(T).Name}.");
            }
            T value = defaultValue;
            if (_orphans.TryGetValue(configDefinition, out string text) && ConfigEntryBase.TryParse(text, typeof(T), out object parsed))
                value = (T)parsed;
            _orphans.Remove(configDefinition);
            var created = new ConfigEntry<T>(this, configDefinition, defaultValue, value, configDescription);
            _entries.Add(created);
            if (SaveOnConfigSet) Save();
            return created;
        }

        public bool Remove(ConfigDefinition key)
        {
            _orphans.Remove(key);
            return _entries.RemoveAll(entry => entry.Definition.Equals(key)) > 0;
        }

        // Values are applied through each entry's setter so listeners hear about every change;
        // saving is held back because the file is the source of these values.
        public void Reload()
        {
            Dictionary<ConfigDefinition, string> read = Read();
            _reloading = true;
            try
            {
                foreach (ConfigEntryBase entry in _entries.ToList())
                {
                    if (read.TryGetValue(entry.Definition, out string text)) entry.SetSerializedValue(text);
                    read.Remove(entry.Definition);
                }
            }
            finally
            {
                _reloading = false;
            }
            // Unlike BepInEx, whose Reload ends by raising ConfigReloaded, this stub has no such
            // event, so only the per-entry and per-file SettingChanged events report reloaded
            // values.
            _orphans = read;
        }

        public void Save()
        {
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            var text = new StringBuilder();
            IEnumerable<string> sections = _entries.Select(entry => entry.Definition.Section)
                .Concat(_orphans.Keys.Select(key => key.Section)).Distinct().OrderBy(name => name, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.AppendLine("[" + section + "]").AppendLine();
                foreach (ConfigEntryBase entry in _entries.Where(entry => entry.Definition.Section == section))
                {
                    string description = entry.Description.Description;
                    if (!string.IsNullOrEmpty(description))
                        foreach (string line in description.Replace("\r\n", "\n").Split('\n'))
                            text.AppendLine("## " + line);
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + ConfigEntryBase.ToText(entry.DefaultValue, entry.SettingType));
                    if (entry.Description.AcceptableValues != null)
                        text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    else if (entry.SettingType.IsEnum)
                        text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                    text.AppendLine(entry.Definition.Key + " = " + entry.GetSerializedValue()).AppendLine();
                }
                foreach (KeyValuePair<ConfigDefinition, string> orphan in _orphans.Where(pair => pair.Key.Section == section))
                    text.AppendLine(orphan.Key.Key + " = " + orphan.Value).AppendLine();
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet && !_reloading) Save();
        }

        // A missing file reads as empty, which is what a first run looks like.
        private Dictionary<ConfigDefinition, string> Read()
        {
            var values = new Dictionary<ConfigDefinition, string>();
            if (!File.Exists(ConfigFilePath)) return values;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                values[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
            return values;
        }
    }
}
