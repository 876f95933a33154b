/*
 * Holds one material layer: its regions, the ID of the material they are made of, a visibility
 * flag and a grouped-layer flag. The layer owns a list of MaterialRegionData, and each region owns
 * a list of MaterialRegionPolyData. Copying, XML reading and writing, and extent calculation all
 * walk down through that tree, so a layer is deep-copied and serialized together with its regions
 * and polygons. The material is kept only as an ID and is looked up in the project's property
 * library each time it is read.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rocfall3
{
    public class MaterialLayerData : PropertyData, IRFCProperty
    {
        public const string FILELABEL = "MaterialLayer Property";
        public const string NAMELABEL = "Material Layer";

        #region Constructors 

        /// <summary>
        /// Owned by this layer: copyProperties and fromXML clear the list and fill it with new
        /// region objects instead of sharing the source's regions.
        /// </summary>
        public List<MaterialRegionData> regionList { get; set; } = new List<MaterialRegionData>();
        /// <summary>
        /// isGroupedLayer_ is applied after initalize, which resets the flag to false, so the
        /// argument wins; passing true leaves isGroupedLayer true.
        /// </summary>
        public MaterialLayerData(IStagedProject project, string name, bool isGroupedLayer_ = false) : base(name, Color.FromArgb(255, 0, 0, 0), NAMELABEL, project)
        {
            initalize(project?.GetUnits());
            isGroupedLayer = isGroupedLayer_;
        }
        public MaterialLayerData(IStagedProject project) : base("", Color.FromArgb(255, 0, 0, 0), NAMELABEL, project)
        {
            initalize(project?.GetUnits());
        }
        public MaterialLayerData(MaterialLayerData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            initalize(project?.GetUnits());
            copyFrom(other);
        }
        /// <summary>
        /// With null units (no project, or a project that returns none) nothing is set, so
        /// FileLabel stays unset and isGroupedLayer is not reset.
        /// </summary>
        private void initalize(Units units)
        {
            if (units == null) return;
            isGroupedLayer = false;
            FileLabel = FILELABEL;
        }
        /// <summary>
        /// Acts only when other is a MaterialLayerData. _isVisible is written directly, so no
        /// isVisible change notification is raised. Each region is rebuilt through the
        /// MaterialRegionData copy constructor against this layer's StagedProject, so the copy and
        /// the source share no region objects.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (other is MaterialLayerData md)
            {
                _materialPropertyID = md._materialPropertyID;
                _isVisible = md.isVisible;
                isGroupedLayer = md.isGroupedLayer;
                regionList.Clear();
                foreach (var r in md.regionList)
                {
                    regionList.Add(new MaterialRegionData(r, StagedProject));
                }
            }
        }
        public override object Clone()
        {
            return new MaterialLayerData(this, StagedProject);
        }

        #endregion

        #region Serialization
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // Each Item call passes the current value as its default, so a key that is absent from
            // the file keeps what the constructor set.
            _materialPropertyID = xData.Item("_materialPropertyID", _materialPropertyID);
            _isVisible = xData.Item("_isVisible", _isVisible);
            isGroupedLayer = xData.Item("isGroupedLayer", isGroupedLayer);
            regionList.Clear();
            // numRegions only presizes the list. The regions actually loaded are the child
            // elements of layerRegions, read in document order, and the list stays empty when that
            // element is missing.
            var numr = xData.Item("numRegions", 0);
            regionList.Capacity = numr;
            var elist = xData.ObjectElement("layerRegions");
            if (elist != null)
            {
                foreach (var e in elist.ObjectElements())
                {
                    MaterialRegionData regionData = new MaterialRegionData(StagedProject);
                    regionData.fromXML(e, xDoc);
                    regionList.Add(regionData);
                }
            }
        }
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("_materialPropertyID", _materialPropertyID);
            xData.Item("_isVisible", _isVisible);
            xData.Item("isGroupedLayer", isGroupedLayer);
            var numr = regionList.Count;
            xData.Item("numRegions", numr);
            // Regions are written as layerRegion0, layerRegion1 and so on; fromXML reads the
            // children in order and does not use these names.
            var elist = new XObjectElement("layerRegions", typeof(List<MaterialRegionData>));
            for (int i = 0; i < numr; i++)
            {
                elist.Add(regionList[i].toXML(new XObjectElement(string.Format("layerRegion{0}", i), regionList[i].GetType()), xDoc));
            }
            xData.Add(elist);
            return xData;
        }
        #endregion

        #region Functional
        /// <summary>
        /// Grows rect to cover every point of every region's polygons; a layer with no regions
        /// leaves rect as it was passed.
        /// </summary>
        public void GetExtents(LORRAVIA2DRect rect)
        {
            for(int i = 0; i < regionList.Count; i++)
            {
                regionList[i].GetExtents(rect);
            }
        }
        #endregion

        #region Public Properties
        private string _materialPropertyID { get; set; }
        [DisplayProperty("Material Property", "materialProperty"), PropertyDataProperty("", true), ResettingProperty]
        public MaterialData materialProperty
        {
            // Returns null when no library entry has the stored ID or when the matching entry is
            // not a MaterialData; setting null clears the ID.
            get => (StagedProject as Rocfall3Project).PropertyLibrary.FirstOrDefault(i => _materialPropertyID == i.ID) as MaterialData;
            set => _materialPropertyID = value?.ID;
        }
        private bool _isVisible = true;
        public bool isVisible
        {
            get => _isVisible;
            set
            {
                // The notification is raised on every set, even when the value does not change.
                _isVisible = value;
                RaisePropertyChanged("isVisible");
            }
        }

        public bool isGroupedLayer { get; set; }
        #endregion

        /// <summary>
        /// The grid shows the layer's name and the material it is made of.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            tree.AddNodeToRoot(nameof(materialProperty));
            return tree;
        }
    }
}
