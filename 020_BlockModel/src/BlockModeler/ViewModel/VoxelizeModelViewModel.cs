/*
 * Drives a resizable dialog that previews a voxelized model in an embedded 3D viewport. The user
 * picks voxel size either by block counts per axis or by voxel width, plus a rotation in the XY
 * plane. Any parameter change, whether from this view model or from either size-settings object,
 * clears the cached result and pushes the rotation and partition counts into the previewer's
 * voxelizer. The preview command regenerates meshes only when the cache is empty, then replaces
 * the viewport contents with them. Validation checks the rotation range here and leaves size
 * ranges to the active settings object.
 */
using LORRAVIA;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using LORRAVIA.Vector.XYZ;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using BlockModel;
using Render;

namespace BlockModeler.ViewModel
{
    public class VoxelizeModelViewModel : 
        DialogViewModelBase,
        IResizableDialogViewModel,
        INotifyDataErrorInfo
    {
        /// <summary>
        /// Null means stale: parameter changes set it to null, and the next preview fills it with a
        /// fully materialised array.
        /// </summary>
        public IList<VoxelizedMeshGeometry> CachedResultOfVoxelization { get; private set; }
        private VoxelizationSizeOption _voxelizationSizeMode;
        private GeneralViewportLayout _viewportLayout;
        private double _rotationDegree;
        private RelayCommand _previewCommand;

        private readonly GeometryNodeVoxelizationPreviewer _voxelization_previewer;
        /// <summary>
        /// Private event used as an internal notification channel. The property setters raise it,
        /// and it is routed to the same handler as the settings objects' ParameterUpdate.
        /// </summary>
        private event EventHandler _parameter_changed;

        public VoxelizeModelViewModel(
            Units units,
            GeometryNodeVoxelizationPreviewer voxelization_previewer,
            DivisionBasedVoxelSize blockNumber,
            LengthBasedVoxelSize voxelWidth,
            bool loadViewport = true)
        {
            RFCUnits = units;
            _voxelization_previewer = voxelization_previewer;
            _rotationDegree = 0;

            BlockNumberSettings = blockNumber;
            VoxelWidthSettings = voxelWidth;

            _parameter_changed += this.parameter_update_handler;

            if (BlockNumberSettings != null) {
                BlockNumberSettings.ParameterUpdate += this.parameter_update_handler;
            }
            if (VoxelWidthSettings != null) {
                VoxelWidthSettings.ParameterUpdate += this.parameter_update_handler;
            }

            // Block-count mode is the starting mode.
            _voxelizationSizeMode = VoxelizationSizeOption.DefinedByBlock;

            // With loadViewport false, no viewport or host is created. Viewport updates then
            // return early, but voxelization still works.
            if (loadViewport) {
                InitEyeshotView();
                GeometryImportHost = new WindowsFormsHost
                        {
                            Child = _viewportLayout
                        };

                // On first display, the settings must reach the voxelizer before generation.
                // preview_voxelized_result then reuses the freshly filled cache instead of
                // regenerating.
                GeometryImportHost.Loaded += (_, _) => {
                    update_voxel_setting();
                    update_voxelized_result();
                    preview_voxelized_result(null);
                };
            }
        }

        public override string DefaultTitle => "Voxelize Model";

        public bool isResizable => true;
        public double DialogWidth => 1288.0d;
        public double DialogHeight => 612.0d;

        #region Properties
        public Units RFCUnits { get; }
        public bool IsDefinedByBlock 
        { 
            get => _voxelizationSizeMode == VoxelizationSizeOption.DefinedByBlock;
            set
            {
                // The two booleans are complementary views of one field, so setting this one to
                // false selects width mode.
                _voxelizationSizeMode = value ? 
                    VoxelizationSizeOption.DefinedByBlock : 
                    VoxelizationSizeOption.DefinedByWidth;
                NotifyPropertyChanged();
                _parameter_changed?.Invoke(this, null);
            }
        }
        public bool IsDefinedByWidth 
        { 
            get => _voxelizationSizeMode == VoxelizationSizeOption.DefinedByWidth;
            set
            {
                _voxelizationSizeMode = value ? 
                    VoxelizationSizeOption.DefinedByWidth : 
                    VoxelizationSizeOption.DefinedByBlock;
                NotifyPropertyChanged();
                _parameter_changed?.Invoke(this, null);
            }
        }
        public WindowsFormsHost GeometryImportHost { get; }
        public double RotationDegree
        {
            get => _rotationDegree;
            set
            {
                // Equal values return early, so re-binding the same angle does not discard the
                // cached result.
                if (this._rotationDegree == value) {
                    return;
                }

                _rotationDegree = value;
                NotifyPropertyChanged();
                // The value is stored and forwarded to the voxelizer even if it is out of range.
                // The recorded error only blocks Okay and Preview.
                ValidateRotation();
                _parameter_changed?.Invoke(this, null);
            }
        }
        public DivisionBasedVoxelSize BlockNumberSettings { get; }
        public LengthBasedVoxelSize VoxelWidthSettings { get; }
        #endregion Properties


        /// <summary>
        /// Created on first access. CanPreview keeps the button disabled while inputs are invalid
        /// or a current result is already shown.
        /// </summary>
        public ICommand PreviewCommand => _previewCommand??= new RelayCommand(preview_voxelized_result, CanPreview);

        #region Validation Handling
        private readonly Dictionary<string, string> _errorByPropertyName = new Dictionary<string, string>();

        public bool HasErrors => _errorByPropertyName.Any();

        /// <summary>
        /// Returns null when the property has no error, or a one-element list holding its message.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_errorByPropertyName.ContainsKey(propertyName))
                return null;

            return new List<string> { _errorByPropertyName[propertyName] }; 
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion Validation Handling

        /// <summary>
        /// The dialog closes through the base class only when the current inputs validate.
        /// Otherwise Okay does nothing.
        /// </summary>
        public override void OnOkay(object parameter)
        {
            if (ValidateParameters())
                base.OnOkay(parameter);
        }

        /// <summary>
        /// Block counts are taken from BlockNumberSettings by default. In width mode they are
        /// replaced by counts derived from the widths.
        /// </summary>
        private void update_voxel_setting()
        {
            IMutableVecXYZ<int> model_division_number =
                BlockNumberSettings.Values;

            _voxelization_previewer.Voxelizer.SetRotationDegreeInXYPlane(RotationDegree);

            if (_voxelizationSizeMode == VoxelizationSizeOption.DefinedByWidth)
            {
                // Number of voxels needed to cover the maximum extent, rounded up. For example, a
                // max of 100 with width 30 gives ceil(3.33) = 4.
                int x_voxel_num = (int)Math.Ceiling(VoxelWidthSettings.MaxValues.X/VoxelWidthSettings.Values.X);
                int y_voxel_num = (int)Math.Ceiling(VoxelWidthSettings.MaxValues.Y/VoxelWidthSettings.Values.Y);
                int z_voxel_num = (int)Math.Ceiling(VoxelWidthSettings.MaxValues.Z/VoxelWidthSettings.Values.Z);
                model_division_number = new MutableXYZ<int>(x_voxel_num, y_voxel_num, z_voxel_num);
            }
            _voxelization_previewer.Voxelizer.SetPartitions(model_division_number);
        }

        private void preview_voxelized_result(object obj)
        {
            update_voxelized_result();
            // update_voxelized_result guarantees the cache is non-null here, so Select is safe.
            update_entities_in_viewportlayout(CachedResultOfVoxelization.Select(item => item.Mesh));
        }
        
        private void update_voxelized_result()
        {
            // Regeneration is skipped while a cached result exists. Only invalidate_result makes
            // the next call voxelize again.
            if (!is_result_empty()) { return; }
            CachedResultOfVoxelization = _voxelization_previewer.GenerateAndColourVoxelizedGeometries().ToArray();
        }

        private void invalidate_result()
        {
            CachedResultOfVoxelization = null;
        }

        /// <summary>
        /// Clears the cache first, so the voxelizer settings and the cache are never out of step
        /// when the next preview regenerates.
        /// </summary>
        private void parameter_update_handler(object sender, object e)
        {
            invalidate_result();
            update_voxel_setting();
        }

        private bool CanPreview(object obj)
        {
            // After a preview fills the cache, this stays false until some parameter change clears
            // it.
            return ValidateParameters() && is_result_empty();
        }

        private bool is_result_empty()
        {
            return CachedResultOfVoxelization == null;
        }

        #region Validation Logic
        /// <summary>
        /// A property that already has an error keeps it, and no second ErrorsChanged is raised.
        /// </summary>
        private void AddError(string propertyName)
        {
            if (_errorByPropertyName.ContainsKey(propertyName))
                return;

            _errorByPropertyName[propertyName] = "Value is out of range.";
            OnErrorsChanged(propertyName);
        }

        private void RemoveError(string propertyName)
        {
            if (!_errorByPropertyName.ContainsKey(propertyName))
                return;

            _errorByPropertyName.Remove(propertyName);
            OnErrorsChanged(propertyName);
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The old error is removed before rechecking, so a value that comes back into range clears
        /// its message. For example, 400 adds an error and 90 removes it.
        /// </summary>
        private void ValidateRotation()
        {
            RemoveError(nameof(RotationDegree));

            double value = this.RotationDegree;
            if (!(value >= 0.0 && value <= 360.0))
                AddError(nameof(RotationDegree));
        }

        /// <summary>
        /// HasErrors here covers only the rotation. Size ranges are checked on the settings object
        /// for the active mode alone, so errors in the inactive mode do not block.
        /// </summary>
        private bool ValidateParameters()
        {
            if (HasErrors)
            {
                return false;
            }

            return 
                (IsDefinedByBlock && BlockNumberSettings.ValidateParameters()) ||
                (IsDefinedByWidth && VoxelWidthSettings.ValidateParameters());
        }

        #endregion Validation Logic

        #region GeometryViewportControl
        /// <summary>
        /// Does nothing when no viewport was created. Otherwise it replaces all entities, zooms to
        /// fit the new meshes and forces a redraw.
        /// </summary>
        private void update_entities_in_viewportlayout(IEnumerable<devDept.Eyeshot.Entities.Entity> entities)
        {
            if (_viewportLayout is null)
            {
                return;
            }

            _viewportLayout.Entities.Clear();
            _viewportLayout.Entities.AddRange(entities);

            _viewportLayout.ZoomFit();
            _viewportLayout.Invalidate();
        }

        /// <summary>
        /// Builds the 3D viewport with navigation toolbar, orientation aids and selection settings.
        /// It is stored in _viewportLayout only once fully configured.
        /// </summary>
        private void InitEyeshotView()
        {
            var viewport_layout = new GeneralViewportLayout();

            // Set view
            var viewport = viewport_layout.add_viewport3d();

            viewport.set_toolbar(ButtonType.Home | ButtonType.Pan | ButtonType.Rotate | ButtonType.Zoom | ButtonType.ZoomFit | ButtonType.ZoomWindow | ButtonType.MagnifyingGlass);
            viewport.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight;

            viewport.OriginSymbol.Visible = true;
            viewport.CoordinateSystemIcon.Visible = true;
            viewport.ViewCubeIcon.Visible = true;

            viewport_layout.LineTypes.Add("DashDot", 
                new float[] { 5.0f, -1.5f, 0.25f, -1.5f });
            viewport.Grid.Visible = false;

            // Viewport Setting
            viewport.SetView(devDept.Eyeshot.viewType.FrontBottomLeftIso);
            viewport_layout.SelectionLineWeightScaleFactor = 1f;
            viewport_layout.SelectionFilterMode = devDept.Eyeshot.selectionFilterType.NotSet;
            viewport_layout.SelectionColor = System.Drawing.Color.GreenYellow;

            // Editing Mode Setting
            viewport_layout.ActionMode = devDept.Eyeshot.actionType.SelectVisibleByPickBox;
            viewport_layout.Rendered.PlanarReflections = false;

            // Adds a material whose colour comes from the current viewport theme.
            var mat_for_import = new devDept.Graphics.Material("import_material", ThemeControl.GetViewportColor("ConstructionMaterialColor"));
            viewport_layout.Materials.Add(mat_for_import);
            _viewportLayout = viewport_layout;
        }
        #endregion GeometryViewportControl
    }
}
