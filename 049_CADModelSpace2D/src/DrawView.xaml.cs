using System.Windows;
using System.Windows.Controls;
using LORRAVIA;
using CADModelSpace;

namespace CADModelSpace2D
{
	/// <summary>
	/// Interaction logic for DrawView.xaml
	/// </summary>
	public partial class DrawView : UserControl
	{
		/// <summary>
		/// Loads the XAML layout of the draw panel.
		/// </summary>
		public DrawView()
		{
			InitializeComponent();
        }
	}
}
