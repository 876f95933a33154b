/*
 * Builds a surface from a set of points through a modeless AddSurfaceFromPointsWindow, with an
 * optional preview and a final undoable commit. The first overload takes its points only from the
 * window. The second seeds the window from chosen geometry nodes and commits through a
 * SurfaceFromPointsAction run asynchronously. In both, the preview handler builds the mesh on the
 * long-action worker, shows a copy shifted by the graph's global offset, and reports a count
 * through its out parameter. The Closing handler ends the preview, resets the active operation and
 * commits if confirmed. The mesh variable is shared by the preview and Closing closures, so a
 * previewed mesh can be reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using LORRAVIA.UserInterface;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace LORRAVIA {
    public abstract partial class GeometryCommands : UICommandList {

        void add_surface_from_points_IDW(CAD3DGraph geom_graph, Project proj) {
            // The temporary material is handed to the window and tags each preview piece.
            var tempMat = new MaterialModel(this.Id_gen.Next, "Temp Material");
            var win = new AddSurfaceFromPointsWindow(tempMat, false, Message_Service.WindowsManager);
            win.Init();

            // Preview button handling
            List<Tuple<Entity, string, PropertyData, LabelModel>> newPieces = null;
            Entity mesh = null;

            win.PreviewHandler +=
            delegate (object sender, SurfaceFromPointsArguments args, out int pas)
            {
                // pasTemp carries the vertex count out of the worker lambda, because C# does not
                // let a lambda use an out parameter.
                int pasTemp = 0;
                // pas starts as the point count, which is what gets reported when no mesh is
                // built.
                pas = win.Points.Count;

                DoWorkEventHandler do_work = (s, e) => {
                    var surfaceBuilder = s as BackgroundWorker;
                    List<Point3D> ps = new List<Point3D>();
                    foreach (var itemm in win.Points) {
                        ps.Add( win.Points.ModelExtractor( itemm ) );
                        }
                    mesh = SurfaceFromPointsOperationNode.BuildSurface( ps, args.interpolateOn, args.extrapolateOn, args.interpMethod, args.resolutionType, surfaceBuilder, args.pcSimplificationParameters );
                    if (mesh != null && mesh.Vertices != null)
                        pasTemp = mesh.Vertices.Length;
                    };
                proj.LongActionHandler.SetupLongAction( "Constructing Surface...", true, true, null );
                // The worker's result is read only through the captured mesh variable checked
                // below.
                proj.LongActionHandler.DoLongAction( do_work, args );

                if (mesh != null) {
                    newPieces = new List<Tuple<Entity, string, PropertyData, LabelModel>>( 1 );
                    using (new UserInterface.WaitCursor()) {
                        // The preview uses a clone, so shifting it by minus GlobalOffset for
                        // display leaves mesh itself unmoved for the commit in the Closing
                        // handler.
                        Entity surface = (Entity)mesh.Clone();
                        surface.Translate( -1 * geom_graph.GlobalOffset );
                        newPieces.Add( new Tuple<Entity, string, PropertyData, LabelModel>( surface, "Surface", tempMat, null ) );
                        // The original points become a second preview piece, drawn with line
                        // weight 3 and shifted by the same offset as the surface so the two line
                        // up.
                        if (win.ShowOriginalPoints) {
                            List<Point3D> points = new List<Point3D>();
                            foreach (var item in win.Points) {
                                points.Add( win.Points.ModelExtractor( item ) );
                                }
                            PointCloud pc = new PointCloud( points );
                            pc = (PointCloud)pc.Clone();
                            pc.LineWeightMethod = colorMethodType.byLayer;
                            pc.LineWeight = 3;
                            pc.Translate( -1 * geom_graph.GlobalOffset );
                            newPieces.Add( new Tuple<Entity, string, PropertyData, LabelModel>( pc, "Points", tempMat, null ) );
                            }
                        // Passing eraseExistingPreviewEntitiesOnNextPreview lets the next preview
                        // replace these pieces instead of stacking on them.
                        geom_graph.TemporaryGeom.SetPreview( newPieces, eraseExistingPreviewEntitiesOnNextPreview: true );
                        }

                    // Example: 40 input points giving a mesh of 2,500 vertices report 2,500; with
                    // no mesh the handler returns false and pas stays 40.
                    pas = pasTemp;
                    return true;
                    }
                return false;
                };

            win.Closing += delegate (object sender, System.ComponentModel.CancelEventArgs args)
            {
                geom_graph.TemporaryGeom.EndPreview();
                proj.ActiveOperation = "";
                if (win.ModelessResult) {
                    // The surface is rebuilt from the window's current settings when no preview
                    // mesh exists or the window reports it is not up to date; otherwise the
                    // previewed mesh is committed as is.
                    if ((mesh == null) || !win.IsSurfaceUpToDate) {
                        DoWorkEventHandler work_handler = (s, e) => {
                            var surfaceBuilder = s as BackgroundWorker;
                            var ps = new List<Point3D>();
                            foreach (var item in win.Points)
                                ps.Add( win.Points.ModelExtractor( item ) );
                            
                             mesh = SurfaceFromPointsOperationNode.BuildSurface(ps, win.InterpolateOn, win.Extrapolate, win.InterpolationMethod, win.InterpolationResolution, surfaceBuilder, win.SimplificationParameters);

                            };

                        proj.LongActionHandler.SetupLongAction( "Constructing Surface...", true, true, null );
                        proj.LongActionHandler.DoLongAction( work_handler, args );
                        }

                    if (mesh != null) {
                        // The mesh is added under the graph's horizontal-surface role string; a
                        // failed DoAction shows the action's log.
                        UndoableAction act = new AddPrimitiveGeomAction(geom_graph, "Surface", mesh, null, geom_graph.HorizontalSurfaceRoleString, null, null, true);
                        bool success = false;
                        using (new UserInterface.WaitCursor())
                            success = proj.UndoRedoManager.DoAction(act);
                        if (!success) {
                            MessageBox.Show("Unable to complete add surface operation.\n\n" + act.Log);
                            }
                        }
                    else {
                        // Reached when the rebuild, or the earlier preview, left mesh null.
                        MessageBox.Show("Unable to create surface with given parameters.");
                        }
                    }
                };

            win.Show();
            }

        // in this version, the user can choose geom nodes to use in the surface calc
        void add_surface_from_points_IDW( CAD3DGraph geom_graph, Project proj, List<GeometryNode> nodes ) {


            var tempMat = new MaterialModel(this.Id_gen.Next, "Temp Material");
            var win = new AddSurfaceFromPointsWindow(tempMat, false, Message_Service.WindowsManager);
            win.Init();
            // Points from the chosen nodes are loaded before the window shows, so preview and
            // commit both start from them.
            win.Points.AddGeometry( nodes );
            var ps = new List<Point3D>();

            // Preview button handling
            List<Tuple<Entity, string, PropertyData, LabelModel>> newPieces = null;
            Entity mesh = null;
            win.PreviewHandler +=
            delegate( object sender, SurfaceFromPointsArguments args, out int pas ) {
                pas = win.Points.Count;
                // Here pasTemp starts at the point count, so the reported value falls back to it
                // when the mesh has no vertex array.
                int pasTemp = pas;
                DoWorkEventHandler do_work = ( s, e ) => {
                    var surfaceBuilder = s as BackgroundWorker;
                    var points_for_surface = new List<Point3D>();
                    foreach (var item in win.Points) {
                        points_for_surface.Add( win.Points.ModelExtractor( item ) );
                        }
                    mesh = SurfaceFromPointsOperationNode.BuildSurface( points_for_surface, args.interpolateOn, args.extrapolateOn, args.interpMethod, args.resolutionType, surfaceBuilder, args.pcSimplificationParameters );

                    if (mesh != null && mesh.Vertices != null)
                        pasTemp = mesh.Vertices.Length;
                    };
                proj.LongActionHandler.SetupLongAction( "Constructing Surface...", true, true, null );
                proj.LongActionHandler.DoLongAction( do_work, args );

                if (mesh != null) {
                    newPieces = new List<Tuple<Entity, string, PropertyData, LabelModel>>( 1 );
                    Entity surface = (Entity)mesh.Clone();
                    // As in the first overload, only the clone is shifted by the global offset;
                    // mesh keeps its own coordinates.
                    surface.Translate( -1 * geom_graph.GlobalOffset );
                    newPieces.Add( new Tuple<Entity, string, PropertyData, LabelModel>( surface, "Surface", tempMat, null ) );
                    if (win.ShowOriginalPoints) {
                        List<Point3D> points = new List<Point3D>();
                        foreach (var item in win.Points) {
                            points.Add( win.Points.ModelExtractor( item ) );
                            }
                        PointCloud pc = new PointCloud( points );
                        pc = (PointCloud)pc.Clone();
                        pc.LineWeightMethod = colorMethodType.byLayer;
                        pc.LineWeight = 3;
                        pc.Translate( -1 * geom_graph.GlobalOffset );
                        newPieces.Add( new Tuple<Entity, string, PropertyData, LabelModel>( pc, "Points", tempMat, null ) );
                        }
                    geom_graph.TemporaryGeom.SetPreview( newPieces, eraseExistingPreviewEntitiesOnNextPreview: true );

                    pas = pasTemp;
                    return true;
                    }
                return false;
                };
            win.Closing += delegate ( object sender, System.ComponentModel.CancelEventArgs args ) {
                geom_graph.TemporaryGeom.EndPreview();
                proj.ActiveOperation = "";
                if (win.ModelessResult) {
                    // The action gets the nodes, the mesh from the last preview (null if no
                    // preview built one) and the window's current settings.
                    UndoableAction act = new SurfaceFromPointsAction( nodes, ps, mesh, win.InterpolateOn, win.Extrapolate, win.InterpolationMethod, win.InterpolationResolution, win.SimplificationParameters, geom_graph );
                    // A failure is shown only when the worker's result is an explicit false; a
                    // null or non-bool result shows nothing.
                    EventHandler<RunWorkerCompletedEventArgs> complete_handler = delegate ( object completeSender, RunWorkerCompletedEventArgs completeArgs ) {
                        bool? final_state = ((RFCBackgroundWorker)completeSender).Result as bool?;
                        if (final_state != null && !(bool)final_state) {
                            MessageBox.Show( Application.Current.MainWindow, "Failed to construct a surface.\n\n" + act.Log );
                            }
                        };
                    // A false return means the action did not start; its log is shown and the
                    // handler returns.
                    if (!proj.UndoRedoManager.DoActionAsync( act, proj.LongActionHandler, complete_handler, null, "Constructing Surface...", true, true )) {
                        MessageBox.Show( "Error surface.\n\n" + act.Log );
                        return;
                        }
                    }
                };
            win.Show();
            }
        }
    }
