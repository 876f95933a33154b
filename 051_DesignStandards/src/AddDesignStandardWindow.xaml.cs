/*
 * Presents a list of design standards for selection: the constructor copies the given standards
 * into an observable collection, preselects the first, then builds the XAML and binds the window
 * to itself, so the view reads DesignStandards and SelectedDesignStandard directly.
 */
using LORRAVIA.UserInterface;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DesignStandards
{
    /// <summary>
    /// Interaction logic for AddDesignStandardWindow.xaml
    /// </summary>
    public partial class AddDesignStandardWindow : ModelessWindow
    {
        public ObservableCollection<DesignStandard> DesignStandards { get; set; }

        private DesignStandard _selectedDesignStandard;

        public DesignStandard SelectedDesignStandard
        {
            get { return _selectedDesignStandard; }
            set
            {
                _selectedDesignStandard = value;

                NotifyPropertyChanged(nameof(SelectedDesignStandard));
            }
        }

        public AddDesignStandardWindow(List<DesignStandard> standards)
        {
            DesignStandards = new ObservableCollection<DesignStandard>(standards);

            // At least one standard is required; First throws on an empty list, and the
            // null-conditional does not prevent that.
            SelectedDesignStandard = DesignStandards?.First();

            InitializeComponent();

            DataContext = this;
        }

    }
}
