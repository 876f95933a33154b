/*
 * Dialog view model that configures a voxelizer and previews its output in an embedded Eyeshot
 * viewport. A mode switch, a rotation change or a ParameterUpdate from either size setting goes
 * through parameter_update_handler. That handler clears the cached result and pushes orientation
 * and partition counts to the voxelizer. Preview, run by the command or when the host loads,
 * recomputes only when the cache is empty and then shows the meshes. Rotation errors are tracked
 * here and size errors in the setting objects, and both gate CanPreview and OnOkay.
 */
using Render;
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

namespace LORRAVIA.ViewModel
{
	public class VoxelizeModelViewModel : DialogViewModelBase, IResizableDialogViewModel, INotifyDataErrorInfo
	{
		private VoxelizationSizeOption _voxelizationSizeMode;
		private GeneralViewportLayout _viewportLayout;
		private double _rotationDegree;
		private RelayCommand _previewCommand;

		/// <summary>
		/// Receives orientation and partitions from update_voxel_setting and yields pairs of mesh
		/// and material name.
		/// </summary>
		private readonly IVoxelizer<(devDept.Eyeshot.Entities.Mesh mesh,
									 string materialName)> _voxelizer;

		/// <summary>
		/// Cached output; null means it is not yet computed or is out of date, which
		/// update_voxelized_result and CanPreview both test.
		/// </summary>
		public IList<(devDept.Eyeshot.Entities.Mesh mesh,
					  string materialName)> ResultOfVoxelization
		{
			get;
			private set;
		}

		/// <summary>
		/// Wired to parameter_update_handler, so mode and rotation setters follow the same path as
		/// size-setting changes.
		/// </summary>
		private event EventHandler _parameter_changed;

		public VoxelizeModelViewModel(Units units,
									  IVoxelizer<(devDept.Eyeshot.Entities.Mesh mesh,
												  string materialName)> voxelizer,
									  DivisionBasedVoxelSize blockNumber,
									  LengthBasedVoxelSize voxelWidth,
									  bool loadViewport = true)
		{
			LORRAVIAUnits = units;

			_voxelizer = voxelizer;
			_rotationDegree = 0;
			BlockNumberSettings = blockNumber;
			VoxelWidthSettings = voxelWidth;

			_parameter_changed += parameter_update_handler;

			// Settings are subscribed only when present, but update_voxel_setting and
			// ValidateParameters read them directly once parameters change.
			if (BlockNumberSettings != null)
			{ BlockNumberSettings.ParameterUpdate += parameter_update_handler; }

			if (VoxelWidthSettings != null)
			{ VoxelWidthSettings.ParameterUpdate += parameter_update_handler; }


			_voxelizationSizeMode = VoxelizationSizeOption.DefinedByBlock;

			// With loadViewport false, no viewport or host is built, GeometryImportHost stays null
			// and update_entities_in_viewportlayout returns early.
			if (loadViewport)
			{
				InitEyeshotView();
				GeometryImportHost = new WindowsFormsHost
				{
					Child = _viewportLayout
				};

				// Settings are pushed before the first computation so the initial preview uses the
				// constructor's mode and rotation.
				GeometryImportHost.Loaded += (_, _) =>
				{
					update_voxel_setting();
					update_voxelized_result();
					preview_voxelized_result(obj: null);
				};
			}
		}

		public override string DefaultTitle => "Voxelize Model";

		public bool isResizable => true;
		public double DialogWidth => 1288;
		public double DialogHeight => 612;

		public Units LORRAVIAUnits
		{
			get;
		}

		public bool IsDefinedByBlock
		{
			get => _voxelizationSizeMode == VoxelizationSizeOption.DefinedByBlock;
			set
			{
				// Both mode setters write one field, so setting one flips the other's getter, yet
				// only the setter's own property name is notified.
				_voxelizationSizeMode = value ? VoxelizationSizeOption.DefinedByBlock :
																 VoxelizationSizeOption.DefinedByWidth;
				NotifyPropertyChanged(nameof(IsDefinedByBlock));

				_parameter_changed?.Invoke(sender: this, e: null);
			}
		}

		public bool IsDefinedByWidth
		{
			get => _voxelizationSizeMode == VoxelizationSizeOption.DefinedByWidth;
			set
			{
				_voxelizationSizeMode = value ? VoxelizationSizeOption.DefinedByWidth :
																 VoxelizationSizeOption.DefinedByBlock;
				NotifyPropertyChanged(nameof(IsDefinedByWidth));

				_parameter_changed?.Invoke(sender: this, e: null);
			}
		}

		public WindowsFormsHost GeometryImportHost
		{
			get;
		}

		public double RotationDegree
		{
			get => _rotationDegree;
			set
			{
				// Exact comparison keeps a repeated write of the same value from clearing the
				// cached result.
				if (_rotationDegree == value)
				{
					return;
				}

				_rotationDegree = value;

				NotifyPropertyChanged("RotationDegree");

				ValidateRotation();

				// Fires even when the rotation is out of range; CanPreview and OnOkay still block
				// use through ValidateParameters.
				_parameter_changed?.Invoke(this, null);
			}
		}

		public DivisionBasedVoxelSize BlockNumberSettings
		{
			get;
		}

		public LengthBasedVoxelSize VoxelWidthSettings
		{
			get;
		}

		public ICommand PreviewCommand
		{
			get
			{
				// Created once; CanExecute is false while a result is cached, so preview is
				// offered only after a parameter change.
				return _previewCommand ??= new RelayCommand(execute: preview_voxelized_result,
														   canExecute: CanPreview);
			}
		}




		public bool HasErrors => _errorByPropertyName.Any();

		public IEnumerable GetErrors(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName) ||
				!_errorByPropertyName.ContainsKey(propertyName))
			{ return null; }

			return new List<string> { _errorByPropertyName[propertyName] };
		}

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// Closes through the base only when ValidateParameters passes; otherwise nothing happens
		/// here.
		/// </summary>
		public override void OnOkay(object parameter)
		{
			if (ValidateParameters())
			{ base.OnOkay(parameter); }
		}
		private void invalidate_result()
		{
			ResultOfVoxelization = null;
		}

		private void update_voxel_setting()
		{
			// Block mode passes the block-count vector itself as the partitions.
			var value = BlockNumberSettings.Values;

			_voxelizer.SetOrientation(RotationDegree);

			if (_voxelizationSizeMode == VoxelizationSizeOption.DefinedByWidth)
			{
				// Width mode divides the maximum width by the chosen width and rounds up: max X 10
				// with width 3 gives Ceiling(3.33) = 4 partitions.
				int nx = (int)Math.Ceiling(VoxelWidthSettings.MaxValues.X / VoxelWidthSettings.Values.X);
				int ny = (int)Math.Ceiling(VoxelWidthSettings.MaxValues.Y / VoxelWidthSettings.Values.Y);
				int nz = (int)Math.Ceiling(VoxelWidthSettings.MaxValues.Z / VoxelWidthSettings.Values.Z);
				value = new MutableXYZ<int>(nx, ny, nz);
			}

			_voxelizer.SetPartitions(value);
		}

		private void preview_voxelized_result(object obj)
		{
			// When the cache is already filled, nothing is recomputed; the meshes are shown and
			// material names are dropped.
			update_voxelized_result();

			update_entities_in_viewportlayout(ResultOfVoxelization.Select(item => item.Item1));
		}

		private void update_voxelized_result()
		{
			if (!is_result_empty())
			{ return; }

			// ToArray keeps a snapshot of the output, so later previews reuse it until a parameter
			// change clears it.
			ResultOfVoxelization = _voxelizer.GetVoxelizedGeometries().ToArray();
		}

		private void parameter_update_handler(object sender, object e)
		{
			// Clearing first makes CanPreview true again; settings reach the voxelizer now, but
			// voxelization waits for the next preview.
			invalidate_result();
			update_voxel_setting();
		}

		private bool CanPreview(object obj)
		{ return ValidateParameters() && is_result_empty(); }

		private bool is_result_empty()
		{ return ResultOfVoxelization is null; }

		/// <summary>
		/// Holds only the rotation error; size errors stay inside the size-setting objects.
		/// </summary>
		private readonly Dictionary<string, string> _errorByPropertyName =
			   new Dictionary<string, string>();


		private void AddError(string propertyName)
		{
			if (_errorByPropertyName.ContainsKey(propertyName))
			{ return; }

			_errorByPropertyName[propertyName] = "Value is out of range.";
			OnErrorsChanged(propertyName);
		}

		private void RemoveError(string propertyName)
		{
			if (!_errorByPropertyName.ContainsKey(propertyName))
			{ return; }

			_errorByPropertyName.Remove(propertyName);
			OnErrorsChanged(propertyName);
		}

		private void OnErrorsChanged(string propertyName)
		{ ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName)); }

		private void ValidateRotation()
		{
			RemoveError(nameof(RotationDegree));

			var degrees = RotationDegree;
			// This is an inclusive range: 0 and 360 pass, while -1 or 360.5 add an error.
			if (degrees >= 0 && degrees <= 360)
			{ return; }

			AddError(nameof(RotationDegree));
		}

		private bool ValidateParameters()
		{
			// Only the active mode's settings are checked, so invalid widths do not block while
			// block mode is selected.
			var definedByBlockIsValid = IsDefinedByBlock && BlockNumberSettings.ValidateParameters();
			var definedByWidthIsValid = IsDefinedByWidth && VoxelWidthSettings.ValidateParameters();
			return !HasErrors && (definedByBlockIsValid || definedByWidthIsValid);
		}

		private void update_entities_in_viewportlayout(IEnumerable<devDept.Eyeshot.Entities.Entity> entities)
		{
			if (_viewportLayout is null)
			{ return; }

			// Replaces all entities, then fits the view to the new content and redraws.
			_viewportLayout.Entities.Clear();
			_viewportLayout.Entities.AddRange(entities);

			_viewportLayout.ZoomFit();
			_viewportLayout.Invalidate();
		}

		private void InitEyeshotView()
		{
			// Builds and configures the viewport and a material for imported parts, and assigns
			// the field only at the end.
			var viewportLayout = new GeneralViewportLayout();
			var viewport3D = viewportLayout.add_viewport3d();

			/* initialize viewport */
			viewport3D.toolbar = ButtonType.SHOW_ALL;
			viewport3D.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.CenterLeft;
			viewport3D.OriginSymbol.Visible = true;
			viewport3D.CoordinateSystemIcon.Visible = true;
			viewport3D.ViewCubeIcon.Visible = true;
			viewportLayout.LineTypes.Add("DashDot", new[] { 5.0f, -1.5f, 0.25f, -1.5f });
			viewport3D.Grid.Visible = false;
			viewport3D.SetView(devDept.Eyeshot.viewType.Home);
			viewportLayout.SelectionLineWeightScaleFactor = 1;
			viewportLayout.SelectionFilterMode = devDept.Eyeshot.selectionFilterType.Everything;
			viewportLayout.SelectionColor = System.Drawing.Color.GreenYellow;
			viewportLayout.ActionMode = devDept.Eyeshot.actionType.SelectVisibleByPick;

			viewportLayout.Rendered.PlanarReflections = false;

			//Add the material used to define the imported parts
			var material = new devDept.Graphics.Material($"import_material",
														  ThemeControl.GetViewportColor("ConstructionMaterialColor"));
			viewportLayout.Materials.Add(material);

			_viewportLayout = viewportLayout;
		}
	}
}
