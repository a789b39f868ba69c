// Stand-in for Xam.Plugins.Settings (not served here): the phone's key/value settings store,
// kept in a file under the user's local application data so that values outlive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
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
        public static ISettings Current { get; } = new FileSettings();

        private class FileSettings : ISettings
        {
            /// <summary>
            /// Every get and set reads and rewrites this one JSON file in full, whereas the library
            /// keeps values in the platform's own preference store.
            /// </summary>
            private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Plugin.Settings", "Settings.json");

            public string GetValueOrDefault(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

            public bool GetValueOrDefault(string key, bool defaultValue) => Read().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;

            public bool AddOrUpdateValue(string key, string value)
            {
                lock (this)
                {
                    var values = Read();
                    if (value == null)
                        values.Remove(key);
                    else
                        values[key] = value;
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                    return true;
                }
            }

            public bool AddOrUpdateValue(string key, bool value) => AddOrUpdateValue(key, value.ToString());

            private Dictionary<string, string> Read()
            {
                lock (this)
                {
                    return File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
            }
        }
    }
}
