/*
 * Shows an imported pile geometry node as line segments in the CAD view, coloured from the pile's
 * imported data. The constructor checks the node type, subscribes to the pile property and to its
 * staging settings, then applies the segment visual state. Either change handler first pushes the
 * imported data back through ApplyPropertyForStages for the install-to-removal stage range. After
 * that, a data change recolours the segments and a staging change refreshes visibility. detach
 * removes both subscriptions before the base teardown.
 */
using LORRAVIA.ImportStructuralElementsFromCSV;
using System;
using System.ComponentModel;

namespace LORRAVIA.Piles
{
    public class ImportedPilesGeometryNodeView : LineSegmentStructuralElementNodeView
    {
        private readonly ImportedPileGeometryNode _pileNode;

        #region Constructor

        public ImportedPilesGeometryNodeView(
            GeometryNode geometry,
            StagedProjectViewContext stageContext,
            CADProjectViewContext cadContext,
            ILabelFactory labelFactory,
            bool supportsMultiStages,
            bool selectComponentsAsUnit = true)
            : base(geometry, stageContext, cadContext, labelFactory, supportsMultiStages, selectComponentsAsUnit)
        {
            // Any geometry type other than ImportedPileGeometryNode is rejected here, after the
            // base constructor has already run with it.
            if (geometry is not ImportedPileGeometryNode pileGeometry)
                throw new ArgumentException("Geometry node must be ImportedPileGeometryNode.", nameof(geometry));

            _pileNode = pileGeometry;

            // Pile-specific subscriptions.
            _pileNode.Property.PropertyChanged += OnPilePropertyChanged;
            // Staging changes are raised by the nested StagingSettings object, not by Property, so
            // they need their own subscription.
            _pileNode.Property.StagingSettings.PropertyChanged += OnStagingSettingsChanged;

            // Runs only after _pileNode is assigned, because this class's overrides read
            // _pileNode.
            ApplySegmentVisualState();
        }

        #endregion

        public override void detach()
        {
            // Both handlers are removed before base.detach so the property objects stop calling
            // into a detached view.
            _pileNode.Property.PropertyChanged -= OnPilePropertyChanged;
            _pileNode.Property.StagingSettings.PropertyChanged -= OnStagingSettingsChanged;
            base.detach();
        }

        /// <inheritdoc/>
        public override System.Drawing.Color PropertyColor => _pileNode.Property.ImportedPileData.Colour.ToDrawingColor();

        /// <inheritdoc/>
        protected override StagingSettings StageSettings => _pileNode.Property.StagingSettings;

        #region Private Methods

        /// <inheritdoc/>
        protected override LineSegmentStructuralElementCollectionEntity BuildViewedEntity()
        {
            // The entity is rebuilt from the node's segment data in the current pile colour; the
            // float argument is passed through unchanged.
            return LineSegmentStructuralElementCollectionEntityCreator.Create(
                _pileNode.GeometryDataList, PropertyColor, 4f);
        }

        private void OnPilePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of ImportedPileData is handled; every other property name is ignored.
            if (args.PropertyName == nameof(_pileNode.Property.ImportedPileData))
            {
                // User change colour.
                GeometryNode.ApplyPropertyForStages(_pileNode.Property.ImportedPileData, _pileNode.Property.StagingSettings.InstallStage, _pileNode.Property.StagingSettings.RemovalStage);
                // Recolouring comes after the data is applied to the stages, so the colour read
                // here is the new one.
                applyPropertyColour();
            }
        }

        private void OnStagingSettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            // User change the stage settings.
            GeometryNode.ApplyPropertyForStages(_pileNode.Property.ImportedPileData, _pileNode.Property.StagingSettings.InstallStage, _pileNode.Property.StagingSettings.RemovalStage);
            // A stage change can alter which stages show the pile, so visibility is refreshed for
            // all entities using the view's current IsVisible.
            updateViewedEntityVisibilityAll(IsVisible, true);
        }

        #endregion
    }
}
