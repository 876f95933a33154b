/*
 * A mesh entity that draws its edges in a set colour, by default the program text colour at half
 * alpha. It switches to the selection or highlight colour when its wrapped geometry node is
 * selected or highlighted. Edges are drawn through the isocurve path, which draws nothing when the
 * colour is fully transparent. Regeneration waits until both vertices and triangles exist.
 */
using System.Linq;
using Eyeshot = devDept.Eyeshot;
using System.Windows;
using OpenGL;
using System.Windows.Media;
using System.Drawing;
using System.ComponentModel;
using Color = System.Drawing.Color;

namespace LORRAVIA
{
    public class EdgyMesh : devDept.Eyeshot.Entities.Mesh, IApplyTextureWhenSetAsViewedGeometry
    {
        public EdgyMesh(Eyeshot.Entities.Mesh other, Color edgeColour) : base(other) => EdgeColour = edgeColour;

        /// <summary>
        /// An alpha of 127 out of 255 makes the default edges half transparent.
        /// </summary>
        public EdgyMesh(Eyeshot.Entities.Mesh other) : this(other, ColourManagement.UpdateAlpha(ColourManagement.GetProgramColor("ProgramTextColor"), 127))
        {
        }

        public EdgyMesh(EdgyMesh other) : this(other, other.EdgeColour)
        {
        }

        public EdgyMesh(Color edgeColour) => EdgeColour = edgeColour;

        /// <summary>
        /// Empty arrays let Regen run on a new mesh instead of being skipped because the geometry
        /// is null.
        /// </summary>
        public EdgyMesh() : this(ColourManagement.UpdateAlpha(ColourManagement.GetProgramColor("ProgramTextColor"), 127)) 
        {
            Vertices = new devDept.Geometry.Point3D[0];
            Triangles = new devDept.Geometry.IndexTriangle[0];
        }

        public Color EdgeColour { get; set; }

        public override object Clone() => new EdgyMesh(this);

        /// <summary>
        /// Selection takes priority over highlight, and a node that is not selectable uses
        /// EdgeColour.
        /// </summary>
        protected Color GetOpenGLEdgeColour()
            => (EntityData as IGeometryNodeWrapper).GeometryNode is ISelectableModel selectable ? 
                selectable.IsSelected ? 
                    ColourManagement.SELECTED_COLOUR : 
                    selectable.IsHighlighted ? ColourManagement.HIGHLIGHT_COLOUR : EdgeColour : EdgeColour;

        public void UpdateEdgeColor()
        {
            // Reloads the colour from the current theme resource and keeps alpha at 127. If the
            // resource is not a solid brush, the colour stays as it is.
            if (Application.Current.Resources["ProgramTextColor"] as System.Windows.Media.SolidColorBrush != null)
                EdgeColour = Color.FromArgb(127, (Application.Current.Resources["ProgramTextColor"] as System.Windows.Media.SolidColorBrush).Color.R, (Application.Current.Resources["ProgramTextColor"] as SolidColorBrush).Color.G, (Application.Current.Resources["ProgramTextColor"] as SolidColorBrush).Color.B);
        }

        protected override void SetShader(devDept.Eyeshot.DrawParams d)
        {
            base.SetShader(d);

            
        }

        protected override void Draw(devDept.Eyeshot.DrawParams data)
        {
            base.Draw(data);
        }

        protected override void DrawEdges(devDept.Eyeshot.DrawParams d)
        {
            // Edges go through the isocurve path so they get the same colour handling; with no
            // edges nothing is drawn.
            if (Edges != null && Edges.Any())
            {
                DrawIsocurves(d);
            }
        }

        protected override void DrawIsocurves(devDept.Eyeshot.DrawParams d)
        {
            // The current colour is pushed and popped so the edge colour set here does not carry
            // into later drawing.
            gl.PushAttrib(gl.GL_CURRENT_BIT);

            var col = GetOpenGLEdgeColour();
            // A fully transparent colour skips the draw entirely.
            if (0 < col.A)
            {
                gl.Color4ub(col.R, col.G, col.B, col.A);
                base.DrawIsocurves(d);
            }

            gl.PopAttrib();
        }

        protected override void DrawSilhouettes(devDept.Eyeshot.DrawSilhouettesParams data)
        {
            // Silhouettes test EdgeColour itself rather than the selection colour. A transparent
            // EdgeColour therefore hides them even while the node is selected.
            if (0 < EdgeColour.A)
            {
                base.DrawSilhouettes(data);
            }
        }

        protected override void Render(devDept.Eyeshot.RenderParams data)
        {
            base.Render(data);
        }

        public override void Regen(double chordalErr)
        {
            if (Vertices != null && Triangles != null)
            {
                base.Regen(chordalErr);
            }
        }

        public override void Regen(devDept.Eyeshot.RegenParams data)
        {
            if (Vertices != null && Triangles != null)
            {
                base.Regen(data);
            }
        }

        /// <summary>
        /// Reports that no texture is applied when this mesh is set as the viewed geometry.
        /// </summary>
        [DefaultValue(false), ReadOnly(true)]
        public bool ApplyTextureWhenSetAsViewedGeometry => false;
    }
}
