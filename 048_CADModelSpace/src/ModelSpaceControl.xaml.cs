/*
 * Hosts the CAD control inside a DevExpress docking layout. The constructor creates the view
 * model, sets it as DataContext and exposes a command that finds the CADControl inside
 * ModelGroup's first item and passes it to the view model's CAD part. If the group is empty or a
 * needed piece is missing, an error box is shown and initialization stops.
 */
namespace CADModelSpace
{
	using System.Linq;

	using DevExpress.Xpf.Core;
	using DevExpress.Xpf.Docking;

	using System.Windows;
	using System.Windows.Controls;

	using devDept.Eyeshot;

	using devDept.Geometry;

	using Tooler.Utils;
	using LORRAVIA;

	/// <summary>
	/// A custom CAD Control User Control that uses DevExpress docking framework to render a CAD Control(EyeShot).
	/// </summary>
	public partial class ModelSpaceControl : UserControl
	{
		public ModelSpaceControl()
		{
			_ModelSpaceVM = new ModelSpaceViewModel();
			DataContext = _ModelSpaceVM;
			// The command can run only once IsLoaded is true.
			OnContentRendered = new RelayCommand(_ => Initialize(), _ => IsLoaded);
			InitializeComponent();
		}

		public RelayCommand OnContentRendered { get; private set; }

		private void Initialize()
		{
			if (ModelGroup.Items == null || !ModelGroup.Items.Any())
			{
				DXMessageBox.Show(
					"Unexpected error. Can not initialize CAD Control.",
					"Error",
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				return;
			}

			var cadView = AuxVisualElements.FindVisualChild<CADControl>(ModelGroup.Items.First());
			if (cadView == null
				|| _ModelSpaceVM == null
				|| _ModelSpaceVM.CADVM == null)
			{
				DXMessageBox.Show(
					"Unexpected error. Can not find CAD Control or its expected contents.",
					"Error",
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				return;
			}

			_ModelSpaceVM.CADVM.Initialize(cadView);
		}

		private ModelSpaceViewModel _ModelSpaceVM { get; set; }

		private void StatusBar_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			DockLayoutManager.Collapse(false);
		}
	}
}
