#pragma warning disable 1591

namespace Geometry_Backend_Interop
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Fills a closed polyline with a triangulated surface.
    /// </summary>
    public class InteropPolylineFillHole
    {
        private readonly global::Geometry_Backend.PolylineFillHole m_FillHole;
        
        /// <summary>
        /// The polyline's vertex coordinates, x, y and z each.
        /// </summary>
        public InteropPolylineFillHole(global::System.Collections.Generic.IList<double> vertices)
        {
            this.m_FillHole = new global::Geometry_Backend.PolylineFillHole(vertices);
        }
        
        /// <summary>
        /// Writes the surface, with fairing if asked, into vertices (x, y and z each) and
        /// triangles (three indices each); false when it could not.
        /// </summary>
        public virtual bool fillHole(bool doFairing, global::System.Collections.Generic.List<double> vertices, global::System.Collections.Generic.List<int> triangles)
        {
            return this.m_FillHole.FillHole(doFairing, vertices, triangles);
        }
    }
}
#pragma warning restore 1591
