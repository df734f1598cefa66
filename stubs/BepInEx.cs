// Stand-in for the plug-in loader (plug-in base class, attributes, paths, config files): plain, just what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The arguments are ignored in this stub; BepInEx keeps them as the plug-in's GUID, name
        /// and version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        /// <summary>
        /// Ignored in this stub, unlike BepInEx, which uses the GUID and flags to order and require
        /// plug-ins.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "config");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly FileIniDataParser parser = new FileIniDataParser();
        private readonly IniData data;
        private readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            // The plug-in writes Windows paths: '\' is a folder separator here too.
            ConfigFilePath = Path.GetFullPath(configPath.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            data = File.Exists(ConfigFilePath) ? parser.ReadFile(ConfigFilePath) : new IniData();
            if (saveOnInit)
            {
                Save();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out object existing) && existing is ConfigEntry<T> same)
            {
                return same;
            }
            var entry = new ConfigEntry<T>(this, section, key, defaultValue);
            entries[(section, key)] = entry;
            string stored = data.Sections.ContainsSection(section) && data[section].ContainsKey(key) ? data[section][key] : null;
            if (stored != null && TryParse(stored, out T value))
            {
                entry.SetSilently(value);
            }
            else
            {
                Store(section, key, defaultValue, description);
                Save();
            }
            return entry;
        }

        internal void Store<T>(string section, string key, T value, string description = null)
        {
            if (!data.Sections.ContainsSection(section))
            {
                data.Sections.AddSection(section);
            }
            KeyDataCollection keys = data[section];
            if (!keys.ContainsKey(key))
            {
                keys.AddKey(key);
                if (!string.IsNullOrEmpty(description))
                {
                    keys.GetKeyData(key).Comments.Add(description);
                }
            }
            keys[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            parser.WriteFile(ConfigFilePath, data, new UTF8Encoding(false));
        }

        private static bool TryParse<T>(string text, out T value)
        {
            try
            {
                Type type = typeof(T);
                object parsed = type.IsEnum ? Enum.Parse(type, text.Trim(), true) : Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
                value = (T)parsed;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                value = default;
                return false;
            }
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private T value;

        public string Section { get; }
        public string Key { get; }

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue)
        {
            this.file = file;
            Section = section;
            Key = key;
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                file.Store(Section, Key, value);
                file.Save();
            }
        }

        internal void SetSilently(T stored) => value = stored;
    }
}
