// Stand-in for Xam.Plugins.Settings (not served by any registry here): string and bool settings
// kept in a file in the local application data folder, so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Holds only the string and bool overloads. The plugin's ISettings also covers other value
    /// types and has Remove, Clear and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> ms_lazySettings = new Lazy<ISettings>(() => new FileSettings(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Settings.json")));

        public static ISettings Current => ms_lazySettings.Value;
    }

    /// <summary>Settings read from and written through to one JSON file.</summary>
    internal class FileSettings : ISettings
    {
        private readonly string m_strPath;
        private readonly object m_oLock = new object();

        public FileSettings(string strPath)
        {
            m_strPath = strPath;
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Read().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            return Read().TryGetValue(key, out string value) ? bool.Parse(value) : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (m_oLock)
            {
                Dictionary<string, string> values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(m_strPath));
                File.WriteAllText(m_strPath, JsonConvert.SerializeObject(values));
            }
            return true;
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return AddOrUpdateValue(key, value.ToString());
        }

        private Dictionary<string, string> Read()
        {
            lock (m_oLock)
            {
                return File.Exists(m_strPath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(m_strPath))
                    : new Dictionary<string, string>();
            }
        }
    }
}
