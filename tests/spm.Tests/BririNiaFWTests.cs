/*
 * Tests of the BririNia.FW operations: decomposition to RTF-marked text, sorting, moving, legacy
 * reparenting and cloning, relabelling and retyping, building a structure model, and looking up
 * parameters. Each operation runs against a model loaded from the fixture's export. Every test
 * takes its own copy through exported.Copy, so no edit reaches another test. Most edits are
 * checked in memory and then again after SaveAndReopen writes the model back to its file and loads
 * it into a new instance. Ids follow the fixture: 1 is the root, 2 and 3 are E1 and E2 (box), and
 * 4 is E3 (rod).
 */
using System.Globalization;
using BririNia;
using BririNia.FW;
using obdera.tools;

namespace spm.Tests;

/// <summary>
/// Операции BririNia.FW над моделью, открытой через фасад (корень: E1, E2 - box типа k, E3 - rod типа т),
/// по классам FW; результат каждой правки проверяется и после сохранения и повторного открытия
/// </summary>
public class BririNiaFWTests(ExportedModel exported) : IClassFixture<ExportedModel>
{
    /// <summary>
    /// Maps the child ids of element id to their metka labels in stored order, so assertions
    /// compare child order by label.
    /// </summary>
    private static string[] Children(BririNia.BririNia m, int id) => m.GetElem(id).AchildID.Select(c => m.GetElem(c).metka).ToArray();

    /// <summary>
    /// Writes m over the file it was loaded from and returns a separate instance, so assertions on
    /// the result see only what survived serialization.
    /// </summary>
    private static BririNia.BririNia SaveAndReopen(BririNia.BririNia m, string file)
    {
        m.saveToSPB(file);
        return ExportedModel.Open(file);
    }

    // BririNiaDecomp

    [Fact]
    public void Decomp_GivesObjectParametersWithPointAndElementCodes()
    {
        string ini = exported.Spm.Path("decomp.ini");
        // Turns on all four decomposition sections: parameters, elements, formulas and links.
        File.WriteAllText(ini, "[BririNiaDecomp]\ndo_params=1\ndo_elements=1\ndo_formuls=1\ndo_links=1\n");
        BririNia.BririNia m = ExportedModel.Open(exported.Copy());
        // Clearing о2 on E2 (id 3) makes its decomposition show "о2=;", so an undefined value is
        // written empty rather than replaced by the box default 20.
        m.GetPar(m.GetElem(3).AparameterID["о2"]).value = "";   // не определено
        BririNiaDecomp decomp = new BririNiaDecomp(m, new dataSettings(ini));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The original culture is saved first and restored in finally, so the switch cannot leak
        // into later code on this thread.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;   // культура, где ',' - разделитель групп
        try
        {
            // Decomposing E1 (id 2) is expected to give the box header, the element's parameter
            // line and the box formula о3=о1+о2.
            string box = decomp.DoDecomp(2);
            Assert.Contains(@"{\cf6\bКОД}=box; {\cf6\bИМЯ}=Ящик 1; {\cf6\bТИП}=k;", box);
            Assert.Contains(@"{\cf12 о1}=100;{\par}   {\cf12 о2}=20;{\par}   {\cf12 о3}=30.5;", box);
            Assert.Contains(@"о3=о1+о2;", box);
            Assert.Contains(@"{\cf12 о1}=50;{\par}   {\cf12 о2}=;{\par}", decomp.DoDecomp(3));

            // The root decomposition lists each element with its code and name, and the link of
            // E1.о2 to b written as "{\cf12о2}=b" with no space.
            string root = decomp.DoDecomp(1);
            Assert.Contains(@"{\cf6\bЭЛЕМЕНТ}=E1; {\cf6\bКОД}=box; {\cf6\bИМЯ}=Ящик 1;", root);
            Assert.Contains(@"{\cf6\bЭЛЕМЕНТ}=E3; {\cf6\bКОД}=rod; {\cf6\bИМЯ}=Стержень;", root);
            Assert.Contains(@"{\cf12о2}=b;", root);
            // связь объекта с первым элементом (ее добавляет транслятор) не пишется
            Assert.Equal(2, root.Split(@"{\cf6\bСВЯЗЬ}=").Length - 1);
            // Both kept links are written with their parameters in order, and the expression -b
            // stays as text.
            Assert.Contains(@"{\cf6\bСВЯЗЬ}=E1-E2; {\cf12 x}=10; {\cf12 uz}=90;{\par}  {\cf6\bСВЯЗЬ}=0-E3; {\cf12 y}=-b;{\par}", root);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// Adds 1002 rods under E3 (id 4); the label count must be 1002, and D1001 is spot-checked, so
    /// children past the thousandth are still written.
    /// </summary>
    [Fact]
    public void Decomp_GivesEveryChildOfAnElementWithMoreThan1000()
    {
        string ini = exported.Spm.Path("decomp.ini");
        File.WriteAllText(ini, "[BririNiaDecomp]\ndo_elements=1\n");
        BririNia.BririNia m = ExportedModel.Open(exported.Copy());
        for (int i = 1; i <= 1002; i++)
            m.GetElem(m.AddElem("Деталь", "rod", 4)).metka = "D" + i;
        string rod = new BririNiaDecomp(m, new dataSettings(ini)).DoDecomp(4);
        Assert.Equal(1002, rod.Split(@"{\cf6\bЭЛЕМЕНТ}=").Length - 1);
        Assert.Contains(@"{\cf6\bЭЛЕМЕНТ}=D1001;", rod);
    }

    // BririNiaSort

    [Fact]
    public void Sort_ByType_WithDefaultPriority_PutsKitsBeforeSeparators()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // With E1 retyped to т, E2 is the only kit left and moves to the front, while E1 and E3
        // keep their relative order: E2, E1, E3.
        m.GetElem(2).type = 'т';
        new BririNiaSort(m, 1).doSortByType();
        Assert.Equal(["E2", "E1", "E3"], Children(m, 1));
        Assert.Equal(["E2", "E1", "E3"], Children(SaveAndReopen(m, file), 1));
    }

    [Fact]
    public void Sort_ByParValue_OrdersByTheNamedParameter()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // The remaining order is ascending by о1: E2 (50) comes before E1 (100).
        new BririNiaSort(m, 1).doSortByParValue(["о1"]);   // у E3 нет о1: он первым
        Assert.Equal(["E3", "E2", "E1"], Children(m, 1));
        Assert.Equal(["E3", "E2", "E1"], Children(SaveAndReopen(m, file), 1));
    }

    // BririNiaMove

    [Fact]
    public void Move_LastAfterAndBefore()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        BririNiaMove move = new BririNiaMove();
        // Moves E3 (id 4) after E1 (id 2): E1, E2, E3 becomes E1, E3, E2; the first id is the
        // element moved and the second the anchor.
        move.MoveLastAfter(m, 4, 2);
        Assert.Equal(["E1", "E3", "E2"], Children(m, 1));
        move.MoveLastBefore(m, 3, 2);                        // перед первым
        Assert.Equal(["E2", "E1", "E3"], Children(m, 1));
        move.MoveLastBefore(m, 4, 2);                        // перед средним
        Assert.Equal(["E2", "E3", "E1"], Children(m, 1));
        Assert.Equal(["E2", "E3", "E1"], Children(SaveAndReopen(m, file), 1));
    }

    // BririNiaLegacy

    [Fact]
    public void Legacy_ChangeParent_MovesElementUnderNewParent()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // Moves E3 under E1; after reopening, the root keeps E1 and E2, and pred of id 4 holds its
        // new parent 2.
        new BririNiaLegacy().ChangeParent(m, 4, 2);
        BririNia.BririNia r = SaveAndReopen(m, file);
        Assert.Equal(["E1", "E2"], Children(r, 1));
        Assert.Equal(["E3"], Children(r, 2));
        Assert.Equal(2, r.GetElem(4).pred);
    }

    [Fact]
    public void Legacy_ChangeParent_ToTheSameParent_KeepsTheLastChild()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // Reparenting to the same parent must neither drop the element nor change the order.
        new BririNiaLegacy().ChangeParent(m, 4, 1);          // E3 уже последний у корня
        Assert.Equal(["E1", "E2", "E3"], Children(m, 1));
        Assert.Equal(["E1", "E2", "E3"], Children(SaveAndReopen(m, file), 1));
    }

    [Fact]
    public void Legacy_CloneElem_CopiesTheSubtree()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // Gives E1 a rod child, so cloning E1 has a subtree to copy.
        m.AddElem("Деталь", "rod", 2);
        // The clone of E1 under the root is expected as the root's fourth child (index 3), after
        // E1, E2 and E3.
        int clone = new BririNiaLegacy().CloneElem(m, 2, 1);
        // Cloning E3 into itself must leave E3 with one child, the copy, and that copy with no
        // children, so the copy does not recurse.
        int inner = new BririNiaLegacy().CloneElem(m, 4, 4);   // копия в самого себя
        BririNia.BririNia r = SaveAndReopen(m, file);
        i_Element c = r.GetElem(clone);
        Assert.Equal(clone, r.GetElem(1).AchildID[3]);
        Assert.Equal(("box", "Ящик 1", 'k'), (c.spec, c.name, c.type));
        Assert.Equal(["о1", "о2", "о3"], c.AparameterID.Keys);
        // sled of the clone is expected to lead to the copied Деталь child.
        Assert.Equal(("rod", "Деталь"), (r.GetElem(c.sled).spec, r.GetElem(c.sled).name));
        Assert.Equal([inner], r.GetElem(4).AchildID);
        Assert.Empty(r.GetElem(inner).AchildID);
    }

    // BririNiaFixStuff

    [Fact]
    public void FixStuff_FixMetka_RelabelsChildrenByType()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // Relabels the root's children by type letter plus a counter per type: two kits become k1
        // and k2, and the rod becomes т1.
        new BririNiaFixStuff(m).Fix_Metka(1, false);
        Assert.Equal(["k1", "k2", "т1"], Children(SaveAndReopen(m, file), 1));
    }

    [Fact]
    public void FixStuff_SetNtypeInKomplekt_RetypesKitDescendants()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // The part added under kit E1 is expected to become type Н, while the root's children keep
        // k, k, т, so only kit descendants are retyped.
        int part = m.AddElem("Деталь", "rod", 2);
        new BririNiaFixStuff(m).Set_Ntype_in_komplekt();
        BririNia.BririNia r = SaveAndReopen(m, file);
        Assert.Equal('Н', r.GetElem(part).type);
        Assert.Equal(['k', 'k', 'т'], r.GetElem(1).AchildID.Select(c => r.GetElem(c).type));
    }

    // BririNiaTechStuff

    [Fact]
    public void TechStuff_FixTsep_CreatesStructureModelOfSeparatorsAndKits()
    {
        string file = exported.Copy();
        BririNia.BririNia m = ExportedModel.Open(file);
        // The list is checked on the structure model found through nomstm and, after reopening, on
        // root.Atsep, with nomstm > 0 showing a model was assigned.
        BririNiaTechStuff.FixTsep(m.GetElem(1), false);
        // разделитель E3 (3-й), затем комплекты E1 и E2, подключенные к нему
        List<int> tsep = [3, 0, 3, 1, 0, 3, 2];
        Assert.Equal(tsep, m.GetSMod(m.GetElem(1).nomstm).Atsep);
        i_Element root = SaveAndReopen(m, file).GetElem(1);
        Assert.True(root.nomstm > 0);
        Assert.Equal(tsep, root.Atsep);
    }

    // BririNiaSearchStuff

    [Fact]
    public void SearchStuff_GetParValueFromElToRoot_LooksUpTheParents()
    {
        BririNia.BririNia m = ExportedModel.Open(exported.Copy());
        // E2 (id 3) has о1=50 itself, "a" is found on the root as 2, and an unknown name gives an
        // empty string.
        Assert.Equal("50", BririNiaSearchStuff.GetParValueFromElToRoot(m.GetElem(3), "о1"));
        Assert.Equal("2", BririNiaSearchStuff.GetParValueFromElToRoot(m.GetElem(3), "a"));
        Assert.Equal("", BririNiaSearchStuff.GetParValueFromElToRoot(m.GetElem(3), "нет"));
    }
}
