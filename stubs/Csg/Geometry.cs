// Замена внешней библиотеки Csg (её не раздаёт ни один реестр пакетов): небольшая собственная реализация
// только тех членов, которые вызывает geo/spmGeometry.cs. Здесь: векторы, вершины, плоскости, многоугольники, матрицы.
namespace Csg
{
    public class Vector3D
    {
        public double X, Y, Z;
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3D operator +(Vector3D a, Vector3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator *(Vector3D a, double k) => new(a.X * k, a.Y * k, a.Z * k);
        public double Dot(Vector3D b) => X * b.X + Y * b.Y + Z * b.Z;
        public Vector3D Cross(Vector3D b) => new(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double Length => Math.Sqrt(Dot(this));
    }

    public class Vector2D
    {
        public double X, Y;
        public Vector2D(double x, double y) { X = x; Y = y; }
    }

    public class Vertex
    {
        public Vector3D Pos;
        public Vector2D Tex;
        public Vertex(Vector3D pos, Vector2D tex) { Pos = pos; Tex = tex; }

        /// <summary>Точка на отрезке от этой вершины к b, доля t</summary>
        internal Vertex Lerp(Vertex b, double t) =>
            new(Pos + (b.Pos - Pos) * t, new(Tex.X + (b.Tex.X - Tex.X) * t, Tex.Y + (b.Tex.Y - Tex.Y) * t));
    }

    /// <summary>Плоскость Normal·p = W, Normal единичная</summary>
    public class Plane
    {
        public Vector3D Normal;
        public double W;
        public Plane(Vector3D normal, double w) { Normal = normal; W = w; }
        internal Plane Flipped() => new(Normal * -1, -W);
    }

    public class Polygon
    {
        /// <summary>Площадь, меньше которой многоугольник считается вырожденным</summary>
        internal const double MinArea = 1e-10;

        public List<Vertex> Vertices;
        /// <summary>null у вырожденного (нулевой площади) многоугольника</summary>
        public Plane Plane;

        /// <summary>Плоскость считается по всем вершинам (метод Ньюэлла), годится и для невыпуклых</summary>
        public Polygon(List<Vertex> v)
        {
            Vertices = v;
            Vector3D n = new(0, 0, 0);
            for (int i = 0; i < v.Count; i++)
            {
                Vector3D a = v[i].Pos, b = v[(i + 1) % v.Count].Pos;
                n = n + new Vector3D((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            double len = n.Length; // удвоенная площадь
            if (v.Count >= 3 && len / 2 > MinArea)
            {
                n = n * (1 / len);
                Plane = new Plane(n, n.Dot(v[0].Pos));
            }
        }

        internal Polygon(List<Vertex> v, Plane plane) { Vertices = v; Plane = plane; }

        internal bool IsDegenerate => Plane == null;

        internal Polygon Flipped()
        {
            var v = new List<Vertex>(Vertices);
            v.Reverse();
            return new Polygon(v, Plane.Flipped());
        }
    }

    /// <summary>
    /// Матрица 4x4 для точек-строк: p' = p * M, перенос в нижней строке.
    /// Поэтому A * B сначала применяет A, потом B.
    /// </summary>
    public class Matrix4x4
    {
        private readonly double[,] m = new double[4, 4];

        private Matrix4x4() { }

        private static Matrix4x4 Identity()
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++) r.m[i, i] = 1;
            return r;
        }

        public static Matrix4x4 Translation(Vector3D v)
        {
            var r = Identity();
            r.m[3, 0] = v.X; r.m[3, 1] = v.Y; r.m[3, 2] = v.Z;
            return r;
        }

        /// <summary>Поворот против часовой стрелки, если смотреть с конца оси; угол в градусах</summary>
        private static Matrix4x4 Rotation(int a, int b, double degrees)
        {
            double f = Math.PI * degrees / 180.0, c = Math.Cos(f), s = Math.Sin(f);
            var r = Identity();
            r.m[a, a] = c; r.m[a, b] = s;
            r.m[b, a] = -s; r.m[b, b] = c;
            return r;
        }

        public static Matrix4x4 RotationX(double degrees) => Rotation(1, 2, degrees);
        public static Matrix4x4 RotationY(double degrees) => Rotation(2, 0, degrees);
        public static Matrix4x4 RotationZ(double degrees) => Rotation(0, 1, degrees);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r.m[i, j] += a.m[i, k] * b.m[k, j];
            return r;
        }

        internal Vector3D Apply(Vector3D p, double w = 1) => new(
            p.X * m[0, 0] + p.Y * m[1, 0] + p.Z * m[2, 0] + w * m[3, 0],
            p.X * m[0, 1] + p.Y * m[1, 1] + p.Z * m[2, 1] + w * m[3, 1],
            p.X * m[0, 2] + p.Y * m[1, 2] + p.Z * m[2, 2] + w * m[3, 2]);
    }
}
