/*
 * Backs a panel for editing viewport layout presets against a live preview. The constructor
 * duplicates the model's preset list into _settings_copy, records the first
 * permanent_viewport_count entries as fixed presets in _permanent_settings, and builds a
 * five-viewport preview layout showing a mesh loaded from an OBJ resource. Changing
 * SelectedSettingsIndex rebinds the preview's settings listener, allows splitting and resizing
 * only for non-fixed presets, and reloads the per-viewport check boxes. Clicking a viewport
 * selects it through SelectViewportAction, and check-box changes are written into the selected
 * preset for that viewport. Edits stay in the copy until the apply command pushes fresh duplicates
 * into the model, and sync_copy_settings_with_model_settings discards them by re-reading the
 * model.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using Eyeshot3DView;
using GeneralLib;
using LORRAVIA.UserInterface;
using LORRAVIA.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Linq;
using LORRAVIA.GenericViewModel;
using DevExpress.Xpf.Docking.Base;
using static LORRAVIA.ViewportLayoutSettings;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using static Render.ViewportLayoutActionList;
using Render;
using static Render.BaseViewportLayout;
using System.Drawing;

namespace LORRAVIA.ViewModel
{
    public class ViewportLayoutCustomizationViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Formatted with the 1-based viewport number, so viewport index 0 shows as "Viewport: 1",
        /// matching the #n overlay labels.
        /// </summary>
        public const string SelectedViewportLabelFormat = "Viewport: {0}";
        public const string NoViewportSelectedLabel = "<No viewport selected>";

        /// <summary>
        /// Status texts that _update_action_text picks from what lies under the mouse: the divider
        /// pair when a divider is hit, the viewport pair otherwise.
        /// </summary>
        public const string DividerLeftMouseClickText = "Resize viewports";
        public const string DividerRightMouseClickText = "Join viewports";
        public const string ViewportLeftMouseClickText = "Select viewport";
        public const string ViewportRightMouseClickText = "Split viewports";

        // model stuffs from the application
        private CADDisplaySettings _display_settings;

        // user interface
        private RelayCommand _apply_viewport_layout_settings_command;

        /// <summary>
        /// Keyed by position in _settings_copy; keys 0 to permanent_viewport_count - 1 mark presets
        /// that cannot be renamed, deleted, split or resized. Values start as null, and the
        /// constructor replaces each with a duplicate of that preset as first loaded, which the
        /// reset command copies back. New presets are appended and only non-key positions can be
        /// deleted, so the key positions keep pointing at the same presets while edits are made.
        /// </summary>
        public readonly Dictionary<int, ViewportLayoutSettings> _permanent_settings =
            new Dictionary<int, ViewportLayoutSettings>();

        private RelayCommand _create_viewport_layout_setting_command;
        private RelayCommand _delete_viewport_layout_setting_command;
        private RelayCommand _to_default_viewport_layout_setting_command;
        private RelayCommand _edit_display_name_command;

        /// <summary>
        /// Holds the same ViewportLayoutSettings objects as _settings_copy, without the layout
        /// type, so the combo box can bind to them; _rebuild_viewport_settings_combo repopulates it
        /// whenever _settings_copy changes.
        /// </summary>
        private readonly ObservableCollection<ViewportLayoutSettings> _settings_list =
            new ObservableCollection<ViewportLayoutSettings>();

        /// <summary>
        /// Position in the Views name array; the write handler casts it straight to View.
        /// </summary>
        private int _selected_view_index = -1;

        private bool _views_combo_enabled;

        /// <summary>
        /// Position in both _settings_copy and SettingsList; every reassignment clamps it to Count
        /// - 1, so it becomes -1 when the list is empty.
        /// </summary>
        private int _selected_settings_index;

        // String shown on the "Customize Viewport Layout" panel to indicate for which viewport the panel is applying to
        private string _current_selected_viewport_label = "Hello world";

        // Viewport layout action text for the left and right mouse buttons
        private string _current_left_click_action_text = "";
        private string _current_right_click_action_text = "";

        // per-viewport settings
        private bool _viewport_is_orthographic_checked;
        /// <summary>
        /// Each per-viewport option has a Checked value, mirrored to and from the selected preset,
        /// and an Enabled value that is true only while a viewport is selected in the preview.
        /// </summary>
        private bool _viewport_is_orthographic_enabled;

        private bool _viewport_rotation_enabled_checked;
        private bool _viewport_rotation_enabled_enabled;

        private bool _viewport_lock_zoom_checked;
        private bool _viewport_lock_zoom_enabled;

        private bool _viewport_show_legend_checked;
        private bool _viewport_show_legend_enabled;


        // model stuffs that will be edited given "Apply" is pressed
        private ObservableCollection<(ViewportLayoutSettings, 
            CADDisplaySettings.ViewportLayoutType)> _settings_copy;

        // ui stuffs
        private BaseViewportLayout _layout;
        /// <summary>
        /// Hosts the Windows Forms preview layout inside the WPF panel; the layout becomes its
        /// child only once the host has loaded.
        /// </summary>
        private WindowsFormsHost _viewport_layout_host;

        public RelayCommand ApplyViewportLayoutSettingsCommand
        {
            get
            {
                // Created on first access and reused afterwards, like the other commands here.
                _apply_viewport_layout_settings_command = _apply_viewport_layout_settings_command ?? new RelayCommand(
                    _ =>
                    {
                        // ensure that the viewport layout dividers and their aligners have been cached
                        _display_settings.get_current_viewport_layout_settings_index();
                        // avoid polluting the settings in the settings copy by using copies
                        var to_apply = _settings_copy.Select(item => (item.Item1.duplicate(), item.Item2)).ToArray();
                        // Each duplicate caches its current divider ratios, and user-defined
                        // presets also cache them as their original ratios, before the duplicates
                        // are handed to the model.
                        foreach (var (settings, type) in to_apply)
                        {
                            settings.layout.cache_current_divider_ratios();

                            // Caching these is _only_ required for user-defined viewport layout settings.
                            if (type == CADDisplaySettings.ViewportLayoutType.UserDefined)
                                settings.layout.cache_original_divider_ratios();
                        }

                        // The model is moved to its default preset before its list is replaced,
                        // and only afterwards set to SelectedSettingsIndex. That index is a
                        // position in _settings_copy, and it matches the same position in to_apply
                        // because Select and ToArray keep the copy's order.
                        _display_settings.set_viewport_layout_setting(_display_settings.GetDefaultViewportLayoutSettingIndex());
                        _display_settings.viewport_settings.ClearAndAddRange(to_apply);
                        _display_settings.viewport_settings.ForceNotification();
                        _display_settings.set_viewport_layout_setting(SelectedSettingsIndex);
                    },
                    _ => true);
                return _apply_viewport_layout_settings_command;
            }
        }

        public RelayCommand CreateViewportLayoutSettingCommand
        {
            get
            {
                _create_viewport_layout_setting_command = _create_viewport_layout_setting_command ?? new RelayCommand(
                    param =>
                    {
                        // Nothing to copy when no preset is selected (-1).
                        if (SelectedSettingsIndex < 0)
                            return;
                        // copy the currently selected viewport layout setting
                        var previous = _settings_copy[SelectedSettingsIndex];

                        // The tuple is a value type, so to_add is a separate tuple, but its Item1
                        // still refers to the selected settings object until it is replaced by a
                        // duplicate below.
                        var to_add = previous;

                        // ensure we don't hold onto the same reference,
                        // while also ensuring that the layout in this element copies
                        // the previously selected setting's layout
                        to_add.Item1 = to_add.Item1.duplicate();
                        // Copies of any preset, fixed or not, become user-defined, and the name
                        // gets a suffix, e.g. "Quad" becomes "Quad - Copy".
                        to_add.Item2 = CADDisplaySettings.ViewportLayoutType.UserDefined;
                        to_add.Item1.display_name += " - Copy";

                        // assign a new ID
                        to_add.Item1.ID = Guid.NewGuid().ToString();

                        // Adding fires CollectionChanged, which rebuilds SettingsList and keeps
                        // the old selection; the next line then selects the new last entry, e.g.
                        // index 3 when the list grows from 3 to 4 presets.
                        _settings_copy.Add(to_add);
                        SelectedSettingsIndex = _settings_copy.Count-1;
                    },
                    param => true);
                return _create_viewport_layout_setting_command;
            }
        }

        public RelayCommand DeleteViewportLayoutSettingCommand
        {
            get
            {
                _delete_viewport_layout_setting_command = _delete_viewport_layout_setting_command ?? new RelayCommand(
                    param =>
                    {
                        // Nothing to delete when no preset is selected.
                        if (SelectedSettingsIndex < 0)
                            return;
                        // get the index of the item to select after the current setting is deleted
                        int index_to_select = SelectedSettingsIndex;
                        // remove the currently selected setting
                        _settings_copy.RemoveAt(SelectedSettingsIndex);
                        // Selects the preset that moved into the deleted position, or the new last
                        // one when the last was deleted: with 4 presets and index 3 deleted,
                        // Min(3, 2) gives 2; deleting index 1 keeps index 1. Deleting the only
                        // preset leaves -1.
                        SelectedSettingsIndex = Math.Min(index_to_select, _settings_copy.Count - 1);
                    },
                    param => !_permanent_settings.ContainsKey(SelectedSettingsIndex));
                return _delete_viewport_layout_setting_command;
            }
        }

        public RelayCommand ToDefaultViewportLayoutSettingCommand
        {
            get
            {
                _to_default_viewport_layout_setting_command = _to_default_viewport_layout_setting_command ?? new RelayCommand(
                    param =>
                    {
                        if (SelectedSettingsIndex < 0) // if nothing is selected
                            return;

                        // get the default setting associated with the original selected setting index
                        if (!_permanent_settings.TryGetValue(SelectedSettingsIndex,
                                out var default_viewport_layout_setting))
                            return;

                        // copy it back to the current selection
                        _settings_copy[SelectedSettingsIndex].Item1.copy_from(default_viewport_layout_setting);

                        // Repopulates SettingsList from _settings_copy while keeping the current
                        // index.
                        _rebuild_viewport_settings_combo();
                    },
                    param => _permanent_settings.ContainsKey(SelectedSettingsIndex));
                return _to_default_viewport_layout_setting_command;
            }
        }

        public RelayCommand EditDisplayNameCommand
        {
            get
            {
                _edit_display_name_command = _edit_display_name_command ?? new RelayCommand(
                    param =>
                    {
                        if (SelectedSettingsIndex < 0) // if nothing is selected
                            return;

                        var setting_type = _settings_copy[SelectedSettingsIndex];
                        var setting = setting_type.Item1;

                        string curr_disp_name = setting.display_name;
                        // The popup opens over the application's main window, prefilled with the
                        // current name, which is also quoted in its title.
                        var edit_display_name_popup = new EditTextPopup(
                            RFCApp.CurrentRFCApp.MainWindow, curr_disp_name,
                            $"Edit display name for \"{curr_disp_name}\" preset");

                        // Subscribed before ShowDialog so the result is handled when the popup
                        // closes; setting is captured, so the rename targets the preset that was
                        // selected when the popup opened.
                        edit_display_name_popup.Closed += (sender, args) =>
                        {
                            // do nothing if the user hasn't entered a new name for the display preset
                            if (!edit_display_name_popup.ModelessResult)
                                return;

                            // Trimmed before the empty check, so a name of only spaces keeps the
                            // old name rather than clearing it.
                            string new_disp_name = edit_display_name_popup.new_ent_name.Trim();

                            // ensure the settings name can't be set to empty
                            setting.display_name = new_disp_name.Length == 0 ? curr_disp_name : new_disp_name;

                            // Repopulates SettingsList so the combo box shows the new name.
                            _rebuild_viewport_settings_combo();
                        };

                        edit_display_name_popup.ShowDialog();
                    },
                    param => !_permanent_settings.ContainsKey(SelectedSettingsIndex));
                return _edit_display_name_command;
            }
        }

        /// <summary>
        /// A bindable version of the <see cref="_settings_copy"/> list.
        /// </summary>
        public ObservableCollection<ViewportLayoutSettings> SettingsList => _settings_list;

        /// <summary>
        /// The index of the view that the currently selected viewport should view during
        /// draw-mode.
        /// </summary>
        public int SelectedViewIndex
        {
            get => _selected_view_index;
            set
            {
                if (_selected_view_index == value)
                    return;
                _selected_view_index = value;
                NotifyPropertyChanged(nameof(SelectedViewIndex));
            }
        }

        /// <summary>
        /// The names of all views that can be applied to the currently selected viewport.
        /// </summary>
        public string[] Views => Enum.GetNames(typeof(ViewportLayoutSettings.View));

        /// <summary>
        /// Whether or not to enable the views combo-box.
        /// </summary>
        public bool ViewsComboEnabled
        {
            get => _views_combo_enabled;
            set
            {
                if (_views_combo_enabled == value)
                    return;
                _views_combo_enabled = value;
                NotifyPropertyChanged(nameof(ViewsComboEnabled));
            }
        }

        /// <summary>
        /// The index of the currently selected settings type.
        /// </summary>
        public int SelectedSettingsIndex
        {
            get => _selected_settings_index;
            set
            {
                // An unchanged value raises no notification, which the constructor and
                // sync_copy_settings_with_model_settings handle by assigning a different index
                // first.
                if (_selected_settings_index == value)
                    return;
                _selected_settings_index = value;
                NotifyPropertyChanged(nameof(SelectedSettingsIndex));
                // isSelectedCustom is derived from this index, so it is announced with it.
                NotifyPropertyChanged(nameof(isSelectedCustom));
            }
        }

        /// <summary>
        /// True whenever the index is not a fixed preset's position, including -1 when nothing is
        /// selected.
        /// </summary>
        public bool isSelectedCustom => _permanent_settings?.ContainsKey(SelectedSettingsIndex) == false;

        /// <summary>
        /// The currently selected viewport.
        /// </summary>
        public string CurrentSelectedViewportLabel
        {
            get => _current_selected_viewport_label;
            set
            {
                if (_current_selected_viewport_label == value)
                    return;
                _current_selected_viewport_label = value;
                NotifyPropertyChanged(nameof(CurrentSelectedViewportLabel));
            }
        }

        /// <summary>
        /// The current left click action text.
        /// </summary>
        public string CurrentLeftClickActionText
        {
            get => _current_left_click_action_text;
            set
            {
                if (_current_left_click_action_text == value)
                    return;
                _current_left_click_action_text = value;
                NotifyPropertyChanged(nameof(CurrentLeftClickActionText));
            }
        }

        /// <summary>
        /// The current right click action text.
        /// </summary>
        public string CurrentRightClickActionText
        {
            get => _current_right_click_action_text;
            set
            {
                if (_current_right_click_action_text == value)
                    return;
                _current_right_click_action_text = value;
                NotifyPropertyChanged(nameof(CurrentRightClickActionText));
            }
        }

        public bool ViewportIsOrthographicChecked
        {
            get => _viewport_is_orthographic_checked;
            set
            {
                if (_viewport_is_orthographic_checked == value)
                    return;
                _viewport_is_orthographic_checked = value;
                NotifyPropertyChanged(nameof(ViewportIsOrthographicChecked));
            }
        }

        public bool ViewportIsOrthographicEnabled
        {
            get => _viewport_is_orthographic_enabled;
            set
            {
                if (_viewport_is_orthographic_enabled == value)
                    return;
                _viewport_is_orthographic_enabled = value;
                NotifyPropertyChanged(nameof(ViewportIsOrthographicEnabled));
            }
        }

        public bool ViewportRotationEnabledChecked
        {
            get => _viewport_rotation_enabled_checked;
            set
            {
                if (_viewport_rotation_enabled_checked == value)
                    return;
                _viewport_rotation_enabled_checked = value;
                NotifyPropertyChanged(nameof(ViewportRotationEnabledChecked));
            }
        }

        public bool ViewportRotationEnabledEnabled
        {
            get => _viewport_rotation_enabled_enabled;
            set
            {
                if (_viewport_rotation_enabled_enabled == value)
                    return;
                _viewport_rotation_enabled_enabled = value;
                NotifyPropertyChanged(nameof(ViewportRotationEnabledEnabled));
            }
        }

        public bool ViewportLockZoomChecked
        {
            get => _viewport_lock_zoom_checked;
            set
            {
                if (_viewport_lock_zoom_checked == value)
                    return;
                _viewport_lock_zoom_checked = value;
                NotifyPropertyChanged(nameof(ViewportLockZoomChecked));
            }
        }

        public bool ViewportLockZoomEnabled
        {
            get => _viewport_lock_zoom_enabled;
            set
            {
                if (_viewport_lock_zoom_enabled == value)
                    return;
                _viewport_lock_zoom_enabled = value;
                NotifyPropertyChanged(nameof(ViewportLockZoomEnabled));
            }
        }

        public bool ViewportShowLegendChecked
        {
            get => _viewport_show_legend_checked;
            set
            {
                if (_viewport_show_legend_checked == value)
                    return;
                _viewport_show_legend_checked = value;
                NotifyPropertyChanged(nameof(ViewportShowLegendChecked));
            }
        }

        public bool ViewportShowLegendEnabled
        {
            get => _viewport_show_legend_enabled;
            set
            {
                if (_viewport_show_legend_enabled == value)
                    return;
                _viewport_show_legend_enabled = value;
                NotifyPropertyChanged(nameof(ViewportShowLegendEnabled));
            }
        }

        public WindowsFormsHost ViewportLayoutHost => _viewport_layout_host;

        #endregion

        #region Public Methods

        /// <summary>
        /// Synchronizes the UI's copy of  model settings with the model settings.
        /// </summary>
        public void sync_copy_settings_with_model_settings(bool reset_setting_index = false)
        {
            // assign the setting unconditionally as _settings not being null is one
            // of the preconditions for using this method
            var latest_settings = _display_settings.viewport_settings
                .Select(setting_type => (setting_type.Item1.duplicate(), setting_type.Item2));

            // remember these values so that we can selected the correct elements from
            // the combo box - now they're about to be undefined
            var selected_settings_index = SelectedSettingsIndex;

            // clear the existing items so that the setting is synchronized with the display settings
            _settings_copy.Clear();

            // wrapping in an ObservableCollection to avoid cross-threading issues
            // when one thread calls SettingsList.Add after the other
            _settings_copy.AddRange(latest_settings);

            // The remembered index is restored by way of 0, so unless it was 0 the final
            // assignment is a change and raises the SelectedSettingsIndex notification, letting
            // its handlers rebind to the freshly duplicated objects.
            SelectedSettingsIndex = 0;

            // Unless a reset is requested, the old position is kept where still in range: a
            // remembered 5 with 3 presets gives Min(5, 2) = 2, and an empty model list gives -1.
            if (reset_setting_index == false)
                SelectedSettingsIndex = Math.Min(selected_settings_index, _settings_copy.Count - 1);
        }

        #endregion

        #region Construction

        /// <summary>
        /// Steps run in order. The preset copy is filled before _permanent_settings takes
        /// duplicates from it and before the listener is bound. The five viewports and the text
        /// overlay drawer are created before SelectViewportAction, whose _on_attached labels the
        /// existing viewports through that drawer.
        /// </summary>
        public ViewportLayoutCustomizationViewModel(CADDisplaySettings cad_display_settings, int permanent_viewport_count)
        {
            _display_settings = cad_display_settings;
            // Clamped so every key added below has a matching entry in _settings_copy: passing 5
            // with 3 model presets yields keys 0, 1 and 2.
            permanent_viewport_count = Math.Min(permanent_viewport_count, _display_settings.viewport_settings.Count);

            // redundant reference such that the nullity checker knows where it's not null
            var display_settings = _display_settings;

            // ensure the combo box pulls all available viewport layout setting selections
            // that are defined
            for (int i = 0; i < permanent_viewport_count; i++)
                _permanent_settings[i] = null;

            #region UI

            // Preview layout used only inside this panel to show and edit the selected preset.
            _layout = new BaseViewportLayout();
            _viewport_layout_host = new WindowsFormsHost { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };

            // asynchronous initialization of viewport layout
            RoutedEventHandler viewport_layout_host_loaded = null;
            // Declared before it is assigned so the handler can remove itself; the layout is
            // attached as the host's child on the first Loaded event only.
            viewport_layout_host_loaded = (__, _) =>
            {
                // Unsubscribe from the event to avoid multiple calls to it
                _viewport_layout_host.Loaded -= viewport_layout_host_loaded;
                _viewport_layout_host.Child = _layout;
            };
            _viewport_layout_host.Loaded += viewport_layout_host_loaded;

            // turn off toolbar for model viewports
            for (int i = 0; i < 5; i++)
            {
                // multiple 3D viewports
                var viewport = _layout.add_viewport3d();
                // These are viewport indices 0 to 4, which SelectViewportAction later labels #1 to
                // #5.
                viewport.set_toolbar(ButtonType.None);
                viewport.ToolBar.Visible = false;
                viewport.ViewCubeIcon.Visible = false;
                viewport.CoordinateSystemIcon.Visible = true;
            }

            // Loads the preview mesh into the layout's entity list.
            _add_entities(_layout);

            // zoom to fit and attach the action text handlers once the layout's handle is created
            _layout.HandleCreated += (a, __) =>
            {
                // Zoom fitting waits until the layout's Windows Forms handle exists.
                _layout.ZoomFitOnAllViewports(5);

                // attach viewport layout action information after viewport is created
                _layout.MouseEnter += (_, c) =>
                {
                    // Removing before adding keeps a single subscription however many times the
                    // pointer re-enters the layout.
                    _layout.MouseMove -= _update_action_text;
                    _layout.MouseMove += _update_action_text;
                };
                _layout.MouseLeave += (_, e) =>
                {
                    _layout.MouseMove -= _update_action_text;
                    // Texts are blanked when the pointer leaves so no stale action is shown.
                    CurrentRightClickActionText = "";
                    CurrentLeftClickActionText = "";
                };
            };
            #endregion

            // draw on a per-viewport basis
            _layout.OverlayDrawerList.add<TextOverlayDrawer>();

            // Created before sync_copy_settings_with_model_settings fills it; the
            // CollectionChanged handler is attached only later, so this first fill does not
            // rebuild SettingsList.
            _settings_copy = new ObservableCollection<(ViewportLayoutSettings, CADDisplaySettings.ViewportLayoutType)>();

            // reset index to the default
            sync_copy_settings_with_model_settings();

            // Cache the original versions of the settings for various cases/setting options
            foreach (int index in _permanent_settings.Keys.ToArray())
            {
                // Duplicated so later edits to the working copy cannot alter the stored original
                // that the reset command copies back.
                var item = _settings_copy[index].Item1.duplicate();
                _permanent_settings[index] = item;
            }

            #region ActionList construction
            // The listener starts on the preset the model currently uses, the same index selected
            // a few lines below.
            var listener = _layout.ActionList.add<ViewportLayoutSettingsListener>();
            listener.set_viewport_layout_settings(_settings_copy[_display_settings.get_current_viewport_layout_settings_index()].Item1);

            // update setting combo list 
            _settings_copy.CollectionChanged += (_, __) =>
            {
                // Any add, remove or clear on the working copy repopulates the combo list and
                // clamps the selection.
                _rebuild_viewport_settings_combo();
            };

            _rebuild_viewport_settings_combo();

            // Reset the selection index to fire the notification for a different index
            SelectedSettingsIndex = 1;
            // The notification this raises reaches bindings only; the selection handler is
            // attached afterwards and is run by the explicit NotifyPropertyChanged below.
            SelectedSettingsIndex = display_settings.get_current_viewport_layout_settings_index();

            // add the ui handers
            var select_action = _layout.ActionList.add<SelectViewportAction>();
            // The splitting and resizing actions are looked up by type in the selection handler
            // and turned off for fixed presets.
            _layout.ActionList.add<Eyeshot3DView.ViewportLayoutSplitter>();
            _layout.ActionList.add<ResizeLayout>();

            PropertyChanged += (_, property_args) =>
            {
                // on selection changed
                if (property_args.PropertyName != nameof(SelectedSettingsIndex))
                    return;

                // With a -1 index there is no preset to bind, so the preview stays as it is.
                if (SelectedSettingsIndex < 0)
                    return;

                // disable layout-related settings for these indices
                var viewport_layout_splitter = _layout.ActionList.get<Eyeshot3DView.ViewportLayoutSplitter>();
                var resize_layout = _layout.ActionList.get<ResizeLayout>();

                // Fixed presets keep their layout, so the mouse can neither split, join nor resize
                // viewports for them; _update_action_text likewise shows no hints for them.
                if (_permanent_settings.ContainsKey(SelectedSettingsIndex))
                {
                    viewport_layout_splitter.disable();
                    resize_layout.disable();
                }
                else
                {
                    viewport_layout_splitter.enable();
                    resize_layout.enable();
                }

                // The listener is pointed at the newly selected working preset before the check
                // boxes are reloaded from it.
                listener.set_viewport_layout_settings(_settings_copy[SelectedSettingsIndex].Item1);
                _update_viewport_specific_uis(select_action);

                // Redraws the viewport number labels for the new preset.
                select_action.draw_numbers_update();
            };
            // Runs the handler once now for the index set above, since it was attached after that
            // assignment.
            NotifyPropertyChanged(nameof(SelectedSettingsIndex));

            // Clicking another viewport reloads the check boxes for it from the current preset.
            select_action.selection_changed += (_, __) =>
            {
                _update_viewport_specific_uis(select_action);
            };
            _update_viewport_specific_uis(select_action);
            #endregion

            // _update_viewport_specific_uis above already subscribed this handler; removing it
            // first keeps it to one subscription.
            PropertyChanged -= _gui_on_viewport_property_changed;
            PropertyChanged += _gui_on_viewport_property_changed;
        }

        private void _add_entities(BaseViewportLayout layout)
        {
            // This expects a suzanne.obj resource inside the ScientificComputing assembly;
            // GetResourceStream throws or returns null if the resource is not found.
            var file = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ScientificComputing;component/Resources" + "/suzanne.obj")).Stream;
            // Sharp edge style is used, and DoWork reads the file before its entities are taken.
            ReadOBJ reader = new ReadOBJ(file, Mesh.edgeStyleType.Sharp);
            reader.DoWork();

            // Adds the loaded entities to the preview layout.
            layout.Entities.AddRange(reader.Entities);
        }

        #endregion

        /// <summary>
        /// Writes all five per-viewport controls into the selected preset at once, whichever one
        /// changed. For this reason _update_viewport_specific_uis detaches it while loading values:
        /// otherwise setting the first check box would write the other, not yet reloaded, values of
        /// the previous viewport into the new one.
        /// </summary>
        private void _gui_on_viewport_property_changed(object a, PropertyChangedEventArgs property_args)
        {
            // Only the four check boxes and the view index trigger a write; Enabled flags and
            // labels are ignored.
            if (property_args.PropertyName != nameof(ViewportIsOrthographicChecked) &&
                property_args.PropertyName != nameof(ViewportRotationEnabledChecked) &&
                property_args.PropertyName != nameof(ViewportLockZoomChecked) &&
                property_args.PropertyName != nameof(ViewportShowLegendChecked) &&
                property_args.PropertyName != nameof(SelectedViewIndex))
            {
                return;
            }
            // The selected viewport comes from the preview's SelectViewportAction; -1 means none
            // is selected, so there is nothing to write to.
            var select_action = _layout.ActionList.get<SelectViewportAction>();

            // GUI isn't updating, don't edit the GUI values
            if (select_action.selected_viewport < 0)
                return;
            int selected_viewport = select_action.selected_viewport;
            // Writes go to the working copy only; the model changes when the apply command runs.
            var settings = _settings_copy[SelectedSettingsIndex].Item1;

            settings.set_viewport_property(ViewportProperty.Orthographic, selected_viewport, ViewportIsOrthographicChecked);
            settings.set_viewport_property(ViewportProperty.RotationEnabled, selected_viewport, ViewportRotationEnabledChecked);
            settings.set_viewport_property(ViewportProperty.ZoomLocked, selected_viewport, ViewportLockZoomChecked);
            settings.set_viewport_property(ViewportProperty.ShowLegend, selected_viewport, ViewportShowLegendChecked);
            // The combo position is cast straight to View, so it maps to the enum name at that
            // position only while the enum values run 0, 1, 2 in declaration order.
            settings.set_view(selected_viewport, (ViewportLayoutSettings.View)SelectedViewIndex);
        }
        /// <summary>
        /// Loads the per-viewport controls for the selected viewport, or clears and disables them
        /// when there is none.
        /// </summary>
        private void _update_viewport_specific_uis(SelectViewportAction select_action)
        {
            if (select_action.selected_viewport < 0)
            {
                CurrentSelectedViewportLabel = NoViewportSelectedLabel;
                // Detached during the resets so the cleared values are not written back; it is
                // reattached at the end of each branch.
                PropertyChanged -= _gui_on_viewport_property_changed;

                ViewportIsOrthographicChecked = false;
                ViewportIsOrthographicEnabled = false;

                ViewportRotationEnabledChecked = false;
                ViewportRotationEnabledEnabled = false;

                ViewportLockZoomChecked = false;
                ViewportLockZoomEnabled = false;

                ViewportShowLegendChecked = false;
                ViewportShowLegendEnabled = false;

                ViewsComboEnabled = false;
                PropertyChanged += _gui_on_viewport_property_changed;
            }
            else
            {
                int selected_viewport = select_action.selected_viewport;
                // Displayed 1-based: index 2 shows "Viewport: 3".
                CurrentSelectedViewportLabel = string.Format(SelectedViewportLabelFormat, selected_viewport+1);
                PropertyChanged -= _gui_on_viewport_property_changed;

                ViewportIsOrthographicEnabled = true;
                ViewportRotationEnabledEnabled = true;
                ViewportLockZoomEnabled = true;
                ViewportShowLegendEnabled = true;
                ViewsComboEnabled = true;

                // Values are read from the currently selected preset, so they change when either
                // the preset or the viewport selection changes.
                var settings = _settings_copy[SelectedSettingsIndex].Item1;

                ViewportIsOrthographicChecked = settings.get_viewport_property(ViewportProperty.Orthographic, selected_viewport);
                ViewportRotationEnabledChecked = settings.get_viewport_property(ViewportProperty.RotationEnabled, selected_viewport);
                ViewportLockZoomChecked = settings.get_viewport_property(ViewportProperty.ZoomLocked, selected_viewport);
                ViewportShowLegendChecked = settings.get_viewport_property(ViewportProperty.ShowLegend, selected_viewport);
                // The view enum becomes its combo position by the same value-equals-position rule
                // used when writing.
                SelectedViewIndex = (int)settings.get_view(selected_viewport);
                PropertyChanged += _gui_on_viewport_property_changed;
            }
        }
        /// <summary>
        /// Repopulates SettingsList from _settings_copy and restores the selection, clamped to the
        /// new length; the index is saved before the list is refilled and reapplied afterwards.
        /// </summary>
        private void _rebuild_viewport_settings_combo()
        {
            int selected_index = SelectedSettingsIndex;

            SettingsList.Clear();
            SettingsList.AddRange(_settings_copy.Select(s => s.Item1));

            // With 4 presets, index 3 selected and one preset removed, Min(3, 2) selects 2; an
            // empty list gives -1.
            SelectedSettingsIndex = Math.Min(selected_index, _settings_copy.Count - 1);
        }
        /// <summary>
        /// Sets the left and right click hints from what the pointer is over; it is attached to
        /// MouseMove only while the pointer is inside the layout.
        /// </summary>
        private void _update_action_text(object sender, MouseEventArgs mouse_args)
        {
            // Fixed presets cannot be split, joined or resized, so no hints are shown.
            if (_permanent_settings.ContainsKey(SelectedSettingsIndex))
            {
                CurrentLeftClickActionText = "";
                CurrentRightClickActionText = "";
                return;
            }
            var mouse_position = mouse_args.Location;
            // -1 in either index means that no divider of that direction lies under the pointer.
            var (horizontal_divider_index, vertical_divider_index) = _layout.get_dividers_under_point(mouse_position);
            bool is_joinable = _layout.ActionList.get<Eyeshot3DView.ViewportLayoutSplitter>().can_join_viewports(mouse_position);

            // Over any divider, a left click resizes; a right click joins only where the splitter
            // reports that the viewports can be joined, and otherwise there is no right-click
            // hint.
            if (horizontal_divider_index != -1 ||
                vertical_divider_index != -1)
            {
                CurrentLeftClickActionText = DividerLeftMouseClickText;

                // It is redundant to resize non-defined viewport settings.
                CurrentRightClickActionText = is_joinable ?
                    DividerRightMouseClickText : "";
                return;
            }
            // Inside a viewport, a left click selects it and a right click splits it.
            CurrentLeftClickActionText = ViewportLeftMouseClickText;
            CurrentRightClickActionText = ViewportRightMouseClickText;
        }

        #region Viewport_selection
        /// <summary>
        /// Preview action that selects a viewport with a left click and shows a number #1, #2 and
        /// so on in each viewport's top-left corner. The label is crimson when the viewport is
        /// selected, dark orange when it is hovered and not selected, and dim gray otherwise. Each
        /// viewport gets three labels, one per colour, and draw_numbers_update toggles their
        /// visibility so at most one shows per viewport.
        /// </summary>
        internal class SelectViewportAction : ViewportLayoutAction
        {
            /// <summary>
            /// Keyed by viewport index and filled for 0 to Viewports.Count - 1 when the action is
            /// attached.
            /// </summary>
            private readonly Dictionary<int, OverlayText> _viewport_index_to_selected_text;
            private readonly Dictionary<int, OverlayText> _viewport_index_to_unselected_text;
            private readonly Dictionary<int, OverlayText> _viewport_index_to_hovering_text;

            /// <summary>
            /// CALIBRI_FONT is a const, so it is available when this static field is initialised
            /// even though it is declared after it.
            /// </summary>
            private static readonly Font TITLE_TEXT_FONT = new Font(CALIBRI_FONT, 10.0f, System.Drawing.FontStyle.Regular);
            private const string CALIBRI_FONT = "Calibri";

            /// <summary>
            /// Raised by the selected_viewport setter only when the value actually changes.
            /// </summary>
            public event EventHandler? selection_changed;

            /// <summary>
            /// -1 if no viewport is currently selected
            /// </summary>
            public int selected_viewport
            {
                get => _selected_viewport;
                set
                {
                    if (_selected_viewport == value)
                        return;
                    _selected_viewport = value;
                    selection_changed?.Invoke(this, EventArgs.Empty);
                }
            }
            /// <summary>
            /// -1 is the starting state.
            /// </summary>
            private int _selected_viewport = -1;

            public SelectViewportAction(ViewportLayoutActionList action_list)
                : base(action_list)
            {
                _viewport_index_to_selected_text = new Dictionary<int, OverlayText>();
                _viewport_index_to_unselected_text = new Dictionary<int, OverlayText>();
                _viewport_index_to_hovering_text = new Dictionary<int, OverlayText>();
            }

            /// <summary>
            /// Creates labels for the viewports present at attach time.
            /// </summary>
            protected override void _on_attached()
            {
                var overlay = viewport_layout.OverlayDrawerList.get_overlay_drawer<TextOverlayDrawer>();

                for (int i = 0; i < viewport_layout.Viewports.Count; i++)
                {
                    // The text is 1-based, so viewport 0 is labelled #1; the three labels of a
                    // viewport share position, alignment and font and differ only in colour.
                    var text = new OverlayText(Guid.NewGuid().ToString(),
                        0.0f, 0.0f,
                        ContentAlignment.TopLeft,
                        (string.Format("#{0}", i+1)),
                        i,
                        Color.Crimson,
                        TITLE_TEXT_FONT);
                    overlay.Texts.Add(text);
                    // Labels start hidden; draw_numbers_update decides which one shows.
                    text.visible = false;

                    _viewport_index_to_selected_text[i] = text;

                    var other_text = new OverlayText(Guid.NewGuid().ToString(),
                        0.0f, 0.0f,
                        ContentAlignment.TopLeft,
                        string.Format("#{0}", i+1),
                        i,
                        Color.DimGray,
                        TITLE_TEXT_FONT);
                    overlay.Texts.Add(other_text);
                    other_text.visible = false;

                    _viewport_index_to_unselected_text[i] = other_text;

                    var hovering_text = new OverlayText(Guid.NewGuid().ToString(),
                        0.0f, 0.0f,
                        ContentAlignment.TopLeft,
                        (string.Format("#{0}", i+1)),
                        i,
                        Color.DarkOrange,
                        TITLE_TEXT_FONT);
                    overlay.Texts.Add(hovering_text);
                    hovering_text.visible = false;
                    _viewport_index_to_hovering_text[i] = hovering_text;
                }
            }

            /// <summary>
            /// Listens to clicks and pointer entry only while enabled, and redraws the labels
            /// straight away.
            /// </summary>
            protected override void _on_enabled()
            {
                viewport_layout.InputEvent += _on_input_event;
                viewport_layout.ViewportMouseEntered += _on_mouse_entered_viewport;
                draw_numbers_update();
            }

            protected override void _on_disabled()
            {
                viewport_layout.InputEvent -= _on_input_event;
                viewport_layout.ViewportMouseEntered -= _on_mouse_entered_viewport;
                // Disabling clears the selection, which raises selection_changed, so the panel's
                // per-viewport controls are cleared and disabled.
                selected_viewport = -1;
                draw_numbers_update();
            }

            /// <summary>
            /// Only redraws the labels so the hover colour follows the pointer; negative indices
            /// are ignored.
            /// </summary>
            private void _on_mouse_entered_viewport(object? sender, int viewport_index)
            {
                if (!enabled)
                    return;
                if (viewport_index < 0)
                    return;
                draw_numbers_update();
            }

            /// <summary>
            /// Pointer events other than button events, and buttons without the left flag, leave
            /// the selection unchanged.
            /// </summary>
            private void _on_input_event(object? sender, MouseEventArgs args)
            {
                if (!enabled)
                    return;
                if (args is not MouseButtonEventArgs mouse_args)
                    return;
                if (!mouse_args.Button.HasFlag(MouseButtons.Left))
                    return;
                // The selection becomes the viewport index under the pointer at the moment of the
                // click.
                selected_viewport = viewport_layout.mouse_viewport_index;

                draw_numbers_update();
            }

            /// <summary>
            /// Recomputes the visibility of every label: all gray first, then crimson for the
            /// selected viewport, then orange for the hovered viewport unless it is the selected
            /// one, and last it hides all labels of collapsed viewports. Example with viewports 0
            /// to 4, selection 1 and the pointer over 3: #2 is crimson, #4 orange, and #1, #3 and
            /// #5 gray; if viewport 4 were 1 pixel wide, #5 would be hidden too.
            /// </summary>
            public void draw_numbers_update()
            {
               // Invalidate requests a repaint so the new visibility is drawn.
               viewport_layout.Invalidate();
                _viewport_index_to_selected_text.Values.ForEach(t => t.visible = false);
                _viewport_index_to_unselected_text.Values.ForEach(t => t.visible = true);

                // The is { } pattern applies the change only when Get yields a non-null label; -1
                // was never used as a key, so with no selection every viewport stays gray.
                if (_viewport_index_to_selected_text.Get(selected_viewport) is { } selected_text)
                    selected_text.visible = true;
                if (_viewport_index_to_unselected_text.Get(selected_viewport) is { } other_text)
                    other_text.visible = false;

                _viewport_index_to_hovering_text.Values.ForEach(t => t.visible = false);
                // The hovered viewport keeps its crimson label when it is also the selected one.
                if (viewport_layout.mouse_viewport_index != selected_viewport) {
                    if (_viewport_index_to_hovering_text
                        .Get(viewport_layout.mouse_viewport_index) is { } hovering_text)
                        hovering_text.visible = true;
                }

                for (int i = 0; i < viewport_layout.Viewports.Count; i ++)
                {
                    var viewport = viewport_layout.Viewports[i];
                    // A viewport counts as visible only when both sides exceed 1 pixel; otherwise
                    // all three of its labels are hidden, overriding the choices above.
                    bool is_visible = viewport.Size.Width > 1 &&
                        viewport.Size.Height > 1;
                    if (is_visible)
                        continue;
                    (_viewport_index_to_selected_text[i]).visible = false;
                    (_viewport_index_to_unselected_text[i]).visible = false;
                    (_viewport_index_to_hovering_text[i]).visible = false;
                }
            }
        }

        #endregion
    }
}
