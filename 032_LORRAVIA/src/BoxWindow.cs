/*
 * Backs a modeless dialog for creating or editing a box, keeping every field in a
 * PrimitiveBoxControlsVM that the window binds to through DataContext. The point properties
 * convert between model coordinates and the shifted values shown in the controls by adding or
 * subtracting GlobalOffset. A derived class calls InitializeWindowComponents to load defaults and
 * subscribe OnValueChanged, which validates each edit and, when valid, raises DataChanged through
 * finalizeChanges. suppressChanges and finalizeChanges bracket batches of edits so listeners hear
 * one DataChanged at the end, and Okay fills in whichever representation, corners or center with
 * dimensions, was not used for entry.
 */
using devDept.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Nothing is loaded into the controls or subscribed until a derived class calls
    /// InitializeWindowComponents.
    /// </summary>
    public abstract class BoxWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Holds every value the dialog shows; the properties below read and write it rather than
        /// keeping their own copies, and the constructor creates it before any property is read.
        /// </summary>
        protected PrimitiveBoxControlsVM _boxControls;
        /// <summary>
        /// When true, InitializeWindowComponents turns RoleIsUserDefined off.
        /// </summary>
        protected bool _meshMode;

        public PrimitiveBoxControlsVM.DefinitionMethods SelectedDefinitionMethod
        {
            get
            {
                // Before a view model exists the getter reports dimension-based definition.
                if (_boxControls == null)
                    return PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_DIMENSIONS;
                return _boxControls.SelectedDefinitionMethod;
            }
            set
            {
                if (_boxControls.SelectedDefinitionMethod != value)
                {
                    _boxControls.SelectedDefinitionMethod = value;
                    // Raising notifications for the corner, center and dimension properties makes
                    // bindings re-read them after the switch; nothing is raised when the value is
                    // unchanged.
                    NotifyPropertyChanged("SelectedDefinitionMethod");
                    NotifyPropertyChanged("Corner0");
                    NotifyPropertyChanged("Corner1");
                    NotifyPropertyChanged("Center");
                    NotifyPropertyChanged("BoxLength");
                    NotifyPropertyChanged("BoxWidth");
                    NotifyPropertyChanged("BoxHeight");
                }
            }
        }

        /// <summary>
        /// Noun placed after "Edit " or "Create " in the window title.
        /// </summary>
        protected abstract string _boxString { get; }

        private readonly bool _isEditMode;
        private readonly List<string> _roleList;

        /// <summary>
        /// Snapshot of the initial box taken in the constructor; InitializeWindowComponents and
        /// Reset both copy these back into the controls.
        /// </summary>
        private readonly Point3D _defaultCorner0, _defaultCorner1, _defaultCenter;
        private readonly double _defaultLength, _defaultWidth, _defaultHeight;
        private readonly double _defaultXAngle, _defaultYAngle, _defaultZAngle;

        
        /// <summary>
        /// Raised by finalizeChanges after a valid edit or at the end of a suppressed batch;
        /// DegreesChanged is true during the call when an angle was among the changes.
        /// </summary>
        public EventHandler DataChanged;
        /// <summary>
        /// While set, OnValueChanged only records whether an angle changed and raises nothing.
        /// </summary>
        private bool _suppressChanges;
        /// <summary>
        /// Remembers an angle edit made during suppression so finalizeChanges can report it.
        /// </summary>
        private bool _degreesChangedWhileSuppressed;
        public BoxWindow(Window parent, Vector3D offset, bool editMode, bool meshMode, PrimitiveBoxParameters boxParams, List<string> roleList = null) : base(parent, offset)
        {
            _boxControls = new PrimitiveBoxControlsVM();
            _meshMode = meshMode;
            _isEditMode = editMode;
            _roleList = roleList;

            // Cloning keeps the defaults fixed even if the caller later changes the points in
            // boxParams.
            _defaultCorner0 = (Point3D)boxParams.Corner0.Clone();
            _defaultCorner1 = (Point3D)boxParams.Corner1.Clone();
            // Center and dimensions are derived from the corners: for (0,0,0) and (4,2,-6) the
            // center is (2,1,-3) and length, width and height are 4, 2 and 6, with Math.Abs
            // keeping them non-negative whichever corner is larger.
            _defaultCenter = new Point3D((_defaultCorner0.X + _defaultCorner1.X) / 2, (_defaultCorner0.Y + _defaultCorner1.Y) / 2, (_defaultCorner0.Z + _defaultCorner1.Z) / 2);
            _defaultLength = Math.Abs(_defaultCorner1.X - _defaultCorner0.X);
            _defaultWidth = Math.Abs(_defaultCorner1.Y - _defaultCorner0.Y);
            _defaultHeight = Math.Abs(_defaultCorner1.Z - _defaultCorner0.Z);
            // Angles is read at indexes 0, 1 and 2 for X, Y and Z, so it needs at least three
            // entries.
            _defaultXAngle = boxParams.Angles[0];
            _defaultYAngle = boxParams.Angles[1];
            _defaultZAngle = boxParams.Angles[2];
            // Bindings in the window resolve against this object's properties.
            DataContext = this;
        }

        /// <summary>
        /// All values are assigned before OnValueChanged is subscribed, so loading the defaults
        /// raises no DataChanged.
        /// </summary>
        protected void InitializeWindowComponents()
        {
            Title = (_isEditMode ? "Edit " : "Create ") + _boxString;
            Corner0 = _defaultCorner0;
            Corner1 = _defaultCorner1;
            Center = _defaultCenter;
            // A default dimension of zero, from corners sharing a coordinate, is ignored by the
            // dimension setters and leaves the control's prior value.
            BoxLength = _defaultLength;
            BoxWidth = _defaultWidth;
            BoxHeight = _defaultHeight;
            XDegrees = _defaultXAngle;
            YDegrees = _defaultYAngle;
            ZDegrees = _defaultZAngle;
            // Written straight to the view model, so none of the notifications of the
            // SelectedDefinitionMethod setter fire; the dialog opens in two-corner mode.
            _boxControls.SelectedDefinitionMethod = PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_TWO_CORNERS;
            if (_boxControls != null)
                _boxControls.PropertyChanged += OnValueChanged;
            // A supplied role list replaces the default three roles.
            if (_roleList != null)
                _boxControls.roleComboBoxItemsSource = _roleList;
            else
                _boxControls.roleComboBoxItemsSource = new List<string>() { CAD3DGraph.CONSTRUCTION_ROLE, CAD3DGraph.EXCAVATION_ROLE, "Geology" };
            if (_meshMode)
                _boxControls.RoleIsUserDefined = false;
        }

        public PrimitiveBoxControlsVM boxControlsVM
        {
            get
            {
                return _boxControls;
            }
        }

        /// <summary>
        /// Set by OnValueChanged for an angle edit and cleared by finalizeChanges right after
        /// DataChanged is raised, so handlers see it only during that call.
        /// </summary>
        public bool DegreesChanged { get; protected set; }

        public double XDegrees
        {
            get { return _boxControls.xDegrees; }
            set { _boxControls.xDegrees = value; }
        }
        public double YDegrees
        {
            get { return _boxControls.yDegrees; }
            set { _boxControls.yDegrees = value; }
        }

        public double ZDegrees
        {
            get { return _boxControls.zDegrees; }
            set { _boxControls.zDegrees = value; }
        }

        /// <summary>
        /// Controls show coordinates shifted by GlobalOffset: setting X=10 with GlobalOffset.X=1000
        /// shows 1010, and the getter subtracts it back to 10. If reading fails the getter returns
        /// the origin.
        /// </summary>
        public Point3D Corner0
        {
            get 
            {
                Point3D point = Point3D.Origin;
                try
                {
                    point = new Point3D(_boxControls.corner0X - GlobalOffset.X, _boxControls.corner0Y - GlobalOffset.Y, _boxControls.corner0Z - GlobalOffset.Z);
                }
                catch (Exception)
                {
                    point = Point3D.Origin;
                }
                return point;
                
            }
            set 
            {
                _boxControls.corner0X = value.X + GlobalOffset.X;
                _boxControls.corner0Y = value.Y + GlobalOffset.Y;
                _boxControls.corner0Z = value.Z + GlobalOffset.Z;
                
            }
        }

        /// <summary>
        /// Same offset conversion as Corner0, applied to the second corner.
        /// </summary>
        public Point3D Corner1
        {    get
            {
                Point3D point = Point3D.Origin;
                try
                {
                    point = new Point3D(_boxControls.corner1X - GlobalOffset.X, _boxControls.corner1Y - GlobalOffset.Y, _boxControls.corner1Z - GlobalOffset.Z);
                }
                catch (Exception)
                {
                    point = Point3D.Origin;
                }
                return point;
            }
            set
            {
                _boxControls.corner1X = value.X + GlobalOffset.X;
                _boxControls.corner1Y = value.Y + GlobalOffset.Y;
                _boxControls.corner1Z = value.Z + GlobalOffset.Z;
            }
        }

        /// <summary>
        /// Same offset conversion as Corner0, applied to the center.
        /// </summary>
        public Point3D Center
        {
            get
            {
                Point3D point = Point3D.Origin;
                try
                {
                    point = new Point3D(_boxControls.centerX - GlobalOffset.X, _boxControls.centerY - GlobalOffset.Y, _boxControls.centerZ - GlobalOffset.Z);
                }
                catch (Exception)
                {
                    point = Point3D.Origin;
                }
                return point;
            }
            set
            {
                _boxControls.centerX = value.X + GlobalOffset.X;
                _boxControls.centerY = value.Y + GlobalOffset.Y;
                _boxControls.centerZ = value.Z + GlobalOffset.Z;
            }
        }

        public double BoxLength
        {
            get { return _boxControls.boxLength; }
            set
            {
                // Unchanged and non-positive values are ignored, so setting 0 or -1 leaves the
                // previous length in place; width and height follow the same rule.
                if (value != BoxLength && value > 0)
                    _boxControls.boxLength = value;
            }
        }

        public double BoxWidth
        {
            get { return _boxControls.boxWidth; }
            set
            {
                if (value != BoxWidth && value > 0)
                    _boxControls.boxWidth = value;
            }
        }

        public double BoxHeight
        {
            get { return _boxControls.boxHeight; }
            set
            {
                if (value != BoxHeight && value > 0)
                    _boxControls.boxHeight = value;
            }
        }

        public string ComboRole
        {
            get
            {
                return _boxControls.roleComboBoxSelectedItem;
            }
            set
            {
                _boxControls.roleComboBoxSelectedItem = value;
            }
        }

        //returns true if all error properties are set to false
        private bool ValidParameters()
        {
            // Each check writes the matching HasError flag and folds into the result, so only the
            // active definition method's flags are refreshed; the other method's flags keep their
            // last values.
            bool validParams = true;
            if (SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_TWO_CORNERS)
            {
                // Comparing raw control values is enough because the offset is the same on both
                // corners; corners (0,0,0) and (4,0,5) share Y, have zero extent there and flag
                // both Y fields.
                bool corner0Xcorner1XError = _boxControls.corner0X == _boxControls.corner1X;
                _boxControls.corner0XHasError = _boxControls.corner1XHasError = corner0Xcorner1XError;
                validParams = validParams && !corner0Xcorner1XError;

                bool corner0YCorner1YError = _boxControls.corner0Y == _boxControls.corner1Y;
                _boxControls.corner0YHasError = _boxControls.corner1YHasError = corner0YCorner1YError;
                validParams = validParams && !corner0YCorner1YError;
                
                bool corner0ZCorner1ZError = _boxControls.corner0Z == _boxControls.corner1Z;
                _boxControls.corner0ZHasError = _boxControls.corner1ZHasError = corner0ZCorner1ZError;
                validParams = validParams && !corner0ZCorner1ZError;

            }
            else if (SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_DIMENSIONS)
            {
                _boxControls.boxLengthHasError = (_boxControls.boxLength <= 0);
                _boxControls.boxWidthHasError = (_boxControls.boxWidth <= 0);
                _boxControls.boxHeightHasError = (_boxControls.boxHeight <= 0);
                validParams = !_boxControls.boxHeightHasError && !_boxControls.boxWidthHasError && !_boxControls.boxLengthHasError;
            }
            // The Y angle is checked in every mode; exactly 90 or 270 is rejected, while values
            // such as 89.9 or -90 pass.
            _boxControls.yDegreesHasError = ((_boxControls.yDegrees == 90) || (_boxControls.yDegrees == 270));
            validParams = validParams && !_boxControls.yDegreesHasError;
            return validParams;
        }

        /// <summary>
        /// Starts a batch: OnValueChanged stops raising DataChanged until finalizeChanges is
        /// called, and the angle-change record starts clear.
        /// </summary>
        public void suppressChanges() { _suppressChanges = true; _degreesChangedWhileSuppressed = false; }
        public void finalizeChanges(bool skipInvoke = false) 
        { 
            // Passing skipInvoke true ends suppression without raising DataChanged, but still
            // clears both angle flags.
            _suppressChanges = false;

            // if degrees changed during suppression, set the property now so
            //  OnDataChanged will pick it up.
            DegreesChanged |= _degreesChangedWhileSuppressed;

            // To prevent us from unnecessarily re-creating the preview when the
            //  OK button is pressed, we allow the suspended PropertyChanged event
            //  to suppress firing DataChanged.
            if (!skipInvoke)
                DataChanged?.Invoke(this, new System.EventArgs());

            // Clearing after the event means the next edit or batch starts with no angle change
            // recorded.
            DegreesChanged = false;
            _degreesChangedWhileSuppressed = false;
        }

        /// <summary>
        /// Receives every PropertyChanged of the view model once InitializeWindowComponents
        /// subscribes it.
        /// </summary>
        public void OnValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (_suppressChanges)
            {
                if (_boxControls.isDegreesProperty(args.PropertyName))
                    _degreesChangedWhileSuppressed = true;
                return;
            }

            // Error flags are view model properties that ValidParameters writes; skipping them
            // keeps those writes from starting another validation pass.
            if (_boxControls.isErrorProperty(args.PropertyName))
                return;
            
            // An edit that fails ValidParameters raises nothing; a valid one marks angle edits in
            // DegreesChanged and raises DataChanged at once.
            if (ValidParameters())
            {
                if (_boxControls.isDegreesProperty(args.PropertyName))
                    DegreesChanged = true;
                finalizeChanges();
            }
        }

        /// <summary>
        /// Saves the current state of the dialog including its data
        /// </summary>
        /// <returns></returns>
        public override Hashtable SaveDialogState()
        {
            // Stores the raw control values, which include GlobalOffset, under fixed keys; any
            // value that cannot be read is saved as the origin or zero.
            Hashtable values = new Hashtable();
            Point3D c0 = Point3D.Origin;
            try
            {
                c0 = new Point3D(_boxControls.corner0X, _boxControls.corner0Y, _boxControls.corner0Z);
            }
            catch (Exception)
            {
                c0 = Point3D.Origin;
            }

            Point3D c1 = Point3D.Origin;
            try
            {
                c1 = new Point3D(_boxControls.corner1X, _boxControls.corner1Y, _boxControls.corner1Z);
            }
            catch (Exception)
            {
                c1 = Point3D.Origin;
            }

            Point3D cent = Point3D.Origin;
            try
            {
                cent = new Point3D(_boxControls.centerX, _boxControls.centerY, _boxControls.centerZ);
            }
            catch (Exception)
            {
                cent = Point3D.Origin;
            }

            double length = 0;
            try
            {
                length = _boxControls.boxLength;
            }
            catch (Exception)
            {
                length = 0;
            }

            double width = 0;
            try
            {
                width = _boxControls.boxWidth;
            }
            catch (Exception)
            {
                width = 0;
            }

            double height = 0;
            try
            {
                height = _boxControls.boxHeight;
            }
            catch (Exception)
            {
                height = 0;
            }

            double xDeg = 0;
            try
            {
                xDeg = _boxControls.xDegrees;
            }
            catch (Exception)
            {
                xDeg = 0;
            }

            double yDeg = 0;
            try
            {
                yDeg = _boxControls.yDegrees;
            }
            catch (Exception)
            {
                yDeg = 0;
            }

            double zDeg = 0;
            try
            {
                zDeg = _boxControls.zDegrees;
            }
            catch (Exception)
            {
                zDeg = 0;
            }

            // LoadDialogState reads back these same key names.
            values.Add("Corner0", c0);
            values.Add("Corner1", c1);
            values.Add("Center", cent);
            values.Add("Length", length);
            values.Add("Width", width);
            values.Add("Height", height);
            values.Add("XDegrees", xDeg);
            values.Add("YDegrees", yDeg);
            values.Add("ZDegrees", zDeg);

            return values;
        }

        public override bool LoadDialogState(Hashtable state)
        {
            // A null table returns false; otherwise the result is true even when none of the keys
            // is present, and absent keys leave the current values.
            bool loaded = true;
            if (state == null)
                loaded = false;
            else
            {
                // Values go straight to the view model without the offset conversion of the
                // Corner0 property, matching the offset-including values SaveDialogState stores.
                if (state.ContainsKey("Corner0"))
                {
                    // An entry that is not a Point3D is skipped.
                    Point3D c0 = state["Corner0"] as Point3D;
                    if (c0 != null)
                    {
                        _boxControls.corner0X = c0.X;
                        _boxControls.corner0Y = c0.Y;
                        _boxControls.corner0Z = c0.Z;
                    }
                }

                if (state.ContainsKey("Corner1"))
                {
                    Point3D c1 = state["Corner1"] as Point3D;
                    if (c1 != null)
                    {
                        _boxControls.corner1X = c1.X;
                        _boxControls.corner1Y = c1.Y;
                        _boxControls.corner1Z = c1.Z;
                    }
                }

                if (state.ContainsKey("Center"))
                {
                    Point3D cent = state["Center"] as Point3D;
                    if (cent != null)
                    {
                        _boxControls.centerX = cent.X;
                        _boxControls.centerY = cent.Y;
                        _boxControls.centerZ = cent.Z;
                    }
                }

                if (state.ContainsKey("Length"))
                {
                    // Numeric entries are unboxed with a direct cast, so each must be stored as a
                    // double; a boxed int or float would throw InvalidCastException.
                    double length = (double)state["Length"];
                    _boxControls.boxLength = length;
                }

                if (state.ContainsKey("Width"))
                {
                    double width = (double)state["Width"];
                    _boxControls.boxWidth = width;
                }

                if (state.ContainsKey("Height"))
                {
                    double height = (double)state["Height"];
                    _boxControls.boxHeight = height;
                }

                if (state.ContainsKey("XDegrees"))
                {
                    double xDeg = (double)state["XDegrees"];
                    _boxControls.xDegrees = xDeg;
                }

                if (state.ContainsKey("YDegrees"))
                {
                    double yDeg = (double)state["YDegrees"];
                    _boxControls.yDegrees = yDeg;
                }

                if (state.ContainsKey("ZDegrees"))
                {
                    double zDeg = (double)state["ZDegrees"];
                    _boxControls.zDegrees = zDeg;
                }
                loaded = true;
            }
            return loaded;
        }

        protected virtual void resetButtonHandler(object sender, RoutedEventArgs args)
        {
            Reset();
        }

        public override void Reset()
        {
            // Defaults go through the public properties, so the offset is reapplied and the
            // dimension setters skip zero, before the box preview is reset.
            Corner0 = _defaultCorner0;
            Corner1 = _defaultCorner1;
            Center = _defaultCenter;
            BoxLength = _defaultLength;
            BoxWidth = _defaultWidth;
            BoxHeight = _defaultHeight;
            XDegrees = _defaultXAngle;
            YDegrees = _defaultYAngle;
            ZDegrees = _defaultZAngle;

            ViewModel.BoxHelperCommands.ResetBoxPreview();
        }

        protected virtual void toggleButtonHandler(object sender, RoutedEventArgs args)
        {
            Toggle2DTool();
        }

        public virtual void Toggle2DTool()
        {
            // Does nothing when the active document view is not a CADDocumentViewModel or has no
            // BoxDraggingCtrl.
            var view = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            var dragger = view?.BoxDraggingCtrl;
            if (dragger == null)
                return;
            dragger.Toggle2DTool();
        }


        public override void Okay()
        {
            // Once CheckValidityOfCurrentControls passes, the entered representation is checked
            // and the other one derived from it before base.Okay runs.
            if (CheckValidityOfCurrentControls())
            {
                if (SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_TWO_CORNERS)
                {
                    // A shared coordinate gives zero extent on that axis; the message box returns
                    // before base.Okay.
                    if (Corner0.X == Corner1.X || Corner0.Y == Corner1.Y || Corner0.Z == Corner1.Z)
                    {
                        MessageBox.Show("Box cannot be created with these defined corners.");
                        return;
                    }
                }
                else if (SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_DIMENSIONS)
                {
                    if (BoxLength <= 0 || BoxWidth <= 0 || BoxHeight <= 0)
                    {
                        MessageBox.Show("Box Dimensions must be greater than 0.");
                        return;
                    }
                }
                if (SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_TWO_CORNERS)
                {
                    // Two-corner entry fills center and dimensions: corners (0,0,-6) and (4,2,0)
                    // give center (2,1,-3), length 4, width 2 and height 6.
                    Center = (Corner0 + Corner1) / 2;
                    BoxLength = Math.Abs(Corner1.X - Corner0.X);
                    BoxWidth = Math.Abs(Corner1.Y - Corner0.Y);
                    BoxHeight = Math.Abs(Corner1.Z - Corner0.Z);
                }
                else if (SelectedDefinitionMethod == PrimitiveBoxControlsVM.DefinitionMethods.DEFINED_BY_DIMENSIONS)
                {
                    // Dimension entry places the corners at center minus and plus half the size;
                    // center (2,1,-3) with 4, 2, 6 gives (0,0,-6) and (4,2,0), so Corner0 is
                    // always the minimum corner.
                    Vector3D newVec = new Vector3D(BoxLength / 2, BoxWidth / 2, BoxHeight / 2);
                    Corner0 = Center - newVec;
                    Corner1 = Center + newVec;
                }
            }
            base.Okay();
        }
    }
}
