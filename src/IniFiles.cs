using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameUpdater
{
    /// <summary>
    /// Reads and writes INI files the way the Windows profile functions do: section and key names
    /// match case-insensitively, a missing file, section or key gives the default, and a write
    /// changes the key in place, keeping every other line.
    /// </summary>
    public static class IniFiles
    {
        public static string GetUpdaterConfigName()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.ini");
        }

        public static string GetValue(string section, string key, string defaultValue, string file)
        {
            if (!File.Exists(file)) return defaultValue;
            string[] lines = File.ReadAllLines(file, Encoding.Default);
            int insertAt;
            int line = FindKey(lines, section, key, out insertAt);
            return line < 0 ? defaultValue : lines[line].Substring(lines[line].IndexOf('=') + 1).Trim();
        }

        public static bool GetValue(string section, string key, bool defaultValue, string file)
        {
            bool value;
            return bool.TryParse(GetValue(section, key, defaultValue.ToString(), file), out value) ? value : defaultValue;
        }

        public static void SetValue(string section, string key, string value, string file)
        {
            var lines = new List<string>(File.Exists(file) ? File.ReadAllLines(file, Encoding.Default) : new string[0]);
            int insertAt;
            int line = FindKey(lines, section, key, out insertAt);
            if (line >= 0)
            {
                lines[line] = key + "=" + value;
            }
            else
            {
                if (insertAt < 0)
                {
                    lines.Add("[" + section + "]");
                    insertAt = lines.Count;
                }
                lines.Insert(insertAt, key + "=" + value);
            }
            File.WriteAllLines(file, lines, Encoding.Default);
        }

        public static void SetValue(string section, string key, bool value, string file)
        {
            SetValue(section, key, value.ToString(), file);
        }

        /// <summary>
        /// Returns the line of the key in the section, or -1. insertAt is the line after the
        /// section's last entry, where a new key goes, or -1 when there is no such section.
        /// </summary>
        private static int FindKey(IList<string> lines, string section, string key, out int insertAt)
        {
            insertAt = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    inSection = Same(text.Substring(1, text.Length - 2), section);
                    if (inSection) insertAt = i + 1;
                    continue;
                }
                if (!inSection || text.Length == 0) continue;
                insertAt = i + 1;
                int equals = text.IndexOf('=');
                if (equals > 0 && Same(text.Substring(0, equals), key)) return i;
            }
            return -1;
        }

        private static bool Same(string name, string wanted)
        {
            return string.Equals(name.Trim(), wanted, StringComparison.OrdinalIgnoreCase);
        }
    }
}
