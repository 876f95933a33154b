/*
 * Modeless window for choosing a boundary type: it exposes the supplied list and a selected entry,
 * and uses itself as the data context for bindings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ConvertBoundaryWindow.xaml
    /// </summary>
    public partial class ConvertBoundaryWindow : ModelessWindow
    {
        public IList<BoundaryTypeHelper> boundaryTypeValues { get; set; }
        public BoundaryTypeHelper boundaryType { get; set; }

        public ConvertBoundaryWindow(Window parent, IList<BoundaryTypeHelper> boundaryTypes)
            : base(parent, true)
        {
            boundaryTypeValues = boundaryTypes;
            // The first entry is preselected, so boundaryTypes must not be empty, or indexing
            // throws.
            boundaryType = boundaryTypeValues[0];
            DataContext = this;

            InitializeComponent();
        }
    }
}
