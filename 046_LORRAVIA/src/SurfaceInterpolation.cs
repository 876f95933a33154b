/*
 * Builds triangulated surfaces between geological layers, either from borehole data or from point
 * sets that callers pass in. Loading boreholes, through the first constructor or setBoreholes,
 * merges and prunes their layers and groups each layer's start and end points across boreholes.
 * For each enabled layer boundary it then builds a surface, usually by filling a grid over the
 * data extent with interpolated heights, triangulating it with UtilityEx.Triangulate and
 * converting the mesh to a Solid. The public MainInterpolation_ overloads,
 * MainInterpolation_BoreholeWater and build_grid_points run the same grid and triangulation steps
 * on the points they are given. All of these share instance state: GlobalDataSet holds the points
 * being interpolated, GlobalMeanDistance and GlobalTINSetup are derived from it, and
 * GlobalCielings carries the last surface's heights into the next one, so the data set and, in TIN
 * mode, the TIN setup must be in place before grid interpolation starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;

namespace LORRAVIA
{
/// <summary>
/// Each instance keeps one interpolation method and one grid resolution, both read from the
/// container's BoreholeSettings at construction. Every public entry point reads and overwrites the
/// same Global fields, so calls on one instance must not overlap and each call sees what the
/// previous one left behind.
/// </summary>
public class SurfaceInterpolation
    {
        /// <summary>
        /// Each MIN/MAX pair clamps the number of grid intervals per axis in
        /// makeSurfaceExtrapolated, AddCornerPointsForTin and build_grid_points. The constructors
        /// pick one pair from SurfaceResolution.
        /// </summary>
        public const int RESOLUTION_COARSE_MIN = 5;
        public const int RESOLUTION_COARSE_MAX = 10;

        public const int RESOLUTION_STANDARD_MIN = 15;
        public const int RESOLUTION_STANDARD_MAX = 20;

        public const int RESOLUTION_FINE_MIN = 25;
        public const int RESOLUTION_FINE_MAX = 30;

        /// <summary>
        /// Half-size of the flat single-point surface whenever a bounding volume exists. Also the
        /// height of the second box and the top of the Z range used in the parameterless
        /// MainInterpolation_ overload.
        /// </summary>
        public const double DEFAULT_EXTEND = 100.0;
        /// <summary>
        /// Replaces a zero half-size in MainInterpolation_BoreholeWater, for example when every Z
        /// bound is 0, so the flat surface still has an area.
        /// </summary>
        public const double DEFAULT_SMALL_EXTEND = 5.0;

        /// <summary>
        /// Converted copies of the loaded boreholes. makeLayers reads layer i of every entry for i
        /// up to the first entry's numLayers, so every entry needs at least that many layers.
        /// </summary>
        List<ConvertedBorehole> boreholes;
        /// <summary>
        /// One entry per layer index. Item1 holds that layer's start points across boreholes, Item2
        /// its end points, and Item3 the material taken from the first borehole. MainInterpolation
        /// builds the top surface from entry 0's Item1 and one lower surface from each entry's
        /// Item2.
        /// </summary>
        List<Tuple<List<Point3D>, List<Point3D>, PropertyData>> objectLayers;
        /// <summary>
        /// Supplies the settings, the borehole nodes and the optional BoundingVolume, whose BoxMin
        /// and BoxMax widen the grid bounds wherever they are read.
        /// </summary>
        BoreholeContainer container;


        /// <summary>
        /// Points the current surface is built from. It is assigned the caller's list, not a copy,
        /// so AddCornerPointsForTin and the single-point builders append to that list.
        /// interpolatePoint later replaces it with a new list holding the same points, sorted by
        /// distance to the current grid node.
        /// </summary>
        private List<Point3D> GlobalDataSet;
        /// <summary>
        /// Hull polygon and triangles from TINTriangulationSetup. TIN-mode grid interpolation reads
        /// it for every node, so it must be rebuilt whenever GlobalDataSet changes and before
        /// makeSurfaceExtrapolated runs.
        /// </summary>
        private Tuple<List<Point2D>, List<List<Point3D>>> GlobalTINSetup = null;
        /// <summary>
        /// Maps each XY of the last built surface's nodes to that node. It persists between
        /// surfaces, so in makeSurfaceExtrapolated a new grid node at the same XY gets a Z no
        /// higher than the earlier surface. With layers built top to bottom over identical bounds,
        /// this keeps each lower boundary from rising above the one before it at grid nodes.
        /// </summary>
        private Dictionary<Point2D, Point3D> GlobalCielings = null;
        /// <summary>
        /// Mean pairwise XY distance of GlobalDataSet, recomputed by makeSurface,
        /// AddCornerPointsForTin and makeSurfaceExtrapolated. It keeps its previous value when the
        /// set has fewer than two points. interpolatePoint uses it as the starting search radius.
        /// </summary>
        private double GlobalMeanDistance;
        /// <summary>
        /// Selects the per-node algorithm in interpolatePoint and the kernel in rbfFunction.
        /// </summary>
        private SurfaceInterpolationMethod interpolationMethod;
        /// <summary>
        /// Starts at the Standard range, which stays in effect if SurfaceResolution matches none of
        /// the three cases in the constructors.
        /// </summary>
        private int minInterval = RESOLUTION_STANDARD_MIN;
        private int maxInterval = RESOLUTION_STANDARD_MAX;

        /// <summary>
        /// Labeled results of interpolate as entity, label, material below and material above. It
        /// stays null when no borehole has been loaded, including after the constructor that takes
        /// force_ when setBoreholes is never called.
        /// </summary>
        IList<Tuple<Entity, string, PropertyData, PropertyData>> _surfaces;
        public IList<Tuple<Entity, string, PropertyData, PropertyData>> Surfaces { get { return _surfaces; } }


        /// <summary>
        /// Reads the method and resolution from the container's settings, then loads the
        /// container's boreholes. That load runs the whole layer interpolation, so Surfaces is
        /// filled before the constructor returns.
        /// </summary>
        public SurfaceInterpolation(BoreholeContainer container)
        {
            boreholes = new List<ConvertedBorehole>();
            objectLayers = new List<Tuple<List<Point3D>, List<Point3D>, PropertyData>>();
            this.container = container;
            interpolationMethod = container.BoreholeSettings.InterpolationMode;
            if (container.BoreholeSettings.SurfaceResolution == SurfaceResolutionType.Coarse)
            {
                minInterval = RESOLUTION_COARSE_MIN;
                maxInterval = RESOLUTION_COARSE_MAX;
            }
            else if (container.BoreholeSettings.SurfaceResolution == SurfaceResolutionType.Standard)
            {
                minInterval = RESOLUTION_STANDARD_MIN;
                maxInterval = RESOLUTION_STANDARD_MAX;
            }
            else if (container.BoreholeSettings.SurfaceResolution == SurfaceResolutionType.Fine)
            {
                minInterval = RESOLUTION_FINE_MIN;
                maxInterval = RESOLUTION_FINE_MAX;
            }

            setBoreholes(container.getBoreholeNodes());
        }
        /// <summary>
        /// Same settings as the other constructor, but it loads no boreholes, so Surfaces stays
        /// null. It suits callers of the MainInterpolation_ overloads,
        /// MainInterpolation_BoreholeWater or build_grid_points, which take their points as
        /// arguments, or callers that invoke setBoreholes later.
        /// </summary>
        public SurfaceInterpolation(BoreholeContainer container, Boolean force_)
        {
            boreholes = new List<ConvertedBorehole>();
            objectLayers = new List<Tuple<List<Point3D>, List<Point3D>, PropertyData>>();
            this.container = container;
            interpolationMethod = container.BoreholeSettings.InterpolationMode;
            if (container.BoreholeSettings.SurfaceResolution == SurfaceResolutionType.Coarse)
            {
                minInterval = RESOLUTION_COARSE_MIN;
                maxInterval = RESOLUTION_COARSE_MAX;
            }
            else if (container.BoreholeSettings.SurfaceResolution == SurfaceResolutionType.Standard)
            {
                minInterval = RESOLUTION_STANDARD_MIN;
                maxInterval = RESOLUTION_STANDARD_MAX;
            }
            else if (container.BoreholeSettings.SurfaceResolution == SurfaceResolutionType.Fine)
            {
                minInterval = RESOLUTION_FINE_MIN;
                maxInterval = RESOLUTION_FINE_MAX;
            }

            
        }


        /// <summary>
        /// Merging must run before pruning. combineLayers zeroes the thickness of layers absorbed
        /// into a neighbour, and cleanupLayers then drops every layer index that is zero in all
        /// boreholes, whether it was merged away or was empty from the start.
        /// </summary>
        private void optimizeBoreholes(System.Collections.ObjectModel.ObservableCollection<BoreholeData> boreholesList)
        {
            combineLayers(boreholesList);
            cleanupLayers(boreholesList);
        }
        /// <summary>
        /// Removes each layer index whose thickness is zero in every borehole, at the same index in
        /// all of them, so layer positions keep lining up across boreholes. A layer that is zero in
        /// only some boreholes stays, as a pinched-out layer. Every borehole is expected to have at
        /// least as many layers as the first.
        /// </summary>
        private void cleanupLayers(System.Collections.ObjectModel.ObservableCollection<BoreholeData> boreholesList)
        {
            int k;
            int removedlayer = 0;
            bool is_zero;
            int numLayers = boreholesList[0].BoreholeLayers.Count;
            List<Boolean> is_zero_layer = new List<bool>();
            for (k = 0; k < numLayers; k++)
            {
                is_zero_layer.Add(true);
            }

            // is_zero_layer[k] ends true only if layer k is zero in every borehole. A single
            // nonzero thickness anywhere keeps the layer.
            foreach (BoreholeData borehole in boreholesList)
            {
                for (k = 0; k < numLayers; k++)
                {
                    // Exact comparison: only a thickness of exactly 0, such as the value
                    // combineLayers writes, counts as empty.
                    is_zero = (borehole.BoreholeLayers[k].Thickness == 0);
                    is_zero_layer[k] &= is_zero;
                }
            }
            for (k = 0; k < numLayers; k++)
            {
                if (is_zero_layer[k])
                {
                    foreach (BoreholeData borehole in boreholesList)
                    {
                        // removedlayer drops by one per earlier removal, which maps the original
                        // index to its current position. Example: with zero layers at 1 and 3 out
                        // of 5, index 1 is removed first, and original index 3 is then removed at
                        // position 2.
                        borehole.BoreholeLayers.RemoveAt(k + removedlayer);
                    }
                    removedlayer -= 1;
                }
            }

            return;
        }
        /// <summary>
        /// For each borehole, folds each run of consecutive layers with equal Material into the
        /// run's first layer by adding up their thickness. The absorbed layers are set to zero
        /// rather than deleted, so every borehole keeps the same layer count. Example: Sand 2, Sand
        /// 3, Clay 4 becomes Sand 5, Sand 0, Clay 4. The first borehole's layer count is used for
        /// all boreholes.
        /// </summary>
        private void combineLayers(System.Collections.ObjectModel.ObservableCollection<BoreholeData> boreholesList)
        {
            int myIndex;
            int triggerIndex;
            List<double> tempThickness = new List<double>();
            int numLayers = boreholesList[0].BoreholeLayers.Count;
            foreach (BoreholeData borehole in boreholesList)
            {
                tempThickness.Clear();
                for (int k = 0; k < borehole.BoreholeLayers.Count; k++)
                {
                    tempThickness.Add(0);
                }
                myIndex = 0;
                triggerIndex = 0;
                // The outer loop advances only by assignment. triggerIndex stops at the first
                // layer with a different material, or at numLayers, and the next run starts there,
                // so each layer is visited once.
                for (myIndex = 0; myIndex < numLayers;)
                {
                    ObservableIndexedBoreholeLayer boreholeLayer = borehole.BoreholeLayers[myIndex];
                    for (triggerIndex = myIndex + 1; triggerIndex < numLayers; triggerIndex++)
                    {
                        ObservableIndexedBoreholeLayer observableIndexedBoreholeLayer = borehole.BoreholeLayers[triggerIndex];
                        // Material equality decides merging, and a run ends at the first differing
                        // layer, so equal materials separated by another material stay apart.
                        if (!observableIndexedBoreholeLayer.Material.Equals(boreholeLayer.Material))
                        {
                            break;
                        }
                        // Thickness moves into the run's first layer before the source is zeroed,
                        // so the total thickness of each borehole is unchanged.
                        boreholeLayer.Thickness += observableIndexedBoreholeLayer.Thickness;
                        observableIndexedBoreholeLayer.Thickness = 0;
                    }
                    myIndex = triggerIndex;
                }
            }
            
        }

        /// <summary>
        /// Replaces the loaded boreholes. It wraps each node's BoreholeData in a new BoreholeData,
        /// merges and prunes the layers of those objects, converts them to ConvertedBorehole and,
        /// when at least one exists, rebuilds Surfaces. With an empty list, boreholes ends empty
        /// and Surfaces keeps its previous value.
        /// </summary>
        public void setBoreholes(IList<BoreholeNode> boreholeNodes)
        {
            boreholes.Clear();
            System.Collections.ObjectModel.ObservableCollection<BoreholeData> boreholesList = new System.Collections.ObjectModel.ObservableCollection<BoreholeData>();

            foreach (BoreholeNode node in boreholeNodes)
            {
                BoreholeData temp = new BoreholeData(node.BoreholeData);
                boreholesList.Add(temp);
            }

            // The guard is needed because both layer passes index boreholesList[0].
            if (boreholesList.Count > 0)
            {
                optimizeBoreholes(boreholesList);
            }
            for (int i = 0; i < boreholesList.Count; i++)
            {
                ConvertedBorehole conv = new ConvertedBorehole(boreholesList[i]);
                boreholes.Add(conv);
            }

            if(boreholes.Count >= 1)
                interpolate();
        }
        /// <summary>
        /// Triangulates GlobalDataSet as given, with no grid and no extrapolation. Duplicates are
        /// dropped, points are ordered by X then Y, and the ceiling map is rebuilt from them.
        /// Returns null when triangulation yields no mesh. It also refreshes GlobalMeanDistance for
        /// later interpolatePoint calls.
        /// </summary>
        Mesh makeSurface()
        {
            int len = 0; double sum_ = 0;
            Point2D d1 = new Point2D();
            Point2D d2 = new Point2D();
            for (int i = 0; i < GlobalDataSet.Count - 1; i++)
            {
                d1.X = GlobalDataSet[i].X;
                d1.Y = GlobalDataSet[i].Y;
                for (int j = i + 1; j < GlobalDataSet.Count; j++)
                {
                    d2.X = GlobalDataSet[j].X;
                    d2.Y = GlobalDataSet[j].Y;
                    sum_ += Math.Abs(Point2D.Distance(d1, d2));
                    len++;
                }
            }
            if (len > 0)
                GlobalMeanDistance = sum_ / len;
            double epsilon = Math.Pow(10, -9);

            List<Point3D> li = new List<Point3D>();
            li.Capacity = GlobalDataSet.Count;

            foreach(var e in GlobalDataSet)
            {
                // Only the first of several equal points is kept.
                if (!li.Contains(e))
                {
                    li.Add(e);
                }
            }
            li = li.OrderBy(o => o.X).ThenBy(o=>o.Y).ToList();

            GlobalCielings = new Dictionary<Point2D, Point3D>();
            foreach (Point3D point in li)
            {
                Point2D pt2d = new Point2D(point.X, point.Y);
                // When points share an XY but differ in Z, the first one in sorted order becomes
                // the ceiling. OrderBy is stable, so that is the earliest such point in
                // GlobalDataSet.
                if (!GlobalCielings.ContainsKey(pt2d))
                {
                    GlobalCielings.Add(pt2d, point);
                }

            }

            var data = makeDelaunaySurface(li);
            if (data != null)
            {
                return data.Item1;
            }
            return null;
        }


        /// <summary>
        /// Makes a prism by placing the polygon points at height depth[0] and sweeping them along a
        /// vertical line to depth[1]. Example: depth {-100, 100} gives a solid 200 units tall over
        /// the polygon. Any exception from building the region or from the sweep yields null.
        /// </summary>
        public Solid CreateVolume(double[] depth, Point2D[] points)
        {
            LinearPath upper_ = new LinearPath(new Point3D[]{ new Point3D(0, 0,depth[0] ), 
                                                                new Point3D(0, 0, depth[1]) });
            int size = points.Length;
            Point3D[] point3s = new Point3D[size];
            for (int i = 0; i < size; i++)
            {
                point3s[i] = new Point3D(points[i].X, points[i].Y, depth[0]);
            }
            LinearPath profile_ = new LinearPath(point3s);
            Solid ret_  = new Solid();
            try
            {
                Region r = new Region(profile_);
                ret_ = Solid.Sweep(upper_, r, 0.001);
            }
            catch
            {
                return null;
            }

            return ret_;
        }
        /// <summary>
        /// Builds one surface Solid from the given points. When a bounding volume exists, its
        /// corners replace box_min and box_max and widen the XY extent used for the grid; doit adds
        /// the passed corners as well. The surface is either a flat single-point surface, a TIN (a
        /// line-based grid when the points are collinear in XY) or the general extrapolated grid.
        /// li becomes GlobalDataSet directly, so any points appended land in the caller's list.
        /// </summary>
        public Entity MainInterpolation_BoreholeWater(List<Point3D> li, 
                bool is_extrapolate, Point3D box_min = null, Point3D box_max = null, bool doit = false)
        {
            List<Tuple<Entity, PropertyData, PropertyData>> surfaces = new List<Tuple<Entity, PropertyData, PropertyData>>();
            double minX, maxX, minY, maxY;
           
            List<Point3D> li_bnd_box = new List<Point3D>(li);

            if (container.BoundingVolume != null)
            { 
                box_min = container.BoundingVolume.BoxMin;
                box_max = container.BoundingVolume.BoxMax;
                li_bnd_box.Add((Point3D)box_min);
                li_bnd_box.Add((Point3D)box_max);
            }

            if (doit)
            {
                li_bnd_box.Add((Point3D)box_min);
                li_bnd_box.Add((Point3D)box_max);
            }
            var limits = getBoundaries(li, Boundary.Box);
            // The grid extent comes from the points plus any box corners. Item2 to Item5 are minX,
            // maxX, minY and maxY, and Item6 and Item7 are minZ and maxZ.
            var maxmin = getBoundaries(li_bnd_box, Boundary.Box);
            minX = maxmin.Item2; maxX = maxmin.Item3; 
            minY = maxmin.Item4; maxY = maxmin.Item5;

            //Check for single point and grid dimensions
            bool is_single_point = false;
            
            // One point, or an XY extent under one unit on both axes, is treated as a single
            // location, and a flat surface is built around the first point instead of an
            // interpolated one.
            if ((li.Count <= 1) || ((Math.Abs(minX - maxX) < 1) && (Math.Abs(minY - maxY) < 1)))
            {
                is_single_point = true;
            }
            bool is_single_point_with_external_volume = false;

            if (container.BoundingVolume != null)
            {
                is_single_point_with_external_volume = true;
            }

            // The flat surface's half-size is the mean of the absolute Z bounds. Example: Z from
            // -3 to 5 gives 4. A bounding volume forces DEFAULT_EXTEND, and a result of 0 falls
            // back to DEFAULT_SMALL_EXTEND.
            double single_point_extend = (Math.Abs(maxmin.Item6) + Math.Abs(maxmin.Item7))/2;

            if (container.BoundingVolume != null)
            {
                single_point_extend = DEFAULT_EXTEND;
            }

            if (single_point_extend == 0)
            {
                // if single point and no water or bedrock
                single_point_extend = DEFAULT_SMALL_EXTEND;
            }

            Mesh temp;

            // When only one axis is under one unit wide, it is widened on both sides by half the
            // other axis, so the grid is not a sliver. Example: X 10 to 10.5 with Y 0 to 40
            // becomes X -10 to 30.5.
            if (!is_single_point)
            {
                double increment = 0;
                if (Math.Abs(maxX - minX) < 1)
                {
                    increment = Math.Abs(maxY - minY) / 2;
                    minX -= increment;
                    maxX += increment;
                }
                if (Math.Abs(minY - maxY) < 1)
                {
                    increment = Math.Abs(maxX - minX) / 2;
                    minY -= increment;
                    maxY += increment;
                }
            }

            GlobalDataSet = li;

            temp = null;
            if (is_single_point)
            {
                
                if (is_single_point_with_external_volume)
                {
                    temp = makeSurfaceExtrapolatedForSinglePointWithExternal(minX, maxX, minY, maxY);
                }
                else
                {
                    temp = makeSurfaceExtrapolatedForSinglePoint(single_point_extend);
                }
                
            }
            else if (interpolationMethod == SurfaceInterpolationMethod.TINTriangulation)
            {

                bool is_linear;
                // Triangulation needs points that are not all on one line, so path_to_surface
                // tests for collinearity first. If the points are collinear it returns a grid
                // surface interpolated along the line. Otherwise it returns null and the TIN route
                // runs: corner points are appended, the TIN is set up from the enlarged set, and
                // the grid is filled from it.
                temp = path_to_surface(li, out is_linear);
                if (!is_linear)
                {
                    AddCornerPointsForTin(minX, maxX, minY, maxY);
                    GlobalTINSetup = TINTriangulationSetup(GlobalDataSet);
                    temp = makeSurfaceExtrapolated(minX, maxX, minY, maxY);
                }
            }
            else
            {
                temp = makeSurfaceExtrapolated(minX, maxX, minY, maxY);
            }

            // Normals are made consistent before the mesh is converted to a Solid.
            Geometer.orientNormalsConsistently(temp, false);
            Solid bedrock = new Solid();
                bedrock = MeshUtility.ConvertFromMesh(temp);
            
            return bedrock;
        }

        /// <summary>
        /// Builds a surface Mesh from li, with optional progress reports and cancellation through
        /// bw. With is_extrapolate, the grid spans the bounds of li plus box_min and box_max, which
        /// are used only when both are given. Otherwise li is triangulated as it is. Cancellation
        /// ends makeSurfaceExtrapolated early with null.
        /// </summary>
        public Mesh MainInterpolation_(List<Point3D> li, bool is_extrapolate, Point3D box_min = null, Point3D box_max = null,
            BackgroundWorker bw = null)
        {
            List<Tuple<Entity, PropertyData, PropertyData>> surfaces = new List<Tuple<Entity, PropertyData, PropertyData>>();
            double minX, maxX, minY, maxY;
            List<List<List<Point3D>>> layersTriangles = new List<List<List<Point3D>>>();
            List<List<List<Point3D>>> layersTrianglesBoundaries = new List<List<List<Point3D>>>();
            List<List<List<Point3D>>> layersTrianglesBottom = new List<List<List<Point3D>>>();
            List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>> layersRegionsTop =
                new List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>>();
            List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>> layersRegionsBoundary =
                new List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>>();
            List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>> layersRegionsBottom =
                new List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>>();
                

            // actualDataSet only supplies the bounds. Interpolation runs on li itself.
            List<Point3D> actualDataSet = new List<Point3D>(li);

            if (box_min != null && box_max != null)
            {
                actualDataSet.Add(box_min);
                actualDataSet.Add(box_max);
            }

            var limits = getBoundaries(actualDataSet, Boundary.Box);
            minX = limits.Item2; maxX = limits.Item3; minY = limits.Item4; maxY = limits.Item5;


            GlobalDataSet = li;

            // The TIN setup here is built from li before AddCornerPointsForTin appends its
            // corners. TIN lookups therefore cover only the hull of li, and grid nodes outside
            // that hull get no value and are skipped.
            if (interpolationMethod == SurfaceInterpolationMethod.TINTriangulation)
            {
                GlobalTINSetup = TINTriangulationSetup(GlobalDataSet);
            }
            Mesh ret = null;

            if (is_extrapolate)
            {
                AddCornerPointsForTin(minX, maxX, minY, maxY);
                ret = makeSurfaceExtrapolated(minX, maxX, minY, maxY, bw);
            }
            else
            {

                ret = makeSurface();
            }

            Geometer.orientNormalsConsistently(ret, false);

            return ret;
        }

        /// <summary>
        /// Builds two surfaces from a fixed solid instead of from boreholes. A sphere with two
        /// boxes subtracted is meshed, and its vertices become the data set. It returns the
        /// extrapolated grid surface, spanning the vertices' XY bounds widened to the bounding
        /// volume when one exists, followed by the plain triangulation of those vertices.
        /// </summary>
        public Entity[] MainInterpolation_()
        {
            List<Tuple<Entity, PropertyData, PropertyData>> surfaces = new List<Tuple<Entity, PropertyData, PropertyData>>();
            List<Point3D> actualDataSet = new List<Point3D>();

            foreach (ConvertedBorehole borehole in boreholes)
            {
                foreach (ConvertedBoreholeLayerData layer in borehole.layers)
                {
                    actualDataSet.Add(layer.start);
                    actualDataSet.Add(layer.end);
                }
            }

            Solid s = Solid.CreateSphere(10, 5, 5);
            Solid bounding_box = Solid.CreateBox(20, 20, 20);
            bounding_box.Translate(-10, -10, -15);

            Solid bounding_box2 = Solid.CreateBox(20, 20, DEFAULT_EXTEND);
            bounding_box2.Translate(-20, -20, -50);

            // Each Difference call returns an array, and only its first solid is kept.
            Mesh merge1 = Solid.Difference(Solid.Difference(s, bounding_box, 0)[0], bounding_box2, 0)[0].ConvertToMesh();
            List<Point3D> magneticSurfaceData = new List<Point3D>();

            foreach (Point3D p in merge1.Vertices)
            {
                magneticSurfaceData.Add(p);
            }

            var limits = getBoundaries(magneticSurfaceData, Boundary.Box);

            double minX, maxX, minY, maxY;
            minX = limits.Item2; maxX = limits.Item3; minY = limits.Item4; maxY = limits.Item5;
            if (container.BoundingVolume != null)
            {

                // The bounding volume's corners only widen the extrapolated grid. They are not
                // added to the data.
                Point2D min = (Point2D)container.BoundingVolume.BoxMin;
                Point3D max = container.BoundingVolume.BoxMax;
                minX = Math.Min(min.X, minX);
                minY = Math.Min(min.Y, minY);
                maxX = Math.Max(max.X, maxX);
                maxY = Math.Max(max.Y, maxY);
            }

            List<List<List<Point3D>>> layersTriangles = new List<List<List<Point3D>>>();
            List<List<List<Point3D>>> layersTrianglesBoundaries = new List<List<List<Point3D>>>();
            List<List<List<Point3D>>> layersTrianglesBottom = new List<List<List<Point3D>>>();
            List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>> layersRegionsTop =
                new List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>>();
            List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>> layersRegionsBoundary =
                new List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>>();
            List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>> layersRegionsBottom =
                new List<Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>>();

            GlobalDataSet = magneticSurfaceData;

            if (interpolationMethod == SurfaceInterpolationMethod.TINTriangulation)
            {
                GlobalTINSetup = TINTriangulationSetup(GlobalDataSet);
            }

            // Extrapolation runs before makeSurface. Both read GlobalDataSet, which
            // interpolatePoint has by then replaced with a reordered list of the same points.
            Solid surface1 = MeshUtility.ConvertFromMesh(makeSurfaceExtrapolated(minX, maxX, minY, maxY));
            Solid surface2 = MeshUtility.ConvertFromMesh(makeSurface());
            Point3D min1 = surface1.BoxMin;

            Point3D max1 = surface1.BoxMax;

            List<Point2D> combSurfaceData = new List<Point2D>();
            foreach (Point3D pv in magneticSurfaceData)
            {
                combSurfaceData.Add(new Point2D(pv.X, pv.Y));
            }
            // The XY convex hull of the vertices is extruded from Z -100 to DEFAULT_EXTEND by
            // CreateVolume and passed to CustomIntersection.Intersection together with surface1.
            Point2D[] convexHull = UtilityEx.ConvexHull2D(combSurfaceData, true);

            double[] domainZ = new double[] { -100, DEFAULT_EXTEND };
            Solid AABB2Lower = CreateVolume(domainZ, convexHull);
            CustomIntersection.Intersection(surface1, AABB2Lower);
            // The Solid values are returned through the Entity[] return type.
            return new Solid[] { surface1, surface2 };
        }

        #region Surface expansion methods

        /// <summary>
        /// In TIN mode only, appends four corner points outside the XY bounds to GlobalDataSet.
        /// Each corner takes the Z of the data point nearest to it in XY. Spacing follows
        /// makeSurfaceExtrapolated: with width 100, height 50 and Standard resolution, incX is 5
        /// and incY is 3.125, so the corners sit at minX-10 or maxX+5 and at minY-6.25 or
        /// maxY+3.125.
        /// </summary>
        void AddCornerPointsForTin(double minX, double maxX, double minY, double maxY)
        {
            if (interpolationMethod != SurfaceInterpolationMethod.TINTriangulation)
                return;

            int len = 0; double sum = 0;
            for (int i = 0; i < GlobalDataSet.Count - 1; i++)
            {
                for (int j = i + 1; j < GlobalDataSet.Count; j++)
                {
                    Point2D point_1 = new Point2D(GlobalDataSet[i].X, GlobalDataSet[i].Y);
                    Point2D point_2 = new Point2D(GlobalDataSet[j].X, GlobalDataSet[j].Y);
                    sum += Math.Abs(Point2D.Distance(point_1, point_2));
                    len++;
                }
            }
            if (len > 0)
                GlobalMeanDistance = sum / len;

            List<Point3D> newdataset = new List<Point3D>();
            double epsilon = Math.Pow(10, -9);
            double width = Math.Abs(maxX - minX);
            double height = Math.Abs(maxY - minY);
            // Intervals are shared out by aspect ratio. ratioX is the width's share of width plus
            // height, and each axis count is clamped to the range minInterval to maxInterval, then
            // truncated. Example with width 100, height 50 and Standard resolution: 100 times 2/3
            // is 66.7, giving 20, and 50 times 1/3 is 16.7, giving 16.
            double ratioX = width / (width + height);
            double ratioY = 1 - ratioX;
            int intX = (int)(Math.Min(Math.Max(width * ratioX, minInterval), maxInterval));
            int intY = (int)(Math.Min(Math.Max(height * ratioY, minInterval), maxInterval));
            // When every point sits on one XY spot, the mean distance is zero. A grid step then
            // stands in, so interpolatePoint's search radius can still grow.
            if (GlobalMeanDistance == 0)
            {
                GlobalMeanDistance = Math.Min(width / intX, height / intY);
            }
            double incX = width / intX;
            double incY = height / intY;
            double extMinX = minX - incX * 2;
            double extMinY = minY - incY * 2;

            Point3D newpoint = null;
            List<Point3D> cornerdataset = new List<Point3D>();
            cornerdataset.Add(new Point3D(extMinX, extMinY, 0));
            cornerdataset.Add(new Point3D(maxX + incX, extMinY, 0));
            cornerdataset.Add(new Point3D(extMinX, maxY + incY, 0));
            cornerdataset.Add(new Point3D(maxX + incX, maxY + incY, 0));
            foreach (Point3D currpoint in cornerdataset)
            {
                // minDist starts as a 3D distance, which is never smaller than the 2D one, so the
                // scan still ends on the point nearest in XY. On ties, the earliest point wins.
                Point3D substituted_pt = GlobalDataSet.First();
                double minDist = Point3D.Distance(currpoint, substituted_pt);
                foreach (Point3D point in GlobalDataSet)
                {
                    double tempDist = Point2D.Distance(new Point2D(currpoint.X, currpoint.Y),
                                                        new Point2D(point.X, point.Y));
                    if (tempDist < minDist)
                    {
                        substituted_pt = point;
                        minDist = tempDist;
                    }
                }
                //For TIN triangulation
                newpoint = new Point3D(currpoint.X, currpoint.Y, substituted_pt.Z);
                // Because the corners are appended to GlobalDataSet, they count in every later
                // pair scan, sort and triangulation for this surface.
                GlobalDataSet.Add(newpoint);

            }
        }

        /// <summary>
        /// Builds one Solid per layer boundary: index 0 is the top of the first layer, and index
        /// i+1 is the bottom of layer i. Item2 is the material below the surface and Item3 the
        /// material above, so the top has no upper material and the last bottom has no lower one. A
        /// disabled top or bottom is kept as an all-null entry, so indices stay aligned with
        /// layers. All surfaces share one set of grid bounds, which lets GlobalCielings match nodes
        /// from one surface to the next.
        /// </summary>
        private List<Tuple<Entity, PropertyData, PropertyData>> MainInterpolation()
        {
            List<Tuple<Entity, PropertyData, PropertyData>> surfaces = new List<Tuple<Entity, PropertyData, PropertyData>>();
            List<Point3D> actualDataSet = new List<Point3D>();
            double minX, maxX, minY, maxY;

            foreach (ConvertedBorehole borehole in boreholes)
            {
                foreach (ConvertedBoreholeLayerData layer in borehole.layers)
                {
                    actualDataSet.Add(layer.start);
                    actualDataSet.Add(layer.end);
                }
            }

            List<Point3D> boundedDataSet = new List<Point3D>(actualDataSet);
            Point3D box_min = null;
            Point3D box_max = null;
            if (container.BoundingVolume != null)
            {
                box_min = container.BoundingVolume.BoxMin;
                box_max = container.BoundingVolume.BoxMax;
                boundedDataSet.Add(box_min);
                boundedDataSet.Add(box_max);
            }

            var limits = getBoundaries(actualDataSet, Boundary.Box);
            var maxmin = getBoundaries(boundedDataSet, Boundary.Box);
            minX = maxmin.Item2; maxX = maxmin.Item3;
            minY = maxmin.Item4; maxY = maxmin.Item5;

            //Check for single borehole and grid dimensions
            bool is_single_point = false;
            // Unlike MainInterpolation_BoreholeWater, the single-location test here counts
            // boreholes, not points.
            if ((boreholes.Count == 1) || ((Math.Abs(minX - maxX) < 1) && (Math.Abs(minY - maxY) < 1)))
            {
                is_single_point = true;
            }
            bool is_single_point_with_external_volume = false;
            if (container.BoundingVolume != null)
            {
                is_single_point_with_external_volume = true;
            }

            // No zero fallback is applied here. makeSurfaceExtrapolatedForSinglePoint turns a zero
            // extent into 5 itself.
            double single_point_extend = (Math.Abs(maxmin.Item6) + Math.Abs(maxmin.Item7)) / 2;
            if (container.BoundingVolume != null)
            {
                single_point_extend = DEFAULT_EXTEND;
            }

            // This is the same one-axis widening as in MainInterpolation_BoreholeWater. The bounds
            // are then passed by reference and may be widened again inside makeLayerSurface.
            if (!is_single_point)
            {
                double increment = 0;
                if (Math.Abs(maxX - minX) < 1)
                {
                    increment = Math.Abs(maxY - minY) / 2;
                    minX -= increment;
                    maxX += increment;
                }
                if (Math.Abs(minY - maxY) < 1)
                {
                    increment = Math.Abs(maxX - minX) / 2;
                    minY -= increment;
                    maxY += increment;
                }
            }

            // With no layers there is nothing to build, and interpolate then leaves Surfaces
            // empty.
            if (objectLayers.Count == 0)
                return surfaces;

            var topLayer = objectLayers[0];
            // GlobalDataSet is the layer's own list, so points added while this surface is built
            // stay in objectLayers. Each list is used for only one surface.
            GlobalDataSet = topLayer.Item1;

            if (!container.BoreholeSettings.generate_top)
            {
                // The placeholder keeps index 0 reserved for the top even when no top is
                // generated.
                surfaces.Add(new Tuple<Entity, PropertyData, PropertyData>(null, null, null));
            }
            else
            {
                Mesh top = makeLayerSurface(topLayer.Item1, is_single_point, is_single_point_with_external_volume,
                    single_point_extend, ref minX, ref maxX, ref minY, ref maxY);
                Solid topSolid = MeshUtility.ConvertFromMesh(top);
                surfaces.Add(new Tuple<Entity, PropertyData, PropertyData>(topSolid, topLayer.Item3, null));
            }

            // Layer i's end points give the surface beneath it. Every layer is visited, and only
            // the last one may be replaced by a placeholder.
            for (int i = 0; i < objectLayers.Count; i++)
            {
                if (i == objectLayers.Count - 1 && !container.BoreholeSettings.generate_bottom)
                {
                    surfaces.Add(new Tuple<Entity, PropertyData, PropertyData>(null, null, null));
                    continue;
                }

                var layer = objectLayers[i];
                GlobalDataSet = layer.Item2;
                Mesh bottom = makeLayerSurface(layer.Item2, is_single_point, is_single_point_with_external_volume,
                    single_point_extend, ref minX, ref maxX, ref minY, ref maxY);
                Solid bottomSolid = MeshUtility.ConvertFromMesh(bottom);
                PropertyData below = null;
                // The last layer has nothing beneath it, so its lower material stays null.
                if (i < objectLayers.Count - 1)
                {
                    below = objectLayers[i + 1].Item3;
                }
                surfaces.Add(new Tuple<Entity, PropertyData, PropertyData>(bottomSolid, below, layer.Item3));
            }
            return surfaces;
        }

        /// <summary>
        /// Builds one boundary surface by the same three routes as MainInterpolation_BoreholeWater
        /// and reorients its faces. GlobalDataSet must already refer to layerData, because the
        /// single-point, corner and grid steps read GlobalDataSet, and only path_to_surface reads
        /// the parameter. The bounds arrive by reference, so any widening done here carries over to
        /// later layers.
        /// </summary>
        Mesh makeLayerSurface(List<Point3D> layerData, bool is_single_point, bool is_single_point_with_external_volume,
            double single_point_extend, ref double minX, ref double maxX, ref double minY, ref double maxY)
        {
            Mesh surface = null;
            if (is_single_point)
            {
                if (is_single_point_with_external_volume)
                {
                    surface = makeSurfaceExtrapolatedForSinglePointWithExternal(minX, maxX, minY, maxY);
                }
                else
                {
                    surface = makeSurfaceExtrapolatedForSinglePoint(single_point_extend);
                }
            }
            else if (interpolationMethod == SurfaceInterpolationMethod.TINTriangulation)
            {
                bool is_linear;
                surface = path_to_surface(layerData, out is_linear);
                if (!is_linear)
                {
                    AddCornerPointsForTin(minX, maxX, minY, maxY);
                    GlobalTINSetup = TINTriangulationSetup(GlobalDataSet);
                    surface = makeSurfaceExtrapolated(minX, maxX, minY, maxY);
                }
            }
            else
            {
                // The non-TIN route repeats the one-axis widening. Bounds that already span at
                // least one unit on each axis pass through unchanged.
                double increment = 0;
                if (Math.Abs(maxX - minX) < 1)
                {
                    increment = Math.Abs(maxY - minY) / 2;
                    minX -= increment;
                    maxX += increment;
                }
                if (Math.Abs(minY - maxY) < 1)
                {
                    increment = Math.Abs(maxX - minX) / 2;
                    minY -= increment;
                    maxY += increment;
                }
                surface = makeSurfaceExtrapolated(minX, maxX, minY, maxY);
            }

            Geometer.orientNormalsConsistently(surface, false);
            return surface;
        }


        /// <summary>
        /// Builds a flat square of points at the first point's Z, centered on its XY and reaching
        /// extend on each side with a step of extend/10. Example: extend 5 gives a step of 0.5 from
        /// -5 to +5 around the center, about 21 nodes per axis. The points are appended to
        /// GlobalDataSet, then everything in it is deduplicated, sorted, recorded as ceilings and
        /// triangulated.
        /// </summary>
        Mesh makeSurfaceExtrapolatedForSinglePoint(double extend)
        {
            // A zero extent would make the step zero, and the loops would never advance.
            if (extend == 0)
            {
                extend = 5.0;
            }

            double baseheight = GlobalDataSet[0].Z;
            double increment = extend / 10.0;
            double centerX = ((Point2D)GlobalDataSet[0]).X;
            double centerY = ((Point2D)GlobalDataSet[0]).Y;

            for (double i = centerX - extend; i <= centerX + extend; i += increment)
            {
                for (double j = centerY - extend; j <= centerY + extend; j += increment)
                {
                    GlobalDataSet.Add(new Point3D(i, j, baseheight));
                }
            }

            List<Point3D> resultList = new List<Point3D>();
            foreach (var e in GlobalDataSet)
            {
                if (!resultList.Contains(e))
                {
                    resultList.Add(e);
                }
            }
            resultList = resultList.OrderBy(o => o.X).ThenBy(o => o.Y).ToList();
            GlobalCielings = new Dictionary<Point2D, Point3D>();
            foreach (Point3D point in resultList)
            {
                Point2D pt2d = new Point2D(point.X, point.Y);
                if (!GlobalCielings.ContainsKey(pt2d))
                {
                    GlobalCielings.Add(pt2d, point);
                }
            }
            var data = makeDelaunaySurface(resultList);
            return data.Item1;
        }

        /// <summary>
        /// Builds a flat grid at the first point's Z over the given bounds. The step is a tenth of
        /// each span, and each span is grown by one step per side, giving about 13 nodes per axis.
        /// Example: X 0 to 100 gives a step of 10 and nodes from -10 to 110. Both spans must be
        /// nonzero, or the step is zero and a loop never ends.
        /// </summary>
        Mesh makeSurfaceExtrapolatedForSinglePointWithExternal(double min_x, double max_x, double min_y, double max_y)
        {
            List<Point3D> newdataset = new List<Point3D>();
            double baseheight = GlobalDataSet[0].Z;
            double incX = (max_x - min_x) / 10.0;
            double incY = (max_y - min_y) / 10.0;
            double minX = min_x - incX;
            double minY = min_y - incY;
            double maxX = max_x + incX;
            double maxY = max_y + incY;


            //original box creation  
            //creating bounding box enlarging by 20 percent
            for (double i = minX; i <= maxX; i += incX)
            {
                for (double j = minY; j <= maxY; j += incY)
                {
                    GlobalDataSet.Add(new Point3D(i, j, baseheight));
                }
            }

            List<Point3D> resultList = new List<Point3D>();
            foreach (var e in GlobalDataSet)
            {
                if (!resultList.Contains(e))
                {
                    resultList.Add(e);
                }
            }
            resultList = resultList.OrderBy(o => o.X).ThenBy(o => o.Y).ToList();
            GlobalCielings = new Dictionary<Point2D, Point3D>();
            foreach (Point3D point in resultList)
            {
                Point2D pt2d = new Point2D(point.X, point.Y);
                if (!GlobalCielings.ContainsKey(pt2d))
                {
                    GlobalCielings.Add(pt2d, point);
                }
            }
            var data = makeDelaunaySurface(resultList);
            return data.Item1;
        }


        /// <summary>
        /// Fills a grid over the bounds, extended two steps past each side, with values from
        /// interpolatePoint. Each node is capped by the previous surface's height at the same XY,
        /// the original points are added, and the result is triangulated. bw receives progress 15,
        /// 30, 70 and 80, where the first two values come from resolution constants. Cancellation
        /// returns null at each checkpoint.
        /// </summary>
        Mesh makeSurfaceExtrapolated(double minX, double maxX, double minY, double maxY, BackgroundWorker bw = null)
        {
            int len = 0; double sum = 0;
            bw?.ReportProgress(RESOLUTION_STANDARD_MIN, "interpolating surface");
            // The pair scan grows with the square of the point count. It gives the mean XY spacing
            // used as interpolatePoint's first search radius.
            for (int i = 0; i < GlobalDataSet.Count - 1; i++)
            {
                if (bw != null && bw.CancellationPending)
                {
                    return null;
                }
                for (int j = i + 1; j < GlobalDataSet.Count; j++)
                {

                    Point2D point_1 = new Point2D(GlobalDataSet[i].X, GlobalDataSet[i].Y);
                    Point2D point_2 = new Point2D(GlobalDataSet[j].X, GlobalDataSet[j].Y);
                    sum += Math.Abs(Point2D.Distance(point_1, point_2));
                    len++;
                }
            }
            if (len > 0)
                GlobalMeanDistance = sum / len;

            List<Point3D> newdataset = new List<Point3D>();
            double epsilon = Math.Pow(10, -9);
            double width = Math.Abs(maxX - minX);
            double height = Math.Abs(maxY - minY);
            // Uses the same interval split as AddCornerPointsForTin, so the corner points and the
            // grid share one step size when both are called with the same bounds.
            double ratioX = width / (width + height);
            double ratioY = 1 - ratioX;
            int intX = (int)(Math.Min(Math.Max(width * ratioX, minInterval), maxInterval));
            int intY = (int)(Math.Min(Math.Max(height * ratioY, minInterval), maxInterval));
            if (GlobalMeanDistance == 0)
            {
                GlobalMeanDistance = Math.Min(width / intX, height / intY);
            }
            double incX = width / intX;
            double incY = height / intY;
            double extMinX = minX - incX * 2;
            double extMinY = minY - incY * 2;

            int percentage;
            bw?.ReportProgress(RESOLUTION_FINE_MAX, "interpolating surface");

            // Nodes start two steps below each minimum and continue while they are below two steps
            // past each maximum. With 20 intervals that gives about 24 columns; floating-point
            // accumulation can add or drop the last one.
            for (double i = extMinX; i < maxX + incX * 2; i += incX)
            {
                for (double j = extMinY; j < maxY + incY * 2; j += incY)
                {
                    if (bw != null && bw.CancellationPending)
                    {
                        return null;
                    }
                    Point3D temp = null;
                    temp = interpolatePoint(i, j);
                    // A null value, which TIN returns outside its hull, leaves the node out of the
                    // surface.
                    if (temp == null)
                        continue;
                    if (GlobalCielings != null)
                    {
                        Point2D pt2d = new Point2D(temp.X, temp.Y);
                        Point3D ceiling = null;
                        // GlobalCielings still holds the last surface built on this instance, or
                        // null if none has been built. It is rebuilt from this surface below.
                        if (GlobalCielings.TryGetValue(pt2d, out ceiling))
                        {
                            temp.Z = Math.Min(temp.Z, ceiling.Z);
                        }
                    }
                    newdataset.Add(temp);
                }
            }
            percentage = 70;
            bw?.ReportProgress(percentage, "interpolating surface");
            foreach (var e in GlobalDataSet)
            {
                if (bw != null && bw.CancellationPending)
                {
                    return null;
                }
                // Original data points are kept as nodes too, unless an equal point is already
                // present.
                if (!newdataset.Contains(e))
                {
                    newdataset.Add(e);
                }
            }
            // Ordering by X then Y before the ceiling map means the first node at each XY becomes
            // that XY's ceiling for the next surface.
            newdataset = newdataset.OrderBy(o => o.X).ThenBy(o => o.Y).ToList();
            GlobalCielings = new Dictionary<Point2D, Point3D>();
            foreach (Point3D point in newdataset)
            {
                if (bw != null && bw.CancellationPending)
                {
                    return null;
                }
                Point2D pt2d = new Point2D(point.X, point.Y);
                if (!GlobalCielings.ContainsKey(pt2d))
                {
                    GlobalCielings.Add(pt2d, point);
                }
            }
            percentage = 80;
            bw?.ReportProgress(percentage, "interpolating surface");
            var data = makeDelaunaySurface(newdataset);
            return data.Item1;
        }
        /// <summary>
        /// Returns the height at (x, y) for the configured method, or null if no method yields one.
        /// GlobalDataSet is first sorted nearest-first, and the sorted list replaces it. Every
        /// branch below works on that whole sorted set, narrowed by makeSet to the nearest 4 or
        /// RESOLUTION_COARSE_MAX (10) points where a local method applies.
        /// </summary>
        Point3D interpolatePoint(double x, double y)
        {
            Point3D result = null;
            List<Point3D> optimizedDataSet = null;
            GlobalDataSet = (from o in GlobalDataSet orderby Point2D.DistanceSquared(new Point2D(x,y), new Point2D(o.X,o.Y)) ascending select o).ToList();
            List<Point3D> localList = new List<Point3D>();
            double currentDistSq = 0;
            // The search radius starts at GlobalMeanDistance and grows by a quarter of it per pass
            // until at least two points lie within it, so GlobalDataSet needs two or more points.
            while (localList.Count < 2)
            {
                localList.Clear();
                foreach (var point in GlobalDataSet)
                {
                    double diff = Math.Abs(Point2D.Distance(new Point2D(x, y), new Point2D(point.X, point.Y)));
                    if (diff <= GlobalMeanDistance + currentDistSq)
                    {
                        localList.Add(point);
                    }
                }
                currentDistSq += GlobalMeanDistance / 4;
            }

            localList = GlobalDataSet;
            (from o in localList orderby Point2D.DistanceSquared(new Point2D(x, y), new Point2D(o.X, o.Y)) ascending select o).ToList();
            // Fallbacks by method: ThinPlateSpline retries on the nearest 10 points, Chugh falls
            // back to a spline on the nearest 10, and any remaining non-TIN null ends in inverse
            // distance on the nearest 4. Methods without a case, including the other kernels in
            // rbfFunction, use a spline over the whole set. TIN has no fallback, so its null is
            // returned.
            switch (interpolationMethod)
            {
                case SurfaceInterpolationMethod.InverseDistance:
                    optimizedDataSet = makeSet(localList, 4, x, y);
                    result = inverseDistancePointInterpolation(optimizedDataSet, x, y);
                    break;
                case SurfaceInterpolationMethod.LocalThinPlateSpline:
                    optimizedDataSet = makeSet(localList, RESOLUTION_COARSE_MAX, x, y);
                    result = RBFPointInterpolation(optimizedDataSet, x, y);
                    break;
                case SurfaceInterpolationMethod.ThinPlateSpline:
                    result = RBFPointInterpolation(localList, x, y);
                    if (result == null)
                    {
                        optimizedDataSet = makeSet(localList, RESOLUTION_COARSE_MAX, x, y);
                        result = RBFPointInterpolation(optimizedDataSet, x, y);
                    }
                    break;
                case SurfaceInterpolationMethod.Chugh:
                    result = chughPointInterpolation(localList, x, y);
                    if (result == null)
                    {
                        optimizedDataSet = makeSet(localList, RESOLUTION_COARSE_MAX, x, y);
                        result = RBFPointInterpolation(optimizedDataSet, x, y);
                    }
                    break;
                case SurfaceInterpolationMethod.TINTriangulation:
                    result = TINTriangulationPointInterpolation(localList, x, y, GlobalTINSetup);
                    break;
                default:
                    result = RBFPointInterpolation(localList, x, y);
                    break;
            }
            if (result == null && interpolationMethod != SurfaceInterpolationMethod.TINTriangulation)
            {
                optimizedDataSet = makeSet(localList, 4, x, y);
                result = inverseDistancePointInterpolation(optimizedDataSet, x, y);
            }
            return result;
        }

        /// <summary>
        /// Runs the layer pipeline and labels the results by position: the first is Top Surface,
        /// the last is Bottom Surface, and the others are Intermediate Layer #i, with i their index
        /// in the full list. Placeholders for a disabled top or bottom are skipped, so the labels
        /// keep the full list's numbering even when Surfaces is shorter. Example: three layers give
        /// four surfaces, labeled Top Surface, Intermediate Layer #1, Intermediate Layer #2 and
        /// Bottom Surface.
        /// </summary>
        void interpolate()
        {
            makeLayers();
            List<Tuple<Entity, PropertyData, PropertyData>> unlabeledSurfaces = MainInterpolation();
            _surfaces = new List<Tuple<Entity, string, PropertyData, PropertyData>>(unlabeledSurfaces.Count);
            for (int i = 0; i < unlabeledSurfaces.Count; i++)
            {
                string label = "";
                if (i == 0)
                {
                    label = "Top Surface";
                }
                else if (i == unlabeledSurfaces.Count - 1)
                {
                    label = "Bottom Surface";
                }
                else
                {
                    label = "Intermediate Layer #" + i;
                }

                if (i == 0 && !container.BoreholeSettings.generate_top)
                    continue;
                if (i == unlabeledSurfaces.Count - 1 && !container.BoreholeSettings.generate_bottom)
                    continue;

                _surfaces.Add(Tuple.Create<Entity, string, PropertyData, PropertyData>(unlabeledSurfaces[i].Item1, label,
                    unlabeledSurfaces[i].Item2, unlabeledSurfaces[i].Item3));
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Builds planar strip regions along the boundary of mesh m. Each boundary edge is matched
        /// to the first triangle that has both of its end points as vertices, and it gets a region
        /// from the edge and perpendicular offsets of its ends. A second region joins each matched
        /// edge to the next one, wrapping from the last to the first, at the current edge's end
        /// vertex. Returns null when m has no boundary vertices; otherwise the pair holds the
        /// regions and the matched edges with their triangles.
        /// </summary>
        Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>
            MakeLinearRegions2D(List<List<Point3D>> triangles, Mesh m)
        {
            List<ICurve> boundsCurves = Geometer.getBoundingCurves(m);
            List<Point3D> boundsLength = new List<Point3D>();
            foreach (ICurve curve in boundsCurves)
            {
                // Vertices from every boundary curve are concatenated, so the pair formed across
                // the end of one curve and the start of the next is also tested as an edge.
                boundsLength.AddRange((curve as LinearPath).Vertices);
            }
            if (boundsLength.Count == 0)
                return null;
            List<Tuple<Point2D, Point2D, List<Point3D>>> boundTriangles = new List<Tuple<Point2D, Point2D, List<Point3D>>>();
            for (int i = 0; i < boundsLength.Count - 1; i++)
            {
                foreach (List<Point3D> triangle in triangles)
                {
                    // Matching uses List.Contains, so a boundary vertex must equal a triangle
                    // vertex exactly.
                    if (triangle.Contains(boundsLength[i]) && triangle.Contains(boundsLength[i + 1]))
                    {
                        boundTriangles.Add(new Tuple<Point2D, Point2D, List<Point3D>>(
                            boundsLength[i], boundsLength[i + 1], triangle));
                        break;
                    }
                }
            }
            List<LinearRegion2D> regions = new List<LinearRegion2D>();
            for (int i = 0; i < boundTriangles.Count; i++)
            {
                var currTriangle = boundTriangles[i];
                var start = currTriangle.Item1;
                var end = currTriangle.Item2;
                // Each offset point lies one edge length from its end of the edge, perpendicular
                // to the edge.
                Point2D upperStart = new Point2D(start.X - (end.Y - start.Y), start.Y + (end.X - start.X));
                Point2D upperEnd = new Point2D(end.X - (start.Y - end.Y), end.Y + (start.X - end.X));
                regions.Add(new LinearRegion2D(
                    new Tuple<Point2D, Point2D>(start, upperStart),
                    new Tuple<Point2D, Point2D>(upperEnd, end),
                    new List<List<Point3D>>() { currTriangle.Item3 },
                    new List<Tuple<Point2D, Point2D>>() { new Tuple<Point2D, Point2D>(start, end) }));
            }
            for (int i = 0; i < boundTriangles.Count; i++)
            {
                var curr = boundTriangles[i];
                Tuple<Point2D, Point2D, List<Point3D>> next;
                if (i + 1 == boundTriangles.Count)
                    next = boundTriangles[0];
                else
                    next = boundTriangles[i + 1];
                List<Tuple<Point2D, Point2D>> bound = new List<Tuple<Point2D, Point2D>>();
                var start = curr.Item1;
                var end = curr.Item2;
                bound.Add(new Tuple<Point2D, Point2D>(start, end));
                Point2D vertex = end;
                Point2D newPoint = new Point2D(end.X - (start.Y - end.Y), end.Y + (start.X - end.X));
                var lower = new Tuple<Point2D, Point2D>(newPoint, end);
                start = next.Item1;
                end = next.Item2;
                bound.Add(new Tuple<Point2D, Point2D>(start, end));
                newPoint = new Point2D(start.X - (end.Y - start.Y), start.Y + (end.X - start.X));
                var upper = new Tuple<Point2D, Point2D>(start, newPoint);
                regions.Add(new LinearRegion2D(lower, upper, vertex, new List<List<Point3D>>() { curr.Item3, next.Item3 }, bound));
            }
            return new Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>>(regions, boundTriangles);
        }
        /// <summary>
        /// Gives a height for (x, y) from the boundary edge nearest in 2D, by placing the point on
        /// the plane through that edge's triangle. Only the matched edges in regions.Item2 are
        /// consulted.
        /// </summary>
        Point3D findLinearRegionPoint(double x, double y,
            Tuple<List<LinearRegion2D>, List<Tuple<Point2D, Point2D, List<Point3D>>>> regions)
        {
            Tuple<Point2D, Point2D, List<Point3D>> closestTriangle = null;
            double currDist = Double.MaxValue;
            Point2D current = new Point2D(x, y);
            var boundTriangles = regions.Item2;
            var linRegions = regions.Item1;
            foreach (var t in boundTriangles)
            {
                double temp;
                // On equal distances, the first edge found is kept.
                temp = BoreholeMiscMath.closestDistanceToLineSegment2D(current, t.Item1, t.Item2);
                if (temp < currDist)
                {
                    currDist = temp;
                    closestTriangle = t;
                }
            }
            return BoreholeMiscMath.fitPointOnPlane(closestTriangle.Item3[0], closestTriangle.Item3[1], closestTriangle.Item3[2], x, y);
        }
        /// <summary>
        /// Triangulates the points and returns a new Mesh over copies of the vertices, together
        /// with each triangle as a list of three points. The triangle lists refer to the
        /// triangulation's own vertex objects, not to the copies. Returns null when triangulation
        /// gives no mesh.
        /// </summary>
        private Tuple<Mesh, List<List<Point3D>>> makeDelaunaySurface(List<Point3D> surfaceData)
        {
            Mesh m = UtilityEx.Triangulate(surfaceData);
            if (m == null)
            {
                return null;
            }

            Point3D[] vertices = m.Vertices;
            IndexTriangle[] triangle_indices = m.Triangles;
            Point3D[] verticesList = new Point3D[vertices.Length];
            List<List<Point3D>> surfaceTriangles;
            
            for (int i = 0; i < vertices.Length; i++)
            {
                verticesList[i] = new Point3D(vertices[i].X, vertices[i].Y, vertices[i].Z);
            }
            surfaceTriangles = new List<List<Point3D>>();
            foreach (IndexTriangle triangle in triangle_indices)
            {
                List<Point3D> temp = new List<Point3D>();
                temp.Add(vertices[triangle.V1]);
                temp.Add(vertices[triangle.V2]);
                temp.Add(vertices[triangle.V3]);
                surfaceTriangles.Add(temp);
            }
            return new Tuple<Mesh, List<List<Point3D>>>(new Mesh(verticesList, triangle_indices), surfaceTriangles);
        }

        /// <summary>
        /// Triangulates surfaceData inside an outer loop built from its convex hull. Corners are
        /// placed at the XY bounds and added when their XY is not already in the data. The hull is
        /// put in counterclockwise order using the data points at its vertices, and a hull vertex
        /// shared by several points with equal XY contributes each of them. With simple, the hull
        /// is the loop; otherwise, data points lying on the sides of the bounding box are inserted
        /// along the hull edges as extra loop vertices.
        /// </summary>
        private Tuple<Mesh, List<List<Point3D>>> makeDelaunaySurfaceWithOuterLoop(List<Point3D> surfaceData, bool simple)
        { 
            var dims = getBoundaries(surfaceData, Boundary.Box);
            var minX = dims.Item2; var minY = dims.Item4;
            var maxX = dims.Item3; var maxY = dims.Item5;

            // Corners are evaluated at the data's XY bounds, so each one gets either a measured
            // height or the mean of its nearest neighbours.
            Point3D bl = linearByNeighboursPointInterpolation(surfaceData, minX, minY);
            Point3D br = linearByNeighboursPointInterpolation(surfaceData, minX, maxY);
            Point3D tl = linearByNeighboursPointInterpolation(surfaceData, maxX, minY);
            Point3D tr = linearByNeighboursPointInterpolation(surfaceData, maxX, maxY);
            List<Point3D> cornersList = new List<Point3D>();
            cornersList.Add(bl);
            cornersList.Add(br);
            cornersList.Add(tl);
            cornersList.Add(tr);


            List<Point3D> dataSubSet = new List<Point3D>();
            dataSubSet.AddRange(surfaceData);

            foreach (Point3D point in cornersList)
            {
                bool inSubSet = true;
                foreach (Point3D point2 in dataSubSet)
                {
                    // Matching is by exact XY and ignores Z.
                    if (point.X == point2.X && point.Y == point2.Y)
                    {
                        inSubSet = false;
                        break;
                    }
                }
                if (inSubSet)
                {
                    dataSubSet.Add(point);
                }
            }

            LinearPath convh1 = UtilityEx.ConvexHull2D(dataSubSet.ToArray());
            if (convh1 == null)
            {
                return null;
            }
            List<Point3D> convh_vertices = new List<Point3D>(convh1.Vertices);
            List<Point3D> uConvh = new List<Point3D>();
            if (!convh1.IsOrientedClockwise(Plane.XY))
            {
                foreach (Point3D point in convh_vertices)
                {
                    foreach (Point3D vertex in dataSubSet)
                    {
                        if (point.X == vertex.X && point.Y == vertex.Y)
                        {
                            uConvh.Add(vertex);
                        }
                    }
                }
            }
            else
            {
                for (int i = convh_vertices.Count - 1; i >= 0; i--)
                {
                    Point3D point = convh_vertices[i];
                    foreach (Point3D vertex in dataSubSet)
                    {
                        if (point.X == vertex.X && point.Y == vertex.Y)
                        {
                            uConvh.Add(vertex);
                        }
                    }
                }
            }

            // Candidates are data points on a side of the bounding box that are not already hull
            // vertices.
            List<Point3D> boundarypoints = new List<Point3D>();
            foreach (Point3D surfaceP in surfaceData)
            {
                if (surfaceP.X == minX || surfaceP.X == maxX || surfaceP.Y == minY || surfaceP.Y == maxY)
                {
                    bool inSubSet = true;
                    foreach (Point3D point in uConvh)
                    {
                        if (surfaceP.X == point.X && surfaceP.Y == point.Y)
                        {
                            inSubSet = false;
                            break;
                        }
                    }
                    if (inSubSet)
                    {
                        boundarypoints.Add(surfaceP);
                    }
                }
            }
            //Sort
            List<Point3D> boundaryOrdered = new List<Point3D>();
            List<Point3D> convhLineExtension = new List<Point3D>();
            convhLineExtension.Add(uConvh[0]);
            // Walks the hull edges in order, starting from the first hull vertex and appending,
            // for each edge, the boundary points matched to it and then the edge's end. Points
            // that have been used are removed, so none is inserted twice.
            for (int i = 0; i < uConvh.Count - 1; i++)
            {
                var point1 = uConvh[i];
                var point2 = uConvh[i + 1];

                boundaryOrdered.Clear();
                if (point1.X == point2.X)
                {
                    if (point1.X == minX)
                    {
                        boundarypoints.ToList().OrderBy(o => -1 * o.Y).ToList();
                    }
                    else if (point1.X == maxX)
                    {
                        boundarypoints.ToList().OrderBy(o => o.Y).ToList();
                    }

                    foreach (Point3D bp in boundarypoints)
                    {
                        if (bp.X == point1.X)
                        {
                            convhLineExtension.Add(bp);
                            boundaryOrdered.Add(bp);
                        }
                    }


                }
                else if (point1.Y == point2.Y)
                {
                    if (point1.Y == minY)
                    {
                        boundarypoints.ToList().OrderBy(o => o.X).ToList();
                    }
                    else if (point1.Y == maxY)
                    {
                        boundarypoints.ToList().OrderBy(o => -1 * o.X).ToList();
                    }
                }

                foreach (Point3D bp in boundarypoints)
                {
                    if (bp.Y == point1.Y)
                    {
                        convhLineExtension.Add(bp);
                        boundaryOrdered.Add(bp);
                    }
                }
                convhLineExtension.Add(point2);
                //Remove points from boundaryposition
                foreach (Point3D currBoundaryPoint in boundaryOrdered)
                {
                    boundarypoints.Remove(currBoundaryPoint);
                }

            }

            Mesh m;
            if (simple)
                m = UtilityEx.Triangulate(uConvh, null, surfaceData, null);
            else
                m = UtilityEx.Triangulate(convhLineExtension, null, surfaceData, null);
            Point3D[] vertices = m.Vertices;
            IndexTriangle[] triangle_indices = m.Triangles;
            Point3D[] verticesList = new Point3D[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                verticesList[i] = new Point3D(vertices[i].X, vertices[i].Y, vertices[i].Z);
            }
            List<List<Point3D>> surfaceTriangles = new List<List<Point3D>>();
            foreach (IndexTriangle triangle in triangle_indices)
            {
                List<Point3D> triangular = new List<Point3D>();
                triangular.Add(vertices[triangle.V1]);
                triangular.Add(vertices[triangle.V2]);
                triangular.Add(vertices[triangle.V3]);
                surfaceTriangles.Add(triangular);
            }
            return new Tuple<Mesh, List<List<Point3D>>>(new Mesh(verticesList, triangle_indices), surfaceTriangles);
        }

        /// <summary>
        /// Uses the same corner and hull steps as makeDelaunaySurfaceWithOuterLoop, but the box for
        /// the corners is widened to include xMin to yMax, and the plain hull is always the outer
        /// loop. The corners make the hull cover that whole box.
        /// </summary>
        private Tuple<Mesh, List<List<Point3D>>> makeDelaunaySurfaceWithDefinedOuterLoop(List<Point3D> surfaceData,
            double xMin, double yMin, double xMax, double yMax)
        { 
            var dims = getBoundaries(surfaceData, Boundary.Box);
            var minX = Math.Min(dims.Item2, xMin); var minY = Math.Min(dims.Item4, yMin);
            var maxX = Math.Max(dims.Item3, xMax); var maxY = Math.Max(dims.Item5, yMax);

            Point3D bl = linearByNeighboursPointInterpolation(surfaceData, minX, minY);
            Point3D br = linearByNeighboursPointInterpolation(surfaceData, minX, maxY);
            Point3D tl = linearByNeighboursPointInterpolation(surfaceData, maxX, minY);
            Point3D tr = linearByNeighboursPointInterpolation(surfaceData, maxX, maxY);
            List<Point3D> cornersList = new List<Point3D>();
            cornersList.Add(bl);
            cornersList.Add(br);
            cornersList.Add(tl);
            cornersList.Add(tr);


            List<Point3D> dataSubSet = new List<Point3D>();
            dataSubSet.AddRange(surfaceData);

            foreach (Point3D point in cornersList)
            {
                bool inSubSet = true;
                foreach (Point3D point2 in dataSubSet)
                {
                    if (point.X == point2.X && point.Y == point2.Y)
                    {
                        inSubSet = false;
                        break;
                    }
                }
                if (inSubSet)
                {
                    dataSubSet.Add(point);
                }
            }

            LinearPath convh1 = UtilityEx.ConvexHull2D(dataSubSet.ToArray());
            if (convh1 == null)
            {
                return null;
            }
            List<Point3D> convh_vertices = new List<Point3D>(convh1.Vertices);
            List<Point3D> uConvh = new List<Point3D>();
            if (!convh1.IsOrientedClockwise(Plane.XY))
            {
                foreach (Point3D point in convh_vertices)
                {
                    foreach (Point3D vertex in dataSubSet)
                    {
                        if (point.X == vertex.X && point.Y == vertex.Y)
                        {
                            uConvh.Add(vertex);
                        }
                    }
                }
            }
            else
            {
                for (int i = convh_vertices.Count - 1; i >= 0; i--)
                {
                    Point3D point = convh_vertices[i];
                    foreach (Point3D vertex in dataSubSet)
                    {
                        if (point.X == vertex.X && point.Y == vertex.Y)
                        {
                            uConvh.Add(vertex);
                        }
                    }
                }
            }

            
            Mesh m;
            m = UtilityEx.Triangulate(uConvh, null, surfaceData, null);
            Point3D[] vertices = m.Vertices;
            IndexTriangle[] triangle_indices = m.Triangles;
            Point3D[] verticesList = new Point3D[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                verticesList[i] = new Point3D(vertices[i].X, vertices[i].Y, vertices[i].Z);
            }
            List<List<Point3D>> surfaceTriangles = new List<List<Point3D>>();
            foreach (IndexTriangle triangle in triangle_indices)
            {
                List<Point3D> triangular = new List<Point3D>();
                triangular.Add(vertices[triangle.V1]);
                triangular.Add(vertices[triangle.V2]);
                triangular.Add(vertices[triangle.V3]);
                surfaceTriangles.Add(triangular);
            }
            return new Tuple<Mesh, List<List<Point3D>>>(new Mesh(verticesList, triangle_indices), surfaceTriangles);
        }
        /// <summary>
        /// Groups points by layer index across boreholes. For layer i, it collects the start and
        /// end points of layer i in every borehole, with the material of the first borehole's layer
        /// i. boreholes must not be empty, and interpolate is only reached when it holds at least
        /// one.
        /// </summary>
        private void makeLayers()
        {
            int layerCount = boreholes[0].numLayers;
            objectLayers.Clear();
            for (int i = 0; i < layerCount; i++)
            {
                List<Point3D> layerStart = new List<Point3D>();
                List<Point3D> layerEnd = new List<Point3D>();
                PropertyData material = boreholes[0].layers[i].mat;
                foreach (ConvertedBorehole borehole in boreholes)
                {
                    layerStart.Add(borehole.layers[i].start);
                    layerEnd.Add(borehole.layers[i].end);
                }
                objectLayers.Add(Tuple.Create<List<Point3D>, List<Point3D>, PropertyData>(layerStart, layerEnd, material));
            }
        }

        /// <summary>
        /// Returns the nearest numPoints points by XY distance, nearest first, or the whole set
        /// sorted when it has fewer. OrderBy is stable, so points at equal distance keep their
        /// input order.
        /// </summary>
        private List<Point3D> makeSet(List<Point3D> dataSet, int numPoints, double x, double y)
        {
            return (from o in dataSet orderby Point2D.DistanceSquared(new Point2D(x, y), new Point2D(o.X,o.Y))
                    ascending select o).ToList().GetRange(0, Math.Min(numPoints, dataSet.Count));
        }

        /// <summary>
        /// Selects which corner points getBoundaries returns in Item1. Every request returns the
        /// same min and max values.
        /// </summary>
        public enum Boundary
        {
            Box,
            XY,
            XZ,
            YZ
        }

        /// <summary>
        /// Returns the corner points for the requested view plus minX, maxX, minY, maxY, minZ and
        /// maxZ as Item2 to Item7. Box gives eight 3D corners, and the planar requests give four,
        /// with the unused coordinate set to 0. points must hold at least one point, because
        /// points[0] seeds the extremes.
        /// </summary>
        private Tuple<List<Point3D>, double, double, double, double, double, double> getBoundaries(List<Point3D> points, Boundary request)
        {
            double minX = points[0].X; double maxX = minX;
            double minY = points[0].Y; double maxY = minY;
            double minZ = points[0].Z; double maxZ = minZ;
            foreach (Point3D point in points)
            {
                minX = ((point.X < minX) ? point.X : minX);
                maxX = ((point.X > maxX) ? point.X : maxX);
                minY = ((point.Y < minY) ? point.Y : minY);
                maxY = ((point.Y > maxY) ? point.Y : maxY);
                minZ = ((point.Z < minZ) ? point.Z : minZ);
                maxZ = ((point.Z > maxZ) ? point.Z : maxZ);
            }
            List<Point3D> boundary = new List<Point3D>();
            switch (request)
            {
                case Boundary.XY:
                    boundary.Add(new Point3D(minX, minY, 0));
                    boundary.Add(new Point3D(minX, maxY, 0));
                    boundary.Add(new Point3D(maxX, minY, 0));
                    boundary.Add(new Point3D(maxX, maxY, 0));
                    break;
                case Boundary.XZ:
                    boundary.Add(new Point3D(minX, 0, minZ));
                    boundary.Add(new Point3D(minX, 0, maxZ));
                    boundary.Add(new Point3D(maxX, 0, minZ));
                    boundary.Add(new Point3D(maxX, 0, maxZ));
                    break;
                case Boundary.YZ:
                    boundary.Add(new Point3D(0, minY, minZ));
                    boundary.Add(new Point3D(0, minY, maxZ));
                    boundary.Add(new Point3D(0, maxY, minZ));
                    boundary.Add(new Point3D(0, maxY, maxZ));
                    break;
                case Boundary.Box:
                    boundary.Add(new Point3D(minX, minY, minZ));
                    boundary.Add(new Point3D(minX, minY, maxZ));
                    boundary.Add(new Point3D(minX, maxY, minZ));
                    boundary.Add(new Point3D(minX, maxY, maxZ));
                    boundary.Add(new Point3D(maxX, minY, minZ));
                    boundary.Add(new Point3D(maxX, minY, maxZ));
                    boundary.Add(new Point3D(maxX, maxY, minZ));
                    boundary.Add(new Point3D(maxX, maxY, maxZ));
                    break;
            }
            //Return type<List<Point>,minx,maxx,miny,maxy,minz,maxz>
            return new Tuple<List<Point3D>, double, double, double, double, double, double>(boundary, minX, maxX, minY, maxY, minZ, maxZ);
        }
        /// <summary>
        /// An exact XY match returns that point. Otherwise Z is the mean of all points tied for
        /// nearest, within 1e-9 in squared distance. Example: (5, 0) between (0, 0, 2) and (10, 0,
        /// 4) gives Z 3.
        /// </summary>
        private Point3D linearByNeighboursPointInterpolation(List<Point3D> dataSet, double x, double y)
        {
            foreach (var p in dataSet)
            {
                if (p.X == x && p.Y == y)
                    return p;
            }
            Point2D currentP2D = new Point2D(x, y);
            List<Point3D> sortedDataSetByDist = (from o in dataSet orderby Point2D.DistanceSquared(currentP2D, new Point2D(o.X,o.Y)) select o).ToList();
            int count = 1;
            double z = sortedDataSetByDist[0].Z;
            double epsilon = 1 * Math.Pow(10, -9);
            double distance = Point2D.DistanceSquared(currentP2D, new Point2D(sortedDataSetByDist[0].X, sortedDataSetByDist[0].Y));
            for (int i = 1; i < sortedDataSetByDist.Count; i++)
            {
                Point2D temp = new Point2D(sortedDataSetByDist[i].X, sortedDataSetByDist[i].Y);
                // The points are sorted nearest-first, so the first one farther than the tie
                // tolerance ends the scan.
                if (Point2D.DistanceSquared(currentP2D, temp) - distance < epsilon)
                {
                    count++;
                    z += sortedDataSetByDist[i].Z;
                }
                else
                    break;
            }
            z /= count;
            return new Point3D(x, y, z);
        }
        /// <summary>
        /// Weights are 1/d², computed from DistanceSquared. Example: Z 10 at distance 1 and Z 20 at
        /// distance 2 weigh 1 and 0.25, giving (10 + 5) / 1.25 = 12. A point within 1e-9 in squared
        /// distance is returned itself, which also keeps the weights finite.
        /// </summary>
        private Point3D inverseDistancePointInterpolation(List<Point3D> dataSet, double x, double y)
        {
            double res = 0;
            double mos = 0;
            Point2D currentP2D = new Point2D(x, y);
            double epsilon = 1 * Math.Pow(10, -9);
            foreach (Point3D point in dataSet)
            {
                Point2D temp = new Point2D(point.X, point.Y);
                double distance = Point2D.DistanceSquared(currentP2D, temp);
                if (distance < epsilon)
                    return point;
                res += (1 / distance) * point.Z;
                mos += (1 / distance);
            }

            return new Point3D(x, y, res / mos);
        }

        /// <summary>
        /// Prepares the TIN lookup: the XY convex hull as a polygon, plus the triangles of the
        /// triangulated set. Returns null for fewer than 3 points, when all X or all Y agree within
        /// 1e-9, when no hull is produced, or when any step throws.
        /// </summary>
        private Tuple<List<Point2D>, List<List<Point3D>>> TINTriangulationSetup(List<Point3D> dataSet)
        {
            int len = dataSet.Count;
            double epsilon = 1 * Math.Pow(10, -9);
            if (len < 3)
                return null;
            List<Point2D> dataSetPlanar = new List<Point2D>();
            foreach (Point3D point in dataSet)
            {
                dataSetPlanar.Add(new Point2D(point.X, point.Y));
            }
            double first_x = double.MaxValue;
            double first_y = double.MaxValue;

            bool allXEqual = true;
            bool allYEqual = true;

            for (int i = 0; i < len; i++)
            {
                // first_x equal to double.MaxValue marks that no point has been taken yet. The
                // first point only seeds the comparison and is not compared with itself.
                if (first_x == double.MaxValue)
                {
                    first_x = ((Point2D)dataSet[i]).X;
                    first_y = ((Point2D)dataSet[i]).Y;
                    continue;
                }
                if (allXEqual)
                {
                    allXEqual &= (Math.Abs(first_x - ((Point2D)dataSet[i]).X) < epsilon);
                }
                if (allYEqual)
                {
                    allYEqual &= (Math.Abs(first_y - ((Point2D)dataSet[i]).Y) < epsilon);
                }
            }
            if (allXEqual || allYEqual)
                return null;
            try
            {
                LinearPath convexHull = UtilityEx.ConvexHull2D(dataSetPlanar);
                if (convexHull == null)
                {
                    return null;
                }
                List<Point3D> convexHullOutline = new List<Point3D>(convexHull.Vertices);
                List<Point2D> hullVertices = new List<Point2D>();
                foreach (Point3D point in convexHullOutline)
                {
                    hullVertices.Add(new Point2D(point.X, point.Y));
                }
                // The hull path's last vertex is dropped, on the assumption that it repeats the
                // first vertex to close the loop.
                hullVertices.RemoveAt(hullVertices.Count - 1);

                Mesh m = UtilityEx.Triangulate(dataSet);
                Point3D[] vertices = m.Vertices;
                IndexTriangle[] triangle_indices = m.Triangles;
                Point3D[] verticesList = new Point3D[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    verticesList[i] = new Point3D(vertices[i].X, vertices[i].Y, vertices[i].Z);
                }
                List<List<Point3D>> surfaceTriangles = new List<List<Point3D>>();
                foreach (IndexTriangle triangle in triangle_indices)
                {
                    List<Point3D> triangular = new List<Point3D>();
                    triangular.Add(vertices[triangle.V1]);
                    triangular.Add(vertices[triangle.V2]);
                    triangular.Add(vertices[triangle.V3]);
                    surfaceTriangles.Add(triangular);
                }
                
                return new Tuple<List<Point2D>, List<List<Point3D>>>(hullVertices, surfaceTriangles);
            }
            catch (Exception e)
            {
                string message = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Finds a triangle containing (x, y) and returns interp_Triangle's value for it. Only
        /// points inside the hull polygon are tried. When the first pass finds none, a second pass
        /// repeats the search with insideTriangle's last argument set to 1 instead of 0. Returns
        /// null outside the hull or when no triangle succeeds.
        /// </summary>
        private Point3D TINTriangulationPointInterpolation(List<Point3D> dataSet, double x, double y,
            Tuple<List<Point2D>, List<List<Point3D>>> setup)
        {
            List<Point2D> hullVertices = setup.Item1;
            List<List<Point3D>> surfaceTriangles = setup.Item2;
            bool found = false;
            double interp = 0;
            int numTri = surfaceTriangles.Count;
            if (BoreholeMiscMath.insidePolygon(x, y, hullVertices, 1))
            {
                double angle = 0;
                List<double> xVertex = new List<double>();
                List<double> yVertex = new List<double>();
                List<double> zVertex = new List<double>();
                for (int i = 0; i < 3; i++)
                {
                    xVertex.Add(0); yVertex.Add(0); zVertex.Add(0);
                }
                double x1; double x2; double x3;
                double y1; double y2; double y3;
                double z1; double z2; double z3;
                for (int i = 0; i < numTri; i++)
                {
                    x1 = ((Point2D)surfaceTriangles[i][0]).X;
                    x2 = ((Point2D)surfaceTriangles[i][1]).X;
                    x3 = ((Point2D)surfaceTriangles[i][2]).X;
                    y1 = ((Point2D)surfaceTriangles[i][0]).Y;
                    y2 = ((Point2D)surfaceTriangles[i][1]).Y;
                    y3 = ((Point2D)surfaceTriangles[i][2]).Y;
                    z1 = surfaceTriangles[i][0].Z;
                    z2 = surfaceTriangles[i][1].Z;
                    z3 = surfaceTriangles[i][2].Z;

                    if (BoreholeMiscMath.insideTriangle(x1, y1, x2, y2, x3, y3, x, y, 0))
                    {
                        xVertex[0] = x1; yVertex[0] = y1; zVertex[0] = z1;
                        xVertex[1] = x2; yVertex[1] = y2; zVertex[1] = z2;
                        xVertex[2] = x3; yVertex[2] = y3; zVertex[2] = z3;
                        if (BoreholeMiscMath.interp_Triangle(xVertex, yVertex, zVertex, x, y, ref angle))
                        {
                            found = true;
                            // interp_Triangle delivers the height through its ref argument, which
                            // here is named angle.
                            interp = angle;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    for (int i = 0; i < numTri; i++)
                    {
                        x1 = ((Point2D)surfaceTriangles[i][0]).X;
                        x2 = ((Point2D)surfaceTriangles[i][1]).X;
                        x3 = ((Point2D)surfaceTriangles[i][2]).X;
                        y1 = ((Point2D)surfaceTriangles[i][0]).Y;
                        y2 = ((Point2D)surfaceTriangles[i][1]).Y;
                        y3 = ((Point2D)surfaceTriangles[i][2]).Y;
                        z1 = surfaceTriangles[i][0].Z;
                        z2 = surfaceTriangles[i][1].Z;
                        z3 = surfaceTriangles[i][2].Z;
                        if (BoreholeMiscMath.insideTriangle(x1, y1, x2, y2, x3, y3, x, y, 1))
                        {
                            xVertex[0] = x1; yVertex[0] = y1; zVertex[0] = z1;
                            xVertex[1] = x2; yVertex[1] = y2; zVertex[1] = z2;
                            xVertex[2] = x3; yVertex[2] = y3; zVertex[2] = z3;
                            if (BoreholeMiscMath.interp_Triangle(xVertex, yVertex, zVertex, x, y, ref angle))
                            {
                                found = true;
                                interp = angle;
                                break;
                            }
                        }
                    }
                }

            }
            if (!found)
                return null;
            return new Point3D(x, y, interp);
        }
        /// <summary>
        /// Keeps the nearest point in each of four quadrants around (xc, yc): 0 for x &gt; xc and y
        /// &gt;= yc, 1 for x &lt;= xc and y &gt; yc, 2 for x &lt; xc and y &lt;= yc, and 3
        /// otherwise, so each non-center point goes to exactly one quadrant. An exact hit returns
        /// its Z. With all four quadrants filled, equal heights give that height; otherwise the
        /// triangle heights of the containing triples are averaged. Fewer than four quadrants, or
        /// no containing triple, gives null.
        /// </summary>
        private Point3D chughPointInterpolation(List<Point3D> dataSet, double xc, double yc)
        {
            int i, a1, a2, a3, q;
            List<Boolean> isFound = new List<bool>() { false, false, false, false };
            Boolean found = false;
            Boolean solution = false;
            List<Point4D> closePoints = new List<Point4D>();
            List<Double> xr = new List<double>(4);
            List<Double> yr = new List<double>(4);
            List<Double> mr = new List<double>(4);
            List<Double> quad = new List<double>(4);
            for (i = 0; i < 4; i++)
            {
                closePoints.Add(new Point4D(0, 0, 0, 0));
                xr.Add(0); yr.Add(0); mr.Add(0); quad.Add(0);
            }
            List<Double> xr1 = new List<double>();
            List<Double> yr1 = new List<double>();
            List<Double> mr1 = new List<double>();
            for (i = 0; i < 3; i++)
            {
                xr1.Add(0);
                yr1.Add(0);
                mr1.Add(0);
            }
            double x, y, z;
            double mang = 0;
            double xang = 0;
            double zang = 0;
            int n = dataSet.Count;
            for (i = 0; i < n; i++)
            {
                x = ((Point2D)dataSet[i]).X;
                y = ((Point2D)dataSet[i]).Y;
                z = dataSet[i].Z;
                // Only exact coordinate equality counts as a hit; a near hit still goes through
                // the quadrant scan.
                if (x == xc && y == yc)
                {
                    found = true;
                    solution = true;
                    zang = z;
                    break;
                }
                else if (x > xc && y >= yc)
                {
                    q = 0;
                }
                else if (x <= xc && y > yc)
                {
                    q = 1;
                }
                else if (x < xc && y <= yc)
                {
                    q = 2;
                }
                else
                {
                    q = 3;
                }

                // The first point in a quadrant is taken, and later ones replace it only when
                // strictly closer, so equal distances keep the earlier point.
                if (!isFound[q])
                {
                    xr[q] = x;
                    yr[q] = y;
                    quad[q] = (xc - x) * (xc - x) + (yc - y) * (yc - y);
                    mr[q] = z;
                    isFound[q] = true;
                    continue;
                }
                else
                {
                    double mang1 = (xc - x) * (xc - x) + (yc - y) * (yc - y);
                    if (mang1 >= quad[q])
                        continue;
                    xr[q] = x;
                    yr[q] = y;
                    quad[q] = mang1;
                    mr[q] = z;
                    continue;
                }
            }

            if (!found)
            {
                int pos = 0;
                Boolean checkPlanarPoints = false;
                for (i = 0; i < 4; i++)
                {
                    if (isFound[i])
                    {
                        ((Point2D)closePoints[pos]).X = xr[i];
                        ((Point2D)closePoints[pos]).Y = yr[i];
                        ((Point3D)closePoints[pos]).Z = mr[i];
                        closePoints[pos].W = quad[i];
                        // Any change in Z between consecutive filled quadrants marks the set as
                        // not flat.
                        if (pos > 0 && ((Point3D)closePoints[pos]).Z != ((Point3D)closePoints[pos - 1]).Z)
                        {
                            checkPlanarPoints = true;
                        }
                        pos++;
                    }
                }
                if (pos == 4)
                {
                    if (checkPlanarPoints)
                    {
                        mang = 0;
                        int newPos = 0;
                        for (i = 0; i < 4; i++)
                        {
                            // Each triple leaves out one quadrant. Since all four are filled here,
                            // pos matches the quadrant index, so the triples run counterclockwise
                            // around the point.
                            a1 = i; a2 = (i + 1) % 4; a3 = (i + 2) % 4;
                            xr1[0] = ((Point2D)closePoints[a1]).X;
                            yr1[0] = ((Point2D)closePoints[a1]).Y;
                            mr1[0] = ((Point3D)closePoints[a1]).Z;
                            xr1[1] = ((Point2D)closePoints[a2]).X;
                            yr1[1] = ((Point2D)closePoints[a2]).Y;
                            mr1[1] = ((Point3D)closePoints[a2]).Z;
                            xr1[2] = ((Point2D)closePoints[a3]).X;
                            yr1[2] = ((Point2D)closePoints[a3]).Y;
                            mr1[2] = ((Point3D)closePoints[a3]).Z;
                            if (BoreholeMiscMath.insideTriangle(xr1[0], yr1[0], xr1[1], yr1[1], xr1[2], yr1[2], xc, yc, 1))
                            {
                                if (BoreholeMiscMath.interp_Triangle(xr1, yr1, mr1, xc, yc, ref mang))
                                {
                                    xang += mang;
                                    newPos++;
                                }
                            }
                        }
                        // newPos counts the triangles that contain the point and interpolate
                        // successfully. Zero leaves solution false, so null is returned.
                        if (newPos > 0)
                        {
                            xang /= newPos;
                            zang = xang;
                            solution = true;
                        }
                    }
                    else
                    {
                        // All four heights are equal, so that value is used without a triangle
                        // test.
                        zang = ((Point3D)closePoints[0]).Z;
                        solution = true;
                    }
                }
            }
            if (!solution)
                return null;
            return new Point3D(xc, yc, zang);
        }

        /// <summary>
        /// Radial kernel for the spline system. Log(r) is only reached with nonzero r, because the
        /// diagonal is set directly for those kernels and exact hits return early.
        /// </summary>
        private double rbfFunction(double r)
        {
            int n;
            double meanDist;
            switch (interpolationMethod)
            {
                case SurfaceInterpolationMethod.ThinPlateSpline:
                    return r * r * Math.Log(r);
                // Gaussian and MultiQuadratic scale by the mean pairwise 3D distance of
                // GlobalDataSet, recomputed by a full pair scan on every call. With fewer than two
                // points, n is 0 and the mean is NaN. At r = 0 the Gaussian gives 1 and
                // MultiQuadratic gives the mean distance.
                case SurfaceInterpolationMethod.Gaussian:
                    n = 0;
                    meanDist = 0;
                    for (int i = 0; i < GlobalDataSet.Count - 1; i++)
                    {
                        for (int j = i + 1; j < GlobalDataSet.Count; j++)
                        {
                            meanDist += Math.Abs(Point3D.Distance(GlobalDataSet[i], GlobalDataSet[j]));
                            n++;
                        }
                    }
                    meanDist = meanDist / n;
                    return Math.Exp(-Math.Pow(meanDist * r, 2.0));
                case SurfaceInterpolationMethod.MultiQuadratic:
                    n = 0;
                    meanDist = 0;
                    for (int i = 0; i < GlobalDataSet.Count - 1; i++)
                    {
                        for (int j = i + 1; j < GlobalDataSet.Count; j++)
                        {
                            meanDist += Math.Abs(Point3D.Distance(GlobalDataSet[i], GlobalDataSet[j]));
                            n++;
                        }
                    }
                    meanDist = meanDist / n;
                    return Math.Sqrt(Math.Pow(r, 2.0) + Math.Pow(meanDist, 2.0));
                case SurfaceInterpolationMethod.PolyharmonicSpline:
                    return Math.Pow(r, 3.0);
                // The kernel is zero from r = 1 outward. Inside, r = 0.5 gives 0.5^8 times (4 +
                // 6.25 + 4 + 1), about 0.0596, and r = 0 gives 1. r is not scaled, so only
                // neighbours closer than one unit contribute.
                case SurfaceInterpolationMethod.CompactlySupported:
                    if (r >= 1.0)
                    {
                        return 0;
                    }
                    else
                    {
                        return Math.Pow(1 - r, 8) * (32 * Math.Pow(r, 3) + 25 * Math.Pow(r, 2) + 8 * r + 1);
                    }
                default:
                    return r * r * Math.Log(r); ;
            }
        }
        /// <summary>
        /// Solves for spline weights at the data points plus a plane term. The system is [K P; Pᵀ
        /// 0][w; c] = [z; 0], where K holds the kernel between points and P has rows (1, x, y), so
        /// its size is n + 3. dataSet is re-sorted nearest-first inside, and the weights come back
        /// in that order. RBFPointInterpolation pairs them with its own list by index, so the list
        /// must already be in that order, as interpolatePoint and makeSet supply it. Returns null
        /// when the solver fails.
        /// </summary>
        private List<Double> RBFSetup(List<Point3D> dataSet, double x, double y)
        {
            int i, j;
            double r;
            int n = dataSet.Count;
            int size = n + 3;
            Point2D samplePoint = new Point2D(x, y);
            dataSet = (from o in dataSet orderby Point2D.DistanceSquared(samplePoint, new Point2D(o.X,o.Y)) ascending select o).ToList();
            List<List<Double>> A = new List<List<Double>>();
            List<Double> b = new List<double>();
            for (i = 0; i < size; i++)
            {
                A.Add(new List<Double>());
                b.Add(0);
                for (j = 0; j < size; j++)
                {
                    A[i].Add(0);
                }
            }
            // The diagonal kernel value is the same for every row.
            double diagonal = (interpolationMethod == SurfaceInterpolationMethod.Gaussian ||
                interpolationMethod == SurfaceInterpolationMethod.MultiQuadratic ||
                interpolationMethod == SurfaceInterpolationMethod.CompactlySupported) ? rbfFunction(0) : 0;
            for (i = 0; i < n; i++)
            {
                for (j = 0; j < n; j++)
                {
                    if (i == j)
                    {
                        A[i][j] = diagonal;
                    }
                    else
                    {
                        // Off-diagonal entries use XY distance between the two data points.
                        r = Math.Abs(Point2D.Distance(new Point2D(dataSet[j].X, dataSet[j].Y),
                            new Point2D(dataSet[i].X, dataSet[i].Y)));
                        A[i][j] = rbfFunction(r);
                    }
                }
                // Columns n to n+2 of each point row hold the plane terms 1, X and Y. The matching
                // rows are filled below, and the bottom-right 3x3 block stays 0.
                A[i][n] = 1;
                A[i][n + 1] = dataSet[i].X;
                A[i][n + 2] = dataSet[i].Y;
            }
            for (j = 0; j < n; j++)
            {
                A[n][j] = 1;
                A[n + 1][j] = dataSet[j].X;
                A[n + 2][j] = dataSet[j].Y;
            }
            for (i = 0; i < 3; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    A[n + i][n + j] = 0;
                }
                b[n + i] = 0;
            }
            for (j = 0; j < n; j++)
            {
                b[j] = dataSet[j].Z;
            }
            // b goes in as the right-hand side and is returned as the weights after the call, so
            // the solution is expected to be left in b.
            if (!BoreholeMiscMath.linearSystemSolver(size, A, b))
            {
                return null;
            }
            return b;
        }
        /// <summary>
        /// Evaluates the fitted spline at (x, y) as the sum of each weight times the kernel of the
        /// distance to its point, plus c0 + c1·x + c2·y. Two points with the same XY make two rows
        /// of the system identical, so they give null at once. A node within 1e-9 of a data point
        /// returns that point.
        /// </summary>
        private Point3D RBFPointInterpolation(List<Point3D> dataSet, double x, double y)
        {
            for (int i = 0; i < dataSet.Count - 1; i++)
            {
                for (int j = i + 1; j < dataSet.Count; j++)
                {
                    if (dataSet[i].X == dataSet[j].X && dataSet[i].Y == dataSet[j].Y)
                    {
                        return null;
                    }
                }
            }
            List<double> b = RBFSetup(dataSet, x, y);
            if (b == null)
            {
                return null;
            }
            int n = dataSet.Count;
            double epsilon = 1 * Math.Pow(10, -9);
            double res = 0, distance = 0;
            for (int i = 0; i < n; i++)
            {
                distance = Math.Abs(Point2D.Distance(new Point2D(x, y), new Point2D(dataSet[i].X, dataSet[i].Y)));
                if (distance > epsilon)
                {
                    res = res + b[i] * rbfFunction(distance);
                }
                else
                {
                    return dataSet[i];
                }
            }
            // This is the plane part of the fit: b[n] is the constant, and b[n+1] and b[n+2] are
            // the X and Y slopes.
            res += b[n] + b[n + 1] * x + b[n + 2] * y;
            return new Point3D(x, y, res);
        }

        /// <summary>
        /// Projects p onto the line through start and end. param is the position along that line, 0
        /// at start and 1 at end. Example: start (0, 0), end (10, 0) and p (3, 4) give param 0.3
        /// and projection (3, 0). A zero-length segment gives param 0 and the start point.
        /// </summary>
        private void project_point_on_segment(Point2D start, Point2D end, Point2D p, out double param, out Point2D projection)
        {
            double px = p.X;
            double py = p.Y;

            // P1 = (x1, y1), P2 = (x2, y2) are the endpoints of the segment. (xy1.x ,xy1.y) ,
            double x1 = start.X;
            double y1 = start.Y;
            double x2 = end.X;
            double y2 = end.Y;

            // P3 is the point in the segment that is the tangent point to p.

            double dx = px - x1; // A=P3-P1
            double dy = py - y1;
            double ux = x2 - x1; // B = P2 - P1
            double uy = y2 - y1;
            double dotp = dx * ux + dy * uy; // A dot B
            double ul_squared = ux * ux + uy * uy; // |B|^2
            param = 0;
            if (ul_squared != 0)
            {
                param = dotp / ul_squared; // A dot B / |B|^2
            }

            double projection_x = x1 + param * ux;
            double projection_y = y1 + param * uy;

            projection = new Point2D();
            projection.X = projection_x;
            projection.Y = projection_y;
        }

        /// <summary>
        /// Distance in XY only; Z is ignored.
        /// </summary>
        private double dist(Point3D a, Point3D b) { return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y)); }
        /// <summary>
        /// Returns the height along a polyline at the projection of point onto its first-to-last
        /// chord. points must be ordered along the line, as path_to_surface's sort by X then Y
        /// provides. The ends clamp to the first and last Z, a vertex hit within 1e-6 returns that
        /// vertex's Z, and otherwise Z is linear on the segment found below. Example: points
        /// (0,0,5), (10,0,15), (20,0,25) and query (4,3) project to (4,0) with param 0.2, giving
        /// segment 0 and Z = 5 + 10·4/10 = 9.
        /// </summary>
        private double interpolate_from_list(Point2D point, List<Point3D> points)
        {
            Point3D start = points.First();
            Point3D end = points.Last();
            Point2D proj_start = new Point2D(start.X, start.Y);
            Point2D proj_end = new Point2D(end.X, end.Y);
            Point2D new_proj = new Point2D();
            double param = 0;

            project_point_on_segment(proj_start, proj_end, point, out param, out new_proj);


            if (param <= 0)
                return start.Z;

            if (param >= 1)
                return end.Z;

            int base_index = 0;
            //implement linear interpolation
            for (int i = 0; i < points.Count; i++)
            {
                if (Math.Abs(new_proj.X - points[i].X) < 0.000001 && Math.Abs(new_proj.Y - points[i].Y) < 0.000001)
                {
                    return points[i].Z;
                }
            }

            // find the parent
            base_index = points.Count - 2;
            // Picks the segment ending at the first vertex at least as far from the start as the
            // projection. If none qualifies, the last segment is used.
            double projDist = dist(start, new Point3D(new_proj.X, new_proj.Y, 0));
            for (int i = 0; i < points.Count - 1; i++)
            {
                if (dist(start, points[i]) >= projDist)
                {
                    // i is at least 1 here. Qualifying at i = 0 would need a projection at the
                    // start point, and param <= 0 has already returned in that case.
                    base_index = i - 1;
                    break;

                }
            }
            // The ratio is the XY distance from the segment start to the projection, divided by
            // the segment length.
            return points[base_index].Z + (points[base_index + 1].Z - points[base_index].Z) *
                (dist(points[base_index], new Point3D(new_proj.X, new_proj.Y, 0)) / dist(points[base_index], points[base_index + 1]));
        }
        /// <summary>
        /// Builds a surface for points lying on one XY line. A grid over their bounds, and over the
        /// bounding volume's corners when present, gets Z from interpolate_from_list. Height
        /// therefore varies along the line and stays constant across it. The grid and the original
        /// points are then triangulated together.
        /// </summary>
        public Mesh build_grid_points(List<Point3D> points)
        {
            List<Point3D> GridSet = new List<Point3D>(points);

            // The bounding volume's corners only widen the grid; they are not treated as line
            // data.
            if (container.BoundingVolume != null)
            {
                Point3D minP = container.BoundingVolume.BoxMin;
                Point3D maxP = container.BoundingVolume.BoxMax;
                GridSet.Add(minP);
                GridSet.Add(maxP);
            }

            var bbox = getBoundaries(GridSet, Boundary.Box);
            double minX = bbox.Item2; double maxX = bbox.Item3;
            double minY = bbox.Item4; double maxY = bbox.Item5;
            double minInfo = 0;

            if (Math.Abs(minX - maxX) < 1)
            {
                // Bump bounding box by half of the height
                minInfo = Math.Abs(minY - maxY) / 2;
                minX -= minInfo;
                maxX += minInfo;
            }
            if (Math.Abs(minY - maxY) < 1)
            {
                // Bump bounding box by half of the width
                minInfo = Math.Abs(minX - maxX) / 2;
                minY -= minInfo;
                maxY += minInfo;
            }

            double width = Math.Abs(maxX - minX);
            double height = Math.Abs(maxY - minY);

            double ratioX = width / (width + height);
            double ratioY = 1 - ratioX;

            // Uses the same interval clamp as makeSurfaceExtrapolated. Example without a bounding
            // volume, for a line from (0, 0) to (45, 90) at Standard resolution: 45·1/3 = 15 gives
            // 15 and 90·2/3 = 60 gives 20, so the steps are 3 and 4.5.
            int intX = (int)(Math.Min(Math.Max(width * ratioX, minInterval), maxInterval));
            int intY = (int)(Math.Min(Math.Max(height * ratioY, minInterval), maxInterval));

            double incX = width / intX;
            double incY = height / intY;
            double extMinX = minX - incX * 2;
            double extMinY = minY - incY * 2;

            // Starting from the original points keeps them as vertices of the result.
            List<Point3D> newdataset = new List<Point3D>(points);

            // The grid runs two steps past each side, matching makeSurfaceExtrapolated. This grid
            // is not capped by GlobalCielings and does not rebuild it.
            for (double i = extMinX; i < maxX + incX * 2; i += incX)
            {
                for (double j = extMinY; j < maxY + incY * 2; j += incY)
                {
                    Point3D newpoint = new Point3D();
                    Point2D Planarpoint = new Point2D();
                    newpoint.X = i;
                    newpoint.Y = j;

                    Planarpoint.X = i;
                    Planarpoint.Y = j;

                    newpoint.Z = interpolate_from_list(Planarpoint, points);

                    newdataset.Add(newpoint);
                }
            }

            newdataset = (from e1 in newdataset
                          orderby e1.X, e1.Y
                          select e1).ToList();

            return makeDelaunaySurface(newdataset).Item1;
        }

        /// <summary>
        /// Runs build_grid_points on four fixed points that lie on one line through (0, 0) with
        /// slope 2, and returns the result as a Solid. pp receives the points in their given order.
        /// </summary>
        public Solid temp_(out List<Point3D> pp)
        {
            List<Point3D> li = new List<Point3D>();
            li.Add(new Point3D(45, 90, 17.62));
            li.Add(new Point3D(32.29, 64.58, 17.62));
            li.Add(new Point3D(7.89, 15.78, 5.42));
            li.Add(new Point3D(0, 0, 5.42));

            List<Point3D> new_li = (from order in li
                                    orderby order.X, order.Y
                                    select order).ToList();

            LinearPath cc = new LinearPath(new_li);
            Segment3D seg = null;
            cc.IsLinear(0.000001, out seg);
            Mesh m = build_grid_points(new_li);
            Geometer.orientNormalsConsistently(m, false);

            Solid ss = new Solid();
            ss = MeshUtility.ConvertFromMesh(m);
            pp = new List<Point3D>(li);
            return ss;
        }

        /// <summary>
        /// Reports whether po is collinear in XY and, only in that case, returns a line-based grid
        /// surface from build_grid_points. Otherwise it returns null with linear_path false.
        /// Collinearity is tested on a copy flattened to Z 0 with tolerance 1e-6, so differing
        /// heights along the line do not matter. The points are sorted by X then Y first, which
        /// interpolate_from_list needs.
        /// </summary>
        public Mesh path_to_surface(List<Point3D> po, out bool linear_path)
        {
            List<Point3D> new_li = (from order in po
                                    orderby order.X, order.Y
                                    select order).ToList();
            List<Point3D> sm = new List<Point3D>(new_li.Count);

            foreach (Point3D ll in new_li)
            {
                sm.Add(new Point3D(ll.X, ll.Y, ll.Z));
                sm.Last().Z = 0;
            }

            LinearPath cc = new LinearPath(sm);
            Segment3D seg = null;
            linear_path = cc.IsLinear(0.000001, out seg);

            if (!linear_path)
            {
                return null;
            }

            // The sorted list, still carrying its real Z values, is what gets passed on.
            Mesh m = build_grid_points(new_li);
            return m;
        }


        #endregion
    }
}
