using MathNet.Numerics.LinearAlgebra.Double;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;
using Tooler;
using System.Drawing;

namespace DFN3DModel
{
    /// <summary>
    /// Model class for imported DFN data
    /// </summary>
    public class ImportDFNModel : DFNModel
    {
        /// <summary>
        /// Getter for filename
        /// </summary>
        public string FileName { get; set; } = "<unknown>";
        /// <summary>
        /// Default constructor - avoids use of "new" in the GUI
        /// </summary> 
        public ImportDFNModel(DFNSetModel parent, string name) : base(parent, name, "ImportedModel")
        {

        }
        ///<summary>
        /// Create an instance from imported geometrical content
        /// </summary>
        /// <param name="parent">The DFN model set to which this DFN will be connected to</param>
        /// <param name="name">Informative label applied to the DFN in the UI</param>
        /// <param name="geometry">Input Eyeshot geometric content</param>
        /// <param name="blocks">Eyeshot blocks and their references</param>
        /// <param name="num_joints">Number of joints in the DFN</param>
        /// <param name="propID">DFN property identifier</param>
        /// <param name="propColour">Colour applied to the geometry</param>
        public ImportDFNModel(DFNSetModel parent, string name, IList<devDept.Eyeshot.Entities.Entity> geometry, IDictionary<devDept.Eyeshot.Block, devDept.Eyeshot.Entities.BlockReference> blocks, int num_joints, string propID, Color propColour) : base(parent, name, "ImportedModel")
        {
            DFNPropertyID = propID;
            _NumberOfJoints = num_joints;
            _PropertyColor = propColour;
            _Geometry = geometry;
            // The box corners are computed from the geometry just assigned.
            UpdateBoxCorners();
            UpdateProperties();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public ImportDFNModel(DFNSetModel parent, ImportDFNModel d) : this(parent, d.Name)
        {
            CloneData(d);
        }
        /// <summary>
        /// Copy constructor with a new identifier
        /// </summary>
        public ImportDFNModel(DFNSetModel parent, ImportDFNModel d, string id) : this(parent, d)
        {
            ID = id;
        }
        /// <summary>
        /// Get/set flag wether nearby DFNs should preserve properties
        /// </summary>
        public bool PreserveFeatures { get; set; }

        /// <summary>
        /// Method to set the property
        /// </summary>
        public override void UpdateProperties()
        {
            // The colour is assigned to each entity even though the colour method is set to
            // byLayer, so the entity colour shows only where Eyeshot uses it.
            foreach (var e in this.Geometry)
            {
                e.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                e.Color = this._PropertyColor;
            }
        }

        /// <summary>
        /// Method to clone this model
        /// </summary>
        public override object Clone(DFNSetModel parent_model)
        {
            ImportDFNModel m = new ImportDFNModel(parent_model, Name);
            m.CloneData(this);
            return m;
        }
        /// <summary>
        /// Method to clone serialised data
        /// </summary>
        protected override void CloneData(ToolData other)
        {
            // A source of any other type is ignored entirely, including the base-class data.
            if (!(other is ImportDFNModel))
                return;
            base.CloneData(other);
            ImportDFNModel i = other as ImportDFNModel;
            PreserveFeatures = i.PreserveFeatures;
            FileName = i.FileName;
        }

        /// <summary>
        /// Read data from XML format
        /// </summary>
        /// <param name="xData">XML data element to read from</param>
        /// <param name="xDoc">Document in which the XML element resides</param>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Base data is read first, and missing items keep their current values rather than
            // being reset.
            base.fromXML(xData, xDoc);
            PreserveFeatures = xData.Item("PreserveFeatures", PreserveFeatures);
            FileName = xData.Item("FileName", FileName);
        }
        /// <summary>
        /// Write to an XML container
        /// </summary>
        /// <param name="xData">Containing XML data</param>
        /// <param name="xDoc">Document in which the element is to reside/metadata to reference</param>
        /// <returns>The newly added XElement</returns>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The base class writes its data first, and the two extra items are appended to the
            // same element that fromXML reads.
            base.toXML(xData, xDoc);
            xData.Item("PreserveFeatures", PreserveFeatures);
            xData.Item("FileName", FileName);
            return xData;
        }
    }
    
}
