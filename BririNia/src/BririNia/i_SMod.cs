/*
 * Presents one entry, chosen by its id, out of a set of parallel collections that the constructor
 * receives and keeps by reference. Every property indexes a list or dictionary with that id, so
 * several wrappers over the same collections share their state. The id is a position in the lists
 * and a key in the dictionaries, so each list needs more than id elements and each dictionary
 * getter needs the key present. Setters on the OPSTRM values also keep the change flags current,
 * while the dictionary and flag setters write without touching other state.
 */
using System;
using System.Collections.Generic;

namespace BririNia
{
    [Serializable]
    public class i_SMod
    {   //Id моды
        /// <summary>
        /// Used both as list index and dictionary key; it is set only in the constructor, so one
        /// wrapper always points at the same entry.
        /// </summary>
        private int _id;

        //Списки трансформации
        private List<m_SModMng.OPSTRM> _opstrm;
        private Dictionary<int, List<int>> _tsep;
        private Dictionary<int, List<int>> _para;
        private Dictionary<int, Dictionary<string, List<string>>> _matr_prop;
        private Dictionary<int, Dictionary<string, List<string>>> _justMatr_prop;
        private Dictionary<int, Dictionary<string, List<string>>> _justNotMatr_prop;
        private Dictionary<int, Dictionary<string, List<string>>> _matr_graf;

        //Контроль изменений
        private List<bool> _deleted;
        /// <summary>
        /// Parallel per-entry flag lists: the same position in _added, _deleted and _modified
        /// belongs to one entry.
        /// </summary>
        private List<bool> _added;
        private List<bool> _modified;

        /// <summary>
        /// Stores the given references without copying, so the caller's collections and this
        /// wrapper see each other's edits; nothing is checked here, so a bad id only shows up on
        /// the first property access.
        /// </summary>
        public i_SMod(int id, List<m_SModMng.OPSTRM> opstrm, Dictionary<int, List<int>> tsep, Dictionary<int, List<int>> para, Dictionary<int, Dictionary<string, List<string>>> matr_prop, Dictionary<int, Dictionary<string, List<string>>> justMatr_prop, Dictionary<int, Dictionary<string, List<string>>> justNotMatr_prop, Dictionary<int, Dictionary<string, List<string>>> matr_graf, List<bool> added_status, List<bool> deleted_status, List<bool> modified_status)
        {
            _id = id;
            _opstrm = opstrm;
            _tsep = tsep;
            _para = para;
            _matr_prop = matr_prop;
            _justMatr_prop = justMatr_prop;
            _justNotMatr_prop = justNotMatr_prop;
            _matr_graf = matr_graf;
            _added = added_status;
            _deleted = deleted_status;
            _modified = modified_status;
        }

        public Dictionary<string, List<string>> SMod
        {
            // The getter throws KeyNotFoundException when the dictionary has no entry for the id,
            // while the setter adds or replaces that entry and leaves the change flags alone.
            get { return _matr_prop[_id]; }
            set { _matr_prop[_id] = value; }
        }

        public Dictionary<string, List<string>> justSMod
        {
            get { return _justMatr_prop[_id]; }
            set { _justMatr_prop[_id] = value; }
        }
        public Dictionary<string, List<string>> justNotSMod
        {
            get { return _justNotMatr_prop[_id]; }
            set { _justNotMatr_prop[_id] = value; }
        }

        public Dictionary<string, List<string>> GRas
        {
            get { return _matr_graf[_id]; }
            set { _matr_graf[_id] = value; }
        }

        public List<int> Atsep
        {
            get { return _tsep[_id]; }
            set { _tsep[_id] = value; }
        }

        public List<int> Apara
        {
            get { return _para[_id]; }
            set { _para[_id] = value; }
        }

        //Управление контролем состояния мода
        public bool deleted
        {
            get
            {
                // The list indexer throws ArgumentOutOfRangeException unless id is at least zero
                // and below Count, e.g. id 3 needs at least four flags.
                return _deleted[_id];
            }
            set
            {
                _deleted[_id] = value;
            }
        }

        public bool modified
        {
            get
            {
                return _modified[_id];
            }
            set
            {
                _modified[_id] = value;
            }
        }

        public bool added
        {
            get
            {
                return _added[_id];
            }
            set
            {
                _added[_id] = value;
            }
        }

        //Управление флагами сразу для новых мод (их состояния не имеют значения)
        public void SetActions(bool done)
        {
            // Sets all three flags to one value, e.g. SetActions(false) clears deleted, modified
            // and added together.
            deleted = done;
            modified = done;
            added = done;
        }

        //Ш.W (седьмой слой)
        public int kwkon
        {
            // Assigning a field of the list element compiles only because OPSTRM is a reference
            // type, so the setter changes the object held in the shared list.
            get { return _opstrm[_id].kwkon; }
            set
            {
                // An entry still flagged as added stays only added; otherwise any write, even of
                // the value already held, marks it modified before storing, e.g. added false and
                // kwkon set to 4 gives modified true and kwkon 4.
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].kwkon = value;
            }
        }

        public int adkon
        {
            get { return _opstrm[_id].adkon; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].adkon = value;
            }
        }

        public int ngkon
        {
            get { return _opstrm[_id].ngkon; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].ngkon = value;
            }
        }

        //mod (восьмой слой)
        public string tpsmod
        {
            get { return _opstrm[_id].tpsmod; }
            set
            {
                // Same rule as kwkon: the flag is set first, then the value is stored.
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].tpsmod = value;
            }
        }

        public int dlsmod
        {
            get { return _opstrm[_id].dlsmod; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].dlsmod = value;
            }
        }

        public int adsmod
        {
            get { return _opstrm[_id].adsmod; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].adsmod = value;
            }
        }

        //Пар(о)_6,7 (девятый слой)
        public int dlpara
        {
            get { return _opstrm[_id].dlpara; }
            set
            {
                // The flag check reads _added and the write goes to _modified, so both lists must
                // be long enough for the id.
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].dlpara = value;
            }
        }

        public int adpar
        {
            get { return _opstrm[_id].adpar; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].adpar = value;
            }
        }

        //Ts_Emb (десятый слой)
        public int dltsep
        {
            get { return _opstrm[_id].dltsep; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].dltsep = value;
            }
        }

        public int adtsep
        {
            get { return _opstrm[_id].adtsep; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].adtsep = value;
            }
        }

        //GRas(одиннадцатый слой)
        public int dlgras
        {
            get { return _opstrm[_id].dlgras; }
            set
            {
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].dlgras = value;
            }
        }

        public int adgras
        {
            get { return _opstrm[_id].adgras; }
            set
            {
                // Every OPSTRM setter in this class follows this flag-then-store order, so each
                // shares the same index requirements on _opstrm, _added and _modified.
                if (!added)
                {
                    modified = true;
                }
                _opstrm[_id].adgras = value;
            }
        }
    }
}
