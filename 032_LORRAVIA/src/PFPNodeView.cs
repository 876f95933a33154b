/*
 * Renders a PFP geometry node in the CAD viewport, either as one line along the pile direction or
 * as a meshed cylinder that can be split into pieces by excavated volumes. The constructor
 * subscribes to the view context, the graph, the node, its application properties, the applied
 * PFPData and the view options, and detach removes those handlers again. Every change arrives
 * through a Listen handler or geometryNodes_CollectionChanged and is routed by property name into
 * updatePFPView. That method chooses between rebuilding the entities, recolouring them in place or
 * only refreshing visibility. When a pile is split, each piece's removal stage is kept in
 * _pfpPartitionRemoveStage at the piece's index, and isPilePartitionRemoved compares it with the
 * current stage to make removed pieces fully transparent.
 */
namespace LORRAVIA {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using LORRAVIA.UserInterface;


    public class PFPNodeView : BoundaryApplicationGeometryNodeView {
        public PFPViewOptions ViewOptions { get; protected set; }

        /// <summary>
        /// Only the first sub-entity piece and first start location of the parent are drawn. The
        /// parent operation must be a PropertyApplicatorNode whose applied property is PFPData,
        /// otherwise the casts yield null and the member accesses throw.
        /// </summary>
        public PFPNodeView(GeometryNode selected_geometry, CADProjectViewContext context, CAD3DGraph graph, ILabelFactory labelFactory) 
         : base(selected_geometry, context, context, labelFactory) {
            _projectViewContext = context;
            _cad3DGraph = graph;
            _projectViewContext.PropertyChangedExtended += ListenProjectViewContextChanged;
            _cad3DGraph.PropertyChangedExtended += ListenAppliedPropertyChanged;
            _cad3DGraph.GeometryNodesCollectionChanged += geometryNodes_CollectionChanged;

            Node = selected_geometry;
            Node.PropertyChangedExtended += ListenNodePropertyChanged;
            // This subscription follows PFPAppProps when it is replaced, because
            // ListenNodePropertyChanged moves it from the old object to the new one.
            PFPNode.PFPAppProps.PropertyChangedExtended += ListenNodePropertyChanged;
            _currentProperty = (PFPNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as PFPData;
            _currentProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;
            ViewOptions = new PFPViewOptions(context, PFPNode);
            ViewOptions.PropertyChangedExtended += ListenNodePropertyChanged;

            // draw is virtual, so an override runs here before the derived constructor's body has
            // run.
            draw();
        }
        
        /// <summary>
        /// Handlers are removed from the current PFPAppProps and _currentProperty, which are the
        /// objects the listeners re-pointed to after any replacement.
        /// </summary>
        public override void detach() {
            _projectViewContext.PropertyChangedExtended -= ListenProjectViewContextChanged;
            _cad3DGraph.PropertyChangedExtended -= ListenAppliedPropertyChanged;
            _cad3DGraph.GeometryNodesCollectionChanged -= geometryNodes_CollectionChanged;
            PFPNode.PropertyChangedExtended -= ListenNodePropertyChanged;
            PFPNode.PFPAppProps.PropertyChangedExtended -= ListenNodePropertyChanged;
            _currentProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;
            ViewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
            base.detach();
        }

        /// <summary>
        /// Builds the first entities, creates the material from the colour of the first non-null
        /// viewed entity, then runs the "ViewportLayout" branch of updatePFPView. In auto-remove
        /// mesh mode that branch rebuilds the pieces against the current layout.
        /// </summary>
        protected virtual void draw() {
            List<Entity> newpilepartitions = new List<Entity>();
            GeometryComponentViewModel currentPileGeometry = null;

            if (ViewOptions.SimpleRendering) {
                Entity newpiles = construct_pfp_simple(PFPNode.PFPAppProps, (PFPNode.ParentOperation as PropertyApplicatorNode).SubEntityPieces[0], PFPNode.StartLocations[0],
                                                       _currentProperty, _projectViewContext?.ViewportLayout?.DefaultLayerName);
                if (newpiles != null)
                    newpilepartitions.Add(newpiles);
            } else {
                List<Entity> newpilesets = construct_pfp((PFPNode.ParentOperation as PropertyApplicatorNode).SubEntityPieces[0], PFPNode.StartLocations[0]);
                if (newpilesets != null && newpilesets.Count>0) {
                    newpilepartitions.AddRange(newpilesets);
                }
            }

            if (newpilepartitions.Count > 0) {
                addRangeInViewedGeometryList(newpilepartitions);
            }
            createMaterialForGeometry();
            currentPileGeometry = getFirstNonNullViewedGeometry();
            if (currentPileGeometry != null) {
                setMaterialForColour(currentPileGeometry.Entity.Color);
            }
            updatePFPView(new PropertyChangedExtendedEventArgs("ViewportLayout", null, null, null));
        }
        /// <summary>
        /// When the node swaps its PFPAppProps object, the handler moves from the old object to the
        /// new one so later edits keep arriving. Every event, whatever its name, then goes to
        /// updatePFPView.
        /// </summary>
        protected void ListenNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs e) {
            if (e.PropertyName == "PFPAppProps") {
                if (e.OldValue != null) {
                    (e.OldValue as PFPApplicationProperties).PropertyChangedExtended -= ListenNodePropertyChanged;
                }
                if (e.NewValue != null) {
                    (e.NewValue as PFPApplicationProperties).PropertyChangedExtended += ListenNodePropertyChanged;
                }
            }
            updatePFPView(e);
        }
        protected void ListenAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e) {
            // A new applied property on the parent replaces _currentProperty, and the listener
            // moves with it so colour changes on the new PFPData are heard.
            if (e.PropertyName == "GeometryNodeAppliedProperty") {
                _currentProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;
                _currentProperty = (PFPNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as PFPData;
                _currentProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;
            }
            updatePFPView(e);
        }
        /// <summary>
        /// Context changes both refresh the drawing and let the base re-evaluate explicit
        /// visibility.
        /// </summary>
        protected void ListenProjectViewContextChanged(object sender, PropertyChangedExtendedEventArgs e) {
            updatePFPView(e);
            update_is_explicitly_visible(e);
        }


        /// <summary>
        /// An added or removed geometry-role node maps to NewExcavation or RmExcavation, with one
        /// full rebuild per matching item, so adding two such nodes rebuilds twice. Any other
        /// action, such as Reset, Move or Replace, is treated as NewExcavation.
        /// </summary>
        protected void geometryNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                if (e.NewItems != null && e.NewItems.Count > 0) {
                    foreach (var item in e.NewItems) {
                        if (item is GeometryNode && CAD3DGraph.IsGeometryRole((item as GeometryNode).Role)) {
                             updatePFPView( new PropertyChangedExtendedEventArgs("NewExcavation", null, null, null));
                        }
                    }
                }
            } else if (e.Action == NotifyCollectionChangedAction.Remove) {
                if (e.OldItems != null && e.OldItems.Count > 0) {
                    foreach (var item in e.OldItems) {
                        if (item is GeometryNode && CAD3DGraph.IsGeometryRole((item as GeometryNode).Role)) {
                             updatePFPView(new PropertyChangedExtendedEventArgs("RmExcavation", null, null, null));
                        }
                    }
                }
            } else {
                updatePFPView(new PropertyChangedExtendedEventArgs("NewExcavation", null, null, null));
            }
        }

        /// <summary>
        /// updateViewport stays true for every handled name and becomes false only in the default
        /// case, which decides whether the layout is regenerated at the end.
        /// </summary>
        protected virtual void updatePFPView(PropertyChangedExtendedEventArgs e) {
            bool updateViewport = true;
            switch (e.PropertyName) {
                case "FlipOrientation":
                case "SimpleRendering":
                case "AppliedProperties":
                case "PFPAppProps":
                case "StartLocations":
                case "NewExcavation":
                case "RmExcavation":
                case "GeometryNodeAppliedProperty":
                case "Colour":
                    // Old entities leave the viewport and the list before new ones are built, so
                    // the node never shows two copies at once.
                    removeEntitiesFromViewportLayout();
                    clearViewedGeometryList();

                    if (ViewOptions.SimpleRendering) {
                        addInViewedGeometryList(construct_pfp_simple(PFPNode.PFPAppProps, (PFPNode.ParentOperation as PropertyApplicatorNode).SubEntityPieces[0],
                                                                     PFPNode.StartLocations[0], _currentProperty, _projectViewContext?.ViewportLayout?.DefaultLayerName));
                    } else {
                        addRangeInViewedGeometryList(construct_pfp((PFPNode.ParentOperation as PropertyApplicatorNode).SubEntityPieces[0], PFPNode.StartLocations[0]));
                    }
                    // Without a layout the rebuilt entities stay only in ViewedGeometryList.
                    if (CADContext.ViewportLayout != null) {
                        foreach (var vgo in ViewedGeometryList) {
                            if (vgo?.Entity != null) {
                                CADContext.ViewportLayout.Entities.Add(vgo.Entity);
                            }
                        }
                    }
                    updateViewedEntityVisibility();
                    break;
                case "ViewportLayout":
                    if (PFPNode.PFPAppProps.AutoRemoveInExcavated && !ViewOptions.SimpleRendering && CADContext.ViewportLayout != null) {
                        removeEntitiesFromViewportLayout();
                        clearViewedGeometryList();
                        addRangeInViewedGeometryList(construct_pfp((PFPNode.ParentOperation as PropertyApplicatorNode).SubEntityPieces[0], PFPNode.StartLocations[0]));
                    }
                    updateViewedEntityVisibility();
                    break;
                // Stage changes matter only for auto-removed meshes, since construct_pfp
                // recomputes each piece's removed colour from _currentStage during the rebuild.
                case "CurrentViewMode":
                case "CurrentStage":
                case "ShowSupportInAllTabViews":
                    if (PFPNode.PFPAppProps.AutoRemoveInExcavated && !ViewOptions.SimpleRendering && CADContext.ViewportLayout != null) {
                        removeEntitiesFromViewportLayout();
                        clearViewedGeometryList();
                        addRangeInViewedGeometryList(construct_pfp((PFPNode.ParentOperation as PropertyApplicatorNode).SubEntityPieces[0],
                                                                           PFPNode.StartLocations[0]));
                        foreach (var vgo in ViewedGeometryList) {
                            if (vgo?.Entity != null) {
                                CADContext.ViewportLayout.Entities.Add(vgo.Entity);
                            }
                        }
                    }
                    updateViewedEntityVisibility();
                    break;
                // Selection and highlight only recolour the existing pieces: they are taken out of
                // the viewport, recoloured and added back. Index i is also used into
                // _pfpPartitionRemoveStage, so the list must stay in the order construct_pfp
                // produced. For example, selected and highlighted gives HIGHLIGHT_COLOUR, selected
                // alone gives SELECTED_COLOUR_ENTITY, and a piece whose stage has passed keeps
                // that RGB with alpha 0.
                case "IsHighlighted":
                case "IsSelected":
                    if (PFPNode.PFPAppProps.AutoRemoveInExcavated && !ViewOptions.SimpleRendering &&
                        CADContext.ViewportLayout != null && ViewedGeometryList.Any()) {
                        removeEntitiesFromViewportLayout();
                        for (int i = 0; i < ViewedGeometryList.Count; ++i) {
                            //update highlight colour as well
                            if (_currentProperty != null) {
                                if (ViewedGeometryList[i]?.Entity != null) {
                                    System.Drawing.Color pile_colour = ColourManagement.ConvertColour(_currentProperty.Colour);
                                    if (GeometryNode.IsSelected || GeometryNode.IsHighlighted) {
                                        pile_colour = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? 
                                                      ColourManagement.HIGHLIGHT_COLOUR :
                                                      (GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR);
                                    } else {
                                        pile_colour = ColourManagement.ConvertColour(_currentProperty.Colour);
                                    }
                                    ViewedGeometryList[i].Entity.Color = isPilePartitionRemoved(ViewedGeometryList[i].Entity, _pfpPartitionRemoveStage[i]) ? removedColourFromOriginal(pile_colour) : pile_colour;
                                }
                            }
                        }
                        foreach (var vgo in ViewedGeometryList) {
                            if (vgo?.Entity != null) {
                                CADContext.ViewportLayout.Entities.Add(vgo.Entity);
                            }
                        }
                    }
                    updateViewedEntityVisibility();
                    break;
                // Names not listed change nothing and skip the regeneration below.
                default:
                    updateViewport = false;
                    break;
            }
            // Regen and Invalidate run only after a handled name and only when a layout exists.
            if (_projectViewContext.ViewportLayout != null) {
                if (updateViewport) {
                    _projectViewContext.ViewportLayout.Entities.Regen();
                    _projectViewContext.ViewportLayout.Invalidate();
                }
            }
        }
        /// <summary>
        /// Visible when the node's role matches the role used for CAD interaction, or whenever the
        /// compute tab is active, whatever the node's role.
        /// </summary>
        public override bool IsVisibleInCurrentTab {
            get {
                string currentTab = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;
                return CAD3DGraph.RoleTypesAreTheSame(GeometryNode.Role, currentTab) ||
                       currentTab == CAD3DGraph.COMPUTE_TAB;
            }
        }
        /// <summary>
        /// Without a layout there are no viewport entities, so the base update is skipped.
        /// </summary>
        protected override void updateViewedEntityVisibility() {
            if (CADContext.ViewportLayout == null) {
                return;
            }
            base.updateViewedEntityVisibility();
        }

        /// <summary>
        /// Returns null when the pile direction is null or zero, otherwise one mesh per piece,
        /// coloured and put on the layout's default layer.
        /// </summary>
        protected List<Entity> construct_pfp(EntityPiece e, Point3D location) {
            List<Entity> pfp_partitions = new List<Entity>();
            Vector3D pile_direction = PFPGeometryNode.getPFPDirection(PFPNode.PFPAppProps, e);

            if (pile_direction == null || pile_direction.IsZero) {
                return null;
            }

            double pile_len = PFPNode.PFPAppProps.Length;
            // With Length 20 the size argument is 0.2 and plith 0.6. The cylinder is 20.6 long,
            // and after the shift it spans z from -0.6 to 20, so it starts 0.6 behind the start
            // point.
            double pile_diameter = 0.01 * pile_len;
            double plith = 3.0 * pile_diameter;
            Solid pile_piece = Solid.CreateCylinder(pile_diameter, pile_len + plith, 6);
            pile_piece.Translate(0, 0, -plith);
            pile_piece.Regen(0);

            //move to the location
            Vector3D Z = new Vector3D(0, 0, 1);
            // The rotation axis is Z cross direction. When the direction lies along or against Z
            // the cross product is zero, so the X axis is used to keep the axis valid.
            Vector3D rotation_vector = Vector3D.Cross(Z, pile_direction);
            if (rotation_vector.IsZero) {
                rotation_vector = new Vector3D(1, 0, 0);
            }
            double rotation_angle = Geometer.getRotationAngle(Z, pile_direction);
            pile_piece.Rotate(rotation_angle, rotation_vector);
            pile_piece.Translate(location.X, location.Y, location.Z);

            // The normal falls back to the pile direction, then is flipped to point against the
            // pile. The 0.6 extension behind the start point then lies on the normal's side of the
            // cutting plane through the start point.
            Vector3D piledonorm = e.GetNormal(null, null);
            if (piledonorm == null) {
                piledonorm = new Vector3D(pile_direction.X, pile_direction.Y, pile_direction.Z);
            }
            if (Vector3D.Dot(piledonorm, pile_direction) > 0) {
                piledonorm.Negate();
            }
            pile_piece.CutBy(new Plane(location, piledonorm));

            // The shaft segment runs from the start point for the full Length along the direction
            // and is used with the parent's duration to split the solid at excavated volumes.
            if (PFPNode.PFPAppProps.AutoRemoveInExcavated) {
                Segment3D pile_shaft_line = new Segment3D(location, location + pile_direction * pile_len);
                BoundaryApplicationDuration pileduration = (PFPNode.ParentOperation as PropertyApplicatorNode).Duration;
                List<Solid> pile_sets = BoundaryApplicationUtilities.SplitLinearSupportWithExcavatedVolumes(pile_piece, pile_shaft_line,
                                                                            pileduration, _projectViewContext.StagedProject, _cad3DGraph);
                // Each split solid carries its Stage in EntityData. Stages are copied in the same
                // order as the meshes, so index i of both lists refers to the same piece.
                _pfpPartitionRemoveStage = new List<Stage>(pile_sets.Count);
                pile_sets.ForEach(s => {
                    var piment = Geometer.ConvertToMesh(s as Entity);
                    pfp_partitions.Add(piment);
                    _pfpPartitionRemoveStage.Add(new Stage(s.EntityData as Stage));
                });
            } else {
                pfp_partitions.Add(Geometer.ConvertToMesh(pile_piece));
                // A single unsplit piece gets AFTER_LAST. isPilePartitionRemoved returns false
                // whenever auto-remove is off, so it is never faded.
                _pfpPartitionRemoveStage = new List<Stage>(pfp_partitions.Count);
                _pfpPartitionRemoveStage.Add(Stage.AFTER_LAST);
            }

            // Without a _currentProperty the colour is left as the mesh has it. byEntity makes the
            // per-entity colour override the layer colour.
            for (int i = 0; i < pfp_partitions.Count; ++i) {
                if (_currentProperty != null) {
                    System.Drawing.Color pile_colour = ColourManagement.ConvertColour(_currentProperty.Colour);
                    if (GeometryNode.IsSelected || GeometryNode.IsHighlighted) {
                        pile_colour = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY :
                                      (GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR);
                    }
                    pfp_partitions[i].Color = isPilePartitionRemoved(pfp_partitions[i], _pfpPartitionRemoveStage[i]) ? removedColourFromOriginal(pile_colour) : pile_colour;
                }
                pfp_partitions[i].ColorMethod = colorMethodType.byEntity;
                pfp_partitions[i].LayerName = CADContext?.ViewportLayout?.DefaultLayerName;
            }
            return pfp_partitions;
        }
        
        /// <summary>
        /// Static, so the pattern view can call it per face without an instance. Returns null when
        /// the direction is null or zero or the location is null. In preview mode only the line
        /// weight is set and colour and layer are left as they are. Otherwise the line is DarkGreen
        /// unless PFPData supplies a colour.
        /// </summary>
        public static Entity construct_pfp_simple(PFPApplicationProperties pfpAppProps, EntityPiece piece, Point3D location, PFPData propData, string layer_name, bool preview = false) {
            Vector3D pile_direction = PFPGeometryNode.getPFPDirection(pfpAppProps, piece);
            if (pile_direction == null || pile_direction.IsZero || location == null) {
                return null;
            }
            Line pile_line = new Line(location, location + pile_direction * pfpAppProps.Length);
            pile_line.LineWeightMethod = colorMethodType.byLayer;
            pile_line.LineWeight = GeometryViewModel.DEFAULT_LINE_WEIGHT;
            if (!preview) {
                pile_line.Color = System.Drawing.Color.DarkGreen;
                if (propData != null) {
                    pile_line.Color = ColourManagement.ConvertColour(propData.Colour);
                }
                pile_line.ColorMethod = colorMethodType.byEntity;
                pile_line.LayerName = layer_name;
            }
            return pile_line;
        }

        /// <summary>
        /// True only in auto-remove mesh mode when the piece's excavation stage is at or before the
        /// current stage.
        /// </summary>
        protected bool isPilePartitionRemoved(Entity pilePartition, Stage stage_excavated) {
            bool partition_stage_sooner_than_current = _projectViewContext.StagedProject.lessThanOrEqual(stage_excavated, _currentStage);
            return  PFPNode.PFPAppProps.AutoRemoveInExcavated && !ViewOptions.SimpleRendering && partition_stage_sooner_than_current;
        }

        /// <summary>
        /// A transparency of 1.0, scaled to 255, is also the alpha that originalColourFromRemoved
        /// puts back, so the restored colour is opaque.
        /// </summary>
        protected override double defaultTransparency {
            get { return 1.0; }
        }

        /// <summary>
        /// The change event is raised only when the value differs.
        /// </summary>
        public override double Transparency {
            get { return _transparency; }

            set {
                if (value != _transparency) {
                    _transparency = value;
                    RaisePropertyChanged(TRANSPARENCY, _transparency, value);
                }
            }
        }

        /// <summary>
        /// Keeps the RGB and sets alpha to 0, so originalColourFromRemoved can restore the same
        /// colour.
        /// </summary>
        protected System.Drawing.Color removedColourFromOriginal(System.Drawing.Color original) {
            return System.Drawing.Color.FromArgb(0, original);
        }

        protected System.Drawing.Color originalColourFromRemoved(System.Drawing.Color removed) {
            return System.Drawing.Color.FromArgb((int)(defaultTransparency * 255), removed);
        }

        /// <summary>
        /// Null when Node is not a PFPGeometryNode, and most members dereference it without a
        /// check.
        /// </summary>
        public PFPGeometryNode PFPNode {
            get { return Node as PFPGeometryNode; }
        }

        protected CADProjectViewContext _projectViewContext { get; private set; }
        protected CAD3DGraph _cad3DGraph { get; private set; }
        protected PFPData _currentProperty { get; private set; }
        /// <summary>
        /// Read from the context on each access, so it always reflects the stage currently shown.
        /// </summary>
        protected Stage _currentStage {
            get {
                return _projectViewContext.CurrentStage;
            }
        }
        /// <summary>
        /// Filled by the latest construct_pfp call, parallel to the pieces it returned.
        /// </summary>
        protected List<Stage> _pfpPartitionRemoveStage { get; private set; } 
    }
}
