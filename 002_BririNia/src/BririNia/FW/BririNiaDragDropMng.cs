namespace BririNia.FW {
    public class BririNiaDragDropMng {
        i_Element draged_elem;

        public BririNiaDragDropMng() {
            draged_elem = null;
        }

        public void SetDragDropElem(i_Element elem) {
            draged_elem = elem;
        }

        public bool HasDragDropElem() {
            if (draged_elem != null) {
                return true;
            }
            return false;
        }

        public i_Element GetDragDropElem() {
            return draged_elem;
        }
    }
}
