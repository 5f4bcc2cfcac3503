using System.Text.Json;

namespace obdera.tools
{
    /// <summary>
    /// Преобразование объектов в текст JSON с именами свойств как они объявлены
    /// </summary>
    public static class ObjectConverterManager
    {
        public static string GetJSONStringFromObject(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType());
        }
    }
}
