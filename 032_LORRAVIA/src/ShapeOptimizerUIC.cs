/*
 * Tetrahedralises the coloured boundary surfaces of the selection, then gives every tetrahedron
 * whose quality is below the tolerance its own new domain. It then rebuilds a surface mesh per
 * domain, collapses them onto the original domains and adds the results as geometry. Any failing
 * step returns without a message, except when no tetrahedron falls below the tolerance.
 */
using CM2Util;
using System.Collections.Generic;
using System.Linq;
using MeshUtility = EntityOperators.MeshUtility;
using Filter = EntityOperators.Filter;
using DevExpress.Xpf.Core;
using Map = EntityOperators.Map;
using System.Windows;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class ShapeOptimizerUIC : ModelCleaningUIC
    {
        public ShapeOptimizerUIC(Workspace context) : base(context)
        {

        }
        protected override void run(double tol = 0.1)
        {
            
            FaceColouredBoundaryMap fcbm = FaceColouredBoundaryMap.Create(UID2GN?.Values);
            if (fcbm == null || !fcbm.CleanConcat(out var tris, out var ipts, out var idx2colr))
                return;

            // Colours are kept in both directions, as an index-to-colour map and its inverse.
            TetraMesh tm = new TetraMesh(tris, ipts) { Idx2Colr = idx2colr, Colr2Idx = idx2colr.InverseMap() };
            var partitionSettings = pSet;
            if (!tm.Run(partitionSettings))
                return;

            var dom2tet = tm.Dom2TetIDs;
            // Pivots are the domains that existed before any tetrahedron was split off.
            HashSet<int> pivots = new HashSet<int>(dom2tet.Keys);
            tm.TetID2CorrectedDom = new List<(int TetID, int CorrDom)>();
            int nextDom = dom2tet.Keys.Max() + 1;
            var q = tm.TetID2Q;
            // The index in the quality list is used as the tetrahedron id. For example, with
            // domains 0 to 3 and tol 0.1, tetrahedra with quality 0.05 and 0.08 become domains 4
            // and 5.
            for (int i = 0; i < q.Count; i++)
                if (q[i] < tol)
                    tm.TetID2CorrectedDom.Add((i, nextDom++));
            
            if (tm.TetID2CorrectedDom.Count == 0)
            {
                MessageBox.Show("Nothing is re-arranged as every element has quality higher than " + tol);
                return;
            }
            
            var opts = tm.OPts.ToArray();
            Dictionary<int, ColouredMesh> dom2mesh = new Dictionary<int, ColouredMesh>();
            Map.KeyedHashset<(int, int, int), int> faces = default;
            foreach (var d in tm.Dom2Tets)
            {
                var skin = MeshUtility.Tri.FindSkin(d.Value, ref faces, true);
                // Each domain skin is stripped of unused vertices and coloured per triangle.
                if (skin != null && Filter.FilterOutUnusedVertices(skin, opts, out var tris2, out var pts2, out var _))
                    dom2mesh.Add(d.Key, ColouredMesh.Create(tris2, pts2, Misc.IdxToColour(tris2.Count)));
            }
            
            // The pivot set tells Collapse which domains are the originals, and the result holds
            // one mesh per collapsed entry.
            if (!Boundary.Collapse(pivots, dom2mesh, out var collapsed, out var map, null))
                return;
            foreach (var p in collapsed)
                MeshUtility.FixNormal(p.Value, 0.001);
            
            // The bracket around both undo steps groups the node-list changes they make.
            GeomGraph.beginLongNodeListOperation();
            // Every collapsed mesh is added as a "merged" node, all inside a single undoable step.
            var actions = collapsed.Select(kv => new AddPrimitiveGeomAction(GeomGraph, "merged", null, kv.Value, "Geology")).ToArray();
            UndoRedo.DoAction(new MultipleUndoableActions("Model Cleaning", actions));

            // The non-pivot domains are exactly the newly split low-quality tetrahedra. They are
            // concatenated into one cleaned mesh and added as a separate undo step.
            IEnumerable<ColouredMesh> cleaned = dom2mesh.Where(kv => !pivots.Contains(kv.Key)).Select(kv => kv.Value);

            Misc.Concat(cleaned, out var cleanedTris, out var cleanedPts);

            UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, "not pivot", null, MeshUtility.CleanMesh(cleanedPts, cleanedTris), "Geology"));
            GeomGraph.endLongNodeListOperation();
        }
    }
}
