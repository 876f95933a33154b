/*
 * Displays an imported bolt node as one line-and-point entity, rebuilt when the node's line list
 * changes and recoloured or re-filtered when the bolt property or its staging settings change.
 * Drawing goes through an ImportedBoltsRenderer, which reads colours back via
 * GetAssignedBoltPropertyColor and GetCustomBehaviorColor. With multi-stage support, a
 * StageContextChangedEventHandler relays stage switches so the bolts show only from their install
 * stage up to, not including, their removal stage. Handlers attached in the constructor are
 * removed in detach.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.ComponentModel;
using System.Drawing;

namespace LORRAVIA.Bolts
{
    public class ImportedBoltsNodeView : GroupableNodeView, IGroupedBoltsRenderable
    {
        private readonly StaticBoltsCollectionEntity _boltsEntity;
        private readonly ImportedBoltGeometryNode _boltsNode;

        private readonly StageContextChangedEventHandler _stageContextChangedHandler;

        private const float LINE_WEIGHT = 4;

        public ImportedBoltsNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, bool supportsMultiStages, bool selectComponentsAsUnit = true) : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            // A null geometry also fails this check and throws ArgumentException, so the next
            // check only trips on a missing Property.
            if (geometry is not ImportedBoltGeometryNode)
            {
                throw new ArgumentException("Geometry node type not supported.", nameof(geometry));
            }

            _boltsNode = geometry as ImportedBoltGeometryNode;
            if (_boltsNode is null || _boltsNode.Property is null)
            {
                throw new Exception("Bolts node does not have a valid bolt property.");
            }

            // The entity is built once from the node's line list in the property colour; later
            // geometry changes overwrite this same entity's vertices rather than replacing it.
            _boltsEntity = StaticBoltsCollectionEntityCreator.CreateStaticBoltsCollectionEntity(_boltsNode.BoltGeometryDataList, _boltsNode.Property.ImportedBoltData.Colour.ToDrawingColor(), LINE_WEIGHT);
            _boltsEntity.SetupBoltHeadVertices();
            addInViewedGeometryList(_boltsEntity);

            applyPropertyColour();

            GeometryNode.PropertyChangedExtended += OnGeometryNodePropertyChanged;
            _boltsNode.Property.PropertyChanged += OnBoltPropertyChanged;
            _boltsNode.Property.StagingSettings.PropertyChanged += OnBoltPropertyChanged;

            // The handler is kept so detach can unsubscribe it; the immediate update applies the
            // current stage's visibility without waiting for a stage switch.
            if (supportsMultiStages)
            {
                _stageContextChangedHandler = new StageContextChangedEventHandler(this);
                cadContext.PropertyChangedExtended += _stageContextChangedHandler.OnCurrentStageChanged;
                UpdateBoltsEntityOnStageChanged();
            }
        }

        /// <summary>
        /// The stage handler is only unsubscribed when the constructor created one.
        /// </summary>
        public override void detach()
        {
            base.detach();
            GeometryNode.PropertyChangedExtended -= OnGeometryNodePropertyChanged;
            _boltsNode.Property.PropertyChanged -= OnBoltPropertyChanged;
            _boltsNode.Property.StagingSettings.PropertyChanged -= OnBoltPropertyChanged;

            if (_stageContextChangedHandler != null)
            {
                CADContext.PropertyChangedExtended -= _stageContextChangedHandler.OnCurrentStageChanged;
            }
        }

        public ImportedBoltGeometryNode BoltsNode => _boltsNode;

        protected override void applyPropertyColour()
        {
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        private bool BoltsEntityVisibleAtCurrentStage()
        {
            return StageBetweenInstallAndRemoveStages(BoltsNode.Property.StagingSettings, CADContext.CurrentStage, CADContext.CAD3DProject);
        }

        /// <summary>
        /// True when the target stage is at or after the install stage and strictly before the
        /// removal stage, by the project's ordering; installed at stage 2 and removed at stage 5,
        /// the bolts show at stages 2 to 4 and hide at 5.
        /// </summary>
        private static bool StageBetweenInstallAndRemoveStages(StagingSettings stageSettings, Stage targetStage, StagedProject proj)
        {
            return proj.lessThanOrEqual(stageSettings.InstallStage, targetStage) &&
                   proj.lessThan(targetStage, stageSettings.RemovalStage);
        }

        /// <summary>
        /// Combines the view's own visibility with the stage window and always invalidates the
        /// viewport, as it runs right after a stage switch.
        /// </summary>
        public void UpdateBoltsEntityOnStageChanged()
        {
            bool validated = IsVisible && BoltsEntityVisibleAtCurrentStage();
            _viewRenderer.SetViewGeometriesVisibility(CADContext, this, validated, true);
        }


        /// <summary>
        /// The requested visibility b is narrowed by the stage window, so showing the view never
        /// reveals bolts outside their install-removal range.
        /// </summary>
        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            if (BoltsNode == null)
            {
                return;
            }

            bool validated = b && BoltsEntityVisibleAtCurrentStage();
            _viewRenderer.SetViewGeometriesVisibility(CADContext, this, validated, invalidateViewportLayout);
        }

        protected override void InitViewRenderer()
        {
            _viewRenderer = new ImportedBoltsRenderer(lineWeight: LINE_WEIGHT);
        }

        protected override void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(ImportedBoltGeometryNode.BoltGeometryDataList))
            {
                OnUpdateBoltEntriesEntities();
            }
        }

        /// <summary>
        /// Subscribed to both the property and its StagingSettings, it acts only when the reported
        /// name is ImportedBoltData or StagingSettings; both branches reapply the property to the
        /// node over the install-removal range before updating the view.
        /// </summary>
        private void OnBoltPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(BoltsNode.Property.ImportedBoltData))
            {
                // If the colour of the bolt entities have changed, update their colors and apply visuals.
                GeometryNode.ApplyPropertyForStages(_boltsNode.Property.ImportedBoltData,
                        _boltsNode.Property.StagingSettings.InstallStage, _boltsNode.Property.StagingSettings.RemovalStage);
                applyPropertyColour();
            }
            else if (args.PropertyName == nameof(BoltsNode.Property.StagingSettings))
            {
                // If the staging setting has changed, stage over the geometry node, and update the entities' visibilities
                GeometryNode.ApplyPropertyForStages(_boltsNode.Property.ImportedBoltData,
                    _boltsNode.Property.StagingSettings.InstallStage,
                    _boltsNode.Property.StagingSettings.RemovalStage);
                updateViewedEntityVisibilityAll(IsVisible); // need to cal this since the specific bolts visibility might have changed.
            }
        }

        /// <summary>
        /// Vertices are replaced first; head points (each line's start vertex) and the bounding box
        /// are derived from them, so this order must hold before recolouring and reapplying
        /// visibility.
        /// </summary>
        private void OnUpdateBoltEntriesEntities()
        {
            var lineVertices = StaticBoltsCollectionEntityCreator.GetBoltsEntityLineVertices(_boltsNode.BoltGeometryDataList);

            _boltsEntity.Vertices = lineVertices;
            _boltsEntity.SetupBoltHeadVertices();
            _boltsEntity.UpdateBoundingBox(null);

            applyPropertyColour();
            updateViewedEntityVisibilityAll(IsVisible, true);
        }

        public Color GetAssignedBoltPropertyColor()
        {
            if (_boltsNode == null)
            {
                return Color.Empty;
            }

            return _boltsNode.Property.ImportedBoltData.Colour.ToDrawingColor();
        }

        /// <summary>
        /// Highlight takes precedence over selection; Color.Empty means no override, so the
        /// renderer keeps the property colour.
        /// </summary>
        public override Color GetCustomBehaviorColor(out int transparencyValue)
        {
            transparencyValue = converted_transparency();
            Color overrideColor = Color.Empty;

            if (GeometryNode.IsHighlighted)
            {
                overrideColor = ColourManagement.HIGHLIGHT_COLOUR;
            }
            else if (GeometryNode.IsSelected)
            {
                overrideColor = ColourManagement.SELECTED_COLOUR;
            }
            return overrideColor;
        }
    }
}
