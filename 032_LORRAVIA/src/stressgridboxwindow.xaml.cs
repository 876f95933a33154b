/*
 * Dialog for a box of stress-grid sample points, extending the base box dialog with a point count
 * per axis and a flag for refining around the grid. Each setter raises a change notification only
 * when the value actually differs. The constructor captures the starting counts, either 10 per
 * axis or those of an existing node, so the reset handler can restore them. SaveDialogState adds
 * the four grid values to the base state table. LoadDialogState reads them back only after the
 * base load succeeds, and skips missing or wrongly typed entries.
 */
using devDept.Geometry;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for StressGridBoxWindow.xaml
    /// </summary>
    //the dialog window for stress grid boxes
    public partial class StressGridBoxWindow : BoxWindow
    {
        /////DIALOG STATE /////
        public int GridSpacingX
        {
            get { return _gridSpacingX; }
            set {
                // Equal values are ignored, so bound controls are not notified when nothing
                // changed.
                if (_gridSpacingX != value)
                {
                    _gridSpacingX = value;
                    NotifyPropertyChanged("GridSpacingX");
                }
            }
        }

        public int GridSpacingY
        {
            get { return _gridSpacingY; }
            set
            {
                if (_gridSpacingY != value)
                {
                    _gridSpacingY = value;
                    NotifyPropertyChanged("GridSpacingY");
                }
            }
        }
        public int GridSpacingZ
        {
            get { return _gridSpacingZ; }
            set
            {
                if (_gridSpacingZ != value)
                {
                    _gridSpacingZ = value;
                    NotifyPropertyChanged("GridSpacingZ");
                }
            }
        }

        public bool RefineAroundStressGrid
        {
            get { return _refineAroundStressGrid; }
            set
            {
                if (_refineAroundStressGrid != value)
                {
                    _refineAroundStressGrid = value;
                    NotifyPropertyChanged("RefineAroundStressGrid");
                }
            }
        }

        public string XSpacingString
        {
            // Label text for the X count, which reads Number of points in X' : for a rotated box.
            get { return "Number of points in " + XString + ":"; }
        }
        public string YSpacingString
        {
            get { return "Number of points in " + YString + ":"; }
        }
        public string ZSpacingString
        {
            get { return "Number of points in " + ZString + ":"; }
        }

        public string XString
        {
            // In this class _boxIsRotated is set only in the constructor, from a passed node.
            // Without a node it stays false and the plain axis names are shown.
            get { return _boxIsRotated ? "X'" : "X"; }
        }
        public string YString
        {
            get { return _boxIsRotated ? "Y'" : "Y"; }
        }
        public string ZString
        {
            get { return _boxIsRotated ? "Z'" : "Z"; }
        }

        //Define the corresponding string for form labels
        protected override string _boxString
        {
            get { return IsFieldPointsBox ? "Field Points Box" : "Region of Interest"; }
        }

        /// <summary>
        /// Set by the constructor from its isFieldPointsBox argument, and chooses between the two
        /// label texts of _boxString.
        /// </summary>
        public bool IsFieldPointsBox { get; set; }

        ///UN-ACCESSABLE Fields
        //if no state, set defaults

        private int _defaultGridX;
        /// <summary>
        /// Together with _defaultGridX, holds the counts captured at construction. The reset
        /// handler restores these rather than the literal 10s.
        /// </summary>
        private int _defaultGridY;
        private int _defaultGridZ;

        private int _gridSpacingX = 10;
        private int _gridSpacingY = 10;
        private int _gridSpacingZ = 10;

        private bool _refineAroundStressGrid = false;
        #region ORIENTATION
        protected bool _boxIsRotated;
        #endregion

        /// <summary>
        /// Constructor for StressGridBoxWindow.
        /// </summary>
        /// <param name="parent">Window that owns this dialog</param>
        /// <param name="offset">Initial offset of window</param>
        /// <param name="node">Node that holds an existing stress grid box, optional</param>
        public StressGridBoxWindow(System.Windows.Window parent, Vector3D offset,
            bool editMode, bool meshMode, bool isFieldPointsBox, PrimitiveBoxParameters boxParams, List<string> roleList = null, StressGridBoxFieldPointNode node = null) : base(parent, offset, editMode, meshMode, boxParams, roleList)
        {
            // Without a node the counts stay at 10 per axis and refinement stays off.
            if (node != null)
            {
                // Writes the node's values into the backing fields directly, bypassing the
                // setters, so no change notifications fire before the controls exist.
                _boxIsRotated = node.IsTransformed();
                _gridSpacingX = node.GridSpacingX;
                _gridSpacingY = node.GridSpacingY;
                _gridSpacingZ = node.GridSpacingZ;
                _refineAroundStressGrid = node.RefineAroundStressGrid;
            }

            // Captured after any node values are applied. Reset therefore returns to the node's
            // counts when editing an existing box and to 10 per axis otherwise.
            _defaultGridX = _gridSpacingX;
            _defaultGridY = _gridSpacingY;
            _defaultGridZ = _gridSpacingZ;
            IsFieldPointsBox = isFieldPointsBox;
            // Configured on the base dialog's box controls before the XAML is loaded.
            _boxControls.RoleIsUserDefined = true;

            InitializeComponent();
            // Edit mode only changes the title here. The mode flags themselves were already passed
            // to the base constructor.
            if (editMode)
            {
                Title = "Edit Field Points Box";
            }
            InitializeWindowComponents();
        }

        /// <summary>
        /// Collects variables from the controls and puts them into a dictionary of values.
        /// </summary>
        /// <returns>The dictionary containing dialog state values.</returns>
        public override Hashtable SaveDialogState()
        {
            // Starts from the base table so the grid entries sit beside the box values.
            // Hashtable.Add throws if the base table already holds one of these keys.
            Hashtable state = base.SaveDialogState();

            state.Add("GridSpacingX", GridSpacingX);
            state.Add("GridSpacingY", GridSpacingY);
            state.Add("GridSpacingZ", GridSpacingZ);
            state.Add("RefineAroundStressGrid", RefineAroundStressGrid);
            
            return state;
        }

        /// <summary>
        /// Takes in a dictionary of values to populate the controls with if not null.
        /// </summary>
        /// <param name="state">The dictionary containing dialog state values.</param>
        public override bool LoadDialogState(Hashtable state)
        {
            bool success = false;
            // Grid values are applied only when the base load reports success. Otherwise nothing
            // here changes and false is returned.
            if (base.LoadDialogState(state))
            {
                success = true;
                if (state.ContainsKey("GridSpacingX"))
                {
                    // The as int? cast yields null for anything that is not a boxed int, so such
                    // an entry is skipped and the current count kept. For example, a stored long
                    // 12 is ignored.
                    int? v = state["GridSpacingX"] as int?;
                    if (v != null)
                    {
                        GridSpacingX = (int)v;
                    }
                }

                if (state.ContainsKey("GridSpacingY"))
                {
                    int? v = state["GridSpacingY"] as int?;
                    if (v != null)
                    {
                        GridSpacingY = (int)v;
                    }
                }

                if (state.ContainsKey("GridSpacingZ"))
                {
                    int? v = state["GridSpacingZ"] as int?;
                    if (v != null)
                    {
                        GridSpacingZ = (int)v;
                    }
                }

                if (state.ContainsKey("RefineAroundStressGrid"))
                {
                    // Same pattern for the flag: anything other than a boxed bool leaves
                    // RefineAroundStressGrid unchanged.
                    bool? v = state["RefineAroundStressGrid"] as bool?;
                    if (v != null)
                    {
                        RefineAroundStressGrid = (bool)v;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Resets grid controls to their original values
        /// </summary>
        protected override void resetButtonHandler(object sender, RoutedEventArgs args)
        {
            // Setting through the properties raises change notifications, so bound controls show
            // the restored counts.
            GridSpacingX = _defaultGridX;
            GridSpacingY = _defaultGridY;
            GridSpacingZ = _defaultGridZ;
            // Grid counts are restored first, then the base handler resets the remaining box
            // controls.
            base.resetButtonHandler(sender, args);
        }

    }
}
