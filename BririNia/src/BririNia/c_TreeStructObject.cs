using System;

namespace BririNia
{
    /// <summary>
    /// 16.03.12
    /// Локально обработанный класс "Дерево (фрагмента) изделия (списка аналогов объектов / Аналоги свойств объекта)",
    /// несет метки добавленных/измененных/удаленных данных
    /// </summary>
    [Serializable]
    public class c_TreeStructObject
    {
        public int sled { get; set; }
        public int pred { get; set; }
        public int spsled { get; set; }
        public int sppred { get; set; }
        public string name { get; set; }
        public string metka { get; set; }
        public char type { get; set; }
        public char telo { get; set; }
        public int nran { get; set; }
        public int resh { get; set; }
        public bool added { get; set; }
        public bool modified { get; set; }
        public bool deleted { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="analog_identificator">Идентификатор аналога СПМ элемента дерева</param>
        /// <param name="parent_identificator">Идентификатор родительского элемента</param>
        /// <param name="name">Имя элемента</param>
        public c_TreeStructObject(int analog_identificator, int parent_identificator, string name) 
        {
            this.sled = -1;
            this.pred = parent_identificator;
            this.spsled = -1;
            this.sppred = -1;
            this.name = name;
            this.metka = "metka";
            this.type = '-';
            this.telo = '+';
            this.nran = analog_identificator;
            this.resh = 0;
            this.added = false;
            this.modified = false;
            this.deleted = false;
        }
    }


}
