/*
 * A serializable record of one analog's data shared by its exemplars: id, spec, nomstm, the id of
 * its first exemplar and kolAN. Each value has a public underscore property and a plain-named
 * wrapper over it, and only the spec wrapper changes the value, cutting it to 64 characters.
 */
using System;
using System.Collections.Generic;


namespace BririNia
{
    /// <summary>
    /// 16.03.12
    /// Локально обработанный общий для всех экземпляров данный аналога класс "Объект / Аналог объекта СПМ".
    /// </summary>
    /// В сериализации класс должен быть [Serializable]
    /// https://msdn.microsoft.com/ru-ru/library/ms228388(v=vs.110).aspx
    [Serializable]
    public class c_Object_common
    {
        public int _id {get; set;}
        public string _spec { get; set; }
        public int _nomstm { get; set; }
        public int _id_of_first_exemplar { get; set; }
        public float _kolAN { get; set; }

        public c_Object_common(int analog_id, string special_name)
        {
            _id = analog_id;
            // The constructor sets id_of_first_exemplar to -1 and writes _spec directly, so a
            // longer special_name is not cut here.
            _id_of_first_exemplar = -1;
            _spec = special_name;
            _kolAN = 0.0f;
            _nomstm = 0;
        }

        public string spec
        {
            get { return _spec; }
            set
            {
                // Remove(64) keeps characters 0 to 63: a 70-character value is stored as its first
                // 64.
                if (value.Length <= 64) _spec = value;
                else _spec = value.Remove(64);
            }
        }

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int id_of_first_exemplar
        {
            get { return _id_of_first_exemplar; }
            set { _id_of_first_exemplar = value; }
        }

        public float kolAN
        {
            get { return _kolAN; }
            set { _kolAN = value; }
        }

        public int nomstm
        {
            get { return _nomstm; }
            set { _nomstm = value; }
        }

    }
}
