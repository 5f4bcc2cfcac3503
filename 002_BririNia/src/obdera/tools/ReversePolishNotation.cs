using System;
using System.Collections.Generic;

namespace obdera.tools
{
    public class ReversePolishNotation
    {
        public ReversePolishNotation(bool debug)
        {
        }

        public decimal GetResult(string expression, Dictionary<string, string> values)
        {
            throw new NotImplementedException();
        }
    }
}
