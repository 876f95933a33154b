/*
 * Implements geometry commands for sectioning volumes by planes, reversing curves, extracting
 * boundary curves from surfaces and uniting closed volumes, plus the enablement check for
 * differencing. Each On handler collects candidate nodes from the project's geometry graph and
 * opens a window registered with the workspace. For reverse, extract and union, the window's rows
 * are mirrored into node selection through a CollectionChanged hook and a per-row Node-change
 * handler. When the window closes, an undoable action runs through the project's UndoRedoManager,
 * but only if ModelessResult is true. The section, reverse and extract handlers set
 * ActiveOperation on opening and reset it to an empty string on closing; the Can predicates
 * require it to equal "Idle".
 */
using EntityOperators;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using LORRAVIA.UserInterface;
using System.Collections.Specialized;

namespace LORRAVIA
{

    public abstract partial class GeometryCommands : UICommandList
    {
        #region Section Geometry

        /// <summary>
        /// Opens the section window. It requires a selected planar open surface, at least one
        /// non-construction volume and at least one planar node; otherwise it shows a message and
        /// stops.
        /// </summary>
        void OnSectionGeom(object parameter)
        {
            string viewMode;
            CADDocumentViewModel viewModel;
            GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out viewModel);

            var proj = viewModel.Proj;
            var geom_graph = viewModel.CADProj.GeomGraph;
            var navui = viewModel.CADProjectViewContext;

            var guide = geom_graph.GeometryDisplayControl.Guide;
            string model_role = geom_graph.GetInitialGeometryRole(viewMode);

            ActivePieces ap = (proj != null) ? geom_graph.GeometryDisplayControl : null;

            ObservableCollection<GeometryNode> GeomList;
            ObservableCollection<GeometryNode> PlaneList;

            // A selected wrapper counts only if it is a GeometryNode whose IsOpenSurfacePlanar is
            // true. This check and the one below return before ActiveOperation is touched, so a
            // rejected command leaves the project state unchanged.
            if (!ap.SelectedGeometry.Any(ew => (ew as GeometryNode) is GeometryNode dn && dn.IsOpenSurfacePlanar))
            {
                MessageBox.Show("Please select at least one planar surface before sectioning");
                return;
            }
            // Candidate volumes skip nodes in CONSTRUCTION_ROLE and keep only those whose clean
            // entity Geometer.IsVolume accepts. Planes come from the graph's planar-node query.
            GeomList = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodeEnumerator.Where(gn => gn.Role != CAD3DGraph.CONSTRUCTION_ROLE && Geometer.IsVolume(gn.CleanEntity)));
            PlaneList = new ObservableCollection<GeometryNode>(geom_graph.getGeometryNodesPlanar());
            if (GeomList.Count < 1 || PlaneList.Count < 1)
            {
                MessageBox.Show("You need at least a surface for sectioning");
                return;
            }

            // While this value is set, every Can predicate in this file returns false, because
            // each one requires ActiveOperation to be "Idle". The Closing handler sets it back.
            proj.ActiveOperation = "Section";

            // The current selection is mapped to view-independent nodes and handed to SetupCommand
            // as the window's initial picks.
            List<GeometryNode> selGeomList = new List<GeometryNode>();
            if (ap != null)
                selGeomList = ap.SelectedGeometry
            .Where(v => v.IsSelected)
            .Select(v => v.ViewIndependentNode)
            .ToList();

            SectionWindow win = new SectionWindow(System.Windows.Application.Current.MainWindow, geom_graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllSurfaceList = GeomList;
            win.AllPlaneList = PlaneList;
            win.SetupCommand(selGeomList);
            #region Preview changed
            // Each data change rebuilds the preview from every surface–plane pair. For example, 2
            // surfaces and 3 planes make 6 calls to getSectionCurves, and each returned curve
            // becomes one "Section Preview" tuple with no property or label data.
            win.DataChanged += (sender, args) =>
            {
                if (win.SurfaceList != null && win.PlaneList != null)
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                    foreach (ObservableIndexedGeometryNode surf in win.SurfaceList)
                    {
                        foreach (ObservableIndexedGeometryNode pln in win.PlaneList)
                        {
                            // The cutting plane is read from the plane node's clean entity through
                            // GetPlane.
                            ICurve[] pv = Geometer.getSectionCurves(surf.Node.CleanEntity, pln.Node.CleanEntity.GetPlane(), -1);

                            if (pv != null)
                            {
                                foreach (ICurve curve in pv)
                                {
                                    preview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(curve as LinearPath, "Section Preview", null, null));
                                }
                            }
                        }
                    }
                    // SetPreview runs only when some curve was produced. A change that yields no
                    // curves therefore leaves the previous preview on screen.
                    if (preview.Count() > 0)
                    {
                        geom_graph.TemporaryGeom.SetPreview(preview);
                    }
                }

            };
            #endregion
            // The preview is ended first, so temporary geometry is removed whether the window was
            // accepted or cancelled.
            win.Closing += (object sender, CancelEventArgs args) =>
            {
                geom_graph.TemporaryGeom.EndPreview();

                // Accepting also needs both lists to be non-empty. Otherwise nothing is sectioned,
                // but ActiveOperation is still reset below.
                if (win.ModelessResult && win.SurfaceList != null && win.SurfaceList.Count() > 0 && win.PlaneList != null && win.PlaneList.Count() > 0)
                {
                    foreach (ObservableIndexedGeometryNode surf in win.SurfaceList)
                    {
                        // Each surface gets its own action carrying every plane and the plane
                        // count. Each action goes through DoAction separately, so one failed
                        // surface shows its Log and the loop continues with the rest. A successful
                        // surface is deselected.
                        UndoableAction action = new SectionGeomByPlanesAction(geom_graph, surf, win.PlaneList, win.PlaneList.Count());
                        
                        if (proj.UndoRedoManager.DoAction(action))
                            surf.Node.IsSelected = false;
                        else
                            MessageBox.Show("Error sectioning surface by planes\n\n" + action.Log);
                    };

                    // Planes are deselected after all surfaces are processed, even if some actions
                    // failed.
                    foreach (ObservableIndexedGeometryNode pln in win.PlaneList)
                        pln.Node.IsSelected = false;
                }
                proj.ActiveOperation = "";
            };
            // After showing the window, the preview is computed once from the lists as
            // SetupCommand left them. This path passes true as SetPreview's second argument,
            // unlike the DataChanged path.
            win.Show();
            {

                #region Preview code

                if (win.SurfaceList != null && win.PlaneList != null)
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                    foreach (ObservableIndexedGeometryNode surf in win.SurfaceList)
                    {
                        foreach (ObservableIndexedGeometryNode pln in win.PlaneList)
                        {
                            ICurve[] pv = Geometer.getSectionCurves(surf.Node.CleanEntity, pln.Node.CleanEntity.GetPlane(), -1);

                            if (pv != null)
                            {
                                foreach (ICurve curve in pv)
                                {
                                    preview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(curve as LinearPath, "Section Preview", null, null));
                                }
                            }
                        }
                    }
                    if (preview.Count() > 0)
                    {
                        geom_graph.TemporaryGeom.SetPreview(preview, true);
                    }
                }
                #endregion
            }

        }
        #endregion
        #region Reverse Curve Geometry command

        /// <summary>
        /// Backing field for the lazily built reverse command.
        /// </summary>
        RelayCommand _reverseCurveGeomCommand;
        public ICommand ReverseCurveGeomCommand
        {
            get
            {
                // The RelayCommand is built on first access and then reused, pairing the handler
                // with its enablement predicate.
                if (_reverseCurveGeomCommand == null)
                    _reverseCurveGeomCommand = new RelayCommand(p => OnReverseCurveGeom(p), p => CanReverseCurveGeom(p));
                return _reverseCurveGeomCommand;
            }
        }

        /// <summary>
        /// Enabled only when the parameter resolves to an active project, its ActiveOperation is
        /// "Idle" and its graph holds at least one curve node.
        /// </summary>
        bool CanReverseCurveGeom(object parameter)
        {
            bool canReverseCurve = false;
            Project proj;

            if (GetCommandParameterActiveObject(true, parameter, out proj))
            {
                if (proj.ActiveOperation == "Idle")
                {
                    canReverseCurve = !((proj as ICAD3DProject).GeomGraph.GeometryNodesCurves.IsEmpty);
                }
            }

            return canReverseCurve;
        }

        /// <summary>
        /// Opens the reverse-curve window with rows seeded from the selected curves. On accept, it
        /// runs a ReverseCurveGeomAction over the final rows.
        /// </summary>
        void OnReverseCurveGeom(object parameter)
        {
            Project proj;
            string viewMode;
            GetCommandParameterViewModeAndActiveObject(false, parameter, out viewMode, out proj);

            CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

            // The curve nodes are copied into an observable list that serves as the window's
            // choice list. An empty list stops the command before ActiveOperation changes.
            ObservableCollection<GeometryNode> allCurvesList = new ObservableCollection<GeometryNode>((geom_graph.GeometryNodesCurves).Cast<GeometryNode>());

            if (allCurvesList.Count == 0)
            {
                System.Windows.MessageBox.Show("There are no curves in the project.");
                return;
            }

            //setup workspace
            proj.ActiveOperation = "ReverseCurve";

            //initialize selection
            List<GeometryNode> selCurveList = allCurvesList.Where(w => w.IsSelected).ToList();

            //create modeless window
            var win = new ReverseCurveWindow(System.Windows.Application.Current.MainWindow, geom_graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllCurvesList = allCurvesList;

            // When a row's Node changes, the old node is deselected and the new one selected. This
            // keeps the graph selection following each row's current pick.
            PropertyChangedExtendedEventHandler curveChangedHandler = (object sender, PropertyChangedExtendedEventArgs args) =>
            {
                if (args.PropertyName == "Node")
                {
                    if (args.OldValue != null)
                        ((GeometryNode)args.OldValue).IsSelected = false;
                    if (args.NewValue != null)
                        ((GeometryNode)args.NewValue).IsSelected = true;
                }
            };

            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selCurveList1 = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            // Added rows select their node and get the Node-change handler; removed rows deselect
            // it and lose the handler. The hook is attached before the seeding loop below, so the
            // seeded rows are also selected and hooked.
            selCurveList1.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
            {
                if (args.OldItems != null)
                    foreach (ObservableIndexedGeometryNode oldItem in args.OldItems)
                    {
                        oldItem.Node.IsSelected = false;
                        oldItem.PropertyChangedExtended -= curveChangedHandler;
                    }

                if (args.NewItems != null)
                    foreach (ObservableIndexedGeometryNode newItem in args.NewItems)
                    {
                        newItem.Node.IsSelected = true;
                        newItem.PropertyChangedExtended += curveChangedHandler;
                    }
            };

            // One row is created per curve that was already selected when the command started.
            foreach (GeometryNode curve in selCurveList)
            {
                var newCurve = new ObservableIndexedGeometryNode();
                newCurve.Node = curve;
                selCurveList1.Add(newCurve);
            }

            // With no prior selection, the first curve in the list becomes a default row, so the
            // window always opens with at least one entry. For example, with curves [C1, C2] and
            // none selected, the rows are [C1].
            if (selCurveList1.Count == 0)
            {
                var ocrv = new ObservableIndexedGeometryNode();
                ocrv.Node = allCurvesList[0];
                selCurveList1.Add(ocrv);
            }

            win.CurveList = selCurveList1;

            // The handler is removed from every remaining row first, so later Node changes no
            // longer alter selection. Removal happens on both accept and cancel.
            win.Closing += (object sender, CancelEventArgs args) =>
            {
                foreach (ObservableIndexedGeometryNode item in selCurveList1)
                {
                    item.PropertyChangedExtended -= curveChangedHandler;
                }

                if (win.ModelessResult == true)
                {
                    // The action receives a snapshot of the rows. On success every row's node is
                    // deselected; on failure the action's Log is shown and the selection stays.
                    UndoableAction action = new ReverseCurveGeomAction(geom_graph, selCurveList1.ToList());

                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        foreach (ObservableIndexedGeometryNode geom in selCurveList1)
                            geom.Node.IsSelected = false;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Error reversing curves\n\n" + action.Log);
                    }
                }
                // Runs on both accept and cancel, ending the reverse operation.
                proj.ActiveOperation = "";
            };

            win.Show();
        }
        #endregion


        #region Extract Bounding Curve command

        /// <summary>
        /// Backing field for the lazily built extract-bounding-curve command.
        /// </summary>
        RelayCommand _extractBoundingCurveGeomCommand;
        public ICommand ExtractBoundingCurveGeomCommand
        {
            get
            {
                // Built once on first access and then reused.
                if (_extractBoundingCurveGeomCommand == null)
                    _extractBoundingCurveGeomCommand = new RelayCommand(p => OnExtractBoundingCurveGeom(p), p => CanExtractBoundingCurveGeom(p));
                return _extractBoundingCurveGeomCommand;
            }
        }

        /// <summary>
        /// Unlike the reverse check, this does not look for suitable content. It is enabled
        /// whenever the project is "Idle", and OnExtractBoundingCurveGeom handles the empty case
        /// with a message.
        /// </summary>
        bool CanExtractBoundingCurveGeom(object parameter)
        {
            bool canExtractBoundingCurve = false;
            Project proj;

            if (GetCommandParameterActiveObject(true, parameter, out proj))
            {
                if (proj.ActiveOperation == "Idle")
                {
                        canExtractBoundingCurve = true;
                }
            }

            return canExtractBoundingCurve;
        }

        /// <summary>
        /// Opens the bounding-curve window over all Solid or Mesh nodes. On accept, it extracts
        /// curves from the distinct nodes chosen in its rows.
        /// </summary>
        void OnExtractBoundingCurveGeom(object parameter)
        {
            Project proj;

            CommandList.GetCommandParameterActiveObject(false, parameter, out proj);

            CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

            // Any node whose clean entity is an Eyeshot Solid or Mesh counts as a surface here,
            // with no role filter.
            ObservableCollection<GeometryNode> allSurfsList = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodeEnumerator.Where(gn => gn.CleanEntity is Solid || gn.CleanEntity is Mesh));

            if (allSurfsList.Count == 0)
            {
                System.Windows.MessageBox.Show("You need at least one surface to extract a boundary curve.");
                return;
            }

            //setup workspace
            proj.ActiveOperation = "ExtractBoundingCurve";

            //initialize selection
            List<GeometryNode> selSurfList = allSurfsList.Where(gn => gn.IsSelected).ToList();

            //create modeless window
            var win = new ExtractBoundingCurveWindow(System.Windows.Application.Current.MainWindow, geom_graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllSurfsList = allSurfsList;

            // Same row-to-selection mirroring as in the reverse command: changing a row's node
            // moves the selection from the old node to the new one.
            PropertyChangedExtendedEventHandler surfChangedHandler = (object sender, PropertyChangedExtendedEventArgs args) =>
            {
                if (args.PropertyName == "Node")
                {
                    if (args.OldValue != null)
                        ((GeometryNode)args.OldValue).IsSelected = false;
                    if (args.NewValue != null)
                        ((GeometryNode)args.NewValue).IsSelected = true;
                }
            };

            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selSurfList1 = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            // Adds and removals select or deselect the row's node and hook or unhook the
            // Node-change handler. It is attached before seeding so the initial rows are covered.
            selSurfList1.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
            {
                if (args.OldItems != null)
                    foreach (ObservableIndexedGeometryNode oldItem in args.OldItems)
                    {
                        oldItem.Node.IsSelected = false;
                        oldItem.PropertyChangedExtended -= surfChangedHandler;
                    }

                if (args.NewItems != null)
                    foreach (ObservableIndexedGeometryNode newItem in args.NewItems)
                    {
                        newItem.Node.IsSelected = true;
                        newItem.PropertyChangedExtended += surfChangedHandler;
                    }
            };

            foreach (GeometryNode surf in selSurfList)
            {
                var newSurf = new ObservableIndexedGeometryNode();
                newSurf.Node = surf;
                selSurfList1.Add(newSurf);
            }

            // When no surface was selected, the first candidate is added as a default row.
            if (selSurfList1.Count == 0)
            {
                var osrf = new ObservableIndexedGeometryNode();
                osrf.Node = allSurfsList[0];
                selSurfList1.Add(osrf);
            }

            win.SurfList = selSurfList1;

            win.Closing += (object sender, CancelEventArgs args) =>
            {
                // The handler is detached from every row before the result is checked, on both
                // accept and cancel.
                foreach (ObservableIndexedGeometryNode item in selSurfList1)
                {
                    item.PropertyChangedExtended -= surfChangedHandler;
                }

                if (win.ModelessResult == true)
                {
                    // Rows may point at the same node, and Distinct collapses them. For example,
                    // rows [A, B, A] give the action [A, B].
                    List<GeometryNode> selSurfList2 = new List<GeometryNode>(selSurfList1.Select(surf => surf.Node).Distinct());

                    var action = new ExtractBoundingCurveGeomAction(geom_graph, selSurfList2);

                    // This DoAction call also receives the graph. On success the whole display
                    // selection is cleared rather than individual nodes; on failure the message
                    // carries no action log.
                    if (proj.UndoRedoManager.DoAction(action, geom_graph))
                    {
                        geom_graph.GeometryDisplayControl.ClearSelection(sender);
                        
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Error extracting curves\n\n");
                    }
                }
                // The operation flag is reset whatever the result.
                proj.ActiveOperation = "";
            };

            win.Show();
        }
        #endregion

        #region Union command
        /// <summary>
        /// Backing field for the lazily built union command.
        /// </summary>
        RelayCommand _unionGeomCommand;
        public ICommand UnionGeomCommand
        {
            get
            {
                // Built once on first access and then reused.
                if (_unionGeomCommand == null)
                    _unionGeomCommand = new RelayCommand(p => OnUnionGeom(p), p => CanUnionGeom(p));
                return _unionGeomCommand;
            }
        }

        /// <summary>
        /// Needs more than one selected wrapper. Every selected wrapper must be a GeometryNode
        /// whose clean entity passes Geometer.IsClosedSurface and that the graph does not report as
        /// constrained.
        /// </summary>
        bool CanUnionGeom(object parameter)
        {
            bool canUnion = false;

            if (GetCommandParameterActiveObject(true, parameter, out Project proj) && "Idle".Equals(proj.ActiveOperation))
            {
                IReadOnlyCollection<IViewIndependentEntityWrapper> selectedGeom = (proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.SelectedGeometry;
                if (selectedGeom.Count > 1 &&
                    selectedGeom.All(g => g is GeometryNode gr && Geometer.IsClosedSurface(g?.ViewIndependentNode?.CleanEntity) && !CAD3DGraph.IsConstrained(gr)))
                    canUnion = true;
            }

            return canUnion;
        }

        /// <summary>
        /// Opens the union window over all eligible volumes and, on accept, unites the nodes in the
        /// window's rows. It does not change ActiveOperation.
        /// </summary>
        void OnUnionGeom(object parameter)
        {
            GetCommandParameterActiveObject(false, parameter, out Project proj);

            CAD3DGraph geom_graph = (proj as ICAD3DProject).GeomGraph;

            // Candidates are internal, closed and unconstrained nodes, followed by the graph's
            // external volume leaves. For example, 3 internal volumes and 2 external leaves give 5
            // candidates; fewer than two stops the command.
            GeometryNode[] tally = geom_graph.GeometryNodeEnumerator.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && Geometer.IsClosedSurface(gn?.CleanEntity) && !CAD3DGraph.IsConstrained(gn)).ToArray();
            IList<GeometryNode> ExtVol = geom_graph.getExternalVolumeLeaves();
            if (ExtVol != null && ExtVol.Count > 0)
                tally = tally.Concat(ExtVol).ToArray();

            ObservableCollection<GeometryNode> allVolumesList = new ObservableCollection<GeometryNode>(tally);

            if (allVolumesList.Count <= 1)
            {
                MessageBox.Show("You need at least two volumes to union.");
                return;
            }

            //initialize selection
            List<GeometryNode> selVolumeList = allVolumesList.Where(gn => gn.IsSelected).ToList();

            //create modeless window
            var win = new UnionWindow(System.Windows.Application.Current.MainWindow, geom_graph.GlobalOffset);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllVolumesList = allVolumesList;

            // Mirrors a row's Node change into selection, deselecting the old node and selecting
            // the new one.
            PropertyChangedExtendedEventHandler volumeChangedHandler = (object sender, PropertyChangedExtendedEventArgs args) =>
            {
                if (args.PropertyName == "Node")
                {
                    if (args.OldValue != null)
                        ((GeometryNode)args.OldValue).IsSelected = false;
                    if (args.NewValue != null)
                        ((GeometryNode)args.NewValue).IsSelected = true;
                }
            };

            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selVolumeList1 = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            // Keeps node selection and handler subscriptions in step with the rows. Unlike the
            // reverse and extract commands, no default row is added when nothing was selected, so
            // the window can open with zero rows.
            selVolumeList1.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) =>
            {
                if (args.OldItems != null)
                    foreach (ObservableIndexedGeometryNode oldItem in args.OldItems)
                    {
                        oldItem.Node.IsSelected = false;
                        oldItem.PropertyChangedExtended -= volumeChangedHandler;
                    }

                if (args.NewItems != null)
                    foreach (ObservableIndexedGeometryNode newItem in args.NewItems)
                    {
                        newItem.Node.IsSelected = true;
                        newItem.PropertyChangedExtended += volumeChangedHandler;
                    }
            };

            foreach (GeometryNode volume in selVolumeList)
            {
                var newVolume = new ObservableIndexedGeometryNode();
                newVolume.Node = volume;
                selVolumeList1.Add(newVolume);
            }

            win.VolumeList = selVolumeList1;

            // The handler is detached from every row before the result is checked.
            win.Closing += (object sender, CancelEventArgs args) =>
            {
                foreach (ObservableIndexedGeometryNode item in selVolumeList1)
                {
                    item.PropertyChangedExtended -= volumeChangedHandler;
                }

                if (win.ModelessResult == true)
                {
                    // The union inputs are the window's volume rows as the user left them.
                    UnionGeomAction action =
                        new UnionGeomAction(geom_graph, win.VolumeList.Select(item => item.Node).ToList());

                    // On success the display selection is cleared; on failure the action's Log is
                    // shown. With no reset here, ActiveOperation keeps whatever value it had.
                    if (proj.UndoRedoManager.DoAction(action))
                    {
                        geom_graph.GeometryDisplayControl.ClearSelection(sender);
                    }
                    else
                    {
                        MessageBox.Show("Error performing union operation\n\n" + action.Log);
                    }
                }

            };

            // ShowDialog blocks until the window closes, unlike the Show calls in the other
            // commands. The Closing handler therefore runs before this method returns.
            win.ShowDialog();
        }
        #endregion


        #region Difference command
        /// <summary>
        /// Backing field for the lazily built difference command.
        /// </summary>
        RelayCommand _differenceGeomCommand;
        public ICommand DifferenceGeomCommand
        {
            get
            {
                // Built once on first access and then reused, with OnDifferenceGeom as the
                // handler.
                if (_differenceGeomCommand == null)
                    _differenceGeomCommand = new RelayCommand(p => OnDifferenceGeom(p), p => CanDifferenceGeom(p));
                return _differenceGeomCommand;
            }
        }

        /// <summary>
        /// Requires an "Idle" project. Each of the two selected entries must be a closed surface
        /// that the graph reports as neither an external piece nor constrained.
        /// </summary>
        bool CanDifferenceGeom(object parameter)
        {
            bool canDifference = false;

            if (GetCommandParameterActiveObject(true, parameter, out Project proj) && "Idle".Equals(proj.ActiveOperation))
            {
                //Exactly 2 selected entities are needed to difference.
                IReadOnlyCollection<IViewIndependentEntityWrapper> selectedGeom = (proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.SelectedGeometry;
                if (selectedGeom.Count == 2 && selectedGeom.All(g => Geometer.IsClosedSurface(g?.ViewIndependentNode?.CleanEntity) &&
                    !CAD3DGraph.GetIsExternalPiece(g as GeometryNode) && !CAD3DGraph.IsConstrained(g as GeometryNode)))
                    canDifference = true;
            }

            return canDifference;
        }
        #endregion
    }
}
