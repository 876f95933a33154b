using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A warpper class for an element of 
    /// the Discharge Section geometry node + placed in the element (which intersects it)
    /// </summary>
    public class DischargeSectionInElement : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Gets the uid of the <see cref="DischargeSectionGeometryNode"/> class
        /// </summary>
        /// <value>
        /// The u identifier.
        /// </value>
        public string uID { get; private set; }

        /// <summary>
        /// Gets the section identifier.
        /// </summary>
        /// <value>
        /// The section identifier.
        /// </value>
        public int sectionID { get; private set; }

        /// <summary>
        /// Gets the element ids for when the surface element touches
        /// m
        /// </summary>
        /// <value>
        /// The element identifier.
        /// </value>
        public IList<int> eID { get; private set; }

        /// <summary>
        /// Gets the plane equation of the plane.
        /// </summary>
        /// <value>
        /// The plane.
        /// </value>
        public devDept.Geometry.PlaneEquation plane { get; private set; }

        /// <summary>
        /// Gets the area ratio between the area of the discharge section element
        /// to the area of the mesh element participating in computation.
        /// </summary>
        /// <value>
        /// The area ratio.
        /// </value>
        public double areaRatio { get; private set; }

        public DischargeSectionInElement(string uid, int sectionID, IList<int> eid, devDept.Geometry.PlaneEquation plane, double areaRatio)
        {
            this.uID = uid;
            this.sectionID = sectionID;
            this.eID = eid;
            this.plane = plane;
            this.areaRatio = areaRatio;
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public DischargeSectionInElement()
        {
            
        }

        /// <summary>
        /// Collapse object's important state to a sequence of doubles.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(uID);
            shObject.Write(sectionID);
            shObject.Write(eID.Count);
            foreach (int el in eID)
            {
                shObject.Write(el);
            }
            // The plane is stored as its four coefficients; reading rebuilds it in the same X, Y,
            // Z, D order.
            shObject.Write(plane.X);
            shObject.Write(plane.Y);
            shObject.Write(plane.Z);
            shObject.Write(plane.D);
            shObject.Write(areaRatio);
            return shObject;
        }

        /// <summary>
        /// Reconstitute object's important state from a sequence of doubles.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The element list format depends on the file's MESHER3D_FILE_VERSION: before 3.01
            // each section held a single element ID.
            double version = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            this.uID = shObject.ReadString();
            this.sectionID = shObject.ReadInt32();

            if (version < 3.01)
            {
                this.eID = new List<int>() { shObject.ReadInt32() };
            }
            else
            {
                this.eID = new List<int>();
                int el_count = shObject.ReadInt32();
                for (int i = 0; i < el_count; i++)
                {
                    this.eID.Add(shObject.ReadInt32());
                }
            }

            double a = shObject.ReadDouble();
            double b = shObject.ReadDouble();
            double c = shObject.ReadDouble();
            double d = shObject.ReadDouble();

            this.plane = new devDept.Geometry.PlaneEquation(a, b, c, d);
            this.areaRatio = shObject.ReadDouble();
        }

        /// <summary>
        /// Reconstitute object's important state from a binary reader
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            this.uID = reader.ReadString();
            this.sectionID = reader.ReadInt32();
            // The older binary format always held one element ID per section.
            this.eID = new List<int>() { reader.ReadInt32() };
            double a = reader.ReadDouble();
            double b = reader.ReadDouble();
            double c = reader.ReadDouble();
            double d = reader.ReadDouble();
            this.plane = new devDept.Geometry.PlaneEquation(a,b,c,d);
            this.areaRatio = reader.ReadDouble();
        }
    }  
}
