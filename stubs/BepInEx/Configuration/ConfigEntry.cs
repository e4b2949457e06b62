// Stand-in for BepInEx: bound settings, their value text and the setting-changed event arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            // Binding without a description is allowed; an empty one keeps Save free of null checks.
            Description = configDescription ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => ToText(BoxedValue, SettingType);

        // A hand-edited value that does not parse is ignored rather than losing the working one.
        public void SetSerializedValue(string value)
        {
            if (TryParse(value, SettingType, out object parsed)) BoxedValue = parsed;
        }

        internal static string ToText(object value, Type type)
        {
            if (type == typeof(Color)) return ColorUtility.ToHtmlStringRGBA((Color)value);
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            // Strings as they are, numbers in invariant culture, enums by name.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string)) value = text;
                // Unity's parser wants the leading '#' that the file leaves out.
                else if (type == typeof(Color)) { if (ColorUtility.TryParseHtmlString("#" + text, out Color color)) value = color; }
                else if (type.IsEnum) value = Enum.Parse(type, text, true);
                else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
            return value != null;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        // Only ConfigFile.Bind creates entries; the initial value is set without raising events,
        // since nothing has changed yet.
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, T value,
            ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            _value = Clamp(value);
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                // Setting the same value is not a change, so listeners and the file are left alone.
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, new SettingChangedEventArgs(this));
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private T Clamp(T value) =>
            Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }
}
