using devDept.Geometry;
using EntityOperators;
using IGLUtil;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Holds the drawing options behind the polyline, arc and circle tools. Every setter that
    /// affects the drawing plane also raises a "PlaneDefinition" change so listeners can rebuild
    /// the plane.
    /// </summary>
    public class DrawPolylineOptions : PropertyChangedRaiser
    {
        /// <summary>
        /// The number of decimals to round any point or vector to when parsing.
        /// </summary>
        /// <seealso cref="ParsePoint(string, Vector3D)"/>
        /// <seealso cref="ParseVector(string)"/>
        public const int Decimals = 2;

        /// <summary>
        /// Currently applied global offset by the owning instance of <see cref="DrawPolylineWindow"/>.
        /// </summary>
        private Vector3D _globalOffset;

        /// <summary>
        /// Determines if the type options panel can be used.
        /// </summary>
        private bool _typeOptionsDisabled;

        /// <summary>
        /// Determines if the polyline options panel can be used.
        /// </summary>
        private bool _polylineOptionsDisabled;

        /// <summary>
        /// Determines if the arc options panel can be used.
        /// </summary>
        private bool _arcOptionsDisabled;

        /// <summary>
        /// Determines if the circle options panel can be used.
        /// </summary>
        private bool _circleOptionsDisabled;

        /// <summary>
        /// Restricts the ability to draw 3D polylines (and 3D shapes).
        /// </summary>
        private bool _draw3DRBDisabled;

        /// <summary>
        /// Disables the XY custom plane option.
        /// </summary>
        private bool _xyPlaneDisabled;

        /// <summary>
        /// Disables the YZ custom plane option.
        /// </summary>
        private bool _yzPlaneDisabled;

        /// <summary>
        /// Disables the ZX custom plane option.
        /// </summary>
        private bool _zxPlaneDisabled;

        /// <summary>
        /// Disables the custom plane option.
        /// </summary>
        private bool _customPlaneRBDisabled;

        /// <summary>
        /// Hides the Plane (orientation) groupbox.
        /// </summary>
        private bool _planeOptionsHide;

        /// <summary>
        /// Hides the Plane orientatioon scrollviewer.
        /// </summary>
        private bool _planeOrientationOptionsHide;

        /// <summary>
        /// The currently selected polyline type for drawing.
        /// </summary>
        private PolylineTypeEnum _polylineType;

        /// <summary>
        /// Specifies whether or not to use an offset when drawing the planar shape.
        /// </summary>
        private bool _offsetSpecified;

        /// <summary>
        /// Reference offset distance for where to draw the drawn shape.
        /// </summary>
        private double _planeOffset;

        /// <summary>
        /// The custom plane definition method currently used to define the plane the shape will be drawn on.
        /// </summary>
        private CustomPlaneOptionsEnum _customPlaneOption;

        /// <summary>
        /// Origin and base point for the three point plane definition.
        /// </summary>
        private List<Point3D> _threePointPlanePoints;

        /// <summary>
        /// The polyline definition method to use when drawing a polyline.
        /// </summary>
        private PolylineDefinitionEnum _polylineDefinition;

        /// <summary>
        /// The arc definition method to use when drawing an arc.
        /// </summary>
        private ArcDefinitionEnum _arcDefinitionMethod;

        /// <summary>
        /// The angle between two point on an arc.
        /// </summary>
        private double _arcAngle;

        /// <summary>
        /// The circle definition method to use when drawing a circle.
        /// </summary>
        private CircleDefinitionEnum _circleDefinitionMethod;

        /// <summary>
        /// The radius of a circle.
        /// </summary>
        private double _circleRadius;

        /// <summary>
        /// The discretization method to use for discretizing a polyline.
        /// </summary>
        private DiscretizationEnum _discretization_method;

        /// <summary>
        /// The desired number of segments when discretizing a a polyline.
        /// </summary>
        private double _discretization_segments;

        /// <summary>
        /// The desired segment length when discretizing a a polyline.
        /// </summary>
        private double _discretization_segment_length;

        /// <summary>
        /// Tolerance used when comparing vectors and points.
        /// </summary>
        private readonly double _precision = Math.Pow(10, -3) * 5;

        /// <summary>
        /// The plane origin and vectors are mutated in place by their setters and never replaced,
        /// so anyone holding a reference sees later edits.
        /// </summary>
        private Point3D _plane_origin = new Point3D();
        private string _origin_text = "";
        private Vector3D _plane_normal = new Vector3D();
        public string _normal_text = "";
        private Vector3D _plane_u = new Vector3D();
        private string _u_axis = "";
        private Vector3D _plane_v = new Vector3D();
        private string _v_axis = "";
        private string _point1Text = "";
        private string _point2Text = "";
        private string _point3Text = "";

        /// <summary>
        /// The origin, normal and text fields are assigned directly rather than through their
        /// string setters, so construction never parses text and raises no events for them.
        /// </summary>
        public DrawPolylineOptions(PolylineTypeEnum polylineType)
        {
            TypeOptionsDisabled = false;
            PolylineOptionsDisabled = false;
            ArcOptionsDisabled = false;
            CircleOptionsDisabled = false;
            Draw3DRBDisabled = false;
            XYPlaneDisabled = false;
            YZPlaneDisabled = false;
            ZXPlaneDisabled = false;
            CustomPlaneRBDisabled = false;
            PlaneOrientationOptionsHide = false;
            PlaneOptionsHide = false;
            PolylineType = polylineType;

            //custom plane init
            {
                _plane_origin = new Point3D(0, 0, 0);
                _origin_text = "0.0, 0.0, 0.0";
                _plane_normal = new Vector3D(0, 0, 1);
                _normal_text = "0.0, 0.0, 1.0";
                PlaneOffset = 0;
                CustomPlaneOption = CustomPlaneOptionsEnum.ORIGIN_NORMAL;
                // Exactly three points are added because the ThreePointPlanePoints setters write
                // to indexes 0, 1 and 2 of this list.
                _threePointPlanePoints = new List<Point3D>(3);
                for (int i = 0; i < 3; i++)
                {
                    _threePointPlanePoints.Add(new Point3D());
                }
                _point1Text = "0.0, 0.0, 0.0";
                _point2Text = "0.0, 0.0, 0.0";
                _point3Text = "0.0, 0.0, 0.0";
            }

            PolylineDefinition = PolylineDefinitionEnum.POLYLINE;

            ArcDefinitionMethod = ArcDefinitionEnum.POINTS_ON_ARC;
            ArcAngle = 90;

            CircleDefinitionMethod = CircleDefinitionEnum.CENTER_AND_POINT;
            CircleRadius = 1;

            PolylineDiscretizationMethod = DiscretizationEnum.NUMBER_SEGMENTS;
            PolylineDiscretizationSegments = 32;
            PolylineDiscretizationSegmentLength = 0.1;
        }

        /// <summary>
        /// A null argument leaves this instance unchanged. Most values go through the public
        /// setters, so change events fire for every value that differs.
        /// </summary>
        public void Copy(DrawPolylineOptions options)
        {
            if (options != null)
            {
                // GlobalOffset must be copied before NormalPlanePoint, because that setter parses
                // the text and subtracts the current offset.
                _globalOffset = options._globalOffset;
                TypeOptionsDisabled = options._typeOptionsDisabled;
                PolylineOptionsDisabled = options._polylineOptionsDisabled;
                ArcOptionsDisabled = options._arcOptionsDisabled;
                CircleOptionsDisabled = options._circleOptionsDisabled;
                PolylineType = options.PolylineType;
                CustomPlaneOption = options._customPlaneOption;
                OffsetSpecified = options._offsetSpecified;
                PlaneOffset = options._planeOffset;
                NormalPlanePoint = options._origin_text;
                NormalPlaneNormal = options._normal_text;
                // The points are copied one by one so the two option objects never share mutable
                // Point3D instances.
                _threePointPlanePoints = options._threePointPlanePoints.Select(p => new Point3D(p.X,p.Y,p.Z)).ToList();
                // The three point texts are copied without reparsing; the point values themselves
                // came from the list copied above.
                _point1Text = options._point1Text;
                _point2Text = options._point2Text;
                _point3Text = options._point3Text;
                PolylineDefinition = options._polylineDefinition;
                ArcDefinitionMethod = options._arcDefinitionMethod;
                ArcAngle = options._arcAngle;
                CircleDefinitionMethod = options._circleDefinitionMethod;
                CircleRadius = options._circleRadius;
                PolylineDiscretizationMethod = options._discretization_method;
                PolylineDiscretizationSegments = options._discretization_segments;
                PolylineDiscretizationSegmentLength = options._discretization_segment_length;
                Draw3DRBDisabled = options._draw3DRBDisabled;
                XYPlaneDisabled = options._xyPlaneDisabled;
                YZPlaneDisabled = options._yzPlaneDisabled;
                ZXPlaneDisabled = options._zxPlaneDisabled;
                CustomPlaneRBDisabled = options._customPlaneRBDisabled;
                PlaneOrientationOptionsHide = options._planeOrientationOptionsHide;
                PlaneOptionsHide = options._planeOptionsHide;
            }
        }

        /// <summary>
        /// Currently applied global offset by the owning instance of <see cref="DrawPolylineWindow"/>.
        /// </summary>
        public Vector3D GlobalOffset
        {
            get
            {
                return _globalOffset;
            }
            set
            {
                if (value != _globalOffset)
                {
                    var oldValue = _globalOffset;
                    _globalOffset = value;
                    RaisePropertyChanged(nameof(GlobalOffset), oldValue, value);
                }
            }
        }

        //booleans for enbable/disable options

        /// <summary>
        /// Determines if the type options panel can be used.
        /// </summary>
        public bool TypeOptionsDisabled
        {
            get
            {
                return _typeOptionsDisabled;
            }
            set
            {
                if (_typeOptionsDisabled != value)
                {
                    var oldValue = _typeOptionsDisabled;
                    _typeOptionsDisabled = value;
                    RaisePropertyChanged(nameof(TypeOptionsDisabled), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Determines if the polyline options panel can be used.
        /// </summary>
        public bool PolylineOptionsDisabled
        {
            get
            {
                return _polylineOptionsDisabled;
            }
            set
            {
                if (_polylineOptionsDisabled != value)
                {
                    var oldValue = _polylineOptionsDisabled;
                    _polylineOptionsDisabled = value;
                    RaisePropertyChanged(nameof(PolylineOptionsDisabled), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Determines if the arc options panel can be used.
        /// </summary>
        public bool ArcOptionsDisabled
        {
            get
            {
                return _arcOptionsDisabled;
            }
            set
            {
                if (_arcOptionsDisabled != value)
                {
                    var oldValue = _arcOptionsDisabled;
                    _arcOptionsDisabled = value;
                    RaisePropertyChanged(nameof(ArcOptionsDisabled), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Determines if the circle options panel can be used.
        /// </summary>
        public bool CircleOptionsDisabled
        {
            get
            {
                return _circleOptionsDisabled;
            }
            set
            {
                if (_circleOptionsDisabled != value)
                {
                    var oldValue = _circleOptionsDisabled;
                    _circleOptionsDisabled = value;
                    RaisePropertyChanged(nameof(CircleOptionsDisabled), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Restricts the ability to draw 3D polylines (and 3D shapes).
        /// </summary>
        public bool Draw3DRBDisabled
        {
            get
            {
                return _draw3DRBDisabled;
            }
            set
            {
                if (_draw3DRBDisabled != value)
                {
                    var oldValue = _draw3DRBDisabled;
                    _draw3DRBDisabled = value;
                    RaisePropertyChanged(nameof(Draw3DRBDisabled), oldValue, value);
                }
                _draw3DRBDisabled = value;
            }
        }

        /// <summary>
        /// Disables the XY custom plane option.
        /// </summary>
        public bool XYPlaneDisabled
        {
            get
            {
                return _xyPlaneDisabled;
            }
            set
            {
                if (_xyPlaneDisabled != value)
                {
                    var oldValue = _xyPlaneDisabled;
                    _xyPlaneDisabled = value;
                    RaisePropertyChanged(nameof(XYPlaneDisabled), oldValue, value);
                }
                _xyPlaneDisabled = value;
            }
        }

        /// <summary>
        /// Disables the YZ custom plane option.
        /// </summary>
        public bool YZPlaneDisabled
        {
            get
            {
                return _yzPlaneDisabled;
            }
            set
            {
                if (_yzPlaneDisabled != value)
                {
                    var oldValue = _yzPlaneDisabled;
                    _yzPlaneDisabled = value;
                    RaisePropertyChanged(nameof(YZPlaneDisabled), oldValue, value);
                }
                _yzPlaneDisabled = value;
            }
        }

        /// <summary>
        /// Disables the ZX custom plane option.
        /// </summary>
        public bool ZXPlaneDisabled
        {
            get
            {
                return _zxPlaneDisabled;
            }
            set
            {
                if (_zxPlaneDisabled != value)
                {
                    var oldValue = _zxPlaneDisabled;
                    _zxPlaneDisabled = value;
                    RaisePropertyChanged(nameof(ZXPlaneDisabled), oldValue, value);
                }
                _zxPlaneDisabled = value;
            }
        }

        /// <summary>
        /// Disables the custom plane option.
        /// </summary>
        public bool CustomPlaneRBDisabled
        {
            get
            {
                return _customPlaneRBDisabled;
            }
            set
            {
                if (_customPlaneRBDisabled != value)
                {
                    var oldValue = _customPlaneRBDisabled;
                    _customPlaneRBDisabled = value;
                    RaisePropertyChanged(nameof(CustomPlaneRBDisabled), oldValue, value);
                }
                _customPlaneRBDisabled = value;
            }
        }

        /// <summary>
        /// Hides the Plane (orientation) groupbox.
        /// </summary>
        public bool PlaneOptionsHide
        {
            get
            {
                return _planeOptionsHide;
            }
            set
            {
                if (_planeOptionsHide != value)
                {
                    var oldValue = _planeOptionsHide;
                    _planeOptionsHide = value;
                    RaisePropertyChanged(nameof(PlaneOptionsHide), oldValue, value);
                }
                _planeOptionsHide = value;
            }
        }

        /// <summary>
        /// Hides the Plane orientatioon scrollviewer.
        /// </summary>
        public bool PlaneOrientationOptionsHide
        {
            get
            {
                return _planeOrientationOptionsHide;
            }
            set
            {
                if (_planeOrientationOptionsHide != value)
                {
                    var oldValue = _planeOrientationOptionsHide;
                    _planeOrientationOptionsHide = value;
                    RaisePropertyChanged(nameof(PlaneOrientationOptionsHide), oldValue, value);
                }
                _planeOrientationOptionsHide = value;
            }
        }

        /// <summary>
        /// The currently selected polyline type for drawing.
        /// </summary>
        public PolylineTypeEnum PolylineType
        {
            get
            {
                return _polylineType;
            }
            set
            {
                if (_polylineType == value)
                {
                    return;
                }
                var oldValue = _polylineType;
                _polylineType = value;
                RaisePropertyChanged(nameof(PolylineType), oldValue, value);
                // Switching the type can change which plane applies, so dependents of
                // PlaneDefinition are notified too.
                RaisePropertyChanged("PlaneDefinition");
            }
        }

        /// <summary>
        /// Indicates if the <see cref="PolylineType"/> is some combination of planar and non-orienting.
        /// </summary>
        public bool IsPlanarDraw
        {
            get
            {
                // Every type other than DRAW_3D counts as planar.
                return !(_polylineType == PolylineTypeEnum.DRAW_3D);
            }
        }

        /// <summary>
        /// Specifies whether or not to use an offset when drawing the planar shape.
        /// </summary>
        public bool OffsetSpecified
        {
            get
            {
                return _offsetSpecified;
            }
            set
            {
                if (_offsetSpecified != value)
                {
                    var oldValue = _offsetSpecified;
                    _offsetSpecified = value;
                    RaisePropertyChanged(nameof(this.OffsetSpecified), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Reference offset distance for where to draw the drawn shape.
        /// </summary>
        public double PlaneOffset
        {
            get
            {
                return _planeOffset;
            }
            set
            {
                if (_planeOffset != value)
                {
                    var oldValue = _planeOffset;
                    _planeOffset = value;
                    RaisePropertyChanged(nameof(PlaneOffset), oldValue, value);
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        /// <summary>
        /// The custom plane definition method currently used to define the plane the shape will be drawn on.
        /// </summary>
        public CustomPlaneOptionsEnum CustomPlaneOption
        {
            get { return _customPlaneOption; }
            set
            {
                if (_customPlaneOption != value)
                {
                    var oldValue = _customPlaneOption;
                    _customPlaneOption = value;
                    RaisePropertyChanged(nameof(CustomPlaneOption), oldValue, value);
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        //normal/offset plane

        //plane properties

        public Point3D PlaneOrigin
        {
            get { return _plane_origin; }
            set
            {
                // Null values are ignored, and so are changes within _precision (0.005) on each
                // coordinate. For example, moving from (1, 1, 1) to (1.004, 1, 1) keeps the old
                // origin and raises nothing.
                if (_plane_origin != null && value != null && !CustomVector.AreTheSame(_plane_origin, value, _precision))
                {
                    // The coordinates are copied into the existing instance instead of replacing
                    // the reference, so objects sharing _plane_origin stay in sync.
                    _plane_origin.X = value.X;
                    _plane_origin.Y = value.Y;
                    _plane_origin.Z = value.Z;
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        public string NormalPlanePoint
        {
            get { return _origin_text; }
            set
            {
                // The raw text is stored first, so text that fails to parse stays visible as typed
                // while PlaneOrigin keeps its previous value.
                _origin_text = (string)value.Clone();
                // The text is read in global coordinates and converted to plane-local ones by
                // subtracting GlobalOffset. For example, with offset (100, 200, 0), "105, 210, 3"
                // gives (5, 10, 3).
                double[] vals = ParsePoint(value, GlobalOffset);

                if (vals.Length == 3)
                {
                    PlaneOrigin = new Point3D(vals[0], vals[1], vals[2]);
                    // After a valid parse, the text is rebuilt from the stored origin, so the
                    // shown value follows what was kept, including a change that PlaneOrigin
                    // ignored as too small.
                    _origin_text = Guide.ParsePoint(_plane_origin, GlobalOffset, Decimals);
                    RaisePropertyChanged(nameof(NormalPlanePoint));
                }
            }
        }

        public Vector3D PlaneNormal
        {
            get { return _plane_normal; }
            set
            {
                // The tolerance is applied to the raw input before normalization, so (0, 0, 2)
                // differs from a stored (0, 0, 1) and is accepted, then normalized back to (0, 0,
                // 1).
                if (_plane_normal != null && value != null && !CustomVector.AreTheSame(_plane_normal, value, _precision))
                {
                    _plane_normal.X = value.X;
                    _plane_normal.Y = value.Y;
                    _plane_normal.Z = value.Z;
                    // The normal is kept at unit length, whatever magnitude was typed.
                    _plane_normal.Normalize();
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        public string NormalPlaneNormal
        {
            get { return _normal_text; }
            set
            {
                // Vectors are parsed without an offset, because directions do not depend on the
                // global position.
                _normal_text = (string)value.Clone();
                double[] vals = ParseVector(value);

                if (vals.Length == 3)
                {
                    PlaneNormal = new Vector3D(vals[0], vals[1], vals[2]);
                    // After a valid parse, the text is replaced by the normalized vector, so
                    // typing "0, 0, 5" shows the unit vector instead.
                    _normal_text = Guide.ParseVector(_plane_normal, Decimals);
                    RaisePropertyChanged(nameof(NormalPlaneNormal));
                }
            }
        }

        public Vector3D PlaneU
        {
            get { return _plane_u; }
            set
            {
                // Same rules as PlaneNormal: nulls and changes within 0.005 are ignored, and the
                // stored axis is normalized in place.
                if (_plane_u != null && value != null && !CustomVector.AreTheSame(_plane_u, value, _precision))
                {
                    _plane_u.X = value.X;
                    _plane_u.Y = value.Y;
                    _plane_u.Z = value.Z;
                    _plane_u.Normalize();
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        public string UAxis
        {
            get { return _u_axis; }
            set
            {
                // Invalid text is kept as typed and PlaneU is left unchanged.
                _u_axis = (string)value.Clone();
                double[] vals = ParseVector(value);

                if (vals.Length == 3)
                {
                    PlaneU = new Vector3D(vals[0], vals[1], vals[2]);
                    _u_axis = Guide.ParseVector(_plane_u, Decimals);
                    RaisePropertyChanged(nameof(UAxis));
                }
            }
        }

        public Vector3D PlaneV
        {
            get { return _plane_v; }
            set
            {
                // Same rules as PlaneNormal: nulls and changes within 0.005 are ignored, and the
                // stored axis is normalized in place.
                if (_plane_v != null && value != null && !CustomVector.AreTheSame(_plane_v, value, _precision))
                {
                    _plane_v.X = value.X;
                    _plane_v.Y = value.Y;
                    _plane_v.Z = value.Z;
                    _plane_v.Normalize();
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        public string VAxis
        {
            get { return _v_axis; }
            set
            {
                // Invalid text is kept as typed and PlaneV is left unchanged.
                _v_axis = (string)value.Clone();
                double[] vals = ParseVector(value);

                if (vals.Length == 3)
                {
                    PlaneV = new Vector3D(vals[0], vals[1], vals[2]);
                    _v_axis = Guide.ParseVector(_plane_v, Decimals);
                    RaisePropertyChanged(nameof(VAxis));
                }
            }
        }

        /// <summary>
        /// This returns the live list, so callers that modify its points change this object's plane
        /// without any change event.
        /// </summary>
        public List<Point3D> PlanePoints
        {
            get
            {
                return _threePointPlanePoints;
            }
        }

        public string ThreePointPlanePoints1
        {
            get { return _point1Text; }
            set
            {
                // Unlike NormalPlanePoint, a valid parse does not rewrite this text; it stays
                // exactly as typed.
                _point1Text = (string)value.Clone();
                double[] vals = ParsePoint(value, GlobalOffset);

                if (vals.Length == 3)
                {
                    // The point is updated in place with offset-adjusted coordinates, and no
                    // tolerance check is made, so every valid entry raises PlaneDefinition.
                    _threePointPlanePoints[0].X = vals[0];
                    _threePointPlanePoints[0].Y = vals[1];
                    _threePointPlanePoints[0].Z = vals[2];
                    RaisePropertyChanged(nameof(ThreePointPlanePoints1));
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        public string ThreePointPlanePoints2
        {
            get { return _point2Text; }
            set
            {
                // Same rules as ThreePointPlanePoints1, applied to the second point.
                _point2Text = (string)value.Clone();
                double[] vals = ParsePoint(value, GlobalOffset);

                if (vals.Length == 3)
                {
                    _threePointPlanePoints[1].X = vals[0];
                    _threePointPlanePoints[1].Y = vals[1];
                    _threePointPlanePoints[1].Z = vals[2];
                    RaisePropertyChanged(nameof(ThreePointPlanePoints2));
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        public string ThreePointPlanePoints3
        {
            get { return _point3Text; }
            set
            {
                // Same rules as ThreePointPlanePoints1, applied to the third point.
                _point3Text = (string)value.Clone();
                double[] vals = ParsePoint(value, GlobalOffset);

                if (vals.Length == 3)
                {
                    _threePointPlanePoints[2].X = vals[0];
                    _threePointPlanePoints[2].Y = vals[1];
                    _threePointPlanePoints[2].Z = vals[2];
                    RaisePropertyChanged(nameof(ThreePointPlanePoints3));
                    RaisePropertyChanged("PlaneDefinition");
                }
            }
        }

        /// <summary>
        /// The polyline definition method to use when drawing a polyline.
        /// </summary>
        public PolylineDefinitionEnum PolylineDefinition
        {
            get
            {
                return _polylineDefinition;
            }
            set
            {
                if (_polylineDefinition != value)
                {
                    var oldValue = _polylineDefinition;
                    _polylineDefinition = value;
                    RaisePropertyChanged(nameof(PolylineDefinition), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The arc definition method to use when drawing an arc.
        /// </summary>
        public ArcDefinitionEnum ArcDefinitionMethod
        {
            get
            {
                return _arcDefinitionMethod;
            }
            set
            {
                if (_arcDefinitionMethod != value)
                {
                    var oldValue = _arcDefinitionMethod;
                    _arcDefinitionMethod = value;
                    RaisePropertyChanged(nameof(ArcDefinitionMethod), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The angle between two point on an arc.
        /// </summary>
        public double ArcAngle
        {
            get
            {
                return _arcAngle;
            }
            set
            {
                if (_arcAngle != value)
                {
                    var oldValue = _arcAngle;
                    _arcAngle = value;
                    RaisePropertyChanged(nameof(ArcAngle), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The circle definition method to use when drawing a circle.
        /// </summary>
        public CircleDefinitionEnum CircleDefinitionMethod
        {
            get
            {
                return _circleDefinitionMethod;
            }
            set
            {
                if (_circleDefinitionMethod != value)
                {
                    var oldValue = _circleDefinitionMethod;
                    _circleDefinitionMethod = value;
                    RaisePropertyChanged(nameof(CircleDefinitionMethod), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The radius of a circle.
        /// </summary>
        public double CircleRadius
        {
            get
            {
                return _circleRadius;
            }
            set
            {
                if (_circleRadius != value)
                {
                    var oldValue = _circleRadius;
                    _circleRadius = value;
                    RaisePropertyChanged(nameof(CircleRadius), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The discretization method to use for discretizing a polyline.
        /// </summary>
        public DiscretizationEnum PolylineDiscretizationMethod
        {
            get
            {
                return _discretization_method;
            }
            set
            {
                if (_discretization_method != value)
                {
                    var oldValue = _discretization_method;
                    _discretization_method = value;
                    RaisePropertyChanged(nameof(PolylineDiscretizationMethod), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The desired number of segments when discretizing a a polyline.
        /// </summary>
        public double PolylineDiscretizationSegments
        {
            get
            {
                return _discretization_segments;
            }
            set
            {
                if (_discretization_segments != value)
                {
                    var oldValue = _discretization_segments;
                    _discretization_segments = value;
                    RaisePropertyChanged(nameof(PolylineDiscretizationSegments), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The desired segment length when discretizing a a polyline.
        /// </summary>
        public double PolylineDiscretizationSegmentLength
        {
            get
            {
                return _discretization_segment_length;
            }
            set
            {
                if (_discretization_segment_length != value)
                {
                    var oldValue = _discretization_segment_length;
                    _discretization_segment_length = value;
                    RaisePropertyChanged(nameof(PolylineDiscretizationSegmentLength), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Counts the number of separate values within a string.
        /// </summary>
        /// <param name="s">String with values possibly seperated by various whitespaces, semicolons, and commas.</param>
        /// <returns>The number of values in the string.</returns>
        public static int NumberOfValues(string s)
        {
            // A null or empty string counts as zero values instead of throwing.
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            var valueDelimiters = new string[] { ",", " ", "\t", ";" };
            // The split count of 3 caps the result, so "1 2 3 4" returns 3; the last piece is "3
            // 4". Repeated delimiters such as ", " produce no empty entries.
            return s.Split(valueDelimiters, 3, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Parses a potential point definition from a string.
        /// </summary>
        /// <param name="s">String with values possibly seperated by various whitespaces, semicolons, and commas.</param>
        /// <param name="offset">Offset to account for when valid values are read from <paramref name="s"/>.</param>
        /// <returns>An array of length <c>0</c> if the string is an invalid point. Otherwise, an array of size <c>3</c>.</returns>
        public static double[] ParsePoint(string s, Vector3D offset)
        {
            // The result has length 3 only when all three pieces parse. Callers check Length == 3
            // and treat anything else as invalid input.
            return ParseCoordinates(s, offset);
        }

        /// <summary>
        /// Parses a potential vector definition from a string.
        /// </summary>
        /// <param name="s">String with values possibly seperated by various whitespaces, semicolons, and commas.</param>
        /// <returns>An array of length <c>0</c> if the string is an invalid point. Otherwise, an array of size <c>3</c>.</returns>
        public static double[] ParseVector(string s)
        {
            // A null offset tells ParseCoordinates not to subtract anything.
            return ParseCoordinates(s, null);
        }

        /// <summary>
        /// Intended as a comment on how to parse vectors and points from a string.
        /// <para>Please <see cref="ParsePoint(string, Vector3D)"/> or <see cref="ParseVector(string)"/> to use this functionality with proper naming.</para>
        /// </summary>
        /// <param name="s">String with values possibly seperated by various whitespaces, semicolons, and commas.</param>
        /// <param name="offset">Offset to account for when valid values are read from <paramref name="s"/>.</param>
        /// <returns>An array of length <c>0</c> if the string is an invalid point. Otherwise, an array of size <c>3</c>.</returns>
        private static double[] ParseCoordinates(string s, Vector3D offset)
        {
            //split the string into its values if seperated by one of the following
            var valueDelimiters = new string[] { ",", " ", "\t", ";" };

            //for seperating decimals
            var decimalDelimiters = new string[] { "." };

            // With at most three pieces, any extra values end up in the third piece, for example
            // "3 4". That piece fails to parse, so input with more than three values yields fewer
            // than three numbers.
            var split = s.Split(valueDelimiters, 3, StringSplitOptions.RemoveEmptyEntries);
            var values = new List<double>();
            for (int i = 0; i < split.Length; ++i)
            {
                var vals = split[i];
                // Splitting at the first "." only: "1.2.3" gives "1" and "2.3", and both parse,
                // but the whole-string parse below still rejects it.
                var decimalSplit = vals.Split(decimalDelimiters, 2, StringSplitOptions.RemoveEmptyEntries);
                bool hitPoint = false;
                double temp = 0;

                //if there's no decimal point and string is numeric
                if (decimalSplit.Length == 1)
                {
                    // With no dot, or a dot only at the start or end, the whole token must parse.
                    // For example, ".5" splits to "5" and is then parsed whole as 0.5.
                    hitPoint = double.TryParse(vals, out temp);
                }
                //if there's some characters before a decimal point and some after
                else if (decimalSplit.Length == 2)
                {
                    hitPoint = (double.TryParse(decimalSplit[0], out temp) && double.TryParse(decimalSplit[1], out temp));
                }

                // The final value always comes from parsing the whole token; the checks above only
                // gate it. A token that fails is skipped rather than stored as zero, so the result
                // becomes shorter than 3.
                if (hitPoint == true && double.TryParse(vals, out double parsedValue))
                {
                    if (offset != null)
                    {
                        // The offset axis follows the token's position in the split, not its
                        // position in values.
                        switch (i)
                        {
                            case 0:
                                parsedValue -= offset.X;
                                break;
                            case 1:
                                parsedValue -= offset.Y;
                                break;
                            case 2:
                                parsedValue -= offset.Z;
                                break;
                            default:
                                break;
                        }
                    }
                    values.Add(parsedValue);
                }
            }
            return values.ToArray();
        }
    }
}
