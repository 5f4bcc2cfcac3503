/*
 * Plain data carriers that the server fills and serializes to JSON for the web client. A
 * DTOforRender holds two flags and a list of RenderItem entries. Each RenderItem carries position,
 * rotation and scale, an Operation string, an axis and a list of Polygon objects, and each Polygon
 * is a list of Vertex points with optional normals.
 */
namespace obdera.spm.DTO
{
    public class DTOforRender
    {
        public bool doCSG { get; set; }
        public bool doStereo { get; set; }
        public List<RenderItem> Items  { get; set; }


        /// <summary>
        /// Items starts as an empty list so callers can add to it at once, while both flags keep
        /// their default of false.
        /// </summary>
        public DTOforRender()
        {
            Items = new List<RenderItem>();
        }
    }

    public class RenderItem
    {
        public int ID { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float PositionZ { get; set; }
        public float RotationX { get; set; }
        public float RotationY { get; set; }
        public float RotationZ { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float ScaleZ { get; set; }
        public string Operation { get; set; }
        public float AxisX { get; set; }
        public float AxisY { get; set; }
        public float AxisZ { get; set; }
        public List<Polygon> Polygons { get; set; }


        public RenderItem()
        {
            // ID starts at -1 rather than 0 and Operation at an empty string. AxisX is 1, so the
            // default axis is (1, 0, 0), while ScaleX, ScaleY and ScaleZ stay 0 unless set.
            ID = -1;
            Operation = string.Empty;
            AxisX = 1.0f;
            Polygons = new List<Polygon>();
        }
    }
    public class Polygon
    {
        public List<Vertex> FacePoints { get; set; }

        public Polygon()
        {
            FacePoints = new List<Vertex>() { };
        }
    }
    public class Vertex
    {
        public float PointX { get; set; }
        public float PointY { get; set; }
        public float PointZ { get; set; }
        public float NormalX { get; set; }
        public float NormalY { get; set; }
        public float NormalZ { get; set; }

        /// <summary>
        /// Leaves all six coordinates at 0.
        /// </summary>
        public Vertex()
        {

        }

        /// <summary>
        /// Sets only the position, so the normal stays (0, 0, 0).
        /// </summary>
        public Vertex(float x, float y, float z)
        {
            PointX = x;
            PointY = y;
            PointZ = z;
        }

        public Vertex(float x, float y, float z, float normal_x, float normal_y, float normal_z)
        {
            PointX = x;
            PointY = y;
            PointZ = z;
            NormalX = normal_x;
            NormalY = normal_y;
            NormalZ = normal_z;
        }
    }
}
