/*
 * Shows a PFP node with several start locations as one Eyeshot block of pile entities, placed
 * through a single BlockReference. draw only prepares faceView and the material. The block is
 * built by updateViewedEntityVisibility, which reaches it through PFPPatternBlock (creating the
 * block and reference on demand), refills it from get_pfps and sets each child's visibility.
 * updatePFPView answers a fixed set of property names with that same visibility update, and detach
 * removes the block from the layout.
 */
namespace LORRAVIA {
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using System;
    using System.Collections.Generic;
    using devDept.Geometry;

    public class PFPPatternNodeView : PFPNodeView {
        private FaceView faceView;

        /// <summary>
        /// The GUID keeps the block name unique per view. The block is first built here, after the
        /// ID exists, because the base constructor's draw call runs before this body.
        /// </summary>
        public PFPPatternNodeView(GeometryNode selected_geometry, CADProjectViewContext context, CAD3DGraph graph) : base(selected_geometry, context, graph, context.LabelFactory) {
            PFPPatternID = "pfp_pattern_" + Guid.NewGuid().ToString();
            updateViewedEntityVisibility();
        }

        public string PFPPatternID { get; private set; }

        public override void detach() {
            remove_pattern_from_viewport();
            base.detach();
        }

        /// <summary>
        /// Runs from the base constructor, when faceView is still null. It creates faceView once
        /// and skips the material without a layout.
        /// </summary>
        protected override void draw() {
            if (faceView == null) {
                faceView = new FaceView(PFPNode, -1, false);
            }
            if (CADContext.ViewportLayout != null) {
                createMaterialForGeometry();
                System.Drawing.Color pile_colour = _currentProperty != null ? ColourManagement.ConvertColour(_currentProperty.Colour) : System.Drawing.Color.Black;
                setMaterialForColour(pile_colour);
            }
        }
        /// <summary>
        /// Names not listed, including IsHighlighted, IsSelected and ViewportLayout, are ignored.
        /// No explicit Regen is needed because the visibility update regenerates the layout itself.
        /// </summary>
        protected override void updatePFPView(PropertyChangedExtendedEventArgs e) {
            switch (e.PropertyName) {
                case "FlipOrientation":
                case "SimpleRendering":
                case "AppliedProperties":
                case "PFPAppProps":
                case "NewExcavation":
                case "RmExcavation":
                case "CurrentStage":
                case "GeometryNodeAppliedProperty":
                case "StartLocations":
                case "Colour":
                case "ShowSupportInAllTabViews":
                    updateViewedEntityVisibility();
                    break;
            }
        }

        private void remove_pattern_from_viewport() {
            if (CADContext.ViewportLayout == null) {
                return;
            }
            // remove from the viewport
            if (CADContext.ViewportLayout.Blocks.Contains(PFPPatternID)) {
                CADContext.ViewportLayout.Blocks.Remove(PFPPatternID);
            }
        }

        /// <summary>
        /// The getter has side effects: it adds a missing block to the layout, and when no viewed
        /// entity exists it installs an identity BlockReference to the block. It returns null
        /// without an ID or layout.
        /// </summary>
        public Block PFPPatternBlock {
            get {
                Block pattern = null;
                if (PFPPatternID != null && PFPPatternID != "" && CADContext != null && CADContext.ViewportLayout != null) {
                    if (CADContext.ViewportLayout.Blocks.Contains(PFPPatternID)) {
                        pattern = CADContext.ViewportLayout.Blocks[PFPPatternID];
                    } else {
                        pattern = new Block(PFPPatternID);
                        CADContext.ViewportLayout.Blocks.Add(pattern);
                    }
                    if (ViewedGeometry?.Entity == null) {
                        ForceNewViewedGeometry(new BlockReference(new Transformation(1), PFPPatternID));
                    }
                }
                return pattern;
            }
        }

        /// <summary>
        /// Maps each start location j to its face. For example, PFPIndexToPieceIndex[2] = 7 with
        /// SubEntityPieceIdx = [3, 7, 9] gives faceId 1, so pile 2 is built on faceView.Faces[1].
        /// </summary>
        private List<Entity> get_pfps() {
            List<Entity> pfps = new List<Entity>();

            if (PFPNode.StartLocations != null && PFPNode.StartLocations.Count > 0) {
                for (int j = 0; j < PFPNode.StartLocations.Count; j++) {
                    int globalId = PFPNode.PFPIndexToPieceIndex[j];
                    int faceId = PFPNode.SubEntityPieceIdx.IndexOf(globalId);
                    if (ViewOptions.SimpleRendering) {
                        pfps.Add(PFPNodeView.construct_pfp_simple(PFPNode.PFPAppProps, faceView.Faces[faceId], PFPNode.StartLocations[j], _currentProperty, _projectViewContext?.ViewportLayout?.DefaultLayerName));
                    } else {
                        pfps.AddRange(construct_pfp(faceView.Faces[faceId], PFPNode.StartLocations[j]));
                    }
                }
            }
            return pfps;
        }

        /// <summary>
        /// The block's contents are replaced on each call. Colours follow selection and highlight
        /// only, with no removed-stage transparency, and each entity carries this view in
        /// EntityData.
        /// </summary>
        private void construct_pfp_pattern_block() {
            Block pattern = PFPPatternBlock;
            if (pattern == null) {
                return;
            }

            List<Entity> pfps = get_pfps();
            if (pfps != null) {
                pattern.Entities.Clear();
                foreach (var p in pfps) {
                    System.Drawing.Color pile_colour = _currentProperty != null ? ColourManagement.ConvertColour(_currentProperty.Colour) : System.Drawing.Color.Black;
                    if (GeometryNode.IsSelected || GeometryNode.IsHighlighted) {
                        pile_colour = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY :
                                        (GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR);
                    }
                    p.Color = pile_colour;
                    p.EntityData = this;
                    pattern.Entities.Add(p);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole block, then shows block children by IsVisible alone, while list
        /// entries also need IsExplicitlyVisible.
        /// </summary>
        protected override void updateViewedEntityVisibility() {
            if (CADContext.ViewportLayout == null) {
                return;
            }
            construct_pfp_pattern_block();

            if (PFPPatternBlock != null) {
                foreach (Entity child_entity in PFPPatternBlock.Entities) {
                    child_entity.Visible = IsVisible;
                }
            }

            if (ViewedGeometryList != null) {
                foreach (var vgo in ViewedGeometryList) {
                    if (vgo?.Entity != null) {
                        vgo.Entity.Visible = IsVisible && vgo.IsExplicitlyVisible;
                    }
                }
            }
            CADContext.ViewportLayout.Entities.Regen();
            RaisePropertyChanged(nameof(IsVisible));
        }
    }
}
