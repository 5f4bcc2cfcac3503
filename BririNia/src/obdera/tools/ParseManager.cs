using System.Globalization;

namespace obdera.tools
{
    /// <summary>
    /// Разбор чисел из текста с точкой или запятой в качестве разделителя в любой культуре
    /// </summary>
    public static class ParseManager
    {
        /// <summary>
        /// Число из текста, иначе значение fallback
        /// </summary>
        public static float ParseFloat(float fallback, string text)
        {
            if (text != null && float.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
            {
                return result;
            }
            return fallback;
        }
    }
}
