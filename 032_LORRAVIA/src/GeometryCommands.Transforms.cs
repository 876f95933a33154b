/*
 * Implements the interactive translate, snap and rotate commands on a project's geometry graph,
 * plus the enable checks for snap, rotate and scale. Each command collects the eligible nodes,
 * marks the project busy through ActiveOperation, and opens a modeless window seeded with the
 * current selection. A temporary preview is rebuilt whenever the window raises DataChanged. When
 * the window closes, its Closing handler ends the preview and unhooks the event handlers. If the
 * user confirmed, it applies a TransformGeomAction through the project's undo/redo manager, and it
 * always resets ActiveOperation. The command properties build their RelayCommand on first access
 * and cache it in a backing field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = System.Windows.Point;
using LORRAVIA.UserInterface;
using System.Windows.Controls;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Collections;

namespace LORRAVIA
{
    public abstract partial class GeometryCommands : UICommandList
    {
        /* Translate Geom */

        private void OnTranslateGeom(object parameter)
        {
            Project proj;
            // The project comes back through the out parameter; the boolean result is not examined
            // here.
            GetCommandParameterActiveObject(false, parameter, out proj);
            var geom_graph = (proj as ICAD3DProject).GeomGraph;
            // Eligible nodes are those that are not external pieces, that the graph can transform
            // and that CanManipulateGeometryOfNode accepts; the window offers exactly this list.
            var greyedOut = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodeEnumerator.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && geom_graph.CanTransformNode(gn) && CanManipulateGeometryOfNode(gn)));
            // With no eligible node the method returns before ActiveOperation is changed or a
            // window is opened, so no state is left behind.
            if(greyedOut.Count == 0)
            {
                MessageBox.Show("You need at least one object to translate.");
                return;
            }
            // The Can* checks in this file enable their commands only while ActiveOperation is
            // "Idle"; the Closing handler below resets it.
            proj.ActiveOperation = TranslateGeom;
            var win = new TranslateWindow(Application.Current.MainWindow, Point3D.Origin, geom_graph.GlobalOffset, geom_graph.GeometryDisplayControl, false);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllGeomList = greyedOut;
            // Turned on here and turned off again by ConfigGuide(false) in the Closing handler.
            win.ConfigGuide(true);
            // When the user switches which node a list row points at, the old node is deselected
            // and the new one selected, so the highlight follows the list.
            PropertyChangedExtendedEventHandler geomChangedHandler = (sender, args) =>
            {
                if (args.PropertyName == "Node")
                {
                    var old_n = (GeometryNode)args.OldValue;
                    if (old_n != null)
                        old_n.IsSelected = false;
                    var new_n = (GeometryNode)args.NewValue;
                    if (new_n != null)
                        new_n.IsSelected = true;
                }
            };
            var selGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            // Keeps node selection and the row handler in step with list membership: added rows
            // select their node and get geomChangedHandler, removed rows are deselected and
            // unhooked. It must be attached before the list is filled below, or the first rows
            // would not be hooked.
            selGeomList.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems != null)
                {
                    foreach (ObservableIndexedGeometryNode item in args.OldItems)
                    {
                        item.Node.IsSelected = false;
                        item.PropertyChangedExtended -= geomChangedHandler;
                    }
                }
                if (args.NewItems != null)
                {
                    foreach (ObservableIndexedGeometryNode item in args.NewItems)
                    {
                        item.Node.IsSelected = true;
                        item.PropertyChangedExtended += geomChangedHandler;
                    }
                }
            };
            // Nodes that are already selected seed the list; the Add calls fire the
            // CollectionChanged handler above.
            foreach (var g in greyedOut.Where(gn => gn.IsSelected).ToList())
            {
                ObservableIndexedGeometryNode item = new ObservableIndexedGeometryNode();
                item.Node = g;

                selGeomList.Add(item);
            }
            // Falls back to the first eligible node; greyedOut is known to be non-empty because of
            // the check above.
            if (selGeomList.Count == 0)
            {
                ObservableIndexedGeometryNode item = new ObservableIndexedGeometryNode();
                item.Node = greyedOut[0];

                selGeomList.Add(item);
            }
            win.SelectedGeomList = selGeomList;
            Point3D sourceWP = new Point3D(0, 0, 0);
            if (0 < selGeomList.Count)
            {
                foreach (ObservableIndexedGeometryNode item in selGeomList)
                    sourceWP += item.Node.Center;
                sourceWP /= selGeomList.Count();
            }
            // Builds preview entities by translating a copy of each node's CleanEntity by the
            // window's current vector. For example, a vector of (5,0,0) moves each preview entity
            // 5 units along X. It returns null when the window has no valid vector yet.
            Func<IList<ObservableIndexedGeometryNode>, List<Tuple<Entity, string, PropertyData, LabelModel>>> createTempGeom = (nodes) =>
            {
                var transl = win.CurrentVector();
                if (transl != null)
                {
                    Transformation transf = new Transformation();
                    transf.Translation(transl);

                    return CAD3DGraph.getEntitiesWithData(nodes.Select(ni => TransformationNode.doTransform(ni.Node.CleanEntity, transf)));
                }
                return null;
            };
            var temp_geom = createTempGeom(selGeomList);
            // The first preview call passes two extra true flags; the later updates in DataChanged
            // use the defaults.
            geom_graph.TemporaryGeom.SetPreview(temp_geom, true, true);

            CADViewInteractionEvents events = CADViewInteractionAttachmentSource.GetInteractionEvents(proj);
            // Mouse clicks in the 3D view are routed to the window so it can pick points; the
            // Closing handler removes this subscription.
            events.MouseDown += win.OnSetAPoint;

            // Every change in the window rebuilds the whole preview from the current list and
            // vector.
            win.DataChanged += (sender, args) =>
            {
                var new_temp = createTempGeom(selGeomList);
                geom_graph.TemporaryGeom.SetPreview(new_temp);
            };
            win.Closing += (sender, args) =>
            {
                // Only rows still in the list need unhooking here; rows removed earlier were
                // unhooked by the CollectionChanged handler.
                foreach (ObservableIndexedGeometryNode item in selGeomList)
                {
                    item.PropertyChangedExtended -= geomChangedHandler;
                }
                // The cleanup runs before the result is checked, so cancelling also clears the
                // preview, the mouse hook and the guide.
                geom_graph.TemporaryGeom.EndPreview();
                events.MouseDown -= win.OnSetAPoint;
                win.ConfigGuide(false);
                if (win.ModelessResult)
                {
                    var transl = win.CurrentVector();
                    if (transl == null)
                    {
                        MessageBox.Show("Error translating");
                    }
                    else
                    {
                        // The from and to points are passed to the action together with the
                        // transformation itself.
                        TranslateParameters parameters = new TranslateParameters(win.MoveFrom, win.MoveTo);
                        Transformation transf = new Transformation();
                        transf.Translation(transl);

                        UndoableAction undoable_action = new TransformGeomAction(geom_graph, transf, selGeomList, parameters);
                        // The move goes through the undo/redo manager so it can be undone. On
                        // success the moved nodes are deselected; on failure the action's log is
                        // shown with the object count.
                        if (proj.UndoRedoManager.DoAction(undoable_action))
                        {
                            foreach (ObservableIndexedGeometryNode item in selGeomList)
                            {
                                item.Node.IsSelected = false;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error translating " + selGeomList.Count.ToString() + " objects\n\n" + undoable_action.Log);
                        }
                        // The bounding box is recomputed whenever a vector was available, whether
                        // or not the action succeeded.
                        geom_graph.computeBoundingBox();
                    }
                }
                // Reached on every close path, including cancel and the null-vector error.
                proj.ActiveOperation = "";
            };
            win.Show();
        }

        /* Snap Geom */

        public ICommand SnapGeomCommand
        {
            // The RelayCommand is created once and reused; its CanExecute part is CanSnapGeom.
            get
            {
                if (_snapGeomCommand == null)
                {
                    _snapGeomCommand = new RelayCommand(
                        param => OnSnapGeom(param),
                        param => CanSnapGeom(param));
                }
                return _snapGeomCommand;
            }
        }

        bool CanSnapGeom(object parameter)
        {
            bool ret = false;
            Project proj;
            // Enabled only when an active project is found, it is in the "Idle" operation, and its
            // graph has at least one node. External pieces are not excluded here; OnSnapGeom
            // filters them and reports when none remain.
            if (GetCommandParameterActiveObject(true, parameter, out proj) && proj.ActiveOperation == "Idle")
            {
                var geom_graph = (proj as ICAD3DProject).GeomGraph;
                ret = geom_graph.Nodes.Any();
            }
            return ret;
        }

        void OnSnapGeom(object parameter)
        {
            Project proj;
            GetCommandParameterActiveObject(false, parameter, out proj);
            var geom_graph = (proj as ICAD3DProject).GeomGraph;
            // Snap excludes only external pieces; unlike translate and rotate, it does not check
            // CanTransformNode or CanManipulateGeometryOfNode.
            var greyedOut = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodeEnumerator.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn)));
            if (greyedOut.Count == 0)
            {
                MessageBox.Show("You need at least one object to snap.");
                return;
            }
            proj.ActiveOperation = SnapGeom;
            // The guide is passed only when both the display control and its guide exist;
            // otherwise null is passed.
            var win = new SnapWindow(Application.Current.MainWindow, geom_graph.GlobalOffset, geom_graph.GeometryDisplayControl != null && geom_graph.GeometryDisplayControl.Guide != null ? geom_graph.GeometryDisplayControl.Guide : null, false);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.ConfigGuide(true);


            var events = CADViewInteractionAttachmentSource.GetInteractionEvents(proj);
            // Clicks in the 3D view feed the window's SetGeometry until Closing removes the
            // handler.
            events.MouseDown += win.SetGeometry;



            // The selected nodes are snapped, else the first eligible one, as Rotate fills its
            // list; each stays selected while the window is open.
            var selGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            // DefaultIfEmpty cannot index an empty list, because greyedOut was checked above. This
            // list has no CollectionChanged hook, so IsSelected is set by hand.
            foreach (var g in greyedOut.Where(gn => gn.IsSelected).DefaultIfEmpty(greyedOut[0]).ToList())
            {
                g.IsSelected = true;
                selGeomList.Add(new ObservableIndexedGeometryNode(g));
            }

            // Each completed pair of picks sets the window's Transform; the selection is previewed
            // moved by it.
            win.DataChanged += (sender, args) =>
                geom_graph.TemporaryGeom.SetPreview(CAD3DGraph.getEntitiesWithData(selGeomList.Select(ni => TransformationNode.doTransform(ni.Node.CleanEntity, win.Transform))));

            // The preview ends before the result is read, so it is cleared on cancel as well as on
            // OK; only OK with a Transform applies the snap.
            win.Closing += (sender, args) =>
            {
                geom_graph.TemporaryGeom.EndPreview();
                events.MouseDown -= win.SetGeometry;
                win.ConfigGuide(false);
                if (win.ModelessResult)
                {
                    if (win.Transform == null)
                    {
                        MessageBox.Show("Error snapping nearby objects");
                    }
                    else
                    {
                        // No parameters object is passed for snap, unlike translate and rotate.
                        var act = new TransformGeomAction(geom_graph, win.Transform, selGeomList, null);
                        if (proj.UndoRedoManager.DoAction(act))
                        {
                            foreach (var item in selGeomList)
                            {
                                item.Node.IsSelected = false;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error snapping " + selGeomList.Count.ToString() + " objects\n\n" + act.Log);
                        }
                    }
                }
                proj.ActiveOperation = "";
            };
            win.Show();
        }

        /* Rotate Geom */

        public ICommand RotateGeomCommand
        {
            // The RelayCommand is created once on first access and reused; CanRotateGeom gates it.
            get
            {
                if (_rotateGeomCommand == null)
                {
                    _rotateGeomCommand = new RelayCommand(
                        param => OnRotateGeom(param),
                        param => CanRotateGeom(param));
                }
                return _rotateGeomCommand;
            }
        }

        private bool CanRotateGeom(object parameter)
        {
            bool ret = false;
            Project proj;
            // Three checks must all pass. First, no selected GeometryNode may be both
            // non-IApplyTransformation and non-manipulable. Second, at least one selected item
            // must be at ENTITY level. Third, the graph must be able to transform every selected
            // GeometryNode. For example, one manipulable, transformable entity-level node enables
            // the command; adding a node for which CanTransformNode is false disables it.
            if (GetCommandParameterActiveObject(true, parameter, out proj) && proj.ActiveOperation == "Idle")
            {
                var geom_graph = (proj as ICAD3DProject).GeomGraph;
                bool allowed = true;
                foreach (var n in geom_graph.GeometryDisplayControl.SelectedGeometry)
                {
                    if (n is GeometryNode && !(n is IApplyTransformation) && !CanManipulateGeometryOfNode(n as GeometryNode))
                    {
                        allowed = false;
                        break;
                    }
                }
                if (allowed)
                {
                    allowed = (geom_graph.GeometryDisplayControl.SelectedGeometry.Any(n => n.EntityLevel == EntityLevel.ENTITY));
                }
                bool nonTransformableSelected = false;
                if (allowed)
                {
                    foreach (var n in geom_graph.GeometryDisplayControl.SelectedGeometry)
                    {
                        if (n is GeometryNode)
                            nonTransformableSelected = !geom_graph.CanTransformNode(n as GeometryNode) ? true : nonTransformableSelected;
                    }
                }
                ret = allowed && !nonTransformableSelected;

            }
            return ret;
        }

        void OnRotateGeom(object parameter)
        {
            Project proj;
            GetCommandParameterActiveObject(false, parameter, out proj);
            // Returns before any state changes when the project is not an ICAD3DProject.
            if (!(proj is ICAD3DProject)) return;
            var geom_graph = (proj as ICAD3DProject).GeomGraph;
            // Rotation also admits IApplyTransformation nodes that CanManipulateGeometryOfNode
            // would reject, matching the exemption in CanRotateGeom.
            var greyedOut = new ObservableCollection<GeometryNode>(geom_graph.GeometryNodeEnumerator.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && geom_graph.CanTransformNode(gn) && (CanManipulateGeometryOfNode(gn) || gn is IApplyTransformation)));
            if (greyedOut.Count == 0)
            {
                MessageBox.Show("You need at least one object to rotate.");
                return;
            }
            proj.ActiveOperation = "Rotation";

            var win = new RotateWindow(Application.Current.MainWindow, proj as ICAD3DProject, (proj as ICAD3DProject).GeomGraph.GlobalOffset, false);
            WorkspaceContext.AddModelessWindow(proj, win);
            win.AllGeomList = greyedOut;
            PropertyChangedExtendedEventHandler geomChangedHandler = (sender, args) =>
            {
                if (args.PropertyName == "Node")
                {
                    var old_n = (GeometryNode)args.OldValue;
                    if (old_n != null)
                        old_n.IsSelected = false;
                    var new_n = (GeometryNode)args.NewValue;
                    if (new_n != null)
                        new_n.IsSelected = true;
                }
            };
            var selGeomList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
            // Same membership handling as in translate: adding a row selects its node and hooks
            // geomChangedHandler, and removing a row reverses both.
            selGeomList.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems != null)
                {
                    foreach (ObservableIndexedGeometryNode item in args.OldItems)
                    {
                        item.Node.IsSelected = false;
                        item.PropertyChangedExtended -= geomChangedHandler;
                    }
                }
                if (args.NewItems != null)
                {
                    foreach (ObservableIndexedGeometryNode item in args.NewItems)
                    {
                        item.Node.IsSelected = true;
                        item.PropertyChangedExtended += geomChangedHandler;
                    }
                }
            };
            foreach (var g in greyedOut.Where(gn => gn.IsSelected).ToList())
            {
                ObservableIndexedGeometryNode item = new ObservableIndexedGeometryNode();
                item.Node = g;
                selGeomList.Add(item);
            }
            // greyedOut is non-empty here, so greyedOut[0] exists.
            if (selGeomList.Count == 0)
            {
                ObservableIndexedGeometryNode item = new ObservableIndexedGeometryNode();
                item.Node = greyedOut[0];

                selGeomList.Add(item);
            }
            win.SelectedGeomList = selGeomList;

            // The pivot is the mean of the selected nodes' centers. For example, centers (0,0,0)
            // and (2,4,0) give (1,2,0). The count is at least one because of the fallback above.
            Point3D sourceWP = new Point3D(0, 0, 0);
            if (0 < selGeomList.Count)
            {
                foreach (ObservableIndexedGeometryNode item in selGeomList)
                    sourceWP += item.Node.Center;
                sourceWP /= selGeomList.Count();
            }
            // The window starts with a zero angle in radians about the Z axis through that pivot.
            Vector3D v = new Vector3D(0, 0, 1);
            double a = 0;
            angularUnitsType au = angularUnitsType.Radians;

            win.FixedPoint = sourceWP;
            win.AxisVector = v;
            win.Angle = a;
            win.SetAngleUnits(au);

            // The preview uses whatever transformation the window reports; unlike translate, the
            // result is not checked for null.
            Func<IList<ObservableIndexedGeometryNode>, List<Tuple<Entity, string, PropertyData, LabelModel>>> createTempGeom = (nodes) =>
            {
                Transformation transf = win.GetTransformation();

                return CAD3DGraph.getEntitiesWithData(nodes.Select(ni => TransformationNode.doTransform(ni.Node.CleanEntity, transf)));
            };
            var temp_geom = createTempGeom(selGeomList);

            geom_graph.TemporaryGeom.SetPreview(temp_geom, true, true);
            win.DataChanged += (sender, args) => {
                var new_temp = createTempGeom(selGeomList);
                geom_graph.TemporaryGeom.SetPreview(new_temp);
            };

            win.Closing += (sender, args) =>
            {
                foreach (ObservableIndexedGeometryNode item in selGeomList)
                {
                    item.PropertyChangedExtended -= geomChangedHandler;
                }
                geom_graph.TemporaryGeom.EndPreview();
                // The guide is switched off directly, and only when both the display control and
                // its guide exist.
                if ((proj as ICAD3DProject).GeomGraph.GeometryDisplayControl != null && (proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.Guide != null)
                    (proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.Guide.GuideEnabled = false;

                if (win.ModelessResult)
                {
                    // Records the pivot, axis, angle and angle units that were in effect when the
                    // window closed.
                    RotateParameters parameters = new RotateParameters(win.FixedPoint, win.AxisVector, win.Angle, win.GetAngleUnits());
                    Transformation transf = win.GetTransformation();

                    // Collects the open geometry views that show a selected node and implement
                    // IApplyTransformationView, and hands them to the action along with the
                    // transformation.
                    var geomViews = WorkspaceContext.ActiveDocumentView.ProjectViewContext as CADProjectViewContext;
                    var applyTransformViews = geomViews.GeometryViews.Where(view => selGeomList.Any(geom => geom.Node == view.GeometryNode)
                                                                                  && view is IApplyTransformationView).Cast<IApplyTransformationView>();

                    UndoableAction undoable_action = new TransformGeomAction(geom_graph, transf, selGeomList, parameters, applyTransformViews);
                    if (proj.UndoRedoManager.DoAction(undoable_action))
                    {
                        // After a successful rotation, IApplyTransformation nodes stay selected
                        // and all other nodes are deselected.
                        foreach (ObservableIndexedGeometryNode item in selGeomList)
                        {
                            if (item.Node is IApplyTransformation)
                                item.Node.IsSelected = true;
                            else
                                item.Node.IsSelected = false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Error rotating " + selGeomList.Count.ToString() + " objects\n\n" + undoable_action.Log);
                    }
                }
                proj.ActiveOperation = "";
            };
            win.Show();
        }

        /* Scale Geom */

        public ICommand ScaleGeomCommand
        {
            // The RelayCommand is created once on first access and reused; CanScaleGeom gates it.
            get
            {
                if (_scaleGeomCommand == null)
                {
                    _scaleGeomCommand = new RelayCommand(
                        param => OnScaleGeom(param),
                        param => CanScaleGeom(param));
                }
                return _scaleGeomCommand;
            }
        }

        private bool CanScaleGeom(object parameter)
        {
            bool ret = false;
            Project proj;
            // Scale requires every selected GeometryNode to pass CanManipulateGeometryOfNode, with
            // no IApplyTransformation exemption, and at least one ENTITY-level item. Unlike
            // rotate, it does not check CanTransformNode.
            if (GetCommandParameterActiveObject(true, parameter, out proj) && proj.ActiveOperation == "Idle")
            {
                var geom_graph = (proj as ICAD3DProject).GeomGraph;
                bool allowed = true;
                foreach (var n in geom_graph.GeometryDisplayControl.SelectedGeometry)
                {
                    if (n is GeometryNode && !CanManipulateGeometryOfNode(n as GeometryNode))
                    {
                        allowed = false;
                        break;
                    }
                }
                if (allowed)
                {
                    allowed = (geom_graph.GeometryDisplayControl.SelectedGeometry.Any(n => n.EntityLevel == EntityLevel.ENTITY));
                }
                ret = allowed;
            }
            return ret;
        }
    }
}
