/*
 * Draws a copied mesh at a fixed on-screen size whatever the zoom. Draw, Render, DrawWireframe,
 * DrawSelected, DrawForSelection and, when draw_silhouette is set, DrawSilhouettes each run
 * between PreDraw and PostDraw. PreDraw measures the world length of one pixel at an anchor point
 * and scales the model-view about that anchor by fifty times that length; PostDraw undoes this.
 * The anchor is the bounding-box centre, or scaling_point from the second constructor. Shadows,
 * edges and isocurves are not drawn.
 */
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Point3D = devDept.Geometry.Point3D;

namespace TunnelDesigner
{
    public class ZoomInvariantMesh : Mesh
    {
        /// <summary>
        /// Scaling anchor, reset on every PreDraw by ComputePreciseScreenToWorld.
        /// </summary>
        private Point3D ObjectRealPosition;

        public Point3D scaling_point { get; set; }

        public bool use_scaling_point = false;

        /// <summary>
        /// Passed, truncated to int, to Project and UnProject; zero or less falls back to 50.
        /// </summary>
        double _Height { get; set; }
        public ZoomInvariantMesh(Mesh copy, double height) : base(copy)
        {
            scaling_point = new Point3D();
            use_scaling_point = false;
            _Height = height;
        }

        public bool draw_silhouette = false;
        public ZoomInvariantMesh(Mesh copy, Point3D scale_pt, double height) : base(copy)
        {
            scaling_point = scale_pt;
            use_scaling_point = true;
            draw_silhouette = true;
            _Height = height;
        }

        /// <summary>
        /// Uses the height-only constructor, so a clone anchors at its bounding-box centre and
        /// draws no silhouettes.
        /// </summary>
        public override object Clone() { return new ZoomInvariantMesh(this, _Height); }
        public override bool IsInFrustum(devDept.Eyeshot.FrustumParams data, Point3D center, double radius)
        {
            // Returning true keeps the mesh from being frustum-culled by its stored bounds, which
            // differ from its drawn size.
            return true;
        }

        protected override void DrawSilhouettes(DrawSilhouettesParams data)
        {
            if (!draw_silhouette) return;

            PreDraw(data);

            var old = data.ModelViewProj;
            // The silhouette pass reads ModelViewProj, so it is rebuilt from current matrices that
            // include PreDraw's scaling, then restored after PostDraw.
            data.ModelViewProj = Utility.MultMatrixd(data.RenderContext.CurrentModelViewMatrix(), data.RenderContext.CurrentProjectionMatrix());

            base.DrawSilhouettes(data);

            PostDraw(data);
            data.ModelViewProj = old;
        }

        protected override void DrawForShadow(RenderParams data)
        {
        }

        bool restoreMatrix = false;
        protected void PreDraw(DrawParams data)
        {
            // Paired with PopMatrices in PostDraw; every PreDraw needs a following PostDraw to
            // keep the stack balanced.
            data.RenderContext.PushMatrices();

            float desiredScreenPixels = 50.0f;
            // Must run before the translations are built, since it sets ObjectRealPosition.
            // Example: if one pixel spans 0.2 world units, the scale is 10, so a mesh one unit
            // wide covers about 50 pixels.
            float actualScale = (float)ComputePreciseScreenToWorld(data) * desiredScreenPixels;
            // Translate, scale, translate back: the anchor stays fixed and anchor+v maps to
            // anchor+s·v.
            Transformation scaleTransform = new Translation(ObjectRealPosition.X, ObjectRealPosition.Y, ObjectRealPosition.Z) *
                                           new Scaling(actualScale, actualScale, actualScale) *
                                           new Translation(-ObjectRealPosition.X, -ObjectRealPosition.Y, -ObjectRealPosition.Z);

            //在现有矩阵基础上进行变换
            data.RenderContext.MultMatrixModelView(scaleTransform);

            // Adjust camera planes
            AdjustCameraPlanes(data, scaleTransform);

            //避免被截断
            data.RenderContext.SetViewport(data.Viewport.GetViewFrame(), 0, 0.001f);
        }

        private void AdjustCameraPlanes(DrawParams data, Transformation transformation)
        {
        }

        private double ComputePreciseScreenToWorld(DrawParams data)
        {
            double _height = _Height > 0 ? _Height : 50;


            // 路面中心的偏移Point3D((BoxMin + BoxMax) / 2)

            ObjectRealPosition = (BoxMin + BoxMax) / 2;

            if (use_scaling_point)
            {
                ObjectRealPosition = scaling_point;
            }

            var viewport = data.Viewport;

            // 投影路面中心点到屏幕
            viewport.Project((int)(_height), ObjectRealPosition.X, ObjectRealPosition.Y, ObjectRealPosition.Z, out var a, out var b, out var zd);
            // unProject两个点计算世界单位
            var twoPoints = viewport.UnProject(new List<Point3D>()
            {
                new Point3D(0, 0, zd),
                new Point3D(1, 0, zd)
            },
                 (int)(_height));
            // Projecting the anchor gives its screen depth zd; unprojecting two points one pixel
            // apart in x at that depth gives one pixel's world length.
            return Point3D.Distance(twoPoints[0], twoPoints[1]);
        }

        protected void PostDraw(DrawParams data)
        {
            //还原原先矩阵
            data.RenderContext.PopMatrices();

            //设置投影
            data.RenderContext.SetViewport(data.Viewport.GetViewFrame(), 0.001f, 1);

            if (restoreMatrix)
            {
                data.RenderContext.PopProjection();
                restoreMatrix = false;
            }
        }

        protected override void DrawSelected(DrawParams data)
        {
            PreDraw(data);

            base.DrawSelected(data);

            PostDraw(data);
        }

        protected override void DrawForSelection(GfxDrawForSelectionParams data)
        {
            PreDraw(data);

            base.DrawForSelection(data);

            PostDraw(data);
        }

        protected override void Draw(DrawParams data)
        {
            PreDraw(data);

            base.Draw(data);

            PostDraw(data);
        }

        protected override void DrawWireframe(DrawParams data)
        {
            PreDraw(data);

            base.DrawWireframe(data);

            PostDraw(data);
        }

        protected override void Render(RenderParams data)
        {
            PreDraw(data);

            base.Render(data);

            PostDraw(data);
        }

        protected override void DrawEdges(DrawParams data)
        {
            // 暂时不支持边缘图
        }
        protected override void DrawIsocurves(DrawParams data)
        {
            // 暂时不支持拓扑图
        }
        /// <summary>
        /// Calls base Render without PreDraw and PostDraw, so no zoom-invariant scaling is applied.
        /// </summary>
        public void PublicRender(RenderParams data)
        {
            base.Render(data);
        }
    }
}
