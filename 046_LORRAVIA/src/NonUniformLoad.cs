/*
 * Describes a load that varies over a surface through a list of LoadPoint samples and a table of
 * interpolated magnitudes keyed by position. clone and copyFrom copy the points one by one and
 * copy the table's entries. toXML writes both sections under a version label, and fromXML reads
 * them back, reading only the points for a version below 1.001. PointsLookup is a
 * position-to-point dictionary built on first use. The Points setter and copyFrom drop it so it is
 * rebuilt, while adding to or removing from the collection itself leaves it unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using devDept.Geometry;

namespace LORRAVIA
{
    public class NonUniformLoad : Load
    {
        public override Load clone()
        {
            var retData = new NonUniformLoad();
            // Assigning through the Points setter also drops the new instance's lookup cache; each
            // LoadPoint is copied so the clone's points can be edited apart from these.
            retData.Points = new ObservableCollection<LoadPoint>();
            foreach (LoadPoint p in this.Points)
            {
                retData.Points.Add(new LoadPoint(p));
            }
            // The clone gets its own Dictionary holding the same entries; the Point3D keys
            // themselves are shared, not copied.
            retData.interpolated = new Dictionary<Point3D, double>(this.interpolated);
            return retData;
        }

        public override void copyFrom(Load temp)
        {
            // Expects temp to be a NonUniformLoad.
            var DistributedData = temp as NonUniformLoad;

            // Clears the existing collection rather than replacing it, so bindings to Points stay
            // attached; PointsLookup is dropped so it gets rebuilt on next access.
            Points.Clear();
            foreach (LoadPoint p in DistributedData.Points)
            {
                Points.Add(new LoadPoint(p));
            }
            this._pointsLookup = null;
            interpolated = new Dictionary<Point3D, double>(DistributedData.interpolated);
        }

        public override void restoreDefaults(Units units)
        {
            _points = new ObservableCollection<LoadPoint>();
            // Points is reset through the field, not the setter, so no "Points" notification is
            // raised and the lookup cache is left as it was; the new table compares keys with a
            // PointEqualityComparer built with 0.0001.
            interpolated = new Dictionary<Point3D, double>(new PointEqualityComparer(0.0001)); //reinitialize as empty dictionary
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }

        public override XObjectElement toXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            #region Loading Points
            // Records version 1.002 in the document metadata; fromXML compares this label against
            // 1.001 to decide whether to read the interpolated table.
            xDoc.addVersionMetadata("LORRAVIA_LOAD_VERSION_LABEL", 1.002, "F3");
            xLoad.Item("NonUniformPointCount", _points.Count());
            XObjectElement xNonUniformPoints = new XObjectElement("NonUniformPoints", typeof(ObservableCollection<LoadPoint>));
            foreach (LoadPoint p in _points)
            {
                xNonUniformPoints.Add(p.toXML(new XObjectElement("NonUniformPoint", p.GetType()),xDoc));
            }            
            xLoad.Add(xNonUniformPoints);

            //serialize interpolated points (this is an artifact of older code for speed purposes, only ran on import/Boundary Load construction
            xLoad.Item("InterpolatedPointCount", interpolated.Count());
            XObjectElement xInterpolatedPoints = new XObjectElement("InterpolatedPoints", typeof(ObservableCollection<LoadPoint>));
            // Each table entry is wrapped in a temporary LoadPoint so it is written with the same
            // keys as a real point; its IsBoundary and Index stay false and 0.
            foreach (KeyValuePair<Point3D, double> p in interpolated)
            {
                LoadPoint l = new LoadPoint(p.Key, p.Value);
                xInterpolatedPoints.Add(l.toXML(new XObjectElement("InterpolatedPoint", l.GetType()), xDoc));
            }
            xLoad.Add(xInterpolatedPoints);
            #endregion

            return xLoad;
        }

        public override void fromXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // For a recorded version below 1.001 only the points are read; otherwise the
            // interpolated table is read as well.
            if (xDoc.getVersionMetadata("LORRAVIA_LOAD_VERSION_LABEL") < 1.001) //support for old files
            {
                xLoad.Item("NonUniformPointCount", this._points.Count());
                int pointCounter = 0;
                XObjectElement nonUniformPoints = xLoad.ObjectElement("NonUniformPoints");
                if (nonUniformPoints != null)
                {
                    foreach (XObjectElement p in nonUniformPoints.ObjectElements())
                    {
                        // Points are appended to what _points already holds, and pointCounter
                        // starts at 0, so _points[pointCounter] is the point just added only when
                        // the collection was empty before reading.
                        this._points.Add(new LoadPoint());
                        this._points[pointCounter].fromXML(p, xDoc);
                        pointCounter += 1;
                    }
                }
            }
            else
            {
                #region Read Points
                xLoad.Item("NonUniformPointCount", this._points.Count());
                int pointCounter = 0;
                XObjectElement nonUniformPoints = xLoad.ObjectElement("NonUniformPoints");
                if (nonUniformPoints != null)
                {
                    foreach (XObjectElement p in nonUniformPoints.ObjectElements())
                    {
                        this._points.Add(new LoadPoint());
                        this._points[pointCounter].fromXML(p, xDoc);
                        pointCounter += 1;
                    }
                }

                xLoad.Item("InterpolatedPointCount", this.interpolated.Count());
                XObjectElement interpolatedPoints = xLoad.ObjectElement("InterpolatedPoints");
                if (interpolatedPoints != null)
                {
                    // One scratch LoadPoint is refilled for every entry; each pass stores its
                    // Point as a key with its Magnitude, and a repeated key keeps the last value
                    // read.
                    LoadPoint l = new LoadPoint();
                    foreach (XObjectElement p in interpolatedPoints.ObjectElements())
                    {
                        l.fromXML(p, xDoc);
                        this.interpolated[l.Point] = l.Magnitude;
                    }
                }
                #endregion
            }
        }

        #region Properties
        public ObservableCollection<LoadPoint> Points
        {
            get { return _points; }
            set 
            { 
                // Replacing the collection drops the lookup cache so PointsLookup is rebuilt from
                // the new list on next access.
                _points = value;
                this._pointsLookup = null;
                RaisePropertyChanged("Points");
            }
        }

        public IDictionary<Point3D, LoadPoint> PointsLookup
        {
            get
            {
                if (this._pointsLookup == null)
                {
                    // ToDictionary throws an ArgumentException if two points have equal keys under
                    // Point3D's equality.
                    this._pointsLookup = this._points.ToDictionary(p => p.Point);
                }
                return this._pointsLookup;
            }
        }
        #endregion
        #region Public Variables
        /// <summary>
        /// Public and replaced as a whole by clone, copyFrom and restoreDefaults, so a reference to
        /// an old table does not see later entries.
        /// </summary>
        public Dictionary<Point3D, double> interpolated = new Dictionary<Point3D, double>();
        #endregion

        #region // Private Variables //
        private ObservableCollection<LoadPoint> _points = new ObservableCollection<LoadPoint>();
        private IDictionary<Point3D, LoadPoint> _pointsLookup;
        #endregion
    }
}
