/*
 * Wraps a c_MS with its own id and forwards id_from and id_to to it. Adding and deleting PMS
 * entries is passed, together with this id, to subscribers of eAdding_PMS and eDeleting_PMS. Each
 * method returns the handler's result, or -10 if nobody is subscribed.
 */
using System;

namespace BririNia
{
    [Serializable]
    public class i_MS
    {
        public c_MS _MS { get; set; }
        public int _id { get; set; }
        public i_MS(int id_ms, c_MS MS)
        {
            _MS = MS;
            _id = id_ms;
        }

        public int id
        {
            get { return _id; }

        }

        public int id_from
        {
            get { return _MS.id_from; }
            set { _MS.id_from = value; }
        }

        public int id_to
        {
            get { return _MS.id_to; }
            set { _MS.id_to = value; }
        }


        public event eAdding_PMSDelegate eAdding_PMS;
        public event eDeleting_PMSDelegate eDeleting_PMS;

        public delegate int eAdding_PMSDelegate(int ms_id, int type, int wwpms, float value);
        public delegate int eDeleting_PMSDelegate(int ms_id, int pms_nom);

        public int addPMS(int type)
        {
            int ret = -10;
            // The short form fills in wwpms -1 and value 1234.567f. These are the same values a
            // new c_Parameter_value uses for its link id and float.
            if (eAdding_PMS != null) { ret = eAdding_PMS(_id, type, -1, 1234.567f); }
            return ret;
        }

        public int deletePMS(int pms_nom)
        {
            int ret = -10;
            if (eDeleting_PMS != null) { ret = eDeleting_PMS(_id, pms_nom); }
            return ret;
        }

        public int addPMS(int type, int wwpms, float value)
        {
            int ret = -10;
            if (eAdding_PMS != null) { ret = eAdding_PMS(_id, type, wwpms, value); }
            return ret;
        }


    }
}
