using devDept.Eyeshot.Entities;

using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Geometry node carrying a displacement on one face, edge, vertex or whole entity.
    /// </summary>
    public class DisplacementGeometryNode : BoundaryApplicationGeometryNode
    {
        #region public

        /// <summary>
        /// Constructor for creating a node inside DisplacementOperationNode
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <param name="applied_geometry"></param>
        public DisplacementGeometryNode(string uid, string name, PropertyApplicatorNode parent, System.Tuple<Entity, EntityLevel, List<int>> applied_geometry, bool initializeLater)
            : base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            FileLabel = "DisplacementGeometryNode";

            // This should never happen, but just in case
            if (AppliedOn != EntityLevel.FACE && AppliedOn != EntityLevel.EDGE && AppliedOn != EntityLevel.VERTEX && AppliedOn != EntityLevel.ENTITY)
            {
                AppliedOn = EntityLevel.NONE;
            }

            Role = CAD3DGraph.DISPLACEMENT_ROLE;
        }

        /// <summary>
        /// Constructor called when loading a BoundaryApplicationGeometryNode from a file
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="name"></param>
        /// <param name="origEntity"></param>
        /// <param name="cleanEntity"></param>
        /// <param name="applied_on"></param>
        /// <param name="idx"></param>
        /// <param name="label"></param>
        /// <param name="graph"></param>
        public DisplacementGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater)
        {
            FileLabel = "DisplacementGeometryNode";

            Role = CAD3DGraph.DISPLACEMENT_ROLE;
        }

        #endregion public

        #region static

        /// <summary>
        /// A normal restraint is allowed only if every edge or vertex in the selection lies on a
        /// selected face; every other preset is always allowed.
        /// </summary>
        public static bool CanSetType(DisplacementType preset, IList<EntityPiece> all_subs)
        {
            #region Early return cases

            if (preset != DisplacementType.RESTRAIN_NORMAL)
            {
                return true;
            }
            // If it's not, we only let it proceed if the node is connected to faces only
            if (all_subs == null || all_subs.Count() <= 0)
            {
                return true; // If it's deleted, do nothing since the deletion code will delete this node too
            }
            #endregion
            // Pieces at any other level are ignored by the check.
            var faces = all_subs.Where(i => i.EntityLevel == EntityLevel.FACE).ToHashSet();
            var sub_edges = all_subs.Where(i => i.EntityLevel == EntityLevel.EDGE || i.EntityLevel == EntityLevel.VERTEX).ToHashSet();

            // verts that are on the same face
            var connected_verts_edges = new HashSet<EntityPiece>();
            foreach (var i in faces)
            {
                var node = i?.ViewIndependentNode;
                // Faces with no view-independent node add nothing, so edges on them will fail the
                // check.
                if (node == null) continue;
                var temp_verts = node.Sub.GetVerticesOnFace(i);
                if (temp_verts != null && temp_verts.Count() > 0)
                {
                    connected_verts_edges.AddRange(temp_verts);
                }
                var temp_edges = node.Sub.GetEdgesOnFace(i);
                if (temp_edges != null && temp_edges.Count() > 0)
                {
                    connected_verts_edges.AddRange(temp_edges);
                }
            }
            foreach (var i in sub_edges)
            {
                // One edge or vertex not on any selected face rejects the whole selection.
                if (!connected_verts_edges.Contains(i)) return false;
            }
            return true;
        }
        public bool CanSetType(DisplacementType preset)
        {
            // With no PropertyApplicatorNode parent this passes null, which allows the preset.
            var all_subs = (ParentOperation as PropertyApplicatorNode)?.SubEntityPieces;
            return CanSetType(preset, all_subs);
        }


        #endregion

        public static string restrain_normal_warning = "Normal restraint is applicable to Geometry connected to Faces only.\n\n";
    }
}
