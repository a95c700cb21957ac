using System;
using System.IO;

namespace RPCMSI
{
    class IniFile
    {
        private string _path;

        public IniFile(string fileName, string folder)
        {
            _path = Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Returns empty for a missing file, section or key. Names are trimmed and matched
        /// case-insensitively, and the first match wins.
        /// </summary>
        public string Read(string key, string section)
        {
            if (!File.Exists(_path))
            {
                return string.Empty;
            }
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(_path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int equals = line.IndexOf('=');
                // Lines before any section header never match. The value is everything after the
                // first '=', trimmed, so "username = alice" gives "alice".
                if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
