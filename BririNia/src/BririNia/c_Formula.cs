/*
 * Holds one formula string in a serializable object; the formula property reads and writes the
 * same _formula backing property.
 */
using System;

namespace BririNia
{
    [Serializable]
    public class c_Formula
    {
        public string _formula { get; set; }

        public c_Formula(string formula)
        {
            _formula = formula;
        }

        public string formula
        {
            get { return _formula; }
            set
            { _formula = value; }
        }
    }
}
