/*
 * Builds convex hull meshes from the selected geometry and adds them to the graph as construction
 * geometry. Execute asks whether to make one hull or one per item, collects points from each
 * entity through includePoints, and passes each point set to MeshUtility.ConvexHullSafe. Each hull
 * that succeeds becomes an AddPrimitiveGeomAction, and these are grouped and run through UndoRedo.
 * Graph notifications are suppressed and the project stays busy until both exit paths restore
 * them.
 */
using System;
using CM2Util;
using static System.Math;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using EntityOperators;


using MathNet.Numerics.LinearAlgebra;

namespace LORRAVIA
{
    public class ConvexHullUIC : UICommandList.ShowOnIdleWithSelectionUIC
    {
        #region Constructor

        public ConvexHullUIC(Workspace context) : base(context, "Convex Hull From Selected") { }

        #endregion

        #region Execution

        /// <summary>
        /// BeginTotalSuppression is matched by EndTotalSuppression on both the no-hull exit and the
        /// normal exit, so any new return after it must also end suppression and set the project
        /// idle.
        /// </summary>
        public override void Execute(object parameter)
        {
            var proj = base.SetProjectToBusy(Proj);
            // Defaults to one combined hull, which is what happens without a prompt when only one
            // item is selected across all entries.
            MessageBoxResult r = MessageBoxResult.Yes;
            if (UID2PCs.Values.SelectMany(pc => pc).Count() > 1)
            {
                r = MessageBox.Show("Would you like to create one convex hull out of all selected geometries?" + "\n\n" +
                    "Yes - Create a convex hull of all selected geometries" + "\n\n" +
                    "No - Create a convex hull for each of selected geometries independently", "Option", MessageBoxButton.YesNo);
            }

            this.GeomGraph.BeginTotalSuppression();

            List<UndoableAction> new_cvhs = new List<UndoableAction>();

            switch (r)
            {
                case MessageBoxResult.Yes:

                    List<devDept.Geometry.Point3D> pts = new List<devDept.Geometry.Point3D>();
                    // Yes branch: points from every selected item go into one list, so at most one
                    // hull is produced.
                    foreach (var pc in UID2PCs.Where(kv => kv.Value != null && kv.Value.Count > 0))
                    {
                        foreach (var p in pc.Value)
                        {
                            includePoints(p.Entity, pts);
                        }
                    }

                    Mesh cvh;
                    // ConvexHullSafe reports failure through its return value; nothing is added
                    // then, and the empty check below reports it.
                    if (EntityOperators.MeshUtility.ConvexHullSafe(pts, out cvh))
                    {
                        // Layers are numbered by successful hulls only: if the second of three
                        // items fails, the hulls land on "Convex Hull 1" and "Convex Hull 2".
                        string layer = "Convex Hull " + (new_cvhs.Count + 1);
                        new_cvhs.Add(new AddPrimitiveGeomAction(this.GeomGraph, layer, null, cvh, CAD3DGraph.CONSTRUCTION_ROLE, null, null, true));
                    }

                    break;

                case MessageBoxResult.No:

                    foreach (var pc in UID2PCs.Where(kv => kv.Value != null && kv.Value.Count > 0))
                    {
                        foreach (var p in pc.Value)
                        {
                            // No branch: a fresh list per item keeps each hull independent of the
                            // other selected items.
                            List<devDept.Geometry.Point3D> iPts = new List<devDept.Geometry.Point3D>();
                            includePoints(p.Entity, iPts);

                            if (EntityOperators.MeshUtility.ConvexHullSafe(iPts, out cvh))
                            {
                                string layer = "Convex Hull " + (new_cvhs.Count + 1);
                                new_cvhs.Add(new AddPrimitiveGeomAction(this.GeomGraph, layer, null, cvh, CAD3DGraph.CONSTRUCTION_ROLE, null, null, true));
                            }
                        }
                    }
                    break;
            }

            if (!new_cvhs.Any())
            {
                
                this.GeomGraph.EndTotalSuppression();
                MessageBox.Show("None of the selected geometries could be used to construct any convex hull.");
                this.SetProjectToIdle(proj);
                return;
            }

            // All hulls reach UndoRedo in a single DoAction call under the name "Convex Hull".
            MultipleUndoableActions mult_undo = new MultipleUndoableActions("Convex Hull", new_cvhs);
            
            if (!this.UndoRedo.DoAction(mult_undo))
            {
                MessageBox.Show("Error creating a convex hull");
            }

            this.GeomGraph.EndTotalSuppression();
            this.SetProjectToIdle(proj);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends the points describing an entity to pts. The first matching type in the order
        /// below is used, so an entity that is both a face and a curve is read through its mesh.
        /// Other types, and cases with null vertices, add nothing; a null list is ignored.
        /// </summary>
        protected static void includePoints(Entity ent, List<devDept.Geometry.Point3D> pts)
        {
            if (pts == null)
                return;

            if (ent is IFace)
            {
                var mesh = Geometer.ConvertToMesh(ent);
                if (mesh?.Vertices == null)
                    return;
                pts.AddRange(mesh.Vertices);
            }
            else if (ent is devDept.Eyeshot.Entities.Point)
            {
                pts.Add((ent as devDept.Eyeshot.Entities.Point).Position);
            }
            else if (ent is ICurve)
            {
                // Curves are tessellated into a linear path and contribute its vertices.
                var llp = (ent as ICurve).ToLinearPath();
                if (llp?.Vertices == null)
                    return;
                pts.AddRange(llp.Vertices);
            }
            else if (ent is PointCloud)
            {
                var pc = (ent as PointCloud);
                if (pc?.Vertices == null)
                    return;
                pts.AddRange(pc.Vertices);
            }
            else if (ent is FastPointCloud)
            {
                var fpc = (ent as FastPointCloud);
                // The flat array is read as x,y,z triples: a length of 6 gives two points, while a
                // length of 7 is rejected whole.
                if (fpc?.PointArray == null || fpc.PointArray.Length % 3 != 0)
                    return;

                for (int i = 0; i < fpc.PointArray.Length; i += 3)
                {
                    pts.Add(new devDept.Geometry.Point3D(fpc.PointArray[i], fpc.PointArray[i + 1], fpc.PointArray[i + 2]));
                }
            }
           
        }
        #endregion
    }
}
