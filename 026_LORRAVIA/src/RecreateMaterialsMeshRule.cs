using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Rebuilds the materials mesh from the primary polyline, bounded by the secondary polylines.
    /// </summary>
    /// <remarks>
    /// Materials already assigned to a meshed materials mesh are carried over to the new mesh.
    /// </remarks>
    public class RecreateMaterialsMeshRule : CAD2DGeometryFixRule
    {
        /// <summary>
        /// The primary node type is the exterior to mesh; the secondary types are boundaries inside
        /// it.
        /// </summary>
        public RecreateMaterialsMeshRule(System.Reflection.TypeInfo exteriorType,
            System.Collections.Generic.IList<System.Reflection.TypeInfo> boundariesToMesh, 
            System.Collections.Generic.IList<bool> includeSecondarySubTypes = null)
        {
            AddPrimaryNodeTypeList(new System.Collections.Generic.List<System.Reflection.TypeInfo> {exteriorType}, null);
            AddSecondaryNodeTypeList(boundariesToMesh, includeSecondarySubTypes);
        }
        protected override bool IsCorrectNodeType (System.Reflection.TypeInfo type)
        {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode)))
                return true;
            return false;
        }
        public override void Execute (CAD2DProject cadProject)
        {
            var database = cadProject.Database;
            var primaryNodes = RetrievePrimaryNodes(database).OfType<Polyline2DNode>().ToList();
            var secondaryNodes = RetrieveSecondaryNodes(database).OfType<Polyline2DNode>().ToList();

            var materialsMeshNode = database.GetFirstNode(typeof(MaterialsMeshNode), true) as MaterialsMeshNode;

            // With no exterior polyline, any existing mesh is reset and nothing is rebuilt.
            if (primaryNodes.Count == 0)
            {
                materialsMeshNode?.ResetMesh(true);
                return;
            }

            //The way this algorithm is designed, multiple polylines may be specified in the same file. In which case, more than one
            // loop may be applicable, e.g. multiple rectangles to denote different areas of soil depending on the load scenario.
            //This is not supported; only the first polyline is used.
            var firstPolyline = primaryNodes.FirstOrDefault();
            
            System.Collections.Generic.List<MaterialsOnlyMeshTriangle> keep = null;
            if (materialsMeshNode != null)
            {
                // Triangles and materials have to be taken before MeshPolylines replaces the mesh,
                // or the assignments cannot be carried over.
                if(materialsMeshNode.hasBeenMeshed)
                {
                    materialsMeshNode.GetTrianglesAndMaterials(out keep);
                }
                materialsMeshNode.MeshPolylines(firstPolyline, secondaryNodes);
                if(keep?.Count > 0)
                {
                    materialsMeshNode.AssignFromAnotherMaterialsMesh(keep);
                    keep.Clear();
                }
            }
        }
    }
}
