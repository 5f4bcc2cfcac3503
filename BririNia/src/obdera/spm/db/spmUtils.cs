/*
 * Builds a name-to-float map of one element's parameters from a loaded spmDB, joining the PAR and
 * IDEN sections through start offsets stored in STPAR and STPRAN.
 */
using System;
using System.Collections.Generic;

namespace obdera.spm.db
{
    public static class spmUtils
    {
        /// <param name="globalElementID">index of element in ELEM razdel</param>
        /// <param name="includeUnDefined">ON if yso desire values with ValueUndefined as name=0 in Dictionary <string,Single></param>
        public static Dictionary<string, Single> GetParametersFloatValues(spmDB db, int globalElementID, bool includeUnDefined)
        {
            Dictionary<string, Single> result = new Dictionary<string, Single>();
            int ranNo = spmDBManager.GetIntValue(db, "NRAN", globalElementID);
            //no 0, item count
            List<int> stpars = spmDBManager.GetIntArrayValue(db, "STPAR", globalElementID);
            List<int> stpranes = spmDBManager.GetIntArrayValue(db, "STPRAN", ranNo);
            // Here stpars[1] is the first PAR index and stpranes[1] the first IDEN index; both
            // lists need two entries or indexing throws. Example: stpars 3,10 and stpranes 3,40
            // pair PAR 10 to 12 with IDEN 40 to 42.
            for (int i = 0; i < stpars[0]; i++)
            {
                int indexPAR = stpars[1] + i;
                int indexPRAN = stpranes[1] + i;
                string code = spmDBManager.GetStringValue(db, "IDEN", indexPRAN);
                Single val = spmDBManager.GetFloatValue(db, "PAR", indexPAR);
                // The first name wins; later duplicates are skipped.
                if (!result.ContainsKey(code))
                {
                    if (includeUnDefined)
                    {
                        result.Add(code, val);
                    }
                    else
                    {
                        if(!spmDBManager.GetBoolValue(db,"PARUNDEF", indexPAR))
                            result.Add(code, val);
                    }
                }
            }
            return result;
        }
    }
}
