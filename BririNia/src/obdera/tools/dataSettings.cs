using System;
using System.IO;

namespace obdera.tools
{
    /// <summary>
    /// Значения из простого файла настроек вида: [Раздел] и строки ключ=значение
    /// </summary>
    public class dataSettings
    {
        private readonly string filePath;

        public dataSettings(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Значение ключа в разделе; пустая строка, если нет файла, раздела или ключа
        /// </summary>
        public string GetParam(string section, string key)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }
            string current = string.Empty;
            foreach (string rawLine in File.ReadAllLines(filePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Substring(0, eq).Trim() == key)
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
