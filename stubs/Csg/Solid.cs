// Замена внешней библиотеки Csg (её не раздаёт ни один реестр пакетов): небольшая собственная реализация
// только тех членов, которые вызывает geo/spmGeometry.cs. Здесь: тело и булевы операции над ним
// методом BSP-деревьев (дерево разбиения пространства плоскостями граней).
namespace Csg
{
    public class Solid
    {
        public List<Polygon> Polygons = new();
        public int ID;
        public string Operation;

        /// <summary>Тело из многоугольников; вырожденные (нулевой площади) отбрасываются</summary>
        public static Solid FromPolygons(List<Polygon> p) => new() { Polygons = p.Where(x => !x.IsDegenerate).ToList() };

        private Solid With(List<Polygon> p) => new() { Polygons = p, ID = ID, Operation = Operation };

        /// <summary>Объединение с телами s по очереди</summary>
        public Solid Union(params Solid[] s)
        {
            Solid r = this;
            foreach (var b in s) r = r.With(Combine(r.Polygons, b.Polygons, false));
            return r;
        }

        /// <summary>Вычитание тел s по очереди</summary>
        public Solid Substract(params Solid[] s)
        {
            Solid r = this;
            foreach (var b in s) r = r.With(Combine(r.Polygons, b.Polygons, true));
            return r;
        }

        public Solid Transform(Matrix4x4 m) => With(Polygons.Select(p =>
        {
            var v = p.Vertices.Select(x => new Vertex(m.Apply(x.Pos), x.Tex)).ToList();
            var n = m.Apply(p.Plane.Normal, 0);
            n = n * (1 / n.Length);
            return new Polygon(v, new Plane(n, n.Dot(v[0].Pos)));
        }).ToList());

        /// <summary>
        /// A ∪ B: у A убираются части внутри B, у B - части внутри A и части, лежащие на гранях A
        /// с той же стороной наружу (иначе общая грань вошла бы дважды). A - B = не(не A ∪ B).
        /// </summary>
        private static List<Polygon> Combine(List<Polygon> pa, List<Polygon> pb, bool subtract)
        {
            if (subtract && pa.Count == 0) return pa; // из пустого вычитать нечего
            var a = new BspNode(subtract ? pa.Select(p => p.Flipped()).ToList() : pa);
            var b = new BspNode(pb);
            a.ClipTo(b);
            b.ClipTo(a);
            b.Invert();
            b.ClipTo(a);
            b.Invert();
            var r = a.AllPolygons().Concat(b.AllPolygons()).Where(p => p.Vertices.Count >= 3);
            return (subtract ? r.Select(p => p.Flipped()) : r).ToList();
        }
    }

    /// <summary>
    /// Узел BSP-дерева: плоскость первой попавшей грани, грани в этой плоскости, поддеревья спереди и сзади.
    /// Пустое место сзади листа - внутренность тела. Обход без рекурсии, чтобы большие сетки не переполнили стек.
    /// </summary>
    internal class BspNode
    {
        private const double Eps = 1e-5;

        private Plane plane;
        private BspNode front, back;
        private List<Polygon> polygons = new();

        public BspNode(List<Polygon> list)
        {
            var work = new Stack<(BspNode, List<Polygon>)>();
            work.Push((this, list));
            while (work.Count > 0)
            {
                var (node, polys) = work.Pop();
                if (polys.Count == 0) continue;
                node.plane ??= polys[0].Plane;
                var f = new List<Polygon>();
                var b = new List<Polygon>();
                foreach (var p in polys) Split(node.plane, p, node.polygons, node.polygons, f, b);
                if (f.Count > 0) work.Push((node.front ??= new BspNode(), f));
                if (b.Count > 0) work.Push((node.back ??= new BspNode(), b));
            }
        }

        private BspNode() { }

        private IEnumerable<BspNode> Nodes()
        {
            var work = new Stack<BspNode>();
            work.Push(this);
            while (work.Count > 0)
            {
                var n = work.Pop();
                yield return n;
                if (n.front != null) work.Push(n.front);
                if (n.back != null) work.Push(n.back);
            }
        }

        public List<Polygon> AllPolygons() => Nodes().SelectMany(n => n.polygons).ToList();

        /// <summary>Внутреннее и внешнее меняются местами</summary>
        public void Invert()
        {
            foreach (var n in Nodes().ToList())
            {
                n.polygons = n.polygons.Select(p => p.Flipped()).ToList();
                n.plane = n.plane?.Flipped();
                (n.front, n.back) = (n.back, n.front);
            }
        }

        /// <summary>Части многоугольников list, лежащие вне тела этого дерева</summary>
        public List<Polygon> Clip(List<Polygon> list)
        {
            var result = new List<Polygon>();
            var work = new Stack<(BspNode, List<Polygon>)>();
            work.Push((this, list));
            while (work.Count > 0)
            {
                var (node, polys) = work.Pop();
                if (node.plane == null) { result.AddRange(polys); continue; }
                var f = new List<Polygon>();
                var b = new List<Polygon>();
                foreach (var p in polys) Split(node.plane, p, f, b, f, b);
                if (node.front != null) work.Push((node.front, f)); else result.AddRange(f);
                if (node.back != null) work.Push((node.back, b)); // сзади листа - внутри тела, отбрасываем
            }
            return result;
        }

        /// <summary>Убрать из этого дерева всё, что внутри тела дерева other</summary>
        public void ClipTo(BspNode other)
        {
            foreach (var n in Nodes()) n.polygons = other.Clip(n.polygons);
        }

        /// <summary>
        /// Раскладывает p относительно плоскости: лежащий в ней - в coFront/coBack по направлению нормали,
        /// целиком спереди или сзади - в front/back, пересекающий - режется на две части.
        /// </summary>
        private static void Split(Plane pl, Polygon p, List<Polygon> coFront, List<Polygon> coBack, List<Polygon> front, List<Polygon> back)
        {
            int n = p.Vertices.Count;
            var side = new int[n]; // 1 - спереди, -1 - сзади, 0 - в плоскости
            bool anyFront = false, anyBack = false;
            for (int i = 0; i < n; i++)
            {
                double d = pl.Normal.Dot(p.Vertices[i].Pos) - pl.W;
                side[i] = d > Eps ? 1 : d < -Eps ? -1 : 0;
                anyFront |= side[i] > 0;
                anyBack |= side[i] < 0;
            }
            if (!anyFront && !anyBack) { (pl.Normal.Dot(p.Plane.Normal) > 0 ? coFront : coBack).Add(p); return; }
            if (!anyBack) { front.Add(p); return; }
            if (!anyFront) { back.Add(p); return; }

            var f = new List<Vertex>();
            var b = new List<Vertex>();
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                Vertex vi = p.Vertices[i], vj = p.Vertices[j];
                if (side[i] >= 0) f.Add(vi);
                if (side[i] <= 0) b.Add(vi);
                if (side[i] * side[j] < 0)
                {
                    double t = (pl.W - pl.Normal.Dot(vi.Pos)) / pl.Normal.Dot(vj.Pos - vi.Pos);
                    var v = vi.Lerp(vj, t);
                    f.Add(v);
                    b.Add(v);
                }
            }
            if (f.Count >= 3) front.Add(new Polygon(f, p.Plane));
            if (b.Count >= 3) back.Add(new Polygon(b, p.Plane));
        }
    }
}
