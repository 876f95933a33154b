using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using LORRAVIA;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PrimitiveBoxWindow.xaml
    /// </summary>
    public partial class PrimitiveBoxWindow : BoxWindow
    {
        /// <summary>
        /// The base class uses this text for its labels or titles.
        /// </summary>
        protected override string _boxString => "Box";
        /// <summary>
        /// Constructor for Box creation and editing. Creates a user input box for the primitive box parameters.
        /// Inherits BoxWindow class.
        /// </summary>
        /// <param name="parent">Parent class</param>
        /// <param name="offset">Offset unit vector</param>
        /// <param name="editMode">Whether or not this window is in editMode</param>
        /// <param name="meshMode">Whether of not this window was made from by meshing something</param>
        /// <param name="boxParams">Primitive box parameter</param>
        public PrimitiveBoxWindow(Window parent, Vector3D offset, bool editMode, bool meshMode, PrimitiveBoxParameters boxParams, List<string> roleList = null)
            :base(parent, offset, editMode, meshMode, boxParams, roleList)
        {

            // The XAML is loaded before the title is changed and before
            // InitializeWindowComponents, which may need the named controls to exist.
            this.InitializeComponent();
            if (editMode)
            {
                // In create mode the title stays as set in the XAML or the base class.
                Title = "Edit Box";
            }
            InitializeWindowComponents();
        }
    }
}
