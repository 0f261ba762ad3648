/*
 * Reads an INI file into the object T it fills: SetValue hands a key's value to a setter, InsertValue
 * stores a value (null removes the key) and Save writes the whole file back, other sections kept.
 * A missing file reads as empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XmlMapper
{
    public class IniParametersLoader<T>
    {
        private readonly string _path;
        private readonly T _target;
        /// <summary>
        /// Section names and keys are compared ignoring case, so "[DB]" and "[db]" share one
        /// dictionary. A key repeated in the same section keeps the last value read.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniParametersLoader(string path, T target)
        {
            _path = path;
            _target = target;

            if (!File.Exists(path))
                return;

            // Lines before the first header go to the section named "". Save writes that section's
            // keys without a header line.
            var section = Section("");
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');

                // The header test comes first, so a line such as "[a=b]" is a section header, not
                // a key. For a key, eq > 0 needs a non-empty key, so "=x" is skipped. The value is
                // everything after the first '=', so "connection=Data Source=x.db" gives the value
                // "Data Source=x.db".
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = Section(line.Substring(1, line.Length - 2).Trim());
                else if (eq > 0 && !line.StartsWith(";") && !line.StartsWith("#"))
                    section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Creates the section if it is missing. Because of this, even a null InsertValue on an
        /// unknown section adds an empty section, and Save then writes it as a bare header.
        /// </summary>
        private Dictionary<string, string> Section(string name)
        {
            if (!_sections.TryGetValue(name, out var section))
                _sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            return section;
        }

        /// <summary>
        /// Calls nothing when the section or the key is absent, so the target keeps the value it
        /// already had.
        /// </summary>
        public void SetValue(string section, string key, Action<T, string> action)
        {
            if (_sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var value))
                action(_target, value);
        }

        public void InsertValue(string section, string key, object value)
        {
            if (value == null)
                Section(section).Remove(key);
            else
                Section(section)[key] = value.ToString();
        }

        /// <summary>
        /// Rebuilds the file only from the parsed dictionaries. Comment lines, blank lines and
        /// lines without '=' from the original are lost. Sections never touched by the caller are
        /// kept, because they were loaded in the constructor.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _sections)
            {
                if (section.Key != "")
                    text.AppendLine($"[{section.Key}]");
                foreach (var value in section.Value)
                    text.AppendLine($"{value.Key}={value.Value}");
            }

            File.WriteAllText(_path, text.ToString());
        }
    }
}
