/*
 * Event data for a profile change: an MSAction, the affected entities, a profile plane with a
 * translation, two shape flags and an optional tunnel profile model.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using TunnelProfilerModel;

namespace TDModelSpace2D
{
    public class ProfileChangedEventArgs : System.EventArgs
    {
        #region Properties

        public MSAction Action { get; set; }

        public IList<Entity> Items { get; set; } = new List<Entity>();

        /// <summary>
        /// Defaults to the XZ plane with zero translation unless the sender sets them.
        /// </summary>
        public Plane ProfilePlane { get; set; } = Plane.XZ;

        public Vector3D TranslatePlane { get; set; } = new Vector3D(0, 0, 0);

        public bool IsOuterContour { get; set; }

        public bool IsTunnelShape { get; set; }

        public TunnelProfileModel TunnelShape { get; set; }

        #endregion
    }
}
