using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Eyeshot3DView;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace BlockModel
{
    public class BlockModelProjectionRendererMode : IRenderMode
    {
        /// <summary>
        ///     The name of this render mode.  Must be unique compared to other render modes.
        /// </summary>
        public const string BLOCK_MODEL_PROJECTION_MODE = "By Block Model Projection";

        /// <summary>Gets the description.</summary>
        /// <value>The description.</value>
        public string Description => BLOCK_MODEL_PROJECTION_MODE;
    }

    public class BlockModelProjectionRenderer : IViewEntitiesRenderable, IViewContextRenderingResourcesCleanable
    {
        #region Member Variables

        private readonly List<Entity> _projectionMeshes;
        private readonly List<Material> _materials;

        #endregion

        #region Constructors

        public BlockModelProjectionRenderer(List<Entity> projectionMeshes, 
            CADProjectViewContext viewContext,
            GeometryNodeView view)
        {
            _projectionMeshes = projectionMeshes;

            // Each mesh gets its own material, matched by index, so rendering can later look up
            // that mesh's material by name.
            _materials = CreateMaterials(view, _projectionMeshes.Count);
            for (int i = 0; i < _projectionMeshes.Count; ++i)
                _projectionMeshes[i].MaterialName = _materials[i].Name;

            // The meshes and materials must be in the viewport layout before rendering, which
            // finds materials by name there.
            AddResourcesToViewportLayout(viewContext.ViewportLayout);
        }
        #endregion

        #region IViewEntitiesRenderable

        /// <summary>
        ///     Renders the specified <see cref="view" /> using a given <see cref="renderMode" /> for a given <see cref="stage" />.
        /// </summary>
        /// <param name="viewContext">The view's viewport context.</param>
        /// <param name="view">The view to render.</param>
        /// <param name="renderMode">The render mode.</param>
        /// <param name="stage">The render stage.</param>
        /// <remarks>
        /// This method signature can be considered a strict design. If this method fails in doing what it is supposed to do, it will raise an exception.
        /// </remarks>
        public void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage)
        {
            var renderedColor = view.GetCustomBehaviorColor(out var transparency);
            // Transparency outside 0 to 255 is treated as unset, and the view's own transparency
            // is used instead.
            transparency = (transparency < 0 || transparency > 255) ? view.ConvertedViewTransparency() : transparency;
            foreach (var mesh in _projectionMeshes)
            {
                // An empty custom colour means no override, so each mesh keeps its own colour.
                RenderEntityByColor(viewContext, mesh, renderedColor == Color.Empty ? mesh.Color : renderedColor, transparency);
            }
        }

        /// <summary>
        ///     Sets <see cref="GeometryViewModel.Visible" /> for given <see cref="view" />.
        /// </summary>
        /// <param name="viewContext">The view's viewport context.</param>
        /// <param name="view">The view to set visible.</param>
        /// <param name="visible">The desired value of visible for the view.</param>
        /// <param name="invalidViewport">Call InvalidateViewport if true.</param>
        /// <remarks>
        /// This method signature can be considered a strict design. If this method fails in doing what it is supposed to do, it will raise an exception.
        /// </remarks>
        public void SetViewGeometriesVisibility(
            CADProjectViewContext viewContext,
            GeometryViewModel view,
            bool visible,
            bool invalidViewport)
        {
            //The view itself is not visible.
            foreach (var geom in view.ViewedGeometryList.Where(geom => geom.Entity != null).Select(geom => geom.Entity))
            {
                // The view's own geometry is hidden whatever the visible argument, so only the
                // projection meshes can show.
                geom.Visible = false;
            }

            
            //Display projection mesh
            foreach (var projectionMesh in _projectionMeshes)
            {
                projectionMesh.Visible = visible;
            }

            if (invalidViewport)
            {
                viewContext?.ViewportLayout?.InvalidateViewport();
            }
        }

        /// <summary>
        /// Renders the geometry.
        /// </summary>
        /// <param name="viewContext">The view context.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="colour">The colour.</param>
        /// <param name="transparencyValue">The transparency.</param>
        private void RenderEntityByColor(CADProjectViewContext viewContext, Entity entity, Color colour, int transparencyValue)
        {
            // A mesh whose material is not in the layout is skipped silently rather than drawn
            // with the wrong shading.
            if (!RenderingUtility.GetMaterialFromViewportLayoutByName(viewContext?.ViewportLayout, entity.MaterialName,
                out var material))
            {
                return;
            }

            RenderingUtility.SetMaterialForShading(viewContext, material, colour, transparencyValue);
        }

        #endregion

        #region IViewContextRenderingResourcesCleanable
        
        public void CleanUp(CADProjectViewContext viewContext, GeometryViewModel view)
        {
            try
            {
                //Remove all the projection meshes from the viewport layout's Entity collection
                foreach (var projectionMesh in _projectionMeshes)
                {
                    // Contains is checked first so meshes already removed elsewhere are left
                    // alone.
                    if (viewContext.ViewportLayout.Entities.Contains(projectionMesh))
                    {
                        viewContext.ViewportLayout.Entities.Remove(projectionMesh);
                    }
                }

                //Remove all the materials from the viewport layout's Materials collection
                foreach (var material in _materials)
                {
                    viewContext.ViewportLayout.Materials.TryRemove(material);
                }
            }
            catch (System.Exception)
            {
                // If removal fails, the lists are kept, so a later CleanUp can try again with the
                // same meshes and materials.
                return;
            }

            _projectionMeshes.Clear();
            _materials.Clear();
        }


        #endregion

        #region Non-public Functions
        /// <summary>   Creates the materials. </summary>
        ///
        /// <param name="view">                 The geometry view. </param>
        /// <param name="projectionMeshesCnt">     Number of projection meshes. </param>
        ///
        /// <returns>   A List&lt;Material&gt; </returns>
        private static List<Material> CreateMaterials(GeometryNodeView view, int projectionMeshesCnt)
        {
            List<Material> materials = new List<Material>();

            for (int i = 0; i < projectionMeshesCnt; ++i)
            {
                // Names combine the view UID and the mesh index, so renderers of different views
                // do not overwrite each other's materials through AddOrReplace.
                Material mat = new Material($@"{view.UID}_BlockModelProjection_{i})")
                {
                    Description = view.GeometryNode.Name
                };
                materials.Add(mat);
            }

            return materials;
        }

        private void AddResourcesToViewportLayout(LORRAVIAViewportLayout viewportLayout)
        {
            foreach (Material material in _materials)
            {
                viewportLayout.Materials.AddOrReplace(material);
            }

            //Get the projection meshes that aren't in the viewport layout's Entity collection yet
            var meshesToPull = _projectionMeshes.Where(pm => !viewportLayout.Entities.Contains(pm));
            viewportLayout.Entities.AddRange(meshesToPull);
        }

        /// <summary>
        /// Returns true if any of the projection meshes are visible
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public bool AnyEntitiesVisible(GeometryViewModel view)
        {
            return _projectionMeshes.Any(m => m != null && m.Visible);
        }

        /// <summary>
        /// Returns the projection meshes that are visible and selectable
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view)
        {
            return _projectionMeshes.Where(m => m.Selectable && m.Visible);
        }
        #endregion

    }

    public class ExternalBlockModelProjectionDisplay : PropertyChangedRaiser, IAlternativeViewDisplayable,
    ISubEntityNonSelectableNotifiable
    {
        #region Constants 
        public const string DisplayBlockModelProjectionMessage = "Block Visibility";

        private static readonly BlockModelProjectionRendererMode BMRenderMode = new BlockModelProjectionRendererMode();

        public delegate bool ViewOptionsMakableDelegate();

        #endregion

        #region Member Variables

        private readonly GeometryNodeView _externalView;
        private readonly BlockModelProjectionRenderer _projectionRenderer;

        private ExternalBlockModelProjectionDisplayViewDisplayOptions _displayViewOptions;
        private readonly ViewOptionsMakableDelegate _viewOptionsMakable;
        private readonly IViewEntitiesRenderable _inactiveRenderer;
        private readonly IRenderMode _inactiveRenderMode;
        private bool _isActive = true;
        #endregion

        #region Overridden Properties
        public string DisplayName => "Block Model Projection";
        #endregion

        #region Constructor

        public ExternalBlockModelProjectionDisplay(GeometryNodeView externalView,
            BlockModelProjectionRenderer bmRenderer, IViewEntitiesRenderable originRenderer,
            IRenderMode originMode, ViewOptionsMakableDelegate viewOptionsMakable)
        {
            _externalView = externalView;
            _projectionRenderer = bmRenderer;

            _inactiveRenderer = originRenderer;
            _inactiveRenderMode = originMode;

            _viewOptionsMakable = viewOptionsMakable;
        }

        #endregion

        #region Public Functions

        private void OnActiveChanged()
        {
            // Visibility is set through the current renderer before the swap, which hides the
            // view's own geometry.
            _externalView.ViewRenderer.SetViewGeometriesVisibility(_externalView.CADContext, _externalView, false, true);
            _externalView.SetRenderer(RenderMode, Renderer, false);
        }
        #endregion

        #region ISubEntityNonSelectableNotifiable
        public void OnNotifyNonSelectable(GeometryViewModel vm)
        {
            if (vm.Node != _externalView.GeometryNode)
            {
                return;
            }

            if (IsActive)
            {
                _externalView.CADContext.GuideView.UpdateToolTip(
                    "To enable selection, turn off block visibility in the Properties pane.");
                _externalView.CADContext.GuideView.UpdateLabel();
            }
        }

        #endregion

        #region IAlternativeViewDisplayable

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Setting the same value does nothing, so the renderer is not swapped and no
                // notification is raised.
                if(_isActive != value)
                {
                    _isActive = value;
                    // The renderer swap happens before the change notification, so listeners
                    // already see the new renderer and mode.
                    OnActiveChanged();
                    RaisePropertyChanged(nameof(IsActive));
                }
            }
        }

        public string IsActiveMessage => DisplayBlockModelProjectionMessage;

        private IViewEntitiesRenderable Renderer => IsActive ? _projectionRenderer : _inactiveRenderer;

        private IRenderMode RenderMode => IsActive ? BMRenderMode : _inactiveRenderMode;

        public ViewOptionsBase MakeViewOptions()
        {
            // The options object is created once and reused, so it always wraps this same display.
            return _displayViewOptions ??
                   (_displayViewOptions = new ExternalBlockModelProjectionDisplayViewDisplayOptions(this));
        }

        public System.Windows.DataTemplate GetViewOptionsDataTemplate()
        {
            return ViewOptionsDataTemplateSelector.ExternalBlockModelProjectionDisplayTemplate;
        }

        public bool ViewOptionsMakable()
        {
            return _viewOptionsMakable != null && _viewOptionsMakable.Invoke();
        }
        #endregion

    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class ExternalBlockModelProjectionDisplayViewDisplayOptions : ViewOptionsBase
    {
        #region Member Variables

        private readonly IAlternativeViewDisplayable _viewDisplay;


        #endregion
        #region Constructor

        public ExternalBlockModelProjectionDisplayViewDisplayOptions(IAlternativeViewDisplayable viewDisplay)
        {
            _viewDisplay = viewDisplay;
            ActivateViewDisplay = _viewDisplay.IsActive;
        }

        #endregion

        #region View Options
        [Category("View Options")]
        [DisplayName("Block Visibility")]
        public bool ActivateViewDisplay
        {
            // With no display attached this always reads false and writes are ignored.
            get => _viewDisplay != null && _viewDisplay.IsActive;
            set
            {
                if (_viewDisplay != null)
                {
                    _viewDisplay.IsActive = value;
                    RaisePropertyChanged(nameof(ActivateViewDisplay));
                }
            }
        }

        #endregion
    }
}
