/*
 * Converts between byte arrays and strings through the Windows-1251 code page, one byte per
 * character, and flattens int arrays into bytes. The two string methods log any failure and return
 * an empty result instead of throwing.
 */
using System;
using System.Linq;
using System.Text;

using obdera.tools;

namespace vsegmCS
{
    public class TConv
    {
        /// <summary>
        /// Gets string from byte[] with CP1251 encoding.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetStringFromByteArray(byte[] bytes)
        {
            LogMessagesManager log = new LogMessagesManager(typeof(TConv));
            string res = string.Empty;
            try
            {
                // Any exception here is logged and the empty string is returned, for example with
                // a null array or when code page 1251 cannot be obtained.
                res = Encoding.GetEncoding(1251).GetString(bytes);
            }
            catch (Exception exc)
            {
                log.Error(exc, "");
            }

            return res;
        }

        /// <summary>
        /// Gets byte[] from string with CP1251 encoding.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] GetByteArrayFromString(string str)
        {
            LogMessagesManager log = new LogMessagesManager(typeof(TConv));
            byte[] bytes = new byte[0];
            try
            {
                // On failure the logged exception leaves the zero-length array as the result.
                bytes = Encoding.GetEncoding(1251).GetBytes(str);
            }
            catch (Exception exc)
            {
                log.Error(exc, "");
            }

            return bytes;
        }

        /// <summary>
        /// Each int takes 4 bytes in BitConverter's machine byte order, so on a little-endian
        /// machine [1, 256] becomes 01 00 00 00 00 01 00 00. Unlike the string methods, nothing is
        /// caught here.
        /// </summary>
        public static byte[] GetByteArrayFromIntArray(int[] ints)
        {
            byte[] res = new byte[ints.Length * 4];

            for (int i = 0; i < ints.Length; i++)
            {
                byte[] valueBytes = BitConverter.GetBytes(ints[i]);
                for (int j = 0; j < 4; j++)
                {
                    res[i * 4 + j] = valueBytes[j];
                }
            }

            return res;
        }
    }
}
