/*
 * Eyeshot mesh entity drawn only as lines in an edge colour, with its surface facets made fully
 * transparent. Visibility is held in its own field, on-screen overlay drawing is turned off, and
 * edge drawing goes through the isocurve drawing, which sets the colour and then restores the GL
 * colour state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using OpenGL;
using LORRAVIA;

namespace Examine3
{
    [Serializable]
    public class NodedMesh : Mesh, INodedEntity
    {
        public bool ShowNodes { get; set; }
        /// <summary>
        /// Visibility is stored in Visible_, which the constructor sets to true.
        /// </summary>
        public override bool Visible { get { return Visible_; } set { Visible_ = value; } }
        public System.Drawing.Color EdgeColor { get; set; }

        private Dictionary<int, int> map;

        private bool Visible_;

        public NodedMesh(Mesh another, Dictionary<int, int> map_)
            : base(another)
        {
            Visible_ = true;
            this.map = map_;
            this.ColorMethod = colorMethodType.byEntity;
            // Colour by entity with alpha 0 makes the facets invisible while the edges are still
            // drawn.
            this.Color = Color.FromArgb(0,0,0,0);  //hide surface facets.
            // The edge colour comes from the WPF application resource when it is a
            // SolidColorBrush; otherwise EdgeColor keeps the default System.Drawing.Color value,
            // which has alpha 0.
            var rc = System.Windows.Application.Current.Resources["ProgramTextColor"] as System.Windows.Media.SolidColorBrush;
            if (rc != null)
            {
                EdgeColor = rc.Color.ToDrawingColor();
            }
        }


        /// <summary>
        /// Empty override, so nothing is drawn in screen space for this entity.
        /// </summary>
        protected override void DrawOnScreen(DrawOnScreenParams drawOnScreenParams)
        {
        }

        /// <summary>
        /// Edges are drawn through the isocurve path so they pick up EdgeColor.
        /// </summary>
        protected override void DrawEdges(DrawParams d)
        {
            DrawIsocurves(d);
        }

        protected override void DrawIsocurves(DrawParams d)
        {
            // Pushing CURRENT_BIT saves the current GL colour, so the PopAttrib below puts it back
            // for later entities.
            gl.PushAttrib(gl.CURRENT_BIT);
            gl.Color4ub(EdgeColor.R, EdgeColor.G, EdgeColor.B, EdgeColor.A);
            base.DrawIsocurves(d);
            gl.PopAttrib();
        }
    }
}
