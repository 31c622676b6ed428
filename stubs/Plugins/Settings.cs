// Stand-in for the Xam.Plugins.Settings plugin, which the package registry does not serve: the phone's
// preference store. It keeps the values in one file under the user's local application data folder,
// so that they survive a restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// IsSupported is fixed at true in this stub, unlike the plugin, which reports false where
        /// the platform has no implementation.
        /// </summary>
        public static bool IsSupported => true;
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            Assembly.GetEntryAssembly().GetName().Name + ".settings.json");
        readonly Dictionary<string, string> values;

        public FileSettings()
        {
            values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (values)
            {
                return values.TryGetValue(key, out string value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (values)
            {
                values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                File.WriteAllText(file, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
            return true;
        }
    }
}
