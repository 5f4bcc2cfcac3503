/*
 * Edits the element tree of a BririNia model. ChangeParent unlinks an element from its sibling
 * chain and appends it at the end of another parent's chain. CloneElem copies an element under a
 * given parent and then clones its children under the copy, recursively. Both work only through
 * GetElem and AddElem and the pred, sled, sppred and spsled fields.
 */
namespace BririNia.FW {
    public class BririNiaLegacy {

        public BririNiaLegacy() {

        }

        /// <summary>
        /// Moves element id to the end of new_parent's chain. Its old neighbours are joined to each
        /// other, and its old parent's sled moves on if it pointed to this element.
        /// </summary>
        public void ChangeParent(BririNia data, int id, int new_parent) {
            int last_el_in_new_parent = -1;
            // Finds the last child of new_parent, which becomes the new predecessor of the moved
            // element.
            for (int i = data.GetElem(new_parent).sled; i > 0; i = data.GetElem(i).spsled) {
                if (i != id) { // сам элемент (если он уже у нового родителя) не может стать своим предыдущим
                    last_el_in_new_parent = i;
                }
            }

            i_Element iel = data.GetElem(id);
            if (iel.sppred > 0) {
                data.GetElem(iel.sppred).spsled = iel.spsled;
            }
            if (iel.spsled > 0) {
                data.GetElem(iel.spsled).sppred = iel.sppred;
            }
            if (data.GetElem(iel.pred).sled == iel.id) {
                data.GetElem(iel.pred).sled = iel.spsled;
            }

            // An element with no siblings leaves its old parent with sled 0, even when spsled held
            // -1.
            if (iel.sppred <= 0 && iel.spsled <= 0) {
                data.GetElem(iel.pred).sled = 0;
            }

            iel.pred = new_parent;

            if (last_el_in_new_parent > 0) {
                data.GetElem(last_el_in_new_parent).spsled = id;
                iel.sppred = last_el_in_new_parent;
            } else {
                data.GetElem(new_parent).sled = id;
                iel.sppred = 0;
            }
            iel.spsled = 0;
            // Marks the element as modified after the move and calls SetActions(false) on it.
            iel.SetActions(false);
            iel.modified = true;
        }


        /// <summary>
        /// Returns the id of the new copy. Name, spec, type and telo are taken from the original,
        /// and each child in AchildID is cloned under the copy.
        /// </summary>
        public int CloneElem(BririNia data, int id, int new_parent) {
            i_Element orig = data.GetElem(id);
            int new_id = data.AddElem(orig.name, orig.spec, new_parent);
            i_Element clone = data.GetElem(new_id);
            clone.type = orig.type;
            clone.telo = orig.telo;
            foreach (int i in orig.AchildID) { // дочерние до добавления копии (копия в самого себя не копируется снова)
                CloneElem(data, i, new_id);
            }

            return (new_id);
        }
    }
}
