/*
 * Code-behind that closes the window when the view model raises Closing, tells the view model when
 * the window is closing, and passes the grid's selected stage-factor rows to it.
 */
using LORRAVIA.UserInterface;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA;

public partial class AddLoadToSelectedWindow : ModelessWindow
{
    private readonly AddLoadToSelectedVM _vm;

    public AddLoadToSelectedWindow(AddLoadToSelectedVM vm)
    {
        InitializeComponent();
        vm.Closing += (_, _) => Close();
        Closing += (_, _) => vm.OnWindowClosed();
        _vm = vm;
    }

    private void OnStageFactorsGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // OfType skips any selected item that is not a LoadStageFactors.
        _vm.SelectedStageFactors = StageFactorsGrid.SelectedItems.OfType<LoadStageFactors>();
    }
}
