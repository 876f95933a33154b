namespace LORRAVIA
{
    /// <summary>
    /// The point in plan (X, Y) imported coordinates are taken relative to; the origin until the
    /// user picks a vertex in an import window's preview.
    /// </summary>
    public class ReferencePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
