/*
 * Eyeshot multi-linear-path entity drawn as unlit wireframe lines. Draw, Render, DrawSelected and
 * DrawForSelection each wrap the base drawing in Pre and Post, which push three GL attribute
 * groups, switch off lighting and face culling, set polygons to line mode and then restore that
 * state. Normal drawing uses the entity colour, selection highlight uses yellow and isocurves use
 * blue. The node-number map can be swapped out after construction through UpdateNodeNumbering.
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
    public class NodedMultiLinearPath : MultiLinearPath, INodedEntity
    {
        public bool ShowNodes { get; set; }

        public System.Drawing.Color EdgeColor { get; set; }

        /// <summary>
        /// Node-number map passed in at construction and replaced by UpdateNodeNumbering.
        /// </summary>
        private Dictionary<int, int> map;

        public NodedMultiLinearPath(List<LinearPath> another, Dictionary<int, int> map_)
            : base(another)
        {
            this.map = map_;
            ColorMethod = colorMethodType.byEntity;
        }

        /// <summary>
        /// Replaces the map reference; the dictionary passed in is stored as is, not copied.
        /// </summary>
        public void UpdateNodeNumbering(Dictionary<int, int> map_)
        {
            this.map = map_;
        }

        /// <summary>
        /// Empty override, so nothing is drawn in screen space for this entity.
        /// </summary>
        protected override void DrawOnScreen(DrawOnScreenParams drawOnScreenParams)
        {
        }
        
        protected override void DrawEdges(DrawParams d)
        {
            DrawIsocurves(d);
        }

        protected override void DrawIsocurves(DrawParams d)
        {
            gl.PushAttrib(gl.CURRENT_BIT);
            Color isoColor = Color.Blue;
            gl.Color4ub(isoColor.R, isoColor.G, isoColor.B, isoColor.A);
            base.DrawIsocurves(d);
            gl.PopAttrib();
        }

        protected override void Draw(DrawParams data)
        {
            Pre();
            // Sets the entity's Color as the GL colour after Pre has saved the current one; Render
            // does the same.
            gl.Color3fv(Utility.ColorToFloatArray(Color));

            base.Draw(data);

            Post();
        }

        protected override void Render(RenderParams data)
        {
            Pre();
            gl.Color3fv(Utility.ColorToFloatArray(Color));

            base.Render(data);

            Post();
        }

        protected override void DrawSelected(DrawParams drawParams)
        {
            Pre();
            // Selection is drawn in yellow (1, 1, 0) and does not use the entity colour.
            gl.Color3f(1.0f, 1.0f, 0.0f);
            base.DrawSelected(drawParams);
            Post();
        }
        protected override void DrawForSelection(GfxDrawForSelectionParams data)
        {
            Pre();
            base.DrawForSelection(data);
            Post();
        }

        /// <summary>
        /// Pops the three groups Pushed by Pre; every Pre has to be followed by one Post or the GL
        /// attribute stack gets out of step.
        /// </summary>
        private static void Post()
        {
            gl.PopAttrib();
            gl.PopAttrib();
            gl.PopAttrib();
        }

        /// <summary>
        /// Push order is enable, polygon, current, and Post pops the same number, so lighting,
        /// culling, polygon mode and colour return to their earlier values.
        /// </summary>
        private void Pre()
        { //Pre_Attributes
            gl.PushAttrib(gl.ENABLE_BIT);
            gl.PushAttrib(gl.POLYGON_BIT);
            gl.PushAttrib(gl.CURRENT_BIT);
            gl.Disable(gl.LIGHTING);
            gl.Disable(gl.CULL_FACE);
            //wireframe, no shading
            gl.PolygonMode(gl.FRONT_AND_BACK, gl.LINE);
        }
    }
}
