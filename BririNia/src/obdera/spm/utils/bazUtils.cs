/*
 * Converts raw bytes taken from a segmented base (through VBaz and TSegmBase) into lists of ints,
 * floats, characters, strings and small record structs. It also builds fixed-width strings,
 * NUL-padded strings and filled byte arrays. Multi-byte values are read with BitConverter in the
 * machine's byte order, and text is decoded with code page 1251. Trailing bytes too few for a
 * whole record are ignored. getBytesFromSPBRazdel yields raw section bytes of the kind the
 * get...FromBinary methods split.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using vsegmCS;

namespace obdera.spm.utils
{
    public static class bazUtils
    {
        /// <summary>
        /// One 8-byte record as filled by getMSFromBinary: to comes from the first four bytes and
        /// from comes from the next four.
        /// </summary>
        public struct MS
        {
            public int to;
            public int from;
        }

        /// <summary>
        /// An address and length pair decoded by getSTFromBinary. getStringFromBinaryByST treats
        /// adr as 1-based.
        /// </summary>
        public struct ST
        {
            public int adr;
            public int length;
        }

        /// <summary>
        /// Total character count over all strings, e.g. "ab" and "cde" give 5. An empty list gives
        /// 0.
        /// </summary>
        public static int countLettersInListOfString(List<string> list)
        {
            int sum = 0;
            for (int i = 0; i < list.Count; i++)
            {
                sum += list[i].Length;
            }
            return sum;
        }

        public static byte[] getBytesFromSPBRazdel(string Razdel_name, int from, int count, TSegmBase spb_base)
        {
            // The element size, taken from baz_parrzd's second out value, turns the byte count
            // into an element count for baz_wybbzb. With size 4 and count 40, ten elements are
            // read from position from into a 40-byte buffer.
            VBaz.baz_parrzd(spb_base, Razdel_name, out _, out int elementSize, out _, out _);
            byte[] bytes = new byte[count];
            VBaz.baz_wybbzb(spb_base, Razdel_name, from, count / elementSize, bytes);
            return bytes;
        }

        public static int getRazdelItemsCount(string Razdel_name, TSegmBase spb_base)
        {
            VBaz.baz_parrzd(spb_base, Razdel_name, out _, out _, out _, out int elementCount);
            return elementCount;
        }

        public static int getRazdelItemSize(string Razdel_name, TSegmBase spb_base)
        {
            VBaz.baz_parrzd(spb_base, Razdel_name, out _, out int elementSize, out _, out _);
            return elementSize;
        }

        public static List<int> getIntFromBinary(byte[] binary)
        {
            List<int> ret = new List<int>();
            // Each 4 bytes become one int, so a 10-byte array yields two ints and its last 2 bytes
            // are dropped.
            int count = binary.Length / 4;
            for (int i = 0; i < count; i++)
            {
                ret.Add(BitConverter.ToInt32(binary, i * 4));
            }

            // TrimExcess only releases spare list capacity; the contents are unchanged.
            ret.TrimExcess();
            return ret;
        }

        public static byte[] getBytesFromInt(int intValue)
        {
            return BitConverter.GetBytes(intValue);
        }

        public static List<float> getFloatFromBinary(byte[] binary)
        {
            List<float> ret = new List<float>();
            // Same 4-byte stepping as getIntFromBinary, but each group is read as a float.
            int count = binary.Length / 4;
            for (int i = 0; i < count; i++)
            {
                ret.Add(BitConverter.ToSingle(binary, i * 4));
            }

            ret.TrimExcess();
            return ret;
        }

        public static List<char> getCharFromBinary(byte[] binary)
        {
            List<char> ret = new List<char>();
            int count = binary.Length;
            for (int i = 0; i < count; i++)
            {
                // Each byte is decoded on its own as one code page 1251 character, so the list
                // holds exactly one char per byte.
                ret.Add(Encoding.GetEncoding(1251).GetChars(binary, i, 1)[0]);
            }

            ret.TrimExcess();
            return ret;
        }

        public static List<string> getStringFromBinaryBySize(byte[] binary, int size)
        {
            List<string> ret = new List<string>();
            // The array is cut into records of size bytes. Each record is decoded, cut at its
            // first NUL and trimmed, so a record "AB  " followed by NUL and further bytes gives
            // "AB".
            int count = binary.Length / size;
            for (int i = 0; i < count; i++)
            {
                string retString = Encoding.GetEncoding(1251).GetString(binary, i * size, size);
                if (retString.Contains("\0"))
                {
                    retString = retString.Split('\0')[0].Trim();
                }
                ret.Add(retString.Trim());
            }

            ret.TrimExcess();
            return ret;
        }

        public static List<string> getStringFromBinaryByST(byte[] binary, List<ST> st_array)
        {
            List<string> ret = new List<string>();

            for (int i = 0; i < st_array.Count; i++)
            {
                // adr is 1-based, so adr 1 with length 5 reads bytes 0 to 4. An adr of 0 or below
                // is clamped to start at byte 0.
                int from = st_array[i].adr - 1;
                int length = st_array[i].length;

                if (from < 0) { from = 0; }
                // Unlike getStringFromBinaryBySize, the result is neither trimmed nor cut at a
                // NUL.
                string retString = Encoding.GetEncoding(1251).GetString(binary, from, length);

                ret.Add(retString);
            }

            ret.TrimExcess();
            return ret;
        }

        public static List<ST> getSTFromBinary(byte[] binary)
        {
            List<ST> ret = new List<ST>();
            int count = binary.Length / 8;
            ST st;
            for (int i = 0; i < count; i++)
            {
                st = new ST();
                // Each 8-byte record stores the length first and the address second, the reverse
                // of the ST field order.
                st.length = BitConverter.ToInt32(binary, i * 8);
                st.adr = BitConverter.ToInt32(binary, i * 8 + 4);
                ret.Add(st);
            }

            ret.TrimExcess();
            return ret;
        }

        public static List<MS> getMSFromBinary(byte[] binary)
        {
            List<MS> ret = new List<MS>();
            int count = binary.Length / 8;
            MS ms;
            for (int i = 0; i < count; i++)
            {
                ms = new MS();
                // Here the first int of each record is to and the second is from.
                ms.to = BitConverter.ToInt32(binary, i * 8);
                ms.from = BitConverter.ToInt32(binary, i * 8 + 4);
                ret.Add(ms);
            }

            ret.TrimExcess();
            return ret;
        }

        public static bool intToBool(int value)
        {
            // Any nonzero value, including a negative one, counts as true.
            if (value == 0) return false;
            else return true;
        }

        public static int copyByteArrayToByteArray(byte[] from, byte[] to, int size, int counter)
        {
            // Copies at most min(from.Length, size) bytes into to, starting at counter, and
            // returns the next free position. Copying 3 bytes with size 5 and counter 10 fills
            // to[10] to to[12] and returns 13.
            for (int i = 0; (i < from.Length) && (i < size); i++)
            {
                to[counter] = from[i];
                counter++;
            }
            return counter;
        }

        public static string fillStringWithSpaces(string str, int str_size)
        {
            // Returns exactly str_size characters: "ab" with size 4 becomes "ab  ", and "abcdef"
            // with size 3 becomes "abc".
            char[] retChar = new char[str_size];
            char[] strChar = str.ToCharArray();

            for (int i = 0; i < str_size; i++)
            {
                if (i < strChar.Length)
                {
                    retChar[i] = strChar[i];
                }
                else retChar[i] = ' ';
            }

            return new string(retChar);
        }

        public static string EndWithNull(string input)
        {
            char[] ret = new char[input.Length];
            char[] inputChar = input.ToCharArray();
            // paddingStart is the length without trailing spaces. The character at that position
            // becomes NUL and the loop stops, and every later slot keeps the default NUL, so "ab
            // " becomes "ab" followed by two NULs. Text with no trailing spaces comes back
            // unchanged.
            int paddingStart = input.TrimEnd(' ').Length;
            for (int i = 0; i < inputChar.Length; ++i)
            {
                ret[i] = inputChar[i];
                if (i == paddingStart)
                {
                    ret[i] = '\0'; break;
                }
            }
            return new string(ret);
        }

        public static byte convertBitArrayToOneByte(BitArray bits)
        {
            byte res = 0;
            byte pos = 0;
            byte bit = 1;
            // Bit i adds 2 to the power i, so bits true, false, true give 5. After eight bits the
            // byte-sized weight wraps from 128 to 0, so later bits add nothing.
            while (pos < bits.Count)
            {
                res += (byte)(bits.Get(pos) ? bit : 0);
                pos++; bit = (byte)(bit * 2);
            }
            return res;
        }

        public static string makeFileSystemName(string input_string, int length)
        {
            string name = input_string.Trim();
            // Characters unfit for file names are replaced: most by @, spaces by _, double quotes
            // by a single quote and * by ^. For example, "a.b c*" becomes "a@b_c^".
            name = name.Replace('.', '@');
            name = name.Replace(':', '@');
            name = name.Replace(';', '@');
            name = name.Replace(' ', '_');
            name = name.Replace('"', '\'');
            name = name.Replace('<', '@');
            name = name.Replace('>', '@');
            name = name.Replace('(', '@');
            name = name.Replace(')', '@');
            name = name.Replace('\\', '@');
            name = name.Replace('/', '@');
            name = name.Replace('*', '^');
            name = name.Replace('[', '@');
            name = name.Replace(']', '@');
            name = name.Replace('?', '@');
            // A negative length means no limit. Otherwise the name is cut to length characters
            // after the replacements.
            if (length >= 0 && name.Length > length)
            { name = name.Remove(length); }
            return name;
        }


    }
}
