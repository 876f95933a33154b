/*
 * Builds and keeps the viewed geometry of one section cut node. The node's listed geometry nodes
 * are cut by its plane at the current stage. Each resulting entity is tagged in XData with its
 * source node's UID and given a material based on its position in the list. The cut is rebuilt
 * when the cut plane changes or the viewport reloads. Handlers on the CAD context and geometry
 * graph drop removed nodes from the cut list, and detach removes those same handlers. Colouring
 * reads the tagged UID to use the source node's stage colour, unless highlight or selection
 * overrides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;

using devDept.Eyeshot.Entities;

using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    /// <summary>
    /// This is the viewed geometry representing a section cut node
    /// </summary>
    public class SectionCutNodeView : GeometryNodeView
    {
        // This is always zero as only one entity is attached
        protected const short ENT_GEOMETRYNODE_ID = 0;
        /// <summary>
        /// Entities from the last cut. RefreshGeometryCuts replaces this list as a whole instead of
        /// changing it, and SectionCuts exposes it.
        /// </summary>
        protected List<Entity> _sectionCuts;

        /// <summary>
        /// Cuts are computed before any subscription, so the viewed geometry list is already filled
        /// when construction ends. With a null CADContext no handlers are attached, and the node
        /// never reacts to plane, selection, graph or viewport changes.
        /// </summary>
        public SectionCutNodeView(GeometryNode geometry,
                                  StagedProjectViewContext stageContext,
                                  CADProjectViewContext cadContext,
                                  ILabelFactory labelFactory,
                                  Entity viewedGeometry = null) : 
                            base(geometry, stageContext, cadContext, labelFactory, viewedGeometry, true)
        {
            _sectionCuts = new List<Entity>();
            RefreshCuts();
            if (CADContext != null)
            {
                CADContext.PropertyChangedExtended += ListenCADContextPropertyChanged;

                // Reset entities shown in viewport when the viewport is reloaded
                CADContext.ViewportLayoutChanged += ListenViewportLoaded;

                // The preview event fires before the graph's node collection changes and the
                // second fires after it. Removals from either one go to
                // RemoveGeometryNodesFromCut.
                CADContext.CADProject.GeomGraph.Nodes.PreviewCollectionChanged += ListenCADGraphPreviewChanged;
                CADContext.CADProject.GeomGraph.Nodes.CollectionChanged += ListenCADGraphChanged;

                this.GeometryNode.PropertyChangedExtended += ListenGeometryNodeChanged;
            }
        }

        /// <summary>
        /// The unsubscriptions must mirror the constructor's subscriptions under the same null
        /// check on CADContext. Otherwise a detached view would keep receiving events.
        /// </summary>
        public override void detach()
        {
            base.detach();
            if (CADContext != null)
            {
                CADContext.PropertyChangedExtended -= ListenCADContextPropertyChanged;

                // Reset entities shown in viewport when the viewport is reloaded
                CADContext.ViewportLayoutChanged -= ListenViewportLoaded;

                CADContext.CADProject.GeomGraph.Nodes.PreviewCollectionChanged -= ListenCADGraphPreviewChanged;
                CADContext.CADProject.GeomGraph.Nodes.CollectionChanged -= ListenCADGraphChanged;

                this.GeometryNode.PropertyChangedExtended -= ListenGeometryNodeChanged;
            }
        }

        /// <summary>
        /// Only a CutPlane change recomputes the cut. Other property changes on the node are
        /// ignored here.
        /// </summary>
        protected virtual void ListenGeometryNodeChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "CutPlane":
                    RefreshCuts();
                    break;
            }
        }

        /// <summary>
        /// Remove geometry nodes from cutted list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void ListenCADGraphPreviewChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only removals are handled in the preview. The removed nodes come from OldItems, and
            // a null list is ignored by RemoveGeometryNodesFromCut.
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                List<GeometryNode> removeItems = null;
                if (args.NewItems != null) args.NewItems.OfType<GeometryNode>().ToList();
                if (args.OldItems != null) removeItems = args.OldItems.OfType<GeometryNode>().ToList();
                RemoveGeometryNodesFromCut(removeItems);
            }
        }

        /// <summary>
        /// Reset geometry nodes from cutted list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void ListenCADGraphChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool isRemoveAction = args.Action == NotifyCollectionChangedAction.Remove;
            bool isResetAction = args.Action == NotifyCollectionChangedAction.Reset;

            if (isRemoveAction)
            {
                List<GeometryNode> removeItems = null;
                if (args.NewItems != null) args.NewItems.OfType<GeometryNode>().ToList();
                if (args.OldItems != null) removeItems = args.OldItems.OfType<GeometryNode>().ToList();
                RemoveGeometryNodesFromCut(removeItems);
            }
            else if (isResetAction)
            {
                // A reset carries no removed items, so the surviving nodes are read from the
                // sender collection and each cut ID missing from them is gathered. Example: cut
                // IDs {A, B} with only A left in the graph gives diffList {B}.
                List<GeometryNode> geometryNodes = null;
                List<string> diffList = new List<string>();
                if (sender is IList<CAD3DNode>)
                {
                    geometryNodes = ((IList<CAD3DNode>)sender).OfType<GeometryNode>().ToList();
                }

                foreach (var id in ((SectionCutNode)GeometryNode).CutGeometryNodeIDS)
                {
                    if (!geometryNodes.Exists(x => x.UID == id))
                    {
                        diffList.Add(id);
                    }
                }
                RemoveGeometryNodesFromCut(diffList);
            }
        }

        /// <summary>
        /// Listens to static type CADContext properties changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void ListenCADContextPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Changing the selected section cut recomputes explicit visibility for this node
                // and its cut children before entity visibility is reapplied.
                case "CurrentSelectedSectionCutUID":
                    updateExplicitNodeVisibility();
                    updateViewedEntityVisibility();
                    break;
            }
        }

        /// <summary>
        /// Updates this nodes viewed geometry list when the viewport reloads
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void ListenViewportLoaded(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Rebuilding the cuts recreates the viewed list and its materials in the reloaded
            // viewport layout, and then explicit visibility is reapplied.
            RefreshCuts();
            updateExplicitNodeVisibility();
        }

        /// <summary>
        /// Order matters: the cut entities must be rebuilt before the viewed geometry list is
        /// replaced from them.
        /// </summary>
        public virtual void RefreshCuts()
        {
            RefreshGeometryCuts();
            UpdateViewedGeometryList();
        }

        /// <summary>
        /// Assumes GeometryNode is a SectionCutNode. Only IDs that resolve to a registered node
        /// view go to the cutter, so IDs with no node or no view are skipped without error.
        /// </summary>
        protected void RefreshGeometryCuts()
        {
            var sectionCutNode = GeometryNode as SectionCutNode;
            var cuttedGeometryIds = sectionCutNode.CutGeometryNodeIDS;
            var cutPlane = sectionCutNode.CutPlane;
            var normalPlane = cutPlane.Plane;
            var mainStage = StageContext.CurrentStage;
            List<Entity> cutEntities = new List<Entity>();

            List<GeometryNodeView> geometryNodeViews = new List<GeometryNodeView>();
            foreach (var cuttedGeometryId in cuttedGeometryIds)
            {
                var geometryNodeView = GetNodeViewFromUID(cuttedGeometryId);
                if (geometryNodeView != null) geometryNodeViews.Add(geometryNodeView);
            }

            // Maps each cut node view to the entities the plane produced from it. Null entities in
            // these lists are skipped below.
            System.Collections.Generic.IDictionary<GeometryNodeView, List<Entity>> cuttedEntitiesDic; 

            SectionViewerHelper.DoSectionCuts(geometryNodeViews, cutPlane, mainStage, out cuttedEntitiesDic);
            foreach (var geometryNodeView in cuttedEntitiesDic.Keys)
            {
                foreach (var entity in cuttedEntitiesDic[geometryNodeView])
                {
                    if (entity != null)
                    {
                        // Any existing AutodeskProperties are replaced by one XData pair: key
                        // ENT_GEOMETRYNODE_ID, value the source view's UID.
                        // GetColorByAutodeskProperties and applyPropertyColour read it back later.
                        var xdata = new List<KeyValuePair<short, object>>(1);
                        xdata.Add(new KeyValuePair<short, object>(ENT_GEOMETRYNODE_ID, geometryNodeView.getUIDFromModel()));
                        entity.AutodeskProperties = new AutodeskMiscProperties(xdata);
                        entity.Regen(0);
                        cutEntities.Add(entity);
                    }
                }
            }

            // The field is assigned only after every entity is processed, so the previous list
            // stays in place until the new one is complete.
            _sectionCuts = cutEntities;
        }

        /// <summary>
        /// DiscardedGeometryNode items are skipped, so their IDs stay in the cut list.
        /// </summary>
        protected virtual void RemoveGeometryNodesFromCut(List<GeometryNode> removeItems)
        {
            if (removeItems == null) return;
            List<String> removeItemIDS = new List<string>();
            foreach (var removeItem in removeItems)
            {
                if (removeItem is DiscardedGeometryNode) continue;
                removeItemIDS.Add(removeItem.UID);
            }
            RemoveGeometryNodesFromCut(removeItemIDS);
        }

        /// <summary>
        /// A removed ID found in the cut list is taken out and leads to a full RefreshCuts. An ID
        /// not in the cut that equals the selected section cut UID clears the selection and flags
        /// the dropdown for rebuilding. If the cut list is unchanged, only the viewed list is
        /// reapplied. A duplicate ID removes once, and later copies fall to the selection check.
        /// </summary>
        protected virtual void RemoveGeometryNodesFromCut(List<String> removeItemIDS)
        {
            Boolean refreshed = false;
            if (removeItemIDS == null) return;
            var cadContext = CADContext;
            var sectionCutNode = GeometryNode as SectionCutNode;
            foreach (var removeItemID in removeItemIDS)
            {
                if (sectionCutNode.CutGeometryNodeIDS.Contains(removeItemID))
                {
                    sectionCutNode.CutGeometryNodeIDS.Remove(removeItemID);
                    refreshed = true;
                }
                else if (cadContext.CurrentSelectedSectionCutUID == removeItemID)
                {
                    cadContext.RecreateSelectedSectionCutDropDown = true;
                    cadContext.CurrentSelectedSectionCutUID = "";
                }
            }

            if (refreshed == true)
            {
                RefreshCuts();
            }
            else
            {
                UpdateViewedGeometryList();
            }
        }

        /// <summary>
        /// Each entity gets its own material named after this node's UID, the tag and its index.
        /// For example, the third entity of node N uses N_SectionCut_2. Names depend on position,
        /// so after a recut the materials are reused by index, not by source node.
        /// </summary>
        protected void UpdateViewedGeometryList()
        {
            // Set viewed geometry
            var entities = new List<Entity>();
            if (_sectionCuts.Count > 0) entities.AddRange(_sectionCuts);

            var globalIndex = 0;
            foreach (Entity entity in entities)
            {
                entity.MaterialName = CreateOrGetExistingUniqueMaterial(globalIndex, "SectionCut");
                globalIndex++;
            }

            setViewedGeometryEntityList(entities);
            updateViewedEntityVisibility();
        }

        /// <summary>
        /// With an empty tag the name is just the node UID and index is ignored. A material is
        /// created only when a viewport layout exists and lacks that name, so existing ones are
        /// kept. The name is returned in every case, even with no layout.
        /// </summary>
        protected string CreateOrGetExistingUniqueMaterial(int index, string tag = "")
        {
            var name = tag == "" ? GeometryNode.UID : GeometryNode.UID + "_" + tag + "_" + index;
            if (CADContext.ViewportLayout != null && !CADContext.ViewportLayout.Materials.TryGetValue(name, out devDept.Graphics.Material material))
            {
                material = new devDept.Graphics.Material(name);
                material.Description = GeometryNode.Name;
                CADContext.ViewportLayout.Materials.AddOrReplace(material);
            }
            return name;
        }

        /// <summary>
        /// This node is explicitly visible only when it is the selected section cut. Its cut
        /// children are visible only when no section cut is selected at all, so selecting any
        /// section cut hides them.
        /// </summary>
        public void updateExplicitNodeVisibility()
        {
            var className = GeometryNode as SectionCutNode;
            var cadContext = CADContext;
            IsExplicitlyVisible = className.UID == cadContext.CurrentSelectedSectionCutUID;
            foreach (var cutGeometryID in className.CutGeometryNodeIDS)
            {
                GeometryNode geometryNode = null;
                // IDs missing from the graph, non-GeometryNode entries and nodes without a
                // registered view are skipped.
                if (CADContext.CADProject.GeomGraph.hasNode(cutGeometryID))
                {
                    geometryNode = CADContext.CADProject.GeomGraph.getNodeFromID(cutGeometryID) as GeometryNode;
                }

                if (geometryNode != null && CADContext.GeometryToViewedGeometry.TryGetValue(geometryNode, out GeometryNodeView viewedGeometry))
                {
                    // If no section cut is selected then the child should be visible
                    viewedGeometry.IsExplicitlyVisible = cadContext.CurrentSelectedSectionCutUID == "";
                }

            }
        }

        /// <summary>
        /// Returns the GeometryNodeView of the given ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns>GeometryNodeView</returns>
        public GeometryNodeView GetNodeViewFromUID(String id)
        {
            // Returns null when the ID is not in the graph, is not a GeometryNode, or has no view
            // in GeometryToViewedGeometry.
            GeometryNode geometryNode = null;
            if (CADContext.CADProject.GeomGraph.hasNode(id))
            {
                geometryNode = CADContext.CADProject.GeomGraph.getNodeFromID(id) as GeometryNode;
            }

            if (geometryNode == null) return null;

            if (!CADContext.GeometryToViewedGeometry.TryGetValue(geometryNode, out GeometryNodeView viewedGeometry))
            {
                return null;
            }

            return viewedGeometry;
        }

        public virtual Color GetColorByAutodeskProperties(Entity ent)
        {
            // Green is the fallback when the entity has no XData, no ENT_GEOMETRYNODE_ID entry, or
            // a UID that no longer resolves in the graph. Otherwise the source node's applied
            // colour for the current stage is used.
            Color color = Color.Green;
            if (ent.AutodeskProperties.XData != null)
            {
                if (ent.AutodeskProperties.XData.Exists(x => x.Key == ENT_GEOMETRYNODE_ID))
                {
                    var values = ent.AutodeskProperties.XData;
                    var geomGraph = CADContext.CADProject.GeomGraph;
                    var pairs = values.Find(x => x.Key == ENT_GEOMETRYNODE_ID);
                    if (geomGraph.hasNode(pairs.Value as string))
                    {
                        color = ColourManagement.ConvertColour(((GeometryNode)geomGraph.getNodeFromID(pairs.Value as string)).AppliedProperties[StageContext.CurrentStage].Colour);
                    }
                }
            }
            return color;
        }

        /// <summary>
        /// Returns the highlight or selection colour of the node.
        /// </summary>
        public override Color GetCustomBehaviorColor(out int transparencyValue)
        {
            // Highlight takes precedence over selection. When neither applies, Color.Empty is
            // returned. The transparency is output in all cases.
            transparencyValue = converted_transparency();
            var neutralColor = System.Drawing.Color.Empty;

            if (GeometryNode.IsHighlighted)
            {
                neutralColor = ColourManagement.HIGHLIGHT_COLOUR;
            }
            else if (GeometryNode.IsSelected)
            {
                neutralColor = ColourManagement.SELECTED_COLOUR;
            }
            return neutralColor;
        }

        /// <summary>
        /// Each entity starts from its source node's stage colour, looked up as in
        /// GetColorByAutodeskProperties. Highlight, then selection, of this section cut node
        /// overrides that colour for all entities. The final colour and transparency also go into
        /// the entity's material when one is found for shading.
        /// </summary>
        protected override void applyPropertyColour()
        {
            var geometryNode = GeometryNode;
            var transparency = converted_transparency();
            var cadContext = CADContext;
            var geomGraph = CADContext.CADProject.GeomGraph;
            if (ViewedGeometryList != null)
            {
                for (var entIndex = 0; entIndex < ViewedGeometryList.Count; entIndex++)
                {
                    var entity = ViewedGeometryList[entIndex]?.Entity;
                    if (entity != null)
                    {
                        Color color = Color.Green;
                        if (entity.AutodeskProperties.XData != null)
                        {
                            if (entity.AutodeskProperties.XData.Exists(x => x.Key == ENT_GEOMETRYNODE_ID))
                            {
                                var values = entity.AutodeskProperties.XData;
                                var pairs = values.Find(x => x.Key == ENT_GEOMETRYNODE_ID);
                                if (geomGraph.hasNode(pairs.Value as string))
                                {
                                    color = ColourManagement.ConvertColour(((GeometryNode)geomGraph.getNodeFromID(pairs.Value as string)).AppliedProperties[StageContext.CurrentStage].Colour);
                                }
                            }
                        }

                        if (GeometryNode.IsHighlighted)
                        {
                            color = ColourManagement.HIGHLIGHT_COLOUR;
                        }
                        else if (GeometryNode.IsSelected)
                        {
                            color = ColourManagement.SELECTED_COLOUR;
                        }
                        entity.Color = getTranslucentColor(color, -1, entity is devDept.Eyeshot.Entities.ICurve);

                        string materialName = entity.MaterialName;
                        var material = getMaterialForShading(materialName);
                        if (material != null)
                        {
                            setMaterialForShading(material, color, transparency);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the list from the last RefreshGeometryCuts. A refresh assigns a new list, so a
        /// reference taken earlier keeps the old entities.
        /// </summary>
        public List<Entity> SectionCuts
        {
            get { return _sectionCuts; }
        }
    }
}
