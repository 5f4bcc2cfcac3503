/*
 * Keeps a single element reference until it is replaced: SetDragDropElem stores one (null clears
 * it), HasDragDropElem tests for one, and GetDragDropElem returns it, or null if there is none.
 */
namespace BririNia.FW {
    public class BririNiaDragDropMng {
        i_Element dragged_elem;

        public BririNiaDragDropMng() {
            dragged_elem = null;
        }

        public void SetDragDropElem(i_Element elem) {
            dragged_elem = elem;
        }

        public bool HasDragDropElem() {
            if (dragged_elem != null) {
                return true;
            }
            return false;
        }

        public i_Element GetDragDropElem() {
            return dragged_elem;
        }
    }
}
