/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content.
 */
using devDept.Eyeshot;
using LORRAVIA.UserInterface;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class StagingControls : UserControl
    {
        public StagingControls()
        {
            InitializeComponent();
        }
    }
}
