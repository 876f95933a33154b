/*
 * Holds one material region as a list of polygons that the region owns. Copying, XML reading and
 * writing, and extent calculation each pass through polyList to the MaterialRegionPolyData
 * members, so a region is deep-copied and serialized together with its polygons. MaterialLayerData
 * creates regions and fills them when a layer is copied or read.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rocfall3
{
    public class MaterialRegionData : PropertyData, IRFCProperty
    {
        public const string FILELABEL = "MaterialRegion Property";
        public const string NAMELABEL = "Material Region";

        #region Constructors 

        public List<MaterialRegionPolyData> polyList { get; set; } = new List<MaterialRegionPolyData>();
        public MaterialRegionData(IStagedProject project, string name) : base(name, Color.FromArgb(255, 0, 0, 0), NAMELABEL, project)
        {
            initalize(project?.GetUnits());
        }
        public MaterialRegionData(IStagedProject project) : base("", Color.FromArgb(255, 0, 0, 0), NAMELABEL, project)
        {
            initalize(project?.GetUnits());
        }
        public MaterialRegionData(MaterialRegionData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            initalize(project?.GetUnits());
            copyFrom(other);
        }
        /// <summary>
        /// With null units FileLabel is left unset.
        /// </summary>
        private void initalize(Units units)
        {
            if (units == null) return;
            FileLabel = FILELABEL;
        }
        /// <summary>
        /// Only polyList is copied here; in the copy constructor the name, colour and type come
        /// from the base constructor. Each polygon is rebuilt through its copy constructor, so the
        /// two regions share no polygon or point objects.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (other is MaterialRegionData md)
            {
                polyList.Clear();
                foreach (var r in md.polyList)
                {
                    polyList.Add(new MaterialRegionPolyData(r, StagedProject));
                }
            }
        }
        public override object Clone()
        {
            return new MaterialRegionData(this, StagedProject);
        }

        #endregion

        #region Serialization
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            polyList.Clear();
            // numPolys only presizes the list. The polygons loaded are the child elements of
            // regionPolys in document order, and none are loaded when that element is missing.
            var numr = xData.Item("numPolys", 0);
            polyList.Capacity = numr;
            var elist = xData.ObjectElement("regionPolys");
            if (elist != null)
            {
                foreach (var e in elist.ObjectElements())
                {
                    MaterialRegionPolyData polyData = new MaterialRegionPolyData(StagedProject);
                    polyData.fromXML(e, xDoc);
                    polyList.Add(polyData);
                }
            }
        }
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            var numr = polyList.Count;
            xData.Item("numPolys", numr);
            var elist = new XObjectElement("regionPolys", typeof(List<MaterialRegionData>));
            for (int i = 0; i < numr; i++)
            {
                // Polygons are named regionPoly0, regionPoly1 and so on; fromXML reads the
                // children in order without using these names.
                elist.Add(polyList[i].toXML(new XObjectElement(string.Format("regionPoly{0}", i), polyList[i].GetType()), xDoc));
            }
            xData.Add(elist);
            return xData;
        }
        #endregion

        #region Functional
        /// <summary>
        /// Expands rect by every point of every polygon; a region with no polygons leaves rect
        /// untouched.
        /// </summary>
        public void GetExtents(LORRAVIA2DRect rect)
        {
            for (int i = 0; i < polyList.Count; i++)
            {
                polyList[i].GetExtents(rect);
            }
        }
        #endregion

        /// <summary>
        /// The grid shows the region's name only; its shape is edited in the view.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            return tree;
        }
    }
}
