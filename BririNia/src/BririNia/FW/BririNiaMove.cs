/*
 * Relinks siblings within one parent's chain. MoveLastAfter puts the moving element right after a
 * given sibling, and MoveLastBefore puts it right before one, updating the parent's sled when the
 * target is first. Both start by setting the moving element's predecessor's spsled to 0, so the
 * moving element is expected to be the last in the chain and to have a predecessor.
 */
namespace BririNia.FW {
    public class BririNiaMove {

        public BririNiaMove() {

        }

        /// <summary>
        /// For chain A-B-C-D, moving D after A gives A-D-B-C. When the target is already last
        /// (spsled &lt;= 0), nothing changes.
        /// </summary>
        public void MoveLastAfter(BririNia cur_base, int movingElemID, int afterElemID) {
            i_Element movingElem = cur_base.GetElem(movingElemID);
            i_Element baseElem = cur_base.GetElem(afterElemID);

            bool needDisallow = false;
            if (baseElem.spsled <= 0) {
                needDisallow = true;
            }

            if (!needDisallow) {
                cur_base.GetElem(movingElem.sppred).spsled = 0;
                movingElem.sppred = baseElem.id;
                movingElem.spsled = baseElem.spsled;
                cur_base.GetElem(movingElem.sppred).spsled = movingElem.id;
                if (movingElem.spsled > 0) {
                    cur_base.GetElem(movingElem.spsled).sppred = movingElem.id;
                }

            }
        }

        public void MoveLastBefore(BririNia cur_base, int movingElemID, int beforeElemID) {
            i_Element movingElem = cur_base.GetElem(movingElemID);
            i_Element baseElem = cur_base.GetElem(beforeElemID);

            bool first_elem = false;
            // The target counts as first when its parent's sled points to it; in that case the
            // moving element becomes the new head.
            if (cur_base.GetElem(baseElem.pred).sled == baseElem.id) {
                first_elem = true;
            }

            if (!first_elem) {
                // For chain A-B-C-D, moving D before C gives A-B-D-C.
                cur_base.GetElem(movingElem.sppred).spsled = 0;
                movingElem.sppred = baseElem.sppred;
                movingElem.spsled = baseElem.id;
                cur_base.GetElem(movingElem.sppred).spsled = movingElem.id;
                cur_base.GetElem(movingElem.spsled).sppred = movingElem.id;
            } else {
                cur_base.GetElem(movingElem.sppred).spsled = 0;
                movingElem.sppred = 0;
                movingElem.spsled = baseElem.id;
                cur_base.GetElem(movingElem.spsled).sppred = movingElem.id;
                cur_base.GetElem(baseElem.pred).sled = movingElem.id;
            }

        }
    }
}
