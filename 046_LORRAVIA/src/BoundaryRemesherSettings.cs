/*
 * Boundary-mesh remeshing parameters extending the base remesh settings, with their defaults
 * written twice: once as field initialisers and once in RestoreDefaults. Copy transfers them from
 * another instance after the base settings are copied.
 */
using System.Collections.Concurrent;
using System.Windows.Media.Media3D;
using devDept.Geometry;
using RFCCollections;
using CM2Util;

namespace LORRAVIA
{
    /// <summary>
    /// Settings for the remesher optimised for boundary meshes
    /// </summary>
    public class BoundaryRemesherSettings : RemeshSettings
    {
        public double MinResolution = 20;

        public double MaxResolution = 1000;

        public double Gradation1D = 0.5;

        public double Gradation2D = 0.5;

        public int OptimLevel = 3;

        public double ShapeQuality = 0.6;

        public BoundaryRemesherSettings(BoundaryRemesherSettings s = null) : base(s)
        { }

        public BoundaryRemesherSettings(Mode mode, FeaturePreservation fp) : base(mode, fp) { }


        /// <summary>
        /// The values below repeat the field initialisers, so a default changed in one place must
        /// be changed in the other.
        /// </summary>
        public override void RestoreDefaults()
        {
            base.RestoreDefaults();
            MinResolution = 20;
            MaxResolution = 1000;
            Gradation1D = 0.5;
            Gradation2D = 0.5;
            OptimLevel = 3;
            ShapeQuality = 0.6;
        }

        public override void Copy(RemeshSettings s)
        {
            base.Copy(s);
            // When s is only a base RemeshSettings, just the base values are taken and these six
            // fields keep their current values.
            if (!(s is BoundaryRemesherSettings rs))
                return;

            MinResolution = rs.MinResolution;
            MaxResolution = rs.MaxResolution;
            Gradation1D = rs.Gradation1D;
            Gradation2D = rs.Gradation2D;
            OptimLevel = rs.OptimLevel;
            ShapeQuality = rs.ShapeQuality;
        }
    }
}
