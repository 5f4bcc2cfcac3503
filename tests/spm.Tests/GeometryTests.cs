/*
 * Tests of spmGeometry rendering. Each test writes spm model text, and the subassembly Sub when it
 * is needed, into its own temporary directory. It translates the model with spmTranslator against
 * the sys directory beside the test binaries, then compiles render items with CSG on or off. The
 * checks cover placement through nested links, the volume left after a subtracted subassembly, and
 * the dropping of faces with zero area.
 */
using System.Text;
using obdera.spm.DTO;
using obdera.spm.geo;
using obdera.spm.trn;

namespace spm.Tests;

/// <summary>Правила geo/spmGeometry: положение по связям, вычитание (тело=-), вырожденные грани</summary>
public class GeometryTests
{
    // подсборка: параллелепипед 30x10x10, сдвинутый в своей сборке на x=10
    private const string Sub = "+объект; код=sub; тип=0; имя=Подсборка;\n" +
        "+элементы; элемент=Q; код=paral; о1=30; о2=10; о3=10;\n+положение; связь=0-Q; x=10;\n";

    [Fact]
    public void NestedLink_OwnMovesHappenInParentFrame()
    {
        var r = Render(false, "+объект; код=model; тип=0;\n+элементы; элемент=B; код=paral; о1=10; о2=10; о3=10;\n элемент=A; код=sub;\n" +
            "+положение; связь=0-B;\nсвязь=B-A; x=100; uz=90;\n", Sub);
        // Q (4): x 0..30 -> сдвиг x=10 -> поворот сборки на 90 вокруг Z -> сдвиг сборки x=100
        var q = r.Items.Single(i => i.ID == 4).Polygons.SelectMany(p => p.FacePoints).ToList();
        // Y and Z start at -5..5 because paral is centred on those axes. After the x=10 shift, x
        // runs 10..40. The 90° turn maps (x, y) to (-y, x), giving x -5..5 and y 10..40. The
        // parent shift then adds 100 to x. Rounding to 3 digits absorbs the rotation's floating
        // error.
        Assert.Equal((95, 105), (Math.Round(q.Min(v => v.PointX), 3), Math.Round(q.Max(v => v.PointX), 3)));
        Assert.Equal((10, 40), (Math.Round(q.Min(v => v.PointY), 3), Math.Round(q.Max(v => v.PointY), 3)));
        Assert.Equal((-5, 5), (Math.Round(q.Min(v => v.PointZ), 3), Math.Round(q.Max(v => v.PointZ), 3)));
    }

    [Fact]
    public void SubtractedSubassembly_CutsItsBodies()
    {
        // подсборка с тело=- вычитает свой куб 30x10x10 (x 10..40) из коробки 100x50x20
        var r = Render(true, "+объект; код=model; тип=0;\n+элементы; элемент=B; код=paral; о1=100; о2=50; о3=20;\n" +
            " элемент=A; код=sub; тело=-;\n+положение; связь=B-A;\n", Sub);
        // With CSG on, the subtracted body is merged into the box, so only one item is left.
        var item = Assert.Single(r.Items);
        // Signed volume by the divergence theorem: each face is fanned into triangles from vertex
        // 0, and each triangle adds the determinant with the origin divided by 6. The sum is the
        // enclosed volume only if every face is oriented the same way, so this also checks
        // winding.
        double vol = item.Polygons.Sum(p => Enumerable.Range(1, p.FacePoints.Count - 2).Sum(i =>
        {
            Vertex a = p.FacePoints[0], b = p.FacePoints[i], c = p.FacePoints[i + 1];
            return (a.PointX * (b.PointY * c.PointZ - b.PointZ * c.PointY) - a.PointY * (b.PointX * c.PointZ - b.PointZ * c.PointX)
                + a.PointZ * (b.PointX * c.PointY - b.PointY * c.PointX)) / 6;
        }));
        // Precision 0 compares rounded values: 100000 - 3000 = 97000, because Q lies at x 10..40,
        // inside the box's 0..100.
        Assert.Equal(100 * 50 * 20 - 30 * 10 * 10, vol, 0);
    }

    [Fact]
    public void FlatElement_DegenerateFacesDropped()
    {
        // о3 не задан: боковые грани нулевой площади отбрасываются, в JSON нет NaN
        var r = Render(false, "+объект; код=model; тип=0;\n+элементы; элемент=B; код=paral; о1=10; о2=10;\n");
        // Only the two faces of area 10x10 remain.
        Assert.Equal(2, Assert.Single(r.Items).Polygons.Count);
        Assert.DoesNotContain("NaN", obdera.tools.ObjectConverterManager.GetJSONStringFromObject(r));
    }

    private static DTOforRender Render(bool csg, string model, string sub = null)
    {
        // A fresh directory per call lets sub.spm be found by its code, sub, without leaking into
        // other tests.
        var dir = Directory.CreateTempSubdirectory("spm-geo-");
        try
        {
            File.WriteAllText(Path.Combine(dir.FullName, "model.spm"), model);
            if (sub != null) File.WriteAllText(Path.Combine(dir.FullName, "sub.spm"), sub);
            var db = spmTranslator.TranslateFromFilePath(Path.Combine(dir.FullName, "model.spm"),
                new() { new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "sys")) }, Encoding.UTF8);
            return new spmGeometry().CompileItemsForRender(db, dir.FullName, csg);
        }
        finally
        {
            // The render result is computed before this runs, so deleting the files cannot affect
            // it; it also runs when translation throws.
            dir.Delete(true);
        }
    }
}
