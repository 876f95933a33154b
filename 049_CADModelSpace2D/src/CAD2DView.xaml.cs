using System.Windows.Controls;

using LORRAVIA;
using System.Windows;

namespace CADModelSpace2D
{
	/// <summary>
	/// Interaction logic for CAD2DView.xaml
	/// </summary>
	public partial class CAD2DView : UserControl
	{
		public CAD2DView()
		{
			// Loads the XAML for the CAD view.
			InitializeComponent();

		}
	}
}
