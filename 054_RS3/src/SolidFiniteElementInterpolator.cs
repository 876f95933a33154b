using LORRAVIA;
using devDept.Geometry;
using LORRAVIA.StageFactors;

namespace RS3
{
    /// <summary>
    /// Interpolator for Solid Meshes
    /// </summary>
    public class SolidFiniteElementInterpolator : IFiniteElementInterpolator
    {
        // Readonly properties
        public CAD3DGraph Graph { get; }
        public IMesh3D Mesh { get; }
        public ResultsSolidsForStage ResultsForThisStage { get; }
        public ResultsSolidsForStage ResultsForReferenceStage { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph">represents the project</param>
        /// <param name="mesh">the mesh to interpolate</param>
        /// <param name="resultsForThisStage">results for this stage</param>
        /// <param name="resultsForReferenceStage">results for the reference stage</param>
        public SolidFiniteElementInterpolator(
            CAD3DGraph graph,
            IMesh3D mesh,
            ResultsSolidsForStage resultsForThisStage,
            ResultsSolidsForStage resultsForReferenceStage
            )
        {
            Graph = graph;
            Mesh = mesh;
            ResultsForThisStage = resultsForThisStage;
            ResultsForReferenceStage = resultsForReferenceStage;
        }

        /// <summary>
        /// Returns true if the element is installed at the current stage
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        public bool getIsElementInstalledInThisStage(int elementID)
        {
            // Element IDs are 1-based and the mesh index is 0-based. The element counts as
            // installed when the property applied at the current stage is a MaterialData.
            string uidInGeometry = Mesh.GetGeometryNodeUID(elementID - 1);
            return ((GeometryNode)Graph.getNodeFromID(uidInGeometry)).AppliedProperties[ResultsForThisStage.OtherMaterialResults.CurrentStage] is MaterialData;
        }

        /// <summary>
        /// Get the interpolated value
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="elementID"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public double getInterpolatedValue(ulong dataType, int elementID, Point3D location)
        {
            // elementID is passed by ref, but the copy is local, so any element found during the
            // search is not returned to the caller. A non-positive ID triggers the search on every
            // call.
            return Interpolator.getSolidValAtLocation(Mesh, ResultsForThisStage, ResultsForReferenceStage, dataType, location, ref elementID);
        }
    }
}
