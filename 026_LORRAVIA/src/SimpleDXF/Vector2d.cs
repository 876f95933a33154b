namespace SimpleDXF
{
    /// <summary>
    /// A 2D position read from a DXF file.
    /// </summary>
    public struct Vector2d
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
