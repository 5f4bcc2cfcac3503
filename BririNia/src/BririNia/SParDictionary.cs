using System;
using System.Collections.Generic;

namespace BririNia
{
    /// <summary>
    /// Словарь параметров элемента: имя параметра -> идентификатор значения параметра
    /// </summary>
    [Serializable]
    public class SParDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// Для каждого идентификатора значения (> 0) в порядке par_ids: имя идентификатора -> идентификатор значения; первое имя сохраняется
        /// </summary>
        public SParDictionary(List<c_Parameter_identification> idens, List<c_Parameter_value> values, List<int> par_ids)
        {
            foreach (int id in par_ids)
            {
                if (id <= 0)
                {
                    continue;
                }
                TKey name = (TKey)(object)idens[values[id].id_par_iden].name;
                if (!ContainsKey(name))
                {
                    Add(name, (TValue)(object)id);
                }
            }
        }
    }
}
