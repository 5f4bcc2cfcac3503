/*
 * Pairs a fixed id with a c_PMS instance; type, value and wwpms read and write straight through to
 * that instance, so changes show to every other holder of the same object.
 */
using System;

namespace BririNia
{
    [Serializable]
    public class i_PMS
    {
        private c_PMS _PMS;
        private int _id;

        public i_PMS(int id_pms, c_PMS PMS)
        {
            _PMS = PMS;
            _id = id_pms;
        }

        public int id
        {
            get { return _id; }
        }

        public int type
        {
            get { return _PMS.type; }

            set { _PMS.type = value; }
        }

        public float value
        {
            get { return _PMS.value; }

            set { _PMS.value = value; }
        }

        public int wwpms
        {
            get { return _PMS.wwpms; }

            set { _PMS.wwpms = value; }
        }
    }
}
