/*
 * Moves eight named byte sections between a section-based file and in-memory byte arrays.
 * loadTabFromSPB opens the file once, fills each array from the section of the same name, sized
 * from its item count, then closes the file. saveTabToSPB opens the file, writes each array back
 * under the same name and resets it to empty, then closes the file. Both methods report progress
 * through Message, which reaches eWantToSay subscribers only when the message level does not
 * exceed urgent_level. Calling load before save writes back what was read, but a second save with
 * no load in between passes empty arrays.
 */
using s_utils = obdera.spm.utils.bazUtils;
using System;
using obdera.tools;

namespace BririNia
{
    [Serializable]
    public class m_TabMng // контроллер-менеджер таблиц - один метод загрузки из SPB
    {
        #region навигация по внутренностям
        /// <summary>
        /// Threshold for Message. A message is passed on only if its level is at or below this
        /// value. With the default 0, every progress message here (levels 80, 81 and 85) stays
        /// silent.
        /// </summary>
        public int urgent_level { get; set; }
        /// <summary>
        /// Each byte[] property holds one file section's raw bytes under the same name, with no
        /// decoding. Load sets them, and save writes them and then resets them to empty.
        /// </summary>
        public byte[] _TABL { get; set; }
        public byte[] _stnTBL { get; set; }
        public byte[] _kstTBL { get; set; }
        public byte[] _SHAPKA { get; set; }
        public byte[] _stSHPK { get; set; }
        public byte[] _stTABL { get; set; }
        public byte[] _stzTBL { get; set; }
        public byte[] _zTBL { get; set; }
        #endregion
        #region print protocol + logger
        public event eWantToSayDelegate eWantToSay;
        public delegate void eWantToSayDelegate(string message);
        /// <summary>
        /// Prefixes the text with its level in brackets, so a level-85 message arrives as "[85]
        /// ...". The null check lets the class run with no subscribers.
        /// </summary>
        private void Message(string message_text, int message_urgent_level)
        {
            if (eWantToSay != null && message_urgent_level <= urgent_level)
                eWantToSay("[" + message_urgent_level.ToString() + "] " + message_text);
        }
        /// <summary>
        /// Example: level 81 shows the start and end messages (81 and 80) but hides the per-section
        /// ones (85); level 85 or higher shows all of them.
        /// </summary>
        public void SetMessageUrgentLevel(int level)
        {
            urgent_level = level;
        }
        #endregion
        #region constructors
        /// <summary>
        /// Empty arrays rather than null, so a save before any load can read Length on every
        /// property without throwing.
        /// </summary>
        public m_TabMng()
        {
            _TABL = new byte[0];
            _stnTBL = new byte[0];
            _kstTBL = new byte[0];
            _SHAPKA = new byte[0];
            _stSHPK = new byte[0];
            _stTABL = new byte[0];
            _stzTBL = new byte[0];
            _zTBL = new byte[0];
            urgent_level = 0;
        }
        #endregion
        #region update from SPB
        public void loadTabFromSPB(string filename)
        {
            Message("Начало метода чтения разделов с данными по таблицам", 81);
            vsegmCS.TSegmBase iFileScheme = null; // файл открывается один раз... //110721
            // The handle produced here is used by every read below and passed to baz_wykbz at the
            // end, so the file is opened once for all eight sections.
            vsegmCS.VBaz.baz_wklbz(out iFileScheme, 4, filename);
            GC.Collect();
            #region TABL
            // For TABL, SHAPKA and zTBL the item count is used directly as the byte count (size
            // 1), so the "/ 1" in the log shows the same number twice.
            int _TABL_bytes = s_utils.getRazdelItemsCount("TABL", iFileScheme);
            _TABL = s_utils.getBytesFromSPBRazdel("TABL", 1, _TABL_bytes, iFileScheme);
            Message("-Считали TABL (" + _TABL_bytes.ToString() + " байт, " + (_TABL_bytes / 1).ToString() + " элементов)", 85);
            #endregion
            #region stnTBL
            // stnTBL, stSHPK, stTABL and stzTBL are read at 8 bytes per item. Example: a count of
            // 3 requests 24 bytes, and the log divides back to print "24 байт, 3 элементов".
            int _stnTBL_bytes = s_utils.getRazdelItemsCount("stnTBL", iFileScheme) * 8;
            _stnTBL = s_utils.getBytesFromSPBRazdel("stnTBL", 1, _stnTBL_bytes, iFileScheme);
            Message("-Считали stnTBL (" + _stnTBL_bytes.ToString() + " байт, " + (_stnTBL_bytes / 8).ToString() + " элементов)", 85);
            #endregion
            #region kstTBL
            // kstTBL is the only section read at 4 bytes per item, so a count of 5 requests 20
            // bytes.
            int _kstTBL_bytes = s_utils.getRazdelItemsCount("kstTBL", iFileScheme) * 4;
            _kstTBL = s_utils.getBytesFromSPBRazdel("kstTBL", 1, _kstTBL_bytes, iFileScheme);
            Message("-Считали kstTBL (" + _kstTBL_bytes.ToString() + " байт, " + (_kstTBL_bytes / 4).ToString() + " элементов)", 85);
            #endregion
            #region SHAPKA
            int _SHAPKA_bytes = s_utils.getRazdelItemsCount("SHAPKA", iFileScheme);
            _SHAPKA = s_utils.getBytesFromSPBRazdel("SHAPKA", 1, _SHAPKA_bytes, iFileScheme);
            Message("-Считали SHAPKA (" + _SHAPKA_bytes.ToString() + " байт, " + (_SHAPKA_bytes / 1).ToString() + " элементов)", 85);
            #endregion
            #region stSHPK
            int _stSHPK_bytes = s_utils.getRazdelItemsCount("stSHPK", iFileScheme) * 8;
            _stSHPK = s_utils.getBytesFromSPBRazdel("stSHPK", 1, _stSHPK_bytes, iFileScheme);
            Message("-Считали stSHPK (" + _stSHPK_bytes.ToString() + " байт, " + (_stSHPK_bytes / 8).ToString() + " элементов)", 85);
            #endregion
            #region stTABL
            int _stTABL_bytes = s_utils.getRazdelItemsCount("stTABL", iFileScheme) * 8;
            _stTABL = s_utils.getBytesFromSPBRazdel("stTABL", 1, _stTABL_bytes, iFileScheme);
            Message("-Считали stTABL (" + _stTABL_bytes.ToString() + " байт, " + (_stTABL_bytes / 8).ToString() + " элементов)", 85);
            #endregion
            #region stzTBL
            int _stzTBL_bytes = s_utils.getRazdelItemsCount("stzTBL", iFileScheme) * 8;
            _stzTBL = s_utils.getBytesFromSPBRazdel("stzTBL", 1, _stzTBL_bytes, iFileScheme);
            Message("-Считали stzTBL (" + _stzTBL_bytes.ToString() + " байт, " + (_stzTBL_bytes / 8).ToString() + " элементов)", 85);
            #endregion
            #region zTBL
            int _zTBL_bytes = s_utils.getRazdelItemsCount("zTBL", iFileScheme);
            _zTBL = s_utils.getBytesFromSPBRazdel("zTBL", 1, _zTBL_bytes, iFileScheme);
            Message("-Считали zTBL (" + _zTBL_bytes.ToString() + " байт, " + (_zTBL_bytes / 1).ToString() + " элементов)", 85);
            #endregion
            // после всех чтений закрываем файл
            vsegmCS.VBaz.baz_wykbz(iFileScheme); // БАЗА БАЗОВ ЗАКРЫТА (базы закрыты)
            // Runs after the handle is closed, once the section arrays have replaced the previous
            // ones.
            GC.Collect();
            Message("Конец метода чтения разделов с данными по таблицам", 80);
        }
        public void saveTabToSPB(string filename)
        {
            Message("Начало метода записи разделов с данными по таблицам", 81);
            vsegmCS.TSegmBase iFileScheme = null; // файл открывается один раз... //110721
            // Opened the same way as in loadTabFromSPB, with the same mode value, so writes go
            // through one handle until baz_wykbz.
            vsegmCS.VBaz.baz_wklbz(out iFileScheme, 4, filename);
            #region TABL
            // Writes the array's byte length, not an item count, so for the 8- and 4-byte sections
            // the log divides by the item size to report elements.
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "TABL", 1, _TABL.Length, _TABL);
            Message("-Записали TABL (" + _TABL.Length.ToString() + " байт, " + (_TABL.Length / 1).ToString() + " элементов)", 85);
            // Each section is emptied right after it is written. This releases the data, but a
            // later save without a load passes zero-length arrays.
            _TABL = new byte[0];
            #endregion
            #region stnTBL
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "stnTBL", 1, _stnTBL.Length, _stnTBL);
            Message("-Записали stnTBL (" + _stnTBL.Length.ToString() + " байт, " + (_stnTBL.Length / 8).ToString() + " элементов)", 85);
            _stnTBL = new byte[0];
            #endregion
            #region kstTBL
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "kstTBL", 1, _kstTBL.Length, _kstTBL);
            Message("-Записали kstTBL (" + _kstTBL.Length.ToString() + " байт, " + (_kstTBL.Length / 4).ToString() + " элементов)", 85);
            _kstTBL = new byte[0];
            #endregion
            #region SHAPKA
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "SHAPKA", 1, _SHAPKA.Length, _SHAPKA);
            Message("-Записали SHAPKA (" + _SHAPKA.Length.ToString() + " байт, " + (_SHAPKA.Length / 1).ToString() + " элементов)", 85);
            _SHAPKA = new byte[0];
            #endregion
            #region stSHPK
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "stSHPK", 1, _stSHPK.Length, _stSHPK);
            Message("-Записали stSHPK (" + _stSHPK.Length.ToString() + " байт, " + (_stSHPK.Length / 8).ToString() + " элементов)", 85);
            _stSHPK = new byte[0];
            #endregion
            #region stTABL
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "stTABL", 1, _stTABL.Length, _stTABL);
            Message("-Записали stTABL (" + _stTABL.Length.ToString() + " байт, " + (_stTABL.Length / 8).ToString() + " элементов)", 85);
            _stTABL = new byte[0];
            #endregion
            #region stzTBL
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "stzTBL", 1, _stzTBL.Length, _stzTBL);
            Message("-Записали stzTBL (" + _stzTBL.Length.ToString() + " байт, " + (_stzTBL.Length / 8).ToString() + " элементов)", 85);
            _stzTBL = new byte[0];
            #endregion
            #region zTBL
            vsegmCS.VBaz.bbb_zapbzb(iFileScheme, "zTBL", 1, _zTBL.Length, _zTBL);
            Message("-Записали zTBL (" + _zTBL.Length.ToString() + " байт, " + (_zTBL.Length / 1).ToString() + " элементов)", 85);
            _zTBL = new byte[0];
            #endregion
            vsegmCS.VBaz.baz_wykbz(iFileScheme); // БАЗА БАЗОВ ЗАКРЫТА (базы закрыты)
            // Collects after the handle is closed, when all eight arrays have been replaced by
            // empty ones.
            GC.Collect();
            Message("Конец метода записи разделов с данными по таблицам", 80);
        }
        #endregion
    }
}
