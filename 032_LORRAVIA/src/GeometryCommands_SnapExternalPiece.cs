/*
 * Runs an interactive snap of the selected geometry onto nearby objects through a modeless
 * SnapWindow, and on confirmation applies the window's transform as one undoable action. While the
 * window is open, mouse clicks in the CAD view are passed to the window. Its Closing handler ends
 * the preview, detaches that click handler and resets the project's active operation whatever the
 * result. snappingPreview builds transformed copies of the nodes' entities for display, or returns
 * null while the window has no transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA {
    public abstract partial class GeometryCommands : UICommandList {
        void snap_external_pieces( ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selGeomList, CAD3DGraph geom_graph, CADViewInteractionEvents events, Project proj ) {
            SnapWindow win = new SnapWindow( Message_Service.WindowsManager );
            win.SetBranchRoot( geom_graph.DataGraphNode );
            // Removing before adding leaves exactly one subscription even if the handler was
            // already attached; delegates built from the same target and method compare equal, so
            // the new instance matches.
            events.MouseDown -= new System.Windows.Forms.MouseEventHandler( win.SetGeometry );
            events.MouseDown += new System.Windows.Forms.MouseEventHandler( win.SetGeometry );

            for (int i = 0; i < selGeomList.Count; i++) {
                // The pieces being snapped are highlighted while the window is open.
                selGeomList[ i ].Node.IsSelected = true;
                }

            win.Closing += ( object sender, System.ComponentModel.CancelEventArgs args ) => {
                geom_graph.TemporaryGeom.EndPreview();
                events.MouseDown -= new System.Windows.Forms.MouseEventHandler( win.SetGeometry );
                win.ConfigGuide( false );
                if (win.ModelessResult) {
                    if (win.Transform == null) {
                        MessageBox.Show( "Error snapping nearby objects" );
                        }
                    else {
                        var act = new TransformGeomAction( geom_graph, win.Transform, selGeomList );
                        // Selection is cleared only when the action succeeds, so after a failed
                        // snap the pieces stay selected for another try.
                        if (proj.UndoRedoManager.DoAction( act )) {
                            foreach (var item in selGeomList) {
                                item.Node.IsSelected = false;
                                }
                            }
                        else
                            MessageBox.Show( "Error snapping " + selGeomList.Count.ToString() + " objects\n\n" + act.Log );
                        }
                    }
                proj.ActiveOperation = "";
                };
            win.Show();
            }

        List<Tuple<devDept.Eyeshot.Entities.Entity, String, PropertyData, LabelModel>> snappingPreview( IList<ObservableIndexedGeometryNode> nodes, SnapWindow win, CAD3DGraph geom_graph ) {
            List<Tuple<devDept.Eyeshot.Entities.Entity, String, PropertyData, LabelModel>> res = null;
            if (win.Transform != null) {
                // Each node's clean entity is transformed, then wrapped with its data for display;
                // the nodes themselves are not moved here.
                res = CAD3DGraph.getEntitiesWithData( nodes.Select( ni => TransformationNode.doTransform( ni.Node.CleanEntity, win.Transform ) ) );
                }
            return res;
            }
        }
    }
