using System;
using System.Collections.Generic;
using System.Linq;
using IGLUtil;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using EO = EntityOperators;

using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// This holds a mesh built from the ground surface, which is released through IDisposable. The
    /// finalizer only marks the object as disposed and does not touch that mesh.
    /// </summary>
    class Examine3VirtualExternalDivider : VirtualExternalDivider, IDisposable
    {
        #region Constructor/Destructor
        /// <summary>
        /// Only virtual external is enabled for examine three
        /// </summary>
        public Examine3VirtualExternalDivider(
            Examine3Project proj,
            GeomProcArgs gpa = null,
            RFCBackgroundWorker bw = null) : 
                base(proj?.Examine3ModelGraph , gpa, bw )
        {
            Ex3Proj = proj;

        } // ctor



        /// <summary>
        /// For releasing all memory stored
        /// </summary>
        ~Examine3VirtualExternalDivider()
        { Dispose(false); } 
        #endregion
        #region RFC3DGeometryDivider Overrides

        /// <summary>
        /// 1. copy of following from RandomFieldExaminer.ModelBuilder.CoarseModeller
        /// generateBucketPartitions    => setVirtualExternalGeometry
        /// buildPartitionedGeometry    => buildPartitionedGeometry
        /// </summary>
        /// <remarks>
        /// <para>Revisions:</para>
        /// <para>2020-02-21: change access modifier</para>
        /// </remarks>
        protected override bool getVirtualExternal(
            IEnumerable<IGraphGeometryNode> igns, double scalar = 5)
        {
            // A scalar below 1 would shrink the box inside the geometry extent, so it is rejected.
            if (Ex3Graph == null || scalar < 1d)
            { return false; }

            Point3D pmin, pmax;
            // The extent is a cube about the geometry, its half-side the largest half-extent
            // scaled by scalar and at least 1.
            if (!GetExtent(igns,
                out pmin, out pmax, scalar, tol: 1))
            { return false; }

            // 2020-08-26: set up VirtualExternalFromGroundSurface if there is one
            // 1. This does not completely take terrain/ground surface into account, but 
            // just take a projecting volume from the surface. If we want more accurate
            // external shape, this needs to change accordingly
            // 2. Consider if it is necessary, consider the case where external volume
            // should be anisotropic but not. To solve this could be complicated and 
            // ground surface does not play a significant role due to the inconsiquential
            // manipulation of the ground surface within the simulation currently
            if (Ex3Graph.GroundSurfaceNode?.CleanEntity != null)
            {
                // The ground surface is extruded down to the bottom of the scaled box, so the cut
                // volume spans the full depth below the surface.
                double bottom_extr_height = pmin.Z;

                if(!ExtrudeAndCutNode.ExtrudeAndCut(
                    Ex3Graph.GroundSurfaceNode.CleanEntity,
                    Vector3D.AxisZ, 0, bottom_extr_height,
                    out var mesh, out var _, false)) // for temporary mesh, no need for map
                {
                    Log = "Problem creating virtual external from the specified ground surface";
                    return false;
                }

                // The mesh is kept for checkAgainstExtent after the run and is released in
                // Dispose.
                _virtualExternalFromGroundSurface = mesh;
            }

            // The box is built whether or not a ground surface exists. The ground-surface mesh is
            // used only in the post-run check.
            if(!setVirtualExternalGeometry
                (EO.Custom.CustomBox(pmin, pmax)))
            { return false; }

            return true;
        } // method getVirtualExternal


        protected override bool postRun()
        {
            // The base result comes first, so the extent check runs only if the base step
            // succeeds.
            return base.postRun() && checkAgainstExtent();
        } // method postRun

        /// <summary>
        /// Prerequisite of GroundSurfaceOperationNode
        /// </summary>
        /// <remarks>
        /// <para>Revisions:</para>
        /// <para>2020-02-23: change access modifier</para>
        /// </remarks>
        protected bool checkAgainstExtent()
        {
            // 2020-08-26: only check again Ground surface if it exists
            if (_virtualExternalFromGroundSurface == null)
            { return true; }

            // _p2m is expected to be filled by the base run. If it is missing while a
            // ground-surface mesh exists, the check fails.
            if (_p2m == null)
            { return false; } // internal error

            // Collapsing all vertices of all meshes into a resizable array
            var objVerts = _p2m.Values.Where(m => m?.Vertices != null).
                SelectMany(m => m.Vertices).WhereInstanced().ToArray();

            var wachecker = new FastWindingNumber();
            if (!wachecker.Initialize(_virtualExternalFromGroundSurface.Triangles,
                _virtualExternalFromGroundSurface.Vertices) ||
                !wachecker.Run(objVerts))
            {
                Log = "Error performing a check of objects under Ground Surface";
                return false;
            }
                
            // Any vertex outside the volume under the ground surface fails the whole division.
            // There is no tolerance or count threshold.
            if(wachecker.IsAnyPoint(WindingNumberBase.Side.Outside))
            {
                Log = "The geometries to be divided have " +
                    "a greater extent than the specified ground surface.\n" +
                    "Please ensure that all geometries are well confined under " +
                    "the extent of ground surface.";
                return false;
            }

            return true;
        } // method checkAgainstExtent

        #endregion
        #region Property

        public Examine3Project Ex3Proj { get; private set; }

        // 2020-02-23: a type convenient shortcut
        public Examine3ModelGraph Ex3Graph
        { get { return Ex3Proj?.Examine3ModelGraph; } }
        #endregion
        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls, and the finalizer after Dispose, do
            // nothing.
            if (_objectDisposed)
                return;

            // The mesh is managed, so it is released only on an explicit Dispose and never from
            // the finalizer.
            if (disposing)
            {
                // 2020-08-26: add disposing for mesh/virtual external from Ground Surface
                _virtualExternalFromGroundSurface?.Dispose();
            }

            _objectDisposed = true;
        } // Dispose

        // 2020-03-13: uses IDisposable design pattern
        public void Dispose()
        {
            Dispose(true);
            // To prevent GC from calling ~Examine3VirtualExternalDivider
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Members
        /// <summary>
        /// Mesh of keeping the extent of the ground surface, which is typically used in 
        /// generating virtual external volume
        /// </summary>
        protected Mesh _virtualExternalFromGroundSurface;

        protected bool _objectDisposed = false;
        #endregion




    } // class Examine3VirtualExternalDivider

}// namespace Examine3
