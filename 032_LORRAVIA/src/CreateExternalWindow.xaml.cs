/*
 * Lets the user define a box in one of three ways and validates it: by scaling a reference
 * bounding box with per-axis expansion factors, by two opposite corners, or by length, width and
 * height, plus three rotation angles. The constructor stores the reference box and seeds the
 * expansion factors. It then computes the starting corners, center and dimensions and keeps them
 * as defaults for Reset. Each bound property raises change notifications, and most also call
 * ColorSpins to tint invalid spin controls. Expansion factor changes recompute the corners, center
 * and dimensions through ProcessExpansionFactor. The OK handler checks only the inputs of the
 * selected method before handing over to the base window.
 */
using DevExpress.Xpf.Charts;
using devDept.Eyeshot;
using devDept.Geometry;
using LORRAVIA.Model;
using LORRAVIA.UserInterface;
using LORRAVIA.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for CreateExternalWindow.xaml
    /// </summary>
    public partial class CreateExternalWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Ways the box can be defined; ExternalDefinitionMethods exposes the first attribute
        /// argument of each value, as read by EnumViewConverter.GetEnumDescription, for display.
        /// </summary>
        public enum eExternalDefinitionMethods
        {
            [DescriptionWithFileLabel("Expansion Factor", "ExpansionFactor")]
            DEFINED_BY_EXPANSION_FACTOR,
            [DescriptionWithFileLabel("2 Corners", "2Corners")]
            DEFINED_BY_TWO_CORNERS,
            [DescriptionWithFileLabel("Dimensions", "Dimensions")]
            DEFINED_BY_DIMENSIONS
        }

        /// <summary>
        /// Used here only to read its BoxMin and BoxMax when deciding whether expansion factors can
        /// be offered.
        /// </summary>
        private CAD3DGraph _graph;
        private eExternalDefinitionMethods _selectedDefinitionMethod;

        /// <summary>
        /// Values captured at the end of the constructor so Reset can restore them; they stay fixed
        /// for the window's lifetime.
        /// </summary>
        private readonly double _defaultExpansionFactorX;
        private readonly double _defaultExpansionFactorY;
        private readonly double _defaultExpansionFactorZ;

        private readonly double _defaultLength;
        private readonly double _defaultWidth;
        private readonly double _defaultHeight;

        /// <summary>
        /// Corner0, Corner1 and Center getters build a new Point3D on each call, so these defaults
        /// do not follow later edits.
        /// </summary>
        private readonly Point3D _defaultCorner0;
        private readonly Point3D _defaultCorner1;
        private readonly Point3D _defaultCenter;

        /// <summary>
        /// When true, expansion factors are offered and applied even if the graph's own bounding
        /// box is a single point.
        /// </summary>
        private bool ForceUseBoxMinMax;

        /// <summary>
        /// The graph has geometry to cover when its bounding box has nonzero extent; a vector
        /// between the two corners has zero length only when BoxMax and BoxMin coincide.
        /// </summary>
        private bool AnyGeometryToCover()
        {
            Vector3D boxSize = new Vector3D(_graph.BoxMax, _graph.BoxMin);
            return boxSize.Length > 0;
        }

        /// <summary>
        /// Builds the list each time the getter runs, so it reflects the graph's bounding box at
        /// that moment.
        /// </summary>
        public IEnumerable<string> ExternalDefinitionMethods
        {
            get
            {
                List<eExternalDefinitionMethods> methods = new List<eExternalDefinitionMethods>();

                // Expansion factor is listed first and only when it has a box to scale; otherwise
                // just the two other methods appear.
                if (ForceUseBoxMinMax || AnyGeometryToCover())
                {
                    //expansion factor will not work unless bounding box exists 
                    methods.Add(eExternalDefinitionMethods.DEFINED_BY_EXPANSION_FACTOR);
                }


                // Dimensions and two corners are always offered, in this order, after expansion
                // factor when present.
                methods.Add(eExternalDefinitionMethods.DEFINED_BY_DIMENSIONS);
                methods.Add(eExternalDefinitionMethods.DEFINED_BY_TWO_CORNERS);

                // Returns the description strings, not the enum values themselves.
                return methods.Select(method => EnumViewConverter.GetEnumDescription(method));
            }
        }

        public eExternalDefinitionMethods SelectedDefinitionMethod
        {
            get { return _selectedDefinitionMethod; }
            set
            {
                // Equality check avoids re-running the recompute and notification when the same
                // method is selected again.
                if (_selectedDefinitionMethod != value)
                {
                    _selectedDefinitionMethod = value;

                    // Switching to expansion factor overwrites the current corners, center and
                    // dimensions with the scaled reference box; switching to the other methods
                    // keeps the current values.
                    if (_selectedDefinitionMethod == eExternalDefinitionMethods.DEFINED_BY_EXPANSION_FACTOR)
                    {
                        ProcessExpansionFactor();
                    }

                    //enable and disable user interface controls according to box definition method
                    NotifyPropertyChanged("SelectedDefinitionMethod");
                }
            }
        }

        #region Constructors/Destructors

        public CreateExternalWindow(Window parent, devDept.Geometry.Vector3D offset, Point3D boxMin, Point3D boxMax, bool forceUseBoxMinMax, devDept.Geometry.Point3D initExpansionFactor, CAD3DGraph graph)
            : base(parent, offset)
        {
            // Set before InitializeComponent so the XAML bindings resolve against this window's
            // properties.
            DataContext = this;

            _graph = graph;
            ForceUseBoxMinMax = forceUseBoxMinMax;
            // Assigned to the field directly, so no change notification or recompute happens
            // before the controls exist.
            _selectedDefinitionMethod = eExternalDefinitionMethods.DEFINED_BY_TWO_CORNERS;

            // Must run before any property setter below, because those setters call ColorSpins,
            // which writes to the named spin controls.
            InitializeComponent();

            // BoxMin and BoxMax must be set before the expansion factors, since each factor setter
            // calls ProcessExpansionFactor, which reads them.
            BoxMin = boxMin;
            BoxMax = boxMax;

            // Each setter recomputes only if the value differs from the current field, which
            // starts at 0; a factor of 0 therefore triggers no recompute for that axis.
            ExpansionFactorX = initExpansionFactor.X;
            ExpansionFactorY = initExpansionFactor.Y;
            ExpansionFactorZ = initExpansionFactor.Z;

            // Same condition as in ExternalDefinitionMethods: with a box to scale, the starting
            // corners come from the scaled box.
            if (ForceUseBoxMinMax || AnyGeometryToCover())
            {
                ProcessExpansionFactor();
            }
            else
            {
                // Without geometry and without forcing, the reference box is used unscaled: the
                // corners are copies of BoxMin and BoxMax, and the dimensions are their absolute
                // per-axis differences.
                Corner0 = BoxMin.Clone() as Point3D;
                Corner1 = BoxMax.Clone() as Point3D;
                Center = 0.5 * (Corner0 + Corner1);
                BoxLength = Math.Abs(Corner1.X - Corner0.X);
                BoxWidth = Math.Abs(Corner1.Y - Corner0.Y);
                BoxHeight = Math.Abs(Corner1.Z - Corner0.Z);

            }

            // Snapshot of the computed starting state for Reset; taken after both branches so the
            // defaults match whichever branch ran.
            _defaultCorner0 = Corner0;
            _defaultCorner1 = Corner1;
            _defaultCenter = Center;
            _defaultLength = BoxLength;
            _defaultWidth = BoxWidth;
            _defaultHeight = BoxHeight;
            _defaultExpansionFactorX = initExpansionFactor.X;
            _defaultExpansionFactorY = initExpansionFactor.Y;
            _defaultExpansionFactorZ = initExpansionFactor.Z;


            // Reapplies the two-corners selection once the window is shown.
            Loaded += OnWindowLoaded;
            YDegreeSpin.ToolTip = "When the Y-angle is at 90 or 270 degrees, Rotating\nthe box will not update the angles until Y is no longer\n90 or 270 degrees. Click ? for more information.";
        }

        #endregion

        /// <summary>
        /// The input checks run only after CheckValidityOfCurrentControls passes; each failed check
        /// shows a message and returns, leaving the window open.
        /// </summary>
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            if (CheckValidityOfCurrentControls())
            {
                // Only the inputs of the selected method are checked; for example, non-positive
                // expansion factors are accepted while dimensions is selected.
                if (SelectedDefinitionMethod == eExternalDefinitionMethods.DEFINED_BY_EXPANSION_FACTOR)
                {
                    if (ExpansionFactorX <= 0 || ExpansionFactorY <= 0 || ExpansionFactorZ <= 0)
                    {
                        MessageBox.Show("Expansion factors must be greater than 0.");
                        return;
                    }
                }

                if (SelectedDefinitionMethod == eExternalDefinitionMethods.DEFINED_BY_TWO_CORNERS)
                {
                    // Equal coordinates on any axis would give a box with zero thickness on that
                    // axis, for example corners (0,0,0) and (5,0,3) are equal in Y.
                    if (Corner0X == Corner1X || Corner0Y == Corner1Y || Corner0Z == Corner1Z)
                    {
                        MessageBox.Show("Box cannot be created with these defined corners.");
                        return;
                    }
                }

                if (SelectedDefinitionMethod == eExternalDefinitionMethods.DEFINED_BY_DIMENSIONS)
                {
                    if (BoxLength <= 0 || BoxWidth <= 0 || BoxHeight <= 0)
                    {
                        MessageBox.Show("Box dimensions must be greater than 0.");
                        return;

                    }

                }

                // Reached only when every check for the selected method has passed.
                base.okayButtonHandler(sender, args);

            }

        }

        private void OnWindowLoaded(Object sender, EventArgs args)
        {
            // Because the setter compares values, this raises no notification if the method is
            // still the two-corners value set in the constructor.
            SelectedDefinitionMethod = eExternalDefinitionMethods.DEFINED_BY_TWO_CORNERS;
        }

        /// <summary>
        /// Reference box that the expansion factors scale about its midpoint; also the source of
        /// the unscaled corners when no scaling applies.
        /// </summary>
        private Point3D BoxMin { get; set; }
        private Point3D BoxMax { get; set; }

        private double xDegrees;
        public double XDegrees
        {
            get { return xDegrees; }
            set
            {
                if (xDegrees != value)
                {
                    xDegrees = value;
                    NotifyPropertyChanged("XDegrees");
                }
            }
        }

        private double yDegrees;

        /// <summary>
        /// Only the Y angle recolors the spins, because ColorSpins highlights the Y control at 90
        /// and 270 degrees.
        /// </summary>
        public double YDegrees
        {
            get { return yDegrees; }
            set
            {
                if (yDegrees != value)
                {
                    yDegrees = value;
                    NotifyPropertyChanged("YDegrees");

                    ColorSpins();
                }
            }
        }

        private double zDegrees;
        public double ZDegrees
        {
            get { return zDegrees; }
            set
            {
                if (zDegrees != value)
                {
                    zDegrees = value;
                    NotifyPropertyChanged("ZDegrees");
                }
            }
        }


        private double boxLength;

        /// <summary>
        /// Changing a dimension does not move the corners or center in this class; it only notifies
        /// and recolors.
        /// </summary>
        public double BoxLength
        {
            get { return boxLength; }
            set
            {
                if (boxLength != value)
                {
                    boxLength = value;
                    NotifyPropertyChanged("BoxLength");
                    ColorSpins();
                }
            }
        }


        private double boxWidth;
        public double BoxWidth
        {
            get { return boxWidth; }
            set
            {
                if (boxWidth != value)
                {
                    boxWidth = value;
                    NotifyPropertyChanged("BoxWidth");
                    ColorSpins();
                }
            }
        }

        private double boxHeight;
        public double BoxHeight
        {
            get { return boxHeight; }
            set
            {
                if (boxHeight != value)
                {
                    boxHeight = value;
                    NotifyPropertyChanged("BoxHeight");
                    ColorSpins();
                }
            }
        }

        private double _centerX;
        /// <summary>
        /// Also raises Center so bindings to the composite point refresh when one component
        /// changes.
        /// </summary>
        public double CenterX
        {
            get { return _centerX; }
            set
            {
                if (_centerX != value)
                {
                    _centerX = value;
                    NotifyPropertyChanged("CenterX");
                    NotifyPropertyChanged("Center");
                }
            }
        }

        private double _centerY;
        public double CenterY
        {
            get { return _centerY; }
            set
            {
                if (_centerY != value)
                {
                    _centerY = value;
                    NotifyPropertyChanged("CenterY");
                    NotifyPropertyChanged("Center");
                }
            }
        }

        private double _centerZ;
        public double CenterZ
        {
            get { return _centerZ; }
            set
            {
                if (_centerZ != value)
                {
                    _centerZ = value;
                    NotifyPropertyChanged("CenterZ");
                    NotifyPropertyChanged("Center");
                }
            }
        }

        /// <summary>
        /// Center is stored as three components; the getter builds a new point each time.
        /// </summary>
        public Point3D Center
        {
            get { return new Point3D(_centerX, _centerY, _centerZ); }
            // Raises a notification for each component that changed and then one for Center if the
            // point as a whole differs; unlike the corner component setters, it does not call
            // ColorSpins.
            set
            {
                Point3D oldCenter = new Point3D(_centerX, _centerY, _centerZ);

                if (_centerX != value.X)
                {
                    _centerX = value.X;
                    NotifyPropertyChanged("CenterX");
                }

                if (_centerY != value.Y)
                {
                    _centerY = value.Y;
                    NotifyPropertyChanged("CenterY");
                }

                if (_centerZ != value.Z)
                {
                    _centerZ = value.Z;
                    NotifyPropertyChanged("CenterZ");
                }

                if (oldCenter != value)
                {
                    NotifyPropertyChanged("Center");
                }
            }
        }

        private double _corner0X;
        /// <summary>
        /// Corner components recolor the spins because two corners with equal values on an axis are
        /// invalid.
        /// </summary>
        public double Corner0X
        {
            get { return _corner0X; }
            set
            {
                if (_corner0X != value)
                {
                    _corner0X = value;
                    NotifyPropertyChanged("Corner0X");
                    NotifyPropertyChanged("Corner0");

                    ColorSpins();
                }
            }
        }

        private double _corner0Y;
        public double Corner0Y
        {
            get { return _corner0Y; }
            set
            {
                if (_corner0Y != value)
                {
                    _corner0Y = value;
                    NotifyPropertyChanged("Corner0Y");
                    NotifyPropertyChanged("Corner0");

                    ColorSpins();
                }
            }
        }

        private double _corner0Z;
        public double Corner0Z
        {
            get { return _corner0Z; }
            set
            {
                if (_corner0Z != value)
                {
                    _corner0Z = value;
                    NotifyPropertyChanged("Corner0Z");
                    NotifyPropertyChanged("Corner0");

                    ColorSpins();
                }
            }
        }

        public Point3D Corner0
        {
            get { return new Point3D(_corner0X, _corner0Y, _corner0Z); }
            // Assigning the whole point updates each component without calling ColorSpins;
            // ProcessExpansionFactor relies on the dimension and factor setters to recolor
            // afterwards.
            set
            {
                Point3D oldCorner0 = new Point3D(_corner0X, _corner0Y, _corner0Z);

                if (_corner0X != value.X)
                {
                    _corner0X = value.X;
                    NotifyPropertyChanged("Corner0X");
                }

                if (_corner0Y != value.Y)
                {
                    _corner0Y = value.Y;
                    NotifyPropertyChanged("Corner0Y");
                }

                if (_corner0Z != value.Z)
                {
                    _corner0Z = value.Z;
                    NotifyPropertyChanged("Corner0Z");
                }

                if (oldCorner0 != value)
                {
                    NotifyPropertyChanged("Corner0");
                }
            }
        }

        private double _corner1X;
        public double Corner1X
        {
            get { return _corner1X; }
            set
            {
                if (_corner1X != value)
                {
                    _corner1X = value;
                    NotifyPropertyChanged("Corner1X");
                    NotifyPropertyChanged("Corner1");

                    ColorSpins();
                }
            }
        }

        private double _corner1Y;
        public double Corner1Y
        {
            get { return _corner1Y; }
            set
            {
                if (_corner1Y != value)
                {
                    _corner1Y = value;
                    NotifyPropertyChanged("Corner1Y");
                    NotifyPropertyChanged("Corner1");

                    ColorSpins();
                }
            }
        }

        private double _corner1Z;
        public double Corner1Z
        {
            get { return _corner1Z; }
            set
            {
                if (_corner1Z != value)
                {
                    _corner1Z = value;
                    NotifyPropertyChanged("Corner1Z");
                    NotifyPropertyChanged("Corner1");

                    ColorSpins();
                }
            }
        }

        public Point3D Corner1
        {
            get { return new Point3D(_corner1X, _corner1Y, _corner1Z); }
            set
            {
                Point3D oldCorner1 = new Point3D(_corner1X, _corner1Y, _corner1Z);

                if (_corner1X != value.X)
                {
                    _corner1X = value.X;
                    NotifyPropertyChanged("Corner1X");
                }

                if (_corner1Y != value.Y)
                {
                    _corner1Y = value.Y;
                    NotifyPropertyChanged("Corner1Y");
                }

                if (_corner1Z != value.Z)
                {
                    _corner1Z = value.Z;
                    NotifyPropertyChanged("Corner1Z");
                }

                if (oldCorner1 != value)
                {
                    NotifyPropertyChanged("Corner1");
                }
            }
        }

        private double _expansionFactorX;
        /// <summary>
        /// Each factor change rebuilds the corners, center and dimensions from the reference box,
        /// whichever definition method is selected.
        /// </summary>
        public double ExpansionFactorX
        {
            get { return _expansionFactorX; }
            set
            {
                if (_expansionFactorX != value)
                {
                    _expansionFactorX = value;
                    NotifyPropertyChanged("ExpansionFactorX");

                    ProcessExpansionFactor();

                    ColorSpins();
                }
            }
        }

        private double _expansionFactorY;

        public double ExpansionFactorY
        {
            get { return _expansionFactorY; }
            set
            {
                if (_expansionFactorY != value)
                {
                    _expansionFactorY = value;
                    NotifyPropertyChanged("ExpansionFactorY");

                    ProcessExpansionFactor();

                    ColorSpins();
                }
            }
        }

        private double _expansionFactorZ;

        public double ExpansionFactorZ
        {
            get { return _expansionFactorZ; }
            set
            {
                if (_expansionFactorZ != value)
                {
                    _expansionFactorZ = value;
                    NotifyPropertyChanged("ExpansionFactorZ");

                    ProcessExpansionFactor();

                    ColorSpins();
                }
            }
        }

        /// <summary>
        /// Scales the reference box about its midpoint by the per-axis factors. Example: BoxMin
        /// (0,0,0), BoxMax (10,4,2) and factors (1.5,1,2) give half-extents (7.5,2,2) and midpoint
        /// (5,2,1), so Corner0 is (-2.5,0,-1), Corner1 is (12.5,4,3), and the dimensions are 15, 4
        /// and 4.
        /// </summary>
        public void ProcessExpansionFactor()
        {
            Vector3D boxVec = new Vector3D(BoxMin, BoxMax);
            // Halving here makes boxVec a half-extent, so the midpoint plus and minus it spans the
            // full scaled size.
            boxVec.X *= ExpansionFactorX * 0.5;
            boxVec.Y *= ExpansionFactorY * 0.5;
            boxVec.Z *= ExpansionFactorZ * 0.5;

            Point3D boxRefPt = 0.5 * (BoxMin + BoxMax);
            Corner0 = boxRefPt - boxVec;
            Corner1 = boxRefPt + boxVec;
            // Always equals the midpoint of the reference box, since the corners are symmetric
            // about it.
            Center = 0.5 * (Corner0 + Corner1);

            // Absolute values keep the dimensions non-negative even if the reference box or a
            // factor is negative.
            BoxLength = Math.Abs(Corner1.X - Corner0.X);
            BoxWidth = Math.Abs(Corner1.Y - Corner0.Y);
            BoxHeight = Math.Abs(Corner1.Z - Corner0.Z);
        }

        /// <summary>
        /// Tints each invalid input red and restores the application's text box brush on the
        /// others, regardless of which definition method is selected.
        /// </summary>
        private void ColorSpins()
        {
            SolidColorBrush redBrush = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));

            // If the application resource is missing or is not a SolidColorBrush, no control is
            // recolored at all.
            SolidColorBrush defaultBrush = Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
            if (defaultBrush != null)
            {
                // Both corner spins of an axis are marked together, since the fault lies in the
                // pair, not in one value.
                if (Corner0X == Corner1X)
                {
                    Corner0XSpin.Background = redBrush;
                    Corner1XSpin.Background = redBrush;
                }

                else
                {
                    Corner0XSpin.Background = defaultBrush;
                    Corner1XSpin.Background = defaultBrush;
                }

                if (Corner0Y == Corner1Y)
                {
                    Corner0YSpin.Background = redBrush;
                    Corner1YSpin.Background = redBrush;
                }

                else
                {
                    Corner0YSpin.Background = defaultBrush;
                    Corner1YSpin.Background = defaultBrush;
                }

                if (Corner0Z == Corner1Z)
                {
                    Corner0ZSpin.Background = redBrush;
                    Corner1ZSpin.Background = redBrush;
                }

                else
                {
                    Corner0ZSpin.Background = defaultBrush;
                    Corner1ZSpin.Background = defaultBrush;
                }

                // Dimensions and expansion factors are invalid at zero or below, the same bounds
                // the OK handler enforces.
                if (BoxLength <= 0)
                {
                    BoxLengthSpin.Background = redBrush;
                }

                else
                {
                    BoxLengthSpin.Background = defaultBrush;
                }

                if (BoxWidth <= 0)
                {
                    BoxWidthSpin.Background = redBrush;
                }

                else
                {
                    BoxWidthSpin.Background = defaultBrush;
                }

                if (BoxHeight <= 0)
                {
                    BoxHeightSpin.Background = redBrush;
                }

                else
                {
                    BoxHeightSpin.Background = defaultBrush;
                }

                if (_expansionFactorX <= 0)
                {
                    ExpansionFactorXSpin.Background = redBrush;
                }

                else
                {
                    ExpansionFactorXSpin.Background = defaultBrush;
                }

                if (_expansionFactorY <= 0)
                {
                    ExpansionFactorYSpin.Background = redBrush;
                }

                else
                {
                    ExpansionFactorYSpin.Background = defaultBrush;
                }

                if (_expansionFactorZ <= 0)
                {
                    ExpansionFactorZSpin.Background = redBrush;
                }

                else
                {
                    ExpansionFactorZSpin.Background = defaultBrush;
                }

                // A lighter tint marks these two Y angles, matching the constructor's tooltip
                // about rotation not updating the angles there.
                if (this.yDegrees == 90 || this.yDegrees == 270)
                {
                    YDegreeSpin.Background = new SolidColorBrush(Color.FromArgb(255, 255, 204, 203));
                }

                else
                {
                    YDegreeSpin.Background = defaultBrush;
                }

            }
        }

        private void resetButtonHandler(Object sender, RoutedEventArgs args)
        {
            Reset();
        }
        /// <summary>
        /// In expansion factor mode only the factors are restored, and their setters rebuild the
        /// corners only if a factor actually differs from its default.
        /// </summary>
        public override void Reset()
        {
            if (SelectedDefinitionMethod == eExternalDefinitionMethods.DEFINED_BY_EXPANSION_FACTOR)
            {
                ExpansionFactorX = _defaultExpansionFactorX;
                ExpansionFactorY = _defaultExpansionFactorY;
                ExpansionFactorZ = _defaultExpansionFactorZ;

            }
            else
            {
                // Other modes restore the captured corners, center and dimensions directly,
                // without touching the factors.
                Corner0 = _defaultCorner0;
                Corner1 = _defaultCorner1;
                Center = _defaultCenter;
                BoxLength = _defaultLength;
                BoxWidth = _defaultWidth;
                BoxHeight = _defaultHeight;

            }
            // Angles always return to zero, whatever the mode.
            XDegrees = 0;
            YDegrees = 0;
            ZDegrees = 0;

            // Called last, after all values have been restored.
            BoxHelperCommands.ResetBoxPreview();
        }
        private void toggleButtonHandler(Object sender, RoutedEventArgs args)
        {
            Toggle2DTool();
        }

        /// <summary>
        /// Does nothing if the active document view is not a CADDocumentViewModel or has no
        /// dragging control.
        /// </summary>
        public void Toggle2DTool()
        {
            BoxDraggingControl draggingCtrl = (Workspace.This.ActiveDocumentView as CADDocumentViewModel)?.BoxDraggingCtrl;

            if (draggingCtrl == null)
            {
                return;
            }

            draggingCtrl.Toggle2DTool();
        }
    }
}
