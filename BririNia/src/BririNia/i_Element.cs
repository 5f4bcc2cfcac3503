/*
 * Wraps one tree element by joining its c_TreeStructObject (obj_tree) with its c_Object_common
 * (obj_comm), together with the id collections for its children, parameters, formulas and Atsep
 * entries. Property setters write through to those two objects. Unless the element is flagged
 * added, a setter also sets modified when the new value differs from the old one, and the flags
 * themselves live on obj_tree. Adding or deleting parameters, formulas, konturs and links is not
 * done here. Each such method raises an event that a parent subscribes to and returns the
 * handler's result, or a fixed negative code when nobody is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BririNia
{
    [Serializable()]
    [XmlRoot("i_Element", Namespace = "http://spm.example", IsNullable = false)]
    public class i_Element
    {
        public int _id { get; set; }
        public c_TreeStructObject obj_tree { get; set; }
        public c_Object_common obj_comm {get; set;}

        #region __Списки ссылок для конструктора структуры elemlist
        /// <summary>
        /// _AparameterID maps parameter names to ids; delPar uses it to turn a name into the id it
        /// sends to its handler.
        /// </summary>
        public List<int> _AchildID { get; set; }
        public SParDictionary<string, int> _AparameterID { get; set; }
        public Dictionary<string, int> _Aformula { get; set; }
        public List<int> _Atsep { get; set; }
        #endregion

        #region конструктор структуры elemlist
        /// <summary>
        /// Takes every part ready-made and stores the references as passed, so the lists and
        /// dictionaries stay shared with the caller. None of them is checked for null.
        /// </summary>
        public i_Element(int id, c_TreeStructObject tree_obj, c_Object_common comm_obj, 
                           List<int> AchildID, SParDictionary<string, int> AparameterID, Dictionary<string, int> Aformula, List<int> Atsep)
        {
            _id = id;
            obj_tree = tree_obj;
            obj_comm = comm_obj;
            _AchildID = AchildID;
            _AparameterID = AparameterID;
            _Aformula = Aformula;
            _Atsep = Atsep;
        }        
        #endregion

        [XmlAttribute()]
        public int id
        {
            get { return _id; }
        }

        #region СВОЙСТВА ДЕРЕВА
        /// <summary>
        /// This property and the others built on obj_comm read through it directly, so they need a
        /// non-null comm_obj at construction.
        /// </summary>
        public int id_first_exemplar
        {
            get { return obj_comm.id_of_first_exemplar; }
        }

        public float kolAN
        {
            get { return obj_comm.kolAN; }
            set{
                // Example: for an element with added false and kolAN 2, setting 3 marks it
                // modified, while setting 2 again leaves the flag as it was. The setter never
                // clears modified, and a newly added element is never marked by it.
                if (added == false && obj_comm.kolAN != value) modified = true;
                obj_comm.kolAN = value; }
        }

        public int id_analog
        {
            get { return obj_tree.nran; }
        }

        public List<int> AchildID
        {
            get { return _AchildID; }            
        }

        public SParDictionary<string, int> AparameterID
        {
            get { return _AparameterID; }            
        }

        public Dictionary<string, int> Aformula
        {
            get { return _Aformula; }            
        }

        public List<int> Atsep
        {
            get { return _Atsep; }            
        }


        public int sled
        {
            // sled, pred, spsled and sppred are link ids kept on obj_tree. A new
            // c_TreeStructObject starts them at -1, except pred, which holds the parent id given
            // to it.
            get { return obj_tree.sled; }
            set {
                if (added == false && obj_tree.sled != value) modified = true;
                obj_tree.sled = value; }
        }

        public int pred
        {
            get { return obj_tree.pred; }
            set {
                if (added == false && obj_tree.pred != value) modified = true;
                obj_tree.pred = value; }
        }

        public int sppred
        {
            get { return obj_tree.sppred; }
            set {
                if (added == false && obj_tree.sppred != value) modified = true;
                obj_tree.sppred = value; }
        }

        public int spsled
        {
            get { return obj_tree.spsled; }
            set {
                if (added == false && obj_tree.spsled != value) modified = true;
                obj_tree.spsled = value; }
        }

        public int resh
        {
            get { return obj_tree.resh; }
            set {
                if (added == false && obj_tree.resh != value) modified = true;
                obj_tree.resh = value; }
        }

        #endregion
        #region Свойства Общих данных объекта

        public int nomstm
        {
            get { return this.obj_comm.nomstm; }
            set { 
                // The new number is stored first. eWantToChangeNomSTM is then raised with
                // obj_comm.id rather than this element's _id, so a handler reading the element
                // already sees the new value.
                if (added == false && obj_comm.nomstm != value) modified = true;
                obj_comm.nomstm = value;
                if (eWantToChangeNomSTM != null) eWantToChangeNomSTM(this.obj_comm.id, value);
            }
        }

        [XmlAttribute()]
        public string name
        {
            get { return obj_tree.name; }
            set {
                if (added == false && obj_tree.name != value) modified = true;
                obj_tree.name = value; }
        }

        public string spec
        {
            get { return obj_comm.spec; }
            set
            {
                // Unlike the other setters, this one never writes obj_comm.spec itself. It raises
                // eWantToChangeSpec with _id and the new text, then replaces obj_comm with the
                // object the handler returns. Without a handler, modified can still be set while
                // spec stays unchanged.
                if (added == false && obj_comm.spec != value) modified = true;
                if (eWantToChangeSpec != null) this.obj_comm = eWantToChangeSpec(this._id, value);
            }
        }

        public char type
        {
            get { return obj_tree.type; }
            set {
                if (added == false && obj_tree.type != value) modified = true;
                obj_tree.type = value; }
        }

        public string metka
        {
            get { return obj_tree.metka; }
            set {
                if (added == false && obj_tree.metka != value) modified = true;
                obj_tree.metka = value; }
        }

        public char telo
        {
            get { return obj_tree.telo; }
            set
            {
                if (added == false && obj_tree.telo != value) modified = true;
                obj_tree.telo = value;
            }
        }
        #endregion

        #region Общие поля для элементов изделия

        /// <summary>
        /// The three change flags are plain stores on obj_tree. Setting one does not affect the
        /// others, so callers choose the combination.
        /// </summary>
        public bool deleted
        {
            get { return obj_tree.deleted; }
            set {
                obj_tree.deleted = value; }
        }
        public bool modified
        {
            get { return obj_tree.modified; }
            set {
                obj_tree.modified = value; }
        }
        public bool added
        {
            get { return obj_tree.added; }
            set {
                obj_tree.added = value; }
        }

        /// <summary>
        /// Sets deleted, modified and added all to the same value. For example, SetActions(false)
        /// clears every mark, and later edits to an element no longer flagged added are again
        /// tracked as modifications.
        /// </summary>
        public void SetActions(bool done)
        {
            this.deleted = done;
            this.modified = done;
            this.added = done;
        }
        #endregion

        #region ---------------------------------------------------------------------
        #region ---Следить за существующими событиями в других классах (у родителя)
        public event eWantToGetBririNiaDelegate eWantToGetBririNia;
        /// <summary>
        /// Делегат для события "запросить BririNia" для плоского массива БД_СПМ
        /// </summary>
        public delegate BririNia eWantToGetBririNiaDelegate();
        /// <summary>
        /// Запрос из объекта на получение BririNia
        /// </summary>
        /// <returns>BririNia или null, если обработчика нет</returns>
        public BririNia GetBririNia() { if (eWantToGetBririNia != null) { return eWantToGetBririNia(); } else { return null; } }

        public event eWantToGetAllExemplarsIDsDelegate eWantToGetAllExemplarsIDs;
        /// <summary>
        /// GetAllExemplarsIDs passes obj_comm.id to this handler, not the element's _id.
        /// </summary>
        public delegate List<int> eWantToGetAllExemplarsIDsDelegate(int analog_elem_id);
        /// <summary>
        /// Запрос списка всех ID экземпляров, если данный объект --- аналог
        /// </summary>
        /// <returns>если обработчика нет, то пустой список</returns>
        public List<int> GetAllExemplarsIDs() { List<int> retIDs = new List<int>(); if (eWantToGetAllExemplarsIDs != null) { return eWantToGetAllExemplarsIDs(this.obj_comm.id); } else { return retIDs; } }
        #endregion

        #region ---События изменения свойств объекта

        /// <summary>
        /// The handler's return value becomes the element's obj_comm, so it must return the
        /// common-data object the element should use from then on.
        /// </summary>
        public event eWantToChangeSpecDelegate eWantToChangeSpec;
        public delegate c_Object_common eWantToChangeSpecDelegate(int exemplar_elem_id, string new_spec);
        public event eWantToChangeNomSTMDelegate eWantToChangeNomSTM;
        public delegate void eWantToChangeNomSTMDelegate(int analog_elem_id, int nomstm);
        #endregion

        #region ---------------------------------------------------------------------
        #region ---Следить за существующими собятими в др. классах (у родителя) действий по добавл/удал парам/форм
        /// <summary>
        /// Every add and delete event receives this element's id, except eDeleting_For, which gets
        /// only the formula id.
        /// </summary>
        public event eAdding_ParDelegate eAdding_Par;
        public delegate int eAdding_ParDelegate(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault);

        public event eDeleting_ParDelegate eDeleting_Par;
        public delegate int eDeleting_ParDelegate(int elem_exemplar_id, int par_id, bool force_link);

        public event eAdding_ForDelegate eAdding_For;
        public delegate int eAdding_ForDelegate(int elem_id, string formula);

        public event eDeleting_ForDelegate eDeleting_For;
        public delegate int eDeleting_ForDelegate(int formula_id);

        public event eAdding_KonturDelegate eAdding_Kontur;
        public delegate void eAdding_KonturDelegate(int ElemID, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr);
        #endregion
        #region ----Добавление и удаление параметров----------------
        /// <summary>
        /// Добавление параметра передается наверх через событие eAdding_Par
        /// </summary>
        /// p_name:        Наименование параметра
        /// p_value:       Значение параметра
        /// p_type:        Тип
        /// p_comment:     Комментарий к параметру
        /// p_wwpar:       Номер ссылки
        /// p_control:     Признак контроля
        /// <returns>код, возвращенный обработчиком, или -9, если обработчика нет</returns>
        public int addPar(string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control)
        {            
           // This six-argument form is the seven-argument one with sameDefault fixed to false.
           if (eAdding_Par != null) { return eAdding_Par(this.id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, false); }
           return -9;
        }
        /// <summary>
        /// The caller chooses sameDefault here, and it is passed to the handler unchanged.
        /// </summary>
        public int addPar(string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault)
        {            
           if (eAdding_Par != null) { return eAdding_Par(this.id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault); }
           return -9;
        }

        public int delPar(string p_name, bool force_link) 
        {            
          // The caller names the parameter, but the handler receives the id stored under that name
          // in _AparameterID, so the name must be a key there. The lookup runs only when a handler
          // exists.
          if (eDeleting_Par != null) { return eDeleting_Par(this.id, _AparameterID[p_name], force_link); }
          return -9;
        }
        #endregion
        #region ----Добавление и удаление формул-------------------
        /// Добавление формулы передается наверх через событие eAdding_For
        /// <returns>код, возвращенный обработчиком, или -10, если обработчика нет</returns>
        public int addFor(string formula) 
        {
            if (eAdding_For != null) { return eAdding_For(this.id, formula); }
            return -10;
        }

        /// Удаление формулы передается наверх через событие eDeleting_For
        /// <returns>код, возвращенный обработчиком, или -10, если обработчика нет</returns>
        public int delFor(int formula_id) 
        {
            // Only formula_id is sent, with no element id, so the handler must identify the
            // formula by that id alone.
            if (eDeleting_For != null) { return eDeleting_For(formula_id); }
            return -10;
        }
        #endregion

        #region ----Добавление Контуров-------------------

        /// <summary>
        /// Returns nothing, so a caller cannot tell whether a handler ran. Without a handler the
        /// call does nothing.
        /// </summary>
        public void addKontur(string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr)
        {
            if (eAdding_Kontur != null) {
                eAdding_Kontur(this.id, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
            }
        }

        #endregion
        #region ----Добавление связи-------------------

        // добавление ms отправляется наверх через событие

        public event eAdding_MSDelegate eAdding_MS;
        public delegate int eAdding_MSDelegate(int ElemID, int id_from, int id_to);

        /// <summary>
        /// Sends this element's id ahead of id_from and id_to, and returns the handler's result.
        /// With nobody subscribed it returns -10, the same code addFor and delFor use.
        /// </summary>
        public int addMS(int id_from, int id_to)
        {
            if (eAdding_MS != null) { return eAdding_MS(this.id, id_from, id_to); }
            return -10;
        }
        #endregion

        #endregion
        #endregion
      
    }
}
