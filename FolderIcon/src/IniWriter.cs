using System;
using System.Collections.Generic;
using System.IO;

namespace FolderIcon
{
    public static class IniWriter
    {
        /// <summary>
        /// Creates or updates key=value under [section] of the ini file, creating the file when it
        /// is missing. A Hidden or System file is written in place and keeps its attributes.
        /// </summary>
        public static void WriteValue(string section, string key, string value, string iniPath)
        {
            List<string> lines = File.Exists(iniPath) ? new List<string>(File.ReadAllLines(iniPath)) : new List<string>();
            int sectionLine = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                sectionLine = lines.Count - 1;
            }

            int insertAt = sectionLine + 1;
            for (int i = sectionLine + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                string line = lines[i];
                int equals = line.IndexOf('=');
                if (equals > 0 && line.Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = key + "=" + value;
                    Save(lines, iniPath);
                    return;
                }
                if (line.Trim().Length > 0)
                    insertAt = i + 1;
            }
            lines.Insert(insertAt, key + "=" + value);
            Save(lines, iniPath);
        }

        private static void Save(List<string> lines, string iniPath)
        {
            // A Hidden or System file cannot be overwritten, so the attributes are lifted while
            // writing and put back after.
            FileAttributes? attributes = File.Exists(iniPath) ? File.GetAttributes(iniPath) : (FileAttributes?)null;
            if (attributes.HasValue)
                File.SetAttributes(iniPath, FileAttributes.Normal);
            File.WriteAllLines(iniPath, lines);
            if (attributes.HasValue)
                File.SetAttributes(iniPath, attributes.Value);
        }
    }
}
