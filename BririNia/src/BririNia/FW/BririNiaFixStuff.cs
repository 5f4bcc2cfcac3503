/*
 * Repairs element data in bulk. Fix_Metka renames the children of an element by type and per-type
 * count, and Set_Ntype_in_komplekt gives every descendant of each 'k' element the type 'Н' through
 * the recursive Fix_Type. Each walk starts at an element's sled and follows spsled until it
 * reaches an id of zero or below.
 */
using System.Collections.Generic;


namespace BririNia.FW {
    public class BririNiaFixStuff {
        BririNia data;
        public BririNiaFixStuff(BririNia input_data) {
            this.data = input_data;
        }

        /// <summary>
        /// Sets each child's metka to its type char plus a running count for that type, so children
        /// of types k, t, k become k1, t1, k2. Every recursive call starts its own counters, so
        /// numbering restarts at each level.
        /// </summary>
        public void Fix_Metka(int start_id, bool recursive) {
            Dictionary<char, int> countByType = new Dictionary<char, int>();
            int elemCount = data.GetElemCount();
            // With one element or none, nothing is renumbered.
            if (elemCount > 1) {
                int cl = data.GetElem(start_id).sled;
                while (cl > 0) {
                    i_Element cur = data.GetElem(cl);
                    if (!countByType.ContainsKey(cur.type)) {
                        countByType.Add(cur.type, 1);
                    } else {
                        countByType[cur.type]++;
                    }
                    cur.metka = cur.type.ToString() + countByType[cur.type].ToString();
                    // The recursion is only entered when AchildID is non-empty, while the
                    // recursive call walks the sled/spsled chain.
                    if (recursive && cur.AchildID.Count > 0) {
                        Fix_Metka(cl, recursive);
                    }
                    cl = data.GetElem(cl).spsled;
                }
            }
        }

        /// <summary>
        /// Sets type_to_set on all children, and on all deeper descendants when recursive is true;
        /// the start element itself keeps its type.
        /// </summary>
        private void Fix_Type(int start_id, bool recursive, char type_to_set) {
            int cl = data.GetElem(start_id).sled;
            while (cl > 0) {
                i_Element cur = data.GetElem(cl);
                cur.type = type_to_set;
                if (recursive && cur.AchildID.Count > 0) {
                    Fix_Type(cl, recursive, type_to_set);
                }
                cl = data.GetElem(cl).spsled;
            }
        }

        public void Set_Ntype_in_komplekt() {
            int elemCount = data.GetElemCount();
            // Visits ids 1 to count-1. The 'k' elements keep type 'k', but their descendants,
            // including nested 'k' elements, become 'Н'.
            for (int i = 1; i < elemCount; i++) {
                i_Element curel = data.GetElem(i);
                if (curel.type == 'k'){
                    Fix_Type(curel.id, true, 'Н');
                }
            }
        }
    }
}
