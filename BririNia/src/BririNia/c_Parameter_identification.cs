/*
 * Describes a parameter by name, type, comment and control flag. A new one starts as type 1 with
 * an empty comment and control off.
 */
using System;

namespace BririNia
{
    [Serializable]
    public class c_Parameter_identification
    {
        public string name { get; set; }
        public int type { get; set; }
        public string comment { get; set; }
        public bool control { get; set; }

        public c_Parameter_identification(string name)
        {
            this.name = name;
            this.type = 1;
            this.comment = "";
            this.control = false;
        }
    }
}
