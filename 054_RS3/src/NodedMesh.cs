/*
 * Surface mesh entity that keeps its own visibility flag and draws its edges as isocurves in a
 * chosen edge colour. The GL current colour is saved before that drawing and restored after it, so
 * the colour does not carry over into later draws. Private helpers split an id into decimal digits
 * and check the node numbering map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using OpenGL;
using System.Drawing;

namespace RS3
{
    public partial class NodedMesh : Mesh, INodedEntity
    {
        // Node numbering mapping: original node index -> global node number
        private Dictionary<int, int> map;

        // Visibility is kept here, apart from the base class's storage, and starts as true.
        private bool Visible_ = true;

        public bool ShowNodes { get; set; }

        public override bool Visible
        {
            get
            {
                return Visible_;
            }
            set
            {
                Visible_ = value;
            }
        }

        public Color EdgeColor { get; set; }

        /// <summary>
        /// Returns digits most significant first, so 305 gives [3, 0, 5]. Zero gives [0], because
        /// the loop does not run.
        /// </summary>
        private int[] convert_id_to_array(int id)
        {
            List<int> array = new List<int>();
            if (id == 0)
            {
                array.Add(0);
                array.ToArray();
            }
            while (id != 0)
            {
                array.Add(id % 10);
                id = id / 10;
            }
            array.Reverse();
            return array.ToArray();
        }

        /// <summary>
        /// Valid only when the map has entries and no entry is mapped to -1.
        /// </summary>
        private bool IsNumberingValid()
        {
            if (map == null || map.Count == 0)
                return false;
            foreach (KeyValuePair<int, int> pair in map)
            {
                if (pair.Value == -1)
                    return false;
            }
            return true;
        }

        protected override void DrawOnScreen(DrawOnScreenParams drawOnScreenParams)
        {
            base.DrawOnScreen(drawOnScreenParams);
        }

        protected override void DrawEdges(DrawParams d)
        {
            // Edges go through the isocurve path, so both are drawn in EdgeColor.
            DrawIsocurves(d);
        }

        protected override void DrawIsocurves(DrawParams d)
        {
            gl.PushAttrib(gl.GL_CURRENT_BIT);
            gl.Color4ub(EdgeColor.R, EdgeColor.G, EdgeColor.B, EdgeColor.A);
            base.DrawIsocurves(d);
            gl.PopAttrib();
        }


        protected override void Draw(DrawParams data) { base.Draw(data); }
        protected override void Render(RenderParams data) { base.Render(data); }
    }
}
