/*
 * Draws a set of linear paths as a wireframe and carries a mapping from original node index to
 * global node number. The validity flag is recomputed whenever the mapping is set, in the
 * constructor or in UpdateNodeNumbering. Each draw override wraps the base drawing in Pre and
 * Post. Pre saves three attribute groups, turns off lighting and face culling, and switches
 * polygons to line mode. Post then pops those three groups in turn.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Media3D;
using OpenGL;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;

namespace RS3
{
    public class NodedMultiLinearPath : MultiLinearPath, INodedEntity
    {
        // Node numbering mapping: original node index -> global node number
        private Dictionary<int, int> map;

        // To save the result of numbering validity validation.
        private bool is_numbering_valid = false;

        // Properties
        public bool ShowNodes { get; set; }
        public Color EdgeColor { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public NodedMultiLinearPath(List<LinearPath> another, Dictionary<int, int> map_) : base(another)
        {
            map = map_;
            // The flag is computed once here and again only in UpdateNodeNumbering, so any change
            // to the map must go through that method.
            is_numbering_valid = IsNumberingValid();
            base.ColorMethod = colorMethodType.byEntity;
        }
        public void UpdateNodeNumbering(Dictionary<int, int> map_)
        {
            this.map = map_;
            this.is_numbering_valid = IsNumberingValid();
            return;
        }
        /// <summary>
        /// Splits a non-negative integer into its decimal digits, most significant first: 305 gives
        /// [3, 0, 5]. The do-while ensures that 0 still gives [0].
        /// </summary>
        private int[] convert_id_to_array(int a)
        {
            List<int> id_list = new List<int>();
            do
            {
                id_list.Add(a % 10);
                a = a / 10;
            } while (a != 0);
            id_list.Reverse();
            return id_list.ToArray();
        }
        /// <summary>
        /// Numbering counts as valid only if the map has at least one entry and no value is -1. For
        /// example, {0→4, 1→-1} is invalid.
        /// </summary>
        private bool IsNumberingValid()
        {
            // If the map is null or empty, the numbering is invalid by default.
            if ((map == null) || (map.Count == 0))
            {
                return false;
            }

            foreach (KeyValuePair<int, int> kvp in map)
            {
                if (kvp.Value == -1)
                {
                    return false;
                }
            }
            // Check the numbering validity
            return true;
        }
        protected override void DrawOnScreen(DrawOnScreenParams drawParams)
        {
            base.DrawOnScreen(drawParams);
        }

        /// <summary>
        /// Edges are drawn through the base class's isocurve routine, not its edge routine.
        /// </summary>
        protected override void DrawEdges(DrawParams d)
        {
            base.DrawIsocurves(d);
        }

        protected override void DrawIsocurves(DrawParams d)
        {
            // The enable and polygon state is saved before blue is set and is restored afterward,
            // so the colour change does not affect later drawing.
            gl.PushAttrib(AttribMask.EnableBit | AttribMask.PolygonBit);
            Color color = Color.Blue;
            gl.Color4ub(color.R, color.G, color.B, color.A);
            base.DrawIsocurves(d);
            gl.PopAttrib();
        }

        protected override void Draw(DrawParams data)
        {
            Pre();
            gl.Color3fv(devDept.Geometry.Utility.ColorToFloatArray(Color));
            base.Draw(data);
            Post();
        }

        protected override void Render(RenderParams data)
        {
            Pre();
            gl.Color3fv(devDept.Geometry.Utility.ColorToFloatArray(Color));
            base.Render(data);
            Post();
        }

        protected override void DrawSelected(DrawParams drawParams)
        {
            Pre();
            // Selected paths are drawn in yellow, and this overrides the entity colour used by
            // Draw and Render.
            gl.Color3f(1f, 1f, 0);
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
        /// Pops exactly three attribute groups to match the three pushes in Pre. The two calls must
        /// always be used as a pair, or the attribute stack goes out of balance.
        /// </summary>
        private static void Post()
        {
            gl.PopAttrib();
            gl.PopAttrib();
            gl.PopAttrib();
        }

        private void Pre()
        {
            gl.PushAttrib(AttribMask.EnableBit);
            gl.PushAttrib(AttribMask.PolygonBit);
            gl.PushAttrib(AttribMask.CurrentBit);
            gl.Disable(EnableCap.Lighting);
            gl.Disable(EnableCap.CullFace);
            gl.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
        }


    }
}
