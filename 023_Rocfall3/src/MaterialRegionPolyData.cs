/*
 * Holds one polygon of a material region as a list of 2D points. Points come in through SetPoints,
 * through copying or from XML. MaterialRegionNode shifts them in place when the global offset
 * changes, and GetExtents uses them to grow a bounding rectangle. Serialization writes the point
 * count and then each point under an indexed name.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace Rocfall3
{
    public class MaterialRegionPolyData : PropertyData, IRFCProperty
    {
        public const string FILELABEL = "MaterialRegionPoly Property";
        public const string NAMELABEL = "Material Region Poly";

        #region Constructors 

        /// <summary>
        /// MaterialRegionNode replaces the entries of this list in place when the global offset
        /// changes, so any holder of the list sees the shift.
        /// </summary>
        public List<devDept.Geometry.Point2D> points { get; set; } = new List<devDept.Geometry.Point2D>();
        public MaterialRegionPolyData(IStagedProject project, string name) : base(name, Color.FromArgb(255, 0, 0, 0), NAMELABEL, project)
        {
            initalize(project?.GetUnits());
        }
        public MaterialRegionPolyData(IStagedProject project) : base("", Color.FromArgb(255, 0, 0, 0), NAMELABEL, project)
        {
            initalize(project?.GetUnits());
        }
        public MaterialRegionPolyData(MaterialRegionPolyData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            initalize(project?.GetUnits());
            copyFrom(other);
        }

        /// <summary>
        /// Clears the list first, then keeps only the X and Y of each 3D point; for example (3, 4,
        /// 7) becomes (3, 4). An empty input leaves no points.
        /// </summary>
        public void SetPoints(IList<devDept.Geometry.Point3D> pts3D)
        {
            points.Clear();
            for (int i = 0; i < pts3D.Count; i++)
            {
                points.Add(new devDept.Geometry.Point2D(pts3D[i].X, pts3D[i].Y));
            }
        }

        private void initalize(Units units)
        {
            if (units == null) return;
            FileLabel = FILELABEL;
        }
        /// <summary>
        /// New Point2D objects are created, so moving a point in the copy does not move the
        /// source's point.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (other is MaterialRegionPolyData md)
            {
                points.Clear();
                foreach(var p in md.points)
                {
                    points.Add(new devDept.Geometry.Point2D(p.X, p.Y));
                }
            }
        }
        public override object Clone()
        {
            return new MaterialRegionPolyData(this, StagedProject);
        }

        #endregion

        #region Serialization
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // numPoints decides how many entries, named point0 up to point(n-1), are requested.
            // When regionPoints is absent, the existing points are left unchanged rather than
            // cleared.
            var np = xData.Item("numPoints", 0);
            var elist = xData.ObjectElement("regionPoints");
            if (elist != null)
            {
                devDept.Geometry.Point2D p = null;
                points.Clear();
                points.Capacity = np;
                for (int i = 0; i < np; i++)
                {
                    p = elist.Item(string.Format("point{0}", i), p);
                    if (p != null)
                        points.Add(p);
                }
            }
        }
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            var np = points.Count;
            xData.Item("numPoints", np);
            var elist = new XObjectElement("regionPoints", typeof(List<devDept.Geometry.Point2D>));
            for (int i = 0; i < np; i++)
            {
                // Each point is stored in regionPoints under its index name, matching the names
                // that fromXML asks for.
                elist.Item(string.Format("point{0}", i), points[i]);
            }
            xData.Add(elist);
            return xData;
        }
        #endregion

        #region Functional
        /// <summary>
        /// Grows rect to contain each point; no points leaves it unchanged.
        /// </summary>
        public void GetExtents(LORRAVIA2DRect rect)
        {
            for (int i = 0; i < points.Count; i++)
            {
                rect.ExpandToContain(points[i].X, points[i].Y);
            }
        }
        #endregion

        /// <summary>
        /// The grid shows the polygon's name only; its shape is edited in the view.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            return tree;
        }
    }
}
