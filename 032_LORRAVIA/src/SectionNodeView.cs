/*
 * Draws a section node in the CAD viewport as curves held in a uniquely named block, which is
 * shown through one block reference. Update runs on construction and whenever the node's section
 * data or applied properties change. It cuts every cutable geometry node at the section's plane
 * and refills the block with the result. Lower and upper side cuts are built lazily, on the first
 * change of either display flag, from the planes of neighbouring sibling sections; they are
 * appended to the same block, given materials and colours, and the block is recompiled. Side cut
 * visibility follows both the display flags and the view's own visibility.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    /// <summary>
    /// Serves as its own view options provider by exposing its SectionNodeViewOptions through
    /// ViewOptionsAsBase.
    /// </summary>
    public class SectionNodeView : GeometryNodeView, IGenericViewOptionsProvider
    {
        /// <summary>
        /// Passes null as the viewed geometry, because Update later installs the block reference as
        /// the viewed entity.
        /// </summary>
        public SectionNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext,
            ILabelFactory labelFactory)
            : this(geometry, stageContext, cadContext, labelFactory, null)
        {
        }

        /// <summary>
        /// The order below matters: Update needs ViewOptions, because Reset writes its flags, and
        /// it needs the block and reference, because it fills the block and shows the reference.
        /// </summary>
        protected SectionNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext,
            ILabelFactory labelFactory,
            Entity viewedGeometry) 
            : base(geometry, stageContext, cadContext, labelFactory, viewedGeometry, true)
        {
            ViewOptions = new SectionNodeViewOptions();
            // This handler is removed again in detach.
            ViewOptions.PropertyChangedExtended += ListenViewOptionsPropertyChanged;
            
            // The GUID suffix gives each view its own block name, so several section views can
            // register blocks in one viewport without sharing a name.
            var blockName = "Section_Block_" + Guid.NewGuid();
            EntitiesBlock = new Block(blockName);
            _entitiesBlockReference = new BlockReference(blockName);

            // Update does nothing while SingleSectionData is null, leaving the block empty.
            Update();
            Transparency = 1;
        }

        /// <summary>
        /// Stays null until InitializeSideCuts runs; both InitializeSideCuts and
        /// UpdateSideCutVisibility test for null to tell whether side cuts exist yet.
        /// </summary>
        protected List<Entity> _entUpperCuts;

        protected List<Entity> _entLowerCuts;

        /// <summary>
        /// Section curves of the current plane, which form the first entities of the block.
        /// </summary>
        protected List<Entity> _ent3DPaths = new List<Entity>();

        protected Block EntitiesBlock;

        protected BlockReference _entitiesBlockReference;

        /// <summary>
        /// Typed access to GeometryNode; it is null when the node is not a SectionNode.
        /// </summary>
        protected SectionNode _sectionNode
        {
            get { return GeometryNode as SectionNode; }
        }

        public SectionNodeViewOptions ViewOptions { get; protected set; }

        public ViewOptionsBase ViewOptionsAsBase
        {
            get { return ViewOptions; }
        }

        /// <summary>
        /// Unsubscribing stops later option changes from reaching this view after it is detached.
        /// </summary>
        public override void detach()
        {
            base.detach();
            ViewOptions.PropertyChangedExtended -= ListenViewOptionsPropertyChanged;
        }

        protected virtual void Update()
        {
            if (_sectionNode.SingleSectionData != null)
            {
                // Clears the flags and drops the side cut lists, so that side cuts are rebuilt
                // from the new plane the next time a flag changes.
                Reset();

                // Uses the same transformation (false) that PerformSingleCut uses for its upper
                // cut.
                var transform = _sectionNode.SingleSectionData.GetTransformation(false);

                var geoNodes = CADContext.CADProject.GeomGraph.GetCutableNodes();
                var geoViews = SectionViewerHelper.GetGeometryNodeViews(CADContext, geoNodes);
                IDictionary<GeometryNodeView, IList<LinearPath>> section3DPaths = null;
                SectionViewerHelper.Rebuild3DSectionCurves(geoViews, transform, ref section3DPaths, false, false);
                Stage curStage = StageContext.CurrentStage;
                // The helper returns the converted section curves, which become the new base
                // content of the block.
                _ent3DPaths = SectionViewerHelper.CreateEntitiesFrom3DPaths(section3DPaths, transform, curStage) as List<Entity>;

                foreach (Entity ent in _ent3DPaths)
                {
                    // Each entity gets a new GUID as its EntityData, so no two entities share a
                    // tag.
                    ent.EntityData = Guid.NewGuid();
                }

                // Clearing first stops repeated updates from piling up curves, and it also removes
                // side cuts appended earlier, which matches Reset discarding those lists.
                EntitiesBlock.Entities.Clear();
                EntitiesBlock.Entities.AddRange(_ent3DPaths);
                
                // Must run after the block is filled, because material names are derived from
                // entity indices in the block.
                createMaterialForGeometry();
                
                setViewedGeometryEntity(_entitiesBlockReference);

                // Adds the block only once; if no layout exists yet, OnViewportLayoutChanged
                // registers it later.
                if(CADContext.ViewportLayout != null && !CADContext.ViewportLayout.Blocks.Contains(EntitiesBlock))
                    CADContext.ViewportLayout.Blocks.Add(EntitiesBlock);

                // The override also applies the side cut visibility.
                updateViewedEntityVisibility();
            }
        }

        protected virtual void Reset()
        {
            ViewOptions.DisplayLowerCut = false;
            ViewOptions.DisplayUpperCut = false;
            _ent3DPaths.Clear();

            if (_entLowerCuts != null)
            {
                _entLowerCuts.Clear();
                _entLowerCuts = null;
            }

            if (_entUpperCuts != null)
            {
                _entUpperCuts.Clear();
                _entUpperCuts = null;
            }
        }

        /// <summary>
        /// Both lists must already be allocated. With siblings [A, B, C] and B current, the lower
        /// cut comes from A's upper cut trimmed at B's lower plane, and the upper cut comes from
        /// C's lower cut trimmed at B's upper plane. A, as the first sibling, uses its own lower
        /// cut; C, as the last, uses its own upper cut.
        /// </summary>
        protected void updateSideCuts()
        {
            _entUpperCuts.Clear();
            _entLowerCuts.Clear();

            var siblSections = _sectionNode.GetSiblings(includeMyself:true);
            if (siblSections != null)
            {
                var curIndex = siblSections.IndexOf(_sectionNode);

                if (curIndex > 0)
                {
                    var prevIndex = curIndex - 1;
                    var prevSingleSect = siblSections[prevIndex].SingleSectionData;
                    List<Entity> prevLowerCuts, prevUpperCuts;
                    // Only prevUpperCuts is used; the previous section's lower cut is discarded.
                    PerformSingleCut(prevSingleSect, out prevLowerCuts, out prevUpperCuts);

                    // The true transformation gives this section's lower plane, matching
                    // PerformSingleCut.
                    var curTransform = _sectionNode.SingleSectionData.GetTransformation(true);
                    var curGuide = new GuidePlane(Plane.XY);
                    curGuide.Plane.TransformBy(curTransform);

                    List<Entity> prevLowerCutsOnCur;
                    // Intersects the previous section's upper-cut entities with this section's
                    // lower plane; the result becomes the lower side cut.
                    SectionViewerHelper.DoSectionCuts(curGuide.Plane, prevUpperCuts, out prevLowerCutsOnCur);
                    _entLowerCuts.AddRange(prevLowerCutsOnCur);
                }
                else
                {
                    List<Entity> lowerCuts, upperCuts;
                    PerformSingleCut(_sectionNode.SingleSectionData, out lowerCuts, out upperCuts);
                    _entLowerCuts.AddRange(lowerCuts);
                }

                if (curIndex < siblSections.Count - 1)
                {
                    var nextIndex = curIndex + 1;
                    var nextSingleSect = siblSections[nextIndex].SingleSectionData;
                    List<Entity> nextLowerCuts, nextUpperCuts;
                    PerformSingleCut(nextSingleSect, out nextLowerCuts, out nextUpperCuts);

                    var curTransform = _sectionNode.SingleSectionData.GetTransformation(false);
                    var curGuide = new GuidePlane(Plane.XY);
                    curGuide.Plane.TransformBy(curTransform);

                    List<Entity> nextUpperCutsOnCur;
                    // Mirrors the lower case: the next section's lower cut is intersected with
                    // this section's upper plane.
                    SectionViewerHelper.DoSectionCuts(curGuide.Plane, nextLowerCuts, out nextUpperCutsOnCur);
                    _entUpperCuts.AddRange(nextUpperCutsOnCur);
                }
                else
                {
                    List<Entity> lowerCuts, upperCuts;
                    PerformSingleCut(_sectionNode.SingleSectionData, out lowerCuts, out upperCuts);
                    _entUpperCuts.AddRange(upperCuts);
                }
            }
            else
            {
                //i.e. if there are no sibling sections (and therefore sections overall)
                List<Entity> lowerCuts, upperCuts;
                PerformSingleCut(_sectionNode.SingleSectionData, out lowerCuts, out upperCuts);
                _entUpperCuts.AddRange(upperCuts);
                _entLowerCuts.AddRange(lowerCuts);
            }

            // Side cut entities get fresh GUIDs, like the section curves.
            foreach (Entity ent in _entUpperCuts)
            {
                ent.EntityData = Guid.NewGuid();
            }

            foreach (Entity ent in _entLowerCuts)
            {
                ent.EntityData = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Cuts all cutable geometry views twice, at the lower plane (GetTransformation(true)) and
        /// at the upper plane (GetTransformation(false)). Each cut's per-view lists are flattened
        /// into one list, so when nothing is cut both lists come back empty.
        /// </summary>
        protected void PerformSingleCut(SingleSectionData single, out List<Entity> lowerCuts, out List<Entity> upperCuts)
        {
            lowerCuts = new List<Entity>();
            upperCuts = new List<Entity>();

            var geoNodes = CADContext.CADProject.GeomGraph.GetCutableNodes();
            var geoViews = SectionViewerHelper.GetGeometryNodeViews(CADContext, geoNodes);
            var curStage = StageContext.CurrentStage;
            IDictionary<GeometryNodeView, List<Entity>> cut;

            var curTransform = single.GetTransformation(true);
            var sectionPlane = new GuidePlane(Plane.XY);
            sectionPlane.Plane.TransformBy(curTransform);
            SectionViewerHelper.DoSectionCuts(geoViews.ToList(), sectionPlane, curStage, out cut);
            foreach (var cutEnts in cut.Values)
            {
                lowerCuts.AddRange(cutEnts);
            }

            var nextTransform = single.GetTransformation(false);
            sectionPlane = new GuidePlane(Plane.XY);
            sectionPlane.Plane.TransformBy(nextTransform);
            SectionViewerHelper.DoSectionCuts(geoViews.ToList(), sectionPlane, curStage, out cut);
            foreach (var cutEnts in cut.Values)
            {
                upperCuts.AddRange(cutEnts);
            }
        }

        /// <summary>
        /// Does nothing until side cuts exist. Each set shows only when its flag is on and the view
        /// itself is visible, so hiding the node hides both cuts whatever the flags say.
        /// </summary>
        protected void UpdateSideCutVisibility()
        {
            if (_entUpperCuts != null && _entLowerCuts != null)
            {
                foreach (var ent in _entLowerCuts)
                {
                    ent.Visible = ViewOptions.DisplayLowerCut && IsVisible;
                }

                foreach (var ent in _entUpperCuts)
                {
                    ent.Visible = ViewOptions.DisplayUpperCut && IsVisible;
                }

                if (CADContext.ViewportLayout != null)
                {
                    CADContext.ViewportLayout.Refresh();
                }
            }
        }

        /// <summary>
        /// Keeps side cut visibility in step whenever the base class recomputes visibility.
        /// </summary>
        protected override void updateViewedEntityVisibility()
        {
            base.updateViewedEntityVisibility();

            UpdateSideCutVisibility();
        }

        /// <summary>
        /// Highlighting takes precedence over selection, and either one forces transparency to 255.
        /// Entities whose material is not found are skipped. For example, a node that is both
        /// highlighted and selected gets HIGHLIGHT_COLOUR.
        /// </summary>
        protected override void applyPropertyColour()
        {
            int 
                transparency = converted_transparency(); 

            if (EntitiesBlock != null && EntitiesBlock.Entities != null)
            {
                foreach (Entity ent in EntitiesBlock.Entities)
                {
                    var matName = ent.MaterialName;
                    var mat = getMaterialForShading(matName);
                    if (mat != null)
                    {
                        var updatedColor = ent.Color;

                        if (GeometryNode.IsHighlighted)
                        {
                            updatedColor = ColourManagement.HIGHLIGHT_COLOUR;
                            transparency = 255;
                        }
                        else if (GeometryNode.IsSelected)
                        {
                            updatedColor = ColourManagement.SELECTED_COLOUR;
                            transparency = 255;
                        }

                        setMaterialForShading(mat, updatedColor, transparency);
                    }
                }
            }
        }

        /// <summary>
        /// Names materials after the node UID. A block with one entity uses the UID alone; a block
        /// with three uses UID_entity_0 to UID_entity_2. Existing materials are reused by name, and
        /// new ones take the node name as their description.
        /// </summary>
        protected override void createMaterialForGeometry()
        {
            if (CADContext == null)
                return;

            var viewport = CADContext.ViewportLayout;
            if (viewport == null || EntitiesBlock == null || EntitiesBlock.Entities == null)
                return;

            converted_transparency();

            for (int i = 0; i < EntitiesBlock.Entities.Cast<Entity>().Count(); i++)
            {
                var ent = EntitiesBlock.Entities[i];
                var materialName = GeometryNode.UID + (EntitiesBlock.Entities.Count == 1 ? "" : "_entity_" + i);
                if (!viewport.Materials.TryGetValue(materialName, out var mat))
                {
                    mat = new Material(materialName);
                    mat.Description = GeometryNode.Name;
                    viewport.Materials.AddOrReplace(mat);
                }

                ent.MaterialName = materialName;
            }
        }

        /// <summary>
        /// Only the two cut flags matter: the first change builds the side cuts, and later changes
        /// only toggle their visibility.
        /// </summary>
        protected void ListenViewOptionsPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == nameof(SectionNodeViewOptions.DisplayUpperCut) ||
                e.PropertyName == nameof(SectionNodeViewOptions.DisplayLowerCut))
            {
                InitializeSideCuts();
                UpdateSideCutVisibility();
            }
        }

        /// <summary>
        /// The block is rebuilt before the base class handles the change.
        /// </summary>
        protected override void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(GeometryNode.AppliedProperties) ||
                args.PropertyName == "SectionData")
            {
                Update();
            }

            base.OnGeometryNodePropertyChanged(sender, args);
        }

        protected override void OnViewportLayoutChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // When the layout is replaced, the block is registered in the new layout so the
            // reference can still resolve it.
            if (args.PropertyName == nameof(CADProjectViewContext.ViewportLayout) && CADContext.ViewportLayout != null)
            {
                if(EntitiesBlock != null && !CADContext.ViewportLayout.Blocks.Contains(EntitiesBlock))
                    CADContext.ViewportLayout.Blocks.Add(EntitiesBlock);
            }

            base.OnViewportLayoutChanged(sender, args);
        }

        public const string HIGHLIGHTED_MATERIAL_NAME = "Highlighted Material";
        public const string SELECTED_MATERIAL_NAME = "Selected Material";

        /// <summary>
        /// Runs its body only when both lists are null, that is after construction or Reset. Lower
        /// cuts are appended before upper cuts, after the section curves, so material indices carry
        /// on from the curves. Materials and colours are then redone for every entity, and the
        /// block is compiled so the new entities can be drawn.
        /// </summary>
        private void InitializeSideCuts()
        {
            if (_entLowerCuts == null && _entUpperCuts == null)
            {
                _entLowerCuts = new List<Entity>();
                _entUpperCuts = new List<Entity>();
                updateSideCuts();

                EntitiesBlock.Entities.AddRange(_entLowerCuts);
                EntitiesBlock.Entities.AddRange(_entUpperCuts);

                createMaterialForGeometry();
                applyPropertyColour();

                if (CADContext.ViewportLayout != null)
                    EntitiesBlock.Compile(new CompileParams(CADContext.ViewportLayout));
            }
        }
    }
}
