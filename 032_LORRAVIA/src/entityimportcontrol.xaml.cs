/*
 * Hosts an Eyeshot viewport beside a DevExpress tree grid for importing geometry files. Files are
 * read, their entities are grouped by layer, and the result is wrapped in file, layer and entity
 * view models held by import_model. AddGeometries, framed by pre and post, builds that tree, and
 * post rebuilds the viewport from import_model.ents through RestoreEntities. Deletion and the
 * visibility and pick toggles edit the same view models, then regenerate and redraw the viewport.
 * Selection is mirrored both ways between viewport and grid, and the viewport_update flag stops
 * the grid handler from reacting while the control changes selection itself. Filtering by name
 * wildcard, color and entity type runs in the grid's custom row filter, and pick state feeds the
 * triangle count exposed through dependency properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Forms.Integration;

using Microsoft.Win32;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;

using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;

using Dallatix;



using LORRAVIA;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using LORRAVIA.UserInterface;

using Alphaleonis.Win32.Filesystem;
using System.Diagnostics;
using Render;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;


namespace LORRAVIA
{
    public partial class EntityImportControl : UserControl, IDisposable, INotifyPropertyChanged, IFilterPickedSource
    {
        #region VIEWMODEL

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName only when the argument is omitted; the callers here
        /// pass explicit names such as "roles" or "IsFileSelected" for computed properties that
        /// have no setter of their own. The null check skips raising when nothing is bound.
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public UsageWindow UsageWindow;

        // This gives a GlobalOffset to all geometry upon import
        public static readonly DependencyProperty GlobalOffsetProperty = DependencyProperty.Register(
        "GlobalOffset", typeof(Vector3D), typeof(EntityImportControl), new PropertyMetadata(OnGlobalOffsetChanged));
        /// <summary>
        /// The getter uses "as", so it returns null until a value is set, and both change callbacks
        /// test for null before building Transform. AddGeometries subtracts this offset from every
        /// imported entity: an entity at (1000, 500, 0) with an offset of (1000, 500, 0) lands at
        /// the origin.
        /// </summary>
        public Vector3D GlobalOffset
        {
            get { return GetValue(GlobalOffsetProperty) as Vector3D; }
            set { SetValue(GlobalOffsetProperty, value); }
        }
        public static void OnGlobalOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EntityImportControl control = obj as EntityImportControl;

            if (control != null)
            {
                // The transform helper is built once GlobalOffset is set; later GlobalOffset
                // changes do not rebuild it, while a TransformedNode change rebuilds it with the
                // new node.
                if(control.GlobalOffset != null && control.Transform == null)
                    control.Transform = new TransfromEntitiesPreviewable(control._vl, control.GlobalOffset, control.TransformedNode);
            }
        }

        /// <summary>
        /// Bound node handed to TransfromEntitiesPreviewable together with the viewport and
        /// GlobalOffset; setting it replaces Transform whenever GlobalOffset is already set.
        /// </summary>
        public static readonly DependencyProperty TransformedNodeProperty = DependencyProperty.Register(
        "TransformedNode", typeof(GeometryNode), typeof(EntityImportControl), new PropertyMetadata(OnTransformedNodeChanged));
        public GeometryNode TransformedNode
        {
            get { return GetValue(TransformedNodeProperty) as GeometryNode; }
            set { SetValue(TransformedNodeProperty, value); }
        }
        public static void OnTransformedNodeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EntityImportControl control = obj as EntityImportControl;

            if (control != null)
            {
                // Unlike OnGlobalOffsetChanged, a node change rebuilds the helper whenever
                // GlobalOffset is set.
                if (control.GlobalOffset != null)
                    control.Transform = new TransfromEntitiesPreviewable(control._vl, control.GlobalOffset, control.TransformedNode);
            }
        }

        private bool _hide_excavation = false; // don't show the excavation role. If hide_excavation is changed, notify so that the this.roles list updates
        /// <summary>
        /// The setter raises change notices for roles and entity_roles as well, because both
        /// getters pick their list from this flag. File, layer and entity view models that already
        /// exist keep the list reference they were given in AddGeometries.
        /// </summary>
        public bool hide_excavation
        {
            set
            {
                this._hide_excavation = value;
                NotifyPropertyChanged("hide_excavation");
                NotifyPropertyChanged("roles");
                NotifyPropertyChanged("entity_roles");
            }
            get
            {
                return _hide_excavation;
            }
        }

        // This determines the Post Processing checkbox is ticked
        public static readonly DependencyProperty ShowPostProcessingProperty = DependencyProperty.Register(
        "ShowPostProcessing", typeof(bool?), typeof(EntityImportControl), new PropertyMetadata(false, OnShowPostProcessingChanged));
        /// <summary>
        /// Stored as bool? with a default of false; the change callback acts only when a value is
        /// present.
        /// </summary>
        public bool? ShowPostProcessing
        {
            get { return GetValue(ShowPostProcessingProperty) as bool?; }
            set { SetValue(ShowPostProcessingProperty, value); }
        }
        /// <summary>
        /// Any non-null value runs RestoreEntities with makePickedVisible set, so each entity's
        /// visibility is reset to its pick state. The triangle count and recommendation are
        /// recomputed only when the box is ticked.
        /// </summary>
        public static void OnShowPostProcessingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EntityImportControl control = obj as EntityImportControl;

            if (control != null)
            {
                if (control.ShowPostProcessing.HasValue)
                {
                    bool toggled = control.ShowPostProcessing.Value;
                    control.RestoreEntities(true, toggled);
                }
            }
        }

        /// <summary>
        /// -1 is both the default and the value updatePostProcessingData sets when there are no
        /// entities, which keeps "nothing imported" apart from "entities present but none picked",
        /// which gives 0.
        /// </summary>
        public static readonly DependencyProperty TotalTriangleCountProperty = DependencyProperty.Register(
        "TotalTriangleCount", typeof(int), typeof(EntityImportControl), new PropertyMetadata(-1));
        public int TotalTriangleCount
        {
            get { return (int)GetValue(TotalTriangleCountProperty); }
            set { SetValue(TotalTriangleCountProperty, value); }
        }

        /// <summary>
        /// Set by updatePostProcessingData when the picked triangle total exceeds the
        /// simplification limit.
        /// </summary>
        public static readonly DependencyProperty SimplificationRecommendedProperty = DependencyProperty.Register(
        "SimplificationRecommended", typeof(bool?), typeof(EntityImportControl), new PropertyMetadata(false));
        public bool? SimplificationRecommended
        {
            get { return GetValue(SimplificationRecommendedProperty) as bool?; }
            set { SetValue(SimplificationRecommendedProperty, value); }
        }

        /// <summary>
        /// Role choices for file and layer rows. Only these lists contain the mixed role, which a
        /// group row can show when its children differ.
        /// </summary>
        protected List<String> _roles = new List<String> { "Geology", CAD3DGraph.CONSTRUCTION_ROLE, CAD3DGraph.EXCAVATION_ROLE, SelectionObj.MIXED_ROLE };
        /// <summary>
        /// Role choices for entity rows; an entity has exactly one role, so the mixed role is
        /// absent.
        /// </summary>
        protected List<String> _entity_roles = new List<String> { "Geology", CAD3DGraph.CONSTRUCTION_ROLE, CAD3DGraph.EXCAVATION_ROLE };

        /// <summary>
        /// The same two lists minus the excavation role, returned while hide_excavation is true.
        /// </summary>
        protected List<String> _roles_no_excavation = new List<String> { "Geology", CAD3DGraph.CONSTRUCTION_ROLE, SelectionObj.MIXED_ROLE };
        protected List<String> _entity_roles_no_excavation = new List<String> { "Geology", CAD3DGraph.CONSTRUCTION_ROLE };

        /// <summary>
        /// AddGeometries assigns roles to file and layer rows and entity_roles to entity rows, so
        /// both getters must be read after hide_excavation is set for new rows to use the reduced
        /// lists.
        /// </summary>
        public List<String> roles { get { if (hide_excavation) return _roles_no_excavation; return _roles; } }
        public List<String> entity_roles { get { if (hide_excavation) return _entity_roles_no_excavation; return _entity_roles; } }

        private string _globalRole = "Geology";
        /// <summary>
        /// Assigning the current value returns early, so no notices are raised. A change also
        /// notifies IsRoleColumnVisible, since that property is derived from this one.
        /// </summary>
        public string GlobalRole { get { return _globalRole; } set { if (_globalRole == value) return; _globalRole = value; NotifyPropertyChanged("GlobalRole"); NotifyPropertyChanged("IsRoleColumnVisible"); } }

        private string _surfaceType = "";
        /// <summary>
        /// When empty, AddGeometries names entities after their Eyeshot class. Otherwise it names
        /// them after the type of their EntityData, falling back to this text when EntityData is
        /// null.
        /// </summary>
        public string surfaceType { get { return _surfaceType; } set { _surfaceType = value; } }

        /// <summary>
        /// The per-row role column is shown only when the global role is the mixed role.
        /// </summary>
        public bool IsRoleColumnVisible { get { return GlobalRole == SelectionObj.MIXED_ROLE; } }

        #endregion

        #region FILTERING
        private List<SelectionObj> focus_selected = new List<SelectionObj>(); // keeps track of which elements are actually selected if view doesn't have focus
        private Color no_color = Color.FromArgb(0, 0, 0, 0); // default color which represents no color filter
        /// <summary>
        /// Colors.Transparent is #00FFFFFF while no_color is #00000000; both have zero alpha but
        /// different RGB, so the filter must test both to detect an unset color.
        /// </summary>
        private Color no_color2 = Colors.Transparent; // another default color which represents no color filter
        /// <summary>
        /// Guard flag: while true, GroupGrid_SelectionChanged returns at once, so grid selection
        /// changes made by the control itself, or by expanding and collapsing rows, are not echoed
        /// back into the view models.
        /// </summary>
        private bool viewport_update = false;

        // event triggered on selection change for viewport layout 1 - highlights the selected nodes on the grid view
        private void ViewportLayout1_SelectionChanged(object sender, devDept.Eyeshot.Environment.SelectionChangedEventArgs e)
        {
            // Grid row handles are not meaningful before the control is loaded.
            if (!IsLoaded) return;
            viewport_update = true;

            // should_scroll records whether any row matched; deepest_handle keeps the handle of
            // the first matching row in visible order, which is the one scrolled to.
            bool should_scroll = false;
            int deepest_handle = -1;

            // The grid selection is rebuilt from scratch to match the viewport. viewport_update is
            // already true, so the grid's selection handler ignores these changes.
            GroupGrid.UnselectAll();
            // A hash set makes each row's membership test constant time instead of scanning all
            // viewport entities per row.
            HashSet<devDept.Eyeshot.Entities.Entity> entities_selected = new HashSet<devDept.Eyeshot.Entities.Entity>(_vl.Entities.Where(i => i.Selected).ToList());
            GroupGrid.BeginSelection();
            // Only rows currently visible in the grid are checked, so entities under collapsed or
            // filtered-out rows are not selected in the grid even if they are selected in the
            // viewport.
            for (int v_i = 0; v_i < GroupGrid.VisibleRowCount; v_i++)
            {
                int row_handle = GroupGrid.GetRowHandleByVisibleIndex(v_i);
                SelectionObj so = GroupGrid.GetRow(row_handle) as SelectionObj;
                if (so is GeometryImportEntityViewModel)
                {
                    if (entities_selected.Count > 0 && entities_selected.Contains((so as GeometryImportEntityViewModel).ent))
                    {
                        GroupGrid.SelectItem(row_handle);
                        if (!should_scroll)
                        {
                            should_scroll = true;
                            deepest_handle = row_handle;
                        }
                    }
                }
            }
            GroupGrid.EndSelection();
            // Scrolling happens after EndSelection so the grid has applied the selection;
            // UpdateLayout forces the scroll to take effect at once.
            if (should_scroll)
            {
                GroupGrid.View.ScrollIntoView(deepest_handle);
                GroupGrid.View.UpdateLayout();
            }
            // Cleared before Invalidate so later user clicks in the grid are handled normally
            // again.
            viewport_update = false;
            _vl.Invalidate();
        }

        // event triggered on selection change for grid view 2 - highlights the selected nodes on the viewport
        private void GroupGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // make the transform tools visible
            if (GroupGrid != null && GroupGrid.SelectedItems != null && GroupGrid.SelectedItems.Cast<SelectionObj>().Any(si => (si is GeometryImportEntityViewModel)))
                TransformationTools.IsEnabled = true;
            else
                TransformationTools.IsEnabled = false;

            // Stops here while the viewport handler is driving the selection, or while a role
            // dropdown is open (justOpenedCombo), so picking a role does not rework the selection.
            if (!IsLoaded || viewport_update || GroupGrid.SelectedItems == null || justOpenedCombo) return;

            GroupGrid.BeginDataUpdate();
            // Snapshot of the grid selection; this handler later replaces GroupGrid.SelectedItems,
            // so the live collection is not enumerated after that point.
            HashSet<SelectionObj> selected = new HashSet<SelectionObj>(GroupGrid.SelectedItems.Cast<SelectionObj>());

            // Entity view models outside the new selection lose their isSelected flag; only
            // import_model.ents is scanned here, not file or layer rows.
            foreach (SelectionObj so in import_model.ents.Except(selected).Cast<SelectionObj>().ToList())
            {
                if (so.isSelected)
                    so.isSelected = false;
            }

            // Starts from the rows the user chose and adds every descendant that AddAllChildren
            // collects, so selecting a file or layer row also selects the rows beneath it in the
            // grid.
            HashSet<SelectionObj> all_to_select = new HashSet<SelectionObj>(selected);
            foreach (SelectionObj so in selected)
            {
                so.isSelected = true;
                List<SelectionObj> all_children = new List<SelectionObj>();
                so.AddAllChildren(ref all_children);

                foreach (SelectionObj child in all_children)
                {
                    if (!all_to_select.Contains(child))
                    {
                        all_to_select.Add(child);
                    }
                }
            }
            GroupGrid.EndDataUpdate();
            // Assigned after EndDataUpdate so the grid applies the expanded selection in one step.
            GroupGrid.SelectedItems = all_to_select.ToList();
            // Regen then Invalidate makes the viewport redraw after the isSelected flags change.
            _vl.Entities.Regen();
            _vl.Invalidate();
        }

        // huge hack to make the selected entities of grid 2 persist once you click off the grid
        private void view2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Nothing is saved when the grid has no selection collection, so focus_selected keeps
            // its previous contents.
            if (GroupGrid.SelectedItems == null)
                return;

            // Copied into a new list so the saved rows do not change when the grid selection
            // changes later.
            List<SelectionObj> ret = new List<SelectionObj>(GroupGrid.SelectedItems.Cast<SelectionObj>().ToList());
            focus_selected = ret;
        }

        // Converts strings with wild card characters (*) to a regex equivalent
        // basically turns 'A*B*C' to '.*A.*B.*C.*' for an accurate wildcard character comparison
        private static string WildCardToRegular(string value)
        {
            // Regex.Escape turns "*" into "\*" and "?" into "\?", which the replaces then map to
            // ".*" and ".". For example "A*B?" becomes "^A.*B.$"; the anchors require the whole
            // name to match.
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        // custom filtering methods
        // for both the search name filter and the color filter
        private void tree_CustomRowFilter(object sender, DevExpress.Xpf.Grid.TreeList.TreeListNodeFilterEventArgs e)
        {
            // Runs for each tree node on RefreshData. A row stays visible only if it passes all
            // three tests: name, color and entity type.
            SelectionObj so = e.Node.Content as SelectionObj;
            // The filter text is wrapped in "*", so typing "wall" matches any DisplayName
            // containing "wall", through the pattern "^.*wall.*$". The match is case-sensitive.
            if (filter.Name == "" || Regex.IsMatch(so.DisplayName, WildCardToRegular("*" + filter.Name + "*")))
            {
                // Either of the two transparent sentinel colors means no color filter, so every
                // color passes.
                if (filter == null || so.color == filter.filter_color || filter.filter_color == no_color || filter.filter_color == no_color2)
                {
                    // When ComboFilter exists, only entity rows whose entity is accepted by
                    // filter.EntityTypeMatched pass this test.
                    if (ComboFilter == null || (so is GeometryImportEntityViewModel && filter.EntityTypeMatched((so as GeometryImportEntityViewModel).ent)))
                    {
                        e.Visible = true;
                        // isHiddenByFilter is read by OnPickClicked, which skips hidden rows when
                        // applying a pick to the selection.
                        so.isHiddenByFilter = false;
                        e.Handled = !e.Visible;
                        return;
                    }
                }
            }
            // Any failed test hides the row. Handled is set to the opposite of Visible, so it is
            // true only for hidden rows.
            e.Visible = false;
            so.isHiddenByFilter = true;
            e.Handled = !e.Visible;
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded) return;
            // RefreshData makes the grid rerun tree_CustomRowFilter with the new search text.
            GroupGrid.RefreshData();
            _vl.Invalidate();
        }
        private void ColorFilter_ColorChanged(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            viewport_update = true; // some hack to make sure expanding/collapsing nodes doesn't trigger a selectionchanged event
            GroupGrid.RefreshData();
            _vl.Invalidate();
            _vl.Entities.Regen();
            viewport_update = false;
        }

        // Click event - asks for a new name for the selected entities
        private void RenameEntities(object sender, EventArgs e)
        {
            if (!IsLoaded) return;

            List<SelectionObj> just_selected = GroupGrid.SelectedItems.Cast<SelectionObj>().ToList();
            // Returns before the dialog when no rows are selected.
            if (just_selected.Count < 1) return;

            EditTextPopup etp = new EditTextPopup(ParentWindow, "", "Edit Name");
            etp.ShowDialog();

            // A cancelled dialog leaves ModelessResult false.
            if (!etp.ModelessResult) return;

            string new_name = etp.new_ent_name;
            int i = 0;
            // With several rows, each row's name gets a running number: three rows and the name
            // "Wall" give "Wall 1", "Wall 2" and "Wall 3". A single row keeps "Wall" unchanged.
            bool multiple = just_selected.Count > 1;
            string mod_name = "";
            foreach (SelectionObj so in just_selected)
            {
                mod_name = new_name;
                if (multiple)
                {
                    i++;
                    mod_name += " " + i;
                }
            }

        }

        // Click event - This is run when any of the file group checkboxes are clicked [pick/unpick]
        private void FileCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var vm = GroupGrid.CurrentItem;
        }

        // Click event - Given if the 'Show Entities Just Picked' button is clicked
        // there are two filtering methods - list [this filters the original entity collection] and view [this filter for the view only]
        // if either of them is true, we filter more the entities combined with the regular filters if the button is toggled up
        public static readonly DependencyProperty ShowInListJustPickedProperty = DependencyProperty.Register(
        "ShowInListJustPicked", typeof(bool?), typeof(EntityImportControl), new PropertyMetadata(false));
        public bool? ShowInListJustPicked
        {
            get { return GetValue(ShowInListJustPickedProperty) as bool?; }
            set { SetValue(ShowInListJustPickedProperty, value); }
        }
        /// <summary>
        /// A null (indeterminate) toggle state counts as false.
        /// </summary>
        public bool getShowInListJustPicked()
        {
            if (ShowInListJustPicked.HasValue) return ShowInListJustPicked.Value;
            return false;
        }
        public static readonly DependencyProperty ShowInViewportJustPickedProperty = DependencyProperty.Register(
        "ShowInViewportJustPicked", typeof(bool?), typeof(EntityImportControl), new PropertyMetadata(false));
        public bool? ShowInViewportJustPicked
        {
            get { return GetValue(ShowInViewportJustPickedProperty) as bool?; }
            set { SetValue(ShowInViewportJustPickedProperty, value); }
        }
        /// <summary>
        /// A null toggle state counts as false, as in getShowInListJustPicked.
        /// </summary>
        public bool getShowInViewportJustPicked()
        {
            if (ShowInViewportJustPicked.HasValue) return ShowInViewportJustPicked.Value;
            return false;
        }
        /// <summary>
        /// When checked, every file is asked to hide all entities that are not picked; when
        /// unchecked, to show them again. Regen is needed because visibility changes what the
        /// viewport draws.
        /// </summary>
        private void OnShowInViewportJustPickedButtonClicked(object sender, RoutedEventArgs e)
        {
            viewport_update = true;

            ToggleButton tb = sender as ToggleButton;
            if (tb == null) return;

            // Read with .Value, so a three-state toggle in its null state would throw here.
            bool hide_all = tb.IsChecked.Value;

            GroupGrid.BeginDataUpdate();

            // The change is applied per file through FileSelectionObj.SetAllNotPickedVisibility
            // inside one data update, so the grid refreshes once.
            foreach (FileSelectionObj fso in import_model.files)
                fso.SetAllNotPickedVisibility(!hide_all);

            GroupGrid.EndDataUpdate();
            _vl.Entities.Regen();
            _vl.Invalidate();
            viewport_update = false;
        }

        // Click event - day - night version
        // toggles the background
        private void DayNight_Click(object sender, RoutedEventArgs e)
        {
            // Setting the top and bottom background colors to the same value gives a flat
            // background: a dark slate tone when checked, white when unchecked. Only the first
            // viewport is changed.
            viewport_update = true;
            ToggleButton tb = sender as ToggleButton;
            if (tb == null) return;

            if (tb.IsChecked.Value)
            {
                _vl.Viewports[0].Background.TopColor = System.Drawing.Color.FromArgb(255, 33, 40, 48);
                _vl.Viewports[0].Background.BottomColor = System.Drawing.Color.FromArgb(255, 33, 40, 48);
            }
            else
            {
                _vl.Viewports[0].Background.TopColor = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                _vl.Viewports[0].Background.BottomColor = System.Drawing.Color.FromArgb(255, 255, 255, 255);
            }

            _vl.Invalidate();
            viewport_update = false;
        }
        #endregion

        /// <summary>
        /// Normalizes imported entities: faces become meshes through Geometer.ConvertToMesh, and
        /// lines become two-point LinearPaths. A null input returns null, and a conversion that
        /// yields null is dropped, so the result can be shorter than the input.
        /// </summary>
        private static List<devDept.Eyeshot.Entities.Entity> convert(IList<devDept.Eyeshot.Entities.Entity> buf)
        {
            if (buf == null) return null;
            List<devDept.Eyeshot.Entities.Entity> converted = new List<devDept.Eyeshot.Entities.Entity>();

            foreach(var el in buf)
            {
                devDept.Eyeshot.Entities.Entity ent = null;
                if (el is devDept.Eyeshot.Entities.IFace)
                {
                    ent = Geometer.ConvertToMesh(el);
                }
                else if (el is devDept.Eyeshot.Entities.Line)
                {
                    var line = el as devDept.Eyeshot.Entities.Line;
                    // Layer, entity data, color and color method are copied so the new path groups
                    // and displays like the original line.
                    ent = new LinearPath(new Point3D[] { line.StartPoint, line.EndPoint });
                    ent.LayerName = line.LayerName;
                    ent.EntityData = line.EntityData;
                    ent.Color = line.Color;
                    ent.ColorMethod = line.ColorMethod;
                }
                else
                {
                    ent = el;
                }

                if (ent != null)
                    converted.Add(ent);
            }
            return converted;
        }


        /// <summary>
        /// Writes a numbered list of unreadable or empty files to a temporary text file and opens
        /// it in Notepad. Two names give lines "1).\tA" and "2).\tB". An empty list writes nothing
        /// and opens nothing.
        /// </summary>
        private static void DumpNoEntityFileLog(List<string> file_names)
        {
            if (file_names.Count == 0) return;
            // dump which files have no entities because they're not supported
            string path = TemporaryPersistence.get_temp_file("log", "txt");
            // File.Create here is the AlphaFS File class imported through
            // Alphaleonis.Win32.Filesystem; the writer is closed before Notepad is started so the
            // file is complete when opened.
            System.IO.StreamWriter sr = new System.IO.StreamWriter(File.Create(path));
            sr.WriteLine("WARNING!!");
            sr.WriteLine("Following files has no entities or cannot be read");

            int i = 1;
            foreach (string file_name in file_names)
            {
                sr.WriteLine(i + ").\t" + file_name);
                i++;
            }
            sr.Close();
            Process.Start("notepad.exe", path);
        }

        // Click event - Add geometry file from disk
        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            bool file_set;

            // On a cancelled dialog GetGeometriesFromFile returns null and AddGeometries returns
            // at once; file_set is not needed beyond that.
            AddGeometries(GetGeometriesFromFile(out file_set));

            /* force an update */
            GroupGrid.ItemsSource = null;
            // Setting ItemsSource to null and back forces the grid to rebind to the file list,
            // even when nothing was added.
            GroupGrid.ItemsSource = import_model.files;
        }

        /// <summary>
        /// Must be paired with post: it hides the flyouts, sets viewport_update so the grid
        /// selection handler stays idle, and opens a grid data update that post closes.
        /// </summary>
        private void pre()
        {
            HideFlyouts();
            viewport_update = true;
            GroupGrid.BeginDataUpdate();
        }
        /// <summary>
        /// Rebuilds the viewport from import_model.ents, closes the data update opened by pre,
        /// clears the guard flag and every selection, zooms to fit once the Win32 handle exists,
        /// resets the filter and rebuilds the color palette. Any exception is swallowed, so the
        /// steps after a failing one are skipped.
        /// </summary>
        private void post()
        {
            try
            {
                RestoreEntities(false, false);
                GroupGrid.EndDataUpdate();
                GroupGrid.RefreshData();
                viewport_update = false;
                _vl.Entities.ClearSelection();
                if (_vl.IsHandleCreated) _vl.ZoomFit();
                // The filter is reset after a load, so newly added rows are not hidden by an old
                // search or color.
                filter.Reset();
                UpdateColorPallete();
                GroupGrid.UnselectAll();
                focus_selected.Clear();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the geometry open dialog and returns null when it is cancelled. Otherwise it loads
        /// every chosen file, since FileNames holds all selected paths.
        /// </summary>
        public static List<Tuple<string, Dictionary<string,List<devDept.Eyeshot.Entities.Entity>>>> GetGeometriesFromFile(out bool file_set)
        {
            file_set = false;
            var ret = GeomFileDiaglog.getOpenGeomFileDialog();
            file_set = ret.ShowDialog().Value;
            if (!file_set) return null;

            return GetGeometriesFromChosenFile(ret.FileNames.ToList());
        }

        /// <summary>
        /// Reads each file with GeometryImporter.SlowReader, converts its entities, and groups them
        /// by layer name into one tuple per file. Files that give no entities or layers are
        /// skipped, and their names are logged to Notepad at the end.
        /// </summary>
        public static List<Tuple<string, Dictionary<string, List<devDept.Eyeshot.Entities.Entity>>>> GetGeometriesFromChosenFile(IEnumerable<string> filenames)
        {
            List<Tuple<string, Dictionary<string, List<devDept.Eyeshot.Entities.Entity>>>> all = null;
            List<string> no_entity_files = new List<string>();
            GeometryImporter importer = new GeometryImporter();

            all = new List<Tuple<string, Dictionary<string, List<devDept.Eyeshot.Entities.Entity>>>>();
            foreach (string file_name in filenames) // one file per loop
            {
                string file_name_only = Alphaleonis.Win32.Filesystem.Path.GetFileName(file_name);
                // A path with no file-name part is labelled "Unknown File".
                file_name_only = file_name_only != null && file_name_only != "" ? file_name_only : "Unknown File";

                LayerKeyedCollection layer_buf = null;
                List<devDept.Eyeshot.Entities.Entity> ent_buf = null;

                int loadflag = 0;
                // loadflag is an out value of the importer; only files that come back with flag 0
                // are listed in the log when empty.
                importer.SlowReader(file_name, out loadflag, out ent_buf, out layer_buf);

                List<devDept.Eyeshot.Entities.Entity> converted_ent_buf = convert(ent_buf);

                // A file with no converted entities or no layer table yields no tuple. Unless
                // loadflag is 0 it is skipped without being logged.
                if (converted_ent_buf == null || converted_ent_buf.Count == 0 || layer_buf == null || layer_buf.Count == 0)
                {
                    if (loadflag == 0)
                        no_entity_files.Add(file_name_only);
                    continue;
                }
                Dictionary<string, List<devDept.Eyeshot.Entities.Entity>> layer_buf_dict = new Dictionary<string, List<devDept.Eyeshot.Entities.Entity>>();
                foreach (var el in converted_ent_buf)
                {
                    if (el == null) continue;

                    string ent_layer_name = el.LayerName;
                    // An entity whose layer is missing from the file's layer table is moved to the
                    // "Default" layer if that exists; otherwise the entity is dropped.
                    if (!layer_buf.Contains(ent_layer_name))
                    {
                        ent_layer_name = "Default";
                        if (!layer_buf.Contains(ent_layer_name))
                            continue;
                    }

                    // The layer table entry supplies the name used as the dictionary key, rather
                    // than the entity's own LayerName text.
                    Layer ent_layer = layer_buf[ent_layer_name];

                    if (ent_layer == null || ent_layer.Name == null)
                        continue;
                    string layer_name = ent_layer.Name;

                    List<devDept.Eyeshot.Entities.Entity> _lst_ent = null;
                    // Creates the layer's list on first use, so each layer name maps to exactly
                    // one list.
                    if (!layer_buf_dict.TryGetValue(layer_name, out _lst_ent))
                    {
                        _lst_ent = new List<devDept.Eyeshot.Entities.Entity>();
                        layer_buf_dict.Add(layer_name, _lst_ent);
                    }

                    if(_lst_ent != null)
                        _lst_ent.Add(el);
                }

                // A file whose entities were all dropped adds no tuple and is not logged.
                if (layer_buf_dict.Count > 0)
                    all.Add(new Tuple<string, Dictionary<string, List<devDept.Eyeshot.Entities.Entity>>>(file_name_only, layer_buf_dict));
            }

            DumpNoEntityFileLog(no_entity_files);

            return all;
        }
        /// <summary>
        /// Running counter for entity view model IDs. It only grows in AddGeometries and is not
        /// reset by ClearGeometries or DeleteFile_Click, so IDs stay unique within this control's
        /// lifetime.
        /// </summary>
        public int UsedEntityIDs { get; private set; }

        /// <summary>
        /// Replaces every viewport entity with the current view model entities, in
        /// import_model.ents order.
        /// </summary>
        public void RestoreEntities(bool makePickedVisible = false, bool doUpdatePostProcessingData = false)
        {
            _vl.Entities.Clear();
            foreach (var ent_vm in import_model.ents)
            {
                // With makePickedVisible, visibility follows the pick state: picked true gives
                // visible, while false or null (partially picked) gives hidden.
                if (makePickedVisible) ent_vm.isVisible = ent_vm.isPicked.HasValue && ent_vm.isPicked.Value ? true : false;
                _vl.Entities.Add(ent_vm.ent);
            }
            _vl.Entities.ClearSelection();
            // Display mode is set back to Rendered after each rebuild.
            _vl.DisplayMode = displayType.Rendered;
            _vl.Refresh();

            // Recomputing the triangle totals is optional because it walks every picked entity.
            if(doUpdatePostProcessingData)
                updatePostProcessingData();
        }

        // this is the general method for adding geometries into the import window
        // takes in a list. For each tuple element in the list, it takes the file name and dictionary of layers.
        // Each layer has a list of entities.
        /*
         *              File | Layer   | Entity
                      /      |    (*)  |      (*)
               All_Geometries   (*)        (*)
                      \      |    (*)  |      (*)
         * */
        public void AddGeometries(List<Tuple<string, Dictionary<string, List<devDept.Eyeshot.Entities.Entity>>>> all)
        {
            // A null list, such as from a cancelled file dialog, changes nothing and skips pre and
            // post.
            if (all == null) return;

            pre();
            
            List<FileSelectionObj> fileSelectionObj = new List<FileSelectionObj>();
            List<GeometryImportEntityViewModel> entities = new List<GeometryImportEntityViewModel>();
         
            foreach (var all_el in all)
            {
                if (all_el != null && all_el.Item1 != null && all_el.Item2 != null)
                {
                    var file_name = all_el.Item1;
                    var layer_buf_dict = all_el.Item2;

                    FileSelectionObj fso = new FileSelectionObj(this)
                    {
                        file_name = file_name
                    };
                    // File and layer rows get the group role list (with the mixed role); entity
                    // rows get entity_roles below.
                    fso.RolesSource = roles;

                    fileSelectionObj.Add(fso);
                    // Layers are added in order of layer name, so the grid lists them
                    // alphabetically within each file; files keep the order of the input list.
                    foreach (KeyValuePair<string, List<devDept.Eyeshot.Entities.Entity>> layer_entities in layer_buf_dict.OrderBy(layer_entities => layer_entities.Key)) // one file can have multiple layers
                    {
                        var layer_name = layer_entities.Key;

                        if (layer_name == null) continue;

                        string mod_layer_name = layer_name;
                        var ent_list = layer_entities.Value;

                        if (ent_list != null)
                        {
                            LayerSelectionObj lso = new LayerSelectionObj(fso, this)
                            {
                                layer_name = layer_name
                            };
                            lso.RolesSource = roles;

                            fso.layer_selection_obj.Add(lso);

                            List<GeometryImportEntityViewModel> entity_selection_obj = new List<GeometryImportEntityViewModel>();
                            if (entity_selection_obj != null)
                            {
                                foreach (var el in ent_list) // one layer can have multiple entities
                                {
                                    if (el == null) continue;
                                    // entity translation
                                    el.Translate(-1.0 * GlobalOffset);

                                    // The offset is applied before any face is turned into a mesh,
                                    // so the mesh is built from the translated geometry.
                                    devDept.Eyeshot.Entities.Entity mod_el = null;
                                    if (el is devDept.Eyeshot.Entities.IFace)
                                    {
                                        mod_el = Geometer.ConvertToMesh(el);
                                    }
                                    else
                                        mod_el = el;

                                    // Numbers count entities within the current layer, starting at
                                    // 1, and are added only when the layer holds more than one
                                    // entity. A layer of three meshes gives "Mesh 1", "Mesh 2" and
                                    // "Mesh 3"; a layer with one gives "Mesh".
                                    int entityNumber = entity_selection_obj.Count + 1;
                                    string entityname = "";
                                    string postfix = ent_list.Count == 1 ? "" : " " + entityNumber; // only add the number of type if there are more than 1 entities of the same type
                                    // With surfaceType empty, the name comes from the Eyeshot
                                    // class; otherwise from the type of the original entity's
                                    // EntityData.
                                    if (string.IsNullOrEmpty(surfaceType))
                                    {
                                        entityname = type_to_string(mod_el) + postfix;
                                    }
                                    else
                                    {
                                        entityname = node_type_to_string(el.EntityData) + postfix;
                                    }

                                    // The initializer runs in order, so Id and ParentNodeID get
                                    // the same value before the counter advances: with
                                    // UsedEntityIDs at 5, Id is 5, ParentNodeID is "5" and the
                                    // counter becomes 6.
                                    GeometryImportEntityViewModel gievm = new GeometryImportEntityViewModel(lso, this)
                                    {
                                        Id = UsedEntityIDs,
                                        ParentNodeID = (UsedEntityIDs++).ToString(),
                                        EntityName = entityname,
                                        FileName = file_name,
                                        LayerName = mod_layer_name,
                                        file_selection = fso,
                                        layer_selection = lso,
                                        ent = mod_el
                                    };
                                    gievm.RolesSource = entity_roles;
                                    entity_selection_obj.Add(gievm);
                                }
                                entities.AddRange(entity_selection_obj);

                                // The layer keeps its own list of entity rows, which
                                // DeleteFile_Click and AutoMoveToOrigin_Click walk through file,
                                // then layer, then entity.
                                lso.entity_selection_obj = entity_selection_obj;
                            }
                        }
                    }
                }
            }

            if (fileSelectionObj != null && entities != null)
            {
                // Files go to the tree through AddFiles, and their entities go to the flat ents
                // list that RestoreEntities draws from.
                import_model.AddFiles(fileSelectionObj); // VIEWMODEL
                foreach (GeometryImportEntityViewModel el in entities)
                    import_model.ents.Add(el);
            }

            // post rebuilds the viewport from the enlarged ents list and resets filter and
            // selection.
            post();
        }

        /// <summary>
        /// Empties the flat entity list and the viewport, then by default resets the triangle
        /// totals, which gives -1 because no entities remain.
        /// </summary>
        public void ClearGeometries(bool doUpdatePostProcessingData = true)
        {
            import_model.ents.Clear();
            _vl.Entities.ClearSelection();
            _vl.Entities.Clear();
            _vl.DisplayMode = displayType.Rendered;
            _vl.Refresh();

            if(doUpdatePostProcessingData)
                updatePostProcessingData();
        }

        /// <summary>
        /// Depth-first walk that flattens a group row into the handles of all data rows below it,
        /// recursing into nested group rows.
        /// </summary>
        private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
        {
            List<int> result = new List<int>();
            for (int childIndex = 0; childIndex < this.GroupGrid.GetChildRowCount(groupRowHandle); childIndex++)
            {
                int childRowHandle = this.GroupGrid.GetChildRowHandle(groupRowHandle, childIndex);
                if (this.GroupGrid.IsGroupRowHandle(childRowHandle))
                    result.AddRange(GetDataRowHandlesInGroup(childRowHandle));
                else
                    result.Add(childRowHandle);
            }
            return result;
        }

        /// <summary>
        /// Computed on each read from the current grid selection.
        /// TreeView_PreviewMouseLeftButtonDown raises its change notice because nothing else does.
        /// </summary>
        public bool IsFileSelected
        {
            get
            {
                List<SelectionObj> selected = GroupGrid.SelectedItems.Cast<SelectionObj>().ToList();
                foreach (SelectionObj so in selected)
                {
                    if (so is FileSelectionObj)
                        return true;
                }
                return false;
            }
        }

        // Click event - Delete Files from the import window
        private void DeleteFile_Click(object sender, RoutedEventArgs e)
        {
            // viewport_update is set only after these checks and cleared near the end, so grid
            // selection changes made while rebinding are ignored.
            if (!IsLoaded || GroupGrid.SelectedItems == null) return;
            viewport_update = true;

            // Only file rows are deleted; selected layer or entity rows are ignored here.
            List<SelectionObj> selected = GroupGrid.SelectedItems.Cast<SelectionObj>().ToList();
            GroupGrid.BeginDataUpdate();

            var entitiesToRemove = new HashSet<GeometryImportEntityViewModel>();

            foreach (SelectionObj so in selected)
            {
                var fso = so as FileSelectionObj;
                if (fso != null)
                {
                   
                    // Removing the file from import_model.files drops it from the tree; its
                    // entities are collected through its layers so they can be removed from the
                    // flat list too.
                    import_model.files.Remove(fso);

                    if(fso.layer_selection_obj != null)
                    {
                        foreach (LayerSelectionObj lso in fso.layer_selection_obj)
                        {
                            if(lso != null && lso.entity_selection_obj != null)
                            {
                                entitiesToRemove.AddRange(lso.entity_selection_obj);
                            }
                        }
                    }
                }
            }

            // ents is replaced by a filtered copy, so any code holding the old list reference
            // keeps the removed entities.
            import_model.ents = import_model.ents.Where(gievm => !entitiesToRemove.Contains(gievm)).ToList();

            /* force an update */
            GroupGrid.ItemsSource = null;
            // Rebinding forces the grid to drop the removed file rows.
            GroupGrid.ItemsSource = import_model.files;

            GroupGrid.EndDataUpdate();
            GroupGrid.RefreshData();

            viewport_update = false;
            // The palette is rebuilt so colors of deleted entities no longer appear in the color
            // filter.
            UpdateColorPallete();
            GroupGrid.UnselectAll();
            focus_selected.Clear();

            // Rebuilds the viewport from the remaining entities without touching the triangle
            // totals.
            RestoreEntities(false, false);
        }

        // Event Delegate method - this refreshes the filtering when the combobox is changed
        private void ComboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reruns the custom row filter with the new entity type choice while the guard flag is
            // set.
            if (!IsLoaded) return;
            viewport_update = true;
            GroupGrid.RefreshData();
            _vl.Invalidate();
            viewport_update = false;
        }

        // used to block the viewport update while you're collapsing or expanding nodes
        private void GroupGrid_GroupRowCollapsed(object sender, DevExpress.Xpf.Grid.RowEventArgs e)
        {
            // Cleared once the row has finished collapsing, restoring normal grid selection
            // handling.
            viewport_update = false;
        }

        private void GroupGrid_GroupRowCollapsing(object sender, DevExpress.Xpf.Grid.RowAllowEventArgs e)
        {
            // Set before a group row collapses, so selection changes caused by the collapse are
            // ignored by GroupGrid_SelectionChanged.
            viewport_update = true;
        }

        // Click event - This moves all geometry under any of the file groups to the origin
        // It gets the minimum of the minimum bounding box of all of the entities, and translates all by (-minbox.X, -minbox.Y)
        private void AutoMoveToOrigin_Click(object sender, RoutedEventArgs e)
        {
            // Regen first so each entity's BoxMin reflects its current geometry.
            _vl.Entities.Regen();
            foreach (FileSelectionObj fso in import_model.files)
            {
                // Each file is handled on its own, starting from the largest possible point so the
                // first entity's corner always becomes the minimum. A file with no entities has
                // nothing to translate.
                Point3D global_bb_min = Point3D.MaxValue;
                foreach (LayerSelectionObj lso in fso.layer_selection_obj)
                {
                    foreach (GeometryImportEntityViewModel ent in lso.entity_selection_obj)
                    {
                        global_bb_min.X = Math.Min(global_bb_min.X, ent.ent.BoxMin.X);
                        global_bb_min.Y = Math.Min(global_bb_min.Y, ent.ent.BoxMin.Y);
                        global_bb_min.Z = Math.Min(global_bb_min.Z, ent.ent.BoxMin.Z);
                    }
                }
                foreach (LayerSelectionObj lso in fso.layer_selection_obj)
                {
                    foreach (GeometryImportEntityViewModel ent in lso.entity_selection_obj)
                    {
                        // Only X and Y are shifted: corners (100, 50, 3) and (80, 70, -2) give a
                        // minimum of (80, 50, -2), and each entity moves by (-80, -50) with Z
                        // unchanged.
                        ent.ent.Translate(-global_bb_min.X, -global_bb_min.Y);
                    }
                }
            }
            _vl.Entities.Regen();
            _vl.Invalidate();
        }

        /// <summary>
        /// Owner window passed to the rename popup and to the transform dialogs.
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        /// Built by the GlobalOffset and TransformedNode change callbacks; it stays null until
        /// GlobalOffset has been set.
        /// </summary>
        public TransfromEntitiesPreviewable Transform { get; private set; }

        /// <summary>
        /// Narrows the grid selection to entity rows, so file and layer rows are never passed to a
        /// transformation.
        /// </summary>
        private IList<GeometryImportEntityViewModel> getSelectedEntities()
        {
            var so_list = GroupGrid.SelectedItems.Cast<SelectionObj>().ToList();
            var GMIEVM_list = so_list.OfType<GeometryImportEntityViewModel>().ToList();
            return GMIEVM_list;
        }

        // Handlers for Transformation events
        private void MoveToOrigin_Click(object sender, RoutedEventArgs args) { Transform.MoveToOrigin(ParentWindow, this, getSelectedEntities()); }
        /// <summary>
        /// Each transformation handler passes the owner window, this control and the selected
        /// entity rows to the matching method of Transform.
        /// </summary>
        private void Orientation_Click(object sender, RoutedEventArgs args) { Transform.Orientation(ParentWindow, this, getSelectedEntities()); }
        private void Translate_Click(object sender, RoutedEventArgs args) { Transform.Translate(ParentWindow, this, getSelectedEntities()); }
        private void Rotate_Click(object sender, RoutedEventArgs args) { Transform.Rotate(ParentWindow, this, getSelectedEntities()); }
        private void Scale_Click(object sender, RoutedEventArgs args) { Transform.Scale(ParentWindow, this, getSelectedEntities()); }

        // name conversion functions
        private string type_to_string(devDept.Eyeshot.Entities.Entity e)
        {
            // GetType().ToString() gives the full type name, and the last dot-separated part is
            // the class name, e.g. "devDept.Eyeshot.Entities.Mesh" gives "Mesh". A null entity
            // returns "Entity".
            string[] class_name = e?.GetType()?.ToString()?.Split('.');
            if (class_name == null || class_name.Length == 0) return "Entity"; // shoudln't really happen
            return class_name.Last();
        }
        /// <summary>
        /// Turns the class name of an entity's data object into a spaced label. Null data falls
        /// back to surfaceType.
        /// </summary>
        private string node_type_to_string(object e)
        {
            string[] class_name = e?.GetType()?.ToString()?.Split('.');
            if (class_name == null || class_name.Length == 0) return surfaceType;
            string node_name = class_name[class_name.Length - 1];
            // A name containing "Node" loses its last four characters, so "SoilLayerNode" becomes
            // "SoilLayer".
            if (node_name.Contains("Node")) node_name = node_name.Remove(node_name.Length - "Node".Length);
            // The three alternatives insert a space before an uppercase letter that starts a word
            // after capitals ("ABCWall" gives "ABC Wall"), before an uppercase letter following a
            // non-uppercase character ("SoilLayer" gives "Soil Layer"), and between a letter and a
            // non-letter ("Layer2" gives "Layer 2").
            Regex r = new Regex(@"
                (?<=[A-Z])(?=[A-Z][a-z]) |
                 (?<=[^A-Z])(?=[A-Z]) |
                 (?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.IgnorePatternWhitespace);

            return r.Replace(node_name, " ");
        }

        // fills the color filter palette with the colors of the imported entities
        private void UpdateColorPallete()
        {
            // A hash set keeps one entry per distinct pure_color, so the palette has no repeats
            // however many entities share a color.
            HashSet<Color> colors = new HashSet<Color>();
            foreach (var ent in import_model.ents)
                colors.Add(ent.pure_color);
            // Existing palettes are cleared so colors from removed entities are dropped.
            ColorFilter.Palettes.Clear();
            ColorFilter.Palettes.Add(new CustomPalette("Color Filter", colors));
            ColorFilter.ColorDisplayFormat = ColorDisplayFormat.RGB;
        }

        /// <summary>
        /// Clears the search text, color and type filters; the same reset runs when the layout
        /// group collapses.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            filter.Reset();
        }

        private void LayoutGroup_Collapsed(object sender, EventArgs e)
        {
            filter.Reset();
        }

        // click event - the collapse-all button from the toolbar
        private void GroupGridCollapseAll(object sender, EventArgs e)
        {
            // Both the grid groups and the tree view nodes are collapsed, since the tree view
            // keeps its own node expansion state.
            if (!IsLoaded) return;
            GroupGrid.CollapseAllGroups();
            view2.CollapseAllNodes();
        }

        // click event - the expand-all button from the toolbar
        private void GroupGridExpandAll(object sender, EventArgs e)
        {
            if (!IsLoaded) return;
            GroupGrid.ExpandAllGroups();
            view2.ExpandAllNodes();
        }

        /// <summary>
        /// While the search toggle is already checked, the mouse-down is marked handled so clicking
        /// it again does not uncheck it; the panel is closed through HideFlyouts, for example by
        /// the Done button.
        /// </summary>
        private void showSearchPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (showSearchPanel.IsChecked.HasValue)
                if (showSearchPanel.IsChecked.Value) e.Handled = true;
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            HideFlyouts();
        }

        private void AllVisibleClickHandler(object sender, RoutedEventArgs e)
        {
            // The sender is assumed to be a two-state CheckBox; its value is applied to every file
            // row, not only visible ones.
            bool val = (sender as CheckBox).IsChecked.Value;

            GroupGrid.BeginDataUpdate();
            // The value is set on every file row inside a single data update.
            foreach (FileSelectionObj fso in import_model.files)
            {
                fso.isVisible = val;
            }
            GroupGrid.EndDataUpdate();
            _vl.Entities.Regen();
            _vl.Invalidate();
        }
        /// <summary>
        /// Sets the pick state of entity rows only, and only those currently visible in the grid,
        /// so rows hidden by filters or collapsed groups keep their pick state.
        /// </summary>
        private void AllCheckedClickHandler(object sender, RoutedEventArgs e)
        {
            bool val = (sender as CheckBox).IsChecked.Value;

            GroupGrid.BeginDataUpdate();
            var visible_groups = GroupGrid.VisibleItems.Cast<SelectionObj>().ToList();
            foreach (SelectionObj so in visible_groups)
            {
                if (so is GeometryImportEntityViewModel)
                    so.isPicked = val;
            }
            GroupGrid.SelectItem(0); // NOTE: this is a hack - select the first entity. NOT DOING THIS CAUSES 'DELETE SELECTION NULL REFERENCE BUG'

            GroupGrid.EndDataUpdate();
            _vl.Invalidate();
        }

        /// <summary>
        /// Closes the flyout and unchecks the search toggle, then updates the orange indicator so
        /// it shows only if a non-default filter remains.
        /// </summary>
        private void HideFlyouts()
        {
            flyoutControl.IsOpen = false;
            showSearchPanel.IsChecked = false;
            UpdateFilterAdorner();
        }

        /// <summary>
        /// A three-state checkbox can yield null, which is passed on as is. The value goes to each
        /// selected entity row not hidden by the filter; file and layer rows are skipped.
        /// </summary>
        private void OnPickClicked(object sender, RoutedEventArgs e)
        {
            bool? newCheckboxVal = null;
            CheckBox checkbox = sender as CheckBox;
            if (checkbox != null)
                newCheckboxVal = checkbox.IsChecked;

            GroupGrid.BeginDataUpdate();
            foreach (object groupView in GroupGrid.SelectedItems)
            {
                GeometryImportEntityViewModel gievm = groupView as GeometryImportEntityViewModel;
                if (gievm != null)
                {
                    if (!gievm.isHiddenByFilter)
                    {
                        gievm.isPicked = newCheckboxVal;
                    }
                }
            }
            GroupGrid.EndDataUpdate();
            // Only Invalidate is needed because picking does not change which entities the
            // viewport holds.
            _vl.Invalidate();
        }

        /// <summary>
        /// Sets visibility of each selected entity row; a null or false checkbox value hides the
        /// entity.
        /// </summary>
        private void OnVisibleClicked(object sender, RoutedEventArgs e)
        {
            bool? newCheckboxVal = null;
            CheckBox checkbox = sender as CheckBox;
            if (checkbox != null)
                newCheckboxVal = checkbox.IsChecked;

            GroupGrid.BeginDataUpdate();
            foreach (object groupView in GroupGrid.SelectedItems)
            {
                GeometryImportEntityViewModel gievm = groupView as GeometryImportEntityViewModel;
                if (gievm != null)
                {
                    gievm.isVisible = (newCheckboxVal.HasValue && newCheckboxVal.Value) ? true : false;
                }
            }
            GroupGrid.EndDataUpdate();
            // Regen is needed so the viewport picks up the changed visibility.
            _vl.Entities.Regen();
            _vl.Invalidate();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On load the flyouts start closed and every group and node is expanded.
            HideFlyouts();
            GroupGrid.ExpandAllGroups();
            view2.ExpandAllNodes();
        }

        /* List/View entities hight/low */
        private void OnShowInListJustPickedButtonClicked(object sender, EventArgs e)
        {
            // The toggle state decides two things: entity visibility in the viewport, and which
            // file rows the grid lists.
            if (!IsLoaded)
                return;

            bool showJustPickedOnly = false;
            var tb = sender as ToggleButton;
            if (tb != null && tb.IsChecked.HasValue)
                showJustPickedOnly = tb.IsChecked.Value;
            
            GroupGrid.BeginDataUpdate();

            // Only entities picked exactly false are changed. Partly picked (null) and picked
            // entities keep their visibility, while turning the toggle off makes every unpicked
            // entity visible again.
            foreach (var ent in import_model.ents) // filter them out from the import_model
                if(ent.isPicked == false)
                    ent.isVisible = !showJustPickedOnly; 

            viewport_update = true;

            // A file is kept unless its pick state is false, so files with some picked entities
            // (null) stay listed.
            if (showJustPickedOnly)
            {
                var lsos = new List<SelectionObj>();
                foreach (var file in import_model.files)
                    if(file.isPicked != false)
                        lsos.Add(file);
                GroupGrid.ItemsSource = lsos; // filter them out from the grid
            }
            else
            {
                GroupGrid.ItemsSource = import_model.files;
            }

            GroupGrid.EndDataUpdate();
            _vl.Invalidate();
            _vl.Entities.Regen();
            viewport_update = false;
        }

        /// <summary>
        /// Selection saved on mouse-down over a checkbox or the Visibility column and put back on
        /// mouse-up, so clicking a row's checkbox does not replace a multi-row selection.
        /// </summary>
        private List<SelectionObj> savedSelectedItems = null;
        private void SaveSelectedItems()
        {
            // Copied into a list so the snapshot survives the grid changing its selection during
            // the click.
            savedSelectedItems = GroupGrid.SelectedItems.Cast<SelectionObj>().ToList();
        }

        private void RestoreSelectedItems()
        {
            if (savedSelectedItems != null)
            {
                // The saved list is used once and then dropped, so a later mouse-up without a
                // matching mouse-down restores nothing.
                GroupGrid.SelectedItems = savedSelectedItems;
                savedSelectedItems = null;
            }
        }

        /// <summary>
        /// Hit-tests the clicked element: a hit in the Visibility column, on a CheckBox, or on an
        /// element templated by a CheckBox saves the current selection before the grid reacts.
        /// </summary>
        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var info = view2.CalcHitInfo(e.OriginalSource as DependencyObject);
            if (info.Column != null && Equals(info.Column.FieldName, "Visibility"))
            {
                SaveSelectedItems();
            }
            else if (e.OriginalSource is FrameworkElement)
            {
                if ((((FrameworkElement)e.OriginalSource).TemplatedParent is CheckBox) || (e.OriginalSource is CheckBox))
                {
                    SaveSelectedItems();
                }
            }
            // IsFileSelected has no setter, so its change notice is raised here on every press.
            NotifyPropertyChanged("IsFileSelected");
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// True while a role combobox dropdown is open; GroupGrid_SelectionChanged returns early
        /// during that time.
        /// </summary>
        bool justOpenedCombo = false;

        private void RoleComboClosed(object sender, EventArgs e)
        {
            justOpenedCombo = false;
        }

        private void RoleComboOpened(object sender, EventArgs e)
        {
            justOpenedCombo = true;
        }

        /// <summary>
        /// Restores the saved selection after a release in the Visibility column, on a CheckBox, or
        /// on an element named "CheckIcon", matching the presses that saved it.
        /// </summary>
        private void TreeView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var info = view2.CalcHitInfo(e.OriginalSource as DependencyObject);
            if (info.Column != null && Equals(info.Column.FieldName, "Visibility"))
            {
                RestoreSelectedItems();
            }
            else if (e.OriginalSource is FrameworkElement)
            {
                if (((FrameworkElement)(e.OriginalSource)).Name == "CheckIcon" || (e.OriginalSource is CheckBox))
                {
                    RestoreSelectedItems();
                }
            }

            base.OnPreviewMouseUp(e);
        }

        // NOTE: This hack is needed to counter the extra row for a deleted file - so post-processing data would show triangles for a nonexistent row sometimes
        public void updatePostProcessingData()
        {
            // No entities at all gives -1 and no recommendation, keeping that case apart from a
            // zero count.
            if (import_model.ents == null || !import_model.ents.Any())
            {
                TotalTriangleCount = -1;
                SimplificationRecommended = false;
                return;
            }

            int cnt = 0;
            foreach (var el in import_model.ents)
            {
                // Only entities picked exactly true are counted; unpicked and partly picked ones
                // add nothing. For example, picked meshes of 1000, 2000 and 500 triangles give
                // 3500.
                if (el.isPicked != null && el.isPicked.Value)
                {
                    int i = Geometer.getNumTriangles(el.ent);
                    cnt += i;
                }
            }
            TotalTriangleCount = cnt;
            // The recommendation is set only when the total is strictly above the limit.
            SimplificationRecommended = EntitySimplifyControl.MAXIMUM_TRIANGLE_COUNT_FOR_SIMPLE < cnt;
        }

        #region ORANGE_FILTER_INDICATOR
        /// <summary>
        /// The adorner shows only when the filter differs from its defaults and the search toggle
        /// itself is visible. It does nothing until ShowSearchPanel_Loaded has created the adorner.
        /// </summary>
        private void UpdateFilterAdorner()
        {
            if ((filter != null) && (ad != null))
            {
                if (filter.IsFilterNotDefault() == true && ad.AdornedElement.IsVisible == true)
                {
                    ad.Visibility = Visibility.Visible;
                }
                else
                {

                    ad.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Keeps the indicator hidden whenever the search toggle is hidden.
        /// </summary>
        private void AdornedElementVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateFilterAdorner();
        }

        // method to update the orange triangle or orange dot indicator
        OrangeUpperCornerAdorner ad;
        /// <summary>
        /// The adorner is created on the first load only, then added to the toggle's adorner layer
        /// and linked to the toggle's visibility changes.
        /// </summary>
        private void ShowSearchPanel_Loaded(object sender, RoutedEventArgs e)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(showSearchPanel);
            if (ad == null) ad = new OrangeUpperCornerAdorner(showSearchPanel);
            layer.Add(ad);
            ad.AdornedElement.IsVisibleChanged += AdornedElementVisibilityChanged;

            UpdateFilterAdorner();
        }
        #endregion


        /// <summary>
        /// Both this property and GetViewportLayout return the same viewport layout created in
        /// InitEyeshot.
        /// </summary>
        public GeneralViewportLayout ViewportLayout { get { return _vl; } }

        public GeneralViewportLayout GetViewportLayout()
        {
            return _vl;
        }

        // view model
        public GeometryImportViewModel import_model { get; set; }
        public FilterObj filter { get; set; }
        #region TREE_LIST_VIEW

        /// <summary>
        /// Copies the display name of the first selected row to the clipboard; clipboard failures
        /// are ignored so a double-click never throws.
        /// </summary>
        private void ExecuteRowDoubleClickCommand()
        {
            if (!GroupGrid.IsLoaded || GroupGrid.SelectedItems == null || GroupGrid.SelectedItems.Count < 1) return;
            string row_data = ((GroupGrid.SelectedItems[0]) as SelectionObj).DisplayName;
            try
            {
                System.Windows.Clipboard.SetText(row_data);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set once in the constructor and bound from the view.
        /// </summary>
        public ICommand RowDoubleClickCommand { get; private set; }

        #endregion
        /*
         * CONSTRUCTOR
         * */
        public EntityImportControl()
        {
            // The filter, command and view model are created before InitializeComponent because
            // DataContext is this control, and the XAML bindings read them while the view is
            // built.
            filter = new FilterObj();
            RowDoubleClickCommand = new DelegateCommand(ExecuteRowDoubleClickCommand);

            this.DataContext = this; // view model stuff
            import_model = new GeometryImportViewModel();

            InitializeComponent();
            // Registered before the viewport is created, so loading the host later fills the
            // viewport from the view model.
            locationWFH.Loaded += new RoutedEventHandler(LocationWFH_Loaded);
            // Runs after InitializeComponent because it needs the locationWFH host element
            // declared in XAML.
            InitEyeshot();

            this.MouseUp += ImportToolWindow_MouseUp;
            this.KeyUp += ImportToolWindow_KeyUp;

            // Selection in the viewport is mirrored into the grid from here on.
            _vl.SelectionChanged += ViewportLayout1_SelectionChanged; // highlight the entities on grid 2 of selection changed
            UpdateColorPallete();
            // A control is not loaded while it is being constructed, so the refresh below is not
            // reached here.
            if (!IsLoaded) return;
            GroupGrid.RefreshData();
        }

        ~EntityImportControl()
        {
            // The finalizer calls Dispose(false), so managed objects, including the viewport and
            // the host, are not touched from the finalizer thread; Dispose does not call
            // GC.SuppressFinalize.
            Dispose(false);
        }

        // Initialisation of the eyeshot viewport
        private void InitEyeshot()
        {
            // The viewport layout comes from ImportTool and becomes the child of the Windows Forms
            // host, so every later use of _vl depends on this call.
            _vl = ImportTool.CreateImporterViewportLayout();
            locationWFH.Child = _vl;

        }


        #region VIEWPORT
        /// <summary>
        /// The only viewport of this control; filled by RestoreEntities and LoadViewModel and
        /// disposed in Dispose.
        /// </summary>
        private GeneralViewportLayout _vl = null;
        /// <summary>
        /// Any key or mouse release over the control triggers a redraw, so changes made through the
        /// grid reach the viewport.
        /// </summary>
        private void ImportToolWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            _vl.Invalidate();
        }

        private void ImportToolWindow_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vl.Invalidate();
        }


        private void LocationWFH_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so the view model is loaded into the viewport only on the
            // first load of the host. A new delegate for the same method and target compares
            // equal, so the removal works.
            locationWFH.Loaded -= new RoutedEventHandler(LocationWFH_Loaded);
            LoadViewModel();
        }

        // associate the viewmodel and eyeshot showing
        private void LoadViewModel()
        {
            // Fills the viewport with the current entities, regenerates them and zooms to fit. Any
            // exception is ignored, leaving the viewport as far as it got.
            try
            {
                _vl.Entities.Clear();
                _vl.Entities.AddRange(import_model.ents.Select(vm => vm.ent));
                _vl.Entities.Regen();
                _vl.ZoomFit(50);
                _vl.Invalidate();
            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        #region DISPOSE

        /// <summary>
        /// Makes Dispose run its work once; later calls return at once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Public entry point that releases managed resources through Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Only when called with disposing true are the viewport and its host released; in both
        /// cases the object is then marked disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                _vl?.Dispose();

                if (locationWFH != null)
                {
                    // The child is detached before the host is disposed, and the field is nulled
                    // so a later call does not touch the disposed host.
                    locationWFH.Child = null;
                    locationWFH.Dispose();
                    locationWFH = null;
                }
            }
            disposed = true;
        }

        #endregion
    }
}
