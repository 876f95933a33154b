/*
 * Triangulates a polygon with optional holes, given as 3D points, into vertices and index
 * triangles. Both public Triangulate overloads work on cloned points. When the outer loop's plane
 * normal lies along the X or Y axis, they swap coordinates so the loop lies parallel to XY for the
 * mesher, then swap back. If the mesh fails a vertex-use check, they fall back to
 * TriangulateAlign. That method maps the loops onto XY through an Align3D kept in the field a,
 * meshes, maps back and snaps vertices onto the nearest input points.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;

namespace LORRAVIA
{
    public class DelaunayPlanar
    {
        IList<Point3D> _outer;
        IList<IList<Point3D>> _inners;
        /// <summary>
        /// Set by align_to_XY and cleared by align_from_XY; while it is non-null, align_to_XY
        /// refuses a new alignment and TriangulateAlign returns null arrays.
        /// </summary>
        Align3D a;

        /// <summary>
        /// The caller's lists are kept by reference; every triangulation clones their points first,
        /// so the swaps and transforms act only on copies.
        /// </summary>
        public DelaunayPlanar(IList<Point3D> outer, IList<IList<Point3D>> inners = null)
        {
            _outer = outer;
            _inners = inners;
        }

        public void Triangulate(out Point3D[] vertices, out IndexTriangle[] triangles)
        {
            IList<Point3D> outer_list = new List<Point3D>();
            foreach (var p in _outer)
            {
                // Cloning matters because convert_to_XY replaces list entries in place.
                outer_list.Add(p.Clone() as Point3D);
            }

            List<IList<Point3D>> inner_list = null;
            if (_inners != null)
            {
                inner_list = new List<IList<Point3D>>();
                foreach (var hole in _inners)
                {
                    var hole_list = new List<Point3D>();
                    foreach (var p in hole)
                    {
                        hole_list.Add(p.Clone() as Point3D);
                    }
                    inner_list.Add(hole_list);
                }
            }

            XY_conversion_type type;
            // Each hole is classified separately and its type is discarded; the mesh is swapped
            // back with the outer loop's type only.
            convert_to_XY(ref outer_list, out type);
            if (inner_list != null)
            {
                foreach (var hole in inner_list)
                {
                    IList<Point3D> hole_points = hole;
                    XY_conversion_type type_;
                    // The swap lands in hole_list itself because convert_to_XY writes through the
                    // list indexer; the ref only allows replacing the local reference.
                    convert_to_XY(ref hole_points, out type_);
                }
            }


            Point3D[] _vertices = null;
            IndexTriangle[] _triangles = null;
            // A mesher error is swallowed, leaving both arrays null, which fails the check below
            // and sends the call to TriangulateAlign.
            try
            {
                var mesh = devDept.Geometry.UtilityEx.Triangulate(outer_list, inner_list);
                if (mesh != null)
                {
                    _vertices = mesh.Vertices;
                    _triangles = mesh.Triangles;
                }
    
            }
            catch (Exception ef)
            {
                var msg = ef.Message;
            }


            // now ensure that all vertices have been used
            var indcies = new HashSet<int>();
            if (_triangles != null)
            {
                foreach (var tri in _triangles)
                {
                    indcies.Add(tri.V1);
                    indcies.Add(tri.V2);
                    indcies.Add(tri.V3);
                }
            }

            // Accepts the mesh only if it has one vertex per loop point, less one per loop, and every
            // vertex is used by some triangle. The "less one" assumes each loop repeats its
            // first point at the end. For example, a closed square of 5 points must give 4
            // vertices.
            if (_vertices != null && _triangles != null && 
                _vertices.Count() == outer_list.Count - 1 + (inner_list != null ? inner_list.Sum(h => h.Count - 1) : 0) && 
                indcies.Count() == _vertices.Count()
                )
            {
                // Each swap is its own inverse: a point (1, 5, 2) on the plane y = 5 went in as
                // (1, 2, 5) and comes back as (1, 5, 2).
                convert_from_XY(ref _vertices, type);
                vertices = _vertices;
                triangles = _triangles;
            }
            else
            {
                // Reached when the mesher failed, dropped or added vertices, or left some unused.
                TriangulateAlign(out vertices, out triangles);
            }
        }

        /// <summary>
        /// Meshing with a target element size. Holes are converted with the outer loop and passed
        /// to the mesher as inner contours.
        /// </summary>
        public void Triangulate(double element_size, out Point3D[] vertices, out IndexTriangle[] triangles)
        {
            IList<Point3D> outer_list = new List<Point3D>();
            foreach (var p in _outer)
            {
                outer_list.Add(p.Clone() as Point3D);
            }

            List<IList<Point3D>> inner_list = null;
            if (_inners != null)
            {
                inner_list = new List<IList<Point3D>>();
                foreach (var hole in _inners)
                {
                    var hole_list = new List<Point3D>();
                    foreach (var p in hole)
                    {
                        hole_list.Add(p.Clone() as Point3D);
                    }
                    inner_list.Add(hole_list);
                }
            }

            XY_conversion_type type;
            double offset;
            // offset receives the plane's constant coordinate so convert_from_XY can restore it
            // exactly; holes are converted without one and rely on the outer loop's value.
            convert_to_XY(ref outer_list, out type, out offset);
            if (inner_list != null)
            {
                foreach (var hole in inner_list)
                {
                    IList<Point3D> hole_points = hole;
                    XY_conversion_type type_;
                    convert_to_XY(ref hole_points, out type_);
                }
            }

            Point3D[] _vertices = null;
            IndexTriangle[] _triangles = null;
            try
            {
                // The loops become LinearPath contours of one Region, regenerated with a 0.001
                // tolerance and meshed to element_size; the trailing 10 is passed to the mesher
                // unchanged.
                var contours = new List<ICurve> { new LinearPath(outer_list) };
                if (inner_list != null)
                {
                    foreach (var hole in inner_list)
                    {
                        contours.Add(new LinearPath(hole));
                    }
                }
                var region = new Region(contours.ToArray());
                region.Regen(0.001);
                var mesh = devDept.Geometry.UtilityEx.Triangulate(region, element_size, 10);
                _vertices = mesh.Vertices;
                _triangles = mesh.Triangles;
            }
            catch (Exception ef)
            {
                var msg = ef.Message;
            }


            // now ensure that all vertices have been used
            var indcies = new HashSet<int>();
            if (_triangles != null)
            {
                foreach (var tri in _triangles)
                {
                    indcies.Add(tri.V1);
                    indcies.Add(tri.V2);
                    indcies.Add(tri.V3);
                }
            }

            // The sized mesher may add interior points, so only a lower bound is checked: at least
            // one vertex per distinct outer point (4 for a closed square of 5 points), each used
            // by a triangle.
            if(_vertices != null && 
                _vertices.Count() >= outer_list.Count - 1 && 
                indcies.Count() == _vertices.Count()
                )
            {
                // With the outer loop on z = 3, every vertex gets z = 3; on the plane y = 5 a
                // meshed vertex (1, 2, z) becomes (1, 5, 2).
                convert_from_XY(ref _vertices, type, offset);
                vertices = _vertices;
                triangles = _triangles;
            }
            else
            {
                TriangulateAlign(out vertices, out triangles);
            }
        }

        /// <summary>
        /// Fallback that maps the loops onto XY through a plane fitted to the outer loop, so tilted
        /// loops work too. Unlike its callers, it throws when the mesher fails or the mesh fails
        /// the vertex check. It returns null arrays only when an alignment is already pending in a.
        /// </summary>
        void TriangulateAlign(out Point3D[] vertices, out IndexTriangle[] triangles)
        {
            IList<Point3D> outer_list = new List<Point3D>();
            foreach (var p in _outer)
            {
                outer_list.Add(p.Clone() as Point3D);
            }

            List<IList<Point3D>> inner_list = null;
            if (_inners != null)
            {
                inner_list = new List<IList<Point3D>>();
                foreach (var hole in _inners)
                {
                    var hole_list = new List<Point3D>();
                    foreach (var p in hole)
                    {
                        hole_list.Add(p.Clone() as Point3D);
                    }
                    inner_list.Add(hole_list);
                }
            }

            if (!align_to_XY(ref outer_list, ref inner_list))
            {
                vertices = null;
                triangles = null;
                return;
            }

            Point3D[] _vertices = null;
            IndexTriangle[] _triangles = null;
            try
            {
                var mesh = devDept.Geometry.UtilityEx.Triangulate(outer_list, inner_list);
                if (mesh != null)
                {
                    _vertices = mesh.Vertices;
                    _triangles = mesh.Triangles;
                }
            }
            catch (Exception ef)
            {
                // Only the message is carried over, so callers see a plain Exception.
                throw new Exception(ef.Message);
            }

            // now ensure that all vertices have been used
            var indcies = new HashSet<int>();
            if (_triangles != null)
            {
                foreach (var tri in _triangles)
                {
                    indcies.Add(tri.V1);
                    indcies.Add(tri.V2);
                    indcies.Add(tri.V3);
                }
            }

            // Same rule as the first Triangulate: one vertex per loop point less each loop's
            // closing duplicate, every vertex used by a triangle.
            if(_vertices == null ||
                _vertices.Count() != outer_list.Count - 1 + (inner_list != null ? inner_list.Sum(h => h.Count - 1) : 0) ||
                indcies.Count() != _vertices.Count()
                )
            {
                throw new Exception("Unexpected triangulation. Degeneracies in input geometry?");
            }
            

            // Applies the inverse alignment through a Mesh built on these arrays and clears a.
            align_from_XY(ref _vertices, ref _triangles);

            // to ensure that the exterior nodes are exactly retained we will just reset their xyz to match those of the outer and hole nodes
            for(int i = 0; i < _vertices.Count(); i++)
            {
                var d_pt = (Point3D)(_vertices[i] as Point3D).Clone();

                Point3D min_point = null;
                double min_dist = Double.MaxValue;
                // Searches the original, unconverted input points. The closest one is stored as
                // is, so the output vertex and the caller's point become the same object. A vertex
                // at distance exactly zero keeps its own object.
                foreach(var b_pt in _inners == null ? _outer : _outer.Concat(_inners.SelectMany(h => h)))
                {
                    var b_dist = Point3D.DistanceSquared(d_pt, b_pt);
                    if(b_dist < min_dist)
                    {
                        min_point = b_pt;
                        min_dist = b_dist;
                    }
                }
                if(min_dist > 0 && min_point != null)
                {
                    _vertices[i] = min_point;
                }
            }

            vertices = _vertices;
            triangles = _triangles;
        }

        /// <summary>
        /// The plane comes from the outer loop only. The transform from that plane to XY is stored
        /// in a and applied to the outer loop and to each hole through LinearPath objects built on
        /// the lists.
        /// </summary>
        private bool align_to_XY(ref IList<Point3D> outer, ref List<IList<Point3D>> inners, double tol = 1e-9)
        {
            if (a != null)
            {
                // not expecting there to be an existing alignment??
                return false;
            }


            var outer_path = new LinearPath(outer);
            // If the loop is not planar within tol, a plane is fitted to its points instead; a
            // fitting error is rethrown with its message only.
            if (!outer_path.IsPlanar(tol, out var fit_plane))
            {
                try
                {
                    fit_plane = Utility.FitPlane(outer);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }

            a = new Align3D(fit_plane, Plane.XY);
            outer_path.TransformBy(a);

            if (inners != null)
            {
                foreach (var hole in inners)
                {
                    var hole_path = new LinearPath(hole);
                    hole_path.TransformBy(a);
                }
            }

            return true;
        }

        private bool align_from_XY(ref Point3D[] d_pts, ref IndexTriangle[] d_tri)
        {
            if( a == null)
            {
                // must align back to original system...
                return false;
            }

            // aligns from 2D to 3D..

            var d_mesh = new Mesh(d_pts, d_tri);

            // The stored transform is inverted and then cleared, so the next align_to_XY can
            // proceed.
            a.Invert();
            d_mesh.TransformBy(a);
            a = null;

            return true;
        }

        /// <summary>
        /// Finds the plane normal and, when it lies along Y or X, replaces each point in place so
        /// the plane becomes parallel to XY. The Y case maps (x, y, z) to (x, z, y) and the X case
        /// maps it to (z, y, x). Any other normal, tilted ones included, leaves the points
        /// untouched with type NONE. Always returns true unless plane fitting throws.
        /// </summary>
        private bool convert_to_XY(ref IList<Point3D> polygon, out XY_conversion_type type, double tol = 1e-9)
        {
            type = XY_conversion_type.NONE;
            var curve = new LinearPath(polygon);
            if (!curve.IsPlanar(tol, out var fit_plane))
            {
                try
                {
                    fit_plane = Utility.FitPlane(polygon);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }

            // The first three plane-equation coefficients form the normal.
            Vector3D align_normal = new Vector3D(fit_plane.Equation.X, fit_plane.Equation.Y, fit_plane.Equation.Z);
            align_normal.Normalize();
            if (Vector3D.AreParallel(align_normal, Vector3D.AxisY))
            {
                for(int i = 0; i < polygon.Count; i++)
                {
                    var _pt = polygon[i];
                    polygon[i] = new Point3D(_pt.X, _pt.Z, _pt.Y);
                }
                type = XY_conversion_type.XZ;
            } else if(Vector3D.AreParallel(align_normal, Vector3D.AxisX))
            {
                for (int i = 0; i < polygon.Count; i++)
                {
                    var _pt = polygon[i];
                    polygon[i] = new Point3D(_pt.Z, _pt.Y, _pt.X);
                }
                type = XY_conversion_type.YZ;
            }


            return true;
        }

        /// <summary>
        /// Like the overload above, and also reports in offset the plane's constant coordinate,
        /// read from the first point. That is Z for a normal along Z, the original Y or X for the
        /// swapped cases, and NaN otherwise. First() throws on an empty polygon.
        /// </summary>
        private bool convert_to_XY(ref IList<Point3D> polygon, out XY_conversion_type type, out double offset, double tol = 1e-9)
        {
            type = XY_conversion_type.NONE;
            offset = polygon.First().Z;
            var curve = new LinearPath(polygon);
            if (!curve.IsPlanar(tol, out var fit_plane))
            {
                try
                {
                    fit_plane = Utility.FitPlane(polygon);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }

            Vector3D align_normal = new Vector3D(fit_plane.Equation.X, fit_plane.Equation.Y, fit_plane.Equation.Z);
            align_normal.Normalize();
            if (!Vector3D.AreParallel(align_normal, Vector3D.AxisZ))
            {
                // A tilted plane has no single height, so the mesh Z is kept as it is.
                offset = double.NaN;
            }
            if (Vector3D.AreParallel(align_normal, Vector3D.AxisY))
            {
                type = XY_conversion_type.XZ;
                // Read before the swap, so it is the original Y, e.g. 5 for the plane y = 5.
                offset = polygon.First().Y;
                for (int i = 0; i < polygon.Count; i++)
                {
                    var _pt = polygon[i];
                    polygon[i] = new Point3D(_pt.X, _pt.Z, _pt.Y);
                }
            }
            else if (Vector3D.AreParallel(align_normal, Vector3D.AxisX))
            {
                type = XY_conversion_type.YZ;
                offset = polygon.First().X;
                for (int i = 0; i < polygon.Count; i++)
                {
                    var _pt = polygon[i];
                    polygon[i] = new Point3D(_pt.Z, _pt.Y, _pt.X);
                }
            }


            return true;
        }

        /// <summary>
        /// Applies the same swap again to undo it; NONE leaves the points untouched.
        /// </summary>
        private bool convert_from_XY(ref Point3D[] d_pts, XY_conversion_type type)
        {
            if (type != XY_conversion_type.NONE)
            {
                for (int i = 0; i < d_pts.Count(); i++)
                {
                    var _pt = d_pts[i];
                    d_pts[i] = type == XY_conversion_type.XZ ? new Point3D(_pt.X, _pt.Z, _pt.Y) : new Point3D(_pt.Z, _pt.Y, _pt.X);
                }
            }
            return true;
        }

        /// <summary>
        /// Puts offset back as the plane coordinate instead of the mesher's value. XZ gives (x,
        /// offset, y) and YZ gives (offset, y, x). NONE with a number sets z = offset, and NaN
        /// leaves the points as meshed.
        /// </summary>
        private bool convert_from_XY(ref Point3D[] d_pts, XY_conversion_type type, double offset)
        {
            if (type != XY_conversion_type.NONE)
            {
                for (int i = 0; i < d_pts.Count(); i++)
                {
                    var _pt = d_pts[i];
                    d_pts[i] = type == XY_conversion_type.XZ ? new Point3D(_pt.X, offset, _pt.Y) : new Point3D(offset, _pt.Y, _pt.X);
                }
            }
            else if (!double.IsNaN(offset))
            {
                for (int i = 0; i < d_pts.Count(); i++)
                {
                    var _pt = d_pts[i];
                    d_pts[i] = new Point3D(_pt.X, _pt.Y, offset);
                }
            }
            return true;
        }

        /// <summary>
        /// Records the swap applied: XZ for a normal along Y, YZ for a normal along X, NONE for no
        /// swap.
        /// </summary>
        enum XY_conversion_type
        {
            NONE = 0,
            YZ = 1,
            XZ = 2
        }


    }
}
