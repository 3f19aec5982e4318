// Stand-in for the NuGet package Xam.Plugins.Settings: the app's settings, kept between runs
// in a small file in the user's local application-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
    }

    class FileSettings : ISettings
    {
        /// <summary>
        /// Kept in a file here, while the real plugin on Android uses the app's shared preferences.
        /// </summary>
        readonly string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                            Assembly.GetEntryAssembly()?.GetName().Name ?? "Settings", "settings.txt");

        Dictionary<string, string> Read() => File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]))
            : new Dictionary<string, string>();

        public string GetValueOrDefault(string key, string defaultValue) =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue) =>
            Read().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;

        public bool AddOrUpdateValue(string key, string value)
        {
            var values = Read();
            values[key] = value ?? string.Empty;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, values.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            return true;
        }

        public bool AddOrUpdateValue(string key, bool value) => AddOrUpdateValue(key, value.ToString());
    }
}
