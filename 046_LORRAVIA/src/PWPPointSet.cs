/*
 * Holds a point set of water values: a list of positioned points, each carrying one value, plus
 * the interpolation method, 2D plane, value type and 3D flag that steer how the values are
 * interpolated. InterpolationPoint stores a position and a value and exposes each coordinate
 * separately for import and export. PWPPointSetData owns the list and raises change notifications
 * on edits. It also copies itself deeply, round-trips to XML with a conversion path for older
 * files, and checks whether any point implies a negative pressure. New instances start with shared
 * defaults and three placeholder points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data.SqlClient;

using devDept.Geometry;
using devDept.Graphics;

using LORRAVIA.IO.CSV;

namespace LORRAVIA
{
    /// <summary>
    /// A position with a single value attached. X, Y and Z read and write through the shared point
    /// object rather than keeping their own copies.
    /// </summary>
    public class InterpolationPoint : IExportablePoint
    {
        public Point3D point { set; get; }
        [ImportExportPropertyAttribute("Value", "CommonValue")]
        public double CommonValue { set; get; }

        public InterpolationPoint()
        {
            point = new Point3D(0.0, 0.0, 0.0);
            CommonValue = 0.0;
        }

        public InterpolationPoint(double x, double y, double z, double common_value)
        {
            point = new Point3D(x, y, z);
            CommonValue = common_value;
        }

        /// <summary>
        /// Stores the given Point3D reference itself, so later X, Y or Z edits also change the
        /// caller's object.
        /// </summary>
        public InterpolationPoint(Point3D newPoint, double commonValue)
        {
            point = newPoint;
            CommonValue = commonValue;
        }

        /// <summary>
        /// Creates a fresh Point3D, so the copy can be edited without touching other.
        /// </summary>
        public InterpolationPoint(InterpolationPoint other)
        {
            point = new Point3D(other.X, other.Y, other.Z);
            CommonValue = other.CommonValue;
        }

        [ImportExportPropertyAttribute(null, "X")]
        public double X
        {
            set
            {
                point.X = value;
            }
            get
            {
                return  point.X;
            }
        }

        [ImportExportPropertyAttribute(null, "Y")]
        public double Y
        {
            set
            {
                point.Y = value;
            }
            get
            {
                return point.Y;
            }
        }

        [ImportExportPropertyAttribute(null, "Z")]
        public double Z
        {
            set
            {
                point.Z = value;
            }
            get
            {
                return point.Z;
            }
        }

        public string GetExportFileName()
        {
            return "InterpolationPoints";
        }

        /// <summary>
        /// Describes the four exported fields (X, Y, Z and CommonValue) under one root node.
        /// </summary>
        public RFCPropertyTree buildTree()
        {
            var tree = new RFCPropertyTree("InterpolationPoint");
            tree.AddNodeToRoot("X");
            tree.AddNodeToRoot("Y");
            tree.AddNodeToRoot("Z");
            tree.AddNodeToRoot("CommonValue");
            return tree;
        }
    }

    public class PWPPointSetData : PropertyData
    {
        /// <summary>
        /// Backing list for points. It is public too, so code that assigns it directly skips the
        /// notification in the points setter.
        /// </summary>
        public DelayedObservableCollection<InterpolationPoint> points_;
        public bool ApplyPondedWater
        {
            set;
            get;
        }

        /// <summary>
        /// Keeps only the six methods listed here and leaves a valid one as it is. Any other
        /// method, such as GAUSSIAN or LOCAL_THIN_PLATE_SPLINE, falls back to HYBRID.
        /// </summary>
        public void reset_type_to_rs3_valid()
        {
            if(InterpolationMethod != LORRAVIAInterpolation.LORRAVIAInterpolationType.HYBRID &&
               InterpolationMethod != LORRAVIAInterpolation.LORRAVIAInterpolationType.THIN_PLATE_SPLINE &&
               InterpolationMethod != LORRAVIAInterpolation.LORRAVIAInterpolationType.MODIFIED &&
               InterpolationMethod != LORRAVIAInterpolation.LORRAVIAInterpolationType.KRIGING &&
               InterpolationMethod != LORRAVIAInterpolation.LORRAVIAInterpolationType.INVERSE_DISTANCE_TO_POWER &&
               InterpolationMethod != LORRAVIAInterpolation.LORRAVIAInterpolationType.MULTI_QUADRATIC)
            {
                InterpolationMethod = LORRAVIAInterpolation.LORRAVIAInterpolationType.HYBRID;
            }
        }
        private LORRAVIAInterpolation.Plane2DType _plane2D_type;
        public LORRAVIAInterpolation.Plane2DType Plane2D_type
        {
            set
            {
                // Notifies only on a real change, so assigning the same value raises no event.
                // InterpolationMethod and Is3D follow the same rule.
                if (_plane2D_type != value)
                {
                    _plane2D_type = value;
                    this.RaisePropertyChanged("Plane2D_type");
                }
            }
            get
            {
                return _plane2D_type;
            }
        }
        private LORRAVIAInterpolation.LORRAVIAInterpolationType _interpolationMethod;
        public LORRAVIAInterpolation.LORRAVIAInterpolationType InterpolationMethod
        {
            set
            {
                if (_interpolationMethod != value)
                {
                    _interpolationMethod = value;
                    this.RaisePropertyChanged("InterpolationMethod");
                }
            }
            get
            {
                return _interpolationMethod;
            }
        }

        public PWPPointSetType Type
        {
            set;
            get;
        }

        private bool _is3D;
        public bool Is3D
        {
            set
            {
                if (_is3D != value)
                {
                    _is3D = value;
                    this.RaisePropertyChanged("Is3D");
                }
            }
            get
            {
                return _is3D;
            }
        }


        /// <summary>
        /// An out-of-range index is ignored silently; for example, indx 3 on a three-point list
        /// does nothing. A valid index removes that point and raises a change for 'points_'.
        /// </summary>
        public void DeleteAtIndex(int indx)
        {
            if (indx < 0 || points == null || indx >= points.Count)
            {
                return;
            }
            points_.RemoveAt(indx);
            this.RaisePropertyChanged("points_");
        }

        /// <summary>
        /// Inserts at indx itself, so the new point takes that slot and the point previously there
        /// moves up by one. indx must lie between 0 and Count inclusive.
        /// </summary>
        public void AddAfterIndex(int indx, InterpolationPoint point)
        {
            points_.Insert(indx, point);
            this.RaisePropertyChanged("points_");
        }

        /// <summary>
        /// Lets callers that edited points in place raise the same 'points_' notification that
        /// DeleteAtIndex and AddAfterIndex raise.
        /// </summary>
        public void Updated()
        {
            this.RaisePropertyChanged("points_");
        }

        public void OnPropertyLibraryChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "PropertyLibrary")
            {
            }
        }

        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/Entities/pwp_pointset.ico";
        }

        /// <summary>
        /// The setter raises 'points' only when a different collection instance is assigned.
        /// </summary>
        public DelayedObservableCollection<InterpolationPoint> points
        {
            set
            {
                if (value != points_)
                {
                    points_ = value;
                    this.RaisePropertyChanged("points");
                }
            }
            get
            {
                return points_;
            }
        }
        
        /// <summary>
        /// Palette that getDefaultColor(int) cycles through.
        /// </summary>
        static System.Windows.Media.Color[] _DEFAULT_COLOURS = new System.Windows.Media.Color[]
{
                System.Windows.Media.Color.FromArgb(255, 54, 50, 215),
                System.Windows.Media.Color.FromArgb(255, 0, 114, 255),
                System.Windows.Media.Color.FromArgb(255, 19, 36, 126),
                System.Windows.Media.Color.FromArgb(255, 50, 215, 213),
};

        /// <summary>
        /// Shared defaults for every constructor: HYBRID interpolation on the XY plane,
        /// pore-pressure values, 3D on and no ponded water.
        /// </summary>
        private void setCommonDefs()
        {
            ApplyPondedWater = false;
            InterpolationMethod = LORRAVIAInterpolation.LORRAVIAInterpolationType.HYBRID;
            Plane2D_type = LORRAVIAInterpolation.Plane2DType.XY_VALUES;
            Type = PWPPointSetType.PorePressure;
            FileLabel = "PWP Point Set";
            Is3D = true;
        }

        public PWPPointSetData() : base("", System.Windows.Media.Colors.Black, "PWPPointSetData")
        {
            setCommonDefs();
            initializeLists();
        }

        public PWPPointSetData(System.Windows.Media.Color color, string name) : base(name, color, "PWPPointSetData")
        {
            setCommonDefs();
            initializeLists();
        }

        /// <summary>
        /// Keeps the source's ID. It then applies the defaults and placeholder points before
        /// copyFrom brings over the source's data.
        /// </summary>
        public PWPPointSetData(PWPPointSetData other) : base(other.Name, other.Colour, "PWPPointSetData")
        {
            ID = other.ID;
            setCommonDefs();
            initializeLists();
            copyFrom(other);
        }

        void initializeLists()
        {
            // Assigning through the property gives each instance its own list. The three
            // placeholder points, at Z = 20 with value 0, stay until copying or loading replaces
            // them.
            points = new DelayedObservableCollection<InterpolationPoint>();

            points.Add(new InterpolationPoint(0.0, 0.0, 20.0, 0.0));
            points.Add(new InterpolationPoint(10.0, 0.0, 20.0, 0.0));
            points.Add(new InterpolationPoint(10.0, 10.0, 20.0, 0.0));
        }

        public override void copyProperties(PropertyData other)
        {
            // Anything other than a PWPPointSetData is ignored and leaves this object unchanged.
            if (!(other is PWPPointSetData))
            {
                return;
            }

            PWPPointSetData pwp_other = other as PWPPointSetData;
            // Clears the list and rebuilds it from copies, so the two sets never share
            // InterpolationPoint objects.
            points.Clear();
            foreach (InterpolationPoint pt in pwp_other.points)
            {
                points.Add(new InterpolationPoint(pt));
            }
            ApplyPondedWater = pwp_other.ApplyPondedWater;
            InterpolationMethod = pwp_other.InterpolationMethod;
            Plane2D_type = pwp_other.Plane2D_type;
            Type = pwp_other.Type;
            Is3D = pwp_other.Is3D;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            //old files used surfaceinterpolationslidemethod, new files use RFCinterpolationmethod
            LORRAVIAInterpolation.LORRAVIAInterpolationType GetLORRAVIAInterpolationMethodFromSlideMethod(SurfaceInterpolationSlideMethod oldMethod)
            {
                // Maps the older method enum to the new one. TINTriangulation has no direct
                // counterpart and becomes MODIFIED, the same as ModifiedChugh. Any unlisted value
                // becomes HYBRID.
                switch (oldMethod)
                {
                    case SurfaceInterpolationSlideMethod.ThinPlateSpline:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.THIN_PLATE_SPLINE;
                        }
                    case SurfaceInterpolationSlideMethod.InverseDistance:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.INVERSE_DISTANCE_TO_POWER;
                        }
                    case SurfaceInterpolationSlideMethod.Kriging:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.KRIGING;
                        }
                    case SurfaceInterpolationSlideMethod.Hybrid:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.HYBRID;
                        }
                    case SurfaceInterpolationSlideMethod.LocalThinPlateSpline:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.LOCAL_THIN_PLATE_SPLINE;
                        }
                    case SurfaceInterpolationSlideMethod.Gaussian:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.GAUSSIAN;
                        }
                    case SurfaceInterpolationSlideMethod.MultiQuadratic:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.MULTI_QUADRATIC;
                        }
                    case SurfaceInterpolationSlideMethod.ModifiedChugh:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.MODIFIED;
                        }

                    case SurfaceInterpolationSlideMethod.TINTriangulation:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.MODIFIED;
                        }
                    default:
                        {
                            return LORRAVIAInterpolation.LORRAVIAInterpolationType.HYBRID;
                        }

                }
            }


            // Each read passes the current value as its default, so a missing attribute keeps what
            // the constructor set.
            ApplyPondedWater = xData.Item("apply_water_load", ApplyPondedWater);
            // Files at model version 3.0 or later store the new enum directly. Earlier files store
            // the old method, which defaults to ThinPlateSpline when absent and is then converted;
            // for example, an old Kriging becomes KRIGING.
            if (xDoc.getVersionMetadata("LORRAVIA_CAD_MODEL_VERSION_LABEL") >= 3.0)
            {
                InterpolationMethod = xData.Item<LORRAVIAInterpolation.LORRAVIAInterpolationType>("interpolation_method", InterpolationMethod);
            }
            else
            {
                var oldInterpolationMethod = xData.Item<SurfaceInterpolationSlideMethod>("interpolation_method", SurfaceInterpolationSlideMethod.ThinPlateSpline);
                InterpolationMethod = GetLORRAVIAInterpolationMethodFromSlideMethod(oldInterpolationMethod);
            }

            Plane2D_type = xData.Item<LORRAVIAInterpolation.Plane2DType>("Plane2D_type", Plane2D_type);
            Type = xData.Item<PWPPointSetType>("type_", Type);
            Is3D = xData.Item("Is3D", Is3D);

            // This local shadows the points property, which is why the list is reached through
            // this.points below.
            var points = xData.ObjectElement("points");
            // Without a points element, the placeholder points survive. With one, the list is
            // replaced entirely, and any missing coordinate or value reads as 0.0.
            if (points != null)
            {
                this.points.Clear();
                IEnumerable<XObjectElement> p_l = points.ObjectElements();
                foreach (var p in p_l)
                {
                    double tX, tY, tZ, common;
                    tX = p.Item("X", 0.0);
                    tY = p.Item("Y", 0.0);
                    tZ = p.Item("Z", 0.0);
                    // Only 'common' is read back; the pore, head and total entries that toXML
                    // writes are not read.
                    common = p.Item("common", 0.0);
                    this.points.Add(new InterpolationPoint(tX, tY, tZ, common));
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            xData.Item("apply_water_load", ApplyPondedWater);
            // Enums are written as their file labels via EnumViewConverter.
            xData.Item("interpolation_method", EnumViewConverter.GetEnumFileLabel(InterpolationMethod));
            xData.Item("Plane2D_type", EnumViewConverter.GetEnumFileLabel(Plane2D_type));
            xData.Item("type_", EnumViewConverter.GetEnumFileLabel(Type));
            xData.Item("Is3D", Is3D);

            XObjectElement x_pts = new XObjectElement("points", points.GetType());
            foreach (var pt in points)
            {
                XObjectElement x_pt = new XObjectElement("Point", pt.GetType());
                x_pt.Item("X", pt.point.X);
                x_pt.Item("Y", pt.point.Y);
                x_pt.Item("Z", pt.point.Z);
                // pore, head and total are always written as 0.0; the point's value goes only into
                // 'common'.
                x_pt.Item("pore", 0.0);
                x_pt.Item("common", pt.CommonValue);
                x_pt.Item("head", 0.0);
                x_pt.Item("total", 0.0);
                x_pts.Add(x_pt);
            }
            xData.Add(x_pts);

            return xData;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // this function does not need to do anything.
        }

        /// <summary>
        /// Returns the first palette entry.
        /// </summary>
        public static System.Windows.Media.Color getDefaultColor()
        {
            return _DEFAULT_COLOURS[0];
        }
        /// <summary>
        /// Wraps the index around the palette; for example, indx 5 with four colours gives 5 % 4 =
        /// 1, the second colour. indx must not be negative, because C#'s % keeps the sign and -1 %
        /// 4 is -1.
        /// </summary>
        public static System.Windows.Media.Color getDefaultColor(int indx)
        {
            return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length];
        }

        /// <summary>
        /// Returns true at the first point whose implied pressure is below zero. The -1e-10
        /// tolerance keeps rounding noise from counting. An empty list, or a Type not handled
        /// below, yields false.
        /// </summary>
        public bool calculate_has_negative()
        {
            for (int i = 0; i < points.Count; i++)
            {
                switch (Type)
                {
                    case PWPPointSetType.TotalHead:
                        {
                            // For total head, the value is compared with the elevation Z, i.e.
                            // total head minus elevation. For example, Z = 20 with a value of 19.5
                            // gives -0.5 and returns true.
                            double pt = points[i].point.Z;
                            if (points[i].CommonValue - pt < -1e-10)
                            {
                                return true;
                            }
                            break;
                        }
                    case PWPPointSetType.PressureHead:
                        {
                            if (points[i].CommonValue < -1e-10)
                            {
                                return true;
                            }
                            break;
                        }
                    case PWPPointSetType.PorePressure:
                        {
                            if (points[i].CommonValue < -1e-10)
                            {
                                return true;
                            }
                            break;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone keeps this ID.
        /// </summary>
        public override object Clone()
        {
            return new PWPPointSetData(this);
        }
    }
}
