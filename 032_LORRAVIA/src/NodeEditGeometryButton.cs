/*
 * Provides the Edit button for selected geometry nodes: clicking it opens an editor that fits the
 * node's primitive kind, and the button's caption, enabled state and visibility follow the
 * selection and the project's active operation. HandleClicked picks a route from the first node in
 * ActiveNodeList. Annotations, boxes, spheres, ellipsoids and planes go through workspace command
 * objects, and polylines go through GeometryCommands. Cylinder, cone, torus and spring edits are
 * run here in a modeless window. Those four share one sequence: set ActiveOperation, build a
 * separate parameters object, show a temporary preview mesh that is rebuilt on every DataChanged,
 * and on Closing end the preview, commit through an undoable action if accepted, and clear
 * ActiveOperation.
 */
using System;
using System.Windows;
using System.Collections.Generic;

using LORRAVIA.UserInterface;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Edit button specialised for geometry and annotation nodes; it overrides the click handler
    /// and the enable/visibility update of NodeEditButton.
    /// </summary>
    public class NodeEditGeometryButton : NodeEditButton
    {
        public NodeEditGeometryButton()
        {
        }

        /// <summary>
        /// Always returns false here, and the Obsolete attribute makes the compiler warn wherever
        /// it is used.
        /// </summary>
        [Obsolete("Use LORRAVIA.CAD3DGraph.getNotifyUpdateOnOriginalFromClean instead")]
        protected virtual bool getNotifyUpdateOnOriginalFromClean
        {
            get { return false; }
        }
        /// <summary>
        /// Runs when the button is clicked. While annotation geometry is being edited it ends that
        /// edit. Otherwise, when the project is "Idle", it opens the editor that matches the first
        /// selected node.
        /// </summary>
        public override void HandleClicked(Object s, EventArgs e)
        {
            // project3D and project are the same ActiveProject object; the ICAD3DProject view is
            // needed to reach GeomGraph for the global offset and the preview geometry.
            ICAD3DProject project3D = ActiveProject as ICAD3DProject;
            Project project = ActiveProject;
            CAD3DWorkspace workspace = Workspace.This as CAD3DWorkspace;

            // case Edit Anno geom cancel
            if (project != null && project.ActiveOperation == "Edit Annotation Geometry")
            {
                // In this state the button shows "Done Editing" (see
                // updateControlIsEnabledWithProperties), so a click finishes the edit by raising
                // the Done handler, if one is attached, with null sender and arguments.
                CommandList.DoneMenuEventHandler?.Invoke(null, null);
            }
            // Normal case
            else if (ActiveNodeList != null && project != null && project.ActiveOperation == "Idle")
            {
                 //always edit the first one in the Active node list
                    if (ActiveNodeList[0] != null && ActiveNodeList[0] is AnnotationNode)
                    {
                        // The annotation editor is reached through the workspace command, given
                        // the active document view and the "EditGeometry" view mode. Control then
                        // still reaches the cast below, and the branches there run only when the
                        // first node is also a PrimitiveGeomNode.
                        UICommandParameter parameters = new UICommandParameter ();

                        parameters.ActiveObject   = workspace.ActiveDocumentView;
                        parameters.ViewMode       = "EditGeometry";
                        workspace.AnnotationCommandList.EditAnnotationGeometryCommand.Execute  (parameters);
                    }

                // Only the first selected node is edited; the enable logic allows at most one
                // distinct primitive node in the selection.
                PrimitiveGeomNode node;

                node = ActiveNodeList[0] as PrimitiveGeomNode;
                // Any other node type ends the click here with no further action.
                if (null == node) return;

                // The LinearPath test comes before every parameters test, so a polyline node goes
                // to the polyline editor even when it also carries primitive parameters.
                if (node.CleanEntity is LinearPath)
                {
                    var doc = workspace.ActiveCADDocumentViewModel;

                    GeometryCommands.editPolylineGeometry(workspace, doc, node);
                }
                else if (node.GeometryPrimitiveParameters is PrimitiveBoxParameters)
                {
                   // Boxes are edited through the shared primitive command with the "EditGeometry"
                   // view mode rather than by a window built here; spheres, ellipsoids and planes
                   // below follow the same route.
                   UICommandParameter parameters = new UICommandParameter();

                    parameters.ActiveObject = workspace.ActiveDocumentView;
                    parameters.ViewMode = "EditGeometry";
                    workspace.PrimitiveGeometryCommandList.PrimitiveBoxCommand.Execute(parameters);
                }                
                else if (node.GeometryPrimitiveParameters is PrimitiveCylinderParameters)
                {
                    // The operation name marks the project busy, so
                    // updateControlIsEnabledWithProperties disables this button until the Closing
                    // handler clears it.
                    project.ActiveOperation = "EditCylinder";

                    // A new parameters object is built from the node's own, so the window edits a
                    // separate object. The node's current parameters can then be handed to the
                    // undoable action as the earlier state.
                    PrimitiveCylinderParameters Params = new PrimitiveCylinderParameters(node.GeometryPrimitiveParameters as PrimitiveCylinderParameters);
                    // The window is told the graph's global offset and the roles that apply to the
                    // project. It is registered as a modeless window of the project before its
                    // fields are filled from the copied parameters.
                    PrimitiveCylinderWindow win = new PrimitiveCylinderWindow(Application.Current.MainWindow, project3D.GeomGraph.GlobalOffset, project.GetApplicableRoles(), true);
                    WorkspaceContext.AddModelessWindow(project, win);
                    win.Axis0 = Params.Axis0;
                    win.Axis1 = Params.Axis1;
                    win.Radius = Params.Radius;
                    win.Slices = Params.Slices;
                    win.ComboRole = node.Role;

                    string tempName = "Cylinder Preview";
                    List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> entityList = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    // The first preview is built straight from the stored parameters, and the two
                    // extra flags are passed only on this first SetPreview call.
                    var bounds = devDept.Eyeshot.Entities.Mesh.CreateCylinder(Params.Radius, Params.Axis0, Params.Axis1, Params.Slices);
                    entityList.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds, tempName, null, null));
                    project3D.GeomGraph.TemporaryGeom.SetPreview(entityList, true, true);

                    // Rebuilds the preview each time a value in the window changes; the handler
                    // captures win, project3D and tempName.
                    win.DataChanged += new EventHandler((sender, args) =>
                    {
                        var list = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);

                        var c0 = win.Axis0;
                        var c1 = win.Axis1;
                        var r = win.Radius;
                        var slices = win.Slices;

                        // A cylinder is built only for a positive radius, at least three slices
                        // and two distinct axis ends. For example, Axis0 = Axis1 = (0,0,0) gives a
                        // squared distance of 0, so the list stays empty and no mesh is made from
                        // that input.
                        if (0 < r && 2 < slices && 0 < Point3D.DistanceSquared(c0, c1))
                        {
                            var bounds2 = devDept.Eyeshot.Entities.Mesh.CreateCylinder(r, c0, c1, slices);
                            list.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds2, tempName, null, null));
                        }

                        project3D.GeomGraph.TemporaryGeom.SetPreview(list);
                    });

                    // Runs whenever the window closes, whether accepted or not, so the preview is
                    // always ended first and the operation name is always cleared last.
                    win.Closing += new System.ComponentModel.CancelEventHandler((sender, args) =>
                    {
                        project3D.GeomGraph.TemporaryGeom.EndPreview();

                        // Values are copied back only when the window reports an accepted result;
                        // a cancel leaves the node and its parameters untouched.
                        if (win.ModelessResult)
                        {
                            Params.Axis0 = win.Axis0;
                            Params.Axis1 = win.Axis1;
                            Params.Radius = win.Radius;
                            Params.Slices = win.Slices;
                            node.Role = win.ComboRole;

                            Mesh bcE = null;
                            // Uses the same validity test as the preview. If the values fail it,
                            // bcE stays null and is passed to the action as it is.
                            if (0 < Params.Radius && 2 < Params.Slices && 0 < Point3D.DistanceSquared(Params.Axis0, Params.Axis1))
                            {
                                bcE = Mesh.CreateCylinder(Params.Radius, Params.Axis0, Params.Axis1, Params.Slices);
                            }
                            // The action receives the new mesh and the edited parameters alongside
                            // the node's current CleanEntity and parameters. Running it through
                            // UndoRedoManager lets the edit be undone like other changes.
                            UndoableAction action = new EditPrimitiveGeomAction(node, bcE, node.CleanEntity,
                                                                                  Params, node.GeometryPrimitiveParameters, false);

                            if (!project.UndoRedoManager.DoAction(action))
                            {
                                // On failure the action's Log text is shown under a fixed message.
                                MessageBox.Show("Error editing cylinder.\n\n" + action.Log);
                            }
                        }

                        // Clearing the operation name lets the button's enable logic recover once
                        // the window is gone.
                        project.ActiveOperation = "";
                    });
                    win.Show();
                }
                else if (node.GeometryPrimitiveParameters is PrimitiveConeParameters)
                {
                    // Cone editing repeats the cylinder sequence with separate top and bottom
                    // radii.
                    project.ActiveOperation = "EditCone";

                    PrimitiveConeParameters Params = new PrimitiveConeParameters(node.GeometryPrimitiveParameters as PrimitiveConeParameters);
                    PrimitiveConeWindow win = new PrimitiveConeWindow(Application.Current.MainWindow, project3D.GeomGraph.GlobalOffset, project.GetApplicableRoles(), true);
                    WorkspaceContext.AddModelessWindow(project, win);
                    win.Axis0 = Params.Axis0;
                    win.Axis1 = Params.Axis1;
                    win.TopRadius = Params.TopRadius;
                    win.BottomRadius = Params.BottomRadius;
                    win.Slices = Params.Slices;
                    win.ComboRole = node.Role;

                    string tempName = "Cone Preview";
                    List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> entityList = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    // CreateCone takes the bottom radius before the top radius, the reverse of the
                    // order the window fields are filled in.
                    var bounds = devDept.Eyeshot.Entities.Mesh.CreateCone(Params.BottomRadius, Params.TopRadius, Params.Axis0, Params.Axis1, Params.Slices);
                    entityList.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds, tempName, null, null));
                    project3D.GeomGraph.TemporaryGeom.SetPreview(entityList, true, true);

                    win.DataChanged += new EventHandler((sender, args) =>
                    {
                        var list = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);

                        var c0 = win.Axis0;
                        var c1 = win.Axis1;
                        var rBot = win.BottomRadius;
                        var rTop = win.TopRadius;
                        var slices = win.Slices;

                        // Both radii must be non-negative and at least one positive. For example,
                        // top 0 and bottom 2 passes the second clause and gives a pointed cone,
                        // while 0 and 0 passes neither clause, so no mesh is built.
                        if ((0 < rTop && 0 <= rBot) || (0 <= rTop && 0 < rBot))
                        {
                            // The slice and axis tests match the cylinder: at least three slices
                            // and distinct axis ends.
                            if (2 < slices && 0 < Point3D.DistanceSquared(c0, c1))
                            {
                                var bounds2 = devDept.Eyeshot.Entities.Mesh.CreateCone(rBot, rTop, c0, c1, slices);
                                list.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds2, tempName, null, null));
                            }
                        }

                        project3D.GeomGraph.TemporaryGeom.SetPreview(list);
                    });

                    win.Closing += new System.ComponentModel.CancelEventHandler((sender, args) =>
                    {
                        project3D.GeomGraph.TemporaryGeom.EndPreview();

                        if (win.ModelessResult)
                        {
                            Params.Axis0 = win.Axis0;
                            Params.Axis1 = win.Axis1;
                            Params.BottomRadius = win.BottomRadius;
                            Params.TopRadius = win.TopRadius;
                            Params.Slices = win.Slices;
                            node.Role = win.ComboRole;

                            Mesh bcE = null;

                            // Same two-stage validity test as the preview, applied to the values
                            // accepted from the window.
                            if ((0 < Params.TopRadius && 0 <= Params.BottomRadius) || (0 <= Params.TopRadius && 0 < Params.BottomRadius))
                            {
                                if (2 < Params.Slices && 0 < Point3D.DistanceSquared(Params.Axis0, Params.Axis1))
                                {
                                    bcE = Mesh.CreateCone(Params.BottomRadius, Params.TopRadius, Params.Axis0, Params.Axis1, Params.Slices);
                                }
                            }
                            // As for the cylinder, bcE stays null when validation fails and is
                            // passed to the action as it is.
                            UndoableAction action = new EditPrimitiveGeomAction(node, bcE, node.CleanEntity,
                                                                                  Params, node.GeometryPrimitiveParameters, false);

                            if (!project.UndoRedoManager.DoAction(action))
                            {
                                MessageBox.Show("Error editing cone.\n\n" + action.Log);
                            }
                        }

                        project.ActiveOperation = "";
                    });
                    win.Show();
                }
                else if (node.GeometryPrimitiveParameters is PrimitiveSphereParameters)
                {
                    UICommandParameter parameters = new UICommandParameter();

                    parameters.ActiveObject = workspace.ActiveDocumentView;
                    parameters.ViewMode = "EditGeometry";
                    workspace.PrimitiveGeometryCommandList.PrimitiveSphereCommand.Execute(parameters);
                }
                else if (node.GeometryPrimitiveParameters is PrimitiveEllipsoidParameters)
                {
                    UICommandParameter parameters = new UICommandParameter();

                    parameters.ActiveObject = workspace.ActiveDocumentView;
                    parameters.ViewMode = "EditGeometry";
                    workspace.PrimitiveGeometryCommandList.PrimitiveEllipsoidCommand.Execute(parameters);
                }
                else if (node.GeometryPrimitiveParameters is PrimitiveTorusParameters)
                {
                    // Torus editing places the shape by a center point instead of two axis ends.
                    project.ActiveOperation = "EditTorus";

                    PrimitiveTorusParameters Params = new PrimitiveTorusParameters(node.GeometryPrimitiveParameters as PrimitiveTorusParameters);
                    PrimitiveTorusWindow win = new PrimitiveTorusWindow(Application.Current.MainWindow, project3D.GeomGraph.GlobalOffset, project.GetApplicableRoles(), true);
                    WorkspaceContext.AddModelessWindow(project, win);
                    win.Center = Params.Center;
                    win.MajorRadius = Params.MajorRadius;
                    win.MinorRadius = Params.MinorRadius;
                    win.Subdivisions = Params.Subdivisions;
                    win.Stacks = Params.Stacks;
                    win.ComboRole = node.Role;

                    string tempName = "Torus Preview";
                    List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> entityList = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    // CreateTorus takes the stacks before the subdivisions, the reverse of the
                    // order in which the window fields are set. The mesh is created without the
                    // center and then moved by Translate.
                    var bounds = devDept.Eyeshot.Entities.Mesh.CreateTorus(Params.MajorRadius, Params.MinorRadius, Params.Stacks, Params.Subdivisions);
                    bounds.Translate(Params.Center);
                    entityList.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds, tempName, null, null));
                    project3D.GeomGraph.TemporaryGeom.SetPreview(entityList, true, true);

                    win.DataChanged += new EventHandler((sender, args) =>
                    {
                        var list = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);

                        var c = win.Center;
                        var rMajor = win.MajorRadius;
                        var rMinor = win.MinorRadius;
                        var subdivisions = win.Subdivisions;
                        var stacks = win.Stacks;

                        // The preview needs both radii positive and at least three subdivisions
                        // and three stacks. For example, MinorRadius 0 leaves the list empty.
                        if (0 < rMajor && 0 < rMinor && 3 <= subdivisions && 3 <= stacks)
                        {
                            var bounds2 = devDept.Eyeshot.Entities.Mesh.CreateTorus(rMajor, rMinor, stacks, subdivisions);
                            bounds2.Translate(c);
                            list.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds2, tempName, null, null));
                        }

                        project3D.GeomGraph.TemporaryGeom.SetPreview(list);
                    });

                    win.Closing += new System.ComponentModel.CancelEventHandler((sender, args) =>
                    {
                        project3D.GeomGraph.TemporaryGeom.EndPreview();

                        if (win.ModelessResult)
                        {
                            Params.Center = win.Center;
                            Params.MajorRadius = win.MajorRadius;
                            Params.MinorRadius = win.MinorRadius;
                            Params.Subdivisions = win.Subdivisions;
                            Params.Stacks = win.Stacks;
                            node.Role = win.ComboRole;

                            Mesh bcE = null;
                            // Repeats the preview test on the accepted values before building and
                            // translating the committed mesh.
                            if (0 < Params.MajorRadius && 0 < Params.MinorRadius && 3 <= Params.Subdivisions && 3 <= Params.Stacks)
                            {
                                bcE = Mesh.CreateTorus(Params.MajorRadius, Params.MinorRadius, Params.Stacks, Params.Subdivisions);
                                bcE.Translate(Params.Center);
                            };

                            UndoableAction action = new EditPrimitiveGeomAction(node, bcE, node.CleanEntity,
                                                                                 Params, node.GeometryPrimitiveParameters, false);
                            if (!project.UndoRedoManager.DoAction(action))
                            {
                                MessageBox.Show("Error editing Torus.\n\n" + action.Log);
                            }
                        }
                        project.ActiveOperation = "";
                    });
                    win.Show();
                }
                else if (node.GeometryPrimitiveParameters is PrimitiveSpringParameters)
                {
                    // Spring editing follows the same sequence with a center, two radii, sides,
                    // rings, pitch and turns.
                    project.ActiveOperation = "EditSpring";

                    PrimitiveSpringParameters Params = new PrimitiveSpringParameters(node.GeometryPrimitiveParameters as PrimitiveSpringParameters);
                    PrimitiveSpringWindow win = new PrimitiveSpringWindow(Application.Current.MainWindow, project3D.GeomGraph.GlobalOffset, project.GetApplicableRoles(), true);
                    WorkspaceContext.AddModelessWindow(project, win);
                    win.Center = Params.Center;
                    win.Radius = Params.Radius;
                    win.WireRadius = Params.WireRadius;
                    win.Sides = Params.Sides;
                    win.Rings = Params.Rings;
                    win.Pitch = Params.Pitch;
                    win.Turns = Params.Turns;
                    win.ComboRole = node.Role;

                    string tempName = "Spring Preview";
                    List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> entityList = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    // As with the torus, the spring mesh is created without the center and then
                    // moved by Translate(Center).
                    var bounds = devDept.Eyeshot.Entities.Mesh.CreateSpring(Params.Radius, Params.WireRadius, Params.Sides, Params.Rings, Params.Pitch, Params.Turns);
                    bounds.Translate(Params.Center);
                    entityList.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds, tempName, null, null));
                    project3D.GeomGraph.TemporaryGeom.SetPreview(entityList, true, true);

                    win.DataChanged += new EventHandler((sender, args) =>
                    {
                        var list = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(1);

                        var c = win.Center;
                        var r = win.Radius;
                        var wr = win.WireRadius;
                        var sides = win.Sides;
                        var rings = win.Rings;
                        var Pitch = win.Pitch;
                        var turns = win.Turns;

                        // The preview needs positive radius, wire radius and turns, at least three
                        // sides, at least two rings and a pitch of at least 1. For example, a
                        // pitch of 0.5 fails, so nothing is previewed.
                        if (0 < r && 0 < wr && 3 <= sides && 2 <= rings && 1 <= Pitch && 0 < turns)
                        {
                            var bounds2 = devDept.Eyeshot.Entities.Mesh.CreateSpring(r, wr, sides, rings, Pitch, turns);
                            bounds2.Translate(c);
                            list.Add(new Tuple<Entity, string, PropertyData, LabelModel>(bounds2, tempName, null, null));
                        }

                        project3D.GeomGraph.TemporaryGeom.SetPreview(list);
                    });

                    win.Closing += new System.ComponentModel.CancelEventHandler((sender, args) =>
                    {
                        project3D.GeomGraph.TemporaryGeom.EndPreview();

                        if (win.ModelessResult)
                        {
                            Params.Center = win.Center;
                            Params.Radius = win.Radius;
                            Params.WireRadius = win.WireRadius;
                            Params.Sides = win.Sides;
                            Params.Rings = win.Rings;
                            Params.Pitch = win.Pitch;
                            Params.Turns = win.Turns;
                            node.Role = win.ComboRole;

                            Mesh bcE = null;
                            // Same bounds as the preview check; if any fails, bcE stays null.
                            if (0 < Params.Radius && 0 < Params.WireRadius && 3 <= Params.Sides && 2 <= Params.Rings && 1 <= Params.Pitch && 0 < Params.Turns)
                            {
                                bcE = Mesh.CreateSpring(Params.Radius, Params.WireRadius, Params.Sides, Params.Rings, Params.Pitch, Params.Turns);
                                bcE.Translate(Params.Center);
                            };

                            // Commits through the undo manager like the other window-based edits,
                            // and shows the Log text on failure.
                            UndoableAction action = new EditPrimitiveGeomAction(node, bcE, node.CleanEntity, Params, node.GeometryPrimitiveParameters, false);
                            if (!project.UndoRedoManager.DoAction(action))
                            {
                                MessageBox.Show("Error editing Spring.\n\n" + action.Log);
                            }
                        }
                        project.ActiveOperation = "";
                    });
                    win.Show();
                }
                else if (node.GeometryPrimitiveParameters is PrimitivePlaneParameters)
                {
                    // Planes go through the shared primitive command, like boxes, spheres and
                    // ellipsoids.
                    UICommandParameter parameters = new UICommandParameter();

                    parameters.ActiveObject = workspace.ActiveDocumentView;
                    parameters.ViewMode = "EditGeometry";
                    workspace.PrimitiveGeometryCommandList.PrimitivePlaneCommand.Execute(parameters);
                }
            }
        }

        /// <summary>
        /// Tells whether a node counts as an editable primitive: it must be an end node and a
        /// PrimitiveGeomNode whose CleanEntity is a LinearPath or an AnnotationPolylineNeverDrawn,
        /// or whose GeometryPrimitiveParameters is non-null. It is virtual so derived buttons can
        /// change the test.
        /// </summary>
        protected virtual bool CheckOnNodeAndEntityType(CAD3DNode Node)
        {
            return Node.IsEndNode() 
                && Node is PrimitiveGeomNode
                && ((Node as PrimitiveGeomNode).CleanEntity is LinearPath || (Node as PrimitiveGeomNode).GeometryPrimitiveParameters != null || (Node as PrimitiveGeomNode).CleanEntity is AnnotationPolylineNeverDrawn)
                ;
        }


        /// <summary>
        /// Sets the caption, enabled state and visibility. The order matters: the annotation-edit
        /// state is checked first, then the busy check, then the selection.
        /// </summary>
        protected override void updateControlIsEnabledWithProperties()
        {
            var result = false;
            PrimitiveGeomNode firstNode = null;

            // Case edit annotation geometry
            if (ActiveProject != null && ActiveProject.ActiveOperation == "Edit Annotation Geometry")
            {
                // During annotation geometry editing the button stays usable as "Done Editing",
                // matching the first branch of HandleClicked.
                this.IsEnabled = true;
                this.Content = "Done Editing";
                return;
            }

            else
                this.Content = "Edit";

            // Normal case:
            // If the project is not idle, disable the button
            if (ActiveProject != null && ActiveProject.ActiveOperation != "Idle")
            {
                // Any operation other than "Idle" disables the button but leaves its visibility
                // unchanged. When ActiveProject is null this check is skipped and the selection
                // decides.
                this.IsEnabled = false;
                return;
            }

            // Enable this button only if:
            //      - we only have one prim node selected, OR
            //      - the selected nodes are annotations
            //
            if (ActiveNodeList != null && ActiveProjectViewContext != null)
            {
                // Walks the whole selection and stops at the first node that disqualifies it. An
                // empty list leaves result false, so the button is hidden.
                foreach (CAD3DNode node in ActiveNodeList)
                {
                    // Only 1 prim allowed
                    if(CheckOnNodeAndEntityType(node))
                    {
                        // A second primitive that differs (by !=) from the first one found
                        // disables the button. Example: [primA, annotation] gives true, [primA,
                        // primA] gives true, and [primA, primB] gives false at primB.
                        if (firstNode != null && node as PrimitiveGeomNode != firstNode)
                        {
                            result = false;
                            break;
                        }
                        result = true;
                        firstNode = node as PrimitiveGeomNode;
                    }

                    // Also allow annotations
                    else if (node.IsEndNode() && node is AnnotationNode)
                    {
                            // Annotation end nodes keep the selection valid; they do not count
                            // toward the single-primitive limit.
                            result = true;
                    }
                    else
                    {
                        // Any node that is neither an editable primitive nor an annotation end
                        // node disables the button at once.
                        result = false;        // Invalid node
                        break;
                    }
                }
            }

            // The button is enabled and shown together, or disabled and collapsed together, so it
            // takes no layout space when it cannot be used.
            if (result)
            {
                this.IsEnabled = true;
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.IsEnabled = false;
                this.Visibility = Visibility.Collapsed;
            }
        }
    }
}
