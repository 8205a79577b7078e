/*
 * Keeps user preferences as key=value lines in data/settings.txt under the application base
 * directory, reached through one lazily created shared instance. Each read scans the file again
 * and each write rewrites the whole file, so nothing is cached between calls.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace AlriLia.Properties
{
    internal sealed class Settings
    {
        private static readonly string _settingsPath = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "data", "settings.txt");

        private static Settings _instance;
        public static Settings Default
        {
            get
            {
                if (_instance == null)
                    _instance = new Settings();
                return _instance;
            }
        }

        private Settings() { }

        /// <summary>
        /// Returns the text after the first line that begins with the key followed by '=', or null
        /// when the file or the key is absent; the line SavedUsername=cashier1 yields cashier1.
        /// </summary>
        private string ReadValue(string key)
        {
            if (!File.Exists(_settingsPath))
                return null;
            string prefix = key + "=";
            foreach (var line in File.ReadAllLines(_settingsPath))
            {
                if (line.StartsWith(prefix))
                    return line.Substring(prefix.Length);
            }
            return null;
        }

        /// <summary>
        /// Replaces every line that starts with key= by the new pair, keeps all other lines in
        /// order, and appends the pair only when none matched; a null value is written as key= and
        /// reads back as an empty string.
        /// </summary>
        private void WriteValue(string key, string value)
        {
            // Creates the data folder first so WriteAllLines does not fail when the folder is
            // absent.
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath));
            var lines = File.Exists(_settingsPath) ? File.ReadAllLines(_settingsPath) : new string[0];
            var result = new System.Collections.Generic.List<string>();
            bool found = false;
            foreach (var line in lines)
            {
                if (line.StartsWith(key + "="))
                {
                    result.Add(key + "=" + value);
                    found = true;
                }
                else
                {
                    result.Add(line);
                }
            }
            if (!found)
                result.Add(key + "=" + value);
            File.WriteAllLines(_settingsPath, result);
        }

        public string SavedUsername
        {
            // An absent key or file becomes an empty string, so callers never see null.
            get { return ReadValue("SavedUsername") ?? ""; }
            set { WriteValue("SavedUsername", value); }
        }

        public void Save()
        {
        }
    }
}
