/*
 * Keeps a set of connections between elements in parallel lists, each connection with its own list
 * of parameter records, plus a table of 24-integer rows, and moves them to and from sections of an
 * SPB library file. Every list keeps a placeholder at index 0, so connection ids, parameter ids
 * and file addresses all count from 1. AddMS appends a connection and raises an event so the owner
 * can record the new id under an element; GetMS hands out a wrapper whose add and delete events
 * are bound back to this class to append or unlink parameter records. loadMSFromSPB rebuilds
 * everything through AddMS and those wrappers, while saveMSToSPB writes sections in the order
 * given by the caller's element-to-connection table. Diagnostic text goes out through eWantToSay,
 * filtered by urgent_level.
 */
using System;
using System.Collections.Generic;

using s_utils = obdera.spm.utils.bazUtils;

namespace BririNia
{
    /// <summary>
    /// Класс для представления связей между элементами в виде матрицы
    /// (все связи передаваемы как константы или по ссылкам, ссылки не сохраняются)
    /// Включает методы сохранения/чтения для библиотек SPB
    /// </summary>
    [Serializable]
    public class m_MS
    {
        #region Private First Fields
        /// <summary>
        /// список связей 3-го порядка
        /// </summary>
        public List<c_MS> spm_MS { get; set; }

        /// <summary>
        /// Параметры связей 3-го порядка
        /// Nom_pms[0] = nom_ms --Индекс в первой матрице - для родительской связи. 
        /// Nom_pms[1] = type - тип параметра, в текущей версии модели значения: 0- Вес, 1- условие выбора
        /// Nom_pms[2] = nom_wwpms --Индекс во второй матрице - ссылка на внешнюю матрицу значений 
        /// Nom_pms[3] = n_wpms --номер параметра
        /// </summary>
        public List<c_PMS> spm_PMS { get; set; }

        /// <summary>
        /// Таблица связей, определяет порядок следования элементов (отличный от первоначального) 
        /// в случае доп. действий в программе это может быть: крос-сылки, ориентировочные связи,
        /// связи типа начало-конец и т.д.
        /// </summary>
        public List<List<int>> ST_ms_id_TO_pms_ids { get; set; }
        /// <summary>
        /// Ориентировочные связи
        /// </summary>
        public List<int[]> internal_ORIENT { get; set; }
        #endregion

        /// <summary>
        /// уровень сообщения, при котором он будет отправлен на вывод
        /// может применяться для вывода только экстренных сообщений об ошибках, 
        /// которые могут привести к неработоспособности модели 
        /// </summary>
        public int urgent_level { get; set; }

        /// <summary>
        /// Инициализация матрицы
        /// </summary>
        public m_MS()
        {
            // spm_MS and ST_ms_id_TO_pms_ids are indexed by the same connection id, so both start
            // with one placeholder at index 0; GetMS and GetPMS reject id 0, and AddMS relies on
            // the two counts staying equal so the id it returns is valid in both lists.
            spm_MS = new List<c_MS>();
            spm_MS.Add(new c_MS(0, 0));

            // Placeholder parameter record at index 0, so the first parameter appended by
            // ms_eAdding_PMS gets global id 1.
            spm_PMS = new List<c_PMS>();
            spm_PMS.Add(new c_PMS(0, 0, 0F));

            ST_ms_id_TO_pms_ids = new List<List<int>>();
            ST_ms_id_TO_pms_ids.Add(new List<int>());

            // Slot 0 of internal_ORIENT is a placeholder row: saveMSToSPB skips it and sizes its
            // buffer as (Count - 1) * 96, which needs this row to exist, and loadMSFromSPB puts a
            // fresh one back before reading.
            internal_ORIENT = new List<int[]>();
            internal_ORIENT.Add(new int[24]);

            // With 0, Message passes on only messages of level 0 or lower; every message this
            // class sends uses level 5 or above, so none are seen until SetMessageUrgentLevel
            // raises the threshold.
            urgent_level = 0;

        }

        /// <summary>
        /// Погранич. (при этом уровне и более значимые) сообщения отправлять на вывод; остальные видеть нельзя
        /// </summary>
        /// <param name="level"></param>
        public void SetMessageUrgentLevel(int level)
        {
            // The value is an upper bound: Message sends text whose level is less than or equal to
            // it, so 85 lets through the per-section load and save reports as well as the level-5
            // and level-9 messages.
            urgent_level = level;
        }

        /// <summary>
        /// Вывод сообщения
        /// </summary>
        /// <param name="message_text">Текст</param>
        /// <param name="message_urgent_level">Уровень. Применяется для фильтра вывода отдельных сообщений, 
        /// например можно выводить ошибки (с уровнем 5) и не выводить информационные сообщения (уровень 0)
        /// уровень может указывать на важность события и стартовать другие действа или как завершать приложение</param>
        void Message(string message_text, int message_urgent_level)
        {
            // Nothing is sent without a subscriber. Example: with urgent_level 9 the level-5 range
            // message and level-9 missing-handler message pass, but the level 80 to 85 progress
            // reports do not.
            if (this.eWantToSay != null && message_urgent_level <= urgent_level)
            {
                // The level is put in brackets in front of the text, so a level-5 message starts
                // with "[5] ".
                this.eWantToSay("[" + message_urgent_level.ToString() + "] " +  message_text);
            }
        }

        public delegate void eWantToSayDelegate(string message);
        /// <summary>
        /// Raised only from Message, with the formatted line.
        /// </summary>
        public event eWantToSayDelegate eWantToSay;


        /// <summary>
        /// Raised by AddMS with the element id it was given and the id of the connection just
        /// appended, so the owner can file the connection under that element; loadMSFromSPB passes
        /// the STMS record number as the element id.
        /// </summary>
        public delegate void eNeededSetMSIDToElemByExemplarDelegate(int elem_exemplar_id, int ms_id);
        public event eNeededSetMSIDToElemByExemplarDelegate eNeededSetMSIDToElemByExemplar;

        #region Работа со связями
        /// <summary>
        /// Получить связь по идентификатору
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public i_MS GetMS(int id)
        {
            // Id 0 is the placeholder and is rejected together with any id at or past the end;
            // callers then get null.
            i_MS ms = null;
            if (id > 0 && id < spm_MS.Count)
            {
                // A new wrapper is built on every call and subscribed to this object's handlers,
                // so parameters added or deleted through it change spm_PMS and ST_ms_id_TO_pms_ids
                // of this instance.
                ms = new i_MS(id, spm_MS[id]);
                ms.eAdding_PMS += new i_MS.eAdding_PMSDelegate(ms_eAdding_PMS);
                ms.eDeleting_PMS += new i_MS.eDeleting_PMSDelegate(ms_eDeleting_PMS);
            }
            else
            {
                // Level 5, so it reaches eWantToSay only when urgent_level is 5 or more.
                Message("Идентификатор связи между элементами выходит за границы массива", 5);
            }
            return ms;
        }
        /// <summary>
        /// Получить параметры связи
        /// </summary>
        /// <param name="ms_id"></param>
        /// <returns></returns>
        public List<i_PMS> GetPMS(int ms_id)
        {
            // An out-of-range id, including the placeholder 0, gives an empty list rather than
            // null.
            List<i_PMS> pms_list = new List<i_PMS>();
            if (ms_id > 0 && ms_id < ST_ms_id_TO_pms_ids.Count)
            {
                List<int> ids = ST_ms_id_TO_pms_ids[ms_id];
                for (int i = 0; i < ids.Count; i++)
                {
                    // ids[i] is a global index into spm_PMS, as recorded by ms_eAdding_PMS.
                    c_PMS pms = spm_PMS[ids[i]];
                    // The wrapper gets i, the position inside this connection's parameter list,
                    // not the global index; that position is what DeletePMS expects as pms_nom.
                    i_PMS n_pms = new i_PMS(i, pms);
                    pms_list.Add(n_pms);
                }
            }
            return pms_list;
        }

        /// <summary>
        /// Добавить параметры к связям
        /// </summary>
        /// <param name="ms_id">столбец</param>
        /// <param name="type">тип</param>
        /// <param name="wwpms">смещение</param>
        /// <param name="value">значение</param>
        /// <returns></returns>
        int ms_eAdding_PMS(int ms_id, int type, int wwpms, float value)
        {
            // The new global id is the count taken before the append. Example: with the
            // placeholder and four parameters present, Count is 5, the record lands at index 5,
            // and 5 is added to the connection's list and returned.
            int adding_id = spm_PMS.Count;
            spm_PMS.Add(new c_PMS(type, wwpms, value));
            // ms_id is not range-checked; it has to be a valid connection id, as it is when the
            // call comes from a wrapper made by GetMS.
            ST_ms_id_TO_pms_ids[ms_id].Add(adding_id);
            return adding_id;
        }

        /// <summary>
        /// Удалит параметры от связей в позиции pms_nom связи с  ms_id
        /// </summary>
        /// <param name="ms_id">исходная связь</param>
        /// <param name="pms_nom">позиция параметра относительно связи</param>
        /// <returns></returns>

        int ms_eDeleting_PMS(int ms_id, int pms_nom)
        {
            // Only the link in the connection's list is removed; the return value is 1 in every
            // case.
            DeletePMS(ms_id, pms_nom);
            return 1;
        }

        /// <summary>
        /// Добавить связь в матрицу 3-го порядка
        /// </summary>
        /// <param name="exemplar_elem_id">Идентификатор элемента-экземпляра</param>
        /// <param name="id_from">откуда</param>
        /// <param name="id_to">куда</param>
        /// <returns>идентификатор связи в матрице связей</returns>
        public int AddMS(int exemplar_elem_id, int id_from, int id_to)
        {
            // The id is the count before appending; because spm_MS and ST_ms_id_TO_pms_ids grow
            // together here, the same index addresses the connection and its empty parameter list.
            // Example: right after the constructor Count is 1, so the first connection gets id 1.
            int new_ms_id = spm_MS.Count;
            spm_MS.Add(new c_MS(id_from, id_to));
            ST_ms_id_TO_pms_ids.Add(new List<int>());

            // The connection is stored even without a subscriber; only the element-side
            // bookkeeping is skipped and a level-9 message is sent instead.
            if(this.eNeededSetMSIDToElemByExemplar != null)
            {
                this.eNeededSetMSIDToElemByExemplar(exemplar_elem_id, new_ms_id);
            }
            else
            {
                Message("Не назначена реализация события eNeededSetMSIDToElemByExemplar", 9);
            }

            return new_ms_id;
        }


        /// <summary>
        /// Удалит связь из матрицы 3-го порядка
        /// </summary>
        /// <param name="ms_id">идентификатор связи в матрице связей</param>
        public void DeleteMS(int ms_id)
        {
            // RemoveAt shifts every later entry down by one in both lists, so they stay aligned,
            // but each id above ms_id now addresses the connection that followed it; parameter
            // records in spm_PMS stay where they are.
            spm_MS.RemoveAt(ms_id);
            ST_ms_id_TO_pms_ids.RemoveAt(ms_id);
        }

        /// <summary>
        /// Удалить параметр связи
        /// </summary>
        /// <param name="ms_id">идентификатор связи</param>
        /// <param name="pms_nom">позиция параметра от связи</param>
        public void DeletePMS(int ms_id, int pms_nom)
        {
            // pms_nom is a position in the connection's list, as handed out by GetPMS; removing it
            // moves later positions down by one and leaves the record in spm_PMS, where
            // saveMSToSPB no longer reaches it.
            ST_ms_id_TO_pms_ids[ms_id].RemoveAt(pms_nom);
        }

        #endregion


        #region работа с разделами из библиотек (SPB)
        /// <summary>
        /// Загружает полно данные о связях между элементами (с указанием тип, источника, значения и т.д.)
        /// Использует структуру разделов
        /// STMS - количество элементов матрицы 3-го порядка, индекс на элемент в матрице
        /// MS - связи (2 int, первый - столбец, второй - строка)
        /// STPMS - количество элементов матрицы 4-го порядка, индекс на параметр от связи
        /// TIPPMS - типы связи
        /// WWPMS - указатель на значение
        /// PARMS - значения параметров
        /// </summary>
        /// <param name="filename"></param>
        public void loadMSFromSPB(string filename)
        {
            // The load and save reports use levels 80, 81 and 85, so urgent_level must be at least
            // that high for them to be seen.
            Message("Начало метода чтения разделов с данными по связям 3-го порядка", 81);
            vsegmCS.TSegmBase tsg = null;
            // The handle opened here is closed in the finally block, so it is released even when
            // reading a section throws.
            vsegmCS.VBaz.baz_wklbz(out tsg, 4, filename);
            GC.Collect();
            try
            {

            // Each STMS item is 8 bytes, a length and an address, matching the pair saveMSToSPB
            // writes for each element.
            int stms_length_bytes = s_utils.getRazdelItemsCount("STMS", tsg) * 8;
            List<s_utils.ST> list_stms = new List<s_utils.ST>();
            // The blank entry makes list_stms[i] the record for element i, counting from 1 as the
            // save does.
            list_stms.Add(new s_utils.ST());
            list_stms.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STMS", 1, stms_length_bytes, tsg)));
            Message("-Считали STMS (" + stms_length_bytes.ToString() + " байт, " + (stms_length_bytes / 8).ToString() + " элементов)", 85);

            int ms_length_bytes = s_utils.getRazdelItemsCount("MS", tsg) * 8;
            List<s_utils.MS> list_ms = new List<s_utils.MS>();
            // The blank entry makes list positions equal the 1-based addresses stored in STMS, so
            // an address indexes list_ms directly.
            list_ms.Add(new s_utils.MS());
            list_ms.AddRange(s_utils.getMSFromBinary(s_utils.getBytesFromSPBRazdel("MS", 1, ms_length_bytes, tsg)));
            Message("-Считали MS (" + ms_length_bytes.ToString() + " байт, " + (ms_length_bytes / 8).ToString() + " элементов)", 85);

            int stpms_length_bytes = s_utils.getRazdelItemsCount("STPMS", tsg) * 8;
            List<s_utils.ST> list_stpms = new List<s_utils.ST>();
            list_stpms.Add(new s_utils.ST());
            list_stpms.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STPMS", 1, stpms_length_bytes, tsg)));
            Message("-Считали STPMS (" + stpms_length_bytes.ToString() + " байт, " + (stpms_length_bytes / 8).ToString() + " элементов)", 85);

            // TIPPMS, WWPMS and PARMS are parallel sections with 4 bytes and one item per
            // parameter, each padded with a zero at index 0 so the 1-based STPMS addresses index
            // them directly.
            int tippms_length_bytes = s_utils.getRazdelItemsCount("TIPPMS", tsg) * 4;
            List<int> list_tippms = new List<int>();
            list_tippms.Add(0);
            list_tippms.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("TIPPMS", 1, tippms_length_bytes, tsg)));
            Message("-Считали TIPPMS (" + tippms_length_bytes.ToString() + " байт, " + (tippms_length_bytes / 4).ToString() + " элементов)", 85);

            int wwpms_length_bytes = s_utils.getRazdelItemsCount("WWPMS", tsg) * 4;
            List<int> list_wwpms = new List<int>();
            list_wwpms.Add(0);
            list_wwpms.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WWPMS", 1, wwpms_length_bytes, tsg)));
            Message("-Считали WWPMS (" + wwpms_length_bytes.ToString() + " байт, " + (wwpms_length_bytes / 4).ToString() + " элементов)", 85);

            int parms_length_bytes = s_utils.getRazdelItemsCount("PARMS", tsg) * 4;
            List<float> list_parms = new List<float>();
            list_parms.Add(0F);
            list_parms.AddRange(s_utils.getFloatFromBinary(s_utils.getBytesFromSPBRazdel("PARMS", 1, parms_length_bytes, tsg)));
            Message("-Считали PARMS (" + parms_length_bytes.ToString() + " байт, " + (parms_length_bytes / 4).ToString() + " элементов)", 85);

            // ORIENT is counted in records, not bytes; each record is 96 bytes holding 24
            // four-byte integers.
            int length_ORIENT = s_utils.getRazdelItemsCount("ORIENT", tsg);
            const int recordLength_ORIENT = 96;
            // Stays 0, so field k of record i is read at byte i * 96 + k * 4; for example record
            // 2, field 3 starts at byte 204.
            int nomber_cell_ORIENT = 0;

          
            // Rows held before are replaced, and a placeholder row goes back at index 0 so loaded
            // rows start at index 1 as in the constructor.
            internal_ORIENT = new List<int[]>();
            internal_ORIENT.Add(new int[24]);
            byte[] b_ORIENT = s_utils.getBytesFromSPBRazdel("ORIENT", 1, length_ORIENT * recordLength_ORIENT, tsg);
            for (int i = 0; i < length_ORIENT; i++)
            {
                int[] row = new int[24];
                row[0] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4);
                row[1] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 4);
                row[2] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 8);
                row[3] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 12);
                row[4] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 16);
                row[5] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 20);
                row[6] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 24);
                row[7] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 28);
                row[8] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 32);
                row[9] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 36);
                row[10] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 40);
                row[11] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 44);
                row[12] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 48);
                row[13] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 52);
                row[14] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 56);
                row[15] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 60);
                row[16] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 64);
                row[17] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 68);
                row[18] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 72);
                row[19] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 76);
                row[20] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 80);
                row[21] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 84);
                row[22] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 88);
                row[23] = BitConverter.ToInt32(b_ORIENT, i * recordLength_ORIENT + nomber_cell_ORIENT * 4 + 92);
                internal_ORIENT.Add(row);
            }
            // Drops the reference to the raw bytes once every row has been decoded.
            b_ORIENT = null;
            internal_ORIENT.TrimExcess();
            Message("-Считали ORIENT (" + (length_ORIENT * recordLength_ORIENT).ToString() + " байт, " + length_ORIENT.ToString() + " элементов)", 85);

            GC.Collect();

            // Тут связи
            for (int i = 1; i < list_stms.Count; i++)
            {
                int ms_adr = list_stms[i].adr;
                int ms_length = list_stms[i].length;
                for (int j = 0; j < ms_length; j++)
                {
                    int icur = ms_adr + j;
                    // Addresses beyond the end of the MS section are skipped without a message.
                    if(icur < list_ms.Count)
                    {
                        AddMS(i, list_ms[icur].from, list_ms[icur].to);
                    }
                }
            }
            // The temporary section lists are emptied once the connections exist in spm_MS.
            list_stms.Clear();
            list_stms.TrimExcess();
            list_ms.Clear();
            list_stms.TrimExcess();

            // STPMS record i is matched to connection id i. This holds when spm_MS held only its
            // placeholder before loading, since the loop above assigned ids 1, 2 and onward in MS
            // order, and saveMSToSPB writes STPMS records in that same order.
            for (int i = 1; i < list_stpms.Count; i++)
            {
                int pms_adr = list_stpms[i].adr;
                int pms_count = list_stpms[i].length;
                for (int j = 0; j < pms_count; j++)
                {
                    // The record's parameters are items adr to adr + count - 1 of the three
                    // parallel lists, which are not range-checked here.
                    int icur = pms_adr + j;
                    // A new wrapper is fetched for every parameter; its adding event is bound to
                    // ms_eAdding_PMS, which appends the record and links it to connection i. When
                    // i is out of range GetMS returns null and the parameter is dropped.
                    i_MS n_ms_t = GetMS(i);
                    if(n_ms_t != null)
                        n_ms_t.addPMS(list_tippms[icur], list_wwpms[icur], list_parms[icur]);
                }
            }
            // Both counts include the placeholder at index 0.
            Message("--Сформировали связи 3-го порядка (" + spm_MS.Count.ToString() + " связей, " + spm_PMS.Count.ToString() + " параметров к связям)", 85);
            list_stpms.Clear();
            list_stpms.TrimExcess();
            list_tippms.Clear();
            list_tippms.TrimExcess();
            list_wwpms.Clear();
            list_wwpms.TrimExcess();
            list_parms.Clear();
            list_parms.TrimExcess();
            }
            finally
            {
                // Closes the handle opened at the start, whether or not the reads succeeded.
                vsegmCS.VBaz.baz_wykbz(tsg);
            }
            // Reached only when no exception left the try block.
            Message("Конец метода чтения разделов с данными по связям 3-го порядка", 80);
        }

        /// <summary>
        /// Сохраняет полную матрицу связей (расположенных в порядке первичных элементов/экземпляров не нужных для сохранения)
        /// Структура разделов:
        /// STMS
        /// MS
        /// STPMS
        /// TIPPMS
        /// WWPMS
        /// PARMS
        /// ORIENT
        /// </summary>
        /// <param name="filename"></param>
        public void saveMSToSPB(string filename, List<List<int>> ST_elem_id_TO_ms_ids)
        {
            Message("Начало метода записи разделов с данными по связям 3-го порядка", 81);
            vsegmCS.TSegmBase tsg = null;
            // ST_elem_id_TO_ms_ids lists, for each element from index 1, the ids of its
            // connections; only connections listed there are written, in that order rather than in
            // spm_MS order, so after a reload connection ids follow this order.
            vsegmCS.VBaz.baz_wklbz(out tsg, 4, filename);

            // STMS
            byte[] b_STMS = new byte[ST_elem_id_TO_ms_ids.Count * 8];
            // STMS gets 8 bytes per element: the connection count, then the 1-based address of its
            // first MS item.
            int nomber_b_STMS = 0;
            // MS
            byte[] b_MS = new byte[spm_MS.Count * 8];
            // MS gets 8 bytes per connection, id_to then id_from; the buffer has one record per
            // spm_MS entry, so the element lists together may name at most that many connections.
            int nomber_b_MS = 0;
            // STPMS
            byte[] b_STPMS = new byte[ST_ms_id_TO_pms_ids.Count * 8];
            // STPMS gets 8 bytes per written connection: its parameter count, then the address of
            // its first parameter item.
            int nomber_b_STPMS = 0;
            // TIPPMS
            byte[] b_TIPPMS = new byte[spm_PMS.Count * 4];
            // The three parameter sections take 4 bytes per parameter each, in the same order, so
            // item k of TIPPMS, WWPMS and PARMS describes one parameter.
            int nomber_b_TIPPMS = 0;
            // WWPMS
            byte[] b_WWPMS = new byte[spm_PMS.Count * 4];
            int nomber_b_WWPMS = 0;
            // PARMS
            byte[] b_PARMS = new byte[spm_PMS.Count * 4];
            int nomber_b_PARMS = 0;


            // расчет положений для последующих записей
            int stms_adr = 1;

            // Both running addresses start at 1, matching the blank entry loadMSFromSPB puts in
            // front of each section's items.
            int stpms_adr = 1;

            // Index 0 of the caller's table is skipped. Example: element 1 with 2 connections and
            // element 2 with 3 give STMS records (2, 1) and (3, 3), and the next address is 6.
            for (int i = 1; i < ST_elem_id_TO_ms_ids.Count; i++)
            {
                byte[] b_lengthST = BitConverter.GetBytes(ST_elem_id_TO_ms_ids[i].Count);
                byte[] b_adr = BitConverter.GetBytes(stms_adr);
                // The address is captured before it is advanced, so each record holds its own
                // start.
                stms_adr += ST_elem_id_TO_ms_ids[i].Count;
                // STMS
                nomber_b_STMS = s_utils.copyByteArrayToByteArray(b_lengthST, b_STMS, 4, nomber_b_STMS);
                nomber_b_STMS = s_utils.copyByteArrayToByteArray(b_adr, b_STMS, 4, nomber_b_STMS);

                for (int j = 0; j < ST_elem_id_TO_ms_ids[i].Count; j++)
                {
                    // The ids come from the caller and are used as indexes into spm_MS and
                    // ST_ms_id_TO_pms_ids without a range check.
                    int ms_id = ST_elem_id_TO_ms_ids[i][j];
                    byte[] b_ms_id_to = BitConverter.GetBytes(this.spm_MS[ms_id].id_to);
                    byte[] b_ms_id_from = BitConverter.GetBytes(this.spm_MS[ms_id].id_from);
                    // MS
                    nomber_b_MS = s_utils.copyByteArrayToByteArray(b_ms_id_to, b_MS, 4, nomber_b_MS);
                    nomber_b_MS = s_utils.copyByteArrayToByteArray(b_ms_id_from, b_MS, 4, nomber_b_MS);


                    // Parameters go out in list order; spm_PMS records that no written connection
                    // lists are left out, so after a reload parameter ids are renumbered from 1 in
                    // this order.
                    int pms_count = ST_ms_id_TO_pms_ids[ms_id].Count;
                    byte[] b_sum_n_ms = BitConverter.GetBytes(pms_count);
                    byte[] b_sum_a_n_ms = BitConverter.GetBytes(stpms_adr);
                    stpms_adr += ST_ms_id_TO_pms_ids[ms_id].Count;
                    // STPMS
                    nomber_b_STPMS = s_utils.copyByteArrayToByteArray(b_sum_n_ms, b_STPMS, 4, nomber_b_STPMS);
                    nomber_b_STPMS = s_utils.copyByteArrayToByteArray(b_sum_a_n_ms, b_STPMS, 4, nomber_b_STPMS);


                    for (int q = 0; q < ST_ms_id_TO_pms_ids[ms_id].Count; q++)
                    {
                        // pms_id is a global index into spm_PMS; only the type, wwpms and value of
                        // that record reach the file.
                        int pms_id = ST_ms_id_TO_pms_ids[ms_id][q];
                        // TIPPMS
                        nomber_b_TIPPMS = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(this.spm_PMS[pms_id].type), b_TIPPMS, 4, nomber_b_TIPPMS);
                        // WWPMS
                        nomber_b_WWPMS = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(this.spm_PMS[pms_id].wwpms), b_WWPMS, 4, nomber_b_WWPMS);
                        // PARMS
                        nomber_b_PARMS = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(this.spm_PMS[pms_id].value), b_PARMS, 4, nomber_b_PARMS);
                    }
                }
            }

            // The counter, not the buffer size, gives the bytes written; the STMS buffer has a
            // slot for index 0 that is never filled, so it is 8 bytes longer than what is written.
            vsegmCS.VBaz.bbb_zapbzb(tsg, "STMS", 1, nomber_b_STMS, b_STMS);
            // Replacing the buffer with an empty array drops the reference to the filled one once
            // it has been written.
            b_STMS = new byte[0];
            Message("-Записали STMS (" + nomber_b_STMS.ToString() + " байт, " + (nomber_b_STMS / 8).ToString() + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(tsg, "MS", 1, nomber_b_MS, b_MS);
            b_MS = new byte[0];
            Message("-Записали MS (" + nomber_b_MS.ToString() + " байт, " + (nomber_b_MS / 8).ToString() + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(tsg, "STPMS", 1, nomber_b_STPMS, b_STPMS);
            b_STPMS = new byte[0];
            Message("-Записали STPMS (" + nomber_b_STPMS.ToString() + " байт, " + (nomber_b_STPMS / 8).ToString() + " элементов)", 85);


            vsegmCS.VBaz.bbb_zapbzb(tsg, "TIPPMS", 1, nomber_b_TIPPMS, b_TIPPMS);
            b_TIPPMS = new byte[0];
            Message("-Записали TIPPMS (" + nomber_b_TIPPMS.ToString() + " байт, " + (nomber_b_TIPPMS / 4).ToString() + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(tsg, "WWPMS", 1, nomber_b_WWPMS, b_WWPMS);
            b_WWPMS = new byte[0];
            Message("-Записали WWPMS (" + nomber_b_WWPMS.ToString() + " байт, " + (nomber_b_WWPMS / 4).ToString() + " элементов)", 85);


            vsegmCS.VBaz.bbb_zapbzb(tsg, "PARMS", 1, nomber_b_PARMS, b_PARMS);
            b_PARMS = new byte[0];
            Message("-Записали PARMS (" + nomber_b_PARMS.ToString() + " байт, " + (nomber_b_PARMS / 4).ToString() + " элементов)", 85);


            int length_ORIENT = internal_ORIENT.Count; 
            int nomber_b_ORIENT = 0;

            // Row 0 is the placeholder and is left out, so the buffer is 96 bytes per remaining
            // row; three rows including the placeholder give 192 bytes.
            byte[] b_ORIENT = new byte[(length_ORIENT - 1) * 96];
            for (int i = 1; i < length_ORIENT; i++)
            {
                // Each field contributes at most 4 bytes; BitConverter.GetBytes on an int gives
                // exactly 4, so every row fills 96 bytes in field order 0 to 23, the layout
                // loadMSFromSPB reads back.
                int int_bytes = 4;
                byte[] b0_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][0]);
                byte[] b1_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][1]);
                byte[] b2_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][2]);
                byte[] b3_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][3]);
                byte[] b4_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][4]);
                byte[] b5_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][5]);
                byte[] b6_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][6]);
                byte[] b7_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][7]);
                byte[] b8_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][8]);
                byte[] b9_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][9]);
                byte[] b10_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][10]);
                byte[] b11_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][11]);
                byte[] b12_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][12]);
                byte[] b13_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][13]);
                byte[] b14_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][14]);
                byte[] b15_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][15]);
                byte[] b16_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][16]);
                byte[] b17_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][17]);
                byte[] b18_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][18]);
                byte[] b19_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][19]);
                byte[] b20_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][20]);
                byte[] b21_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][21]);
                byte[] b22_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][22]);
                byte[] b23_ORIENT = BitConverter.GetBytes(internal_ORIENT[i][23]);
                int nomber_cell_ORIENT_1;
                nomber_cell_ORIENT_1 = 0;
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b0_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b0_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b1_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b1_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b2_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b2_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b3_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b3_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b4_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b4_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b5_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b5_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b6_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b6_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b7_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b7_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b8_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b8_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b9_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b9_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b10_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b10_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b11_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b11_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b12_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b12_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b13_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b13_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b14_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b14_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b15_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b15_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b16_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b16_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b17_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b17_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b18_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b18_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b19_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b19_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b20_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b20_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b21_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b21_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b22_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b22_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
                for (nomber_cell_ORIENT_1 = 0; nomber_cell_ORIENT_1 < b23_ORIENT.Length && nomber_cell_ORIENT_1 < int_bytes; nomber_cell_ORIENT_1++)
                {
                    b_ORIENT[nomber_b_ORIENT] = b23_ORIENT[nomber_cell_ORIENT_1];
                    nomber_b_ORIENT++;
                }
            }
            // Here the whole buffer length is the section length, which equals nomber_b_ORIENT
            // after the loop.
            vsegmCS.VBaz.bbb_zapbzb(tsg, "ORIENT", 1, b_ORIENT.Length, b_ORIENT);
            Message("-Записали ORIENT (" + nomber_b_ORIENT.ToString() + " байт, " + (nomber_b_ORIENT / 96).ToString() + " элементов)", 85);




            // Closes the handle opened at the start of the method.
            vsegmCS.VBaz.baz_wykbz(tsg);
            GC.Collect();
            Message("Конец метода записи разделов с данными по связям 3-го порядка", 80);

        }
        #endregion


    }
}
