/*
 * Reorders the children of one selected element, either by a priority list of type chars or by the
 * integer value of a named parameter. The parent's AchildID list is rebuilt in the new order, and
 * with two or more children the sled, sppred and spsled links are rewritten to match. Children are
 * grouped in a SortedList keyed by rank, so children of equal rank keep their previous relative
 * order. The type priority comes from spm_BririNia_sort.config beside the running assembly, with a
 * built-in default.
 */
using System.Collections.Generic;


namespace BririNia.FW {

    public class BririNiaSort {

        /// <summary>
        /// A handler receives one child and returns parameter names to sort it by; a non-empty list
        /// replaces the names passed to doSortByParValue for that child.
        /// </summary>
        public delegate List<string> eConditionForCustomParName_in_doSortByParValue_Delegate(i_Element elem);

        BririNia bririnia;
        int selected_id;
        obdera.tools.dataSettings sets;
        string global_type_priority;
        obdera.tools.LogMessagesManager _log = new obdera.tools.LogMessagesManager(typeof(BririNiaSort));

        /// <summary>
        /// With null data the constructor logs and returns, leaving the model, the settings and the
        /// priority string unset.
        /// </summary>
        public BririNiaSort(BririNia _bririnia, int selected_id) {
            if (_bririnia == null) {
                _log.Error("Ошибка получения данных базы");
                return;
            }
            this.bririnia = _bririnia;
            this.selected_id = selected_id;

            sets = new obdera.tools.dataSettings(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar + "spm_BririNia_sort.config");
            LoadSettings();
        }

        /// <summary>
        /// Lets one instance sort another element's children.
        /// </summary>
        public void ChangeSelectedID(int new_id) {
            this.selected_id = new_id;
        }

        private void LoadSettings() {
            global_type_priority = sets.GetParam("SortByType", "Priority");
            if (global_type_priority == string.Empty) {
                // Used when the config has no Priority value. Entries are separated by ';' and
                // compared after Trim.
                global_type_priority = @"Ф; k; t; т; к; С; с; Д; Y; y; Г; e; M; m; 0; 1; Н; *; _; -";
            }
        }

        public void doSortByType(string type_priority) {
            _doSortByType(type_priority);
        }

        public void doSortByType() {
            _doSortByType(global_type_priority);
        }

        private void _doSortByType(string theType_priority) {
            i_Element parent = bririnia.GetElem(selected_id);
            List<int> childs = parent.AchildID;
            SortedList<int, List<int>> sort_arr = new SortedList<int, List<int>>();
            // Each distinct trimmed entry gets a rank starting at 1; a repeated entry keeps its
            // first rank.
            string[] type_priority = theType_priority.Split(new char[] { ';' });
            Dictionary<string, int> priorityByType = new Dictionary<string, int>();
            int nextPriority = 1;
            for (int i = 0; i < type_priority.Length; i++) {
                if (!priorityByType.ContainsKey(type_priority[i].Trim())) {
                    priorityByType.Add(type_priority[i].Trim(), nextPriority);
                    nextPriority++;
                }
            }
            int childcnt = childs.Count;
            for (int i = 0; i < childcnt; i++) {
                string curType = bririnia.GetElem(childs[i]).type.ToString() ?? "";
                // A type that is not listed gets nextPriority+1, which places it after every
                // listed type. With "k; t", children of types t, x, k end up in the order k, t, x.
                int priority = priorityByType.ContainsKey(curType) ? priorityByType[curType] : nextPriority + 1;
                if (sort_arr.ContainsKey(priority)) {
                    sort_arr[priority].Add(childs[i]);
                } else {
                    sort_arr.Add(priority, new List<int>() { childs[i] });
                }
            }

            int[] tmpArr = new int[sort_arr.Keys.Count];
            sort_arr.Keys.CopyTo(tmpArr, 0);
            // childs is the parent's own AchildID list, so clearing and refilling it reorders the
            // parent's children in place.
            childs.Clear();
            for (int i = 0; i < tmpArr.Length; i++) {
                childs.AddRange(sort_arr[tmpArr[i]]);
            }

            // The first child gets sppred -1 and the last gets spsled -1. With a single child, no
            // links are changed.
            if (childs.Count > 1) {
                i_Element fst = bririnia.GetElem(childs[0]);
                fst.sppred = -1;
                fst.spsled = childs[1];
                fst.pred = parent.id;
                i_Element lst = bririnia.GetElem(childs[childs.Count - 1]);
                lst.sppred = childs[childs.Count - 2];
                lst.spsled = -1;
                parent.sled = childs[0];
            }

            for (int i = 1; i < childs.Count - 1; i++) {
                i_Element tmp = bririnia.GetElem(childs[i]);
                tmp.sppred = childs[i - 1];
                tmp.spsled = childs[i + 1];
            }
        }

        public event eConditionForCustomParName_in_doSortByParValue_Delegate eConditionForCustomParName_in_doSortByParValue;

        /// <summary>
        /// Returns the largest value in list, or int.MinValue when the list is empty.
        /// </summary>
        private int getMaxKey(IList<int> list) {
            int max = int.MinValue;
            if (list.Count != 0) {
                foreach (int intKey in list) {
                    if (intKey > max) {
                        max = intKey;
                    }
                }
            }

            return (max);
        }


        public void doSortByParValue(List<string> names) {
            const int untouchedVal = -1;

            i_Element parent = bririnia.GetElem(selected_id);
            List<int> childs = parent.AchildID;
            SortedList<int, List<int>> srtList = new SortedList<int, List<int>>();

            for (int i = 0; i < childs.Count; i++) {
                // A child that has none of the names keeps rank -1 and so comes before children
                // with values.
                int pos = untouchedVal;
                i_Element elem = bririnia.GetElem(childs[i]);

                List<string> parNames = names;
                if (eConditionForCustomParName_in_doSortByParValue != null) {
                    if (eConditionForCustomParName_in_doSortByParValue(elem).Count > 0) {
                        parNames = eConditionForCustomParName_in_doSortByParValue(elem);
                    }
                }

                elem = elem.GetBririNia().GetElem(elem.id);
                // Only the first listed name the child has is used. int.TryParse gives 0 on
                // failure, so values "5", absent, "abc", "2" sort as absent, "abc", "2", "5".
                for (int j = 0; j < parNames.Count; j++) {
                    if (elem.AparameterID.ContainsKey(parNames[j])) {
                        int.TryParse(bririnia.GetPar(elem.AparameterID[parNames[j]]).value_smart, out pos);
                        break;
                    }
                }
                if (srtList.ContainsKey(pos)) { // равные значения - рядом, в прежнем порядке
                    srtList[pos].Add(childs[i]);
                } else {
                    srtList.Add(pos, new List<int>() { childs[i] });
                }
            }
            if (srtList.Count > 0) {
                childs.Clear();
                int[] keys_array = new int[srtList.Count];
                srtList.Keys.CopyTo(keys_array, 0);
                for (int i = 0; i < keys_array.Length; i++) {
                    childs.AddRange(srtList[keys_array[i]]);
                }

                if (childs.Count > 1) {
                    i_Element fst = bririnia.GetElem(childs[0]);
                    fst.sppred = -1;
                    fst.spsled = childs[1];
                    fst.pred = parent.id;
                    i_Element lst = bririnia.GetElem(childs[childs.Count - 1]);
                    lst.sppred = childs[childs.Count - 2];
                    lst.spsled = -1;
                    parent.sled = childs[0];
                }

                for (int i = 1; i < childs.Count - 1; i++) {
                    i_Element tmp = bririnia.GetElem(childs[i]);
                    tmp.sppred = childs[i - 1];
                    tmp.spsled = childs[i + 1];
                }
            }
        }
    }
}
