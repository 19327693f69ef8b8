// Stand-in for the BepInEx loader's settings file (BepInEx.Configuration): a "[section]" and
// "key = value" text file, each setting written with its description and default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // A setting the file holds takes the file's value; one it lacks is written there.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            _entries.Add(entry);
            Dictionary<string, string> values = ReadFile();
            if (values.TryGetValue(entry.Section + "\n" + entry.Key, out string text))
                entry.SetText(text);
            Save(values);
            return entry;
        }

        public void Reload()
        {
            Dictionary<string, string> values = ReadFile();
            foreach (ConfigEntryBase entry in _entries)
                if (values.TryGetValue(entry.Section + "\n" + entry.Key, out string text))
                    entry.SetText(text);
        }

        private Dictionary<string, string> ReadFile()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(ConfigFilePath)) return values;
            string section = "";
            foreach (string line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    values[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return values;
        }

        // Writes every bound entry, and keeps the file's settings that are not bound (yet).
        private void Save(Dictionary<string, string> values)
        {
            foreach (ConfigEntryBase entry in _entries)
                values.Remove(entry.Section + "\n" + entry.Key);
            var text = new StringBuilder();
            foreach (string section in _entries.Select(e => e.Section).Concat(values.Keys.Select(k => k.Split('\n')[0]))
                         .Distinct().OrderBy(n => n, StringComparer.Ordinal))
            {
                text.AppendLine($"[{section}]").AppendLine();
                foreach (KeyValuePair<string, string> orphan in values.Where(v => v.Key.StartsWith(section + "\n")))
                    text.AppendLine(orphan.Key.Substring(section.Length + 1) + " = " + orphan.Value).AppendLine();
                foreach (ConfigEntryBase entry in _entries.Where(e => e.Section == section))
                {
                    text.AppendLine("## " + entry.Description.Description);
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + entry.DefaultText);
                    if (entry.Description.AcceptableValues != null)
                        text.AppendLine("# Acceptable value range: " + entry.Description.AcceptableValues);
                    text.AppendLine(entry.Key + " = " + entry.Text).AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        internal override object Clamp(object value) =>
            ((T)value).CompareTo(MinValue) < 0 ? MinValue : ((T)value).CompareTo(MaxValue) > 0 ? MaxValue : value;

        public override string ToString() => $"From {ConfigEntryBase.ToText(MinValue)} to {ConfigEntryBase.ToText(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract Type SettingType { get; }
        internal abstract string Text { get; }
        internal abstract string DefaultText { get; }

        // Leaves the value as it was when the text does not parse.
        internal abstract void SetText(string text);

        internal static string ToText(object value) => value switch
        {
            float f => f.ToString(CultureInfo.InvariantCulture),
            bool b => b ? "true" : "false",
            _ => value.ToString(),
        };

        /// <summary>
        /// Only string, float, bool, KeyCode and KeyboardShortcut are parsed here, so any other
        /// type, such as int, keeps its value. BepInEx also converts int, double, enums and other
        /// types.
        /// </summary>
        internal static bool TryParse(Type type, string text, out object value)
        {
            value = null;
            if (type == typeof(string)) value = text;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) value = f;
            else if (type == typeof(bool) && bool.TryParse(text, out bool b)) value = b;
            else if (type == typeof(KeyCode) && Enum.TryParse(text, out KeyCode k) && Enum.IsDefined(typeof(KeyCode), k)) value = k;
            else if (type == typeof(KeyboardShortcut) && KeyboardShortcut.TryParse(text, out KeyboardShortcut s)) value = s;
            return value != null;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T _default;
        private T _value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            _default = defaultValue;
            Value = defaultValue;
        }

        // A range clamps every value set, from code or from the file.
        public T Value
        {
            get => _value;
            set => _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        public override Type SettingType => typeof(T);
        internal override string Text => ToText(_value);
        internal override string DefaultText => ToText(_default);

        internal override void SetText(string text)
        {
            if (TryParse(typeof(T), text, out object value)) Value = (T)value;
        }
    }

    // Written "LeftAlt + G": the keys held first, the key pressed last.
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(params KeyCode[] keys)
        {
            _keys = keys;
        }

        /// <summary>
        /// The main key is the last key here, unlike BepInEx, whose constructor takes the main key
        /// first and which writes it first, as in "G + LeftAlt".
        /// </summary>
        public KeyCode MainKey => _keys == null || _keys.Length == 0 ? KeyCode.None : _keys[_keys.Length - 1];

        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && _keys.All(Input.GetKey);

        public override string ToString() => _keys == null ? "" : string.Join(" + ", _keys);

        internal static bool TryParse(string text, out KeyboardShortcut shortcut)
        {
            shortcut = Empty;
            var keys = new List<KeyCode>();
            foreach (string part in text.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Enum.TryParse(part.Trim(), out KeyCode key) || !Enum.IsDefined(typeof(KeyCode), key)) return false;
                keys.Add(key);
            }
            shortcut = new KeyboardShortcut(keys.ToArray());
            return true;
        }
    }
}
