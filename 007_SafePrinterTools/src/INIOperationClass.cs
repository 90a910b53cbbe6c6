/*
 * Reads and writes key=value lines under [section] headers by scanning the file line by line,
 * matching trimmed section and key names without regard to case. A read returns the trimmed text
 * after the first '=' of the first matching key in a matching section, or the default when the
 * file or key is missing. A write replaces a matching line in place. Otherwise it inserts the key
 * after the section's last non-blank line, or appends a new section at the end. The whole file is
 * then rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SafePrinter.Tools
{
    /// <summary>
    /// INI文件读写；节名和键名不区分大小写
    /// </summary>
    public static class INIOperationClass
    {
        public static string INIGetStringValue(string file, string section, string key, string defaultValue)
        {
            if (!File.Exists(file))
            {
                return defaultValue;
            }
            string current = null;
            // Lines are trimmed before testing, so indented headers and keys still match.
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Keys before any header have no current section and never match a named
                    // section.
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (IsKey(line, key) && string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first '=' splits the line, so "Port = a=b" returns "a=b".
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return defaultValue;
        }

        public static void INIWriteValue(string file, string section, string key, string value)
        {
            List<string> lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
            // -1 marks that the section has not been found.
            int insertAt = -1;
            string current = null;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                    {
                        // Starts at the line after the header and then follows the last non-blank
                        // line, so for "[A]", "x=1", "", "[B]" a new key goes at index 2, before
                        // the blank separator.
                        insertAt = i + 1;
                    }
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    if (IsKey(line, key))
                    {
                        // The line is rewritten with the caller's spelling of the key, losing any
                        // original indentation or case.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(file, lines);
                        return;
                    }
                    if (line.Length > 0)
                    {
                        insertAt = i + 1;
                    }
                }
            }
            if (insertAt < 0)
            {
                // The new section is appended at the end without a blank line before it, and the
                // key goes right after its header.
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(file, lines);
        }

        private static bool IsKey(string line, string key)
        {
            int index = line.IndexOf('=');
            // index > 0 excludes lines with no '=' or starting with '=', so these are never taken
            // as keys.
            return index > 0 && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
