// Stand-in for devDept.Geometry.Interval (outside library not served by any registry): a range [t0, t1] of
// curve parameters.
namespace devDept.Geometry
{
    public class Interval
    {
        public double t0 { get; set; }

        public double t1 { get; set; }

        public Interval() { }

        public Interval(double t0, double t1)
        {
            this.t0 = t0;
            this.t1 = t1;
        }

        public double Length => t1 - t0;

        public double Mid => (t0 + t1) / 2;

        /// <summary>The parameter at the given fraction of the range (0 gives t0, 1 gives t1).</summary>
        public double ParameterAt(double fraction) => t0 + (t1 - t0) * fraction;

        public bool Contains(double t) => t >= t0 && t <= t1;

        public object Clone() => new Interval(t0, t1);

        public override string ToString() => "[" + t0 + ", " + t1 + "]";
    }
}
