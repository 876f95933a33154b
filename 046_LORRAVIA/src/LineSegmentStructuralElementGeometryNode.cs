using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// Abstract base class for staged geometry nodes who's geometry consists entirely of line segments
    /// </summary>
    public abstract class LineSegmentStructuralElementGeometryNode : GeometryNode
    {
        private readonly ObservableCollection<LineSegmentStructuralElementGeometry> _geometryDataList;

        /// <summary>
        /// Subclasses provide the staging settings used to schedule this node across stages.
        /// </summary>
        public abstract StagingSettings StagingSettings { get; }

        protected static DummyProperty _dummyProp;
        /// <summary>
        /// One shared transparent placeholder is created lazily. It is the default value for stages
        /// where no real property applies.
        /// </summary>
        protected static DummyProperty GetDummyProperty()
        {
            if (_dummyProp == null)
            {
                _dummyProp = new DummyProperty(System.Drawing.Color.Transparent.ToMediaColor());
            }
            return _dummyProp;
        }

        /// <summary>
        /// Constructor for use by subclasses.
        /// </summary>
        /// <param name="uid">Node UID.</param>
        /// <param name="name">Node display name.</param>
        /// <param name="graph">Owning <see cref="CAD3DGraph"/>.</param>
        /// <param name="geometryDataList">Geometry data to bind; nullable — empty list is allocated when <see langword="null"/>.</param>
        /// <param name="installStage">Install stage to apply for staged properties.</param>
        /// <param name="removalStage">Removal stage to apply for staged properties.</param>
        /// <param name="propertyForStages">Property data to apply across the staged range.</param>
        protected LineSegmentStructuralElementGeometryNode(
            string                                     uid,
            string                                     name,
            CAD3DGraph                                 graph,
            IReadOnlyList<LineSegmentStructuralElementGeometry> geometryDataList,
            Stage installStage,
            Stage removalStage,
            PropertyData propertyForStages)
            : base(uid, name, origEnt: null, cleanEnt: null, graph, requiresSubEntities: false, initializeLater: false)
        {
            // The input is copied, so later changes to the caller's list do not reach this node.
            _geometryDataList = geometryDataList != null
                ? new ObservableCollection<LineSegmentStructuralElementGeometry>(geometryDataList)
                : new ObservableCollection<LineSegmentStructuralElementGeometry>();

            ApplyPropertyForStages(propertyForStages, installStage, removalStage);
        }

        /// <summary>
        /// Override of staged property application.
        /// </summary>
        /// <remarks>
        /// If <paramref name="startStage"/> is <see cref="Stage.BEFORE_FIRST"/>, the property becomes effective at the first project stage.
        /// </remarks>
        public override void ApplyPropertyForStages(PropertyData p, Stage startStage, Stage endStage)
        {
            this.PreviewPropertyChange(APPLIED_PROPERTIES);
            // The old value is read before Clear so the change notification can report it.
            var oldPropVal = _appliedProperties[startStage];
            _appliedProperties.Clear();
            _appliedProperties.SetDefaultValue(GetDummyProperty());
            if (startStage == Stage.BEFORE_FIRST)
            {
                // BEFORE_FIRST is mapped to the first real stage before insertion. This needs at
                // least one project stage, otherwise indexing Stages[0] throws.
                startStage = this.GeomGraph.StagedProject.Stages[0];
            }
            _appliedProperties.Add(startStage, p);
            // From endStage on, the lookup falls back to the placeholder, which removes the
            // property.
            _appliedProperties.Add(endStage, this._appliedProperties.GetDefaultValue());

            Dictionary<string, object> context = new Dictionary<string, object>
            {
                { CAD3DNode.STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, startStage }
            };
            this.RaisePropertyChanged(APPLIED_PROPERTIES, oldPropVal, p, context);
        }

        /// <summary>
        /// Line geometry data of this node.
        /// </summary>
        public ObservableCollection<LineSegmentStructuralElementGeometry> GeometryDataList => this._geometryDataList;
    }
}
