/*
 * Presents a c_Kontur together with its group name for display, and every editable property writes
 * straight through to the wrapped record. DisplayName sets the label a property grid or bound view
 * shows. Browsable(false) hides group_id, the SAVKON and SVKNTR flags and the opkon settings from
 * such views.
 */
using System;
using System.ComponentModel;


namespace BririNia
{
    [Serializable]
    public class i_Kontur
    {
        private c_Kontur _kontur;
        private string _group_name;

        /// <summary>
        /// Keeps the c_Kontur reference, so edits made through this wrapper change the record that
        /// was passed in. group_name is only a stored label and is not checked against the record's
        /// group id.
        /// </summary>
        public i_Kontur(c_Kontur kontur, string group_name)
        {
            _kontur = kontur;
            _group_name = group_name;
        }

        [DisplayName("ID")]
        public int id
        {
            get { return _kontur.id; }
            set { _kontur.id = value; }
        }

        [DisplayName("Значение")]
        public bool value_kontur
        {
            get { return _kontur.value_kontur; }
            set { _kontur.value_kontur = value; }
        }

        [DisplayName("Метка")]
        public string metka
        {
            get { return _kontur.metka; }
            // Writing goes through c_Kontur.metka, so text over eight characters is cut to its
            // first eight.
            set { _kontur.metka = value; }
        }

        [DisplayName("Имя")]
        public string name
        {
            get { return _kontur.name; }
            set { _kontur.name = value; }
        }

        [DisplayName("Идентификатор группы")]
        [Browsable(false)]
        public int group_id
        {
            get { return _kontur.grkon_id; }
        }

        [DisplayName("Имя группы")]
        public string group_name
        {
            // group_name has no setter, so it can only change by building a new wrapper.
            get { return _group_name; }
        }

        [DisplayName("SAVKON")]
        [Browsable(false)]
        public bool value_savkon
        {
            get { return _kontur.value_savkon; }
            set { _kontur.value_savkon = value; }
        }

        [DisplayName("SVKNTR")]
        [Browsable(false)]
        public bool value_svkntr
        {
            get { return _kontur.value_svkntr; }
            set { _kontur.value_svkntr = value; }
        }

        [DisplayName("opkon_n_par")]
        [Browsable(false)]
        public int opkon_n_par
        {
            get { return _kontur.opkon_n_par; }
            set { _kontur.opkon_n_par = value; }
        }

        [DisplayName("opkon_val_from")]
        [Browsable(false)]
        public float opkon_val_from
        {
            get { return _kontur.opkon_val_from; }
            set { _kontur.opkon_val_from = value; }
        }

        [DisplayName("opkon_val_to")]
        [Browsable(false)]
        public float opkon_val_to
        {
            get { return _kontur.opkon_val_to; }
            set { _kontur.opkon_val_to = value; }
        }

        [DisplayName("Ссылка")]
        public int wwkon
        {
            get { return _kontur.wwkon; }
            set { _kontur.wwkon = value; }
        }
    }
}
