/*
 * Shows a design standard together with its partial factor rows, binding the window to itself.
 */
using LORRAVIA.UserInterface;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace DesignStandards
{
    /// <summary>
    /// Interaction logic for ViewEditPartialFactorsWindow.xaml
    /// </summary>
    public partial class ViewEditPartialFactorsWindow : ModelessWindow
    {
        public DesignStandard Design { get; set; }
        public ObservableCollection<DataGridPartialFactorItem> PartialFactors { get; set; }

        public ViewEditPartialFactorsWindow(DesignStandard design, List<DataGridPartialFactorItem> factors)
        {
            Design = design;
            // The rows are copied into a new collection, so adding or removing rows here leaves
            // the caller's list unchanged, though the row objects themselves are shared.
            PartialFactors = new ObservableCollection<DataGridPartialFactorItem>(factors);
            DataContext = this;
            InitializeComponent();
        }
    }
}
