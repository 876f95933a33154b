/*
 * Holds the CAD viewer's display preferences: number precision, rotation behaviour, hardware
 * acceleration and transparency flags, render presets, overlay grids and the list of viewport
 * layouts. It moves these between this object and the live viewport, the project, XML, a string
 * dictionary and scene snapshots. Both constructors run restore_defaults, which fills the
 * settings, builds the layout list and recreates the built-in presets, and later members assume
 * RenderPresets[0] exists. viewport_settings and _current_viewport_layout_settings_index are the
 * shared layout state; selection goes through set_viewport_layout_setting, which clamps the index
 * and raises current_viewport_layout_settings_changed only on a real change. ViewportLayoutParams
 * stages lights, edges, shading and background: the ...FromProject methods read the viewport into
 * it and the setPropertiesTo... methods push it back.
 */
namespace LORRAVIA {
    using System;
using Eyeshot3DView;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows.Media;
    using devDept.Graphics;
    using LORRAVIA.UserInterface;
    using System.Windows;
    using System.ComponentModel.DataAnnotations;
    using System.Windows.Interop;
    using System.Reflection;
    using System.Xml.Linq;
    using System.Windows.Media.Imaging;
    using System.Runtime.InteropServices.WindowsRuntime;

    /// <summary>
    /// Viewport settings help, to be used in CAD appliations.
    /// Current Overrides: Add Annotation propertylist settings
    /// </summary>
    public class CADDisplaySettings : DisplaySettings, IRFCProperty, IPropertyListItemGroupGenerator
    {
        #region Nested Struct
		/// <summary>
		/// An event raised when the current viewport layout settings have been changed.
		/// This event can be used to refresh the viewports once
		/// </summary>
		public event EventHandler current_viewport_layout_settings_changed;

        /// <summary>
        /// Rotation centre choices offered in the UI. setPropertiesFromProject maps Eyeshot's Point
        /// centre, and any unknown centre, to CursorLocation, so only ViewportCenter reads back as
        /// ViewportCentre.
        /// </summary>
        public enum RotationCentre
        {
            /// <summary>
            /// rotation_centre is stored through EnumViewConverter file labels in the dictionary
            /// methods, so these label strings are part of the saved preference format.
            /// </summary>
            [DescriptionWithFileLabel("Cursor Location", "CursorLocation")]
            CursorLocation,
            [DescriptionWithFileLabel("Viewport Centre", "ViewportCentre")]
            ViewportCentre,

        }

        /// <summary>
        /// Determines what viewport layout is currently displayed.
        /// </summary>
		public enum ViewportLayoutType
        {
            /// <summary>
            /// create_default_2x2 takes its layout ID from the TwoByTwo file label, and
            /// Get2x2GridLayoutSettingsIndex finds that layout by this enum value.
            /// </summary>
            [DescriptionWithFileLabel("2x2", "twobytwo")]
            TwoByTwo,
            [DescriptionWithFileLabel("3 Stacked Views", "oneleftthreeright")]
            OneLeftThreeRight,
            [DescriptionWithFileLabel("Split View", "horizontalsplit")]
            HorizontalSplit,
            [DescriptionWithFileLabel("2 Stacked Views", "onelefttworight")]
            OneLeftTwoRight,
            /// <summary>
            /// Marks layouts loaded from saved XML or a scene. viewport_layout_settings_from_xml
            /// rebuilds only entries of this type from the file and keeps every other type from
            /// memory.
            /// </summary>
            [DescriptionWithFileLabel("User Defined", "userdefined")]
            UserDefined
        }

        /// <summary>
        /// The rotation types offered for the viewport.
        /// </summary>
        public enum eRotationType
        {
            /// <summary>
            /// Supplies the combo choices for the bool trackball_rotation. setPropertiesToProject
            /// treats true as trackball and false as turntable.
            /// </summary>
            [Description("Turntable")]
            TURNTABLE,
            [Description("Trackball")]
            TRACKABLL
        }


		#endregion
		// member vars
		int _d_coordinates;
        /// <summary>
        /// Sent to the project under the key d_queryValue by setPropertiesToProject; like
        /// _d_coordinates it defaults to 2.
        /// </summary>
        int _d_queryValues;
        /// <summary>
        /// True selects trackball rotation and false turntable when written to the workspace's
        /// RotateSettings.
        /// </summary>
        bool _trackball_rotation;
        bool _highlight_on_mouseover;
        RotationCentre _rotation_centre;
        bool _show_rotation_centre_symbol;
        /// <summary>
        /// Passed unchanged to Eyeshot's RotateSettings.Speed. restore_defaults sets it to 1.0.
        /// </summary>
        double _rotation_speed;
        /// <summary>
        /// Passed unchanged to Eyeshot's RotateSettings.KeysStep. restore_defaults sets it to 5.0.
        /// </summary>
        double _rotation_key_step;
        #region Boolean _useNewContourRenderingMethod
        /// <summary>
        /// Compared with RFCApp.UseNewContouringMethod to decide whether a restart notice is
        /// needed. restore_defaults assigns it directly from the app.
        /// </summary>
        bool _useNewContourRenderingMethod;
        #endregion

        #region Boolean _showNewContouringMethodRestartMsg
        /// <summary>
        /// Backing flag for the contour restart notice. Only the UseNewContourRenderingMethod
        /// setter changes it through its property.
        /// </summary>
        bool _showNewContouringMethodRestartMsg;
        #endregion

        #region bool _shouldShowHwAccRestartMessage - This is used to show if the restart needed for hardware acceleration
        /// <summary>
        /// Backing flag for the hardware acceleration restart notice. It is set from the
        /// IsHardwareAccelerationEnabled setter.
        /// </summary>
        bool _shouldShowHwAccRestartMessage;
        #endregion

        /// <summary>
        /// Toggle to Use simpleTransparency setting/
        /// </summary>
        bool _UseSimpleTransparency;

        /// <summary>
        /// Staging copy of lights, edges, shading and background. No setter exists, so
        /// applyRenderPresetTheme and Copy load it through its Copy method rather than replacing
        /// the object.
        /// </summary>
        private ViewportLayoutParameters _viewportLayoutParams = new ViewportLayoutParameters();

        /// <summary>
        /// Only true is ever assigned in this class: when SelectedRenderPreset changes and at the
        /// end of restore_defaults.
        /// </summary>
        bool _recreateRenderedPresetDropdown;

        /// <summary>
        /// The multi-view factories below put the perspective viewport, with rotation and legend
        /// enabled, at this index.
        /// </summary>
        public const int MainViewportIndex = 0;

        /// <summary>
        /// No change notification. restore_defaults sets ExpandedOnly.
        /// </summary>
        ToolTipType _tool_tips_type;

        /// <summary>
        /// Starts true, then restore_defaults overwrites the field with the app's startup value,
        /// bypassing the setter so no restart notice is raised.
        /// </summary>
        private bool _isHardwareAccelerationEnabled = true;

        /// <summary>
        /// Builds a property tree over this object only; the project argument is not read here.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {

            // The tree is built from this settings instance itself, so it reflects current values
            // at call time.
            RFCPropertyTree propertyTree = new RFCPropertyTree(this);
            return propertyTree;

        }
        /// <summary>
        /// Returns a new empty list on each call, so a caller may add to it without affecting later
        /// calls.
        /// </summary>
        public virtual System.Collections.Generic.IList<PropertyListItemGroup> GetPropertyListGroups(IStagedProject proj)
        {
            return new System.Collections.Generic.List<PropertyListItemGroup>();
        }

        #region boilerplate
        // default constructor, restores defaults (member vars)
        public CADDisplaySettings()
            : base()
        {
            // Field initializers have already run before the base constructor, so the layout
            // parameters, default layout array, preset list and grid arrays exist when
            // restore_defaults touches them.
            restore_defaults();
        }
        // constructor, creates from a dictionary of key-value pairs
        public CADDisplaySettings(Dictionary<string, Object> displaySettingsMap)
            : base(displaySettingsMap)
        {
            // This class's values are reset after base(displaySettingsMap) returns, so they start
            // from defaults here; displaySettingsFromDictionary is what copies them out of
            // DisplaySettingsMap.
            restore_defaults();
        }
        #endregion

        #region Scene Saving
        /// <summary>
        /// Returns a scene settings object based on the current viewport layout settings.
        /// </summary>
        /// <returns>The scene settings of the viewport layouts.</returns>
        public Scenes.SceneSettings GetViewportLayoutSettingsSceneHelper()
        {
            // The first argument is the same name that SetViewportLayoutSettingsSceneHelper
            // searches for among the children of the scene it is given.
            Scenes.SceneSettings toReturn = Scenes.SceneHandling.GetSceneSettingsInstance("viewport_settings", typeof(CADDisplaySettings).ToString(), Assembly.GetExecutingAssembly().GetName().Name);

            // One child snapshot per layout in the live list, built-in and user defined alike.
            foreach (var setting in viewport_settings)
            {
                Scenes.SceneSettings tempSceneSettings = setting.Item1.Applier.GetSceneSettings();
                // The child is named by the layout ID, which is how the restore side matches
                // snapshots back to layouts.
                tempSceneSettings.Name = setting.Item1.ID;
                toReturn.childSettings.Add(tempSceneSettings);
            }

            // Despite the key's wording, the stored value is the current layout's ID string, not
            // its index. The restore side reads it back as a string.
            toReturn.settings.Add(Tuple.Create("Current_viewport_layout_settings_index", (object)get_current_viewport_layout_settings().ID));

            return toReturn;
        }

        /// <summary>
        /// Applies scene settings to the viewport layout settings.
        /// </summary>
        /// <param name="sceneSettings"></param>
        /// <returns>True if a layout was added from the scene settings.</returns>
        public bool SetViewportLayoutSettingsSceneHelper(Scenes.SceneSettings sceneSettings)
        {
            // Expects the parent scene that contains the snapshot built above, not that snapshot
            // itself. Without such a child nothing changes and false is returned.
            Scenes.SceneSettings viewportSettings = sceneSettings.childSettings.FirstOrDefault(x => x.Name.Equals("viewport_settings"));
            if (viewportSettings != null)
            {
                // Each child is applied to every in-memory layout whose ID equals the child name.
                // Children with no matching layout are ignored in this pass.
                foreach (Scenes.SceneSettings layoutSettings in viewportSettings.childSettings)
                {
                    foreach (var setting in viewport_settings)
                    {
                        if (setting.Item1.ID.Equals(layoutSettings.Name))
                        {
                            setting.Item1.Applier.ApplySettings(layoutSettings);
                        }
                    }
                }

                Tuple<string, object> layoutSetting = viewportSettings.settings.FirstOrDefault(x => x.Item1.Equals("Current_viewport_layout_settings_index"));
                if (layoutSetting != null)
                {
                    // A missing or non-string value falls back to the current layout's ID, which
                    // then simply reselects the current layout.
                    string savedViewportLayoutID = layoutSetting.Item2 as string ?? get_current_viewport_layout_settings().ID;

                    // If the layout is already loaded then just set it.
                    if (viewport_settings.Any(x => x.Item1.ID.Equals(savedViewportLayoutID)))
                    {
                        // Selecting an existing layout still returns false, because the return
                        // value reports only whether a layout was added.
                        set_current_viewport_layout_settings_from_ID(savedViewportLayoutID);
                    }
                    // Otherwise, we need to deserialize the settings from the scene and load it.
                    else
                    {
                        // The saved layout is not in memory, so a new entry is built from the
                        // child snapshot with that ID, starting from a 2-by-2 grid before the
                        // snapshot is applied.
                        ViewportLayoutSettings newSettings = new ViewportLayoutSettings();

                        // Set Defaults
                        newSettings.layout = new Render.GridLayout(2, 2);

                        Scenes.SceneSettings setting = viewportSettings.childSettings.FirstOrDefault(x => x.Name.Equals(savedViewportLayoutID));
                        // If no child carries the saved ID, nothing is added and the method falls
                        // through to return false.
                        if (setting != null)
                        {
                            newSettings.Applier.ApplySettings(setting);
                            // Appended as UserDefined at the end of the list, then selected by ID.
                            // The change event fires only if the index actually moved.
                            viewport_settings.Add((newSettings, ViewportLayoutType.UserDefined));
                            set_current_viewport_layout_settings_from_ID(savedViewportLayoutID);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
		#endregion // Scenes

        /// <summary>
        /// The setter raises a change only when the value differs. displaySettingsFromDictionary
        /// writes the backing field directly and raises nothing.
        /// </summary>
        [DisplayProperty("Coordinates", "d_coordinates"),
        Scenes.Scene(false),
        SpinnerProperty]
        public int d_coordinates
        {
            get { return _d_coordinates; }
            set
            {
                var old = _d_coordinates;
                _d_coordinates = value;
                if (old != value)
                    RaisePropertyChanged("d_coordinates");
            }
        }

        /// <summary>
        /// Changes reach the project's format strings only when setPropertiesToProject runs.
        /// </summary>
        [DisplayProperty("Queries", "d_queryValues"),
        Scenes.Scene(false),
        SpinnerProperty]
        public int d_queryValues
        {
            get { return _d_queryValues; }
            set
            {
                if (_d_queryValues != value)
                {
                    var old = _d_queryValues;
                    _d_queryValues = value;
                    // force map to be updated when variable is changed
                    RaisePropertyChanged("d_queryValues");

                }
            }
        }

        /// <summary>
        /// A change is raised only on a new value. setPropertiesFromProject overwrites this from
        /// the workspace rotation mode.
        /// </summary>
        [DisplayProperty("Viewport Rotation Type", "trackball_rotation"),
        ComboProperty(typeof(eRotationType)),
        Scenes.Scene(false)]
        public bool trackball_rotation
        {
            get { return _trackball_rotation; }
            set
            {
                if (_trackball_rotation != value)
                {
                    _trackball_rotation = value;
                    RaisePropertyChanged("trackball_rotation");
                }
            }
        }

        /// <summary>
        /// Defaults to true, and setPropertiesFromProject also forces it to true.
        /// </summary>
        [DisplayProperty("Highlight Selectable Items on Mouseover", "highlight_on_mouseover"),
        Scenes.Scene(true)]
        public bool highlight_on_mouseover
        {
            get { return _highlight_on_mouseover; }
            set
            {
                if (_highlight_on_mouseover != value)
                {
                    _highlight_on_mouseover = value;
                    RaisePropertyChanged("highlight_on_mouseover");
                }
            }
        }

        /// <summary>
        /// A change is raised only on a new value. setPropertiesToProject maps CursorLocation and
        /// ViewportCentre to the matching Eyeshot centres.
        /// </summary>
        [DisplayProperty("Rotation Center", "rotation_centre"),
        ComboProperty(typeof(RotationCentre)),
        Scenes.Scene(true)]
        public RotationCentre rotation_centre
        {
            get { return _rotation_centre; }
            set
            {
                if (value != _rotation_centre)
                {
                    _rotation_centre = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Unlike the neighbouring properties, this setter raises PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        [DisplayProperty("Show Rotation Center Symbol", "show_rotation_centre_symbol"),
        Scenes.Scene(true)]
        public bool show_rotation_centre_symbol
        {
            get
            {
                return _show_rotation_centre_symbol;
            }
            set
            {
                _show_rotation_centre_symbol = value;
                RaisePropertyChanged("show_rotation_centre_symbol");
            }
        }

        /// <summary>
        /// No range check: any double is accepted and handed to Eyeshot. A failed parse in
        /// displaySettingsFromDictionary leaves it at 0.0.
        /// </summary>
        [DisplayProperty("Speed of Rotation", "rotation_speed"), SpinnerProperty,
        Scenes.Scene(true)]
        public double rotation_speed
        {
            get { return _rotation_speed; }
            set
            {
                if (value != _rotation_speed)
                {
                    _rotation_speed = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same pattern as rotation_speed, with no range check and change raised only on a new
        /// value.
        /// </summary>
        [DisplayProperty("Rotation Key Step", "rotation_key_step"), SpinnerProperty,
        Scenes.Scene(true)]
        public double rotation_key_step
        {
            get { return _rotation_key_step; }
            set
            {
                if (value != _rotation_key_step)
                {
                    _rotation_key_step = value;
                    RaisePropertyChanged();
                }
            }
        }

        [DisplayProperty("Enable Hardware Acceleration", nameof(IsHardwareAccelerationEnabled))]
        [Scenes.Scene(true)]
        public bool IsHardwareAccelerationEnabled
        {
            get
            {
                return _isHardwareAccelerationEnabled;
            }

            set
            {
                if (_isHardwareAccelerationEnabled != value)
                {
                    _isHardwareAccelerationEnabled = value;
                    // The restart notice depends on whether the new value differs from the state
                    // the app started with. For example, if the app started enabled, disabling
                    // sets the flag true and re-enabling sets it false again. The result is also
                    // published on RFCApp. Application.Current must be an RFCApp, or the cast
                    // yields null and this line throws.
                    bool ShouldShowRestartMessage = _isHardwareAccelerationEnabled != ((Application.Current as RFCApp).HardwareAccelerationEnabledOnStartup);
                    (Application.Current as RFCApp).HardwareAccelerationSettingChangedAtRuntime = ShouldShowHwAccRestartMessage = ShouldShowRestartMessage;
                    if (!_isHardwareAccelerationEnabled)
                    {
                        // Disabling acceleration turns hardware contour rendering off through its
                        // setter, which also updates that setting's own restart flag. Enabling
                        // leaves contour rendering as it was.
                        UseNewContourRenderingMethod = _isHardwareAccelerationEnabled;
                    }
                    // Raised after both restart flags are updated, so listeners see them in their
                    // final state.
                    RaisePropertyChanged(nameof(IsHardwareAccelerationEnabled));

                }
            }
        }

        #region bool UseNewContourRenderingMethod
        /// <summary>
        /// Flag to check if new contour rendering method is checked or not in UI
        /// </summary>
        [DisplayProperty("Hardware Accelerated Contour Rendering", "UseNewContourRenderingMethod")]
        [Scenes.Scene(true)]
        public bool UseNewContourRenderingMethod
        {
            get
            {
                return _useNewContourRenderingMethod;
            }

            set
            {
                if (_useNewContourRenderingMethod != value)
                {
                    _useNewContourRenderingMethod = value;
                    // Compared with RFCApp.UseNewContouringMethod, so toggling away and back again
                    // clears the restart notice. This also requires Application.Current to be an
                    // RFCApp.
                    bool ShouldShowRestartMessage = _useNewContourRenderingMethod != ((Application.Current as RFCApp).UseNewContouringMethod);
                    (Application.Current as RFCApp).UseNewContouringMethodSettingChangedAtRuntime = ShowNewContouringMethodRestartMessage = ShouldShowRestartMessage;
                    RaisePropertyChanged(nameof(UseNewContourRenderingMethod));

                }
            }
        }
        #endregion

        #region bool ShowNewContouringMethodRestartMessage
        /// <summary>
        /// Bindable flag for the contour restart notice. It raises a change only when the value
        /// flips.
        /// </summary>
        public bool ShowNewContouringMethodRestartMessage
        {
            get
            {
                return _showNewContouringMethodRestartMsg;
            }

            set
            {
                if (_showNewContouringMethodRestartMsg != value)
                {
                    _showNewContouringMethodRestartMsg = value;
                    RaisePropertyChanged(nameof(ShowNewContouringMethodRestartMessage));

                }
            }
        }
        #endregion

        #region bool ShouldShowHwAccRestartMessage
        /// <summary>
        /// Bindable flag for the acceleration restart notice. It raises a change only when the
        /// value flips.
        /// </summary>
        public bool ShouldShowHwAccRestartMessage
        {
            get
            {
                return _shouldShowHwAccRestartMessage;
            }

            set
            {
                if (_shouldShowHwAccRestartMessage != value)
                {
                    _shouldShowHwAccRestartMessage = value;
                    RaisePropertyChanged(nameof(ShouldShowHwAccRestartMessage));

                }
            }
        }

        /// <summary>
        /// Read-only help texts for the acceleration option. The enabled text spans three lines
        /// joined with Environment.NewLine.
        /// </summary>
        public string HardwareAccelerationEnabledText => $"Disabling hardware acceleration can help if you're having graphical issues,{Environment.NewLine}but it can significantly affect performance.{Environment.NewLine}Try updating your video card drivers if you face this problem often.";
        public string HardwareAccelerationDisabledText => $"Enable hardware acceleration to speed up graphical performance.";

        #endregion
        #region bool UseSimpleTransparency
        /// <summary>
        /// Flag to check if simple transparency rendering method is checked or not in Render settings UI
        /// </summary>
        [DisplayProperty("Use Simple Transparency Rendering", "UseSimpleTransparency")]
        [Scenes.Scene(true)]
        public bool UseSimpleTransparency
        {
            // Seeded from RFCApp in restore_defaults and setPropertiesFromProject.
            // setPropertiesToProject writes it back to RFCApp and to the viewport layout.
            get
            {
                return _UseSimpleTransparency;
            }

            set
            {
                if (_UseSimpleTransparency != value)
                {
                    _UseSimpleTransparency = value;
                    RaisePropertyChanged("UseSimpleTransparency");
                }
            }
        }
        #endregion

        #region Render Settings

        /// <summary>
        /// Gets the viewport layout params.
        /// </summary>
        public ViewportLayoutParameters ViewportLayoutParams
        {
            // Get-only, so callers edit the staged parameters in place.
            get
            {
                return _viewportLayoutParams;
            }
        }

        /// <summary>
        /// Guid.Empty until restore_defaults selects the first preset.
        /// </summary>
        private Guid _selectedRenderPreset = Guid.Empty;

        /// <summary>
        /// Guid of <see cref="RenderPreset"/> that is currently selected in the viewport layout item below
        /// </summary>
        [Scenes.Scene(true)]
        public Guid SelectedRenderPreset
        {
            get
            {
                return _selectedRenderPreset;
            }
            // Assigning a different GUID flags the preset dropdown for rebuilding. No
            // PropertyChanged is raised, and no check is made that a preset with this GUID exists.
            set
            {
                if (value != _selectedRenderPreset)
                {
                    _selectedRenderPreset = value;
                    RecreateRenderedPresetDropdown = true;
                }
            }
        }

        /// <summary>
        /// Plain flag with no change notification. A consumer reading true has to reset it itself,
        /// since this class never writes false.
        /// </summary>
        public bool RecreateRenderedPresetDropdown
        {
            get
            {
                return _recreateRenderedPresetDropdown;
            }

            set
            {
                _recreateRenderedPresetDropdown = value;
            }
        }

        /// <summary>
        /// After setup_render_presets with clearing, index 0 holds the built-in default preset, an
        /// order that restore_defaults relies on.
        /// </summary>
        private List<RenderPreset> _renderPresets = new List<RenderPreset>();
        /// <summary>
        /// Gets and sets the list of RenderPresets
        /// </summary>
        public List<RenderPreset> RenderPresets
        {
            get
            {
                return _renderPresets;
            }
            set
            {
                _renderPresets = value;
            }
        }

        #region viewport layout settings
        /// <summary>
        /// A collection viewport layout settings.
        /// </summary>
        public readonly DelayedObservableCollection<(ViewportLayoutSettings, ViewportLayoutType)> viewport_settings = new DelayedObservableCollection<(ViewportLayoutSettings, ViewportLayoutType)>();

        /// <summary>
        /// Template layouts used by to_default_viewport_settings, initially a single 2x2 layout.
        /// The array is private, and both the getter and the override store or return duplicate()
        /// results instead of these objects.
        /// </summary>
        private (ViewportLayoutSettings, ViewportLayoutType)[] _default_viewport_layout_settings = { (create_default_2x2(), ViewportLayoutType.TwoByTwo) };
        public (ViewportLayoutSettings, ViewportLayoutType)[] get_default_viewport_layout_settings()
        {
            // Each call returns fresh duplicates, so two resets produce two independent sets of
            // layout objects.
            return _default_viewport_layout_settings.Select(s => (s.Item1.duplicate(), s.Item2)).ToArray();
        }
        /// <summary>
        /// Counts the template entries, not the live viewport_settings list.
        /// </summary>
        public int get_default_viewport_layout_settings_count()
        {
            return _default_viewport_layout_settings.Length;

		}
		public void override_default_viewport_layout_settings(IEnumerable<(ViewportLayoutSettings, ViewportLayoutType)> new_defaults) {
			// A null argument leaves the current defaults in place, and so does an input that
			// produces no entries.
			if (new_defaults == null)
				return;
			// Stores duplicate() results rather than the caller's objects, so the caller's later
			// edits do not reach the templates.
			var to_set = new_defaults.Select(s => (s.Item1.duplicate(), s.Item2))?.ToArray();
			if (true == to_set?.Empty())
				return;
			// Only future resets use the new templates; the live viewport_settings list stays as
			// it is until to_default_viewport_settings runs.
			_default_viewport_layout_settings = to_set;
        }

        /// <summary>
        /// An index value for the current viewport layout
        /// </summary>
        public int Current_viewport_layout_settings_index
        {
            // Reads and writes go through the same methods as code callers, so a binding also gets
            // the clamping and the change event.
            get
            {
                return get_current_viewport_layout_settings_index();
            }

            set
            {
                set_viewport_layout_setting(value);
            }
        }

        public void set_viewport_layout_setting(int index)
        {
            // Nothing happens on an empty list or on -1, the field's starting value.
            if ((viewport_settings?.Empty() ?? true) || index == -1)
                return;
            // Any other index is clamped into range. With 4 layouts, 9 becomes 3 and -3 becomes 0.
            index = Math.Min(Math.Max(index, 0), viewport_settings.Count - 1);
            // Reselecting the current index returns early, so the changed event fires only on a
            // real move.
            if (index == _current_viewport_layout_settings_index)
                return;

            _current_viewport_layout_settings_index = index;
            // Raised after the field is updated, so handlers that call
            // get_current_viewport_layout_settings see the new layout.
            current_viewport_layout_settings_changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the raw field. It can still be -1, or past the end if the list was replaced by a
        /// shorter one, for example through Copy.
        /// </summary>
        public int get_current_viewport_layout_settings_index()
        {
            return _current_viewport_layout_settings_index;
        }

        public ViewportLayoutSettings get_current_viewport_layout_settings()
        {
            // Clamped before indexing. A field of -1 with 4 layouts gives max(min(3, -1), 0) = 0,
            // and a field of 6 with 2 layouts gives 1.
            int index = Math.Max(Math.Min(viewport_settings.Count - 1, _current_viewport_layout_settings_index), 0);
            // On an empty list, ViewportLayoutSettings.Default() is returned; it is not an entry
            // of the collection.
            if (viewport_settings?.Empty() ?? true)
                return ViewportLayoutSettings.Default();
            return viewport_settings[index].Item1;
        }

        /// <summary>
        /// Linear search by ID. The first match wins, and an unknown ID leaves the selection
        /// untouched.
        /// </summary>
        public void set_current_viewport_layout_settings_from_ID(string viewportLayoutSettingID)
        {
            int index = 0;
            foreach (var viewSetting in viewport_settings)
            {
                if (viewSetting.Item1.ID.Equals(viewportLayoutSettingID))
                {
                    set_viewport_layout_setting(index);
                    return;
                }
                index++;
            }
        }

		/// <summary>
		/// Stays -1 until a non-empty list is first selected. to_default_viewport_settings, run
		/// from restore_defaults, moves it to 0.
		/// </summary>
		private int _current_viewport_layout_settings_index = -1;
		#endregion

		#endregion Render Settings

		#region Grouping
		/// <summary>
		/// Defaults to true. It is not touched by restore_defaults or Copy in this class.
		/// </summary>
		bool _visualizeByGroups = true;

        /// <summary>
        /// True if we want to visualize the entities in polylines and regions by their group if they belong to one.
        /// </summary>
        [DisplayProperty("Show Grouping", "VisualizeByGroups")]
        public bool VisualizeByGroups
        {
            get { return _visualizeByGroups; }
            set
            {
                if (_visualizeByGroups != value)
                {
                    _visualizeByGroups = value;
                    RaisePropertyChanged("VisualizeByGroups");
                }
            }
        }
        #endregion


        #region grid settings
        /// <summary>
        /// Grid settings for the top left viewport. 
        /// This will be mirrored on to the polyline user creation grid.
        /// </summary>
        OverlayGridSettings _polylineOverlayGridSettings = new OverlayGridSettings();
        /// <summary>
        /// The setter swaps the object, while restore_defaults and Copy modify whichever object is
        /// current at that time.
        /// </summary>
        public OverlayGridSettings PolylineOverlayGridSettings
        {
            get { return _polylineOverlayGridSettings; }
            set
            {
                _polylineOverlayGridSettings = value;
            }
        }

        /// <summary>
        /// Grid settings for each individual viewports.
        /// </summary>
        OverlayGridSettings[] _viewportOverlayGridSettings = { new OverlayGridSettings(), new OverlayGridSettings(), new OverlayGridSettings(), new OverlayGridSettings() };
        /// <summary>
        /// Four entries. Copy walks this array's length and indexes the source array the same way,
        /// so the source needs at least as many entries.
        /// </summary>
        public OverlayGridSettings[] ViewportOverlayGridSettings
        {
            get { return _viewportOverlayGridSettings; }
            set
            {
                _viewportOverlayGridSettings = value;
            }
        }

        #endregion grid settings

        /// <summary>
        /// Same single-node tree as buildTree; the project argument is not read here.
        /// </summary>
        protected virtual RFCPropertyTree buildAnnotationTree(IStagedProject proj)
        {

            RFCPropertyTree propertyTree = new RFCPropertyTree(this);
            return propertyTree;

        }

        /// <summary>
        /// No change notification. It is stored under the key tool_tip_type, not tool_tips_type, in
        /// both the dictionary and XML.
        /// </summary>
        [Scenes.Scene(true)]
        public ToolTipType tool_tips_type
        {
            get { return _tool_tips_type; }
            set
            {
                _tool_tips_type = value;
            }
        }

        /// <summary>
        /// A list of notifications that have been called.
        /// </summary>
        [Scenes.Scene(true)]
        public List<LORRAVIARegisteredNotification> notificationsForDialog { get; set; }



        /// <summary>
        /// Always 0 here. It is virtual, so a derived class can return another position.
        /// </summary>
        public virtual int GetDefaultViewportLayoutSettingIndex()
        {
            return 0;
        }

        /// <summary>
        /// Finds and returns the index of the 2x2 viewport settings in the viewport settings defaults.
        /// </summary>
        public int Get2x2GridLayoutSettingsIndex()
        {
            // Searches the live list, not the templates. It returns 0 when no TwoByTwo entry
            // exists, which is also the result when the 2x2 layout sits first.
            for (int i = 0; i < viewport_settings.Count; i++)
                if (viewport_settings[i].Item2 == ViewportLayoutType.TwoByTwo)
                    return i;
            return 0;
        }

        /// <summary>
        /// Factory for the 2x2 layout: perspective in viewport 0 plus top, front and right views,
        /// each set on a fresh object.
        /// </summary>
        public static ViewportLayoutSettings create_default_2x2()
        {
            var settings = new ViewportLayoutSettings();
            settings.display_name = "2x2";
            settings.ID = EnumViewConverter.GetEnumFileLabel(ViewportLayoutType.TwoByTwo);
            settings.layout = new Render.GridLayout(2, 2);
            // The first set_item argument is the viewport index used by set_view below. Viewport 0
            // gets position 0,1 and viewport 1 gets 0,0, so position order differs from index
            // order.
            settings.layout.set_item(0, 0, 1, 1, 1);
            settings.layout.set_item(1, 0, 0, 1, 1);
            settings.layout.set_item(2, 1, 0, 1, 1);
            settings.layout.set_item(3, 1, 1, 1, 1);
            settings.set_view(0, ViewportLayoutSettings.View.Perspective);
            settings.set_view(1, ViewportLayoutSettings.View.Top);
            settings.set_view(2, ViewportLayoutSettings.View.Front);
            settings.set_view(3, ViewportLayoutSettings.View.Right);
            // Viewports 1 to 3 are fixed orthographic views: rotation off, zoom not locked and no
            // legend.
            foreach (int i in new int[] { 1, 2, 3 })
            {
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, i, true);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, i, false);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, i, false);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, i, false);
            }
            // Viewport 0 is the free perspective view, with rotation and the legend enabled.
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, 0, true);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, 0, true);
            return settings;
        }

        /// <summary>
        /// Factory for the layout with one large perspective viewport and three orthographic views
        /// beside it.
        /// </summary>
        public static ViewportLayoutSettings create_default_stacked_view()
        {
            var settings = new ViewportLayoutSettings();
            settings.display_name = "3 Stacked Views";
            settings.ID = EnumViewConverter.GetEnumFileLabel(ViewportLayoutType.OneLeftThreeRight);
            settings.layout = new Render.GridLayout(3, 2);
            // In a 3-by-2 grid, viewport 0 gets spans 3 and 1, so it covers all three positions of
            // its column, while viewports 1 to 3 each take one position of the other column.
            settings.layout.set_item(0, 0, 0, 3, 1);
            settings.layout.set_item(1, 0, 1, 1, 1);
            settings.layout.set_item(2, 1, 1, 1, 1);
            settings.layout.set_item(3, 2, 1, 1, 1);
            // The divider is moved to 2/3 before caching, so the cached ratios include that split.
            settings.layout.move_divider_v(0, 2.0 / 3.0);
            settings.layout.cache_original_divider_ratios();
            settings.set_view(0, ViewportLayoutSettings.View.Perspective);
            settings.set_view(1, ViewportLayoutSettings.View.Top);
            settings.set_view(2, ViewportLayoutSettings.View.Front);
            settings.set_view(3, ViewportLayoutSettings.View.Right);
            foreach (int i in new int[] { 1, 2, 3 })
            {
                // Same orthographic, non-rotating, legend-free treatment for viewports 1 to 3 as
                // in the 2x2 factory.
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, i, true);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, i, false);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, i, false);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, i, false);
            }
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, 0, true);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, 0, true);
            return settings;
        }

        /// <summary>
        /// Single top orthographic view with a legend. Unlike the other factories it sets no ID or
        /// layout type, and nothing in this class adds it to viewport_settings.
        /// </summary>
        public static ViewportLayoutSettings create_draw_mode_top_orthographic_single_view()
        {
            var settings = new ViewportLayoutSettings()
            {
                display_name = "",
                layout = new Render.GridLayout(1, 1)
            };
            settings.layout.set_item(0, 0, 0, 1, 1);
            settings.set_view(0, ViewportLayoutSettings.View.Top);

            // The only viewport is locked to orthographic with rotation off, but it still shows
            // the legend.
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, 0, true);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, 0, true);
            return settings;
        }

        /// <summary>
        /// Factory for the two-view split layout.
        /// </summary>
        public static ViewportLayoutSettings create_default_split_view()
        {
            var settings = new ViewportLayoutSettings()
            {
                display_name = "Split View",
                ID = EnumViewConverter.GetEnumFileLabel(ViewportLayoutType.HorizontalSplit),
                layout = new Render.GridLayout(1, 2)
            };
            // Viewport 1, the top view, takes position 0,0 and viewport 0 takes 0,1, so the
            // perspective view stays at index 0.
            settings.layout.set_item(1, 0, 0, 1, 1);
            settings.layout.set_item(0, 0, 1, 1, 1);
            settings.set_view(0, ViewportLayoutSettings.View.Perspective);
            settings.set_view(1, ViewportLayoutSettings.View.Top);

            // Viewport 1 is an orthographic top view without rotation or legend, while viewport 0
            // keeps both.
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, 1, true);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, 1, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, 1, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, 1, false);

            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, 0, true);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, 0, true);
            return settings;
        }

        /// <summary>
        /// Factory for the three-view layout: perspective on one side and top and right views on
        /// the other; no front view is included.
        /// </summary>
        public static ViewportLayoutSettings create_default_one_left_two_right_view()
        {
            var settings = new ViewportLayoutSettings();
            settings.display_name = "2 Stacked View";
            settings.ID =EnumViewConverter.GetEnumFileLabel(ViewportLayoutType.OneLeftTwoRight);
            settings.layout = new Render.GridLayout(2, 2);
            // In a 2-by-2 grid, viewport 0 gets spans 2 and 1, covering both positions of its
            // column, while viewports 1 and 2 take one position each.
            settings.layout.set_item(0, 0, 0, 2, 1);
            settings.layout.set_item(1, 0, 1, 1, 1);
            settings.layout.set_item(2, 1, 1, 1, 1);
            settings.set_view(0, ViewportLayoutSettings.View.Perspective);
            settings.set_view(1, ViewportLayoutSettings.View.Top);
            settings.set_view(2, ViewportLayoutSettings.View.Right);
            // Only viewports 1 and 2 exist beside the perspective view, so the loop covers just
            // those two.
            foreach (int i in new int[] { 1, 2 })
            {
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, i, true);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, i, false);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, i, false);
                settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, i, false);
            }
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, 0, true);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, 0, false);
            settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, 0, true);
            return settings;
        }
        #region Boilerplate
        /// <summary>
        /// Order matters: base defaults first, then the scalar settings, the layout list and the
        /// presets, because SelectedRenderPreset reads RenderPresets[0] after setup_render_presets
        /// rebuilds the list.
        /// </summary>
        public override void restore_defaults(bool program_defaults = false)
        {
            base.restore_defaults(program_defaults);

            // These go through the property setters, so each value that actually changes raises
            // PropertyChanged.
            d_coordinates = 2;
            d_queryValues = 2;
            trackball_rotation = true;
            highlight_on_mouseover = true;
            rotation_centre = RotationCentre.CursorLocation;
            rotation_speed = 1.0;
            rotation_key_step = 5.0;
            show_rotation_centre_symbol = false;
            // Writes the field directly, bypassing the setter, so a reset neither raises the
            // restart notice nor switches contour rendering off. This line and the next need
            // Application.Current to be an RFCApp.
            _isHardwareAccelerationEnabled = (Application.Current as RFCApp).HardwareAccelerationEnabledOnStartup;
            UseSimpleTransparency = (Application.Current as RFCApp).UseSimpleTransparency;

            // Replaces the layout list with fresh duplicates of the templates and selects index 0.
            to_default_viewport_settings();
            tool_tips_type = ToolTipType.ExpandedOnly;
            // Called with its default of clearing, so the list holds exactly the built-in presets
            // afterwards unless a derived override adds more.
            setup_render_presets();

            ViewportLayoutParams.restore_defaults();

            // Relies on setup_render_presets leaving the default preset first; an empty list would
            // throw here.
            SelectedRenderPreset = RenderPresets[0].GUID;
            // Set explicitly because the SelectedRenderPreset setter raises it only when the GUID
            // changes.
            RecreateRenderedPresetDropdown = true;

            // The polyline grid starts visible and every per-viewport grid starts hidden; all of
            // them use 5 and 1 for the tick spacing values.
            PolylineOverlayGridSettings.IsVisible = true;
            PolylineOverlayGridSettings.TicksBetweenMajors = 5;
            PolylineOverlayGridSettings.TicksBetweenMinors = 1;

            foreach (OverlayGridSettings settings in ViewportOverlayGridSettings)
            {
                settings.IsVisible = false;
                settings.TicksBetweenMajors = 5;
                settings.TicksBetweenMinors = 1;
            }
            // Also a direct field write, so the reset takes the app's current contour choice
            // without touching the restart flag.
            _useNewContourRenderingMethod = RFCApp.CurrentRFCApp.UseNewContouringMethod;

        }

		/// <summary>
		/// called when settings are reverted to program settings
		/// </summary>
		public void to_default_viewport_settings()
		{
			// The first call moves the selection to 0 while the old list is still present, raising
			// the change event if it was elsewhere. On a fresh object the list is empty, so this
			// call does nothing and the index stays -1.
			set_viewport_layout_setting(0);
            viewport_settings.ClearAndAddRange(get_default_viewport_layout_settings());
            // The second call covers the fresh case: with the new list filled, it turns -1 into 0
            // and raises the event. When the first call already set 0, it returns early.
            set_viewport_layout_setting(0);
        }

        /// <summary>
        /// Creates the default <see cref="RenderPresets"/> and adds them to the list, clearing the list first if requested.
        /// </summary>
        public virtual void setup_render_presets(bool clearPresets = true)
        {
            // With clearPresets false, the built-ins are appended after the existing entries, so
            // their GUIDs then appear twice in the list.
            if (clearPresets)
            {
                RenderPresets.Clear();
            }

            // All built-ins are marked not editable. RenderPresetsToXML writes only editable
            // presets, so these are recreated here rather than read back from XML.
            RenderPreset defaultPreset = new RenderPreset();
            defaultPreset.RenderParams.restore_defaults();
            defaultPreset.Name = "Default Preset";
            defaultPreset.IsEditable = false;
            defaultPreset.GUID = ThemeControl.PRESET_DEFAULT_ID;
            RenderPresets.Add(defaultPreset);

            // The toon preset starts from a new RenderPreset without calling restore_defaults. It
            // switches every light off, then turns Light1 back on.
            RenderPreset toonPreset = new RenderPreset();
            foreach (CADLightSettings setting in toonPreset.RenderParams.Lights)
            {
                setting.Active = false;
            }

            toonPreset.RenderParams.Light1.Active = true;
            // Shading mode off, with specular, shininess and saturation at 0 and brightness at
            // 0.5, on an opaque white background.
            toonPreset.RenderParams.MaterialShading.EnableShadingMode = false;
            toonPreset.RenderParams.MaterialShading.SpecularFactor = 0.0;
            toonPreset.RenderParams.MaterialShading.ShininessFactor = 0.0;
            toonPreset.RenderParams.MaterialShading.SaturationFactor = 0.0;
            toonPreset.RenderParams.MaterialShading.BrightnessFactor = 0.5;
            toonPreset.Name = "Toon Preset";
            toonPreset.GUID = ThemeControl.preset_toon_id;
            toonPreset.IsEditable = false;
            toonPreset.RenderParams.ViewportSettings.BackgroundColor = Color.FromArgb(255, 255, 255, 255);
            RenderPresets.Add(toonPreset);

            // Sunset: a stationary orange Light1 plus a moving dark red Light2, saturation lowered
            // by 0.5 and specular and shininess at 0.
            RenderPreset sunsetPreset = new RenderPreset();
            sunsetPreset.RenderParams.restore_defaults();
            sunsetPreset.Name = "Sunset Preset";
            sunsetPreset.GUID = ThemeControl.preset_sunset_id;
            sunsetPreset.IsEditable = false;
            sunsetPreset.RenderParams.Light1.Active = true;
            sunsetPreset.RenderParams.Light1.Stationary = true;
            sunsetPreset.RenderParams.Light1.Color = Color.FromArgb(255, 247, 150, 70);
            sunsetPreset.RenderParams.Light2.Active = true;
            sunsetPreset.RenderParams.Light2.Stationary = false;
            sunsetPreset.RenderParams.Light2.Color = Color.FromArgb(255, 135, 38, 00);
            sunsetPreset.RenderParams.MaterialShading.BrightnessFactor = 0.0;
            sunsetPreset.RenderParams.MaterialShading.SaturationFactor = -0.5;
            sunsetPreset.RenderParams.MaterialShading.SpecularFactor = 0.0;
            sunsetPreset.RenderParams.MaterialShading.ShininessFactor = 0.0;
            sunsetPreset.RenderParams.ViewportSettings.BackgroundColor = Color.FromArgb(255, 255, 255, 255);
            RenderPresets.Add(sunsetPreset);

            // Water colour: a stationary Light1, single-colour edges of thickness 5, shading mode
            // off, brightness 0.5 and saturation -0.6 on white.
            RenderPreset waterColorPreset = new RenderPreset();
            waterColorPreset.RenderParams.restore_defaults();
            waterColorPreset.Name = "Water Color Preset";
            waterColorPreset.IsEditable = false;
            waterColorPreset.GUID = ThemeControl.preset_water_color_id;
            waterColorPreset.RenderParams.Light1.Active = true;
            waterColorPreset.RenderParams.Light1.Stationary = true;
            waterColorPreset.RenderParams.EdgeSettings.EdgeThickness = 5;
            waterColorPreset.RenderParams.EdgeSettings.ShowEdges = true;
            waterColorPreset.RenderParams.EdgeSettings.SingleColorEdges = true;
            waterColorPreset.RenderParams.MaterialShading.EnableShadingMode = false;
            waterColorPreset.RenderParams.MaterialShading.BrightnessFactor = 0.5;
            waterColorPreset.RenderParams.MaterialShading.SaturationFactor = -0.6;
            waterColorPreset.RenderParams.ViewportSettings.BackgroundColor = Color.FromArgb(255, 255, 255, 255);
            RenderPresets.Add(waterColorPreset);

            // Dark: default render parameters with a dark grey opaque background.
            RenderPreset darkPreset = new RenderPreset();
            darkPreset.RenderParams.restore_defaults();
            darkPreset.Name = "Dark Preset";
            darkPreset.IsEditable = false;
            darkPreset.RenderParams.restore_defaults();
            darkPreset.GUID = ThemeControl.PRESET_DARK_ID;
            darkPreset.RenderParams.ViewportSettings.BackgroundColor = Color.FromArgb(255, 35, 35, 35);
            RenderPresets.Add(darkPreset);
        }

        /// <summary>
        /// Applies the selected Render Preset Theme to the viewport
        /// </summary>
        /// <param name="viewContext"></param>
        /// <param name="selectedPreset"></param>
        /// <param name="boundaryInfo"></param>
        public void applyRenderPresetTheme(CADViewContext viewContext, Guid selectedPreset, GeometryBoundaryInfo boundaryInfo)
        {
            // Find returns null for an unknown GUID, and the overload below then throws on
            // preset.RenderParams, so the GUID must already be in RenderPresets.
            RenderPreset preset = RenderPresets.Find(x => x.GUID == selectedPreset);
            applyRenderPresetTheme(viewContext, preset, boundaryInfo);
        }

        /// <summary>
        /// Applies the selected Render Preset Theme to the viewport
        /// </summary>
        /// <param name="viewContext"></param>
        /// <param name="preset"></param>
        /// <param name="boundaryInfo"></param>
        public void applyRenderPresetTheme(CADViewContext viewContext, RenderPreset preset, GeometryBoundaryInfo boundaryInfo)
        {
            // Every push step below reads ViewportLayoutParams, so it is loaded from the preset
            // first.
            ViewportLayoutParams.Copy(preset.RenderParams);

            // Lights are pushed first, then setShadedMode adjusts lights 4 to 6 and the shading
            // factors in ViewportLayoutParams, then edges and backgrounds are pushed.
            setPropertiesToLightSettings(viewContext, boundaryInfo);
            setShadedMode();
            setPropertiesToEdgeSettings(viewContext);
            setPropertiesToViewportSettings(viewContext);

            // The GUID is recorded after the settings are applied; if it differs, the dropdown is
            // flagged for rebuilding.
            SelectedRenderPreset = preset.GUID;

            // Runs after every setting is in place on the layout.
            viewContext.InvalidateViewports();
        }
        /// <summary>
        /// Adds a preset with RenderPreset's constructor defaults and returns it for the caller to
        /// fill in. Its GUID and IsEditable come from that constructor.
        /// </summary>
        public RenderPreset addRenderPresetTheme()
        {
            RenderPreset preset = new RenderPreset();
            RenderPresets.Add(preset);
            return preset;
        }
        public void RenderPresetsFromXML(XObjectElement xml_element, bool override_existing = false)
        {
            // A missing SelectedPreset keeps the current selection. Text that is not a GUID makes
            // Guid.Parse throw before any preset is read.
            Guid selected = Guid.Parse(xml_element.Item("SelectedPreset", SelectedRenderPreset.ToString()));
            SelectedRenderPreset = selected;
            foreach (XElement element in xml_element.Elements("Preset"))
            {
                XObjectElement el = new XObjectElement(element);
                RenderPreset fresh = new RenderPreset();
                fresh.fromXML(el);
                // Presets are matched by GUID. A new GUID is appended; a known one is skipped
                // unless override_existing is set, in which case its settings are copied onto the
                // existing object in the list.
                if (!RenderPresets.Exists(x => x.GUID == fresh.GUID))
                {
                    RenderPresets.Add(fresh);
                }
                else if (override_existing)
                {
                    RenderPreset existing = RenderPresets.Find(x => x.GUID == fresh.GUID);
                    int index = RenderPresets.IndexOf(existing);
                    RenderPresets[index].CopySettings(fresh);
                }
            }
        }

        /// <summary>
        /// Writes the selected GUID and the editable presets under child elements named Preset,
        /// which RenderPresetsFromXML reads back.
        /// </summary>
        public void RenderPresetsToXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            xml_element.Item("SelectedPreset", SelectedRenderPreset.ToString());
            foreach (var preset in RenderPresets)
            {
                // Only editable presets are written. The selected GUID is written even when it
                // names a built-in, which setup_render_presets recreates.
                if (preset.IsEditable)
                {
                    XObjectElement tempElement = new XObjectElement("Preset", typeof(RenderPreset));
                    preset.toXML(tempElement, xDoc);
                    xml_element.Add(tempElement);
                }
            }
        }

        #region DisplaySettingsDictionary
        public override void displaySettingsFromDictionary()
        {
            base.displaySettingsFromDictionary();
            // Nothing is read when DisplaySettingsMap is null.
            if (DisplaySettingsMap != null)
            {
                object value;
                if (DisplaySettingsMap.TryGetValue("d_coordinates", out value))
                {
                    // TryParse writes its out argument even on failure, so a non-numeric or
                    // non-string value sets the field to 0. These direct field writes raise no
                    // PropertyChanged.
                    int.TryParse(value as string, out _d_coordinates);
                }

                // set checks
                int qValues;
                // d_queryValues is handled differently: it goes through the setter, and only after
                // a successful parse, so a bad value keeps the current number.
                if (DisplaySettingsMap.TryGetValue("d_queryValues", out value) && int.TryParse(value as string, out qValues))
                    d_queryValues = qValues;

                if (DisplaySettingsMap.TryGetValue("trackball_rotation", out value))
                {
                    // A bad or non-string value sets the flag to false through the out argument.
                    bool.TryParse(value as string, out _trackball_rotation);
                }

                if (DisplaySettingsMap.TryGetValue("highlight_on_mouseover", out value))
                {
                    bool.TryParse(value as string, out _highlight_on_mouseover);
                }

                if (DisplaySettingsMap.TryGetValue("tool_tip_type", out value))
                {
                    // The key is tool_tip_type, matching displaySettingsToDictionary. The value is
                    // converted back from its file label.
                    tool_tips_type = (ToolTipType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(ToolTipType), value as string);
                }

                //rotation settings
                object result;
                if (DisplaySettingsMap.TryGetValue("rotation_centre", out result))
                {
                    // Goes through the setter, so a change raises PropertyChanged, unlike the
                    // field writes around it.
                    rotation_centre = (RotationCentre)EnumViewConverter.GetEnumValueFromFileLabel(typeof(RotationCentre), result as string);
                }

                if (DisplaySettingsMap.TryGetValue("rotation_speed", out result))
                {
                    // A failed parse sets the speed, and below it the key step, to 0.0 through the
                    // out argument.
                    Double.TryParse(result as String, out _rotation_speed);
                }

                if (DisplaySettingsMap.TryGetValue("rotation_key_step", out result))
                {
                    Double.TryParse(result as String, out _rotation_key_step);
                }

                if (DisplaySettingsMap.TryGetValue("show_rotation_centre_symbol", out result))
                {
                    // A bad value sets the flag to false without raising a change.
                    Boolean.TryParse(result as String, out _show_rotation_centre_symbol);
                }
            }
        }

        public override void displaySettingsToDictionary()
        {
            base.displaySettingsToDictionary();
            // Nothing is written when DisplaySettingsMap is null.
            if (DisplaySettingsMap != null)
            {
                // Every value is written as a string, the form displaySettingsFromDictionary
                // parses.
                DisplaySettingsMap["d_coordinates"] = d_coordinates.ToString();
                // set checks
                DisplaySettingsMap["d_queryValues"] = d_queryValues.ToString();

                // bool.ToString gives True or False, which bool.TryParse on the reading side
                // accepts.
                DisplaySettingsMap["trackball_rotation"] = trackball_rotation.ToString();
                DisplaySettingsMap["highlight_on_mouseover"] = highlight_on_mouseover.ToString();
                DisplaySettingsMap["tool_tip_type"] = EnumViewConverter.GetEnumFileLabel(tool_tips_type);

                //rotation settings
                DisplaySettingsMap["rotation_centre"] = EnumViewConverter.GetEnumFileLabel(rotation_centre);
                DisplaySettingsMap["rotation_speed"] = rotation_speed.ToString();
                DisplaySettingsMap["rotation_key_step"] = rotation_key_step.ToString();
                DisplaySettingsMap["show_rotation_centre_symbol"] = show_rotation_centre_symbol.ToString();
            }
        }
        #endregion

        #region Project/Preferences Methods

        public virtual void setPropertiesFromProject(CADProjectViewContext viewContext)
        {
            //rotation settings
            this.trackball_rotation = true;
            this.highlight_on_mouseover = true;
            // Reads the workspace's current RotateSettings. Workspace.This must be a
            // CAD3DWorkspace, or the cast yields null and this line throws.
            devDept.Eyeshot.RotateSettings rotateSettings = (Workspace.This as CAD3DWorkspace).RotationSettings;
            this.trackball_rotation = (rotateSettings.RotationMode == devDept.Eyeshot.rotationType.Trackball);
            // Eyeshot's CursorLocation and Point centres both become CursorLocation,
            // ViewportCenter becomes ViewportCentre, and any other centre type also becomes
            // CursorLocation.
            this.rotation_centre = (rotateSettings.RotationCenter == devDept.Eyeshot.rotationCenterType.CursorLocation ?
                RotationCentre.CursorLocation :
                (rotateSettings.RotationCenter == devDept.Eyeshot.rotationCenterType.Point ?
                RotationCentre.CursorLocation :
                (rotateSettings.RotationCenter == devDept.Eyeshot.rotationCenterType.ViewportCenter ?
                RotationCentre.ViewportCentre : RotationCentre.CursorLocation)));
            this.rotation_speed = rotateSettings.Speed;
            this.rotation_key_step = rotateSettings.KeysStep;
            this.show_rotation_centre_symbol = rotateSettings.ShowCenter;

            //performance settings
            UseSimpleTransparency = (RFCApp.CurrentRFCApp.UseSimpleTransparency);

            // Lights, edges and background are copied from the live viewport into
            // ViewportLayoutParams. Lights use the project's geometry boundaries to normalise
            // their positions.
            setLightSettingsFromProject(viewContext, ViewportLayoutParams, viewContext.GetGeometryBoundaries());
            setEdgeSettingsFromProject(viewContext.CADViewContext);
            setViewportSettingsFromProject(viewContext.CADViewContext);
        }

        public virtual void setLightSettingsFromProject(CADProjectViewContext viewContext, ViewportLayoutParameters layoutParams, GeometryBoundaryInfo boundaryInfo)
        {
            var layout = viewContext.ViewportLayout;
            // Returns without reading when there is no layout, no model centre, or no geometry
            // graph or bounding box.
            if (layout == null || boundaryInfo.ModelCenter == null)
                return;
            var graph = viewContext.CADProject.GeomGraph;
            if (graph == null || graph.BoxMax == null || graph.BoxMin == null)
                return;
            var light_bounds_min = boundaryInfo.light_bounds_min;
            var x = boundaryInfo.x_length;
            var y = boundaryInfo.y_length;
            var z = boundaryInfo.z_length;
            var center = boundaryInfo.ModelCenter;
            // Exactly eight lights are mapped, through EyeshotLightSettingsFromIndex for indices 0
            // to 7.
            for (int i = 0; i < 8; i++)
            {
                var light = layoutParams.Lights[i];
                var eyeshot_light = EyeshotLightSettingsFromIndex(i, layout);
                light.Active = eyeshot_light.Active;
                light.Type = eyeshot_light.Type;
                light.Stationary = eyeshot_light.Stationary;

                // The System.Drawing colour is rebuilt as a WPF colour channel by channel, alpha
                // included.
                light.Color = Color.FromArgb(eyeshot_light.Color.A, eyeshot_light.Color.R, eyeshot_light.Color.G, eyeshot_light.Color.B);
                var eyeshot_position = eyeshot_light.Position;
                // Positions are stored as fractions of the light bounds, rounded to two decimals.
                // With light_bounds_min.X = 10, x_length = 20 and a light at X = 25, the stored X
                // is (25 - 10) / 20 = 0.75. A zero length gives an infinite or NaN coordinate.
                light.Position = new devDept.Geometry.Point3D()
                {
                    X = Math.Round((eyeshot_light.Position.X - light_bounds_min.X) / x, 2),
                    Y = Math.Round((eyeshot_light.Position.Y - light_bounds_min.Y) / y, 2),
                    Z = Math.Round((eyeshot_light.Position.Z - light_bounds_min.Z) / z, 2)
                };

                // The direction is recomputed to point from the light towards the model centre;
                // the viewport light's own direction is not read.
                light.Direction = new devDept.Geometry.Vector3D(
                    center.X - eyeshot_position.X,
                    center.Y - eyeshot_position.Y,
                    center.Z - eyeshot_position.Z);
            }
        }

        public virtual void setEdgeSettingsFromProject(CADViewContext viewContext)
        {
            var layout = viewContext.ViewportLayout;
            // This method reads ViewportLayout.Rendered without a null check, unlike
            // setPropertiesToEdgeSettings, so the context needs a layout.
            ViewportLayoutParams.EdgeSettings.ShowEdges = layout.Rendered.ShowEdges;
            ViewportLayoutParams.EdgeSettings.EdgeThickness = layout.Rendered.EdgeThickness;
            ViewportLayoutParams.EdgeSettings.Color = System.Windows.Media.Color.FromArgb(
                layout.Rendered.EdgeColor.A,
                layout.Rendered.EdgeColor.R,
                layout.Rendered.EdgeColor.G,
                layout.Rendered.EdgeColor.B);
            // True only for SingleColor; any other colour method reads as false and is written
            // back as EntityColor.
            ViewportLayoutParams.EdgeSettings.SingleColorEdges = layout.Rendered.EdgeColorMethod == devDept.Eyeshot.edgeColorMethodType.SingleColor;
        }

        public virtual void setViewportSettingsFromProject(CADViewContext viewContext)
        {
            var layout = viewContext.ViewportLayout;
			// Only the intermediate background colour of the active viewport is read. The writing
			// side sets that one colour as top, intermediate and bottom on every viewport.
			ViewportLayoutParams.ViewportSettings.BackgroundColor = ColourManagement.ConvertColour(viewContext.ViewportLayout.ActiveViewport.Background.IntermediateColor);
            // Mirrors the layout's simple_drawing_enabled; setPropertiesToProject writes it back.
            ViewportLayoutParams.skip_transparency_sorting = layout.simple_drawing_enabled;
        }

        public virtual void setPropertiesToProject(CADProjectViewContext projectViewContext, bool update_viewportSelection = true)
        {
            (projectViewContext.CAD3DProject).SetFormatString("d_coordinates", d_coordinates);
            (projectViewContext.CAD3DProject).SetFormatString("d_queryValue", d_queryValues);

            // Lights, edges and backgrounds are pushed to the viewport before the rotation
            // settings are replaced.
            setRenderPropertiesToProject(projectViewContext.CADViewContext, projectViewContext.GetGeometryBoundaries());

            //rotation settings
            devDept.Eyeshot.RotateSettings rotateSetting = new devDept.Eyeshot.RotateSettings();
            // True maps to Trackball and false to Turntable. Any rotation centre other than the
            // two named ones maps to CursorLocation. A new RotateSettings object is built and
            // assigned to the workspace as a whole.
            rotateSetting.RotationMode = (this.trackball_rotation ? devDept.Eyeshot.rotationType.Trackball : devDept.Eyeshot.rotationType.Turntable);
            rotateSetting.RotationCenter = (this.rotation_centre == RotationCentre.CursorLocation ?
                devDept.Eyeshot.rotationCenterType.CursorLocation :
                (this.rotation_centre == RotationCentre.ViewportCentre ?
                devDept.Eyeshot.rotationCenterType.ViewportCenter : devDept.Eyeshot.rotationCenterType.CursorLocation));
            rotateSetting.Speed = this.rotation_speed;
            rotateSetting.KeysStep = this.rotation_key_step;
            rotateSetting.ShowCenter = this.show_rotation_centre_symbol;
            (Workspace.This as CAD3DWorkspace).RotationSettings = rotateSetting;

            //performance settings
            var layout = projectViewContext.CADViewContext.ViewportLayout;
            // The transparency choice is stored on the app even when there is no layout; the
            // layout receives it only when present.
            RFCApp.CurrentRFCApp.UseSimpleTransparency = UseSimpleTransparency;
            if (layout != null)
            {
                layout.useSimpleTransparency = UseSimpleTransparency;
                layout.simple_drawing_enabled = ViewportLayoutParams.skip_transparency_sorting;
            }

            (projectViewContext.CAD3DProject).SetFormatString("d_coordinates", d_coordinates);
        }

        /// <summary>
        /// Pushes lights, edges and backgrounds in that order, without the setShadedMode step that
        /// applyRenderPresetTheme runs.
        /// </summary>
        public void setRenderPropertiesToProject(CADViewContext viewContext, GeometryBoundaryInfo boundaryInfo)
        {
            setPropertiesToLightSettings(viewContext, boundaryInfo);
            setPropertiesToEdgeSettings(viewContext);
            setPropertiesToViewportSettings(viewContext);
        }

        public void setPropertiesToLightSettings(CADViewContext viewContext, GeometryBoundaryInfo boundary_info)
        {
            var layout = viewContext.ViewportLayout;
            // Returns when there is no layout or model centre. Unlike the reading side, the
            // geometry graph is not checked.
            if (layout == null || boundary_info.ModelCenter == null)
                return;
            var light_bounds_min = boundary_info.light_bounds_min;
            var x = boundary_info.x_length;
            var y = boundary_info.y_length;
            var z = boundary_info.z_length;
            var center = boundary_info.ModelCenter;
            for (int i = 0; i < 8; i++)
            {
                var light = ViewportLayoutParams.Lights[i];
                var eyeshot_light = EyeshotLightSettingsFromIndex(i, layout);
                eyeshot_light.Active = light.Active;
                eyeshot_light.Type = light.Type;
                eyeshot_light.Stationary = light.Stationary;
                // WPF colour converted back to System.Drawing, alpha included.
                eyeshot_light.Color = System.Drawing.Color.FromArgb(light.Color.A, light.Color.R, light.Color.G, light.Color.B);
                var l_position = light.Position;
                // Inverse of the normalisation in setLightSettingsFromProject. With
                // light_bounds_min.X = 10, x_length = 20 and a stored X of 0.75, the position is
                // 10 + 20 × 0.75 = 25.
                var new_position = light_bounds_min + new devDept.Geometry.Point3D(x * l_position.X, y * l_position.Y, z * l_position.Z);
                var new_direction = new devDept.Geometry.Vector3D(center.X - new_position.X, center.Y - new_position.Y, center.Z - new_position.Z);
                // Both values are zero when, for example, the stored position is 0,0,0, the bounds
                // start at the origin and the model centre is the origin too. The fixed fallback
                // position (0, 0, 1) and direction (1, 1, -1) are then used.
                if (new_position == devDept.Geometry.Point3D.Origin && new_direction == devDept.Geometry.Point3D.Origin.AsVector)
                {
                    //cannot have all 0 settings, so make some default ones
                    new_position = new devDept.Geometry.Point3D(0.0, 0.0, 1.0);
                    new_direction = new devDept.Geometry.Vector3D(1.0, 1.0, -1.0);
                }
                // Directional lights receive both position and direction, and point lights only
                // position. Any other type keeps its previous position and direction in the
                // viewport.
                switch (light.Type)
                {
                    case devDept.Graphics.lightType.Directional:
                        eyeshot_light.Position = new_position;
                        eyeshot_light.Direction = new_direction;
                        break;
                    case devDept.Graphics.lightType.Point:
                        eyeshot_light.Position = new_position;
                        break;
                }
            }
        }

        public void setPropertiesToEdgeSettings(CADViewContext viewContext)
        {
            // A null context or layout leaves the viewport untouched.
            if (viewContext?.ViewportLayout == null)
                return;
            viewContext.ViewportLayout.Rendered.ShowEdges = ViewportLayoutParams.EdgeSettings.ShowEdges;
            viewContext.ViewportLayout.Rendered.EdgeThickness = ViewportLayoutParams.EdgeSettings.EdgeThickness;
            viewContext.ViewportLayout.Rendered.EdgeColor = System.Drawing.Color.FromArgb(
                ViewportLayoutParams.EdgeSettings.Color.A,
                ViewportLayoutParams.EdgeSettings.Color.R,
                ViewportLayoutParams.EdgeSettings.Color.G,
                ViewportLayoutParams.EdgeSettings.Color.B);
            // SingleColorEdges true selects SingleColor and false selects EntityColor. The
            // show-during-manipulation flag is copied as well.
            viewContext.ViewportLayout.Rendered.EdgeColorMethod = ViewportLayoutParams.EdgeSettings.SingleColorEdges ? devDept.Eyeshot.edgeColorMethodType.SingleColor : devDept.Eyeshot.edgeColorMethodType.EntityColor;
            viewContext.ViewportLayout.ShowEdgesDuringManipulation = ViewportLayoutParams.EdgeSettings.ShowEdgesDuringViewportManipulation;
        }

        public void setPropertiesToViewportSettings(CADViewContext viewContext)
        {
			if (viewContext == null)
				return;
			// Iterates NumOfViewports. A missing layout or viewport entry is skipped, and the
			// global transparency below is still set.
			for (int i = 0; i < viewContext.NumOfViewports; i++) {
				var viewport = viewContext.ViewportLayout?.Viewports[i];
				if (viewport != null) {
                    var background = viewport.Background;
					// The same converted background colour goes to all three gradient slots, so
					// the background is uniform.
					background.BottomColor = ColourManagement.ConvertColour(this.ViewportLayoutParams.ViewportSettings.BackgroundColor);
					background.IntermediateColor = ColourManagement.ConvertColour(this.ViewportLayoutParams.ViewportSettings.BackgroundColor);
					background.TopColor = ColourManagement.ConvertColour(this.ViewportLayoutParams.ViewportSettings.BackgroundColor);
                }
			}
			// Applied even when no viewport was updated in the loop.
			viewContext.GlobalDefaultTransparency = ViewportLayoutParams.ViewportSettings.DefaultGeometryTransparency;
		}

		/// <summary>
		/// This method will set the shaded mode of the viewport properly.
		/// </summary>
		public void setShadedMode()
        {
            // Both branches edit only ViewportLayoutParams; the change reaches the viewport when
            // lights are next pushed.
            if (ViewportLayoutParams.MaterialShading.EnableShadingMode == true)
                SetDiffuseShadedMode();
            else
                SetFlatShadedMode();
        }

        /// <summary>
        /// This method will set the shaded mode to be diffused
        /// </summary>
        protected void SetDiffuseShadedMode()
        {
            // Diffuse mode turns lights 4 to 6 off and leaves the shading factors as they are.
            ViewportLayoutParams.Light4.Active = false;
            ViewportLayoutParams.Light5.Active = false;
            ViewportLayoutParams.Light6.Active = false;
        }

        /// <summary>
        /// This method will set the shadded mode to be flat
        /// </summary>
        protected void SetFlatShadedMode()
        {
            // Flat mode turns lights 4 to 6 on and zeroes specular and shininess.
            ViewportLayoutParams.Light4.Active = true;
            ViewportLayoutParams.Light5.Active = true;
            ViewportLayoutParams.Light6.Active = true;

            ViewportLayoutParams.MaterialShading.SpecularFactor = 0.0;
            ViewportLayoutParams.MaterialShading.ShininessFactor = 0.0;
        }

        /// <summary>
        /// Maps 0 to 7 onto Light1 to Light8. Any other index returns null, and the callers here
        /// loop over 0 to 7 only.
        /// </summary>
        public static devDept.Eyeshot.LightSettings EyeshotLightSettingsFromIndex(int i, Render.BaseViewportLayout layout)
        {
            switch (i)
            {
                case 0: return layout.Light1;
                case 1: return layout.Light2;
                case 2: return layout.Light3;
                case 3: return layout.Light4;
                case 4: return layout.Light5;
                case 5: return layout.Light6;
                case 6: return layout.Light7;
                case 7: return layout.Light8;
            }
            return null;
        }

        #endregion
        ///
        /// copy function
        ///
        public override void Copy(DisplaySettings sc)
        {
            // sc must be a CADDisplaySettings: otherwise the as cast gives null and the first read
            // throws. Values go through the property setters, so changes raise PropertyChanged.
            base.Copy(sc);

            CADDisplaySettings cadDisp = sc as CADDisplaySettings;
            d_coordinates = cadDisp.d_coordinates;
            d_queryValues = cadDisp.d_queryValues;
            trackball_rotation = cadDisp.trackball_rotation;
            highlight_on_mouseover = cadDisp.highlight_on_mouseover;
            rotation_centre = cadDisp.rotation_centre;
            rotation_key_step = cadDisp.rotation_key_step;
            rotation_speed = cadDisp.rotation_speed;
            show_rotation_centre_symbol = cadDisp.show_rotation_centre_symbol;

            tool_tips_type = cadDisp.tool_tips_type;

            // The selected GUID and the staged render parameters are copied; the preset list
            // itself is not.
            SelectedRenderPreset = cadDisp.SelectedRenderPreset;
            ViewportLayoutParams.Copy(cadDisp.ViewportLayoutParams);

            // Layouts are duplicated so the two instances share no layout objects. The selection
            // index is not copied and is clamped only when the current layout is read.
            viewport_settings.ClearAndAddRange(cadDisp.viewport_settings.Select(s => (s.Item1.duplicate(), s.Item2)));

            PolylineOverlayGridSettings.Copy(cadDisp.PolylineOverlayGridSettings);

            // Copies element by element into the existing grid objects, walking this instance's
            // array length.
            for (int i = 0; i < ViewportOverlayGridSettings.Length; i++)
            {
                ViewportOverlayGridSettings[i].Copy(cadDisp.ViewportOverlayGridSettings[i]);
            }
        }

        #region XML I/O
        /// <summary>
        /// Opens an XML element to assign variables.
        /// </summary>
        /// <param name="xElement"></param>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Each key falls back to the current value, so a missing entry leaves that setting as
            // it was.
            d_coordinates = xElement.Item("d_coordinates", d_coordinates);
            d_queryValues = xElement.Item("d_queryValues", d_queryValues);
            trackball_rotation = xElement.Item("trackball_rotation", trackball_rotation);
            highlight_on_mouseover = xElement.Item("highlight_on_mouseover", highlight_on_mouseover);
            tool_tips_type = xElement.Item("tool_tip_type", tool_tips_type);

            rotation_centre = xElement.Item("rotation_centre", rotation_centre);
            rotation_speed = xElement.Item("rotation_speed", rotation_speed);
            rotation_key_step = xElement.Item("rotation_key_step", rotation_key_step);
            show_rotation_centre_symbol = xElement.Item("show_rotation_centre_symbol", show_rotation_centre_symbol);

            // The layout list is read after the scalar settings.
            viewport_layout_settings_from_xml(xElement);
        }

        /// <summary>
        /// Creates an element to store variables.
        /// </summary>
        /// <param name="xElement"></param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Keys match those read in fromXML, including tool_tip_type for tool_tips_type.
            xElement.Item("d_coordinates", d_coordinates);
            xElement.Item("d_queryValues", d_queryValues);
            xElement.Item("trackball_rotation", trackball_rotation);
            xElement.Item("highlight_on_mouseover", highlight_on_mouseover);
            xElement.Item("tool_tip_type", tool_tips_type);

            xElement.Item("rotation_centre", rotation_centre);
            xElement.Item("rotation_speed", rotation_speed);
            xElement.Item("rotation_key_step", rotation_key_step);
            xElement.Item("show_rotation_centre_symbol", show_rotation_centre_symbol);

            // Writes every layout, built-ins included, though the reader rebuilds only UserDefined
            // entries from the file.
            viewport_layout_settings_to_xml(xElement);

            return xElement;
        }

        public void viewport_layout_settings_from_xml(XObjectElement element)
        {
            // A missing viewport_settings.count, or a count of 0, leaves the layouts and the
            // selection untouched.
            int count = element.Item("viewport_settings.count", 0);
            if (count == 0)
                return;
            int selected_index = element.Item("viewport_settings.selected_index", 0);
            // The new list starts with the in-memory entries that are not UserDefined, reused as
            // they are, so saved user layouts replace the current user layouts while built-ins
            // stay.
            var list = new List<(ViewportLayoutSettings, ViewportLayoutType)>();
            // keep the built-in layouts; user defined layouts are read from the element
            for (int i = 0; i < viewport_settings.Count; i++)
            {
                if (viewport_settings[i].Item2 != ViewportLayoutType.UserDefined)
                    list.Add(viewport_settings[i]);
            }
            for (int i = 0; i < count; i++)
            {
                int viewport_count = element.Item($"viewport_settings.{i}.viewport_count", 0);
                // Entries claiming more than 5 or fewer than 1 viewports are skipped entirely.
                if (viewport_count > 5 || viewport_count <= 0)
                    continue;
                var settings = ViewportLayoutSettings.Default();
                // A missing type is read as UserDefined.
                var type = element.Item($"viewport_settings.{i}.type", ViewportLayoutType.UserDefined);

                #region temporary fix for deleted viewport
                // Non-UserDefined entries in the file are skipped because the built-ins were
                // already taken from memory.
                if (type != ViewportLayoutType.UserDefined)
                    continue;
                #endregion

                // Added to the list before its fields are filled; the rest of the loop fills in
                // the same settings object.
                list.Add((settings, type));
                settings.display_name = element.Item($"viewport_settings.{i}.display_name", "");
                // A missing ID gets a fresh GUID string, so that layout's ID changes on each load
                // until it is saved with one.
                settings.ID = element.Item($"viewport_settings.{i}.ID", Guid.NewGuid().ToString());

                // Without layout bytes, the layout from ViewportLayoutSettings.Default() is kept.
                var layout_data = element.Item($"viewport_settings.{i}.layout", (byte[])null);
                if (layout_data != null)
                    settings.layout.deserialize(layout_data);

                // Defaults for missing per-viewport keys are: rotation enabled, not orthographic,
                // zoom not locked, no legend and a perspective view.
                for (int k = 0; k < viewport_count; k++)
                {
                    settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, k, element.Item($"viewport_settings.{i}.{k}.rotation_enabled", true));
                    settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, k, element.Item($"viewport_settings.{i}.{k}.orthographic", false));
                    settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, k, element.Item($"viewport_settings.{i}.{k}.zoom_locked", false));
                    settings.set_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, k, element.Item($"viewport_settings.{i}.{k}.show_legend", false));
                    settings.set_view(k, element.Item($"viewport_settings.{i}.{k}.view", ViewportLayoutSettings.View.Perspective));
                }
            }
            // Nothing is replaced if neither memory nor the file supplied any entry.
            if (list?.Empty() ?? true)
                return;
            // The list is replaced in one call, and a notification is forced afterwards.
            viewport_settings.ClearAndAddRange(list);
            viewport_settings.ForceNotification();
            // The saved index is applied by position to the rebuilt list and clamped. With 2
            // entries, a saved 5 selects index 1.
            set_viewport_layout_setting(selected_index);
        }

		public void viewport_layout_settings_to_xml(XObjectElement element)
        {
            // The count and selected index cover all entries. Each entry uses keys under
            // viewport_settings.{i} and per-viewport keys under viewport_settings.{i}.{k}, the
            // same keys the reader uses.
            element.Item("viewport_settings.count", viewport_settings.Count);
            element.Item("viewport_settings.selected_index", get_current_viewport_layout_settings_index());
            for (int i = 0; i < viewport_settings.Count; i++)
            {
                var setting = viewport_settings[i];
                // The type decides on reading whether the entry is rebuilt from the file or
                // skipped.
                element.Item($"viewport_settings.{i}.type", setting.Item2);
                element.Item($"viewport_settings.{i}.display_name", setting.Item1.display_name);
                element.Item($"viewport_settings.{i}.ID", setting.Item1.ID);
                // The reader checks this count against the range 1 to 5 and uses it to bound its
                // per-viewport loop.
                element.Item($"viewport_settings.{i}.viewport_count", setting.Item1.get_viewport_count());
                // Layout geometry is stored as the bytes from serialize, which the reader passes
                // to deserialize.
                element.Item($"viewport_settings.{i}.layout", setting.Item1.layout.serialize());

                for (int k = 0; k < setting.Item1.get_viewport_count(); k++)
                {
                    element.Item($"viewport_settings.{i}.{k}.rotation_enabled", setting.Item1.get_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, k));
                    element.Item($"viewport_settings.{i}.{k}.orthographic", setting.Item1.get_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, k));
                    element.Item($"viewport_settings.{i}.{k}.zoom_locked", setting.Item1.get_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, k));
                    element.Item($"viewport_settings.{i}.{k}.show_legend", setting.Item1.get_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, k));
                    element.Item($"viewport_settings.{i}.{k}.view", setting.Item1.get_view(k));
                }
            }

        }

        #endregion
        #endregion
    }
}
