/*
 * Holds a single load magnitude and a collection of load points, and writes both to XML under a
 * load-version tag, so that older files holding only the magnitude can still be read. Cloning and
 * copying take the magnitude and a new collection of the same point objects.
 */
using System;
using devDept.Geometry;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
	public class UniformLoad: Load
	{
		private double _magnitude;

        private ObservableCollection<LoadPoint> _points = new ObservableCollection<LoadPoint>();
        public ObservableCollection<LoadPoint> Points
        {
            get { return _points; }
            set
            {
                _points = value;
                RaisePropertyChanged("Points");
            }
        }

        public override Load clone()
        {
            // The collection is new but holds the same LoadPoint instances, so an edit to a point
            // shows in both loads.
            UniformLoad clone = new UniformLoad();
            clone._magnitude = this._magnitude;
            clone.Points = new ObservableCollection<LoadPoint>(this.Points);
            return clone;
        }

        public override void copyFrom(Load temp)
        {
            // temp must be a UniformLoad, because the as cast yields null otherwise. The magnitude
            // is set without a notification, while assigning Points raises its own.
            UniformLoad temp1 = temp as UniformLoad;
            _magnitude = temp1.Magnitude;
            Points = new ObservableCollection<LoadPoint>(temp1.Points);
        }

        public override void restoreDefaults(Units units)
        {
            // Only the magnitude is reset, to 1, without a notification; the points stay as they
            // are.
            _magnitude = 1;
        }

        [SearchableProperty(true, true)]
        public double Magnitude
        {
            get { return this._magnitude; }
            set
            {
                if (value != _magnitude)
                {
                    Double oldValue = this._magnitude;
                    this._magnitude = value;
                    RaisePropertyChanged("Magnitude", oldValue, value);
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // Records version 1.002, which fromXML compares against 1.001 to decide whether points
            // are present.
            xDoc.addVersionMetadata("RFC_LOAD_VERSION_LABEL", 1.002, "F3");

            xLoad.Item("Magnitude", this._magnitude);

            XObjectElement xme_points = new XObjectElement("UniformPoint", typeof(ObservableCollection<LoadPoint>));
            foreach (LoadPoint np in _points)
            {
                xme_points.Add(np.toXML(new XObjectElement("UniformPoint", np.GetType()), xDoc));
            }
            xLoad.Add(xme_points);
            return xLoad;
        }

        public override void fromXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // Files older than 1.001 store only the magnitude.
            if (xDoc.getVersionMetadata("RFC_LOAD_VERSION_LABEL") < 1.001)
            {
                this._magnitude = xLoad.Item("Magnitude", this._magnitude);

                return;
            }

            this._magnitude = xLoad.Item("Magnitude", this._magnitude);
            // Loaded points are appended, and index picks out each new point correctly only when
            // _points starts empty.
            Int32 index = 0;
            XObjectElement xme_points = xLoad.ObjectElement("UniformPoint");
            if (xme_points != null)
            {
                foreach (XObjectElement xmePoint in xme_points.ObjectElements())
                {
                    _points.Add(new LoadPoint());
                    _points[index].fromXML(xmePoint, xDoc);
                    index++;
                }
            }
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }
	}
}
