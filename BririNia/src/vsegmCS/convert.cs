/*
 * Converts between a TSegmBase, whose named sections (razdels) hold fixed-size elements, and an
 * spmDB holding int, int-array, float, bool and string values per section at 1-based indexes.
 * convertToSPD decodes each section by its type letter: 'S' for ints, 'N' for floats and 'W' for
 * CP1251 text. The exceptions are the six packed string sections in packedStringAddress, which are
 * split using their address sections. convertToSegm writes the spmDB back grouped by value kind,
 * creating missing sections. It ends with the address sections from
 * makeAdditionalRazdelsForStrings, so the packed strings can be split again when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using obdera.tools;
using obdera.spm.db;
using obdera.spm.utils;

namespace vsegmCS
{
    public static class convert
    {
        // разделы строк, которые convertToSegm пишет упакованными, и их адресные разделы (makeAdditionalRazdelsForStrings)
        private static readonly Dictionary<string, string> packedStringAddress = new Dictionary<string, string>
        {
            { "NAME", "STNAM" }, { "KMPR", "STKMPR" }, { "ZPAR", "STZPAR" }, { "svZPAR", "svSZPR" }, { "FOR", "STZFOR" }, { "IDEN", "STIDEN" }
        };

        /// <summary>
        /// Builds a new spmDB from every section of tsb. The base name and both dates are set after
        /// all values, with both dates taken from a single DateTime.Now reading.
        /// </summary>
        public static spmDB convertToSPD(TSegmBase tsb)
        {
            spmDB spd = new spmDB();
            
            int razdelsCount = tsb.RazdelCount;
            for(int ir = 0; ir < razdelsCount; ir++)
            {
                TRazdel razdel = tsb.Razdels(ir);
                // Section names may be padded with NUL characters. Those are trimmed first and
                // then surrounding whitespace, so spmDB keys carry the bare name.
                string razdelName = razdel.sName.Trim((char)0).Trim();
                
                byte[] razdelData = new byte[razdel.Count];

                // razdelData is sized to the section's byte count and passed to baz_wybbzb for
                // elements 1 through ElementCount(). Everything below reads the section's raw
                // bytes from it.
                vsegmCS.VBaz.baz_wybbzb(tsb, razdelName, 1, razdel.ElementCount(), razdelData);

                // упакованные строки читаем по их адресному разделу: [длина, начало с 1] на каждое значение
                TRazdel address = packedStringAddress.ContainsKey(razdelName) ? tsb.Razdels(packedStringAddress[razdelName]) : null;
                // If the address section lookup gives null, the section falls through to the
                // ordinary per-element decoding below.
                if (address != null)
                {
                    byte[] addressData = new byte[address.Count];
                    vsegmCS.VBaz.baz_wybbzb(tsb, packedStringAddress[razdelName], 1, address.ElementCount(), addressData);
                    for (int i = 0; i < address.ElementCount(); i++)
                    {
                        // Each address element is 8 bytes: a length at i*8 and a 1-based start at
                        // i*8+4. With NAME bytes "ABCDE" and addresses [2,1],[3,3], element 0 is
                        // Skip(0).Take(2) = "AB" and element 1 is Skip(2).Take(3) = "CDE".
                        byte[] elementBytes = razdelData.Skip(BitConverter.ToInt32(addressData, i * 8 + 4) - 1).Take(BitConverter.ToInt32(addressData, i * 8)).ToArray();
                        spmDBManager.SetStringValue(spd, razdelName, i + 1, vsegmCS.TConv.GetStringFromByteArray(elementBytes));
                    }
                    // A packed section is fully handled here, so its bytes are never decoded as
                    // fixed-size elements.
                    continue;
                }
                for (int i = 0; i < razdel.ElementCount(); i++)
                {
                    // Element i occupies bytes i*ElementSize up to (i+1)*ElementSize-1 of
                    // razdelData.
                    byte[] elementBytes = new byte[razdel.ElementSize];
                    for(int j = 0; j < elementBytes.Length; j++)
                    {
                        elementBytes[j] = razdelData[i * razdel.ElementSize + j];
                    }
                    if (razdel.Tip == 'S')
                    {
                        List<int> ints = new List<int>();
                        // Bytes are read 4 at a time. A 12-byte element gives three ints stored as
                        // an int array, and a 4-byte element gives one int stored as a plain int.
                        // An element shorter than 4 bytes stores nothing, and bytes beyond a
                        // multiple of 4 are ignored.
                        for (int j = 0; j < elementBytes.Length / 4; j++)
                        {
                            ints.Add(BitConverter.ToInt32(elementBytes, j * 4));

                        }
                        if (ints.Count > 1)
                        {
                            spmDBManager.SetIntArrayValue(spd, razdelName, i+1, ints);
                        }
                        else if (ints.Count == 1)
                        {
                            spmDBManager.SetIntValue(spd, razdelName, i+1, ints[0]);
                        }

                    }
                    else if (razdel.Tip == 'N')
                    {
                        // Same rule as for ints: one float is stored as a plain value, several as
                        // a float array, and none if the element is shorter than 4 bytes.
                        List<float> floats  = new List<float>();
                        for (int j = 0; j < elementBytes.Length / 4; j++)
                        {
                            floats.Add(BitConverter.ToSingle (elementBytes, j * 4));
                        }
                        if (floats.Count > 1)
                        {
                            spmDBManager.SetFloatArrayValue(spd, razdelName, i+1, floats);
                        }
                        else if (floats.Count == 1)
                        {
                            spmDBManager.SetFloatValue(spd, razdelName, i+1, floats[0]);
                        }
                    }
                    else if (razdel.Tip == 'W')
                    {
                        // 'W' elements come back as strings, including the one-byte "+"/" "
                        // sections convertToSegm creates from bool values. Sections with any other
                        // type letter are not copied.
                        spmDBManager.SetStringValue(spd, razdelName, i+1, vsegmCS.TConv.GetStringFromByteArray(elementBytes));
                    }
                }
            }

            spd.DataBaseName = tsb.sBaseName;
            DateTime nowDate = DateTime.Now;
            spd.DataBaseDateOfCreate = nowDate;
            spd.DataBaseDateOfModify = nowDate;

            return spd;
        }

        /// <summary>
        /// Builds one address list for each packed string section present in spd, keyed by the same
        /// address section names that packedStringAddress pairs with them. convertToSegm writes
        /// each list as a section of [length, start] int pairs.
        /// </summary>
        private static Dictionary<string, List<List<int>>> makeAdditionalRazdelsForStrings(spmDB spd)
        {
            Dictionary< string, List<List<int>>> addRazdel = new Dictionary<string, List<List<int>>>();

            //
            // In PARUS have some specific rules for writing STNAM over STRx razdels.
            // Were here made some like it...
            //
            // STRING
            if (spd.StringValues.ContainsKey("NAME"))
            {
                addRazdel.Add("STNAM", new List<List<int>>());
                addRazdel["STNAM"].AddRange(makeStringDictRangeAddress(spd, "NAME"));
            }
            // STR40
            if (spd.StringValues.ContainsKey("KMPR"))
            {
                addRazdel.Add("STKMPR", new List<List<int>>());
                addRazdel["STKMPR"].AddRange(makeStringDictRangeAddress(spd, "KMPR"));
            }
            if (spd.StringValues.ContainsKey("ZPAR"))
            {
                addRazdel.Add("STZPAR", new List<List<int>>());
                addRazdel["STZPAR"].AddRange(makeStringDictRangeAddress(spd, "ZPAR"));
            }
            if (spd.StringValues.ContainsKey("svZPAR"))
            {
                addRazdel.Add("svSZPR", new List<List<int>>());
                addRazdel["svSZPR"].AddRange(makeStringDictRangeAddress(spd, "svZPAR"));
            }
            if (spd.StringValues.ContainsKey("FOR"))
            {
                addRazdel.Add("STZFOR", new List<List<int>>());
                addRazdel["STZFOR"].AddRange(makeStringDictRangeAddress(spd, "FOR"));
            }
            // IDENTIFICATOR
            if (spd.StringValues.ContainsKey("IDEN"))
            {
                addRazdel.Add("STIDEN", new List<List<int>>());
                addRazdel["STIDEN"].AddRange(makeStringDictRangeAddress(spd, "IDEN"));
            }

            return addRazdel;
        }

        /// <summary>
        /// Returns one [length, start] pair per index from 1 to the section's maximum index, with
        /// starts 1-based and cumulative. Values "AB", "", "CDE" give [2,1], [0,3], [3,3]. Lengths
        /// count characters, which match bytes because the values are written in single-byte
        /// CP1251.
        /// </summary>
        static private List<List<int>> makeStringDictRangeAddress(spmDB spd, string razdelName)
        {
            List<List<int>> result = new List<List<int>>();

            int razdelMaxIndex = spmDBManager.GetRazdelMaxIndex(spd, razdelName);

            int curPos = 1;
            for (int i = 1; i <= razdelMaxIndex; i++)
            {
                string value = spmDBManager.GetStringValue(spd, razdelName, i);

                var sizePos = new List<int>() { value.Length, curPos };
                result.Add(sizePos);

                curPos += value.Length;
            }

            return result;
        }

        /// <summary>
        /// конвертация из spd в segm 
        /// </summary>
        /// <param name="spd"></param>
        /// <param name="tsb"></param>
        /// <returns></returns>
        public static TSegmBase convertToSegm(spmDB spd, TSegmBase tsb)
        {
            //  записываем разделы IntNumber
            string[] keys = new string[spd.IntValues.Keys.Count];
            spd.IntValues.Keys.CopyTo(keys,0);

            for(int i = 0; i < keys.Length; i++)
            {
                // A missing section is created with type 'S' and 4-byte elements; an existing one
                // keeps its own definition.
                TRazdel razdel = tsb.Razdels(keys[i]);
                if (razdel == null)
                {
                    tsb.AddRazdel(keys[i], 'S', 4);
                    razdel = tsb.Razdels(keys[i]);
                }
                if (razdel == null)
                {
                    // If a section still cannot be obtained, conversion stops and tsb is returned
                    // with only the sections written so far. Every group below behaves the same
                    // way.
                    return tsb;
                }

                List<byte> bytes = new List<byte>();

                for(int j = 0; j < spd.IntValues[keys[i]].Count; j++)
                {
                    byte[] valueBytes = BitConverter.GetBytes(spd.IntValues[keys[i]][j]);
                    bytes.AddRange(valueBytes);
                }

                tsb.SetActiveRazdel(keys[i]);
                // The section is made active and its iPos set to 0 before Write, the order every
                // group below follows. The byte count passed is 4 per int, so 3 values give 12
                // bytes.
                razdel.iPos = 0;
                var res = bytes.ToArray();
                tsb.Write(res, res.Length);
            }

            //  записываем разделы IntArray
            string[] intArrKeys = new string[spd.IntArrayValues.Keys.Count];
            spd.IntArrayValues.Keys.CopyTo(intArrKeys, 0);

            for (int i = 0; i < intArrKeys.Length; i++)
            {
                // Empty int-array sections are skipped entirely, since Max throws on an empty
                // list.
                if (spd.IntArrayValues[intArrKeys[i]].Count > 0)
                {
                    // A newly created section gets 4 bytes per int of the longest record.
                    int size = spd.IntArrayValues[intArrKeys[i]].Max(v => v.Count);
                    TRazdel razdel = tsb.Razdels(intArrKeys[i]);
                    if (razdel == null)
                    {
                        tsb.AddRazdel(intArrKeys[i], 'S', 4*size);
                        razdel = tsb.Razdels(intArrKeys[i]);
                    }
                    if (razdel == null)
                    {
                        return tsb;
                    }

                    List<byte> bytes = new List<byte>();

                    for (int j = 0; j < spd.IntArrayValues[intArrKeys[i]].Count; j++)
                    {
                        // пустая запись (заполнитель) пишется нулями на весь размер элемента
                        for (int k = 0; k < razdel.ElementSize / 4; k++)
                        {
                            // Records shorter than the element are padded with zeros: [1,2], [3],
                            // [] give 1 2 | 3 0 | 0 0. If an existing section has a smaller
                            // element size than a record, the values past ElementSize/4 are not
                            // written.
                            byte[] valueBytes = BitConverter.GetBytes(k < spd.IntArrayValues[intArrKeys[i]][j].Count ? spd.IntArrayValues[intArrKeys[i]][j][k] : 0);
                            bytes.AddRange(valueBytes);
                        }
                    }

                    tsb.SetActiveRazdel(intArrKeys[i]);
                    razdel.iPos = 0;
                    var res = bytes.ToArray();
                    tsb.Write(res, res.Length);
                }
            }

            // записываем разделы FloatNumber
            string[] floatKeys = new string[spd.FloatValues.Keys.Count];
            spd.FloatValues.Keys.CopyTo(floatKeys, 0);

            for (int i = 0; i < floatKeys.Length; i++)
            {
                TRazdel razdel = tsb.Razdels(floatKeys[i]);
                if (razdel == null)
                {
                    // Floats go into a new 'N' section as 4-byte BitConverter singles, back to
                    // back.
                    tsb.AddRazdel(floatKeys[i], 'N', 4);
                    razdel = tsb.Razdels(floatKeys[i]);
                }
                if (razdel == null)
                {
                    return tsb;
                }

                List<byte> bytes = new List<byte>();

                for (int j = 0; j < spd.FloatValues[floatKeys[i]].Count; j++)
                {
                    byte[] valueBytes = BitConverter.GetBytes(spd.FloatValues[floatKeys[i]][j]);
                    bytes.AddRange(valueBytes);
                }

                tsb.SetActiveRazdel(floatKeys[i]);
                razdel.iPos = 0;
                var res = bytes.ToArray();
                tsb.Write(res, res.Length);
            }

            // записываем разделы bool (кроме PARUNDEF)
            string[] boolKeys = new string[spd.BoolValues.Keys.Count];
            spd.BoolValues.Keys.CopyTo(boolKeys, 0);

            for (int i = 0; i < boolKeys.Length; i++)
            {
                // PARUNDEF is skipped in any letter case.
                if (boolKeys[i].ToUpper() == "PARUNDEF")
                    continue;

                TRazdel razdel = tsb.Razdels(boolKeys[i]);
                if (razdel == null)
                {
                    tsb.AddRazdel(boolKeys[i], 'W', 1);
                    razdel = tsb.Razdels(boolKeys[i]);
                }
                if (razdel == null)
                {
                    return tsb;
                }

                List<byte> bytes = new List<byte>();

                for (int j = 0; j < spd.BoolValues[boolKeys[i]].Count; j++)
                {
                    // True is written as "+" and false as " ", one CP1251 byte each, so true,
                    // false, true gives "+ +".
                    byte[] valueBytes = Encoding.GetEncoding(1251).GetBytes(spd.BoolValues[boolKeys[i]][j] ? "+" : " ");
                    bytes.AddRange(valueBytes);
                }

                tsb.SetActiveRazdel(boolKeys[i]);
                razdel.iPos = 0;
                var res = bytes.ToArray();
                tsb.Write(res, res.Length);
            }

            // записываем разделы StrNumber (String)
            string[] strKeys = new string[spd.StringValues.Keys.Count];
            spd.StringValues.Keys.CopyTo(strKeys, 0);

            for (int i = 0; i < strKeys.Length; i++)
            {
                // найдем максимально длинную строку
                int maxlen = 0;
                // The longest value decides the element size of a newly created section.
                for (int j = 0; j < spd.StringValues[strKeys[i]].Count; j++)
                {
                    int len = spd.StringValues[strKeys[i]][j].Length;
                    if(len > maxlen)
                    {
                        maxlen = len;
                    }
                }

                // удовлетворим требования
                if(strKeys[i].ToUpper() == "NAME" || strKeys[i].ToUpper() == "KMPR" ||
                strKeys[i].ToUpper() == "ZPAR" || strKeys[i].ToUpper() == "SVZPAR" ||
                strKeys[i].ToUpper() == "FOR" || strKeys[i].ToUpper() == "IDEN")
                {
                    // The six packed sections get element size 1, because their values are written
                    // back to back without padding and their positions go into the address
                    // sections.
                    maxlen = 1;
                }
                if (strKeys[i].ToUpper() == "METEL")
                {
                    // METEL and SPEC use fixed widths of 8 and 64 instead of the longest value.
                    maxlen = 8;
                }
                if (strKeys[i].ToUpper() == "SPEC")
                {
                    maxlen = 64;
                }

                TRazdel razdel = tsb.Razdels(strKeys[i]);
                if (razdel == null)
                {
                    tsb.AddRazdel(strKeys[i], 'W', maxlen);
                    razdel = tsb.Razdels(strKeys[i]);
                }
                else
                {
                    // An existing section's element size replaces the computed width.
                    maxlen = razdel.ElementSize;
                }
                if (razdel == null)
                {
                    return tsb;
                }

                List<byte> bytes = new List<byte>();

                for (int j = 0; j < spd.StringValues[strKeys[i]].Count; j++)
                {
                    string convertedString = "";

                    // специфические стринги не преобразовываем
                    if (strKeys[i].ToUpper() == "NAME" || strKeys[i].ToUpper() == "KMPR" ||
                    strKeys[i].ToUpper() == "ZPAR" || strKeys[i].ToUpper() == "SVZPAR" ||
                    strKeys[i].ToUpper() == "FOR" || strKeys[i].ToUpper() == "IDEN")
                    {
                        // Packed values are written as they are, back to back.
                        convertedString = spd.StringValues[strKeys[i]][j];
                    }
                    else
                    {
                        // All other values go through bazUtils.fillStringWithSpaces with maxlen.
                        convertedString = bazUtils.fillStringWithSpaces(spd.StringValues[strKeys[i]][j], maxlen);
                    }

                    byte[] valueBytes = Encoding.GetEncoding(1251).GetBytes(convertedString);
                    bytes.AddRange(valueBytes);
                }
                tsb.SetActiveRazdel(strKeys[i]);
                razdel.iPos = 0;
                var res = bytes.ToArray();
                tsb.Write(res, res.Length);
            }

            // Специфические разделы

            //  записываем разделы STRING(STNAM)
            Dictionary<string, List<List<int>>> addRazdel = makeAdditionalRazdelsForStrings(spd);
            string[] addRazdelKeys = new string[addRazdel.Keys.Count];
            addRazdel.Keys.CopyTo(addRazdelKeys, 0);
            for (int i = 0; i < addRazdelKeys.Length; i++)
            {
                if (addRazdel[addRazdelKeys[i]].Count > 0)
                {
                    // The width comes from the first entry, which always holds two ints [length,
                    // start], giving 8-byte elements. This matches the i*8 reads in convertToSPD.
                    int size = addRazdel[addRazdelKeys[i]][0].Count;
                    TRazdel razdel = tsb.Razdels(addRazdelKeys[i]);
                    if (razdel == null)
                    {
                        tsb.AddRazdel(addRazdelKeys[i], 'S', 4 * size);
                        razdel = tsb.Razdels(addRazdelKeys[i]);
                    }
                    if (razdel == null)
                    {
                        return tsb;
                    }

                    List<byte> bytes = new List<byte>();

                    for (int j = 0; j < addRazdel[addRazdelKeys[i]].Count; j++)
                    {
                        for (int k = 0; k < addRazdel[addRazdelKeys[i]][j].Count; k++)
                        {
                            byte[] valueBytes = BitConverter.GetBytes(addRazdel[addRazdelKeys[i]][j][k]);
                            bytes.AddRange(valueBytes);
                        }
                    }

                    tsb.SetActiveRazdel(addRazdelKeys[i]);
                    razdel.iPos = 0;
                    var res = bytes.ToArray();
                    tsb.Write(res, res.Length);
                }
            }

            return tsb;
        }
    }
}
