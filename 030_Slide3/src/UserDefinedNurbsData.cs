/*
 * Stores a NURBS slip surface as a user-defined surface property. It holds the degrees, net size,
 * centre points, dip and strike vectors, control points with weights, u and v knots, and a list of
 * cutting surfaces. copyProperties deep-copies all of these, cloning each point, vector and
 * cutting surface, so a copy shares no point, vector or list with its source; Clone builds on it.
 * fromXML and toXML handle the same items, with points and vectors as three coordinates, lists as
 * child elements, and one nested element per cutting surface under csurfs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A NURBS slip surface: its degrees p and q, the size m x n of its control net, the control
    /// points with their weights, the knots in u and v, the centre of rotation and the centroid of
    /// the net, its dip and strike directions, and the extra surfaces that cut it.
    /// </summary>
    public class UserDefinedNurbsData : UserDefinedSurfaceData
    {
        public const string USER_DEFINED_NURBS_STRING = "User Defined NURBS";

        /// <summary>
        /// A triangulated surface that cuts the NURBS surface, offset along it: its offsets at
        /// the start and end and the current one, and its facets (three corners and a normal each).
        /// </summary>
        public class CuttingSurface
        {
            public double t0_offset { get; set; }
            public double t1_offset { get; set; }
            public double curr_offset { get; set; }
            /// <summary>
            /// Facet i is made of pt1[i], pt2[i] and pt3[i] with normal[i], so the four lists are
            /// matched by index.
            /// </summary>
            public List<Point3D> pt1 { get; set; } = new List<Point3D>();
            public List<Point3D> pt2 { get; set; } = new List<Point3D>();
            public List<Point3D> pt3 { get; set; } = new List<Point3D>();
            public List<Vector3D> normal { get; set; } = new List<Vector3D>();

            /// <summary>
            /// The number of complete facets, those with three corners and a normal.
            /// </summary>
            public int numfacets
            {
                // Takes the smallest of the four counts; for example, 4 entries in each point list
                // but only 3 normals gives 3 facets.
                get { return new[] { pt1.Count, pt2.Count, pt3.Count, normal.Count }.Min(); }
            }

            /// <summary>
            /// Copies the offsets and clones every point and vector, so the copy can be edited
            /// without changing this surface.
            /// </summary>
            public CuttingSurface clone()
            {
                return new CuttingSurface
                {
                    t0_offset = t0_offset,
                    t1_offset = t1_offset,
                    curr_offset = curr_offset,
                    pt1 = pt1.Select(p => (Point3D)p.Clone()).ToList(),
                    pt2 = pt2.Select(p => (Point3D)p.Clone()).ToList(),
                    pt3 = pt3.Select(p => (Point3D)p.Clone()).ToList(),
                    normal = normal.Select(v => (Vector3D)v.Clone()).ToList()
                };
            }
        }

        public UserDefinedNurbsData()
            : base(SurfaceOptions.SurfaceType.NURB)
        {
            FileLabel = USER_DEFINED_NURBS_STRING;
        }

        public UserDefinedNurbsData(string name, Color colour)
            : base(name, colour, SurfaceOptions.SurfaceType.NURB)
        {
            FileLabel = USER_DEFINED_NURBS_STRING;
        }

        /// <summary>
        /// Both degrees default to 3, and they stay 3 when the file has no p_degree or q_degree
        /// item.
        /// </summary>
        public int p_degree { get; set; } = 3;
        public int q_degree { get; set; } = 3;
        /// <summary>
        /// The net sizes start at 0 until they are set or read.
        /// </summary>
        public int m_size { get; set; }
        public int n_size { get; set; }
        public Point3D OriginCenter { get; set; } = new Point3D();
        public Point3D NetCenter { get; set; } = new Point3D();
        public Vector3D dipvec { get; set; } = new Vector3D();
        public Vector3D strvec { get; set; } = new Vector3D();
        /// <summary>
        /// The control net is kept as one flat list of points, with cnet_weights as a separate list
        /// of numbers.
        /// </summary>
        public List<Point3D> cnet { get; set; } = new List<Point3D>();
        public List<double> cnet_weights { get; set; } = new List<double>();
        public List<double> u_knots { get; set; } = new List<double>();
        public List<double> v_knots { get; set; } = new List<double>();
        public List<CuttingSurface> csurfs { get; set; } = new List<CuttingSurface>();

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            if (other is UserDefinedNurbsData n)
            {
                p_degree = n.p_degree;
                q_degree = n.q_degree;
                m_size = n.m_size;
                n_size = n.n_size;
                OriginCenter = (Point3D)n.OriginCenter.Clone();
                NetCenter = (Point3D)n.NetCenter.Clone();
                dipvec = (Vector3D)n.dipvec.Clone();
                strvec = (Vector3D)n.strvec.Clone();
                // Each control point is cloned, not just the list, so moving a point in the copy
                // leaves the source net as it was.
                cnet = n.cnet.Select(p => (Point3D)p.Clone()).ToList();
                cnet_weights = new List<double>(n.cnet_weights);
                u_knots = new List<double>(n.u_knots);
                v_knots = new List<double>(n.v_knots);
                // Each cutting surface is copied through CuttingSurface.clone, which also clones
                // its corners and normals.
                csurfs = n.csurfs.Select(c => c.clone()).ToList();
            }
        }

        public override object Clone()
        {
            UserDefinedNurbsData ret = new UserDefinedNurbsData(Name, Colour);
            ret.copyProperties(this);
            return ret;
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            p_degree = x.Item("p_degree", p_degree);
            q_degree = x.Item("q_degree", q_degree);
            m_size = x.Item("m_size", m_size);
            n_size = x.Item("n_size", n_size);
            OriginCenter = readPoint(x, "OriginCenter", OriginCenter);
            NetCenter = readPoint(x, "NetCenter", NetCenter);
            dipvec = readVector(x, "dipvec", dipvec);
            strvec = readVector(x, "strvec", strvec);
            // These lists read as empty when missing rather than keeping their current contents.
            cnet = readPoints(x, "cnet");
            cnet_weights = readValues(x, "cnet_weights");
            u_knots = readValues(x, "u_knots");
            v_knots = readValues(x, "v_knots");
            // csurfs is replaced rather than appended to, so reading into an existing object does
            // not keep old cutting surfaces; with no csurfs element the list stays empty.
            csurfs = new List<CuttingSurface>();
            XObjectElement xCsurfs = x.ObjectElement("csurfs");
            if (xCsurfs != null)
            {
                // Each child element of csurfs becomes one CuttingSurface, taken in file order.
                foreach (XObjectElement xCsurf in xCsurfs.ObjectElements())
                {
                    // Missing offsets read as 0.0, and normals, stored as points, are turned back
                    // into vectors coordinate by coordinate.
                    CuttingSurface c = new CuttingSurface
                    {
                        t0_offset = xCsurf.Item("t0_offset", 0.0),
                        t1_offset = xCsurf.Item("t1_offset", 0.0),
                        curr_offset = xCsurf.Item("curr_offset", 0.0),
                        pt1 = readPoints(xCsurf, "pt1"),
                        pt2 = readPoints(xCsurf, "pt2"),
                        pt3 = readPoints(xCsurf, "pt3"),
                        normal = readPoints(xCsurf, "normal").Select(p => new Vector3D(p.X, p.Y, p.Z)).ToList()
                    };
                    csurfs.Add(c);
                }
            }
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("p_degree", p_degree);
            x.Item("q_degree", q_degree);
            x.Item("m_size", m_size);
            x.Item("n_size", n_size);
            writePoint(x, "OriginCenter", OriginCenter);
            writePoint(x, "NetCenter", NetCenter);
            writeVector(x, "dipvec", dipvec);
            writeVector(x, "strvec", strvec);
            writePoints(x, "cnet", cnet);
            writeValues(x, "cnet_weights", cnet_weights);
            writeValues(x, "u_knots", u_knots);
            writeValues(x, "v_knots", v_knots);
            // The csurfs element is written even when the list is empty, and fromXML reads that
            // back as no cutting surfaces.
            XObjectElement xCsurfs = new XObjectElement("csurfs", typeof(List<CuttingSurface>));
            foreach (CuttingSurface c in csurfs)
            {
                XObjectElement xCsurf = new XObjectElement("CuttingSurface", typeof(CuttingSurface));
                xCsurf.Item("t0_offset", c.t0_offset);
                xCsurf.Item("t1_offset", c.t1_offset);
                xCsurf.Item("curr_offset", c.curr_offset);
                writePoints(xCsurf, "pt1", c.pt1);
                writePoints(xCsurf, "pt2", c.pt2);
                writePoints(xCsurf, "pt3", c.pt3);
                // Normals go through writePoints by turning each vector into a point with the same
                // coordinates, which fromXML reverses.
                writePoints(xCsurf, "normal", c.normal.Select(v => new Point3D(v.X, v.Y, v.Z)));
                xCsurfs.Add(xCsurf);
            }
            // The csurfs element is attached to x only after all cutting surfaces have been added
            // to it.
            x.Add(xCsurfs);
            return x;
        }
    }
}
