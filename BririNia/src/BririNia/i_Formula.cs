/*
 * Pairs a c_Formula with an id. The formula property reads and writes through to that c_Formula,
 * while the id is fixed at construction.
 */
using System;

namespace BririNia
{
    [Serializable]
    public class i_Formula
    {
        private c_Formula _formula;
        private int _formula_id;

        public i_Formula(c_Formula formula, int formula_id)
        {
            _formula = formula;
            _formula_id = formula_id;
        }

        public string formula
        {
            get { return _formula.formula; }
            set { _formula.formula = value; }
        }
        public int id
        {
            get { return _formula_id; }
        }

    }
}
