/*
 * Keeps an in-memory table of contours, their group names and element-to-group records, and writes
 * them to or reads them from a segmented binary base through vsegmCS.VBaz. Every list starts with
 * a placeholder at index 0, so contour and group ids are 1-based positions that line up with the
 * 1-based numbering of the file sections. Adding or loading contours does not link them to
 * elements here; instead it raises eNeededSetPropertyIDToElem with an element id and a contour id
 * so the owner can store the link. Saving takes the caller's per-element lists of contour ids,
 * which fix the order contours are written in, and loading replays those element links through the
 * same event.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using s_utils = obdera.spm.utils.bazUtils;

namespace BririNia
{
    [Serializable]
    public class m_KonturMng
    {        
        /// <summary>
        /// Raised once per element-contour link, both when a contour is added and for each link
        /// read from STKON on load; the handler is expected to record the contour id on the
        /// element.
        /// </summary>
        public delegate void eNeededSetPropertyIDToElemDelegate(int elem_exemplar_id, int kontur_id);
        public event eNeededSetPropertyIDToElemDelegate eNeededSetPropertyIDToElem;

        /// <summary>
        /// Index 0 holds a placeholder contour built in the constructor, so real contours start at
        /// 1 and a contour's id is its position in this list.
        /// </summary>
        public List<c_Kontur> spm_konturs { get; set; }
        /// <summary>
        /// Group names indexed by group id; index 0 is the empty name, so AddOrGetGrkonID("")
        /// returns 0 while that placeholder is present.
        /// </summary>
        public List<string> kon_grkon { get; set; }
        /// <summary>
        /// Element-to-group records, with a default placeholder at index 0; saving writes entries
        /// from index 1 onward into the GRK section.
        /// </summary>
        public List<ST_GRK> kon_GRK { get; set; }

        /// <summary>
        /// One GRK record: the element it belongs to and the group number, written as two 4-byte
        /// integers in that order.
        /// </summary>
        [Serializable]
        public struct ST_GRK
        {
            public int ElemID { get; set; }
            public int      NGrKon { get; set; }

            public ST_GRK(int ElemID, int NGrKon)
            {
                this.ElemID = ElemID;
                this.NGrKon = NGrKon;
            }
        }
        /// <summary>
        /// Receives log lines prefixed with their level in brackets, and only those that pass the
        /// urgent_level filter in Message.
        /// </summary>
        public delegate void eWantToSayDelegate(string message);
        public event eWantToSayDelegate eWantToSay;


        /// <summary>
        /// Threshold for Message: a message is passed on only when its level is at most this value,
        /// so a higher setting lets more messages through.
        /// </summary>
        public int urgent_level { get; set; }

        /// <summary>
        /// The placeholders added here make index 0 of each list a dummy entry; the save and load
        /// loops start at 1 and depend on that offset.
        /// </summary>
        public m_KonturMng()
        {
            spm_konturs = new List<c_Kontur>();
            spm_konturs.Add(new c_Kontur(0));

            kon_grkon = new List<string>();
            kon_grkon.Add("");

            kon_GRK = new List<ST_GRK>();
            kon_GRK.Add(new ST_GRK());
        }

        public void SetMessageUrgentLevel(int level)
        {
            urgent_level = level;
        }

        /// <summary>
        /// Drops the message when nobody listens or when its level exceeds urgent_level. For
        /// example, with urgent_level 50 the level-85 read reports are dropped, while the level-50
        /// and level-9 warnings go out as "[50] ..." or "[9] ...".
        /// </summary>
        private void Message(string message_text, int message_urgent_level)
        {
            if (eWantToSay != null)
            {
                if(message_urgent_level<=urgent_level)
                    eWantToSay("[" + message_urgent_level.ToString() + "] " + message_text);
            }
        }

        /// <summary>
        /// Wraps each requested contour together with its group name looked up through grkon_id,
        /// keeping the order of konturs_ids; ids are positions in spm_konturs, and an id outside
        /// the list throws from the indexer.
        /// </summary>
        public List<i_Kontur> GetKonturs(List<int> konturs_ids)
        {
            List<i_Kontur> ret = new List<i_Kontur>();

            for (int i = 0; i < konturs_ids.Count; i++)
            {
                i_Kontur tmp_kontur = new i_Kontur(this.spm_konturs[konturs_ids[i]], 
                    this.kon_grkon[this.spm_konturs[konturs_ids[i]].grkon_id]);
                ret.Add(tmp_kontur);
            }

            return ret;
        }


        public List<string> GetGrKonNames()
        {
            return kon_grkon;
        }

        /// <summary>
        /// Keys are 1-based positions in the request, not contour ids. For example, ids [7, 3] give
        /// {1: metka of 7, 2: metka of 3}.
        /// </summary>
        public Dictionary<int, string> GetDictKontLocalIDtoKontMetka(List<int> konturs_id)
        {
            Dictionary<int, string> ret = new Dictionary<int, string>();
            List<i_Kontur> konturs = GetKonturs(konturs_id);
            for (int i = 0; i < konturs.Count; i++)
            {
                ret.Add(i+1, konturs[i].metka);
            }
            return ret;
        }

        /// <summary>
        /// Reverse of the previous map, built the same way; Dictionary.Add throws if two requested
        /// contours share a metka.
        /// </summary>
        public Dictionary<string, int> GetDictKontMetkatoKontLocalID(List<int> konturs_id)
        {
            Dictionary<string, int> ret = new Dictionary<string, int>();
            List<i_Kontur> konturs = GetKonturs(konturs_id);
            for (int i = 0; i < konturs.Count; i++)
            {
                ret.Add(konturs[i].metka, i+1);
            }
            return ret;
        }


        /// <summary>
        /// Returns the position of group_name in kon_grkon, appending it first when absent. For
        /// example, with ["", "A"], "B" is added and gets 1+1=2, and a second call for "B" finds 2.
        /// </summary>
        public int AddOrGetGrkonID(string group_name)
        {
            int ret = -1;
            //Ищем Группу
            if (!kon_grkon.Contains(group_name))
            {
                ret = kon_grkon.Count;
                kon_grkon.Add(group_name);
            }
            else
            {
                ret = kon_grkon.FindIndex(item => item == group_name);
            }
            return ret;
        }


        /// <summary>
        /// Both AddKontur overloads forward to _AddKontur; this one takes its values from an
        /// existing i_Kontur.
        /// </summary>
        public void AddKontur(int ElemID, i_Kontur kontur)
        {
            _AddKontur(ElemID, kontur.metka, kontur.name, kontur.group_name, kontur.value_kontur, kontur.value_savkon, kontur.value_svkntr);
        }

        public void AddKontur(int ElemID, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr)
        {
            _AddKontur(ElemID, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
        }

        /// <summary>
        /// Resolves or creates the group, appends a new contour at the end of spm_konturs, and then
        /// asks the owner through the event to link that contour's id to ElemID.
        /// </summary>
        private void _AddKontur(int ElemID, string metka, string name, string group_name, bool value, bool value_sav, bool value_svk)
        {
            int grkonID = AddOrGetGrkonID(group_name);

            //Добавляем контур
                //Сначала проверяем
                int add_kontur = 1;

                //Не проверяем
                int add_id = 0;
                if (add_kontur != 0)
                {
                    //Добавляем
                    c_Kontur kont = new c_Kontur (grkonID);
                        kont.metka = metka;
                        kont.name = name;
                        kont.value_kontur = value;
                        kont.value_savkon = value_sav;
                        kont.value_svkntr = value_svk;

                    // The new id is the list length before Add, so the first contour added after
                    // the constructor gets id 1.
                    add_id = spm_konturs.Count;
                    spm_konturs.Add(kont);
                }

            //Нужно установить свойство exemplar_KONTUR
            if (eNeededSetPropertyIDToElem != null)
            {
                // Passes the id the contour was stored under; that id stays valid only until
                // DeleteKontur removes an earlier contour.
                eNeededSetPropertyIDToElem(ElemID, add_id);
            }
            else
            {
                // Level 9, so this warning is shown at almost any urgent_level setting.
                Message("Нет реализации события eNeededSetPropertyIDToElem", 9);
            }

        }

        /// <summary>
        /// Removing by position shifts every later contour down by one, so the wwkon next-contour
        /// links are rewritten to match; links to the removed contour become -1.
        /// </summary>
        public void DeleteKontur(int kontur_id)
        {
            spm_konturs.RemoveAt(kontur_id);

            //Промотаем и почистим ссылки на те же контуры
            for (int i = 0; i < spm_konturs.Count; i++)
            {
                // A link to the removed contour is cut first; since -1 is then below any valid id,
                // the next check leaves it alone.
                if (spm_konturs[i].wwkon == kontur_id)
                {
                    spm_konturs[i].wwkon = -1;
                }
                // Links past the removed position move down with their targets. For example,
                // deleting 2 turns wwkon 5 into 4 and leaves wwkon 1 as it is.
                if (spm_konturs[i].wwkon > kontur_id)
                {
                    spm_konturs[i].wwkon -= 1;
                }
            }
        }

        /// <summary>
        /// ST_exemplar_elem_id_TO_properties_ids is indexed by element id, with index 0 skipped;
        /// each entry lists the contour ids attached to that element. Contours are written in that
        /// order, each section is filled in its own buffer, and the buffers are then written in
        /// turn before the base is closed.
        /// </summary>
        public void saveKonturToSPB(string filename,  List<List<int>> ST_exemplar_elem_id_TO_properties_ids)
        {
            vsegmCS.TSegmBase w_segm;
            // Opens the segment base for the given file; the same handle receives every section
            // write below and is released by baz_wykbz at the end.
            vsegmCS.VBaz.baz_wklbz(out w_segm, 4, filename);

            //Контуры представлены раздел - элем пара
            //Сгенерировали данные для STKON

            int konsz = spm_konturs.Count;


            //Первоначальная подготовка данных
            byte[] STKON_bytes = new byte[ST_exemplar_elem_id_TO_properties_ids.Count * 8];
            // Each pointer tracks how many bytes of its buffer are filled, and that count is the
            // length later passed to bbb_zapbzb. STKON gets 8 bytes per element, and since element
            // 0 is skipped, only (Count-1)*8 bytes are used.
            int STKON_bytesPointer = 0;

            // Each per-contour buffer has room for konsz-1 entries, one for each contour other
            // than the placeholder; the loop below adds one entry per id named in the element
            // lists.
            byte[] OPKON_bytes = new byte[(konsz - 1) * (4 + 4 + 4)];
            int OPKON_bytesPointer = 0;

            byte[] KONTUR_bytes = new byte[(konsz - 1) * 4];
            int KONTUR_bytesPointer = 0;
            
            byte[] SAVKON_bytes = new byte[(konsz - 1) * 4];
            int SAVKON_bytesPointer = 0;

            byte[] SVKNTR_bytes = new byte[(konsz - 1) * 4];
            int SVKNTR_bytesPointer = 0;

            byte[] METKON_bytes = new byte[(konsz - 1) * 4];
            int METKON_bytesPointer = 0;

            byte[] WWKON_bytes = new byte[(konsz - 1) * 4];
            int WWKON_bytesPointer = 0;

            byte[] GRKON_bytes  = new byte[(konsz - 1) * 4];
            int GRKON_bytesPointer = 0;

            //Нужно обработать названия контуров и вычислить под них STNMKON
            //Уникальные
            List<string> konturNames = new List<string>();
            // First pass only sizes the name storage: it collects each distinct name once. In code
            // page 1251 every character is one byte, so the character count equals the byte count.
            for (int i = 1; i < spm_konturs.Count; i++)
            {
                if(!konturNames.Contains(spm_konturs[i].name))
                {
                    konturNames.Add(spm_konturs[i].name);
                }
            }

            //И создать STNMKON NAMKON  WNMKON
            int konturNames_cnt = konturNames.Count;

            //Сначала общий размер названий,чтобы создать массив под них
            int konturNames_Size = 0;
            for (int i = 0; i < konturNames.Count; i++)
            {
                konturNames_Size = konturNames_Size + konturNames[i].Length;
            }

            // NAMKON holds each distinct name once, back to back; STNKON holds one 8-byte (length,
            // address) pair per distinct name.
            byte[] NAMKON_bytes = new byte[konturNames_Size];
            int NAMKON_bytesPointer = 0;

            byte[] WNMKON_bytes = new byte[(konsz - 1) * 4];
            int WNMKON_bytesPointer = 0;

            byte[] STNKON_bytes = new byte[konturNames_cnt * 8];
            int STNKON_bytesPointer = 0;


            // Rebuilt from scratch for the write pass, with "" at index 0 so the name numbers
            // stored in WNMKON start at 1.
            konturNames = new List<string>();
            konturNames.Add("");

            //Счетчик адреса в массиве NAMKON
            int NAMKON_adr = 1;
            //Он в файме имеет 1-индекс

            int kontur_adr = 1;

            //Номера контуров в файле (в порядке записи ниже): по ним при чтении идут указатели WWKON
            int[] kontur_nom_in_file = new int[konsz];
            // Numbers contours by the order in which they will be written, so that wwkon can be
            // stored as a file number. For example, lists [], [3, 1], [2] give contour 3 number 1,
            // contour 1 number 2 and contour 2 number 3.
            int kontur_nom = 0;
            for (int i = 1; i < ST_exemplar_elem_id_TO_properties_ids.Count; i++)
                for (int j = 0; j < ST_exemplar_elem_id_TO_properties_ids[i].Count; j++)
                    kontur_nom_in_file[ST_exemplar_elem_id_TO_properties_ids[i][j]] = ++kontur_nom;

            //Создание в файл сегмента STNKON
            for (int i = 1; i < ST_exemplar_elem_id_TO_properties_ids.Count; i++)
            {
                //Кол-во контуров в данном элементе
                byte[] STKON_n = BitConverter.GetBytes(ST_exemplar_elem_id_TO_properties_ids[i].Count);
                //Адрес  контуров для данного элемента((пропущено)в массиве  и+1 с 0-индксированием потом окажется)

                byte[] STKON_adr = BitConverter.GetBytes(kontur_adr);
                // Each element's STKON record is (count, first 1-based file number). For example,
                // element counts 2 and 1 give records (2, 1) and (1, 3).
                kontur_adr = kontur_adr + ST_exemplar_elem_id_TO_properties_ids[i].Count;

                //Запись в массив STKON
                STKON_bytesPointer = s_utils.copyByteArrayToByteArray(STKON_n, STKON_bytes, 4, STKON_bytesPointer);
                STKON_bytesPointer = s_utils.copyByteArrayToByteArray(STKON_adr, STKON_bytes, 4, STKON_bytesPointer);

                //Записать в буфера сегментов адреса ссылки на которые мы только что написали в STKON
                for (int j = 0; j < ST_exemplar_elem_id_TO_properties_ids[i].Count; j++)
                {
                    int kontur_id = ST_exemplar_elem_id_TO_properties_ids[i][j];

                    //Подготовить значения
                    //Выкл значимо
                    byte[] KONTUR;
                    // The boolean flags are stored as 4-byte integers 1 or 0; the loader turns
                    // them back into bools with intToBool.
                    if (spm_konturs[kontur_id].value_kontur)
                        KONTUR = BitConverter.GetBytes(1);
                    else
                        KONTUR = BitConverter.GetBytes(0);

                    KONTUR_bytesPointer = s_utils.copyByteArrayToByteArray(KONTUR, KONTUR_bytes, 4, KONTUR_bytesPointer);

                    //ОПР Подкл к ОПКОН
                    byte[] SAVKON;
                    if (spm_konturs[kontur_id].value_savkon)
                        SAVKON = BitConverter.GetBytes(1);
                    else
                        SAVKON = BitConverter.GetBytes(0);

                    SAVKON_bytesPointer = s_utils.copyByteArrayToByteArray(SAVKON, SAVKON_bytes, 4, SAVKON_bytesPointer);

                    //ОПР Подкл к Ссылке
                    byte[] SVKNTR;
                    if (spm_konturs[kontur_id].value_svkntr)
                        SVKNTR = BitConverter.GetBytes(1);
                    else
                        SVKNTR = BitConverter.GetBytes(0);

                    SVKNTR_bytesPointer = s_utils.copyByteArrayToByteArray(SVKNTR, SVKNTR_bytes, 4, SVKNTR_bytesPointer);

                    //Метка
                    byte[] METKON_val = System.Text.Encoding.GetEncoding(1251).GetBytes(s_utils.fillStringWithSpaces(spm_konturs[kontur_id].metka, 4));
                    // The metka is padded with spaces to 4 characters before encoding, matching
                    // the 4-byte slots the loader splits METKON into.
                    METKON_bytesPointer = s_utils.copyByteArrayToByteArray(METKON_val, METKON_bytes, METKON_val.Length, METKON_bytesPointer);

                    //Поинтер на следующий контур
                    int wwkon = spm_konturs[kontur_id].wwkon;
                    // A positive link is translated from an in-memory id to its file number from
                    // kontur_nom_in_file, while 0 and -1 are written unchanged. For example, wwkon
                    // 3 in the example above is written as 1.
                    WWKON_bytesPointer = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(wwkon > 0 ? kontur_nom_in_file[wwkon] : wwkon), WWKON_bytes, 4, WWKON_bytesPointer);

                    //Гр контур
                    GRKON_bytesPointer = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(spm_konturs[kontur_id].grkon_id), GRKON_bytes, 4, GRKON_bytesPointer);

                    //ОПРКОН
                    OPKON_bytesPointer = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(spm_konturs[kontur_id].opkon_n_par), OPKON_bytes, 4, OPKON_bytesPointer);
                    // Each OPKON entry is three 4-byte values (n_par, then from and to), which is
                    // the 12-byte record the loader reads back as int, float and float.
                    OPKON_bytesPointer = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(spm_konturs[kontur_id].opkon_val_from), OPKON_bytes, 4, OPKON_bytesPointer);
                    OPKON_bytesPointer = s_utils.copyByteArrayToByteArray(BitConverter.GetBytes(spm_konturs[kontur_id].opkon_val_to), OPKON_bytes, 4, OPKON_bytesPointer);

                    //Имя контура
                    byte[] tmp_WNMKON;
                    byte[] tmp_STNKON_Size;
                    byte[] tmp_STNKON_Address;
                    byte[] tmp_NAMKON;
                    // A repeated name only writes its existing number to WNMKON and adds nothing
                    // to NAMKON or STNKON, so each name is stored once.
                    if (konturNames.Contains (spm_konturs[kontur_id].name))
                    {
                        tmp_WNMKON = BitConverter.GetBytes(konturNames.FindIndex(item => item == spm_konturs[kontur_id].name));
                        tmp_NAMKON = new byte[0];
                        tmp_STNKON_Size = new byte[0];
                        tmp_STNKON_Address = new byte[0];
                    }
                    else
                    {
                        // A new name gets the next number, and its STNKON pair records its length
                        // and its 1-based NAMKON address. For example, "AB" then "CDE" get pairs
                        // (2, 1) and (3, 3).
                        tmp_WNMKON = BitConverter.GetBytes(konturNames.Count);
                        konturNames.Add(spm_konturs[kontur_id].name);
                        //В память
                        tmp_NAMKON = System.Text.Encoding.GetEncoding(1251).GetBytes(spm_konturs[kontur_id].name);
                        tmp_STNKON_Size = BitConverter.GetBytes(spm_konturs[kontur_id].name.Length);
                        tmp_STNKON_Address = BitConverter.GetBytes(NAMKON_adr);
                        NAMKON_adr = NAMKON_adr + spm_konturs[kontur_id].name.Length;

                    }
                    //В файл
                    WNMKON_bytesPointer = s_utils.copyByteArrayToByteArray(tmp_WNMKON, WNMKON_bytes, 4, WNMKON_bytesPointer);
                    NAMKON_bytesPointer = s_utils.copyByteArrayToByteArray(tmp_NAMKON, NAMKON_bytes, tmp_NAMKON.Length, NAMKON_bytesPointer);
                    STNKON_bytesPointer = s_utils.copyByteArrayToByteArray(tmp_STNKON_Size, STNKON_bytes, 4, STNKON_bytesPointer);
                    STNKON_bytesPointer = s_utils.copyByteArrayToByteArray(tmp_STNKON_Address, STNKON_bytes, 4, STNKON_bytesPointer);
                }                
            }

            // Each section is written with the filled byte count rather than the buffer size; the
            // buffer is then replaced with an empty array so it can be freed before the next one
            // is written.
            vsegmCS.VBaz.bbb_zapbzb(w_segm, "STKON", 1, STKON_bytesPointer, STKON_bytes);
            STKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "OPKON", 1, OPKON_bytesPointer, OPKON_bytes);
            OPKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "KONTUR", 1, KONTUR_bytesPointer, KONTUR_bytes);
            KONTUR_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "SAVKON", 1, SAVKON_bytesPointer, SAVKON_bytes);
            SAVKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "SVKNTR", 1, SVKNTR_bytesPointer, SVKNTR_bytes);
            SVKNTR_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "METKON", 1, METKON_bytesPointer, METKON_bytes);
            METKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "WWKON", 1, WWKON_bytesPointer, WWKON_bytes);
            WWKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "GRKON", 1, GRKON_bytesPointer, GRKON_bytes);
            GRKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "WNMKON", 1, WNMKON_bytesPointer, WNMKON_bytes);
            WNMKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "NAMKON", 1, NAMKON_bytesPointer, NAMKON_bytes);
            NAMKON_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "STNKON", 1, STNKON_bytesPointer, STNKON_bytes);
            STNKON_bytes = new byte[0];


            //Создание раздела Имен гркоонтуров и Раздела GRKON
            int konturGrkonNames_Size = 0;
            // Sizes GRKNAM from the group names after the placeholder; the placeholder is left out
            // of the file, so the first stored group is number 1, which is what the grkon_id
            // values written to GRKON refer to.
            for (int i = 1; i < kon_grkon.Count; i++)
            {
                konturGrkonNames_Size += kon_grkon[i].Length;
            }

            // GRK stores each kon_GRK entry after the placeholder as ElemID followed by NGrKon.
            byte[] GRK_bytes = new byte[(kon_GRK.Count - 1) * 8];
            int GRK_bytesPointer = 0;

            byte[] GRKSTN_bytes = new byte[(kon_grkon.Count - 1) * 8];
            int GRKSTN_bytesPointer = 0;

            byte[] GRKNAM_bytes = new byte[konturGrkonNames_Size];
            int GRKNAM_bytesPointer = 0;

            //Создаем
            for (int i = 1; i < kon_GRK.Count; i++)
            {
                byte[] GRK_ElemID = BitConverter.GetBytes(kon_GRK[i].ElemID);
                byte[] GRK_NGrKon = BitConverter.GetBytes(kon_GRK[i].NGrKon);
                GRK_bytesPointer = s_utils.copyByteArrayToByteArray(GRK_ElemID, GRK_bytes, 4, GRK_bytesPointer);
                GRK_bytesPointer = s_utils.copyByteArrayToByteArray(GRK_NGrKon, GRK_bytes, 4, GRK_bytesPointer);
            }

            //Запись в раздел GRKSTN
            int GRKSTN_bytes_adr= 1;
            // GRKSTN gets one (length, 1-based address) pair per group, and GRKNAM gets the names
            // joined together. For example, groups "", "AB", "CDE" give (2, 1), (3, 3) and
            // "ABCDE".
            for (int i = 1; i < kon_grkon.Count; i++)
            {
                byte[] GRKSTN_size  = BitConverter.GetBytes(kon_grkon[i].Length);
                byte[] GRKSTN_bytes_adr_str = BitConverter.GetBytes(GRKSTN_bytes_adr);

                // Advances by the character count, which equals the byte count in code page 1251,
                // so the next address follows the name just written.
                GRKSTN_bytes_adr = GRKSTN_bytes_adr + kon_grkon[i].Length;

                GRKSTN_bytesPointer = s_utils.copyByteArrayToByteArray(GRKSTN_size, GRKSTN_bytes, 4, GRKSTN_bytesPointer);
                GRKSTN_bytesPointer = s_utils.copyByteArrayToByteArray(GRKSTN_bytes_adr_str, GRKSTN_bytes, 4, GRKSTN_bytesPointer);
                
                byte[] GRKNAM_val   = System.Text.Encoding.GetEncoding(1251).GetBytes(kon_grkon[i]);
                GRKNAM_bytesPointer = s_utils.copyByteArrayToByteArray(GRKNAM_val, GRKNAM_bytes, GRKNAM_val.Length, GRKNAM_bytesPointer);


            }

            // The group sections are written after the contour sections, into the same open base.
            vsegmCS.VBaz.bbb_zapbzb(w_segm, "GRK", 1, GRK_bytesPointer, GRK_bytes);
            GRK_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "GRKSTN", 1, GRKSTN_bytesPointer, GRKSTN_bytes);
            GRKSTN_bytes = new byte[0];

            vsegmCS.VBaz.bbb_zapbzb(w_segm, "GRKNAM", 1, GRKNAM_bytesPointer, GRKNAM_bytes);
            GRKNAM_bytes = new byte[0];


            // Closes the base opened at the start; sections are written only through this handle.
            vsegmCS.VBaz.baz_wykbz(w_segm);

            GC.Collect();

        }

        /// <summary>
        /// One 12-byte OPKON record as read from the file: an integer followed by two floats.
        /// </summary>
        [Serializable]
        private struct t_OPKON
        {
            public int n_par { get; set; }
            public float from_value { get; set; }
            public float to_value { get; set; }

            public t_OPKON(int n_par, float from_value, float to_value)
            {
                this.n_par      = n_par     ;
                this.from_value = from_value;
                this.to_value   = to_value  ;
            }
        }

        //Совместимость со старым spm.spb
        public void loadKonturFromSPB(string filename)
        {
            // Reads every contour and group section into lists that use 1-based indexing, builds
            // one contour per KONTUR entry, and then replays the element links from STKON.
            // Contours are appended to spm_konturs, so the file numbers match their list positions
            // only when the list held just the placeholder.
            vsegmCS.TSegmBase w_segm;
            // spm.spb
            vsegmCS.VBaz.baz_wklbz(out w_segm, 4, filename);
            // The finally block closes the base even if a section read or a handler throws.
            try
            {

            //Читаем экземпляры контуров.
                int r_STKON_Size = s_utils.getRazdelItemsCount("STKON", w_segm) * 8;
                // The placeholder at index 0 makes STKON[i] the record for element i, in the same
                // way as the other prefixed lists below.
                List<s_utils.ST> STKON = new List<s_utils.ST>();
                STKON.Add(new s_utils.ST());
                STKON.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STKON", 1, r_STKON_Size, w_segm)));
            // Read reports use level 85, so they show only when urgent_level is at least 85.
            Message("-Считали STKON (" + r_STKON_Size.ToString() + " байт, " + (r_STKON_Size/8).ToString() + " элементов)", 85);

            //Простые элем, по нумерация из STKON
                int r_KONTUR_Size = s_utils.getRazdelItemsCount("KONTUR", w_segm) * 4;
                List<int> KONTUR = new List<int>();
                KONTUR.Add(0);
                KONTUR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel ("KONTUR", 1, r_KONTUR_Size, w_segm)));
            Message("-Считали KONTUR (" + r_KONTUR_Size.ToString() + " байт, " + (r_KONTUR_Size / 4).ToString() + " элементов)", 85);

                int r_SAVKON_Size = s_utils.getRazdelItemsCount("SAVKON", w_segm) * 4;
                List<int> SAVKON = new List<int>();
                SAVKON.Add(0);
                SAVKON.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel ("SAVKON", 1, r_SAVKON_Size, w_segm)));
            Message("-Считали SAVKON (" + r_SAVKON_Size.ToString() + " байт, " + (r_SAVKON_Size / 4).ToString() + " элементов)", 85);

                int r_SVKNTR_Size = s_utils.getRazdelItemsCount("SVKNTR", w_segm) * 4;
                List<int> SVKNTR = new List<int>();
                SVKNTR.Add(0);
                SVKNTR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("SVKNTR", 1, r_SVKNTR_Size, w_segm)));
            Message("-Считали SVKNTR (" + r_SVKNTR_Size.ToString() + " байт, " + (r_SVKNTR_Size / 4).ToString() + " элементов)", 85);

                // METKON is split into fixed 4-byte strings, the same width the saver pads each
                // metka to.
                int r_METKON_Elements = s_utils.getRazdelItemsCount ("METKON", w_segm);
                List<string> METKON = new List<string>();
                METKON.Add("");
                METKON.AddRange(s_utils.getStringFromBinaryBySize(s_utils.getBytesFromSPBRazdel("METKON", 1, r_METKON_Elements * 4, w_segm), 4));
            Message("-Считали METKON (" + (r_METKON_Elements * 4).ToString() + " байт, " + (r_METKON_Elements).ToString() + " элементов)", 85);

                int r_WWKON_Size = s_utils.getRazdelItemsCount ("WWKON", w_segm) * 4;
                List<int> WWKON = new List<int>();
                WWKON.Add(0);
                WWKON.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WWKON", 1, r_WWKON_Size, w_segm)));
            Message("-Считали WWKON (" + (r_WWKON_Size).ToString() + " байт, " + (r_WWKON_Size / 4).ToString() + " элементов)", 85);

                int r_WNMKON_Size = s_utils.getRazdelItemsCount ("WNMKON", w_segm) * 4;
                List<int> WNMKON = new List<int>();
                WNMKON.Add(0);
                WNMKON.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WNMKON", 1, r_WNMKON_Size, w_segm)));
            Message("-Считали WNMKON (" + (r_WNMKON_Size).ToString() + " байт, " + (r_WNMKON_Size / 4).ToString() + " элементов)", 85);

                // STNKON and GRKSTN have no placeholder; they are the (length, address)
                // descriptors used to cut NAMKON and GRKNAM into strings.
                int r_STNKON_Size = s_utils.getRazdelItemsCount ("STNKON", w_segm) * 8;
                List<s_utils.ST> STNKON = new List<s_utils.ST>();
                STNKON.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STNKON", 1, r_STNKON_Size, w_segm)));
            Message("-Считали STNKON (" + (r_STNKON_Size).ToString() + " байт, " + (r_STNKON_Size / 8).ToString() + " элементов)", 85);

                // NAMKON is counted in bytes, so its item count is used directly as the read
                // length; the "" prepended to the name list makes WNMKON's 1-based name numbers
                // valid indexes.
                int r_NAMKON_Size = s_utils.getRazdelItemsCount("NAMKON", w_segm);
                List<string> NAMKON = new List<string>();
                NAMKON.Add("");
                NAMKON.AddRange(s_utils.getStringFromBinaryByST(s_utils.getBytesFromSPBRazdel("NAMKON", 1, r_NAMKON_Size, w_segm), STNKON));
            Message("-Считали NAMKON (" + (r_NAMKON_Size).ToString() + " байт, " + (r_NAMKON_Size).ToString() + " элементов)", 85);

                int r_GRKON_Size = s_utils.getRazdelItemsCount("GRKON", w_segm) * 4;
                List<int> GRKON = new List<int>();
                GRKON.Add(0);
                GRKON.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("GRKON", 1, r_GRKON_Size, w_segm)));
            Message("-Считали GRKON (" + (r_GRKON_Size).ToString() + " байт, " + (r_GRKON_Size / 4).ToString() + " элементов)", 85);

                int r_GRK_Size = s_utils.getRazdelItemsCount("GRK", w_segm) * 8;
                List<s_utils.ST> GRK = new List<s_utils.ST>();
                GRK.Add(new s_utils.ST());
                GRK.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("GRK", 1, r_GRK_Size, w_segm)));
            Message("-Считали GRK (" + (r_GRK_Size).ToString() + " байт, " + (r_GRK_Size / 8).ToString() + " элементов)", 85);

                int r_GRKSTN_Size = s_utils.getRazdelItemsCount ("GRKSTN", w_segm) * 8;
                List<s_utils.ST> GRKSTN = new List<s_utils.ST>();
                GRKSTN.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel ("GRKSTN", 1, r_GRKSTN_Size, w_segm)));
            Message("-Считали GRKSTN (" + (r_GRKSTN_Size).ToString() + " байт, " + (r_GRKSTN_Size / 8).ToString() + " элементов)", 85);

                int r_GRKNAM_Size = s_utils.getRazdelItemsCount ("GRKNAM", w_segm);
                List<string> GRKNAM = new List<string>();
                GRKNAM.Add("");
                GRKNAM.AddRange(s_utils.getStringFromBinaryByST(s_utils.getBytesFromSPBRazdel("GRKNAM", 1, r_GRKNAM_Size, w_segm), GRKSTN));
            Message("-Считали GRKNAM (" + (r_GRKNAM_Size).ToString() + " байт, " + (r_GRKNAM_Size).ToString() + " элементов)", 85);

                List<t_OPKON> OPKON = new List<t_OPKON>();
                OPKON.Add(new t_OPKON());

                    int r_OPKON_Elements = s_utils.getRazdelItemsCount               ("OPKON", w_segm);

                    // OPKON is decoded by hand: for record i, n_par is at byte 12*i, from at
                    // 12*i+4 and to at 12*i+8.
                    int OPKON_Size_in_file = 12;
                    byte[] r_OPKON_bytes = s_utils.getBytesFromSPBRazdel("OPKON", 1, r_OPKON_Elements * OPKON_Size_in_file, w_segm);

                    for (int i = 0; i < r_OPKON_Elements; i++)
                    {
                        t_OPKON STOPKON = new t_OPKON();

                        STOPKON.n_par = BitConverter.ToInt32(r_OPKON_bytes, i* OPKON_Size_in_file);
                        STOPKON.from_value = BitConverter.ToSingle(r_OPKON_bytes, i * OPKON_Size_in_file + 4);
                        STOPKON.to_value = BitConverter.ToSingle(r_OPKON_bytes, i * OPKON_Size_in_file + 8);

                        OPKON.Add(STOPKON);
                    }

                    r_OPKON_bytes = null;

            // Forces a collection after the large temporary read buffers have been dropped.
            GC.Collect();

            //A	И теперь программно два источника нового формата
                //2.2.7. Раздел N GRK содержит 8·NGRK байтов. В 4 старших байтах каждого восьмибайтового кадра указывается первоначальное значение i – номера объекта, к которому относится данный экземпляр «Группа контуров», а в 4 младших байтах кадра – порядковый номер NGR группы контуров.
                //2.2.8. В разделе GRKSTN по адресу 8i+1 содержатся: длина и указатель на данные в разделе GRKNAM.
                //2.2.9. В разделе GRKNAM в виде строчных данных содержатся имена групп контуров.
                //Они были реализованы ранее, остались в старом формате только GRKON.

            for (int i = 1; i < GRK.Count; i++)
            {
                // The two fields of each GRK record become ElemID and NGrKon, in the order the
                // saver writes them.
                kon_GRK.Add(new ST_GRK(GRK[i].length, GRK[i].adr));
            }

            //Связываем экземпляры обратно в объекты
            //2.2.5. Вот после заполнения индексных массивов приступать к чтению и записи сегментов. В частности, в сегменте STKON содержится первоначальное значение k номера элемента, а в 4 байтах по адресу 8k+1 – искомый индекс V. Затем на основе V и используя индексные массивы NAMKON и WNMKON из их тpебующих разделов NAMKON и STNKON определяется строчное имя. Это имя достаточно для идентификации контура в СПМ. В информационном объекте поддерживается свойство i_Kontur  (контуры, подключенные к данному элементу) значением которого является множество локальных идентификаторов контуров (простых или групповых). Места для GRR.
            //2.2.6. В разделе WWKON содержится число «-1» или указатель на следующий контур. А в разделе GRKON содержится локальный идентификатор объекта, к которому относится экземпляр «Контур».
            //2.2.4. Таким образом предлагается использовать два индексных массива: массив WNMKON указателей на имена и массив NAMKON строчных имен контуров. В свою очередь индекс W в WNMKON указывает на начало имени в массиве NAMKON. Длина строчного имени контура находится в 4 старших байтах массива STNKON (длина имеет смысл длины записи об этом контуре?) по индексу 8p+1, где p – первоначальный номер имени контура в WNMKON. А в 4 младших байтах массива STNKON по индексу 8p+1 содержится указатель на место имени контура в массиве NAMKON

            //Создаем контуры в памяти
            for (int i = 1; i < KONTUR.Count; i++)
            {
                // A GRKON value outside GRKNAM leaves the group name empty, which maps to group 0
                // while kon_grkon still starts with "".
                string grkon_name = "";
                if (i < GRKON.Count && GRKON[i] < GRKNAM.Count)
                    grkon_name = GRKNAM[GRKON[i]];
                else Message("Ошибки обработки GRKON", 50);


                // Groups are renumbered in order of first use rather than kept in file order. For
                // example, if the first contour refers to file group 2, that group's name gets id
                // 1 in a fresh manager.
                c_Kontur kont = new c_Kontur(AddOrGetGrkonID(grkon_name));

                // The id is the contour's file number i, which is also the number that WWKON links
                // and STKON addresses use.
                kont.id = i;
                kont.metka = METKON[i];

                // Missing entries in the optional sections leave that field at its default and log
                // a level-50 warning; KONTUR and METKON are read without this check.
                if (i < WNMKON.Count)
                    kont.name = NAMKON[WNMKON[i]];
                else
                {
                    kont.name = "";
                    Message("Ошибки обработки WNMKON", 50);
                }

                if(i < OPKON.Count)
                {
                    kont.opkon_n_par = OPKON[i].n_par;
                    kont.opkon_val_from = OPKON[i].from_value;
                    kont.opkon_val_to = OPKON[i].to_value;
                }
                else Message("Ошибки обработки OPKON", 50);
                
                // WWKON is kept as a file number, because the saver translated links to file
                // numbers and contours are rebuilt here in file order.
                if (i < WWKON.Count)
                    kont.wwkon = WWKON[i];
                else Message("Ошибки обработки WWKON", 50);

                kont.value_kontur = s_utils.intToBool(KONTUR [i]);

                if (i < SAVKON.Count)
                    kont.value_savkon = s_utils.intToBool(SAVKON[i]);
                else Message("Ошибки обработки SAVKON", 50);

                if(i<SVKNTR.Count)
                    kont.value_svkntr = s_utils.intToBool(SVKNTR[i]);
                else Message("Ошибки обработки SVKNTR", 50);

                // Appended in file order, so contour i lands at position i when loading into a
                // manager that holds only its placeholder.
                spm_konturs.Add(kont);
            }


            //Хотят уведомления, что сохдали контуры!
            for (int i = 1; i < STKON.Count; i++)
            {
                s_utils.ST st = STKON[i];
                // Elements with no contours fire no event; otherwise each of the element's
                // contours is reported to the owner.
                if (st.length > 0)
                {
                    if (eNeededSetPropertyIDToElem != null)
                    {
                        // The addresses are the 1-based file numbers the saver assigned. For
                        // example, record (1, 3) for element 2 raises the event with element 2 and
                        // contour 3.
                        for (int j = st.adr; j < st.adr + st.length; j++)
                        {
                            eNeededSetPropertyIDToElem(i, j);
                        }
                    }
                    else
                    {
                        Message("Нет реализации события eNeededSetPropertyIDToElem", 9);
                    }

                }

            }
            }
            finally
            {
                //A	Вот это == Очистка
                vsegmCS.VBaz.baz_wykbz(w_segm);
            }
        }



    }
}
