namespace BririNia
{
    internal static class StringFunctions
    {
        /// <summary>
        /// Строка s с символом c в позиции index; при index, равном длине строки, символ добавляется в конец
        /// </summary>
        public static string ChangeCharacter(string s, int index, char c)
        {
            if (index == s.Length)
            {
                return s + c;
            }
            char[] chars = s.ToCharArray();
            chars[index] = c;
            return new string(chars);
        }
    }
}
