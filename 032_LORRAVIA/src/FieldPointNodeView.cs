using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA {
    public abstract class FieldPointNodeView : MaterialNodeView, IApplyTransformationView {
        protected CADProjectViewContext ViewContext;
        protected FieldPointResultView _resultView;

        /// <summary>
        /// Fixed transparency; assignments are ignored.
        /// </summary>
        public override double Transparency { get => 0.15; set { } }

        protected FieldPointNode FieldPointNode { get; private set; }

        #region Constructors
        /// <summary>
        /// Clones the clean entity so display changes do not alter the node's geometry; a null
        /// geometry or entity gives null viewed geometry.
        /// </summary>
        public FieldPointNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext context, ILabelFactory labelFactory) :
            this(geometry, stageContext, context, labelFactory, (geometry?.CleanEntity?.Clone() as devDept.Eyeshot.Entities.Entity)) {
        }
        // This particular constructor can't be hidden, since the viewed geometry can be null.

        public virtual Color defaultEntityColor {
            get;
            set;
        } = ThemeControl.GetViewportColor("NodeTextColor").ToMediaColor();

        public FieldPointNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext context, ILabelFactory labelFactory, devDept.Eyeshot.Entities.Entity viewedGeometry) :
            base(geometry, stageContext, context, labelFactory, viewedGeometry, null, true) {
            ViewContext = context;
            // Null when the geometry is not a FieldPointNode.
            this.FieldPointNode = geometry as FieldPointNode;
        }
        #endregion

        public abstract void UpdateResultView();
        public abstract bool AnyResultsToShow();
        protected abstract void ViewOptionsChanged(object sender, PropertyChangedExtendedEventArgs args);
        protected abstract void ReconstructAllEntities();
        protected abstract void UpdateVisualization();
        protected abstract void HideAllEntities();
        public FieldPointNodeVisualizer FieldPointsVisualizer { get; protected set; }
        #region Listeners
        protected virtual void ContextPropertyChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (args.PropertyName == "ViewportLayout") {
                ReconstructAndUpdateVisualization();
            }
        }

        public void SignalTransformation() {
            ReconstructAndUpdateVisualization();
        }

        protected virtual void GeometryPropertyChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if(args.PropertyName == "FieldPoints") {
                ReconstructAndUpdateVisualization();
            }
        }

        protected virtual void GeometryVisibilityChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (args.PropertyName == "IsVisible") {
                if (IsVisible) {
                    UpdateVisualization();
                } else {
                    HideAllEntities();
                }
            }
        }

        //Assume that this function is to be overriden.
        protected override void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args) {
            // Runs after the base handler so the point cloud colour set here is the one kept.
            base.OnGeometryNodePropertyChanged(sender, args);

            // Overriden since highlighting inverses the loading of the points.
            if (args.PropertyName == "IsSelected" || args.PropertyName == "IsHighlighted") {
                if (CADContext?.ViewportLayout is object && FieldPointsVisualizer is object) {
                    var pcEnt = FieldPointsVisualizer.PointCloudEntity;

                    if (pcEnt is object) {
                        // Restores the visualizer colour only when neither flag is set; selection
                        // colour wins over highlight.
                        if (!GeometryNode.IsHighlighted && !GeometryNode.IsSelected) {
                            pcEnt.Color = FieldPointsVisualizer.EntityColorAsDrawingColor;
                            pcEnt.Regen(0);
                        }

                        if (GeometryNode.IsHighlighted || GeometryNode.IsSelected) {
                            pcEnt.Color = GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR : ColourManagement.HIGHLIGHT_COLOUR;
                            pcEnt.Regen(0);
                        }
                    }
                }
            }
        }

        public override void ThemeChange() {
            base.ThemeChange();
            defaultEntityColor = ThemeControl.GetViewportColor("NodeTextColor").ToMediaColor();
            // Updates a shared static, which affects every field point view and not just this one.
            FieldPointsConstants.NO_DATA_COLOR = ThemeControl.GetViewportColor("NodeTextColor").ToMediaColor();
        }
        #endregion

        /// <summary>
        /// Reconstructs all entities and updates the visualization to reflect those changes.
        /// </summary>
        protected void ReconstructAndUpdateVisualization() {
            // Entities must be rebuilt before visualization updates, then the viewport
            // post-processes them.
            ReconstructAllEntities();
            UpdateVisualization();
            CADContext?.ViewportLayout?.PostProcessEntitiesAndLabels();
        }

        /// <summary>
        /// This method is called to delete all the entities that were added to the view when displaying this node.
        /// Implementer only needs to call this, should not delete the entities from the viewport layout in the
        /// overrided method.
        /// </summary>
        /// <param name="entities">The entities to be deleted from the viewport.</param>
        public virtual void DeleteEntitiesFromView(IList<devDept.Eyeshot.Entities.Entity> entities) {
            // Nothing is removed when there is no viewport layout. Setting the parameter to null
            // affects only the local copy, not the caller's list.
            if (CADContext?.ViewportLayout is object) {
                for (int i = 0; i < entities?.Count; ++i) {
                    if (entities[i] is object) {
                        CADContext.ViewportLayout.Entities.Remove(entities[i]);
                    }
                }
                entities = null;
                CADContext.ViewportLayout.PostProcessEntitiesAndLabels();
            }
        }

        /// <summary>
        /// This method is called to delete all the labels that were added to the view when displaying this node.
        /// Implementer's responsibility to call this.
        /// </summary>
        /// <param name="labels">The labels to be removed from the viewport.</param>
        public virtual void DeleteLabelsFromView(IList<LabelModel> labels) {
            if (CADContext?.ViewportLayout is object) {
                for (int i = 0; i < labels?.Count; ++i) {
                    if (labels[i] is object) {
                        LabelFactory.removeLabelFromViewportLayout(labels[i], CADContext.ViewportLayout);
                    }
                }
            }
        }

        /// <summary>
        /// This method is called to set the visiblity of the specified entities, which had been added into the viewport
        /// when this node was being displayed.
        /// </summary>
        /// <param name="entities">The entities to be turned on/off.</param>
        /// <param name="isVisible">Represents the visiblity to which set the entities to.</param>
        public virtual void SetVisibleEntitiesInView(IList<devDept.Eyeshot.Entities.Entity> entities, bool isVisible) {
            // A null list is treated as empty, and null items are skipped.
            for (int i = 0; i < entities?.Count; ++i) {
                if (entities[i] is object)
                    entities[i].Visible = isVisible;
            }
        }

        /// <summary>
        /// This method is overloaded to also allow toggling the visibility of individual entities.
        /// </summary>
        /// <param name="entitiesAndVisibilities"></param>
        public virtual void SetVisibleEntitiesInView(IList<Tuple<devDept.Eyeshot.Entities.Entity, bool>> entitiesAndVisibilities) {
            for (int i = 0; i < entitiesAndVisibilities?.Count; ++i) {
                if (entitiesAndVisibilities[i] != null && entitiesAndVisibilities[i].Item1 is object)
                    entitiesAndVisibilities[i].Item1.Visible = entitiesAndVisibilities[i].Item2;
            }
        }

        /// <summary>
        /// This method is called to set the visiblity of the specified labels, which had been added into the viewport
        /// when this node was being displayed.
        /// </summary>
        /// <param name="labels">The labels to be turned on/off.</param>
        /// <param name="isVisible">Represents the visiblity to which set the entities to.</param>
        public virtual void SetVisibleLabelsInView(IList<LabelModel> labels, bool isVisible) {
            // Assumes CADContext is not null whenever the list has items.
            for (int i = 0; i < labels?.Count; ++i) {
                if (labels[i] is object) {
                    LabelFactory.setLabelVisibility(isVisible, labels[i], CADContext.ViewportLayout);
                }
            }
        }

        /// <summary>
        /// Clear all entities, labels, editable views/controllers that may be associated with this, and should be removed
        /// when this is going to be replaced with another view/node combination.
        /// </summary>
        protected override void disconnectFromViewportLayout() {
            // Dropped before base disconnect so later highlight events find no visualizer and skip
            // recolouring.
            FieldPointsVisualizer = null;

            base.disconnectFromViewportLayout();
        }
    }
}
