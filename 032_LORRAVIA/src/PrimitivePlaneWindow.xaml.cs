/*
 * Opens a window for editing a primitive plane. It passes the parent, offset, pieces control,
 * parameters and edit flag straight to PlaneWindow, and gives the base the label "Plane" and this
 * window's own planeControls element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using Geom = devDept.Geometry;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PrimitivePlaneWindow.xaml
    /// </summary>
    public partial class PrimitivePlaneWindow : PlaneWindow
    {
        protected override string _planeString
        {
            get
            {
                return "Plane";
            }
        }

        public PrimitivePlaneWindow(Window parent, Geom.Vector3D offset, ActivePieces control, PrimitivePlaneParameters planeParameters, bool isEditMode, List<string> roles, string initialRole = "Geology")
            : base(parent, offset, control, planeParameters, isEditMode)
        {
            this.InitializeComponent();
            // Runs after InitializeComponent, so named elements such as planeControls already
            // exist. initialRole is "Geology" unless the caller passes another.
            this.InitializeWindowComponents(roles, initialRole);

        }

        protected override void SetPlaneControls()
        {
            _planeControls = this.planeControls;
        }
    }
}
