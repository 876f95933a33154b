/*
 * Builds nodes and registers them in the CAD3D graph. Primitive, data and geometry-less nodes are
 * added directly to NodesWritable. Operation nodes are built over their input geometry nodes,
 * attached to those inputs and performed; on success the operation and its children are added, and
 * on failure the operation is detached and null is returned. Groups of additions are wrapped in
 * beginLongNodeListOperation and endLongNodeListOperation when getShouldBeginLongNodeListOperation
 * accepts the expected count. The surface, repair, remesh and simplify builders build, attach and
 * update lists through RFCBackgroundWorker.RunOnGUIIfPossible, and call perform on the calling
 * thread in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators.Map;

using LORRAVIA;
using LORRAVIA.StageFactors;
using Dallatix.RTree;

namespace LORRAVIA
{
    // the root of every CAD3D Tree must be a CAD3DNode
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection
    {
        /// <summary>
        /// Builds a water table surface from borehole groundwater readings and a
        /// WaterSurfaceOperationNode on top of it. The surface node is attached under
        /// application_node and added to the graph before the operation is performed. Returns null
        /// if there are no boreholes, no application node, or no borehole that gives a usable water
        /// elevation.
        /// </summary>
        public GeometryNode addWaterFromBorehole(ObservableCollection<BoreholeData> boreholes, BoreholeContainer container, BoreholeApplicationNode application_node)
        {
            // Checked before boreholes.First() is called further down, so that call always finds
            // an element.
            if (boreholes.Count <= 0 || application_node == null)
            {
                return null;
            }

            // The true flag is passed to SurfaceInterpolation to request the water interpolation
            // variant.
            bool isWater = true;
            SurfaceInterpolation surf_interp = new SurfaceInterpolation(container, isWater);

            // The water settings for the whole operation come from the first borehole only.
            var water_settings = boreholes.First().water_settings;

            // Create the point list
            List<Point3D> unfiltered_points = new List<Point3D>();
            // The elevation of each point depends on that borehole's groundwater method. The
            // variable is declared outside the loop, so a borehole whose method matches no branch
            // reuses the last value set.
            double wt_elev = 0;
            foreach (var borehole in boreholes)
            {
                // Dry boreholes add no point, so a set of all-dry boreholes reaches the empty
                // check below and returns null.
                if (borehole.gw_borehole_method == BoreholeData.GWBoreholeMethod.GW_BOREHOLE_DRY)
                    continue;
                else if (borehole.gw_borehole_method == BoreholeData.GWBoreholeMethod.GW_BOREHOLE_TOP)
                {
                    // The water table is taken at the ground surface of the borehole.
                    wt_elev = borehole.TopElevation;
                }
                else if (borehole.gw_borehole_method == BoreholeData.GWBoreholeMethod.GW_BOREHOLE_BOTTOM)
                {
                    // The water table is taken at the bottom of the borehole: the top elevation
                    // minus the summed layer thicknesses. Example: top 100 with layers 2.5 and 3.5
                    // gives 94.
                    double total_thickness = 0;
                    foreach (var layer in borehole.BoreholeLayers)
                    {
                        total_thickness += layer.Thickness;
                    }
                    wt_elev = borehole.TopElevation - total_thickness;
                }
                else if (borehole.gw_borehole_method == BoreholeData.GWBoreholeMethod.GW_BOREHOLE_ELEVATION)
                {
                    // The water table uses the elevation recorded explicitly on the borehole.
                    wt_elev = borehole.water_elevation;
                }
                // Each point uses the borehole's top X/Y position and the water elevation chosen
                // above as Z.
                unfiltered_points.Add(new Point3D(borehole.TopXCoord, borehole.TopYCoord, wt_elev));
            }
            if (unfiltered_points.Count == 0)
            {
                return null; // exit!
            }
            
            // Add the boreholes
            Point3D min_pt, max_pt;
            // The bounding box of the external shell limits where the interpolated surface may
            // extrapolate.
            BoundingBoxOfExternalShell(out min_pt, out max_pt);

            // Interpolates with extrapolation enabled, using the shell box as bounds.
            Entity surf_ent = surf_interp.MainInterpolation_BoreholeWater(unfiltered_points, is_extrapolate: true, box_min: min_pt, box_max: max_pt, doit: false);
            // A fresh GUID names the node. The surface is built with application_node as its owner
            // and then added as that node's child.
            GeometryNode surface = new BoreholeSurfaceNode(System.Guid.NewGuid().ToString(), "Borehole Water Table", null, surf_ent, application_node, null, null, this, false);
            // The role marks this node as a borehole surface.
            surface.Role = BOREHOLE_SURFACE_ROLE;
            application_node.addChild(surface);

            // Add the operation (now the surface node is properly attached to the application node)
            WaterSurfaceOperationNode opNode = new WaterSurfaceOperationNode(System.Guid.NewGuid().ToString(), "<water surface>", surface, water_settings, this, false);
            // The operation is attached to the surface before perform runs, so perform sees its
            // input surface.
            surface.attachOperation(opNode);

            // Add it
            bool in_llo = getShouldBeginLongNodeListOperation(3);
            if (in_llo)
            {
                beginLongNodeListOperation();
            }
            // The surface is added whether or not perform succeeds, so it stays in the graph even
            // when the operation fails.
            NodesWritable.Add(surface);
            if (opNode.perform()) // update only after things were made
            {
                // After a successful perform, the input surface is hidden, and the operation and
                // each of its children are added to the list.
                surface.IsVisibleOverride = false;
                NodesWritable.Add(opNode);
                foreach (CAD3DNode child in opNode.Children)
                {
                    NodesWritable.Add(child);
                }
            }
            else
            {
                // On failure, only the operation link is undone; the surface stays attached to
                // application_node and in the node list.
                surface.detachOperation(opNode);
            }
            if (in_llo)
            {
                // Closes the grouping only if it was opened above, so begin and end calls stay
                // paired.
                endLongNodeListOperation();
            }

            return surface;
        }

        /// <summary>
        /// Registers a point set node for a discrete strength function. The function's UUID is used
        /// as the node ID, so each function maps to one node and repeated calls for the same
        /// function do nothing.
        /// </summary>
        public void CreateNewDiscreteFunctionNode(DiscreteFunctionStrengthFunction func)
        {
            if (func == null || hasNode(func.UUID)) return;
            DiscreteFunctionPointSetNode new_node = new DiscreteFunctionPointSetNode(func.UUID, func.Name, origEnt: null, cleanEnt: null, graph: this, func: func);
            NodesWritable.Add(new_node);
        }
        public void RemoveDiscreteFunctionNode(DiscreteFunctionStrengthFunction func)
        {
            // Looks up the node by the same UUID used at creation. Null functions and unknown IDs
            // are ignored.
            if (func == null || !hasNode(func.UUID)) return;
            var node = getGraphGeometryNodeFromID(func.UUID) as GeometryNode;
            NodesWritable.Remove(node);
        }

        // Implements the static class accessor for IsNonDeletablePiece
        public static bool GetIsNonDeletablePiece(DependencyObject obj)
        {
            // A null object reads as deletable (false) rather than throwing.
            if (obj == null)
                return false;
            return (bool)obj.GetValue(IsNonDeletablePieceProperty);
        }
        public static void SetIsNonDeletablePiece(DependencyObject obj, bool isNonDeletablePiece)
        {
            // Unlike the getter, the setter has no null guard.
            obj.SetValue(IsNonDeletablePieceProperty, isNonDeletablePiece);
        }
        private static void OnIsNoneDeletablePieceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            //A callback in case you need to do additional work when the piece (GeometryNode) is locked or changed.
        }

        //The message that is fired when an attempt to delete is made on a non-deletable piece
        public static string GetNonDeletableMessage(DependencyObject obj)
        {
            // A null object yields an empty message rather than throwing.
            if (obj == null)
                return "";
            return (string)obj.GetValue(NonDeletableMessageProperty);
        }
        public static void SetNonDeletableMessage(DependencyObject obj, string message)
        {
            obj.SetValue(NonDeletableMessageProperty, message);
        }
        private static void OnNonDeletableMessageChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hook that derived graphs can override to handle child nodes found invalid; this base
        /// version does nothing.
        /// </summary>
        public virtual void PostProcessInvalidChildNodesCleanUp(IEnumerable<CAD3DNode> invalidChildNodes)
        { }

        #region Creating GeomNode

        // ***** Creates operation *****
        // uses default role
        public virtual PrimitiveGeomNode addPrimitive(Entity origEnt, Entity cleanEnt, string name,
                                                      string role, PropertyData appliedProperty,
                                                      bool requiresSubEntities, bool initializeLater,
                                                      PrimitiveParameters parameters = null)
        {
            // Overload without a label; it forwards to the main overload with a null LabelModel.
            return addPrimitive(origEnt, cleanEnt, name, role, appliedProperty, null, requiresSubEntities, initializeLater, parameters);
        }

        /// <summary>
        /// Creates a primitive geometry node with a new GUID. The name is made unique through
        /// NodeNames under that GUID. The role and the applied property (for every stage) are set
        /// before the node is added to the list.
        /// </summary>
        public virtual PrimitiveGeomNode addPrimitive(Entity origEnt, Entity cleanEnt, string name,
                                                      string role, PropertyData appliedProperty, LabelModel label,
                                                      bool requiresSubEntities, bool initializeLater,
                                                      PrimitiveParameters parameters = null)
        {
            // shouldn't check HasChildren here because if all children of node A get deleted and a primitive child is added,
            // need this to know to add primitive to tree!
            PrimitiveGeomNode primNode = null;
            string uid = System.Guid.NewGuid().ToString();
            // NodeNames registers the name under the uid and may change it so that it does not
            // clash with existing names; the possibly changed name is the one used.
            string saneName = NodeNames.AddOrMakeUniqueName(uid, name);
            primNode = new PrimitiveGeomNode(uid, saneName, origEnt, cleanEnt, label, this, requiresSubEntities, initializeLater, parameters);
            primNode.Role = role;
            primNode.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(primNode);
            return primNode;
        }

        /// <summary>
        /// Wraps already loaded point cloud samples (X, Y, Z plus a value in W) and their filter
        /// range in a terrain model node. The role and unit are set before the node is added, so
        /// the list only receives a fully set-up node.
        /// </summary>
        public virtual DigitalTerrainModelNode addPointCloudData(Point4D[] unfilteredLocationsAndValues, double filteredMin, double filteredMax,
                                                                 string nodeName, string dataTitle, string dataType,
                                                                 DateTime? startDate, DateTime? endDate, string unit)
        {
            DigitalTerrainModelNode dtmNode = new DigitalTerrainModelNode(System.Guid.NewGuid().ToString(), nodeName, this,
                                                                          unfilteredLocationsAndValues, filteredMin, filteredMax, dataTitle, dataType,
                                                                          startDate, endDate);
            dtmNode.Role = POINT_CLOUD_SURFACE_DATA_ROLE;
            dtmNode.Unit = unit;
            NodesWritable.Add(dtmNode);
            return dtmNode;
        }
        /// <summary>
        /// Adds a seismic data node under a new GUID. Unlike the point cloud builders, no role is
        /// assigned here.
        /// </summary>
        public virtual SeismicDataNode addSeismicPointData(string nodeName, SeismicData nodeData)
        {
            SeismicDataNode dtmNode = new SeismicDataNode(System.Guid.NewGuid().ToString(), nodeName, this, nodeData);
            NodesWritable.Add(dtmNode);
            return dtmNode;
        }
        /// <summary>
        /// Reads comma-separated sensor files into one point-with-value data node. Each file gives
        /// one location, from the X, Y, Z columns of its first data row, and one value, from column
        /// 5 of its last row. So location i and value i come from the same file.
        /// </summary>
        public virtual DigitalTerrainModelNode addSensemetricsData(string[] files, string name)
        {
            // Start and end dates stay null until the first file has been read. They then widen to
            // the earliest start and latest end across all files.
            string dataTitle = "Sensemetrics Data";
            string dataType = null;
            DateTime? startDate = null, endDate = null;
            List<Point3D> unfilteredNodeLocations = new List<Point3D>();
            List<double> unfilteredNodeValues = new List<double>();

            foreach (string f in files)
            {
                string fileName = Path.GetFileNameWithoutExtension(f);
                // Each file is opened read-only through the Alphaleonis long-path file API and
                // closed when the using block ends.
                using (var reader = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(f, FileMode.Open, FileAccess.Read)))
                {
                    DateTime? fileStartDate = null, fileEndDate = null;
                    // The first line is the header. Only the first file's header sets the data
                    // type, from its sixth column (index 5).
                    string[] header = reader.ReadLine().Split(',');
                    if (dataType == null)
                    {
                        dataType = header[5];
                    }

                    // A do-while reads at least one row after the header. A file that has only a
                    // header line therefore gets a null from ReadLine.
                    do
                    {
                        // read in row
                        string[] inputRow = reader.ReadLine().Split(',');

                        // Only the first data row of a file sets the file's start date and
                        // contributes a location.
                        if (!fileStartDate.HasValue)
                        {
                            // Column 1 holds a date part and a time part separated by a space. The
                            // date part is split on '-' into year, month and day, and the time
                            // part is split on ':' into hour, minute and second.
                            string[] subStrings1 = inputRow[1].Split(' ');
                            string[] inputDateRow = subStrings1[0].Split('-');
                            int year = Convert.ToInt32(inputDateRow[0]);
                            int month = Convert.ToInt32(inputDateRow[1]);
                            int day = Convert.ToInt32(inputDateRow[2]);
                            string[] inputTimeRow = subStrings1[1].Split(':');
                            int hour = Convert.ToInt32(inputTimeRow[0]);
                            int minute = Convert.ToInt32(inputTimeRow[1]);
                            int second = Convert.ToInt32(inputTimeRow[2]);
                            fileStartDate = new DateTime(year, month, day, hour, minute, second);

                            Point3D newPoint = new Point3D();
                            newPoint.X = Convert.ToDouble(inputRow[2]);
                            newPoint.Y = Convert.ToDouble(inputRow[3]);
                            newPoint.Z = Convert.ToDouble(inputRow[4]);
                            unfilteredNodeLocations.Add(newPoint);
                        }

                        // Only the row read when the stream reaches its end sets the end date and
                        // contributes the value. For a file with one data row, that row gives the
                        // location, the value and both dates.
                        if (reader.EndOfStream)
                        {
                            string[] subStrings2 = inputRow[1].Split(' ');
                            string[] inputDateRow = subStrings2[0].Split('-');
                            int year = Convert.ToInt32(inputDateRow[0]);
                            int month = Convert.ToInt32(inputDateRow[1]);
                            int day = Convert.ToInt32(inputDateRow[2]);
                            string[] timeString = subStrings2[1].Split(':');
                            int hour = Convert.ToInt32(timeString[0]);
                            int minute = Convert.ToInt32(timeString[1]);
                            int second = Convert.ToInt32(timeString[2]);
                            fileEndDate = new DateTime(year, month, day, hour, minute, second);
                            // Column 5 is the measured value that becomes W of the point.
                            double newValue = Convert.ToDouble(inputRow[5]);
                            unfilteredNodeValues.Add(newValue);
                        }

                    } while (!reader.EndOfStream);
                    reader.Close();

                    // Update bounding dates
                    if (!startDate.HasValue)
                    {
                        // The first file sets both bounds directly.
                        startDate = fileStartDate;
                        endDate = fileEndDate;
                    }
                    else
                    {
                        TimeSpan startCheck = startDate.Value.Subtract(fileStartDate.Value);
                        startCheck = startCheck.Duration();

                        TimeSpan endCheck = endDate.Value.Subtract(fileEndDate.Value);
                        endCheck = endCheck.Duration();

                        // Later files widen the range: an earlier start or a later end replaces
                        // the stored bound.
                        if (fileStartDate.Value < startDate.Value)
                            startDate = fileStartDate;
                        if (fileEndDate.Value > endDate.Value)
                            endDate = fileEndDate;
                    }
                }
            }
            // triangulate to get triangulated net
            UtilityEx.Triangulate(unfilteredNodeLocations, Mesh.natureType.Smooth);
            // Locations and values are paired by index into 4D points, with the value in W.
            Point4D[] locationsAndValues = new Point4D[unfilteredNodeLocations.Count];
            for (int i = 0; i < unfilteredNodeLocations.Count; i++)
            {
                locationsAndValues[i] = new Point4D(unfilteredNodeLocations[i].X, unfilteredNodeLocations[i].Y, unfilteredNodeLocations[i].Z, unfilteredNodeValues[i]);
            }

            // This constructor takes no filter range, unlike the one used in addPointCloudData.
            DigitalTerrainModelNode dtmNode = new DigitalTerrainModelNode(System.Guid.NewGuid().ToString(), name, this,
                                                                          locationsAndValues, dataTitle, dataType, startDate, endDate);
            // Uses the same point cloud role as addPointCloudData.
            dtmNode.Role = POINT_CLOUD_SURFACE_DATA_ROLE;
            NodesWritable.Add(dtmNode);
            return dtmNode;
        }

        // ***** Creates operation node *****

        /// <summary>
        /// Similar to AddXXXXXOperation in SolidModel. Instead of CAD3DNode requirements, everything in here is currently separated
        /// into typed parameters.
        /// 
        /// Top of this heirarchy is right now focused on geometry processing operation nodes, which are not like transform or boolean
        /// operations because they need the graph to be created.
        /// 
        /// If the operation isn't supported or there's some other issue, passed-in value of null will be returned
        /// </summary>
        public T addGeomProcOperationNode<T>(T op, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) where T : OperationNode
        {
            // A null operation, such as one whose construction failed in the caller, returns null
            // without any other work.
            if (op == null)
                return null;

            // Connects the progress update handler between the worker and the processing args
            // before perform runs.
            gpa?.AddRemoveProgressUpdateHandler(bw, null);

            // Event handler for time reports
            bw?.EventTimer?.Reset();
            // The timer is reset and progress set to 0 so that the elapsed time reported
            // afterwards covers only perform.
            bw?.ReportProgress(0, "Begin");
            bool performed = op.perform();
            // The time report is appended as a line to the args' message when both the report and
            // the args exist.
            string reportTime = bw?.EventTimer?.Report(false, true);
            if (!string.IsNullOrEmpty(reportTime) && gpa != null)
                gpa.Msg?.Update(reportTime + '\n');

            // Failure returns null. The caller's operation node is not detached or removed here.
            if (!performed)
                return null;
            return op;
        }

        // ***** SplitOperationNode *****
        public LeanExternalSplitterNode addLeanExternalSplit(string newLeanExternalSplitterNodeUID, IList<GeometryNode> toSplit,
                                                             IDNodeLightMap internalNodes, ListChanges<CAD3DNode> nodeIndexInList)
        {
            // Builds an external splitter under the given UID, performs it first, and only then
            // links and registers it. A failed perform returns null with nothing attached or
            // added.
            LeanExternalSplitterNode extension_operation = null;

            LeanExternalSplitterNode opNode = new LeanExternalSplitterNode(newLeanExternalSplitterNodeUID, "<external split>", toSplit, internalNodes, this);
            if (opNode.perform())
            {
                // The expected count is the operation itself plus each child.
                bool in_llo = getShouldBeginLongNodeListOperation(1 + opNode.Children.Count);
                if (in_llo)
                {
                    beginLongNodeListOperation();
                }
                if (opNode.Parents != null)
                {
                    // Links the operation to each geometry parent it holds; parents that are not
                    // GeometryNode are skipped.
                    foreach (GeometryNode gn in opNode.Parents.OfType<GeometryNode>())
                    {
                        gn.attachOperation(opNode);
                    }
                }
                // Records Nodes.Count, taken before each add, with the node, so the change list
                // knows the position each node is added at.
                nodeIndexInList.ChangeListWithAdd(opNode,Nodes.Count);
                NodesWritable.Add(opNode);
                if (opNode.Children != null)
                {
                    foreach (GeometryNode child in opNode.Children.OfType<GeometryNode>())
                    {
                        // Each geometry child is recorded and added the same way, in child order,
                        // right after the operation.
                        nodeIndexInList.ChangeListWithAdd(child, Nodes.Count);
                        NodesWritable.Add(child);
                    }
                }
                if (in_llo)
                {
                    endLongNodeListOperation();
                }
                extension_operation = opNode;
            }

            return extension_operation;
        }
        /// <summary>
        /// Builds the extension operation on the GUI thread when possible, then performs it through
        /// addGeomProcOperationNode. The result is null if perform fails.
        /// </summary>
        public ExternalExtensionNode addExtensionToExternal(GeometryNode extension, bool trim, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            ExternalExtensionNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new ExternalExtensionNode(System.Guid.NewGuid().ToString(), "<add to external>",
                extension, trim, this, gpa, bw), bw);
            return addGeomProcOperationNode(op, gpa, bw );
        }
        /// <summary>
        /// Builds a copy operation on a profile, attaches it, performs it, and registers the
        /// operation and all copies. A failed perform detaches the operation and returns null.
        /// </summary>
        public CopyNode addCopy(GeometryNode profile, CAD3DGraph graph, bool twoD, Point3D firstPoint, Point3D secondPoint, Vector3D firstVector, Vector3D secondVector, int firstCopies, int secondCopies, double firstSpacing, double secondSpacing)
        {
            CopyNode cNode = null;
            CopyNode oNode = new CopyNode(System.Guid.NewGuid().ToString(), "<copy>", profile, graph, firstPoint, secondPoint, firstVector, secondVector, firstCopies, secondCopies, firstSpacing, secondSpacing, twoD);
            profile.attachOperation(oNode);

            // Expected additions for the grouping decision. In 2D, 2 and 3 copies give 1 + 3 × 4 =
            // 13; in 1D, 2 copies give 1 + 2 + 1 = 4.
            int nodes = 1;
            if (twoD)
                nodes = nodes + ((firstCopies + 1) * (secondCopies + 1));
            else
                nodes = nodes + firstCopies + 1;

            // The grouping is opened before perform, so it also covers perform.
            bool in_llo = getShouldBeginLongNodeListOperation(nodes);
            if (in_llo)
            {
                beginLongNodeListOperation();
            }
            if (oNode.perform())
            {
                NodesWritable.Add(oNode);
                foreach (GeometryNode child in oNode.Children)
                {
                    NodesWritable.Add(child);
                }
                cNode = oNode;
            }
            else
            {
                // Undoes the attach made before perform, so the profile carries no failed
                // operation.
                profile.detachOperation(oNode);
            }
            if (in_llo)
            {
                endLongNodeListOperation();
            }
            return cNode;
        }

        /// <summary>
        /// Same flow as addCopy, but builds a CreateComponentsOperationNode over the original node
        /// and uses the same "&lt;copy&gt;" name.
        /// </summary>
        public CreateComponentsOperationNode addCreateComponents(GeometryNode original, CAD3DGraph graph, bool twoD, Point3D firstPoint, Point3D secondPoint, Vector3D firstVector, Vector3D secondVector, int firstCopies, int secondCopies, double firstSpacing, double secondSpacing)
        {
            CreateComponentsOperationNode cNode = null;
            CreateComponentsOperationNode oNode = new CreateComponentsOperationNode(System.Guid.NewGuid().ToString(), "<copy>", original, graph, firstPoint, secondPoint, firstVector, secondVector, firstCopies, secondCopies, firstSpacing, secondSpacing, twoD);
            original.attachOperation(oNode);

            // The count formula matches addCopy: one for the operation plus the product of (copies
            // + 1) in 2D, or copies + 1 in 1D.
            int nodes = 1;
            if (twoD)
                nodes = nodes + ((firstCopies + 1) * (secondCopies + 1));
            else
                nodes = nodes + firstCopies + 1;

            bool in_llo = getShouldBeginLongNodeListOperation(nodes);
            if (in_llo)
            {
                beginLongNodeListOperation();
            }
            if (oNode.perform())
            {
                NodesWritable.Add(oNode);
                foreach (GeometryNode child in oNode.Children)
                {
                    NodesWritable.Add(child);
                }
                cNode = oNode;
            }
            else
            {
                // On failure the original node is detached from the operation and null is
                // returned.
                original.detachOperation(oNode);
            }
            if (in_llo)
            {
                endLongNodeListOperation();
            }
            return cNode;

        }

        // ***** discard operation *****
        // this is used as a fast pre-check to see if something can be discarded.
        // derived classes can add to this (i.e. the division graph)
        public virtual bool canDiscardFast(GeometryNode gn, out string errMsg)
        {
            // A node can be discarded only if it is non-null, has no children and has the
            // construction role. A null node gets the "used for other purposes" message.
            bool retVal = false;
            if (gn != null && !gn.Children.Any())
            {
                if (gn.Role == CONSTRUCTION_ROLE)
                {
                    retVal = true;
                    errMsg = null;
                }
                else { errMsg = "The entity's Role is not Construction."; }
            }
            else { errMsg = "The entity is being used for other purposes."; }
            return retVal;
        }
        public virtual bool canDiscardComplete(GeometryNode gn, out string errMsg)
        {
            // Adds a graph-wide check on top of the fast one: any section cut node in the graph
            // blocks a discard. Overrides may add more conditions.
            bool retVal = canDiscardFast(gn, out errMsg);
            if (retVal)
            {
                if (Nodes.Any(n => n is SectionCutNode))
                {
                    retVal = false;
                    errMsg = "There is a Section Cut in the model.";
                }
            }
            return retVal;
        }
        /// <summary>
        /// Replaces a node with a discarded operation when canDiscardComplete allows it. The node's
        /// applied properties and role before the discard are returned so the caller can restore
        /// them. On refusal or failure the method returns nulls, and errMsg holds the reason when
        /// the checks refuse.
        /// </summary>
        public DiscardedOperationNode addDiscard(GeometryNode toDiscard, CAD3DGraph graph, out StageDictionary<PropertyData> oldAppliedProperties, out string oldRole, out string errMsg)
        {
            DiscardedOperationNode cNode = null;
            oldAppliedProperties = null;
            oldRole = null;

            if (canDiscardComplete(toDiscard, out errMsg))
            {
                DiscardedOperationNode oNode = new DiscardedOperationNode(System.Guid.NewGuid().ToString(), "<discard>", toDiscard, graph);
                // The operation is returned even if perform fails; only the outputs and the
                // attachment tell the caller whether it succeeded.
                cNode = oNode;
                toDiscard.attachOperation(oNode);
                // A copy of the applied properties is taken before perform, so later changes to
                // the node do not alter the saved values.
                oldAppliedProperties = new StageDictionary<PropertyData>(toDiscard.AppliedProperties);
                oldRole = toDiscard.Role;

                if (oNode.perform())
                {
                    NodesWritable.Add(oNode);
                    // Single requires exactly one child and throws otherwise.
                    NodesWritable.Add(oNode.Children.Single());
                }
                else
                {
                    // On failure the node is detached and the saved values are cleared, so the
                    // caller has nothing to restore.
                    toDiscard.detachOperation(oNode);
                    oldAppliedProperties = null;
                    oldRole = null;
                }
            }

            return cNode;
        }

        // GeometryLessNode addition
        public GeometryLessNode addGeometryLess(string name)
        {
            ///create new uid and set the name
            string uid = System.Guid.NewGuid().ToString();
            // The name is registered under the new uid and made unique, as in addPrimitive.
            string saneName = NodeNames.AddOrMakeUniqueName(uid, name);
            
            GeometryLessNode gNode = new GeometryLessNode(uid, saneName, this);
            NodesWritable.Add(gNode);
            return gNode;
        }

        // ***** clean up operation node *****
        public virtual GeomCleanupNode addCleanedUpGeom(List<GeometryNode> originalNodes, Entity cleanGeom, string role)
        {
            // Builds a cleanup operation over several nodes that produces one cleaned geometry
            // with the given role.
            GeomCleanupNode cNode = null;
            GeomCleanupNode oNode = new GeomCleanupNode(System.Guid.NewGuid().ToString(), "<cleanup>", originalNodes, cleanGeom, role, this);


            // Every original node is attached before perform, and each is detached again if
            // perform fails.
            foreach (GeometryNode originalNode in originalNodes)
                originalNode.attachOperation(oNode);

            if (oNode.perform())
            {
                NodesWritable.Add(oNode);
                // Only the first child is added, as the cleanup's single output.
                NodesWritable.Add(oNode.Children[0]);

                cNode = oNode;
            }
            else
            {
                foreach (GeometryNode originalNode in originalNodes)
                    originalNode.detachOperation(oNode);
            }

            return cNode;
        }

        // ***** surface from contours operation node *****
        // performs addition & adds nodes/operation if opeation.perform() succeeds
        public virtual SurfaceFromContoursOperationNode addSurfaceFromContours(List<GeometryNode> originalNodes, Entity cleanGeom, bool addEdge, double minFilterDist, double maxFilterDist, 
                                                                               RFCBackgroundWorker bw, IV1BCMesher mesher)
        {

            // Null or empty input, or a missing mesher, returns null before any node is built or
            // attached.
            SurfaceFromContoursOperationNode retVal = null;
            if (originalNodes == null || !originalNodes.Any())
                return retVal;
            if (mesher == null)
                return retVal;

            // Construction and attachment run on the GUI thread when possible, because attaching
            // changes nodes shown in the UI.
            RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                retVal = new SurfaceFromContoursOperationNode(System.Guid.NewGuid().ToString(), "<Surface Construction>",
                                                          originalNodes, cleanGeom, addEdge, minFilterDist, maxFilterDist, bw, mesher, this);
                // don't want to get the event loop suspended, so we begin it outside
                beginLongNodeListOperation();
                // move the GeomNode under the op so the op has all "input" geometry nodes (needed to creature operational node's name)
                foreach (GeometryNode originalNode in originalNodes)
                    (getNodeFromID(originalNode.UID) as GeometryNode).attachOperation(retVal);
                // The grouping covers only the attach loop and is closed before perform runs.
                endLongNodeListOperation(); // don't want this in the way of the repair op
            }, bw);

            // perform will send events to the UI's thread and wait for a response; if we are in such an event handler we blocked
            // the event loop so we "postpone" this call until the event loop is no longer running
            bool performed = retVal.perform();
            // Registering or rolling back runs on the GUI thread again after perform, so node list
            // changes happen there.
            RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                if (performed)
                {
                    NodesWritable.Add(retVal);
                    foreach (GeometryNode child in retVal.Children)
                    {
                        NodesWritable.Add(child);
                    }
                }
                else
                {
                    // On failure each input is detached and null is returned.
                    foreach (GeometryNode originalNode in originalNodes)
                        originalNode.detachOperation(retVal);
                    retVal = null;
                }
            }, bw);

            return retVal;
        }

        /// <summary>
        /// Same three-phase flow as addSurfaceFromContours, building the surface from points with
        /// the chosen interpolation, resolution and simplification settings. Only null or empty
        /// input nodes cause an early null return.
        /// </summary>
        public virtual SurfaceFromPointsOperationNode addSurfaceFromPoints(List<GeometryNode> originalNodes, List<Point3D> points, Entity cleanGeom, bool interpolateOn, bool extrapolateOn, SurfaceInterpolationMethod interpMethod, SurfaceResolutionType resolutionType, PointCloudSimplificationParameters pcSimplification, RFCBackgroundWorker bw)
        {
            SurfaceFromPointsOperationNode retVal = null;
            if (originalNodes == null || !originalNodes.Any())
                return retVal;

            // Inputs are looked up by UID in this graph before the operation is attached to them.
            RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                retVal = new SurfaceFromPointsOperationNode(System.Guid.NewGuid().ToString(), "<Surface Construction>",
                                                          originalNodes, points, cleanGeom, interpolateOn, extrapolateOn, interpMethod, resolutionType, pcSimplification, bw, this);
                // don't want to get the event loop suspended, so we begin it outside
                beginLongNodeListOperation();
                // move the GeomNode under the op so the op has all "input" geometry nodes (needed to creature operational node's name)
                foreach (GeometryNode originalNode in originalNodes)
                    (getNodeFromID(originalNode.UID) as GeometryNode).attachOperation(retVal);
                endLongNodeListOperation(); // don't want this in the way of the repair op
            }, bw);

            // perform will send events to the UI's thread and wait for a response; if we are in such an event handler we blocked
            // the event loop so we "postpone" this call until the event loop is no longer running
            bool performed = retVal.perform();
            // On success the operation and each child are added; otherwise the inputs are detached
            // and the result is null.
            RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                if (performed)
                {
                    NodesWritable.Add(retVal);
                    foreach (GeometryNode child in retVal.Children)
                    {
                        NodesWritable.Add(child);
                    }
                }
                else
                {
                    foreach (GeometryNode originalNode in originalNodes)
                        originalNode.detachOperation(retVal);
                    retVal = null;
                }
            }, bw);

            return retVal;
        }

        // ***** repair node *****
        // performs addition & adds nodes/operation if opeation.perform() succeeds
        // can return null if the proposed nodes list is null or empty
        public virtual GeometryRepairOperationNode addGeometryRepair(GeometrySettings geometrySettings, IList<EntityToFix> toFix, RFCBackgroundWorker bw)
        {
            // Builds a repair operation over the nodes behind the entities to fix. Null or empty
            // input returns null without touching the progress reporter.
            GeometryRepairOperationNode retVal = null;
            if( toFix != null && toFix.Any() )
            {
                bw?.EventTimer?.Reset();
                // The timer is reset and progress set to 0 before the input nodes are collected
                // and the operation is built.
                bw?.ReportProgress(0, "Initializing...");

                // Several entities can share a node ID, so the set keeps each node once and each
                // gets one attachment. Example: three entities on two nodes give two attachments.
                HashSet<GeometryNode> originalNodes = new HashSet<GeometryNode>();
                // need this to move the original nodes under this operation
                foreach( EntityToFix etf in toFix )
                {
                    GeometryNode gn = getNodeFromID(etf.ID) as GeometryNode;
                    if (!originalNodes.Contains(gn))
                        originalNodes.Add(gn);
                }

                // Construction and attachment run on the GUI thread; perform then runs on the
                // calling thread.
                RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                    retVal = new GeometryRepairOperationNode(System.Guid.NewGuid().ToString(), "<repair>",
                                                             geometrySettings, toFix, true, this, bw);
                    // move the GeomNode under the op so the op has all "input" geometry nodes (needed to creature operational node's name)
                    foreach (GeometryNode originalNode in originalNodes)
                        originalNode.attachOperation(retVal);
                }, bw);

                // perform will send events to the UI's thread and wait for a response; if we are in such an event handler we blocked
                // the event loop so we "postpone" this call until the event loop is no longer running
                bool performed = retVal.perform();
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    if (performed)
                    {
                        NodesWritable.Add(retVal);
                        foreach (GeometryNode child in retVal.Children)
                        {
                            NodesWritable.Add(child);
                        }
                    }
                    else
                    {
                        // The same set of nodes is detached on failure, so every attach made above
                        // is undone.
                        foreach (GeometryNode originalNode in originalNodes)
                            originalNode.detachOperation(retVal);
                        retVal = null;
                    }
                }, bw);
            }
            return retVal;
        }

        // ***** repair all op node *****
        // can return null if the proposed nodes list is null or empty
        public virtual GeometryRemeshAndRepairAllOperationNode addGeometryRemeshAndRepairAll(GeometrySettings geometrySettings, IList<EntityToFix> toFix, RFCBackgroundWorker bw)
        {
            // Same flow as addGeometryRepair, but the operation remeshes and repairs. Null or
            // empty input returns null.
            GeometryRemeshAndRepairAllOperationNode retVal = null;
            if( toFix != null && toFix.Any() )
            {
                bw?.EventTimer?.Reset();
                bw?.ReportProgress(0, "Initializing...");

                // Attachment goes through each entity's ID without removing duplicates, so
                // entities sharing a node attach to it once per entity.
                RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                    retVal = new GeometryRemeshAndRepairAllOperationNode(System.Guid.NewGuid().ToString(), "<remesh_and_repair>",
                                                             geometrySettings, toFix, true, this, bw);
                    // move the GeomNode under the op so the op has all "input" geometry nodes (needed to creature operational node's name)
                    foreach (EntityToFix etf in toFix)
                        (getNodeFromID(etf.ID) as GeometryNode).attachOperation(retVal);
                }, bw);

                // perform will send events to the UI's thread and wait for a response; if we are in such an event handler we blocked
                // the event loop so we "postpone" this call until the event loop is no longer running
                bool performed = retVal.perform();
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    if (performed)
                    {
                        NodesWritable.Add(retVal);
                        foreach (GeometryNode child in retVal.Children)
                        {
                            NodesWritable.Add(child);
                        }
                    }
                    else
                    {
                        // Rollback walks the same entity list as the attach loop, giving one
                        // detach per attach.
                        foreach (EntityToFix etf in toFix)
                            (getNodeFromID(etf.ID) as GeometryNode).detachOperation(retVal);
                        retVal = null;
                    }
                }, bw);
            }
            return retVal;
        }

        public virtual SimplifyTriangulationOperationNode addSimplifyTriangulation(GeometrySettings geometrySettings, IList<EntityToFix> toFix, RFCBackgroundWorker bw)
        {
            // Same flow as addGeometryRemeshAndRepairAll, producing a triangulation-simplifying
            // operation. Null or empty input returns null.
            SimplifyTriangulationOperationNode retVal = null;
            if (toFix != null && toFix.Any())
            {
                bw?.EventTimer?.Reset();
                bw?.ReportProgress(0, "Initializing...");

                // The operation is built and attached to each entity's node on the GUI thread
                // before perform.
                RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                    retVal = new SimplifyTriangulationOperationNode(System.Guid.NewGuid().ToString(), "<simplify_triangulation>",
                                                             geometrySettings, toFix, true, this, bw);
                    // move the GeomNode under the op so the op has all "input" geometry nodes (needed to creature operational node's name)
                    foreach (EntityToFix etf in toFix)
                        (getNodeFromID(etf.ID) as GeometryNode).attachOperation(retVal);
                }, bw);

                // perform will send events to the UI's thread and wait for a response; if we are in such an event handler we blocked
                // the event loop so we "postpone" this call until the event loop is no longer running
                bool performed = retVal.perform();
                // Registration or rollback runs back on the GUI thread once perform has returned.
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    if (performed)
                    {
                        NodesWritable.Add(retVal);
                        foreach (GeometryNode child in retVal.Children)
                        {
                            NodesWritable.Add(child);
                        }
                    }
                    else
                    {
                        // On failure the operation is detached from each entity's node and null is
                        // returned.
                        foreach (EntityToFix etf in toFix)
                            (getNodeFromID(etf.ID) as GeometryNode).detachOperation(retVal);
                        retVal = null;
                    }
                }, bw);
            }
            return retVal;
        }

        #endregion

    }
}
