/*
 * Holds a grid of control points as an observable list of interpolation points, each with X, Y, Z
 * and a common value, plus a ShowWeighted display flag. Every constructor seeds the list with
 * three starter points. copyProperties and fromXML replace them by clearing and refilling the same
 * collection object, so anything bound to points keeps its list. In XML the points are child
 * elements of a single points element.
 */
using LORRAVIA;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace Slide3
{
    public class NurbControlPointGridData : PropertyData
    {

        public NurbControlPointGridData() : base("", Colors.Black, "NurbControlPointGridData")
        {
            // restoreDefaults and initializeLists set separate state, so the constructors can call
            // them in either order.
            restoreDefaults();
            initializeLists();
        }
        public NurbControlPointGridData(Color color, string name) : base(name, color, "NurbControlPointGridData")
        {
            initializeLists();
            restoreDefaults();
            Name = name;
        }
        public NurbControlPointGridData(NurbControlPointGridData other) : base(other.Name, other.Colour, "NurbControlPointGridData")
        {
            // ID is carried over explicitly, because the base constructor receives only the name
            // and colour.
            this.ID = other.ID;
            restoreDefaults();
            initializeLists();
            this.copyFrom(other);
        }
        public void restoreDefaults()
        {
            FileLabel = "NCPGrid Data";
            ShowWeighted = false;
        }
        /// <summary>
        /// Public field; assigning it directly skips the notification raised by the points
        /// property.
        /// </summary>
        public ObservableCollection<InterpolationPoint> points_;
        public ObservableCollection<InterpolationPoint> points
        {
            get => points_;
            set
            {
                if (value != points_)
                {
                    points_ = value;
                    this.RaisePropertyChanged("points");
                }
            }
        }
        private bool _showWeighted;
        public bool ShowWeighted
        {
            get => _showWeighted;
            set
            {
                if (_showWeighted != value)
                {
                    _showWeighted = value;
                    this.RaisePropertyChanged("ShowWeighted", value);
                }
            }
        }
        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/dot_grid.ico";
        }
        private void initializeLists()
        {
            points = new ObservableCollection<InterpolationPoint>();
            // Seed points are (0,0), (10,0) and (10,10), all at Z 20 with common value 0.
            points.Add(new InterpolationPoint(0, 0, 20, 0));
            points.Add(new InterpolationPoint(10, 0, 20, 0));
            points.Add(new InterpolationPoint(10, 10, 20, 0));
        }

        public override void copyProperties(PropertyData other)
        {
            if (other is not NurbControlPointGridData)
                return;
            NurbControlPointGridData nurbControlPoints = other as NurbControlPointGridData;

            // The existing collection is cleared and refilled rather than replaced, so listeners
            // see collection changes instead of a change to the points property.
            points.Clear();
            foreach (InterpolationPoint p in nurbControlPoints.points)
                points.Add(p);
        }

        public override object Clone()
        {
            return new NurbControlPointGridData(this);
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            XObjectElement xpointdata = xData.ObjectElement("points");
            // The seed points are removed first, so only points from the file remain. A missing
            // coordinate or common value reads as 0.
            points.Clear();
            // Child elements are read whatever their name; toXML names each one Point.
            foreach (XObjectElement xpoint in xpointdata.ObjectElements())
            {
                double x = xpoint.Item("X", 0d);
                double y = xpoint.Item("Y", 0d);
                double z = xpoint.Item("Z", 0d);
                double commonValue = xpoint.Item("common", 0d);
                points.Add(new InterpolationPoint(x, y, z, commonValue));
            };
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            XObjectElement xpointdata = new XObjectElement("points", points.GetType());
            foreach (InterpolationPoint point in points)
            {
                // Each point is written under the keys X, Y, Z and common, which are the keys
                // fromXML reads back.
                XObjectElement xpoint = new XObjectElement("Point", point.GetType());
                xpoint.Item("X", point.point.X);
                xpoint.Item("Y", point.point.Y);
                xpoint.Item("Z", point.point.Z);
                xpoint.Item("common", point.CommonValue);
                xpointdata.Add(xpoint);
            }

            xData.Add(xpointdata);

            return xData;
        }
    }
}
