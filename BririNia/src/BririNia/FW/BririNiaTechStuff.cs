/*
 * Builds the assembly sequence of an element as a new SMod record and stores its id in nomstm.
 * Entries are the 1-based positions of children along the sled/spsled chain, and zeros separate
 * groups. When there are 'т' children, the sequence is the reversed 'т' positions, preceded by any
 * "т_node" child. A triple 0, source, 'k'-position follows for each 'k' child. Without 'т'
 * children but with a "т_node" child, it holds only the pairs node, 'k'-position, separated by
 * zeros. When neither kind of child is present, no SMod is created.
 */
using System.Collections.Generic;

namespace BririNia.FW {
    public static class BririNiaTechStuff {

        public static void FixTsep(i_Element elem, bool add_k_to_last) {
            BririNia bririnia = elem.GetBririNia();
            bool has_t_children = false;
            int tsep_node = -1;
            List<int> tsep = new List<int>();
            int cnt = 1;
            for (int i = elem.sled; i > 0; i = bririnia.GetElem(i).spsled) {
                if (bririnia.GetElem(i).type == 'т') {
                    has_t_children = true;
                    tsep.Add(cnt);
                }
                cnt++;
            }
            // For example, 'т' at positions 2 and 3 with a "т_node" at 1 gives [1,3,2].
            tsep.Reverse();
            cnt = 1;
            for (int i = elem.sled; i > 0; i = bririnia.GetElem(i).spsled) {
                if (bririnia.GetElem(i).spec == "т_node") {
                    tsep.Insert(0, cnt);
                    tsep_node = cnt;
                }
                cnt++;
            }
            if (has_t_children) {
                List<int> mstm = new List<int>();
                cnt = 1;
                for (int i = elem.sled; i > 0; i = bririnia.GetElem(i).spsled) {
                    i_Element child_check = bririnia.GetElem(i);
                    if (child_check.type == 'k') {
                        bool process = false;
                        for (int j = 0; j < tsep.Count; j++) {
                            // A 'k' child is tied to every sequence entry whose element has the
                            // same name. With [1,3,2] and a 'k' at 4 named like child 3, [0,3,4]
                            // is appended.
                            if (bririnia.GetElem(elem.id, tsep[j])
                                .name == child_check.name) {
                                mstm.Add(0);
                                mstm.Add(tsep[j]);
                                mstm.Add(cnt);
                                process = true;
                            }
                        }
                        if (!process) {
                            mstm.Add(0); 
                            // Without a name match, the 'k' child is tied to the last sequence
                            // entry when add_k_to_last is true and to the first entry otherwise.
                            if (add_k_to_last){
                                mstm.Add(tsep[tsep.Count-1]);
                            } else {
                                mstm.Add(tsep[0]);
                            }
                            mstm.Add(cnt);
                        }
                    }
                    cnt++;
                }
                int smod_id = bririnia.CreateSMod();
                elem.nomstm = smod_id;
                List<int> actual_sep = new List<int>();
                actual_sep.AddRange(tsep);
                actual_sep.AddRange(mstm);
                bririnia.GetSMod(smod_id).Atsep.AddRange(actual_sep);
            } else {
                if (tsep_node > 0) {

                    List<int> mstm = new List<int>();
                    cnt = 1;
                    bool first_elem_process = false;
                    for (int i = elem.sled; i > 0; i = bririnia.GetElem(i).spsled) {
                        i_Element child_check = bririnia.GetElem(i);
                        if (child_check.type == 'k') {
                            // Zeros go only between pairs, so with 'k' children at 2 and 4 and the
                            // node at 1 the result is [1,2,0,1,4].
                            if (first_elem_process) {
                                mstm.Add(0);
                            }
                            mstm.Add(tsep_node);
                            mstm.Add(cnt);
                            first_elem_process = true;
                        }
                        cnt++;
                    }
                    int smod_id = bririnia.CreateSMod();
                    elem.nomstm = smod_id;
                    List<int> actual_sep = new List<int>();
                    actual_sep.AddRange(mstm);
                    bririnia.GetSMod(smod_id).Atsep.AddRange(actual_sep);
                }
            }
        }
    }
}
