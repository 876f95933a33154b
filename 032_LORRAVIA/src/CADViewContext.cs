/*
 * Holds the state shared between the application and one Eyeshot viewport layout: the layout
 * reference, display settings, the contour texture, the legend entries, and backups of cameras and
 * viewport settings. Many members check IsSafeOperation or test the layout for null first, so they
 * do nothing until ViewportLayout is assigned. Legends live in a private list keyed by
 * AssociatedID and are attached to or detached from the layout as they are updated or removed. The
 * backup members work in pairs: SaveViewportMaximizedState with RestoreViewportMaximizedState,
 * BackupViewSettings with SetDrawModeViewSettings and RestoreViewSettings, and BackupCamera with
 * RestoreCameraFromBackup. Each restore acts only on what its backup recorded.
 */
using LORRAVIA.Contour;
using Eyeshot3DView;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Image = System.Windows.Media.Imaging.BitmapSource;
using Scenes;
using System.Drawing;

namespace LORRAVIA
{
    /// <summary>
    /// Implements IHasSceneSettings through a reflection-based applier that the constructor builds
    /// over this instance and that the Applier property returns.
    /// </summary>
    public class CADViewContext : PropertyChangedRaiser, IHasSceneSettings
    {
        Eyeshot3DView.LORRAVIAViewportLayout _viewportLayout;

        /// <summary>
        /// A reference to the viewport layout.
        /// </summary>
        public Eyeshot3DView.LORRAVIAViewportLayout ViewportLayout {
            get { return _viewportLayout; }
            set
            {
                // The reference is compared, so assigning the same layout again raises no
                // PropertyChanged.
                if (_viewportLayout != value)
                {
                    _viewportLayout = value;
                    RaisePropertyChanged(nameof(ViewportLayout));
                }
            }
        }

        /// <summary>
        /// Stays false until a layout is assigned, which makes the guarded calls below silent
        /// no-ops.
        /// </summary>
        private bool IsSafeOperation => _viewportLayout != null;

        #region GeometryViews
        public ReadOnlyFinalizableObservableCollection<GeometryNodeView> GeometryViews { get; protected set; }
        #endregion

        /// <summary>
        /// Defaults to 0.15 and is also exposed as a scene setting through
        /// SceneGlobalDefaultTransparency.
        /// </summary>
        public double GlobalDefaultTransparency { get; set; } = 0.15;
        public CADDisplaySettings DefaultDisplaySettings { get; set; }

        public CADViewContext()
        {
            DefaultDisplaySettings = new CADDisplaySettings();

            _viewportLayoutLegends = new List<ViewportLayoutLegend>();

            _applier = new ReflectionSceneAttributeHelper<CADViewContext>(this, false);
        }

        #region ViewportLayout_Maximization
        /// <summary>
        /// Both stay null unless a maximized viewport was recorded, and a successful restore clears
        /// them.
        /// </summary>
        int? oldViewportSettingsIndex { get; set; }
        int? oldViewportMaximizedIndex { get; set; }
        public void SaveViewportMaximizedState()
        {
            oldViewportSettingsIndex = DefaultDisplaySettings?.get_current_viewport_layout_settings_index();
            // Stores an index only when the MaximizeViewport action exists and reports a maximized
            // viewport. Otherwise it stores null, so a later restore does nothing. ViewportLayout
            // must be set before this call.
            oldViewportMaximizedIndex = (ViewportLayout.ActionList.get<Render.MaximizeViewport>()?.viewport_is_currently_maximized??false) ? ViewportLayout.ActionList.get<Render.MaximizeViewport>().current_maximized_viewport_index : default(int?);
        }

        public void RestoreViewportMaximizedState()
        {
            // Restores only when the layout-settings index is unchanged. For example, saved 2 and
            // current 2 restores, but current 3 skips the restore and keeps both saved values.
            if (oldViewportMaximizedIndex != null && oldViewportSettingsIndex != null && oldViewportSettingsIndex == DefaultDisplaySettings.get_current_viewport_layout_settings_index())
            {
                ViewportLayout?.ActionList.get<Render.MaximizeViewport>()?.maximize_viewport((int)oldViewportMaximizedIndex);
                oldViewportMaximizedIndex = default(int?);
                oldViewportSettingsIndex = default(int?);
            }
        }
        #endregion

        #region LabelFactory
        public ILabelFactory LabelFactory { get; set; }
        public void AddLabelToViewport(Label content)
        {
            // The label is dropped without notice when no layout is assigned.
            if (ViewportLayout != null)
                ViewportLayout.Labels.Add(content);
        }
        #endregion

        #region Texture

        public void SetCurrentContourRangeTexture(Texture texture)
        {
            // The property's setter is protected, so this method is the public way to change the
            // texture.
            CurrentContourRangeTexture = texture;
        }

        public void RefreshViewEntities()
        {
            if (IsSafeOperation)
            {
                // Regen runs before Invalidate so the redraw uses the regenerated geometry.
                ViewportLayout.Entities.Regen();
                ViewportLayout.Invalidate();
            }
        }

        public void InvalidateViewports()
        {
            if (IsSafeOperation)
            {
                ViewportLayout.Invalidate();
            }
        }

        public void PostProcessEntitesAndUpdateRender(GeometryBoundaryInfo boundaryInfo)
        {
            if (IsSafeOperation)
            {
                // Entities and labels are post-processed before the render properties are applied
                // from the boundary info.
                ViewportLayout.PostProcessEntitiesAndLabels();
                DefaultDisplaySettings.setRenderPropertiesToProject(this, boundaryInfo);
            }
                
        }

        public void AddEntity(Entity entity)
        {
            if (IsSafeOperation && entity != null)
                ViewportLayout.Entities.Add(entity);
        }

        public void RemoveEntity(Entity entity)
        {
            // The Contains check turns removal of an entity that is not in the layout into a
            // no-op.
            if (IsSafeOperation && entity != null && ViewportLayout.Entities.Contains(entity))
                ViewportLayout.Entities.Remove(entity);
        }

        public virtual void RefreshViewLayout()
        {
            if (!IsSafeOperation) return;
            ViewportLayout.Layout.restore_divider_ratios_from_cached();
        }

        #endregion

        #region Viewport Layout Legend
        /// <summary>
        /// Lookups return the first entry whose AssociatedID matches, so a single entry per ID is
        /// expected.
        /// </summary>
        readonly List<ViewportLayoutLegend> _viewportLayoutLegends;

        /// <summary>
        /// Returns an array copy, so callers cannot change the internal list.
        /// </summary>
        public ViewportLayoutLegend[] get_viewport_layout_legends() { return _viewportLayoutLegends.ToArray(); }

        public void RemoveViewportLegend(string ID)
        {
            var viewportLegend = GetViewportLayoutLegend(ID);
            if (viewportLegend == null)
                return;

            if (ViewportLayout != null)
            {
                // Detaches each per-viewport legend before dropping the entry. With no layout, the
                // entry is removed without any detaching.
                viewportLegend.Legends.ForEach(x => x.RemoveFromViewportLayout(ViewportLayout));
            }

            _viewportLayoutLegends.Remove(viewportLegend);
        }

        public ViewportLayoutLegend UpdateViewportLegend(string ID, ContourRange CRange, ViewportLegendDrawArgs args)
        {
            var viewportLayoutLegends = _viewportLayoutLegends;

            // When no entry matches, a new legend is created and appended before it is drawn.
            var viewportLayoutLegend = GetViewportLayoutLegend(ID, true);
            if (viewportLayoutLegend == null)
            {
                viewportLayoutLegend = new ViewportLayoutLegend();
                viewportLayoutLegends.Add(viewportLayoutLegend);
            }

            viewportLayoutLegend.drawLegend(ViewportLayout, ID, CRange, args);

            if (ViewportLayout != null)
            {
                // The "if not there" add means repeated updates do not attach the same legend
                // twice.
                viewportLayoutLegend.Legends.ForEach(x => x.AddToViewportLayoutIfNotThere(ViewportLayout));
            }
            return viewportLayoutLegend;
        }

        public void SetViewportLegendVisibleByID(String ID, bool show)
        {
            var viewportLayoutLegend = GetViewportLayoutLegend(ID);
            if (viewportLayoutLegend == null)
                return;

            for (int i = 0; i < viewportLayoutLegend.Legends.Count; i++)
            {
                // Legend i belongs to viewport i and is shown only when both show and that
                // viewport's ShowLegend setting are true. For example, show=true with ShowLegend
                // off for viewport 1 hides it there.
                var show_in_this_viewport = DefaultDisplaySettings.get_current_viewport_layout_settings().get_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, i);
                viewportLayoutLegend.Legends[i].SetVisible(show_in_this_viewport && show);
            }
        }

        public bool IsViewportLegendVisible(int viewportIndex)
        {
            // Returns true if any legend entry is visible at that index, and false when there are
            // no legends.
            foreach (var viewportLegend in _viewportLayoutLegends)
            {
                if (viewportLegend.Legends[viewportIndex].IsVisible())
                    return true;
            }
            return false;
        }

        public bool IsLegendInViewport(string ID)
        {
            return _viewportLayoutLegends.Exists(x => x.AssociatedID == ID);
        }

        /// <summary>
        /// Get the viewport legend associated with a given cad object (by cad object name), or null if there is none.
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        ViewportLayoutLegend GetViewportLayoutLegend(string ID, bool ok_to_be_missing = false)
        {
            var viewportLayoutLegends = _viewportLayoutLegends;
            var containsLegend = IsLegendInViewport(ID);
            ViewportLayoutLegend viewportLayoutLegend = null;
            // Returns null when no entry has the ID, otherwise the first match.
            if (containsLegend)
            {
                viewportLayoutLegend = viewportLayoutLegends.Find(x=>x.AssociatedID==ID);
            }
            return viewportLayoutLegend;
        }
        #endregion

        #region Camera
        /// <summary>
        /// Keyed by viewport index, and a later backup for the same index overwrites the earlier
        /// one.
        /// </summary>
        private Dictionary<int, Camera> _cameraBackups = new Dictionary<int, Camera>();
        public Dictionary<int, Camera> CameraBackups { get { return _cameraBackups; } }
        public void BackupCamera(int viewportNumber)
        {
            var camera = ViewportLayout.Viewports[viewportNumber].Camera;
            // Stores a clone rather than the live camera object.
            _cameraBackups[viewportNumber] = (Camera)camera.Clone();
        }

        /// <summary>
        /// Pairs each duplicated settings object with its layout type. It is null when no backup is
        /// pending.
        /// </summary>
        List<(ViewportLayoutSettings settings, CADDisplaySettings.ViewportLayoutType type)> _backup_viewport_layout_settings;
        int _backup_viewport_layout_settings_index = -1; //current viewport settings index when viewport settings are backed up.
        public void BackupViewSettings()
        {
            // Each setting is duplicated, so later edits to the live settings do not alter the
            // backup.
            _backup_viewport_layout_settings = DefaultDisplaySettings.viewport_settings.Select(setting => ValueTuple.Create(setting.Item1.duplicate(), setting.Item2)).ToList();
            _backup_viewport_layout_settings_index = DefaultDisplaySettings.get_current_viewport_layout_settings_index();
        }

        /// <summary>
        /// Replaces the live settings with copies of the backup, or of the current settings when
        /// there is no backup. It then selects the first HorizontalSplit entry. For example, if
        /// entry 2 is the first HorizontalSplit, index becomes 2.
        /// </summary>
        public void SetDrawModeViewSettings()
        {
            List<(ViewportLayoutSettings settings, CADDisplaySettings.ViewportLayoutType type)> settings_to_set_as_current = null;
            if (_backup_viewport_layout_settings == null || _backup_viewport_layout_settings.Empty())
            {
                settings_to_set_as_current = DefaultDisplaySettings.viewport_settings.Select(setting => ValueTuple.Create(setting.Item1.duplicate(), setting.Item2)).ToList();
            }
            else
            {
                settings_to_set_as_current = _backup_viewport_layout_settings.Select(setting => ValueTuple.Create(setting.Item1.duplicate(), setting.Item2)).ToList(); 
            }

            // Captured before the list is replaced and kept as the selection if no HorizontalSplit
            // entry exists.
            int index = DefaultDisplaySettings.get_current_viewport_layout_settings_index();

            DefaultDisplaySettings.viewport_settings.ClearAndAddRange(settings_to_set_as_current);
            // Forces a change notification after the bulk replacement.
            DefaultDisplaySettings.viewport_settings.ForceNotification();

            for (int i = 0; i < settings_to_set_as_current.Count; i++)
            {
                if (settings_to_set_as_current[i].type == CADDisplaySettings.ViewportLayoutType.HorizontalSplit)
                {
                    index = i;
                    break;
                }
            }

            DefaultDisplaySettings.set_viewport_layout_setting(index);
        }

        public void RestoreViewSettings()
        {
            // Returns early if no backup exists, which also makes a second call a no-op.
            if (_backup_viewport_layout_settings == null)
                return;


            // The backup list itself is reinserted and then released, restoring the saved selected
            // index too.
            DefaultDisplaySettings.viewport_settings.ClearAndAddRange(_backup_viewport_layout_settings); 
            DefaultDisplaySettings.viewport_settings.ForceNotification();

            DefaultDisplaySettings.set_viewport_layout_setting(_backup_viewport_layout_settings_index);

            _backup_viewport_layout_settings = null;
            _backup_viewport_layout_settings_index = -1;
        }

        public void RestoreCameraFromBackup(int viewportNumber)
        {
            var camera = ViewportLayout.Viewports[viewportNumber].Camera;
            // Copies the saved properties onto the live camera one by one. Without a backup, the
            // camera is left unchanged.
            if (_cameraBackups.ContainsKey(viewportNumber))
            {
                var _cameraBackup = _cameraBackups[viewportNumber];
                camera.Target = _cameraBackup.Target;
                camera.Distance = _cameraBackup.Distance;
                camera.Rotation = _cameraBackup.Rotation;
                camera.ProjectionMode = _cameraBackup.ProjectionMode;
                camera.FocalLength = _cameraBackup.FocalLength;
                camera.ZoomFactor = _cameraBackup.ZoomFactor;
            }
        }

        #endregion


        /// <summary>
        /// The current texture pertaining to a contour range.
        /// </summary>
        public Texture CurrentContourRangeTexture { get; protected set; }

        /// <summary>
        /// A null range logs a message and returns null. The optional colours are passed to Texture
        /// unchanged.
        /// </summary>
        public static Texture CreateTextureFromContourRange(ContourRange crange, Color? lessThanMinColour = null, Color? greaterThanMaxColour = null)
        {
            // Texture is empty
            if (crange is null)
            {
                System.Console.WriteLine("Creating texture failed because the contour range is empty.");
                return null;
            }

            return new Texture(crange, lessThanMinColour, greaterThanMaxColour);
        }

        protected bool _shadingContour = true;
        public bool ShadingContour
        {
            get { return _shadingContour; }
            set
            {
                var oldValue = _shadingContour;
                _shadingContour = value;
                // Entities are regenerated only when the value actually changes. No
                // PropertyChanged is raised here.
                if (oldValue != _shadingContour)
                    ForceRegenAllEntities();
            }
        }

        void ForceRegenAllEntities()
        {
            // Invalidates first, then marks every entity ForceRegen so the following Regen
            // rebuilds all of them.
            if (ViewportLayout == null) return;

            ViewportLayout.Invalidate();
            foreach (var entity in ViewportLayout.Entities)
                entity.RegenMode = regenType.ForceRegen;

            ViewportLayout.Entities.Regen();
        }

        protected bool _showContourLines = false;

        /// <summary>
        /// Show regions bounded by contour lines when a texture is applied.
        /// </summary>
        public bool ShowContourLines
        {
            get
            {
                return _showContourLines;
            }
            set
            {
                if (_showContourLines != value)
                {
                    _showContourLines = value;
                    // Passes the old and new values. The old value is the negation because this
                    // line runs only on a change.
                    RaisePropertyChanged(nameof(ShowContourLines), !_showContourLines, _showContourLines);
                }
            }
        }

        public bool? getWireframeDisplay(int viewport)
        {
            bool? currentlyShaded = null;
            // Out-of-range indices return null, including every index when no layout exists, since
            // NumOfViewports is then 0. True means wireframe.
            if(0<=viewport && viewport<NumOfViewports)
                currentlyShaded = ViewportLayout.Viewports[viewport].DisplayMode == displayType.Wireframe;
            return currentlyShaded;
        }
        public void toggleWireframeDisplay(int viewport)
        {
            // Toggles between Wireframe and Shaded. Any other mode, such as Rendered, becomes
            // Wireframe. Only this viewport is invalidated.
            if (ViewportLayout.Viewports[viewport].DisplayMode == displayType.Wireframe)
                ViewportLayout.Viewports[viewport].DisplayMode = displayType.Shaded;
            else
                ViewportLayout.Viewports[viewport].DisplayMode = displayType.Wireframe;

            ViewportLayout.Viewports[viewport].Invalidate();
        }

        bool _show_shaded = false;
        public bool ShowShaded
        {
            get { return _show_shaded; }
            set
            {
                // There is no change check, so every set reapplies the mode: true gives Rendered
                // and false gives Shaded.
                _show_shaded = value;

                displayType display_type = displayType.Shaded;
                if (_show_shaded)
                    display_type = displayType.Rendered;

                ViewportLayout?.setDisplayMode(display_type);
            }
        }

        /// <summary>
        /// Gets the number of viewports, or 0 if there is no viewport layout.
        /// </summary>
        public int NumOfViewports { get
            {
                if (IsSafeOperation)
                {
                    return ViewportLayout.Viewports.Count;
                }
                return 0;
            }
        }

        #region Implementing Scenes.IHasSceneSettings
        /// <summary>
        /// Forwards to GlobalDefaultTransparency, so both names share one value.
        /// </summary>
        [Scene(true)]
        public double SceneGlobalDefaultTransparency { get { return this.GlobalDefaultTransparency; } set { GlobalDefaultTransparency = value; } }

        ReflectionSceneAttributeHelper<CADViewContext> _applier;
        public ISceneSettingsApplier Applier => _applier;
        #endregion
    }
}
