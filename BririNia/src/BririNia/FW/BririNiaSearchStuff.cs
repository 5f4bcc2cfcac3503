/*
 * Looks up a parameter by name on an element and then on each pred ancestor in turn. It returns
 * the first value_smart it finds, or "" when it reaches an element whose pred is zero or below.
 */
namespace BririNia.FW {
    public static class BririNiaSearchStuff {
        public static string GetParValueFromElToRoot(i_Element startSearchElem, string parName) {
            string retVal = "";
            if (startSearchElem.AparameterID.ContainsKey(parName)) {
                retVal = startSearchElem.GetBririNia().GetPar(startSearchElem.AparameterID[parName]).value_smart;
            } else {
                if (startSearchElem.pred > 0) {
                    retVal = GetParValueFromElToRoot(startSearchElem.GetBririNia().GetElem(startSearchElem.pred), parName);
                }
            }

            return retVal;
        }
    }
}
