// Stand-in for Mesh3DInterop.VolumeMesh (native mesher wrapper, not in this source): the native
// mesher is not here, so passing it geometry fails with a message and it holds no mesh.
namespace Mesh3DInterop
{
    public class VolumeMesh
    {
        private const string NOT_AVAILABLE = "The native mesher is not available in this build.";

        public VolumeMesh(int verbosity)
        {
        }

        /// <summary>
        /// Surface (2D) geometry: flat x, y, z triples, flat facet indices split by the contour
        /// counts, holes and the facet ids. Stand-in: always fails.
        /// </summary>
        public bool set_geometry(double[] vertices, int numVertexValues, int[] faces, int numFacets,
            int[] contours, int numContours, double[] holes, int numHoles, int[] tID, int numTID,
            out string errmsg)
        {
            errmsg = NOT_AVAILABLE;
            return false;
        }

        /// <summary>
        /// Volume geometry: flat x, y, z triples, flat triangle indices and the facet ids.
        /// Stand-in: always fails.
        /// </summary>
        public bool set_geometry(double[] vertices, int numPoints, int[] triangles, int numFacets,
            int[] tID, int numTID, out string errmsg)
        {
            errmsg = NOT_AVAILABLE;
            return false;
        }

        public bool set_refine_geometry(double[] refineBoxes, int numRefineValues, int numRefinements,
            double[] auxiliaryPoints, int numAuxiliaryValues, ref string errmsg)
        {
            errmsg = NOT_AVAILABLE;
            return false;
        }

        public bool Mesh2D(bool midSideNodes, ref string errmsg)
        {
            errmsg = NOT_AVAILABLE;
            return false;
        }

        public bool MeshGraded(bool midSideNodes, bool refine, ref string errmsg)
        {
            errmsg = NOT_AVAILABLE;
            return false;
        }

        public bool MeshUniform(bool midSideNodes, double elementSize, ref string errmsg)
        {
            errmsg = NOT_AVAILABLE;
            return false;
        }

        public int number_nodes => 0;

        public int number_elements => 0;

        public int number_bdy_faces => 0;

        public int number_domains => 0;

        public int number_quality_measures => 0;

        public void get_nodes(double[] nodes)
        {
        }

        public void get_elements(int[] elements)
        {
        }

        public void get_bdy_faces(int[] faces)
        {
        }

        public int get_number_elements_in_domain(int domain)
        {
            return 0;
        }

        public void get_elements_in_domain(int domain, int[] elements)
        {
        }

        public void get_quality_measures(string[] names, double[] mins, double[] maxs, double[,] values)
        {
        }
    }
}
