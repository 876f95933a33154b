/*
 * An operation node in the geometry graph that turns its source contour nodes into one surface and
 * attaches that surface as a derived child. The constructor registers each source node as a parent
 * and stores the meshing settings. perform meshes the sources' clean entities unless a finished
 * geometry was passed in. Then, through RunOnGUIIfPossible, it clears the old children and adds a
 * new "Surface" node that takes the role and first PropertyData of the first source.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.StageFactors;
using EntityOperators.Map;

namespace LORRAVIA
{
    /// <summary>
    /// An operation that creates a surface from multiple contours.
    /// </summary>
    public class SurfaceFromContoursOperationNode : OperationNode
    {
        private readonly IV1BCMesher mesher;
        private readonly RFCBackgroundWorker bw;

        private readonly List<GeometryNode> originals;

        /// <summary>
        /// A non-null value passed to the constructor skips meshing in perform. When it is null,
        /// perform fills it from the contours.
        /// </summary>
        private Entity cleanedGeometry;

        public SurfaceFromContoursOperationNode(string uid, string name, List<GeometryNode> originalNodes,
            Entity newGeom, bool addEdge, double minFilterDist, double maxFilterDist,
            RFCBackgroundWorker bw, IV1BCMesher mesher, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            FileLabel = @"SurfaceFromContoursOperationNode";
            NodeType += @"SurfaceFromContoursOperation";

            if (originalNodes != null)
            {
                originals = originalNodes;
                growParents(originalNodes.Count);
                foreach (var gn in originalNodes)
                    addParent(gn);
            } // if

            cleanedGeometry = newGeom;
            this.addEdge = addEdge;
            minFilterDistance = minFilterDist;
            maxFilterDistance = maxFilterDist;
            this.bw = bw;
            this.mesher = mesher;
        }

        public bool addEdge { get; protected set; }

        public double minFilterDistance { get; protected set; }

        public double maxFilterDistance { get; protected set; }

        /// <summary>
        /// <inheritdoc cref="IOperation.perform()"/>
        /// </summary>
        /// <returns>returns true, unless performing is aborted.</returns>
        public override bool perform()
        {
            var retVal = false;

            if (cleanedGeometry == null)
                try
                {
                    // Each source's CleanEntity is cast with "as", so an entity that is not an
                    // ICurve becomes a null entry in the list.
                    cleanedGeometry = ContourLinesProjectedToXYMesher.RunContourLinesProjectedToXYMesher(
                        originals.Select(x => x.CleanEntity as ICurve).ToList(),
                        mesher, addEdge, maxFilterDistance, minFilterDistance, bw
                    );
                }
                catch (Exception)
                {
                    // Any exception thrown while meshing is treated the same as a null result: the
                    // run counts as a failure.
                    cleanedGeometry = null;
                }
            // Children are cleared only when a new surface exists, so a failed run keeps the
            // existing child.
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                if (cleanedGeometry != null)
                    clearChildren();
            }), bw);

            // retVal is set inside this action, so the returned value reflects it only if
            // RunOnGUIIfPossible runs the action before returning.
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                if (cleanedGeometry != null)
                {
                    var result = new DerivedGeometryNode(
                        Guid.NewGuid().ToString(),
                        @"Surface",
                        null,
                        cleanedGeometry,
                        this,
                        GeomGraph
                        );

                    if (originals.Any())
                    {
                        // Looks up the first source again by its UID in the graph, then copies its
                        // role and first PropertyData to all stages of the result.
                        var original = GeomGraph.getNodeFromID(originals[0].UID) as GeometryNode;
                        result.Role = original.Role;
                        result.ApplyPropertyForAllStages(original.AppliedProperties.GetFirstOfType<PropertyData>());
                    }

                    addChild(result);
                    retVal = true;
                }
                else
                {
                    retVal = false;
                    // Also marks the background worker's result as failed, so the failure is
                    // visible beyond the return value.
                    bw.Result = false;
                }

            }), bw);

            return retVal;
        }
    }
}
