using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using LORRAVIA;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Deswik.Serialization;

namespace LORRAVIA
{
    /// <summary>
    /// User defined edges that also ensures intermediate nodes along the path
    /// are inside the boundary of the resulting triangulated mesh
    /// </summary>
    public class UserDefinedEdges
    {
        /// <summary>
        /// Logically objects for triangulation. A patch is uniquely associated with a
        /// resulting face in the triangulated mesh. reversing the order of a patch will
        /// produce different results for the triangulated mesh. Contours themselves do
        /// not have orientation; however, when many contours are combined into a patch
        /// in a known order, then it does have an orientation (since the ordering of the
        /// vertices influences the outcomes of triangulation, e.g. the face normals).
        /// </summary>
        /// <remarks>
        /// Technical note: The ordering of the points in each contour
        /// does not influence the triangulation result in 2D, as everything is always
        /// guaranteed to be counter-clockwise. When the contours are merged into a patch
        /// in a non-random order, the points in a patch will be in a non-random order. This
        /// influences the outcomes. As of right now, the inputs (3d contours in patches)
        /// would produce triangles that all face up from the same plane (due to the way we
        /// triangulate them). Different ordering would produce triangles that would produce
        /// triangles that face down, if the viewing location does not change.
        /// </remarks>
        public IList<IList<Point3D>> PatchContours;

        /// <summary>
        /// List of edges. Just a pair of indices of the connected vertices along the edge.
        /// </summary>
        /// <remarks>
        /// Each edge as defined by the edge pairs are used between two contours, or
        /// two patches, to ensure that the points are used/saved as defined in the
        /// edges. As a side effect, it is thought that this also ensures that the
        /// points along the edge strictly lie **inside** the boundary of the resulting
        /// triangulated mesh, but it is unproven and not yet noted in the implementation.
        /// </remarks>
        public IEnumerable<(int, int)> PatchEdges;
    }
}
