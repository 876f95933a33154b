using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Slide3
{
    /// <summary>
    /// The result of one slip surface for one analysis method, as read from the engine's results:
    /// the factor of safety, the centre of rotation, the GLE interslice parameters (lambdax,
    /// lambday, aprime in radians), the resisting, driving and support forces and moments, the
    /// surface metrics, the surface entity with its column grid, and the force diagrams of the
    /// bolts crossing the surface.
    /// </summary>
    public class SurfaceResults
    {
        public double fos;
        public Point3D RotationCenter = new Point3D();

        public double lambdax;
        public double lambday;
        public double aprime;

        public Vector3D total_resist_force = new Vector3D();
        public Vector3D total_resist_moment = new Vector3D();
        public Vector3D total_driving_force = new Vector3D();
        public Vector3D total_driving_moment = new Vector3D();
        public Vector3D active_support_force = new Vector3D();
        public Vector3D active_support_moment = new Vector3D();
        public Vector3D passive_support_force = new Vector3D();
        public Vector3D passive_support_moment = new Vector3D();

        public SurfaceMetrics surf_metrics = new SurfaceMetrics();

        /// <summary>
        /// The slip surface as a mesh.
        /// </summary>
        public Entity Ent;

        /// <summary>
        /// The column grid of the sliding mass, indexed [x][y].
        /// </summary>
        public List<List<ColumnInfo>> ColumnInfo = new List<List<ColumnInfo>>();

        /// <summary>
        /// Force diagrams of the bolts the surface crosses; empty when no bolt contributes.
        /// </summary>
        public List<LORRAVIA.SingleBoltResult> rspile_bfd = new List<LORRAVIA.SingleBoltResult>();
    }
}
