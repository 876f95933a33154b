/*
 * Interpolates liner results at a point on a 3-node or 6-node plate element for the stage held by
 * this instance. getInterpolatedValue gets the element's geometry from getAlgebraicDataForElement,
 * reads one nodal value per node for the element's layer, and then applies barycentric
 * interpolation on triangles or, for 6-node elements, the Newton mapping and quadratic shape
 * functions in Interpolator. Per-element geometry is built on first request and stored in
 * _algebraicData for the life of the instance. getIsElementInstalledInThisStage checks the
 * element's installation window against the current stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

using devDept.Geometry;
using LORRAVIA.StageFactors;

namespace RS3
{
    /// <summary>
    /// Class dealing with interpolating
    /// </summary>
    public class LinerFiniteElementInterpolator : IFiniteElementInterpolator
    {
        /// <summary>
        /// Structure for Algebraic Data
        /// </summary>
        private class AlgebraicDataForPlateElement
        {
            /// <summary>
            /// The node positions in the element's order. Index i here must match index i of the
            /// nodal values.
            /// </summary>
            public Point3D[] Nodes;
            public Point2D[] LocalPoints2D;
            public double[,] Td;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="nodes"></param>
            public AlgebraicDataForPlateElement(Point3D[] nodes)
            {
                Nodes = nodes;
                // The local frame and flat coordinates are built only for 6-node elements.
                // Triangles keep null here, which is safe because the 3-node path never reads
                // them.
                if (nodes.Length == 6)
                {
                    Interpolator.SetLocalPlateElement6Geometry(Nodes, out LocalPoints2D, out Td);
                }
                else
                {
                    LocalPoints2D = null;
                    Td = null;
                }
            }
        }

        // Members variables
        private Dictionary<int, AlgebraicDataForPlateElement> _algebraicData;

        // Readonly properties
        public ResultsLinersForStage ResultsForThisStage { get; }

        // Retains compatibility with the node order of the engines
        private int[] PLATE_ELEMENT_6_NODE_INDICES_ENGINE_TO_INTERFACE = new int[6] { 0, 1, 2, 3, 4, 5 };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resultsForThisStage">Results for this stage</param>
        public LinerFiniteElementInterpolator(
            ResultsLinersForStage resultsForThisStage
            )
        {
            // Every lookup in this instance uses this stage's results, including the cached
            // geometry.
            ResultsForThisStage = resultsForThisStage;
            _algebraicData = new Dictionary<int, AlgebraicDataForPlateElement>();
        }

        /// <summary>
        /// Gets whether an element is installed
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        public bool getIsElementInstalledInThisStage(int elementID)
        {
            var element = ResultsForThisStage.LinersResultsMetaData.getElementFromElementID(elementID);

            // Get Installation time for the node
            var project = ResultsForThisStage.OtherMaterialResults.Cache.Project;
            // The element is installed over a half-open window: from its installation stage
            // inclusive up to, but not including, its removal stage.
            bool isElementInstalled =
                project.lessThanOrEqual(element.installationStage, ResultsForThisStage.OtherMaterialResults.CurrentStage) &&
                project.lessThan(ResultsForThisStage.OtherMaterialResults.CurrentStage, element.removalStage);

            return isElementInstalled;
        }

        /// <summary>
        /// Gets the value interpolated at the location on the element.
        /// Returns double.MaxValue if no valid value can be interpolated.
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="elementID"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public double getInterpolatedValue(ulong dataType, int elementID, Point3D location)
        {
            // Get result
            double interpolatedValue = double.MaxValue;

            // Get algebraic data for element
            AlgebraicDataForPlateElement algebraic = getAlgebraicDataForElement(elementID);

            // Populate nodal values from the element
            double[] nodeValues = new double[algebraic.Nodes.Length];
            var plsslElement = ResultsForThisStage.LinersResultsMetaData.getElementFromElementID(elementID);
            ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier linerPlanarStackSectionLayerID = plsslElement.elementID.getLinerPlanarStackSectionLayerID();
            // Node IDs are fetched for the current stage, so the values read below belong to this
            // stage's nodes.
            var nodeIDsForStage = plsslElement.nodeStaging.getNodeIDsForStage(ResultsForThisStage.OtherMaterialResults.Cache.Project,
                                                                              ResultsForThisStage.OtherMaterialResults.CurrentStage);
            for (int i = 0; i < algebraic.Nodes.Length; ++i)
            {
                // Index i lines up with algebraic.Nodes[i]. The -1 default would apply only to an
                // index above 5, which a 3- or 6-node element never reaches.
                int nodeID = getNodeDataFromIndexInElement<int>(nodeIDsForStage.nodeIDs, i, -1);
                nodeValues[i] = ResultsForThisStage.getLinerPlanarStackSectionLayerIDNodeIDValue(dataType, linerPlanarStackSectionLayerID, nodeID, false);
            }

            // Interpolate!
            switch (algebraic.Nodes.Length)
            {
                // For 3-node elements the location goes directly to barycentric interpolation in
                // the triangle.
                case 3:
                    interpolatedValue = BCInterpolator.interpolateInTri(nodeValues, algebraic.Nodes, location);
                    break;
                // The index table maps engine node order to the order used by the shape functions.
                // It is the identity at present, and both nodes and values go through it so they
                // stay paired.
                case 6:
                    Point3D[] nodes = new Point3D[algebraic.Nodes.Length];
                    for (int i = 0; i < algebraic.Nodes.Length; i++)
                    {
                        nodes[i] = algebraic.Nodes[PLATE_ELEMENT_6_NODE_INDICES_ENGINE_TO_INTERFACE[i]];
                    }
                    // The location is mapped to natural (xi,eta) through the geometry cached for
                    // this element, and the shape-function weights then blend the six nodal
                    // values.
                    var localPointInShapeFunction = Interpolator.GlobalToPlateElement6Local(nodes, algebraic.LocalPoints2D, algebraic.Td, location);
                    var shapeFunctionValues = Interpolator.GetPlateElement6ShapeFunctions(localPointInShapeFunction);
                    interpolatedValue = 0.0;
                    for (int i = 0; i < shapeFunctionValues.Length; i++)
                    {
                        interpolatedValue += shapeFunctionValues[i] * nodeValues[PLATE_ELEMENT_6_NODE_INDICES_ENGINE_TO_INTERFACE[i]];
                    }
                    break;
            }

            // Any non-finite result, for example from a degenerate element, is reported as
            // double.MaxValue. So is a value that is still double.MaxValue because the node count
            // matched neither case.
            if (!(double.MinValue < interpolatedValue && interpolatedValue < double.MaxValue))
            {
                interpolatedValue = double.MaxValue;
            }

            return interpolatedValue;
        }

        /// <summary>
        /// Gets the cached algebraic data for the element, creating it on first use.
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        private AlgebraicDataForPlateElement getAlgebraicDataForElement(int elementID)
        {
            AlgebraicDataForPlateElement algebraicData;
            // Geometry is built only once per element ID; later calls return the stored instance.
            if (!_algebraicData.TryGetValue(elementID, out algebraicData))
            {
                // Lookup table for node locations
                Tuple<Point3D, Point3D, Point3D, Point3D, Point3D, Point3D> elementNodeLocations = ResultsForThisStage.LinersResultsMetaData.getElementFromElementID(elementID).getNodeLocations(ResultsForThisStage.OtherMaterialResults.Cache);
                // Get Number of relevant nodes
                int numNodes = elementNodeLocations.Item4 == null ? 3 : 6;

                // Elements are treated as triangles when the fourth node location is null, and as
                // 6-node elements otherwise.
                Point3D[] nodes = new Point3D[numNodes];
                for (int i = 0; i < numNodes; i++)
                {
                    nodes[i] = getNodeDataFromIndexInElement(elementNodeLocations, i, null as Point3D);
                }
                // Create algebraic data
                algebraicData = new AlgebraicDataForPlateElement(nodes);

                // Save
                _algebraicData.Add(elementID, algebraicData);
            }
            return algebraicData;
        }

        /// <summary>
        /// Get node data at the index in the element, or the default value for an unknown index.
        /// </summary>
        /// <typeparam name="NodeDataType"></typeparam>
        /// <param name="elementNodeData"></param>
        /// <param name="nodeIndexInElement"></param>
        /// <returns></returns>
        private NodeDataType getNodeDataFromIndexInElement<NodeDataType>(Tuple<NodeDataType, NodeDataType, NodeDataType, NodeDataType, NodeDataType, NodeDataType> elementNodeData, int nodeIndexInElement, NodeDataType defaultValue)
        {
            // Indexes 0–5 map to Item1–Item6; any other index returns defaultValue.
            NodeDataType valueToReturn = defaultValue;
            switch (nodeIndexInElement)
            {
                case 0:
                    valueToReturn = elementNodeData.Item1;
                    break;
                case 1:
                    valueToReturn = elementNodeData.Item2;
                    break;
                case 2:
                    valueToReturn = elementNodeData.Item3;
                    break;
                case 3:
                    valueToReturn = elementNodeData.Item4;
                    break;
                case 4:
                    valueToReturn = elementNodeData.Item5;
                    break;
                case 5:
                    valueToReturn = elementNodeData.Item6;
                    break;
            }
            return valueToReturn;
        }
    }
}
