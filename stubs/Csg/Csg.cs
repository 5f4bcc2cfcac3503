namespace Csg
{
    public class Vector3D { public double X, Y, Z; public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; } }
    public class Vector2D { public Vector2D(double x, double y) { } }
    public class Vertex { public Vector3D Pos; public Vertex(Vector3D pos, Vector2D tex) { Pos = pos; } }
    public class Plane { public Vector3D Normal; }
    public class Polygon { public List<Vertex> Vertices; public Plane Plane; public Polygon(List<Vertex> v) { Vertices = v; } }
    public class Matrix4x4
    {
        public static Matrix4x4 Translation(Vector3D v) => throw new NotImplementedException();
        public static Matrix4x4 RotationX(double d) => throw new NotImplementedException();
        public static Matrix4x4 RotationY(double d) => throw new NotImplementedException();
        public static Matrix4x4 RotationZ(double d) => throw new NotImplementedException();
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => throw new NotImplementedException();
    }
    public class Solid
    {
        public List<Polygon> Polygons = new();
        public int ID;
        public string Operation;
        public static Solid FromPolygons(List<Polygon> p) => throw new NotImplementedException();
        public Solid Union(params Solid[] s) => throw new NotImplementedException();
        public Solid Substract(params Solid[] s) => throw new NotImplementedException();
        public Solid Transform(Matrix4x4 m) => throw new NotImplementedException();
    }
    public class SphereOptions { public Vector3D Center; public double Radius; }
    public class CylinderOptions { public Vector3D Start, End; public double RadiusStart, RadiusEnd, SectorAngle; public int Resolution; }
    public static class Solids
    {
        public static Solid Cube(Vector3D size, Vector3D center) => throw new NotImplementedException();
        public static Solid Sphere(SphereOptions o) => throw new NotImplementedException();
        public static Solid Cylinder(CylinderOptions o) => throw new NotImplementedException();
        public static Solid PlastZY(List<Vertex> v, double t) => throw new NotImplementedException();
        public static Solid SolidFromTriangles(List<Vertex> v) => throw new NotImplementedException();
    }
}
