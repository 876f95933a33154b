namespace Slide3
{
    /// <summary>
    /// One corner of a result column: its plan position, the elevation of the slip surface at the
    /// column base (Zbase) and of the ground surface at its top (Zsurf).
    /// </summary>
    public class ColumnCorners
    {
        public double X;
        public double Y;
        public double Zbase;
        public double Zsurf;

        public ColumnCorners() { }
    }
}
