/*
 * Mouse handlers for two polyline kinds, both built on PolylineBaseInteraction.
 * Polyline2Interaction previews stored vertices, component vertices and the cursor point, checks
 * the guide point on mouse move, and turns focused left clicks into vertices unless origin-setting
 * mode is on. GeodesicPolylineInteraction previews the finished path plus a geodesic run between
 * the previous and current mesh vertex indices, and records the current index on left click. Both
 * expose their preview through RecentCreation for the viewport to draw.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SW = System.Windows;
using LORRAVIA;
using Eyeshot3DView;

using Point = System.Drawing.Point;
using System.Drawing;

namespace LORRAVIA
{
    public class Polyline2Interaction : PolylineBaseInteraction
    {
        /// <summary>
        /// When true, the next focused click fires the set-origin notification instead of adding a
        /// vertex, and the mode then turns itself off.
        /// </summary>
        public bool SetOriginMode { get; private set; } = false;
        public Polyline2Interaction(Polyline2 polyline) : base(polyline)
        {
        }

        public void UpdateSetOriginMode(bool on)
        {
            SetOriginMode = on;
        }
       

        public Polyline2 Polyline2Instance
        {
            get
            {
                return (Polyline2)Polyline;
            }
        }
        /// <summary>
        /// Nothing is previewed until PointOnCanvas exists; points are gathered in order stored
        /// vertices, component vertices, then the cursor point unless a component is shown.
        /// </summary>
        public override Entity current_polyline
        {
            get
            {
                LinearPath resultPath = null;
                var current_vertices = new List<Point3D>();
                if (Polyline2Instance.PointOnCanvas != null)
                {
                    if (Polyline2Instance.Vertices != null )
                        current_vertices.AddRange(Polyline2Instance.Vertices); 
                    if (Polyline2Instance.Component != null && Polyline2Instance.Component.Vertices != null)
                        current_vertices.AddRange(Polyline2Instance.Component.Vertices);
                    if (Polyline2Instance.Component == null || !Polyline2Instance.Component.ShowComponent)
                        current_vertices.Add(Polyline2Instance.PointOnCanvas);
                }

                // A path needs at least two points, so one stored vertex plus the cursor point
                // already gives a one-segment preview.
                if(current_vertices != null && current_vertices.Count() > 1)
                {
                    resultPath = new LinearPath(current_vertices.ToList());
                    resultPath.Selectable = false;
                }
                   
                return resultPath;
            }
        }

        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            // The guide point is cloned so CheckVertex gets its own copy; a guide point that is
            // not a Point3D passes null.
            Polyline2Instance?.CheckVertex((Polyline2Instance.PolylineGuide.GuidePoint as Point3D)?.Clone() as Point3D);
        }

        public override void OnMouseClick(object sender, MouseEventArgs e)
        {
            LORRAVIAViewportLayout vl = (sender as CADProjectViewContext)?.ViewportLayout;
            // The first click while unfocused only sets focus and registers nothing.
            if (Polyline2Instance.SetFocus)
            {
                // A vertex is added only for a left click with no viewport action running and the
                // cursor off the toolbar, view cube and dividers.
                if (SetOriginMode == false && e.Button == MouseButtons.Left && vl != null && vl.ActionMode == actionType.None && !PointNotInCanvasArea(vl, e.Location))
                {
                    Polyline2Instance.RegisterVertex();
                }
                else if (SetOriginMode == true)
                {
                    Polyline2Instance.NotifySetOriginEvent();
                    SetOriginMode = false;
                }
            }

            Polyline2Instance.SetFocus = true;
        }
    }

    public class GeodesicPolylineInteraction : PolylineBaseInteraction
    {
        public GeodesicPolylineInteraction(GeodesicPolyline polyline) : base(polyline)
        {
        }

        public GeodesicPolyline GeodesicPolylineInstance
        {
            get
            {
                return (GeodesicPolyline)Polyline;
            }
        }

        public override List<Entity> RecentCreation
        {
            get
            {
                List<Entity> resultList = new List<Entity>();
                List<Point3D> outPoints = new List<Point3D>();
                outPoints.AddRange(GeodesicPolylineInstance.CompletePath);

                LinearPath resultPath;

                // A geodesic is run only when both indices are set (not -1) and differ; otherwise
                // the preview is just the completed path.
                if (GeodesicPolylineInstance.PreviousIndex != -1 && GeodesicPolylineInstance.CurrentIndex != -1 && GeodesicPolylineInstance.CurrentIndex != GeodesicPolylineInstance.PreviousIndex)
                {
                    // Runs on every read of this property, so each redraw recomputes the geodesic
                    // between the two indices.
                    GeodesicPolylineInstance.RunGeodesic(GeodesicPolylineInstance.CurrentIndex, GeodesicPolylineInstance.PreviousIndex);
                    List<Point3D> editingPoints;

                    List<Tuple<(int startVertex, int endVertex), List<int>>> editingTriangulations;
                    GeodesicPolylineInstance.OutputPolyline(out editingPoints, out editingTriangulations);
                    if (editingPoints != null && editingPoints.Count > 0)
                    {
                        outPoints.AddRange(editingPoints);
                    }
                }

                resultPath = new LinearPath(outPoints);
                resultPath.LineWeightMethod = colorMethodType.byLayer;
                resultPath.LineWeight = 2;
                resultList.Add(resultPath);
                return resultList;
            }
        } 

        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            var grabbedPoint = (GeodesicPolylineInstance.updateCurrentIndexWithPointAtVertex()) as Point3D;
            
            // A CurrentIndex of -1 means the cursor is not on a vertex, and the last vertex is
            // then left where it was.
            if (GeodesicPolylineInstance.CurrentIndex != -1)
            {
                Polyline.update_on_last_vertex(grabbedPoint);
            }
        }

        public override void OnMouseClick(object sender, MouseEventArgs e)
        {
            LORRAVIAViewportLayout vl = (sender as CADProjectViewContext).ViewportLayout;
            // Unlike the base class, there is no check for the cursor being over toolbar or
            // divider areas.
            if (e.Button == MouseButtons.Left && vl.ActionMode == actionType.None)
            {
                GeodesicPolylineInstance.RecordVertex(GeodesicPolylineInstance.CurrentIndex);
            }
        }
    }
}
