/*
 * Runs a divide-all operation using an Examine3VirtualExternalDivider built from the project.
 * Until the model graph is externally divided, it first drops the ground surface node's geometry
 * from the geometry to divide. Geometry that the divider marks as virtual external is named
 * "Excavated", and new nodes get an excavation material for every stage.
 */
using System.Collections.Generic;
using System.Linq;
using CM2Interop;
using EntityOperators;
using LORRAVIA;


namespace Examine3
{
    class Ex3ExternalLessDivideAllOperationNode : ExternalLessDivideAllOperationNode
    {
        public Ex3ExternalLessDivideAllOperationNode(string uid, string name, IEnumerable<IGraphGeometryNode> inactv_exps, IEnumerable<IGraphGeometryNode> inactv_spls, Examine3Project proj, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) :
            base(uid, name, inactv_exps, inactv_spls, proj?.Examine3ModelGraph, gpa, bw)
        {
            Ex3Proj = proj;
        }

        public Examine3Project Ex3Proj { get; private set; }

        protected override bool run(IEnumerable<IGraphGeometryNode> exps, IEnumerable<IGraphGeometryNode> spls, out GeometryDivider exd)
        {
            exd = new Examine3VirtualExternalDivider(Ex3Proj, _gpa, _bw);
            // The third argument is passed as null, and the inactive exposures come from the
            // base-class field.
            return exd.Run(exps, spls, null, _inactiveExps,
                collapseVolumeParams());
        }

        protected override bool getGeoms(out IEnumerable<IGraphGeometryNode> exps, out IEnumerable<IGraphGeometryNode> spls)
        {
            bool got_geoms = base.getGeoms(out exps, out spls);
            if (!got_geoms)
            {
                return false;
            }
            var gn = Ex3Proj.Examine3ModelGraph.GroundSurfaceNode;
            if (!Ex3Proj.Examine3ModelGraph.IsExternalDivided && gn != null)
            {
                // LINQ Except also drops duplicates, so after this filter each geometry appears
                // once in each sequence.
                exps = exps.Except(gn.GetEnumerable());
                spls = spls.Except(gn.GetEnumerable());
            }
            return got_geoms;
        }

        protected override string getNameForNewNode(IGraphGeometryNode ign)
        {
            return VirtualExternalDivider.IsGeomVirtualExternal(ign) ? "Excavated" : base.getNameForNewNode(ign);
        }

        protected override void applyDefaultMaterialProperties(GeometryNode gn)
        {
            // A null node is skipped, and the material is created with a null argument.
            gn?.ApplyPropertyForAllStages(new ExcavationMaterial(null));
        }
    };
}
