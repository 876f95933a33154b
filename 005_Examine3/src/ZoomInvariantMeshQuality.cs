/*
 * Mesh entity used for mesh-quality markers that is drawn scaled about its own bounding-box centre
 * so it never looks smaller than a minimum on screen. PreDraw measures the mesh's projected screen
 * extent, works out per-axis scale factors, multiplies that scaling into the model-view matrix
 * and, for the custom camera type, widens the near and far planes if the scaled box would be
 * clipped. PostDraw pops what PreDraw pushed, so each drawing path that is kept calls the two as a
 * pair. Frustum culling, shadows, custom shaders, edges, isocurves and selection drawing are
 * turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using OpenGL;
using LORRAVIA;

namespace Examine3
{
    [Serializable]
    public class ZoomInvariantMeshQuality : Mesh
    {
        /// <summary>
        /// Target on-screen size, in the screen units WorldToScreen returns, below which the mesh
        /// is enlarged.
        /// </summary>
        private const float MinimumSize = 50;
        private Point3D ObjectRealPosition;
        private List<ZoomInvariantMeshQuality> _highlighters;

        // Boolean flag used to determine if the projection matrix is to be restored in PostDraw().
        private bool restoreMatrix;

        public ZoomInvariantMeshQuality(Mesh copy)
            : base(copy)
        {
            
        }

        /// <summary>
        /// Always reports the entity as inside the frustum, so it is never culled on its bounding
        /// sphere; the scaled drawing can reach past that sphere.
        /// </summary>
        public override bool IsInFrustum(FrustumParams data, Point3D center, double radius)
        {
            return true;
        }

        protected override void DrawSilhouettes(DrawSilhouettesParams data)
        {
            PreDraw(data);

            // Silhouettes use the combined matrix from data, so it is rebuilt from the current,
            // now scaled, model-view and projection, and the original is put back after PostDraw.
            double[] origMV = data.ModelViewProj;
            data.ModelViewProj = Utility.MultMatrixd(data.RenderContext.CurrentModelViewMatrix(),
                data.RenderContext.CurrentProjectionMatrix());
            base.DrawSilhouettes(data);

            PostDraw(data);

            data.ModelViewProj = origMV;
        }

        protected override void DrawForShadow(RenderParams data)
        {
        }

        protected override void SetShader(DrawParams data)
        {
        }

        /// <summary>
        /// Saves the matrices before changing them; PostDraw's PopMatrices undoes this.
        /// </summary>
        private void PreDraw(DrawParams data)
        {
            data.RenderContext.PushMatrices();

            ObjectRealPosition = (this.BoxMin + this.BoxMax) / 2;
            float ratioX = 1; float ratioY = 1; float ratioZ = 1;

            float minScreenX = float.MaxValue; float minScreenY = float.MaxValue;
            float maxScreenX = float.MinValue; float maxScreenY = float.MinValue;
            // Screen-space box of all vertices, used to see how large the mesh looks right now.
            foreach (Point3D p in data.Viewport.WorldToScreen(Vertices))
            {
                minScreenX = Math.Min(minScreenX, (float)p.X);
                maxScreenX = Math.Max(maxScreenX, (float)p.X);

                minScreenY = Math.Min(minScreenY, (float)p.Y);
                maxScreenY = Math.Max(maxScreenY, (float)p.Y);
            }
            float deltaX = maxScreenX - minScreenX; float deltaY = maxScreenY - minScreenY;

            float ratio = 1;
            if (data.Viewport.Camera.ProjectionMode == projectionType.Orthographic)
            {
                if (deltaX < MinimumSize && deltaY < MinimumSize)
                {
                    // Orthographic views use one factor for all axes when both extents are under
                    // 50. Example: widths 10 and 15 give 100 / 25 = 4. A factor below 1 is clamped
                    // to 1, so the mesh is never shrunk.
                    ratio = 100 / (deltaX + deltaY);
                    if (ratio < 1)
                    {
                        ratio = 1;
                    }
                }
                ratioX = ratio; ratioY = ratio; ratioZ = ratio;
            }
            else
            {
                // Perspective views scale only the world axis that appears on screen for a view
                // along a main axis; oblique views keep a factor of 1. A zero delta leaves that
                // axis unscaled.
                if (deltaX < MinimumSize && deltaX > 0)
                {
                    // Example: a screen width of 25 gives 50 / 25 = 2, which is applied only to
                    // the world axis that maps to the screen X axis for that view direction.
                    ratio = MinimumSize / deltaX;
                    // Camera direction is left direction.
                    if (Math.Abs(data.Viewport.Camera.ViewNormal.X) >= 0.999)
                    {
                        ratioY = ratio;
                    }
                    // Camera direction is up direction.
                    else if (Math.Abs(data.Viewport.Camera.ViewNormal.Y) >= 0.999)
                    {
                        ratioX = ratio;
                    }
                    // Camera direction is front direction.
                    else if (Math.Abs(data.Viewport.Camera.ViewNormal.Z) >= 0.999)
                    {
                        ratioX = ratio;
                    }
                }

                if (deltaY < MinimumSize && deltaY > 0)
                {
                    // Same rule for the screen height, applied to the world axis that appears
                    // vertically for the view direction.
                    ratio = MinimumSize / deltaY;
                    // Camera direction is left direction.
                    if (Math.Abs(data.Viewport.Camera.ViewNormal.X) >= 0.999)
                    {
                        ratioZ = ratio;
                    }
                    // Camera direction is up direction.
                    else if (Math.Abs(data.Viewport.Camera.ViewNormal.Y) >= 0.999)
                    {
                        ratioZ = ratio;
                    }
                    // Camera direction is front direction.
                    else if (Math.Abs(data.Viewport.Camera.ViewNormal.Z) >= 0.999)
                    {
                        ratioY = ratio;
                    }
                }
            }

            // Moving the centre to the origin, scaling, then moving it back scales the mesh about
            // its box centre, so it grows in place instead of drifting away.
            Transformation transformation = new Translation(ObjectRealPosition.X, ObjectRealPosition.Y, ObjectRealPosition.Z) *
                new Scaling(ratioX, ratioY, ratioZ) *
                new Translation(0 - ObjectRealPosition.X, 0 - ObjectRealPosition.Y, 0 - ObjectRealPosition.Z);

            data.RenderContext.MultMatrixModelView(transformation);

            this.AdjustCameraPlanes(data, transformation);
        }

        /// <summary>
        /// Applies only to a MyCamera; for other cameras the planes are left alone and the
        /// restoreMatrix flag keeps its current value.
        /// </summary>
        private void AdjustCameraPlanes(DrawParams data, Transformation transformation)
        {
            if (data.Viewport.Camera is MyCamera)
            {
                MyCamera camera = (MyCamera)data.Viewport.Camera;
                Point3D[] box = Utility.GetBoundingBoxCorners(BoxMin, BoxMax);
                for (int i = 0; i < box.Length; i++)
                {
                    box[i] = transformation * box[i];
                }

                double distanceMin = double.MaxValue;
                double distanceMax = double.MinValue;

                Vector3D normal = camera.ViewNormal;
                // Indexes eight corners of the transformed box and measures each corner's distance
                // from the camera along the view normal, keeping the smallest and largest.
                for (int i = 0; i < 8; i++)
                {
                    double dist = Vector3D.Dot(Vector3D.Subtract(camera.Location, box[i]), normal);
                    if (dist < distanceMin)
                    {
                        distanceMin = dist;
                    }
                    if (dist > distanceMax)
                    {
                        distanceMax = dist;
                    }
                }

                // A new projection is needed only when the scaled box reaches in front of the near
                // plane or past the far plane.
                if (camera.Near > distanceMin || camera.Far < distanceMax)
                {
                    if (camera.ProjectionMode == projectionType.Orthographic)
                    {
                        // In an orthographic view, a negative distance returns without changing
                        // the projection.
                        if (distanceMin < 0 || distanceMax < 0)
                        {
                            return;
                        }
                    }

                    // Builds a projection whose near and far planes are the measured box
                    // distances, so the whole scaled box fits.
                    double[] projection = camera.GetProjectionMatrix(distanceMin, distanceMax, CameraEyePosType.Center);

                    this.restoreMatrix = true;

                    data.RenderContext.PushProjection();

                    data.RenderContext.SetProjectionMatrix(projection);
                }
                else
                {
                    this.restoreMatrix = false;
                }
            }
        }

        private void PostDraw(DrawParams data)
        {
            // Always pops the model-view push from PreDraw, and pops the projection only if
            // AdjustCameraPlanes pushed one.
            data.RenderContext.PopMatrices();
            if (this.restoreMatrix)
            {
                data.RenderContext.PopProjection();
                this.restoreMatrix = false;
            }
        }

        /// <summary>
        /// Empty overrides: the marker mesh draws no selection highlight and takes no part in
        /// selection picking.
        /// </summary>
        protected override void DrawSelected(DrawParams data)
        {

        }

        protected override void DrawForSelection(GfxDrawForSelectionParams data)
        {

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
            // Skipped during planar reflection passes, so the markers do not appear in
            // reflections.
            if (data.PlanarReflections)
            {
                return;
            }
            PreDraw(data);
            base.Render(data);
            PostDraw(data);
        }

        protected override void DrawEdges(DrawParams data)
        {
        }

        protected override void DrawIsocurves(DrawParams data)
        {
        }

        protected override void DrawFlat(DrawParams data)
        {
            PreDraw(data);
            base.DrawFlat(data);
            PostDraw(data);
        }

        #region Map Serialization
        /// <summary>
        /// Stores the caller's list reference as is, without copying it.
        /// </summary>
        public void GetList(List<ZoomInvariantMeshQuality> highlighters)
        {
            _highlighters = highlighters;
        }
        #endregion Map Serialization
    }
}
