/*
 * Reads the DATA section of a STEP exchange file into instances keyed by name, then lays those
 * instances out as a parent/child tree in spmDB arrays indexed by instance number. ImportData runs
 * first. It joins physical lines into whole instances ending in ';', and SingleEntityInstance
 * splits each one into a name, an entity type and a flat list of Attribute values. ToSpmDb then
 * resets every row to defaults. It takes each instance's first integer reference as its parent and
 * writes PRED/SLED links, a doubly linked sibling chain in SPSLED/SPPRED and child counts in KWEL.
 */
using obdera.spm.db;

namespace obdera.spm
{
    public class StepImporter
    {
        public class Attribute
        {
            private const string UnsetAttributeValue = "$";
            private const string DerivedInSubtypeAttributeValue = "*";

            public string Value { get; set; }

            public Attribute(string attributeValue)
            {
                // Trimming both ends turns list pieces such as "(#3" and "#4)" into "#3" and "#4",
                // but the list boundaries are lost, so one list attribute becomes several flat
                // attributes.
                Value = attributeValue.Trim('(', ')', ' '); // hack to handle list as well
            }

            public bool IsSet()
            {
                return Value != UnsetAttributeValue;
            }

            public bool IsDerivedInSubtype()
            {
                return Value == DerivedInSubtypeAttributeValue;
            }

            public bool IsReference()
            {
                // The reference is not resolved here; ToSpmDb parses the number after '#'.
                return Value.StartsWith('#');
            }

            public override string ToString()
            {
                return Value;
            }
        }

        public class SingleEntityInstance
        {
            public string InstanceName { get; set; }
            public string EntityName { get; set; }
            public List<Attribute> Attributes { get; set; } = new List<Attribute>();

            /// <summary>
            /// Expects a whole instance such as "#7=ENTITY(#3,(#4,#5),$);". The name is the text
            /// before the first '=', the entity lies between that '=' and the first '(', and the
            /// attributes lie between that '(' and the last ')'. The example gives "#7", "ENTITY"
            /// and the attributes "#3", "#4", "#5", "$". Text lacking '=' or '(' makes the slicing
            /// throw.
            /// </summary>
            public SingleEntityInstance(string dataSectionLine)
            {
                InstanceName = dataSectionLine[..dataSectionLine.IndexOf('=')];
                int startIdx = dataSectionLine.IndexOf('=') + 1;
                EntityName = dataSectionLine[startIdx..dataSectionLine.IndexOf('(')];
                startIdx = dataSectionLine.IndexOf('(') + 1;
                // An empty list such as "ENTITY()" yields no attributes, since empty pieces are
                // dropped.
                string[] allAttributes = dataSectionLine[startIdx..dataSectionLine.LastIndexOf(')')].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                for (int i = 0; i < allAttributes.Length; i++)
                {
                    Attributes.Add(new Attribute(allAttributes[i]));
                }
            }

            /// <summary>
            /// Produces the text stored as NAME in ToSpmDb, for example "Instance name: #7; Entity
            /// name: ENTITY; References: #3, #4, #5", or "none" when no attribute starts with '#'.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                bool anyReferenceFlag = false;
                builder.Append("Instance name: ").Append(InstanceName).Append("; ");
                builder.Append("Entity name: ").Append(EntityName).Append("; ");
                builder.Append("References: ");
                foreach (var item in Attributes)
                {
                    if (item.IsReference())
                    {
                        builder.Append(item).Append(", ");
                        anyReferenceFlag = true;
                    }
                };
                if (anyReferenceFlag)
                {
                    // Removes the ", " left after the last reference.
                    builder.Remove(builder.Length - 2, 2);
                }
                else
                {
                    builder.Append("none");
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Main convertion function
        /// </summary>
        /// <param name="db">spmDB-database</param>
        /// <param name="data">STEP-format dictionary</param>
        /// <returns>Converted spmDB-database with info from STEP-format dictionary</returns>
        public spmDB ToSpmDb(spmDB db, Dictionary<string, SingleEntityInstance> data)
        {
            // The highest numeric instance key sizes every 1-based output array, so gaps in
            // numbering still get default rows. Keys whose tail after '#' is not an integer are
            // skipped here and are never read later.
            int instancesCount = 0;
            foreach (string key in data.Keys)
            {
                if (int.TryParse(key.TrimStart('#'), out int keyInt))
                {
                    if (keyInt > instancesCount)
                    {
                        instancesCount = keyInt;
                    }
                }
            }

            // Sets defaults for every row, including numbers with no instance; rows of existing
            // instances are overwritten in the next loop.
            for (int i = 1; i <= instancesCount; i++) // init output arrays
            {
                spmDBManager.SetIntValue(db, "SLED", i, 0);
                spmDBManager.SetIntValue(db, "PRED", i, 0);
                spmDBManager.SetIntValue(db, "SPSLED", i, 0);
                spmDBManager.SetIntValue(db, "SPPRED", i, 0);
                spmDBManager.SetIntValue(db, "NRAN", i, 0);
                spmDBManager.SetStringValue(db, "NAME", i, "null");
                spmDBManager.SetStringValue(db, "METEL", i, "00000000");
                spmDBManager.SetIntValue(db, "RESH", i, 1);
                spmDBManager.SetStringValue(db, "TELO", i, "+");
                spmDBManager.SetStringValue(db, "TIP", i, "-");
            }

            Dictionary<int, List<int>> allFather = new Dictionary<int, List<int>>();
            Dictionary<int, int> allSons = new Dictionary<int, int>();

            // The ascending order matters: children are appended to allFather in increasing
            // number, which fixes both the child stored in SLED and the sibling order linked
            // below.
            for (int i = 1; i <= instancesCount; i++)
            {
                if (data.ContainsKey("#" + i.ToString()))
                {
                    SingleEntityInstance instance = data["#" + i.ToString()];
                    spmDBManager.SetStringValue(db, "SPEC", i, $"spec-{i}");
                    spmDBManager.SetIntValue(db, "ADAN", i, i);
                    spmDBManager.SetIntValue(db, "NRAN", i, i);
                    spmDBManager.SetStringValue(db, "METEL", i, i.ToString());
                    spmDBManager.SetIntValue(db, "RESH", i, i);
                    spmDBManager.SetStringValue(db, "TELO", i, "+");
                    spmDBManager.SetStringValue(db, "TIP", i, "Д");

                    foreach (var attr in instance.Attributes)
                    {
                        // Only the first reference whose number parses as an integer becomes the
                        // parent, because of the break; later references are ignored. For
                        // "#10=A(#3,#4)", instance 10 gets PRED 3 and joins the children of 3.
                        if (attr.IsReference())
                        {
                            if (int.TryParse(attr.Value.TrimStart('#'), out int val))
                            {
                                if (!allFather.ContainsKey(val))
                                {
                                    allFather.Add(val, new List<int>() { i });
                                }
                                else
                                {
                                    allFather[val].Add(i);
                                }
                                spmDBManager.SetIntValue(db, "PRED", i, val);
                                // Count is 1 only when i is the first child recorded for val, so
                                // SLED holds the lowest-numbered child.
                                if (allFather[val].Count == 1) // SLED - первый дочерний элемент
                                {
                                    spmDBManager.SetIntValue(db, "SLED", val, i);
                                }
                                break;
                            }
                        }
                    }
                    spmDBManager.SetStringValue(db, "NAME", i, instance.ToString());
                }
            }

            int[] fathers = new int[allFather.Keys.Count];
            allFather.Keys.CopyTo(fathers, 0);
            for (int i = 0; i < fathers.Length; i++)
            {
                // Builds a doubly linked sibling list per parent, with 0 at both ends. Children
                // [4, 9, 12] give 9 SPPRED 4 and SPSLED 12, 4 SPPRED 0, and 12 SPSLED 0.
                for (int j = 0; j < allFather[fathers[i]].Count; j++)
                {
                    int prev = j > 0 ? allFather[fathers[i]][j - 1] : 0;
                    int curr = allFather[fathers[i]][j];
                    int next = j < (allFather[fathers[i]].Count - 1) ? allFather[fathers[i]][j + 1] : 0;

                    spmDBManager.SetIntValue(db, "SPSLED", curr, next);
                    spmDBManager.SetIntValue(db, "SPPRED", curr, prev);
                }
            }

            for (int i = 1; i <= instancesCount; i++)
            {
                int sons = 0;
                // Rows that are nobody's parent get KWEL 0.
                if (allFather.ContainsKey(i))
                {
                    sons = allFather[i].Count;
                }
                spmDBManager.SetIntValue(db, "KWEL", i, sons);
            }

            int[] sonsIndexes = new int[allSons.Keys.Count];
            allSons.Keys.CopyTo(sonsIndexes, 0);
            for (int i = 0; i < sonsIndexes.Length; i++)
            {
                spmDBManager.SetIntValue(db, "kolAN", sonsIndexes[i], allSons[sonsIndexes[i]]);
            }
            return db;
        }

        /// <summary>
        /// Import STEP-01 format function
        /// </summary>
        /// <param name="filePath">Path to file</param>
        /// <returns>STEP-format dictionary, null if the file could not be read</returns>
        public static Dictionary<string, SingleEntityInstance>? ImportData(string filePath)
        {
            Dictionary<string, SingleEntityInstance> importedData = new Dictionary<string, SingleEntityInstance>();
            try
            {
                using StreamReader sr = new StreamReader(filePath);
                // Only lines after one starting with "DATA" and before the next one starting with
                // "ENDSEC" are used; header lines are skipped.
                bool dataSectionFlag = false;
                string? currentLine;
                string entity = string.Empty; // instance may span several lines
                while ((currentLine = sr.ReadLine()) != null)
                {
                    if (currentLine.StartsWith("DATA"))
                    {
                        dataSectionFlag = true;
                        continue;
                    }

                    if (dataSectionFlag && currentLine.StartsWith("ENDSEC"))
                    {
                        dataSectionFlag = false;
                        continue;
                    }

                    if (dataSectionFlag)
                    {
                        // Trimmed lines are joined without a separator until the text ends in ';',
                        // so an instance spread over several lines is parsed as one string. An
                        // unfinished instance left at end of file is dropped.
                        entity += currentLine.Trim();
                        if (entity.EndsWith(';'))
                        {
                            // The key is the text before the first '='. A repeated key makes Add
                            // throw, as does an instance without '='. Either exception goes to the
                            // catch below.
                            importedData.Add(entity[..entity.IndexOf('=')], new SingleEntityInstance(entity));
                            entity = string.Empty;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, from opening the file or from parsing, is printed, and the whole
                // import yields null, discarding instances already read.
                Console.WriteLine(e.Message);
                return null;
            }
            return importedData;
        }
    }
}
