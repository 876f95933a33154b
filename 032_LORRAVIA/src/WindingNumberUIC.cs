/*
 * Times two winding-number implementations on the same data. The first selected mesh is the
 * surface and the second mesh's vertices are the query points. Each implementation is initialised,
 * run and asked for sidedness in its own benchmark section, and the report follows.
 */
using System.Linq;
using devDept.Eyeshot.Entities;
using IGLUtil;

namespace LORRAVIA
{
    public class WindingNumberUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
    {
        public WindingNumberUIC(Workspace context) : base(context, "WindingNumberUIC", 2)
        { }

        public override void Execute(object parameter)
        {
            // Exactly two selected nodes are required. Their enumeration order decides which is
            // the surface and which supplies the queries.
            if (UID2GN == null || UID2GN.Count != 2) return;
            var s = UID2GN.First().Value?.CleanEntity as Mesh;
            var q = UID2GN.Last().Value?.CleanEntity as Mesh;

            // Both nodes' clean entities must be meshes, otherwise nothing is measured.
            if (s == null || q == null) return;

            Benchmark b = new Benchmark();
            WindingNumber wn = new WindingNumber();
            FastWindingNumber fwn = new FastWindingNumber();
            
            b.Start(nameof(WindingNumber));
            // The surface is passed with unknown topology to both implementations. Any failing
            // step returns before Report, so nothing is reported.
            if (!wn.Initialize(s.Triangles, s.Vertices, WindingNumberBase.Topology.Unknown))
                return;

            if (!wn.Run(q.Vertices))
                return;

            if (!wn.Sidedness(out var wn_sides))
                return;

            b.Start(nameof(FastWindingNumber));

            if (!fwn.Initialize(s.Triangles, s.Vertices, WindingNumberBase.Topology.Unknown))
                return;

            if (!fwn.Run(q.Vertices))
                return;

            if (!fwn.Sidedness(out var fwn_sides))
                return;

            b.Report();
        }
    }
}
