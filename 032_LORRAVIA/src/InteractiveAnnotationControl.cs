/*
 * Wraps one InteractiveAnnotation tool for a viewport, so callers can rebuild, show, hide and
 * drive it. Reset creates the tool, and until then the other members do nothing or return null.
 * Show refreshes the tool for a node whose bounding box could be updated, and UpdateControlPoint
 * hit-tests the mouse against the annotation's vertices in screen space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Drawing;
using EntityOperators;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Eyeshot3DView;

namespace LORRAVIA
{
    public class InteractiveAnnotationControl
    {
        /// <summary>
        /// Null until Reset; every member except the SelectedNodeEntity setter checks for this.
        /// </summary>
        InteractiveAnnotation _ia;

        public InteractiveAnnotationControl()
        {
        }

        /// <summary>
        /// Each call discards the previous tool and builds a new one for the given viewport.
        /// </summary>
        public void Reset(Render.BaseViewportLayout v, bool rotate = true)
        {
            _ia = new InteractiveAnnotation(v, rotate); 
        }

        public void Show(AnnotationNode node, CAD3DGraph graph)
        {
            Entity e = node.Entity;
            if (_ia != null && Geometer.UpdateBoundingBox(e))
            {
                // hide and re-show annotation tool
                _ia.Show();

                // update tool to match new bounding box
                _ia.SelectedNodeEntity = e;

                // annotation needs to match the geometry and therefore needs to be made anew
                _ia.OriginalNode = new AnnotationNode(
                    node.UID,
                    node.Name,
                    null,
                    node.CleanEntity,
                    node.GeomGraph,
                    node.Params);
            }

            // Geometry nodes are pushed on every call, even when the refresh above was skipped.
            AddGeomGraphNodes(graph);
        }

        public void Hide()
        {
            _ia?.Hide();
        }

        public void AddGeomGraphNodes(CAD3DGraph graph)
        {
            System.Collections.Generic.List<GeometryNode> geom_nodes = new System.Collections.Generic.List<GeometryNode>(graph.GeometryNodeEnumerator);
            if (_ia != null)
            {
                _ia.GeometryNodes = geom_nodes;
                _ia.GeomGraph = graph;
            }
        }

        public void UpdateControlPoint(Eyeshot3DView.LORRAVIAViewportLayout v, System.Drawing.Point pt)
        {
            _ia?.ControlObjectManipulator(update_control_point(v, pt));
        }

        /// <summary>
        /// Returns the index of the vertex nearest the mouse in screen pixels, or -1 when none lies
        /// within 10 pixels.
        /// </summary>
        int update_control_point(Eyeshot3DView.LORRAVIAViewportLayout v, System.Drawing.Point pt)
        {
            int cpIndex = -1;
            if(_ia != null)
            {
                System.Collections.Generic.List<double> distances = new System.Collections.Generic.List<double>();
                foreach (Point3D p in _ia.AnnotationVertices)
                {
                    // Flips Y to count from the viewport bottom: height 600 and mouse Y 100 give
                    // 500.
                    Point2D mouse2D = new Point2D(pt.X, v.Size.Height - pt.Y);
                    Point2D ap2d = v.Viewports[v.ActiveViewportIndex].WorldToScreen(p);
                    double cp_dist = CustomVector.AbsDist(mouse2D, ap2d);
                    distances.Add(cp_dist);
                }
                // With no vertices the minimum is MaxValue, which fails the 10-pixel test, so the
                // result is -1; ties go to the first index, so distances 25, 4, 4 pick index 1.
                double min = distances.Count > 0 ? distances.Min() : double.MaxValue;
                int min_index = distances.IndexOf(min);
                if (min < 10)
                {
                    cpIndex = min_index;
                }
            }
            return cpIndex;
        }

        public Entity SelectedNodeEntity 
        {
            get
            {
                return _ia?.SelectedNodeEntity;
            }
            // Needs Reset to have run first, since the tool is used without a null check.
            set
            {
                _ia.SelectedNodeEntity = value;
            }
        }

        public AnnotationNode OriginalNode
        {
            get
            {
                return _ia?.OriginalNode;
            }
        }

        public Entity OriginalNodeEntity
        {
            get
            {
                return _ia?.OriginalNode?.Entity;
            }
        }

        public System.Collections.Generic.List<Entity> PreviewList
        {
            get
            {
                return _ia?.AnnotationVerticesEntities;
            }
        }
    }
}
