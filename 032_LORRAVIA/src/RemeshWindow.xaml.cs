/*
 * A modeless window whose XAML binds to the window itself, exposing a RemeshSettings built from
 * the given one, plus the units. DataContext and both properties are set before
 * InitializeComponent, so bindings see filled values when they are created.
 */
using System.Windows;
using System.Windows.Controls;
using devDept.Geometry;
using CM2Util;
using System.Runtime;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for RemeshWindow.xaml
    /// </summary>
    public partial class RemeshWindow : ModelessGeometryWindow
    {
        public RemeshSettings RSet { get; protected set; }
        public Units Units { get; protected set; }

        public RemeshWindow(Window parent, Vector3D offset, RemeshSettings rset, Units units) : base(parent, offset)
        {
            DataContext = this;
            RSet = new RemeshSettings(rset);
            Units = units;
            InitializeComponent();
        }
    }
}
