/*
 * ExportTests runs a full spm export in its own runner and reads the .spb back with convertToSPD
 * to compare it with the .spd. It also edits a path in a specification file through specifUtils,
 * and checks segment-stream reuse and segment-base attributes directly. The static constructor
 * registers the code-pages provider, which .NET needs before Encoding.GetEncoding(1251) can be
 * used here.
 */
using System.Text;
using obdera.spm.db;
using obdera.spm.utils;
using vsegmCS;

namespace spm.Tests;

/// <summary>
/// Экспорт в сегментную базу (spm exp spb), чтение ее обратно и пути файла спецификации
/// </summary>
public class ExportTests
{
    static ExportTests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>Двоичный STL из двух треугольников</summary>
    static byte[] TwoTriangles()
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write(new byte[80]);
        w.Write(2u);
        float[][] points = [[0, 0, 0], [10, 0, 0], [0, 5, 0], [0, 0, 2], [10, 0, 2], [0, 5, -1]];
        for (int t = 0; t < 2; t++)
        {
            w.Write(new byte[12]);
            for (int p = 0; p < 3; p++) foreach (float c in points[t * 3 + p]) w.Write(c);
            w.Write((short)0);
        }
        return ms.ToArray();
    }

    [Fact]
    public void ExpSpb_ReadBackByConvertToSPD_GivesSameValuesAsSpd()
    {
        using var r = new SpmRunner();
        // Places an STL element S1 between two boxes, reading part.stl, so export must fill the
        // STLIDX row and the Max/Min parameters.
        r.Write("model.spm", "+объект; код=model; тип=0; имя=Модель;\n+параметры; a=2; b=;\n" +
            "+элементы; элемент=E1; код=box; д=b;\nэлемент=S1; код=stlbin; Файл='part.stl';\nэлемент=E2; код=box; д=5;\n" +
            "+формулы; b=a*3;\n+положение; связь=E1-S1; x=10; uz=90;\nсвязь=S1-E2; y=a;\n");
        r.Write("box.spm", "+объект; код=box; тип=0; имя=Куб;\n+параметры; д=1;\n");
        r.Write("stlbin.spm", "+объект; код=stlbin; тип=3; имя=STL;\n+параметры; Файл(т:файл)=''; MaxX=; MaxY=; MaxZ=; MinX=; MinY=; MinZ=;\n");
        File.WriteAllBytes(r.Path("part.stl"), TwoTriangles());

        r.Run("init");
        r.Run("trn", "model.spm");
        string output = r.Run("exp", "spb");

        Assert.Contains("Сохранили СПБ", output);
        spmDB spd = spmDBManager.ReadFromBinaryFile(r.Path("spd/model.spd"));
        VBaz.baz_wklbz(out TSegmBase baz, 4, r.Path("spd/model.spb"));
        spmDB back = convert.convertToSPD(baz);
        // разделы, которых нет в .spd, созданы по разметке spm.bz с размерами, которые ждут загрузчики BririNia
        Assert.Equal(12, bazUtils.getRazdelItemSize("OPKON", baz));
        VBaz.baz_wykbz(baz);

        // элемент stlbin третий (перед ним записи STLIDX пусты), MaxX - пятый параметр
        Assert.Equal([6, 1], spd.IntArrayValues["STLIDX"][2]);
        // PAR entry 5 is MaxX, and the expected 10 is the largest X in part.stl.
        Assert.Equal(10f, spmDBManager.GetFloatValue(spd, "PAR", 5));
        // Scalar sections are compared whole; array sections are compared row by row below.
        foreach (string name in new[] { "NRAN", "PRED", "SLED", "SPSLED" })
            Assert.Equal(spd.IntValues[name], back.IntValues[name]);
        Assert.Equal(spd.FloatValues["PAR"], back.FloatValues["PAR"]);
        foreach (string name in new[] { "NAME", "IDEN" })
            Assert.Equal(spd.StringValues[name], back.StringValues[name]);
        foreach (string name in new[] { "STPAR", "STMS", "MS", "STLIDX" })
        {
            int count = spmDBManager.GetRazdelMaxIndex(spd, name);
            Assert.Equal(count, spmDBManager.GetRazdelMaxIndex(back, name));
            for (int i = 1; i <= count; i++)
            {
                List<int> expected = spmDBManager.GetIntArrayValue(spd, name, i);
                // A row that is empty in the .spd reads back from the .spb as [0, 0].
                Assert.Equal(expected.Count == 0 ? [0, 0] : expected, spmDBManager.GetIntArrayValue(back, name, i));
            }
        }
    }

    [Fact]
    public void SetSpecifPathValue_ThenGet_ChangesOnlyThatEntry()
    {
        string dir = Directory.CreateTempSubdirectory("spm-spec-").FullName;
        try
        {
            string layout = Path.Combine(dir, "spec.bz"), spec = Path.Combine(dir, "test.spc");
            // EXT holds eight 10-byte items and NAME eight 256-byte items, filled as E0 to E7 with
            // paths "/old dir/0" to "/old dir/7".
            File.WriteAllText(layout, "         1 EXT    W    10 ;\n         2 NAME   W   256 ;\n");
            var enc = Encoding.GetEncoding(1251);
            byte[] ext = new byte[8 * 10], names = new byte[8 * 256];
            for (int i = 0; i < 8; i++)
            {
                enc.GetBytes("E" + i).CopyTo(ext, i * 10);
                enc.GetBytes("/old dir/" + i).CopyTo(names, i * 256);
            }
            Assert.Equal(0, VBaz.baz_forbz(out TSegmBase baz, layout, spec));
            VBaz.baz_zapbzb(baz, "EXT", 1, 8, ext);
            VBaz.baz_zapbzb(baz, "NAME", 1, 8, names);
            VBaz.baz_wykbz(baz);

            // Only E5 may change; the unchanged E4 and E7 show that the write hit the right
            // 256-byte slot and did not spill into its neighbours.
            specifUtils.SetSpecifPathValue("E5", "/new dir/f.txt", spec);

            Assert.Equal("/new dir/f.txt", specifUtils.GetSpecifPathValue("E5", spec));
            Assert.Equal("/old dir/4", specifUtils.GetSpecifPathValue("E4", spec));
            Assert.Equal("/old dir/7", specifUtils.GetSpecifPathValue("E7", spec));
        }
        finally
        {
            // The temporary directory is removed even when an assertion fails.
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void SegmStream_FreeList_GivesEachFreedSegmentOnceAndGrowsAfterClearAndPack()
    {
        // повторное удаление того же сегмента не вносит его в список свободных второй раз
        TSegmStream s = new TSegmStream(new MemoryStream(), 512);
        for (int i = 0; i < 4; i++) s.AddSegment();
        s.SetPosition(1);
        s.DeleteSegment();
        s.DeleteSegment();
        List<int> added = [];
        // Segments 0 to 3 exist and 1 was freed twice; the adds return 1 and then 4, so the freed
        // segment is reused once before the stream grows.
        for (int i = 0; i < 2; i++) { s.AddSegment(); added.Add(s.Position()); }
        Assert.Equal([1, 4], added);

        // после взятия первого из двух свободных Pack отсекает второй с конца, и поток растет дальше
        s.SetPosition(2);
        s.DeleteSegment();
        s.SetPosition(4);
        s.DeleteSegment();
        s.AddSegment();
        s.Pack();
        added.Clear();
        for (int i = 0; i < 2; i++) { s.AddSegment(); added.Add(s.Position()); }
        // After Pack the stream ends at segment 3 again, so the next adds return 4 and 5.
        Assert.Equal([4, 5], added);

        // после Clear сегменты добавляются с нулевого
        s.Clear();
        for (int i = 0; i < 2; i++) s.AddSegment();
        Assert.Equal(2, s.SegmentCount());
    }

    [Fact]
    public void SegmBase_AttributesReachCaller_ReadPastListedSegmentsThrows_FortranStringHasNoNul()
    {
        TSegmBase b = new TSegmBase(new MemoryStream());
        b.AddRazdel("A", 'S', 4);
        // B is a W section with 8-byte items; writing three items should make its attributes read
        // 1, 'W', 8, 3, 3 and 1.
        b.AddRazdel("B", 'W', 8);
        Assert.Equal(0, VBaz.baz_zapbzb(b, "B", 1, 3, new byte[24]));
        int nomrzd = -1, tip = 0, rel = 0, nel = 0, maxel = 0, npz = 0;
        Assert.Equal(0, VBaz.baz_atrrzd(b, "B", ref nomrzd, ref tip, ref rel, ref nel, ref maxel, ref npz));
        Assert.Equal([1, 'W', 8, 3, 3, 1], [nomrzd, tip, rel, nel, maxel, npz]);

        b.SetActiveRazdel("A");
        b.Write(new byte[8], 8);
        b.ActiveRazdel.iPos = 600;   // раздел занимает один сегмент (500 байт данных)
        // A read at position 600 lies past the only listed segment of A, so Read must throw
        // instead of reading beyond it.
        Assert.Throws<ArgumentOutOfRangeException>(() => b.Read(new byte[4], 4));

        // Trailing blanks of the Fortran string are trimmed, and a string filling all five bytes
        // comes back whole with no NUL added.
        Assert.Equal("ABC", VBaz.ConvertFromFortranString("ABC  ", 5));
        VBaz.ConvertFromFortranString("ABCDE", out string to, 5);
        Assert.Equal("ABCDE", to);
    }
}
