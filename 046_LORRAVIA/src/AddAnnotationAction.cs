/*
 * Wraps adding one annotation node to a CAD3DGraph as an undoable step. The first Do builds the
 * node from the given entities and parameters through AnnotationOperationNode.addAnnotation and
 * keeps it in NewNode. A Do after an Undo does not build again: it puts that same node back with
 * addExistingNode. Undo removes the node's subtree from the graph. Both directions end by
 * recomputing the graph's scale factors and report failure text through Log.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class AddAnnotationAction : UndoableAction
    {
        #region member variables

        private readonly CAD3DGraph _graph;
        private readonly string _annotationName;

        private readonly Entity _originalEntity;
        private readonly Entity _cleanEntity;

        private readonly AnnotationParameters _parameters;
      #endregion

      #region constructors

      /// <summary>
      /// Constructor.
      /// </summary>
      public AddAnnotationAction (
            CAD3DGraph graph, string annotationName, Entity origEntity, Entity cleanEntity, AnnotationParameters parameters) : base("Add Annotation " + annotationName)
       {
            _graph = graph;
            _annotationName = annotationName;

            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;

            _parameters = parameters;
            // NewNode stays null until a first Do succeeds, and Do uses that to tell a first run
            // from a redo.
            NewNode = null;

            // Lets the graph fill in the Affects flags for this action, with null where
            // EditAnnotationAction passes the node's role.
            graph.SetAffectsFlagsForCommonActions(this, null);

        }
        #endregion

        #region properties

        public AnnotationNode NewNode
        {
            get; private set;
        }

        #endregion

        #region methods

        public override bool Do ()
        {
            bool rv = false;

            Log = "";

            if (NewNode == null)
            {
                // Either entity alone is enough to try building the node, and nothing is built
                // only when both are null.
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = "Could not create annotation.";
                }
                else
                {   
                  NewNode = AnnotationOperationNode.addAnnotation(_originalEntity, _cleanEntity, _annotationName, null, false,
                        _parameters, _graph);
                  if (NewNode == null)
                  {
                     Log = "Failed to add " + _annotationName;
                  }
                   else
                   {
                      rv = true;
                   }
                }
         }
         else
         {
            rv = _graph.addExistingNode(NewNode);
            if (rv == false)
            {
               Log = "Failed to add " + _annotationName;
            }
         }
         // Runs whether or not the add succeeded, so the scale factors follow whatever the graph
         // now holds.
         _graph.computeScaleFactors(true);
            return rv;
        }

        public override bool Undo ()
        {
            Log = "";

            bool rv = _graph.removeSubTreeFromGraph(NewNode);
            if (rv == false)
            {
               Log = "Failed to remove " + _annotationName;
            }
            _graph.computeScaleFactors(true);
            return rv;
        }
        #endregion
    }
}
