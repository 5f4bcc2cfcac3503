/*
 * Holds one manager of each kind and is the only place they are connected. CreateManagers
 * subscribes every manager's request events to another manager's methods or to the private
 * handlers here. Most of those handlers turn an element id into the id list stored in the element
 * manager's tables before passing it on. Loading replaces all managers and fills them section by
 * section in a fixed order. Saving writes the element section first and hands the element
 * manager's current tables to each later section writer, while the public Get, Add and Create
 * methods forward to a single manager.
 */
using System.Collections.Generic;
using obdera.tools;

namespace BririNia
{
    /// <summary> Данные модели: по одному менеджеру элементов, параметров, формул, связей, контуров, структурных моделей и таблиц, связанные событиями; открывает и сохраняет файл модели (сегментная база .spb) </summary>
    public class BririNia
    {
        /// <summary>
        /// The setters are private because CreateManagers replaces all seven objects on each load;
        /// a manager reference taken before loadFromSPB still points to the discarded instance.
        /// </summary>
        public m_ElemMng m_ElemMng { get; private set; }
        public m_ParMng m_ParMng { get; private set; }
        public m_ForMng m_ForMng { get; private set; }
        public m_MS m_MS { get; private set; }
        public m_KonturMng m_KonturMng { get; private set; }
        public m_SModMng m_SModMng { get; private set; }
        public m_TabMng m_TabMng { get; private set; }

        /// <summary>
        /// Every manager's eWantToSay ends in Say, so all their messages are tagged with
        /// BririNia.BririNia as owner.
        /// </summary>
        private readonly LogMessagesManager _log = new LogMessagesManager(typeof(BririNia));

        /// <summary>
        /// Runs once per process before the first instance is created, so every later load and save
        /// already has the provider.
        /// </summary>
        static BririNia()
        {
            // Без кодовой страницы 1251 имена разделов читаются пустыми, а закрытие файла переписывает заголовок пустыми именами
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        public BririNia()
        {
            // Managers exist and are wired from construction, so a model can be edited before or
            // without any load.
            CreateManagers();
        }

        /// <summary> Читает модель из файла .spb в новые менеджеры </summary>
        /// <remarks> Порядок: элементы, параметры (первыми запрашивают NRAN), формулы, связи, контуры, затем структурные модели (им нужны метки элементов и контуров), таблицы </remarks>
        public void loadFromSPB(string filename)
        {
            // Fresh managers drop everything held before, including unsaved edits; if a later load
            // step throws, the managers stay partly loaded.
            CreateManagers();
            m_ElemMng.loadElemFromSPB(filename);
            m_ParMng.loadParFromSPB(filename);
            m_ForMng.loadForFromSPB(filename);
            m_MS.loadMSFromSPB(filename);
            m_KonturMng.loadKonturFromSPB(filename);
            m_SModMng.loadSModFromSPB(filename);
            m_TabMng.loadTabFromSPB(filename);
        }

        /// <summary> Записывает модель в файл .spb (разделы файла должны существовать, например в файле, из которого модель прочитана) </summary>
        public void saveToSPB(string filename)
        {
            m_ElemMng.saveElemToSPB(filename);
            // Parameter identifications are keyed by analog element id and parameter values by
            // exemplar element id; both tables come from the element manager as it stands after
            // its own section is written.
            m_ParMng.saveParToSPB(filename, m_ElemMng.GetST_analog_elem_id_TO_par_idens(), m_ElemMng.GetST_exemplar_elem_id_TO_par_values());
            m_ForMng.saveForToSPB(filename, m_ElemMng.GetST_analog_elem_id_TO_formula_ids());
            m_MS.saveMSToSPB(filename, m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids());
            m_KonturMng.saveKonturToSPB(filename, m_ElemMng.GetST_exemplar_elem_id_TO_properties());
            m_SModMng.saveSModToSPB(filename);
            m_TabMng.saveTabToSPB(filename);
        }

        public i_Element GetElem(int id)
        {
            return m_ElemMng.GetElem(id);
        }

        public i_Element GetElem(int parent_id, int local_id)
        {
            return m_ElemMng.GetElem(parent_id, local_id);
        }

        public int GetElemCount()
        {
            return m_ElemMng.GetElemCount();
        }

        public int AddElem(string name, string special_name, int parent_id)
        {
            return m_ElemMng.AddElem(name, special_name, parent_id);
        }

        public i_Parameter GetPar(int id)
        {
            return m_ParMng.GetPar(id);
        }

        public i_SMod GetSMod(int id)
        {
            return m_SModMng.GetSMod(id);
        }

        public int CreateSMod()
        {
            return m_SModMng.CreateSMod();
        }

        /// <summary> Контуры экземпляра элемента </summary>
        public List<i_Kontur> GetKonturs(int elem_id)
        {
            // The element's property ids come from the exemplar table indexed directly by elem_id;
            // the element is not checked first, unlike the structural model handlers below.
            return m_KonturMng.GetKonturs(m_ElemMng.GetST_exemplar_elem_id_TO_properties()[elem_id]);
        }

        /// <summary> Создает менеджеры и связывает их события </summary>
        private void CreateManagers()
        {
            // All seven are created before any subscription, because the subscriptions point in
            // both directions between managers.
            m_ElemMng = new m_ElemMng();
            m_ParMng = new m_ParMng();
            m_ForMng = new m_ForMng();
            m_MS = new m_MS();
            m_KonturMng = new m_KonturMng();
            m_SModMng = new m_SModMng();
            m_TabMng = new m_TabMng();

            // The element manager raises the most requests: deletions and additions of values,
            // identifications, contours, MS entries and formulas, plus lookups it cannot answer
            // from its own data.
            m_ElemMng.eNeedToDeleteParValue += m_ParMng.DeleteParValue;
            m_ElemMng.eNeedToDeleteParIden += m_ParMng.DeleteParIden;
            m_ElemMng.eNeedToDeleteKontur += m_KonturMng.DeleteKontur;
            m_ElemMng.eNeedToDeleteMS += m_MS.DeleteMS;
            // Formula deletion goes through two events: ElemMng_eNeedToDeleteFormula removes the
            // list entry only, while ElemMng_eNeededDeletingFor calls DelFormula.
            m_ElemMng.eNeedToDeleteFormula += ElemMng_eNeedToDeleteFormula;
            m_ElemMng.eNeededAddingFor += m_ForMng.AddFormula;
            m_ElemMng.eNeededAddingKontur += m_KonturMng.AddKontur;
            m_ElemMng.eNeededAddingMS += m_MS.AddMS;
            m_ElemMng.eNeededAddingPar += ElemMng_eNeededAddingPar;
            m_ElemMng.eNeededDeletingFor += ElemMng_eNeededDeletingFor;
            m_ElemMng.eNeededDeletingPar += m_ParMng.DeletePar;
            m_ElemMng.eNeededFormulsList += ElemMng_eNeededFormulsList;
            m_ElemMng.eNeededInitializeParValues += m_ParMng.InitializeParValues;
            m_ElemMng.eNeededParDict += m_ParMng.GetParDictForElem;
            m_ElemMng.eNeededTsepList += ElemMng_eNeededTsepList;
            m_ElemMng.eWantToGetBririNia += ElemMng_eWantToGetBririNia;
            m_ElemMng.eWantToSay += Say;

            // Parameter manager requests go back into the element manager, which returns the
            // element-to-parameter tables and stores ids on elements.
            m_ParMng.eNeededCheckParNameInElement += ParMng_eNeededCheckParNameInElement;
            m_ParMng.eNeededElemExemplarIDs += m_ElemMng.GetElemExemplarIDsList;
            m_ParMng.eNeededParValuesIds += ParMng_eNeededParValuesIds;
            m_ParMng.eNeededSetParamIDsToElem += m_ElemMng.SetParamIDsToElem;
            m_ParMng.eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete += m_ElemMng.FixST_analog_elem_id_TO_par_idens_after_Delete;
            m_ParMng.eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete += m_ElemMng.FixST_exemplar_elem_id_TO_par_values_after_Delete;
            m_ParMng.eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues += m_ElemMng.FixST_exemplarANDanalog_elem_id_TO_par_values_nullValues;
            m_ParMng.eNeededNRANList += m_ElemMng.GetListNRAN;
            m_ParMng.eWantToSay += Say;

            m_ForMng.eNeededSetFormulaIDToElemByExemplar += m_ElemMng.SetFormulaIDToElemByExemplarID;
            m_ForMng.eNeededSetFormulaIDToElemByAnalog += m_ElemMng.SetFormulaIDToElemByAnalogID;
            m_ForMng.eNeededCheckForInElement += ForMng_eNeededCheckForInElement;
            m_ForMng.eNeedToFixST_analog_elem_id_TO_for_after_Delete += m_ElemMng.FixST_analog_elem_id_TO_for_after_Delete;
            m_ForMng.eWantToSay += Say;

            m_MS.eNeededSetMSIDToElemByExemplar += m_ElemMng.SetMSIDToElemByExemplarID;
            m_MS.eWantToSay += Say;

            m_KonturMng.eNeededSetPropertyIDToElem += m_ElemMng.SetPropertyIDToElemByExemplarID;
            m_KonturMng.eWantToSay += Say;

            // The structural model manager needs dictionaries between local ids and metka values
            // of elements and contours; the four handlers below build them from the element that
            // owns the model.
            m_SModMng.eNeededSetNomStMIDToElem += m_ElemMng.SetNomStModIDToElem;
            m_SModMng.eNeededElemIDsDict += SModMng_eNeededElemIDsDict;
            m_SModMng.eNeededElemMetkasDict += SModMng_eNeededElemMetkasDict;
            m_SModMng.eNeededPropIDsDict += SModMng_eNeededPropIDsDict;
            m_SModMng.eNeededPropMetkasDict += SModMng_eNeededPropMetkasDict;
            m_SModMng.eWantToSay += Say;

            // The table manager only logs.
            m_TabMng.eWantToSay += Say;
        }

        private void Say(string message)
        {
            _log.Info(message);
        }

        /// <summary>
        /// Lets the element manager reach the whole model, including the other managers, through
        /// this instance.
        /// </summary>
        private BririNia ElemMng_eWantToGetBririNia()
        {
            return this;
        }

        /// <summary> Параметр добавляется всем экземплярам аналога </summary>
        private int ElemMng_eNeededAddingPar(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault)
        {
            // Arguments pass through unchanged; the trailing true is the only value this handler
            // adds.
            return m_ParMng.AddPar(elem_id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault, true);
        }

        private int ElemMng_eNeededDeletingFor(int formula_id)
        {
            // Always reports 0, whatever DelFormula does.
            m_ForMng.DelFormula(formula_id);
            return 0;
        }

        /// <summary> Только удаляет формулу: ссылки на формулы перенумеровывает сам m_ElemMng </summary>
        private void ElemMng_eNeedToDeleteFormula(int formula_id)
        {
            // formula_id is used directly as a position in spm_formuls, so it relies on ids being
            // equal to positions at the time of the call.
            m_ForMng.spm_formuls.RemoveAt(formula_id);
        }

        private List<i_Formula> ElemMng_eNeededFormulsList(int elem_analog_id)
        {
            // Two steps: the analog's formula ids from the element manager's table, then the
            // formula objects for those ids.
            return m_ForMng.GetFormuls(m_ElemMng.GetST_analog_elem_id_TO_formula_ids()[elem_analog_id]);
        }

        private List<int> ElemMng_eNeededTsepList(int nomstm_id)
        {
            i_SMod smod = GetSMod(nomstm_id);
            // A missing structural model gives a new empty list, so callers can iterate without a
            // null check; an existing one returns its Atsep list itself.
            if (smod != null)
                return smod.Atsep;
            return new List<int>();
        }

        private List<int> ParMng_eNeededParValuesIds(int elem_exemplar_id)
        {
            return m_ElemMng.GetST_exemplar_elem_id_TO_par_values()[elem_exemplar_id];
        }

        /// <summary> Id значения параметра с таким именем у элемента, иначе 0 </summary>
        private int ParMng_eNeededCheckParNameInElement(int elem_id, string par_name)
        {
            // The name-to-value-id dictionary is rebuilt from the exemplar's value ids on every
            // call; the result is a value id, and 0 is the not-found marker.
            SParDictionary<string, int> pars = m_ParMng.GetParDictForElem(m_ElemMng.GetST_exemplar_elem_id_TO_par_values()[elem_id]);
            if (pars.ContainsKey(par_name))
                return pars[par_name];
            return 0;
        }

        /// <summary> Id такой же формулы у аналога элемента, иначе 0 </summary>
        private int ForMng_eNeededCheckForInElement(int elem_id, string formula)
        {
            // The element's nran is passed as the analog id whose formula list is searched;
            // formulas match only on exact text, so "t=2*5" and "t = 2*5" count as different.
            foreach (i_Formula f in ElemMng_eNeededFormulsList(m_ElemMng.spm_objects[elem_id].nran))
            {
                if (f.formula == formula)
                    return f.id;
            }
            return 0;
        }

        /// <summary> Элемент, которому принадлежит структурная модель </summary>
        private i_Element SModOwner(int nomstm)
        {
            // nomstm is used as the lookup key with the byNomStModID hint, not as an element id;
            // callers treat null as no owner.
            return m_ElemMng.GetElem(nomstm, m_ElemMng.GetElemHint.byNomStModID);
        }

        private Dictionary<int, string> SModMng_eNeededElemIDsDict(int nomstm)
        {
            // Each of the four dictionary handlers returns an empty dictionary when there is no
            // owner, so the structural model manager never gets null from them.
            i_Element owner = SModOwner(nomstm);
            if (owner == null)
                return new Dictionary<int, string>();
            return m_ElemMng.GetDictLocalElemIDtoElemMetka(owner.id);
        }

        private Dictionary<string, int> SModMng_eNeededElemMetkasDict(int nomstm)
        {
            i_Element owner = SModOwner(nomstm);
            if (owner == null)
                return new Dictionary<string, int>();
            return m_ElemMng.GetDictElemMetkatoLocalElemID(owner.id);
        }

        private Dictionary<int, string> SModMng_eNeededPropIDsDict(int nomstm)
        {
            i_Element owner = SModOwner(nomstm);
            if (owner == null)
                return new Dictionary<int, string>();
            // Contour dictionaries are built from the owner's property id list in the exemplar
            // table.
            return m_KonturMng.GetDictKontLocalIDtoKontMetka(m_ElemMng.GetST_exemplar_elem_id_TO_properties()[owner.id]);
        }

        private Dictionary<string, int> SModMng_eNeededPropMetkasDict(int nomstm)
        {
            i_Element owner = SModOwner(nomstm);
            if (owner == null)
                return new Dictionary<string, int>();
            return m_KonturMng.GetDictKontMetkatoKontLocalID(m_ElemMng.GetST_exemplar_elem_id_TO_properties()[owner.id]);
        }
    }
}
