/*
 * Keeps an in-memory element tree. Exemplars in spm_objects are linked by parent, first-child,
 * sibling and resh numbers, and each points through nran to a shared analog keyed by its spec
 * string. Index-parallel lists hold the parameter, formula, property and scale ids of analogs and
 * exemplars. Index 0 of every structure is a root placeholder made by the constructor, so real ids
 * start at 1. AddElem appends entries, and deletion removes them and renumbers every stored id
 * above the removed one. Database work goes through events, which _GetElem also wires to each
 * i_Element facade it builds, while loadElemFromSPB and saveElemToSPB move the same data to and
 * from file sections.
 */
using System.Collections.Generic;
using static obdera.spm.utils.bazUtils;

namespace BririNia
{
    /// <summary> Контроллер структуры данных элементов </summary> 
    [System.Serializable]
    public class m_ElemMng
    {
        /// <summary>
        /// Within this class AddElem is the one place that raises it, and GetGlobalCount returns
        /// it. Loading from file and deleting leave it unchanged, so it counts elements added since
        /// construction, not the elements now in the tree.
        /// </summary>
        public int global_count { get; set; }
        /// <summary>
        /// Next analog id that AddElem hands out. It starts at 1 because analog 0 is the root
        /// placeholder. It grows by one for each new spec from AddElem or the file loader, and
        /// drops by one when the last exemplar of an analog is fully deleted.
        /// </summary>
        public int last_nran_id { get; set; }
        /// <summary>
        /// Exemplars indexed by exemplar id, with entry 0 as the root placeholder. Each entry's
        /// nran is its analog id, and its sled, spsled, sppred and pred hold exemplar ids. Walks
        /// over sled and spsled stop at the first value not above 0, so both 0 and -1 end a chain.
        /// </summary>
        public List<c_TreeStructObject> spm_objects { get; set; }
        /// <summary>
        /// Analogs keyed by spec string, each value carrying its analog id. Code here moves freely
        /// between ST_id_to_spec[nran] and spm_objects_common[spec].id, so an analog's id has to
        /// match its index in ST_id_to_spec and in the per-analog ST lists.
        /// </summary>
        public Dictionary<string, c_Object_common> spm_objects_common { get; set; }
        /// <summary>
        /// Analog id to spec key, the reverse of the dictionary above; index 0 holds the root spec.
        /// </summary>
        public List<string> ST_id_to_spec { get; set; }
        /// <summary>
        /// Maps a nomstm number to the analog id that owns it, seeded with 0 to 0 for the root.
        /// GetElem with byNomStModID resolves through it, and removing an analog renumbers its
        /// values.
        /// </summary>
        public Dictionary<int, int> ST_NomStMod_id_TO_analog_elem_id { get; set; }
        /// <summary>
        /// Per-analog exemplar ids, indexed by analog id. Deletion first overwrites a removed
        /// exemplar id with 0 and then lowers larger ids, so entries of 0 can appear here; GetElem
        /// byAnalogID returns null when the first entry is 0.
        /// </summary>
        public List<List<int>> ST_analog_elem_id_TO_exemplar_ids { get; set; }
        /// <summary>
        /// Per-analog parameter identifier ids, shared by every exemplar of that analog.
        /// </summary>
        public List<List<int>> ST_analog_elem_id_TO_par_idens { get; set; }
        /// <summary>
        /// Per-exemplar parameter value ids, one list per spm_objects entry and at the same index.
        /// </summary>
        public List<List<int>> ST_exemplar_elem_id_TO_par_values { get; set; }
        /// <summary>
        /// Per-exemplar property ids, index-aligned with spm_objects like the value lists.
        /// </summary>
        public List<List<int>> ST_exemplar_elem_id_TO_properties { get; set; }
        /// <summary>
        /// Per-analog formula ids; _GetElem fetches formulas by analog id, not from this list.
        /// </summary>
        public List<List<int>> ST_analog_elem_id_TO_formula_ids { get; set; }
        /// <summary>
        /// Per-exemplar scale ids, renumbered when scale links are removed during a deletion.
        /// </summary>
        public List<List<int>> ST_exemplar_elem_id_TO_ms_ids { get; set; }
        /// <summary>
        /// Filled from the POSLED section with a placeholder at index 0 and written back from index
        /// 1; nothing else in this class changes it.
        /// </summary>
        public List<int> internal_POSLED { get; set; }
        /// <summary>
        /// Threshold for Message: a message goes out only when its level is at or below this value.
        /// </summary>
        public int urgent_level { get; set; }
        /// <summary>
        /// Set by loadElemFromSPB when a spec repeats in the file, and cleared by the next
        /// GetListNRAN call.
        /// </summary>
        public bool errorOnLoadingSpec { get; set; }
        /// <summary>
        /// Raw NRAN list from the file, kept only when a repeated spec was met during loading.
        /// </summary>
        public List<int> NRAN_on_Error { get; set; }

        /// <summary>
        /// Seeds every structure with a root entry at index 0. Loops that start at 1 then skip it,
        /// and _GetElem refuses id 0.
        /// </summary>
        public m_ElemMng()
        {
            spm_objects = new List<c_TreeStructObject>();
            spm_objects.Add(new c_TreeStructObject(0, 0, "root"));
            spm_objects_common = new Dictionary<string, c_Object_common>();
            // "empty.root.spm" is the root analog's spec; the file loader puts the same string at
            // index 0 of its SPEC list.
            spm_objects_common.Add("empty.root.spm", new c_Object_common(0, "empty.root.spm"));
            ST_NomStMod_id_TO_analog_elem_id = new Dictionary<int, int>();
            ST_NomStMod_id_TO_analog_elem_id.Add(0, 0);
            ST_id_to_spec = new List<string>();
            ST_id_to_spec.Add("empty.root.spm");
            ST_analog_elem_id_TO_exemplar_ids = new List<List<int>>();
            ST_analog_elem_id_TO_exemplar_ids.Add(new List<int>());
            ST_analog_elem_id_TO_par_idens = new List<List<int>>();
            ST_analog_elem_id_TO_par_idens.Add(new List<int>());
            ST_exemplar_elem_id_TO_par_values = new List<List<int>>();
            ST_exemplar_elem_id_TO_par_values.Add(new List<int>());
            ST_analog_elem_id_TO_formula_ids = new List<List<int>>();
            ST_analog_elem_id_TO_formula_ids.Add(new List<int>());
            ST_exemplar_elem_id_TO_ms_ids = new List<List<int>>();
            ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());
            ST_exemplar_elem_id_TO_properties = new List<List<int>>();
            ST_exemplar_elem_id_TO_properties.Add(new List<int>());
            internal_POSLED = new List<int>();
            internal_POSLED.Add(0);
            // Analog 0 belongs to the root, so the first new spec gets id 1.
            last_nran_id = 1;
            urgent_level = 0;
            errorOnLoadingSpec = false;
            NRAN_on_Error = new List<int>();
        }

        /// <summary> Задает соответствие экземпляра ПАРАМЕТРА аналогу ПАРАМЕТРА </summary> 
        public void SetParamIDsToElem(int elem_exemplar_id, int par_iden_id, int par_value_id)
        {
            // The identifier goes on the exemplar's analog, so all exemplars of that analog share
            // it, while the value goes on the exemplar itself. Contains checks keep both lists
            // free of repeats. Example: exemplars 4 and 6 share analog 2; calls (4, 10, 31) and
            // then (6, 10, 32) leave analog 2 with [10], exemplar 4 with [31] and exemplar 6 with
            // [32].
            int nran = spm_objects[elem_exemplar_id].nran;

            if (!ST_analog_elem_id_TO_par_idens[nran].Contains(par_iden_id))
                ST_analog_elem_id_TO_par_idens[nran].Add(par_iden_id);

            if (!ST_exemplar_elem_id_TO_par_values[elem_exemplar_id].Contains(par_value_id))
                ST_exemplar_elem_id_TO_par_values[elem_exemplar_id].Add(par_value_id);
        }

        /// <summary> Задает соответствие экземпляра ФОРМУЛЫ аналогу ЭЛЕМЕНТА </summary> 
        public void SetFormulaIDToElemByExemplarID(int elem_exemplar_id, int formula_id)
        {
            // Unlike SetParamIDsToElem there is no repeat check, so adding the same formula id
            // twice stores it twice on the analog.
            int nran = spm_objects[elem_exemplar_id].nran;

            ST_analog_elem_id_TO_formula_ids[nran].Add(formula_id);
        }
        /// <summary> Задает соответствие СВОЙСТВА экземпляру ЭЛЕМЕНТА </summary> 
        public void SetPropertyIDToElemByExemplarID(int elem_exemplar_id, int property_id)
        {
            // Appends without a repeat check. The exemplar's slot must already exist, as AddElem
            // or the loader creates it.
            ST_exemplar_elem_id_TO_properties[elem_exemplar_id].Add(property_id);
        }

        /// <summary> Задает соответствие экземпляра ФОРМУЛЫ аналогу ЭЛЕМЕНТА </summary> 
        public void SetFormulaIDToElemByAnalogID(int elem_analog_id, int formula_id)
        {
            // Only the upper bound is checked. An analog id at or past the list end is reported at
            // level 3 and nothing is stored.
            if (elem_analog_id < ST_analog_elem_id_TO_formula_ids.Count)
            {
                ST_analog_elem_id_TO_formula_ids[elem_analog_id].Add(formula_id);
            }
            else
            {
                Message($"Ошибка привязки формулы к аналогу (elem_analog_id={elem_analog_id};), скорее всего формулы \"поплыли\".", 3);
            }
        }

        public void SetMSIDToElemByExemplarID(int elem_exemplar_id, int ms_id)
        {
            // Scale ids are kept per exemplar and appended without a repeat check.
            ST_exemplar_elem_id_TO_ms_ids[elem_exemplar_id].Add(ms_id);
        }

        /// <summary> Задает соответствие экземпляра ТЕПЛОВОЙ СХЕМЫ аналогу ЭЛЕМЕНТА </summary> 
        public void SetNomStModIDToElem(int elem_analog_id, int nomstm_id)
        {
            // Writes the number onto the analog's common record and points the nomstm map at this
            // analog, replacing whatever analog the number pointed to before.
            spm_objects_common[ST_id_to_spec[elem_analog_id]].nomstm = nomstm_id;
            if (ST_NomStMod_id_TO_analog_elem_id.ContainsKey(nomstm_id))
                ST_NomStMod_id_TO_analog_elem_id[nomstm_id] = elem_analog_id;
            else
                ST_NomStMod_id_TO_analog_elem_id.Add(nomstm_id, elem_analog_id);
        }

        /// <summary> Устанавливает уровень обработки сообщений (если урогень выше, вызывается событие eWantToSay) </summary> 
        public void SetMessageUrgentLevel(int level)
        {
            // With the default of 0 every message this class sends is held back, since they use
            // levels from 3 upward.
            urgent_level = level;
        }

        /// <summary>
        /// Chooses which id space GetElem(int, GetElemHint) reads its id from.
        /// </summary>
        public enum GetElemHint : int
        {
            byExemplarID = 0,
            byAnalogID = 1,
            byNomStModID = 2,
        }

        /// <summary>
        /// The eNeedToDelete events are raised by _DelElemSingle during a full deletion, once per
        /// id held by the removed exemplar or analog. When one has no handler, a level-9 message is
        /// sent and its ids are not renumbered, yet the slot is still removed.
        /// </summary>
        public delegate void eNeedToDeleteFormulaDelegate(int formula_id);
        public event eNeedToDeleteFormulaDelegate eNeedToDeleteFormula;
        public delegate void eNeedToDeleteKonturDelegate(int kontur_id);
        public event eNeedToDeleteKonturDelegate eNeedToDeleteKontur;
        public delegate void eNeedToDeleteMSDelegate(int ms_id);
        public event eNeedToDeleteMSDelegate eNeedToDeleteMS;
        public delegate void eNeedToDeleteParIdenDelegate(int par_iden_id);
        public event eNeedToDeleteParIdenDelegate eNeedToDeleteParIden;
        public delegate void eNeedToDeleteParValueDelegate(int par_value_id);
        public event eNeedToDeleteParValueDelegate eNeedToDeleteParValue;
        /// <summary> Запрашивает, у сервиса работы с БД, добавление формулы </summary> 
        public delegate int eNeededAddingForDelegate(int elem_id, string formula);
        /// <summary>
        /// Reached from an i_Element through return_elem_eAdding_For; the caller gets this
        /// handler's result, or -1 when none is attached.
        /// </summary>
        public event eNeededAddingForDelegate eNeededAddingFor;
        /// <summary> Запрашивает, у сервиса работы с БД, добавление контура </summary> 
        public delegate void eNeededAddingKonturDelegate(int elem_id, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr);
        /// <summary>
        /// Reached through return_elem_eAdding_Kontur; with no handler the request is dropped
        /// silently.
        /// </summary>
        public event eNeededAddingKonturDelegate eNeededAddingKontur;
        /// <summary> Запрашивает, у сервиса работы с БД, добавление масштаба </summary> 
        public delegate int eNeededAddingMSDelegate(int elem_id, int id_from, int id_to);
        /// <summary>
        /// return_elem_eAdding_MS returns this handler's result, or -1 when none is attached.
        /// </summary>
        public event eNeededAddingMSDelegate eNeededAddingMS;
        /// <summary> Запрашивает, у сервиса работы с БД, добавление параметра </summary> 
        public delegate int eNeededAddingParDelegate(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault);
        /// <summary>
        /// return_elem_eAdding_Par passes all eight arguments through unchanged and returns -1
        /// without a handler.
        /// </summary>
        public event eNeededAddingParDelegate eNeededAddingPar;
        /// <summary>
        /// Reached through return_elem_eDeleting_For; with no handler the caller gets -1.
        /// </summary>
        public delegate int eNeededDeletingForDelegate(int formula_id);
        public event eNeededDeletingForDelegate eNeededDeletingFor;
        /// <summary> Запрашивает, у сервиса работы с БД, удаление параметра </summary> 
        public delegate int eNeededDeletingParDelegate(int elem_exemplar_id, int par_id, bool force_link);
        /// <summary>
        /// return_elem_eDeleting_Par forwards exemplar id, parameter id and force_link, or returns
        /// -1 without a handler.
        /// </summary>
        public event eNeededDeletingParDelegate eNeededDeletingPar;
        /// <summary> Запрашивает, у сервиса работы с БД, выдачу списка формул элемента </summary> 
        public delegate List<i_Formula> eNeededFormulsListDelegate(int elem_id);
        /// <summary>
        /// _GetElem asks for the analog's formulas by analog id. Without a handler a level-9
        /// message is sent and the facade gets an empty formula map.
        /// </summary>
        public event eNeededFormulsListDelegate eNeededFormulsList;
        /// <summary> Запрашивает, у сервиса работы с БД, выдачу начальных значений параметров </summary> 
        public delegate List<int> eNeededInitializeParValuesDelegate(List<int> par_analog_ids);
        /// <summary>
        /// AddElem calls this when a new exemplar joins an existing analog, passing the analog's
        /// identifier ids; the returned value ids become the exemplar's value list.
        /// </summary>
        public event eNeededInitializeParValuesDelegate eNeededInitializeParValues;
        /// <summary> Запрашивает, у сервиса работы с БД, выдачу параметров </summary> 
        public delegate SParDictionary<string, int> eNeededParDictDelegate(List<int> par_ids);
        /// <summary>
        /// _GetElem passes the exemplar's value ids and hands the result to the facade; with no
        /// handler the facade gets null.
        /// </summary>
        public event eNeededParDictDelegate eNeededParDict;
        /// <summary> Запрашивает, у сервиса работы с БД, выдачу списка тэгов тепловой схемы элемента </summary> 
        public delegate List<int> eNeededTsepListDelegate(int nomstm_id);
        /// <summary>
        /// _GetElem passes the analog's nomstm; with no handler the facade gets an empty list.
        /// </summary>
        public event eNeededTsepListDelegate eNeededTsepList;
        /// <summary> Запрашивает, у сервиса работы с БД, текущие данные БД </summary> 
        public delegate BririNia eWantToGetBririNiaDelegate();
        /// <summary>
        /// _DelElemSingle uses the returned object to drop or renumber scale links; a null result
        /// skips that step.
        /// </summary>
        public event eWantToGetBririNiaDelegate eWantToGetBririNia;
        /// <summary> Посылает сообщение в сервис лога </summary> 
        public delegate void eWantToSayDelegate(string message);
        /// <summary>
        /// Receives text already prefixed by Message with the level in square brackets.
        /// </summary>
        public event eWantToSayDelegate eWantToSay;

        /// <summary> Возвращает список ID экземпляров в дереве, которые относится к одному и тому же элементу </summary> 
        public List<int> GetElemExemplarIDsList(int elem_exemplar_id)
        {
            // Returns the analog's stored list itself, so changes made by the caller change this
            // manager's state.
            int nran = spm_objects[elem_exemplar_id].nran;

            return ST_analog_elem_id_TO_exemplar_ids[nran];
        }

        /// <summary> Возвращает словарь заглубленных локальных ID - ключ (1, 2, 3, ... начиная с 1-го ребенка), глобальных ID - значения дочерних ссылок для указанного элемента дерева базы данных </summary> 
        public Dictionary<int, int> GetDictLocalElemIDtoGlobalID(int parent_id)
        {
            // Walks the first child (sled) and then each next sibling (spsled) until a value not
            // above 0, numbering children from 1 in chain order. Example: parent sled 5, 5.spsled
            // 8 and 8.spsled 0 give {1: 5, 2: 8}. parent_id must be above 0 and below
            // GetElemCount(), because GetElem returns null otherwise. Each step builds a full
            // i_Element, handler calls included.
            Dictionary<int, int> result = new Dictionary<int, int>();

            int local_id = 1;
            int globl_id = GetElem(parent_id).sled;
            while (globl_id > 0)
            {
                result.Add(local_id, globl_id);
                local_id++;
                globl_id = GetElem(globl_id).spsled;
            }

            return result;
        }

        /// <summary> Возвращает словарь глобальных ID - ключ, меток элементов - значения для указанного элемента дерева базы данных </summary> 
        public Dictionary<int, string> GetDictElemIDtoElemMetka(int parent_id)
        {
            // Same child walk, keyed by global exemplar id with the metka as value.
            Dictionary<int, string> result = new Dictionary<int, string>();

            int globl_id = GetElem(parent_id).sled;
            while (globl_id > 0)
            {
                result.Add(globl_id, GetElem(globl_id).metka);
                globl_id = GetElem(globl_id).spsled;
            }

            return result;
        }
        /// <summary> Возвращает словарь заглубленных локальных ID - ключ (1, 2, 3, ... начиная с 1-го ребенка), меток элементов - значения дочерних ссылок для указанного элемента дерева базы данных </summary> 
        public Dictionary<int, string> GetDictLocalElemIDtoElemMetka(int parent_id)
        {
            // Uses the same numbering as GetDictLocalElemIDtoGlobalID, so a local id from either
            // method names the same child.
            Dictionary<int, string> result = new Dictionary<int, string>();

            int local_id = 1;
            int globl_id = GetElem(parent_id).sled;
            while (globl_id > 0)
            {
                result.Add(local_id, GetElem(globl_id).metka);
                local_id++;
                globl_id = GetElem(globl_id).spsled;
            }

            return result;
        }

        /// <summary> Возвращает словарь меток элементов - ключ, заглубленных локальных ID - значения (1, 2, 3, ... начиная с 1-го ребенка) дочерних ссылок для указанного элемента дерева базы данных </summary> 
        public Dictionary<string, int> GetDictElemMetkatoLocalElemID(int parent_id)
        {
            // A repeated metka keeps the local id of its first occurrence, but local_id still
            // advances so the numbers stay aligned with the other child maps. Example: children
            // with metkas A, B, A give {A: 1, B: 2}.
            Dictionary<string, int> result = new Dictionary<string, int>();

            int local_id = 1;
            int globl_id = GetElem(parent_id).sled;
            while (globl_id > 0)
            {
                if (!result.ContainsKey(GetElem(globl_id).metka))
                    result.Add(GetElem(globl_id).metka, local_id);
                local_id++;
                globl_id = GetElem(globl_id).spsled;
            }

            return result;
        }

        /// <summary>
        /// Returns the stored list of lists itself; deletion and the renumbering helpers below
        /// change it in place.
        /// </summary>
        public List<List<int>> GetST_analog_elem_id_TO_par_idens()
        {
            return ST_analog_elem_id_TO_par_idens;
        }

        /// <summary>
        /// Stored list returned as is; GetElemIdByParId reads it through this getter.
        /// </summary>
        public List<List<int>> GetST_exemplar_elem_id_TO_par_values()
        {
            return ST_exemplar_elem_id_TO_par_values;
        }

        public List<List<int>> GetST_analog_elem_id_TO_formula_ids()
        {
            return ST_analog_elem_id_TO_formula_ids;
        }

        public List<List<int>> GetST_exemplar_elem_id_TO_ms_ids()
        {
            return ST_exemplar_elem_id_TO_ms_ids;
        }
        public List<List<int>> GetST_exemplar_elem_id_TO_properties()
        {
            return ST_exemplar_elem_id_TO_properties;
        }

        /// <summary> Возвращает копию списка NRAN, некоторые сервисы используют сохраненный NRAN для поиска подвижек при пересохранении </summary> 
        /// <remarks> При чтении NRAN он сохраняется для последующего использования </remarks> 
        public List<int> GetListNRAN()
        {
            // After a load that met a repeated spec, the raw NRAN list from the file is returned
            // once and the flag is cleared, so later calls rebuild from memory. That raw list
            // holds file analog positions, not the substituted ids. Otherwise one entry per
            // exemplar is built, with the root's 0 at index 0. saveElemToSPB calls this, which
            // also clears the flag.
            List<int> result = new List<int>();

            if (errorOnLoadingSpec)
            {
                result = NRAN_on_Error;
                errorOnLoadingSpec = false;
            }
            else
            {
                for (int i = 0; i < spm_objects.Count; i++)
                {
                    result.Add(spm_objects[i].nran);
                }
            }

            return result;
        }

        // Вспомогательные методы работы с данными элементов
        /// <summary> Сдвигает все ссылки на параметры в сторону уменьшения, при удалении одного параметра с дерева </summary> 
        public void FixST_analog_elem_id_TO_par_idens_after_Delete(int par_iden_id)
        {
            // Works in two passes per analog: ids equal to par_iden_id become 0, then larger ids
            // drop by one. Doing the decrements first would turn par_iden_id + 1 into par_iden_id,
            // and the zeroing pass would then clear it too. Example: deleting 4 from [2, 4, 7]
            // gives [2, 0, 6]; the zero stays until the zero-removal method below runs. Root index
            // 0 is skipped.
            for (int i = 1; i < ST_analog_elem_id_TO_par_idens.Count; i++)
            {
                for (int j = 0; j < ST_analog_elem_id_TO_par_idens[i].Count; j++)
                {
                    if (ST_analog_elem_id_TO_par_idens[i][j] == par_iden_id)
                        ST_analog_elem_id_TO_par_idens[i][j] = 0;
                }

                for (int j = 0; j < ST_analog_elem_id_TO_par_idens[i].Count; j++)
                {
                    if (ST_analog_elem_id_TO_par_idens[i][j] > par_iden_id)
                        ST_analog_elem_id_TO_par_idens[i][j] = ST_analog_elem_id_TO_par_idens[i][j] - 1;
                }
            }
        }
        /// <summary> Сдвигает все ссылки на формулы в сторону уменьшения, при удалении одной формулыс дерева </summary> 
        public void FixST_analog_elem_id_TO_for_after_Delete(int formula_id)
        {
            // List.Remove takes out the first occurrence of formula_id instead of zeroing it, and
            // then larger ids drop by one. Example: deleting 5 from [3, 5, 9] gives [3, 8].
            for (int i = 1; i < ST_analog_elem_id_TO_formula_ids.Count; i++)
            {
                ST_analog_elem_id_TO_formula_ids[i].Remove(formula_id);

                for (int j = 0; j < ST_analog_elem_id_TO_formula_ids[i].Count; j++)
                {
                    if (ST_analog_elem_id_TO_formula_ids[i][j] > formula_id)
                        ST_analog_elem_id_TO_formula_ids[i][j] = ST_analog_elem_id_TO_formula_ids[i][j] - 1;
                }
            }
        }

        /// <summary> Сдвигает все ссылки на значениия параметров в сторону уменьшения, при удалении одного параметра с дерева </summary> 
        public void FixST_exemplar_elem_id_TO_par_values_after_Delete(int par_value_id)
        {
            // Same zero-then-shift passes as for identifiers, applied per exemplar. Example:
            // deleting 10 from [8, 10, 12] gives [8, 0, 11].
            for (int i = 1; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
            {
                for (int j = 0; j < ST_exemplar_elem_id_TO_par_values[i].Count; j++)
                {
                    if (ST_exemplar_elem_id_TO_par_values[i][j] == par_value_id)
                        ST_exemplar_elem_id_TO_par_values[i][j] = 0;
                }

                for (int j = 0; j < ST_exemplar_elem_id_TO_par_values[i].Count; j++)
                {
                    if (ST_exemplar_elem_id_TO_par_values[i][j] > par_value_id)
                        ST_exemplar_elem_id_TO_par_values[i][j] = ST_exemplar_elem_id_TO_par_values[i][j] - 1;
                }
            }
        }

        /// <summary> Удаляет все лишние нулевые записи для сократиться количество операций при работе с индексами </summary> 
        public void FixST_exemplarANDanalog_elem_id_TO_par_values_nullValues()
        {
            // Removes every 0 from the per-exemplar value lists and the per-analog identifier
            // lists. The while loop clears them all on the first pass of the inner loop. Root
            // index 0 is left alone.
            for (int i = 1; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
            {
                for (int j = 0; j < ST_exemplar_elem_id_TO_par_values[i].Count; j++)
                {
                    while (ST_exemplar_elem_id_TO_par_values[i].Contains(0))
                        ST_exemplar_elem_id_TO_par_values[i].Remove(0);
                }
            }

            for (int i = 1; i < ST_analog_elem_id_TO_par_idens.Count; i++)
            {
                for (int j = 0; j < ST_analog_elem_id_TO_par_idens[i].Count; j++)
                {
                    while (ST_analog_elem_id_TO_par_idens[i].Contains(0))
                        ST_analog_elem_id_TO_par_idens[i].Remove(0);
                }
            }
        }


        // Сервис сообщений
        /// <summary> Вызывает событие eWantToSay для печати в сервисе UI</summary> 
        private void Message(string message_text, int message_urgent_level)
        {
            // Sends only when a handler is attached and the level is at or below urgent_level.
            // Example: with urgent_level 9, a level-3 message goes out as "[3] text" and a
            // level-10 one is dropped.
            if (eWantToSay != null && message_urgent_level <= urgent_level)
                eWantToSay($"[{message_urgent_level}] {message_text}");
        }

        /// <summary> Вычисляет таблицу распределения классов ЭЛЕМЕНТОВ в соответствии с распределением NRAN (это нетривиальная задачка) </summary> 
        /// <returns> О количестве ЭЛЕМЕНТОВ в каждом классе базы </returns> 
        private List<int> CountIspAN(List<int> nran)
        {
            // Counts how many exemplars use each analog number, for the ispAN section written by
            // saveElemToSPB.
            List<int> result = new List<int>();

            Dictionary<int, List<int>> spisAN = new Dictionary<int, List<int>>();

            // Groups exemplar positions from 1 upward by their analog number; index 0 is the root.
            // Example: nran [0, 1, 2, 1, 3] gives {1: [1, 3], 2: [2], 3: [4]}.
            for (int i = 1; i < nran.Count; i++)
            {
                int id = i;
                int analog_id = nran[i];
                if (!spisAN.ContainsKey(analog_id))
                {
                    List<int> tmp = new List<int>
                    {
                        id
                    };
                    spisAN.Add(analog_id, tmp);
                }
                else
                    spisAN[analog_id].Add(id);
            }

            // Emits counts for analog numbers 1 to the number of distinct numbers, so the example
            // above yields [2, 1, 1]. With a gap such as {1, 3}, number 2 is reported at level 10
            // and number 3 is never reached.
            for (int i = 1; i < spisAN.Keys.Count + 1; i++)
            {
                if (spisAN.ContainsKey(i))
                    result.Add(spisAN[i].Count);
                else
                    Message("Не правильно сформировался словарь для составления раздела ispAN", 10);
            }

            return result;
        }

        // Методы работы с данными элементов
        public int GetElemCount()
        {
            // Includes the root at index 0, so a tree with n real exemplars returns n + 1; the
            // save loops run from 1 to below this value.
            return spm_objects.Count;
        }

        public int GetElemAnalogCount()
        {
            // Includes the root analog "empty.root.spm".
            return spm_objects_common.Count;
        }

        /// <summary> Изменяет код аналога (НЕ ТЕСТИРОВАННО, ЗАДЕЙСТВОВАНО ТОЛЬКО В ИНТЕРФЕЙСЕ К IBASE!!!) </summary> 
        private void ChangeSpec(int exemplar_elem_id, string new_spec)
        {
            // When new_spec already exists, the exemplar is moved onto that analog, and the old
            // analog's dictionary entry is dropped if this was its one exemplar; the per-analog
            // lists are left as they are. When new_spec is unknown and the exemplar is its
            // analog's one exemplar, the analog is renamed in place and keeps its id. With several
            // exemplars and an unknown spec nothing changes.
            int nran = spm_objects[exemplar_elem_id].nran;
            string old_spec = ST_id_to_spec[nran];
            List<int> temp = ST_analog_elem_id_TO_exemplar_ids[nran];

            if (spm_objects_common.ContainsKey(new_spec))
            {
                int new_common_element_id = spm_objects_common[new_spec].id;
                spm_objects[exemplar_elem_id].nran = new_common_element_id;

                if (ST_analog_elem_id_TO_exemplar_ids[nran].Count == 1)
                    spm_objects_common.Remove(old_spec);
            }
            else
            {
                if (ST_analog_elem_id_TO_exemplar_ids[nran].Count == 1)
                {
                    c_Object_common ce = spm_objects_common[old_spec];
                    ce.spec = new_spec;

                    spm_objects_common.Remove(old_spec);
                    spm_objects_common.Add(new_spec, ce);

                    ST_id_to_spec[nran] = new_spec;
                }
            }
        }

        /// <summary> Удаляет запись об AN из памяти </summary> 
        private void RemoveCommonObject(string common_spec)
        {
            // Drops the spec's dictionary entry and its ST_id_to_spec entry, where List.Remove
            // takes the first matching string. It then removes the analog's formula, exemplar and
            // identifier slots and lowers by one every nran above the removed analog id.
            int analogElementID = spm_objects_common[common_spec].id;
            spm_objects_common.Remove(common_spec);
            ST_id_to_spec.Remove(common_spec);
            ST_analog_elem_id_TO_formula_ids.RemoveAt(analogElementID);
            ST_analog_elem_id_TO_exemplar_ids.RemoveAt(analogElementID);
            ST_analog_elem_id_TO_par_idens.RemoveAt(analogElementID);

            for (int i = 1; i < spm_objects.Count; i++)
            {
                if (spm_objects[i].nran > analogElementID && spm_objects[i].nran > analogElementID)
                {
                    spm_objects[i].nran = spm_objects[i].nran - 1;
                }
            }
        }

        /// <summary> Удаляет ЭЛЕНТ из памяти. Удаление всех вложенных в него ЭЛЕМЕНТОВ. </summary> 
        /// <param name = "exemplar_elem_id"> Id удаляемого ЭЛЕМЕНТA </param>
        public void DelElem(int exemplar_elem_id)
        {
            // Full deletion of the exemplar and its subtree, with sibling links repaired.
            _DelElem(exemplar_elem_id, false, false);
        }

        /// <summary> Удаляет ЭЛЕНТ из памяти. Удаление всех вложенных в него ЭЛЕМЕНТОВ. </summary> 
        /// <param name = "exemplar_elem_id"> Id удаляемого ЭЛЕМЕНТA </param>
        /// <param name="just_mark"> Если True, то ставит метку на удаление </param>
        public void DelElem(int exemplar_elem_id, bool just_mark)
        {
            // With just_mark true every entry stays in the lists; only flags, sibling links and
            // resh change.
            _DelElem(exemplar_elem_id, just_mark, false);
        }

        /// <summary> Удаляет ЭЛЕНТ из памяти. Удаление всех вложенных в него ЭЛЕМЕНТОВ. </summary> 
        /// <param name = "exemplar_elem_id"> Id удаляемого ЭЛЕМЕНТA </param>
        /// <param name="just_mark"> Если True, то ставит метку на удаление </param>
        /// <param name="donot_edit_brothers"> Если True, то НЕ редактирует родителя "получается, смещает id"> </param>
        public void DelElem(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            // With donot_edit_brothers true the flags and sibling links stay as they are, and resh
            // is still cleared.
            _DelElem(exemplar_elem_id, just_mark, donot_edit_brothers);
        }

        private void _DelElem(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            // Gathers the whole subtree plus the element, sorts it ascending and deletes from the
            // highest id down. Each full deletion removes an index and lowers every larger id by
            // one, so going downward keeps the ids still waiting in the list valid. Example:
            // deleting 3 with descendants 4 and 7 runs 7, then 4, then 3; in the order 3, 4, 7,
            // ids 4 and 7 would already name other exemplars.
            List<int> childs_ids_list = get_Childs_ids(exemplar_elem_id);
            childs_ids_list.Add(exemplar_elem_id);
            childs_ids_list.Sort();

            for (int i = childs_ids_list.Count - 1; i >= 0; i--)
            {
                _DelElemSingle(childs_ids_list[i], just_mark, donot_edit_brothers);
            }
        }

        /// <summary> Получает список всех вложенных в данный Элемент дочерних ЭЛЕМЕНТОВ </summary> 
        private List<int> get_Childs_ids(int root_exemplar_id)
        {
            // Preorder walk over sled and spsled: each child is followed by its own subtree before
            // the next sibling. Example: element 2 with children 3 and 6, where 3 has child 4,
            // gives [3, 4, 6].
            List<int> result_ids_list = new List<int>();

            int i = spm_objects[root_exemplar_id].sled;
            while (i > 0)
            {
                result_ids_list.Add(i);
                result_ids_list.AddRange(get_Childs_ids(i));
                i = spm_objects[i].spsled;
            }

            return result_ids_list;
        }

        /// <summary> Удаляет ЭЛЕНТ из памяти </summary>
        /// <param name="exemplar_elem_id"> Id удаляемого ЭЛЕМЕНТA </param>
        private void _DelElemSingle(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            // Analog id, common record and spec are read before anything changes, because later
            // steps renumber nran and remove the analog's ST_id_to_spec entry.
            int analog_elem_id = spm_objects[exemplar_elem_id].nran;
            c_Object_common common_part_of_analog_elem = spm_objects_common[ST_id_to_spec[analog_elem_id]];
            string common_spec = ST_id_to_spec[analog_elem_id];
            bool is_last_exemplar = false;

            // Counts the analog's exemplar ids above 0. When this exemplar is the only one left,
            // the analog's own data is removed at the end of a full deletion.
            List<int> exemplars_ids_list = ST_analog_elem_id_TO_exemplar_ids[analog_elem_id];
            List<int> not_null_exemplar_ids_list = new List<int>();
            for (int i = 0; i < exemplars_ids_list.Count; i++)
                if (exemplars_ids_list[i] > 0)
                    not_null_exemplar_ids_list.Add(exemplars_ids_list[i]);

            if (not_null_exemplar_ids_list.Count == 1)
                is_last_exemplar = true;

            c_TreeStructObject exemplar_elem = spm_objects[exemplar_elem_id];
            // Unlinks the element from its sibling chain. The previous sibling's spsled, or the
            // parent's sled when there is no previous sibling, takes the next sibling, and the
            // next sibling's sppred takes the previous one. Example: children 4, 6, 9 of parent 2;
            // deleting 6 sets 4.spsled to 9 and 9.sppred to 4, and deleting 4 sets 2.sled to 6.
            if (!donot_edit_brothers)
            {
                // Провека целостности срока
                exemplar_elem.modified = false;
                exemplar_elem.added = false;
                exemplar_elem.deleted = true;
                int spsled = exemplar_elem.spsled;
                int sppred = exemplar_elem.sppred;

                if (exemplar_elem.sppred > 0)
                {
                    spm_objects[exemplar_elem.sppred].spsled = spsled;
                }
                else
                {
                    spm_objects[exemplar_elem.pred].sled = spsled;
                }

                if (exemplar_elem.spsled > 0)
                {
                    spm_objects[exemplar_elem.spsled].sppred = sppred;
                }
            }
            // Cleared in every mode, so even a marked element drops out of the set that ELRESH is
            // built from.
            exemplar_elem.resh = 0;

            // Full removal: the exemplar's slots are removed and every stored id above
            // exemplar_elem_id drops by one.
            if (!just_mark)
            {
                // Удаляем все связанные параметры с экземпляра в очередь на удаление
                List<int> par_value_ids_list = ST_exemplar_elem_id_TO_par_values[exemplar_elem_id];
                // par_value_ids_list is the same object as the exemplar's slot, so the renumbering
                // inside the loop rewrites entries not yet visited. Each handler call therefore
                // gets the id as numbered after earlier removals. Example: [5, 8] raises 5, the
                // list becomes [0, 7], and then 7 is raised.
                if (eNeedToDeleteParValue != null)
                {
                    for (int i = 0; i < par_value_ids_list.Count; i++)
                    {
                        int par_value_id = par_value_ids_list[i];
                        eNeedToDeleteParValue(par_value_ids_list[i]);

                        // Перекидываем ссылки
                        for (int j = 1; j < ST_exemplar_elem_id_TO_par_values.Count; j++)
                        {
                            for (int k = 0; k < ST_exemplar_elem_id_TO_par_values[j].Count; k++)
                            {
                                if (ST_exemplar_elem_id_TO_par_values[j][k] == par_value_id)
                                    ST_exemplar_elem_id_TO_par_values[j][k] = 0;
                            }

                            for (int k = 0; k < ST_exemplar_elem_id_TO_par_values[j].Count; k++)
                            {
                                if (ST_exemplar_elem_id_TO_par_values[j][k] > par_value_id)
                                    ST_exemplar_elem_id_TO_par_values[j][k] = ST_exemplar_elem_id_TO_par_values[j][k] - 1;
                            }
                        }
                    }
                }
                else
                    Message("Не установлен обработчик события eNeedToDeleteParValue", 9);
                // Removing the slot keeps the per-exemplar lists index-aligned with spm_objects,
                // which loses the same index below.
                ST_exemplar_elem_id_TO_par_values.RemoveAt(exemplar_elem_id);

                // Удаляем все связанные Свойства с экземпляра в очередь на удаление
                List<int> property_ids_list = ST_exemplar_elem_id_TO_properties[exemplar_elem_id];
                // Properties follow the same raise-then-renumber pattern through
                // eNeedToDeleteKontur, also over the live slot.
                if (eNeedToDeleteKontur != null)
                {
                    for (int i = 0; i < property_ids_list.Count; i++)
                    {
                        int property_id = property_ids_list[i];
                        eNeedToDeleteKontur(property_ids_list[i]);

                        // Перекидываем ссылки
                        for (int j = 1; j < ST_exemplar_elem_id_TO_properties.Count; j++)
                        {
                            for (int k = 0; k < ST_exemplar_elem_id_TO_properties[j].Count; k++)
                            {
                                if (ST_exemplar_elem_id_TO_properties[j][k] == property_id)
                                    ST_exemplar_elem_id_TO_properties[j][k] = 0;
                            }

                            for (int k = 0; k < ST_exemplar_elem_id_TO_properties[j].Count; k++)
                            {
                                if (ST_exemplar_elem_id_TO_properties[j][k] > property_id)
                                    ST_exemplar_elem_id_TO_properties[j][k] = ST_exemplar_elem_id_TO_properties[j][k] - 1;
                            }
                        }
                    }
                }
                else
                    Message("Не установлен обработчик события eNeedToDeleteKontur", 9);
                ST_exemplar_elem_id_TO_properties.RemoveAt(exemplar_elem_id);

                // Удаляем все связанные масштабы с экземпляра в очередь на удаление
                List<int> ms_ids_list = ST_exemplar_elem_id_TO_ms_ids[exemplar_elem_id];
                // Scale ids follow the same pattern. Links that touch this element are handled
                // separately below through BririNia.
                if (eNeedToDeleteMS != null)
                {
                    for (int i = 0; i < ms_ids_list.Count; i++)
                    {
                        int ms_id = ms_ids_list[i];
                        eNeedToDeleteMS(ms_ids_list[i]);

                        // Перекидываем ссылки
                        for (int j = 1; j < ST_exemplar_elem_id_TO_ms_ids.Count; j++)
                        {
                            for (int k = 0; k < ST_exemplar_elem_id_TO_ms_ids[j].Count; k++)
                            {
                                if (ST_exemplar_elem_id_TO_ms_ids[j][k] == ms_id)
                                    ST_exemplar_elem_id_TO_ms_ids[j][k] = 0;
                            }

                            for (int k = 0; k < ST_exemplar_elem_id_TO_ms_ids[j].Count; k++)
                            {
                                if (ST_exemplar_elem_id_TO_ms_ids[j][k] > ms_id)
                                    ST_exemplar_elem_id_TO_ms_ids[j][k] = ST_exemplar_elem_id_TO_ms_ids[j][k] - 1;
                            }
                        }
                    }
                }
                else
                    Message("Не установлен обработчик события eNeedToDeleteMS", 9);
                ST_exemplar_elem_id_TO_ms_ids.RemoveAt(exemplar_elem_id);

                // Удаляем элемент дерева и перебиваем все описания деревьев
                spm_objects.RemoveAt(exemplar_elem_id);
                // In every analog's exemplar list, root slot included, the removed id becomes 0
                // and larger ids drop by one. Example: removing 5 turns [2, 5, 8] into [2, 0, 7].
                for (int i = 0; i < ST_analog_elem_id_TO_exemplar_ids.Count; i++)
                {
                    for (int j = 0; j < ST_analog_elem_id_TO_exemplar_ids[i].Count; j++)
                    {
                        if (ST_analog_elem_id_TO_exemplar_ids[i][j] == exemplar_elem_id)
                            ST_analog_elem_id_TO_exemplar_ids[i][j] = 0;
                    }

                    for (int j = 0; j < ST_analog_elem_id_TO_exemplar_ids[i].Count; j++)
                    {
                        if (ST_analog_elem_id_TO_exemplar_ids[i][j] > exemplar_elem_id)
                            ST_analog_elem_id_TO_exemplar_ids[i][j] = ST_analog_elem_id_TO_exemplar_ids[i][j] - 1;
                    }
                }

                // Takes the first 0 out of this analog's list, which is the entry just left by
                // this exemplar unless an earlier zero comes before it.
                ST_analog_elem_id_TO_exemplar_ids[analog_elem_id].Remove(0);

                // The first nonzero remaining exemplar becomes the analog's first exemplar, or 0
                // when none remain. The record was fetched before any renumbering, so this writes
                // to the same object even if the analog is removed further down.
                if (ST_analog_elem_id_TO_exemplar_ids[analog_elem_id].Count > 0)
                {
                    for (int i = 0; i < ST_analog_elem_id_TO_exemplar_ids[analog_elem_id].Count; i++)
                    {
                        if (ST_analog_elem_id_TO_exemplar_ids[analog_elem_id][i] != 0)
                        {
                            common_part_of_analog_elem.id_of_first_exemplar = ST_analog_elem_id_TO_exemplar_ids[analog_elem_id][i];
                            break;
                        }
                    }
                }
                else
                {
                    common_part_of_analog_elem.id_of_first_exemplar = 0;
                }

                // Other analogs' first-exemplar ids follow the same rule: a value equal to the
                // removed id becomes 0, and a larger one drops by one.
                for (int i = 1; i < spm_objects_common.Count; i++)
                {
                    if (i != analog_elem_id)
                    {
                        if (spm_objects_common[ST_id_to_spec[i]].id_of_first_exemplar == exemplar_elem_id)
                            spm_objects_common[ST_id_to_spec[i]].id_of_first_exemplar = 0;

                        if (spm_objects_common[ST_id_to_spec[i]].id_of_first_exemplar > exemplar_elem_id)
                            spm_objects_common[ST_id_to_spec[i]].id_of_first_exemplar = spm_objects_common[ST_id_to_spec[i]].id_of_first_exemplar - 1;
                    }
                }

                // Renumbers the parent, child, sibling and resh links of each exemplar from index
                // 1. Links to the removed exemplar become -1, which ends child walks because they
                // test for values above 0, and larger ids drop by one. Example: removing 5 turns
                // sled 7 into 6 and spsled 5 into -1.
                for (int i = 1; i < spm_objects.Count; i++)
                {
                    c_TreeStructObject td = spm_objects[i];
                    if (td.sled == exemplar_elem_id)
                        td.sled = -1;
                    if (td.sled > exemplar_elem_id)
                        td.sled = td.sled - 1;

                    if (td.pred == exemplar_elem_id)
                        td.pred = -1;
                    if (td.pred > exemplar_elem_id)
                        td.pred = td.pred - 1;

                    if (td.spsled == exemplar_elem_id)
                        td.spsled = -1;
                    if (td.spsled > exemplar_elem_id)
                        td.spsled = td.spsled - 1;

                    if (td.sppred == exemplar_elem_id)
                        td.sppred = -1;
                    if (td.sppred > exemplar_elem_id)
                        td.sppred = td.sppred - 1;

                    if (td.resh == exemplar_elem_id)
                        td.resh = -1;
                    if (td.resh > exemplar_elem_id)
                        td.resh = td.resh - 1;
                }

                // Связи с удаленным элементом удаляем, в остальных связях перебиваем номера элементов
                BririNia bririnia = return_elem_eWantToGetBririNia();
                // With BririNia available, scale links are checked from the last down to index 1.
                // A link touching the removed exemplar is deleted through DeleteMS, and its index
                // is taken out of each exemplar's scale list with larger indices lowered. Other
                // links have endpoints above exemplar_elem_id lowered by one. Without BririNia the
                // links stay as they are.
                if (bririnia != null)
                {
                    List<c_MS> links = bririnia.m_MS.spm_MS;
                    for (int i = links.Count - 1; i > 0; i--)
                    {
                        if (links[i].id_from == exemplar_elem_id || links[i].id_to == exemplar_elem_id)
                        {
                            bririnia.m_MS.DeleteMS(i);
                            for (int j = 1; j < ST_exemplar_elem_id_TO_ms_ids.Count; j++)
                            {
                                ST_exemplar_elem_id_TO_ms_ids[j].Remove(i);
                                for (int k = 0; k < ST_exemplar_elem_id_TO_ms_ids[j].Count; k++)
                                {
                                    if (ST_exemplar_elem_id_TO_ms_ids[j][k] > i)
                                        ST_exemplar_elem_id_TO_ms_ids[j][k] = ST_exemplar_elem_id_TO_ms_ids[j][k] - 1;
                                }
                            }
                            continue;
                        }
                        if (links[i].id_from > exemplar_elem_id)
                            links[i].id_from = links[i].id_from - 1;
                        if (links[i].id_to > exemplar_elem_id)
                            links[i].id_to = links[i].id_to - 1;
                    }
                }

                // Если это был последний представитель класса AN,
                // требуется удалить информацию об AN
                if (is_last_exemplar)
                {
                    // Last exemplar gone: the analog's slots are removed, and each analog id above
                    // analog_elem_id drops by one in nran, common records and the nomstm map, with
                    // matches set to 0. last_nran_id drops with it, so the next new spec takes the
                    // freed top id.
                    ST_analog_elem_id_TO_exemplar_ids.RemoveAt(analog_elem_id);
                    last_nran_id--;
                    ST_id_to_spec.RemoveAt(analog_elem_id);
                    // Удаляем все связанные параметры с аналога в очередь на удаление
                    for (int i = 0; i < spm_objects.Count; i++)
                    {
                        // Starts at 0, so the root's nran is checked as well.
                        if (spm_objects[i].nran == analog_elem_id)
                            spm_objects[i].nran = 0;

                        if (spm_objects[i].nran > analog_elem_id)
                            spm_objects[i].nran = spm_objects[i].nran - 1;
                    }
                    // ST_id_to_spec has already lost the analog's entry, so this walk renumbers
                    // the remaining analogs' records.
                    for (int i = 1; i < ST_id_to_spec.Count; i++)
                    {
                        if (spm_objects_common[ST_id_to_spec[i]].id == analog_elem_id)
                            spm_objects_common[ST_id_to_spec[i]].id = 0;
                        if (spm_objects_common[ST_id_to_spec[i]].id > analog_elem_id)
                            spm_objects_common[ST_id_to_spec[i]].id = spm_objects_common[ST_id_to_spec[i]].id - 1;
                    }
                    // The keys are copied first because assigning values while enumerating the
                    // dictionary's own Keys collection can throw.
                    foreach (int nomstm in new List<int>(ST_NomStMod_id_TO_analog_elem_id.Keys))
                    {
                        if (ST_NomStMod_id_TO_analog_elem_id[nomstm] == analog_elem_id)
                            ST_NomStMod_id_TO_analog_elem_id[nomstm] = 0;
                        if (ST_NomStMod_id_TO_analog_elem_id[nomstm] > analog_elem_id)
                            ST_NomStMod_id_TO_analog_elem_id[nomstm] = ST_NomStMod_id_TO_analog_elem_id[nomstm] - 1;
                    }
                    // common_spec was captured at the start because ST_id_to_spec no longer holds
                    // it.
                    spm_objects_common.Remove(common_spec);

                    List<int> par_iden_ids_list = ST_analog_elem_id_TO_par_idens[analog_elem_id];
                    // The analog's identifiers are raised and renumbered across all analogs by the
                    // same zero-then-shift steps. The list is the analog's live slot, so later
                    // handler calls get shifted ids.
                    if (eNeedToDeleteParIden != null)
                    {
                        for (int i = 0; i < par_iden_ids_list.Count; i++)
                        {
                            int par_iden_id = par_iden_ids_list[i];
                            eNeedToDeleteParIden(par_iden_ids_list[i]);

                            // Перекидываем ссылки
                            for (int j = 1; j < ST_analog_elem_id_TO_par_idens.Count; j++)
                            {
                                for (int k = 0; k < ST_analog_elem_id_TO_par_idens[j].Count; k++)
                                {
                                    if (ST_analog_elem_id_TO_par_idens[j][k] == par_iden_id)
                                        ST_analog_elem_id_TO_par_idens[j][k] = 0;
                                }

                                for (int k = 0; k < ST_analog_elem_id_TO_par_idens[j].Count; k++)
                                {
                                    if (ST_analog_elem_id_TO_par_idens[j][k] > par_iden_id)
                                        ST_analog_elem_id_TO_par_idens[j][k] = ST_analog_elem_id_TO_par_idens[j][k] - 1;
                                }
                            }
                        }
                    }
                    else
                        Message("Не установлен обработчик события eNeedToDeleteParIden", 9);
                    // The slot is removed only after the loop has read it, so analog_elem_id stays
                    // a valid index up to here.
                    ST_analog_elem_id_TO_par_idens.RemoveAt(analog_elem_id);

                    List<int> formula_ids_list = ST_analog_elem_id_TO_formula_ids[analog_elem_id];
                    // Formulas are handled the same way through eNeedToDeleteFormula, zeroing
                    // matches and then shifting larger ids.
                    if (eNeedToDeleteFormula != null)
                    {
                        for (int i = 0; i < formula_ids_list.Count; i++)
                        {
                            int formula_id = formula_ids_list[i];
                            eNeedToDeleteFormula(formula_ids_list[i]);

                            // Перекидываем ссылки
                            for (int j = 1; j < ST_analog_elem_id_TO_formula_ids.Count; j++)
                            {
                                for (int k = 0; k < ST_analog_elem_id_TO_formula_ids[j].Count; k++)
                                {
                                    if (ST_analog_elem_id_TO_formula_ids[j][k] == formula_id)
                                        ST_analog_elem_id_TO_formula_ids[j][k] = 0;
                                }

                                for (int k = 0; k < ST_analog_elem_id_TO_formula_ids[j].Count; k++)
                                {
                                    if (ST_analog_elem_id_TO_formula_ids[j][k] > formula_id)
                                        ST_analog_elem_id_TO_formula_ids[j][k] = ST_analog_elem_id_TO_formula_ids[j][k] - 1;
                                }
                            }
                        }
                    }
                    else
                        Message("Не установлен обработчик события eNeedToDeleteFormula", 9);
                    ST_analog_elem_id_TO_formula_ids.RemoveAt(analog_elem_id);
                }
            }
        }


        /// <summary> Создает новый элемент в дереве базы данных </summary> 
        /// <param name = "name">Наименоваие элемента. Пример корряного имени - 'ТБ-2.01011871'</param>
        /// <param name = "special_name">Код аналога ЭЛЕМЕНТА, также является частью имени (между пототом следует терминальная часть имени - метка)</param>
        /// <param name="parent_id"> РОДИТЕЛЬСКИЙ ID для создаваемого ЭЛЕМЕНТA.</param>
        public int AddElem(string name, string special_name, int parent_id)
        {
            // The new exemplar id is the current length of spm_objects, the index it is about to
            // take. A known spec reuses its analog; an unknown one gets id last_nran_id, fresh
            // per-analog slots and this exemplar as its first. last_nran_id must equal the length
            // of the per-analog lists here, because the new id indexes
            // ST_analog_elem_id_TO_exemplar_ids a few lines down.
            int analog_elem_id = -1;
            bool is_analog_exists = false;
            int exemplar_elem_id = spm_objects.Count;

            // Проверка и вставка в словарь зависимостей
            if (spm_objects_common.ContainsKey(special_name))
            {
                analog_elem_id = spm_objects_common[special_name].id;
                is_analog_exists = true;
            }
            else
            {
                analog_elem_id = last_nran_id;
                spm_objects_common.Add(special_name, new c_Object_common(analog_elem_id, special_name));
                spm_objects_common[special_name].id_of_first_exemplar = exemplar_elem_id;
                ST_id_to_spec.Add(special_name);
                ST_analog_elem_id_TO_exemplar_ids.Add(new List<int>());
                ST_analog_elem_id_TO_par_idens.Add(new List<int>());
                ST_analog_elem_id_TO_formula_ids.Add(new List<int>());
                last_nran_id++;
            }

            // One slot per per-exemplar list keeps them index-aligned with spm_objects.
            spm_objects.Add(new c_TreeStructObject(analog_elem_id, parent_id, name));
            ST_exemplar_elem_id_TO_par_values.Add(new List<int>());
            ST_exemplar_elem_id_TO_properties.Add(new List<int>());
            ST_analog_elem_id_TO_exemplar_ids[analog_elem_id].Add(exemplar_elem_id);
            ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());

            // Links the new element as the parent's last child. With no children it becomes the
            // parent's sled; otherwise the last child's spsled points to it and its sppred points
            // to that child. GetElem returns null for parent 0, so this step links nothing for
            // elements under the root. Example: a parent with children [4, 6] gets 6.spsled set to
            // the new id, and the new sppred is 6.
            i_Element a = GetElem(parent_id);
            i_Element b = GetElem(exemplar_elem_id);
            if (a != null)
            {
                int count = a.AchildID.Count;
                if (count == 0)
                {
                    a.sled = exemplar_elem_id;
                }

                if (count > 0)
                {
                    GetElem(a.AchildID[count - 1]).spsled = exemplar_elem_id;
                    b.sppred = a.AchildID[count - 1];
                }
            }

            // resh equal to the element's own id puts it in the calculation set, the same
            // convention SetInResh uses.
            b.resh = exemplar_elem_id;

            // Если класс аналог был добавлен выставляем параметрам начальные значения
            if (is_analog_exists)
                ST_exemplar_elem_id_TO_par_values[exemplar_elem_id].AddRange(eNeededInitializeParValues(ST_analog_elem_id_TO_par_idens[analog_elem_id]));

            global_count++;

            return exemplar_elem_id;
        }

        /// <summary> Возвращает только лишь количество элементов в дереве базы данных, вне зависимости от установленных меток </summary>
        public int GetGlobalCount()
        {
            // Counter kept by AddElem, not the tree size; GetElemCount gives the size.
            return global_count;
        }

        /// <summary> Получает элемент из дерева базы данных </summary> 
        /// <param name = "id">
        /// id объекта. По умолчанию id БЕЗУСЛОВНОГО представителя класса ЭЛЕМЕНТ (таких представителей может быть несколько)
        /// Однако, если потребуется найти представителя класса ТС, в документации указывается смена типа поиска методом GetElem -> GetElem(hint)
        /// </param>

        public i_Element GetElem(int id)
        {
            // Same as byExemplarID: null for 0, for negatives and for ids past the end.
            return _GetElem(id);
        }

        /// <summary> Получает элемент из дерева базы данных, согласно Enum. Для NomSTM ищет представителя класса AN... </summary> 
        /// <param name = "id">
        /// id объекта. Для представителя класах NomSTM не может найти сразу всего представителя, а работает через AN, порождающий данный класс тепловых схем
        /// </param>
        /// <param name="hint">
        /// Только таким образом возможно получить другого представителя (попробовать) для данного класса ЭЛЕМЕНT. Это может быть тепловой схемы (NomSTM)
        /// </param>
        /// <remarks> Существуют особенности GetElem с NomSTM/TS обратитесь к документации. Выдача представителя класса NomSTM происходит через аналоговое представление (AN) </remarks>
        public i_Element GetElem(int id, GetElemHint hint)
        {
            // byNomStModID goes from nomstm to analog to spec to first exemplar, byAnalogID takes
            // the first entry of the analog's exemplar list, and byExemplarID reads directly. Any
            // miss, including a first entry of 0, yields null. Example: nomstm 12 mapped to analog
            // 3, whose first exemplar is 9, returns the element for 9.
            i_Element result = null;

            if (hint == GetElemHint.byNomStModID)
            {
                if (ST_NomStMod_id_TO_analog_elem_id.ContainsKey(id) && ST_NomStMod_id_TO_analog_elem_id[id] < ST_id_to_spec.Count)
                {
                    result = _GetElem(spm_objects_common[ST_id_to_spec[ST_NomStMod_id_TO_analog_elem_id[id]]].id_of_first_exemplar);
                }
            }

            if (hint == GetElemHint.byAnalogID)
            {
                if (id > 0 && id < ST_analog_elem_id_TO_exemplar_ids.Count && ST_analog_elem_id_TO_exemplar_ids[id].Count > 0)
                    result = _GetElem(ST_analog_elem_id_TO_exemplar_ids[id][0]);
            }

            if (hint == GetElemHint.byExemplarID)
                result = _GetElem(id);

            return result;
        }

        ///<summary> Получает элемент БД используя его ID в волновом пространстве, начиная с 1 (в БД нумерация с 0) </summary>
        /// <param name = "parent_id">ID предка на уровень выше</param>
        /// <param name = "local_id">ID НЕ в БД, а в контектсе волнового пространства относительно РОДИТЕЛЯ</param>
        public i_Element GetElem(int parent_id, int local_id)
        {
            // Builds the local-to-global child map and picks by position. Local ids start at 1,
            // and an unknown one gives null.
            Dictionary<int, int> context_space = GetDictLocalElemIDtoGlobalID(parent_id);
            if (context_space.ContainsKey(local_id))
                return _GetElem(context_space[local_id]);
            return null;
        }

        /// <summary> Получает элемент специального контекста. Работает со всей базой, можно получить в любом случае! (например, aAO11, ВПУ) </summary> 
        /// <remarks> В случае отсутствия в базе элемента, возвращается null. </remarks> 
        public i_Element GetElem(string spec)
        {
            // Returns the analog's first exemplar, or null when the spec is absent or its first
            // exemplar is 0.
            i_Element result = null;
            if (spm_objects_common.ContainsKey(spec))
                result = _GetElem(spm_objects_common[spec].id_of_first_exemplar);
            return result;
        }

        /// <summary> Создает и возвращает i_element, в котором собрана информация из нескольких объектов. Это нужно потребителям </summary> 
        /// <param name="id">Глобальный id из общего пространства деревьев (создан для идентификации объекта, чтобы избежать парные ID)</param>
        private i_Element _GetElem(int id)
        {
            // Builds a fresh facade on each call from the exemplar's stored data. Ids outside 1 to
            // GetElemCount() - 1 give null, so the root cannot be fetched.
            i_Element result = null;
            if (id > 0 && id < spm_objects.Count)
            {
                int nran = spm_objects[id].nran;

                // Children are collected through the sled/spsled chain, in the same order as the
                // local-id maps.
                List<int> ids = new List<int>();
                int child = spm_objects[id].sled;
                while (child > 0)
                {
                    ids.Add(child);
                    child = spm_objects[child].spsled;
                }

                // Формирование списка параметров, парметры определяются ЭЛЕМЕНТОМ а не АНАЛОГОМ
                // Представление SPar не дает взаимодействия с БД, собирает инфу, которую необхожимо записать в очередь
                SParDictionary<string, int> par_dictionary;
                // Stays null when no eNeededParDict handler is attached.
                par_dictionary = null;
                if (eNeededParDict != null)
                    par_dictionary = eNeededParDict (ST_exemplar_elem_id_TO_par_values[id]);

                Dictionary<string, int> formula_dictionary = new Dictionary<string, int>();
                List<i_Formula> eformulas = new List<i_Formula>();

                if (eNeededFormulsList != null)
                    eformulas = eNeededFormulsList(nran);
                else
                    Message("Не установлен обработчик события eNeededFormulsList", 9);

                // A repeated formula text keeps the first id; later ones are left out of the map.
                for (int i = 0; i < eformulas.Count; i++)
                {
                    if (!formula_dictionary.ContainsKey(eformulas[i].formula))
                        formula_dictionary.Add(eformulas[i].formula, eformulas[i].id);
                }

                List<int> tsep_list = new List<int>();
                // The tsep list is requested by the analog's nomstm, and only when its spec is
                // still in the dictionary.
                if (eNeededTsepList != null)
                    if (spm_objects_common.ContainsKey(ST_id_to_spec[nran]))
                        tsep_list = eNeededTsepList(spm_objects_common[ST_id_to_spec[nran]].nomstm);

                result = new i_Element(id, spm_objects[id], spm_objects_common[ST_id_to_spec[nran]], ids, par_dictionary, formula_dictionary, tsep_list);

                // События, которые могут вызывать методы из дочерних объектов представлены в методе ниже
                result.eWantToChangeSpec += return_elem_eWantToChangeSpec;
                // Each call subscribes the private forwarders to the new facade, routing its
                // requests back here and on to this manager's events.
                result.eWantToChangeNomSTM += return_elem_eWantToChangeNomSTM;
                result.eAdding_Par += return_elem_eAdding_Par;
                result.eDeleting_Par += return_elem_eDeleting_Par;
                result.eAdding_For += return_elem_eAdding_For;
                result.eDeleting_For += return_elem_eDeleting_For;
                result.eAdding_MS += return_elem_eAdding_MS;
                result.eAdding_Kontur += return_elem_eAdding_Kontur;
                result.eWantToGetBririNia += return_elem_eWantToGetBririNia;
                result.eWantToGetAllExemplarsIDs += return_elem_eWantToGetAllExemplarsIDs;
            }
            return result;
        }

        /// <summary> "Возвращает экземпляры (значения) параметров" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private List<int> return_elem_eWantToGetAllExemplarsIDs(int analog_elem_id)
        {
            // Returns the analog's live exemplar list.
            return ST_analog_elem_id_TO_exemplar_ids[analog_elem_id];
        }

        /// <summary> добавление контура в очередь на изменение </summary> 
        /// <remarks> Внутренний метод </remarks> 
        private void return_elem_eAdding_Kontur(int ElemID, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr)
        {
            // Without a handler the request is dropped and nothing is reported.
            if (eNeededAddingKontur != null)
                eNeededAddingKontur(ElemID, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
        }

        /// <summary> добавление масштаба в очередь на изменение </summary> 
        /// <remarks> Внутренний метод </remarks> 
        private int return_elem_eAdding_MS(int ElemID, int id_from, int id_to)
        {
            // -1 tells the caller that no handler took the request.
            if (eNeededAddingMS != null)
                return eNeededAddingMS(ElemID, id_from, id_to);
            return -1;
        }

        /// <summary> "Возвращает данные BririNia (фасад. метод объедения справочных объектов)" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private BririNia return_elem_eWantToGetBririNia()
        {
            // A null result makes _DelElemSingle skip the scale-link renumbering.
            if (eWantToGetBririNia != null)
                return eWantToGetBririNia();
            else
                return null;
        }

        /// <summary> "Изменить код/аналога" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private c_Object_common return_elem_eWantToChangeSpec(int exemplar_elem_id, string new_spec)
        {
            // When new_spec is free, the analog is renamed: the record, its ST_id_to_spec entry
            // and its dictionary key all change, so every exemplar of the analog sees the new spec
            // and the analog id stays the same. A taken spec is reported at level 3 and nothing
            // changes. The record is returned in both cases.
            c_Object_common ce = spm_objects_common[ST_id_to_spec[spm_objects[exemplar_elem_id].nran]];
            string old_spec = ce.spec;
            if (!spm_objects_common.ContainsKey(new_spec))
            {
                ce.spec = new_spec;
                ST_id_to_spec[spm_objects[exemplar_elem_id].nran] = new_spec;
                spm_objects_common.Remove(old_spec);
                spm_objects_common.Add(new_spec, ce);
            }
            else
                Message("Данный код уже существует", 3);
            return ce;
        }
        /// <summary> "Изменить номер т/схемы" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private void return_elem_eWantToChangeNomSTM(int analog_elem_id, int nomstm)
        {
            // Inserts or overwrites nomstm to analog in the map. The analog's common record keeps
            // its old nomstm, whereas SetNomStModIDToElem sets both.
            if (!ST_NomStMod_id_TO_analog_elem_id.ContainsKey(nomstm))
                ST_NomStMod_id_TO_analog_elem_id.Add(nomstm, analog_elem_id);
            else
                ST_NomStMod_id_TO_analog_elem_id[nomstm] = analog_elem_id;
        }

        /// <summary> "Добавить формулу" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private int return_elem_eAdding_For(int elem_id, string formula)
        {
            // -1 is returned when no handler is attached.
            if (eNeededAddingFor != null)
            {
                return eNeededAddingFor(elem_id, formula);
            }
            return -1;
        }
        /// <summary> "Удалить формулу" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private int return_elem_eDeleting_For(int formula_id)
        {
            // Same pattern: the handler's result, or -1.
            if (eNeededDeletingFor != null)
            {
                return eNeededDeletingFor(formula_id);
            }
            return -1;
        }

        /// <summary> "Добавить параметр" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private int return_elem_eAdding_Par(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault)
        {
            // All arguments go to the handler unchanged; -1 without one.
            if (eNeededAddingPar != null)
            {
                return eNeededAddingPar(elem_id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault);
            }
            return -1;
        }

        /// <summary> "Удалить параметр" от фасада элемента к m_ElemMng (далее к BririNiaManipulator и SPar)) </summary>
        private int return_elem_eDeleting_Par(int elem_exemplar_id, int par_id, bool force_link)
        {
            // force_link is passed through as given; -1 without a handler.
            if (eNeededDeletingPar != null)
            {
                return eNeededDeletingPar(elem_exemplar_id, par_id, force_link);
            }
            return -1;
        }

        /// <summary> Возвращает экземпляр ID по id параметра </summary> 
        public int GetElemIdByParId(int ParId)
        {
            // Scans the per-exemplar value lists from index 0 and returns the first exemplar
            // holding ParId, or 0 when none does.
            int elem_id = 0;

            List<List<int>> par_values_by_exemplar = GetST_exemplar_elem_id_TO_par_values();
            for (int i = 0; i < par_values_by_exemplar.Count; i++)
            {
                if (par_values_by_exemplar[i].Contains(ParId))
                {
                    elem_id = i;
                    break;
                }
            }

            return elem_id;
        }

        /// <summary> Включает элемент (его поддерево) в обращение модель (результат расчета) </summary> 
        /// <remarks> Данная логика вынесена из Element, т.к. требуется НЕ одного ELement, а их совокупности </remarks>
        /// <param name = "elem_id"> Элемент (параметр) который надо поставить в/из резы... </param>
        /// <param name="include_into_resh"> Если True, то ставит в режиму в противном случае (False) выводит из обращения </param>
        public void SetInResh(int elem_id, bool include_into_resh)
        {
            // Sets resh to the element's own id to include it, or to 0 to exclude it, then
            // recurses through the child chain so the whole subtree follows. Ids at or past the
            // end return at once. Example: SetInResh(2, false) on element 2 with children 3 and 5
            // clears resh on 2, 3, 5 and their descendants.
            if (elem_id >= spm_objects.Count)
                return;

            if (include_into_resh)
                spm_objects[elem_id].resh = elem_id;
            else
                spm_objects[elem_id].resh = 0;

            if (spm_objects[elem_id].sled > 0)
            {
                for (int i = spm_objects[elem_id].sled; i > 0; i = spm_objects[i].spsled)
                {
                    SetInResh(i, include_into_resh);
                }
            }
        }

        /// <summary> Читает разделы с данными по элементам из файла базы </summary> 
        public void loadElemFromSPB(string filename)
        {
            // Reads the file's element sections into lists that each get a placeholder at index 0,
            // so entry i of every list describes file element i and becomes exemplar i. New
            // analogs and exemplars are appended to the current state, so ids match the file only
            // when the manager holds just its root entries, as after construction.
            Message("Начало метода чтения разделов с данными по элементам", 81);

            vsegmCS.TSegmBase sf = null;
            // Чтение разделов содержащих параметры элементов
            vsegmCS.VBaz.baz_wklbz(out sf, 4, filename);
            // The finally block closes the file whether or not reading succeeds.
            try
            {
            System.GC.Collect();

            // METEL is read as metel_total strings of metel_size bytes each.
            int metel_total = getRazdelItemsCount("METEL", sf);
            int metel_size = getRazdelItemSize("METEL", sf);

            List<string> metkasN = new List<string> { "" };
            metkasN.AddRange(getStringFromBinaryBySize(getBytesFromSPBRazdel("METEL", 1, metel_total * metel_size, sf), metel_size));
            Message($"-Считали METEL ({metel_total * metel_size} байт, {metel_total} элементов)", 85);

            // Чтение разделов содержащих параметры элементов
            int spec_total = getRazdelItemsCount("SPEC", sf);
            // SPEC entry i is the spec of file analog i; the placeholder keeps that numbering.
            int spec_size = getRazdelItemSize("SPEC", sf);

            List<string> dataAN = new List<string> { "empty.root.spm" };
            dataAN.AddRange(getStringFromBinaryBySize(getBytesFromSPBRazdel("SPEC", 1, spec_total * spec_size, sf), spec_size));
            Message($"-Считали SPEC ({spec_total * spec_size} байт, {spec_total} элементов)", 85);

            // Чтение разделов размножения элементов
            int kolAN_size = getRazdelItemSize("kolAN", sf);
            // kolAN is read inside its own try. A failure is reported at level 10 and leaves kolAN
            // holding only its placeholder, so the analogs keep their default kolAN.
            int allKolAN = 0;
            List<float> kolAN = new List<float> { 0 };
            try
            {
                allKolAN = getRazdelItemsCount("kolAN", sf) * kolAN_size;
                kolAN.AddRange(getFloatFromBinary(getBytesFromSPBRazdel("kolAN", 1, allKolAN, sf)));
                Message($"-Считали kolAN ({allKolAN} байт, {allKolAN} элементов)", 85);
            }
            catch (System.Exception)
            {
                Message($"- !!! Ошибка чтения kolAN !!!", 10);
            }

            // Чтение условного обозначения_
            int stnam_size = getRazdelItemSize("STNAM", sf);
            // STNAM entries locate each name inside NAME; saveElemToSPB writes them as name length
            // followed by 1-based start offset, four bytes each.
            int allST = getRazdelItemsCount("STNAM", sf) * stnam_size;
            List<ST> stnam = new List<ST>();
            stnam.AddRange(getSTFromBinary(getBytesFromSPBRazdel("STNAM", 1, allST, sf)));
            Message($"-Считали STNAM ({allST} байт, {allST / stnam_size} элементов)", 85);

            // NAME is read as name_total bytes and cut into names by the STNAM entries.
            int name_total = getRazdelItemsCount("NAME", sf);

            // Чтение наименования элементов
            List<string> namesN = new List<string> { "" };
            namesN.AddRange(getStringFromBinaryByST(getBytesFromSPBRazdel("NAME", 1, name_total, sf), stnam));
            Message($"-Считали NAME ({name_total} байт, {name_total} элементов)", 85);

            // Чтение разделов параметрического дерева
            // Чтение параметра NRAN
            int nran_size = getRazdelItemSize("NRAN", sf);
            // NRAN entry i is the file analog number of element i, which is mapped through
            // substitution_dictionary further down.
            int nran_total = getRazdelItemsCount("NRAN", sf) * nran_size;

            List<int> nran = new List<int> { 0 };
            nran.AddRange(getIntFromBinary(getBytesFromSPBRazdel("NRAN", 1, nran_total, sf)));
            Message($"-Считали NRAN ({nran_total} байт, {nran_total / nran_size} элементов)", 85);

            // Чтение параметра ADAN
            int adan_size = getRazdelItemSize("ADAN", sf);
            // ADAN entry i is the first exemplar of file analog i, so it is indexed like SPEC, not
            // like the elements.
            int adan_total = getRazdelItemsCount("ADAN", sf) * adan_size;

            List<int> adan = new List<int> { 0 };
            adan.AddRange(getIntFromBinary(getBytesFromSPBRazdel("ADAN", 1, adan_total, sf)));
            Message($"-Считали ADAN ({adan_total} байт, {adan_total / adan_size} элементов)", 85);

            // Чтение параметра SLED
            int sled_size = getRazdelItemSize("SLED", sf);
            // SLED, PRED, SPSLED, SPPRED and RESH are read the same way and copied unchanged into
            // each exemplar's links.
            int sled_total = getRazdelItemsCount("SLED", sf) * sled_size;

            List<int> sled = new List<int> { 0 };
            sled.AddRange(getIntFromBinary(getBytesFromSPBRazdel("SLED", 1, sled_total, sf)));
            Message($"-Считали SLED ({sled_total} байт, {sled_total / sled_size} элементов)", 85);

            // Чтение параметра PRED
            int pred_size = getRazdelItemSize("PRED", sf);
            int pred_total = getRazdelItemsCount("PRED", sf) * pred_size;

            List<int> pred = new List<int> { 0 };
            pred.AddRange(getIntFromBinary(getBytesFromSPBRazdel("PRED", 1, pred_total, sf)));
            Message($"-Считали PRED ({pred_total} байт, {pred_total / pred_size} элементов)", 85);

            // Чтение параметра SPSLED
            int spsled_size = getRazdelItemSize("SPSLED", sf);
            int spsled_total = getRazdelItemsCount("SPSLED", sf) * spsled_size;

            List<int> spsled = new List<int> { 0 };
            spsled.AddRange(getIntFromBinary(getBytesFromSPBRazdel("SPSLED", 1, spsled_total, sf)));
            Message($"-Считали SPSLED ({spsled_total} байт, {spsled_total / spsled_size} элементов)", 85);

            // Чтение параметра SPPRED
            int sppred_size = getRazdelItemSize("SPPRED", sf);
            int sppred_total = getRazdelItemsCount("SPPRED", sf) * sppred_size;

            List<int> sppred = new List<int> { 0 };
            sppred.AddRange(getIntFromBinary(getBytesFromSPBRazdel("SPPRED", 1, sppred_total, sf)));
            Message($"-Считали SPPRED ({sppred_total} байт, {sppred_total / sppred_size} элементов)", 85);

            // Чтение параметра RESH
            int resh_size = getRazdelItemSize("RESH", sf);
            int resh_total = getRazdelItemsCount("RESH", sf) * resh_size;

            List<int> resh = new List<int> { 0 };
            resh.AddRange(getIntFromBinary(getBytesFromSPBRazdel("RESH", 1, resh_total, sf)));
            Message($"-Считали RESH ({resh_total} байт, {resh_total / resh_size} элементов)", 85);

            // Чтение параметра POSLED
            int posled_size = getRazdelItemSize("POSLED", sf);
            int posled_total = getRazdelItemsCount("POSLED", sf) * posled_size;

            // POSLED replaces the constructor's list entirely; saveElemToSPB writes it back from
            // index 1.
            internal_POSLED = new List<int> { 0 };
            internal_POSLED.AddRange(getIntFromBinary(getBytesFromSPBRazdel("POSLED", 1, posled_total, sf)));
            Message($"-Считали POSLED ({posled_total} байт, {posled_total / posled_size} элементов)", 85);

            // Чтение статуса элементов
            int tip_size = getRazdelItemSize("TIP", sf);
            // TIP and TELO are read as characters, with the item count passed as the byte count.
            int tip_total = getRazdelItemsCount("TIP", sf);

            List<char> tip = new List<char> { '!' };
            tip.AddRange(getCharFromBinary(getBytesFromSPBRazdel("TIP", 1, tip_total, sf)));
            Message($"-Считали TIP ({tip_total} байт, {tip_total} элементов)", 85);

            // Чтение признаков тела элементов
            int telo_size = getRazdelItemSize("TELO", sf);
            int telo_total = getRazdelItemsCount("TELO", sf);

            List<char> telo = new List<char> { '!' };
            telo.AddRange(getCharFromBinary(getBytesFromSPBRazdel("TELO", 1, telo_total, sf)));
            Message($"-Считали TELO ({telo_total} байт, {telo_total} элементов)", 85);

            System.GC.Collect();

            // Maps each file SPEC position to the analog id it receives. A new spec gets the
            // dictionary's current count as id and its ADAN entry as first exemplar. A spec seen
            // before is reported at level 3, mapped to the existing analog, and sets
            // errorOnLoadingSpec. Example on a fresh manager: SPEC [A, B, A] gives A id 1 and B id
            // 2, and maps position 3 to 1.
            Dictionary<int, int> substitution_dictionary = new Dictionary<int, int>();
            for (int i = 1; i < dataAN.Count; i++)
            {
                // Запрашивает специально хитрое количество
                if (!spm_objects_common.ContainsKey(dataAN[i]))
                {
                    c_Object_common temp = new c_Object_common(spm_objects_common.Count, dataAN[i])
                    {
                        id_of_first_exemplar = adan[i]
                    };
                    // kolAN is shorter than SPEC when its read failed, hence the bound check.
                    if (i < kolAN.Count)
                        temp.kolAN = kolAN[i];

                    spm_objects_common.Add(dataAN[i], temp);
                    ST_id_to_spec.Add(dataAN[i]);
                    ST_analog_elem_id_TO_exemplar_ids.Add(new List<int>());
                    ST_analog_elem_id_TO_par_idens.Add(new List<int>());
                    ST_analog_elem_id_TO_formula_ids.Add(new List<int>());
                    last_nran_id = last_nran_id + 1;
                    substitution_dictionary.Add(i, temp.id);
                }
                else
                {
                    Message("Элемент с кодом " + dataAN[i] + " уже был обработан, существует ошибка целостности базы!", 3);
                    substitution_dictionary.Add(i, spm_objects_common[dataAN[i]].id);
                    errorOnLoadingSpec = true;
                }
            }

            // Builds exemplar i from entry i of every list, for as many elements as METEL holds.
            // Its analog is the substituted id when the NRAN value is a key in the map, and the
            // raw value otherwise. Each exemplar gets empty per-exemplar slots and is registered
            // under id i in its analog's exemplar list.
            for (int i = 1; i < metkasN.Count; i++)
            {
                int analog_id = nran[i];
                if (substitution_dictionary.ContainsKey(nran[i])) analog_id = substitution_dictionary[nran[i]];
                c_TreeStructObject tsd = new c_TreeStructObject(analog_id, pred[i], namesN[i])
                {
                    metka = metkasN[i],
                    resh = resh[i],
                    sled = sled[i],
                    sppred = sppred[i],
                    spsled = spsled[i],
                    telo = telo[i],
                    type = tip[i]
                };
                spm_objects.Add(tsd);
                ST_exemplar_elem_id_TO_par_values.Add(new List<int>());
                ST_exemplar_elem_id_TO_properties.Add(new List<int>());
                ST_analog_elem_id_TO_exemplar_ids[analog_id].Add(i);
                ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());
            }

            // The raw NRAN list is kept so that GetListNRAN can hand it out once.
            if (errorOnLoadingSpec) NRAN_on_Error = nran;

            Message($"--Сформировали элементы ({spm_objects_common.Count} аналогов, {spm_objects.Count} экземпляров)", 85);

            // Local lists are replaced by empty ones so their contents can be collected before the
            // final GC.Collect. nran is not replaced here, and NRAN_on_Error may refer to it.
            metkasN = new List<string>();
            metkasN.TrimExcess();

            namesN = new List<string>();
            namesN.TrimExcess();

            resh = new List<int>();
            resh.TrimExcess();

            dataAN = new List<string>();
            dataAN.TrimExcess();

            stnam = new List<ST>();
            stnam.TrimExcess();

            telo = new List<char>();
            telo.TrimExcess();

            tip = new List<char>();
            tip.TrimExcess();

            adan = new List<int>();
            adan.TrimExcess();

            sled = new List<int>();
            sled.TrimExcess();

            pred = new List<int>();
            pred.TrimExcess();

            spsled = new List<int>();
            spsled.TrimExcess();

            sppred = new List<int>();
            sppred.TrimExcess();

            System.GC.Collect();
            Message("Конец метода чтения разделов с данными по элементам", 80);
            }
            finally
            {
                vsegmCS.VBaz.baz_wykbz(sf);
            }
        }
        public void saveElemToSPB(string filename)
        {
            // Writes analog sections first, then ispAN, then the element sections, ELRESH and
            // POSLED. Each is built in a byte buffer and written from position 1 with its filled
            // length. Ids are written as they stand in memory, so the file numbering is the
            // in-memory numbering.
            Message("Начало метода записи разделов с данными по элементам", 81);

            vsegmCS.TSegmBase sf = null;
            vsegmCS.VBaz.baz_wklbz(out sf, 4, filename);

            // Запись раздела ADAN
            int adan_size = getRazdelItemSize("ADAN", sf);
            int spec_size = getRazdelItemSize("SPEC", sf);
            int kolAN_size = getRazdelItemSize("kolAN", sf);
            int nomstm_size = getRazdelItemSize("NOMSTM", sf);
            int kwel_size = getRazdelItemSize("KWEL", sf);

            // The root analog is not written, so analog i lands at file position i.
            int analog_count = spm_objects_common.Count - 1;

            byte[] ADAN_temp = new byte[analog_count * adan_size];
            int ADAN_temp_pos = 0;

            byte[] SPEC_temp = new byte[analog_count * spec_size];
            int SPEC_temp_pos = 0;

            byte[] kolAN_temp = new byte[analog_count * kolAN_size];
            int kolAN_temp_pos = 0;

            byte[] NOMSTM_temp = new byte[analog_count * nomstm_size];
            int NOMSTM_temp_pos = 0;

            byte[] KWEL_temp = new byte[analog_count * kwel_size];
            int KWEL_temp_pos = 0;
            // For each analog, ADAN gets the first exemplar id and SPEC gets the spec padded with
            // spaces to spec_size in code page 1251, followed by kolAN, nomstm and KWEL, the first
            // exemplar's child count. Every analog needs a first exemplar above 0, because GetElem
            // returns null for 0. Each copy call's return value is kept as the next write
            // position.
            for (int i = 1; i < spm_objects_common.Count; i++)
            {
                int first_exemplar_id = spm_objects_common[ST_id_to_spec[i]].id_of_first_exemplar;
                i_Element common_element = GetElem(first_exemplar_id);

                ADAN_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(first_exemplar_id), ADAN_temp, adan_size, ADAN_temp_pos);
                byte[] spec_to_bytes = System.Text.Encoding.GetEncoding(1251).GetBytes(fillStringWithSpaces(spm_objects_common[ST_id_to_spec[i]].spec, spec_size));
                SPEC_temp_pos = copyByteArrayToByteArray(spec_to_bytes, SPEC_temp, spec_to_bytes.Length, SPEC_temp_pos);
                kolAN_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(spm_objects_common[ST_id_to_spec[i]].kolAN), kolAN_temp, kolAN_size, kolAN_temp_pos);
                NOMSTM_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(spm_objects_common[ST_id_to_spec[i]].nomstm), NOMSTM_temp, nomstm_size, NOMSTM_temp_pos);
                KWEL_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(common_element.AchildID.Count), KWEL_temp, kwel_size, KWEL_temp_pos);
            }

            vsegmCS.VBaz.bbb_zapbzb(sf, "ADAN", 1, ADAN_temp_pos, ADAN_temp);
            ADAN_temp = new byte[0];
            Message($"-Записали ADAN ({ADAN_temp_pos} байт, {ADAN_temp_pos / adan_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "SPEC", 1, SPEC_temp_pos, SPEC_temp);
            SPEC_temp = new byte[0];
            Message($"-Записали SPEC ({SPEC_temp_pos} байт, {SPEC_temp_pos / spec_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "NOMSTM", 1, NOMSTM_temp_pos, NOMSTM_temp);
            NOMSTM_temp = new byte[0];
            Message($"-Записали NOMSTM ({NOMSTM_temp_pos} байт, {NOMSTM_temp_pos / nomstm_size} элементов)", 85);

            // kolAN is written inside its own try. A failure is reported at level 10, and the
            // remaining sections are still written.
            try
            {
                vsegmCS.VBaz.bbb_zapbzb(sf, "kolAN", 1, kolAN_temp_pos, kolAN_temp);
                kolAN_temp = new byte[0];
                Message($"-Записали kolAN ({kolAN_temp_pos} байт, {kolAN_temp_pos / kolAN_size} элементов)", 85);
            }
            catch (System.Exception)
            {
                Message($"- !!! Ошибка записи kolAN !!!", 10);
            }

            vsegmCS.VBaz.bbb_zapbzb(sf, "KWEL", 1, KWEL_temp_pos, KWEL_temp);
            KWEL_temp = new byte[0];
            Message($"-Записали KWEL ({KWEL_temp_pos} байт, {KWEL_temp_pos / kwel_size} элементов)", 85);

            // Запись раздела ispAN
            int ispAN_size = getRazdelItemSize("ispAN", sf);
            // ispAN holds each analog's exemplar count from CountIspAN. Right after a load with a
            // repeated spec, GetListNRAN hands over the file's raw NRAN and clears the flag, so
            // these counts follow the file numbering rather than the merged analogs.
            List<int> separation_by_AN = new List<int>();
            separation_by_AN.AddRange(CountIspAN(GetListNRAN()));

            byte[] ispAN_temp = new byte[separation_by_AN.Count * ispAN_size];
            int ispAN_temp_pos = 0;
            for (int i = 0; i < separation_by_AN.Count; i++)
            {
                ispAN_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(separation_by_AN[i]), ispAN_temp, ispAN_size, ispAN_temp_pos);
            }
            separation_by_AN.Clear();
            separation_by_AN.TrimExcess();

            vsegmCS.VBaz.bbb_zapbzb(sf, "ispAN", 1, ispAN_temp_pos, ispAN_temp);
            ispAN_temp = new byte[0];
            Message($"-Записали ispAN ({ispAN_temp_pos} байт, {ispAN_temp_pos / ispAN_size} элементов)", 85);

            System.GC.Collect();

            // Запись раздела элементов
            int nran_size = getRazdelItemSize("NRAN", sf);
            int metel_size = getRazdelItemSize("METEL", sf);
            int sled_size = getRazdelItemSize("SLED", sf);
            int pred_size = getRazdelItemSize("PRED", sf);
            int spsled_size = getRazdelItemSize("SPSLED", sf);
            int sppred_size = getRazdelItemSize("SPPRED", sf);

            // Buffers are sized for GetElemCount() entries including the root, but only the filled
            // length is written, one entry per exemplar from 1.
            byte[] NRAN_temp = new byte[GetElemCount() * nran_size];
            int NRAN_temp_pos = 0;

            byte[] METEL_temp = new byte[GetElemCount() * metel_size];
            int METEL_temp_pos = 0;

            byte[] SLED_temp = new byte[GetElemCount() * sled_size];
            int SLED_temp_pos = 0;

            byte[] PRED_temp = new byte[GetElemCount() * pred_size];
            int PRED_temp_pos = 0;

            byte[] SPSLED_temp = new byte[GetElemCount() * spsled_size];
            int SPSLED_temp_pos = 0;

            byte[] SPPRED_temp = new byte[GetElemCount() * sppred_size];
            int SPPRED_temp_pos = 0;

            // Names are collected first so the NAME buffer can be sized by their total letter
            // count.
            List<string> temp_string = new List<string>();
            for (int i = 1; i < GetElemCount(); i++)
            {
                temp_string.Add(GetElem(i).name);
            }
            byte[] NAME_temp = new byte[countLettersInListOfString(temp_string)];
            int NAME_temp_pos = 0;

            temp_string.Clear();
            temp_string.TrimExcess();

            int stnam_size = getRazdelItemSize("STNAM", sf);
            byte[] STNAM_temp = new byte[GetElemCount() * stnam_size];
            int STNAM_temp_pos = 0;

            int tip_size = getRazdelItemSize("TIP", sf);
            int telo_size = getRazdelItemSize("TELO", sf);
            int resh_size = getRazdelItemSize("RESH", sf);

            byte[] TIP_temp = new byte[GetElemCount() * tip_size];
            int TIP_temp_pos = 0;

            byte[] TELO_temp = new byte[GetElemCount() * telo_size];
            int TELO_temp_pos = 0;

            byte[] RESH_temp = new byte[GetElemCount() * resh_size];
            int RESH_temp_pos = 0;

            // current_pos_sym is the 1-based start of each name in NAME, advanced by the name's
            // length. Code page 1251 is single-byte, so characters and bytes agree. Example: names
            // "AB" then "CDE" give STNAM entries (2, 1) and (3, 3).
            int current_pos_sym = 1;
            for (int i = 1; i < GetElemCount(); i++)
            {
                // GetElem builds a new facade for each element, calling the attached handlers
                // every time.
                i_Element element = GetElem(i);

                NRAN_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.id_analog), NRAN_temp, nran_size, NRAN_temp_pos);
                byte[] metka_bytes = System.Text.Encoding.GetEncoding(1251).GetBytes(fillStringWithSpaces(element.metka, metel_size));
                METEL_temp_pos = copyByteArrayToByteArray(metka_bytes, METEL_temp, metka_bytes.Length, METEL_temp_pos);
                SLED_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.sled), SLED_temp, sled_size, SLED_temp_pos);
                PRED_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.pred), PRED_temp, pred_size, PRED_temp_pos);
                SPSLED_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.spsled), SPSLED_temp, spsled_size, SPSLED_temp_pos);
                SPPRED_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.sppred), SPPRED_temp, sppred_size, SPPRED_temp_pos);

                byte[] element_name = System.Text.Encoding.GetEncoding(1251).GetBytes(element.name);
                byte[] element_name_size = System.BitConverter.GetBytes(element.name.Length);
                byte[] element_name_pos = System.BitConverter.GetBytes(current_pos_sym);
                current_pos_sym = current_pos_sym + element.name.Length;

                NAME_temp_pos = copyByteArrayToByteArray(element_name, NAME_temp, element_name.Length, NAME_temp_pos);
                STNAM_temp_pos = copyByteArrayToByteArray(element_name_size, STNAM_temp, 4, STNAM_temp_pos);
                STNAM_temp_pos = copyByteArrayToByteArray(element_name_pos, STNAM_temp, 4, STNAM_temp_pos);

                // TIP takes the type as text in code page 1251, tip_size bytes per element.
                TIP_temp_pos = copyByteArrayToByteArray(System.Text.Encoding.GetEncoding(1251).GetBytes(element.type.ToString()), TIP_temp, tip_size, TIP_temp_pos);
                TELO_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.telo), TELO_temp, telo_size, TELO_temp_pos);
                RESH_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.resh), RESH_temp, resh_size, RESH_temp_pos);
            }

            vsegmCS.VBaz.bbb_zapbzb(sf, "NRAN", 1, NRAN_temp_pos, NRAN_temp);
            NRAN_temp = new byte[0];
            Message($"-Записали NRAN ({NRAN_temp_pos} байт, {NRAN_temp_pos / nran_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "METEL", 1, METEL_temp_pos, METEL_temp);
            METEL_temp = new byte[0];
            Message($"-Записали METEL ({METEL_temp_pos} байт, {METEL_temp_pos / metel_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "SLED", 1, SLED_temp_pos, SLED_temp);
            SLED_temp = new byte[0];
            Message($"-Записали SLED ({SLED_temp_pos} байт, {SLED_temp_pos / sled_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "PRED", 1, PRED_temp_pos, PRED_temp);
            PRED_temp = new byte[0];
            Message($"-Записали PRED ({PRED_temp_pos} байт, {PRED_temp_pos / pred_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "SPSLED", 1, SPSLED_temp_pos, SPSLED_temp);
            SPSLED_temp = new byte[0];
            Message($"-Записали SPSLED ({SPSLED_temp_pos} байт, {SPSLED_temp_pos / spsled_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "SPPRED", 1, SPPRED_temp_pos, SPPRED_temp);
            SPPRED_temp = new byte[0];
            Message($"-Записали SPPRED ({SPPRED_temp_pos} байт, {SPPRED_temp_pos / sppred_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "NAME", 1, NAME_temp_pos, NAME_temp);
            NAME_temp = new byte[0];
            Message($"-Записали NAME ({NAME_temp_pos} байт)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "STNAM", 1, STNAM_temp_pos, STNAM_temp);
            STNAM_temp = new byte[0];
            Message($"-Записали STNAM ({STNAM_temp_pos} байт, {STNAM_temp_pos / stnam_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "TIP", 1, TIP_temp_pos, TIP_temp);
            TIP_temp = new byte[0];
            Message($"-Записали TIP ({TIP_temp_pos} байт, {TIP_temp_pos / tip_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "TELO", 1, TELO_temp_pos, TELO_temp);
            TELO_temp = new byte[0];
            Message($"-Записали TELO ({TELO_temp_pos} байт, {TELO_temp_pos / telo_size} элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(sf, "RESH", 1, RESH_temp_pos, RESH_temp);
            RESH_temp = new byte[0];
            Message($"-Записали RESH ({RESH_temp_pos} байт, {RESH_temp_pos / resh_size} элементов)", 85);

            // Запись раздела элементов
            int elresh_size = getRazdelItemSize("ELRESH", sf);

            // ELRESH lists only elements whose resh is above 0, so its length is the size of the
            // calculation set. Example: resh values 3, 0, 5 write 3 and 5.
            byte[] ELRESH_temp = new byte[GetElemCount() * elresh_size];
            int ELRESH_temp_pos = 0;

            for (int i = 1; i < GetElemCount(); i++)
            {
                i_Element element = GetElem(i);

                if(element.resh > 0)
                    ELRESH_temp_pos = copyByteArrayToByteArray(System.BitConverter.GetBytes(element.resh), ELRESH_temp, elresh_size, ELRESH_temp_pos);
            }

            vsegmCS.VBaz.bbb_zapbzb(sf, "ELRESH", 1, ELRESH_temp_pos, ELRESH_temp);
            ELRESH_temp = new byte[0];
            Message($"-Записали ELRESH ({ELRESH_temp_pos} байт, {ELRESH_temp_pos / elresh_size} элементов)", 85);

            int posled_size = getRazdelItemSize("POSLED", sf);
            // POSLED is written from index 1, skipping the placeholder that loadElemFromSPB puts
            // at 0.
            byte[] posled_temp_1 = new byte[internal_POSLED.Count * posled_size];
            int posled_temp_2 = 0;

            for (int i = 1; i < internal_POSLED.Count; i++)
            {
                posled_temp_2 = copyByteArrayToByteArray(System.BitConverter.GetBytes(internal_POSLED[i]), posled_temp_1, posled_size, posled_temp_2);
            }

            vsegmCS.VBaz.bbb_zapbzb(sf, "POSLED", 1, posled_temp_2, posled_temp_1);
            posled_temp_1 = new byte[0];
            Message($"-Записали POSLED ({posled_temp_2} байт, {posled_temp_2 / posled_size} элементов)", 85);

            vsegmCS.VBaz.baz_wykbz(sf);
            System.GC.Collect();
            Message("Конец метода записи разделов с данными по элементам", 80);
        }

        public string statGet()
        {
            // Builds a tab-separated text dump of the analog, exemplar and id-list tables. The
            // spm_objects_common table is walked by index through ST_id_to_spec, so both must have
            // the same length.
            string r = "";

            r += "---ST_id_to_spec (total=" + ST_id_to_spec.Count + ")" + System.Environment.NewLine;
            r += "i\tvalue" + System.Environment.NewLine;
            for (int i = 0; i < ST_id_to_spec.Count; i++)
            {
                r += i + "\t" + ST_id_to_spec[i] + System.Environment.NewLine;
            }
            r += System.Environment.NewLine;

            r += "---spm_objects_common (total=" + spm_objects_common.Count + ")" + System.Environment.NewLine;
            r += "i\tid\tid_of_first_exemplar\tnomstm\tspec" + System.Environment.NewLine;
            for (int i = 0; i < spm_objects_common.Count; i++)
            {
                r += i + "\t" +
                    spm_objects_common[ST_id_to_spec[i]].id + "\t" +
                    spm_objects_common[ST_id_to_spec[i]].id_of_first_exemplar + "\t" +
                    spm_objects_common[ST_id_to_spec[i]].nomstm + "\t" +
                    spm_objects_common[ST_id_to_spec[i]].spec + System.Environment.NewLine;
            }
            r += System.Environment.NewLine;

            r += "---spm_objects (total=" + spm_objects.Count + ")" + System.Environment.NewLine;
            r += "i\tmetka\tname\tnran\tpred\tsled\tsppred\tspsled\tresh\ttelo\ttype" + System.Environment.NewLine;
            for (int i = 0; i < spm_objects.Count; i++)
            {
                r += i + "\t" +
                    spm_objects[i].metka + "\t" +
                    spm_objects[i].name + "\t" +
                    spm_objects[i].nran + "\t" +
                    spm_objects[i].pred + "\t" +
                    spm_objects[i].sled + "\t" +
                    spm_objects[i].sppred + "\t" +
                    spm_objects[i].spsled + "\t" +
                    spm_objects[i].resh + "\t" +
                    spm_objects[i].telo + "\t" +
                    spm_objects[i].type + System.Environment.NewLine;
            }
            r += System.Environment.NewLine;
            
            // Nested lists print the outer index on its own line and each inner value on a
            // tab-indented line below it.
            r += "---ST_analog_elem_id_TO_exemplar_ids (total=" + ST_analog_elem_id_TO_exemplar_ids.Count + ")" + System.Environment.NewLine;
            r += "i\tj" + System.Environment.NewLine;
            for (int i = 0; i < ST_analog_elem_id_TO_exemplar_ids.Count; i++)
            {
                r += i + System.Environment.NewLine;
                for (int j = 0; j < ST_analog_elem_id_TO_exemplar_ids[i].Count; j++)
                {
                    r += "\t" + ST_analog_elem_id_TO_exemplar_ids[i][j] + System.Environment.NewLine;
                }
            }
            r += System.Environment.NewLine;

            r += "---ST_analog_elem_id_TO_par_idens (total=" + ST_analog_elem_id_TO_par_idens.Count + ")" + System.Environment.NewLine;
            r += "i\tj" + System.Environment.NewLine;
            for (int i = 0; i < ST_analog_elem_id_TO_par_idens.Count; i++)
            {
                r += i + System.Environment.NewLine;
                for (int j = 0; j < ST_analog_elem_id_TO_par_idens[i].Count; j++)
                {
                    r += "\t" + ST_analog_elem_id_TO_par_idens[i][j] + System.Environment.NewLine;
                }
            }
            r += System.Environment.NewLine;

            r += "---ST_analog_elem_id_TO_formula_ids (total=" + ST_analog_elem_id_TO_formula_ids.Count + ")" + System.Environment.NewLine;
            r += "i\tj" + System.Environment.NewLine;
            for (int i = 0; i < ST_analog_elem_id_TO_formula_ids.Count; i++)
            {
                r += i + System.Environment.NewLine;
                for (int j = 0; j < ST_analog_elem_id_TO_formula_ids[i].Count; j++)
                {
                    r += "\t" + ST_analog_elem_id_TO_formula_ids[i][j] + System.Environment.NewLine;
                }
            }
            r += System.Environment.NewLine;

            r += "---ST_exemplar_elem_id_TO_par_values (total=" + ST_exemplar_elem_id_TO_par_values.Count + ")" + System.Environment.NewLine;
            r += "i\tj" + System.Environment.NewLine;
            for (int i = 0; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
            {
                r += i + System.Environment.NewLine;
                for (int j = 0; j < ST_exemplar_elem_id_TO_par_values[i].Count; j++)
                {
                    r += "\t" + ST_exemplar_elem_id_TO_par_values[i][j] + System.Environment.NewLine;
                }
            }
            r += System.Environment.NewLine;

            return r;
        }
    }
}
