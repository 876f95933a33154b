/*
 * A tool window for adding or editing a placed tunnel, backed by a TunnelApplicationViewModel
 * built from the project, global offset, tunnel list and the settings' install and remove stages.
 * In edit mode the stored name, colour, orientation and reference point overwrite the view model's
 * values. Every view model property change is re-raised as one "TunnelChanged" notification.
 * Tunnel editing and point picking go through the two callbacks given to the constructor, which
 * fill in their args objects before the dialog reads them back. OK validates the design, then
 * writes name, colour, stages, orientation, placement and reference point into AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Tooler;
using DevExpress.Xpf.Grid;
using LORRAVIA;
using devDept.Geometry;

namespace TunnelDesigner
{
    /// <summary>
    /// Interaction logic for TunnelDesignApplicationDialog.xaml
    /// </summary>
    public partial class TunnelDesignApplicationDialog : ToolWindow
    {
        #region Constructor
        public TunnelDesignApplicationDialog(Window parent, IStagedProject proj, devDept.Geometry.Vector3D global_offset, IList<TunnelDesignModel> ts, TunnelApplicationSettings _app_settings, bool _is_edit,
            EventHandler<TunnelToolArgs> e, EventHandler<Point3DFromViewArgs> p) : base(parent)
        {
            AppSettings = _app_settings;
            IsEditMode = _is_edit;
            
            Stage s = _app_settings.install_stage;
            Stage f = _app_settings.remove_stage;
            _Project = proj;
            _VM = new TunnelApplicationViewModel(proj, global_offset, ts, s, f);
            if (IsEditMode)
            {
                _VM.Name = _app_settings.Name;
                _VM.Colour = _app_settings.Colour;
                _VM.SetOrientation(_app_settings.orientation);
                _VM.SetRefPoint(_app_settings.ref_point);
            }
            _EditTunnelEvent = e;
            _GetPointFromViewEvent = p;
            // DataContext is assigned before InitializeComponent, so bindings created while the
            // XAML loads already find the view model.
            DataContext = _VM;
            if (_VM != null)
                _VM.PropertyChanged += _VM_PropertyChanged;
            InitializeComponent();
            this.Title = WindowTitle;
        }
        #endregion

        #region Overridden Method
        /// <summary>
        /// Detaches the handler attached in the constructor, so the view model no longer references
        /// the closed dialog.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (_VM != null)
                _VM.PropertyChanged -= _VM_PropertyChanged;
            base.OnClosed(e);
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Which property changed is ignored; listeners only learn that something about the tunnel
        /// changed.
        /// </summary>
        private void _VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("TunnelChanged");
        }
        #endregion

        #region Publics
        public TunnelDesignModel SelectedTunnel => this._VM.SelectedTunnel;

        public TunnelApplicationSettings AppSettings
        {
            get; private set;
        }

        public bool IsEditMode
        {
            get; private set;
        }

        public string WindowTitle
        {
            get => IsEditMode ? "Edit Tunnel" : "Add Tunnel";
        }

        /// <summary>
        /// Built fresh on each read from the view model's X, Y and Z, so it always reflects the
        /// current fields.
        /// </summary>
        public Point3D LocationSmallCoords => new Point3D(_VM.X, _VM.Y, _VM.Z);

        public LinearDirection Orientation => _VM.Orientation;

        public Stage InstallStage => _VM.SelectedInstallStage;

        public Stage RemoveStage => _VM.SelectedRemoveStage;

        public bool UseExistingStages => _VM.UseExistingStages;
        #endregion

        #region private method
        /// <summary>
        /// Stores the dialog inputs in the application settings when the design is complete and closes the dialog.
        /// </summary>
        /// <param name="sender">OK button</param>
        /// <param name="e">standard routed event args</param>
        void OkayButtonHandler(object sender, RoutedEventArgs e)
        {
            // The design counts as complete only with a selected tunnel, at least one material
            // sequence and a path. If any link in the Count chain is null, the lifted comparison
            // with 0 yields false, so that case is rejected as well.
            if (_VM?.SelectedTunnel is null || !(_VM?.SelectedTunnel?.Materials?.MaterialSequences?.Count > 0) || _VM.SelectedTunnel.Path?.Path is null)
            {
                System.Windows.MessageBox.Show("Design is incomplete");
                return;
            }    
            AppSettings.Name = _VM.Name;
            AppSettings.Colour = _VM.Colour;
            AppSettings.install_stage = _VM.SelectedInstallStage;
            AppSettings.remove_stage = _VM.SelectedRemoveStage;
            AppSettings.orientation = _VM.Orientation;
            // Placement is worked out before the reference point, and both come from the selected
            // tunnel's path start and the typed location.
            AppSettings.placement = GetPlacement(this);
            AppSettings.ref_point = GetReference(this);
            OKButtonHandler(sender, e);
        }

        void CancelClickHandler(object sender, RoutedEventArgs e)
        {
            CancelButtonHandler(sender, e);
        }

        /// <summary>
        /// Adds the placement back onto the path start. Example: start (10,0,5) and location
        /// (12,3,5) give placement (2,3,0) and reference (12,3,5). With a path start the result
        /// equals the location; without one it is the origin.
        /// </summary>
        private Point3D GetReference(TunnelDesignApplicationDialog source)
        {
            Point3D path_reference = source?.SelectedTunnel?.Path?.Path?.StartPoint;
            Point3D small_coords = GetPlacement(source);

            Point3D global_coords = path_reference == null || small_coords == null ?
                new Point3D(0, 0, 0) :
                new Point3D(path_reference.X + small_coords.X, path_reference.Y + small_coords.Y, path_reference.Z + small_coords.Z);
            return global_coords;
        }

        /// <summary>
        /// Returns the location relative to the path start, i.e. location minus start. It falls
        /// back to the origin when there is no path start or no location.
        /// </summary>
        private Point3D GetPlacement(TunnelDesignApplicationDialog source)
        {
            Point3D path_reference = source?.SelectedTunnel?.Path?.Path?.StartPoint;
            Point3D global_coords = source?.LocationSmallCoords;
            Point3D small_coords = path_reference == null || global_coords == null ?
                new Point3D(0, 0, 0) :
                new Point3D(-path_reference.X + global_coords.X, -path_reference.Y + global_coords.Y, -path_reference.Z + global_coords.Z);
            return small_coords;
        }
        private IStagedProject _Project { get; set; }

        private TunnelApplicationViewModel _VM { get; set; }
        #endregion

        private void InstallStageChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection events can fire while the XAML is still loading, before both combo box
            // fields exist, so they are skipped.
            if (InstallStageComboBox is null || RemoveStageComboBox is null)
                return;

            Stage construction_stage = InstallStageComboBox?.SelectedItem as Stage;
            // The current removal stage is read before UpdateRemoveStages, so that choice can be
            // put back afterwards.
            Stage removal_stage = RemoveStageComboBox?.SelectedItem as Stage;
            if (construction_stage is null)
                return;

            _VM.UpdateRemoveStages(construction_stage);
            // The earlier removal stage is kept only if the project orders the new install stage
            // before it. Otherwise removal falls back to Stage.AFTER_LAST.
            bool good = _Project.lessThan(construction_stage, removal_stage);
            if (good)
            {
                RemoveStageComboBox.SelectedItem = removal_stage;
                return;
            }
            RemoveStageComboBox.SelectedItem = Stage.AFTER_LAST;
        }
        private event EventHandler<TunnelToolArgs> _EditTunnelEvent;
        // handles editing the tunnel design by raising the edit tunnel event
        private void EditTunnelDesign(object sender, RoutedEventArgs e)
        {
            if (_EditTunnelEvent != null)
            {
                TunnelToolArgs args = new TunnelToolArgs(SelectedTunnel);
                _EditTunnelEvent(this, args);
                // In add mode the view model reloads its tunnel list from the returned library. In
                // edit mode listeners are only told the tunnel changed.
                if (args.IsTunnelLibraryChanged)
                {
                    if (!IsEditMode)
                        _VM.UpdateTunnelItems(args.UpdatedTunnelLibrary);
                    else
                        NotifyPropertyChanged("TunnelChanged");
                }
                if (args.SelectedTunnel != null)
                {
                    // The returned tunnel is reselected only if the view model finds a match in
                    // its list. Only add mode recomputes the reference point for it.
                    if (_VM.TryGetTunnel(args.SelectedTunnel, out TunnelDesignModel t))
                    {
                        TunnelDesignComboBox.SelectedItem = t;
                        if(!IsEditMode)
                            _VM.UpdateRefPoint();
                    }
                }
            }
        }

        private event EventHandler<Point3DFromViewArgs> _GetPointFromViewEvent;
        private void GetPointFromView(object sender, RoutedEventArgs e)
        {
            if(_GetPointFromViewEvent != null)
            {
                // The dialog stays disabled while the handler collects a point, because the event
                // is raised synchronously.
                IsEnabled = false;
                Point3DFromViewArgs args = new Point3DFromViewArgs();
                _GetPointFromViewEvent(this, args);
                // If no point was picked, fixedX, fixedY and fixedZ keep their current values.
                if (args.IsSelected)
                {
                    fixedX.Value = (decimal)args.ViewPt.X;
                    fixedY.Value = (decimal)args.ViewPt.Y;
                    fixedZ.Value = (decimal)args.ViewPt.Z;
                }
                IsEnabled = true;
            }
        }
    }
}
