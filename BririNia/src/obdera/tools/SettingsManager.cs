using System;
using System.IO;
using System.Text.Json;

namespace obdera.tools
{
    /// <summary>
    /// Чтение и запись объекта настроек в файл с именем настроек в указанном каталоге (JSON)
    /// </summary>
    public static class SettingsManager
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { WriteIndented = true };

        private static string GetFilePath(string name, string dir)
        {
            return Path.Combine(dir, name + ".json");
        }

        /// <summary>
        /// Настройки из файла; при отсутствии файла - новый экземпляр со значениями по умолчанию
        /// </summary>
        public static object GetSettings(string name, bool isGlobal, string dir, Type type)
        {
            string path = GetFilePath(name, dir);
            if (!File.Exists(path))
            {
                return Activator.CreateInstance(type);
            }
            // свойства-списки заменяются прочитанными, а не дополняются, поэтому значения по умолчанию не дублируются
            return JsonSerializer.Deserialize(File.ReadAllText(path), type, _options) ?? Activator.CreateInstance(type);
        }

        public static void SetSettings(string name, bool isGlobal, string dir, object settings, Type type)
        {
            File.WriteAllText(GetFilePath(name, dir), JsonSerializer.Serialize(settings, type, _options));
        }
    }
}
