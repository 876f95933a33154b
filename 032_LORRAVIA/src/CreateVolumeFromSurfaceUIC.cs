
/*
 * Lets the user turn one selected open surface into a volume by extruding it along Z down to a
 * chosen elevation and cutting. Execute first finds a usable surface through validatedGeometry,
 * then derives a default lower elevation from the mesh bounding box and opens a modeless window
 * that previews the result. The project is set busy before the window opens and set idle again
 * only in its Closed handler, so it stays busy for as long as the window is open. Confirming the
 * window runs an ExtrudeSurfaceAndCut action through undo/redo. isValidType and postAction are
 * hooks that subclasses can override.
 */
using System.Linq;

using System;


using System.Windows;

using devDept.Geometry;


using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using MeshUtility = EntityOperators.MeshUtility;

namespace LORRAVIA
{
    /// <summary>
    /// A UICommand to create a volume by extruding a selected open surface
    /// </summary>
    public class CreateVolumeFromSurfaceUIC : UICommandList.WithSelectionUIC
    {


      
        public CreateVolumeFromSurfaceUIC(Workspace context, string name) : base(context, name, 1) { }

        

        public override void Execute(object parameter)
        {
            if (!validatedGeometry(out var gn, out var om))
            {
                MessageBox.Show("Invalid geometry(s) selected for creating a volume.");
                return;
            }

            // limit the lower bound for extrusion
            Utility.BoundingBox(om.Vertices, out var lb, out var ub);
            // The bounding box helper can leave either corner null, and the elevation below cannot
            // be derived without both.
            if (lb == null || ub == null)
            {
                MessageBox.Show("Invalid geometry.\n\n");
                return;
            }

            var proj = SetProjectToBusy(Proj);

            // The default bottom sits below the surface's lowest point by half its height, rounded
            // down, plus one. For example, lb.Z = 10 and ub.Z = 25 give floor(7.5) = 7, so z0 = 10
            // - 7 - 1 = 2.
            double z0 = lb.Z - Math.Floor((ub.Z - lb.Z) / 2) - 1;
            var win = new CreateExternalFromSurfaceWindow(Application.Current.MainWindow, GeomGraph.GlobalOffset, om, z0, lb.Z);
            WorkspaceContext.AddModelessWindow(Proj, win);
            
            // Each preview update from the window replaces the temporary geometry shown in the
            // view.
            win.UpdatePreviewEvent += () =>
            {
                // setting up preview
                GeomGraph.TemporaryGeom.SetPreview(win.Preview);
            };
            
            win.Closed += (sender, args) =>
            {
                // The preview is removed on every close, whether the user confirmed or cancelled.
                GeomGraph.TemporaryGeom.EndPreview();
                if (win.ModelessResult)
                {
                    // extrude surface and cut
                    List<ObservableIndexedGeometryNode> iogns = new List<ObservableIndexedGeometryNode>(1)
                    {
                        new ObservableIndexedGeometryNode()
                        {
                            Node = gn
                        }
                    };
                    var action = new ExtrudeSurfaceAndCut(GeomGraph,
                                                          iogns,
                                                          Vector3D.AxisZ, 
                                                          0.0,
                                                          win.ElevationVal);
                        
                    // On failure the action's log is appended to the message so the user can see
                    // why the extrusion failed.
                    if (UndoRedo.DoAction(action))
                    {
                        postAction(action);
                    }
                    else
                    {
                        MessageBox.Show("Cannot extrude the surface\n\n" + action.Log);
                    }

                }

                // This runs after both the confirmed and cancelled branches, so the busy state set
                // before the window opened is always released here.
                SetProjectToIdle(proj);
            };
            // The window is modeless, so Execute returns at once and all later work happens in the
            // handlers above.
            win.Show();
        }


        /// <summary>
        /// Picks the first selected node that passes isValidType, has an input mesh that is an open
        /// surface, and whose contour edges form exactly one disjoint group. It returns false when
        /// nothing qualifies.
        /// </summary>
        protected virtual bool validatedGeometry(out GeometryNode gn, out Mesh om)
        {
            gn = null;
            om = null;
            var uid2gn = UID2GN;
            if (uid2gn == null || !uid2gn.Any()) return false;
            HashSet<(int, int)> contourE = default;
            foreach (var kv in uid2gn)
            {
                if (isValidType(kv.Value))
                {
                    var m = kv.Value?.Sub?.Mesh?.Input;
                    if (!Geometer.IsOpenSurface(m))
                        continue;
                    MeshUtility.Edge.GetContourEdges(m?.Triangles, ref contourE);
                    
                    // A count other than one means the boundary splits into several pieces, or
                    // could not be grouped, so the node is skipped.
                    var groups = MeshUtility.Edge.FindDisjoint(contourE);
                    if (groups == null || groups.Count != 1)
                        continue;
                    gn = kv.Value;
                    om = m;
                    break;
                }
            }

            return gn != null && om != null;
        }

        /// <summary>
        /// By default every node is accepted.
        /// </summary>
        protected virtual bool isValidType(GeometryNode gn)
        {
            return true;
        }

        /// <summary>
        /// By default this does nothing, and Execute ignores the returned value.
        /// </summary>
        protected virtual bool postAction(ExtrudeSurfaceAndCut action)
        {
            return true;
        }
    }
}
