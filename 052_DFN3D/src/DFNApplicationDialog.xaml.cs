/*
 * Runs the dialog for adding or editing a DFN placement, bound to a DFNApplicationViewModel built
 * from the project, global offset, candidate DFNs and the applied settings. Each view-model
 * property change copies the selected DFN, its small-coordinate location and its install and
 * remove stages into AppliedSettings, then re-raises the change under one of the dialog's
 * notification names. Picking a point disables the window and raises the point event, and
 * UpdatePlacementPoint or EndPlacementPointEvent enables it again. DFN editing is handed to the
 * edit event handler, whose results are pushed back into the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CADModelSpace3D;
using devDept.Eyeshot;
using static devDept.Eyeshot.Environment;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using DFN3DModel;
using LORRAVIA;
using Tooler;
using System.ComponentModel;

namespace DFN3D
{
	/// <summary>
	/// Interaction logic for DFNApplicationDialog.xaml
	/// </summary>
	public partial class DFNApplicationDialog : ToolWindow
	{
		public DFNApplicationDialog(Window parent,
			IStagedProject proj,
			Vector3D globaloffset,
			IList<DFNSetModel> dfns,
			DFNApplicationSettings applied_settings,
			bool is_edit_mode,
			EventHandler<DFN3DToolArgs> e,
			EventHandler<string> p)
			: base(parent)
		{
			AppliedSettings = applied_settings;
			IsEditMode = is_edit_mode;
			_Project = proj;
			_VM = new DFNApplicationViewModel(proj, globaloffset, dfns, applied_settings);
			if (IsEditMode)
			{
				// In edit mode the view model starts at the location already stored in the
				// settings.
				_VM.SetPlacementPoint(applied_settings.LocationSmCoords, false);
			}

			_EditDFNEvent = e;
			_GetPointFromViewEvent = p;
			this.DataContext = _VM;
			if (_VM != null)
			{
				// Removed again in OnClosed, so the view model's handler list does not keep the
				// closed window reachable.
				_VM.PropertyChanged += this.VM_PropertyChanged;
			}
			InitializeComponent();
			this.Title = WindowTitle;
		}

		public DFNApplicationSettings AppliedSettings { get; private set; }
		/// <summary>
		/// VM_PropertyChanged matches view-model property names against this value by substring,
		/// not by equality.
		/// </summary>
		public string SelectedDFNChangedNotification = "SelectedDFN";
		public DFNSetModel DFNToUse => _VM.DFNToUse;
		public bool IsGeometryChanged => _VM.IsGeometryChanged;
		public bool IsDataOnlyChanged => _VM.IsDataOnlyChanged;
		public bool IsEditMode { get; private set; }
		public bool IsPreview => _VM.IsPreview;
		public string WindowTitle
		{
			get
			{
				return IsEditMode ? "Edit DFN" : "Add DFN";
			}
		}


		/// <summary>
		/// Equal to the view-model property name, so VM_PropertyChanged forwards an IsPreview
		/// change through its final branch under this same name.
		/// </summary>
		public string DFNPreviewChangedNotification = "IsPreview";

		public string DFNPlacementChangedNotification = "DFNPlacement";

		public string DFNEditedNotification = "DFNEdited";

		#region Public methods

		/// <summary>
		/// Stores the picked point, re-enables the window that GetPointFromView disabled, and
		/// announces the placement change.
		/// </summary>
		public void UpdatePlacementPoint(double x, double y, double z)
		{
			_VM.SetPlacementPoint(new Point3D(x, y, z), false);

			EndPlacementPointEvent();
			NotifyPropertyChanged(DFNPlacementChangedNotification);
		}

		public void EndPlacementPointEvent()
		{
			this.IsEnabled = true;
		}

		#endregion Public methods

		#region Protected methods

		protected override void OnClosed(EventArgs e)
		{
			if (_VM != null)
			{
				_VM.PropertyChanged -= this.VM_PropertyChanged;
			}
			base.OnClosed(e);
		}

		#endregion Protected methods

		#region Private properties

		private IStagedProject _Project { get; set; }

		private DFNApplicationViewModel _VM { get; set; }

		#endregion Private properties

		#region Private methods

		private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Until a DFN is selected, changes neither update AppliedSettings nor get re-raised.
			if (_VM.SelectedDFN == null) return;
			// Runs on every change, so AppliedSettings follows the dialog's state before OK is
			// pressed.
			AppliedSettings.Update(_VM.SelectedDFN, new Point3D(_VM.XSm, _VM.YSm, _VM.ZSm), _VM.SelectedInstallStage,
				_VM.SelectedRemoveStage);

			// Branches are tried in order, so a name such as "SelectedDFNLocation" counts as a
			// selection change, "Location" alone as a placement change, and any other name is
			// forwarded unchanged.
			if (e.PropertyName.Contains(SelectedDFNChangedNotification))
			{
				NotifyPropertyChanged(SelectedDFNChangedNotification);
			}
			else if (e.PropertyName.Contains("Location"))
			{
				NotifyPropertyChanged(DFNPlacementChangedNotification);
			}
			else
			{
				NotifyPropertyChanged(e.PropertyName);
			}
		}

		private void OkayButtonHandler(object sender, RoutedEventArgs e)
		{
			// With no DFN selected, a message is shown and the dialog stays open.
			if (_VM?.SelectedDFN == null)
			{
				MessageBox.Show("DFN is incomplete");
			}
			else
			{
				// Uses DFNToUse here, whereas VM_PropertyChanged stores SelectedDFN.
				AppliedSettings.Update(_VM.DFNToUse, new Point3D(_VM.XSm, _VM.YSm, _VM.ZSm), _VM.SelectedInstallStage,
					_VM.SelectedRemoveStage);
				base.OKButtonHandler(sender, e);
			}
		}

		private void CustomCancelButtonHandler(object sender, RoutedEventArgs e)
		{
			base.CancelButtonHandler(sender, e);
		}

		private void InstallStageChanged(object sender, SelectionChangedEventArgs e)
		{
			// The handler may run before both named combo boxes exist while the XAML is still
			// loading.
			if (InstallStageComboBox == null || RemoveStageComboBox == null) return;
			Stage installStage = InstallStageComboBox.SelectedItem as Stage;
			Stage removeStage = RemoveStageComboBox.SelectedItem as Stage;
			if (installStage == null) return;
			// The remove stage is read before this rebuild. It is kept only when
			// _Project.lessThan(installStage, removeStage) holds, and otherwise falls back to
			// Stage.AFTER_LAST.
			_VM.UpdateRemoveStages(installStage);
			if (_Project.lessThan(installStage, removeStage))
				RemoveStageComboBox.SelectedItem = removeStage;
			else
				RemoveStageComboBox.SelectedItem = Stage.AFTER_LAST;
		}

		#region request DFN edit

		private void EditDFN(object sender, RoutedEventArgs e)
		{
			if (_EditDFNEvent == null) return;
			// save point coordinate in LocalDFN system
			Point3D anchor = new Point3D(_VM.XLg, _VM.YLg, _VM.ZLg);
			// Kept so the box minimum can be compared after the edit.
			Point3D oldBoxMin = _VM.SelectedDFN.BoxMin;
			DFN3DToolArgs editArgs = new DFN3DToolArgs(_VM.SelectedDFN, IsEditMode);
			// The handler runs synchronously and fills DFNs, SelectedSetID and SetID2IsGeomPropChg
			// on editArgs.
			_EditDFNEvent(this, editArgs);
			if (editArgs.DFNs == null || !editArgs.DFNs.Any()) return; // cancel edit
			if (!_VM.UpdateDFNs(editArgs.DFNs, editArgs.SelectedSetID)) return; // no changes

			// check if bounding box of selected dfn has changed because of edit
			double offset = Point3D.Distance(_VM.SelectedDFN.BoxMin, oldBoxMin);
			// If the box minimum moved less than 1e-12, the saved anchor is put back in local
			// coordinates. For a larger move, no restore happens.
			if (offset < 1e-12)
			{
				// restore the anchor
				_VM.SetPlacementPoint(anchor, true);
			}
			// update edit flags
			Tuple<bool, bool> flags;
			// Flags default to (false, false) when the handler reported nothing for the selected
			// set.
			if (editArgs.SetID2IsGeomPropChg.ContainsKey(_VM.SelectedDFN.ID))
				flags = editArgs.SetID2IsGeomPropChg[_VM.SelectedDFN.ID];
			else
				flags = Tuple.Create<bool, bool>(false, false);

			_VM.UpdateEditedDFN(_VM.SelectedDFN, flags.Item1, flags.Item2);

			NotifyPropertyChanged(DFNEditedNotification);
		}

		/// <summary>
		/// When no handler was passed, EditDFN returns at once.
		/// </summary>
		private event EventHandler<DFN3DToolArgs> _EditDFNEvent;

		#endregion request DFN edit

		#region request for point

		private event EventHandler<string> _GetPointFromViewEvent;


		private void GetPointFromView(object sender, RoutedEventArgs e)
		{
			if (_GetPointFromViewEvent != null)
			{
				// The window stays disabled until UpdatePlacementPoint or EndPlacementPointEvent
				// is called. With no handler, the button does nothing.
				this.IsEnabled = false;
				_GetPointFromViewEvent(this, "");
			}
		}

		#endregion request for point

		#endregion Private methods
	}
}
