/*
 * Unit tests of spmTranslator. Most call it in-process, using SpmRunner only as a temporary
 * directory, then read the sections of the returned spmDB. One test goes through the program to
 * capture the printed messages. Zero-based indices into PAR, ZPAR and WWPAR count parameters
 * across all objects in order.
 */
using System.Text;
using obdera.spm.db;
using obdera.spm.trn;

namespace spm.Tests;

/// <summary>
/// Правила транслятора текстовых моделей: разделы, типы параметров, комментарии и ';' в кавычках,
/// дочерние модели, сцепки параметров и связи
/// </summary>
public class TranslatorTests
{
    private static spmDB Translate(SpmRunner dir, string root)
    {
        dir.Write("m.spm", root);
        // With no extra model directories, child models are found only beside m.spm.
        return spmTranslator.TranslateFromFilePath(dir.Path("m.spm"), new List<DirectoryInfo>(), Encoding.UTF8);
    }

    [Fact]
    public void ObjectAndParameters_TypesCommentsQuotes()
    {
        using var dir = new SpmRunner();
        // The second тип=2 in the header is ignored, so TIP is "1". The quoted value keeps ';' and
        // '!'. u= is stored as undefined. The w after '!' is a comment, so six parameters remain.
        // The '+' in +контроль sets KONPAR and is dropped from KMPR.
        spmDB db = Translate(dir, """
            +объект; код=m; тип=1; имя=Имя; тип=2;
            +параметры;
            n(ч:+контроль)=3; r(р:вещ)=1.5; t(т:текст)=abc; q='a;b!c'; u=; x=1,5; ! w=1;
            """);
        Assert.Equal(("m", "1", "Имя"), (db.StringValues["SPEC"][0], db.StringValues["TIP"][0], db.StringValues["NAME"][0]));
        Assert.Equal(new[] { "n", "r", "t", "q", "u", "x" }, db.StringValues["IDEN"]);
        Assert.Equal(new[] { 1, 2, 4, 4, 1, 1 }, db.IntValues["tipPAR"]);
        Assert.Equal(new[] { "контроль", "вещ", "текст" }, db.StringValues["KMPR"].Take(3));
        Assert.Equal(new[] { true, false }, db.BoolValues["KONPAR"].Take(2));
        Assert.Equal(new[] { "abc", "a;b!c" }, db.StringValues["ZPAR"].Skip(2).Take(2));
        Assert.Equal(new[] { false, false, false, false, true, false }, db.BoolValues["PARUNDEF"]);
        Assert.Equal(new[] { 3f, 1.5f }, db.FloatValues["PAR"].Take(2));
        Assert.Equal(1.5f, db.FloatValues["PAR"][5]);
        // The 6 matches the six parameters.
        Assert.Equal(new[] { 6, 1 }, db.IntArrayValues["STPAR"][0]);
    }

    [Fact]
    public void ChildModels_CachedCopiesAndNames()
    {
        using var dir = new SpmRunner();
        dir.Write("ch.spm", "+объект; код=ch; тип=0; имя=Дочерний; +параметры; k=1; +элементы; элемент=В; код=leaf;");
        dir.Write("leaf.spm", "+объект; код=leaf; тип=2; имя=Лист;");
        // ch is used twice, and each use brings its own copy of leaf.
        spmDB db = Translate(dir, "+объект; код=m; +элементы; элемент=A; код=ch; имя=Первый; элемент=B; код=ch; k=5;");

        // m, A, B, и по одному leaf у каждого ch
        Assert.Equal(new[] { "m", "ch", "leaf" }, db.StringValues["SPEC"]);
        // NRAN maps each object to its 1-based model in SPEC: m=1, A and B=2, both leaf copies=3.
        // ispAN counts uses per model: 1, 2, 2.
        Assert.Equal(new[] { 1, 2, 2, 3, 3 }, db.IntValues["NRAN"]);
        Assert.Equal(new[] { 1, 2, 2 }, db.IntValues["ispAN"]);
        Assert.Equal(new[] { 0, 1, 1, 2, 3 }, db.IntValues["PRED"]);
        Assert.Equal(new[] { "", "A", "B", "В", "В" }, db.StringValues["METEL"]);
        // A's имя=Первый overrides the model name, while B keeps the name Дочерний from ch.spm.
        Assert.Equal(new[] { "", "Первый", "Дочерний", "Лист", "Лист" }, db.StringValues["NAME"]);
        // Only the two ch copies have parameters. A keeps the default k=1, and B gets k=5.
        Assert.Equal(new[] { 1f, 5f }, db.FloatValues["PAR"]);
    }

    [Fact]
    public void ChildModels_MissingFileAndCodeMismatchReported()
    {
        using var spm = new SpmRunner();
        spm.Write("m.spm", "+объект; код=m; +элементы; элемент=A; код=нет; элемент=B; код=other;");
        spm.Write("other.spm", "+объект; код=wrong;");
        // Goes through the program because the messages are written to output.
        string output = spm.Run("trn", "m.spm");
        Assert.Contains("Не получается найти файл: нет", output);
        Assert.Contains("Имя файла (other) не соответствует коду объекта (wrong)", output);
    }

    [Fact]
    public void ParameterLinksAndPositions()
    {
        using var dir = new SpmRunner();
        // Numbering is global: h=1, b=2, then A's v=3, w=4, f=5 (zero-based indices 2, 3 and 4).
        dir.Write("ch.spm", "+объект; код=ch; +параметры; v=; w=; f(т:файл)=;");
        spmDB db = Translate(dir, """
            +объект; код=m;
            +параметры; h=4; b=2;
            +элементы; элемент=A; код=ch; v=-7,5; w=b; f='x.txt'; элемент=B; код=ch;
            +положение; связь=A-B; x=-h; uy=30; связь=B-A; у=1;
            """);
        // v - число (со знаком и запятой), w - сцепка с параметром b родителя, f - строка
        Assert.Equal(-7.5f, db.FloatValues["PAR"][2]);
        // w=b refers to b, the parent's parameter 2, rather than storing a value.
        Assert.Equal(2, db.IntValues["WWPAR"][3]);
        Assert.Equal("x.txt", db.StringValues["ZPAR"][4]);
        // две связи и связь объекта с первым элементом первой связи
        Assert.Equal(new[] { "2,3", "3,2", "1,2" }, db.IntArrayValues["MS"].Select(ms => string.Join(",", ms)));
        Assert.Equal(new[] { 3, 1 }, db.IntArrayValues["STMS"][0]);
        Assert.Equal(new[] { (int)spmMSaction.shiftX, (int)spmMSaction.rotateY, (int)spmMSaction.shiftY }, db.IntValues["TIPPMS"]);
        // смещение, заданное параметром со знаком '-', ссылается на локальный номер параметра
        Assert.Equal(new[] { -1, 0, 0 }, db.IntValues["WWPMS"]);
        // x=-h takes its value from the parameter, so 0 is stored. у=1 uses the Cyrillic у and
        // still becomes shiftY.
        Assert.Equal(new[] { 0f, 30f, 1f }, db.FloatValues["PARMS"]);
    }
}
