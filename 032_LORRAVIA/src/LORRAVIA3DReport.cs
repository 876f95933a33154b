
/*
 * Report, cover page and project summary variants that differ from their bases only by supplying
 * the 3D property generator context. As a result, their property output treats Point3D and
 * Vector3D values as coordinates.
 */
namespace LORRAVIA
{
    public class LORRAVIA3DReport : LORRAVIAReport
    {
        public LORRAVIA3DReport(Project proj) : base(proj)
        {
        }

        public LORRAVIA3DReport() : base()
        {
        }

        protected override LORRAVIAPropertyGeneratorContext _context
        {
            get
            {
                // Each read creates a new context instance rather than caching one.
                return new LORRAVIA3DPropertyGeneratorContext();
            }
        }
    }

    public class LORRAVIA3DCoverPage : CoverPage
    {
        public LORRAVIA3DCoverPage(Project proj) : base(proj)
        {
        }

        protected override LORRAVIAPropertyGeneratorContext _context
        {
            get
            {
                return new LORRAVIA3DPropertyGeneratorContext();
            }
        }
    }

    public class LORRAVIA3DProjectSummary : ProjectSummary
    {
        public LORRAVIA3DProjectSummary(Project proj) : base(proj)
        {
        }

        protected override LORRAVIAPropertyGeneratorContext _context
        {
            get
            {
                return new LORRAVIA3DPropertyGeneratorContext();
            }
        }
    }
}
