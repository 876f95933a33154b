using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
namespace LORRAVIA
{
    /// <summary>
    /// Action for creating a surface node from a contour line
    /// </summary>
    public class SurfaceFromContoursAction : UndoableAction, IAsyncAction
    {
        CAD3DGraph _graph;
        List<GeometryNode> _lines;
        Entity _surf;
        bool _addEdge;
        double _minFilterDist;
        double _maxFilterDist;
        IV1BCMesher _mesher;
        /// <summary>
        /// A private field rather than a property, so only this action sees the created node.
        /// </summary>
        SurfaceFromContoursOperationNode Operation;

        /// <summary>
        /// Constructor for <see cref="SurfaceFromContoursAction"/> 
        /// </summary>
        /// <param name="lines">List of contour lines to be used for this surface</param>
        /// <param name="surf">The surface of an existing volume to imprint contour lines onto</param>
        /// <param name="addEdge">High-level of Z in contour lines to set as imprinting height</param>
        /// <param name="minFilterDist">Minimum distance between points of contour lines to be imprinted</param>
        /// <param name="maxFilterDist">Maximum distance between points of contour lines to be imprinted</param>
        /// <param name="mesher">Value to override the referened Median Axial Length</param>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        public SurfaceFromContoursAction(List<GeometryNode> lines, Entity surf, bool addEdge, double minFilterDist, double maxFilterDist, IV1BCMesher mesher, CAD3DGraph graph) : base("Surface From Contours")
        {
            _graph = graph;
            _lines = lines;
            _surf = surf;
            _addEdge = addEdge;
            _minFilterDist = minFilterDist;
            _maxFilterDist = maxFilterDist;
            _mesher = mesher;

            // Any surface made from contours always marks mesh and results as affected, whatever
            // the inputs.
            bool globalGeo = true;
            Affects.Add("Mesh", globalGeo);
            Affects.Add("Results", globalGeo);
        }

        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        ///<inheritdoc/>
        public override bool Do()
        {
            bool isValid = false;
            Log = "";
            if (Operation == null)
            {
                // The first run builds the surface in the background with the given mesher; redo
                // re-adds the stored node.
                Operation = _graph.addSurfaceFromContours(_lines, _surf, _addEdge, _minFilterDist, _maxFilterDist, Worker, _mesher);
                isValid = Operation != null;
            }
            else
            {
                isValid = RFCBackgroundWorker.RunOnGUIIfPossible(() => _graph.addExistingNode(Operation), Worker);
            }
            if (isValid)
            {
                // The contour lines and any other GeometryNode parents are hidden once the surface
                // exists.
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                    {
                        if (gn != null)
                            gn.IsVisibleOverride = false;
                    }
                }
                , Worker);
            }
            else
            {
                // Any failure, including a failed re-add on redo, reports the selection as
                // unsuitable.
                Log = "Selected Geometry was not suitable for creating surface.";
            }

            return isValid;
        }

        ///<inheritdoc/>
        public override bool Undo()
        {
            bool isValid = false;
            Log = "";
            // Inputs are shown again only if the surface node is removed.
            isValid = _graph.removeSubTreeFromGraph(Operation);
            if (!isValid)
            {
                Log = "Failed to remove " + Operation.Name;
            }
            else
            {
                foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                {
                    if (gn != null)
                        gn.IsVisibleOverride = true;
                }
            }
            return isValid;
        }
    }
}
