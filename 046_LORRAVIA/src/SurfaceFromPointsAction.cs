using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
namespace LORRAVIA
{
    /// <summary>
    /// Action to create a surface from point clouds and lines (contour lines or line intersections)
    /// </summary>
    public class SurfaceFromPointsAction : UndoableAction, IAsyncAction
    {
        CAD3DGraph _graph;
        List<GeometryNode> _lines;
        List<Point3D> _points;
        Entity _surf;
        bool _interpolateOn;
        bool _extrapolateOn;
        SurfaceInterpolationMethod _interpMethod;
        SurfaceResolutionType _resolutionType;
        PointCloudSimplificationParameters _pcSimplification;
        /// <summary>
        /// A private field holding the node built by the first Do; redo reuses it.
        /// </summary>
        SurfaceFromPointsOperationNode Operation;

        /// <summary>
        /// Constructor for <see cref="SurfaceFromPointsAction"/> 
        /// </summary>
        /// <param name="lines">List of contour lines to be used for this surface</param>
        /// <param name="points">List of points to be used for this surface</param>
        /// <param name="surf">The surface of an existing volume to use for extrapolation</param>
        /// <param name="interpolateOn">Option to interpolate result</param>
        /// <param name="extrapolateOn">Option to extrapolate result</param>
        /// <param name="interpMethod">Interpolate Method Option: Inverse Distance, Kriging, Spline</param>
        /// <param name="resolutionType">Resolution Type Option: Lowest, Low, Medium, High, Highest</param>
        /// <param name="pcSimplification">Optional point simplification, pass null if unused</param>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        public SurfaceFromPointsAction(List<GeometryNode> lines, List<Point3D> points, Entity surf, bool interpolateOn, bool extrapolateOn, 
            SurfaceInterpolationMethod interpMethod, SurfaceResolutionType resolutionType, PointCloudSimplificationParameters pcSimplification, CAD3DGraph graph) : base("Surface From Contours")
        {
            _graph = graph;
            _lines = lines;
            _points = points;
            _surf = surf;
            _interpolateOn = interpolateOn;
            _extrapolateOn = extrapolateOn;
            _interpMethod = interpMethod;
            _resolutionType = resolutionType;
            // May be null when no point simplification is wanted; it is passed on unchanged.
            _pcSimplification = pcSimplification;

            // Surfaces from points always mark mesh and results as affected.
            bool globalGeo = true;
            Affects.Add("Mesh", globalGeo);
            Affects.Add("Results", globalGeo);
        }

        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        /// <inheritdoc/>
        public override bool Do()
        {
            bool isValid = false;
            Log = "";
            if (Operation == null)
            {
                // The first run interpolates in the background from lines, points and an optional
                // surface; redo re-adds the stored node without recomputing.
                Operation = _graph.addSurfaceFromPoints(_lines, _points, _surf, 
                    _interpolateOn, _extrapolateOn, _interpMethod, _resolutionType, _pcSimplification, Worker);
                isValid = Operation != null;
            }
            else
            {
                isValid = RFCBackgroundWorker.RunOnGUIIfPossible(() => _graph.addExistingNode(Operation), Worker);
            }
            if (isValid)
            {
                // Line and other GeometryNode inputs are hidden on the GUI thread once the surface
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
                Log = "Failed create surface";
            }

            return isValid;
        }

        /// <inheritdoc/>
        public override bool Undo()
        {
            bool isValid = false;
            Log = "";
            // Inputs are shown again only if removal succeeds.
            isValid = _graph.removeSubTreeFromGraph(Operation);
            if(!isValid)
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
