/*
 * Holds a serializable record of an integer type, an integer wwpms and a float value, all set
 * together by the constructor. Each lowercase property reads and writes its underscore-prefixed
 * backing property.
 */
using System;

namespace BririNia
{
    [Serializable]
    public class c_PMS
    {
        public int _type { get; set; }
        public int _wwpms { get; set; }
        public float _value { get; set; }

        public c_PMS(int type, int wwpms, float value)
        {
            _type = type;
            _wwpms = wwpms;
            _value = value;
        }

        public int type
        {
            get { return _type; }
            set
            {
                _type = value;
            }
        }

        public int wwpms
        {
            get { return _wwpms; }
            set
            {
                _wwpms = value;
            }
        }

        public float value
        {
            get { return _value; }
            set
            {
                _value = value;
            }
        }
    }
}
