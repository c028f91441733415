// Stand-in for BepInEx's settings (BepInEx.Configuration): a ConfigFile binds entries, reads their
// values from the file or takes the defaults, clamps them to an AcceptableValueRange, and writes the
// file ([Section] and `Key = value` lines); setting Value writes it and raises SettingChanged.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// There is no check that min is below max; the real AcceptableValueRange throws an
        /// ArgumentException when it is not.
        /// </summary>
        public AcceptableValueRange(T min, T max) { MinValue = min; MaxValue = max; }
        internal override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public KeyboardShortcut(KeyCode key) { MainKey = key; }
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey);
        public override string ToString() => MainKey.ToString();
        /// <summary>
        /// Reads a single key name only; the real KeyboardShortcut also takes modifier keys joined
        /// by '+', which here gives KeyCode.None, and IsDown above ignores modifiers likewise.
        /// </summary>
        public static KeyboardShortcut Deserialize(string text) =>
            Enum.TryParse(text.Trim(), out KeyCode key) ? new KeyboardShortcut(key) : new KeyboardShortcut(KeyCode.None);
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; internal set; }
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract object BoxedValue { get; set; }
        internal abstract Type SettingType { get; }

        internal string Text
        {
            get => BoxedValue is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : BoxedValue.ToString();
            set
            {
                try
                {
                    object v = SettingType == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(value)
                        : SettingType.IsEnum ? Enum.Parse(SettingType, value.Trim(), true)
                        : Convert.ChangeType(value.Trim(), SettingType, CultureInfo.InvariantCulture);
                    BoxedValue = v;
                }
                catch (Exception) { }
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        public T DefaultValue { get; internal set; }
        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                var v = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (EqualityComparer<T>.Default.Equals(this.value, v)) return;
                this.value = v;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => value; set => Value = (T)value; }
        internal override Type SettingType => typeof(T);
        internal void Load(T v) => value = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;
    }

    public sealed class ConfigFile
    {
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string path, bool saveOnInit)
        {
            ConfigFilePath = path;
            // saveOnInit is ignored, so no file is written until an entry is bound; the real
            // ConfigFile saves at once when it is true.
            Reload();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry != null) return entry;
            entry = new ConfigEntry<T> { ConfigFile = this, Section = section, Key = key, Description = description, DefaultValue = defaultValue };
            entry.Load(defaultValue);
            if (read.TryGetValue((section, key), out var text)) { var old = SaveOnConfigSet; SaveOnConfigSet = false; entry.Text = text; SaveOnConfigSet = old; }
            entries.Add(entry);
            Save();
            return entry;
        }

        // Rereads the file; bound entries take the values it holds.
        public void Reload()
        {
            read = new Dictionary<(string, string), string>();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("#") || line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            var old = SaveOnConfigSet;
            SaveOnConfigSet = false;
            foreach (var e in entries) if (read.TryGetValue((e.Section, e.Key), out var text)) e.Text = text;
            SaveOnConfigSet = old;
        }

        public void Save()
        {
            if (!SaveOnConfigSet) return;
            var text = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var e in section)
                {
                    // Only the description is written above each key; the real file also notes
                    // each setting's type, default and acceptable values, under a header naming
                    // the plugin.
                    if (!string.IsNullOrEmpty(e.Description?.Description)) text.Append("## ").Append(e.Description.Description).Append('\n');
                    text.Append(e.Key).Append(" = ").Append(e.Text).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
