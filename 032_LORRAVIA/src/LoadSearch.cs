/*
 * Runs the inherited spatial search for a load, then moves the load's input points onto the found
 * faces and sets magnitudes by load type. For each point, a line along the contour search
 * direction is tested against each face plane in turn. The first intersection ahead of the point
 * that lies inside the face, or on its contour, becomes the point's new position. Non-uniform
 * loads then get TIN-interpolated values at every face-mesh vertex, elevation loads scale
 * magnitude with depth below the highest point, and uniform loads get one value. If no point
 * lands, non-uniform and uniform loads are abandoned and the primitive is removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class LoadSearch : SpatialSearch
    {
        public SpatialSearchOutput LoadSpatialSearch(
            GeometryNode primitive_action,
            CAD3DProject proj,
            LoadConditions load_prop,
            List<BCPoint> load_points,
            BCApplicationWizardParameters wizard_params,
            string picked_geometry_node_uid,
            BoundaryApplicationDuration duration,
            double is_point_inside_contour_eps = 0.1)
        {
            var search = DoSpatialSearch(primitive_action, proj, wizard_params, picked_geometry_node_uid, duration);

            if (search == null) { return null; }

            // planes is indexed in step with search.faces; Item1 is the face plane and Item3 the
            // region used for inside tests.
            var planes = RetrieveGeometryFromFaces(search.faces);

            // Any other load type skips point placement and returns the search result unchanged.
            if ((load_prop.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM) ||
                (load_prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION) ||
                (load_prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM))
            {
                //project & decide which points are inside.
                //discard points that are not.

                var points = new List<LoadPoint>();

                List<BCPoint> tmp_pts = load_points;

                for (var i = 0; i < tmp_pts.Count; ++i)
                {
                    // Index keeps the point's position in load_points, and every point starts as a
                    // boundary point.
                    var p = new LoadPoint
                    {
                        Index = i,
                        IsBoundary = true,
                        Magnitude = tmp_pts[i].CommonValue,
                        Point = new Point3D()
                    };

                    // Coordinates go into a new Point3D, so moving the load point later leaves the
                    // input BCPoint unchanged.
                    p.Point.X = tmp_pts[i].point.X;
                    p.Point.Y = tmp_pts[i].point.Y;
                    p.Point.Z = tmp_pts[i].point.Z;

                    points.Add(p);
                }

                var selecteds = new List<LoadPoint>();
                var search_directions = new List<Vector3D>();

                for (var i = 0; i < points.Count; ++i)
                {
                    var P = points[i];

                    // The original position is saved before projection; Interpolate later uses it
                    // as the data key.
                    P.SaveUnprojected();

                    for (var pl = 0; pl < search.faces.Count; ++pl)
                    {
                        var plane = planes[pl].Item1;

                        var P1 = P.Point;
                        var P2 = P1 + wizard_params.conter_serach_direction;

                        if (Utility.LinePlaneIntersection(P1, P2, plane.Equation, out var intersection))
                        {
                            var point_line = new Vector3D(P1, intersection);

                            // A positive dot product means the plane lies ahead of the point along
                            // the search direction.
                            var ins = Vector3D.Dot(wizard_params.conter_serach_direction, point_line);

                            // The tolerance also accepts a point lying on the plane. Example: with
                            // direction (0,0,-1) and the point at z=5, plane z=0 gives point_line
                            // (0,0,-5) and dot 5, so it is kept; plane z=10 gives -5, so it is
                            // rejected.
                            if (ins >= -1E-10)
                            {
                                bool inside = false;
                                bool on_contour = false;

                                try
                                {
                                    inside = planes[pl].Item3.IsPointInside(intersection);

                                    if (!inside)
                                    {
                                        // The contour test with is_point_inside_contour_eps runs
                                        // only after a point fails the strict inside test.
                                        on_contour = planes[pl].Item3.IsPointOnContour(intersection, is_point_inside_contour_eps);
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    // A NullReferenceException from the region tests counts as a
                                    // miss for this face.
                                    inside = false;
                                    on_contour = false;
                                }

                                if (inside || on_contour)
                                {
                                    P.X = intersection.X;
                                    P.Y = intersection.Y;
                                    P.Z = intersection.Z;

                                    selecteds.Add(P);
                                    // The normal stored is the first three components of the plane
                                    // equation.
                                    search_directions.Add(new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z));

                                    // The first matching face, in search.faces order, wins; later
                                    // faces are not tried.
                                    break;
                                }
                            }
                        }
                    }
                }

                // Elevation loads with no landed point fall through and continue with empty point
                // lists.
                if (selecteds.Count <= 0)
                {
                    if ((load_prop.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM) ||
                        (load_prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM))
                    {
                        //invalid load: clear container(s) and exit...
                        search.faces.Clear();

                        // An invalid non-uniform or uniform load removes the primitive's whole
                        // subtree from the graph.
                        proj.GeomGraph.removeSubTreeFromGraph(primitive_action as PrimitiveGeomNode);
                        return null;
                    }

                    //this might be valid later...
                }

                // Points that hit no face are dropped here.
                points = new List<LoadPoint>(selecteds);

                if (load_prop.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM)
                {
                    //for each point interpolate...
                    load_prop.NonUniformLoad.Points = new ObservableCollection<LoadPoint>(points);

                    load_prop.NonUniformLoad.interpolated.Clear();

                    // interpolated is passed by ref because Interpolate replaces the dictionary
                    // object.
                    Interpolate(search.faces, load_prop.NonUniformLoad.Points, wizard_params, ref load_prop.NonUniformLoad.interpolated);
                }
                else if (load_prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                {
                    // Points are sorted by Z, highest first, so the first entry gives the top
                    // elevation.
                    var sorted_selecteds = new List<LoadPoint>(selecteds.OrderByDescending(o => o.Z).ToList());

                    // An empty list yields 0 and the loop below does nothing.
                    var highest = sorted_selecteds.Count > 0 ? sorted_selecteds.First().Point.Z : 0d;

                    //change the magnitude property of these load points...
                    for (var i = 0; i < sorted_selecteds.Count; ++i)
                    {
                        var height = sorted_selecteds[i].Z;

                        // Example: top magnitude 10, delta 2 per unit, highest z=5 and a point at
                        // z=2 give 10 + 2·3 = 16.
                        sorted_selecteds[i].Magnitude =
                            load_prop.ElevationLoad.TopElevationMagnitude +
                            load_prop.ElevationLoad.DeltaElevationPerUnitLength * (highest - height);
                    }

                    load_prop.ElevationLoad.Points = new ObservableCollection<LoadPoint>(sorted_selecteds);
                }
                else
                {
                    //Uniform load
                    for (var i = 0; i < points.Count; ++i)
                    { points[i].Magnitude = load_prop.UniformLoad.Magnitude; }

                    load_prop.UniformLoad.Points = new ObservableCollection<LoadPoint>(points);
                }
            }

            return search;
        }

        /// <summary>
        /// Fills interpolated with one value per distinct vertex of the face meshes. Each vertex is
        /// projected along the search direction onto the wizard's blank region and interpolated
        /// there from the load points' unprojected positions.
        /// </summary>
        static void Interpolate(
            List<EntityPiece> selectedFaces,
            ObservableCollection<LoadPoint> loadpoints,
            BCApplicationWizardParameters params_,
            ref Dictionary<Point3D, double> interpolated)
        {
            // The caller's old dictionary is emptied, then replaced by one whose keys match within
            // 0.0001, so near-coincident vertices share one entry.
            interpolated.Clear();
            interpolated = new Dictionary<Point3D, double>(new PointEqualityComparer(0.0001));

            //Planar-Region representation of selected faces...
            var plls = new List<Tuple<Plane, List<ICurve>, Region>>();

            {
                // Only one planar region is built, from the wizard's blank entity converted to a
                // mesh.
                Geometer.getFlatGeometry(((params_.getBlankEntity() as Region).ConvertToMesh(0d)), out var p, out var lll, out var reg);
                plls.Add(new Tuple<Plane, List<ICurve>, Region>(p, lll, reg));
            }

            //for N iterations this could be time consuming.
            //do once, retain the output (interpolated Point -> interpolated value). Return directly subsequently...

            //Using Interpolator
            var dataToBeInterpolated = new Dictionary<Point3D, double>();

            //load loadpoints...
            foreach (var l in loadpoints)
            {
                // Duplicate unprojected positions keep the magnitude of the first point.
                if (!dataToBeInterpolated.ContainsKey(l.unprojected)) //Bad Data
                { dataToBeInterpolated.Add(l.unprojected, l.Magnitude); }
            }

            var interpolator = new BCInterpolator(dataToBeInterpolated);

            // search_direction is used here, whereas point placement above used
            // conter_serach_direction.
            var direction = params_.search_direction;

            foreach (var p in selectedFaces)
            {
                // Every selected face entity is treated as a Mesh.
                var mesh = p.Entity as Mesh;

                var triangles = mesh.Triangles;
                var vertices = mesh.Vertices;

                for (var i = 0; i < triangles.Length; ++i)
                {
                    var ixes = triangles[i];
                    var pts = new Point3D[] { vertices[ixes.V1], vertices[ixes.V2], vertices[ixes.V3] };

                    foreach (var k in pts)
                    {
                        if (!interpolated.ContainsKey(k))
                        {
                            var projected = UnprojectPoint(k, plls, direction);

                            //TIN Interpolation Precise Method...
                            double value = 0d;
                            // A failed TIN interpolation stores -1.0, the same value passed as the
                            // default.
                            if (interpolator.Interpolate_TINTriangulation(projected, out value, -1.0))
                            {
                                interpolated[k] = value;
                            }
                            else
                            {
                                //0-distance...
                                interpolated[k] = -1.0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of p moved to the first region plane hit strictly ahead along direction,
        /// inside or within 0.1 of the contour; otherwise the copy is unchanged. Because the test
        /// is strict, a point already on a plane gives dot 0 and is not moved.
        /// </summary>
        public static Point3D UnprojectPoint(Point3D p, List<Tuple<Plane, List<ICurve>, Region>> ll, Vector3D direction)
        {
            var projection = new Point3D(p.X, p.Y, p.Z);

            for (var pp = 0; pp < ll.Count; ++pp)
            {
                var pll = ll[pp].Item1;

                //find the intersection of line: p -> plane...                  
                if (Utility.LinePlaneIntersection(p, p + direction, pll.Equation, out var os))
                {
                    var po = new Vector3D(p, os);

                    var ins = Vector3D.Dot(direction, po);

                    if (0 < ins)
                    {
                        if (ll[pp].Item3.IsPointInside(os) || ll[pp].Item3.IsPointOnContour(os, 0.1))
                        {
                            projection.X = os.X;
                            projection.Y = os.Y;
                            projection.Z = os.Z;

                            break;
                        }
                    }
                }
            }

            return projection;
        }
    }
}
