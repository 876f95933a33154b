/*
 * A spreadsheet panel with a toolbar whose check items choose how the hosting window picks its
 * input cells: the current selection, the active worksheet or the whole workbook. The choice is
 * held in DesignateBy, starts as the active worksheet and changes only through the click handler.
 * SpreadSheet exposes the embedded control so a host can load, fill, read and save it.
 */
namespace CADModelSpace
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DataSheetControl.xaml
    /// </summary>
    public partial class DataSheetControl : UserControl
    {
        /// <summary>
        /// How input cells are chosen; the Description attributes hold display text for each
        /// choice.
        /// </summary>
        public enum DesignateDataMethod
        {
            [Description("Selection")]
            SELECTION,
            [Description("Active Worksheet")]
            ACTIVE_WORKSHEET,
            [Description("WORKBOOK")]
            WORKBOOK
        }
        public DataSheetControl()
        {
            this.InitializeComponent();
            // The property and the checked toolbar item are set together, so the toolbar shows the
            // same default that DesignateBy reports.
            this.DesignateBy = DesignateDataMethod.ACTIVE_WORKSHEET;
            this.DesignateByActiveWorksheet.IsChecked = true;
        }

        public DevExpress.Xpf.Spreadsheet.SpreadsheetControl SpreadSheet
        {
            get
            {
                return this.SpreadSheetCtrl;
            }
        }
        public DesignateDataMethod DesignateBy
        {
            get; private set;
        }
        /// <summary>
        /// Maps the clicked check item to a method by its XAML name, so these strings must match
        /// the item names exactly. An unknown name shows an error and leaves DesignateBy unchanged,
        /// and senders other than check items are ignored.
        /// </summary>
        private void DesignatedDataMethodButtonClick(
            object sender,
            DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (!(sender is DevExpress.Xpf.Bars.BarCheckItem)) { return; }
            var s = (DevExpress.Xpf.Bars.BarCheckItem)sender;
            if (s.Name == "DesignateBySelection")
            {
                this.DesignateBy = DesignateDataMethod.SELECTION;
            }
            else if (s.Name == "DesignateByActiveWorksheet")
            {
                this.DesignateBy = DesignateDataMethod.ACTIVE_WORKSHEET;
            }
            else if (s.Name == "DesignateByWorkbook")
            {
                this.DesignateBy = DesignateDataMethod.WORKBOOK;
            }
            else
            {
                _ = DevExpress.Xpf.Core.DXMessageBox.Show(
                    messageBoxText: $"Unhandled designation method.",
                    "Error",
                    MessageBoxButton.OK,
                    icon: MessageBoxImage.Asterisk);
            }
        }

        private void AboutButtonClick(
            object sender,
            DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _ = DevExpress.Xpf.Core.DXMessageBox.Show(
                    messageBoxText: "Use this tool to create/import/edit tabular data for input.",
                    "RS Data Tool",
                    MessageBoxButton.OK,
                    icon: MessageBoxImage.Asterisk);
        }

        private void HelpButtonClick(
            object sender,
            DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _ = DevExpress.Xpf.Core.DXMessageBox.Show(
                   messageBoxText: $"Select the cells you want to use. " +
                        $"If no cells are selected, it is assumed all data is intended for use.",
                   "Help",
                   MessageBoxButton.OK,
                   icon: MessageBoxImage.Asterisk);
        }
    }
}
