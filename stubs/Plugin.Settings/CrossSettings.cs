// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which is not served here.
// Values persist as JSON, one file per settings file name, in the folder named by CYROTRO_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string PathOf(string fileName)
        {
            var folder = Environment.GetEnvironmentVariable("CYROTRO_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyroTro");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, (fileName ?? "settings") + ".json");
        }

        static Dictionary<string, string> Load(string fileName)
        {
            var path = PathOf(fileName);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        static bool Save(string key, string value, string fileName)
        {
            var values = Load(fileName);
            values[key] = value;
            File.WriteAllText(PathOf(fileName), JsonConvert.SerializeObject(values));
            return true;
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) =>
            Load(fileName).TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) =>
            Load(fileName).TryGetValue(key, out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Save(key, value.ToString(), fileName);

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Save(key, value, fileName);
    }
}
