/*
 * Holds one parameter's stored values: a float with its _sav companion, a text with its _sav
 * companion, a link id, and the added, modified and deleted flags used for change tracking.
 */
using System;

namespace BririNia
{
    [Serializable]
    public class c_Parameter_value
    {
        public int id_par_iden { get; set; }
        public int type { get; set; }
        public int id_wwpar { get; set; }
        public float value_f { get; set; }
        public float value_f_sav { get; set; }
        public string value_t { get; set; }
        public string value_t_sav { get; set; }
        public bool added { get; set; }
        public bool modified { get; set; }
        public bool deleted { get; set; }

        /// <summary>
        /// A new value starts as type 1 with link id -1, both floats at 1234.567f, both texts empty
        /// and all three flags false.
        /// </summary>
        public c_Parameter_value(int id_par_iden)
        {
            this.id_par_iden = id_par_iden;
            this.type = 1;
            this.id_wwpar = -1;
            this.value_f = 1234.567f;
            this.value_f_sav = 1234.567f;
            this.value_t = "";
            this.value_t_sav = "";
            this.added = false;
            this.modified = false;
            this.deleted = false;
        }
    }
}
