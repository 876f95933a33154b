/*
 * Implements the extrude, loft and section geometry commands for the active CAD project. Extrude
 * and loft follow the same flow: collect candidate nodes from the geometry graph, mark the
 * operation as active, and open a modeless window whose selection list keeps each node's
 * IsSelected flag in step with its entries. A preview is drawn through the graph's temporary
 * geometry when the window opens and again on every DataChanged. On Closing the preview is ended,
 * an undoable action runs only if the window was confirmed, and ActiveOperation is reset to "".
 * The loft and section commands are cached RelayCommands gated by can-execute checks that require
 * the project to be "Idle".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EntityOperators;
using Dallatix;
using LORRAVIA.UserInterface;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;
using Graphics = devDept.Graphics;
using Window = System.Windows.Window;
using EntityOperators.Map;


namespace LORRAVIA
{
    public abstract partial class GeometryCommands : UICommandList
    {

        #region Extrude Curve

        /// <summary>
        /// Returns straight after Show; everything after that happens in the window's DataChanged
        /// and Closing handlers, which capture the locals declared here.
        /// </summary>
        private void OnExtrudeGeom(object parameter)
        {
            // The bool result is not checked; proj is used directly from the out parameter.
            GetCommandParameterActiveObject(false, parameter, out Project proj);

            ICAD3DProject ig_proj = proj as ICAD3DProject;
            var geom_graph = ig_proj.GeomGraph;
            // A curve candidate must not be a BoundaryApplicationGeometryNode, and its CleanEntity
            // must be an ICurve of positive length, so zero-length curves never reach the window.
            var nodesCurves = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodesCurves.Cast<GeometryNode>().Where(gn =>
            {
                //Note the definition of curve must at least be the same (or stricter) here
                return !(gn is BoundaryApplicationGeometryNode) && gn.CleanEntity is ICurve && ((ICurve)gn.CleanEntity).Length() > 0;
            }));

            // Surface candidates are filtered only by excluding BoundaryApplicationGeometryNode.
            var nodesSurface = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodesSurfaces.Cast<GeometryNode>().Where(gn =>
            {
                //Note the definition of surface must at least be the same (or stricter) here
                return !(gn is BoundaryApplicationGeometryNode);
            }));

            // Curves come first, so the fallback geomList[0] used below picks a curve whenever any
            // curve qualifies.
            ObservableCollection<GeometryNode> geomList = new ObservableCollection<GeometryNode>(nodesCurves.Concat(nodesSurface));
            // Bails out before any window, preview or handler exists, so only ActiveOperation
            // needs resetting.
            if (geomList.Count == 0)
            {
                System.Windows.MessageBox.Show("You need at least one curve or surface object for extrusion.");
                proj.ActiveOperation = "";
                return;
            }

            proj.ActiveOperation = "Extrusion";
            // Nodes already selected in the graph seed the window's extrusion list.
            List<GeometryNode> selectedNodes = geomList.Where(w => w.IsSelected).ToList();
            // True when at least one selected node is a closed curve that is planar within its own
            // Geometer tolerance; the fitted plane is discarded. Surfaces never set it.
            bool isClosedOpen = selectedNodes.Any(n => (n.CleanEntity as ICurve != null) &&
                        ((n.CleanEntity as ICurve).IsPlanar(Geometer.getTolerance(n.CleanEntity as ICurve), out Plane _))
                            && (n.CleanEntity as ICurve).IsClosedICurve());

            // Starting values for the initial preview; Closing overwrites offset and depth with
            // the window's values before building the action.
            double offset = 0;
            double depth = 1;

            // isClosedOpen is passed as the third constructor argument; the window is registered
            // as a modeless window of this project before it is configured.
            ExtrudeWindow extrudeWin = new ExtrudeWindow(Application.Current.MainWindow, geom_graph.GlobalOffset, isClosedOpen);
            WorkspaceContext.AddModelessWindow(proj, extrudeWin);
            extrudeWin.Offset = offset;
            extrudeWin.Depth = depth;
            extrudeWin.GeomList = geomList;

            //Call this to update Selected geometry
            PropertyChangedExtendedEventHandler extrusionCurveChangedHandler = (sender, args) =>
            {
                if (args.PropertyName == nameof(ObservableIndexedGeometryNode.Node))
                {
                    var oldGeomNode = (GeometryNode)args.OldValue;
                    if (oldGeomNode != null)
                    {
                        oldGeomNode.IsSelected = false;
                    }

                    var selGeomNode = (GeometryNode)args.NewValue;
                    if (selGeomNode != null)
                    {
                        selGeomNode.IsSelected = true;
                    }
                }
            };

            // Added entries are selected and hooked, removed entries are deselected and unhooked.
            // This handler must be attached before the seeding loop below so the initial entries
            // are also selected and hooked.
            var selGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            selGeomList.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems != null)
                {
                    foreach (var item in args.OldItems)
                    {
                        var obsItem = (ObservableIndexedGeometryNode)item;
                        obsItem.Node.IsSelected = false;
                        obsItem.PropertyChangedExtended -= extrusionCurveChangedHandler;
                    }
                }
                if (args.NewItems != null)
                {
                    foreach (var item in args.NewItems)
                    {
                        var obsItem = (ObservableIndexedGeometryNode)item;
                        obsItem.Node.IsSelected = true;
                        obsItem.PropertyChangedExtended += extrusionCurveChangedHandler;
                    }
                }
            };

            foreach (var geomNode in selectedNodes)
            {
                var selGeomEntity = new ObservableIndexedGeometryNode();
                selGeomEntity.Node = geomNode;
                selGeomList.Add(selGeomEntity);
            }
            // Nothing was preselected, so the first candidate is used. geomList is known to be
            // non-empty from the check above.
            if (selGeomList.Count == 0)
            {
                var selGeomNode = new ObservableIndexedGeometryNode();
                selGeomNode.Node = geomList[0];
                selGeomList.Add(selGeomNode);
            }

            // Computed before the list is handed to the window, so the window opens with a
            // direction that matches the seeded selection.
            Vector3D dirVector = GetInitialExtrusionDirection(selGeomList); //Initialize
            extrudeWin.ExtrusionCurveList = selGeomList;
            extrudeWin.Direction = dirVector;

            //initial preview
            var initPrevEnts = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(selGeomList.Count);
            for (int i = 0; i < selGeomList.Count; i++)
            {
                var geomNode = selGeomList[i].Node;
                // The profile depends on the window's IsCloseVolume; nodes whose extrusion fails
                // are skipped without a message, so the preview can hold fewer meshes than
                // selected nodes.
                var curClosedPlanarEntity = Geometer.ProfileEntity(geomNode.CleanEntity, extrudeWin.IsCloseVolume);
                if (ExtrusionNode.Extruded(curClosedPlanarEntity, dirVector, offset, depth, out Mesh extProfile, out _))
                {
                    // Labels carry the list index, e.g. three selected nodes give "Extrude 0
                    // Preview", "Extrude 1 Preview" and "Extrude 2 Preview", even if a middle one
                    // failed.
                    initPrevEnts.Add(new Tuple<Entity, string, PropertyData, LabelModel>(extProfile, "Extrude " + i + " Preview", geom_graph.GetCurrentDefaultProperty(), null));
                }
            }
            geom_graph.TemporaryGeom.SetPreview(initPrevEnts);

            // Rebuilds every preview mesh from scratch, using the direction, offset and depth read
            // from the sending window.
            extrudeWin.DataChanged += new EventHandler((sender, args) =>
            {
                var parWin = sender as ExtrudeWindow;
                var curDir = parWin.Direction;
                var offset = parWin.Offset;
                var depth = parWin.Depth;

                // On invalid input the handler returns early, so the last valid preview stays on
                // screen.
                if (!extrudeWin.ValidateData())
                {
                    return;
                }

                //update preview
                var prevEnts = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(selGeomList.Count);
                for (int i = 0; i < selGeomList.Count; i++)
                {
                    var geomNode = selGeomList[i].Node;
                    var curClosedPlanarEntity = Geometer.ProfileEntity(geomNode.CleanEntity, extrudeWin.IsCloseVolume);
                    if (ExtrusionNode.Extruded(curClosedPlanarEntity, curDir, offset, depth, out Mesh extProfile, out _))
                    {
                        var le = new Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>(extProfile, "Extrude " + i + " Preview", geom_graph.GetCurrentDefaultProperty(), null);
                        prevEnts.Add(le);
                    }
                }
                geom_graph.TemporaryGeom.SetPreview(prevEnts);
            });

            extrudeWin.Closing += new CancelEventHandler((sender, args) =>
            {
                // The preview is ended before anything else, whether the window was confirmed or
                // cancelled.
                geom_graph.TemporaryGeom.EndPreview();

                // remove event handlers
                foreach (var selGeomEntity in selGeomList)
                {
                    // Detaches the Node-swap handler so later edits to these entries no longer
                    // change graph selection.
                    selGeomEntity.PropertyChangedExtended -= extrusionCurveChangedHandler;
                }

                ExtrudeWindow parWin = sender as ExtrudeWindow;
                // ModelessResult is true only on confirm. The action then takes the window's final
                // values, not those of the last preview.
                if (parWin.ModelessResult)
                {
                    dirVector = extrudeWin.Direction;
                    offset = extrudeWin.Offset;
                    depth = extrudeWin.Depth;
                    // ToList passes the action a separate List holding the current entries instead
                    // of the observable collection.
                    UndoableAction extAction = new ExtrudeGeomAction(geom_graph, selGeomList.ToList(), dirVector, offset, depth, parWin.IsCloseVolume);

                    // On success the nodes are deselected; on failure they stay selected, and the
                    // message reports the entry count and the action log.
                    if (proj.UndoRedoManager.DoAction(extAction))
                    {
                        foreach (var selGeomEntity in selGeomList)
                        {
                            selGeomEntity.Node.IsSelected = false;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Error extruding " + selGeomList.Count + " curves\n\n" + extAction.Log);
                    }
                }

                // Runs on both confirm and cancel, freeing the project for the next operation.
                proj.ActiveOperation = "";
            });

            // Show is modeless, so this method returns while the window stays open.
            extrudeWin.Show();
        }

        /// <summary> Get an initial extrusion direction to show to the user based on selected curves.
        /// Algorithm fits a plane around all curve points and stores the plane normal.
        /// </summary>
        private Vector3D GetInitialExtrusionDirection(ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selGeom)
        {
            // One candidate normal per node, but only the first is returned, so later nodes matter
            // only when earlier ones yield no normal.
            List<Vector3D> normals = new List<Vector3D>();
            foreach (var nEntity in selGeom)
            {
                List<Point3D> interSamplePnts = new List<Point3D>();
                var entity = nEntity.Node.CleanEntity;

                if (entity is ICurve)
                {
                    // Curves without a vertex array are sampled at three points. A closed curve
                    // uses start, 1/3 and 2/3, because its end point would repeat its start; an
                    // open curve uses start, 0.5 and end.
                    if (entity.Vertices == null)
                    {
                        var curve = (ICurve)entity;
                        if (curve.IsClosed)
                        {
                            interSamplePnts.Add(curve.StartPoint);
                            interSamplePnts.Add(curve.PointAt(1.0 / 3));
                            interSamplePnts.Add(curve.PointAt(2.0 / 3));
                        }
                        else
                        {
                            interSamplePnts.Add(curve.StartPoint);
                            interSamplePnts.Add(curve.PointAt(0.5));
                            interSamplePnts.Add(curve.EndPoint);
                        }
                    }
                    else
                    {
                        // Curves that expose vertices use all of them as fit points.
                        interSamplePnts = entity.Vertices.ToList();
                    }
                }
                else if (Geometer.IsOpenSurface(entity))
                {
                    // An open surface contributes the vertices of its LinearPath boundary curves.
                    // Other boundary types add nothing, and the node is skipped if mesh conversion
                    // returns null.
                    var smesh = Geometer.ConvertToMesh(entity);
                    if (smesh == null)
                    {
                        continue;
                    }

                    var bndCurves = Geometer.getBoundingCurves(smesh);
                    foreach (var bndCurve in bndCurves)
                    {
                        if (bndCurve is LinearPath)
                        {
                            interSamplePnts.AddRange((bndCurve as LinearPath).Vertices.ToList());
                        }
                    }
                }

                // Nodes with fewer than two sample points add no normal. Closed surfaces and other
                // entity types never reach this point with points.
                if (interSamplePnts.Count() >= 2)
                {
                    var planeFit = Utility.FitPlane(interSamplePnts);
                    // The normal is the X, Y, Z coefficients of the fitted plane's equation passed
                    // through DirectionAlign; a null result is dropped.
                    var planeNormal = new Vector3D(planeFit.Equation.X, planeFit.Equation.Y, planeFit.Equation.Z).DirectionAlign();
                    if (planeNormal != (Vector3D)null)
                    {
                        normals.Add(planeNormal);
                    }
                }
            }
            if (!normals.Any())
            {
                // Default of +Z when no node produced a normal.
                return new Vector3D(0, 0, 1);
            }
            return normals.First();
        }

        #endregion

        #region Loft Curves

        public ICommand LoftGeomCommand
        {
            get
            {
                // Created once on first access and cached. Execution goes to OnLoftGeom, and
                // enablement is re-evaluated through CanLoftGeom.
                if (_loftGeomCommand == null)
                {
                    _loftGeomCommand = new RelayCommand(
                        p =>
                        {
                            OnLoftGeom(p);
                        },

                        p =>
                        {
                            return CanLoftGeom(p);
                        });
                }

                return _loftGeomCommand;
            }
        }

        /// <summary>
        /// Enabled only when the document resolves, the project is "Idle", the graph has curve
        /// nodes, something is selected, and at least one selected item is a GeometryNode whose
        /// CleanEntity passes Geometer.IsContour.
        /// </summary>
        private bool CanLoftGeom(object parameter)
        {
            bool retVal = false;

            // Get the active project whose task pane consists of our command id in the mouse down task.
            CADDocumentViewModel igl_doc;
            if (GetCommandParameterActiveObject(true, parameter, out igl_doc) && igl_doc.Proj.ActiveOperation == "Idle")
            {
                CAD3DGraph curve_graph = igl_doc.CADProj.GeomGraph;
                var viewIndependentSelectedGeomList = curve_graph.GeometryDisplayControl.SelectedGeometry;
                bool isSelColl = viewIndependentSelectedGeomList.Any();
                bool containNonContourItem = viewIndependentSelectedGeomList.Where(g => (g as GeometryNode) != null
                    && Geometer.IsContour((g as GeometryNode).CleanEntity)).Any();

                retVal = !curve_graph.GeometryNodesCurves.IsEmpty && isSelColl && containNonContourItem;
            }

            return retVal;
        }

        private void OnLoftGeom(object parameter)
        {
            string view_mode;
            CADDocumentViewModel igl_doc;
            // Also resolves the view mode, which decides the role given to the created loft.
            GetCommandParameterViewModeAndActiveObject(false, parameter, out view_mode, out igl_doc);
            Project proj = igl_doc.Proj;
            ICAD3DProject ig_proj = igl_doc.CADProj;
            CAD3DGraph geom_graph = ig_proj.GeomGraph;
            // Computed now and captured by Closing for the LoftGeomAction.
            string role = geom_graph.GetInitialGeometryRole(view_mode);
            // null when there is no project; the display-control seeding below is then skipped.
            ActivePieces control = proj == null ? null : geom_graph.GeometryDisplayControl;

            // Lazy query enumerated twice below. Candidates must not be
            // BoundaryApplicationGeometryNode and must be ICurves that LoftNode.isLoftable
            // accepts.
            var unOrderedLoftList = geom_graph.GeometryNodesCurves.Cast<GeometryNode>().Where(gn =>
            {
                return !(gn is BoundaryApplicationGeometryNode) &&
                    (gn.CleanEntity as ICurve == null ? false : LoftNode.isLoftable(gn.CleanEntity as ICurve));
            });

            ObservableCollection<GeometryNode> geomList = new ObservableCollection<GeometryNode>();
            // Model leaves go in first and non-leaf nodes after. For example, A (non-leaf), B
            // (leaf) and C (leaf) give [B, C, A], so the fallback picks prefer leaves.
            foreach (var curve in unOrderedLoftList)
            {
                if (geom_graph.IsModelLeaf(curve))
                {
                    geomList.Add(curve);
                }
            }
            // should also add blocking/non-leaf geometries
            foreach (var curve in unOrderedLoftList)
            {
                if (!geom_graph.IsModelLeaf(curve))
                {
                    geomList.Add(curve);
                }
            }

            // Lofting needs two curves; this returns before ActiveOperation is changed, so nothing
            // has to be reset.
            if (geomList.Count <= 1)
            {
                System.Windows.MessageBox.Show("You need at least two curve objects for lofting.");
                return;
            }

            proj.ActiveOperation = "Loft";

            List<GeometryNode> selectedNodes = new List<GeometryNode>();
            if (control != null)
            {
                // Seeds from the display control's selection: only selected views whose entity is
                // a loftable ICurve, each mapped to its view-independent node.
                selectedNodes = control.SelectedGeometry.Where(iview => {
                    if (iview.IsSelected && iview.Entity is ICurve)
                    {
                        ICurve cur = iview.Entity as ICurve;
                        return LoftNode.isLoftable(cur);
                    }
                    return false;
                }).Select(iview => iview.ViewIndependentNode).ToList();
            }

            //Surfaces are not to be used
            int degree = 3; //default
            // Degree starts at 3 and is read back from the window on confirm. The preview below
            // never uses it.
            var win = new LoftWindow(Application.Current.MainWindow, geom_graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);

            win.Degree = degree;
            win.AllCurvesList = geomList;

            //Call this to update Selected geometry
            PropertyChangedExtendedEventHandler curveChangedHandler = (sender, args) =>
            {
                if (args.PropertyName == nameof(ObservableIndexedGeometryNode.Node))
                {
                    var oldGeomNode = (GeometryNode)args.OldValue;
                    if (oldGeomNode != null)
                    {
                        oldGeomNode.IsSelected = false;
                    }

                    var selGeomNode = (GeometryNode)args.NewValue;
                    if (selGeomNode != null)
                    {
                        selGeomNode.IsSelected = true;
                    }
                }
            };

            // Attached before seeding so initial entries are selected and hooked.
            var selGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            selGeomList.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems != null)
                {
                    foreach (var item in args.OldItems)
                    {
                        var obsItem = (ObservableIndexedGeometryNode)item;
                        obsItem.Node.IsSelected = false;
                        obsItem.PropertyChangedExtended -= curveChangedHandler;
                    }
                }
                if (args.NewItems != null)
                {
                    foreach (var item in args.NewItems)
                    {
                        var obsItem = (ObservableIndexedGeometryNode)item;
                        obsItem.Node.IsSelected = true;
                        obsItem.PropertyChangedExtended += curveChangedHandler;
                    }
                }
            };

            foreach (var geomNode in selectedNodes)
            {
                var selGeomEntity = new ObservableIndexedGeometryNode();
                selGeomEntity.Node = geomNode;
                selGeomList.Add(selGeomEntity);
            }

            // select at least 2 lines intially
            if (selGeomList.Count == 0)
            {
                // With nothing preselected, the first candidate and the first node different from
                // it are taken; geomList holds at least two entries here.
                var selGeomEntity1 = new ObservableIndexedGeometryNode();
                selGeomEntity1.Node = geomList[0];
                selGeomList.Add(selGeomEntity1);
                foreach (var curNode in geomList)
                {
                    if (selGeomEntity1.Node != curNode)
                    {
                        var selGeomEntity2 = new ObservableIndexedGeometryNode();
                        selGeomEntity2.Node = curNode;
                        selGeomList.Add(selGeomEntity2);
                        break;
                    }
                }
            }
            else if (selGeomList.Count == 1)
            {
                // With one preselected curve, the first other candidate is added. Node is assigned
                // before Add, so the CollectionChanged handler sees a non-null Node.
                var selGeomEntity2 = new ObservableIndexedGeometryNode(); // add 2nd cur for loft preview
                foreach (var curNode in geomList)
                {
                    if (selGeomList[0].Node != curNode)
                    {
                        selGeomEntity2.Node = curNode;
                        break;
                    }
                }
                selGeomList.Add(selGeomEntity2);
            }

            // Assigned after seeding, so the window receives the list with at least two entries.
            win.CurveList = selGeomList;

            // Kept for Closing, which removes the window's labels from this view's layout.
            var proj_view = igl_doc.CADProjectViewContext;
            //generate initial preview
            List<Tuple<Entity, string, PropertyData, LabelModel>> mainTup = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
            // Each entry is cast to ICurve and converted to linear paths; if that conversion
            // yields null, the null-conditional passes null to getLoft. Close top and bottom come
            // from the window.
            var prevMesh = LoftNode.getLoft(selGeomList.Select(ci => ci.Node.CleanEntity as ICurve).ToArray().ToLinearPath()?.ToArray(),
                win.CloseTopValue, win.CloseBottomValue);
            // When no mesh is produced, an empty list is still passed to SetPreview.
            if (prevMesh != null)
            {
                mainTup.Add(new Tuple<Entity, string, PropertyData, LabelModel>(prevMesh, "Loft Preview", null, null));
            }
            geom_graph.TemporaryGeom.SetPreview(mainTup);

            // Same rebuild as the initial preview, with no validation step before it.
            win.DataChanged += new EventHandler((sender, args) =>
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> mainTup = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                //update preview
                var prevMesh = LoftNode.getLoft(selGeomList.Select(ci => ci.Node.CleanEntity as ICurve).ToArray().ToLinearPath()?.ToArray(),
                    win.CloseTopValue, win.CloseBottomValue);
                if (prevMesh != null)
                {
                    mainTup.Add(new Tuple<Entity, string, PropertyData, LabelModel>(prevMesh, "Loft Preview", null, null));
                }
                geom_graph.TemporaryGeom.SetPreview(mainTup);
            });

            win.Closing += new CancelEventHandler((sender, args) =>
            {
                // remove preview geometry
                geom_graph.TemporaryGeom.EndPreview();

                // Labels are removed on both confirm and cancel, right after the preview ends.
                win.RemoveLabels(proj_view.ViewportLayout);

                if (win.ModelessResult)
                {
                    int degree = win.Degree;

                    // The action gets a separate List of the current entries, the window's degree
                    // and close flags, and the role chosen from the view mode.
                    List<ObservableIndexedGeometryNode> newList = selGeomList.ToList();
                    UndoableAction acAction = new LoftGeomAction(geom_graph, newList, degree, win.CloseTopValue, win.CloseBottomValue, role);

                    // Success clears the curves' selection; failure keeps it and shows the action
                    // log.
                    if (proj.UndoRedoManager.DoAction(acAction))
                    {
                        foreach (var selGeomEntity in selGeomList)
                        {
                            selGeomEntity.Node.IsSelected = false;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Error performing loft\n\n" + acAction.Log);
                    }
                }

                // Reset on every close so the command guards can enable other operations again.
                proj.ActiveOperation = "";
            });

            win.Show();
        }


        #endregion

        #region Section Geometry

        public ICommand SectionCommand
        {
            get
            {
                // Created once and cached; execution calls OnSectionGeom, and enablement comes
                // from CanSectionGeom.
                if (_sectionCommand == null)
                {
                    _sectionCommand = new RelayCommand(
                        p =>
                        {
                            OnSectionGeom(p);
                        },

                        p =>
                        {
                            return CanSectionGeom(p);
                        });
                }

                return _sectionCommand;
            }
        }

        /// <summary>
        /// Enabled only when the project is "Idle" and the selection is non-empty and made entirely
        /// of GeometryNodes whose Role is a geometry role or a water-surface role.
        /// </summary>
        private bool CanSectionGeom(object parameter)
        {
            bool retVal = false;

            // Get the active project whose task pane consists of our command id in the mouse down task.
            CADDocumentViewModel igl_doc;
            if (GetCommandParameterActiveObject(true, parameter, out igl_doc) && igl_doc.Proj.ActiveOperation == "Idle")
            {
                var curve_graph = igl_doc.CADProj.GeomGraph;
                var curveList = curve_graph.GeometryDisplayControl.SelectedGeometry;
                // Needed because All is true for an empty sequence; without it an empty selection
                // would enable the command.
                bool isCurveColl = curveList.Count() > 0;
                bool isCurveModelNodeSel = isCurveColl && curveList.All(ew => ew is GeometryNode
                    && (CAD3DGraph.IsGeometryRole(((GeometryNode)ew).Role) || CAD3DGraph.IsWaterSurfaceRole(((GeometryNode)ew).Role)));
                retVal = isCurveModelNodeSel;
            }

            return retVal;
        }

        #endregion
    }
}
