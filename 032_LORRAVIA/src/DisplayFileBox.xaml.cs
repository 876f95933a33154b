/*
 * Displays a text box whose DataContext is the supplied object and whose text starts as "Empty".
 */
using CADViewerComProtocol;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for DisplayFileBox.xaml
    /// </summary>
    public partial class DisplayFileBox : UserControl
    {
        public DisplayFileBox(System.Object datacontext)
        {
            InitializeComponent();
            this.DataContext = datacontext;

            MainBox.Text = "Empty";
        }


    }
}
