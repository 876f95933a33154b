/*
 * Describes a water surface defined by a list of 3D points, plus interpolation, resolution and
 * extrapolation settings on top of the WaterSurfaceData fields. Every constructor sets those
 * defaults and seeds three points, so the list starts non-empty. Copying and XML reading replace
 * those points. Edits through DeleteAtIndex, AddAfterIndex and Updated raise a change named
 * "points_", while assigning a new collection to points raises "points".
 */
using LORRAVIA;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

using devDept.Geometry;

namespace LORRAVIA
{
    public class WaterSurfaceByLocationData : WaterSurfaceData
    {
        public const string WATER_SURFACE_BY_LOCATION_STRING = "Water Table Surface By Location";

        /// <summary>
        /// Backing collection for the points property; the index methods also edit it directly.
        /// </summary>
        public ObservableCollection<Point3D> points_;

        /// <summary>
        /// Defaults are no extrapolation, TIN triangulation and coarse resolution. This also sets
        /// the file label for this type.
        /// </summary>
        private void setCommonDefs()
        {
            is_extrapolate_on = false;
            interpolation_method = SurfaceInterpolationMethod.TINTriangulation;
            resolution_method = SurfaceResolutionType.Coarse;

            this.FileLabel = WATER_SURFACE_BY_LOCATION_STRING;
        }

        public WaterSurfaceByLocationData()
        {
            this.setCommonDefs();
            this.initializeLists();
        }

        public WaterSurfaceByLocationData(Color color, string name, string role_sub_type = "Water Table")
            : base(name, color, role_sub_type)
        {
            this.setCommonDefs();
     
            this.initializeLists();
        }

        public WaterSurfaceByLocationData(WaterSurfaceData other) : base(other)
        {
            this.setCommonDefs();
            this.initializeLists();

            // Runs after the defaults and seed points, so values taken from other overwrite them.
            copyFrom(other);
        }

        public bool is_extrapolate_on { get; set; }
        public SurfaceInterpolationMethod interpolation_method { get; set; }
        public SurfaceResolutionType resolution_method { get; set; }

        public void DeleteAtIndex(int indx)
        {
            // Out-of-range indices are ignored; for example, index 3 on a three-point list does
            // nothing.
            if (indx < 0 || points == null || indx >= points.Count) return;
      
            points_.RemoveAt(indx);
            
            this.RaisePropertyChanged("points_");
        }

        public void AddAfterIndex(int indx, Point3D point)
        {
            // The new point takes position indx, and the previous occupant and every later point
            // shift back one place.
            points_.Insert(indx, point);
         
            this.RaisePropertyChanged("points_");
        }

        /// <summary>
        /// For callers that change a point in place, which the ObservableCollection itself does not
        /// report.
        /// </summary>
        public void Updated()
        {
            this.RaisePropertyChanged("points_");
        }

        public ObservableCollection<Point3D> points
        {
            get
            {
                return points_;
            }

            set
            {
                if (value != points_)
                {
                    points_ = value;
                    this.RaisePropertyChanged("points");
                }
            }
        }

        private void initializeLists()
        {
            // Seed points are (0,0), (10,0) and (10,10), all at elevation 20.
            points = new ObservableCollection<Point3D>();
            points.Add(new Point3D(0, 0, 20));
            points.Add(new Point3D(10, 0, 20));
            points.Add(new Point3D(10, 10, 20));
        }

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            // Settings and points are copied only from another by-location object; base fields are
            // copied in either case.
            if (!(other is WaterSurfaceByLocationData)) return;
            WaterSurfaceByLocationData input = other as WaterSurfaceByLocationData;
            // Clears and refills the existing collection instead of assigning a new one, so the
            // points setter and its notification are bypassed.
            points.Clear();
            foreach (var v in input.points)
            {
                points.Add(v);
            }
            
            is_extrapolate_on = input.is_extrapolate_on;
            interpolation_method = input.interpolation_method;
            resolution_method = input.resolution_method;
        }

        public void restoreDefaults(Units units)
        {
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            
            // Each setting falls back to its current value when absent. Enums are stored by their
            // file labels.
            this.is_extrapolate_on = xData.Item("is_extrapolate_on", is_extrapolate_on);

            string interpolation_string = xData.Item("interpolation_method", EnumViewConverter.GetEnumFileLabel(this.interpolation_method));
            this.interpolation_method = (SurfaceInterpolationMethod)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SurfaceInterpolationMethod), interpolation_string);

            string resolution_string = xData.Item("resolution_method", EnumViewConverter.GetEnumFileLabel(this.resolution_method));
            this.resolution_method = (SurfaceResolutionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SurfaceResolutionType), resolution_string);


            XObjectElement xml_point = xData.ObjectElement("points");
            // Drops the seed points before loading. Child element names are not checked; each
            // child supplies X, Y and Z items, and each defaults to 0.
            this.points.Clear();
            
            foreach (var p in xml_point.ObjectElements())
            {
                double x = p.Item("X", 0.0);
                double y = p.Item("Y", 0.0);
                double z = p.Item("Z", 0.0);
                points.Add(new Point3D(x, y, z));
            }
        }
        
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            xData.Item("is_extrapolate_on", is_extrapolate_on);
            xData.Item("interpolation_method", EnumViewConverter.GetEnumFileLabel(this.interpolation_method));
            xData.Item("resolution_method", EnumViewConverter.GetEnumFileLabel(this.resolution_method));
            // Writes one "Point" child per point, in list order, which fromXML reads back in the
            // same order.
            XObjectElement xml_points = new XObjectElement("points", points.GetType());
            foreach (var rule in points)
            {
                XObjectElement xRule = new XObjectElement("Point", rule.GetType());
                xRule.Item("X", rule.X);
                xRule.Item("Y", rule.Y);
                xRule.Item("Z", rule.Z);
                xml_points.Add(xRule);
            }
            xData.Add(xml_points);
            return xData;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // no units to convert here
        }
    }
}
