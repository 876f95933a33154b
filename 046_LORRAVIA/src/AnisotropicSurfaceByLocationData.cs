/*
 * Extends the anisotropic surface property with a list of 3D points plus interpolation, resolution
 * and extrapolation settings, and carries them through copying and XML. Each constructor applies
 * the same defaults and seeds three points after the base constructor has run, so the by-location
 * file label replaces the base one. Point edits go through DeleteAtIndex, AddAfterIndex or
 * Updated, which raise a change for "points_", while replacing the whole list raises "points".
 */
using System.Collections.ObjectModel;
using System.Linq;
using devDept.Geometry;
using System.Xml.Linq;
using System.Windows.Media;
using System;

namespace LORRAVIA
{
    public class AnisotropicSurfaceByLocationData : AnisotropicSurfaceData
    {
        /// <summary>
        /// Backing list for points; the edit methods raise their changes under this field's name.
        /// </summary>
        public ObservableCollection<Point3D> points_;

        /// <summary>
        /// Runs after the base constructor, so its FileLabel replaces the plain anisotropic label
        /// set there.
        /// </summary>
        private void setCommonDefs()
        {
            is_extrapolate_on = false;
            interpolation_method = SurfaceInterpolationMethod.TINTriangulation;
            resolution_method = SurfaceResolutionType.Coarse;
            base.FileLabel = ANISOTROPIC_SURFACE_BY_LOCATION_STRING;
        }

        #region "Constructors"
        public AnisotropicSurfaceByLocationData(IStagedProject project) : base(project)
        {
            setCommonDefs();
            initializeLists();
        }

        public AnisotropicSurfaceByLocationData(Color color, string name, IStagedProject project) : base(name, color, project)
        {
            setCommonDefs();
            initializeLists();
        }

        /// <summary>
        /// copyFrom runs last, so whatever it copies is not overwritten by the defaults and seeded
        /// points set just before it.
        /// </summary>
        public AnisotropicSurfaceByLocationData(AnisotropicSurfaceData other, IStagedProject project) : base(other, project)
        {
            setCommonDefs();
            initializeLists();
            // Copy over other (note we are not checking the types of the data)
            copyFrom(other);
        }

        public bool is_extrapolate_on { get; set; }
        public SurfaceInterpolationMethod interpolation_method { get; set; }
        public SurfaceResolutionType resolution_method { get; set; }

        /// <summary>
        /// An index outside 0 to Count-1, or a null list, is ignored without notice.
        /// </summary>
        public void DeleteAtIndex(int indx)
        {
            if (indx < 0 || points == null || indx >= points.Count)
            {
                return;
            }
            points_.RemoveAt(indx);
            RaisePropertyChanged("points_");
        }

        /// <summary>
        /// The new point takes position indx and later points shift up by one; indx must lie in 0
        /// to Count, because ObservableCollection.Insert throws otherwise.
        /// </summary>
        public void AddAfterIndex(int indx, Point3D point)
        {
            points_.Insert(indx, point);
            RaisePropertyChanged("points_");
        }

        /// <summary>
        /// Raises the list-change notice without altering the list.
        /// </summary>
        public void Updated()
        {
            RaisePropertyChanged("points_");
        }



        #endregion
        #region "Properties"

        public ObservableCollection<Point3D> points
        {
            get { return points_; }
            set
            {
                // Raises a change only when a different collection object is assigned.
                if (value != points_)
                {
                    points_ = value;
                    RaisePropertyChanged("points");
                }
            }
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Seeds three points at height 20: (0, 0), (10, 0) and (10, 10).
        /// </summary>
        private void initializeLists()
        {
            points = new ObservableCollection<Point3D>();

            points.Add(new Point3D(0, 0, 20));
            points.Add(new Point3D(10, 0, 20));
            points.Add(new Point3D(10, 10, 20));

        }

        /// <summary>
        /// Base data is always copied; the point list and settings are copied only when other is
        /// also a by-location surface. Points are copied into the existing collection, so anything
        /// bound to it sees the new contents.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);

            // if types dont match dont copy over additional data.
            if (!(other is AnisotropicSurfaceByLocationData))
            {
                return;
            }

            // otherwise proceed with additional copy
            var other_tug = other as AnisotropicSurfaceByLocationData;
            points.Clear();
            foreach (var p in other_tug.points)
            {
                points.Add(p);
            }
            is_extrapolate_on = other_tug.is_extrapolate_on;
            interpolation_method =  other_tug.interpolation_method;
            resolution_method =  other_tug.resolution_method;

        }

        /// <summary>
        /// Enums are stored as file labels, and a missing label falls back to the current value's
        /// label. Each child of the points element becomes one point, with a missing coordinate
        /// read as 0.
        /// </summary>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            is_extrapolate_on = xData.Item(nameof(is_extrapolate_on), is_extrapolate_on);

            string propLbl = xData.Item(nameof(interpolation_method), EnumViewConverter.GetEnumFileLabel(interpolation_method));
            interpolation_method = (SurfaceInterpolationMethod)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SurfaceInterpolationMethod), propLbl);

            propLbl = xData.Item(nameof(resolution_method), EnumViewConverter.GetEnumFileLabel(resolution_method));
            resolution_method = (SurfaceResolutionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SurfaceResolutionType), propLbl);

            var points_xOE = xData.ObjectElement(nameof(points));
            // The seeded points are dropped before reading, so the file's list replaces them.
            points.Clear(); 
            foreach (XObjectElement point in points_xOE.ObjectElements())
            {
                double x = point.Item(nameof(Point3D.X), 0d);
                double y = point.Item(nameof(Point3D.Y), 0d);
                double z = point.Item(nameof(Point3D.Z), 0d);
                points.Add(new Point3D(x, y, z));
            }
        }

        /// <summary>
        /// Writes the points as a points element holding one "Point" element per point, the layout
        /// that fromXML reads back.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item(nameof(is_extrapolate_on), is_extrapolate_on);
            xData.Item(nameof(interpolation_method), EnumViewConverter.GetEnumFileLabel(interpolation_method));
            xData.Item(nameof(resolution_method), EnumViewConverter.GetEnumFileLabel(resolution_method));
            var points_xOE = new XObjectElement(nameof(points), points.GetType());
            foreach (var point in points)
            {
                var point_xOE = new XObjectElement("Point", point.GetType());
                point_xOE.Item(nameof(Point3D.X), point.X);
                point_xOE.Item(nameof(Point3D.Y), point.Y);
                point_xOE.Item(nameof(Point3D.Z), point.Z);
                points_xOE.Add(point_xOE);
            }
            xData.Add(points_xOE);
            return xData;
        }
        #endregion
    }
}
