/*
 * Draws a geometry node with colour and transparency taken from its group at the current stage
 * whenever group visualization is switched on. It listens for stage changes and for the
 * VisualizeByGroups setting, and ProcessGroupAssignmentChange lets callers request the same
 * refresh. On each refresh it swaps the inherited transparency between the group's value and a
 * saved copy of the node's own value, then reapplies colour. Group colouring is skipped while the
 * node is selected or highlighted, and the base colouring applies instead.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.StageFactors;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    public class GroupableNodeView : GeometryNodeView
    {
        private bool _lastVizUpdateWasGrouped;

        /// <summary>
        /// A node with several clean entities passes a list of clones and a null single entity;
        /// otherwise it passes one clone and a null list. The view draws copies, not the node's own
        /// entities.
        /// </summary>
        public GroupableNodeView(GeometryNode node, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory
            , bool selectComponentsAsUnit = true) : this(node, stageContext, cadContext, labelFactory
                , node.getAreMultipleCleanEntities() ? null : node.CleanEntity?.Clone() as Entity
                , node.getAreMultipleCleanEntities() ? node.CleanEntities.Select(e => (e?.Clone()) as Entity) : null
                , selectComponentsAsUnit)
        {
        }

        public GroupableNodeView(GeometryNode node, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory
            , Entity viewed_geometry, System.Collections.Generic.IEnumerable<Entity> viewed_geometry_list, bool selectComponentsAsUnit = true) 
            : base(node, stageContext, cadContext, labelFactory, viewed_geometry, viewed_geometry_list, selectComponentsAsUnit)
        {
            // These subscriptions are removed in disconnectListeners before the base listeners are
            // disconnected.
            CADContext.DefaultDisplaySettings.PropertyChanged += DisplayOptionsPropertyChanged;
            StageContext.PropertyChanged += StageContextPropertyChanged;
        }

        protected override void disconnectListeners()
        {
            CADContext.DefaultDisplaySettings.PropertyChanged -= DisplayOptionsPropertyChanged;
            StageContext.PropertyChanged -= StageContextPropertyChanged;

            base.disconnectListeners();
        }

        private void StageContextPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName == nameof(StagedProjectViewContext.CurrentStage))
                ForceUpdateVisualization();
        }

        private void DisplayOptionsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName == nameof(CADDisplaySettings.VisualizeByGroups))
                ForceUpdateVisualization();
        }

        public void ProcessGroupAssignmentChange()
        {
            ForceUpdateVisualization();
        }

        /// <summary>
        /// When group transparency starts to apply, the node's current transparency is saved once
        /// and replaced by the group's value. When it stops applying, the saved value is restored,
        /// and the colour is refreshed in both cases.
        /// </summary>
        private void ForceUpdateVisualization()
        {
            if(ShouldSetTransparencyByGroup())
            {
                //immediately update the transparency of the ViewedGeometry to the one dictated by the assigned group
                if(!_lastVizUpdateWasGrouped)
                {
                    // Saving only on the transition keeps repeated refreshes from overwriting the
                    // node's own value with the group's. For example, 0.3 is kept even if the
                    // group sets 0.8 on every later refresh.
                    _backedUpTransparency = _transparency;
                }
                _lastVizUpdateWasGrouped = true;
                _transparency = Transparency;
            }
            else
            {
                if (_lastVizUpdateWasGrouped)
                {
                    _transparency = _backedUpTransparency;
                }
                _lastVizUpdateWasGrouped = false;
            }

            applyPropertyColour();
        }

        /// <summary>
        /// Group colouring covers the viewed entities, with curves flagged for getTranslucentColor,
        /// then the material and every label of the node.
        /// </summary>
        protected override void applyPropertyColour()
        {
            //color override if grouped and should visualize by groups
            if (!GeometryNode.IsSelected && !GeometryNode.IsHighlighted
                && CADContext.DefaultDisplaySettings.VisualizeByGroups)
            {
                GroupModel groupAtStage = GeometryNode.NodeGrouping[StageContext.CurrentStage];
                if (groupAtStage != null)
                {
                    if (ViewedGeometryList != null)
                    {
                        var drawingColor = groupAtStage.GroupColour.ToDrawingColor();
                        foreach(var geom in ViewedGeometryList)
                            if(geom?.Entity != null)
                                geom.Entity.Color = getTranslucentColor(drawingColor, -1, geom?.Entity is ICurve);

                        setMaterialForColour(drawingColor, -1);//groupColour

                        foreach (LabelModel aLabel in GeometryNode.Labels)
                        {
                            LabelFactory.updateLabelColor(aLabel, CADContext.ViewportLayout, drawingColor);
                        }
                        
                    }
                    // It returns even when ViewedGeometryList is null, so a grouped node never
                    // falls through to the base colouring.
                    return;//These are not short-circuiting conditions
                }
            }
            base.applyPropertyColour();
        }


        private bool ShouldSetTransparencyByGroup()
        {
            GroupModel _;
            return ShouldSetTransparencyByGroup(out _);
        }

        /// <summary>
        /// Returns true only when group visualization is on and the group at the current stage
        /// exists and sets transparency. The out group may be non-null even when the result is
        /// false.
        /// </summary>
        private bool ShouldSetTransparencyByGroup(out GroupModel groupAtStage)
        {
            groupAtStage = null;
            if(CADContext.DefaultDisplaySettings.VisualizeByGroups)
            {
                groupAtStage = GeometryNode.NodeGrouping[StageContext.CurrentStage];
                if(groupAtStage != null && groupAtStage.GroupSetsTransparency)
                {
                    return true;
                }
            }

            return false;
        }

        private double _backedUpTransparency = 0.15;

        /// <summary>
        /// Reports the group's transparency while it applies. Otherwise it clears the grouped flag,
        /// so a following ForceUpdateVisualization will not restore the saved value.
        /// </summary>
        public override double Transparency
        {
            get
            {
                if(ShouldSetTransparencyByGroup(out var groupAtStage) && groupAtStage != null)
                {
                    return groupAtStage.GroupTransparency;
                }

                _lastVizUpdateWasGrouped = false;

                return base.Transparency;
            }
            // While group transparency applies, the incoming value is ignored and the base is
            // given the group's value.
            set
            {
                if(ShouldSetTransparencyByGroup(out var groupAtStage) && groupAtStage != null)
                {
                    base.Transparency = groupAtStage.GroupTransparency;
                }
                else
                {
                    _lastVizUpdateWasGrouped = false;
                    base.Transparency = value;
                }
            }
        }
    }
}
