/*
 * Stores one kontur record as a serializable object: an id, a name, an eight-character metka, a
 * group id fixed at construction, the opkon number and value range, a wwkon value and three
 * boolean flags. Each lowercase property reads and writes its underscore-prefixed backing
 * property. Only metka adds a rule: it cuts longer input to eight characters.
 */
using System;
using System.Collections.Generic;

namespace BririNia
{
    [Serializable]
    public class c_Kontur
    {
        public int _id { get; set; }
        public string _name { get; set; }
        public string _metka { get; set; } //Original Maximum Length: 8
        public int _grkon_id { get; set; }
        public int _opkon_n_par { get; set; }
        public float _opkon_val_from { get; set; }
        public float _opkon_val_to { get; set; }
        public int _wwkon { get; set; }
        public bool _value_kontur { get; set; }
        public bool _value_savkon { get; set; }
        public bool _value_svkntr { get; set; }

        /// <summary>
        /// Starts with id -1, empty strings and zeros, and the three bool flags keep their default
        /// false. The group id can only be supplied here, since grkon_id has no setter.
        /// </summary>
        public c_Kontur(int grkon_id)
        {
            _id = -1;
            _name = "";
            _metka = "";
            _grkon_id = grkon_id;
            _opkon_n_par = 0;
            _opkon_val_from = 0f;
            _opkon_val_to = 0f;
            _wwkon = 0;
        }

        public int id
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }

        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        public string metka
        {
            get { return _metka; }
            set
            {
                // Longer input keeps its first eight characters, so "ABCDEFGHIJ" becomes
                // "ABCDEFGH". Input of eight characters or fewer is stored as given.
                if (value.Length > 8)
                {
                    _metka = value.Remove(8);
                }
                else
                {
                    _metka = value;
                }
            }
        }

        public int grkon_id
        {
            get { return _grkon_id; }
        }

        public int opkon_n_par
        {
            get { return _opkon_n_par; }
            set
            {
                _opkon_n_par = value;
            }
        }

        public float opkon_val_from
        {
            get { return _opkon_val_from; }
            set
            {
                _opkon_val_from = value;
            }
        }

        public float opkon_val_to
        {
            get { return _opkon_val_to; }
            set
            {
                _opkon_val_to = value;
            }
        }

        public int wwkon
        {
            get { return _wwkon; }
            set
            {
                _wwkon = value;
            }
        }

        /// <summary>
        /// A new record reports false for this flag and for value_savkon and value_svkntr until a
        /// caller sets them, because the constructor does not assign them.
        /// </summary>
        public bool value_kontur
        {
            get { return _value_kontur; }
            set
            {
                _value_kontur = value;
            }
        }

        public bool value_savkon
        {
            get { return _value_savkon; }
            set
            {
                _value_savkon = value;
            }
        }

        public bool value_svkntr
        {
            get { return _value_svkntr; }
            set
            {
                _value_svkntr = value;
            }
        }
    }
}
