/*
 * Reads an ini file into one IniStruct per [section]. A line starting with ';' is kept as the
 * comment of the key that follows it; a key seen twice in a section keeps its first value.
 */
using System.Collections.Generic;
using System.IO;

namespace QueueCallerClient
{
    class INIUtil
    {
        private List<IniStruct> _sections = new List<IniStruct>();

        public INIUtil(string fileName)
        {
            IniStruct section = null;
            string comment = "";
            foreach (string text in File.ReadAllLines(fileName))
            {
                string line = text.Trim();
                int index = line.IndexOf('=');
                if (line.StartsWith(";"))
                {
                    comment = line.Substring(1).Trim();
                }
                else if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new IniStruct();
                    section.Section = line.Substring(1, line.Length - 2).Trim();
                    _sections.Add(section);
                }
                else if (section != null && index > 0)
                {
                    string key = line.Substring(0, index).Trim();
                    if (!section.ContainKey(key))
                        section.Add(key, line.Substring(index + 1).Trim(), comment);
                    comment = "";
                }
            }
        }

        /// <summary>
        /// Returns the key's value in the section, or "" when the section or the key is missing.
        /// </summary>
        public string ReadValue(string key, string section)
        {
            IniStruct found = _sections.Find(s => s.Section == section);
            return found == null ? "" : found[key];
        }
    }
}
