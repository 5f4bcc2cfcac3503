/*
 * Holds model data as named sections of 1-based numbered values, with one dictionary per value
 * kind, and saves it to or loads it from a binary file. spmDB is the container. spmDBManager's
 * static methods do all reading and writing of its sections: they turn a 1-based index into a list
 * position and grow a section with default values when a write lands past its end. Saving stamps
 * the modify date and then serializes the whole object graph; loading passes every type name in
 * the file through a binder allowlist before creating it. spmObject, spmParameter, spmFormula,
 * spmMS and spmMSitem form a separate serializable tree of elements with their parameters,
 * formulas and position items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace obdera.spm.db
{
    /// <summary>
    /// Marked Serializable because BinaryFormatter refuses any type in the graph that lacks this
    /// attribute. In every section dictionary, a section name maps to a list whose position p holds
    /// the value numbered p+1.
    /// </summary>
    [Serializable]
    public class spmDB
    {
        public string DataBaseName { get; set; }
        /// <summary>
        /// Set to the local time when the object is built; a loaded file keeps the value it was
        /// saved with, because BinaryFormatter does not run this constructor.
        /// </summary>
        public DateTime DataBaseDateOfCreate { get; set; }
        /// <summary>
        /// Set by the constructor and refreshed by WriteToBinaryFile on every save.
        /// </summary>
        public DateTime DataBaseDateOfModify { get; set; }
        /// <summary>
        /// Scalar sections: each key is a section name and each list holds its values in index
        /// order. The same name may exist in several of these dictionaries at once.
        /// </summary>
        public Dictionary<string, List<string>> StringValues { get; set; }
        public Dictionary<string, List<float>> FloatValues { get; set; }
        public Dictionary<string, List<double>> DoubleValues { get; set; }
        public Dictionary<string, List<int>> IntValues { get; set; }
        public Dictionary<string, List<bool>> BoolValues { get; set; }
        /// <summary>
        /// List sections: each numbered entry is a whole list held by reference. An empty inner
        /// list is what padding and missing lookups give back.
        /// </summary>
        public Dictionary<string, List<List<string>>> StringArrayValues { get; set; }
        public Dictionary<string, List<List<float>>> FloatArrayValues { get; set; }
        public Dictionary<string, List<List<double>>> DoubleArrayValues { get; set; }
        public Dictionary<string, List<List<int>>> IntArrayValues { get; set; }
        public Dictionary<string, List<List<bool>>> BoolArrayValues { get; set; }
        /// <summary>
        /// Creates every dictionary empty so the manager methods can call ContainsKey without a
        /// null check; the name starts empty.
        /// </summary>
        public spmDB()
        {
            DataBaseName = string.Empty;
            DataBaseDateOfCreate = DateTime.Now;
            DataBaseDateOfModify = DateTime.Now;
            //string values
            StringValues = new Dictionary<string, List<string>>();
            //float values
            FloatValues = new Dictionary<string, List<float>>();
            //double values
            DoubleValues = new Dictionary<string, List<double>>();
            //int values
            IntValues = new Dictionary<string, List<int>>();
            //bool values
            BoolValues = new Dictionary<string, List<bool>>();
            //string arrays
            StringArrayValues = new Dictionary<string, List<List<string>>>();
            //float arrays
            FloatArrayValues = new Dictionary<string, List<List<float>>>();
            //double arrays
            DoubleArrayValues = new Dictionary<string, List<List<double>>>();
            //int arrays
            IntArrayValues = new Dictionary<string, List<List<int>>>();
            //bool arrays
            BoolArrayValues = new Dictionary<string, List<List<bool>>>();
        }
    }
    /// <summary>
    /// Static helpers for saving, loading and section access. They keep no state between calls, and
    /// each expects a non-null spmDB built by the constructor or loaded from a file.
    /// </summary>
    public static class spmDBManager
    {
        #region load and save model binary file
        /// <summary>
        /// Creates or overwrites the file at filePath with the serialized database and returns its
        /// size in bytes, or 0 if the file cannot be found afterwards. Serializer and IO exceptions
        /// pass to the caller.
        /// </summary>
        public static long WriteToBinaryFile(string filePath, spmDB db)
        {
            long result = 0;
            // Stamped before serializing so the saved copy carries the time of this save; the
            // caller's object is changed as well.
            db.DataBaseDateOfModify = DateTime.Now;
            // FileMode.Create truncates any existing file before writing.
            using (System.IO.Stream stream = System.IO.File.Open(filePath, System.IO.FileMode.Create))
            {
                var bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bin.Serialize(stream, db);
            }
            // The size is read after the using block has closed the stream, so it counts
            // everything written.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
            if (fileInfo.Exists)
            {
                result = fileInfo.Length;
            }
            return result;
        }
        /// <summary>
        /// Loads a database from a file written by WriteToBinaryFile. A missing file throws
        /// FileNotFoundException, a disallowed type throws SerializationException from the binder,
        /// and a root object of another type fails the cast.
        /// </summary>
        public static spmDB ReadFromBinaryFile(string filePath)
        {
            using (System.IO.Stream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open))
            {
                var bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // Every type named in the stream is resolved through spmDBBinder before any object
                // of that type is created.
                bin.Binder = new spmDBBinder();
                return (spmDB)bin.Deserialize(stream);
            }
        }
        /// <summary>
        /// Maps each assembly and type name in the stream to a Type and rejects any that IsAllowed
        /// does not accept, which stops the whole read.
        /// </summary>
        private sealed class spmDBBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolution uses the assembly-qualified name with throwOnError false, so an
                // unknown type yields null and gets the same rejection as a disallowed one.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new System.Runtime.Serialization.SerializationException("Type is not allowed: " + typeName);
                }
                return type;
            }
            /// <summary>
            /// Accepts a type recursively: arrays by their element type, generic types when both
            /// the definition and every argument pass, and otherwise a fixed list of leaf types.
            /// Example: Dictionary&lt;string, List&lt;List&lt;bool&gt;&gt;&gt; passes because
            /// Dictionary, string, List, List and bool all pass.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // Besides the collections themselves, generic comparer types from
                    // System.Collections.Generic whose names end in EqualityComparer`1 are
                    // admitted, since a serialized Dictionary carries its comparer.
                    bool knownDefinition = definition == typeof(Dictionary<,>) || definition == typeof(List<>) || definition == typeof(KeyValuePair<,>)
                        || (definition.Namespace == "System.Collections.Generic" && definition.Name.EndsWith("EqualityComparer`1"));
                    return knownDefinition && type.GetGenericArguments().All(IsAllowed);
                }
                // Non-generic leaves are spmDB, the five scalar kinds, DateTime and non-generic
                // EqualityComparer types of System.Collections.Generic. The spmObject family is
                // not on this list.
                return type == typeof(spmDB) || type == typeof(string) || type == typeof(float) || type == typeof(double)
                    || type == typeof(int) || type == typeof(bool) || type == typeof(DateTime)
                    || (type.Namespace == "System.Collections.Generic" && type.Name.EndsWith("EqualityComparer"));
            }
        }
        #endregion

        #region manipulate MODEL java data
        /// <summary>
        /// Checks all ten dictionaries in a fixed order, from IntValues through BoolArrayValues,
        /// and keeps the count from the last one that holds the name. Example: if IntValues has 5
        /// entries and StringValues 3 under the same name, the result is 3. A name found nowhere
        /// gives 0.
        /// </summary>
        public static int GetRazdelMaxIndex(spmDB db, string razdelName)
        {
            int result = 0;
            if (db.IntValues.ContainsKey(razdelName))
            {
                result = db.IntValues[razdelName].Count;
            }
            if (db.StringValues.ContainsKey(razdelName))
            {
                result = db.StringValues[razdelName].Count;
            }
            if (db.FloatValues.ContainsKey(razdelName))
            {
                result = db.FloatValues[razdelName].Count;
            }
            if (db.DoubleValues.ContainsKey(razdelName))
            {
                result = db.DoubleValues[razdelName].Count;
            }
            if (db.BoolValues.ContainsKey(razdelName))
            {
                result = db.BoolValues[razdelName].Count;
            }
            if (db.IntArrayValues.ContainsKey(razdelName))
            {
                result = db.IntArrayValues[razdelName].Count;
            }
            if (db.StringArrayValues.ContainsKey(razdelName))
            {
                result = db.StringArrayValues[razdelName].Count;
            }
            if (db.FloatArrayValues.ContainsKey(razdelName))
            {
                result = db.FloatArrayValues[razdelName].Count;
            }
            if (db.DoubleArrayValues.ContainsKey(razdelName))
            {
                result = db.DoubleArrayValues[razdelName].Count;
            }
            if (db.BoolArrayValues.ContainsKey(razdelName))
            {
                result = db.BoolArrayValues[razdelName].Count;
            }
            return result;
        }
        /// <summary>
        /// Searches only the string section and returns, in ascending order, the 1-based index of
        /// every entry equal to val by ordinal, case-sensitive comparison. Example: values a, b, a
        /// with val a give 1 and 3. A missing section or no match gives an empty list.
        /// </summary>
        public static List<int> GetIndexesByValue(spmDB db, string razdelName, string val)
        {
            List<int> result = new List<int>();
            if (db.StringValues.ContainsKey(razdelName))
            {
                for (int i = 0; i < db.StringValues[razdelName].Count; i++)
                {
                    if (db.StringValues[razdelName][i] == val)
                    {
                        // Converted to the 1-based numbering that the Get and Set methods expect.
                        int index = i + 1;
                        result.Add(index);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// A missing section or an index past the end returns an empty string. Index must be at
        /// least 1, because 0 or less becomes a negative list position and throws; this holds for
        /// every getter below.
        /// </summary>
        public static string GetStringValue(spmDB db, string razdelName, int index)
        {
            string result = string.Empty;
            if (db.StringValues.ContainsKey(razdelName) && index <= db.StringValues[razdelName].Count)
            {
                result = db.StringValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Writes val at the 1-based index and creates or pads the section as needed, so afterwards
        /// the section has at least index entries. Index must be at least 1 when the section
        /// exists; for a missing section, index 1 or less just gives a one-entry list.
        /// </summary>
        public static void SetStringValue(spmDB db, string razdelName, int index, string val)
        {
            if (db.StringValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.StringValues[razdelName].Count)
                {
                    // Replacing leaves Count unchanged, so the append branch below cannot also run
                    // for the same index.
                    db.StringValues[razdelName][index - 1] = val;
                }
                //append new line
                if (db.StringValues[razdelName].Count < index)
                {
                    // The loop reloads i from Count after each Add and stops one short of index,
                    // leaving the last place for val. Example: with 2 entries and index 5, blanks
                    // go in at 3 and 4 and val lands at 5.
                    for (int i = db.StringValues[razdelName].Count; i < index - 1; i = db.StringValues[razdelName].Count)
                    {
                        db.StringValues[razdelName].Add(string.Empty);
                    }
                    db.StringValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<string> list = new List<string>();
                // For a new section, index-1 empty strings come first and then val. Example: index
                // 3 gives empty, empty, val.
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(string.Empty);
                    curSize = list.Count;
                }
                list.Add(val);
                db.StringValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// Same lookup rule as GetStringValue; an absent entry reads as 0, the same as a stored 0.
        /// </summary>
        public static int GetIntValue(spmDB db, string razdelName, int index)
        {
            int result = 0;
            if (db.IntValues.ContainsKey(razdelName) && index <= db.IntValues[razdelName].Count)
            {
                result = db.IntValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Same growth rule as SetStringValue, padding with 0.
        /// </summary>
        public static void SetIntValue(spmDB db, string razdelName, int index, int val)
        {
            if (db.IntValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.IntValues[razdelName].Count)
                {
                    db.IntValues[razdelName][index - 1] = val;
                }
                //append new line
                if (db.IntValues[razdelName].Count < index)
                {
                    for (int i = db.IntValues[razdelName].Count; i < index - 1; i = db.IntValues[razdelName].Count)
                    {
                        db.IntValues[razdelName].Add(0);
                    }
                    db.IntValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<int> list = new List<int>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(0);
                    curSize = list.Count;
                }
                list.Add(val);
                db.IntValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// Returns float value from specified cell of MODEL Java
        /// </summary>
        /// <param name="db">Reference to spmDB data container</param>
        /// <param name="razdelName">Parameter section name</param>
        /// <param name="index">Parameter index from 1 to n</param>
        public static float GetFloatValue(spmDB db, string razdelName, int index)
        {
            // Falls back to 0 when the section is missing or the index is past the end.
            float result = 0;
            if (db.FloatValues.ContainsKey(razdelName) && index <= db.FloatValues[razdelName].Count)
            {
                result = db.FloatValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Sets float value to specified cell of MODEL Java 
        /// </summary>
        /// <param name="db">Reference to spmDB data container</param>
        /// <param name="razdelName">Parameter section name</param>
        /// <param name="index">Parameter index from 1 to n</param>
        public static void SetFloatValue(spmDB db, string razdelName, int index, float val)
        {
            if (db.FloatValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.FloatValues[razdelName].Count)
                {
                    db.FloatValues[razdelName][index - 1] = val;
                }
                //append new line
                if (db.FloatValues[razdelName].Count < index)
                {
                    // Gaps are filled with 0, so a later GetFloatValue cannot tell a padded entry
                    // from a stored zero.
                    for (int i = db.FloatValues[razdelName].Count; i < index - 1; i = db.FloatValues[razdelName].Count)
                    {
                        db.FloatValues[razdelName].Add(0);
                    }
                    db.FloatValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<float> list = new List<float>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(0);
                    curSize = list.Count;
                }
                list.Add(val);
                db.FloatValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// Double counterpart of GetFloatValue, with the same 1-based lookup and the same 0
        /// default.
        /// </summary>
        public static double GetDoubleValue(spmDB db, string razdelName, int index)
        {
            double result = 0;
            if (db.DoubleValues.ContainsKey(razdelName) && index <= db.DoubleValues[razdelName].Count)
            {
                result = db.DoubleValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Same growth rule as SetStringValue, padding with 0.0.
        /// </summary>
        public static void SetDoubleValue(spmDB db, string razdelName, int index, double val)
        {
            if (db.DoubleValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.DoubleValues[razdelName].Count)
                {
                    db.DoubleValues[razdelName][index - 1] = val;
                }
                //append new line
                if (db.DoubleValues[razdelName].Count < index)
                {
                    for (int i = db.DoubleValues[razdelName].Count; i < index - 1; i = db.DoubleValues[razdelName].Count)
                    {
                        db.DoubleValues[razdelName].Add(0);
                    }
                    db.DoubleValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<double> list = new List<double>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(0);
                    curSize = list.Count;
                }
                list.Add(val);
                db.DoubleValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// A missing section or an index past the end reads as false, the same as a stored false.
        /// </summary>
        public static bool GetBoolValue(spmDB db, string razdelName, int index)
        {
            bool result = false;
            if (db.BoolValues.ContainsKey(razdelName) && index <= db.BoolValues[razdelName].Count)
            {
                result = db.BoolValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Same growth rule as SetStringValue, padding with false.
        /// </summary>
        public static void SetBoolValue(spmDB db, string razdelName, int index, bool val)
        {
            if (db.BoolValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.BoolValues[razdelName].Count)
                {
                    db.BoolValues[razdelName][index - 1] = val;
                }
                //append new line
                if (db.BoolValues[razdelName].Count < index)
                {
                    for (int i = db.BoolValues[razdelName].Count; i < index - 1; i = db.BoolValues[razdelName].Count)
                    {
                        db.BoolValues[razdelName].Add(false);
                    }
                    db.BoolValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<bool> list = new List<bool>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(false);
                    curSize = list.Count;
                }
                list.Add(val);
                db.BoolValues.Add(razdelName, list);
            }
        }
        
        /// <summary>
        /// Returns the stored inner list itself, so changing it changes the database. A missing
        /// section or an index past the end gives a new empty list that is not stored.
        /// </summary>
        public static List<int> GetIntArrayValue(spmDB db, string razdelName, int index)
        {
            List<int> result = new List<int>();
            if (db.IntArrayValues.ContainsKey(razdelName) && index <= db.IntArrayValues[razdelName].Count)
            {
                result = db.IntArrayValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Same growth rule as the scalar setters. Each gap gets its own new empty list, and val is
        /// stored by reference, not copied.
        /// </summary>
        public static void SetIntArrayValue(spmDB db, string razdelName, int index, List<int> val)
        {
            if (db.IntArrayValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.IntArrayValues[razdelName].Count)
                {
                    // Replaces the whole inner list; the section no longer holds the old list
                    // object.
                    db.IntArrayValues[razdelName][index - 1] = val;
                }
                //but new line
                if (db.IntArrayValues[razdelName].Count < index)
                {
                    for (int i = db.IntArrayValues[razdelName].Count; i < index - 1; i = db.IntArrayValues[razdelName].Count)
                    {
                        db.IntArrayValues[razdelName].Add(new List<int>());
                    }
                    db.IntArrayValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<List<int>> list = new List<List<int>>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(new List<int>());
                    curSize = list.Count;
                }
                list.Add(val);
                db.IntArrayValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// Same rules as GetIntArrayValue: the stored list is returned by reference, and a fresh
        /// empty list is returned otherwise.
        /// </summary>
        public static List<string> GetStringArrayValue(spmDB db, string razdelName, int index)
        {
            List<string> result = new List<string>();
            if (db.StringArrayValues.ContainsKey(razdelName) && index <= db.StringArrayValues[razdelName].Count)
            {
                result = db.StringArrayValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Each padding entry is a separate empty list, so adding to one later leaves the others
        /// unchanged.
        /// </summary>
        public static void SetStringArrayValue(spmDB db, string razdelName, int index, List<string> val)
        {
            if (db.StringArrayValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.StringArrayValues[razdelName].Count)
                {
                    db.StringArrayValues[razdelName][index - 1] = val;
                }
                //but new line
                if (db.StringArrayValues[razdelName].Count < index)
                {
                    for (int i = db.StringArrayValues[razdelName].Count; i < index - 1; i = db.StringArrayValues[razdelName].Count)
                    {
                        db.StringArrayValues[razdelName].Add(new List<string>());
                    }
                    db.StringArrayValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<List<string>> list = new List<List<string>>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(new List<string>());
                    curSize = list.Count;
                }
                list.Add(val);
                db.StringArrayValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// Same reference and default rules as GetIntArrayValue.
        /// </summary>
        public static List<float> GetFloatArrayValue(spmDB db, string razdelName, int index)
        {
            List<float> result = new List<float>();
            if (db.FloatArrayValues.ContainsKey(razdelName) && index <= db.FloatArrayValues[razdelName].Count)
            {
                result = db.FloatArrayValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Same growth rule as SetIntArrayValue. Because val is stored by reference, later changes
        /// made by the caller show up in the database.
        /// </summary>
        public static void SetFloatArrayValue(spmDB db, string razdelName, int index, List<float> val)
        {
            if (db.FloatArrayValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.FloatArrayValues[razdelName].Count)
                {
                    db.FloatArrayValues[razdelName][index - 1] = val;
                }
                //but new line
                if (db.FloatArrayValues[razdelName].Count < index)
                {
                    for (int i = db.FloatArrayValues[razdelName].Count; i < index - 1; i = db.FloatArrayValues[razdelName].Count)
                    {
                        db.FloatArrayValues[razdelName].Add(new List<float>());
                    }
                    db.FloatArrayValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<List<float>> list = new List<List<float>>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(new List<float>());
                    curSize = list.Count;
                }
                list.Add(val);
                db.FloatArrayValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// Same reference and default rules as GetIntArrayValue.
        /// </summary>
        public static List<double> GetDoubleArrayValue(spmDB db, string razdelName, int index)
        {
            List<double> result = new List<double>();
            if (db.DoubleArrayValues.ContainsKey(razdelName) && index <= db.DoubleArrayValues[razdelName].Count)
            {
                result = db.DoubleArrayValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Same growth and reference rules as SetIntArrayValue.
        /// </summary>
        public static void SetDoubleArrayValue(spmDB db, string razdelName, int index, List<double> val)
        {
            if (db.DoubleArrayValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.DoubleArrayValues[razdelName].Count)
                {
                    db.DoubleArrayValues[razdelName][index - 1] = val;
                }
                //but new line
                if (db.DoubleArrayValues[razdelName].Count < index)
                {
                    for (int i = db.DoubleArrayValues[razdelName].Count; i < index - 1; i = db.DoubleArrayValues[razdelName].Count)
                    {
                        db.DoubleArrayValues[razdelName].Add(new List<double>());
                    }
                    db.DoubleArrayValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<List<double>> list = new List<List<double>>();
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(new List<double>());
                    curSize = list.Count;
                }
                list.Add(val);
                db.DoubleArrayValues.Add(razdelName, list);
            }
        }
        /// <summary>
        /// Same reference and default rules as GetIntArrayValue.
        /// </summary>
        public static List<bool> GetBoolArrayValue(spmDB db, string razdelName, int index)
        {
            List<bool> result = new List<bool>();
            if (db.BoolArrayValues.ContainsKey(razdelName) && index <= db.BoolArrayValues[razdelName].Count)
            {
                result = db.BoolArrayValues[razdelName][index - 1];
            }
            return result;
        }
        /// <summary>
        /// Same growth and reference rules as SetIntArrayValue.
        /// </summary>
        public static void SetBoolArrayValue(spmDB db, string razdelName, int index, List<bool> val)
        {
            if (db.BoolArrayValues.ContainsKey(razdelName))
            {
                //existing line
                if (index <= db.BoolArrayValues[razdelName].Count)
                {
                    db.BoolArrayValues[razdelName][index - 1] = val;
                }
                //but new line
                if (db.BoolArrayValues[razdelName].Count < index)
                {
                    for (int i = db.BoolArrayValues[razdelName].Count; i < index - 1; i = db.BoolArrayValues[razdelName].Count)
                    {
                        db.BoolArrayValues[razdelName].Add(new List<bool>());
                    }
                    db.BoolArrayValues[razdelName].Add(val);
                }
            }
            else
            {
                //create values
                List<List<bool>> list = new List<List<bool>>();
                // A new section with index 1 or less holds only val; a larger index puts index-1
                // empty lists before it.
                int curSize = list.Count;
                while (curSize < index - 1)
                {
                    list.Add(new List<bool>());
                    curSize = list.Count;
                }
                list.Add(val);
                db.BoolArrayValues.Add(razdelName, list);
            }
        }
        #endregion
    }

    /// <summary>
    /// Serializable element node that holds its child elements directly in Children, next to its
    /// parameter, formula and position lists.
    /// </summary>
    [Serializable]
    public class spmObject
    {
        /// <summary>
        /// Not set by the constructor, so it starts at 0.
        /// </summary>
        public int RESH { get; set; }
        public int IDexemplar { get; set; }
        public int IDanalog { get; set; }
        public int IDlocal { get; set; }
        public int IDParent { get; set; }
        public int IDBackBrother { get; set; }
        public int IDNextBrother { get; set; }
        public string Metka { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Type { get; set; }
        public string Solid { get; set; }
        public List<spmObject> Children { get; set; }
        public List<spmParameter> Parameters { get; set; }
        public List<spmFormula> Formulas { get; set; }
        public List<spmMS> Positions { get; set; }
        /// <summary>
        /// Both the outer and inner maps are keyed by string. It is a public field rather than a
        /// property, which BinaryFormatter serializes the same way.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ChildrenParLinks = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// All IDs start at 0 and all text starts empty except Solid, which starts as "+". Every
        /// list starts empty so callers can Add without null checks.
        /// </summary>
        public spmObject()
        {
            IDexemplar = 0;
            IDanalog = 0;
            IDlocal = 0;
            this.IDParent = 0;
            IDBackBrother = 0;
            IDNextBrother = 0;
            Metka = string.Empty;
            Name = String.Empty;
            Code = String.Empty;
            Type = String.Empty;
            Solid = "+";
            ChildrenParLinks = new Dictionary<string, Dictionary<string, string>>();
            Children = new List<spmObject>();
            Parameters = new List<spmParameter>();
            Formulas = new List<spmFormula>();
            Positions = new List<spmMS>();
        }
    }

    /// <summary>
    /// ValueUndefined starts true, so a new parameter counts as having no value until a caller
    /// clears the flag.
    /// </summary>
    [Serializable]
    public class spmParameter
    {
        public int IDglobal { get; set; }
        public int IDglobalAnalog { get; set; }
        public int IDlocal { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public int Type { get; set; }
        public bool Control { get; set; }
        public bool ValueUndefined { get; set; }
        public string ValueString { get; set; }
        public float ValueFloat { get; set; }
        public int LinkID { get; set; }
        /// <summary>
        /// IDs start at -1, unlike the 0 default of the spmObject IDs, and Type starts at 1.
        /// </summary>
        public spmParameter()
        {
            IDglobal = -1;
            IDglobalAnalog = -1;
            IDlocal = -1;
            Name = string.Empty;
            Comment = string.Empty;
            Type = 1;
            Control = false;
            ValueUndefined = true;
            ValueString = string.Empty;
            ValueFloat = 0;
            LinkID = 0;
        }

    }
    /// <summary>
    /// Formula text with its three IDs; all IDs start at -1.
    /// </summary>
    [Serializable]
    public class spmFormula
    {
        public int IDglobal { get; set; }
        public int IDglobalAnalog { get; set; }
        public int IDlocal { get; set; }
        public string Formula { get; set; }
        public spmFormula()
        {
            IDglobal = -1;
            IDglobalAnalog = -1;
            IDlocal = -1;
            Formula = String.Empty;
        }
    }

    /// <summary>
    /// Predefined IJ Форма_Место
    /// </summary>
    [Serializable]
    public class spmMS
    {
        /// <summary>
        /// Global (Database In-Out) IDglobal_MS
        /// </summary>
        public int IDglobal { get; set; }
        /// <summary>
        /// CODE_
        /// </summary>
        public string ReferenceAsIS { get; set; }
        /// <summary>
        /// CODE_SP
        /// </summary>
        public string FromElement { get; set; }
        /// <summary>
        /// CODE_OT
        /// </summary>
        public string ToElement { get; set; }
        /// <summary>
        /// IDSP
        /// </summary>
        public int FromElementID { get; set; }
        /// <summary>
        /// IDOT
        /// </summary>
        public int ToElementID { get; set; }
        /// <summary>
        /// Starts empty and holds this entry's items in list order.
        /// </summary>
        public List<spmMSitem> Items { get; set; }
        /// <summary>
        /// IDglobal starts at -1, the two element IDs at 0 and all codes empty.
        /// </summary>
        public spmMS()
        {
            IDglobal = -1;
            ReferenceAsIS = String.Empty;
            FromElement = String.Empty;
            FromElementID = 0;
            ToElement = String.Empty;
            ToElementID = 0;
            Items = new List<spmMSitem>();
        }
    }
    /// <summary>
    /// Predefined IJ Пункт_Формы_Место
    /// </summary>
    [Serializable]
    public class spmMSitem
    {
        /// <summary>
        /// Global (Database In-Out) IDglobal_MS_ITEM
        /// </summary>
        public int IDglobal { get; set; }
        /// <summary>
        /// Действие
        /// </summary>
        public spmMSaction Action { get; set; }
        /// <summary>
        /// ЯН
        /// </summary>
        public string ValueAsIs { get; set; }
        /// <summary>
        /// ИН_ИМЯ
        /// </summary>
        public string ValueParName { get; set; }
        /// <summary>
        /// ИН_НОМ
        /// </summary>
        public int ValueParIDlocal { get; set; }
        /// <summary>
        /// СИМВОЛ
        /// </summary>
        public string ValueParSign { get; set; }
        /// <summary>
        /// количеств. значение
        /// </summary>
        public Single Value { get; set; }
        /// <summary>
        /// Action starts as spmMSaction.undefined and IDglobal at -1; the remaining values start
        /// empty or 0.
        /// </summary>
        public spmMSitem()
        {
            IDglobal = -1;
            Action = spmMSaction.undefined;
            ValueAsIs = String.Empty;
            ValueParName = String.Empty;
            ValueParIDlocal = 0;
            ValueParSign = String.Empty;
            Value = 0;
        }
    }
}
