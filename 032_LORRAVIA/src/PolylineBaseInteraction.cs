/*
 * Base mouse handler for drawing a polyline in the viewport. It previews the recorded vertices
 * plus the cursor point as a thick, unselectable path, moves the pending last vertex to the guide
 * point on mouse move, and records a vertex on a left click outside the viewport's UI overlays.
 * Subclasses override the preview and the handlers.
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
    public class PolylineBaseInteraction
    {
        /// <summary>
        /// RecentCreation clears and refills this list on each read, so callers get the same
        /// instance and its contents change on the next read.
        /// </summary>
        protected List<Entity> _buffered_preview = new List<Entity>();

        public PolylineBaseInteraction(PolylineBase polyline)
        {
            Polyline = polyline;
        }

        public PolylineBase Polyline { get; protected set; }

        public virtual Entity current_polyline
        {
            get
            {
                LinearPath resultPath = null;
                // Needs both the vertex list and a cursor point; the cursor point is appended, so
                // one recorded vertex already yields a two-point preview.
                if (Polyline.Vertices != null && Polyline.PointOnCanvas != null)
                {
                    List<Point3D> points = Polyline.Vertices.ToList();
                    points.Add(Polyline.PointOnCanvas);
                    if (points!= null && points.Count() > 1)
                    {
                        resultPath = new LinearPath(points.ToList());
                        resultPath.LineWeightMethod = colorMethodType.byLayer;
                        resultPath.LineWeight = 10.0f;
                        resultPath.Selectable = false;
                    } 
                }
                return resultPath;
            } 
        }

        public virtual List<Entity> RecentCreation
        {
            get
            {
                _buffered_preview.Clear();
                // current_polyline is a computed getter, so it builds one path for the null check
                // and a second one that is added.
                if (current_polyline != null)
                {
                    _buffered_preview.Add(current_polyline);
                }
                return _buffered_preview;
            }
        }

        public virtual void OnMouseMove(object sender, MouseEventArgs e)
        {
            Polyline.update_on_last_vertex(Polyline.PolylineGuide?.GuidePoint);
        }

        public virtual void OnMouseClick(object sender, MouseEventArgs e)
        {
            LORRAVIAViewportLayout vl = (sender as CADProjectViewContext).ViewportLayout;
            if (e.Button == MouseButtons.Left && vl.ActionMode == actionType.None && !PointNotInCanvasArea(vl, e.Location))
            {
                // Passes null, leaving the vertex choice to the polyline itself.
                Polyline.RecordVertex(null);
            }
        }

        public static bool PointNotInCanvasArea(LORRAVIAViewportLayout vl, Point pt)
        {
            // Returns false when there is no viewport layout, so the point counts as inside the
            // canvas.
            var out_of_view = false;
            if(vl != null) {
                out_of_view = vl.IsMouseOverToolBar(pt) || vl.IsMouseOverViewCubeIcon(pt) || Render.ViewportLayoutUIExtension.is_hovering_over_any_dividers(vl, pt);
            }
            return out_of_view;
        }
    }
}
