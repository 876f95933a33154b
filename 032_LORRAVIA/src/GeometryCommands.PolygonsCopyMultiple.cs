/*
 * Implements geometry commands for a CAD3D project: scaling selected geometry, turning closed
 * curves into polygons, copying a selection into a row or grid pattern, and deciding when
 * revolving is enabled. Each command getter lazily wraps a can-execute check and an execute method
 * in a RelayCommand. The execute methods gather candidate nodes, set proj.ActiveOperation, open a
 * modeless window registered with the workspace, and hook its Closing event. On Closing with
 * ModelessResult true, they build an UndoableAction, run it through proj.UndoRedoManager, and show
 * its Log on failure. On every close path they then reset ActiveOperation to "". While a window is
 * open, node IsSelected flags follow the window's selection list through CollectionChanged and
 * PropertyChangedExtended handlers.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

//Specify the namespace for this class so that it can be called appropriately in XAML command bindings
namespace LORRAVIA
{
	public abstract partial class GeometryCommands : UICommandList
	{
		#region Commands

		/// <summary>
		/// Returns silently when the active object is not an ICAD3DProject. Scaling candidates must
		/// not be external pieces, and the graph and this command list must both allow manipulating
		/// them.
		/// </summary>
		private void OnScaleGeom(object parameter)
		{
			Project proj;
			GetCommandParameterActiveObject(false, parameter, out proj);

			if (!(proj is ICAD3DProject))
				return;

			CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

			// Set the list of geometry that will be scaled
			var geomlist = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodeEnumerator.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && geom_graph.CanTransformNode(gn) && CanManipulateGeometryOfNode(gn)));


			// Returns before ActiveOperation is changed, so an empty project leaves the operation
			// state untouched.
			if (geomlist.Count == 0)
			{
				MessageBox.Show("You need at least one object to scale.");
				return;
			}

			// Open new modeless window
			proj.ActiveOperation = "Scaling";

			var win = new ScaleWindow(Application.Current.MainWindow, proj as ICAD3DProject, (proj as ICAD3DProject).GeomGraph.GlobalOffset, false);
			//Add to the relevant workspace's command list
			WorkspaceContext.AddModelessWindow(proj, win);

			// AllGeomList is the full candidate set the window can offer; SelectedGeomList is the
			// subset that is previewed and scaled.
			win.AllGeomList = geomlist;

			// Create a handle to hold the node selected at a given time, so that the previous node is deselected
			// and the current node is selected.
			PropertyChangedExtendedEventHandler geomChangedHandler = (sender, args) =>
			{
				// When a wrapper in the window swaps its Node, the old node is deselected and the
				// new one selected, so the viewport highlight follows the list entry.
				if (args.PropertyName == "Node")
				{
					if ((GeometryNode)args.OldValue != null)
					{
						((GeometryNode)args.OldValue).IsSelected = false;
					}
					if ((GeometryNode)args.NewValue != null)
					{
						((GeometryNode)args.NewValue).IsSelected = true;
					}
				}
			};

			var selGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
			// Subscribed before any items are added, so the initial adds below also mark nodes
			// selected and attach geomChangedHandler. Removed wrappers are deselected and detached
			// so they stop driving selection.
			selGeomList.CollectionChanged += (sender, args) =>
			{
				if (args.OldItems != null)
				{
					foreach (ObservableIndexedGeometryNode gn in args.OldItems)
					{
						gn.Node.IsSelected = false;
						gn.PropertyChangedExtended -= geomChangedHandler;
					}
				}
				if (args.NewItems != null)
				{
					foreach (ObservableIndexedGeometryNode gn in args.NewItems)
					{
						gn.Node.IsSelected = true;
						gn.PropertyChangedExtended += geomChangedHandler;
					}
				}
			};
			// Materialized so the IsSelected filter is evaluated once over the selection as it
			// stood before this list starts setting flags.
			foreach (var gn in geomlist.Where(gn => gn.IsSelected).ToList())
			{
				ObservableIndexedGeometryNode matt = new ObservableIndexedGeometryNode();
				matt.Node = gn;
				selGeomList.Add(matt);
			}

			// Falls back to the first candidate so the window always starts with one node;
			// geomlist is known to be non-empty from the earlier check.
			if (selGeomList.Count == 0)
			{
				ObservableIndexedGeometryNode matt = new ObservableIndexedGeometryNode();
				matt.Node = geomlist[0];
				selGeomList.Add(matt);
			}

			win.SelectedGeomList = selGeomList;

			// Set up parameters for scaling from the centroid of multiple geometry selection
			var centroid = new devDept.Geometry.Point3D(0, 0, 0);
			// The centroid is the plain average of node centers; centers (0,0,0) and (4,2,0) give
			// a fixed point of (2,1,0). The count guard prevents division by zero.
			if (0 < selGeomList.Count)
			{
				foreach (var gn in selGeomList)
					centroid += gn.Node.Center;
				centroid /= selGeomList.Count;
			}
			// A scale of (1,1,1) is the identity, so the first preview matches the untouched
			// geometry.
			var vector = new devDept.Geometry.Vector3D(1,1,1);
			win.FixedPoint = centroid;
			win.ScaleVector = vector;

			// Create a temporary geometry preview to be modified in real time
			Func<System.Collections.Generic.IList<ObservableIndexedGeometryNode>, List<Tuple<Entity, string, PropertyData, LabelModel>>> createTempGeom = (nodes) =>
			{
				// Both callers pass selGeomList, which the body reads directly. Each node's
				// CleanEntity is transformed with the window's current transformation and bundled
				// with its data for SetPreview.
				var transform = win.GetTransformation() as devDept.Geometry.Transformation;
				var tempgeoms = CAD3DGraph.getEntitiesWithData(selGeomList.Select((ObservableIndexedGeometryNode ni) => TransformationNode.doTransform(ni.Node.CleanEntity, transform)));
				return tempgeoms;
			};

			{
				var tempgeoms = createTempGeom(selGeomList);
				// The preview is shown once up front, and then rebuilt on every DataChanged, so
				// edits in the window appear immediately.
				geom_graph.TemporaryGeom.SetPreview(tempgeoms, false, true, null, false, null, false, false, 0.15, false, 2d);

				// Register to the DataChanged event so that the preview is updated immediately based on new scaling input
				win.DataChanged += (sender, args) =>
				{
					var tempgeoms_ = createTempGeom(selGeomList);
					geom_graph.TemporaryGeom.SetPreview(tempgeoms_, false, true, null, false, null, false, false, 0.15, false, 2d);
				};

				// Create closing event
				win.Closing += (sender, args) =>
				{
					// The preview is ended first so it disappears whether the user accepts or
					// cancels.
					geom_graph.TemporaryGeom.EndPreview();

					//Take in the resulting scaling parameters and apply them
					if (win.ModelessResult)
					{
						// Create a new scale parameters for the fixed point and scaling restulsts
						ScaleParameters scale_params = new ScaleParameters(win.FixedPoint, win.ScaleVector);

						// Create the transformation to be applied
						var transformation = win.GetTransformation() as devDept.Geometry.Transformation;

						// Create the transformation action
						UndoableAction transformationAction = new TransformGeomAction(geom_graph, transformation, selGeomList, scale_params);

						// The fixed point and scale vector travel with the action as
						// ScaleParameters. On success the scaled nodes are deselected; on failure
						// the log is shown and the selection is left as is.
						if (proj.UndoRedoManager.DoAction(transformationAction))
						{
							// Deselect everything
							foreach (var gn in selGeomList)
							{
								gn.Node.IsSelected = false;
							}
						}
						else
						{
							MessageBox.Show("Error scaling " + selGeomList.Count + " objects\n\n" + transformationAction.Log);
						}
					}
					proj.ActiveOperation = "";
				};
				win.Show();
			}
		}

		public ICommand CreatePolygonsFromPolylinesCommand
		{
			get
			{
				// Created on first access only, so every binding shares the same RelayCommand
				// instance.
				if (_CreatePolygonsFromPolylinesCommand == null)
				{
					_CreatePolygonsFromPolylinesCommand = new RelayCommand(p => OnCreatePolygonsFromPolylines(p),
						p => CanCreatePolygonsFromPolylines(p));
				}
				return _CreatePolygonsFromPolylinesCommand;
			}
		}

		private bool CanCreatePolygonsFromPolylines(object parameter)
		{
			bool canExecute = false;

			Project proj;
			// Enabled only in the "Idle" state, when the graph has curves and at least one
			// selected GeometryNode has a CleanEntity that Geometer.IsContour accepts.
			if (GetCommandParameterActiveObject(true, parameter, out proj) && proj.ActiveOperation == "Idle")
			{
				CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

				bool containsSelectedCurve = geom_graph.GeometryDisplayControl.SelectedGeometry.Any() && geom_graph.GeometryDisplayControl.SelectedGeometry.Any(g => g is GeometryNode && Geometer.IsContour((g as GeometryNode).CleanEntity));

				canExecute = !geom_graph.GeometryNodesCurves.IsEmpty & containsSelectedCurve;
			}

			return canExecute;
		}

		private void OnCreatePolygonsFromPolylines(object parameter)
		{
			Project proj;
			GetCommandParameterActiveObject(false, parameter, out proj);

			CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

			ObservableCollection<GeometryNode> closedSimpleCurves;
			// The boolean result is not used; the emptiness check below reads the out collection
			// instead.
			GetValidPolylinesForPolygons(geom_graph, out closedSimpleCurves);

			// The collection is empty when no curve in the graph passes the filter in
			// GetValidPolylinesForPolygons.
			if (closedSimpleCurves.Count == 0)
			{
				MessageBox.Show("There are no closed non-self-intersecting planar polylines in the project.");

				return;
			}

			proj.ActiveOperation = "PolygonsFromPolylines";

			// Snapshot taken before selCurveList starts toggling IsSelected, so it reflects the
			// user's own selection.
			List<GeometryNode> closedSimpleSelectedCurves = closedSimpleCurves.Where(w => w.IsSelected).ToList();

			// Open new modeless window
			var win = new ConvertToPolygonWindow(Application.Current.MainWindow, geom_graph.GlobalOffset);
			//Add to the relevant workspace's command list
			WorkspaceContext.AddModelessWindow(proj, win);
			
			win.PolylineList = closedSimpleCurves;

			// Create a handle to hold the node selected at a given time, so that the previous node is deselected
			// and the current node is selected.
			PropertyChangedExtendedEventHandler curveChangedHandler = (sender, args) =>
			{
				if (args.PropertyName == "Node")
				{
					if ((GeometryNode)args.OldValue != null)
					{
						((GeometryNode)args.OldValue).IsSelected = false;
					}
					if ((GeometryNode)args.NewValue != null)
					{
						((GeometryNode)args.NewValue).IsSelected = true;
					}
				}
			};

			ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selCurveList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
			// Mirrors the scale command: added wrappers select their node and listen for node
			// swaps, and removed wrappers undo both.
			selCurveList.CollectionChanged += (sender, args) =>
			{
				if (args.OldItems != null)
				{
					foreach (ObservableIndexedGeometryNode gn in args.OldItems)
					{
						gn.Node.IsSelected = false;
						gn.PropertyChangedExtended -= curveChangedHandler;
					}
				}
				if (args.NewItems != null)
				{
					foreach (ObservableIndexedGeometryNode gn in args.NewItems)
					{
						gn.Node.IsSelected = true;
						gn.PropertyChangedExtended += curveChangedHandler;
					}
				}
			};
			foreach (var gn in closedSimpleSelectedCurves)
			{
				ObservableIndexedGeometryNode n = new ObservableIndexedGeometryNode();
				n.Node = gn;
				selCurveList.Add(n);
			}

			// Falls back to the first valid curve so the window opens with at least one entry; the
			// earlier return guarantees one exists.
			if (selCurveList.Count == 0)
			{
				ObservableIndexedGeometryNode n = new ObservableIndexedGeometryNode();
				n.Node = closedSimpleCurves[0];
				selCurveList.Add(n);
			}

			win.CurveList = selCurveList;

			// Create closing event
			win.Closing += (sender, args) =>
			{
				// Every remaining wrapper is detached first, so later node changes no longer alter
				// selection, whatever the dialog result.
				foreach (ObservableIndexedGeometryNode gn in selCurveList)
				{
					gn.PropertyChangedExtended -= curveChangedHandler;
				}

				if (win.ModelessResult)
				{
					// Create the new polygon
					UndoableAction createPolygonAction = new CreatePolygonsFromPolylinesAction(geom_graph, selCurveList.ToList());

					if (proj.UndoRedoManager.DoAction(createPolygonAction))
					{
						foreach (var gn in selCurveList)
						{
							gn.Node.IsSelected = false;
						}

						// A successful action can still carry a Log naming curves it could not
						// convert; this is reported after the others are deselected.
						if (!String.IsNullOrEmpty(createPolygonAction.Log))
						{
							//The log should only not be empty if there's been an error associated with adding a polygon
							MessageBox.Show("Cannot convert the following to polygon:\n\n" + createPolygonAction.Log);
						}

					}
					else
					{
						MessageBox.Show("Error generating polygon\n\n" + createPolygonAction.Log);
					}
				}
				proj.ActiveOperation = "";
			};

			win.Show();
		}


		private bool GetValidPolylinesForPolygons(CAD3DGraph geom_graph, out ObservableCollection<GeometryNode> closedSimpleCurves)
		{
			// A curve qualifies when its CleanEntity is an ICurve, is not a point, and is not
			// linear within Geometer.getTolerance for that curve. The out collection is always
			// assigned, even when empty.
			IEnumerable<GeometryNode> enumerable = geom_graph.GeometryNodesCurves.Cast<GeometryNode>().Where(gn =>
			{
				var curve = gn.CleanEntity as ICurve;
				return curve != null && !curve.IsPoint && !curve.IsLinear(Geometer.getTolerance(curve), out _);
			});
			closedSimpleCurves = new ObservableCollection<GeometryNode>(enumerable);
			return closedSimpleCurves.Count() > 0;
		}


		public ICommand CopyMultipleGeomCommand
		{
			get
			{
				if (_copyMultipleGeomCommand == null)
				{
					_copyMultipleGeomCommand = new RelayCommand(p => OnCopyMultipleGeom(p),
						p => CanCopyMultipleGeom(p));
				}

				return _copyMultipleGeomCommand;
			}
		}

		private bool CanCopyMultipleGeom(object parameter)
		{
			bool canCopyMultipleGeom = false;

			Project proj;
			if (GetCommandParameterActiveObject(true, parameter, out proj))
			{
				CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

				if (proj.ActiveOperation == "Idle")
				{
					// Enabled only when every selected item is a GeometryNode with the
					// construction, excavation or "Geology" role. No selected node may be an
					// external piece or fail IsNotConnectedToPropagatable, and at least one
					// GeometryNode must be selected.
					canCopyMultipleGeom = geom_graph.GeometryDisplayControl.SelectedGeometry.Any(wrapper => wrapper is GeometryNode);
					canCopyMultipleGeom &= !geom_graph.GeometryDisplayControl.SelectedGeometry.Any(wrapper =>
						!(wrapper is GeometryNode) || !((wrapper as GeometryNode).Role == CAD3DGraph.CONSTRUCTION_ROLE || (wrapper as GeometryNode).Role == CAD3DGraph.EXCAVATION_ROLE || (wrapper as GeometryNode).Role == "Geology"));
					canCopyMultipleGeom &= !geom_graph.GeometryDisplayControl.SelectedGeometry.Any(wrapper => wrapper is GeometryNode && CAD3DGraph.GetIsExternalPiece(wrapper as GeometryNode));
					canCopyMultipleGeom &= !geom_graph.GeometryDisplayControl.SelectedGeometry.Any(wrapper =>
					{
						var geom = wrapper as GeometryNode;
						return geom != null && !CAD3DGraph.IsNotConnectedToPropagatable(geom);
					});
				}
			}

			return canCopyMultipleGeom;
		}

		private void OnCopyMultipleGeom(object parameter)
		{
			Project proj;
			GetCommandParameterActiveObject(false, parameter, out proj);

			CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

			// The selection is copied before ClearSelection, so the copy still knows which nodes
			// were chosen.
			System.Collections.Generic.IList<GeometryNode> sel = geom_graph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>().ToList();
			// Deselect everything while creating pattern so that the preview can be properly created
			geom_graph.GeometryDisplayControl.ClearSelection(this);

			//figure out size of selected geometry
			double small = 1e-06;
			double maxdim = 0;
			double xval = 0;
			double yval = 0;
			double zval = 0;
			double totalvolume = 0;
			double volume = 0;
			// Builds a centroid of bounding-box centers weighted by box volume, and finds maxdim,
			// the largest box side. For example, an 8-volume box centered at x=1 and a 1-volume
			// box centered at x=10 give x=(8·1+1·10)/9=2. Missing boxes are computed first.
			foreach (var g in sel)
			{
				if (g.CleanEntity.BoxMin == null || g.CleanEntity.BoxMax == null)
				{
					g.CleanEntity.UpdateBoundingBox(null);
				}
				if (g.CleanEntity.BoxSize.Max > maxdim)
				{
					maxdim = g.CleanEntity.BoxSize.Max;
				}
				volume = (g.CleanEntity.BoxSize.X) * (g.CleanEntity.BoxSize.Y) * (g.CleanEntity.BoxSize.Z);
				totalvolume += volume;
				xval += volume * 0.5 * ((g.CleanEntity.BoxMax.X) + (g.CleanEntity.BoxMin.X));
				yval += volume * 0.5 * ((g.CleanEntity.BoxMax.Y) + (g.CleanEntity.BoxMin.Y));
				zval += volume * 0.5 * ((g.CleanEntity.BoxMax.Z) + (g.CleanEntity.BoxMin.Z));
			}
			totalvolume = Math.Abs(totalvolume);
			// The clamp to 1e-06 avoids division by zero when every box is flat, such as planar
			// curves with zero Z size. In that case all weights are 0 and the centroid becomes
			// (0,0,0).
			totalvolume = totalvolume < small ? small : totalvolume;
			var centroid = new devDept.Geometry.Point3D(xval / totalvolume, yval / totalvolume, zval / totalvolume);

			var allGeom = geom_graph.GeometryDisplayControl.SelectedGeometry.ToArray();
			var win = new CopyGeomWindow(
				Application.Current.MainWindow, geom_graph.GlobalOffset
				, allGeom, centroid, maxdim, geom_graph, sel, true);

			//Add to the relevant workspace's command list
			WorkspaceContext.AddModelessWindow(proj, win);

			proj.ActiveOperation = "Copy Multiple";

			//Changed from the dialog being Closed to Closing to bypass an issue where a dialog trigger may not be ready to retrieve information by the time the information would be required. 
			win.Closing += (sender, args) =>
			{
				geom_graph.TemporaryGeom.EndPreview();

				// Reads the result from the sender, which is the same window the handler was
				// attached to.
				if ((sender as CopyGeomWindow).ModelessResult)
				{
					bool is_two_d = win.two_D_button_value;
					var rowPoint = win.firstPoint;
					var colPoint = win.secondPoint;
					// Both directions are normalized by dividing each component by the length;
					// (3,4,0) becomes (0.6,0.8,0).
					var rowVect = new devDept.Geometry.Vector3D(win.firstVector.X / (win.firstVector.Length), win.firstVector.Y / (win.firstVector.Length), win.firstVector.Z / (win.firstVector.Length));
					var colVect = new devDept.Geometry.Vector3D(win.secondVector.X / (win.secondVector.Length), win.secondVector.Y / (win.secondVector.Length), win.secondVector.Z / (win.secondVector.Length));
					int rowCopies = win.one_D_copy_value;
					int colCopies = win.two_D_copy_value;
					double rowSpacing = win.one_D_spacing_value;
					double colSpacing = win.two_D_spacing_value;

					// Counts, spacings, start points and the is_two_d flag from the window all
					// pass to CopyMultipleGeomAction together with the original selection.
					UndoableAction copyMultiGeomAction = new CopyMultipleGeomAction(geom_graph,sel, rowPoint, colPoint, rowVect, colVect, rowCopies, colCopies, rowSpacing, colSpacing
						, is_two_d);

					if(!proj.UndoRedoManager.DoAction(copyMultiGeomAction))
						MessageBox.Show("Error Copying Entities\n\n" + copyMultiGeomAction.Log);
				}
				proj.ActiveOperation = "";
			};

			win.Show();
		}

		public ICommand RevolveGeomCommand
		{
			get
			{
				if (_revolveGeomCommand == null)
				{
					_revolveGeomCommand = new RelayCommand(p => OnRevolveGeom(p),
						p => CanRevolveGeom(p));
				}

				return _revolveGeomCommand;
			}
		}

		private bool CanRevolveGeom(object parameter)
		{
			bool canRevolveGeom = false;

			Project proj;
			if (GetCommandParameterActiveObject(true, parameter, out proj))
			{
				CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

				if (proj.ActiveOperation == "Idle")
				{
					// Enabled in the "Idle" state when some GeometryNode is selected and the graph
					// holds at least one curve or surface.
					canRevolveGeom = geom_graph.GeometryDisplayControl.SelectedGeometry.Any(g => g is GeometryNode);
					canRevolveGeom &= geom_graph.GeometryNodesCurves.IsEmpty == false || geom_graph.GeometryNodesSurfaces.IsEmpty == false;
				}
			}
			return canRevolveGeom;
		}
		#endregion

	}
}
