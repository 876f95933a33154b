/*
 * Shows the given duplicate-properties view model, set as DataContext before the XAML loads so
 * bindings resolve on load.
 */
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
	/// <summary>
	/// Interaction logic for ImportDuplicatePropertiesInfoWindow.xaml
	/// </summary>
	public partial class ImportDuplicatePropertiesInfoWindow : ModelessWindow
	{
		public ImportDuplicatePropertiesInfoWindow(ImportDuplicatePropertiesInfoViewModel viewModel)
		{
			this.DataContext = viewModel;
			InitializeComponent();
		}
	}
}
