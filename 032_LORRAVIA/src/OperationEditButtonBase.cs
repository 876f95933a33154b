/*
 * Provides a button that edits the operation node in its DataContext in place, through a modeless
 * window matched to the node's kind. The button enables itself only when the active document view
 * is a CADDocumentViewModel and the node is of an editable kind. It re-checks this when any of its
 * three dependency properties change, and when the child collections of a TransformationNode data
 * context's children change. On click, edit_operation_node hides the node's outputs (children) and
 * shows its inputs (parents), then sets the project's ActiveOperation marker and opens the window.
 * Each time the window's data changes, it pushes a preview into the graph's TemporaryGeom. When
 * the window closes, it ends the preview and, if the user confirmed, runs an edit action through
 * the project's UndoRedoManager, then resets the visibility and the marker.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA.UserInterface;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
	/// <summary>
	/// Subclasses can override is_operation_node_editable and edit_operation_node to change which
	/// node kinds enable the button and what a click opens; the enable rule in
	/// updateControlIsEnabledWithProperties stays shared.
	/// </summary>
	public class OperationEditButtonBase : SimpleButton
	{

		/// <summary>
		/// A change to this value re-runs the enable check; any value that is not a
		/// CADDocumentViewModel, null included, disables the button.
		/// </summary>
		public static readonly DependencyProperty ActiveDocumentViewProperty =
			DependencyProperty.Register(
				nameof(ActiveDocumentView),
				typeof(DocumentViewModel),
				typeof(OperationEditButtonBase),
				new PropertyMetadata(
					OnActiveDocumentViewChanged
				)
			);
		/// <summary>
		/// Supplies the project and the GeometryToViewedGeometry map used on click; the enable
		/// check does not read it, so its change callback only forces a recompute.
		/// </summary>
		public static readonly DependencyProperty ActiveProjectViewContextProperty =
			DependencyProperty.Register(
				nameof(ActiveProjectViewContext),
				typeof(CADProjectViewContext),
				typeof(OperationEditButtonBase),
				new FrameworkPropertyMetadata(
					OnActiveProjectViewChanged
				)
			);

		/// <summary>
		/// The enable check reads DataContext rather than this value, so setting Node only triggers
		/// a recompute.
		/// </summary>
		public static readonly DependencyProperty NodeProperty =
			DependencyProperty.Register(
				nameof(Node),
				typeof(GeometryNode),
				typeof(OperationEditButtonBase),
				new PropertyMetadata(
					OnNodeChanged
				)
			);


		/// <summary>
		/// Hooks DataContextChanged so the grandchild collection listeners move with the data
		/// context.
		/// </summary>
		public OperationEditButtonBase()
		{

			DataContextChanged += OnDataContextChanged;
		}


		/// <summary>
		/// Moves the CollectionChanged subscriptions from the old TransformationNode's children to
		/// the new one's. Only children present at the moment of the change are hooked. Each
		/// child's Children must implement INotifyCollectionChanged, or the cast throws. This
		/// handler does not itself recompute IsEnabled.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{

			// Detaching from the previous node keeps its collections from toggling this button
			// after the data context has moved on.
			if (args.OldValue != null)
			{
				if (args.OldValue is TransformationNode transformationNode)
					foreach (CAD3DNode childNode in transformationNode.Children)
						((System.Collections.Specialized.INotifyCollectionChanged)childNode.Children).CollectionChanged -= OnGrandchildrenChanged;
			}
			if (args.NewValue != null)
			{
				if (args.NewValue is TransformationNode transformationNode)
					foreach (CAD3DNode childNode in transformationNode.Children)
						((System.Collections.Specialized.INotifyCollectionChanged)childNode.Children).CollectionChanged += OnGrandchildrenChanged;
			}
		}

		/// <summary>
		/// Any add, remove or reset in a watched grandchild collection re-runs the full enable
		/// check.
		/// </summary>
		private void OnGrandchildrenChanged(object sender, NotifyCollectionChangedEventArgs args)
		{

			updateControlIsEnabledWithProperties();
		}


		public DocumentViewModel ActiveDocumentView
		{

			get { return GetValue(ActiveDocumentViewProperty) as DocumentViewModel; }
			set { SetValue(ActiveDocumentViewProperty, value); }
		}


		// These need to be static to be used in the callbacks.
		public static void OnActiveDocumentViewChanged(
			DependencyObject d,
			DependencyPropertyChangedEventArgs args)
		{
			(d as OperationEditButtonBase).updateControlIsEnabledWithProperties();
		}


		public CADProjectViewContext ActiveProjectViewContext

		{

			get { return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext; }
			set { SetValue(ActiveProjectViewContextProperty, value); }
		}


		// These need to be static to be used in the callbacks.
		private static void OnActiveProjectViewChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			(dependencyObject as OperationEditButtonBase).updateControlIsEnabledWithProperties();
		}

		public GeometryNode Node
		{

			get { return GetValue(NodeProperty) as GeometryNode; }
			set { SetValue(NodeProperty, value); }
		}


		// These need to be static to be used in the callbacks.
		public static void OnNodeChanged(
			DependencyObject d,
			DependencyPropertyChangedEventArgs args)
		{
			(d as OperationEditButtonBase).updateControlIsEnabledWithProperties();
		}


		/// <summary>
		/// IsEnabled ends true only when ActiveDocumentView is a CADDocumentViewModel, DataContext
		/// is an OperationNode, and is_operation_node_editable accepts it. For example, an
		/// ExtrudeAndCutNode in a CAD view gives false, and any node with a null ActiveDocumentView
		/// gives false.
		/// </summary>
		protected void updateControlIsEnabledWithProperties()
		{

			// Every path below assigns IsEnabled again before returning, so this value never
			// survives the call.
			IsEnabled = true;
			OperationNode opNode = DataContext as OperationNode;
			if (!(ActiveDocumentView is CADDocumentViewModel) || opNode == null)
			{
				IsEnabled = false;

				return;
			}
			IsEnabled = is_operation_node_editable(opNode);
		}

		/// <summary>
		/// Note if the input operation node has editable properties.
		/// </summary>
		protected virtual bool is_operation_node_editable(OperationNode opNode)
		{
			// Accepts ExtrusionNode except its ExtrudeAndCutNode subtype, SweepNode, SegmentNode,
			// and TransformationNode only when its Parameters is non-null. A TransformationNode
			// whose Parameters is not translate, rotate or scale passes here, but
			// edit_operation_node returns false for it.
			return (opNode is ExtrusionNode && !(opNode is ExtrudeAndCutNode)) ||
				opNode is SweepNode ||
				opNode is SegmentNode ||
				(opNode is TransformationNode && ((opNode as TransformationNode).Parameters != null));
		}


		/// <summary>
		/// The windows opened by edit_operation_node are modeless, so base.OnClick runs right after
		/// the window is shown, not after it closes; the bool result of the edit is not used here.
		/// </summary>
		protected override void OnClick()
		{

			CADProjectViewContext context = ActiveProjectViewContext;
			OperationNode opNode = DataContext as OperationNode;

			// The workspace from the active document view is where each edit window is registered
			// as a modeless window.
			edit_operation_node(opNode, context, ActiveDocumentView.WorkspaceContext);

			base.OnClick();
		}


		/// <summary>
		/// Dispatches on the node kind and returns true once a window has been opened or the
		/// segment setup has returned early; it returns false for kinds it does not handle. Every
		/// branch shares the same life cycle: set ActiveOperation, adjust visibility, show the
		/// window, preview on DataChanged, and commit or restore on Closing.
		/// </summary>
		protected virtual bool edit_operation_node(OperationNode opNode, CADProjectViewContext context, Workspace wkspace)
		{

			if (opNode is ExtrusionNode && !(opNode is ExtrudeAndCutNode))
			{
				ExtrusionNode exNode = opNode as ExtrusionNode;

				// The project must be usable as an ICAD3DProject to reach its GeomGraph, which
				// owns the TemporaryGeom preview and the default property lookup.
				Project proj = context.CAD3DProject;
				CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

				// Marks the project as busy with this edit; the Closing handler resets it to an
				// empty string whatever the outcome.
				proj.ActiveOperation = "EditExtrusion";
				// Looked up once and reused as the property data of every preview mesh.
				PropertyData firstMat = geom_graph.GetDefaultProperty(opNode);
				// Hides and deselects the extrusion's output solids and shows its source curves,
				// so the user edits against the inputs rather than the old result.
				foreach (GeometryNode child_node in exNode.Children)
				{
					child_node.IsSelected = false;
					context.GeometryToViewedGeometry[child_node].IsExplicitlyVisible = false;
				}
				foreach(GeometryNode parentNode in exNode.Parents)
				{
					context.GeometryToViewedGeometry[parentNode].IsExplicitlyVisible = true;
				}

				// The window is built with the graph's global offset and the node's current
				// close-volume flag.
				ExtrudeWindow extrudeWin = new ExtrudeWindow(Application.Current.MainWindow, geom_graph.GlobalOffset, exNode.CloseVolume);
				// Registered with the workspace before any of its values are set or it is shown.
				wkspace.AddModelessWindow(proj, extrudeWin);
				extrudeWin.Direction = exNode.Direction;
				extrudeWin.Offset = exNode.Offset;
				extrudeWin.Depth = exNode.Depth;
				// GeomList and ExtrusionCurveList each get one entry per parent node, in the order
				// of exNode.Parents.
				extrudeWin.GeomList = new ObservableCollection<GeometryNode>();
				extrudeWin.ExtrusionCurveList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
				ObservableIndexedGeometryNode oin;
				foreach (GeometryNode geom in exNode.Parents)
				{
					extrudeWin.GeomList.Add(geom);
					oin = new ObservableIndexedGeometryNode();
					oin.Node = geom;
					extrudeWin.ExtrusionCurveList.Add(oin);
				}

				// Builds one preview mesh per curve from the node's stored direction, offset and
				// depth. Curves for which Extruded returns false are skipped, but names keep the
				// loop index. For example, with three curves where the second fails, the list
				// holds "Extrude 0 Preview" and "Extrude 2 Preview".
				Func<List<Tuple<Entity, string, PropertyData, LabelModel>>> createTempGeom = () =>
				{
					Mesh extrusionMesh = null;
					KeyedHashset<int, int> entityMap = null;
					var tempGeoms = new List<Tuple<Entity, string, PropertyData, LabelModel>>(
						extrudeWin.ExtrusionCurveList.Count);
					for (int i = 0; i < extrudeWin.ExtrusionCurveList.Count; ++i)
					{
						// The profile is derived from each curve's CleanEntity and the window's
						// close-volume flag, so toggling that flag changes the profile that gets
						// extruded.
						if (ExtrusionNode.Extruded(
							Geometer.ProfileEntity(extrudeWin.ExtrusionCurveList[i].Node.CleanEntity, extrudeWin.IsCloseVolume),
							exNode.Direction, exNode.Offset, exNode.Depth,
							out extrusionMesh, out entityMap, false)
						)
						{
							var t = new Tuple<Entity, string, PropertyData, LabelModel>(extrusionMesh, string.Concat("Extrude ", i, " Preview"), firstMat, null);
							tempGeoms.Add(t);
						}
					}
					return tempGeoms;
				};
				var curTempGeom = createTempGeom();
				geom_graph.TemporaryGeom.SetPreview(curTempGeom, true, true, null, false, null);

				// Rebuilds the preview from the window's current direction, offset and depth
				// rather than the node's. Before the first edit these match, since the window was
				// filled from the node.
				extrudeWin.DataChanged += (sender, args) =>
				{
					ExtrudeWindow ew = sender as ExtrudeWindow;
					Vector3D dir = ew.Direction;
					double off = ew.Offset;
					double dep = ew.Depth;
					Mesh extrusionMesh = null;
					KeyedHashset<int, int> entityMap = null;
					var tempGeom = new List<Tuple<Entity, string, PropertyData, LabelModel>>(
						extrudeWin.ExtrusionCurveList.Count);
					for (int i = 0; i < extrudeWin.ExtrusionCurveList.Count; ++i)
					{
						if (ExtrusionNode.Extruded(
							Geometer.ProfileEntity(extrudeWin.ExtrusionCurveList[i].Node.CleanEntity, extrudeWin.IsCloseVolume),
							dir, off, dep, out extrusionMesh, out entityMap, false)
						)
						{
							var t = new Tuple<Entity, string, PropertyData, LabelModel>(extrusionMesh, string.Concat("Extrude ", i, " Preview"), firstMat, null);
							tempGeom.Add(t);
						}
					}
					
					geom_graph.TemporaryGeom.SetPreview(tempGeom, false, true, null, false, null);
				};

				// The preview is ended first, so nothing temporary stays on screen whichever
				// branch follows. A confirmed edit runs ExtrudeEditGeomAction through the
				// undo/redo manager, and the node it creates replaces the original.
				extrudeWin.Closing += (sender, args) =>
				{
					geom_graph.TemporaryGeom.EndPreview();
					ExtrudeEditGeomAction editAction = null;
					bool success = false;
					// Both a cancelled window and a failed action leave success false and fall
					// through to the restore branch below.
					if ((sender as ExtrudeWindow).ModelessResult)
					{
						editAction = new ExtrudeEditGeomAction(geom_graph, exNode, extrudeWin.Direction, extrudeWin.Offset, extrudeWin.Depth, extrudeWin.IsCloseVolume);
						success = proj.UndoRedoManager.DoAction(editAction);
						if (!success)
						{
							// The message reports the number of output children of the original
							// node together with the action's log.
							MessageBox.Show("Error editing extrusion of " + exNode.Children.Count + " curves\n\n" + editAction.Log);
						}
					}
					// This means it has succeeded and the original is replaced with the newly created node
					if (success)
					{
						// Hide parents of new operation node so they are not displayed
						foreach (GeometryNode childNode in editAction.NewNode.Parents)
						{
							childNode.IsSelected = false;
							context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = false;
						}
						// Show children of new operation node so it can be seen
						foreach (GeometryNode childNode in editAction.NewNode.Children)
						{
							context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = true;
						}
					}
					// Redisplay the original geometry to the appropriate degree
					else
					{
						// Show children of original operation node again
						foreach (GeometryNode childNode in exNode.Children)
						{
							context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = true;
						}
						// Hide parents of original operation node again
						foreach (GeometryNode childNode in exNode.Parents)
						{
							context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = false;
						}
					}

					// Clears the busy marker set when the edit started.
					proj.ActiveOperation = "";
				};

				extrudeWin.Show();
			}
			else if (opNode is SweepNode)
			{
				// Reads Parents[0] as the profile and Parents[1] as the path, so the node must
				// have at least two parents.
				SweepNode sNode = opNode as SweepNode;

				Project proj = context.CAD3DProject;
				CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;


				// Busy marker for the sweep edit, cleared in Closing.
				proj.ActiveOperation = "EditSweep";
				// Same visibility swap as the extrusion: outputs hidden and deselected, inputs
				// shown.
				foreach (GeometryNode child_node in sNode.Children)
				{
					child_node.IsSelected = false;
					context.GeometryToViewedGeometry[child_node].IsExplicitlyVisible = false;
				}
				foreach (GeometryNode parentNode in sNode.Parents)
				{
					context.GeometryToViewedGeometry[parentNode].IsExplicitlyVisible = true;
				}

				SweepWindow sweepWin = new SweepWindow(Application.Current.MainWindow, geom_graph.GlobalOffset);
				wkspace.AddModelessWindow(proj, sweepWin);
				sweepWin.SelectedProfile = sNode.Parents[0] as GeometryNode;
				// Each option list holds just the node's current profile or path, so the window
				// offers no other choice.
				sweepWin.ProfileOptions = new ObservableCollection<GeometryNode>();
				sweepWin.ProfileOptions.Add(sNode.Parents[0] as GeometryNode);
				sweepWin.SelectedPath = sNode.Parents[1] as GeometryNode;
				sweepWin.PathOptions = new ObservableCollection<GeometryNode>();
				sweepWin.PathOptions.Add(sNode.Parents[1] as GeometryNode);
				sweepWin.ProfilePosition = sNode.ProfileOffset;
				sweepWin.ProfileNormal = sNode.ProfileNormal;
				// The window works in degrees, while the node stores radians; the edit action
				// receives ProfileRollAngleRadians back from the window.
				sweepWin.ProfileRollAngle = Utility.RadToDeg(sNode.ProfileRollAngleRadians);
				sweepWin.SetIsClosedVolume(sNode.CloseVolume);
				sweepWin.IsReversePath = sNode.ReversePath;

				// Unlike the extrusion, the sweep preview comes straight from the window's own
				// Preview, both at start and on every DataChanged.
				geom_graph.TemporaryGeom.SetPreview(sweepWin.Preview, true, true, null, false, null);

				sweepWin.DataChanged += (sender, args) =>
				{
					geom_graph.TemporaryGeom.SetPreview(sweepWin.Preview, false, true, null, false, null);
				};
				// Only a successful action changes visibility here; on cancel or failure the
				// visibility set when the window opened is left as it is.
				sweepWin.Closing += (sender, args) =>
				{
					geom_graph.TemporaryGeom.EndPreview();
					SweepEditGeomAction editAction = null;
					bool success = false;
					if (sweepWin.ModelessResult)
					{
						editAction = new SweepEditGeomAction(geom_graph, sNode,
							sweepWin.IsCloseVolume, sweepWin.IsReversePath, sweepWin.ProfilePosition,
							sweepWin.ProfileNormal, sweepWin.ProfileRollAngleRadians);
						success = proj.UndoRedoManager.DoAction(editAction);
						if (!success)
						{
							MessageBox.Show("Error editing sweep.\n\n" + editAction.Log);
						}
					}
					// This means it has succeeded
					if (success)
					{
						// Hide parents of new operation node so they are not displayed
						foreach (GeometryNode childNode in editAction.NewNode.Parents)
						{
							childNode.IsSelected = false;
							context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = false;
						}
						// Show children of new operation node so it can be seen
						foreach (GeometryNode childNode in editAction.NewNode.Children)
						{
							context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = true;
						}
					}

					proj.ActiveOperation = "";
				};

				sweepWin.Show();
			}
			else if (opNode is SegmentNode)
			{
				// Seeds the segmenter window with the node's segment count and the total of its
				// stored segment lengths.
				SegmentNode sNode = opNode as SegmentNode;

				Project proj = context.CAD3DProject;
				CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

				proj.ActiveOperation = "Edit Segmenter";
				int numSegments = sNode.SegmentLengths.Count();
				double totalTunnelLength = sNode.GetSegmentsTotalLength();
				SegmenterWindow tsWin = new SegmenterWindow(Application.Current.MainWindow, geom_graph.GlobalOffset, numSegments, totalTunnelLength);
				wkspace.AddModelessWindow(proj, tsWin);
				tsWin.GeometryOptions = new ObservableCollection<GeometryNode>();
				tsWin.GeometryOptions.Add(sNode.ParentVolume);
				tsWin.SelectedGeometry = sNode.ParentVolume;

				// Every geometry node in the graph whose CleanEntity is an ICurve becomes a
				// candidate rail; null nodes are dropped by the null-conditional test.
				ObservableCollection<SegmentPath> railOptions = new ObservableCollection<SegmentPath>( geom_graph.GeometryNodeEnumerator.Where(gn => gn?.CleanEntity is ICurve).Select(
					gn => new SegmentPath(gn.Name, gn.CleanEntity as ICurve, gn, true, false, null))
				);

				// tunnelBounds holds the box minimum and railBounds the box maximum of the
				// selected volume; they supply the ends of the axis paths below.
				Point3D tunnelBounds = tsWin.SelectedGeometry.CleanEntity.BoxMin, railBounds = tsWin.SelectedGeometry.CleanEntity.BoxMax;
				// A volume produced by a plain extrusion gets an extra "Extrusion Path" option
				// ahead of the curves.
				if (tsWin.SelectedGeometry.ParentOperation is ExtrusionNode && !(tsWin.SelectedGeometry.ParentOperation is ExtrudeAndCutNode))
				{
					//if tunnel is created with an extrusion insert extrusion path option
					if (sNode.Path.Name == "Extrusion Path")
					{
						railOptions.Insert(0, sNode.Path);
					}
					else
					{
						// Otherwise the path is rebuilt from the extrusion's profile: a start
						// point and a fitted plane, taken either from a curve profile or from an
						// open surface converted to a mesh.
						ExtrusionNode exNode = tsWin.SelectedGeometry.ParentOperation as ExtrusionNode;
						Point3D exPathStart = null;
						Plane exPathNormal = null;
						//if profile being swept is represented as a curve
						if (exNode.Profile.CleanEntity is ICurve)
						{
							ICurve profile = exNode.Profile.CleanEntity as ICurve;
							exPathStart = profile.StartPoint;
							// The plane is fitted through points spaced evenly by length along the
							// profile, and the curve's start point is the path's start.
							exPathNormal = Utility.FitPlane(profile.GetPointsByLength(profile.Length() / 7f));
						}
						else if (Geometer.IsOpenSurface(exNode.Profile.CleanEntity))
						{
							Mesh exProfileMesh = Geometer.ConvertToMesh(exNode.Profile.CleanEntity);
							if (exProfileMesh != null)
							{
								exPathStart = exProfileMesh.Vertices.First();
								exPathNormal = Utility.FitPlane(exProfileMesh.Vertices);
							}
						}

						// If neither profile form yields both a start and a plane, no extrusion
						// path is added.
						if (exPathStart != null && exPathNormal != null)
						{
							// The path starts at the profile shifted by the offset. It ends depth
							// further on. For example, with offset 2 and depth 10 the start moves
							// 2 along the direction and the end lies 10 beyond that start.
							exPathStart += exNode.Direction * exNode.Offset;
							Point3D exPathEnd = exPathStart + exNode.Direction * exNode.Depth;
							// The first three coefficients of the fitted plane's equation form the
							// normal vector handed to the path.
							Vector3D normalPlane = new Vector3D(exPathNormal.Equation.X, exPathNormal.Equation.Y, exPathNormal.Equation.Z);
							railOptions.Insert(0, SegmentPath.Direction("Extrusion Path", exPathStart, exPathEnd, normalPlane));
						}
					}
				}

				// Each insertion goes to the front, so the final order is Current Path, X axis, Y
				// axis, Z axis, any extrusion path, then the curves. Each axis path spans the
				// volume's box on that axis. For example, a box from (1,2,3) to (4,5,6) gives an X
				// path from (1,0,0) to (4,0,0).
				railOptions.Insert(0, SegmentPath.ZAxis(new Point3D(0, 0, tunnelBounds.Z), new Point3D(0, 0, railBounds.Z)));
				railOptions.Insert(0, SegmentPath.YAxis(new Point3D(0, tunnelBounds.Y, 0), new Point3D(0, railBounds.Y, 0)));
				railOptions.Insert(0, SegmentPath.XAxis(new Point3D(tunnelBounds.X, 0, 0), new Point3D(railBounds.X, 0, 0)));

				// The current path is offered as a new SegmentPath built from the node's path,
				// named "Current Path", and placed first.
				SegmentPath currentPath = new SegmentPath(sNode.Path);
				currentPath.Name = "Current Path";

				railOptions.Insert(0, currentPath);

				tsWin.PathOptions = railOptions;
				tsWin.SelectedPath = currentPath;
				// This case should probably not happen, but in case the segment finds nothing for rail to process
				// No point in setting anything further.
				if (tsWin.SelectedPath == null)
					return true;

				// One SegmentLength per stored length, in the node's order.
				tsWin.SegmentLengths = new ObservableCollection<SegmentLength>();
				sNode.SegmentLengths.ForEach(l => 
					tsWin.SegmentLengths.Add(new SegmentLength(l))
				);

				// Marks the first entry as the last segment when the node's direction is flipped,
				// otherwise the final entry. For example, with four lengths and no flip, index 3
				// is marked. At least one stored length is needed here.
				tsWin.SegmentLengths[sNode.DirectionFlipped ? 0 : tsWin.SegmentLengths.Count - 1].LastSegment = true;
				tsWin.NumSegmentsValue = tsWin.SegmentLengths.Count();
				// Spreads the path length evenly as a default. For example, a total path length of
				// 100 with 4 segments gives 25.
				tsWin.SegmentLength = tsWin.TotalPathLength / tsWin.NumSegmentsValue;

				// Deselects everything except the volume and the chosen rail node; the loop runs
				// over a copied list, so its own selection changes do not alter what it
				// enumerates.
				foreach (var selGeom in geom_graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().ToList())
				{
					if(selGeom != tsWin.SelectedGeometry && tsWin.SelectedPath != null && selGeom != tsWin.SelectedPath.PathNode)
						selGeom.IsSelected = false;
				}

				if (tsWin.SelectedPath != null && tsWin.SelectedPath.PathNode != null)
					tsWin.SelectedPath.PathNode.IsSelected = true;
				tsWin.SelectedGeometry.IsSelected = true;

				// Kept in a variable so Closing can detach the same delegate. No preview is pushed
				// until the first DataChanged.
				EventHandler preview_handler = (sender, args) =>
				{
					geom_graph.TemporaryGeom.SetPreview(tsWin.Preview, false, false, null, false, null, false, false, 0.15, false, 2.0);
				};

				tsWin.Closing += (sender, args) =>
				{
					// The preview is ended and its handler detached on both confirm and cancel.
					geom_graph.TemporaryGeom.EndPreview();
					tsWin.DataChanged -= preview_handler;
					if (tsWin.ModelessResult)
					{
						// The volume and rail node are captured now for use in the completion
						// callback, which runs after the window has closed.
						var tunnel = tsWin.SelectedGeometry;
						var railNode = tsWin.SelectedPath.PathNode;

						var segLengths = new List<double>(tsWin.SegmentLengths.Count);

						foreach (var seg in tsWin.SegmentLengths)
						{
							segLengths.Add(seg.Length);
						}

						// The flip flag passed to the action is true only with more than one
						// segment and the first entry marked as last. A single segment always
						// gives false. The action is also told whether to detach property
						// applicator nodes, following the graph's setting.
						var editAction = new SegmentEditGeomAction(geom_graph,
							sNode,
							railNode,
							tsWin.SelectedPath,
							segLengths,
							tsWin.SegmentLengths.Count > 1 && tsWin.SegmentLengths[0].LastSegment)
						{
							RemoveProps = geom_graph.DetachPropertyApplicatorNodeOnGeomOperation
						};

						// Enabling interrupt lets the cancel handler passed to DoActionAsync stop
						// the geometry work.
						editAction.GeomArgs.EnableInterrupt(true);
						
						// Runs when the background work finishes. A successful result deselects
						// the volume and rail; a failed one shows its interpreted message. A
						// result that is not an AsyncActionArg shows nothing, and the marker is
						// set to "Idle" in every case.
						var complete = new EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs>((bw, unused) =>
						{ 
							// Check working, not cancelled
							var resultArg = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;

							if (resultArg != null)
							{
								if (resultArg.Success)
								{
									tunnel.IsSelected = false;
									if (railNode != null)
									{
										railNode.IsSelected = false;								
									}			
								}
								else
								{
									MessageBox.Show(resultArg.Interpret("Error segmenting geometry"));
								}
							}

							proj.ActiveOperation = "Idle";
						});

						// A false return means the asynchronous action did not start, so the error
						// is reported here and the busy marker is reset at once.
						if (!proj.UndoRedoManager.DoActionAsync(editAction,
							proj.LongActionHandler,
							complete,
							editAction.GeomArgs.CancelHandler(),
							"Segmenting Geometry",
							allowProgress:true, allowCancel:true)
						)
						{
							MessageBox.Show("Error segmenting geometry");
							proj.ActiveOperation = "Idle";
						}
					}
					else
					{
						proj.ActiveOperation = "Idle";
					}
				};

				// Keeps the graph selection in step with the path choice: the old rail node is
				// deselected and the new one selected, skipping paths without a node.
				tsWin.SelectedPathChanged += (sender, args) =>
				{
					var old = (SegmentPath)args.OldValue;
					if (old != null && old.PathNode != null)
						old.PathNode.IsSelected = false;

					var cur = (SegmentPath)args.NewValue;
					if (cur != null && cur.PathNode != null)
						cur.PathNode.IsSelected = true;
				};

				// Attached only after Closing is wired, so the handler that detaches it is already
				// in place.
				tsWin.DataChanged += preview_handler;
				tsWin.Show();
			}
			else if (opNode is TransformationNode)
			{
				// Read from DataContext; when called from OnClick this is the same object as
				// opNode.
				var tNode = DataContext as TransformationNode;
				if (tNode.Parameters is TranslateParameters)
				{
					Project proj = context.CAD3DProject;
					CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

					// The window edits a new TranslateParameters built from the node's; its points
					// are written back only on confirm.
					TranslateParameters TParams = new TranslateParameters(tNode.Parameters as TranslateParameters);

					proj.ActiveOperation = "EditTranslation";

					foreach (GeometryNode child_node in tNode.Children)
					{
						child_node.IsSelected = false;
						context.GeometryToViewedGeometry[child_node].IsExplicitlyVisible = false;
					}
					foreach (GeometryNode parentNode in tNode.Parents)
					{
						context.GeometryToViewedGeometry[parentNode].IsExplicitlyVisible = true;
					}

					// The window receives the start point and the display control, which lets it
					// pick points in the view.
					var win = new TranslateWindow(Application.Current.MainWindow, TParams.FromPoint, geom_graph.GlobalOffset, geom_graph.GeometryDisplayControl);
					wkspace.AddModelessWindow(proj, win);
					win.AllGeomList = new ObservableCollection<GeometryNode>();
					win.SelectedGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
					ObservableIndexedGeometryNode oin;
					foreach (GeometryNode geom in tNode.Parents)
					{
						win.AllGeomList.Add(geom);
						oin = new ObservableIndexedGeometryNode();
						oin.Node = geom;
						win.SelectedGeomList.Add(oin);
					}
					win.MoveFrom = TParams.FromPoint;
					win.MoveTo = TParams.ToPoint;

					// Translates each selected node's CleanEntity by the window's current vector.
					// It returns null when there is no vector. Entities for which doTransform
					// gives null are skipped, and numbering counts only kept ones, starting at 1.
					Func<IList<ObservableIndexedGeometryNode>, List<Tuple<Entity, string, PropertyData, LabelModel>>> createTempGeom = tNodes =>
					{
						Vector3D tempV = win.CurrentVector();
						List<Tuple<Entity, string, PropertyData, LabelModel>> tempEntities = null;
						if (tempV != null)
						{
							Transformation transf = new Transformation();
							transf.Translation(win.CurrentVector());

							var inputNodes = tNodes.Select(ni => TransformationNode.doTransform(ni.Node.CleanEntity as Entity, transf));
							int j = 0;
							tempEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>(inputNodes.Count());
							foreach (Entity ent in inputNodes)
							{
								if (ent != null)
								{
									++j;
									tempEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(ent, "Preview " + j, null, null));
								}
							}
						}
						return tempEntities;
					};

					var tempEntities = createTempGeom(win.SelectedGeomList);
					geom_graph.TemporaryGeom.SetPreview(tempEntities, true, true, null, false, null);
	
					// While the window is open, mouse-down events in the project's view feed
					// OnSetAPoint; Closing detaches the handler.
					var events = CADViewInteractionAttachmentSource.GetInteractionEvents(proj);
					events.MouseDown += win.OnSetAPoint;

					win.DataChanged += ((sender, args) =>
					{
						var tempEntities = createTempGeom(win.SelectedGeomList);
						geom_graph.TemporaryGeom.SetPreview(tempEntities, false, true, null, false, null);
					});

					// Ends the preview and detaches the mouse handler before any commit, so
					// neither stays active once the window is gone.
					win.Closing += (sender, args) =>
					{
						geom_graph.TemporaryGeom.EndPreview();
						events.MouseDown -= win.OnSetAPoint;

						EditTransformGeomAction editAction = null;
						bool success = false;
						if (win.ModelessResult)
						{
							// The confirmed from and to points are copied into the parameters
							// stored with the edit action.
							TParams.FromPoint = win.MoveFrom;
							TParams.ToPoint = win.MoveTo;
							Vector3D transVector = win.CurrentVector();
							// With no translation vector, editAction stays null and no action
							// is run.
							if (transVector != null)
							{
								Transformation transf = new Transformation();
								transf.Translation(transVector);
								editAction = new EditTransformGeomAction(geom_graph, tNode, transf, TParams);
								success = proj.UndoRedoManager.DoAction(editAction);
								if (!success)
								{
									// The message counts the selected objects and appends the
									// action's log.
									MessageBox.Show("Error editing translation of " + win.SelectedGeomList.Count + " objects\n\n" + editAction.Log);
								}
							}
						}
						// This means it has succeeded
						if (success)
						{
							// Hide parents of new operation node so they are not displayed
							foreach (GeometryNode childNode in editAction.NewNode.Parents)
							{
								childNode.IsSelected = false;
								context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = false;
							}
							// Show children of new operation node so it can be seen
							foreach (GeometryNode childNode in editAction.NewNode.Children)
							{
								context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = true;
							}
						}

						proj.ActiveOperation = "";
					};

					win.Show();
				}
				else if (tNode.Parameters is RotateParameters)
				{
					// The same flow as translation, but the transform comes from the window's
					// fixed point, axis, angle and angle unit.
					Project proj = context.CAD3DProject;
					CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

					RotateParameters TParams = new RotateParameters(tNode.Parameters as RotateParameters);

					// Returns false without opening a window when the project is not an
					// ICAD3DProject.
					if (!(proj is ICAD3DProject))
						return false;

					proj.ActiveOperation = "EditRotation";


					foreach (GeometryNode child_node in tNode.Children)
					{
						child_node.IsSelected = false;
						context.GeometryToViewedGeometry[child_node].IsExplicitlyVisible = false;
					}
					foreach (GeometryNode parentNode in tNode.Parents)
					{
						context.GeometryToViewedGeometry[parentNode].IsExplicitlyVisible = true;
					}

					// The rotate window receives the project itself and the graph's global offset.
					var win = new RotateWindow(Application.Current.MainWindow, (proj as ICAD3DProject), (proj as ICAD3DProject).GeomGraph.GlobalOffset);
					wkspace.AddModelessWindow(proj, win);
					win.AllGeomList = new ObservableCollection<GeometryNode>();
					win.SelectedGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
					foreach (GeometryNode geom in tNode.Parents)
					{
						win.AllGeomList.Add(geom);
						ObservableIndexedGeometryNode oin;
						oin = new ObservableIndexedGeometryNode();
						oin.Node = geom;
						win.SelectedGeomList.Add(oin);
					}
					win.FixedPoint = TParams.FixedPoint;
					win.AxisVector = TParams.AxisVector;
					win.Angle = TParams.Angle;
					// The stored angle unit is applied to the window so the saved angle is shown
					// in the same unit.
					win.SetAngleUnits(TParams.AngleUnit);

					// Unlike translation, every call builds a transform from the window, so the
					// preview list is never null; null transformed entities are still skipped.
					Func<IList<ObservableIndexedGeometryNode>, List<Tuple<Entity, string, PropertyData, LabelModel>>> createTempGeom = tNodes =>
					{
						Transformation transf = win.GetTransformation();
						var inputNodes = tNodes.Select(ni => TransformationNode.doTransform(ni.Node.CleanEntity as Entity, transf));
						int j = 0;
						List<Tuple<Entity, string, PropertyData, LabelModel>> tempEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>(inputNodes.Count());
						foreach (Entity ent in inputNodes)
						{
							if (ent != null)
							{
								++j;
								tempEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(ent, "Preview " + j, null, null));
							}
						}
						return tempEntities;
					};
					{
						var tempEntities = createTempGeom(win.SelectedGeomList);
						geom_graph.TemporaryGeom.SetPreview(tempEntities, true, true, null, false, null);

						win.DataChanged += (sender, args) =>
						{
							var tempEntities = createTempGeom(win.SelectedGeomList);
							geom_graph.TemporaryGeom.SetPreview(tempEntities, false, true, null, false, null);
						};
						win.Closing += (sender, args) =>
						{
							geom_graph.TemporaryGeom.EndPreview();
							EditTransformGeomAction editAction = null;
							bool success = false;
							if (win.ModelessResult)
							{
								// All four rotation settings, including the unit, are written back
								// to the parameters before the edit action is built from them.
								TParams.FixedPoint = win.FixedPoint;
								TParams.AxisVector = win.AxisVector;
								TParams.Angle = win.Angle;
								TParams.AngleUnit = win.GetAngleUnits();
								Transformation transf = win.GetTransformation();
								editAction = new EditTransformGeomAction(geom_graph, tNode, transf, TParams);
								success = proj.UndoRedoManager.DoAction(editAction);
								if (!success)
								{
									MessageBox.Show("Error editing rotation of " + win.SelectedGeomList.Count + " objects\n\n" + editAction.Log);
								}
							}
							// This means it has succeeded
							if (success)
							{
								// Hide parents of new operation node so they are not displayed
								foreach (GeometryNode childNode in editAction.NewNode.Parents)
								{
									childNode.IsSelected = false;
									context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = false;
								}
								// Show children of new operation node so it can be seen
								foreach (GeometryNode childNode in editAction.NewNode.Children)
								{
									context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = true;
								}
							}

							proj.ActiveOperation = "";
						};

						win.Show();
					}
				}
				else if (tNode.Parameters is ScaleParameters)
				{
					// The same flow as rotation, driven by a fixed point and a scale vector
					// instead of an axis and an angle.
					Project proj = context.CAD3DProject;
					CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

					ScaleParameters TParams = new ScaleParameters(tNode.Parameters as ScaleParameters);

					proj.ActiveOperation = "EditScaling";

					foreach (GeometryNode child_node in tNode.Children)
					{
						child_node.IsSelected = false;
						context.GeometryToViewedGeometry[child_node].IsExplicitlyVisible = false;
					}
					foreach (GeometryNode parentNode in tNode.Parents)
					{
						context.GeometryToViewedGeometry[parentNode].IsExplicitlyVisible = true;
					}

					// The scale window receives the project and the graph's global offset, as the
					// rotate window does.
					var win = new ScaleWindow(Application.Current.MainWindow, (proj as ICAD3DProject), (proj as ICAD3DProject).GeomGraph.GlobalOffset);
					wkspace.AddModelessWindow(proj, win);
					win.AllGeomList = new ObservableCollection<GeometryNode>();
					win.SelectedGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
					foreach (GeometryNode geom in tNode.Parents)
					{
						win.AllGeomList.Add(geom);
						ObservableIndexedGeometryNode oin;
						oin = new ObservableIndexedGeometryNode();
						oin.Node = geom;
						win.SelectedGeomList.Add(oin);
					}
					win.FixedPoint = TParams.FixedPoint;
					win.ScaleVector = TParams.ScaleVector;

					// Builds the preview from the window's current transform for each selected
					// node, numbering only the entities that transform to a non-null result.
					Func<IList<ObservableIndexedGeometryNode>, List<Tuple<Entity, string, PropertyData, LabelModel>>> createTempGeom = tNodes =>
					{
						Transformation transf = win.GetTransformation();
						var inputNodes = tNodes.Select(ni => TransformationNode.doTransform(ni.Node.CleanEntity as Entity, transf));
						int j = 0;
						List<Tuple<Entity, string, PropertyData, LabelModel>> tempEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>(inputNodes.Count());
						foreach (Entity ent in inputNodes)
						{
							if (ent != null)
							{
								++j;
								tempEntities.Add(new Tuple<Entity, string, PropertyData, LabelModel>(ent, "Preview " + j, null, null));
							}
						}
						return tempEntities;
					};
					{
						var tempEntities = createTempGeom(win.SelectedGeomList);
						geom_graph.TemporaryGeom.SetPreview(tempEntities, false, true, null, false, null);

						win.DataChanged += (sender, args) =>
						{
							var tempEntities = createTempGeom(win.SelectedGeomList);
							geom_graph.TemporaryGeom.SetPreview(tempEntities, false, true, null, false, null);
						};
						win.Closing += (sender, args) =>
						{
							geom_graph.TemporaryGeom.EndPreview();
							EditTransformGeomAction editAction = null;
							bool success = false;
							if (win.ModelessResult)
							{
								// The confirmed fixed point and scale vector are stored in the
								// parameters handed to the edit action.
								TParams.FixedPoint = win.FixedPoint;
								TParams.ScaleVector = win.ScaleVector;
								Transformation transf = win.GetTransformation();
								editAction = new EditTransformGeomAction(geom_graph, tNode, transf, TParams);
								success = proj.UndoRedoManager.DoAction(editAction);
								if (!success)
								{
									MessageBox.Show("Error editing scaling of " + win.SelectedGeomList.Count + " objects\n\n" + editAction.Log);
								}
							}
							// This means it has succeeded
							if (success)
							{
								// Hide parents of new operation node so they are not displayed
								foreach (GeometryNode childNode in editAction.NewNode.Parents)
								{
									childNode.IsSelected = false;
									context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = false;
								}
								// Show children of new operation node so it can be seen
								foreach (GeometryNode childNode in editAction.NewNode.Children)
								{
									context.GeometryToViewedGeometry[childNode].IsExplicitlyVisible = true;
								}
							}

							proj.ActiveOperation = "";
						};

						win.Show();
					}
				}
				else
					return false;
			}
			else
				return false;
			// Reached after any branch that opened a window; success of the edit itself is only
			// known later, in the window's Closing handler.
			return true;
		}
	}
}
