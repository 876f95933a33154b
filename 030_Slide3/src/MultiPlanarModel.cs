/*
 * Holds the settings of a wedge built from planes: a list of plane units that starts as J1, J2 and
 * Basal, a persistence flag and limit, and two points. copyProperties deep-copies the units and
 * points from another model. toXML writes the scalars, writes each point as three coordinate items
 * and writes the units under a Units element in list order. fromXML reads these back, matching
 * units by position into the existing list.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A wedge made of planes: two joint planes (units 0 and 1) and a basal plane (unit 2) that
    /// may be switched off, each with its material and orientation; the persistence limit of the
    /// joints, and for a user-defined wedge its end point and basal elevation.
    /// </summary>
    public class MultiPlanarModel : PropertyData
    {
        /// <summary>
        /// This string is passed to the base constructor and also set as FileLabel.
        /// </summary>
        public const string MULTIPLANAR_MODEL_STRING = "Multi-Planar Model";

        public MultiPlanarModel()
            : base("", Color.FromArgb(255, 0, 0, 0), MULTIPLANAR_MODEL_STRING)
        {
            FileLabel = MULTIPLANAR_MODEL_STRING;
            // Positions 0, 1 and 2 of these units line up with the order written to file, because
            // fromXML fills units by index.
            multiplanar_units = new ObservableCollection<MultiPlanarUnit>
            {
                new MultiPlanarUnit { name = "J1" },
                new MultiPlanarUnit { name = "J2" },
                new MultiPlanarUnit { name = "Basal" }
            };
        }

        public ObservableCollection<MultiPlanarUnit> multiplanar_units { get; set; }

        public bool is_max_persistence { get; set; }
        public double max_persistence { get; set; }

        public Point3D end_point { get; set; } = new Point3D();
        public Point3D basal_elevation { get; set; } = new Point3D();

        public override void copyProperties(PropertyData other)
        {
            if (other is MultiPlanarModel m)
            {
                // A new collection replaces the old one instead of clearing it, so code still
                // holding the old collection keeps seeing the old units. Each unit is copied with
                // the MultiPlanarUnit copy constructor.
                multiplanar_units = new ObservableCollection<MultiPlanarUnit>();
                foreach (MultiPlanarUnit u in m.multiplanar_units)
                    multiplanar_units.Add(new MultiPlanarUnit(u));
                is_max_persistence = m.is_max_persistence;
                max_persistence = m.max_persistence;
                // Cloned so the two models never share a point object.
                end_point = (Point3D)m.end_point.Clone();
                basal_elevation = (Point3D)m.basal_elevation.Clone();
            }
        }

        /// <summary>
        /// The units are read back in order over the default three; a missing item keeps the
        /// current value.
        /// </summary>
        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            is_max_persistence = x.Item("is_max_persistence", is_max_persistence);
            max_persistence = x.Item("max_persistence", max_persistence);
            // Each coordinate falls back on its own, so a file holding only end_pointX keeps the
            // current Y and Z.
            end_point = new Point3D(x.Item("end_pointX", end_point.X), x.Item("end_pointY", end_point.Y), x.Item("end_pointZ", end_point.Z));
            basal_elevation = new Point3D(x.Item("basal_elevationX", basal_elevation.X), x.Item("basal_elevationY", basal_elevation.Y), x.Item("basal_elevationZ", basal_elevation.Z));
            XObjectElement xUnits = x.ObjectElement("Units");
            if (xUnits != null)
            {
                int i = 0;
                foreach (XObjectElement xUnit in xUnits.ObjectElements())
                {
                    // When the file has more units than the list, new units are appended before
                    // being read. When it has fewer, the trailing units keep their values; a file
                    // with two units leaves Basal as it was. The list never shrinks here.
                    if (i >= multiplanar_units.Count)
                        multiplanar_units.Add(new MultiPlanarUnit());
                    multiplanar_units[i].fromXML(xUnit, xDoc);
                    i++;
                }
            }
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("is_max_persistence", is_max_persistence);
            x.Item("max_persistence", max_persistence);
            x.Item("end_pointX", end_point.X);
            x.Item("end_pointY", end_point.Y);
            x.Item("end_pointZ", end_point.Z);
            x.Item("basal_elevationX", basal_elevation.X);
            x.Item("basal_elevationY", basal_elevation.Y);
            x.Item("basal_elevationZ", basal_elevation.Z);
            // One Unit element per entry, in list order, which is the order fromXML relies on.
            XObjectElement xUnits = new XObjectElement("Units", typeof(ObservableCollection<MultiPlanarUnit>));
            foreach (MultiPlanarUnit u in multiplanar_units)
                xUnits.Add(u.toXML(new XObjectElement("Unit", typeof(MultiPlanarUnit)), xDoc));
            x.Add(xUnits);
            return x;
        }
    }
}
