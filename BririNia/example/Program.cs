using System;
using System.Collections.Generic;
using System.IO;
using BririNia;
using BririNia.FW;
using obdera.spm.db;

namespace BririNiaExample
{
    /// <summary>
    /// Пример вызывающей программы библиотеки: открывает модель .spb (сделанную командой spm exp spb),
    /// печатает дерево элементов, правит модель, сохраняет ее в копию файла (*.edited.spb, исходный файл
    /// не меняется), открывает копию и печатает еще раз, затем печатает декомпиляцию корневого элемента
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exit code 1 for a missing argument or a path that does not exist; nothing is read or
            // written.
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("Использование: BririNiaExample <файл модели .spb>");
                return 1;
            }
            string file = args[0];

            BririNia.BririNia model = new BririNia.BririNia();
            model.loadFromSPB(file);
            Console.WriteLine("=== Модель " + file);
            PrintTree(model, 1, 0);

            // Удаляем последний дочерний элемент корня и первый параметр корня
            i_Element root = model.GetElem(1);
            // Precondition: the root (id 1) has at least one child and at least one parameter; the
            // edits below do not check for either.
            int last_child = root.AchildID[root.AchildID.Count - 1];
            Console.WriteLine("--- Удаляем элемент " + model.GetElem(last_child).metka);
            model.m_ElemMng.DelElem(last_child);
            // The first key is taken in the enumeration order of AparameterID.Keys.
            string par_name = new List<string>(root.AparameterID.Keys)[0];
            Console.WriteLine("--- Удаляем параметр " + par_name + " (код " + root.delPar(par_name, true) + ")");

            // Добавляем элемент с параметром, формулой и связью с первым дочерним элементом корня
            int new_id = model.AddElem("Пластина", "plate", 1);
            i_Element plate = model.GetElem(new_id);
            plate.metka = "N1";
            plate.type = 'k';
            plate.addPar("t", "12.5", 1, "толщина", -1, false, true);
            plate.addFor("t=2*5");
            // GetElem(1, 1) addresses a child of element 1 by its local id and is evaluated after
            // the deletion above; addMS is called on the root, and the next line attaches an entry
            // to the id it returns.
            int ms_id = model.GetElem(1).addMS(new_id, model.GetElem(1, 1).id);
            // spmMSaction values are numbered from undefined = 0, so shiftX is passed as 1.
            model.m_MS.GetMS(ms_id).addPMS((int)spmMSaction.shiftX, 0, 25f);
            Console.WriteLine("--- Добавили элемент N1 (параметр t, формула t=2*5, связь с " + model.GetElem(1, 1).metka + ")");

            // Запись идет в разделы существующего файла, поэтому сохраняем в его копию
            string edited = Path.ChangeExtension(file, ".edited.spb");
            // ChangeExtension replaces only the last extension, so model.spb becomes
            // model.edited.spb; overwrite is true, so a copy left by an earlier run is replaced.
            File.Copy(file, edited, true);
            model.saveToSPB(edited);
            Console.WriteLine("--- Сохранили " + edited);

            BririNia.BririNia reopened = new BririNia.BririNia();
            reopened.loadFromSPB(edited);
            Console.WriteLine("=== Модель после сохранения и повторного открытия");
            PrintTree(reopened, 1, 0);

            // Resolved against AppContext.BaseDirectory, not the current directory.
            string ini = Path.Combine(AppContext.BaseDirectory, "BririNiaDecomp.ini");
            BririNiaDecomp decomp = new BririNiaDecomp(reopened, new obdera.tools.dataSettings(ini));
            Console.WriteLine("=== Декомпиляция корневого элемента (RTF)");
            Console.WriteLine(decomp.DoDecomp(1));
            return 0;
        }

        /// <summary> Печатает элемент с параметрами, формулами и связями, затем его дочерние элементы </summary>
        private static void PrintTree(BririNia.BririNia model, int id, int level)
        {
            // Four spaces per level: the root prints flush and a grandchild with 8 spaces.
            string indent = new string(' ', level * 4);
            i_Element el = model.GetElem(id);
            Console.WriteLine(indent + el.metka + " [" + el.spec + "] " + el.name + " тип=" + el.type);
            foreach (KeyValuePair<string, int> p in el.AparameterID)
            {
                i_Parameter par = model.GetPar(p.Value);
                // A linkID above zero marks a linked parameter and prints the name of the
                // parameter it points to.
                string link = par.linkID > 0 ? " <- " + model.GetPar(par.linkID).name : "";
                Console.WriteLine(indent + "  параметр " + par.name + " = " + par.value_smart + link);
            }
            foreach (string formula in el.Aformula.Keys)
            {
                Console.WriteLine(indent + "  формула " + formula);
            }
            foreach (int ms_id in model.m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids()[id])
            {
                i_MS ms = model.m_MS.GetMS(ms_id);
                string items = "";
                foreach (i_PMS pms in model.m_MS.GetPMS(ms_id))
                {
                    items += " [" + pms.type + "]=" + pms.value;
                }
                // Each entry prints the id_to element's metka, a dash, then the id_from element's
                // metka, followed by its typed values.
                Console.WriteLine(indent + "  связь " + Metka(model, ms.id_to) + "-" + Metka(model, ms.id_from) + items);
            }
            foreach (int child in el.AchildID)
            {
                PrintTree(model, child, level + 1);
            }
        }

        /// <summary>
        /// Returns "?" when GetElem gives null, so an entry pointing at an element that is gone
        /// still prints.
        /// </summary>
        private static string Metka(BririNia.BririNia model, int id)
        {
            i_Element el = model.GetElem(id);
            return el != null ? el.metka : "?";
        }
    }
}
