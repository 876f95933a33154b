/*
 * Applies move-to-origin, axis reorientation, translate, rotate, scale and suggested
 * transformations to imported entities in an Eyeshot model, with a live preview on a dedicated
 * layer. Each window-based tool sets IsPerformingOperation and opens a modeless window whose
 * DataChanged event redraws transformed copies on the preview layer. On Closing, the tool clears
 * the preview and, if ModelessResult is true, applies the result to the real entities and pushes
 * them back through updateEntities, then resets the flag. While the flag is set, further tool
 * calls do nothing.
 */
using DevExpress.Xpf.Core;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
namespace LORRAVIA
{
    public class TransfromEntitiesPreviewable
    {
        /// <summary>
        /// Reuses a layer named exactly "Preview", or creates it with the preview colour. This
        /// guarantees that ClearPreview and the preview handlers always have PreviewLayerName to
        /// target.
        /// </summary>
        public TransfromEntitiesPreviewable(devDept.Eyeshot.Model v, Vector3D offset, GeometryNode transformedNode)
        {
            // Check if there is a dedicated quick preview layer
            bool foundLayer = false;
            for (int i = 0; i < v.Layers.Count; i++)
                if (v.Layers[i].Name == "Preview")
                {
                    foundLayer = true;
                    PreviewLayerName = v.Layers[i].Name;
                    break;
                }

            // If not, create one
            if (!foundLayer)
            {
                PreviewLayerName = "Preview";
                v.Layers.Add("Preview", ColourManagement.PREVIEW_COLOUR, true);
            }
            this.viewport = v;
            this.GlobalOffset = offset;
            this.TransformedNode = transformedNode;
        }

        /// <summary>
        /// Set before a tool starts and reset only at the end of MoveToOrigin or in a window's
        /// Closing handler. A window that never closes leaves every tool blocked.
        /// </summary>
        public bool IsPerformingOperation { get; private set; }

        /// <summary>
        /// Fixed at construction. It is added to local coordinates to get global ones in
        /// ApplyOrientation and Translate, and negated as the move target in MoveToOrigin.
        /// </summary>
        public Vector3D GlobalOffset { get; private set; }
        /// <summary>
        /// Only used to seed SuggestedTransformationsWindow.
        /// </summary>
        public GeometryNode TransformedNode { get; private set; }

        /// <summary>
        /// Refreshes the geometry with the transformed geometry currently displayed
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="entities"></param>
        void updateEntities(Window parent, IList<GeometryImportEntityViewModel> entities)
        {
            // Only a GeometryImportFromDTM parent is refreshed; any other window is ignored. Only
            // the first entity is handed over, so an empty list throws here. The form's point,
            // viewport and post-processing updates run after unfilteredEnt is set.
            if (parent is GeometryImportFromDTM form)
            {
                GeometryImportEntityViewModel entity = entities[0];
                form.unfilteredEnt = entity.ent;
                form.updatePoints();
                form.updateViewport();
                form.PostProcessTransformation();
            }
        }

        #region Geometry Tools
        #region Bounding Box
        /// <summary>
        /// Returns the bounding box of the union of the bounding boxes of the given entities
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="bmin"></param>
        /// <param name="bmax"></param>
        private void GetBoundingBox(IList<GeometryImportEntityViewModel> entities, out Point3D bmin, out Point3D bmax)
        {
            // Seeds the result at the origin. If no entity's box updates, callers get a zero-size
            // box at (0,0,0), which they treat as the centre.
            bmin = Point3D.Origin;
            bmax = Point3D.Origin;

            foreach (GeometryImportEntityViewModel ent in entities)
            {
                // Update each entities bounding boxes
                if (Geometer.UpdateBoundingBox(ent.ent,null))
                {
                    // The first entity, matched by reference, seeds the box. If its update fails,
                    // later boxes merge with the origin seed. For example, a failing first entity
                    // and a second box (2,2,2)-(5,5,5) give (0,0,0)-(5,5,5).
                    if (ent == entities.First())
                    {
                        bmin = ent.ent.BoxMin;
                        bmax = ent.ent.BoxMax;
                    }
                    else
                    {
                        bmin.X = Math.Min(ent.ent.BoxMin.X, bmin.X);
                        bmin.Y = Math.Min(ent.ent.BoxMin.Y, bmin.Y);
                        bmin.Z = Math.Min(ent.ent.BoxMin.Z, bmin.Z);
                        bmax.X = Math.Max(ent.ent.BoxMax.X, bmax.X);
                        bmax.Y = Math.Max(ent.ent.BoxMax.Y, bmax.Y);
                        bmax.Z = Math.Max(ent.ent.BoxMax.Z, bmax.Z);
                    }
                }
            }
        }
        #endregion
        #region Transformation
        /// <summary>
        /// Changes the given entities in place. A null or identity transformation returns early,
        /// skipping the Regen and Invalidate as well.
        /// </summary>
        void ApplyTransformation(IList<GeometryImportEntityViewModel> entities, devDept.Geometry.Transformation t)
        {
            // If there's nothing to apply, return
            if (t == null || t.IsIdentity())
                return;

            // Apply transformation
            foreach (GeometryImportEntityViewModel e in entities)
                e.ent.TransformBy(t);

            // Force the entities to recompute
            viewport.Entities.Regen();
            viewport.Invalidate();
        }
        #endregion
        #region Orientation
        /// <summary>
        /// For each output axis (right, forward, up), holds the index of the source coordinate and
        /// a sign multiplier. ApplyOrientation uses i, j and k as indexes into a three-element
        /// array, so they must lie in 0..2.
        /// </summary>
        private class AxisOrientation
        {
            public AxisOrientation(AxisConverter axc)
            {
                i = axc.ToIndex(axc.RightAxis);
                j = axc.ToIndex(axc.ForwardAxis);
                k = axc.ToIndex(axc.UpAxis);
                i_ = axc.ToSign(axc.RightAxis);
                j_ = axc.ToSign(axc.ForwardAxis);
                k_ = axc.ToSign(axc.UpAxis);
            }
            public AxisOrientation(int i_, int j_, int k_,int i_sign, int j_sign, int k_sign)
            {
                this.i = i_;
                this.j = j_;
                this.k = k_;
                this.i_ = i_sign;
                this.j_ = j_sign;
                this.k_ = k_sign;
            }
            public int i { get; private set; }
            public int j { get; private set; }
            public int k { get; private set; }
            public int i_{ get; private set; }
            public int j_ { get; private set; }
            public int k_ { get; private set; }
        }
       
        /// <summary>
        /// Works on a clone, leaving e unchanged; callers decide whether to swap it in. Each vertex
        /// is shifted by GlobalOffset, permuted and signed, then shifted back. For example, offset
        /// (100,0,0), vertex (1,2,3) and i=1, j=0, k=2 with signs +1,-1,+1 give pt (101,2,3), then
        /// (2,-101,3), then (-98,-101,3).
        /// </summary>
        Entity ApplyOrientation(Entity e, AxisOrientation t)
        {
            // Clone the entity so we don't modify the parent
            Entity clonedEntity = e.Clone() as Entity;

            if (e is FastPointCloud)
            {
                // Clone the vertices as well
                clonedEntity.Vertices = e.Vertices.Select(vertex => (Point3D)((Point2D)vertex).Clone()).ToArray();
                FastPointCloud entity3 = clonedEntity as FastPointCloud;
                for (int i = 0; i < entity3.Vertices.Count(); i++)
                {
                    double[] pt = new double[] {clonedEntity.Vertices[i].X + GlobalOffset.X,
                        clonedEntity.Vertices[i].Y + GlobalOffset.Y,
                        clonedEntity.Vertices[i].Z + GlobalOffset.Z,  };
                    Point3D newPoint = new Point3D(t.i_ * pt[t.i], t.j_ * pt[t.j], t.k_ * pt[t.k]) - GlobalOffset;
                    clonedEntity.Vertices[i] = newPoint;
                    // PointArray is kept in step with Vertices as packed floats, three per vertex
                    // at i*3, i*3+1 and i*3+2, narrowed from double.
                    entity3.PointArray[i * 3] = (float)newPoint.X;
                    entity3.PointArray[i * 3 + 1] = (float)newPoint.Y;
                    entity3.PointArray[i * 3 + 2] = (float)newPoint.Z;
                }
            }
            else
            {
                for (int i = 0; i < clonedEntity.Vertices.Count(); i++)
                {
                    double[] pt = new double[] {clonedEntity.Vertices[i].X + GlobalOffset.X,
                        clonedEntity.Vertices[i].Y + GlobalOffset.Y,
                        clonedEntity.Vertices[i].Z + GlobalOffset.Z,  };
                    clonedEntity.Vertices[i] = new Point3D(t.i_ * pt[t.i], t.j_ * pt[t.j], t.k_ * pt[t.k]) - GlobalOffset;
                }
            }

            // Rebuilds the clone's display data after its vertices changed.
            clonedEntity.Regen(0.1);
            return clonedEntity;
        }
        #endregion
        #endregion
        #region Geometry Tool Operation
        #region Entity Operations
        /// <summary>
        /// Clears any preview entities
        /// </summary>
        void ClearPreview()
        {
            // Matching entities are copied into a separate list first, because removing from
            // viewport.Entities while enumerating it directly would break the enumeration. The
            // repeated layer check is redundant with the filter.
            foreach (Entity e in new List<Entity>(viewport.Entities.Where(e => (e.LayerName == PreviewLayerName))))
                if (e.LayerName == PreviewLayerName)
                    viewport.Entities.Remove(e);
            viewport.Invalidate();
        }

        private string PreviewLayerName { get; set; }
        #endregion

        #region Operation tool methods
        #region Common Tools
        /// <summary>
        /// Moves the centre of the entities to the origin of the chosen datum frame
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="sender"></param>
        /// <param name="entities"></param>
        public void MoveToOrigin(Window parent, Object sender, IList<GeometryImportEntityViewModel> entities)
        {
            // Runs synchronously, so the flag is set and cleared within this call.
            if (!IsPerformingOperation)
            {
                IsPerformingOperation = true;
                Point3D bmin, bmax;
                GetBoundingBox(entities, out bmin, out bmax);
                Point3D centerOfGeom = (bmin+bmax)/2;

                // Move the geometry so that it reamains within the chosen datum frame
                Point3D targetOrigin = Point3D.Origin - GlobalOffset;
                Vector3D difference = new Vector3D(centerOfGeom, targetOrigin);
                Transformation t = new Transformation();
                t.Translation(difference);
                ApplyTransformation(entities, t);
                updateEntities(parent, entities);
                IsPerformingOperation = false;
            }
        }
        #endregion
        #region Orientation
        /// <summary>
        /// Opens a preview window to allow changing the orientation of the selected entities
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="sender"></param>
        /// <param name="entities"></param>
        public void Orientation(Window parent, Object sender, IList<GeometryImportEntityViewModel> entities)
        {
            if (!IsPerformingOperation)
            {
                IsPerformingOperation = true;

                Point3D bmin, bmax;
                GetBoundingBox(entities, out bmin, out bmax);
                IList<Entity> entityList = new List<Entity>(entities.Count);
                foreach (var ent in entities)
                    entityList.Add(ent.ent);

                // The window gets the raw entities, and each of its DataChanged events redraws the
                // preview through OrientationPreview.
                var win = new AxisConverter(parent, entityList);
                win.DataChanged += new PropertyChangedExtendedEventHandler(OrientationPreview);

                // When closing, perform the preview actions if the user selected OK
                win.Closing += (object target, System.ComponentModel.CancelEventArgs args) =>
                {
                    ClearPreview();
                    if (win.ModelessResult)
                    {
                        // Each real entity is removed, replaced by its reoriented clone and
                        // re-added. Reassigning e.ent lets holders of the view models see the new
                        // entity.
                        AxisOrientation t = new AxisOrientation(win);
                        foreach (GeometryImportEntityViewModel e in entities)
                        {
                            viewport.Entities.Remove(e.ent);
                            e.ent = ApplyOrientation(e.ent, t);
                            viewport.Entities.Add(e.ent);
                        }
                        viewport.Invalidate();
                        updateEntities(parent, entities);
                    }
                    // Runs on both OK and cancel; this is the only place the flag is reset for
                    // this tool.
                    IsPerformingOperation = false;
                };

                win.Show();
            }
        }
        #endregion
        #region Translate
        /// <summary>
        /// OPens a preview window to allow translating the given entities in space
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="sender"></param>
        /// <param name="entities"></param>
        public void Translate(Window parent, Object sender, IList<GeometryImportEntityViewModel> entities)
        {
            if (!IsPerformingOperation)
            {
                IsPerformingOperation = true;

                Point3D bmin, bmax;
                GetBoundingBox(entities, out bmin, out bmax);
                ObservableIndexedItemCollection<ObservableIndexedGeometryNode> obsEntities = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
                foreach (var ent in entities)
                {
                    ObservableIndexedGeometryNode obsEnt = new ObservableIndexedGeometryNode(ent.ent);
                    obsEntities.Add(obsEnt);
                }

                // The window receives the bounding-box centre in global coordinates, that is the
                // local centre plus GlobalOffset.
                Point3D offset = (bmin + bmax) / 2 + GlobalOffset;

                var win = new TranslateWindow(parent, offset, GlobalOffset, null, false);
                win.DataChanged += new PropertyChangedExtendedEventHandler(Preview);

                // Make sure to copy entities so we can reuse them later if needed
                win.SelectedGeomList = obsEntities;

                Transformation trans = null;

                // When closing, perform the preview actions if the user selected OK
                win.Closing += (object target, System.ComponentModel.CancelEventArgs args) =>
                {
                    ClearPreview();
                    if (win.ModelessResult)
                    {
                        // ApplyTransformation skips a null or identity result, but updateEntities
                        // still runs afterwards.
                        trans = win.GetTransformation();
                        ApplyTransformation(entities, trans);
                        updateEntities(parent, entities);
                    }
                    IsPerformingOperation = false;
                };

                win.Show();
            }
        }
        #endregion
        #region Rotate
        /// <summary>
        /// OPens a preview window to allow rotating the given entities in space
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="sender"></param>
        /// <param name="entities"></param>
        public void Rotate(Window parent, Object sender, IList<GeometryImportEntityViewModel> entities)
        {
            if (!IsPerformingOperation)
            {
                IsPerformingOperation = true;

                Point3D bmin, bmax;
                GetBoundingBox(entities, out bmin, out bmax);
                ObservableIndexedItemCollection<ObservableIndexedGeometryNode> obsEntities = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
                foreach (var ent in entities)
                {
                    ObservableIndexedGeometryNode obsEnt = new ObservableIndexedGeometryNode(ent.ent);
                    obsEntities.Add(obsEnt);
                }

                // The window starts as a zero-radian rotation about +Z through the local
                // bounding-box centre, which is an identity until the user edits it. Unlike
                // Translate, the centre here does not include GlobalOffset.
                Vector3D vect = new Vector3D(0f, 0f, 1f);
                double angle = 0f;
                angularUnitsType angularUnit = angularUnitsType.Radians;

                var win = new RotateWindow(parent, null, GlobalOffset, false);
                win.DataChanged += new EventHandler(Preview);

                // Make sure to copy entities so we can reuse them later if needed
                win.SelectedGeomList = obsEntities;

                win.FixedPoint = (bmin + bmax) / 2;
                win.AxisVector = vect;
                win.Angle = angle;
                win.SetAngleUnits(angularUnit);

                Transformation t = null;

                // When closing, perform the preview actions if the user selected OK
                win.Closing += (object target, System.ComponentModel.CancelEventArgs args) =>
                {
                    ClearPreview();
                    if (win.ModelessResult)
                    {
                        t = win.GetTransformation();
                        ApplyTransformation(entities, t);
                        updateEntities(parent, entities);
                    }
                    IsPerformingOperation = false;
                };

                win.Show();
            }
        }
        #endregion
        #region Scale
        /// <summary>
        /// Opens a modeless scale window with a preview. On OK, it applies the window's
        /// transformation to the entities and refreshes the parent form.
        /// </summary>
        public void Scale(Window parent, Object sender, IList<GeometryImportEntityViewModel> entities)
        {
            if (!IsPerformingOperation)
            {
                IsPerformingOperation = true;

                Point3D bmin, bmax;
                GetBoundingBox(entities, out bmin, out bmax);
                ObservableIndexedItemCollection<ObservableIndexedGeometryNode> obsEntities = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
                foreach (var ent in entities)
                {
                    ObservableIndexedGeometryNode obsEnt = new ObservableIndexedGeometryNode(ent.ent);
                    obsEntities.Add(obsEnt);
                }

                var win = new ScaleWindow(parent, null, GlobalOffset, false);
                win.DataChanged += new EventHandler(Preview);

                // Make sure to copy entities so we can reuse them later if needed
                win.SelectedGeomList = obsEntities;

                win.FixedPoint = (bmin + bmax) / 2;
                // A unit scale about the local bounding-box centre, so the window starts as an
                // identity.
                win.ScaleVector = new Vector3D(1, 1, 1);

                Transformation t = null;

                // When closing, perform the preview actions if the user selected OK
                win.Closing += (object target, System.ComponentModel.CancelEventArgs args) =>
                {
                    ClearPreview();
                    if (win.ModelessResult)
                    {
                        t = win.GetTransformation();
                        ApplyTransformation(entities, t);
                        updateEntities(parent, entities);
                    }
                    IsPerformingOperation = false;
                };

                win.Show();
            }
        }
        #endregion
        #region Suggestions
        /// <summary>
        /// Opens a window of suggested transformations for the entities, using TransformedNode. On
        /// OK, it applies every chosen transformation in turn.
        /// </summary>
        public void SuggestedTransformations(Window parent, Object sender, IList<GeometryImportEntityViewModel> entities)
        {
            if (!IsPerformingOperation)
            {
                IsPerformingOperation = true;

                IList<Entity> entityList = new List<Entity>(entities.Count);
                foreach (var ent in entities)
                    entityList.Add(ent.ent);

                var win = new SuggestedTransformationsWindow(parent, entityList, TransformedNode);
                win.DataChanged += new EventHandler(SuggestionsPreview);

                // When closing, perform the preview actions if the user selected OK
                win.Closing += (object target, System.ComponentModel.CancelEventArgs args) =>
                {
                    ClearPreview();
                    if (win.ModelessResult)
                    {
                        // Transformations are applied in list order; since they need not commute,
                        // reordering changes the result.
                        foreach (TransformationNode t in win._externalTransformations)
                        {
                            ApplyTransformation(entities, t.Transformation);
                        }
                        // Redraws even when every transformation was null or identity and
                        // ApplyTransformation therefore skipped its own Invalidate.
                        viewport.Invalidate();
                        updateEntities(parent, entities);
                    }
                    IsPerformingOperation = false;
                };

                win.Show();
            }
        }
        #endregion
        #endregion
        #region Opertion preview functions
        /// <summary>
        /// Allows translating any given node in space
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Preview(object sender, EventArgs args)
        {
            // A shared DataChanged handler for the translate, rotate and scale windows that
            // ignores any other sender or argument type. Every event clears the preview and then
            // redraws it, so only the latest state is shown.
            if (!(sender is TranslateWindow) &&
                !(sender is RotateWindow) &&
                !(sender is ScaleWindow))
                return;

            if (!(args is TransformationEventArgs)) 
                return;

            // Clear previous preview entity
            ClearPreview();

            devDept.Geometry.Transformation trans = (sender is TranslateWindow) ? (sender as TranslateWindow).GetTransformation() :
                (sender is RotateWindow) ? (sender as RotateWindow).GetTransformation() :
                (sender is ScaleWindow) ? (sender as ScaleWindow).GetTransformation() : null;
            IList<Entity> entities = (args as TransformationEventArgs).Entities;

            // Apply transformation
            List<Entity> transEntities = new List<Entity>(entities.Count);
            foreach (Entity e in entities)
            {
                Entity transformedEntity = TransformationNode.doTransform(e, trans);
                // byEntity makes each preview entity use its own colour rather than the preview
                // layer's.
                transformedEntity.ColorMethod = colorMethodType.byEntity;
                transEntities.Add(transformedEntity);
            }
            // Placing the copies on the preview layer is what lets ClearPreview find and remove
            // them later.
            this.viewport.Entities.AddRange(transEntities, PreviewLayerName);
            viewport.Invalidate();
        }

        /// <summary>
        /// Redraws reoriented clones from ApplyOrientation on the preview layer each time the
        /// AxisConverter data changes. The real entities are untouched.
        /// </summary>
        private void OrientationPreview(object sender, EventArgs args)
        {

            if (!(sender is AxisConverter))
                return;

            if (!(args is TransformationEventArgs))
                return;

            // Clear previous preview entity
            ClearPreview();

            var win = sender as AxisConverter;
            AxisOrientation t = new AxisOrientation(win);

            IList<Entity> entities = (args as TransformationEventArgs).Entities;

            // Apply transformation
            List<Entity> transEntities = new List<Entity>(entities.Count);
            foreach (Entity e in entities)
            {
                Entity transEntity = ApplyOrientation(e, t);
                transEntity.ColorMethod = colorMethodType.byEntity;
                transEntities.Add(transEntity);
            }
            this.viewport.Entities.AddRange(transEntities, PreviewLayerName);
            viewport.Invalidate();
        }

        private void SuggestionsPreview(object sender, EventArgs args)
        {
            var win = sender as SuggestedTransformationsWindow;
            if (win == null) return;

            if (!(args is TransformationEventArgs)) return;
            ClearPreview();
            // Only the first entity of the event is previewed. Each transformation's output feeds
            // the next, so the preview shows the whole chain in list order.
            Entity entities = (args as TransformationEventArgs).Entities[0];
            foreach (TransformationNode t in win._externalTransformations)
            {
                devDept.Geometry.Transformation trans = t.Transformation;
                   entities = TransformationNode.doTransform(entities, trans);
                entities.ColorMethod = colorMethodType.byEntity;
            }

            List<Entity> transEntities = new List<Entity>() { entities };
            this.viewport.Entities.AddRange(transEntities, PreviewLayerName);
            viewport.Invalidate();
        }
        #endregion
        #endregion
        /// <summary>
        /// Set only by the constructor. All entity additions, removals, regenerations and redraws
        /// in this class go through this model.
        /// </summary>
        devDept.Eyeshot.Model viewport { get; }


    }
}
