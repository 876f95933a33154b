/*
 * Holds the inputs for a normal-type linear direction: a LinearDirection starting at trend and
 * plunge 0, a centre point, and a translation point at the centre's X and Y with Z set to 0. The
 * window binds to itself and raises DataChanged, with itself as sender, when the preview button
 * handler runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for DefineNormalWindow.xaml
    /// </summary>
    public partial class DefineNormalWindow : ModelessWindow
    {
        public EventHandler DataChanged;

        public LinearDirection LinearDir { get; set; }
        public Point3DViewModel centre { get; set; }

        public Point3DViewModel translation { get; set; }

        public DefineNormalWindow(Window parent, devDept.Geometry.Point3D centre_) :
            base(parent, true)
        {
            LinearDir = new LinearDirection();
            LinearDir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_NORMAL;
            LinearDir.Trend = 0;
            LinearDir.Plunge = 0;
            centre = new Point3DViewModel(centre_);
            translation = new Point3DViewModel(new devDept.Geometry.Point3D(centre.X, centre.Y, 0));
            this.DataContext = this;
            InitializeComponent();
        }

        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            if (DataChanged != null)
            {
                DataChanged(this, new EventArgs());
            }
        }
    }
}
