using devDept.Eyeshot.Entities;


using System.Collections.Generic;
using System.Linq;
namespace LORRAVIA {
    /// <summary>
    /// A Command list for loading CAD files
    /// </summary>
    public class CADLoadCommands : CommandList {

        /// <summary>
        /// Base command list for CAD loading, with helpers to turn selected geometry into entities.
        /// </summary>
        public CADLoadCommands(Workspace ws) : base(ws) {
        }

        #region Supporting Methods

        protected List<Entity> ConvertEntityPiecesToEntities(IList<EntityPiece> piecesList) {
            // Keeps only the first item of each tuple the geometer returns, which is the entity.
            return Geometer.getEntityFromEntityPieces(piecesList).Select(f => f.Item1).ToList();
        }

        /// <summary>
        /// Sort a list of selected geometry wrappers in the view into faces, edges, vertices and their owning nodes.
        /// </summary>
        /// <param name="selectedGeometry">The list of selected geometry wrappers in the view.</param>
        /// <param name="faces">The list of selected EntityPieces of faces.</param>
        /// <param name="edges">The list of selected EntityPieces of edges.</param>
        /// <param name="vertices">The list of selected EntityPieces of vertices.</param>
        /// <param name="nodes">The unique list of selected GeometryNodes that own either faces, edges or points</param>
        protected void GetSelectedEntities(IReadOnlyCollection<IViewIndependentEntityWrapper> selectedGeometry,
                                                        out List<EntityPiece> faces,
                                                        out List<EntityPiece> edges,
                                                        out List<EntityPiece> vertices,
                                                        out HashSet<GeometryNode> nodes) {

            // All outputs start empty, so an empty selection gives empty lists and an empty set
            // and is never null.
            faces = new List<EntityPiece>();
            edges = new List<EntityPiece>();
            vertices = new List<EntityPiece>();
            // The comparer decides node identity, so selecting several faces, edges or vertices of
            // one node adds that node only once.
            nodes = new HashSet<GeometryNode>(new CAD3DNodeEqualityComparer()); //make sure the list only contains one reference to any GeometryNode

            foreach (var geType in selectedGeometry) {
                switch (geType.EntityLevel) {
                    case EntityLevel.FACE:
                        // The "as" cast gives null if the wrapper is not an EntityPiece, and that
                        // null is still added to the list.
                        faces.Add(geType as EntityPiece);
                        nodes.Add(geType.ViewIndependentNode);
                        break;
                    case EntityLevel.EDGE:

                        edges.Add(geType as EntityPiece);
                        nodes.Add(geType.ViewIndependentNode);
                        break;
                    case EntityLevel.VERTEX:
                        vertices.Add(geType as EntityPiece);
                        nodes.Add(geType.ViewIndependentNode);
                        break;
                    // A whole entity adds only its owning node and no piece to any list.
                    case EntityLevel.ENTITY:
                        nodes.Add(geType.ViewIndependentNode);
                        break;
                    case EntityLevel.NONE:
                        break;
                }
            }


        }
        #endregion
    }
}
