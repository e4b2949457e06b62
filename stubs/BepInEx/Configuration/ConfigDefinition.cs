// Stand-in for BepInEx: a setting's section and key, which identify it within a config file.
using System;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        // Value equality, so a definition built from the file's text finds the entry bound in code.
        public bool Equals(ConfigDefinition other) =>
            other != null && string.Equals(Section, other.Section, StringComparison.Ordinal) &&
            string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        public override int GetHashCode()
        {
            unchecked
            {
                return (StringComparer.Ordinal.GetHashCode(Section ?? "") * 397) ^ StringComparer.Ordinal.GetHashCode(Key ?? "");
            }
        }

        public override string ToString() => Section + "." + Key;
    }
}
