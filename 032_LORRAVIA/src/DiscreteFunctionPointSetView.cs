using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{

    public partial class DiscreteFunctionPointSetView : GeometryNodeView, IGenericViewOptionsProvider
    {
        #region Class implementation

        /// <summary>
        /// Stays null until InitLegendArguments runs in the constructor, so legend drawing and
        /// visibility updates check it before drawing.
        /// </summary>
        private ViewportLegendDrawArgs _legendArgs;

        /// <summary>
        /// May be null; without it, FunctionLibrary_Changed can never find a replacement function
        /// and leaves the node's function unchanged.
        /// </summary>
        private readonly DiscreteFunctions.IFunctionInquirer _inquirer;

        /// <summary>
        /// Used only when no contour range exists yet; once one exists, its own IntervalCount is
        /// carried over so a user's choice survives a rebuild.
        /// </summary>
        private const int CONTOUR_INTERVALS = 20;

        /// <summary>
        /// Same rule as the interval count: used only for the first range, after which the range's
        /// current table is reused.
        /// </summary>
        private const ColourTable.BuiltInTable TABLE_TYPE = ColourTable.BuiltInTable.DarkRainbow;

        /// <summary>
        /// enum of the data values that can be shown at points.
        /// </summary>
        public enum DataType
        {
            C,
            Phi,
            Cu,
            GSI,
            mi,
            D,
            /// <summary>
            /// USC reads the point's UCS field in GetPointValues; the name is kept as is so it
            /// still matches the "USC" string shown in the list.
            /// </summary>
            USC,
            Unknown
        }

        /// <summary>
        /// Class to help build the geometry needed for a <see cref="LORRAVIAFastPointCloud"/>.
        /// Will output an array of points (vertices) and an array of colours for these points.
        /// </summary>
        private class PointCloudEntityBuilder
        {
            #region Private builder members
            private readonly Vector3D _globalOffset;
            private PointPositionType _pointXPosType;
            private PointPositionType _pointYPosType;
            private double _defaultXValue;
            private double _defaultYValue;
            private Color _pointSetColour;
            private readonly ContourRange _range;
            private readonly bool _useContouredColour;
            #endregion

            /// <param name="range">Range used to map values at points to colours of the final entity.</param>
            /// <param name="box_min">Box_min of the active project's geometry graph. Used in default cases in determining point positions.</param>
            /// <param name="global_offset">Global offset of the current active project's geometry graph.</param>
            /// <param name="point_set_colour">Colour to use for all points in the final entity. This will be ignored if the bool <paramref name="use_contoured_colour"/> is set to True.</param>
            /// <param name="use_contoured_colour">Specifies whether to use the colour produced from <paramref name="range"/> for points or to just use the provided <paramref name="point_set_colour"/>.</param>
            public PointCloudEntityBuilder(ContourRange range, Point3D box_min, Vector3D global_offset, Color point_set_colour, bool use_contoured_colour)
            {
                // box_min and global_offset are required here, so the null branch in
                // SetDefaultValues is never reached from this constructor.
                if (range == null || global_offset == null || box_min == null)
                {
                    throw new ArgumentException("Null parameters.");
                }

                _range = range;
                _globalOffset = global_offset;
                SetDefaultValues(box_min);
                _pointSetColour = point_set_colour;
                _useContouredColour = use_contoured_colour;
            }

            #region Public methods and properties
            /// <summary>
            /// Builds a point cloud entity of type <see cref="LORRAVIAFastPointCloud"/> from the data points provided in <paramref name="func"/>, where each value in <paramref name="point_values"/>
            /// should equal the number of points in <paramref name="func"/>'s data points.
            /// If <paramref name="pc"/> is null, this will directly generate vertices and colours for a new <see cref="LORRAVIAFastPointCloud"/> object and return it. Otherwise, this will set the vertices and colours on
            /// the given <paramref name="pc"/> and return the ref to the updated object.
            /// </summary>
            public RFCFastPointCloud Build(RFCFastPointCloud pc, DiscreteFunctionStrengthFunction func, IList<double> point_values, bool update_positions = false)
            {
                if (func == null || point_values == null)
                {
                    throw new ArgumentNullException("Null arguments.");
                }

                // Sanity check that values match up
                if (point_values.Count() != func.DataPoints.Count())
                {
                    throw new ArgumentException("Point values and function data points' size don't match.");
                }

                // Get the point types, set up the default values from various points
                SetPointPositionTypes(func);
                // Generate the point and colour arrays
                GeneratePointAndColourArray(func, point_values, out float[] points_position_array, out byte[] colour_array);

                // At this point arrays should be loaded - only one of the arrays passed into the Update method of the LORRAVIAFastPointCloud differs - so figure out which kind
                // of update to do.
                if (pc == null)
                {
                    pc = new RFCFastPointCloud(points_position_array, colour_array)
                    {
                        ColorArray = colour_array
                    };
                    return pc;
                }
                // Update both arrays anyway if bool given
                if (update_positions) { pc.PointArray = points_position_array; }
                pc.ColorArray = colour_array;
                return pc;
            }

            #endregion

            #region Private builder methods
            /// <summary>
            /// Helper method to get the point position types based off the given <see cref="DiscreteFunctionStrengthFunction"/>.
            /// For instance: if the <paramref name="func"/> is three-dimensional, then <see cref="_pointXPosType"/> and <see cref="_pointYPosType"/> are PointPos.
            /// If <paramref name="func"/>'s <see cref="DiscreteFunctionStrengthFunction.Plane2DType"/> is <see cref="EvviVik.Plane2DType.XZ_PLANE"/>, then <see cref="_pointYPosType"/> is set to type BoxValue, since
            /// points should be extended out in the Y-direction.
            /// </summary>
            private void SetPointPositionTypes(DiscreteFunctionStrengthFunction func)
            {
                // X comes from the data when the function is 3D or lies in the XZ plane; otherwise
                // every point gets the box-min X. For example, a YZ function puts all points at X
                // = BoxMin.X.
                _pointXPosType = func.Is3D || func.Plane2D_type == EvviVik.Plane2DType.XZ_PLANE ? PointPositionType.PointPos : PointPositionType.BoxValue;
                _pointYPosType = func.Is3D || func.Plane2D_type == EvviVik.Plane2DType.YZ_PLANE ? PointPositionType.PointPos : PointPositionType.BoxValue;
            }

            /// <summary>
            /// Helper method used to initialize point set values used for places such as for position in a 3D area where bounds don't match up.
            /// For instance, setting a value for X in a 2D-YZ DiscreteFunctionStrengthfunction.
            ///
            /// The alternative is to do this logic inside the loop, so as to not have more storage space than neccessary (since the original member variables are just
            /// doubles as well.) Some benchmarking data might help.
            /// </summary>
            private void SetDefaultValues(Point3D box_Min)
            {
                _defaultXValue = box_Min == null ? 0 : box_Min.X;
                _defaultYValue = box_Min == null ? 0 : box_Min.Y;
            }

            /// <summary>
            /// Helper method used to create the needed point and colour arrays for <see cref="LORRAVIAFastPointCloud"/> constructor/public method <see cref="LORRAVIAFastPointCloud.Update(float[], byte[])"/>.
            /// These arrays contain data that is already offset by the global offset.
            /// Then, the points arrays will just need to be init'ed into the new/updated object, and then near the end, the <see cref="devDept.Eyeshot.Entities.Entity.Transform(Matrix4D, EntityTransformOptions)"/> method
            /// will "compare" the GlobalOffsets, determine no transform needs
            /// to be done, but the arrays will remain in place (as opposed to clearning the narays and regenerating them by range [like in the ends]).
            /// </summary>
            /// <param name="points_position_array">x,y,z of each point of the point cloud each 'index' in the array, where each index of the points value corresponds to matching indices in the colour array.</param>
            /// <param name="colour_array">3 spaces of RGB of the colour of an individual point.</param>
            private void GeneratePointAndColourArray(DiscreteFunctionStrengthFunction func, IList<double> point_values, out float[] points_position_array, out byte[] colour_array)
            {
                // Fill out the position points array
                points_position_array = new float[3 * func.DataPoints.Count];
                colour_array = new byte[3 * func.DataPoints.Count];
                // Loop through all of the points and assign a position and colour.
                for (int i = 0; i < func.DataPoints.Count; i++)
                {
                    SetPosition(func.DataPoints[i], 3 * i, ref points_position_array);
                    SetColour(point_values[i], 3 * i, ref colour_array);
                }
            }

            /// <summary>
            /// Helper method to set the values of the points array in one "place" (i.e. 3 indicies from offset).
            /// </summary>
            private void SetPosition(DiscreteFunctionPoints dfp, int offset, ref float[] points_array)
            {
                // Positions are stored relative to the global offset and narrowed to float. For
                // example, X = 500123.4 with offset X = 500000 is stored as 123.4, which keeps
                // float precision.
                points_array[offset] = (float)((_pointXPosType == PointPositionType.PointPos ? dfp.X : _defaultXValue) - _globalOffset.X);
                points_array[offset + 1] = (float)((_pointYPosType == PointPositionType.PointPos ? dfp.Y : _defaultYValue) - _globalOffset.Y);
                points_array[offset + 2] = (float)(dfp.Z - _globalOffset.Z);
            }

            /// <summary>
            /// Helper method to get the desired spot in an array of byte colours and set its colour based off the given contour range.
            /// </summary>
            private void SetColour(double value, int offset, ref byte[] colours_array)
            {
                // When contour colouring is off, every point gets the one point set colour and the
                // range is never consulted.
                Color color_to_set = _useContouredColour ? _range.getColourForValue(value) : _pointSetColour;
                colours_array[offset] = color_to_set.R;
                colours_array[offset + 1] = color_to_set.G;
                colours_array[offset + 2] = color_to_set.B;
            }
            #endregion

            /// <summary>
            /// Member enum to specify whether the point position's x or y depends on an actual data point's position (point value)
            /// or a default box value (box value).
            /// </summary>
            private enum PointPositionType
            {
                PointPos,
                BoxValue
            }
        }
        #endregion

        #region Private helpers

        /// <summary>
        /// Function types missing from this map give DataType.Unknown, and BuildPointCloudEntity
        /// then builds nothing.
        /// </summary>
        private static readonly Dictionary<DiscreteFunctionStrengthFunction.eDiscreteFunctionType, DataType> s_DefaultDataTypeDict = new Dictionary<DiscreteFunctionStrengthFunction.eDiscreteFunctionType, DataType>()
        {
            { DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_DRAINED, DataType.C },
            { DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_UNDRAINED, DataType.Cu },
            { DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_HOEKBROWN, DataType.GSI }
        };

        /// <summary>
        /// These lists are static and shared by every view; changing one changes the choices
        /// offered by all views of that function type.
        /// </summary>
        private static ObservableCollection<string> s_DrainedDataTypes = new ObservableCollection<string>()
            { "C", "Phi" };
        private static ObservableCollection<string> s_UndrainedDataTypes = new ObservableCollection<string>()
            { "Cu" };
        private static ObservableCollection<string> s_GeneralizedHoekBrownDataTypes = new ObservableCollection<string>()
            { "GSI", "mi", "D", "USC" };

        /// <summary>
        /// Helper method to get the default data type string members for a given discrete function type.
        /// </summary>
        private static DataType GetDefautlDataType(DiscreteFunctionStrengthFunction func)
        {
            if (!s_DefaultDataTypeDict.TryGetValue(func.DiscreteFunctionType, out DataType dataType))
            {
                return DataType.Unknown;
            }
            return dataType;
        }

        /// <summary>
        /// Returns one value per data point in the same order, which Build depends on to match
        /// values to points.
        /// </summary>
        private static IList<double> GetPointValues(DiscreteFunctionStrengthFunction func, DataType data_type)
        {
            IEnumerable<double> ret_array;
            // Parse the requested values out of the DiscreteFunctionPoints array and into total double array
            switch (data_type)
            {
                case DataType.C:
                    ret_array = func.DataPoints.Select(x => x.C);
                    break;
                case DataType.Phi:
                    ret_array = func.DataPoints.Select(x => x.Phi);
                    break;
                case DataType.Cu:
                    ret_array = func.DataPoints.Select(x => x.Cu);
                    break;
                case DataType.GSI:
                    ret_array = func.DataPoints.Select(x => x.Gsi);
                    break;
                case DataType.mi:
                    ret_array = func.DataPoints.Select(x => x.Mi);
                    break;
                case DataType.D:
                    ret_array = func.DataPoints.Select(x => x.D);
                    break;
                case DataType.USC:
                    ret_array = func.DataPoints.Select(x => x.UCS);
                    break;
                // Unknown and any unmapped type throw here; the callers catch this and only log
                // it.
                default:
                    throw new ArgumentException("Unsupported data type");
            }
            // Materialised so that Build's count check and indexed access do not run the
            // projection again.
            return ret_array.ToList();
        }

        /// <summary>
        /// Extremes, mean, population standard deviation, count and a copy of the values.
        /// </summary>
        private static SummaryStatistics GetSummary(IList<double> values)
        {
            var summary = new SummaryStatistics();
            if (values == null || values.Count == 0)
                return summary;
            summary.data = new List<double>(values);
            summary.num_data = values.Count;
            summary.min = values.Min();
            summary.max = values.Max();
            summary.mean = values.Average();
            double mean = summary.mean;
            summary.stdv = Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / values.Count);
            return summary;
        }

        private static ContourRange CreateContourRangeFromPointValues(IList<double> point_values, int contour_intervals, ColourTable.BuiltInTable table)
        {
            SummaryStatistics point_sum = GetSummary(point_values);

            // Create a new colour table and contour range
            ColourTable colour_table = new ColourTable(table);
            // The range spans the observed minimum to maximum of the chosen values, so colours are
            // relative to this data set and not to any fixed scale.
            ContourRange range = new ContourRange(point_sum.min, point_sum.max, point_sum, colour_table, "")
            {
                IntervalCount = contour_intervals
            };

            return range;
        }

        private static ObservableCollection<string> GetDataTypes(DiscreteFunctionStrengthFunction.eDiscreteFunctionType func_type)
        {
            switch (func_type)
            {
                case DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_DRAINED:
                    return s_DrainedDataTypes;
                case DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_UNDRAINED:
                    return s_UndrainedDataTypes;
                case DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_HOEKBROWN:
                    return s_GeneralizedHoekBrownDataTypes;
                // The constructor does not catch this, so a function type outside these three
                // makes construction fail.
                default:
                    throw new ArgumentException("Unsupported data type");
            }
        }

        #endregion

        /// <summary>
        /// The ViewOptions object.
        /// </summary>
        public DiscreteFunctionPointSetViewOptions ViewOptions
        {
            get;
            private set;
        }

        public ViewOptionsBase ViewOptionsAsBase => ViewOptions;

        /// <summary>
        /// Public contour range on the entity - based off the summary statistics of the given discrete function strength function, and the type
        /// of data it uses.
        /// </summary>
        public ContourRange CRange { get; private set; }

        /// <param name="inquirer">
        /// Function inquirer to use to get associated functions. This will most like point to the CADProjectViewContext
        /// at this time, its purpose is to abstract this from unit testing.
        /// </param>
        public DiscreteFunctionPointSetView(GeometryNode selected_geometry, CADProjectViewContext context,
            ILabelFactory labelFactory, LORRAVIA.DiscreteFunctions.IFunctionInquirer inquirer = null) :
            base(selected_geometry, context, context, labelFactory, (devDept.Eyeshot.Entities.Entity)null)
        {
            // The node is assumed to be a DiscreteFunctionPointSetNode; any other node type fails
            // below with a null reference.
            DiscreteFunctionPointSetNode dfps_node = selected_geometry as DiscreteFunctionPointSetNode;

            // On project loaded:
            // - Plot needs to be updated if data is changed by the user
            // - FunctionLibrary could also be potentially set from finished state of point set generation procedure
            //   through selecting a different discrete function set ID. This is causing an issue where a new
            //   (expected) instance is created at  the time of this class eg. DiscreteFunctionStrengthView and points could show up
            //   at a different location due to changes to DiscreteFunction's mutable data by the other entity.

            // *The biggest issue here is modifying the function library - or using an old version of the public/global one.
            // One way to remedy this is to get a whole new instance of the FunctionLibrary/DiscreteFunction objects and set
            // everything to that on event, but that seems like a lot of work and usage of .NET resources for this general use case.
            // Surely something better exists to deal with global/non-global, cached copies and/or updating objects in the future.

            // One other way would be to simply find it in the function library earlier, and just deal with local changes unless
            // re-associated, which might be an option, but also requires more action/inaction from the user, which on some UI
            // systems can't always be guaranteed.
            FunctionLibrary func_lib = context.CADProject.GetFunctionLibrary();
            if (func_lib != null)
            {
                // When the function library is updated - this could signal a few different actions - a number of them involving modifying the
                // DiscreteFunction that this object created based off or relies upon.
                func_lib.PropertyChanged += FunctionLibrary_Changed;
            }

            ViewOptions = new DiscreteFunctionPointSetViewOptions();
            ViewOptions.FunctionType = dfps_node.Function.DiscreteFunctionType.GetDescription();
            // Choose the first data type to display
            ViewOptions.DataTypes = GetDataTypes(dfps_node.Function.DiscreteFunctionType);
            // The data type is set before ViewOptions.PropertyChanged is subscribed below, so this
            // assignment does not trigger a second rebuild.
            ViewOptions.DataType = ViewOptions.DataTypes.First();

            // The first build uses the per-function-type default from the map, not the string just
            // chosen, though the two name the same type for all three mapped types.
            BuildPointCloudEntity(GetDefautlDataType(dfps_node.Function));

            InitLegendArguments();
            UpdateLegend();

            ViewOptions.PropertyChanged += OnViewOptionPropertyChanged;

            // CRange stays null if the build failed or the type was Unknown; later handlers assume
            // it is set.
            if (CRange != null)
            {
                CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;
                CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
            }

            // [DependencyInjection]
            // Set the inquirer, which might be null - this will be handled gracefully when utilization is necessary at FunctionLibrary PropertyChanged callback.
            _inquirer = inquirer;
        }

        public override void detach()
        {
            base.detach();
            // The legend id must match the one used in DrawLegend, or this view's legend stays on
            // screen after detach.
            CADContext.CADViewContext.RemoveViewportLegend("point_data_viewport_legend_id");

            FunctionLibrary func_lib = CADContext.CADProject.GetFunctionLibrary();
            if (func_lib != null)
            {
                func_lib.PropertyChanged -= FunctionLibrary_Changed;
            }

            ViewOptions.PropertyChanged -= OnViewOptionPropertyChanged;

            // CRange is null when the first build failed or the data type was Unknown.
            if (CRange != null)
            {
                NullifyContourRange();
            }
        }

        #region On FunctionLibrary change helper methods
        /// <summary>
        /// Event handler for all FunctionLibrary changes. Currently the only listened event should be a signal that the DiscreteFunction list has changed.
        /// </summary>
        protected void FunctionLibrary_Changed(object sender, PropertyChangedEventArgs args)
        {
            // PointSet doesn't replace or rebind to a new function - it assumes DiscreteFunction doesn't change (more to a point, this DFPS doesn't 'know'
            // about when the DF or FunctionLibrary reloads). In this case, the actual DF is changed, and the right thing to do is refresh this View's
            // DF and other interesting props.
            if (args.PropertyName == "DiscreteFunctions")
            {
                DiscreteFunctionPointSetNode this_node = GeometryNode as DiscreteFunctionPointSetNode;
                DiscreteFunctionStrengthFunction this_function = this_node.Function;
                // A null inquirer gives null here, so the method returns early just as it does for
                // a deleted function.
                DiscreteFunctionStrengthFunction func_by_id = _inquirer?.InquiryDiscreteFunctionByID(CADContext.CADProject, this_function.UUID);
                if (func_by_id == null)
                {
                    // This FSF doesn't exist in the function library (deleted) - do nothing else, as the UI and proj file will indicate this with missing/deleted nodes.
                    return;
                }

                // Set the new objects to the node
                this_node.Function = func_by_id;
                // Rebind interesting props.
                ViewOptions.FunctionType = func_by_id.DiscreteFunctionType.GetDescription();
                ViewOptions.DataTypes = GetDataTypes(func_by_id.DiscreteFunctionType);
                // The handler is subscribed at this point, so this assignment can also fire
                // OnViewOptionPropertyChanged and cause a second colour update before the full
                // rebuild below.
                ViewOptions.DataType = ViewOptions.DataTypes.First();
                BuildPointCloudEntity(ConvertDiscreteFunctionTypeFromString(ViewOptions.DataType));

                UpdateLegend();
                RefreshViewport();
            }
        }
        #endregion

        #region Builder methods
        /// <summary>
        /// If rebuildContourRange is false, the existing CRange is reused, so the caller must make
        /// sure one exists. Failures are caught and only logged, so the old entity stays on screen.
        /// </summary>
        private void BuildPointCloudEntity(DataType data_type, bool rebuildContourRange = true)
        {
            try
            {
                if (data_type == DataType.Unknown)
                {
                    return;
                }
                DiscreteFunctionPointSetNode node = GeometryNode as DiscreteFunctionPointSetNode;
                DiscreteFunctionStrengthFunction dfsf = node.Function;
                IList<double> point_values = GetPointValues(dfsf, data_type);

                // The number of intervals the contour is divied into
                int contour_intervals = CRange == null ? CONTOUR_INTERVALS : CRange.IntervalCount;
                // Dark Rainbow preferred - this is the primary default contour range style - however, it can be changed by the user
                // via the property window
                ColourTable.BuiltInTable current_default = CRange == null ? TABLE_TYPE : CRange.ColourTable.BuiltinTable;

                // Instead of an if statement in the generation method per point, asbtract out here generally at the cost
                // of a small memory usage.
                if (rebuildContourRange)
                {
                    if (CRange != null)
                    {
                        // Detaches the handler from the old range before it is replaced. The new
                        // range built below gets the handler attached right after it is created.
                        NullifyContourRange();
                    }
                    CRange = CreateContourRangeFromPointValues(point_values, contour_intervals, current_default);
                    CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
                }

                // At this point we should have a new/generator contour range to either "build again" or update the existing points in the entity.
                PointCloudEntityBuilder builder = new PointCloudEntityBuilder(CRange, CADContext.CADProject.GeomGraph.BoxMin, CADContext.CADProject.GeomGraph.GlobalOffset, dfsf.PointColor, ViewOptions.DrawColourPoints);
                // Build the points - this time create a new entity or update on the existing one
                setViewedGeometryEntity(builder.Build(ViewedGeometry?.Entity as RFCFastPointCloud, dfsf, point_values, true));
            }
            catch (Exception e)
            {
                Console.WriteLine("Building point cloud failed. Reason: {0}", e.Message);
            }
        }

        /// <summary>
        /// Updates the contoured colours member of the current point cloud entity.
        /// This method is currently hard-coded to only handle being called when the data type of the point set is changed, so it
        /// always regenerates the NC array and precomposed colour arrays, getting ready to just set and update the colours member on
        /// the entity.
        ///
        /// The bool <paramref name="create_new_contour_range"/> is used to specify whether a new contour range is created from the current data type's values.
        /// </summary>
        private void UpdatePointCloudColours(bool create_new_contour_range = true)
        {
            // Done outside the try block, so a node that is not a point set node throws to the
            // caller.
            DiscreteFunctionStrengthFunction dfsf = (GeometryNode as DiscreteFunctionPointSetNode).Function;
            DataType current_data_type = ConvertDiscreteFunctionTypeFromString(ViewOptions.DataType);
            try
            {
                if (current_data_type == DataType.Unknown)
                {
                    return;
                }

                // Get the new values from the function
                IList<double> point_values = GetPointValues(dfsf, current_data_type);

                // If a new count range is specified - dispose of the old event handler and create a new one
                if (create_new_contour_range)
                {
                    // We should update the contour range to represent this new data type
                    CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;

                    int contour_intervals = CRange.IntervalCount;
                    ColourTable.BuiltInTable current_default = CRange.ColourTable.BuiltinTable;
                    CRange = CreateContourRangeFromPointValues(point_values, contour_intervals, current_default);

                    // At this point we should have a new/generator contour range to either "build again" or update the existing points in the entity.
                    PointCloudEntityBuilder builder = new PointCloudEntityBuilder(CRange, CADContext.CADProject.GeomGraph.BoxMin, CADContext.CADProject.GeomGraph.GlobalOffset, dfsf.PointColor, ViewOptions.DrawColourPoints);
                    // update_positions is left false, so only colours change; the positions from
                    // the last full build stay in place.
                    setViewedGeometryEntity(builder.Build(ViewedGeometry?.Entity as RFCFastPointCloud, dfsf, point_values));

                    // Save new colour
                    CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
                }
                else
                {
                    // We don't need to create a new contour range, simply save new colour on the points, given a new ContourRange mapping value to colour (or if the user wants default point colour vs contoured values while maintaining the same.)
                    PointCloudEntityBuilder builder = new PointCloudEntityBuilder(CRange, CADContext.CADProject.GeomGraph.BoxMin, CADContext.CADProject.GeomGraph.GlobalOffset, dfsf.PointColor, ViewOptions.DrawColourPoints);
                    setViewedGeometryEntity(builder.Build(ViewedGeometry?.Entity as RFCFastPointCloud, dfsf, point_values, true));
                }
                RefreshViewport();
            }
            catch (Exception e)
            {
                Console.WriteLine("Building point cloud failed. Reason: {0}", e.Message);
            }
        }

        private DataType ConvertDiscreteFunctionTypeFromString(string data_type_str)
        {
            if (string.IsNullOrEmpty(data_type_str))
            {
                return DataType.Unknown;
            }
            // Case-insensitive parsing is what lets strings such as "mi" and "Phi" from the lists
            // map to enum members.
            if (!Enum.TryParse(data_type_str, true, out DataType result))
            {
                return DataType.Unknown;
            }
            return result;
        }
        #endregion

        private void RefreshViewport()
        {
            // The entities are regenerated before the invalidate, so changed arrays or point size
            // show up on the next repaint.
            CADContext.ViewportLayout.Entities.Regen();
            CADContext.ViewportLayout.Invalidate();
        }

        protected override void updateViewedEntityVisibility()
        {
            base.updateViewedEntityVisibility();

            if (IsLegendArgumentsInited())
            {
                UpdateLegend();
            }
        }

        private bool IsLegendArgumentsInited()
        {
            return _legendArgs != null;
        }

        private void InitLegendArguments()
        {
            _legendArgs = new ViewportLegendDrawArgs()
            {
                title = GeometryNode.Name,
                subtitle = "",
                legendLength = 250,
                flipped = false,
                viewportAlignment = System.Drawing.ContentAlignment.TopLeft,
                startOffset = new System.Drawing.Point(35, 10)
            };
        }

        private void UpdateLegend()
        {
            DrawLegend();
        }

        private void DrawLegend()
        {
            CADProjectViewContext CADContext = this.CADContext;
            if (CADContext != null && CRange != null && _legendArgs != null)
            {
                CADContext.pointDataViewportLegendAssociatedNodeID = this.GeometryNode.UID.ToString();
                // Only one point data legend exists, shared by id; the associated node ID records
                // which view drew it last.
                CADContext.CADViewContext.UpdateViewportLegend("point_data_viewport_legend_id", CRange, _legendArgs);
                CADContext.CADViewContext.SetViewportLegendVisibleByID("point_data_viewport_legend_id", true);
            }
        }

        #region On ContourRange change methods
        /// <summary>
        /// Generic event handler for the ContourRange object (that this class owns/registers for everything).
        /// </summary>
        protected void ListenContourRangePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Ignore this if filtered out by the CR target type property - unless some arbitrary type happens to target this member... such type should be investigated.
            if (args.PropertyName == "ContourUpdate")
            {
                BuildPointCloudEntity(ConvertDiscreteFunctionTypeFromString(ViewOptions.DataType), false);
                RefreshViewport();
                UpdateLegend();
            }
        }
        #endregion

        #region On ViewOption change methods
        /// <summary>
        /// General event handler for the <see cref="ViewOptions"/> member.
        /// </summary>
        private void OnViewOptionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Listened properties are:
            // DrawColourPoints
            // PointSize
            // DataType
            if (args.PropertyName == nameof(DiscreteFunctionPointSetViewOptions.DrawColourPoints))
            {
                // Generate point cloud (may or may not have to rebuild contour range).
                UpdatePointCloudColours(false);
                UpdateLegend();
                return;
            }
            if (args.PropertyName == nameof(DiscreteFunctionPointSetViewOptions.PointSize))
            {
                // No entity needs to be re-generated, jsut update the Entity's point size member.
                ViewedGeometry.Entity.LineWeight = ViewOptions.PointSize;
                RefreshViewport();
                return;
            }
            if (args.PropertyName == nameof(DiscreteFunctionPointSetViewOptions.DataType))
            {
                UpdatePointCloudColours();
                UpdateLegend();
                return;
            }
        }
        #endregion

        /// <summary>
        /// Helper method to "null" out any contour-related objects.
        /// </summary>
        private void NullifyContourRange()
        {
            // Throws if CRange is null; callers check for null before calling.
            CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;
            CRange = null;
        }
    }
}
