using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using s_utils = obdera.spm.utils.bazUtils;

namespace BririNia
{
    #region Внутренние классы
    [Serializable()]
    public class m_ForMng
    {
        #region Глобальные переменные

        #region PROP

        //Коллекция формул
        public List<c_Formula> spm_formuls {get;set;}
        //Уровень срочности сообщений для вывода
        public int urgent_level { get; set; }
        #endregion

        #endregion

        #region Методы
        //Конструктор
        public m_ForMng()
        {
            this.spm_formuls = new List<c_Formula>();
            //Добавляется 1-й фиктивный элемент
            this.spm_formuls.Add(new c_Formula(""));
            //Уровень сообщения по умолчанию
            this.urgent_level = 0;
        }

        //Установить уровень вывода сообщения по умолчанию
        public void SetMessageUrgentLevel(int level)
        {
            this.urgent_level = level;
        }

        #region Делегаты
        #region Функция вывода сообщения
        public event eWantToSayDelegate eWantToSay;

        public delegate void eWantToSayDelegate(string message);
        #endregion

        #region Функция установки у базового элемента формулы по ID для выраженного или описываемое формулой значение 
        public event eNeededSetFormulaIDToElemByExemplarDelegate eNeededSetFormulaIDToElemByExemplar;

        public delegate void eNeededSetFormulaIDToElemByExemplarDelegate(int elem_exemplar_id, int formula_id);
        #endregion

        #region Функция установки у элемента аналога слоя формулы по ID
        public event eNeededSetFormulaIDToElemByAnalogDelegate eNeededSetFormulaIDToElemByAnalog;

        public delegate void eNeededSetFormulaIDToElemByAnalogDelegate(int elem_analog_id, int formula_id);
        #endregion

        #region Функция проверки есть ли у элемента NPZ формула и вернуть её ID
        public event eNeededCheckForInElementDelegate eNeededCheckForInElement;

        public delegate int eNeededCheckForInElementDelegate(int elem_id, string formula);
        #endregion

        #region Функция корректировки индексов ST_analog_elem_id_TO_for (после удаления формулы)
        //Передаётся id формулы в массиве (после её удаления)
        public event eNeedToFixST_analog_elem_id_TO_for_after_DeleteDelegate eNeedToFixST_analog_elem_id_TO_for_after_Delete;

        public delegate void eNeedToFixST_analog_elem_id_TO_for_after_DeleteDelegate(int formula_id);
        #endregion
        #endregion

        //Функция вывода сообщения
        private void Message(string message_text, int message_urgent_level)
        {
            if ((eWantToSay != null) && (message_urgent_level <= this.urgent_level))
                eWantToSay("[" + message_urgent_level.ToString() + "] " + message_text);
        }

        //Функция получения объекта описания формулы
        public i_Formula GetFormula(int formula_id)
        {
            i_Formula formul = new i_Formula(new c_Formula(""), 0);
            if (formula_id >= this.spm_formuls.Count)
            {
                //Пустой объект описания формулы
                return formul;
            }
            formul = new i_Formula(this.spm_formuls[formula_id], formula_id);
            return formul;
        }

        //Функция получения объектов описания формулы
        public List<i_Formula> GetFormula(List<int> formula_ids)
        {
            List<i_Formula> formuls = new List<i_Formula>();
            for (int i = 0; i < formula_ids.Count; i++)
            {
                int formula_id = formula_ids[i];

                i_Formula formul = new i_Formula(new c_Formula(""), 0);
                if (formula_id >= this.spm_formuls.Count)
                {
                    //Пустой объект описания формулы
                    formuls.Add(formul);
                    continue;
                }
                formul = new i_Formula(this.spm_formuls[formula_id], formula_id);
                formuls.Add(formul);
            }
            return formuls;
        }

        //Функция удаления формулы по ID
        public void DelFormula(int formula_id)
        {
            this.spm_formuls.RemoveAt(formula_id);

            //Нужно активировать и установить в IL_MAIN метод-подписчик для корректировки способов задания периметров
            if (this.eNeedToFixST_analog_elem_id_TO_for_after_Delete != null)
                this.eNeedToFixST_analog_elem_id_TO_for_after_Delete(formula_id);
        }

        //Функция получения списка объектов описания формулы
        public List<i_Formula> GetFormuls(List<int> formuls_id)
        {
            List<i_Formula> formuls = new List<i_Formula>();
            for (int i = 0; i < formuls_id.Count; i++)
                formuls.Add(this.GetFormula(formuls_id[i]));
            return formuls;
        }

        //Функция добавления формулы
        public int AddFormula(
                              //ID элемента, который будет значение из формулы
                              int elem_exemplar_id,
                              //Формула
                              string formula)
        {
            //Вначале проверим, есть ли у указанного элемента такая формула - чтобы не дублировались математические описания
            int existing_formula_id = 0;
            if (this.eNeededCheckForInElement != null)
            {
                existing_formula_id = this.eNeededCheckForInElement(elem_exemplar_id, formula);
                //Если такая формула найдена - передаётся её ID и добавления новой формулы не производится
                if (existing_formula_id > 0)
                    return existing_formula_id;
            }
            //Получим ID формулы (такие же, какими они есть в ID формул для слоёв (i_Layer)
            int formula_id = this.spm_formuls.Count;
            //Добавляем саму формулу в общую коллекцию
            
            //Исправлено 13.02.2022 - теперь для связи с элементом экземпляром возвращать ID формулы в master-списке
            this.spm_formuls.Add(new c_Formula(formula));

            //Исправлено 13.02.2022 - теперь для связи с элементом экземпляром - выполнить метод на установку
            //у элемента экземпляра ID формулы по ID "по умолчанию" (если у него, вернее, её ID = 0)
            if (this.eNeededSetFormulaIDToElemByExemplar != null)
                this.eNeededSetFormulaIDToElemByExemplar(elem_exemplar_id, formula_id);
            else
                Message("Не установлена связь на событие eNeededSetFormulaIDToElemByExemplar", 9);
            
            return formula_id;
        }

        //Функция загрузки файла SPB под С# (m_ForMng)
        public void loadForFromSPB(string filename)
        {
            Message("Начало метода чтения разделов с данными по формулам", 81);

            //Бинарный канал
            vsegmCS.TSegmBase oEG_SPS = null;
            //Открываем бинарный файл NPZ ствола на чтение
            vsegmCS.VBaz.baz_wklbz(out oEG_SPS, 4, filename);
            try
            {
            System.GC.Collect();

            //Создание объектов без указания названия
            //p_ST_ZFOR
            int p_STFOR_length = s_utils.getRazdelItemsCount("STFOR", oEG_SPS) * 8;
            List<s_utils.ST> p_ST_FOR = new List<s_utils.ST>();
            //Первый элемент будет фиктивный (как для закладки)
            p_ST_FOR.Add(new s_utils.ST());
            p_ST_FOR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STFOR", 1, p_STFOR_length, oEG_SPS)));
            Message("-Считали STFOR (" + p_STFOR_length.ToString() + " байт, " + (p_STFOR_length / 8).ToString() + " элементов)", 85);

            int p_STZFOR_length = s_utils.getRazdelItemsCount("STZFOR", oEG_SPS) * 8;
            List<s_utils.ST> p_STZFOR = new List<s_utils.ST>();
            p_STZFOR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STZFOR", 1, p_STZFOR_length, oEG_SPS)));
            Message("-Считали STZFOR (" + p_STZFOR_length.ToString() + " байт, " + (p_STZFOR_length / 8).ToString() + " элементов)", 85);

            int p_FOR_length = s_utils.getRazdelItemsCount("FOR", oEG_SPS);
            List<string> p_FOR = new List<string>();
            p_FOR.Add("");
            p_FOR.AddRange(s_utils.getStringFromBinaryByST(s_utils.getBytesFromSPBRazdel("FOR", 1, p_FOR_length, oEG_SPS), p_STZFOR));
            Message("-Считали FOR (" + p_FOR_length.ToString() + " байт, " + p_FOR_length.ToString() + " элементов)", 85);
            p_STZFOR.Clear();
            p_STZFOR.TrimExcess();


            System.GC.Collect();

            //Теперь остаётся связать формулы с элементами
            //Сначала к формулам привязываем аналоги
            for (int i = 1; i < p_ST_FOR.Count; i++)
            {
                int position = p_ST_FOR[i].adr;
                int len = p_ST_FOR[i].length;
                for (int j = 0; j < len; j++)
                {
                    int _position = position + j;
                    int formula_id = this.spm_formuls.Count;
                    this.spm_formuls.Add(new c_Formula(p_FOR[_position]));

                    //Теперь нужно установить для формул в слоях их id
                    //Исправлено 10.02.2022 - теперь формулы для слоёв ссылаются на  ID в master-списке m_ForMng
                    //и каждый аналог имеет ссылку на слой, внутри слоя - на формулу (пока только для текущего NPZ_AB ствола)

                    if (this.eNeededSetFormulaIDToElemByAnalog != null)
                        this.eNeededSetFormulaIDToElemByAnalog(i, formula_id);
                    else
                        Message("Не установлена связь на событие eNeededSetFormulaIDToElemByAnalog", 9);
                }
            }
            Message("--Сформировали формулы (" + this.spm_formuls.Count.ToString() + " формул)", 85);
            //Структуру хвоста удаляем
            p_ST_FOR.Clear();
            p_ST_FOR.TrimExcess();
            //Массив формул
            p_FOR.Clear();
            p_FOR.TrimExcess();

            Message("Конец метода чтения разделов с данными по формулам", 80);
            }
            finally
            {
                //Закроем
                vsegmCS.VBaz.baz_wykbz(oEG_SPS);
            }
        }

        //Функция записи файла c# (m_ForMng) в SPB бинарный сегмент с указанным именем
        public void saveForToSPB(string filename, List<List<int>> ST_elem_id_TO_formula_ids)
        {
            Message("Начало метода записи разделов с данными по формулам", 81);

            //Бинарный канал
            vsegmCS.TSegmBase oEG_SPS = null;
            //Открываем бинарный файл NPZ ствола на запись
            vsegmCS.VBaz.baz_wklbz(out oEG_SPS, 4, filename);
            try
            {

            //Размерность массива структур для ST
            int p_STFOR_length = ST_elem_id_TO_formula_ids.Count * 8;
            int length_step_STFOR = 0;

            //Информация о формуле - полная
            List<string> p_FOR_list = new List<string>();
            for (int i = 1; i < this.spm_formuls.Count; i++)
                p_FOR_list.Add(this.spm_formuls[i].formula);
            //Расчитаем размер массива для формул
            int p_FOR_length = s_utils.countLettersInListOfString(p_FOR_list);
            byte[] p_FOR = new byte[p_FOR_length];
            int length_step_p_FOR = 0;
            p_FOR_list.Clear();
            p_FOR_list.TrimExcess();

            //Информация о смещении и размере буфера формулы в массиве формул
            int p_STZFOR_length = this.spm_formuls.Count * 8;
            byte[] p_STZFOR = new byte[p_STZFOR_length];
            int length_step_p_STZFOR = 0;

            //Структура ST в массиве p_ST
            byte[] p_STFOR = new byte[p_STFOR_length];
            //При записи ST нужно брать за первый индекс id элемента, так как id формул будут стартовыми - "1"
            int position_step_p_STFOR = 1, position_step_p_STZFOR = 1;

            //В p_FOR - общий массив байтов всех формул
            //в p_STFOR - начала всех формул в p_FOR и их длина
            //Так как для добавления формул ST добавляются с последнего ST элемента, то в single-записи ST для элементов нужно
            //пересортировать ST так, чтобы соответствовать числовой последовательности ST-элементов в p_FOR,p_STFOR,p_STZFOR
            for (int i = 1; i < ST_elem_id_TO_formula_ids.Count; i++)
            {
                byte[] buff1 = BitConverter.GetBytes(ST_elem_id_TO_formula_ids[i].Count);
                byte[] buff2 = BitConverter.GetBytes(position_step_p_STFOR);
                position_step_p_STFOR = position_step_p_STFOR + ST_elem_id_TO_formula_ids[i].Count;
                length_step_STFOR = s_utils.copyByteArrayToByteArray(buff1, p_STFOR, buff1.Length, length_step_STFOR);
                length_step_STFOR = s_utils.copyByteArrayToByteArray(buff2, p_STFOR, buff2.Length, length_step_STFOR);
                //Тут же задаём формулы -
                //для аналогов слоёв (возможно, всех слоёв), и для самих элементов-экземпляров
                for (int j = 0; j < ST_elem_id_TO_formula_ids[i].Count; j++)
                {
                    int index = ST_elem_id_TO_formula_ids[i][j];

                    byte[] buff3 = Encoding.GetEncoding(1251).GetBytes(this.spm_formuls[index].formula);
                    byte[] buff4 = BitConverter.GetBytes(this.spm_formuls[index].formula.Length);
                    byte[] buff5 = BitConverter.GetBytes(position_step_p_STZFOR);
                    position_step_p_STZFOR = position_step_p_STZFOR + this.spm_formuls[index].formula.Length;

                    length_step_p_FOR = s_utils.copyByteArrayToByteArray(buff3, p_FOR, buff3.Length, length_step_p_FOR);
                    length_step_p_STZFOR = s_utils.copyByteArrayToByteArray(buff4, p_STZFOR, buff4.Length, length_step_p_STZFOR);
                    length_step_p_STZFOR = s_utils.copyByteArrayToByteArray(buff5, p_STZFOR, buff5.Length, length_step_p_STZFOR);
                }
            }


            //Записываем все разделы
            vsegmCS.VBaz.bbb_zapbzb(oEG_SPS, "STFOR", 1, length_step_STFOR, p_STFOR);
            //Временно
            p_STFOR = new byte[0];

            Message("-Записали STFOR (" + length_step_STFOR.ToString() + " байт, " + (length_step_STFOR / 8).ToString() + " элементов)", 85);
            vsegmCS.VBaz.bbb_zapbzb(oEG_SPS, "STZFOR", 1, length_step_p_STZFOR, p_STZFOR);
            //Временно
            p_STZFOR = new byte[0];
            Message("-Записали STZFOR (" + length_step_p_STZFOR.ToString() + " байт, " + (length_step_p_STZFOR / 8).ToString() + " элементов)", 85);
            vsegmCS.VBaz.bbb_zapbzb(oEG_SPS, "FOR", 1, length_step_p_FOR, p_FOR);
            //Временно
            p_FOR = new byte[0];
            Message("-Записали FOR (" + length_step_p_FOR.ToString() + " байт, " + (length_step_p_FOR / 1).ToString() + " элементов)", 85);

            }
            finally
            {
                vsegmCS.VBaz.baz_wykbz(oEG_SPS);
            }
            System.GC.Collect();
            Message("Конец метода записи разделов с данными по формулам", 80);
        }
        #endregion
    }
    #endregion
}
