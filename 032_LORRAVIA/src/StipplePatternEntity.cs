/*
 * A Mesh entity that draws its edges and silhouettes in a fixed colour, line weight and stipple
 * pattern. Both draw overrides follow the same order: save the current line width, apply weight,
 * stipple and colour, let the base Mesh draw, then turn stipple off and restore the width, so
 * entities drawn afterwards are unaffected.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;

namespace LORRAVIA
{
    public class StipplePatternEntity : devDept.Eyeshot.Entities.Mesh
    {
        private devDept.Eyeshot.Entities.Mesh _entity;
        private StipplePattern _stipplePattern;
        private System.Windows.Media.Color _colour;
        private float _lineWeight;
        private double _myTol = 0;
        /// <summary>
        /// Repeat factor passed with the stipple pattern, fixed at 1.
        /// </summary>
        int _factor = 1;
        public StipplePatternEntity(devDept.Eyeshot.Entities.Mesh entity, StipplePattern stipplePattern, float lineWeight,
             System.Windows.Media.Color colour)
            :base(entity)
        {
            LineWeight = lineWeight;
            // Both methods are forced to byLayer, so the draw overrides apply their own line size
            // and stipple unless a caller changes these methods later.
            LineWeightMethod = colorMethodType.byLayer;
            LineTypeMethod = colorMethodType.byLayer;
            _stipplePattern = stipplePattern;
            _lineWeight = lineWeight;
            _colour = colour;
            _entity = entity;
        }

        public override void Regen(RegenParams data)
        {
            base.Regen(data);
            _myTol = data.Deviation;
        }


        protected override void DrawSilhouettes(DrawSilhouettesParams data)
        {
            // Saved so the shared render context can be returned to its previous width after this
            // entity is drawn.
            float curLineWidth = data.RenderContext.CurrentLineWidth;
            if (LineWeightMethod == colorMethodType.byLayer)
                data.RenderContext.SetLineSize(LineWeight, true);

            if (LineTypeMethod == colorMethodType.byLayer)
            {
                // The StipplePattern value is passed as the 16-bit line stipple mask.
                data.RenderContext.SetLineStipple(_factor, (UInt16)_stipplePattern, data.Viewport.Camera);
                data.RenderContext.EnableLineStipple(true);
            }
            //if any problem then, before calling DrawSilhouettes be sure linestipple is off

            data.RenderContext.SetColorWireframe(
                System.Drawing.Color.FromArgb(_colour.A, _colour.R, _colour.G, _colour.B));

            base.DrawSilhouettes(data);

            // Stipple is switched off after base drawing so that later line drawing on the same
            // context is not dashed.
            data.RenderContext.EnableLineStipple(false);

            data.RenderContext.SetLineSize(curLineWidth, true);
        }

        protected override void DrawEdges(DrawParams data)
        {
            // Same save, apply, draw and restore sequence as DrawSilhouettes, applied to edges.
            // The WPF colour is converted to a System.Drawing colour with its alpha kept.
            float curLineWidth = data.RenderContext.CurrentLineWidth;
            if (LineWeightMethod == colorMethodType.byLayer)
                data.RenderContext.SetLineSize(LineWeight, true);

            if (LineTypeMethod == colorMethodType.byLayer)
            {
                data.RenderContext.SetLineStipple(_factor, (UInt16)_stipplePattern, data.Viewport.Camera);
                data.RenderContext.EnableLineStipple(true);
            }
            //if any problem then, before calling DrawSilhouettes be sure linestipple is off
            data.RenderContext.SetColorWireframe(
                System.Drawing.Color.FromArgb(_colour.A, _colour.R, _colour.G, _colour.B));

            base.DrawEdges(data);

            data.RenderContext.EnableLineStipple(false);

            data.RenderContext.SetLineSize(curLineWidth, true);
        }
    }
}
