/*
 * A modeless window that stacks user controls in a grid of auto-height rows, with the OK/Cancel
 * buttons placed after them. The caller fixes the row count at construction, then places each
 * control by row with AddUserControl; WindowType selects the help page.
 */
using Dallatix;
using System;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for StackedPanelWindow.xaml
    /// </summary>
    public partial class StackedPanelWindow : LORRAVIA.UserInterface.ModelessWindow
    {
        string WindowType;
        public StackedPanelWindow(int numberOfRows = 3, int width = 500, int height = 500, string title = "Window Title", bool isEditMode = false, string ClassType = "StackedPanelWindow")
        {
            InitializeComponent();

            this.Width = width;
            this.Height = height;
            this.MainGrid.ShowGridLines = isEditMode;
            this.Title = title;

            this.RowDefiner(numberOfRows);
            // The buttons go at index numberOfRows, directly after the rows added by RowDefiner.
            Grid.SetRow(OKCANCELBUTTONS, numberOfRows);

            this.WindowType = ClassType;
        }

        public void AddUserControl(UserControl userControl, int row)
        {
            // A row index past the defined rows is ignored and the control is not added at all.
            if(row >= MainGrid.RowDefinitions.Count)
            {
                return;
            }

            Grid.SetRow(userControl, row);
            MainGrid.Children.Add(userControl);
        }

        //opens help window
        public override void OpenHelp()
        {
            // Any failure, including an application that is not an RFCApp or a help page that
            // cannot be opened, is swallowed so the help command does not throw.
            try
            {
                System.Diagnostics.Process.Start((Application.Current as RFCApp).get_help_page(this.WindowType));
            }
            catch (Exception)
            {}
        }

        private void RowDefiner(int numberOfRows)
        {
            for(int i = 0; i < numberOfRows; i++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                MainGrid.RowDefinitions.Add(rowDefinition);
            }
        }
    }
}
