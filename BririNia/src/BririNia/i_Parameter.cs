/*
 * Presents one parameter as a single editable object. It combines an entry of a shared
 * identification list, selected by _par_iden_id, with an entry of a shared value list, selected by
 * _par_id. Identification fields (name, type, comment, control) and value fields (numbers, texts,
 * link id) are read and written in place in those lists, and the change flags are kept on the
 * value entry. Each setter marks the parameter modified when it is not flagged added and the new
 * value differs.
 */
using System;
using System.Collections.Generic;
using obdera.tools;

namespace BririNia
{
    [Serializable]
    public class i_Parameter
    {
        private List<c_Parameter_identification> _parameter_iden;
        private List<c_Parameter_value> _parameter_value; 
        private int _par_id;
        private int _par_iden_id;

        /// <summary>
        /// Both indexes must lie inside their lists. The lists are stored as references, so changes
        /// made here show up for every other holder of them.
        /// </summary>
        public i_Parameter(int par_id, int par_iden_id, List<c_Parameter_identification> parameter_iden, List<c_Parameter_value> parameter_value)
        {
            _par_id = par_id;
            _par_iden_id = par_iden_id;
            _parameter_iden = parameter_iden;
            _parameter_value = parameter_value;
        }

        public int ID
        {
            // ID is the value-list index that all value-side properties and the flags use.
            get { return _par_id; }
        }

        public string name
        {
            get { return _parameter_iden[_par_iden_id].name; }
            set
            {
                if (added == false && _parameter_iden[_par_iden_id].name != value) modified = true;
                _parameter_iden[_par_iden_id].name = value;
            }
        }

        public string value_smart
        {
            get
            {
                // Type 4 shows value_t. Any other type formats value_f with #0.#########, so 2.5f
                // shows as "2.5" and 3f as "3", with no trailing decimals.
                if(_parameter_iden[_par_iden_id].type != 4) {
                    return String.Format("{0:#0.#########}", _parameter_value[_par_id].value_f);
                }
                else return _parameter_value[_par_id].value_t;
            }
            set
            {
                // The text is parsed before the type is checked, so parsing also happens for a
                // type 4 parameter whose result is then unused.
                float temp = ParseManager.ParseFloat(1234.567f, value);
                // The comparison follows the type: trimmed text against value_t for type 4, parsed
                // float against value_f otherwise. For example, input "  abc " equals a stored
                // "abc" and marks no change.
                if (added == false && (_parameter_iden[_par_iden_id].type == 4 ? _parameter_value[_par_id].value_t != value.Trim() : _parameter_value[_par_id].value_f != temp)) modified = true;
                
                if (_parameter_iden[_par_iden_id].type == 4) {
                    _parameter_value[_par_id].value_t = value.Trim();
                }
                else _parameter_value[_par_id].value_f = temp;
            }
        }
        public string value
        {
            // value always works on value_f whatever the type. valueTxt and valueTxtDef always
            // work on the text fields and trim their input.
            get { return String.Format("{0:#0.#########}", _parameter_value[_par_id].value_f); }
            set {
                float temp = ParseManager.ParseFloat(1234.567f, value);
                if (added == false && _parameter_value[_par_id].value_f != temp) modified = true;
                _parameter_value[_par_id].value_f = temp;
            }
        }
        public string valueTxt
        {
            get { return _parameter_value[_par_id].value_t; }
            set { 
                if (added == false && _parameter_value[_par_id].value_t != value.Trim()) modified = true;
                _parameter_value[_par_id].value_t = value.Trim();
            }
        }
        public string valueTxtDef
        {
            get { return _parameter_value[_par_id].value_t_sav; }
            set {
                if (added == false && _parameter_value[_par_id].value_t_sav != value.Trim()) modified = true;
                _parameter_value[_par_id].value_t_sav = value.Trim();
            }
        }
        public string valueDef
        {
            // Uses plain ToString rather than the #0.######### format of value, so very large
            // numbers can print differently: 1e20f gives "1E+20" here but a full digit string
            // there.
            get { return _parameter_value[_par_id].value_f_sav.ToString() ?? ""; }
            set {
                float temp = ParseManager.ParseFloat(1234.567f, value);
                if (added == false && _parameter_value[_par_id].value_f_sav != temp) modified = true;
                _parameter_value[_par_id].value_f_sav = temp;
            }
        }
        public string comment
        {
            get { return _parameter_iden[_par_iden_id].comment; }
            set {
                if (added == false && _parameter_iden[_par_iden_id].comment != value) modified = true;
                _parameter_iden[_par_iden_id].comment = value;
            }
        }

        public int type
        {
            get { return _parameter_iden[_par_iden_id].type; }
            set {
                if (added == false && _parameter_iden[_par_iden_id].type != value) modified = true;
                _parameter_iden[_par_iden_id].type = value;
            }
        }

        public bool control
        {
            get { return _parameter_iden[_par_iden_id].control; }
            set {
                if (added == false && _parameter_iden[_par_iden_id].control != value) modified = true;
                _parameter_iden[_par_iden_id].control = value;
            }
        }

        public int linkID
        {
            get { return _parameter_value[_par_id].id_wwpar; }
            set {
                if (added == false && _parameter_value[_par_id].id_wwpar != value) modified = true;
                _parameter_value[_par_id].id_wwpar = value;
            }
        }

        /// <summary>
        /// These flags live on the value entry, so a change to an identification field, such as a
        /// new name, is also recorded as modified there.
        /// </summary>
        public bool deleted
        {
            get { return _parameter_value[_par_id].deleted; }
            set {
                _parameter_value[_par_id].deleted = value;
            }
        }
        public bool modified
        {
            get { return _parameter_value[_par_id].modified; }
            set {
                _parameter_value[_par_id].modified = value;
            }
        }
        public bool added
        {
            get { return _parameter_value[_par_id].added; }
            set {
                _parameter_value[_par_id].added = value;
            }
        }
        /// <summary>
        /// Sets all three flags to one value. SetActions(false) clears them, so later edits count
        /// as modifications again.
        /// </summary>
        public void SetActions(bool done)
        {
            this.modified = done;
            this.added = done;
            this.deleted = done;
        }
    }
}
