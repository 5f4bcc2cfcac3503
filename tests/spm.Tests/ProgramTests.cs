/*
 * End-to-end tests of the built spm program through SpmRunner. They cover usage output, repeated
 * init, the .spd base trn writes (read back with spmDBManager), list, print and info output,
 * messages when no base exists, and STEP import with imp step. WriteModel is the shared fixture.
 * It combines parameters of several kinds, a formula, a child from the work directory, paral from
 * sys, an stlbin child fed by a generated STL file, and one link. Object numbers in the base are
 * 1-based: model 1, Д1 2, P1 3, ST 4.
 */
using System.Text.Json;
using obdera.spm.db;

namespace spm.Tests;

/// <summary>
/// Команды spm через собранную программу: usage, init, trn, list, print, info, imp step
/// </summary>
public class ProgramTests
{
    /// <summary>Двоичный STL из треугольников (по 9 координат)</summary>
    public static byte[] MakeStl(params float[][] triangles)
    {
        // The layout is binary STL: an 80-byte header, a uint32 triangle count, then 50 bytes per
        // triangle.
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        // The header is all zero bytes.
        w.Write(new byte[80]);
        w.Write((uint)triangles.Length);
        foreach (var t in triangles)
        {
            // The normal vector is written as zero.
            for (int i = 0; i < 3; i++) w.Write(0f);
            // Each array is expected to hold 9 floats, the three vertices in x, y, z order; the
            // length is not checked.
            foreach (var c in t) w.Write(c);
            // The attribute byte count is 0.
            w.Write((ushort)0);
        }
        return ms.ToArray();
    }

    /// <summary>Модель с параметрами, формулой, дочерними элементами (из каталога, из sys, stlbin) и связью</summary>
    private static void WriteModel(SpmRunner spm)
    {
        // Covers a type spec in parentheses, a comma decimal (2,5), an empty parameter computed by
        // a formula, a '!' comment that contains ';', a parameter link п=b, and a link with a
        // shift and a turn.
        spm.Write("model.spm", """
            +объект; код=model; тип=0; имя=Модель;
            +параметры;
            a=2; b(р:ширина)=1.5; c=2,5; d=;   ! комментарий; с точкой с запятой
            +элементы;
            элемент=Д1; код=detal; имя=Деталь; п=b;
            элемент=P1; код=paral; о1=100; о2=50; о3=20;
            элемент=ST; код=stlbin; Файл='part.stl';
            +формулы; d=a*c;
            +положение; связь=Д1-P1; x=10; uz=90;
            """);
        spm.Write("detal.spm", "+объект; код=detal; тип=0; имя=Деталь; +параметры; п=;");
        // Six vertices: (0,0,0), (10,0,0), (0,20,-5), (0,0,0), (0,20,0), (3,0,5). Their bounds are
        // max (10,20,5) and min (0,0,-5).
        File.WriteAllBytes(spm.Path("part.stl"), MakeStl(new float[] { 0, 0, 0, 10, 0, 0, 0, 20, -5 }, new float[] { 0, 0, 0, 0, 20, 0, 3, 0, 5 }));
    }

    [Fact]
    public void Usage_PrintsCommandList()
    {
        using var spm = new SpmRunner();
        // No arguments prints the usage text.
        string output = spm.Run();
        Assert.Contains("Команды:", output);
        Assert.Contains(" trn ", output);
        Assert.Contains(" wview ", output);
    }

    [Fact]
    public void Init_WritesSettingsWithoutDuplicatesOnRerun()
    {
        using var spm = new SpmRunner();
        spm.Run("init");
        // A second init must not add the sys directory again.
        spm.Run("init");
        var conf = JsonDocument.Parse(File.ReadAllText(spm.Path("spmProject.json"))).RootElement;
        Assert.Equal("spd", conf.GetProperty("SPBaseDirectory").GetString());
        var dirs = conf.GetProperty("AdditionalModelDirectories").EnumerateArray().Select(d => d.GetString()).ToList();
        Assert.Equal(Path.Combine(SpmRunner.ProgramDir, "sys"), Assert.Single(dirs));
    }

    [Fact]
    public void Trn_WritesSpdWithChildrenLinksAndStl()
    {
        using var spm = new SpmRunner();
        WriteModel(spm);
        string output = spm.Run("trn", "model.spm");
        Assert.DoesNotContain("Ошибка", output);
        spmDB db = spmDBManager.ReadFromBinaryFile(spm.Path("spd/model.spd"));

        // SPEC holds each model code once. PRED gives each object's parent: the three elements sit
        // under object 1.
        Assert.Equal(new[] { "model", "detal", "paral", "stlbin" }, db.StringValues["SPEC"]);
        Assert.Equal(new[] { 0, 1, 1, 1 }, db.IntValues["PRED"]);
        // Worked chain: object 2 (Д1) points to 3 (P1), and 3 points to 4 (ST). The root and the
        // last element hold 0.
        Assert.Equal(new[] { 0, 3, 4, 0 }, db.IntValues["SPSLED"]);
        // c=2,5 was read as 2.5.
        Assert.Equal(new[] { 2f, 1.5f, 2.5f }, db.FloatValues["PAR"].Take(3));
        Assert.Equal("d=a*c", db.StringValues["FOR"][0]);
        // о1 о2 о3 дочернего paral из sys заданы родителем
        var paral = spmUtils.GetParametersFloatValues(db, 3, false);
        Assert.Equal((100f, 50f, 20f), (paral["о1"], paral["о2"], paral["о3"]));
        // связь Д1-P1: смещение по X и поворот вокруг Z
        Assert.Equal(new[] { 2, 3 }, db.IntArrayValues["MS"][0]);
        Assert.Equal(new[] { (int)spmMSaction.shiftX, (int)spmMSaction.rotateZ }, db.IntValues["TIPPMS"]);
        Assert.Equal(new[] { 10f, 90f }, db.FloatValues["PARMS"]);
        // stlbin: вершины и габариты из файла STL
        Assert.Equal(new[] { 6, 1 }, db.IntArrayValues["STLIDX"][3]);
        // Vertices are not merged, so the repeated (0,0,0) is stored twice.
        Assert.Equal(6, db.FloatArrayValues["VERTEX"].Count);
        Assert.Equal(new[] { 0f, 20f, -5f }, db.FloatArrayValues["VERTEX"][2]);
        var stl = spmUtils.GetParametersFloatValues(db, 4, true);
        // These bounds match the worked values given for MakeStl's input.
        Assert.Equal(new[] { 10f, 20f, 5f, 0f, 0f, -5f }, new[] { "MaxX", "MaxY", "MaxZ", "MinX", "MinY", "MinZ" }.Select(n => stl[n]));
    }

    [Fact]
    public void Trn_ReportsMissingModelFile()
    {
        using var spm = new SpmRunner();
        Assert.Contains("не найден", spm.Run("trn", "nomodel.spm"));
        // A failed translation creates no spd directory.
        Assert.False(Directory.Exists(spm.Path("spd")));
    }

    [Fact]
    public void ListPrintInfo_ShowTranslatedValues()
    {
        using var spm = new SpmRunner();
        WriteModel(spm);
        spm.Run("trn", "model.spm");

        // The PAR section holds 15 values. '\r' is stripped so the pattern works with either line
        // ending.
        Assert.Matches(@"\d\d\tPAR\t15\n", spm.Run("list", "razdel").Replace("\r", ""));

        string par = spm.Run("print", "PAR");
        Assert.Contains("PAR\t2\t1.5", par);
        Assert.Contains("PAR\t3\t2.5", par);

        // A start and an end limit the output to indices 2..3.
        string names = spm.Run("print", "NAME", "2", "3");
        Assert.Equal(new[] { "2", "3" }, names.Split('\n').Where(l => l.StartsWith("NAME\t")).Select(l => l.Split('\t')[1]));
        Assert.Contains("NAME\t2\tДеталь", names);

        // An end past the section size is reported and clamped to 15.
        string past = spm.Run("print", "PAR", "1", "999");
        Assert.Contains("Фактический размер раздела (15) меньше указанного (999)", past);
        Assert.DoesNotContain("PAR\t16\t", past);
        Assert.Contains("Индекс начала не может быть меньше значения 1", spm.Run("print", "PAR", "0", "1"));

        string info = spm.Run("info");
        Assert.Contains("Код корневого объекта: model", info);
        Assert.Contains("Имя базы: model", info);
    }

    [Theory]
    [InlineData("info")]
    [InlineData("print", "PAR")]
    [InlineData("list", "razdel")]
    [InlineData("par")]
    [InlineData("exp", "spb")]
    public void Commands_ReportMissingBase(params string[] args)
    {
        // The work directory is empty, so there is neither a project file nor a base.
        using var spm = new SpmRunner();
        string output = spm.Run(args);
        Assert.Contains("Не правильный путь до файла с базой", output);
        Assert.DoesNotContain("Unhandled exception", output);
    }

    [Fact]
    public void ImpStep_WritesSpdWithTree()
    {
        using var spm = new SpmRunner();
        spm.Write("part.stp", """
            ISO-10303-21;
            HEADER;
            FILE_SCHEMA(('CONFIG_CONTROL_DESIGN'));
            ENDSEC;
            DATA;
            #1=PRODUCT('P1','Деталь','',(#2));
            #2=PRODUCT_CONTEXT('',#3,'mechanical');
            #3=APPLICATION_CONTEXT('design');
            #4=PRODUCT_DEFINITION_CONTEXT('part definition',#3,'design');
            ENDSEC;
            END-ISO-10303-21;
            """);
        spm.Run("imp", "step", "part.stp");
        // Points print at part.spd in the work directory, where the import wrote it.
        spm.Write("spmProject.json", """{ "RootModelCode": "part", "SPBaseDirectory": "" }""");

        // Object numbers follow the instance numbers. A referencing instance becomes a child of
        // the one it refers to: #4 refers to #3, so PRED of 4 is 3.
        Assert.Contains("NAME\t2\tInstance name: #2; Entity name: PRODUCT_CONTEXT; References: #3", spm.Run("print", "NAME"));
        Assert.Contains("PRED\t4\t3", spm.Run("print", "PRED"));
        string sled = spm.Run("print", "SLED");
        Assert.Contains("SLED\t3\t2", sled);
        Assert.Contains("SLED\t2\t1", sled);

        // номера экземпляров с пропусками
        spm.Write("part.stp", """
            ISO-10303-21;
            DATA;
            #10=APPLICATION_CONTEXT('design');
            #11=PRODUCT_CONTEXT('',#10,'mechanical');
            #12=PRODUCT('B-100','bracket','',(#11));
            #20=CARTESIAN_POINT('origin',(0.,0.,0.));
            #24=AXIS2_PLACEMENT_3D('',#20,#22,#23);
            #30=SHAPE_REPRESENTATION('bracket shape',(#24,#21),#11);
            ENDSEC;
            """);
        // The second file has gaps in its numbering, and #24 and #30 refer to instances absent
        // from DATA (#21, #22, #23). The import must still finish.
        Assert.Contains("Файл записан!", spm.Run("imp", "step", "part.stp"));
        Assert.Contains("NAME\t12\tInstance name: #12; Entity name: PRODUCT; References: #11", spm.Run("print", "NAME"));
        Assert.Contains("PRED\t11\t10", spm.Run("print", "PRED"));
        Assert.Contains("SLED\t10\t11", spm.Run("print", "SLED"));
        string kwel = spm.Run("print", "KWEL");
        Assert.Contains("KWEL\t10\t1", kwel);
        Assert.Contains("KWEL\t24\t1", kwel);
    }

    [Fact]
    public void ImpStep_EntityOnSeveralLines_UnreadableFileReported()
    {
        using var spm = new SpmRunner();
        // Instance #1 spans two lines and is followed by a blank line. It must be joined so that
        // its reference to #2 is kept.
        spm.Write("part.stp", "ISO-10303-21;\nHEADER;\nENDSEC;\nDATA;\n#1=PRODUCT('P1','Деталь','',\n  (#2));\n\n"
            + "#2=PRODUCT_CONTEXT('',#3,'mechanical');\n#3=APPLICATION_CONTEXT('design');\nENDSEC;\nEND-ISO-10303-21;\n");
        spm.Run("imp", "step", "part.stp");
        spm.Write("spmProject.json", """{ "RootModelCode": "part", "SPBaseDirectory": "" }""");
        string names = spm.Run("print", "NAME");
        Assert.Contains("NAME\t1\tInstance name: #1; Entity name: PRODUCT; References: #2", names);
        Assert.Contains("NAME\t3\tInstance name: #3; Entity name: APPLICATION_CONTEXT", names);

        Assert.Contains("Ошибка импорта файла none.stp", spm.Run("imp", "step", "none.stp"));
        // A failed import leaves no base behind.
        Assert.False(File.Exists(spm.Path("none.spd")));
    }
}
