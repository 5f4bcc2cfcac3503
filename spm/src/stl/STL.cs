namespace obdera.spm.stl
{
    /// <summary>
    /// Чтение двоичного STL: заголовок 80 байт, число треугольников (uint32), записи по 50 байт
    /// (нормаль, три вершины, атрибут); нормаль не читается
    /// </summary>
    public static class STL
    {
        private const int HeaderSize = 80;
        private const int RecordSize = 50;

        public class Point
        {
            public float X { get; set; }
            public float Y { get; set; }
            public float Z { get; set; }
        }

        public class Triangle
        {
            public Point Point1 { get; set; } = new();
            public Point Point2 { get; set; } = new();
            public Point Point3 { get; set; } = new();
        }

        /// <summary>
        /// Число треугольников из заголовка файла
        /// </summary>
        public static int getTrianglesCount(byte[] data)
        {
            if (data.Length < HeaderSize + 4)
            {
                return 0;
            }
            return (int)BitConverter.ToUInt32(data, HeaderSize);
        }

        /// <summary>
        /// Треугольники файла, не больше count и не больше помещающихся в данные
        /// </summary>
        public static List<Triangle> getTriangles(byte[] data, int count)
        {
            List<Triangle> result = new List<Triangle>();
            for (int i = 0; i < count; i++)
            {
                int offset = HeaderSize + 4 + i * RecordSize;
                if (offset + RecordSize > data.Length)
                {
                    break;
                }
                result.Add(new Triangle
                {
                    Point1 = ReadPoint(data, offset + 12),
                    Point2 = ReadPoint(data, offset + 24),
                    Point3 = ReadPoint(data, offset + 36)
                });
            }
            return result;
        }

        private static Point ReadPoint(byte[] data, int offset)
        {
            return new Point
            {
                X = BitConverter.ToSingle(data, offset),
                Y = BitConverter.ToSingle(data, offset + 4),
                Z = BitConverter.ToSingle(data, offset + 8)
            };
        }
    }
}
