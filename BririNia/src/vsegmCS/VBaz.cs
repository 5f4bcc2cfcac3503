/*
 * Exposes the segment base through static calls that return integer status codes, with 0 for
 * success, instead of throwing. Sections are looked up by name through RazdelIndex, made active,
 * and accessed by 1-based element number. Element numbers become byte offsets as (element - 1) *
 * ElementSize. A base is created with baz_forbz or opened with baz_wklbz, read and written with
 * baz_wybbzb and baz_zapbzb, and must be closed with baz_wykbz so that Dispose writes the header.
 */
namespace vsegmCS
{
    using BririNia;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;

    public static class VBaz
    {
        /// <summary>
        /// Returns 1 when no section has the name and 0 otherwise. Element counts here use integer
        /// division by ElementSize; for example, iWritePos 100 with ElementSize 8 gives 12.
        /// </summary>
        public static int baz_atrrzd(TSegmBase tbbz, string nammas, ref int nomrzd, ref int tip, ref int rel, ref int nel, ref int maxel, ref int npz)
        {
            int num = tbbz.RazdelIndex(nammas);
            if (num == -1)
            {
                return 1;
            }
            TRazdel local = tbbz.Razdels(num);
            nomrzd = num;
            tip = local.Tip;
            rel = local.ElementSize;
            nel = local.iWritePos / local.ElementSize;
            maxel = local.Count / local.ElementSize;
            npz = 1;
            return 0;
        }

        /// <summary>
        /// Creates a database file at spbPath, truncating any existing file, and adds one empty
        /// section per usable line of the layout file spmBzName. Returns 1 if the file cannot be
        /// created or the layout cannot be found or parsed. Once the TSegmBase exists, tbbz already
        /// holds it, even when 1 is returned.
        /// </summary>
        public static int baz_forbz(out TSegmBase tbbz, string spmBzName, string spbPath)
        {
            Stream stream = null;
            tbbz = null;
            try
            {
                stream = new FileStream(spbPath, FileMode.Create);
            }
            catch (IOException)
            {
                return 1;
            }
            if (stream == null)
            {
                return 1;
            }
            try
            {
                tbbz = new TSegmBase(stream);
            }
            catch (IOException)
            {
                stream.Close();
                return 1;
            }
            List<SpmBzLine> spmBzLines = new List<SpmBzLine>();
            try
            {
                string fileSpmBz = spmBzName;
                // A layout path that does not exist is retried as a file of the same name in a bz
                // directory beside the executing assembly.
                if (!new FileInfo(fileSpmBz).Exists)
                {
                    string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetFiles()[0].Name);

                    fileSpmBz = dir + Path.DirectorySeparatorChar + "bz" + Path.DirectorySeparatorChar + spmBzName;
                }
                // Layout text is decoded with Windows code page 1251.
                using (StreamReader reader = new StreamReader(fileSpmBz, Encoding.GetEncoding(1251)))
                {
                    string sStr;
                    while ((sStr = reader.ReadLine()) != null)
                    {
                        // Only lines longer than 25 characters count. Fixed columns give the name
                        // in 11-17, the type character at 18 and the element size in 20-24. Any
                        // parse failure returns 1.
                        if (sStr.Length > 0x19)
                        {
                            spmBzLines.Add(new SpmBzLine { Name = sStr.Substring(11, 7).Trim(), Type = char.Parse(sStr.Substring(0x12, 1)), Size = int.Parse(sStr.Substring(20, 5).Trim()) });
                        }
                    }
                }
            }
            catch (Exception)
            {
                return 1;
            }
            if (spmBzLines.Count > 0)
            {
                foreach (SpmBzLine line in spmBzLines)
                {
                    // Sections are added in file order, so their indices follow the layout.
                    tbbz.AddRazdel(line.Name, line.Type, line.Size);
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads exactly count characters, looping because StreamReader.Read may return fewer than
        /// requested; throws EndOfStreamException if the text ends first.
        /// </summary>
        private static string FgetStream(int count, StreamReader stream)
        {
            char[] buff = new char[count];
            int start = 0;
            while (start < count)
            {
                int num2 = stream.Read(buff, start, count - start);
                if (num2 == 0)
                {
                    throw new EndOfStreamException();
                }
                start += num2;
            }
            return new string(buff);
        }

        /// <summary>
        /// Empties sections: "*" clears every section, and any other name clears that section and
        /// leaves it active. Returns 1 for an unknown name.
        /// </summary>
        public static int baz_inirzd(TSegmBase tbbz, string namrzd)
        {
            if (namrzd.Trim() == "*")
            {
                tbbz.Clear();
            }
            else
            {
                int localINT = tbbz.RazdelIndex(namrzd);
                if (localINT == -1)
                {
                    return 1;
                }
                tbbz.SetActiveRazdel(localINT);
                tbbz.ClearRazdel();
            }
            return 0;
        }

        /// <summary>
        /// Reports a section's element size, its written and total element counts, and a unit code
        /// from its type. All outputs stay -1 when the name is unknown and 1 is returned.
        /// </summary>
        public static int baz_parrzd(TSegmBase tbbz, string nammas, out int red, out int rel, out int nel, out int maxel)
        {
            red = -1;
            rel = -1;
            nel = -1;
            maxel = -1;
            int localINT = tbbz.RazdelIndex(nammas);
            if (localINT == -1)
            {
                return 1;
            }
            TRazdel local = tbbz.Razdels(localINT);
            rel = local.ElementSize;
            nel = local.iWritePos / local.ElementSize;
            maxel = local.Count / local.ElementSize;
            // 'N' and 'S' give 4; every other type, including lower-case letters, gives 1.
            switch (local.Tip)
            {
                case 'L':
                    red = 1;
                    break;

                case 'N':
                    red = 4;
                    break;

                case 'S':
                    red = 4;
                    break;

                case 'W':
                    red = 1;
                    break;

                default:
                    red = 1;
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Opens the file, creating it if absent, and loads it; an empty file becomes a new base.
        /// Returns 2 when mtbbz is below 4, 1 when the file cannot be opened or its header is
        /// rejected, and 0 otherwise.
        /// </summary>
        public static int baz_wklbz(out TSegmBase tbbz, int mtbbz, string filbaz)
        {
            tbbz = null;
            if (mtbbz < 4)
            {
                return 2;
            }
            FileStream LocalFileStream;
            try
            {
                LocalFileStream = new FileStream(filbaz, FileMode.OpenOrCreate);
            }
            catch
            {
                return 1;
            }
            try
            {
                tbbz = new TSegmBase(LocalFileStream);
            }
            catch
            {
                LocalFileStream.Close();
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Reads skolko elements, starting at 1-based element ot, into kuda, which must hold skolko
        /// * ElementSize bytes. Returns 1 for an unknown name, 2 for an empty section and 3 when
        /// the range runs past Count.
        /// </summary>
        public static int baz_wybbzb(TSegmBase tbbz, string nammas, int ot, int skolko, byte[] kuda)
        {
            int ind = tbbz.RazdelIndex(nammas);
            if (ind == -1)
            {
                return 1;
            }
            tbbz.SetActiveRazdel(ind);
            TRazdel razsmot = tbbz.Razdels(ind);
            if (razsmot.Count == 0)
            {
                return 2;
            }
            // A start of 0 or less is taken as the first element.
            if (ot <= 0)
            {
                ot = 1;
            }
            // For example, with ElementSize 8 and Count 80 (10 elements), ot 9 with skolko 2 ends
            // at byte 80 and passes, while skolko 3 ends at byte 88 and returns 3.
            if (((ot - 1) + skolko) * razsmot.ElementSize > razsmot.Count)
            {
                return 3;
            }
            razsmot.iPos = (ot - 1) * razsmot.ElementSize;
            try
            {
                tbbz.Read(kuda, skolko * razsmot.ElementSize);
            }
            catch
            {
                return 4;
            }
            return 0;
        }

        public static void baz_wykbz(TSegmBase tbbz)
        {
            if (tbbz != null)
            {
                tbbz.Dispose();
            }
        }

        /// <summary>
        /// Writes skolko elements from chto, starting at 1-based element ot. An ot of 0 or less
        /// appends after the last element.
        /// </summary>
        public static int baz_zapbzb(TSegmBase tbbz, string nammas, int ot, int skolko, byte[] chto)
        {
            int ind = tbbz.RazdelIndex(nammas);
            if (ind == -1)
            {
                return 1;
            }
            tbbz.SetActiveRazdel(ind);
            TRazdel razsmot = tbbz.Razdels(ind);
            if (ot <= 0)
            {
                // For example, Count 80 and ElementSize 8 give ot 11, which is byte offset 80.
                ot = (razsmot.Count / razsmot.ElementSize) + 1;
            }
            // A start beyond the current end first grows the section with zeros up to the start,
            // so the write begins right after that padding.
            if ((ot - 1) * razsmot.ElementSize > razsmot.Count)
            {
                tbbz.SetSize((ot - 1) * razsmot.ElementSize);
            }
            razsmot.iPos = (ot - 1) * razsmot.ElementSize;
            try
            {
                tbbz.Write(chto, skolko * razsmot.ElementSize);
            }
            catch
            {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Same as baz_zapbzb, except that skolko is a byte count rather than an element count and
        /// that the section then ends where the write ends, so a shorter save leaves no old tail.
        /// </summary>
        public static int bbb_zapbzb(TSegmBase tbbz, string nammas, int ot, int skolko, byte[] chto)
        {
            int ind = tbbz.RazdelIndex(nammas);
            if (ind == -1)
            {
                return 1;
            }
            tbbz.SetActiveRazdel(ind);
            TRazdel razsmot = tbbz.Razdels(ind);
            if (ot <= 0)
            {
                ot = (razsmot.Count / razsmot.ElementSize) + 1;
            }
            if ((ot - 1) * razsmot.ElementSize > razsmot.Count)
            {
                tbbz.SetSize((ot - 1) * razsmot.ElementSize);
            }
            if ((ot - 1) * razsmot.ElementSize + skolko < razsmot.Count)
            {
                tbbz.SetSize((ot - 1) * razsmot.ElementSize + skolko);
            }
            razsmot.iPos = (ot - 1) * razsmot.ElementSize;
            try
            {
                tbbz.Write(chto, skolko);
            }
            catch
            {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Replaces the whole content of section nam2 with count elements of nam1, starting at
        /// 1-based element start. Returns 1 if either name is unknown, 2 if the range is not inside
        /// nam1, and 3 if an exception escapes.
        /// </summary>
        public static int baz_movrzd(TSegmBase tbbz, string nam1, int start, int count, string nam2)
        {
            if (tbbz.RazdelIndex(nam1) == -1)
            {
                return 1;
            }
            if (tbbz.RazdelIndex(nam2) == -1)
            {
                return 1;
            }
            tbbz.SetActiveRazdel(nam1);
            TRazdel razsmot = tbbz.ActiveRazdel;
            // For example, start 3, count 2 and ElementSize 8 select bytes 16 to 31, so nam1 needs
            // a Count of at least 32.
            start = (start - 1) * razsmot.ElementSize;
            count *= razsmot.ElementSize;
            if ((start >= razsmot.Count) || ((start + count) > razsmot.Count))
            {
                return 2;
            }
            byte[] buffer = new byte[count];
            razsmot.iPos = start;
            try
            {
                tbbz.Read(buffer, count);
                tbbz.SetActiveRazdel(nam2);
                // The destination is emptied before the write, so none of its old data survives,
                // even beyond the copied length.
                tbbz.SetSize(0);
                tbbz.Write(buffer, count);
            }
            catch
            {
                buffer = null;
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Builds the result with StringFunctions.ChangeCharacter from the characters of s before
        /// its first space, at most count of them, then places '\0' at the stop position and trims it
        /// off together with whitespace.
        /// s must have at least count characters unless a space comes earlier, or indexing throws.
        /// </summary>
        public static string ConvertFromFortranString(string s, int count)
        {
            string temp = string.Empty;
            int i;
            for (i = 0; (i < count) && (s[i] != ' '); i++)
            {
                temp = StringFunctions.ChangeCharacter(temp, i, s[i]);
            }
            temp = StringFunctions.ChangeCharacter(temp, i, '\0');
            return temp.Trim(new char[1]).Trim();
        }

        public static void ConvertFromFortranString(string sFrom, out string sTo, int count)
        {
            sTo = ConvertFromFortranString(sFrom, count);
        }

        /// <summary>
        /// One parsed layout line: section name, type character and element size, as passed to
        /// AddRazdel.
        /// </summary>
        internal struct SpmBzLine
        {
            internal string Name;
            internal char Type;
            internal int Size;
        }
    }
}
