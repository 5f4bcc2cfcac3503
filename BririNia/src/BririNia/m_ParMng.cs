/*
 * Holds element parameters as two linked tables and moves them to and from sections of an SPB
 * binary base through VBaz and bazUtils. The identification table holds name, type, control flag
 * and comment. The value table holds numeric and text values with saved copies, a type and a link.
 * A value refers to its identification by position and may link to another value by position, so
 * inserts, deletions and loads keep these positions consistent. Which values belong to which
 * element is kept by the subscriber: the class asks for that through its events and reports
 * changes through them. Diagnostics go through Message and are filtered by urgent_level.
 */
using s_utils = obdera.spm.utils.bazUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using obdera.tools;
using vsegmCS;

namespace BririNia
{
    /// <summary>
    /// Both tables are public and are changed in place by the methods below. Any position a caller
    /// keeps stops being valid after DeleteParValue or DeleteParIden shifts a list.
    /// </summary>
    [Serializable]
    public class m_ParMng
    {
        #region *** Properties ***
        /// <summary>
        /// Identification table. A value's id_par_iden is a position in this list, so removing an
        /// entry means renumbering values, as DeleteParIden does.
        /// </summary>
        public List<c_Parameter_identification> spm_parameters_iden { get; set; }
        /// <summary>
        /// Value table. id_par_iden selects each entry's identification, and id_wwpar holds the
        /// position of another value it links to. 0 or -1 mean no link; DeleteParValue writes -1
        /// when the target is removed.
        /// </summary>
        public List<c_Parameter_value> spm_parameters_values { get; set; }
        /// <summary>
        /// Threshold for Message. A message reaches eWantToSay only when its level is not above
        /// this value, so higher settings let more messages through.
        /// </summary>
        public int urgent_level { get; set; }
        #endregion

        #region *** ctor() ***
        /// <summary>
        /// Slot 0 of each table gets a placeholder, so real entries start at 1. GetPar, DeletePar
        /// and both SPB routines treat position 0 as reserved. urgent_level 0 suppresses every
        /// message, because the lowest level passed to Message is 1.
        /// </summary>
        public m_ParMng()
        {
            this.spm_parameters_iden = new List<c_Parameter_identification>();
            this.spm_parameters_iden.Add(new c_Parameter_identification(""));

            this.spm_parameters_values = new List<c_Parameter_value>();
            this.spm_parameters_values.Add(new c_Parameter_value(0));

            this.urgent_level = 0;
        }
        #endregion

        #region *** public method ***
        /// <summary>
        /// Appends one value per input id and returns the positions the values got, in input order.
        /// With 5 values present, input [2, 4] returns [5, 6]. Empty input returns an empty list
        /// and changes nothing. The ids go straight to the c_Parameter_value constructor and are
        /// not checked against the identification table.
        /// </summary>
        public List<int> InitializeParValues(List<int> par_analog_ids)
        {
            List<int> result = new List<int>();
            for (int i = 0; i < par_analog_ids.Count; i++)
            {
                int new_par_id = this.spm_parameters_values.Count;
                c_Parameter_value buf = new c_Parameter_value(par_analog_ids[i]);
                this.spm_parameters_values.Add(buf);

                result.Add(new_par_id);
            }
            return result;
        }
        public void SetMessageUrgentLevel(int level)
        {
            this.urgent_level = level;
        }
        /// <summary>
        /// Returns null for id 0 (the placeholder) and for any id at or past the end of the value
        /// table. Otherwise it builds an i_Parameter from the id, that value's identification id
        /// and both tables. A new i_Parameter is created on each call.
        /// </summary>
        public i_Parameter GetPar(int id)
        {
            i_Parameter result = null;
            if (id > 0 && id < this.spm_parameters_values.Count)
            {
                result = new i_Parameter(id, this.spm_parameters_values[id].id_par_iden, 
                    this.spm_parameters_iden, this.spm_parameters_values);
            }
            return result;
        }
        /// <summary>
        /// Builds an i_Parameter for each positive id, in input order. Ids of 0 or below are
        /// dropped, so the result can be shorter than the input and its positions need not line up
        /// with it.
        /// </summary>
        public List<i_Parameter> GetPars(List<int> ids)
        {
            List<i_Parameter> result = new List<i_Parameter>();
            for (int i = 0; i < ids.Count; i++)
            {
                int par_id = ids[i];
                if (par_id > 0)
                {
                    result.Add(new i_Parameter(par_id, this.spm_parameters_values[par_id].id_par_iden,
                        this.spm_parameters_iden, this.spm_parameters_values));
                }
            }
            return result;
        }
        /// <summary>
        /// The count includes the placeholder at 0, so there is one fewer real value. The result is
        /// also the position the next appended value will get.
        /// </summary>
        public int GetParCount()
        {
            return this.spm_parameters_values.Count;
        }
        /// <summary>
        /// Adds a named parameter to an element, or updates it when the element already has one by
        /// that name. eNeededCheckParNameInElement decides this; a positive answer is taken as the
        /// existing value position, which is updated and returned. Otherwise a new identification
        /// is appended. One value is then created for each exemplar returned by
        /// eNeededElemExemplarIDs and registered through eNeededSetParamIDsToElem. The result is
        /// the value created for elem_id, or 0 when the exemplar event has no subscriber.
        /// </summary>
        public int AddPar(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, 
            bool p_control, bool sameDefault, bool perform_for_other_exemplars)
        {
            // Without a subscriber the name check is skipped, so every call appends a new
            // identification.
            if (this.eNeededCheckParNameInElement != null)
            {
                int existing_par_id = this.eNeededCheckParNameInElement(elem_id, p_name);
                if (existing_par_id > 0)
                {
                    // GetPar returns null for positions outside the value table, so the checker
                    // has to answer with a valid value position.
                    i_Parameter elem_par = this.GetPar(existing_par_id);
                    elem_par.type = p_type;
                    // Type 4 is handled as text: the string goes to the text value and, with
                    // sameDefault, to the text default. Any other type takes the numeric route.
                    // Creation below and both SPB routines use the same split.
                    if (p_type == 4)
                    {
                        elem_par.valueTxt = p_value;
                        if (sameDefault)
                        {
                            elem_par.valueTxtDef = p_value;
                        }
                    }
                    else
                    {
                        elem_par.value = p_value;
                        if (sameDefault)
                        {
                            elem_par.valueDef = p_value;
                        }
                    }
                    elem_par.linkID = p_wwpar;
                    elem_par.control = p_control;
                    elem_par.comment = p_comment;
                    return existing_par_id;
                }
            }

            // добавляем имя параметра
            c_Parameter_identification par_iden = new c_Parameter_identification(p_name);
            par_iden.type = p_type;
            par_iden.comment = p_comment;
            par_iden.control = p_control;
            // The identification's position is the list count taken before Add; every value
            // created below refers to it.
            int par_iden_id = this.spm_parameters_iden.Count;
            this.spm_parameters_iden.Add(par_iden);

            // The identification is already appended at this point, so returning 0 here leaves it
            // in the table with no values.
            if (this.eNeededElemExemplarIDs == null)
            {
                this.Message("Нет реализации события eNeededElemExemplarIDs", 9);
                return 0;
            }
            List<int> ids = this.eNeededElemExemplarIDs(elem_id);

            // The default result is the position the first new value will take; it is replaced
            // when the loop meets elem_id among the exemplars. Example: with 10 values, exemplars
            // [3, 7, 8] and elem_id 7, values 10, 11 and 12 are created and 11 is returned. With
            // perform_for_other_exemplars false, only value 10 for exemplar 3 is created and 10 is
            // returned. An empty exemplar list returns the current count.
            int result_par_value_id = this.spm_parameters_values.Count;
            for (int i = 0; i < ids.Count; i++)
            {
                // новое значение параметра
                c_Parameter_value newValue = new c_Parameter_value(par_iden_id);
                newValue.id_wwpar = p_wwpar;
                newValue.type = p_type;
                if (newValue.type == 4)
                {
                    newValue.value_t = p_value;
                    if (sameDefault)
                    {
                        newValue.value_t_sav = p_value;
                    }
                }
                else
                {
                    // The constant and the trimmed text are both handed to
                    // ParseManager.ParseFloat. Whatever it returns becomes the numeric value, and
                    // also the default when sameDefault is set.
                    float par_float_val = 1234.567f;
                    par_float_val = ParseManager.ParseFloat(par_float_val, p_value.Trim());
                    newValue.value_f = par_float_val;
                    if (sameDefault)
                    {
                        newValue.value_f_sav = par_float_val;
                    }
                }
                // The position is taken before Add, so it is the index of the value appended next.
                // The subscriber then records it for exemplar ids[i].
                int new_par_value_id = this.spm_parameters_values.Count;
                this.spm_parameters_values.Add(newValue);

                this.eNeededSetParamIDsToElem(ids[i], par_iden_id, new_par_value_id);

                if (elem_id == ids[i])
                {
                    result_par_value_id = new_par_value_id;
                }

                // Without this flag the loop stops after the first exemplar in the list, whichever
                // element that is.
                if (!perform_for_other_exemplars)
                {
                    break;
                }
            }
            return result_par_value_id;
        }
        /// <summary>
        /// Deletes a parameter from all exemplars: every value that shares par_value_id's
        /// identification is removed, then the identification itself. Returns 0 on success and -9
        /// when a required event has no subscriber. When another value links to par_value_id and
        /// force_if_link_occurs is false, it returns the position of the first such value. The
        /// fix-up events are raised around each removal, so whatever the subscriber keeps by
        /// position is told of every shift.
        /// </summary>
        public int DeletePar(int elem_exemplar_id, int par_value_id, bool force_if_link_occurs)
        {
            // смотрим - есть ли ссылки на данный параметр
            bool have_link = false;
            int ref_par_value_id = -1;
            // This finds only links to this exact value, not links to other values of the same
            // identification. The value itself is skipped, so a self link does not block deletion.
            for (int i = 1; i < this.spm_parameters_values.Count; i++)
            {
                if (i != par_value_id && this.spm_parameters_values[i].id_wwpar == par_value_id)
                {
                    have_link = true;
                    ref_par_value_id = i;
                    break;
                }
            }
            // если ссылки есть и стоит запрет на принудительное удаление - то возвращаем ошибку
            if (have_link && !force_if_link_occurs)
            {
                // The returned position is at least 1, which keeps it apart from 0 (success) and
                // -9 (missing subscriber).
                return ref_par_value_id;
            }

            // Every subscriber is checked before anything is removed, so a -9 return leaves both
            // tables untouched.
            if (this.eNeededElemExemplarIDs == null)
            {
                this.Message("Нет подписчиков на событие eNeededElemExemplarIDs", 9);
                return -9;
            }

            if (this.eNeededParValuesIds == null)
            {
                this.Message("Нет подписчиков на событие eNeededParValuesIds", 9);
                return -9;
            }

            if (this.eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete == null)
            {
                this.Message("Нет подписчиков на событие eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete", 9);
                return -9;
            }

            if (this.eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete == null)
            {
                this.Message("Нет подписчиков на событие eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete", 9);
                return -9;
            }

            if (this.eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues == null)
            {
                this.Message("Нет подписчиков на событие eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues", 9);
                return -9;
            }

            // получаем список невидимых элементов с точки зрения управляющей проги
            List<int> elem_ids = this.eNeededElemExemplarIDs(elem_exemplar_id);

            // получили конкретный параметр
            c_Parameter_value elem_par_value = this.spm_parameters_values[par_value_id];
            c_Parameter_identification elem_par_iden = this.spm_parameters_iden[elem_par_value.id_par_iden];
            int par_iden_id = elem_par_value.id_par_iden;

            // находим для него все значения
            List<int> elem_par_values = new List<int>();
            // Positions are collected in ascending order, which the renumbering loop below relies
            // on.
            for (int i = 1; i < this.spm_parameters_values.Count; i++)
            {
                if (this.spm_parameters_values[i].id_par_iden == par_iden_id)
                {
                    elem_par_values.Add(i);
                }
            }

            // удаляем значения
            for (int i = 0; i < elem_par_values.Count; i++)
            {
                // The subscriber is told the position as it is before removal. The value is then
                // removed, which shifts every later value down by one.
                this.eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete(elem_par_values[i]);
                this.DeleteParValue(elem_par_values[i]);
                // Keeps the remaining collected positions valid after the shift: the removed entry
                // becomes 0 and every later one drops by one. Example: collected [5, 9]; after
                // removing 5 the list is [0, 8], so the next pass removes position 8, the former
                // 9.
                for (int j = 0; j < elem_par_values.Count; j++)
                {
                    if (elem_par_values[j] == elem_par_values[i])
                    {
                        elem_par_values[j] = 0;
                    }

                    if (elem_par_values[j] > elem_par_values[i])
                    {
                        elem_par_values[j]--;
                    }
                }
            }

            // удаляем наименование параметра
            this.eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete(par_iden_id);
            // This runs after every value of the identification is gone, so DeleteParIden should
            // find none still pointing at it. The subscriber was told of par_iden_id just before
            // this shift.
            this.DeleteParIden(par_iden_id);
            // Raised once, after both tables have been shifted.
            this.eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues();

            return 0;
        }
        /// <summary>
        /// Removes one value and renumbers links to it: a link to the removed position becomes -1
        /// and a link above it drops by one. Example: removing 5 turns id_wwpar 5 into -1 and 7
        /// into 6, and leaves 3 alone. Identifications and the subscriber are not touched here;
        /// DeletePar deals with those.
        /// </summary>
        public void DeleteParValue(int par_value_id)
        {
            this.spm_parameters_values.RemoveAt(par_value_id);
            for (int i = 0; i < this.spm_parameters_values.Count; i++)
            {
                if (this.spm_parameters_values[i].id_wwpar == par_value_id)
                {
                    this.spm_parameters_values[i].id_wwpar = -1;
                }

                if (this.spm_parameters_values[i].id_wwpar > par_value_id)
                {
                    this.spm_parameters_values[i].id_wwpar--;
                }
            }
        }
        /// <summary>
        /// Removes one identification and moves every value's id_par_iden above it down by one. A
        /// value still pointing at the removed one is reported at level 1 and left as it is, so
        /// callers remove the values first, as DeletePar does.
        /// </summary>
        public void DeleteParIden(int par_iden_id)
        {
            this.spm_parameters_iden.RemoveAt(par_iden_id);
            for (int i = 0; i < this.spm_parameters_values.Count; i++)
            {
                if (this.spm_parameters_values[i].id_par_iden == par_iden_id)
                {
                    this.Message("Что-то не так в алгоритме удаления наименования параметра", 1);
                }

                if (this.spm_parameters_values[i].id_par_iden > par_iden_id)
                {
                    this.spm_parameters_values[i].id_par_iden--;
                }
            }
        }
        #endregion

        #region *** Events ***
        /// <summary>
        /// AddPar asks this for the value position of a parameter with this name on the element. A
        /// positive answer means it exists and is updated in place; 0 or less means a new one is
        /// created.
        /// </summary>
        public delegate int eNeededCheckParNameInElementDelegate(int elem_id, string par_name);
        public event eNeededCheckParNameInElementDelegate eNeededCheckParNameInElement;

        /// <summary>
        /// AddPar uses this for the exemplars that each get a value of the new parameter. DeletePar
        /// requires a subscriber and calls it with elem_exemplar_id.
        /// </summary>
        public delegate List<int> eNeededElemExemplarIDsDelegate(int elem_exemplar_id);
        public event eNeededElemExemplarIDsDelegate eNeededElemExemplarIDs;

        public delegate List<int> eNeededParValuesIdsDelegate(int elem_exemplar_id);
        public event eNeededParValuesIdsDelegate eNeededParValuesIds;

        /// <summary>
        /// Tells the subscriber which identification and value position belong to an element.
        /// AddPar calls it for each created value; loading calls it for each read value, with the
        /// exemplar row as the element id.
        /// </summary>
        public delegate void eNeededSetParamIDsToElemDelegate(int elem_id, int analog_par_id, int value_par_id);
        public event eNeededSetParamIDsToElemDelegate eNeededSetParamIDsToElem;

        /// <summary>
        /// DeletePar raises this and the next fix-up event with positions taken before the matching
        /// removal; the third is raised once at the end.
        /// </summary>
        public delegate void eNeedToFixST_analog_elem_id_TO_par_idens_after_DeleteDelegate(int par_iden_id);
        public event eNeedToFixST_analog_elem_id_TO_par_idens_after_DeleteDelegate eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete;

        public delegate void eNeedToFixST_exemplar_elem_id_TO_par_values_after_DeleteDelegate(int par_value_id);
        public event eNeedToFixST_exemplar_elem_id_TO_par_values_after_DeleteDelegate eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete;

        public delegate void eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValuesDelegate();
        public event eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValuesDelegate eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues;

        /// <summary>
        /// Loading indexes the returned list by STPAR row to get the row of that exemplar's analog
        /// in STPRAN. It therefore needs an entry for every STPAR row index used, and entry 0 is
        /// never read.
        /// </summary>
        public delegate List<int> eNeededNRANListDelegate();
        public event eNeededNRANListDelegate eNeededNRANList;

        public delegate void eWantToSayDelegate(string message);
        public event eWantToSayDelegate eWantToSay;
        /// <summary>
        /// Prefixes the text with its level in brackets, for example "[85] ", and sends it only
        /// when someone listens and the level is not above urgent_level. With urgent_level 84, the
        /// level 85 section logs are dropped while the level 80 and 81 start and end messages pass.
        /// </summary>
        private void Message(string message_text, int message_urgent_level)
        {
            if (this.eWantToSay != null && message_urgent_level <= this.urgent_level)
            {
                this.eWantToSay("[" + message_urgent_level.ToString() + "] " + message_text);
            }
        }
        #endregion

        #region *** parameter io methods ***
        /// <summary>
        /// Hands both tables and par_ids to SParDictionary; what the result exposes is decided by
        /// that type.
        /// </summary>
        public SParDictionary<string, int> GetParDictForElem(List<int> par_ids)
        {
            return new SParDictionary<string, int>(this.spm_parameters_iden, this.spm_parameters_values, par_ids);
        }
        /// <summary>
        /// Reads the parameter sections of an SPB file and appends them to both tables; existing
        /// entries, including the placeholders, are kept. The analog side becomes identifications:
        /// STPRAN with TPPAR, KONPAR, IDEN and KMPR. The exemplar side becomes values: STPAR with
        /// PAR, SAVPAR, WWPAR, ZPAR and svZPAR. At the end, links are converted from file positions
        /// to table positions.
        /// </summary>
        public void loadParFromSPB(string filename)
        {
            this.Message("Начало метода чтения разделов с данными по параметрам", 81);
            //доступ к бинарному файлу SPB
            TSegmBase SPB = null;
            // The file is opened before the first section read and closed once all sections are in
            // memory; everything after the close works on the lists alone.
            VBaz.baz_wklbz(out SPB, 4, filename);
            GC.Collect();
            //считываем раздел STPAR
            int countByte_STPAR = s_utils.getRazdelItemsCount("STPAR", SPB) * 8; // по 8 байт
            List<s_utils.ST> misST_PAR = new List<s_utils.ST>();
            misST_PAR.Add(new s_utils.ST());
            misST_PAR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STPAR", 1, countByte_STPAR, SPB)));
            this.Message("-Считали STPAR (" + countByte_STPAR.ToString() + " байт, " + (countByte_STPAR / 8).ToString() + " элементов)", 85);

            int countByte_STPRAN = s_utils.getRazdelItemsCount("STPRAN", SPB) * 8; // по 8 байт
            List<s_utils.ST> misST_PRAN = new List<s_utils.ST>();
            misST_PRAN.Add(new s_utils.ST());
            misST_PRAN.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STPRAN", 1, countByte_STPRAN, SPB)));
            this.Message("-Считали STPRAN (" + countByte_STPRAN.ToString() + " байт, " + (countByte_STPRAN / 8).ToString() + " элементов)", 85);
            //доступ к области памяти раздела STIDEN
            int countByte_STIDEN = s_utils.getRazdelItemsCount("STIDEN", SPB) * 8; // по 8 байт
            // STIDEN, STKMPR, STZPAR and svSZPR get no leading entry. They serve only as layouts
            // for splitting their string sections, and the string lists are the ones that get the
            // leading entry.
            List<s_utils.ST> misST_IDEN = new List<s_utils.ST>();
            misST_IDEN.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STIDEN", 1, countByte_STIDEN, SPB)));
            this.Message("-Считали STIDEN (" + countByte_STIDEN.ToString() + " байт, " + (countByte_STIDEN / 8).ToString() + " элементов)", 85);
            //доступ к области памяти раздела TPPAR
            int countByte_TPPAR = s_utils.getRazdelItemsCount("TPPAR", SPB) * 4; // по 4 байта
            List<int> TPPAR = new List<int>();
            TPPAR.Add(0);
            TPPAR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("TPPAR", 1, countByte_TPPAR, SPB)));
            this.Message("-Считали TPPAR (" + countByte_TPPAR.ToString() + " байт, " + (countByte_TPPAR / 4).ToString() + " элементов)", 85);
            //доступ к области памяти раздела KONPAR
            int countByte_KONPAR = s_utils.getRazdelItemsCount("KONPAR", SPB) * 1; // по 1 байту
            List<char> KONPAR = new List<char>();
            KONPAR.Add('!');
            KONPAR.AddRange(s_utils.getCharFromBinary(s_utils.getBytesFromSPBRazdel("KONPAR", 1, countByte_KONPAR, SPB)));
            this.Message("-Считали KONPAR (" + countByte_KONPAR.ToString() + " байт, " + (countByte_KONPAR).ToString() + " элементов)", 85);
            //доступ к области памяти раздела STKMPR
            int countByte_STKMPR = s_utils.getRazdelItemsCount("STKMPR", SPB) * 8; // по 8 байт
            List<s_utils.ST> misST_KMPR = new List<s_utils.ST>();
            misST_KMPR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STKMPR", 1, countByte_STKMPR, SPB)));
            this.Message("-Считали STKMPR (" + countByte_STKMPR.ToString() + " байт, " + (countByte_STKMPR / 8).ToString() + " элементов)", 85);
            //доступ к области памяти раздела IDEN
            int countByte_IDEN = s_utils.getRazdelItemsCount("IDEN", SPB); // по 1 байту
            List<string> IDEN = new List<string>();
            IDEN.Add("");
            IDEN.AddRange(s_utils.getStringFromBinaryByST(s_utils.getBytesFromSPBRazdel("IDEN", 1, countByte_IDEN, SPB), misST_IDEN));
            this.Message("-Считали IDEN (" + countByte_IDEN.ToString() + " байт, " + (countByte_IDEN).ToString() + " элементов)", 85);
            // Each layout list is emptied and trimmed once its strings have been built.
            misST_IDEN.Clear();
            misST_IDEN.TrimExcess();
            //доступ к области памяти раздела KMPR
            int countByte_KMPR = s_utils.getRazdelItemsCount("KMPR", SPB);// по 1 байту
            List<string> KMPR = new List<string>();
            KMPR.Add("");
            KMPR.AddRange(s_utils.getStringFromBinaryByST(s_utils.getBytesFromSPBRazdel("KMPR", 1, countByte_KMPR, SPB), misST_KMPR));
            this.Message("-Считали KMPR (" + countByte_KMPR.ToString() + " байт, " + (countByte_KMPR).ToString() + " элементов)", 85);
            misST_KMPR.Clear();
            misST_KMPR.TrimExcess();
            //доступ к области памяти раздела PAR
            int countByte_PAR = s_utils.getRazdelItemsCount("PAR", SPB) * 4; // по 4 байта
            List<float> PAR = new List<float>();
            PAR.Add(0);
            PAR.AddRange(s_utils.getFloatFromBinary(s_utils.getBytesFromSPBRazdel("PAR", 1, countByte_PAR, SPB)));
            this.Message("-Считали PAR (" + countByte_PAR.ToString() + " байт, " + (countByte_PAR / 4).ToString() + " элементов)", 85);
            //доступ к области памяти раздела SAVPAR
            int countByte_SAVPAR = s_utils.getRazdelItemsCount("SAVPAR", SPB) * 4; // по 4 байта
            List<float> SAVPAR = new List<float>();
            SAVPAR.Add(0);
            SAVPAR.AddRange(s_utils.getFloatFromBinary(s_utils.getBytesFromSPBRazdel("SAVPAR", 1, countByte_SAVPAR, SPB)));
            this.Message("-Считали SAVPAR (" + countByte_SAVPAR.ToString() + " байт, " + (countByte_SAVPAR / 4).ToString() + " элементов)", 85);
            //доступ к области памяти раздела tipPAR
            int countByte_tipPAR = s_utils.getRazdelItemsCount("tipPAR", SPB) * 4; // по 4 байта
            List<int> tipPAR = new List<int>();
            tipPAR.Add(33);
            tipPAR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("tipPAR", 1, countByte_tipPAR, SPB)));
            this.Message("-Считали tipPAR (" + countByte_tipPAR.ToString() + " байт, " + (countByte_tipPAR / 4).ToString() + " элементов)", 85);
            //доступ к области памяти раздела WWPAR
            int countByte_WWPAR = s_utils.getRazdelItemsCount("WWPAR", SPB) * 4; // по 4 байта
            List<int> WWPAR = new List<int>();
            WWPAR.Add(0);
            WWPAR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WWPAR", 1, countByte_WWPAR, SPB)));
            this.Message("-Считали WWPAR (" + countByte_WWPAR.ToString() + " байт, " + (countByte_WWPAR / 4).ToString() + " элементов)", 85);

            //доступ к области памяти раздела STZPAR
            int countByte_STZPAR = s_utils.getRazdelItemsCount("STZPAR", SPB) * 8; // по 8 байт
            List<s_utils.ST> misST_ZPAR = new List<s_utils.ST>();
            misST_ZPAR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STZPAR", 1, countByte_STZPAR, SPB)));
            this.Message("-Считали STZPAR (" + countByte_STZPAR.ToString() + " байт, " + (countByte_STZPAR / 8).ToString() + " элементов)", 85);
            //доступ к области памяти раздела svSZPR
            int countByte_svSZPR = s_utils.getRazdelItemsCount("svSZPR", SPB) * 8; // по 8 байт
            List<s_utils.ST> misST_svZPAR = new List<s_utils.ST>();
            misST_svZPAR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("svSZPR", 1, countByte_svSZPR, SPB)));
            this.Message("-Считали svSZPR (" + countByte_svSZPR.ToString() + " байт, " + (countByte_svSZPR / 8).ToString() + " элементов)", 85);
            //доступ к области памяти раздела ZPAR
            int countByte_ZPAR = s_utils.getRazdelItemsCount("ZPAR", SPB); // по 1 байту
            List<string> ZPAR = new List<string>();
            ZPAR.Add("");
            ZPAR.AddRange(s_utils.getStringFromBinaryByST(s_utils.getBytesFromSPBRazdel("ZPAR", 1, countByte_ZPAR, SPB), misST_ZPAR));
            this.Message("-Считали ZPAR (" + countByte_ZPAR.ToString() + " байт, " + (countByte_ZPAR).ToString() + " элементов)", 85);
            misST_ZPAR.Clear();
            misST_ZPAR.TrimExcess();
            //доступ к области памяти раздела svZPAR
            int countByte_svZPAR = s_utils.getRazdelItemsCount("svZPAR", SPB);// по 1 байту
            List<string> svZPAR = new List<string>();
            svZPAR.Add("");
            svZPAR.AddRange(s_utils.getStringFromBinaryByST(s_utils.getBytesFromSPBRazdel("svZPAR", 1, countByte_svZPAR, SPB), misST_svZPAR));
            this.Message("-Считали svZPAR (" + countByte_svZPAR.ToString() + " байт, " + (countByte_svZPAR).ToString() + " элементов)", 85);
            misST_svZPAR.Clear();
            misST_svZPAR.TrimExcess();
            //закрытие раздела бинарного файла
            VBaz.baz_wykbz(SPB);
            GC.Collect();

            // Indexed by exemplar row; gives the row of that exemplar's analog in misST_PRAN.
            List<int> nra_adr_TO_ST_analog_elem_id = new List<int>();
            nra_adr_TO_ST_analog_elem_id.AddRange(this.eNeededNRANList());
                
            //Процесс формирования ST_analog_elem_id_TO_par_idens
            this.Message("--Формируем параметры (" + this.spm_parameters_iden.Count.ToString()+" идентификаторов, " + this.spm_parameters_values.Count.ToString() + " значений)", 85);

            // Maps an analog's start address in the file to the identification position of its
            // first parameter; address 0 maps to 0.
            Dictionary<int, int> hash_nra_adr_TO_par_iden = new Dictionary<int, int>();
            hash_nra_adr_TO_par_iden.Add(0, 0);

            // Appends one identification per analog parameter in file order, so an analog's
            // parameters take consecutive positions. Example: an analog at address 4 with 3
            // parameters, met when the table holds 10 entries, becomes identifications 10, 11 and
            // 12, and the map gets 4 to 10. A later analog with the same start address adds its
            // own identifications but keeps the first map entry. An analog of length 0 adds
            // nothing.
            for (int row = 1; row < misST_PRAN.Count; row++)
            {
                // перебираем все параметры
                int adr = misST_PRAN[row].adr;
                int len = misST_PRAN[row].length;
                int ext_par_count = 0;
                for (int col = 0; col < len; col++, ext_par_count++)
                {
                    // par_i is a 1-based file address. It is valid for TPPAR, KONPAR, IDEN and
                    // KMPR because each of those lists has its dummy at 0.
                    int par_i = adr + col;

                    // получаем описание параметра
                    int par_type = TPPAR[par_i];
                    bool par_control = false;
                    // Only '+' marks a control parameter; saveParToSPB writes either '+' or a
                    // space.
                    if (KONPAR[par_i] == '+')
                    {
                        par_control = true;
                    }
                    else
                    {
                        par_control = false;
                    }

                    // добавляем описание параметра
                    c_Parameter_identification value = new c_Parameter_identification(IDEN[par_i]);
                    value.comment = KMPR[par_i];
                    value.control = par_control;
                    value.type = par_type;
                    this.spm_parameters_iden.Add(value);
                    if (ext_par_count == 0 && !hash_nra_adr_TO_par_iden.ContainsKey(par_i))
                    {
                        hash_nra_adr_TO_par_iden.Add(par_i, this.spm_parameters_iden.Count-1);
                    }
                }
            }

            //Процесс формирования ST_exemplar_elem_id_TO_par_values
            Dictionary<int, int> hash_saved_elem_par_value_id_TO_par_values_id = new Dictionary<int, int>();
            // Creates one value per analog parameter for each exemplar row. Column col gets the
            // analog's first identification plus col, which holds because of the consecutive
            // layout built above. When the analog's address is missing from the map, numbering
            // starts at 1.
            for (int row = 1; row < misST_PAR.Count; row++)
            {
                // проверяем, что количество значений совпадает с количеством параметров аналога
                if (misST_PRAN[nra_adr_TO_ST_analog_elem_id[row]].length != misST_PAR[row].length)
                {
                    // A length mismatch is only reported, at level 3. The loop still runs over the
                    // analog's length and reads that many entries from the exemplar's address.
                    this.Message("!!! Хьюстон, у нас проблемы !!!", 3);
                }

                int first_par_iden_id = 1;
                if (hash_nra_adr_TO_par_iden.ContainsKey(misST_PRAN[nra_adr_TO_ST_analog_elem_id[row]].adr))
                {
                    first_par_iden_id = hash_nra_adr_TO_par_iden[misST_PRAN[nra_adr_TO_ST_analog_elem_id[row]].adr];
                }

                int adr_PAR = misST_PAR[row].adr;
                int len = misST_PRAN[nra_adr_TO_ST_analog_elem_id[row]].length;
                for (int col = 0; col < len; col++)
                {
                    int par_iden_id = first_par_iden_id + col;
                    int spb_par_i = adr_PAR + col;

                    // берем тип параметра из описания аналога
                    int par_type = TPPAR[misST_PRAN[nra_adr_TO_ST_analog_elem_id[row]].adr + col];

                    // заполняю коллекцию
                    c_Parameter_value value = new c_Parameter_value(par_iden_id);
                    // The type comes from the analog's TPPAR entry. Type 4 reads the text pair;
                    // any other type reads the float pair.
                    value.type = par_type;
                    // Still a file position at this point; it is converted after all values exist.
                    value.id_wwpar = WWPAR[spb_par_i];
                    if (par_type == 4)
                    {
                        value.value_t = ZPAR[spb_par_i];
                        value.value_t_sav = svZPAR[spb_par_i];
                    }
                    else
                    {
                        value.value_f = PAR[spb_par_i];
                        value.value_f_sav = SAVPAR[spb_par_i];
                    }
                    int new_par_value_state_id = this.spm_parameters_values.Count;
                    this.spm_parameters_values.Add(value);

                    // Records which table position each file value position went to. A position
                    // seen twice keeps its first mapping and is reported at level 3.
                    if (!hash_saved_elem_par_value_id_TO_par_values_id.ContainsKey(spb_par_i))
                    {
                        hash_saved_elem_par_value_id_TO_par_values_id.Add(spb_par_i, new_par_value_state_id);
                    }
                    else
                    {
                        this.Message("!!! Хьюстон, у нас опять проблемы (что-то с картой хороших WWPAR) !!!", 3);
                    }

                    // The exemplar row is passed as the element id.
                    this.eNeededSetParamIDsToElem(row, par_iden_id, new_par_value_state_id);
                }
            }
            this.Message("--Сформировали параметры (" + this.spm_parameters_iden.Count.ToString() + " идентификаторов, " + this.spm_parameters_values.Count.ToString() + " значений)", 85);

            // Turns each positive link from a file position into a table position, using the map
            // built above. Example: a value whose WWPAR is 17 gets the table position that file
            // value 17 was stored at. Links of 0 or below stay as read. A positive link with no
            // mapping throws KeyNotFoundException.
            for (int i = 1; i < this.spm_parameters_values.Count; i++)
            {
                if (this.spm_parameters_values[i].id_wwpar > 0)
                {
                    this.spm_parameters_values[i].id_wwpar = hash_saved_elem_par_value_id_TO_par_values_id[this.spm_parameters_values[i].id_wwpar];
                }
            }
            this.Message("--Подправили WWPAR", 85);

            GC.Collect();
            this.Message("Конец метода чтения разделов с данными по параметрам", 80);
        }

        /// <summary>
        /// Maps each table position listed in the exemplar lists to the 1-based position
        /// saveParToSPB writes it at. -1 and 0 map to themselves, so empty links pass through
        /// unchanged. The counter advances for every entry, matching the write order. Example: rows
        /// [ [], [5, 9], [7] ] give 5 to 1, 9 to 2 and 7 to 3. A position listed twice keeps its
        /// first number while the counter still moves on.
        /// </summary>
        private Dictionary<int, int> GetSavedParIDs(List<List<int>> ST_exemplar_elem_id_TO_par_values)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            result.Add(-1, -1);
            result.Add(0, 0);
            int saved_idx = 1;
            for (int row = 1; row < ST_exemplar_elem_id_TO_par_values.Count; row++)
            {
                for (int col = 0; col < ST_exemplar_elem_id_TO_par_values[row].Count; col++)
                {
                    int new_par_value_state_id = ST_exemplar_elem_id_TO_par_values[row][col];
                    if (!result.ContainsKey(new_par_value_state_id))
                    {
                        result.Add(new_par_value_state_id, saved_idx);
                    }
                    saved_idx++;
                }
            }
            return result;
        }
        /// <summary>
        /// Writes both tables to the SPB file in the layout loadParFromSPB reads. The caller's
        /// lists set the order: identification positions per analog, and value positions per
        /// exemplar, each skipping row 0. Table entries that are in neither list are not written.
        /// Each section is built in a byte buffer with a running offset, and that offset is passed
        /// as the length to write. The file is closed in finally even when a write throws.
        /// </summary>
        public void saveParToSPB(string filename, List<List<int>> ST_analog_elem_id_TO_par_idens, List<List<int>> ST_exemplar_elem_id_TO_par_values)
        {
            this.Message("Начало метода записи разделов с данными по параметрам", 81);
            TSegmBase SPB = null;
            VBaz.baz_wklbz(out SPB, 4, filename);
            try
            {

            #region[STPRAN,KONPAR,TPPAR,IDEN,...]
            this.Message("Генерация словаря соответствия идентификаторов параметра", 85);
            // This map is needed before WWPAR is written, because each link is stored as the
            // linked value's position in the file rather than in the table.
            Dictionary<int, int> resort = this.GetSavedParIDs(ST_exemplar_elem_id_TO_par_values);

            int countParIden = this.spm_parameters_iden.Count;

            // Buffers are sized from the whole table, placeholder included, and from summed string
            // lengths. The bytes actually filled depend on the caller's lists, and only that
            // filled count is passed to bbb_zapbzb.
            byte[] KONPAR = new byte[countParIden];
            int konparBytes = 0;

            byte[] TPPAR = new byte[countParIden * 4];
            int tpparBytes = 0;

            byte[] STPRAN = new byte[(ST_analog_elem_id_TO_par_idens.Count) * 8];
            int stpranBytes = 0;

            List<string> iden = new List<string>();
            for (int i = 1; i < countParIden; i++)
            {
                iden.Add(this.spm_parameters_iden[i].name);
            }
            byte[] IDEN = new byte[s_utils.countLettersInListOfString(iden)];
            int idenBytes = 0;
            iden.Clear();
            iden.TrimExcess();

            byte[] STIDEN = new byte[(countParIden) * 8];
            int stidenBytes = 0;

            List<string> kmpr = new List<string>();
            for (int i = 1; i < countParIden; i++)
            {
                kmpr.Add(this.spm_parameters_iden[i].comment);
            }
            byte[] KMPR = new byte[s_utils.countLettersInListOfString(kmpr)];
            int kmprBytes = 0;
            kmpr.Clear();
            kmpr.TrimExcess();

            byte[] STKMPR = new byte[(countParIden) * 8];
            int stkmprBytes = 0;

            int adrIDEN = 1;
            int adrKMPR = 1;
            int nradr = 1;
            // Each analog gets an 8-byte STPRAN record: its count, then its 1-based start address.
            // nradr advances by the count. Example: analogs with 3 and 2 parameters get (3, 1) and
            // (2, 4).
            for (int i = 1; i < ST_analog_elem_id_TO_par_idens.Count; i++)
            {
                //Сохранение СIO херни 
                byte[] bufCount = BitConverter.GetBytes(ST_analog_elem_id_TO_par_idens[i].Count);
                byte[] bufAdr = BitConverter.GetBytes(nradr);
                nradr += ST_analog_elem_id_TO_par_idens[i].Count;
                // The result of copyByteArrayToByteArray becomes the next write offset, so these
                // offsets double as the byte counts written later.
                stpranBytes = s_utils.copyByteArrayToByteArray(bufCount, STPRAN, 4, stpranBytes);
                stpranBytes = s_utils.copyByteArrayToByteArray(bufAdr, STPRAN, 4, stpranBytes);

                for (int row = 0; row < ST_analog_elem_id_TO_par_idens[i].Count; row++)
                {
                    // получаем реальный индекс параметра
                    int par_i = ST_analog_elem_id_TO_par_idens[i][row];

                    // проставляем признак контрольного параметра
                    string konpar_flag = " ";
                    if (this.spm_parameters_iden[par_i].control)
                    {
                        konpar_flag = "+";
                    }

                    // Code page 1251 turns the flag and the strings into bytes.
                    konparBytes = s_utils.copyByteArrayToByteArray(Encoding.GetEncoding(1251).GetBytes(konpar_flag), KONPAR, 1, konparBytes);
                    tpparBytes = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(this.spm_parameters_iden[par_i].type), TPPAR, 4, tpparBytes);

                    byte[] bufIDEN = Encoding.GetEncoding(1251).GetBytes(this.spm_parameters_iden[par_i].name);
                    // Each STIDEN record holds the name's character count and its 1-based address
                    // in IDEN, and the address advances by that count. STKMPR does the same for
                    // comments in KMPR.
                    byte[] bufSTIDEN = BitConverter.GetBytes(this.spm_parameters_iden[par_i].name.Length);
                    byte[] bufSTIDENADR = BitConverter.GetBytes(adrIDEN);
                    adrIDEN += this.spm_parameters_iden[par_i].name.Length;

                    //записываем раздел IDEN
                    idenBytes = s_utils.copyByteArrayToByteArray(bufIDEN, IDEN, bufIDEN.Length, idenBytes);

                    //записываем раздел STIDEN
                    stidenBytes = s_utils.copyByteArrayToByteArray(bufSTIDEN, STIDEN, 4, stidenBytes);
                    stidenBytes = s_utils.copyByteArrayToByteArray(bufSTIDENADR, STIDEN, 4, stidenBytes);

                    byte[] bufKMPR = Encoding.GetEncoding(1251).GetBytes(this.spm_parameters_iden[par_i].comment);
                    byte[] bufSTKMPR = BitConverter.GetBytes(this.spm_parameters_iden[par_i].comment.Length);
                    byte[] bufSTKMPRADR = BitConverter.GetBytes(adrKMPR);
                    adrKMPR += this.spm_parameters_iden[par_i].comment.Length;

                    //записываем раздел KMPR
                    kmprBytes = s_utils.copyByteArrayToByteArray(bufKMPR, KMPR, bufKMPR.Length, kmprBytes);

                    //записываем раздел STKMPR
                    stkmprBytes = s_utils.copyByteArrayToByteArray(bufSTKMPR, STKMPR, 4, stkmprBytes);
                    stkmprBytes = s_utils.copyByteArrayToByteArray(bufSTKMPRADR, STKMPR, 4, stkmprBytes);
                }
            }

            // Replacing each buffer with an empty array right after writing it drops the reference
            // to the full buffer before the next section is handled.
            VBaz.bbb_zapbzb(SPB, "STPRAN", 1, stpranBytes, STPRAN);
            STPRAN = new byte[0];
            this.Message("-Записали STPRAN (" + stpranBytes.ToString() + " байт, " + (stpranBytes / 8).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "KONPAR", 1, konparBytes, KONPAR);
            KONPAR = new byte[0];
            this.Message("-Записали KONPAR (" + konparBytes.ToString() + " байт, " + (konparBytes / 1).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "TPPAR", 1, tpparBytes, TPPAR);
            TPPAR = new byte[0];
            this.Message("-Записали TPPAR (" + tpparBytes.ToString() + " байт, " + (tpparBytes / 4).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "IDEN", 1, idenBytes, IDEN);
            IDEN = new byte[0];
            this.Message("-Записали IDEN (" + idenBytes.ToString() + " байт, " + (idenBytes / 1).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "STIDEN", 1, stidenBytes, STIDEN);
            STIDEN = new byte[0];
            this.Message("-Записали STIDEN (" + stidenBytes.ToString() + " байт, " + (stidenBytes / 8).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "KMPR", 1, kmprBytes, KMPR);
            KMPR = new byte[0];
            this.Message("-Записали KMPR (" + kmprBytes.ToString() + " байт, " + (kmprBytes / 1).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "STKMPR", 1, stkmprBytes, STKMPR);
            STKMPR = new byte[0];
            this.Message("-Записали STKMPR (" + stkmprBytes.ToString() + " байт, " + (stkmprBytes / 8).ToString() + " элементов)", 85);

            GC.Collect();
            #endregion

            #region[STPAR,PAR,SAVPAR,tipPAR,WWPAR,...]
            //Раздел PAR TV=4 Значения долговременных параметров
            //Раздел SAVPAR TV=4 Значения долговременных параметров в базе на одном из временных интервалов

            int countParValues = this.spm_parameters_values.Count;

            // Every value has both its numeric and its text fields written, whatever its type; the
            // reader picks one pair by type.
            byte[] PAR = new byte[countParValues * 4];
            int parBytes = 0;

            byte[] SAVPAR = new byte[countParValues * 4];
            int savparBytes = 0;

            byte[] tipPAR = new byte[countParValues * 4];
            int tippBytes = 0;

            byte[] WWPAR = new byte[countParValues * 4];
            int wwparBytes = 0;

            byte[] STPAR = new byte[ST_exemplar_elem_id_TO_par_values.Count * 8];
            int stparBytes = 0;

            List<string> sZPAR = new List<string>();
            for (int i = 1; i < countParValues; i++)
            {
                sZPAR.Add(this.spm_parameters_values[i].value_t);
            }
            byte[] ZPAR = new byte[s_utils.countLettersInListOfString(sZPAR)];
            int zparBytes = 0;
            sZPAR.Clear();
            sZPAR.TrimExcess();

            byte[] STZPAR = new byte[countParValues * 8];
            int stzparBytes = 0;

            List<string> svZPR = new List<string>();
            for (int i = 1; i < countParValues; i++)
            {
                svZPR.Add(this.spm_parameters_values[i].value_t_sav);
            }
            byte[] svZPAR = new byte[s_utils.countLettersInListOfString(svZPR)];
            int svzparBytes = 0;
            svZPR.Clear();
            svZPR.TrimExcess();

            byte[] svSZPR = new byte[countParValues * 8];
            int svstzparBytes = 0;

            int adrZPAR = 1;
            int adrsvZPR = 1;
            int nradrZPAR = 1;
            //Процесс формирования  и сохранения 
            for (int i = 1; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
            {
                //Сохранение СIO херни 
                byte[] bufCount = BitConverter.GetBytes(ST_exemplar_elem_id_TO_par_values[i].Count);
                // STPAR mirrors STPRAN: a count, then a 1-based start address per exemplar row,
                // with the address advancing by the count. This matches the numbering
                // GetSavedParIDs produces.
                byte[] bufAdr = BitConverter.GetBytes(nradrZPAR);
                nradrZPAR += ST_exemplar_elem_id_TO_par_values[i].Count;
                stparBytes = s_utils.copyByteArrayToByteArray(bufCount, STPAR, 4, stparBytes);
                stparBytes = s_utils.copyByteArrayToByteArray(bufAdr, STPAR, 4, stparBytes);

                for (int j = 0; j < ST_exemplar_elem_id_TO_par_values[i].Count; j++)
                {
                    int new_par_value_state_id =
                        ST_exemplar_elem_id_TO_par_values[i][j];

                    parBytes = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(this.spm_parameters_values[new_par_value_state_id].value_f), PAR, 4, parBytes);
                    savparBytes = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(this.spm_parameters_values[new_par_value_state_id].value_f_sav), SAVPAR, 4, savparBytes);
                    tippBytes = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(this.spm_parameters_values[new_par_value_state_id].type), tipPAR, 4, tippBytes);
                    // The link goes through resort, so 0 and -1 are kept as they are. Any other
                    // link has to name a value listed in the exemplar lists, or the lookup throws
                    // KeyNotFoundException.
                    wwparBytes = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(resort[this.spm_parameters_values[new_par_value_state_id].id_wwpar]), WWPAR, 4, wwparBytes);

                    byte[] bufZPAR = Encoding.GetEncoding(1251).GetBytes(this.spm_parameters_values[new_par_value_state_id].value_t);
                    // The same length-and-address scheme as STIDEN, used here for ZPAR with STZPAR
                    // and below for svZPAR with svSZPR.
                    byte[] bufSTZPAR = BitConverter.GetBytes(this.spm_parameters_values[new_par_value_state_id].value_t.Length);
                    byte[] bufSTZPARAdr = BitConverter.GetBytes(adrZPAR);
                    adrZPAR += this.spm_parameters_values[new_par_value_state_id].value_t.Length;

                    //сохранение значений ZPAR
                    zparBytes = s_utils.copyByteArrayToByteArray(bufZPAR, ZPAR, bufZPAR.Length, zparBytes);

                    //сохранение значений STZPAR
                    stzparBytes = s_utils.copyByteArrayToByteArray(bufSTZPAR, STZPAR, 4, stzparBytes);
                    stzparBytes = s_utils.copyByteArrayToByteArray(bufSTZPARAdr, STZPAR, 4, stzparBytes);

                    byte[] bufsvZPAR = Encoding.GetEncoding(1251).GetBytes(this.spm_parameters_values[new_par_value_state_id].value_t_sav);
                    byte[] sbufsvZPAR = BitConverter.GetBytes(this.spm_parameters_values[new_par_value_state_id].value_t_sav.Length);
                    byte[] sbufsvSZPAR = BitConverter.GetBytes(adrsvZPR);
                    adrsvZPR += this.spm_parameters_values[new_par_value_state_id].value_t_sav.Length;

                    //сохранение значений svZPAR
                    svzparBytes = s_utils.copyByteArrayToByteArray(bufsvZPAR, svZPAR, bufsvZPAR.Length, svzparBytes);

                    //сохранение значений svSZPR
                    svstzparBytes = s_utils.copyByteArrayToByteArray(sbufsvZPAR, svSZPR, 4, svstzparBytes);
                    svstzparBytes = s_utils.copyByteArrayToByteArray(sbufsvSZPAR, svSZPR, 4, svstzparBytes);
                }
            }

            VBaz.bbb_zapbzb(SPB, "STPAR", 1, stparBytes, STPAR);
            STPAR = new byte[0];
            this.Message("-Записали STPAR (" + stparBytes.ToString() + " байт, " + (stparBytes / 8).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "tipPAR", 1, tippBytes, tipPAR);
            tipPAR = new byte[0];
            this.Message("-Записали tipPAR (" + tippBytes.ToString() + " байт, " + (tippBytes / 4).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "WWPAR", 1, wwparBytes, WWPAR);
            WWPAR = new byte[0];
            this.Message("-Записали WWPAR (" + wwparBytes.ToString() + " байт, " + (wwparBytes / 4).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "PAR", 1, parBytes, PAR);
            PAR = new byte[0];
            this.Message("-Записали PAR (" + parBytes.ToString() + " байт, " + (parBytes / 4).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "SAVPAR", 1, savparBytes, SAVPAR);
            SAVPAR = new byte[0];
            this.Message("-Записали SAVPAR (" + savparBytes.ToString() + " байт, " + (savparBytes / 4).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "ZPAR", 1, zparBytes, ZPAR);
            ZPAR = new byte[0];
            this.Message("-Записали ZPAR (" + zparBytes.ToString() + " байт, " + (zparBytes / 1).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "STZPAR", 1, stzparBytes, STZPAR);
            STZPAR = new byte[0];
            this.Message("-Записали STZPAR (" + stzparBytes.ToString() + " байт, " + (stzparBytes / 8).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "svZPAR", 1, svzparBytes, svZPAR);
            svZPAR = new byte[0];
            this.Message("-Записали svZPAR (" + svzparBytes.ToString() + " байт, " + (svzparBytes / 1).ToString() + " элементов)", 85);
            VBaz.bbb_zapbzb(SPB, "svSZPR", 1, svstzparBytes, svSZPR);
            svSZPR = new byte[0];
            this.Message("-Записали svSZPR (" + svstzparBytes.ToString() + " байт, " + (svstzparBytes / 8).ToString() + " элементов)", 85);

            }
            finally
            {
                //закрытие раздела бинарного файла
                VBaz.baz_wykbz(SPB);
            }

            GC.Collect();
            #endregion

            this.Message("Конец метода записи разделов с данными по параметрам", 80);
        }

        /// <summary>
        /// Dumps both tables, placeholders included, as tab-separated text. Each table has a header
        /// line with its total, a column line, and then one line per entry in position order.
        /// </summary>
        public string statGet()
        {
            string result = "";
            result += "---spm_parameters_iden (total=" + this.spm_parameters_iden.Count.ToString() + ")" + Environment.NewLine;
            result += "i\tname\ttype\tcontrol\tcomment" + Environment.NewLine;
            for (int i = 0; i < this.spm_parameters_iden.Count; i++)
            {
                result += i.ToString() + "\t"
                    + this.spm_parameters_iden[i].name + "\t"
                    + this.spm_parameters_iden[i].type.ToString() + "\t"
                    + this.spm_parameters_iden[i].control.ToString() + "\t"
                    + this.spm_parameters_iden[i].comment + "\t"
                    + Environment.NewLine;
            }
            result += Environment.NewLine;

            result += "---spm_parameters_values (total=" + this.spm_parameters_values.Count.ToString() + ")" + Environment.NewLine;
            result += "i\tid_par_iden\tid_wwpar\ttype\tvalue_f\tvalue_f_sav\tvalue_t\tvalue_t_sav" + Environment.NewLine;
            for (int i = 0; i < this.spm_parameters_values.Count; i++)
            {
                result += i.ToString() + "\t"
                    + this.spm_parameters_values[i].id_par_iden.ToString() + "\t"
                    + this.spm_parameters_values[i].id_wwpar.ToString() + "\t"
                    + this.spm_parameters_values[i].type.ToString() + "\t"
                    + this.spm_parameters_values[i].value_f.ToString() + "\t"
                    + this.spm_parameters_values[i].value_f_sav.ToString() + "\t"
                    + this.spm_parameters_values[i].value_t + "\t"
                    + this.spm_parameters_values[i].value_t_sav + "\t"
                    + Environment.NewLine;
            }
            result += Environment.NewLine;

            return result;
        }
        #endregion
    }
}
