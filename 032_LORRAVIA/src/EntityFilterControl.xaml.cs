/*
 * Keeps two DevExpress grids of imported geometry entities and an Eyeshot viewport layout in step
 * with each other: the left grid lists entities in import_model, the right grid lists the entities
 * moved across into right, and the viewport draws them. Files are read and grouped by layer in
 * GetGeometriesFromFile, then AddGeometries turns them into view models between the paired pre()
 * and post() calls, which suspend and resume both grids. Selection flows in both directions: a
 * viewport pick selects grid rows, and a grid selection sets each entity's Selected flag. The
 * viewport_update flag is raised while the code changes grid selection or data itself, so the grid
 * selection handlers return early instead of writing back. The stop_filter_visibility_update flag
 * stops the custom row filter from overwriting isSelected during bulk moves. Move, rotate and
 * scale commands go to a TransfromEntitiesPreviewable that is created once GlobalOffset is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LORRAVIA.UserInterface;
using Environment = devDept.Eyeshot.Environment;
using DevExpress.Xpf.Editors;
using System.Windows.Input;
using DevExpress.Mvvm;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for EntityFilterControl.xaml
    /// </summary>
    public partial class EntityFilterControl : UserControl, IDisposable
    {
        /// <summary>
        /// Snapshot of the left grid's selection, taken when its view loses focus; CheckBox_Checked
        /// uses it in place of the live selection while lost_focus is set, and moves, deletes and
        /// post() clear it.
        /// </summary>
        List<GeometryImportEntityViewModel> focus_selected = new List<GeometryImportEntityViewModel>();
        List<GeometryImportEntityViewModel> focus_selected_right = new List<GeometryImportEntityViewModel>();

        /// <summary>
        /// viewport_update makes the grid selection handlers return early;
        /// stop_filter_visibility_update keeps grid_CustomRowFilter from assigning isSelected;
        /// lost_focus flags mark the snapshots as valid; filter_focus is set while the filter text
        /// is being typed, so a checkbox click does not take focus back to the grid.
        /// </summary>
        bool viewport_update = false, stop_filter_visibility_update = false, lost_focus = false, lost_focus_right = false, filter_focus = false, filter_focus_right = false;

        /// <summary>
        /// Both values count as "no color chosen" in grid_CustomRowFilter; when the filter color
        /// equals either one, rows of every color pass the color test.
        /// </summary>
        Color no_color = Color.FromArgb(0, 0, 0, 0);
        Color no_color2 = Colors.Transparent;

        public UsageWindow UsageWindow;

        #region GlobalOffsetProperty

        /// <summary>
        /// Its change callback, like the one for TransformedNode, creates Transform once
        /// GlobalOffset is non-null.
        /// </summary>
        public static readonly DependencyProperty GlobalOffsetProperty =
            DependencyProperty.Register("GlobalOffset", typeof(Vector3D), typeof(EntityFilterControl), new PropertyMetadata(OnGlobalOffsetChanged));

        public Vector3D GlobalOffset
        {
            get { return GetValue(GlobalOffsetProperty) as Vector3D; }
            set { SetValue(GlobalOffsetProperty, value); }
        }

        /// <summary>
        /// Transform is built only while it is still null, so later changes to GlobalOffset or
        /// TransformedNode do not rebuild it; if GlobalOffset is set before TransformedNode, the
        /// node passed is null.
        /// </summary>
        public static void OnGlobalOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
            {
                if (obj as EntityFilterControl is EntityFilterControl control)
                {
                    if (control.GlobalOffset != null && control.Transform == null)
                    {
                        control.Transform = new TransfromEntitiesPreviewable(control._vl, control.GlobalOffset, control.TransformedNode);
                    }
            }
            }
        #endregion

        #region TransformedNodeProperty

        public static readonly DependencyProperty TransformedNodeProperty =
            DependencyProperty.Register("TransformedNode", typeof(GeometryNode), typeof(EntityFilterControl), new PropertyMetadata(OnTransformedNodeChanged));

        public GeometryNode TransformedNode
        {
            get { return GetValue(TransformedNodeProperty) as GeometryNode; }
            set { SetValue(TransformedNodeProperty, value); }
        }

        public static void OnTransformedNodeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj as EntityFilterControl is EntityFilterControl control)
            {
                if (control.GlobalOffset != null && control.Transform == null)
                {
                    control.Transform = new TransfromEntitiesPreviewable(control._vl, control.GlobalOffset, control.TransformedNode);
                }
            }
        }
        #endregion

        #region Move To Origin

        public Window ParentWindow { get; set; }

        /// <summary>
        /// Stays null until GlobalOffset has been set; the transform click handlers call it without
        /// a null check.
        /// </summary>
        public TransfromEntitiesPreviewable Transform { get; private set; }

        /// <summary>
        /// Returns the left grid's selected rows followed by the right grid's, so one transform
        /// command acts on the selection in both grids.
        /// </summary>
        private IList<GeometryImportEntityViewModel> getSelectedEntities()
        { 
            var hyper_entities = GroupGrid.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();
            var right_entities = GroupGridRight.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();
            hyper_entities.AddRange(right_entities);
            return hyper_entities;
        }

        /// <summary>
        /// Each transform handler passes the owning window, this control and the combined selection
        /// from both grids to the matching Transform operation.
        /// </summary>
        private void MoveToOrigin_Click(object sender, ItemClickEventArgs args)
        {
            Transform.MoveToOrigin(ParentWindow, this, getSelectedEntities());
            }

        private void Orientation_Click(object sender, ItemClickEventArgs args)
        {
            Transform.Orientation(ParentWindow, this, getSelectedEntities());
            }

        private void Translate_Click(object sender, ItemClickEventArgs args)
        {
            Transform.Translate(ParentWindow, this,  getSelectedEntities());
            }

        private void Rotate_Click(object sender, ItemClickEventArgs args)
        {
            Transform.Rotate(ParentWindow, this, getSelectedEntities());
            }

        private void Scale_Click(object sender, ItemClickEventArgs args)
        {
            Transform.Scale(ParentWindow, this,  getSelectedEntities());
            }

        #endregion

        /* Convert entity into type string.
         * 
         * Split the type name of the entity in format <directory>.<subdirectory>.<...>.<type> by dots (.). 
         * Return the <type> part of the type name of the passed entity i.e. the last item in the splitted array.
         * 
         */
        string type_to_string(Entity e)
        {
            // For a null entity the whole chain yields null and the name falls back to "Entity";
            // otherwise the text after the last dot of the runtime type name is returned.
            string[] splitted = e?.GetType()?.ToString()?.Split('.');
            if (splitted == null || splitted.Length == 0)
                return "Entity";
            return splitted.Last();
        }

        /// <summary>
        /// Gathers the distinct pure_color values of the left model's entities only, and replaces
        /// any earlier palette with a single custom palette; it runs after construction, after an
        /// import (post) and after a delete.
        /// </summary>
        void UpdateColorPallete()
        {
            /* Add color palette for entity color */
            HashSet<Color> colors = new HashSet<Color>();
            foreach (var ent in import_model.ents)
                colors.Add(ent.pure_color);

            this.ColorFilter.Palettes.Clear();
            this.ColorFilter.Palettes.Add(new CustomPalette("Color Filter", colors));
            // Sets the display format back to the enum's default value.
            this.ColorFilter.ColorDisplayFormat = default(ColorDisplayFormat);
        }

        #region Filter Control

        /// <summary>
        /// Reset the filter values and the FilterPanel
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            filter.Reset();
        }

        /// <summary>
        /// Collapsing the layout group clears the filter values, just as the reset button does.
        /// </summary>
        private void LayoutGroup_Collapsed(object sender, EventArgs e)
        {
            filter.Reset();
            }
            #endregion

        #region Grid Expand/Collapse

        private void GroupGridCollapseAll(object sender, EventArgs e)
        {
            // The expand and collapse handlers do nothing until the control is loaded.
            if (IsLoaded != true)
                return;
            GroupGrid.CollapseAllGroups();
            }

        private void GroupGridExpandAll(object sender, EventArgs e)
        {
            if (IsLoaded != true)
                    return;
            GroupGrid.ExpandAllGroups();
            }

        private void GroupRightGridCollapseAll(object sender, EventArgs e)
        {
            if (IsLoaded != true)
                return;
            GroupGridRight.CollapseAllGroups();
            }

        private void GroupRightGridExpandAll(object sender, EventArgs e)
        {
            if (IsLoaded != true)
                    return;

            GroupGridRight.ExpandAllGroups();
        }

        #endregion

        /// <summary>
        /// Passes when the right grid has at least one entity; otherwise it opens one flyout on the
        /// left grid and one on the copy-right button, both with the "flyoutStyle" resource, and
        /// returns false.
        /// </summary>
        public bool ValidateInput()
        {
            if (right.ents.Count > 0) return true;

            flyoutControl3.PlacementTarget = GroupGrid;
            flyoutControl3.Style = Resources["flyoutStyle"] as Style;
            flyoutControl3.IsOpen = true;

            flyoutControl2.PlacementTarget = CopyRightButton;
            flyoutControl2.Style = Resources["flyoutStyle"] as Style;
            flyoutControl2.IsOpen = true;

            return false;
        }

        /// <summary>
        /// A close request that comes through this event is cancelled and the search flyout is set
        /// open again.
        /// </summary>
        private void flyoutControl_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.flyoutControl.IsOpen = true;
            e.Cancel = true;
        }

        /// <summary>
        /// The flyout is opened first and then set to match the toggle: open when showSearchPanel
        /// is checked, closed otherwise.
        /// </summary>
        private void showSearchPanel_Click(object sender, RoutedEventArgs e)
        {
            flyoutControl.PlacementTarget = showSearchPanel;
            flyoutControl.Style = Resources["flyoutStyle2"] as Style;
            flyoutControl.IsOpen = true;
            if (showSearchPanel != null && showSearchPanel.IsChecked == true)
                flyoutControl.IsOpen = true;
            else
                flyoutControl.IsOpen = false;
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            HideFlyouts();
        }

        /// <summary>
        /// Closes all three flyouts, resets the filter and unchecks the search toggle; it runs on
        /// load, from Done, from pre() and before moving entities back to the left grid.
        /// </summary>
        private void HideFlyouts()
        {
            flyoutControl.IsOpen = false;
            flyoutControl3.IsOpen = false;
            flyoutControl2.IsOpen = false;
            filter.Reset();
            showSearchPanel.IsChecked = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HideFlyouts();
                    }

        #region Binded Properties

        /// <summary>
        /// import_model backs the left grid and right backs the right grid; the grid handlers index
        /// and change these collections directly.
        /// </summary>
        public GeometryImportViewModel import_model { get; set; }
        public GeometryImportViewModel right { get; set; }

        #endregion

        public FilterObj filter { get; set; }

        #region Control Initialization

        /// <summary>
        /// The models and the filter are created and DataContext is set to this control before
        /// InitializeComponent, so the XAML bindings find them already in place when the markup is
        /// built.
        /// </summary>
        public EntityFilterControl()
        {
            filter = new FilterObj();
            RowDoubleClickCommand = new DelegateCommand(ExecuteRowDoubleClickCommand);
            this.DataContext = this;
            import_model = new GeometryImportViewModel();
            right = new GeometryImportViewModel();
            InitializeComponent();
            // The viewport is filled on the host's first Loaded event rather than here, through
            // LocationWFH_Loaded and LoadViewModel.
            locationWFH.Loaded += LocationWFH_Loaded;
            /* Initialize Eyeshot */
            InitEyeshot();
            MouseUp += ImportToolWindow_MouseUp;
            KeyUp += ImportToolWindow_KeyUp;
            _vl.SelectionChanged += ViewportLayout1_SelectionChanged;
            /* Set up the dynamic color palette */
            UpdateColorPallete();

            // IsLoaded is still false inside the constructor, so the method returns here and the
            // grid is not refreshed during construction.
            if (!IsLoaded) return;
            GroupGrid.RefreshData();
        }

        void InitEyeshot()
        {
            // _vl must exist before the SelectionChanged subscription in the constructor, which is
            // why InitEyeshot is called before that line.
            _vl = ImportTool.CreateImporterViewportLayout();

            /* register Eyeshot control to WindowsFormHost */
            locationWFH.Child = _vl;
        }

        #endregion

        #region File Importing Options

        /// <summary>
        /// Lets LoadViewModel run only on the host's first Loaded event, since WPF can raise Loaded
        /// again when an element is reattached.
        /// </summary>
        bool initialized = false;

        void ImportToolWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Key and mouse releases only ask the viewport to redraw.
            _vl.Invalidate();
        }

        void ImportToolWindow_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vl.Invalidate();
        }

        private void LocationWFH_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (initialized)
                                return;
            initialized = true;
            LoadViewModel();
                    }

        /// <summary>
        /// Update viewport 
        /// </summary>
        private void LoadViewModel()
        {
            // Rebuilds the viewport's entity list from the left model only, regenerates it, and
            // fits the view with a margin of 50.
            _vl.Entities.Clear();
            _vl.Entities.AddRange(import_model.ents.Select(vm => vm.ent));
            _vl.Entities.Regen();

            _vl.ZoomFit(50);
            _vl.Invalidate();
        }
        #endregion

        #region Off-Screen Property

        /// <summary>
        /// The single Eyeshot viewport layout, created in InitEyeshot and hosted in locationWFH;
        /// every handler draws through it, and Dispose releases it.
        /// </summary>
        private Render.GeneralViewportLayout _vl;

        #endregion

        #region Bindings

        #region Selection 

        /*
         * Select checkboxes selections
         */

        private void ViewportLayout1_SelectionChanged(object sender, devDept.Eyeshot.Environment.SelectionChangedEventArgs e)
        {
            if (IsLoaded != true)
                return;

            // Raised so that the grid SelectionChanged events fired by UnselectAll and SelectItem
            // below do not write selection back into the entities.
            viewport_update = true;

            bool scroll = false;
            int row_to_scroll = -1;

            // The grid selection is cleared and rebuilt from scratch, so rows whose entity was
            // deselected in the viewport end up unselected.
            GroupGrid.UnselectAll();

            /* Update the grid selection */
            HashSet<Entity> shown_and_selected =
                new HashSet<Entity>(_vl.Entities.Where(i => i.Selected).ToList());

            /* Left grid */
            GroupGrid.BeginSelection();
            // Only visible rows are visited, so rows hidden by the filter stay unselected even if
            // their entity is picked in the viewport.
            for (int visibleIndex = 0; visibleIndex < GroupGrid.VisibleRowCount; visibleIndex++)
            {
                int rowHandle = GroupGrid.GetRowHandleByVisibleIndex(visibleIndex);
                var viewmodel = GroupGrid.GetRow(rowHandle) as GeometryImportEntityViewModel;
                // The first matching row is remembered so that the grid can scroll to it once the
                // selection is complete.
                if (shown_and_selected.Count > 0 && shown_and_selected.Contains(viewmodel.ent))
                {
                    GroupGrid.SelectItem(rowHandle);
                    if (!scroll)
                    {
                        scroll = true;
                        row_to_scroll = rowHandle;
                    }
                }
            }
            GroupGrid.EndSelection();

            if (scroll)
            {
                // Brings the first selected left row into view; layout is updated so the scroll
                // takes effect at once.
                GroupGrid.View.ScrollIntoView(row_to_scroll);
                GroupGrid.View.UpdateLayout();
            }
            /* End update selection */

            /* Right Grid */
            GroupGridRight.UnselectAll();
            GroupGridRight.BeginSelection();

            bool scroll_right = false;
            for (int visibleIndex = 0; visibleIndex < GroupGridRight.VisibleRowCount; visibleIndex++)
            {
                int rowHandle = GroupGridRight.GetRowHandleByVisibleIndex(visibleIndex);
                var viewmodel = GroupGridRight.GetRow(rowHandle) as GeometryImportEntityViewModel;
                if (shown_and_selected.Count > 0 && shown_and_selected.Contains(viewmodel.ent))
                {
                    GroupGridRight.SelectItem(rowHandle);
                    if (!scroll_right)
                    {
                        scroll_right = true;
                    }
                }
            }
            GroupGridRight.EndSelection();
            /* End of right gird update */

            viewport_update = false;
            _vl.Invalidate();
        }

        /// <summary>
        /// Left grid checkbox clicked
        /// </summary>
        private void GroupGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            ((Control)TransformationTools).IsEnabled = !(GroupGrid == null || GroupGrid.SelectedItems == null || GroupGrid.SelectedItems.Count <= 0);

            // The toolbar's enabled state above is updated even during programmatic changes; only
            // the write-back to the entities is skipped here.
            if (IsLoaded != true || viewport_update == true)
                return;
            List<GeometryImportEntityViewModel> selected = GroupGrid.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();

            // Every left-model entity outside the grid selection is deselected, and each selected
            // one is then marked Selected; entities in the right model are not touched by this
            // handler.
            var unselected_filter = import_model.ents.Except(selected).ToList().Cast<GeometryImportEntityViewModel>();
            var unselected_list = unselected_filter.ToList();
            foreach (var sel in unselected_list)
            {
                if (sel.ent.Selected)
                    sel.ent.Selected = false;
            }
            foreach (var sel in selected)
                sel.ent.Selected = true;

            // Clearing filter_focus lets the next checkbox click return focus to the grid.
            filter_focus = false;
            _vl.Entities.Regen();
            _vl.Invalidate();
        }

        /// <summary>
        /// Right grid checkbox clicked
        /// </summary>
        private void GroupGridRight_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            ((Control)TransformationTools).IsEnabled = !(GroupGridRight == null || GroupGridRight.SelectedItems == null || GroupGridRight.SelectedItems.Count <= 0);

            if (IsLoaded != true || viewport_update == true)
                return;

            // Same write-back as the left grid, limited to entities in the right model.
            List<GeometryImportEntityViewModel> selected = GroupGridRight.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();

            var unselected_filter = right.ents.Except(selected).ToList().Cast<GeometryImportEntityViewModel>();
            var unselected_list = unselected_filter.ToList();
            foreach (var sel in unselected_list)
            {
                if (sel.ent.Selected)
                    sel.ent.Selected = false;
            }
            foreach (var sel in selected)
                sel.ent.Selected = true;

            filter_focus = false;
            _vl.Entities.Regen();
            _vl.Invalidate();
        }

        private void view2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps the selection as it was when focus left the grid, because clicking a checkbox
            // can change the grid selection before CheckBox_Checked runs.
            focus_selected = GroupGrid.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();
            lost_focus = true;
        }

        private void view2_LostFocusRight(object sender, RoutedEventArgs e)
        {
            focus_selected_right = GroupGridRight.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();
            lost_focus_right = true;
        }

        /// <summary>
        /// Single Left grid checkbox clicked
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only the row checkbox named EntityCheckBox is handled; one click sets isSelected on
            // every selected row, or on the focus snapshot if focus had left the grid, and not
            // only on the clicked row.
            if (sender == null || !(sender is CheckBox) || (sender as CheckBox).Name != "EntityCheckBox")
                return;

            if (viewport_update == true)
                return;
               
            List<GeometryImportEntityViewModel> selected = GroupGrid.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();
            if(lost_focus)
                selected = focus_selected;

            if (selected == null)
                return;

            // Assumes a two-state checkbox, since IsChecked.Value needs a non-null value.
            var selected_value = (sender as CheckBox).IsChecked.Value;

            foreach (var item in selected)
            {
                item.isSelected = selected_value;
            }

            // The selection is dropped after use, and the grid is refocused unless the filter text
            // box holds focus; the snapshot then stops being used.
            GroupGrid.UnselectAll();
            if(filter_focus == false)
                GroupGrid.Focus();
            lost_focus = false;
        }

        /// <summary>
        /// Single Right grid checkbox clicked
        /// </summary>
        private void CheckBox_Checked_Right(object sender, RoutedEventArgs e)
        {
            // Mirror of CheckBox_Checked for the right grid, matching the checkbox named
            // EntityCheckBoxRight.
            if (sender == null || !(sender is CheckBox) || (sender as CheckBox).Name != "EntityCheckBoxRight")
                return;

            if (viewport_update == true)
                return;

            List<GeometryImportEntityViewModel> selected = GroupGridRight.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();
            if (lost_focus_right)
                selected = focus_selected_right;

            if (selected == null)
                return;

            var selected_value = (sender as CheckBox).IsChecked.Value;

            foreach (var item in selected)
            {
                item.isSelected = selected_value;
            }

            GroupGridRight.UnselectAll();
            if (filter_focus_right == false)
                GroupGridRight.Focus();
            lost_focus_right = false;
            }

        /// <summary>
        /// Move left grid selected entities to right
        /// </summary>
        private void CopyRight_Click(object sender, RoutedEventArgs e)
        {
            // Both grids are suspended while rows leave import_model and enter right;
            // viewport_update blocks selection write-back for the whole move.
            viewport_update = true;
            List<GeometryImportEntityViewModel> selected = GroupGrid.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();

            GroupGrid.BeginDataUpdate();
            GroupGridRight.BeginDataUpdate();
            foreach (var item in selected)
            {
                import_model.RemoveLeft(item);
            }
            foreach (var item in selected)
            {
                right.AddLeft(item);
            }
            foreach (var ent in selected)
            {
                // Moved entities are marked picked, unhidden and selected, then their color is
                // updated and they are regenerated so the viewport shows the new state.
                ent.isPicked = true;
                ent.isHiddenByFilter = false;
                ent.isSelected = true;
                ent.UpdateColor();
                ent.ent.Regen();
            }
            _vl.Entities.Regen();
            _vl.Invalidate();
            // Raised before EndDataUpdate and RefreshData, because both can run
            // grid_CustomRowFilter again, which would otherwise reset isSelected on the rows.
            stop_filter_visibility_update = true;
            GroupGrid.EndDataUpdate();
            GroupGridRight.EndDataUpdate();
            GroupGrid.RefreshData();
            GroupGridRight.RefreshData();
            _vl.Entities.ClearSelection();
            GroupGridRight.UnselectAll();
            GroupGrid.UnselectAll();
            // Both snapshots are cleared because they may still hold rows that have just moved to
            // the other grid.
            focus_selected.Clear();
            focus_selected_right.Clear();
            viewport_update = false;
            stop_filter_visibility_update = false;
        }

        /// <summary>
        /// Move right grid selected entities to left
        /// </summary>
        private void CopyLeft_Click(object sender, RoutedEventArgs e)
        {
            viewport_update = true;
            // The filter is reset first, so the rows coming back to the left grid are filtered
            // against empty criteria.
            HideFlyouts();

            var selected = GroupGridRight.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();

            GroupGrid.BeginDataUpdate();
            GroupGridRight.BeginDataUpdate();
            foreach (var item in selected)
                {
                    right.RemoveLeft(item);
                }
            foreach (var item in selected)
                {
                    import_model.AddLeft(item);
                }
            // A null toggle state counts as unchecked; each returned entity gets isSelected equal
            // to the opposite of the toggle, the same value grid_CustomRowFilter gives a visible
            // row.
            bool isChecked = filter_button.IsChecked.HasValue ? filter_button.IsChecked.Value : false;
            foreach (var ent in selected)
            {
                ent.isPicked = false;
                if (isChecked)
                    ent.isSelected = false;
                else
                    ent.isSelected = true;
                ent.UpdateColor();
                ent.ent.Regen();
            }
            this._vl.Entities.Regen();
            this._vl.Invalidate();
            stop_filter_visibility_update = true;
            GroupGrid.EndDataUpdate();
            GroupGridRight.EndDataUpdate();
            GroupGrid.RefreshData();
            GroupGridRight.RefreshData();
            _vl.Entities.ClearSelection();
            GroupGridRight.UnselectAll();
            GroupGrid.UnselectAll();
            focus_selected.Clear();
            focus_selected_right.Clear();
            viewport_update = false;
            stop_filter_visibility_update = false;
        }

        #endregion

        #endregion

        #region Filters

        /// <summary>
        /// Escapes the text, then turns an escaped ? into any single character and an escaped *
        /// into any run of characters, anchored at both ends; for example "*wall*" becomes
        /// "^.*wall.*$".
        /// </summary>
        static string WildCardToRegular(string value)
        {
            return "^" + System.Text.RegularExpressions.Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// ListSourceRowIndex indexes import_model.ents, so the left grid's source must be that
        /// list in the same order. A row stays visible when its layer name contains the filter text
        /// (wildcards allowed, case-sensitive), its color matches or no color is chosen, and its
        /// entity type matches; for instance a name filter of "A?" matches the layer "LAYER",
        /// because "A" is followed by another character.
        /// </summary>
        private void grid_CustomRowFilter(object sender, DevExpress.Xpf.Grid.RowFilterEventArgs e)
        {
            var listSourceRowIndex = e.ListSourceRowIndex;
            var geoms = import_model.ents;
            // check for the LayerName field
            if (filter.Name == "" || System.Text.RegularExpressions.Regex.IsMatch(geoms[listSourceRowIndex].LayerName, WildCardToRegular("*" + filter.Name + "*")))
            {
                // check for the color field
                if (filter == null || geoms[listSourceRowIndex].pure_color == filter.filter_color || filter.filter_color == no_color || filter.filter_color == no_color2)
                {
                    if (ComboFilter == null || filter.EntityTypeMatched(geoms[listSourceRowIndex].ent))
                    {
                        // For a visible row, isSelected is set to the opposite of the filter
                        // toggle, unless a bulk move has stop_filter_visibility_update raised.
                        if (filter_button != null && filter_button.IsChecked == true)
                        {
                            if(!stop_filter_visibility_update)
                                geoms[listSourceRowIndex].isSelected = false;
                            e.Visible = true;
                        }
                        else
                        {
                            if(!stop_filter_visibility_update)
                                geoms[listSourceRowIndex].isSelected = true;
                            e.Visible = true;
                        }
                        // isHiddenByFilter records the filter result on the view model, so the
                        // rest of the code can see which rows the grid hides.
                        geoms[listSourceRowIndex].isHiddenByFilter = false;
                        // Handled is true only for hidden rows, which tells the grid to use
                        // e.Visible; for visible rows Handled stays false.
                        e.Handled = !e.Visible;
                        return;
                    }
                }
            }

            // A row that fails any test is hidden, marked isHiddenByFilter, and deselected unless
            // a bulk move is running.
            if(!stop_filter_visibility_update)
                geoms[listSourceRowIndex].isSelected = false;
            e.Visible = false;
            geoms[listSourceRowIndex].isHiddenByFilter = true;
            e.Handled = !e.Visible;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded != true)
                return;
            // Marks typing in the filter box, so the checkbox handler leaves focus in the text
            // box.
            filter_focus = true;
            GroupGrid.RefreshData();
            _vl.Invalidate();
        }

        private void ColorFilter_ColorChanged(object sender, RoutedEventArgs e)
        {
            if (IsLoaded != true)
                return;
            // The refresh runs with viewport_update raised, so selection changes that the filter
            // causes are not written back to the entities.
            viewport_update = true;
            GroupGrid.RefreshData();
            _vl.Invalidate();
            _vl.Entities.Regen();
            viewport_update = false;
        }

        #endregion

        #region Menu Functionalities

        /// <summary>
        /// Rename Right Gird Selected Entities
        /// </summary>
        private void RenameEntities(object sender, EventArgs e)
        {
            // Renames the right grid's selected rows. For a new name "Beam" and three rows the
            // results are "Beam 1", "Beam 2" and "Beam 3" in selection order, while a single row
            // gets just "Beam"; cancelling the popup leaves all names unchanged.
            if (IsLoaded != true)
                return;

            List<GeometryImportEntityViewModel> selected = GroupGridRight.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();
            if (selected.Count < 1)
                return;

            EditTextPopup popup = new EditTextPopup(ParentWindow, "", "Edit Name");
            popup.ShowDialog();

            if (popup.ModelessResult == false)
                return;

            string new_name = popup.new_ent_name;
            int count = 0;
            bool is_count_needed = selected.Count > 1;
            string rename = "";
            foreach (var item in selected)
                {
                rename = new_name;
                if (is_count_needed)
                {
                    count += 1;
                    rename = rename + " " + count.ToString();
                }
                item.EntityName = rename;
                }

            }

        /// <summary>
        /// On File Selection Changed
        /// </summary>
        private void FileCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var item = GroupGrid.CurrentItem;
        }

        #endregion

        #region Filter Functionalities

        /// <summary>
        /// Hide/Show All Entities
        /// </summary>
        private void FilterViewport_Click(object sender, ItemClickEventArgs e)
        {
            // Sets isSelected on every left-model entity to the opposite of the toggle, the same
            // rule the row filter uses for visible rows, then refilters and redraws.
            viewport_update = true;
            BarCheckItem item = sender as BarCheckItem;
            if (item == null) return;
            var isChecked = item.IsChecked.Value;

            foreach (var ent in import_model.ents)
            {
                ent.isSelected = !isChecked;
            }

            this.GroupGrid.RefreshData();
            this._vl.Entities.Regen();
            this._vl.Invalidate();
            viewport_update = false;
        }

        /// <summary>
        /// Change day night mode
        /// </summary>
        private void DayNight_Click(object sender, ItemClickEventArgs e)
        {
            viewport_update = true;
            BarCheckItem item = sender as BarCheckItem;
            if (item == null) return;
            // Top and bottom get the same color, so the first viewport's background is flat; the
            // toggle switches between two fixed colors.
            if (item.IsChecked.Value == true)
            {
                this._vl.Viewports[0].Background.TopColor = System.Drawing.Color.FromArgb(255, 33, 40, 48);
                this._vl.Viewports[0].Background.BottomColor = System.Drawing.Color.FromArgb(255, 33, 40, 48);
            }
            else
            {
                this._vl.Viewports[0].Background.TopColor = System.Drawing.Color.FromArgb(255, 245, 232, 215);
                this._vl.Viewports[0].Background.BottomColor = System.Drawing.Color.FromArgb(255, 245, 232, 215);
            }
            this._vl.Invalidate();
            viewport_update = false;
        }

        #endregion

        #region Geometry Importing

        /// <summary>
        /// Each imported entity takes the current value as its Id and ParentNodeID, and the counter
        /// then goes up by one; only AddGeometries changes it and only upwards, so deleted entities
        /// do not give their ids back.
        /// </summary>
        public int UsedEntityIDs { get; private set; }

        /// <summary>
        /// Each tuple holds a usage, a file name and a map from layer name to entities. For every
        /// file, matching left and right file and layer tokens are built; the left layer tokens get
        /// the new view models and the right ones get empty lists, ready for rows moved across
        /// later. Tuples or layers with a null name and null entities are skipped.
        /// </summary>
        public void AddGeometries(List<Tuple<UsageEnum, string, Dictionary<string, List<Entity>>>> all)
        {
            if(all is null)
                return;

            // pre() must be paired with post(), which ends the grid data updates, clears the flags
            // and rebuilds the palette.
            pre();

            var file_tokens = new List<FileSelectionObj>();
            var file_tokens_right = new List<FileSelectionObj>();
            var new_ents = new List<GeometryImportEntityViewModel>();

            foreach (var file in all)
            {
                if (file == null || file.Item2 == null)
                    continue;

                var item1 = file.Item1;
                var file_name = file.Item2;
                var layerdata = file.Item3;

                var file_token = new FileSelectionObj(null) { file_name = file_name };
                file_tokens.Add(file_token);
                var file_token_right = new FileSelectionObj(null) { file_name = file_name };
                file_tokens_right.Add(file_token_right);

                // Layers are processed in order of their names, so the entity list follows that
                // order.
                foreach (var layer_entities in layerdata.OrderBy(layer_entities => layer_entities.Key))
                {
                    var layer_name = layer_entities.Key;
                    if (layer_name == null) continue;
                    var layer_data = layer_entities.Value;
                    if (layer_data == null) continue;

                    var layer_token = new LayerSelectionObj(file_token, null) { layer_name = layer_name };
                    file_token.layer_selection_obj.Add(layer_token);
                    var layer_token_right = new LayerSelectionObj(file_token_right, null) { layer_name = layer_name };
                    file_token_right.layer_selection_obj.Add(layer_token_right);

                    var current_layer_geoms = new List<GeometryImportEntityViewModel>();
                    if (current_layer_geoms == null)
                        continue;

                    foreach (var entity in layer_data)
                    {
                        if(entity == null)
                            continue;

                        // GlobalOffset must already be set; each entity is moved by the negated
                        // offset before it is stored.
                        entity.Translate(-1 * GlobalOffset);

                        var entity_index = current_layer_geoms.Count + 1;
                        var ent_name = type_to_string(entity) + (layer_data.Count == 1 ? "" : " " + entity_index.ToString());
                        GeometryImportEntityViewModel imported = new GeometryImportEntityViewModel(layer_token, null)
                        {
                            Id = UsedEntityIDs,
                            ParentNodeID = UsedEntityIDs.ToString(),
                            EntityName = ent_name,
                            FileName = file_name,
                            LayerName = layer_name,
                            file_selection = file_token,
                            layer_selection = layer_token,
                            ent = entity,
                            Usage = item1,
                        };
                        current_layer_geoms.Add(imported);
                        // The entity goes into the viewport right away; the left model receives
                        // the view models only after all files are processed.
                        _vl.Entities.Add(imported.ent);

                        UsedEntityIDs++;
                    }

                    new_ents.AddRange(current_layer_geoms);
                    layer_token.entity_selection_obj = current_layer_geoms;
                    layer_token_right.entity_selection_obj = new List<GeometryImportEntityViewModel>();
                }
            }

            if (file_tokens != null && file_tokens_right != null && new_ents != null)
            {
                // The file tokens are registered first and the entities are appended one by one;
                // the right model only receives the empty file and layer tokens.
                import_model.AddFiles(file_tokens);
                foreach (var ent in new_ents)
                {
                    import_model.ents.Add(ent);
                }
                right.AddFiles(file_tokens_right);
            }

            post();
        }

        /// <summary>
        /// Walks a group row's children in order and recurses into nested group rows, returning
        /// only data row handles.
        /// </summary>
        private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
        {
            List<int> indexedRows = new List<int>();
            for (int i = 0; i < GroupGrid.GetChildRowCount(groupRowHandle); i++)
            {
                int rowHandle = GroupGrid.GetChildRowHandle(groupRowHandle, i);
                if (GroupGrid.IsGroupRowHandle(rowHandle))
                    indexedRows.AddRange(GetDataRowHandlesInGroup(rowHandle));
                else
                    indexedRows.Add(rowHandle);
            }
            return indexedRows;
        }

        /// <summary>
        /// Removes the left grid's selected rows from the model and their entities from the
        /// viewport; the palette is rebuilt afterwards because removed colors may no longer occur.
        /// </summary>
        private void DeleteFile_Click(object sender, RoutedEventArgs e)
        {
            if (IsLoaded != true)
                return;

            viewport_update = true;
            List<GeometryImportEntityViewModel> selected = GroupGrid.SelectedItems.Cast<GeometryImportEntityViewModel>().ToList();

            GroupGrid.BeginDataUpdate();
            GroupGridRight.BeginDataUpdate();
            foreach (var item in selected)
            {
                import_model.RemoveLeft(item);
            }
            foreach (var ent in selected)
                this._vl.Entities.Remove(ent.ent);
            this._vl.Entities.Regen();
            this._vl.Invalidate();
            stop_filter_visibility_update = true;
            GroupGrid.EndDataUpdate();
            GroupGridRight.EndDataUpdate();
            GroupGrid.RefreshData();
            GroupGridRight.RefreshData();
            viewport_update = false;
            _vl.Entities.ClearSelection();
            UpdateColorPallete();
            GroupGridRight.UnselectAll();
            GroupGrid.UnselectAll();
            focus_selected.Clear();
            focus_selected_right.Clear();
            stop_filter_visibility_update = false;
        }

        private void ComboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded != true)
                return;
            // The type filter changed, so the left grid is filtered again with selection
            // write-back blocked.
            viewport_update = true;
            GroupGrid.RefreshData();
            this._vl.Invalidate();
            viewport_update = false;
        }

        private void GroupGrid_GroupRowCollapsed(object sender, RowEventArgs e)
        {
            // Collapsing and Collapsed together bracket a group collapse with viewport_update, so
            // selection changes caused by the collapse are not written to the entities.
            viewport_update = false;
        }

        private void GroupGrid_GroupRowCollapsing(object sender, RowAllowEventArgs e)
        {
            viewport_update = true;
        }

        /// <summary>
        /// Moves the layer to the origin
        /// </summary>
        private void AutoMoveToOrigin_Click(object sender, RoutedEventArgs e)
        {
            // Regenerating first brings each entity's BoxMin up to date. For each file, the
            // smallest bounding-box corner across all its layers is found, and every entity is
            // moved by minus its X and Y; for example a minimum of (10, -5, 3) gives a move of
            // (-10, 5, 0), and Z is never changed.
            this._vl.Entities.Regen();
            foreach (var file in import_model.files)
                {
                Point3D min = Point3D.MaxValue;
                foreach (var layer in file.layer_selection_obj)
                {
                    foreach (var ent in layer.entity_selection_obj)
                    {
                        min.X = Math.Min(min.X, ent.ent.BoxMin.X);
                        min.Y = Math.Min(min.Y, ent.ent.BoxMin.Y);
                        min.Z = Math.Min(min.Z, ent.ent.BoxMin.Z);
                    }
                }

                foreach (var layer in file.layer_selection_obj)
                {
                    foreach (var ent in layer.entity_selection_obj)
                    {
                        ent.ent.Translate(-min.X, -min.Y, 0);
                    }
                }
            }
            this._vl.Entities.Regen();
            this._vl.Invalidate();
        }
        #endregion

        #region Utility Functions

        void pre()
        {
            HideFlyouts();
            viewport_update = true;
            stop_filter_visibility_update = true;
            GroupGrid.BeginDataUpdate();
            GroupGridRight.BeginDataUpdate();
        }

        void post()
        {
            // Ends the bulk update from pre(): redraws, resumes and refreshes both grids, clears
            // the flags, clears selection, resets the filter, rebuilds the palette and drops both
            // focus snapshots.
            this._vl.Entities.Regen();
            this._vl.Invalidate();
            GroupGrid.EndDataUpdate();
            GroupGridRight.EndDataUpdate();
            this.GroupGrid.RefreshData();
            this.GroupGridRight.RefreshData();
            viewport_update = false;
            stop_filter_visibility_update = false;
            _vl.Entities.ClearSelection();
            // ZoomFit is only called once the viewport's window handle exists.
            if (_vl.IsHandleCreated)
                _vl.ZoomFit();
            filter.Reset();
            UpdateColorPallete();
            GroupGridRight.UnselectAll();
            GroupGrid.UnselectAll();
            focus_selected.Clear();
            focus_selected_right.Clear();
        }

        /// <summary>
        /// Entities that implement IFace are converted to meshes, any null result is dropped, and a
        /// null list gives back null.
        /// </summary>
        private static List<devDept.Eyeshot.Entities.Entity> convert(IList<Entity> buf)
        {
            if (buf == null)
                return null;
            var convert_buf = new List<Entity>();
            foreach (var ent_item in buf)
            {
                var ent = (ent_item is IFace) ? Geometer.ConvertToMesh(ent_item) : ent_item;
                if (ent != null)
                    convert_buf.Add(ent);
            }
            return convert_buf;
        }

        /// <summary>
        /// Writes a numbered list, one "1).&lt;tab&gt;name" line per file, to a temporary text file
        /// and opens it in notepad.exe; an empty list writes nothing.
        /// </summary>
        private static void DumpNoEntityFileLog(List<string> file_names)
        {
            if (file_names.Count == 0)
                return;
            string log_file = TemporaryPersistence.get_temp_file("log", "txt");
            StreamWriter file = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(log_file));
            file.WriteLine("WARNING!!");
            file.WriteLine("Following files has no entities or cannot be read");
            int i = 1;
            foreach (var file_name in file_names)
            {
                file.WriteLine(i.ToString() + ").\t" + file_name);
                i++;
            }
            file.Close();
            System.Diagnostics.Process.Start("notepad.exe", log_file);
        }

        #endregion

        #region Static File Reading Implementations

        /// <summary>
        /// Shows the usage dialog and then the file dialog; usage_set and file_set tell the caller
        /// which step was confirmed. The result is null if there is no window or either dialog is
        /// cancelled, and otherwise holds one tuple per file that yielded at least one layer group.
        /// </summary>
        public static List<Tuple<UsageEnum, string, Dictionary<string, List<Entity>>>> GetGeometriesFromFile(UsageWindow uw, out bool usage_set, out bool file_set)
        {
            usage_set = false;
            file_set = false;
            List<Tuple<UsageEnum, string, Dictionary<string, List<Entity>>>> buf = null;
            if (uw is null)
                return buf;

            var no_ent_files = new List<string>();

            uw.ShowDialog();
            usage_set = uw.Result;
            if (!usage_set)
                return buf;
            var usage = uw?.Usage;

            var openFileDialog = GeomFileDiaglog.getOpenGeomFileDialog();
            file_set = openFileDialog.ShowDialog().Value;
            if (!file_set)
                return buf;

            GeometryImporter importer = new GeometryImporter();
            buf = new List<Tuple<UsageEnum, string, Dictionary<string, List<Entity>>>>();
            foreach (var file_name in openFileDialog.FileNames)
            {
                var _fileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(file_name);
                _fileName = (_fileName != null && _fileName != "") ? _fileName : "Unknown File";

                LayerKeyedCollection coll = null;
                List<Entity> geoms = null;
                int code = 0;
                // Files that give no usable entities or layers are listed in the log only when the
                // reader returns code 0; files with any other code are skipped without being
                // logged.
                importer.SlowReader(file_name, out code, out geoms, out coll);
                List<Entity> convert_geoms = convert(geoms);
                if (convert_geoms is null || convert_geoms.Count == 0 || coll is null || coll.Count == 0)
                {
                    if (code == 0)
                        no_ent_files.Add(_fileName);
                    continue;
                }
                var buf2 = new Dictionary<string, List<Entity>>();

                foreach (var ent in convert_geoms)
                {
                    if (ent == null)
                        continue;
                    var layer_name = ent.LayerName;
                    // An entity whose layer is not in the file's layer collection goes to
                    // "Default" if that layer exists, and is dropped if it does not.
                    if (!coll.Contains(layer_name))
                    {
                        layer_name = "Default";
                        if (!coll.Contains(layer_name))
                            continue;
                    }
                    var layer = coll[layer_name];
                    if (layer == null || layer.Name == null)
                        continue;
                    // Grouping uses the layer's own Name from the collection, so entities that
                    // share a layer end up in one list.
                    var key = layer.Name;
                    List<Entity> layer_ents = null;
                    if (!buf2.TryGetValue(key, out layer_ents))
                    {
                        layer_ents = new List<Entity>();
                        buf2.Add(key, layer_ents);
                    }
                    layer_ents?.Add(ent);
                }

                if (buf2.Count > 0)
                    buf.Add(new Tuple<UsageEnum, string, Dictionary<string, List<Entity>>>(usage.Value, _fileName, buf2));
            }

            DumpNoEntityFileLog(no_ent_files);
            return buf;
        }

        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            bool _usage_set = false;
            bool _file_set = false;
            // The dialog flags are not used here; AddGeometries returns at once when the result is
            // null.
            AddGeometries(GetGeometriesFromFile(UsageWindow, out _usage_set, out _file_set));
        }

        #endregion

        #region Grid Utilities

        private void ExecuteRowDoubleClickCommand()
        {
            // Acts only when the left grid is loaded and has a selection, and uses the first
            // selected row.
            if (!GroupGrid.IsLoaded || GroupGrid.SelectedItems == null || GroupGrid.SelectedItems.Count < 1)
                return;

            var layerName = (GroupGrid.SelectedItems[0] as GeometryImportEntityViewModel).LayerName;
            try
            {
                // A clipboard failure is ignored, and the message box below is shown whether or
                // not the copy worked.
                System.Windows.Clipboard.SetText(layerName);
            }
            catch (Exception) { }

            System.Windows.MessageBox.Show("Layer name was copied to clipboard: " + layerName);
        }

        public ICommand RowDoubleClickCommand { get; private set; }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases the viewport first, then detaches it from the host and disposes the host; the
        /// null checks let Dispose be called more than once.
        /// </summary>
        public void Dispose()
        {
            _vl?.Dispose();

            if (locationWFH != null)
            {
                locationWFH.Child = null;
                locationWFH.Dispose();
                locationWFH = null;
            }
        }

        #endregion
    }
}
