/*
 * A modeless window that gathers the inputs for sweeping a profile entity along a path entity: the
 * chosen profile and path nodes, the profile's 2D position, its normal, its roll angle and angle
 * unit, and flags for reversing the path and closing the volume. Choosing a profile re-centres it
 * and enables or disables the placement controls according to its planarity; choosing a path, or
 * toggling reversal, realigns the profile normal with the rail's start tangent. Nearly every edit
 * re-enables the preview button, and pressing it raises DataChanged and disables the button until
 * the next edit. Preview builds the swept entity and an arrow at the rail's end from the current
 * inputs, and Done or Cancel close the window, with Done setting ModelessResult first.
 */
namespace LORRAVIA
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;

    using Dallatix;

    using Vector3D = devDept.Geometry.Vector3D;
    using Point3D = devDept.Geometry.Point3D;
    using Point2D = devDept.Geometry.Point2D;
    using Plane = devDept.Geometry.Plane;

    using Entity = devDept.Eyeshot.Entities.Entity;
    using ICurve = devDept.Eyeshot.Entities.ICurve;
    using Mesh = devDept.Eyeshot.Entities.Mesh;

    using angularUnitsType = devDept.Geometry.angularUnitsType;

    using CUU = EyeshotExtensions;

    public partial class SweepWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Backing field for IsCloseVolume; Preview reads the CloseVolume checkbox directly rather
        /// than this field.
        /// </summary>
        private bool _isCloseVolume = false;
        /// <summary>
        /// WPF invokes OnSelectedProfileChanged only when the stored value actually changes, so
        /// assigning the same node again does not re-centre the profile or reset the controls.
        /// </summary>
        public static DependencyProperty SelectedProfileProperty =
            DependencyProperty.Register("SelectedProfile", typeof(GeometryNode), typeof(SweepWindow),
            new PropertyMetadata(OnSelectedProfileChanged));
        /// <summary>
        /// Raised at the end of OnSelectedProfileChanged, after the controls are updated, with the
        /// property name and the old and new nodes.
        /// </summary>
        public PropertyChangedExtendedEventHandler SelectedProfileChanged;
        /// <summary>
        /// Backing field for IsReversePath; parallelProfileOnPath and Preview read the ReversePath
        /// checkbox rather than this field.
        /// </summary>
        private bool _isReversePath = false;
        public static DependencyProperty SelectedPathProperty =
            DependencyProperty.Register("SelectedPath", typeof(GeometryNode), typeof(SweepWindow),
            new PropertyMetadata(OnSelectedPathChanged));
        public PropertyChangedExtendedEventHandler SelectedPathChanged;
        /// <summary>
        /// Unit in which the roll angle control's number is read; ProfileRollAngleRadians converts
        /// only when this is DEGREES.
        /// </summary>
        private CUU.labelledAngularUnitsType _profileRollAngleUnit;

        /// <summary>
        /// Raised by the preview button, by a roll unit selection change and by OnDataChanged
        /// forwarding.
        /// </summary>
        public EventHandler DataChanged;
		public SweepWindow( Window parent, Vector3D offset, bool editMode = false)
        : base( parent, offset)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window's properties as they are created.
            DataContext = this;
            EditMode = editMode;
            InitializeComponent();
            // In edit mode the position and orientation sections start expanded; EditMode must be
            // assigned before this check.
            if( EditMode)
            {
                PositionExpander.IsExpanded = true;
                OrientationExpander.IsExpanded = true;
            }
        }
        public bool EditMode { get; private set;}
        public bool IsProfilePlanar { get; private set; }
        /// <summary>
        /// The options live only in the combo box's ItemsSource; the getter returns null if that
        /// source is not an ObservableCollection of GeometryNode.
        /// </summary>
        public ObservableCollection<GeometryNode> ProfileOptions
        {
            get
            {
                return profileComboBox.ItemsSource as ObservableCollection<GeometryNode>;
            }
            set
            {
                profileComboBox.ItemsSource = value;
            }
        }
        public GeometryNode SelectedProfile
        {
            get
            {
                return (GeometryNode)GetValue(SelectedProfileProperty);
            }
            set
            {
                SetValue(SelectedProfileProperty, value);
            }
        }
        /// <summary>
        /// The setter stores the flag and re-enables preview but does not touch the CloseVolume
        /// checkbox.
        /// </summary>
        public bool IsCloseVolume
        {
            get
            {
                return _isCloseVolume;
            }
            set
            {
                _isCloseVolume = value;

                previewButton.IsEnabled = true;
            }
        }
        public bool IsReversePath
        {
            get
            {
                return _isReversePath;
            }
            set
            {
                _isReversePath = value;

                previewButton.IsEnabled = true;
            }
        }
        public ObservableCollection<GeometryNode> PathOptions
        {
            get
            {
                return pathComboBox.ItemsSource as ObservableCollection<GeometryNode>;
            }
            set
            {
                pathComboBox.ItemsSource = value;
            }
        }
        public GeometryNode SelectedPath
        {
            get
            {
                return (GeometryNode)GetValue(SelectedPathProperty);
            }
            set
            {
                SetValue(SelectedPathProperty, value);
            }
        }
		/// <summary>
		/// Steps run in order: reset the position, test planarity, enable or disable the placement
		/// controls, set the close-volume checkbox, raise SelectedProfileChanged, then re-enable
		/// preview.
		/// </summary>
		public static void OnSelectedProfileChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            SweepWindow window = (SweepWindow)sender;

            // center the new profile on the rail entity
            window.centerProfileOnPath();

            // gather new node
            GeometryNode selected = (GeometryNode)args.NewValue;

            // don't allow profile positioning or orientation for non-planar profiles
            Entity entity = selected.CleanEntity;
            Plane plane;
            // Contours are tested as curves with a planarity tolerance of 0.001; any other entity
            // goes through the open-surface planarity test, and the plane found is not used.
            window.IsProfilePlanar = Geometer.IsContour( entity) ?
                    (entity as ICurve).IsPlanar(0.001, out plane) :
                    Geometer.IsOpenSurfacePlanar(entity, out plane);

            // Curves keep the placement controls enabled even when non-planar; only a non-curve
            // entity needs to be planar to enable them.
            bool enable = ( (entity is ICurve) || window.IsProfilePlanar);

            window.profilePositionCenterButton.IsEnabled = enable;
            window.profilePositionX.IsEnabled = enable;
            window.profilePositionY.IsEnabled = enable;

            window.profileNormalParallelButton.IsEnabled = enable;
            window.profileNormalX.IsEnabled = enable;
            window.profileNormalY.IsEnabled = enable;
            window.profileNormalZ.IsEnabled = enable;

            window.profileRollAngle.IsEnabled = enable;
            window.profileRollAngleUnit.IsEnabled = enable;

            // only allow close volume for contours
            bool enableClose = Geometer.IsContour(entity) && window.IsProfilePlanar &&
                EntityOperators.ICurveExtension.IsClosedICurve(entity as ICurve, 1e-06);
            window.CloseVolume.IsEnabled = enableClose;
            window.CloseVolume.IsChecked = enableClose;

            if( window.SelectedProfileChanged!=null)
            {
                window.SelectedProfileChanged( window, new PropertyChangedExtendedEventArgs("SelectedProfile", args.OldValue, args.NewValue));
            }

            window.previewButton.IsEnabled = true;
		}
		/// <summary>
		/// Sets the field and the checkbox together so they agree, without re-enabling preview.
		/// </summary>
		public void SetIsClosedVolume(bool isClosed)
		{
			this._isCloseVolume = isClosed;	
			this.CloseVolume.IsChecked = isClosed;
		}
		/// <summary>
		/// A new path realigns the profile normal but leaves the profile position unchanged.
		/// </summary>
		public static void OnSelectedPathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
            SweepWindow window = (SweepWindow)sender;

            // align the profile's tangent with the rail's
            window.parallelProfileOnPath();

            if( window.SelectedPathChanged!=null)
            {
                window.SelectedPathChanged( window, new PropertyChangedExtendedEventArgs("SelectedPath", args.OldValue, args.NewValue));
            }

            window.previewButton.IsEnabled = true;
		}
        /// <summary>
        /// Position in the profile's own 2D frame, read from two numeric controls; if reading
        /// either control fails, for example on an empty value, the origin is returned instead.
        /// </summary>
        public Point2D ProfilePosition
        {
            get
            {
                Point2D pos = Point2D.Origin;
                try
                {
                    pos = new Point2D((double)profilePositionX.Value,
                                      (double)profilePositionY.Value);
                }
                catch(Exception)
                {
                    pos = Point2D.Origin;
                }

                return pos;
            }
            set
            {
                profilePositionX.Value = (decimal)value.X;
                profilePositionY.Value = (decimal)value.Y;
            }
        }
        public void profilePositionCenterClicked( object sender, RoutedEventArgs args)
        {
            centerProfileOnPath();

            previewButton.IsEnabled = true;
        }
        /// <summary>
        /// The origin in the profile's frame is the centred placement.
        /// </summary>
        public void centerProfileOnPath()
        {
            ProfilePosition = Point2D.Origin;
        }
        /// <summary>
        /// Converts a 3D point into the profile's 2D position through SweepNode; nothing changes if
        /// the point or the profile is null, or if the conversion returns null.
        /// </summary>
        public void OffsetProfilePosition( Point3D pt)
        {
            if( pt!=null && SelectedProfile!=null)
            {
                Point2D pos = SweepNode.OffsetProfilePosition( pt, SelectedProfile.CleanEntity);
                if( pos != null)
                {
                    ProfilePosition = pos;
                }
            }
        }
        /// <summary>
        /// If reading any control fails the normal is the zero vector, not a unit vector, so
        /// callers can receive a zero normal.
        /// </summary>
        public Vector3D ProfileNormal
        {
            get
            {
                Vector3D norm = new Vector3D(0.0, 0.0, 0.0);
                try
                {
                    norm = new Vector3D( (double)profileNormalX.Value,
                                         (double)profileNormalY.Value,
                                         (double)profileNormalZ.Value);
                }
                catch(Exception)
                {
                    norm = new Vector3D(0.0, 0.0, 0.0);
                }

                return norm;
            }
            set
            {
                profileNormalX.Value = (decimal)value.X;
                profileNormalY.Value = (decimal)value.Y;
                profileNormalZ.Value = (decimal)value.Z;
            }
        }
        public void SetProfileNormalToAxisZ()
        {
            ProfileNormal = Vector3D.AxisZ;
        }
        public void XYPlaneClicked(object sender, RoutedEventArgs args)
        {
            SetProfileNormalToAxisZ();

            previewButton.IsEnabled = true;
        }
        public void SetProfileNormalToAxisX()
        {
            ProfileNormal = Vector3D.AxisX;
        }
        public void YZPlaneClicked(object sender, RoutedEventArgs args)
        {
            SetProfileNormalToAxisX();

            previewButton.IsEnabled = true;
        }
        /// <summary>
        /// The XZ plane uses the negative Y axis as its normal rather than +Y.
        /// </summary>
        public void SetProfileNormalToAxisY()
        {
            ProfileNormal = -1*Vector3D.AxisY;
        }
        public void XZPlaneClicked(object sender, RoutedEventArgs args)
        {
            SetProfileNormalToAxisY();

            previewButton.IsEnabled = true;
        }
        public void profileNormalParallelClicked( object sender, RoutedEventArgs args)
        {
            parallelProfileOnPath();

            previewButton.IsEnabled = true;
        }
        /// <summary>
        /// Reads the normal, negates it and writes it back through the controls, so (0,0,1) becomes
        /// (0,0,-1).
        /// </summary>
        public void InvertNormal()
        {
            ProfileNormal *= -1;
        }
        public void FlipClicked(object sender, RoutedEventArgs args)
        {
            InvertNormal();

            previewButton.IsEnabled = true;
        }
        /// <summary>
        /// With no path the normal defaults to +Z. Otherwise the rail is built with the ReversePath
        /// checkbox, so reversing the path changes which end's tangent becomes the normal.
        /// </summary>
        public void parallelProfileOnPath()
        {
            Vector3D vec = new Vector3D(0.0,0.0,1.0);
            if( SelectedPath != null)
            {
                vec = SweepNode.GetRailEntity(SelectedPath.CleanEntity, (bool)ReversePath.IsChecked).StartTangent;
            }
            ProfileNormal = vec;
        }
        /// <summary>
        /// Raw number in the currently selected unit; a failed read yields 0.
        /// </summary>
        public double ProfileRollAngle
        {
            get
            {
                double ang = 0.0;
                try
                {
                    ang = (double)profileRollAngle.Value;
                }
                catch(Exception)
                {
                    ang = 0.0;
                }

                return ang;
            }
            set
            {
                profileRollAngle.Value = (decimal)value;
            }
        }
        public void SetAngleUnits( angularUnitsType newUnits)
        {
            ProfileRollAngleUnit = EyeshotExtensions.AngleUnitExtension.GetLabelledFromEyeshotType(newUnits);
        }
        public angularUnitsType GetAngleUnits()
        {
            return EyeshotExtensions.AngleUnitExtension.GetEyeshotTypeFromLabelled(ProfileRollAngleUnit);
        }
        public CUU.labelledAngularUnitsType ProfileRollAngleUnit
        {
            get
            {
                return _profileRollAngleUnit;
            }
            set
            {
                if( _profileRollAngleUnit!=value)
                {
                    _profileRollAngleUnit = value;
                    previewButton.IsEnabled = true;

                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// For example, 90 with DEGREES gives about 1.5708; with any other unit the number is
        /// returned unchanged.
        /// </summary>
        public double ProfileRollAngleRadians
        {
            get
            {
                double ang = ProfileRollAngle;
                if( ProfileRollAngleUnit==CUU.labelledAngularUnitsType.DEGREES)
                {
                    ang = devDept.Geometry.Utility.DegToRad(ang);
                }

                return ang;
            }
        }
        /// <summary>
        /// A roll unit change raises DataChanged at once, while most other edits only re-enable the
        /// preview button.
        /// </summary>
        public void OnProfileRollAngleSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if( DataChanged!=null)
            {
                DataChanged(this, new EventArgs());
            }

            previewButton.IsEnabled = true;
        }
        public void OnReversePathClicked( object sender, RoutedEventArgs args)
        {
            parallelProfileOnPath();

            previewButton.IsEnabled = true;
        }
        /// <summary>
        /// The arrow is scaled by the selected path's bounding-box diagonal, or by 1.0 if the box
        /// cannot be updated: radius 2% and length 10% of it, so a diagonal of 50 gives radius 1
        /// and length 5. Returns null with no curve, no selected path or no usable direction.
        /// </summary>
        public Mesh PathArrow(ICurve ic)
        {
            if( ic==null)
            {
                return null;
            }

            // use the path entity and box for scaling
            Entity path = this.SelectedPath?.CleanEntity;
            if( path==null)
            {
                return null;
            }

            double scaleFactor = Geometer.UpdateBoundingBox( path) ?
                EntityOperators.CustomVector.AbsDist( path.BoxMin, path.BoxMax) : 1.0;
            double radius = 0.02 * scaleFactor;
            double length = 0.1 * scaleFactor;

            Mesh arrow = null;
            // The end tangent is scaled to the arrow length.
            Vector3D tangent = ic.EndTangent*length;

            // in case of acute corner where end tangent is zero, try using the chord from start to end
            if( tangent.LengthSquared <= 2.220446049250313e-16)
            {
                double d2 = Point3D.DistanceSquared(ic.StartPoint, ic.EndPoint);
                if( 2.220446049250313e-16<d2)
                {
                    tangent = new Vector3D( ic.StartPoint, ic.EndPoint);
                    tangent = length/Math.Sqrt(d2) * tangent;
                }
                else
                {
                    // A curve whose start and end coincide has no usable chord, so no arrow is
                    // built.
                    tangent = null;
                }
            }

            if( tangent != null && 2.220446049250313e-16<tangent.LengthSquared)
            {
                try
                {
                    // The cone has its base of the given radius at the curve's end point and
                    // tapers to a tip along the tangent, using 10 slices; any exception from
                    // creating it yields no arrow.
                    arrow = Mesh.CreateCone( radius, 0.0, ic.EndPoint, ic.EndPoint + tangent, 10);
                }
                catch(Exception)
                {
                    arrow = null;
                }
            }

            return arrow;
        }
        /// <summary>
        /// Both SelectedPath and SelectedProfile must be set before reading this, since their
        /// CleanEntity is used without a null check. Each tuple holds an entity, a display label,
        /// and null property data and label model.
        /// </summary>
        public List<Tuple<Entity, string, PropertyData, LabelModel>> Preview
        {
            get
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>>  list = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                var rail = SweepNode.GetRailEntity(SelectedPath.CleanEntity, (bool)ReversePath.IsChecked);
                Point3D start = null;
                if( rail!=null)
                {
                    // A copy of the rail's start point is passed along so the positioned profile
                    // is placed at the start of the rail.
                    start = (Point3D)((Point2D)rail.StartPoint).Clone();
                }

                // The profile is positioned, oriented and rolled (in radians), then turned into a
                // profile entity closed or open according to the CloseVolume checkbox.
                var profile = Geometer.ProfileEntity( SweepNode.GetPositionedOrientedProfile(
                                       SelectedProfile.CleanEntity, ProfilePosition, ProfileNormal,
                                       ProfileRollAngleRadians, start),
                                    (bool)CloseVolume.IsChecked);

                // If the sweep fails and returns null, the list holds at most the path arrow.
                Entity sweep = SweepNode.getSweep(profile, rail);
                if( sweep!=null)
                {
                    list.Add( new Tuple<Entity, string, PropertyData, LabelModel>(sweep, "Sweep Preview", null, null));
                }

                // sweep path arrow
                Entity arrow = this.PathArrow(rail);
                if( arrow!=null)
                {
                    list.Add( new Tuple<Entity, string, PropertyData, LabelModel>(arrow, "Path Arrow", null, null));
                }

                return list;
            }
        }
	    /// <summary>
	    /// Closes without setting ModelessResult, so it keeps whatever value it already had.
	    /// </summary>
	    public void CancelSweep()
	    {
            Close();
	    }
        public void DoneSweep()
        {
            // ModelessResult is set before Close so it is already true when the window closes.
            ModelessResult = true;
            Close();
        }
        /// <summary>
        /// Forwards the original sender and arguments unchanged.
        /// </summary>
        public void OnDataChanged(object sender, EventArgs args)
        {
            if( DataChanged!=null)
            {
                DataChanged(sender, args);
            }

            previewButton.IsEnabled = true;
        }
        /// <summary>
        /// The button disables itself after raising DataChanged, and any later edit re-enables it,
        /// so an enabled button marks a preview that no longer matches the inputs.
        /// </summary>
        public void previewButtonHandler( object sender, RoutedEventArgs args)
        {
            if( DataChanged!=null)
            {
                DataChanged(this, args);
            }

            // limit disabling to the preview button
            previewButton.IsEnabled = false;
        }
        public void CancelEventHandler(object sender, DoneCancelMenuEventArgs e)
        {
            CancelSweep();
        }
        public void DoneEventHandler(object sender, DoneCancelMenuEventArgs e)
        {
            DoneSweep();
        }
        /// <summary>
        /// Numeric value edits only re-enable preview; they do not raise DataChanged.
        /// </summary>
        private void doubleUpDown_ValueChanged(object sender, EventArgs e)
        {
            previewButton.IsEnabled = true;
        }
    }
}
