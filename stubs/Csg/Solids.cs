// Замена внешней библиотеки Csg (её не раздаёт ни один реестр пакетов): небольшая собственная реализация
// только тех членов, которые вызывает geo/spmGeometry.cs. Здесь: построение тел-примитивов.
namespace Csg
{
    public class SphereOptions
    {
        public Vector3D Center = new(0, 0, 0);
        public double Radius = 1;
    }

    public class CylinderOptions
    {
        public Vector3D Start = new(0, 0, 0), End = new(1, 0, 0);
        public double RadiusStart = 1, RadiusEnd = 1;
        public int Resolution = 24;
        /// <summary>Угол, на который разложены грани боковой поверхности (360 - полный круг)</summary>
        public double SectorAngle = 360;
    }

    public static class Solids
    {
        private const int SphereSlices = 16, SphereStacks = 8;

        /// <summary>Прямоугольный параллелепипед полного размера size с центром center</summary>
        public static Solid Cube(Vector3D size, Vector3D center)
        {
            // вершина k: бит 0 - X, бит 1 - Y, бит 2 - Z
            var c = Enumerable.Range(0, 8).Select(k => center + new Vector3D(
                size.X * ((k & 1) - 0.5), size.Y * (((k >> 1) & 1) - 0.5), size.Z * (((k >> 2) & 1) - 0.5))).ToList();
            int[][] faces = { new[] { 0, 2, 6, 4 }, new[] { 1, 3, 7, 5 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 0, 1, 3, 2 }, new[] { 4, 5, 7, 6 } };
            return Convex(faces.Select(f => f.Select(k => c[k]).ToList()));
        }

        public static Solid Sphere(SphereOptions o)
        {
            Vector3D P(int i, int j)
            {
                double t = 2 * Math.PI * i / SphereSlices, f = Math.PI * j / SphereStacks;
                return o.Center + new Vector3D(Math.Cos(t) * Math.Sin(f), Math.Sin(t) * Math.Sin(f), Math.Cos(f)) * o.Radius;
            }
            var faces = new List<List<Vector3D>>();
            for (int i = 0; i < SphereSlices; i++)
                for (int j = 0; j < SphereStacks; j++)
                    faces.Add(new() { P(i, j), P(i + 1, j), P(i + 1, j + 1), P(i, j + 1) });
            return Convex(faces);
        }

        /// <summary>Цилиндр или усечённый конус от Start до End; RadiusEnd = 0 - конус; Resolution граней</summary>
        public static Solid Cylinder(CylinderOptions o)
        {
            var axis = o.End - o.Start;
            double len = axis.Length;
            if (len == 0) return new Solid();
            var d = axis * (1 / len);
            var u = d.Cross(Math.Abs(d.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0));
            u = u * (1 / u.Length);
            var v = d.Cross(u);
            Vector3D Ring(Vector3D center, double r, int k)
            {
                double a = Math.PI * o.SectorAngle / 180.0 * k / o.Resolution;
                return center + (u * Math.Cos(a) + v * Math.Sin(a)) * r;
            }
            var ks = Enumerable.Range(0, o.Resolution).ToList();
            var faces = new List<List<Vector3D>>
            {
                ks.Select(k => Ring(o.Start, o.RadiusStart, k)).ToList(),
                ks.Select(k => Ring(o.End, o.RadiusEnd, k)).ToList()
            };
            foreach (int k in ks)
                faces.Add(new() { Ring(o.Start, o.RadiusStart, k), Ring(o.Start, o.RadiusStart, k + 1), Ring(o.End, o.RadiusEnd, k + 1), Ring(o.End, o.RadiusEnd, k) });
            return Convex(faces);
        }

        /// <summary>
        /// Призма вдоль +X толщиной thickness по контуру в плоскости x = 0 (Y, Z); контур может быть невыпуклым,
        /// обход любой, повторы подряд идущих точек (и последней с первой) убираются
        /// </summary>
        public static Solid PlastZY(List<Vertex> v, double thickness)
        {
            var p = Dedup(v.Select(x => x.Pos).ToList());
            int n = p.Count;
            double area2 = 0;
            for (int i = 0; i < n; i++) area2 += p[i].Y * p[(i + 1) % n].Z - p[(i + 1) % n].Y * p[i].Z;
            if (n < 3 || Math.Abs(area2) / 2 <= Polygon.MinArea) return new Solid();
            if (area2 < 0) p.Reverse(); // против часовой стрелки, если смотреть с +X

            Vector3D At(int i, double x) => new(x, p[i].Y, p[i].Z);
            var faces = new List<List<Vector3D>>();
            foreach (var piece in CapPieces(p))
            {
                faces.Add(piece.Select(i => At(i, thickness)).ToList());
                faces.Add(piece.Select(i => At(i, 0)).Reverse().ToList());
            }
            for (int i = 0; i < n; i++)
                faces.Add(new() { At(i, 0), At((i + 1) % n, 0), At((i + 1) % n, thickness), At(i, thickness) });
            var polys = faces.Select(f => new Polygon(f.Select(V).ToList()));
            // при отрицательной толщине тело зеркально, обход граней меняется на обратный
            return Solid.FromPolygons(polys.Where(x => !x.IsDegenerate).Select(x => thickness < 0 ? x.Flipped() : x).ToList());
        }

        /// <summary>Тело из треугольников: каждые три вершины подряд</summary>
        public static Solid SolidFromTriangles(List<Vertex> v)
        {
            var polys = new List<Polygon>();
            for (int i = 0; i + 2 < v.Count; i += 3) polys.Add(new Polygon(new List<Vertex> { v[i], v[i + 1], v[i + 2] }));
            return Solid.FromPolygons(polys);
        }

        private static Vertex V(Vector3D p) => new(p, new(0, 0));

        private static List<Vector3D> Dedup(List<Vector3D> p)
        {
            var r = new List<Vector3D>();
            foreach (var x in p)
                if (r.Count == 0 || (x - r[^1]).Length > 1e-9) r.Add(x);
            while (r.Count > 1 && (r[0] - r[^1]).Length <= 1e-9) r.RemoveAt(r.Count - 1);
            return r;
        }

        /// <summary>
        /// Выпуклое тело из граней с любым обходом: каждая грань обращается наружу от среднего всех точек
        /// (оно внутри выпуклого тела); вырожденные грани отбрасываются
        /// </summary>
        private static Solid Convex(IEnumerable<List<Vector3D>> faces)
        {
            var list = faces.Select(Dedup).ToList();
            var all = list.SelectMany(f => f).ToList();
            if (all.Count == 0) return new Solid();
            var c = all.Aggregate(new Vector3D(0, 0, 0), (s, x) => s + x) * (1.0 / all.Count);
            var polys = list.Select(f => new Polygon(f.Select(V).ToList())).Where(x => !x.IsDegenerate)
                .Select(x => x.Plane.Normal.Dot(c) > x.Plane.W ? x.Flipped() : x).ToList();
            return Solid.FromPolygons(polys);
        }

        /// <summary>Контур против часовой стрелки (Y, Z): весь, если выпуклый, иначе треугольники отсечением "ушей"</summary>
        private static List<List<int>> CapPieces(List<Vector3D> p)
        {
            double Cross(int a, int b, int c) => (p[b].Y - p[a].Y) * (p[c].Z - p[a].Z) - (p[b].Z - p[a].Z) * (p[c].Y - p[a].Y);
            var idx = Enumerable.Range(0, p.Count).ToList();
            if (idx.All(i => Cross(idx[(i + p.Count - 1) % p.Count], i, idx[(i + 1) % p.Count]) >= 0)) return new() { idx };
            var pieces = new List<List<int>>();
            while (idx.Count > 3)
            {
                int found = -1;
                for (int k = 0; k < idx.Count && found < 0; k++)
                {
                    int a = idx[(k + idx.Count - 1) % idx.Count], b = idx[k], c = idx[(k + 1) % idx.Count];
                    if (Cross(a, b, c) > 0 && !idx.Any(m => m != a && m != b && m != c &&
                        Cross(a, b, m) >= 0 && Cross(b, c, m) >= 0 && Cross(c, a, m) >= 0))
                    {
                        pieces.Add(new() { a, b, c });
                        found = k;
                    }
                }
                if (found < 0) break; // ушей нет (самопересечение): остаток одним многоугольником
                idx.RemoveAt(found);
            }
            pieces.Add(idx);
            return pieces;
        }
    }
}
