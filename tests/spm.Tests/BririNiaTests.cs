/*
 * ExportedModel is an xUnit class fixture. Its constructor writes three spm sources and runs init,
 * trn and exp spb through one SpmRunner, which leaves spd/model.spd and spd/model.spb. Copy gives
 * each test a private copy of the .spb, and Open loads a file into a new BririNia. BririNiaTests
 * first compares a loaded model field by field against the .spd read through spmDBManager. It then
 * adds and deletes elements, parameters, formulas, contours, links and structure models, usually
 * checking the result after save and reopen.
 */
using BririNia;
using obdera.spm.db;
using obdera.tools;
using vsegmCS;

namespace spm.Tests;

/// <summary>
/// Модель, написанная для тестов библиотеки: переведена (spm trn) и выгружена в сегментную базу (spm exp spb)
/// </summary>
public sealed class ExportedModel : IDisposable
{
    /// <summary>
    /// The runner is shared by every test of a class using this fixture, so tests change only
    /// copies and never spd/model.spb itself.
    /// </summary>
    public SpmRunner Spm { get; } = new SpmRunner();

    public ExportedModel()
    {
        // Tests rely on these exact values: о1 of 100 and 50, E1.о2 linked to b, b=a*3, text
        // parameter c, and x=10, uz=90 on E1-E2.
        Spm.Write("model.spm", """
            +объект; код=model; тип=0; имя=Модель;
            +параметры; a=2; b=; c(т:+описание)='текст';
            +элементы;
            элемент=E1; код=box; имя=Ящик 1; о1=100; о2=b;
            элемент=E2; код=box; имя=Ящик 2; о1=50;
            элемент=E3; код=rod; имя=Стержень;
            +формулы; b=a*3;
            +положение; связь=E1-E2; x=10; uz=90;
            связь=0-E3; y=-b;
            """);
        Spm.Write("box.spm", "+объект; код=box; тип=k; имя=Ящик;\n+параметры; о1=10; о2=20; о3=30.5;\n+формулы; о3=о1+о2;\n");
        Spm.Write("rod.spm", "+объект; код=rod; тип=т; имя=Стержень;\n+параметры; д=5; в=100;\n");
        // The order matters: trn translates model.spm, and exp then writes spd/model.spb, which
        // Copy reads.
        Spm.Run("init");
        Spm.Run("trn", "model.spm");
        Spm.Run("exp", "spb");
    }

    /// <summary> Копия выгруженной модели для одного теста </summary>
    public string Copy()
    {
        // A new GUID name keeps copies of different tests from colliding in the shared directory.
        string file = Spm.Path(Guid.NewGuid().ToString("N") + ".spb");
        File.Copy(Spm.Path("spd/model.spb"), file);
        return file;
    }

    public static BririNia.BririNia Open(string file)
    {
        BririNia.BririNia model = new BririNia.BririNia();
        model.loadFromSPB(file);
        return model;
    }

    public void Dispose() => Spm.Dispose();
}

public class BririNiaTests(ExportedModel exported) : IClassFixture<ExportedModel>
{
    /// <summary>
    /// Reads a parameter's text value as a float through ParseManager, with float.NaN passed as the
    /// first argument.
    /// </summary>
    private static float Value(BririNia.BririNia m, int par_id) => ParseManager.ParseFloat(float.NaN, m.GetPar(par_id).value);

    [Fact]
    public void Load_GivesElementsParametersFormulasAndLinksOfTheSpd()
    {
        spmDB db = spmDBManager.ReadFromBinaryFile(exported.Spm.Path("spd/model.spd"));
        BririNia.BririNia m = new BririNia.BririNia();
        m.loadFromSPB(exported.Copy());
        // If the second load appended to the first, the element count checked below would no
        // longer match.
        m.loadFromSPB(exported.Copy());   // второе чтение идет в новые менеджеры, а не добавляется к первому

        // The fixture has the root and E1 to E3, so NRAN's highest index is 4 and the model is
        // expected to hold 5 elements; after deleting E2, 4 remain.
        int count = spmDBManager.GetRazdelMaxIndex(db, "NRAN");
        Assert.Equal(count + 1, m.GetElemCount());
        for (int i = 1; i <= count; i++)
        {
            i_Element el = m.GetElem(i);
            // NRAN maps exemplar i to its analog an: SPEC, STPRAN and STFOR are indexed by an,
            // while NAME, METEL, TIP, STPAR and STMS are indexed by i.
            int an = spmDBManager.GetIntValue(db, "NRAN", i);
            Assert.Equal(spmDBManager.GetStringValue(db, "NAME", i), el.name);
            Assert.Equal(spmDBManager.GetStringValue(db, "METEL", i), el.metka);
            Assert.Equal(spmDBManager.GetStringValue(db, "TIP", i)[0], el.type);
            Assert.Equal(spmDBManager.GetStringValue(db, "SPEC", an), el.spec);

            // Both rows are [count, start]: parameter k takes its name from IDEN at stpran[1]+k
            // and its value slot g = stpar[1]+k.
            List<int> stpar = spmDBManager.GetIntArrayValue(db, "STPAR", i);
            List<int> stpran = spmDBManager.GetIntArrayValue(db, "STPRAN", an);
            Assert.Equal(stpar[0], el.AparameterID.Count);
            for (int k = 0; k < stpar[0]; k++)
            {
                i_Parameter p = m.GetPar(el.AparameterID[spmDBManager.GetStringValue(db, "IDEN", stpran[1] + k)]);
                int g = stpar[1] + k;
                // Parameters of type 4 are text and are compared with ZPAR through valueTxt; all
                // others are compared as floats with PAR.
                if (p.type == 4)
                    Assert.Equal(spmDBManager.GetStringValue(db, "ZPAR", g), p.valueTxt);
                else
                    Assert.Equal(spmDBManager.GetFloatValue(db, "PAR", g), Value(m, p.ID));
                int link = spmDBManager.GetIntValue(db, "WWPAR", g);
                // WWPAR at g holds the PAR index of the linked value; when there is no link, both
                // sides become NaN, and Assert.Equal treats two NaNs as equal.
                Assert.Equal(link > 0 ? spmDBManager.GetFloatValue(db, "PAR", link) : float.NaN, p.linkID > 0 ? Value(m, p.linkID) : float.NaN);
            }

            List<int> stfor = spmDBManager.GetIntArrayValue(db, "STFOR", an);
            // The analog's formulas are FOR entries stfor[1] through stfor[1]+stfor[0]-1, and they
            // must match the Aformula keys in order.
            Assert.Equal(Enumerable.Range(stfor[1], stfor[0]).Select(f => spmDBManager.GetStringValue(db, "FOR", f)), el.Aformula.Keys);

            List<int> stms = spmDBManager.GetIntArrayValue(db, "STMS", i);
            // Each MS row of exemplar i stores [id_to, id_from], and its parameter values are
            // PARMS entries located by the STPMS [count, start] row.
            List<int> ms_ids = m.m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids()[i];
            Assert.Equal(stms[0], ms_ids.Count);
            for (int k = 0; k < stms[0]; k++)
            {
                i_MS ms = m.m_MS.GetMS(ms_ids[k]);
                Assert.Equal(spmDBManager.GetIntArrayValue(db, "MS", stms[1] + k), [ms.id_to, ms.id_from]);
                List<int> stpms = spmDBManager.GetIntArrayValue(db, "STPMS", stms[1] + k);
                Assert.Equal(Enumerable.Range(stpms[1], stpms[0]).Select(q => spmDBManager.GetFloatValue(db, "PARMS", q)), m.m_MS.GetPMS(ms.id).Select(q => q.value));
            }
        }
        // опоры сравнения: ссылка E1.о2 -> b, формула корня, связь E1-E2
        Assert.Equal("b", m.GetPar(m.GetPar(m.GetElem(2).AparameterID["о2"]).linkID).name);
        Assert.Contains("b=a*3", m.GetElem(1).Aformula.Keys);
        // The root's first link is E1-E2, whose parameters read back as 10 and 90.
        Assert.Equal([10f, 90f], m.m_MS.GetPMS(m.m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids()[1][0]).Select(q => q.value));
    }

    [Fact]
    public void SaveAndReopen_KeepsAddedElementParameterFormulaLinkAndContour()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        int id = m.AddElem("Пластина", "plate", 1);
        i_Element plate = m.GetElem(id);
        plate.metka = "P1";
        plate.addPar("t", "12.5", 1, "толщина", -1, false, true);
        plate.addFor("t=2*5");
        // The link is stored under the root, with the plate as id_from and E1 (id 2) as id_to;
        // these values are checked after reopening.
        m.m_MS.GetMS(m.GetElem(1).addMS(id, 2)).addPMS(1, 0, 25f);
        plate.addKontur("K1", "Контур", "Группа", true, false, true);
        m.saveToSPB(file);

        BririNia.BririNia r = ExportedModel.Open(file);
        Assert.Equal(m.GetElemCount(), r.GetElemCount());
        i_Element q = r.GetElem(1, 4);
        Assert.Equal(("P1", "plate", "Пластина"), (q.metka, q.spec, q.name));
        Assert.Equal(12.5f, Value(r, q.AparameterID["t"]));
        Assert.Equal("толщина", r.GetPar(q.AparameterID["t"]).comment);
        Assert.Equal(["t=2*5"], q.Aformula.Keys);
        i_MS link = r.m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids()[1].Select(r.m_MS.GetMS).Single(x => x.id_from == q.id);
        Assert.Equal(2, link.id_to);
        Assert.Equal(25f, Assert.Single(r.m_MS.GetPMS(link.id)).value);
        i_Kontur k = Assert.Single(r.GetKonturs(q.id));
        Assert.Equal(("K1", "Контур", "Группа", true, false, true), (k.metka, k.name, k.group_name, k.value_kontur, k.value_savkon, k.value_svkntr));
        // An existing box value, 100, must survive the save next to the added data.
        Assert.Equal(100f, Value(r, r.GetElem(1, 1).AparameterID["о1"]));
    }

    [Fact]
    public void SaveAndReopen_DropsDeletedElementParameterAndFormula()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // Deleting E2 drops its three box values (о1, о2, о3), and deleting c drops one more,
        // giving values - 4; only c's name goes, giving idens - 1, because E1 still uses the box
        // names.
        int values = m.m_ParMng.GetParCount();
        int idens = m.m_ParMng.spm_parameters_iden.Count;
        m.m_ElemMng.DelElem(3);                              // E2: второй экземпляр box
        Assert.Equal(0, m.GetElem(1).delPar("c", false));    // на c никто не ссылается
        m.GetElem(1).delFor(m.GetElem(1).Aformula["b=a*3"]);
        m.saveToSPB(file);

        BririNia.BririNia r = ExportedModel.Open(file);
        Assert.Equal(["E1", "E3"], r.GetElem(1).AchildID.Select(id => r.GetElem(id).metka));
        Assert.Equal(4, r.GetElemCount());
        Assert.Equal(["a", "b"], r.GetElem(1).AparameterID.Keys);
        Assert.Empty(r.GetElem(1).Aformula);
        Assert.Equal(["о3=о1+о2"], r.GetElem(1, 1).Aformula.Keys);
        Assert.Equal(values - 4, r.m_ParMng.GetParCount());
        Assert.Equal(idens - 1, r.m_ParMng.spm_parameters_iden.Count);
        // box stays among the objects because E1 is still an exemplar of it.
        Assert.Equal(["box", "model", "rod"], r.m_ElemMng.spm_objects_common.Keys.Where(s => s != "empty.root.spm").Order());
        i_Element rod = r.GetElem(1, 2);
        // The rod values that followed the removed ones must still read 5 and 100 after
        // renumbering.
        Assert.Equal([5f, 100f], rod.AparameterID.Values.Select(id => Value(r, id)));
    }

    [Fact]
    public void DelElem_KeepsParametersAndFormulasOfLaterElements()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        m.GetElem(2).addPar("h", "7", 1, "", -1, false, true);   // E1 и E2: значения с номерами больше, чем у E3
        // The rod formula is added before the box one, so removing box data has to shift it
        // correctly.
        m.GetElem(4).addFor("в=д*20");
        m.GetElem(2).addFor("о2=о1*2");                          // формула box после формулы rod
        m.m_ElemMng.DelElem(3);                                  // E2
        Assert.Equal([5f, 100f], m.GetElem(1, 2).AparameterID.Values.Select(id => Value(m, id)));
        // Once the last box is gone, the rod is reached below as GetElem(1,1) instead of
        // GetElem(1,2).
        m.m_ElemMng.DelElem(2);                                  // E1: последний экземпляр box
        m.saveToSPB(file);

        BririNia.BririNia r = ExportedModel.Open(file);
        i_Element rod = r.GetElem(1, 1);
        Assert.Equal(["д", "в"], rod.AparameterID.Keys);
        Assert.Equal([5f, 100f], rod.AparameterID.Values.Select(id => Value(r, id)));
        Assert.Equal(["в=д*20"], rod.Aformula.Keys);
    }

    [Fact]
    public void DelElem_KeepsContoursAndLinksOfLaterElements()
    {
        BririNia.BririNia m = ExportedModel.Open(exported.Copy());
        // E3's contour and link are added before E2's; after id 3 is deleted, E3 takes id 3, and
        // its K3 contour and link carrying 7 must be found under that id.
        m.GetElem(4).addKontur("K3", "Контур E3", "Группа", true, false, false);
        m.m_MS.GetMS(m.GetElem(4).addMS(4, 2)).addPMS(1, 0, 7f);
        m.GetElem(3).addKontur("K2", "Контур E2", "Группа", true, false, false);
        m.GetElem(3).addMS(3, 2);
        m.m_ElemMng.DelElem(3);

        Assert.Equal("K3", Assert.Single(m.GetKonturs(3)).metka);
        i_MS link = m.m_MS.GetMS(Assert.Single(m.m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids()[3]));
        Assert.Equal(2, link.id_to);
        Assert.Equal(7f, Assert.Single(m.m_MS.GetPMS(link.id)).value);
    }

    [Fact]
    public void DelElem_DropsLinksToTheDeletedElement_AndRenumbersTheOthers()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        m.m_ElemMng.DelElem(3);                                  // E2: связь E1-E2 теряет смысл, связь 0-E3 остается
        m.saveToSPB(file);

        BririNia.BririNia r = ExportedModel.Open(file);
        // After reopening, E3 has id 3, and the root's links read back as the (id_to, id_from)
        // pairs (0,3) and (1,2).
        Assert.Equal([(0, 3), (1, 2)], r.m_ElemMng.GetST_exemplar_elem_id_TO_ms_ids()[1].Select(r.m_MS.GetMS).Select(x => (x.id_to, x.id_from)));
        Assert.Equal("E3", r.GetElem(3).metka);
    }

    [Fact]
    public void DelElem_LastOfAnAnalog_KeepsStructureModelOfLaterAnalog()
    {
        BririNia.BririNia m = ExportedModel.Open(exported.Copy());
        int smod = m.CreateSMod();
        // Gives the rod a structure model; after both boxes are deleted, lookup by that model
        // number must still return E3.
        m.GetElem(4).nomstm = smod;                              // структурная модель rod
        m.m_ElemMng.DelElem(3);
        m.m_ElemMng.DelElem(2);                                  // box больше нет, номер аналога rod уменьшился
        Assert.Equal("E3", m.m_ElemMng.GetElem(smod, m_ElemMng.GetElemHint.byNomStModID).metka);
    }

    [Fact]
    public void SaveAndReopen_SectionGrownPastOneSegmentIsIntact()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // "b=" plus 300 copies of "a+1" makes 902 characters, more than the 500 data bytes of one
        // segment.
        string formula = "b=" + string.Concat(Enumerable.Repeat("a+1", 300));
        m.GetElem(1).addFor(formula);
        m.saveToSPB(file);

        Assert.Contains(formula, ExportedModel.Open(file).GetElem(1).Aformula.Keys);
        // чтение с середины раздела идет через список сегментов раздела
        VBaz.baz_wklbz(out TSegmBase b, 4, file);
        byte[] part = new byte[300];
        // Byte 601 of FOR, minus the formula's start at byte 6, is formula index 595, hence
        // Substring(595, 300).
        int rc = VBaz.baz_wybbzb(b, "FOR", 601, 300, part);   // после b=a*3 (5 байт) формула занимает байты 6..907
        VBaz.baz_wykbz(b);
        Assert.Equal(0, rc);
        Assert.Equal(formula.Substring(595, 300), System.Text.Encoding.GetEncoding(1251).GetString(part));
    }

    [Fact]
    public void AddPar_GoesToEveryExemplarOfTheAnalog_AndRepeatedNamesUpdate()
    {
        BririNia.BririNia m = ExportedModel.Open(exported.Copy());
        i_Element e1 = m.GetElem(2);
        // A parameter added on E1 goes to its analog, so E2 also gets h with value 7.
        int added = e1.addPar("h", "7", 1, "", -1, false, true);
        Assert.Equal(added, m.GetElem(2).AparameterID["h"]);
        Assert.Equal(7f, Value(m, m.GetElem(3).AparameterID["h"]));   // E2 того же аналога

        // Adding an existing name returns the existing id and updates the value to 8; the count
        // stays at о1, о2, о3 plus h.
        Assert.Equal(m.GetElem(2).AparameterID["о1"], e1.addPar("о1", "8", 1, "", -1, false, false));
        Assert.Equal(8f, Value(m, m.GetElem(2).AparameterID["о1"]));
        Assert.Equal(3 + 1, m.GetElem(2).AparameterID.Count);

        int f = m.GetElem(1).Aformula["b=a*3"];
        // Adding an existing formula returns its id and adds no second entry.
        Assert.Equal(f, m.GetElem(1).addFor("b=a*3"));
        Assert.Single(m.GetElem(1).Aformula);
    }

    [Fact]
    public void DelPar_OfALinkedParameter_WithoutForce_KeepsIt()
    {
        BririNia.BririNia m = ExportedModel.Open(exported.Copy());
        int linking = m.GetElem(2).AparameterID["о2"];
        // Without force, deleting b returns the id of the parameter linked to it (E1.о2) and keeps
        // b; with force it returns 0, removes b and sets the link to -1.
        Assert.Equal(linking, m.GetElem(1).delPar("b", false));
        Assert.Contains("b", m.GetElem(1).AparameterID.Keys);

        Assert.Equal(0, m.GetElem(1).delPar("b", true));
        Assert.DoesNotContain("b", m.GetElem(1).AparameterID.Keys);
        Assert.Equal(-1, m.GetPar(m.GetElem(2).AparameterID["о2"]).linkID);
    }

    [Fact]
    public void SaveAndReopen_KeepsGraphMatrixOfAStructureModel()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        for (int i = 4; i <= 40; i++)
            m.GetElem(m.AddElem("Узел", "node", 1)).metka = "G" + i;   // 40 дочерних: строка графа - два int
        m.GetElem(1).nomstm = m.CreateSMod();
        Dictionary<string, List<string>> graph = new()
        {
            ["E1"] = ["E2", "G9", "G33", "G40"],
            ["G9"] = ["E3", "G10"],
            ["G40"] = ["E1", "G34"],
        };
        m.GetSMod(m.GetElem(1).nomstm).GRas = graph;
        m.saveToSPB(file);

        BririNia.BririNia r = ExportedModel.Open(file);
        Dictionary<string, List<string>> read = r.GetSMod(r.GetElem(1).nomstm).GRas;
        // Rows with no targets may be read back, so only non-empty rows are compared with the
        // graph that was written.
        Assert.Equal(graph, read.Where(row => row.Value.Count > 0).ToDictionary());
    }

    [Fact]
    public void SaveAndReopen_NextContourPointsToTheSameContour()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        m.GetElem(4).addKontur("K3", "Третий", "Г", true, false, false);   // E3: создан первым, в файле - последним
        m.GetElem(2).addKontur("K1", "Первый", "Г", true, false, false);   // E1
        // Points E1's contour at E3's first property; after reopening it must still resolve to K3,
        // even though the contours are written in a different order.
        m.GetKonturs(2)[0].wwkon = m.m_ElemMng.GetST_exemplar_elem_id_TO_properties()[4][0];
        m.saveToSPB(file);

        BririNia.BririNia r = ExportedModel.Open(file);
        i_Kontur k1 = Assert.Single(r.GetKonturs(2));
        Assert.Equal("K3", r.m_KonturMng.GetKonturs([k1.wwkon])[0].metka);
    }
}
