/*
 * Records an annotation edit as two vertex snapshots and switches the node between them. Both
 * snapshots are taken in the constructor, the old one from origNode and the edited one from node.
 * Do writes the edited vertices, and Undo writes the old ones and then recomputes the graph's
 * scale factors. Exceptions from SetVertices are caught and reported through Log.
 */
using devDept.Geometry;

namespace LORRAVIA
{
   public class EditAnnotationAction : UndoableAction
   {
      #region member variables

      private readonly CAD3DGraph _graph;
      private readonly string _annotationName;
      #endregion

      #region constructors

      /// <summary>
      /// Constructor.
      /// </summary>
      public EditAnnotationAction (
            CAD3DGraph graph, string annotationName, devDept.Eyeshot.Entities.Entity origEntity, devDept.Eyeshot.Entities.Entity cleanEntity, AnnotationNode node, AnnotationNode origNode, AnnotationParameters newParams = null,
            AnnotationParameters oldParams = null, bool notifyOnUpdateOriginalFromClean = false) : base("Edit Annotation " + annotationName)
        {
            _graph = graph;
            _annotationName = annotationName;
            Node = node;

            // Clone gives each snapshot its own array, so later changes to either entity's vertex
            // array leave them intact, though the Point3D objects inside are shared.
            oldPoints = (Point3D[])origNode.Entity.Vertices.Clone();
            editedPoints = (Point3D[])node.Entity.Vertices.Clone();

            // The node's own graph and role set the common Affects flags, and Results and Mesh are
            // added after them.
            node.GeomGraph.SetAffectsFlagsForCommonActions(this, node.Role);
         this.Affects.Add("Results", false);
         this.Affects.Add("Mesh", false);
        }
        #endregion

        #region properties

        public AnnotationNode Node
        {
            get; private set;
        }

            public Point3D[] oldPoints
        {
            get; private set;
        }

            public Point3D[] editedPoints
        {
            get; private set;
        }

        #endregion

      #region methods

      public override bool Do ()
        {
            // rv is never changed, so a caller sees a SetVertices failure only through Log.
            bool rv = true;
            
            Log = "";

            try
            {
                Node?.SetVertices(editedPoints);
            }
            catch
            {
                Log = "Could not set new vertices";
            }

            return rv;
        }

      public override bool Undo ()
        {
            bool rv = true;

            Log = "";

            try
            {
                Node?.SetVertices(oldPoints);
                _graph.computeScaleFactors(true);
            }
            catch
            {
                Log = "Could not set old vertices";
            }

            return rv;
        }
        #endregion
    }
}
