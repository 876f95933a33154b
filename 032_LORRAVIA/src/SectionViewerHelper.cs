/*
 * Builds the geometry for a section view by cutting 3D scene entities with a plane and turning the
 * cut into coloured 2D meshes and outlines. Rebuild3DSectionCurves walks the geometry node views
 * and fills a dictionary from each view to its 3D section paths, with special cases for bolts and
 * loads. Create2DContoursFrom3DPaths moves those paths into the plane's local XY frame and groups
 * them into polygons with holes. The mesh and outline builders colour the results from each node's
 * properties for the current stage. The viewport, section-data and section-region entry points
 * chain these steps in that order, and nearly every member is static.
 */
using CM2Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.Bolts;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using ModelViewport = devDept.Eyeshot.Model;
using Point = System.Windows.Point;

namespace LORRAVIA
{
    /// <summary>
    /// Utility class for creating section geometry that is shown in the section viewer
    /// </summary>
    public class SectionViewerHelper
    {
        #region Internal classes
        // Inner class to process tolerance
        /// <summary>
        /// Internal class to handle comparison of points
        /// </summary>
        private class SectionViewerPointComparater : IEqualityComparer<Point3D>
        {
            /// <summary>
            /// Number of decimal places that GetHashCode rounds coordinates to. The constructor
            /// derives it from the tolerance.
            /// </summary>
            private int _decimalNum;
            /// <summary>
            /// The constructor always overwrites this default with its own argument.
            /// </summary>
            private double _eps = 0.001;

            /// <summary>
            /// Creates a <see cref="SectionViewerHelper.SectionViewerPointComparater"/> instance for testing whether a distance
            /// between two points is smaller than a given tolerance.
            /// </summary>
            /// <param name="eps"> Tolerance </param>
            public SectionViewerPointComparater(double eps)
            {
                // The loop counts how many times eps must be multiplied by 10 before its integer
                // part becomes nonzero. For eps = 0.001 the values are 0.01, 0.1 and 1, so
                // _decimalNum = 3. For eps of 1 or more the loop does not run, and coordinates are
                // rounded to whole units.
                _eps = eps;
                _decimalNum = 0;
                double tol = eps;
                while ((int)(tol) == 0)
                {
                    tol = tol * 10;
                    _decimalNum = _decimalNum + 1;
                }
            }

            /// <summary>
            /// Method to compare points
            /// </summary>
            public bool Equals(Point3D x, Point3D y)
            {
                // Two points are equal when their Euclidean distance is strictly below the
                // tolerance. A distance exactly equal to eps counts as different.
                double dist = Math.Abs(x.DistanceTo(y));
                return dist < _eps;
            }

            /// <summary>
            /// Method to compare hash
            /// </summary>
            public int GetHashCode(Point3D obj)
            {
                // Coordinates are rounded to _decimalNum places so that points closer than the
                // tolerance usually share a hash. With _decimalNum = 3, the value 1.23449 becomes
                // 1.234.
                Point3D temp = new Point3D(Math.Round(obj.X, _decimalNum),
                                           Math.Round(obj.Y, _decimalNum),
                                           Math.Round(obj.Z, _decimalNum));
                return temp.GetHashCode();
            }
        }
        #endregion

        #region Constants and Fields
        // Constants
        private const double BOLT_SPACING_FACTOR = 0.05;
        /// <summary>
        /// Multiplies the diagonal of the scene's bounding box to give the section tolerance. When
        /// that diagonal is infinite, this value is returned unscaled.
        /// </summary>
        public const double TOLERANCE_FACTOR = 0.0001;
        //Fields
        private Stage _currentStage;
        private List<GeometryNodeView> _lstGeometryNodeViews;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// The list is stored as the same reference the caller passed, so later changes to it are
        /// visible through this instance.
        /// </summary>
        public SectionViewerHelper(List<GeometryNodeView> lstGeometryNodes, Stage currentStage)
        {
            _lstGeometryNodeViews = lstGeometryNodes;
            _currentStage = currentStage;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Helper method for doing section cuts on the given 3D scene
        /// </summary>
        public static void DoSectionCuts(List<GeometryNodeView> lstGeomNodes, GuidePlane guidePlane, Stage currentStage,
            out IDictionary<GeometryNodeView, List<Entity>> _geometryNodeViewToCuts)
        {
            // The output dictionary is created before the null check, so a null node list yields
            // an empty dictionary rather than null.
            _geometryNodeViewToCuts = new Dictionary<GeometryNodeView, List<Entity>>();

            if (lstGeomNodes != null)
            {
                _geometryNodeViewToCuts.Clear();
                foreach (GeometryNodeView geomNodeView in lstGeomNodes)
                {
                    // The cuttable entities are copied into a list once per view before they are
                    // cut.
                    List<Entity> lstCuts = geomNodeView.Get3DCutableEntities().ToList();
                    var cutEntities = new List<Entity>();
                    foreach (var curEnt in lstCuts)
                    {
                        if (curEnt != null)
                        {
                            Entity cutEnt = null;
                            // Contour meshes take their own cut path, which keeps contour drawing.
                            // Other IFace entities go through the mesh cut. Any other entity
                            // leaves cutEnt null and is skipped.
                            if (curEnt is LORRAVIAContourMesh)
                            {
                                LORRAVIAContourMesh contourMesh = curEnt as LORRAVIAContourMesh;
                                cutEnt = DoSectionCutContourMesh(guidePlane.Plane, contourMesh);
                            }
                            else if (curEnt is devDept.Eyeshot.Entities.IFace)
                            {
                                cutEnt = DoSectionCutEnt(guidePlane.Plane, curEnt);
                            }

                            // A null result means the cut was rejected, either because the piece
                            // lay on the wrong side of the plane or because the boolean failed.
                            // Such entities add nothing.
                            if (cutEnt != null)
                            {
                                cutEntities.Add(cutEnt);
                                cutEnt.Visible = true;
                            }
                        }
                    }
                    // Every view gets an entry, even when its list of cuts is empty. A view that
                    // appears twice in the input makes Add throw.
                    _geometryNodeViewToCuts.Add(geomNodeView, cutEntities);
                }
            }
        }

        /// <summary>
        /// Method to perform the section cut on a list of entities with section data
        /// </summary>
        /// <param name="input"> Entities to cut </param>
        /// <param name="output"> Section cut entities </param>
        public static void DoSectionCuts(Plane plane, List<Entity> input, out List<Entity> output)
        {
            // Unlike the overload above, this one applies no type filter: every entity is sent to
            // the mesh cut, and only non-null results are kept.
            output = new List<Entity>();
            foreach (var ent in input)
            {
                var cutSoln = DoSectionCutEnt(plane, ent);
                if (cutSoln != null) { output.Add(cutSoln); }
            }
        }

        /// <summary>
        /// Helper method for doing section cuts on the 3D scene entity
        /// </summary>
        /// <param name="plane"> 3D plane for determining the section cut line </param>
        /// <param name="input"> IFace for 3D scene </param>
        /// <returns> Section cut entity </returns>
        public static Entity DoSectionCut(Plane plane, Entity input)
        {
            // Public entry point for the protected mesh cut below.
            return DoSectionCutEnt(plane, input);
        }

        /// <summary>
        /// Helper method for doing section cut on a 3D entity
        /// In case, p - p0 is in the direction of cross(x-axis, y-axis)
        /// Otherwise -ve
        /// </summary>
        /// <param name="plane"> 3D plane for determining the section cut line </param>
        /// <param name="input"> 3D IFace for doing the section cut on</param>
        /// <returns> Section cut entity </returns>
        protected static Entity DoSectionCutEnt(Plane plane, Entity input)
        {
            Entity res = null;
            booleanFailureType btype = booleanFailureType.CorrectlyExecuted;
            Mesh outp;
            // The first attempt asks CutBy for a closed cut. ItemDoesNotExist is also what
            // SectionCutMesh reports when CutBy throws, so an exception on the closed attempt
            // triggers the open retry as well.
            btype = SectionCutMesh(plane, input, true, out outp);
            if (btype == booleanFailureType.ItemDoesNotExist)
            {
                btype = SectionCutMesh(plane, input, false, out outp);
            }

            res = outp;

            // When the plane misses the object, the converted mesh is returned unchanged.
            if (btype == booleanFailureType.CuttingPlaneOutsideObject) //Fully cut off
            {
                return res;
            }
            // A successful cut is kept only when the centre of its bounding box lies on the
            // negative side of the plane. Example: with a plane through the origin with axes X and
            // Y, a piece centred at (0,0,-2) gives -1 and is kept, while one centred at (0,0,3)
            // returns null. Any other failure type also returns null.
            if (btype == booleanFailureType.CorrectlyExecuted
                && SectionViewerHelper.CheckPointOnSideOfPlane((res.BoxMax + res.BoxMin) / 2, plane) < 0)
            {
                return res;
            }
            return null;
        }

        /// <summary>
        /// Helper method for doing the section cut on a 3D mesh entity
        /// </summary>
        /// <param name="plane"> 3D plane </param>
        /// <param name="input"> 3D entity </param>
        /// <param name="output"> Section cut 3D mesh </param>
        /// <returns> Boolean failure type result of section cut </returns>
        private static booleanFailureType SectionCutMesh(Plane plane, Entity input, bool closed, out Mesh output)
        {
            // This default is returned unchanged if CutBy throws, and DoSectionCutEnt reads it as
            // a request to retry.
            var res = booleanFailureType.ItemDoesNotExist;
            // The cut is made on a cloned mesh, so the input entity is left intact. Its colour and
            // colour method are copied so the cut piece renders like the source.
            output = Geometer.ConvertToMesh(input).Clone() as Mesh;
            output.Color = input.Color;
            output.ColorMethod = input.ColorMethod;
            try
            {
                res = output.CutBy(plane, closed);
            }
            catch (ArgumentException e)
            {
                // Argument errors are written to the console. All other exceptions are swallowed.
                // Both paths null the output but keep the ItemDoesNotExist result.
                Console.WriteLine(e);
                output = null;
            }
            catch (Exception)
            {
                output = null;
            }
            return res;
        }

        /// <summary>
        /// Helper method for doing the section cut on a 3D solid entity
        /// </summary>
        /// <param name="plane"> 3D plane </param>
        /// <param name="input"> 3D entity </param>
        /// <param name="output"> Section cut 3D solid </param>
        /// <param name="leftOver"> After section cut 3D solid entity </param>
        /// <returns> Boolean failure type result of section cut </returns>
        private static booleanFailureType SectionCutSolid(Plane plane, Entity input, out Solid output, out Solid[] leftOver)
        {
            var res = booleanFailureType.ItemDoesNotExist;
            // If the entity cannot become a solid, both outputs are null and ItemDoesNotExist is
            // returned without attempting a cut.
            Solid solid = Geometer.ConvertToSolid(input);
            if (solid == null)
            {
                output = null;
                leftOver = null;
                return res;
            }
            output = solid.Clone() as Solid;
            output.Color = input.Color;
            output.ColorMethod = input.ColorMethod;
            try
            {
                // The closed cut is applied to a clone. Pieces from the other side of the plane
                // come back through leftOver.
                res = output.CutBy(plane, true, out leftOver);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e);
                output = null;
                leftOver = null;
            }
            return res;
        }

        /// <summary>
        /// Helper method for doing section cuts on a 3D contour mesh
        /// </summary>
        /// <param name="plane"> 3D plane </param>
        /// <param name="input"> 3D contour mesh </param>
        /// <returns></returns>
        public static ContourSurfaceMesh DoSectionCutContour(Plane plane, LORRAVIAContourMesh input)
        {
            return DoSectionCutContourMesh(plane, input);
        }

        /// <summary>
        /// Helper method for doing the section cut on a 3D contour mesh
        /// </summary>
        /// <param name="plane"> 3D plane </param>
        /// <param name="input"> 3D contour mesh </param>
        /// <returns> Section cut contour mesh </returns>
        protected static ContourSurfaceMesh DoSectionCutContourMesh(Plane plane, LORRAVIAContourMesh input)
        {
            // The copy is cut rather than the input. It is then set to draw filled contour
            // polygons without mesh edges.
            LORRAVIAContourMesh outp = new LORRAVIAContourMesh(input);
            outp.CopyFrom(input);
            outp.SectionCut(plane);
            outp.EnableDrawEdges = false;
            outp.DrawContours = true;
            outp.DrawMode = ContourDrawMode.POLYGONS;

            return outp;
        }

        /// <summary>
        /// Helper method to check whether a given point is above, on, or below a given plane.
        /// The positive side is defined as p - p0 is in the direction of cross(x-axis, y-axis) of the given plane.
        /// </summary>
        /// <param name="pt"> </param>
        /// <param name="plane"> </param>
        /// <returns> +ve, 0, -ve value of det(x, y, z) </returns>
        protected static int CheckPointOnSideOfPlane(Point3D pt, Plane plane)
        {
            // The determinant of the rows (p - origin, X axis, Y axis) equals the dot product of
            // (p - origin) with cross(X, Y), so its sign gives the side of the plane. Example: X =
            // (1,0,0), Y = (0,1,0) and p - origin = (0,0,-2) give a determinant of -2, so the
            // method returns -1.
            Point3D dff = pt - plane.Origin;
            Point3D pt1 = plane.AxisX.AsPoint;
            Point3D pt2 = plane.AxisY.AsPoint;

            double det = Matrix.Determinant3(new double[3, 3]
                                             { { dff.X, dff.Y, dff.Z },
                                           { pt1.X, pt1.Y, pt1.Z },
                                           { pt2.X, pt2.Y, pt2.Z } });

            // The zero test is exact, with no tolerance, so only points lying exactly on the plane
            // return 0.
            if (det < 0) { return -1; }
            else if (det == 0) { return 0; }
            else { return 1; }
        }

        /// <summary>
        /// Helper method for obtaining the section tolerance between a group of given paths with sections
        /// Section tolerance is calculated by the distance between the box min and box max times a
        /// tolerance factor
        /// </summary>
        public static double GetSectionTolerance(IReadOnlyList<GeometryNodeView> lstGeometryNodeViews)
        {
            //Converting a list of CAD entities into a list of Entity
            var entities = new EntityList();

            // A null or empty list leaves the entity list empty, and whatever box the bounding-box
            // call reports for that is still used.
            if (lstGeometryNodeViews != null && lstGeometryNodeViews.Count > 0)
            {
                #region Iterating through and creating a readable entity list
                foreach (GeometryNodeView gnv in lstGeometryNodeViews)
                {
                    if (gnv.ViewedGeometryList != null)
                    {
                        // Null viewed-geometry items contribute null entries instead of being
                        // filtered out.
                        entities.AddRange(gnv.ViewedGeometryList
                                             .Select(c => c?.Entity));
                    }
                }
                #endregion
            }
            Point3D bmax = new Point3D();
            Point3D bmin = new Point3D();
            // bmax and bmin start at (0,0,0) and are filled in by reference.
            EntityOperators.Custom.BoundingBoxOfEntities(entities, ref bmax, ref bmin);
            return CalculateSectionTolerance(bmax, bmin);
        }

        public static double CalculateSectionTolerance(Point3D boxMax, Point3D boxMin)
        {
            // Tolerance is the box diagonal times 0.0001. Example: a diagonal of 500 gives 0.05.
            var distance = Point3D.Distance(boxMax, boxMin);
            // An infinite diagonal falls back to the bare factor, as if the diagonal were 1.
            if (double.IsInfinity(distance))
            {
                return SectionViewerHelper.TOLERANCE_FACTOR;
            }
            return distance * TOLERANCE_FACTOR;
        }

        /// <summary>
        /// This function will go over all the cuttable entities and extract their
        /// section cut points to recreate their section curves. Typically, this
        /// function is being used when adding a new geometry is required.
        /// </summary>
        public static bool Rebuild3DSectionCurves(IReadOnlyList<GeometryNodeView> lstGeometryNodeViews,
                                                  Transformation transformation,
                                                  ref IDictionary<GeometryNodeView, IList<LinearPath>> gnvToPathsDict,
                                                  bool visibleOnly = true, bool allowPlaneRepositioning = false)
        {
            // A null dictionary is created here, so callers that pass null always receive a
            // dictionary back.
            if (gnvToPathsDict == null) { gnvToPathsDict = new Dictionary<GeometryNodeView, IList<LinearPath>>(); }

            // The tolerance is computed once over all the views, including those skipped below
            // because they are not visible.
            double sectionTolerance = GetSectionTolerance(lstGeometryNodeViews);

            // The default plane is moved by the transformation to become the section plane.
            // GetSectionCurves rebuilds the same plane from the same transformation.
            Plane plane = new Plane();
            plane.TransformBy(transformation);

            // This return comes before Clear, so a non-null dictionary passed in keeps its
            // previous contents when the list is null.
            if (lstGeometryNodeViews == null) { return true; }

            #region For each geometry nodes
            bool valid = true;
            // The result is rebuilt from scratch on each call, and valid turns false as soon as
            // any section reports an invalid plane.
            gnvToPathsDict.Clear();

            foreach (GeometryNodeView gnv in lstGeometryNodeViews)
            {
                // Passing visibleOnly = false processes hidden views too. Every caller in this
                // class passes false.
                if (!visibleOnly || gnv.getAreAnyEntitiesVisible())
                {
                    GeometryNode gn = gnv.GeometryNode;
                    bool isNewBolt = false;
                    // A cable bolt is recognised by its parent operation being a property
                    // applicator whose applied property is BoltData of type CABLE_BOLT.
                    if (gn.Role == CAD3DGraph.BOLT_ROLE &&
                        gn.ParentOperation != null &&
                        (gn.ParentOperation as PropertyApplicatorNode).AppliedProperty is BoltData &&
                        ((gn.ParentOperation as PropertyApplicatorNode).AppliedProperty as BoltData).BoltType == BoltType.CABLE_BOLT)
                    {
                        isNewBolt = true;
                    }

                    if (gn.Role == CAD3DGraph.BOLT_ROLE)
                    {
                        #region For the bolt sections, get the 2 points. Create a polyline, and section it.
                        // Both bolt branches read the same application properties.
                        var boltAppProps = (gn as IBoltNode).BoltAppProps;
                        if (isNewBolt)
                        {
                            // For cable bolts, a closed four-sided loop runs through both ends of
                            // the primary and secondary paths and returns to the first point. It
                            // is then profiled and sectioned like any other surface.
                            Point3D pt1 = boltAppProps.PrimaryPath.StartPoint;
                            Point3D pt2 = boltAppProps.PrimaryPath.EndPoint;
                            Point3D pt3 = boltAppProps.SecondaryPath.StartPoint;
                            Point3D pt4 = boltAppProps.SecondaryPath.EndPoint;
                            // Should close the loop
                            PolylineBase poly = new Polyline2("Polyline", CAD3DGraph.CONSTRUCTION_ROLE);
                            poly.Vertices.Add(pt1);
                            poly.Vertices.Add(pt2);
                            poly.Vertices.Add(pt3);
                            poly.Vertices.Add(pt4);
                            poly.Vertices.Add(pt1);

                            // The profiled loop goes through the same plane search and closing as
                            // solids and meshes, with the shared tolerance.
                            var lstOutlines = GetSectionCurves(Geometer.ProfileEntity(poly.DrawnPolyline, true), transformation,
                                                               sectionTolerance, out bool planeValid,
                                                               allowPlaneRepositioning);
                            // The validity flag is combined with AND, so one bad section makes the
                            // whole rebuild report false.
                            valid &= planeValid;
                            if (lstOutlines != null) { gnvToPathsDict.Add(gnv, lstOutlines); }
                        }
                        else
                        {
                            IReadOnlyList<Point3D> startLocs;
                            // Standard bolt nodes supply their start locations directly, while
                            // imported bolt nodes read the Start of each data entry. Any other
                            // node type throws NotSupportedException.
                            if (gn is BoltGeometryNode bg) { startLocs = bg.StartLocations; }
                            else if (gn is ImportedBoltGeometryNode imgBoltGn)
                            {
                                List<Point3D> lstStartLocs = new List<Point3D>();
                                lstStartLocs.AddRange(imgBoltGn.BoltGeometryDataList.Select(data => data.Start));
                                startLocs = new ReadOnlyCollection<Point3D>(lstStartLocs);
                            }
                            else { throw new NotSupportedException("gn is neither BoltGeometryNode nor ImportedBoltGeometryNode."); }

                            #region Overall align the bolt with the origin of the plane

                            var locs = startLocs;
                            // The capture band is 0.05 times the smaller bolt spacing. Example:
                            // horizontal 2 and vertical 3 give dist = 2, so an end must lie within
                            // 0.1 of the plane.
                            var dist = Math.Min(boltAppProps.HorizontalSpacing, boltAppProps.VerticalSpacing);

                            // xdir holds the plane origin, and zdir is the plane normal scaled to
                            // unit length so that the dot products below are signed distances.
                            var xdir = plane.Origin;
                            var zdir = plane.AxisZ;
                            zdir.Normalize();

                            var lstOutlines = new List<LinearPath>();
                            for (int i = 0; i < locs.Count; i++)
                            {
                                var pt1 = locs[i];
                                var pt1E = gn is BoltGeometryNode bg_gn ? bg_gn.GetEndLocation(i) : (gn as ImportedBoltGeometryNode).BoltGeometryDataList[i].End;

                                var diff1 = new Vector3D(pt1.X - xdir.X, pt1.Y - xdir.Y, pt1.Z - xdir.Z);
                                var diff1E = new Vector3D(pt1E.X - xdir.X, pt1E.Y - xdir.Y, pt1E.Z - xdir.Z);
                                // dott1 and dott1E are the signed distances of the bolt's start
                                // and end from the plane along its normal.
                                var dott1 = Vector3D.Dot(zdir, diff1);
                                var dott1E = Vector3D.Dot(zdir, diff1E);

                                var newpt1 = new Point3D();
                                var newpt1E = new Point3D();
                                // Each end is projected onto the plane by subtracting the normal
                                // times its signed distance. Example: origin (0,0,0), normal
                                // (0,0,1) and start (1,2,0.05) give dott1 = 0.05 and a projected
                                // point of (1,2,0).
                                newpt1.X = pt1.X - zdir.X * dott1;
                                newpt1.Y = pt1.Y - zdir.Y * dott1;
                                newpt1.Z = pt1.Z - zdir.Z * dott1;
                                newpt1E.X = pt1E.X - zdir.X * dott1E;
                                newpt1E.Y = pt1E.Y - zdir.Y * dott1E;
                                newpt1E.Z = pt1E.Z - zdir.Z * dott1E;

                                // A bolt contributes a segment between its two projected ends when
                                // either end lies within the band.
                                if (Math.Abs(dott1) < BOLT_SPACING_FACTOR * dist || Math.Abs(dott1E) < BOLT_SPACING_FACTOR * dist)
                                {
                                    var linearPath = new LinearPath(new[] { newpt1, newpt1E });
                                    lstOutlines.Add(linearPath);
                                }
                            }
                            // Bolt views are added even when no bolt falls in the band, unlike
                            // solid and mesh views, which need at least one path.
                            gnvToPathsDict.Add(gnv, lstOutlines);
                            #endregion
                        }
                        #endregion
                    }

                    #region For node with the load role, only the closed solids are considered and the loop is closed.
                    else if (gn.Role == CAD3DGraph.LOAD_ROLE)
                    {
                        // Loads applied to faces are sectioned like surfaces. Loads applied at
                        // other entity levels, apart from edges, add no entry.
                        var loadGn = gn as BoundaryApplicationGeometryNode;
                        if (loadGn.AppliedOn == EntityLevel.FACE)
                        {
                            var lstOutlines = GetSectionCurves(loadGn.CleanEntity, transformation, sectionTolerance,
                                                               out bool planeValid, allowPlaneRepositioning);
                            valid &= planeValid;
                            if (lstOutlines != null) { gnvToPathsDict.Add(gnv, lstOutlines); }
                        }
                        else if (loadGn.AppliedOn == EntityLevel.EDGE)
                        {
                            // Edge loads are tested against the plane given by three points: its
                            // origin, origin + X axis and origin + Y axis.
                            var multiLinearPath = loadGn.CleanEntity as MultiLinearPath;

                            Point3D pt1 = plane.Origin;
                            Point3D pt2 = plane.Origin + (plane.AxisX);
                            Point3D pt3 = plane.Origin + (plane.AxisY);

                            bool isValid = false;
                            // Consecutive point pairs are tested, and the loop stops at the first
                            // segment that meets the plane.
                            for (int i = 0; i < multiLinearPath.Points.Count - 1; i++)
                            {
                                Point3D p1 = multiLinearPath.Points[i];
                                Point3D p2 = multiLinearPath.Points[i + 1];

                                List<Point3D> intersectPoints = new List<Point3D>();
                                var line = Geometer.lineSegmentPlaneIntersection(p1, p2, pt1, pt2, pt3, intersectPoints);
                                if (line != LineSegmentPlaneIntersectionType.NONE)
                                {
                                    isValid = true;
                                    break;
                                }
                            }

                            if (isValid)
                            {
                                // An edge load that meets the plane gets an empty path list. The
                                // entry marks that the load is cut but carries no curves. Edge
                                // loads that miss the plane get no entry.
                                gnvToPathsDict.Add(gnv, new List<LinearPath>());
                            }
                        }
                    }
                    #endregion

                    else
                    {
                        // All other roles use the view-independent clean entity, and only solids
                        // and meshes are sectioned.
                        Entity e = gnv.GeometryNode.ViewIndependentNode.CleanEntity;
                        if (e is Solid || e is Mesh)
                        {
                            var lstOutlines = GetSectionCurves(gnv.GeometryNode.ViewIndependentNode.CleanEntity, transformation,
                                                               sectionTolerance, out bool planeValid,
                                                               allowPlaneRepositioning);
                            valid &= planeValid;
                            // A view is recorded only when the cut produced at least one path.
                            if (lstOutlines != null
                                && lstOutlines.Any())
                            {
                                gnvToPathsDict.Add(gnv, lstOutlines);
                            }
                        }
                    }
                }
            }
            #endregion

            // True when every section along the way passed validation, and also when the list was
            // null.
            return valid;
        }

        /// <summary>
        /// This function will try to get an IList of LinearPath from entity.
        /// We will verify whether the created section lines truely belongs to the plane.
        /// If it is not, we will shift the plane slightly was it is residing on.
        /// This process is not guarantee to work if it is stuck on another edge.
        /// </summary>
        /// <param name="entity"> </param>
        /// <param name="transformation"> </param>
        /// <param name="sectionTolerance"> </param>
        /// <param name="success"> </param>
        /// <returns> </returns>
        public static IList<LinearPath> GetSectionCurves(Entity entity,
                                                        Transformation transformation,
                                                        double sectionTolerance,
                                                        out bool success,
                                                        bool allowPlaneRepositioning = false)
        {
            Plane plane;

            success = true;
            // Entities that are neither solids nor meshes return null and leave success set to
            // true.
            if (entity is Solid || entity is Mesh)
            {
                // A plane through the world origin with a Z normal is moved by the transformation,
                // giving the section plane.
                plane = new Plane(Point3D.Origin, Vector3D.AxisZ);
                plane.TransformBy(transformation);
                // The cast assumes every section curve is a LinearPath. Cast throws
                // InvalidCastException on any other curve type.
                var isectPaths = Geometer.getSectionCurves(entity, plane, sectionTolerance).Cast<LinearPath>().ToList();

                #region Shifting of trial plane to identified overlapping points
                // One percent of the section tolerance serves both as the on-plane check and as
                // the step for moving the plane. Example: a tolerance of 0.05 gives 0.0005.
                double toleranceConstant = sectionTolerance * 0.01;
                if (allowPlaneRepositioning)
                {
                    // Each failed check flips the counter's sign, moves the origin by counter ×
                    // step along the normal, and recomputes the curves. The counter's magnitude
                    // grows after each positive move. Because moves build on the already moved
                    // origin, the offsets from the start run -c, 0, -2c, 0, -3c, 0 over at most
                    // six retries.
                    var planeShiftCounter = 1.0;
                    while (Math.Abs(planeShiftCounter) <= 3.0
                           && !SectionViewerHelper.IsSectionValid(isectPaths, plane, entity, toleranceConstant))
                    {
                        //Compute transformation and move plane slightly on the side of the geometry (start tolerance)
                        Vector3D vec = plane.AxisZ;
                        vec.Normalize();
                        planeShiftCounter *= -1;
                        plane.Origin = plane.Origin + vec * toleranceConstant * planeShiftCounter;

                        if (planeShiftCounter > 0) { planeShiftCounter = planeShiftCounter + 1; }
                        isectPaths = Geometer.getSectionCurves(entity, plane, sectionTolerance).Cast<LinearPath>().ToList();
                    }
                }

                // A non-empty result that still fails validation sets success to false but is
                // still returned. An empty result leaves success set to true.
                if (isectPaths != null
                    && isectPaths.Any()
                    && !SectionViewerHelper.IsSectionValid(isectPaths, plane, entity, toleranceConstant))
                {
                    success = false;
                }
                #endregion

                foreach (LinearPath path in isectPaths)
                {
                    // Section curves are drawn at line weight 4 with weight taken from the entity.
                    path.LineWeightMethod = colorMethodType.byEntity;
                    path.LineWeight = 4.0f;
                    // This is getting the first and last point and checking if the path is open or not
                    #region To emulate the "closeloop" function
                    bool isClosedPath = path.Vertices.First().Equals(path.Vertices.Last());
                    // An open path cut from a closed surface is replaced by the convex hull of its
                    // points. Openness is judged by exact equality of the first and last vertex.
                    if (Geometer.IsClosedSurface(entity) && !isClosedPath) /*We just need to compare the first and last path.*/
                    {
                        path.Vertices = CloseLoopUsingConvexHull(path.Vertices.ToList(), plane).ToArray();
                    }
                    #endregion
                }
                return isectPaths;
            }

            // Null signals that the entity type is not sectionable. Callers skip such results.
            return null;
        }

        /// <summary>
        /// Try to determine whether the returned result in the cut is valid or not
        /// </summary>
        /// <param name="paths"> Section paths </param>
        /// <param name="plane"> The intersect plane </param>
        /// <param name="ent"> Input mesh </param>
        /// <param name="eps"> </param>
        /// <returns> True if the returned result is valid, false otherwise. </returns>
        private static bool IsSectionValid(IList<LinearPath> paths, Plane plane, Entity ent, double eps)
        {
            // No paths, an empty list or a missing plane all count as invalid, so the plane search
            // keeps trying in those cases.
            if (paths == null || !paths.Any() || plane == null)
            {
                return false;
            }

            // A valid section needs every vertex on the plane and, for closed surfaces, every path
            // closed.
            return (PathsOnPlane(paths, plane, eps) && SectionsClosed(paths, ent));
        }

        /// <summary>
        /// Try to determine whether the returned result in the cut is a closed surface cutting a
        /// closed solid or not
        /// </summary>
        /// <param name="paths"> Input section path </param>
        /// <param name="ent"> Input mesh </param>
        /// <returns> True if the returned result is a closed surface, false otherwise. </returns>
        private static bool SectionsClosed(IList<LinearPath> paths, Entity ent)
        {
            // Only closed surfaces require closed paths. For open surfaces this check always
            // passes.
            if (Geometer.IsClosedSurface(ent))
            {
                foreach (var path in paths)
                {
                    if (!path.IsClosed)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Try to determine whether the returned result in the cut is on the plane or not
        /// </summary>
        /// <param name="paths"> </param>
        /// <param name="plane"> </param>
        /// <param name="eps"> </param>
        /// <returns> </returns>
        private static bool PathsOnPlane(IList<LinearPath> paths, Plane plane, double eps)
        {
            // foundPoint makes paths that contain no vertices at all count as not on the plane.
            bool foundPoint = false;
            foreach (LinearPath path in paths)
            {
                var vertex = path.Vertices;
                foreach (var vertexPt in vertex)
                {
                    foundPoint = true;
                    // The absolute distance is compared, so a vertex on either side beyond eps
                    // fails the whole set.
                    if (Math.Abs(plane.DistanceTo(vertexPt)) > eps)
                    {
                        return false;
                    }
                }
            }
            if (!foundPoint) { return false; }
            return true;
        }

        /// <summary>
        /// Helper method to attempt to close a 3D path using convex hull
        /// </summary>
        /// <param name="path"> 3D path </param>
        /// <param name="plane"> Plane for converting to 2D </param>
        /// <returns> 3D path cloased using a convex hull </returns>
        private static IList<Point3D> CloseLoopUsingConvexHull(List<Point3D> path, Plane plane)
        {
            // The caller's list is copied, so it is not modified.
            var newPath = path.ToList();

            // Convert 3d loop to 2d loop
            var pnts2DLoop = new Point2D[newPath.Count];
            // Points are projected into the plane's 2D coordinates so that a 2D hull can be used.
            for (int i = 0; i < newPath.Count; i++)
            {
                pnts2DLoop[i] = plane.Project(newPath[i]);
            }

            // Check if the loop is a standard loop. If not, try to make it 1 loop using the formulation
            // of convex hull
            var outLoop = default(Point2D[]);
            try
            {
                // Points inside the hull are dropped, so a concave outline comes back as its
                // convex outline.
                outLoop = UtilityEx.ConvexHull2D(pnts2DLoop, true);
            }
            catch (Exception)
            {
                // If the hull fails, the original points are returned unchanged.
                outLoop = null;
            }

            // If the new loop made a difference to the original loop, convert the loop back to a 3D
            // path
            if (outLoop != null)
            {
                newPath.Clear();
                for (int i = 0; i < outLoop.Length; i++)
                {
                    // Hull points are mapped back into 3D on the same plane through its coordinate
                    // system.
                    Point3D origPath = plane.PointAt(outLoop[i].X, outLoop[i].Y);
                    newPath.Add(origPath);
                }
            }
            return newPath;
        }

        public static IList<LinearPath> CreateNewLstPathsFrom3DToXYPlane(IDictionary<GeometryNodeView, IList<LinearPath>> gnvToPathsDict, Transformation planeTransformation, Stage currentStage, bool worldRelative = false)
        {
            // An empty list comes back when either input is null.
            IList<LinearPath> lstPaths2DOnXYPlane = new List<LinearPath>();

            if (planeTransformation != null && gnvToPathsDict != null)
            {
                try
                {
                    // This transform maps world coordinates into the plane's local frame, so the
                    // section lies on XY.
                    Transformation worldToPlaneTransformation = GetWorldToPlaneTransformation(planeTransformation, worldRelative);

                    foreach (var singleSectionPair in gnvToPathsDict)
                    {
                        IList<LinearPath> curPathOnXYPlane = Create2DSectionProfileLinesFromNode(singleSectionPair.Key.GeometryNode,
                                                                                                 worldToPlaneTransformation,
                                                                                                 singleSectionPair.Value,
                                                                                                 currentStage);
                        // Paths from all views are flattened into one list, which loses which view
                        // each path came from. Create2DPathOnXYPlane keeps that pairing.
                        CollectionUtil.AddRange(lstPaths2DOnXYPlane, curPathOnXYPlane);
                    }
                }
                catch (Exception)
                {
                }
            }

            return lstPaths2DOnXYPlane;
        }

        public static List<PolygonWithHoles> LinearPathTo2DPolygonWithHoles(IList<LinearPath> inPaths, ref List<List<Point>> lstPaths, Transformation transformation, bool closedBoundary)
        {
            // Each path is cloned before it is transformed, so the caller's 3D paths are not
            // modified.
            foreach (LinearPath path in inPaths)
            {
                Entity cln = path.Clone() as LinearPath;
                cln.TransformBy(transformation);

                List<Point> pntss = new List<Point>();
                foreach (Point3D pnt in cln.Vertices)
                {
                    // The transformed Z is dropped, which assumes the transform has already
                    // brought the path onto XY.
                    pntss.Add(new Point(pnt.X, pnt.Y));
                }
                // The raw boundaries are appended to the caller's list, which is not cleared
                // first. Create2DContoursFrom3DPaths falls back on these when no regions are
                // produced.
                lstPaths.Add(pntss);
            }

            var solution = Geometry2DHelper.ProduceLstContourRegionsFromBoundaries(lstPaths, closedBoundary);
            return solution;
        }

        public static Transformation InvertSectionTransform(Transformation transformation, bool worldRelative = false)
        {
            // The transformation is cloned, so the caller's transformation is left unmodified.
            Transformation transform = transformation.Clone() as Transformation;
            // When worldRelative is set, the translation is replaced by a point on the line from
            // the world origin along the plane's third axis column, at the origin's distance from
            // the plane. Only the X, Y and Z translation entries change.
            if (worldRelative)
            {
                var globalOrigin = Point3D.Origin;
                var plane = new Plane();
                plane.TransformBy(transform);

                double distance = globalOrigin.DistanceTo(plane);
                Vector3D ax3 = new Vector3D(transform[0, 2], transform[1, 2], transform[2, 2]);
                ax3.Normalize();
                Point3D newOrigin = globalOrigin + ax3 * distance;

                transform[0, 3] = newOrigin.X;
                transform[1, 3] = newOrigin.Y;
                transform[2, 3] = newOrigin.Z;
            }
            // Inverting turns plane-to-world into world-to-plane. GetWorldToPlaneTransformation
            // repeats this same computation.
            transform.Invert();
            return transform;
        }

        public static void Create2DContoursFrom3DPaths(IDictionary<GeometryNodeView, IList<LinearPath>> gnvToPathsDict, Transformation planeTransformation, out IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths, out bool validGeometry, bool worldRelative = false)
        {
            // validGeometry starts as true and turns false only in the fallback below.
            validGeometry = true;
            gnvTo2DPaths = new Dictionary<GeometryNodeView, List<PolygonWithHoles>>();

            if (gnvToPathsDict != null
                && planeTransformation != null)
            {
                try
                {
                    //to scene
                    Transformation parentToChildTransformation = InvertSectionTransform(planeTransformation, worldRelative);

                    //to XY plane (bring parent plane to child's orientation)
                    foreach (var singleSectionPair in gnvToPathsDict)
                    {
                        // A fresh list of raw boundaries is created for each view so that the
                        // fallback uses only this view's paths.
                        var gnv = singleSectionPair.Key;
                        var node = gnv.GeometryNode;
                        List<List<Point>> tempPaths = new List<List<Point>>();
                        // Whether the node's clean entity is a closed surface decides whether its
                        // paths are treated as closed boundaries when regions are built.
                        var contour2DWithHolesList = SectionViewerHelper.LinearPathTo2DPolygonWithHoles(singleSectionPair.Value,
                                                                                                        ref tempPaths,
                                                                                                        parentToChildTransformation,
                                                                                                        Geometer.IsClosedSurface(node.CleanEntity));

                        // When no regions come back, each raw boundary becomes a polygon without
                        // holes. The geometry is flagged invalid unless the node is one of the
                        // listed surface, result, load, bolt or geosynthetic kinds.
                        if (contour2DWithHolesList == null)
                        {
                            contour2DWithHolesList = new List<PolygonWithHoles>();
                            foreach (var boundary in tempPaths)
                            {
                                PolygonWithHoles polyHoles = new PolygonWithHoles();
                                polyHoles.Boundary = boundary;
                                contour2DWithHolesList.Add(polyHoles);
                            }
                            gnvTo2DPaths.Add(gnv, contour2DWithHolesList);
                            if (!(node is WaterSurfaceGeometryNode)
                                && !(node is WaterSurfaceByLocationNode)
                                && !(node is AnisotropicSurfaceGeometryNode)
                                && !(node is AnisotropicSurfaceByLocationNode)
                                && node.Role != CAD3DGraph.RESULT_ROLE
                                && node.Role != CAD3DGraph.SURFACE_ROLE
                                && node.Role != CAD3DGraph.WEAKLAYERSURFACE_ROLE
                                && node.Role != CAD3DGraph.TENSIONCRACK_ROLE
                                && node.Role != CAD3DGraph.LOAD_ROLE
                                && node.Role != CAD3DGraph.BOLT_ROLE
                                && node.Role != CAD3DGraph.GEOSYNTHETIC_ROLE)
                            {
                                validGeometry = false;
                            }
                        }
                        else
                        {
                            // Built regions are stored for the view as they are.
                            gnvTo2DPaths.Add(gnv, contour2DWithHolesList);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static IList<Entity> CreateEntitiesFrom3DPaths(IDictionary<GeometryNodeView, IList<LinearPath>> gnvToPathsDict, Transformation planeTransformation, Stage currentStage)
        {
            // Empty unless all three arguments are present.
            List<Entity> entitiesInWorld = new List<Entity>();
            if (gnvToPathsDict != null
                && planeTransformation != null
                && currentStage != null)
            {
                // Outlines and meshes are first built in the plane's local XY frame.
                var outlines = CreateNewLstPathsFrom3DToXYPlane(gnvToPathsDict, planeTransformation, currentStage);
                IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths;
                bool validGeometry = false;
                // worldRelative keeps its default of false in both steps, so the final transform
                // below is the exact inverse of the one used here.
                Create2DContoursFrom3DPaths(gnvToPathsDict, planeTransformation, out gnvTo2DPaths, out validGeometry);
                var meshFaces = CreateMeshFromContours(gnvTo2DPaths, currentStage);
                entitiesInWorld.AddRange(outlines);
                entitiesInWorld.AddRange(meshFaces);

                // Every entity, outlines and meshes alike, is moved back into world space with the
                // plane transformation.
                foreach (var entityInWorld in entitiesInWorld)
                {
                    entityInWorld.TransformBy(planeTransformation);
                }
            }
            return entitiesInWorld;
        }
        public static bool RedrawSectionViewportWithSectionData(ModelViewport sectionViewportLayout, SectionData sectionData, Stage currentStage, IReadOnlyList<GeometryNodeView> lstCutableNodeViews)
        {
            // Only single-section data is drawn. Any other section data leaves the viewport
            // untouched and returns false.
            if (sectionData != null && sectionData is SingleSectionData)
            {
                var tree = sectionData as SingleSectionData;
                // Entities and labels are cleared before the rebuild, so a failure further on
                // leaves the viewport empty.
                sectionViewportLayout.Entities.Clear();
                sectionViewportLayout.Labels.Clear();
                bool validGeometry;

                // GetTransformation(false) supplies the plane that both the 3D cut and the 2D
                // projection use.
                var transformation = tree.GetTransformation(false);

                IDictionary<GeometryNodeView, IList<LinearPath>> gnvToPathsDict = null;
                // The curves are rebuilt for hidden views too.
                Rebuild3DSectionCurves(lstCutableNodeViews, transformation, ref gnvToPathsDict, false);

                IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths = new Dictionary<GeometryNodeView, List<PolygonWithHoles>>();
                Create2DContoursFrom3DPaths(gnvToPathsDict, transformation, out gnvTo2DPaths, out validGeometry);

                var sectionMeshes = CreateMeshFromContours(gnvTo2DPaths, currentStage);
                // Outlines of closed surfaces are drawn in black. Other roles keep their property
                // colours.
                var sectionOutlines = CreateOutlinesFromContours(gnvTo2DPaths, Color.Black, currentStage);

                // This call clears the viewport again, adds the outlines and meshes, and
                // zoom-fits.
                UpdateSectionCurvesIn2DViewport(sectionMeshes, sectionOutlines, sectionViewportLayout);

                sectionViewportLayout.Invalidate();
                sectionViewportLayout.ZoomFit();
                // True only when no required contour fell back to raw boundaries and at least one
                // view produced contours.
                return validGeometry && gnvTo2DPaths.Any();
            }
            return false;
        }

        public static void UpdateSectionCurvesIn2DViewport(IList<Mesh> meshes, IList<LinearPath> outlines,
                                                           ModelViewport viewportLayout, bool zoomViewAll = true)
        {
            // Nothing changes unless all three arguments are present.
            if (meshes != null && outlines != null && viewportLayout != null)
            {
                viewportLayout.Entities.Clear();
                // Outlines are added before the meshes. The outlines sit at z = 1 and the meshes
                // at z = 0.
                viewportLayout.Entities.AddRange(outlines);
                // The viewport needs at least one layer, because the meshes are placed on the
                // first layer's name.
                var defaultLayerName = viewportLayout.Layers.FirstOrDefault().Name;
                foreach (var mesh in meshes)
                {
                    // Each mesh is added with its own colour.
                    viewportLayout.Entities.Add(mesh, defaultLayerName, mesh.Color);
                }
                viewportLayout.Invalidate();
                // Zoom-fitting is skipped only when the caller asks for that.
                if (zoomViewAll) { viewportLayout.ZoomFit(); }
            }
        }

        public static IList<Mesh> CreateMeshFromContours(IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths, Stage currentStage)
        {
            IList<Mesh> meshFaces = new List<Mesh>();
            if (gnvTo2DPaths != null && currentStage != null)
            {
                // The entries are re-keyed by geometry node. Two views that share one node make
                // Add throw.
                IDictionary<GeometryNode, List<PolygonWithHoles>> gnTo2DPaths = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
                foreach (var pair in gnvTo2DPaths)
                {
                    gnTo2DPaths.Add(pair.Key.GeometryNode, pair.Value);
                }
                meshFaces = CreateMeshFromContours(gnTo2DPaths, currentStage);
            }
            return meshFaces;
        }

        public static IList<Mesh> CreateMeshFromContours(IDictionary<GeometryNode, List<PolygonWithHoles>> gnTo2DPaths, Stage currentStage)
        {
            IList<Mesh> meshFaces = new List<Mesh>();
            if (gnTo2DPaths != null && currentStage != null)
            {
                foreach (var pair in gnTo2DPaths)
                {
                    // A null property for the stage falls back to white, as it does for the
                    // outlines below.
                    var prop = pair.Key.AppliedProperties[currentStage];
                    // A view whose contours triangulate to nothing produces no mesh and is left
                    // out.
                    var mesh = CreateMeshFromContours(pair.Value);
                    if (mesh != null)
                    {
                        // The colour is rebuilt from the stage property's A, R, G and B values.
                        mesh.Color = prop != null ? Color.FromArgb(prop.Colour.A,
                                                                   prop.Colour.R,
                                                                   prop.Colour.G,
                                                                   prop.Colour.B) : Color.White;
                        meshFaces.Add(mesh);
                    }
                }
            }
            return meshFaces;
        }

        public static IList<LinearPath> CreateOutlinesFromContours(IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths, Color outlineColor, Stage currentStage)
        {
            IList<LinearPath> outlines = new List<LinearPath>();
            if (gnvTo2DPaths != null && currentStage != null)
            {
                IDictionary<GeometryNode, List<PolygonWithHoles>> gnTo2DPaths = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
                foreach (var pair in gnvTo2DPaths)
                {
                    gnTo2DPaths.Add(pair.Key.GeometryNode, pair.Value);
                }
                outlines = CreateOutlinesFromContours(gnTo2DPaths, outlineColor, currentStage);
            }
            return outlines;
        }

        /// <summary>
        /// The outlines are built in the plane-local XY frame from the polygons, one LinearPath per
        /// boundary and per hole.
        /// </summary>
        public static IList<LinearPath> CreateOutlinesFromContours(IDictionary<GeometryNode, List<PolygonWithHoles>> gnTo2DPaths, Color outlineColor, Stage currentStage)
        {
            IList<LinearPath> outlines = new List<LinearPath>();

            if (gnTo2DPaths != null && currentStage != null)
            {
                foreach (var pair in gnTo2DPaths)
                {
                    var node = pair.Key;
                    var prop = node.AppliedProperties[currentStage];
                    var polyList = pair.Value;

                    //Choose color of outline based on node role
                    Color color;
                    // The colour depends on the role. Surface-like, bolt, load and geosynthetic
                    // roles use the stage property colour, results are orange, other closed
                    // surfaces take the caller's colour, and anything else uses the property
                    // colour.
                    if (node.Role == CAD3DGraph.WATERSURFACE_ROLE
                        || node.Role == CAD3DGraph.ANISOTROPICSURFACE_ROLE
                        || node.Role == CAD3DGraph.WEAKLAYERSURFACE_ROLE
                        || node.Role == CAD3DGraph.TENSIONCRACK_ROLE
                        || node.Role == CAD3DGraph.BOLT_ROLE
                        || node.Role == CAD3DGraph.LOAD_ROLE
                        || node.Role == CAD3DGraph.SURFACE_ROLE
                        || node.Role == CAD3DGraph.GEOSYNTHETIC_ROLE)
                    {
                        color = prop != null ? prop.Colour.ToDrawingColor() : Color.White;
                    }
                    else if (node.Role == CAD3DGraph.RESULT_ROLE)
                    {
                        // Result outlines are always orange, whatever their properties say.
                        color = Color.Orange;
                    }
                    else if (Geometer.IsClosedSurface(node.CleanEntity))
                    {
                        // Closed solids and meshes of other roles use the colour passed in, which
                        // RedrawSectionViewportWithSectionData sets to black.
                        color = outlineColor;
                    }
                    else
                    {
                        color = prop != null ? prop.Colour.ToDrawingColor() : Color.White;
                    }

                    foreach (var polyHoles in polyList)
                    {
                        // Boundary and hole points are lifted from 2D to z = 0.
                        var boundary = polyHoles.Boundary.Select(p => new Point3D(p.X, p.Y, 0)).ToArray();
                        var holes = polyHoles.Holes
                            .Select(lst => lst.Select(p => new Point3D(p.X, p.Y, 0)).ToArray())
                            .ToArray();

                        var path = new LinearPath(boundary);
                        path.ColorMethod = colorMethodType.byEntity;
                        path.LineWeightMethod = colorMethodType.byEntity;
                        path.Color = color;
                        path.LineWeight = 2f;
                        // Lifting by one unit places the outline above the z = 0 meshes, so it is
                        // drawn on top of the fill.
                        path.Translate(0, 0, 1);
                        outlines.Add(path);

                        // Holes use the same colour and weight as their boundary, but each becomes
                        // a separate path.
                        foreach (var hole in holes)
                        {
                            path = new LinearPath(hole);
                            path.ColorMethod = colorMethodType.byEntity;
                            path.LineWeightMethod = colorMethodType.byEntity;
                            path.Color = color;
                            path.LineWeight = 2f;
                            path.Translate(0, 0, 1);
                            outlines.Add(path);
                        }
                    }
                }
            }
            return outlines;
        }

        /// <summary>
        /// Overloaded method for updating section curves in section grid data using a new set of section
        /// cut data
        /// </summary>
        public static void UpdateSectionCurvesInSectionData(SingleSectionData singleItem, IReadOnlyList<GeometryNodeView> lstCutableNodeViews)
        {
            // The same pipeline as the viewport redraw, except that the contours are stored on the
            // section data instead of being drawn.
            if (singleItem != null)
            {
                var transformation = singleItem.GetTransformation(false);

                IDictionary<GeometryNodeView, IList<LinearPath>> gnvToPathsDict = null;
                // The curves are rebuilt for hidden views too. Both the rebuild's validity result
                // and the contour validity flag are discarded.
                Rebuild3DSectionCurves(lstCutableNodeViews, transformation, ref gnvToPathsDict, false);

                IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths;
                bool validGeometry;
                Create2DContoursFrom3DPaths(gnvToPathsDict, transformation, out gnvTo2DPaths, out validGeometry);

                // The stored dictionary is re-keyed by geometry node.
                SetCurvesToSelectedToolSetting(singleItem, gnvTo2DPaths);
            }
        }

        /// <summary>
        /// Helper method for setting section curves to the selected setting
        /// </summary>
        /// <param name="selectedTreeItem">
        /// The currently selected tree item that represents analysis stage and section line
        /// combination
        /// </param>
        /// <param name="gnvTo2DPaths"> Dictionary of geometry node views to section contours </param>
        private static void SetCurvesToSelectedToolSetting(SingleSectionData selectedTreeItem,
                                                           IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths)
        {
            // Null inputs leave the item's existing contours in place.
            if (selectedTreeItem != null && gnvTo2DPaths != null)
            {
                IDictionary<GeometryNode, List<PolygonWithHoles>> gnTo2DPaths = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
                foreach (var pair in gnvTo2DPaths)
                {
                    gnTo2DPaths.Add(pair.Key.GeometryNode, pair.Value);
                }
                // The dictionary is replaced as a whole, not merged into the existing one.
                selectedTreeItem.GeometryTo2DContoursDictionary = gnTo2DPaths;
            }
        }

        /// <summary>
        /// Helper method for converting a list of geometry node to a list of geometry node views using
        /// the viewed geometry map of CAD context
        /// </summary>
        /// <param name="cadContext"> CAD context reference </param>
        /// <param name="geometryNodes"> Lst of geometry nodes </param>
        public static IReadOnlyList<GeometryNodeView> GetGeometryNodeViews(CADProjectViewContext cadContext, IEnumerable<GeometryNode> geometryNodes)
        {
            // The enumerable is walked twice, once to count it and once to map it.
            var views = new List<GeometryNodeView>(geometryNodes.Count());
            GeometryNodeView view = null;
            foreach (var node in geometryNodes)
            {
                // Nodes that have no viewed geometry are skipped silently, so the result can be
                // shorter than the input. The order follows the input.
                if (cadContext.GeometryToViewedGeometry.TryGetValue(node, out view))
                {
                    views.Add(view);
                }
            }
            return views;
        }

        #endregion

        #region Private helper methods

        private static Transformation GetWorldToPlaneTransformation(Transformation planeTransformation, bool worldRelative)
        {
            // The transformation is cloned so that the caller's transform is not modified. The
            // result is the same world-to-plane inverse as InvertSectionTransform.
            var transform = planeTransformation.Clone() as Transformation;

            // When worldRelative is set, the translation moves to the point along the plane's
            // third axis column at the world origin's distance from the plane.
            if (worldRelative)
            {
                var globalOrigin = Point3D.Origin;
                var plane = new Plane();
                plane.TransformBy(transform);

                double distance = globalOrigin.DistanceTo(plane);
                Vector3D ax3 = new Vector3D(transform[0, 2], transform[1, 2], transform[2, 2]);
                ax3.Normalize();
                Point3D newOrigin = globalOrigin + ax3 * distance;

                transform[0, 3] = newOrigin.X;
                transform[1, 3] = newOrigin.Y;
                transform[2, 3] = newOrigin.Z;
            }
            // Inverting maps world points into the plane's frame.
            transform.Invert();
            return transform;
        }

        private static IList<LinearPath> Create2DSectionProfileLinesFromNode(GeometryNode gn, Transformation transformation, IList<LinearPath> paths, Stage currentStage)
        {
            // Each path is cloned and moved into the plane frame. Its colour and weight are set on
            // the clone, so the input paths are not modified.
            List<LinearPath> lst = new List<LinearPath>();

            foreach (var path in paths)
            {
                LinearPath pathClone = path.Clone() as LinearPath;
                pathClone.TransformBy(transformation);
                pathClone.ColorMethod = colorMethodType.byEntity;
                pathClone.LineWeightMethod = colorMethodType.byEntity;
                pathClone.LineWeight = 2.0f;
                // Surface-like, bolt, load and geosynthetic paths take the stage property colour,
                // or white when the property is null, and are lifted to z = 1.
                if (gn.Role == CAD3DGraph.WATERSURFACE_ROLE
                    || gn.Role == CAD3DGraph.ANISOTROPICSURFACE_ROLE
                    || gn.Role == CAD3DGraph.WEAKLAYERSURFACE_ROLE
                    || gn.Role == CAD3DGraph.TENSIONCRACK_ROLE
                    || gn.Role == CAD3DGraph.BOLT_ROLE
                    || gn.Role == CAD3DGraph.LOAD_ROLE
                    || gn.Role == CAD3DGraph.SURFACE_ROLE
                    || gn.Role == CAD3DGraph.GEOSYNTHETIC_ROLE)
                {
                    var prop = gn.AppliedProperties[currentStage];
                    pathClone.Color = prop != null ? Color.FromArgb(prop.Colour.A, prop.Colour.R, prop.Colour.G, prop.Colour.B) : Color.White;
                    pathClone.Translate(0, 0, 1);
                }
                else if (gn.Role == CAD3DGraph.RESULT_ROLE)
                {
                    // Result paths are orange and lifted as well.
                    pathClone.Color = Color.Orange;
                    pathClone.Translate(0, 0, 1);
                }
                // Paths of other roles keep the colour copied from the source and the z they were
                // transformed to.
                lst.Add(pathClone);
            }
            return lst;
        }

        /// <summary>
        /// Primary use is to create a closed surface from an outline Use of convex hull but can be
        /// easier to make it linear instead Optimisation should go through this method.
        /// </summary>
        /// <param name="contoursWithHierarchy"></param>
        /// <returns></returns>
        public static Mesh CreateMeshFromContours(List<PolygonWithHoles> contoursWithHierarchy)
        {
            // Each polygon is triangulated on its own. All the pieces are then merged into one
            // mesh.
            List<Mesh> lstMeshes = new List<Mesh>();
            foreach (PolygonWithHoles contour in contoursWithHierarchy)
            {
                // Boundary and hole points are converted to Eyeshot 2D points for triangulation.
                IList<Point2D> boundary = contour.Boundary.Select(p => new Point2D(p.X, p.Y)).ToArray();
                IList<IList<Point2D>> holes = contour.Holes
                    .Select(lst => lst.Select(p => new Point2D(p.X, p.Y)).ToArray())
                    .ToArray();

                // Explicitly closed loops have their repeated last point dropped. Boundaries with at
                // least three points are triangulated and shorter loops are skipped.
                if (boundary.Count > 3 && boundary.First() == boundary.Last())
                {
                    boundary = boundary.Take(boundary.Count - 1).ToArray();
                }
                if (boundary.Count >= 3)
                {
                    bool result = false;
                    Point2D[] outVertices = null;
                    IndexTriangle[] outTriangles = null;
                    // If triangulation throws, result stays false and the polygon is skipped.
                    try
                    {
                        //Create triangles in 2d
                        result = UtilityEx.Triangulate(boundary, holes, false, out outVertices, out outTriangles);
                    }
                    catch (Exception) { /*Handle exception coming from boundary with less than 3 vertices */ }

                    if (result)
                    {
                        // The triangulated vertices are lifted to z = 0.
                        Point3D[] vertices = outVertices.Select(v => new Point3D(v.X, v.Y, 0)).ToArray();

                        #region Triangle correction

                        int op = 0;
                        int oe = 0;
                        List<Point3D> outVerticesFromIntersect = default;
                        List<IndexTriangle> outTriangleFromIntersect = default;
                        EntityOperators.Map.KeyedHashset<int, int> pointReference = default;
                        IList<int> outNewCommonPointInfo = default;

                        // The triangles are run through a multi-iteration intersection pass. The
                        // mesh is built only when that pass returns true, so a polygon whose pass
                        // fails adds nothing even though it triangulated.
                        if (Intersect.Run(outTriangles,
                                          out outTriangleFromIntersect,
                                          vertices,
                                          out outVerticesFromIntersect,
                                          null,
                                          out pointReference,
                                          new IntersectSettings(IntersectSettings.Mode.MultiIterations),
                                          out outNewCommonPointInfo,
                                          out op,
                                          out oe,
                                          null,
                                          false))
                        {
                            // The corrected vertices and triangles from the pass replace the
                            // triangulation's output.
                            vertices = outVerticesFromIntersect.ToArray();
                            outTriangles = outTriangleFromIntersect.ToArray();
                            #endregion

                            // Colour is taken per entity, so callers set it on the merged mesh.
                            Mesh mesh = new Mesh(vertices, outTriangles);
                            mesh.ColorMethod = colorMethodType.byEntity;
                            lstMeshes.Add(mesh);
                        }
                    }
                }
            }

            // Null is returned when no polygon produced a mesh, and every caller checks for that.
            Mesh outMesh = null;
            if (lstMeshes.Any())
            {
                outMesh = lstMeshes.First();
                for (int i = 1; i < lstMeshes.Count; i++)
                {
                    // Every later mesh is merged into the first one. Colours are updated only on
                    // the final merge.
                    bool updateColors = i == (lstMeshes.Count - 1);
                    outMesh.MergeWith(lstMeshes[i], updateColors, true);
                }
            }

            return outMesh;
        }

        private static IList<Tuple<GeometryNodeView, IList<LinearPath>>> Create2DPathOnXYPlane(IDictionary<GeometryNodeView, IList<LinearPath>> gnvToPathsDict, Transformation planeTransformation, Stage currentStage, bool worldRelative = false)
        {
            // The same projection as CreateNewLstPathsFrom3DToXYPlane, but each view keeps its own
            // paths so that they can be matched with that view's contours.
            var lstPathsOnWorldXYPlane = new List<Tuple<GeometryNodeView, IList<LinearPath>>>();

            // Missing inputs give an empty list.
            if (planeTransformation == null || gnvToPathsDict == null) { return lstPathsOnWorldXYPlane; }

            try
            {
                // An exception during the loop is swallowed, and the pairs built so far are
                // returned.
                Transformation worldToPlaneTransformation = GetWorldToPlaneTransformation(planeTransformation, worldRelative);

                foreach (var pair in gnvToPathsDict)
                {
                    var curPathOnXYPlane = Create2DSectionProfileLinesFromNode(pair.Key.GeometryNode, worldToPlaneTransformation,
                                                                                pair.Value, currentStage);
                    var nodePathPair = Tuple.Create(pair.Key, curPathOnXYPlane);
                    lstPathsOnWorldXYPlane.Add(nodePathPair);
                }
            }
            catch (Exception)
            {
            }
            return lstPathsOnWorldXYPlane;
        }

        private static IList<SectionRegion> CreateSectionRegionsFromOutlines(IDictionary<GeometryNodeView,
                                                                             IList<LinearPath>> gnvToPathsDict,
                                                                             Transformation planeTransformation,
                                                                             Stage currentStage)
        {
            // Null, not an empty list, is returned when any input is missing.
            List<SectionRegion> sectionRegions = null;

            if (gnvToPathsDict == null
                || planeTransformation == null
                || currentStage == null)
            {
                return sectionRegions;
            }

            // The outlines and contours both use the default worldRelative = false, so they share
            // one plane frame.
            var curOutlines = Create2DPathOnXYPlane(gnvToPathsDict, planeTransformation, currentStage);

            IDictionary<GeometryNodeView, List<PolygonWithHoles>> gnvTo2DPaths;
            bool validGeometry;
            // The contour validity flag is not passed on to the regions.
            Create2DContoursFrom3DPaths(gnvToPathsDict, planeTransformation, out gnvTo2DPaths, out validGeometry);

            // The region builder throws if the outline list or the contour dictionary is empty.
            return CreateSectionRegionFromGeometryOutlineAndContours(curOutlines, gnvTo2DPaths, planeTransformation, currentStage);
        }

        public static IList<SectionRegion> CreateSectionRegionsFromCuttables(CADProjectViewContext viewContext,
                                                                             IEnumerable<GeometryNode> cutables,
                                                                             Transformation transformation, Stage currentStage)
        {
            // Views are found through the context's map, and nodes that have no view are dropped.
            IReadOnlyList<GeometryNodeView> lstGeomNodeViews = SectionViewerHelper.GetGeometryNodeViews(viewContext, cutables);
            IDictionary<GeometryNodeView, IList<LinearPath>> gnvListDict = null;
            Rebuild3DSectionCurves(lstGeomNodeViews, transformation, ref gnvListDict, false);

            // The rebuild always leaves a dictionary, so no path from any cutable node means a
            // null result.
            if (!gnvListDict.Any()) { return null; }

            // Every view in the dictionary carries at least one path or marks a cut edge load or
            // bolt view.
            return CreateSectionRegionsFromOutlines(gnvListDict, transformation, currentStage);
        }

        public static IList<SectionRegion> CreateSectionRegionFromGeometryOutlineAndContours(IEnumerable<Tuple<GeometryNodeView,
                                                                                             IList<LinearPath>>> geometryOutlines,
                                                                                             IDictionary<GeometryNodeView, List<PolygonWithHoles>> geometryContours,
                                                                                             Transformation sectionTransform, Stage stage)
        {
            // Empty outlines are rejected with ArgumentException rather than producing no regions.
            if (geometryOutlines == null || !geometryOutlines.Any())
            { throw new ArgumentException("Geometry Outlines should not be null or empty."); }
            // Empty contours are rejected in the same way.
            if (geometryContours == null || !geometryContours.Any())
            { throw new ArgumentException("Geometry Contours should not be null or empty."); }

            List<SectionRegion> sectionRegions = new List<SectionRegion>();

            foreach (var pair in geometryOutlines)
            {
                var geometryNode = pair.Item1.GeometryNode;
                var outlines = pair.Item2;
                List<PolygonWithHoles> contoursWithHoles;
                // Each outline's view must also have contours, otherwise an exception naming the
                // node is thrown.
                if (geometryContours.TryGetValue(pair.Item1, out contoursWithHoles))
                {
                    var mesh = CreateMeshFromContours(contoursWithHoles);
                    // A view whose contours triangulate to nothing gets no region, without an
                    // error.
                    if (mesh != null)
                    {
                        var prop = geometryNode.AppliedProperties[stage];
                        // A missing stage property gives white, as it does for the meshes and
                        // outlines above.
                        mesh.Color = (prop != null) ? prop.Colour.ToDrawingColor() : Color.White;
                        // Each region holds the node, its plane-local outlines, its mesh and the
                        // section transformation.
                        SectionRegion sectionRegion = new SectionRegion(geometryNode, outlines, mesh, sectionTransform);
                        sectionRegions.Add(sectionRegion);
                    }
                }
                else
                {
                    throw new Exception($"Cannot find contours of geometry {geometryNode.Name}");
                }
            }
            return sectionRegions;
        }
        #endregion
    }
}
