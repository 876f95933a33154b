namespace LORRAVIA
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using LORRAVIA.StageFactors;
    using Scenes;
    using LORRAVIA.UserInterface;
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using devDept.Graphics;

    /// <summary>
    /// Represents a single node on the GeometrySceneGraph in the GUI.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract partial class GeometryNodeView : GeometryViewModel, IGeometryNodeViewModel, IGeometryNodeWrapper
    {
        /// <summary>
        /// Each read builds a new helper over this node, so callers should keep the returned
        /// instance rather than reading the property repeatedly.
        /// </summary>
        public ISceneSettingsApplier Applier => new ReflectionSceneAttributeHelper<GeometryNodeView>(this, false);
        
        /// <summary>
        /// Constructor viewing (a clone of) the node's own clean entity, or of its clean entities
        /// when it has several; a view that builds its own entities finds none to start with.
        /// </summary>
        /// <param name="node">CADnode (model) associated with this node.</param>
        /// <param name="stage_context">Parent StageViewContext.</param>
        /// <param name="cad_context">Parent CADViewContext.</param>
        protected GeometryNodeView(GeometryNode node, StagedProjectViewContext stage_context, CADProjectViewContext cad_context, ILabelFactory labelFactory, bool selectComponentsAsUnit = true)
            : this(node, stage_context, cad_context, labelFactory,
                  node.getAreMultipleCleanEntities() ? null : node.CleanEntity?.Clone() as Entity,
                  node.getAreMultipleCleanEntities() ? node.CleanEntities.Select(e => (e?.Clone()) as Entity) : null,
                  selectComponentsAsUnit)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node">CADnode (model) associated with this node.</param>
        /// <param name="stage_context">Parent StageViewContext.</param>
        /// <param name="cad_context">Parent CADViewContext.</param>
        /// <param name="viewed_geometry">The geometry which is being viewed (can be null)</param>
        protected GeometryNodeView(GeometryNode node, StagedProjectViewContext stage_context, CADProjectViewContext cad_context, ILabelFactory labelFactory, Entity viewed_geometry, bool selectComponentsAsUnit = true) : this(node, stage_context, cad_context, labelFactory, viewed_geometry, null, selectComponentsAsUnit)
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node">CADnode (model) associated with this node.</param>
        /// <param name="stage_context">Parent StageViewContext.</param>
        /// <param name="cad_context">Parent CADViewContext.</param>
        /// <param name="viewed_geometry_list">List of GeometryComponent models which represent components of the graph node.</param>
        protected GeometryNodeView(GeometryNode node, StagedProjectViewContext stage_context, CADProjectViewContext cad_context, ILabelFactory labelFactory, IEnumerable<Entity> viewed_geometry_list, bool selectComponentsAsUnit = true) : this(node, stage_context, cad_context, labelFactory, null, viewed_geometry_list, selectComponentsAsUnit)
        {
        }

        /// <summary>
        /// Constructor. The node is its own identifier, visibility source, selection and geometry
        /// model; its graph's active pieces are the selection context.
        /// </summary>
        /// <param name="node">CADnode (model) associated with this node.</param>
        /// <param name="stage_context">Parent StageViewContext.</param>
        /// <param name="cad_context">Parent CADViewContext.</param>
        /// <param name="viewed_geometry">The geometry which is being viewed (can be null)</param>
        /// <param name="viewed_geometry_list">List of GeometryComponent models which represent components of the graph node.</param>
        protected GeometryNodeView(GeometryNode node, StagedProjectViewContext stage_context, CADProjectViewContext cad_context, ILabelFactory labelFactory, Entity viewed_geometry, IEnumerable<Entity> viewed_geometry_list, bool selectComponentsAsUnit)
            : base(node, node, node, node, node, node.Labels, viewed_geometry, viewed_geometry_list, stage_context, cad_context, labelFactory, node.GeomGraph?.GeometryDisplayControl, selectComponentsAsUnit)
        {
            // The handlers hooked here are the ones disconnectListeners unhooks.
            this.GeometryNode.PropertyChangedExtended += this.OnGeometryNodePropertyChanged;
            if (this.CADContext != null)
                this.GeometryNode.PropertyChangedExtended += this.CADContext.GeometryNodePropertyChangedEventListener.OnGeometryNodePropertyChanged;
            foreach (PropertyData data in this.GeometryNode.AppliedProperties.OrderedValues())
            {
                if (data != null)
                    data.PropertyChangedExtended += this.OnOriginalNodePropertyPropertyChanged;
            }
            this.GeometryNode.PropertyChangedExtended += this.OnAppliedNodeTextureChanged;
            this.GeometryNode.PropertyChanged += OnHandleNodePropertyChanged;
            TexturesOperationAllowed = IsTextureOperationAllowed();
        }

        // Wrap entities passed in so that they can track their sub-selectable parent.
        // Used for setting entity level materials to individual entities.
        // Other layers can inherit from this class (or not) to more finely tune the visualisation.
        /// <inheritdoc />
        public override Entity preProcessEntityForViewedGeometryList(Entity entity)
        {
            // A null entity yields null so callers can pass optional geometry straight through
            // without a check.
            if (entity == null) return null;
            // The wrapper records this node as the sub-selectable parent, which lets materials be
            // set per entity later. A null viewport layout is passed on as null.
            return SubSelectableEntity.Create(CADContext?.ViewportLayout, this, entity);
        }

        /// <summary>
        /// Disconnects listening events to release memory
        /// </summary>
        protected override void disconnectListeners()
        {
            // Every handler removed here must match one attached to this node, or the node and its
            // view model stay reachable through the events.
            base.disconnectListeners();
            this.GeometryNode.PropertyChangedExtended -= this.OnGeometryNodePropertyChanged;
            // This unhooks the context's shared listener as well as this view's own handler.
            if (this.CADContext != null)
                this.GeometryNode.PropertyChangedExtended -= this.CADContext.GeometryNodePropertyChangedEventListener.OnGeometryNodePropertyChanged;
            // Applied properties can hold null slots, which are skipped when unhooking.
            foreach (PropertyData data in this.GeometryNode.AppliedProperties.OrderedValues())
            {
                if (data != null)
                    data.PropertyChangedExtended -= this.OnOriginalNodePropertyPropertyChanged;
            }
            this.GeometryNode.PropertyChangedExtended -= this.OnAppliedNodeTextureChanged;
            this.GeometryNode.PropertyChanged -= OnHandleNodePropertyChanged;
        }

        /// <summary>
        /// Gets the GeometryNode associated with this node. This is equivalent to the Node propertyl.
        /// </summary>
        public GeometryNode GeometryNode
        {
            // The cast assumes the base node was set as a GeometryNode; any other node type makes
            // this getter throw.
            get { return (GeometryNode)base.Node; }
            private set { base.Node = value; }
        }

        ///////////////
        // BEHAVIOUR //
        ///////////////

        /// <summary>
        /// Constructs a new GeometryComponentViewModel using the given index and entity.
        /// </summary>
        /// <param name="index">The Index of the Component being constructed.</param>
        /// <param name="entity">The Entity associated with the new Component.</param>
        /// <returns>A new GeometryComponentViewModel related to this type.</returns>
        protected override GeometryComponentViewModel constructComponent(int index, Entity entity)
        {
            // Each component gets a fresh GUID as its id, so ids are never stable across rebuilds.
            // The display name uses the index, for example "Component 3".
            return new GeometryNodeComponentViewModel(Guid.NewGuid().ToString(), "Component " + index.ToString(), entity, this);
        }

        public override void ConfigureTransparency()
        {
            // Transparency for this node type always follows its role.
            ConfigureTransparencyByRole();
        }

        /// <summary>
        /// Configure transparency based on <see cref="CAD3DNode.Role"/>.
        /// </summary>
        public virtual void ConfigureTransparencyByRole()
        {
            // Only preview roles may take transparency from a temporary property; every other role
            // uses the default.
            if (GeometryNode.Role == CAD3DGraph.PREVIEW_ROLE || GeometryNode.Role == CAD3DGraph.PREVIEW_ROLE_SELECTABLE)
            {
                var tempProperty = this.GeometryNode.AppliedProperties.GetFirstOfType<TemporaryPropertyData>();
                // Optionally apply transparency.
                Transparency = (tempProperty != null) ? tempProperty.Colour.A / 255.0f : this.defaultTransparency;
            }
            else
            {
                Transparency = this.defaultTransparency;
            }
        }

        ///////////////////////////////
        // EVENT LISTENING FUNCTIONS //
        ///////////////////////////////

        /// <summary>
        /// Listens for changes to the associated GeometryNode.
        /// </summary>
        /// <param name="sender">Object initiating the event.</param>
        /// <param name="args">Arguments of the event, including the old and new values.</param>
        protected virtual void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            var viewport = CADContext.ViewportLayout;
            // Selection and highlight colours take priority, so property changes do not repaint a
            // node that is selected or highlighted.
            if ( args.PropertyName == "AppliedProperties" )
            {
                if (!SelectionModel.IsHighlighted && !SelectionModel.IsSelected)
                {
                    applyLineWeight();
                    applyPropertyColour();
                    RaisePropertyChanged("AppliedProperties");

                    // The check reads ViewportLayout again rather than using the local copy, so a
                    // layout cleared in the meantime is skipped.
                    if (CADContext.ViewportLayout != null)
                    {
                        // patch: as of v23, pixel labels needs the viewportlayout get invalidated to update.
                        CADContext.ViewportLayout.PostProcessEntitiesAndLabels();
                    }
                }
            }
            else if (args.PropertyName == "Role")
            {
                // Material themes are reset before transparency is recalculated, and force_update
                // then redraws with both applied.
                CADContext.ViewportLayout?.setMaterialThemes();
                ConfigureTransparencyByRole();
                force_update();
            }
        }

        /// <summary>
        /// Returns the default colour to paint this model when nothing else applies.
        /// </summary>
        /// <returns>The default colour to be used in this object.</returns>
        protected override Color defaultPropertyColor()
        {
            // Light gray is returned when there are no entities, only null entities, or a mix of
            // curves and surfaces.
            var colour = Color.LightGray;
            if (GeometryModel?.Entities != null)
            {
                if (GeometryModel.Entities.Any(e => e != null))
                {
                    // All-surface geometry takes the stage property colour, which needs a current
                    // stage. Without a stage context it falls through to the curve test.
                    if (GeometryModel.Entities.All(e => e is Mesh || e is Solid || e == null) && StageContext != null)
                    {
                        colour = ColourManagement.ConvertColour((this.GeometryNode.AppliedProperties)[StageContext.CurrentStage].Colour);
                    }
                    else if (GeometryModel.Entities.All(e => e is ICurve || e == null))
                    {
                        // All-curve geometry uses the themed viewport colour instead of the stage
                        // colour.
                        colour = ThemeControl.GetViewportColor("NodeElementColor");
                    }
                }
            }
            return colour;
        }

        protected override void applyLineWeight()
        {
            var previewNode = this.GeometryNode as PreviewGeometryNode;
            // The custom weight applies only to preview nodes that opt in; all other nodes use the
            // base weighting.
            if (previewNode != null && previewNode.UseCustomLineWeight)
            {
                if (ViewedGeometryList != null)
                {
                    foreach (GeometryComponentViewModel component in ViewedGeometryList)
                    {
                        if (component?.Entity is ICurve)
                        {
                            // Weight is taken from the entity's own value rather than the
                            // layer-wide setting before the weight is assigned.
                            component.Entity.LineWeightMethod = colorMethodType.byEntity;
                            // The guard checks this view's LineWeight, not the preview node's
                            // custom weight. A non-positive value falls back to 0.01 so curves
                            // stay drawable.
                            if (LineWeight <= 0)
                            {
                                component.Entity.LineWeight = 0.01f;
                            }
                            else
                            {
                                component.Entity.LineWeight = (float)previewNode.CustomLineWeight;
                            }
                        }
                    }
                }
            }
            else
            {
                base.applyLineWeight();
            }
        }

        /// <summary>
        /// Applies the Node Property's Colour to the Entity to be displayed in the GUI.
        /// </summary>
        protected override void applyPropertyColour()
        {
            if (!this.SelectionModel.IsSelected && !this.SelectionModel.IsHighlighted)
            {
                // Preview-role nodes that are neither selected nor highlighted are coloured
                // entirely here and return early. Everything else goes to the base colouring.
                if (this.GeometryNode.Role == CAD3DGraph.PREVIEW_ROLE || GeometryNode.Role == CAD3DGraph.PREVIEW_ROLE_SELECTABLE)
                {
                    Color colour;

                    //get the number of point cloud components
                    if (getAreAnyViewedGeometries() && ViewedGeometryList.All(c => c?.Entity is PointCloud))
                    {
                        // Point clouds are drawn black in preview only when every component is a
                        // point cloud.
                        colour = Color.Black;
                    }
                    else
                    {
                        //A default colour
                        colour = ColourManagement.PREVIEW_COLOUR;
                    }

                    //Check if this is a preview geometry node so that we display the correct colours 
                    PreviewGeometryNode previewNode = this.GeometryNode as PreviewGeometryNode;
                    // Input colour and transparency on a preview node override the defaults chosen
                    // above.
                    if(previewNode != null)
                    {
                        if (previewNode.UseInputColour)
                            colour = previewNode.InputColour;

                        if (previewNode.UseInputTransparency)
                            Transparency = previewNode.InputTransparency;
                    }

                    // Without a component list nothing is painted, but the method still returns
                    // before the base colouring.
                    if (ViewedGeometryList != null)
                    {
                        //Check if there are any properties
                        if (this.GeometryNode.AppliedProperties.Count > 0)
                        {
                            // A temporary property's colour takes precedence over both the default
                            // and the input colour.
                            var tempProperty = this.GeometryNode.AppliedProperties.GetFirstOfType<TemporaryPropertyData>();
                            if (tempProperty != null)
                                colour = ColourManagement.ConvertColour(tempProperty.Colour);
                            
                        }
                        //apply colour
                        foreach (GeometryComponentViewModel component in ViewedGeometryList)
                        {
                            // Contour surface meshes keep their own colouring and are never
                            // repainted here.
                            if (component?.Entity != null && !(component.Entity is ContourSurfaceMesh))
                            {
                                bool isCurve = component.Entity is ICurve;
                                // -1 is passed as the second argument to both colour calls. Curves
                                // are flagged separately so the translucent colour can treat them
                                // differently.
                                component.Entity.Color = getTranslucentColor(colour, -1, isCurve);
                            }
                        }

                        setMaterialForColour(colour, -1);
                    }
                    // The early return keeps the base implementation from overwriting the preview
                    // colours.
                    return;
                }
            }

            //In the rare case of a component having it's own colour, this method is still called to set the child colors if the entire node is in the Temporary Role.

            base.applyPropertyColour();
        }

        /// <summary>
        /// Returns true when a custom material suffix applies. Both out values are always assigned,
        /// on every path.
        /// </summary>
        protected override bool getCustomTextureBehaviour(out string appendToMaterialName, out bool isTexture)
        {
            bool useCustomBehaviour = false;

            MaterialProperty materialProperty = null;
            if (this.StageContext != null)
                materialProperty = this.GeometryNode.AppliedProperties[StageContext.CurrentStage] as MaterialProperty;
            
            // The Construction role is checked first, so it wins over a derived material.
            if (this.GeometryNode.Role == CAD3DGraph.CONSTRUCTION_ROLE)
            {
                appendToMaterialName = "construction_material";
                isTexture = true;
                useCustomBehaviour = true;
            }
            else if (materialProperty != null && materialProperty.isDerivedMaterial)
            {
                appendToMaterialName = "derive_material";
                isTexture = true;
                useCustomBehaviour = true;
            }
            else
            {
                useCustomBehaviour = base.getCustomTextureBehaviour(out appendToMaterialName, out isTexture);
            }

            return useCustomBehaviour;
        }

        /// <summary>
        /// The colour a renderer draws the node in instead of its property colour: the highlight
        /// colour when highlighted, else the selection colour when selected, else Color.Empty (no
        /// override). transparencyValue gets the view's alpha (0 to 255).
        /// </summary>
        public virtual Color GetCustomBehaviorColor(out int transparencyValue)
        {
            transparencyValue = converted_transparency();
            if (GeometryNode.IsHighlighted)
                return ColourManagement.HIGHLIGHT_COLOUR;
            if (GeometryNode.IsSelected)
                return ColourManagement.SELECTED_COLOUR;
            return Color.Empty;
        }

        /// <summary>
        /// Allows derived classes to change the colour that this is supposed to apply before it is applied.
        /// </summary>
        /// <param name="colour">The colour to be applied, or transparent if no texture should be used.</param>
        protected override void doCustomColourBehaviour(ref Color colour)
        {
            //Overridden method to handle entities to be displayed as Transparent
            if (this.GeometryNode.Role == CAD3DGraph.CONSTRUCTION_ROLE || colour == Color.Transparent)
            {
                colour = Color.Transparent;

                if (SelectionModel.IsSelected || SelectionModel.IsHighlighted)
                {
                    // Selected wins over highlighted, so both flags together still give the
                    // selected colour.
                    colour = (SelectionModel.IsSelected && SelectionModel.IsHighlighted) ? ColourManagement.SELECTED_COLOUR_ENTITY : ((SelectionModel.IsSelected) ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR);
                }
            }
        }

        ///////////////////////////////
        // EVENT LISTENING FUNCTIONS //
        ///////////////////////////////

        /// <summary>
        /// Listens for changes to the PropertyDatas in the associated GeometryNode. These properly apply to the visible geometry and are provided as a generic implementaion.
        /// </summary>
        /// <param name="sender">Object initiating the event.</param>
        /// <param name="args">Arguments of the event, including the old and new values.</param>
        private void OnOriginalNodePropertyPropertyChanged(object sender, EventArgs args)
        {
            // Property edits are not shown while selected or highlighted, so the selection colour
            // is preserved.
            if (!this.SelectionModel.IsHighlighted && !this.SelectionModel.IsSelected)
            {
                applyPropertyColour();
                if (this.CADContext.ViewportLayout != null)
                {
                    this.CADContext.ViewportLayout.Invalidate();
                }
            }
        }

        /// <summary>
        /// Throws on a null stage. Only a node whose single component is a mesh, and which has no
        /// derived material for that stage, can take a texture.
        /// </summary>
        public virtual bool IsTextureApplicable(Stage stage)
        {
            if (stage == null)
            {
                // The message string is passed as the parameter name argument of
                // ArgumentNullException.
                throw new ArgumentNullException("Stage is null.");
            }

            //first check if it is a derived material since we discard entire nodes only
            if (this.GeometryNode.AppliedProperties[stage] is MaterialProperty materialProperty && materialProperty.isDerivedMaterial)
            {
                return false;
            }

            // A node with zero components or several components is never texturable.
            if (ViewedGeometryList.Count == 1)
            {
                if (ViewedGeometryList.First()?.Entity is Mesh)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual void UpdateLabelModels(Color colour)
        {
            bool update = false;
            // Preview-role nodes that are not selected or highlighted keep their label colours;
            // every other case updates all labels.
            if (SelectionModel.IsSelected || SelectionModel.IsHighlighted)
            {
                update = true;
            }
            else if (this.GeometryNode.Role != CAD3DGraph.PREVIEW_ROLE && this.GeometryNode.Role != CAD3DGraph.PREVIEW_ROLE_SELECTABLE)
            {
                update = true;
            }

            if (update)
            {
                foreach (LabelModel label in LabelModels)
                {
                    LabelFactory.updateLabelColor(label, CADContext.ViewportLayout, colour);
                }
            }
        }

        public IRenderMode RenderMode { get; protected set; }

        /// <summary>
        /// Both arguments are required. The old renderer is cleaned up only if it supports cleanup
        /// and the caller allows it, before it is replaced.
        /// </summary>
        public void SetRenderer(IRenderMode mode, IViewEntitiesRenderable renderer, bool doCleanUpOnOldRenderer = true)
        {
            if (mode == null || renderer == null)
            {
                throw new ArgumentNullException("Render mode or Renderer cannot be null.");
            }

            if (doCleanUpOnOldRenderer)
            {
                if (_viewRenderer is IViewContextRenderingResourcesCleanable r)
                {
                    r.CleanUp(CADContext, this);
                }
            }
            // Mode and renderer are swapped together before redrawing, so force_update sees a
            // consistent pair.
            RenderMode = mode;
            _viewRenderer = renderer;


            //update this viewport
            force_update();
        }

        public IViewEntitiesRenderable ViewRenderer => _viewRenderer;

        private bool _isTexturesActive;
        public bool isTextureActive
        {
            get => _isTexturesActive;
            set
            {
                // The property change is always raised, even when the value is unchanged. The one
                // exception is a changed value while the render mode is not a mesh mode: the field
                // is still updated, but the early return skips the notification.
                if (_isTexturesActive != value)
                {
                    _isTexturesActive = value;
                    // The selected mode is recalculated from the context's ShowShaded flag, which
                    // forces property colour while shaded.
                    if (RenderMode is MeshRenderMode meshMode)
                    {
                        //update this nodeView if it has changed
                        meshMode.SelectedMode = GetRenderMode(CADContext.CADViewContext.ShowShaded);
                        // Forces the recreation of the renderer, will set mode to texture if possible.
                        force_update();
                        // Weirdly requires an update again for show shaded to get back to normal.
                        CADContext.RefreshViewOptions();
                    }
                    else
                    {
                        return;
                    }
                }
                RaisePropertyChanged("isTextureActive");
            }
        }

        /// <summary>
        /// The list of YT textures available to this node
        /// </summary>
        public IEnumerable<String> AvailableTextures
        {
            get
            {
                List<TextureInfo> AvailableTextures = null;
                if (StageContext != null)
                {
                    // Returns null when there is no stage context or no node, rather than an empty
                    // sequence.
                    AvailableTextures = GeometryNode?.AppliedImageTextures[StageContext.CurrentStage];
                }
                return AvailableTextures?.Select(w => w.Name);
            }
        }

        /// <summary>
        /// Gets or sets the currently applied texture
        /// </summary>
        public string CurrentlyAppliedTexture
        {
            get
            {
                // Returns null when there is no stage, no texture id for the current stage, or no
                // image textures on it.
                if (StageContext == null
                    || String.IsNullOrEmpty(this.GeometryNode.NodeTextures[StageContext.CurrentStage])
                    || !this.GeometryNode.AppliedImageTextures[StageContext.CurrentStage].Any())
                {
                    return null;
                }                 
                
                // bit inefficient, but TryGetNodeTextureModelByUID allows for null CADProject.NodeTextureModels
                NodeTextureMappingModel nodeTexture = null;
                // If the lookup fails, nodeTexture stays null, no texture matches, and the getter
                // returns null.
                this.CADContext?.CAD3DProject?.NodeTextureModels?.TryGetNodeTextureMappingModelByUID(this.GeometryNode.NodeTextures[StageContext.CurrentStage], out nodeTexture);

                var currentlyAppliedTexture = this.GeometryNode.AppliedImageTextures[StageContext.CurrentStage]
                    .Where(t => t.ImageTextureID == nodeTexture?.AppliedTexture)?.FirstOrDefault();

                return currentlyAppliedTexture?.Name;
            }
            set
            {
                // Derived classes can veto texture changes by overriding
                // CanSetCurrentlyAppliedTexture.
                if (!CanSetCurrentlyAppliedTexture())
                {
                    return;
                }

                // The change goes through the undo/redo manager asynchronously, so the getter may
                // still return the old name right after a set.
                var applyTextureAction = new AppliedImageTextureChangeAction(this.CADContext?.CAD3DProject, this.GeometryNode.UID, StageContext.CurrentStage, value);
                this.CADContext?.CAD3DProject?.UndoRedoManager?.DoActionAsync(applyTextureAction, this.CADContext?.CAD3DProject?.LongActionHandler);
            }
        }

        /// <summary>
        /// Gets whether we can set the node textures on this node.
        /// </summary>
        /// <returns>Whether this node supports setting node textures</returns>
        protected virtual bool CanSetCurrentlyAppliedTexture()
        {
            return true;
        }

        /// <summary>
        /// Called when the node textures change
        /// </summary>
        /// <param name="sender">Who was notified</param>
        /// <param name="args">Arguments from the notification, such as what has changed</param>
        protected virtual void OnAppliedNodeTextureChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "NodeTexture")
            {
                var texture = args.NewValue as string;
                System.Console.WriteLine(texture);


                // A null or empty texture id switches to property colour. Clearing a texture does
                // not reset isTextureActive.
                MeshRenderMode.Mode newMode = (texture == null || texture == "") ? MeshRenderMode.Mode.PROPERTY_COLOUR : MeshRenderMode.Mode.TEXTURE_MAPPING;
                if (texture != null && texture != "")
                {
                    isTextureActive = true;
                    TexturesOperationAllowed = IsTextureOperationAllowed();
                }


                //update this nodeView if it has changed
                if (RenderMode is MeshRenderMode meshMode)
                {
                    meshMode.SelectedMode = newMode;
                    force_update();
                    CADContext.RefreshViewOptions();
                }
                else
                {
                    // Texture changes require a mesh render mode; any other mode throws here.
                    throw new InvalidCastException("The render mode must be Mesh Render Mode");
                }
            }
            else if (args.PropertyName == "AppliedImageTexture")
            {
                // This is redundant... But if we associate a new texture to our node then we make sure we refresh
                // our display.
                force_update();
                CADContext.RefreshViewOptions();
            }
        }

        /// <summary>
        /// Called when a property changes on the node handling files
        /// </summary>
        /// <param name="sender">The node handling the file entry</param>
        /// <param name="e">Information about what property has changed</param>
        private void OnHandleNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GeometryNode.EntityType))
            {
                TexturesOperationAllowed = IsTextureOperationAllowed();
                this.CADContext.RefreshViewOptions();
            }
        }

        /// <summary>
        /// Determines the value for <see cref="TexturesOperationAllowed"/> by checking various parameters
        /// </summary>
        /// <returns>Whether the textures operation (e.g, show textures) is allowed or not</returns>
        private bool IsTextureOperationAllowed()
        {
            // Texture operations are allowed only when a texture is applied and the entity type is
            // neither "N/A" nor "Mixed".
            return TextureApplied && GeometryNode.EntityType != "N/A" && GeometryNode.EntityType != "Mixed";
        }

        /// <summary>
        /// Whether the textures operation is allowed on this node
        /// </summary>
        public bool TexturesOperationAllowed { get; private set; }

        /// <summary>
        /// Whether or not a valid texture exists.
        /// </summary>
        public bool TextureApplied => !String.IsNullOrEmpty(CurrentlyAppliedTexture);

        /// <summary>
        /// The redraw happens only when the selected mode actually changes, and only for mesh
        /// render modes.
        /// </summary>
        public void UpdateRenderMode(bool forceDrawingByPropertyColor)
        {
            //update render node
            MeshRenderMode.Mode NewMode = GetRenderMode(forceDrawingByPropertyColor);

            if (RenderMode is MeshRenderMode meshMode)
            {
                if (meshMode.SelectedMode != NewMode)
                {
                    //update this nodeView if it has changed
                    meshMode.SelectedMode = NewMode;
                    force_update();
                }
            }
        }

        private MeshRenderMode.Mode GetRenderMode(bool forceUsingPropertyColour)
        {
            // Forcing property colour takes priority over an active texture.
            if (forceUsingPropertyColour) return MeshRenderMode.Mode.PROPERTY_COLOUR;
            if (!isTextureActive) return MeshRenderMode.Mode.PROPERTY_COLOUR;
            return MeshRenderMode.Mode.TEXTURE_MAPPING;
        }

        public IViewGeometriesExportable GetExportableObject()
        {
            if (_viewRenderer is IViewGeometriesExportable exportable)
            {
                return exportable;
            }
            return null;
        }

        /// <summary>
        /// Returns if the viewed geometry is exportable
        /// </summary>
        public bool IsViewedGeometriesExportable()
        {
            // Geometry is exportable only if both the node permits it and the current renderer
            // supports export.
            return !(this.GeometryNode is INotExportableGeometryNode) && _viewRenderer is IViewGeometriesExportable;
        }

        public virtual IEnumerable<Entity> GetVisibleAndSelectableEntites()
        {
            if (_viewRenderer != null)
            {
                // A renderer, when present, decides visibility and selectability. Otherwise the
                // fallback lists the visible component entities.
                return _viewRenderer.GetSelectableAndVisibleEntities(this);
            }

            return this.ViewedGeometryList.Where(c => c?.Entity != null && c.Entity.Visible).Select(c => c.Entity);
        }

        public bool AllowEntityLevelUnmatchInSelection { get; set; }
    }
}
