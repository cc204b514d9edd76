// Stand-in for BepInEx's BepInEx.Configuration types (ConfigFile, ConfigEntry, ConfigDescription,
// AcceptableValueRange) of the game's plug-in loader: settings read from and written to a .cfg
// text file (sections, "## description" comments, "Key = Value"), so a user can edit them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly BepInPlugin _owner;
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        /// <summary>Values in the file that no Bind has asked for yet (kept when the file is written).</summary>
        private readonly Dictionary<(string Section, string Key), string> _unbound = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            _path = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(_path)) Read();
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The setting's entry: the value in the file when there is a readable one, else the
        /// default, clamped to the acceptable values. The file is written afterwards.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Unlike BepInEx, this Bind has no check that refuses a type the config system cannot
            // convert, writes the file on every new entry because there is no SaveOnConfigSet
            // switch, and drops an unreadable file value without the warning BepInEx logs.
            if (_entries.TryGetValue((section, key), out ConfigEntryBase known)) return (ConfigEntry<T>)known;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_unbound.Remove((section, key), out string text) && TryParse(text, typeof(T), out object value))
            {
                entry.SetSilently((T)value);
            }
            _entries[(section, key)] = entry;
            Save();
            return entry;
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals <= 0) continue;
                _unbound[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        internal void Save()
        {
            var text = new StringBuilder();
            text.AppendLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version);
            text.AppendLine("## Plugin GUID: " + _owner.GUID);
            text.AppendLine();
            IEnumerable<string> sections = _entries.Keys.Select(k => k.Section).Concat(_unbound.Keys.Select(k => k.Section)).Distinct();
            foreach (string section in sections.OrderBy(s => s, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section + "]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in _entries.Values.Where(e => e.Section == section).OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    entry.WriteTo(text);
                    text.AppendLine();
                }
                foreach (KeyValuePair<(string Section, string Key), string> kv in _unbound.Where(u => u.Key.Section == section).OrderBy(u => u.Key.Key, StringComparer.Ordinal))
                {
                    text.AppendLine(kv.Key.Key + " = " + kv.Value);
                    text.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString().TrimEnd() + Environment.NewLine);
        }

        internal static string Format(object value)
        {
            if (value is bool b) return b ? "true" : "false";
            if (value is IFormattable formattable) return formattable.ToString(null, CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static bool TryParse(string text, Type type, out object value)
        {
            try
            {
                if (type.IsEnum) value = Enum.Parse(type, text, true);
                else if (type == typeof(bool)) value = bool.Parse(text);
                else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                value = null;
                return false;
            }
        }
    }

    /// <summary>What a ConfigEntry of any type tells the file.</summary>
    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, string section, string key, Type settingType, object defaultValue, ConfigDescription description)
        {
            File = file;
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal ConfigFile File { get; }

        internal string Section { get; }

        internal string Key { get; }

        internal Type SettingType { get; }

        internal object DefaultValue { get; }

        internal ConfigDescription Description { get; }

        internal abstract object BoxedValue { get; }

        internal void WriteTo(StringBuilder text)
        {
            if (!string.IsNullOrEmpty(Description.Description))
            {
                foreach (string line in Description.Description.Split('\n'))
                {
                    text.AppendLine("## " + line.TrimEnd('\r'));
                }
            }
            text.AppendLine("# Setting type: " + SettingType.Name);
            text.AppendLine("# Default value: " + ConfigFile.Format(DefaultValue));
            if (Description.AcceptableValues != null)
            {
                text.AppendLine(Description.AcceptableValues.ToDescriptionString());
            }
            else if (SettingType.IsEnum)
            {
                // BepInEx also writes a line explaining how to combine several names for a [Flags]
                // enum, which this stub leaves out.
                text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
            }
            text.AppendLine(Key + " = " + ConfigFile.Format(BoxedValue));
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, typeof(T), defaultValue, description)
        {
            SetSilently(defaultValue);
        }

        /// <summary>The setting; a new value is clamped to the acceptable values and written to the file.</summary>
        public T Value
        {
            get => _value;
            // Unlike BepInEx, no SettingChanged event is raised on a change; only the file is
            // saved.
            set
            {
                T old = _value;
                SetSilently(value);
                if (!EqualityComparer<T>.Default.Equals(old, _value)) File.Save();
            }
        }

        internal override object BoxedValue => _value;

        internal void SetSilently(T value)
        {
            _value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        internal string Description { get; }

        internal AcceptableValueBase AcceptableValues { get; }
    }

    /// <summary>A limit on a setting's values.</summary>
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);

        /// <summary>The comment line that states the limit in the file.</summary>
        internal abstract string ToDescriptionString();
    }

    /// <summary>Values from MinValue to MaxValue, both included; others are clamped to the nearer end.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue has to be at least minValue.", nameof(maxValue));
            _min = minValue;
            _max = maxValue;
        }

        internal override object Clamp(object value)
        {
            if (_min.CompareTo(value) > 0) return _min;
            if (_max.CompareTo(value) < 0) return _max;
            return value;
        }

        internal override string ToDescriptionString()
            => "# Acceptable value range: From " + ConfigFile.Format(_min) + " to " + ConfigFile.Format(_max);
    }
}
