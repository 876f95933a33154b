/*
 * Builds one result mesh from the first stage's geology and excavation leaves whose material for
 * that stage is not "No Material". It joins their meshes with a conformal union and merges any
 * separate pieces. The label constructor builds it at once; the entity constructor keeps the
 * entities it is given. The new mesh is enlarged slightly and becomes the clean entity, and the
 * original entity is then rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
namespace GarveNix
{
    /// <summary>
    /// Basically a QueryNode that automatically draws a heat map.
    /// </summary>
    public class HeatMapQueryNode : QueryNode
    {
        public new const string NodeFileLabel = "HeatMapNode";

        public HeatMapQueryNode(string uid, string name, LabelModel label,
           CAD3DGraph graph, bool initializeLater) :
           base(uid, name, null, label, graph, 0, false, initializeLater)
        {
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;

            // If no leaf qualifies or building fails, the node keeps what the base constructor set
            // up.
            refreshHeatMap();
        }

        public HeatMapQueryNode(string uid, string name, Entity originalEnt, Entity cleanEnt,
            CAD3DGraph graph, bool initializeLater) :
            base(uid, name, originalEnt, cleanEnt, graph, 0, false, initializeLater)
        {
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;
        }

        protected void refreshHeatMap()
        {
            var newShell = constructShell(GeomGraph);

            if (newShell == null)
                return;

            try
            {
                newShell.Regen(0);

                Point3D centroid = newShell.Vertices.Average();

                double minZ = newShell.Vertices.Min(x => x.Z);

                // The pivot sits at the vertices' mean X and Y and their lowest Z, so the 1% scale
                // leaves the base height fixed; a mesh with min Z 10 still rests at Z 10.
                Point3D point3D = new Point3D(centroid.X, centroid.Y, minZ);

                newShell.Scale(point3D, 1.01);

                // The clean entity must be set before the original is rebuilt from it.
                setCleanEntity(newShell, false);

                updateOriginalEntityFromClean(false);
            }
            catch(Exception e)
            {
                // Any failure ends the refresh without reporting it.
                return;
            }
        }

        protected static Mesh constructShell(IEnumerable<Mesh> selectedEnts)
        {
            var shell = CM2Util.Boolean.Conformal.Union(selectedEnts, false);

            if (shell == null || !shell.Any())
                return null;
            else if(shell.Count != 1)
            {
                // Several disjoint union results become one mesh.
                return shell.CombineMesh();
            }
            else
            {
                return shell.First();
            }
        }

        protected static Mesh constructShell(CAD3DGraph graph)
        {
            var stages = graph?.StagedProject?.Stages;

            if (stages == null || !stages.Any())
                return null;

            // Only the first stage's properties decide which leaves take part.
            var curStage = stages[0];

            var excavationAndGeologyLeavesWFactors = graph?.getExternalVolumeLeaves()?.Where(gn => 
            {
                // A leaf with no property entry for this stage is left out.
                if (gn.Role == "Geology" || gn.Role == CAD3DGraph.EXCAVATION_ROLE)                
                    if (gn.AppliedProperties != null && gn.AppliedProperties.TryGetValue(curStage, out PropertyData pd))
                        return pd?.Name != "No Material";                

                return false;
            });

            // Leaves whose sub-mesh chain yields null are dropped by OfType.
            return constructShell(excavationAndGeologyLeavesWFactors.Select(gn => gn?.Sub?.Mesh?.Input).OfType<Mesh>());
        }

        public override void IntersectWithMesh()
        {
            //do nothing
            
            return;
        }
    }
}
