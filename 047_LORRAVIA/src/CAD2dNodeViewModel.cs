using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using RFCCollections;

namespace LORRAVIA
{
    #region Display Item Classes

    /// <summary>
    /// Base class for node view models that display CAD 2D entities.
    /// </summary>
    public abstract class CAD2DNodeViewModel : NodeViewModel, IRFC2DViewModel
    {
        private bool _isVisible = true;
        public CAD2DGeometryNode CAD2DNode => (CAD2DGeometryNode)Node;

        private CAD2DViewContext _CAD2DViewContext;
        public CAD2DViewContext CAD2DViewContext => _CAD2DViewContext;

        //Entities this node is viewing.
        public LORRAVIAObservableCollection<RFC2DEntity> ViewedEntities { get; } = new LORRAVIAObservableCollection<RFC2DEntity>();
        private EntityDisplaySettings _entDisplaySettings;
        public EntityDisplaySettings entDisplaySettings
        {
            get => _entDisplaySettings;
            // The old settings object is not unsubscribed when a new one is assigned. Only the
            // current object is detached in disconnectListeners.
            protected set
            {
                _entDisplaySettings = value;
                if (value != null)
                    _entDisplaySettings.PropertyChanged += OnEntDisplaySettings_PropertyChanged;
            }
        }

        public virtual IEnumerable<UICommandModel> GetExtraCommandsForPropertiesPane()
        {
            return new List<UICommandModel>();
        }


        #region IRFC2DViewModel Interface
        public RFCSenderEventHandler ViewedGeometryChanged { get; set; }

        public RFCSenderEventHandler NodeViewSelectionChanged { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Entities are updated only when the value actually changes, so assigning the same
                // value does not touch each entity.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    foreach (var v in ViewedEntities)
                        v.IsVisible = _isVisible;
                }
            }
        }
        #endregion

        public virtual string DisplayName => Node.Name;

        protected CAD2DNodeViewModel(CAD2DGeometryNode cad2DNode, CAD2DViewContext viewContext, StagedProjectViewContext stageContext = null)
            : base(cad2DNode, stageContext)
        {
            _CAD2DViewContext = viewContext;
            cad2DNode.NodeGeometryChanged += OnNodeGeometryChanged;
            cad2DNode.PropertyChangedExtended += OnNodePropertyChanged;

            //HACK: This isn't the best because this viewmodel is acting as an intermediary for the MainViewModel
            //Really it should be recieving this information directly from a data structure available to it which tracks
            //whether the visualize by groups flag is set, and what tree depth to use for visualization
            if (viewContext?.DisplaySettings != null)
                viewContext.DisplaySettings.PropertyChangedExtended += DisplaySettings_PropertyChangedExtended;
        }

        private void DisplaySettings_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "VisualizeByGroups")
            {
                foreach (RFC2DEntity ent in ViewedEntities)
                {
                    // Turning grouping off clears each entity's group colour. Turning it on
                    // applies the colour for the current stage, which is skipped when there is no
                    // stage context or that stage has no colour.
                    if (!CAD2DViewContext.DisplaySettings.VisualizeByGroups)
                        ent.clear_groupColor();
                    else if (StageContext != null)
                    {
                        Color? grpColor = Node.NodeGrouping[StageContext.CurrentStage]?.GroupColour;
                        if (grpColor != null)
                            ent.set_groupColor((Color)grpColor);
                    }
                }

                ViewedGeometryChanged?.Invoke(this);
            }
        }

        protected virtual void OnNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Group colours are refreshed only while visualise-by-groups is on, and only when a
            // stage context exists.
            if (args.PropertyName == "NodeGrouping" && (CAD2DViewContext?.DisplaySettings.VisualizeByGroups ?? false))
            {
                if (StageContext != null)
                {
                    //Currently we update the group colour of all viewed entities, regardless of the
                    //selected stage. 
                    //Better would be to update only the affected geometry, however it's more difficult to do so because
                    //the geometry might be grouped into multiple nodes at different levels of the tree.
                    foreach (RFC2DEntity ent in ViewedEntities)
                    {
                        Color? grpColor = Node.NodeGrouping[StageContext.CurrentStage]?.GroupColour;
                        if (grpColor != null)
                            ent.set_groupColor((Color)grpColor);
                    }
                    ViewedGeometryChanged?.Invoke(this);
                }
            }
        }

        protected virtual void OnNodeGeometryChanged() => ViewedGeometryChanged?.Invoke(this);

        private void OnEntDisplaySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var ent in ViewedEntities)
            {
                ent.DisplaySettingsUpdated(entDisplaySettings);
            }
            //HACK: Should just invoke ViewedGeometryChanged and not do things manually here.
            ViewedGeometryChanged?.Invoke(this);
        }

        protected override void disconnectListeners()
        {
            // Each handler removed here pairs with one attached in the constructor or the
            // entDisplaySettings setter. A handler left attached would keep this view model
            // reachable after it is discarded.
            base.disconnectListeners();

            CAD2DNode.NodeGeometryChanged -= OnNodeGeometryChanged;
            CAD2DNode.PropertyChangedExtended -= OnNodePropertyChanged;

            if (entDisplaySettings != null)
            {
                entDisplaySettings.PropertyChanged -= OnEntDisplaySettings_PropertyChanged;
            }

            if (CAD2DViewContext?.DisplaySettings != null)
            {
                CAD2DViewContext.DisplaySettings.PropertyChangedExtended -= DisplaySettings_PropertyChangedExtended;
            }
        }

        public void OnNotifySelectionChanged()
        {
            NodeViewSelectionChanged?.Invoke(this);
            ViewedGeometryChanged?.Invoke(this);
        }

        /// <summary>
        /// Gets whether all geometry is fully contained by this node.
        /// </summary>
        /// <param name="entityInfo">Geometry currently being selected, and in what manner.</param>
        /// <returns>True if all geometry contained fully within this node. False otherwise.</returns>
        public bool IsFullyContained(Dictionary<RFC2DEntity, List<EntityIntersectionContext>> entityInfo)
        {
            bool containsAtleastOneGeometry = false;
            foreach (var geom in ViewedEntities)
            {
                // Entities that cannot be hit are ignored for containment, so they neither pass
                // nor fail the test.
                if (geom is RFC2DNonIntersectableEntity)
                    continue;

                // Every hittable entity must appear in the hit info and be fully contained. One
                // miss returns false.
                if (!entityInfo.TryGetValue(geom, out var entTypes) || !geom.IsFullyContained(entTypes))
                    return false;
                containsAtleastOneGeometry = true;
            }
            // This is false when the node has no hittable entities, so an empty node never counts
            // as fully contained.
            return containsAtleastOneGeometry;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            return this.CAD2DNode?.buildTree(proj);
        }
    }
    #endregion
}
