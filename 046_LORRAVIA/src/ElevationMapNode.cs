/*
 * Builds a result node holding one mesh that encloses the model's material volumes. The graph-only
 * constructor derives this mesh at once. constructShell keeps the external volume leaves with a
 * geology or excavation role whose first-stage material is not "No Material", and unions their
 * input meshes. refreshElevationMap then enlarges the result by 1% and stores it as the clean and
 * original entity. The other constructor takes prebuilt entities and does no refresh.
 */
using static CM2Util.Boolean;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class ElevationMapNode : PrimitiveGeomNode
    {
        public ElevationMapNode(string uid, string name, CAD3DGraph graph, bool initializeLater) 
            : base(uid,name,null,null,null,graph,false, initializeLater) 
        {
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = "ElevationMapNode";
            // Only this constructor rebuilds the shell, since it passes null entities to the base.
            refreshElevationMap();
        }

        public ElevationMapNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater) 
            : base(uid, name, origEnt, cleanEnt, null, graph,false, initializeLater) 
        {
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = "ElevationMapNode";
        }

        protected void refreshElevationMap()
        {
            Mesh shell = constructShell(GeomGraph);
            if (shell == null)
                return;
            try
            {
                shell.Regen(0);
                Point3D center = shell.Vertices.Average();
                double minz = shell.Vertices.Min(x => x.Z);
                // Scaling about the centre's X and Y at the lowest Z grows the shell outward and
                // upward while vertices at minz keep their height; e.g. a vertex 10 above minz
                // ends 10.1 above it.
                Point3D scaleCenter = new Point3D(center.X, center.Y, minz);

                shell.Scale(scaleCenter, 1.01);

                setCleanEntity(shell, true, true);
                updateOriginalEntityFromClean();
            }
            catch (Exception) { }
        }

        protected static Mesh constructShell(IEnumerable<Mesh> selectedEnts)
        {
            var unionShell = Conformal.Union(selectedEnts)?.ToList();
            if (unionShell == null || !unionShell.Any())
                return null;

            // A single union piece is returned as is; several pieces are merged into one mesh.
            return unionShell.Count == 1 ? unionShell.First() : MeshUtility.CombineMesh(unionShell);
        }

        protected static Mesh constructShell(LORRAVIA.CAD3DGraph graph)
        {
            var stages = graph?.StagedProject?.Stages;
            if (stages == null || !stages.Any())
                return null;

            // Only the first stage's applied properties decide which leaves count.
            var stage = stages[0];
            var leaves = graph.getExternalVolumeLeaves();
            var finalLeaves = leaves
                .Where(gn => 
                (gn.Role == CAD3DGraph.GEOLOGY_ROLE || gn.Role == CAD3DGraph.EXCAVATION_ROLE) && 
                gn.AppliedProperties != null && gn.AppliedProperties.TryGetValue(stage, out PropertyData data) && 
                data?.Name != "No Material");

            return constructShell(finalLeaves.Select(gn => gn?.Sub?.Mesh?.Input).OfType<Mesh>());
        }
    }
}
