/*
 * Holds an INI file as sections of key/value text in memory: Load parses a file, GetValue and
 * SetValue read and change entries, and Save writes everything back. Section and key lookups
 * ignore case. Comments and blank lines are not kept, so a load followed by a save rewrites the
 * file in normalized form.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Launcher.Models
{
    public class WinIniFile
    {
        private readonly Dictionary<string, Dictionary<string, string>> _data =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing file yields an empty object rather than an error, so Save can create the file
        /// later.
        /// </summary>
        public static WinIniFile Load(string path)
        {
            WinIniFile ini = new WinIniFile();
            if (File.Exists(path))
            {
                var lines = File.ReadAllLines(path, System.Text.Encoding.UTF8);
                ini.Parse(lines);
            }
            return ini;
        }

        private void Parse(string[] lines)
        {
            string currentSection = null;
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith(";")) continue; // skip comments

                // A bracketed line starts a section; a repeated header reuses the existing
                // section, so its keys merge.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2);
                    if (!_data.ContainsKey(currentSection))
                        _data[currentSection] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }

                // Key lines before the first header are discarded.
                if (currentSection == null) continue;

                int idx = line.IndexOf('=');
                // Lines with no = or a leading = are ignored; the split is at the first =, so
                // a=b=c stores key a with value b=c. A repeated key keeps its last value.
                if (idx <= 0) continue;

                var key = line.Substring(0, idx).Trim();
                var value = line.Substring(idx + 1).Trim();
                _data[currentSection][key] = value;
            }
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            if (_data.TryGetValue(section, out var sec))
            {
                if (sec.TryGetValue(key, out var val))
                    return val;
            }
            return defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            // Setting a key in an unknown section creates that section.
            if (!_data.ContainsKey(section))
                _data[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _data[section][key] = value;
        }

        // Convert the object to lines (preserves section blocks and key=value)
        public List<string> ToLines()
        {
            var lines = new List<string>();
            foreach (var sectionPair in _data)
            {
                var section = sectionPair.Key;
                var kvs = sectionPair.Value;
                // A section with an empty name, as from [], is written without a header.
                if (!string.IsNullOrEmpty(section))
                    lines.Add("[" + section + "]");

                foreach (var kv in kvs)
                    lines.Add(kv.Key + "=" + kv.Value);

                // blank line after each section
                lines.Add("");
            }
            return lines;
        }

        public void Save(string path)
        {
            var lines = ToLines();
            // UTF-8 without a byte order mark; any existing file is overwritten.
            var encodingNoBom = new System.Text.UTF8Encoding(false);
            File.WriteAllLines(path, lines, encodingNoBom);
        }
    }
}
