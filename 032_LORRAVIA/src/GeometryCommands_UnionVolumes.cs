/*
 * Sets up a union of selected volumes through a UnionWindow. While the window is open, the
 * selection list's nodes stay highlighted as entries are added, removed or pointed at another
 * node. On confirmation the nodes are unioned asynchronously as one undoable action. The project's
 * ActiveOperation is UnionGeom while that work runs and goes back to Idle when it finishes or
 * fails to start.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;

namespace LORRAVIA {
    public abstract partial class GeometryCommands : UICommandList {
        void union_geometries( ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selVolumeList, CAD3DGraph graph, Project proj ) {
            // When an entry's Node changes, the old node is unselected and the new one selected,
            // so the highlight follows the entry.
            PropertyChangedExtendedEventHandler excludeExternal = (object sender, PropertyChangedExtendedEventArgs args) => {
                if (args.PropertyName == "Node") {
                    var previous = args.OldValue as GeometryNode;
                    if (previous != null)
                        previous.IsSelected = false;

                    var current = args.NewValue as GeometryNode;
                    if (current != null)
                        current.IsSelected = true;
                    }
                };

            var win = new UnionWindow( proj, Message_Service.WindowsManager );
            foreach (var item in selVolumeList) {
                item.PropertyChangedExtended += excludeExternal;
                }
            // Entries added to or removed from the list gain or lose both the highlight and the
            // Node-change handler, keeping them in step with the list.
            selVolumeList.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs args) => {
                if (args.OldItems != null) {
                    foreach (ObservableIndexedGeometryNode item in args.OldItems) {
                        if (item.Node != null)
                            item.Node.IsSelected = false;
                        item.PropertyChangedExtended -= excludeExternal;
                        }
                    }
                if (args.NewItems != null) {
                    foreach (ObservableIndexedGeometryNode item in args.NewItems) {
                        if (item.Node != null)
                            item.Node.IsSelected = true;
                        item.PropertyChangedExtended += excludeExternal;
                        }
                    }
                };
            win.Closing += (object sender, System.ComponentModel.CancelEventArgs args) => {
                // The Node-change handlers are detached on close whether or not the user
                // confirmed.
                foreach (var item in selVolumeList) {
                    item.PropertyChangedExtended -= excludeExternal;
                    }
                if (win.ModelessResult) {
                    // Entries without a node are skipped; gs is a lazy query, evaluated again by
                    // each Any and by ToArray.
                    var gs = selVolumeList.Where(item => item.Node != null).Select(item => item.Node);
                    // A mix of external and non-external pieces only triggers a warning; all nodes
                    // in gs still go to the one action.
                    if (gs.Any( gn => CAD3DGraph.GetIsExternalPiece( gn ) )) {
                        if (gs.Any( gn => !CAD3DGraph.GetIsExternalPiece( gn ) )) {
                            MessageBox.Show( "Warning:\nYou have selected a mixture of divided external pieces and non-external pieces for union\n\n" + "Two separate union operations will be performed:\n- one on the set of external pieces\n- another on the set of non-external pieces" );
                            }
                        }
                    var act = new UnionGeomAction( graph, gs.ToArray() );
                    // RemoveProps follows the graph's DetachPropertyApplicatorNodeOnGeomOperation
                    // setting, and interrupts are enabled so the cancel handler passed below can
                    // stop the work.
                    act.RemoveProps = graph.DetachPropertyApplicatorNodeOnGeomOperation;
                    act.GeomArgs.EnableInterrupt( true );
                    // On success the selection is cleared; otherwise the exit state picks the
                    // message, for example Cancelled gives "Operation cancelled" and InvalidInput
                    // gives "Geometries do not overlap".
                    EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> work_done_handler = ( object bw, System.ComponentModel.RunWorkerCompletedEventArgs unused ) => {
                        var worker = bw as RFCBackgroundWorker;
                        if (worker != null) {
                            AsyncActionArg res = worker.Result as AsyncActionArg;
                            if (res != null) {
                                string msg = null;
                                if (res.Success) {
                                    foreach (var item in selVolumeList) {
                                        if (item.Node != null)
                                            item.Node.IsSelected = false;
                                        }
                                    }
                                else if (res.ExitState == ExitState.Cancelled)
                                    msg = "Operation cancelled";
                                else if (res.ExitState == ExitState.InvalidInput)
                                    msg = "Geometries do not overlap";
                                else if (res.ExitState == ExitState.Error)
                                    msg = "Error unioning geometries\n" + act.Log;
                                else if (res.ExitState == ExitState.Error)
                                    msg = res.Msg;
                                if (!String.IsNullOrEmpty( msg )) {
                                    MessageBox.Show( msg );
                                    }
                                }
                            }
                        // ActiveOperation returns to Idle on every completion, whether or not a
                        // message was shown.
                        proj.ActiveOperation = "Idle";
                        };
                    proj.ActiveOperation = "UnionGeom";
                    // A false return means the operation did not start, so ActiveOperation is
                    // reset here.
                    if (!proj.UndoRedoManager.DoActionAsync( act, proj.LongActionHandler, work_done_handler, act.GeomArgs.CancelHandler(), "Union Volumes", true, true )) 
                        proj.ActiveOperation = "Idle";
                    }
                };
            }
        }
    }
