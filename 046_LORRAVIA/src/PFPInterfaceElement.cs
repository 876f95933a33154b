/*
 * Models an interface element attached to a PFP element, either as an INDIVIDUAL interface
 * covering all of the element's nodes or as a SPRING at one node picked by spring_location. The
 * element ID of the interface itself is kept separately. Stages, pID, e_cxn and the PFP element's
 * own eID are all read through to the wrapped PFPElement, so only its uID, this eID, length, type
 * and spring location are serialised. The wrapped element is resolved by uID on read, so it must
 * already be registered.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    public class PFPInterfaceElement : IPFPElement
    {
        /// <summary>
        /// Any value other than INDIVIDUAL takes the spring branch in nodes and nIDs.
        /// </summary>
        public enum PFPInterfaceType { INDIVIDUAL, SPRING };
        public enum PFPSpringLocation { BEGIN, MID, END };
        public PFPInterfaceType type { get; private set; }
        /// <summary>
        /// Public and writable after construction. It changes which node a SPRING element reports.
        /// </summary>
        public PFPSpringLocation spring_location = PFPSpringLocation.BEGIN;

        private PFPElement pfp_element;

        public int pID { get { return this.pfp_element.pID; } }
        public List<int> e_cxn { get { return this.pfp_element.e_cxn; } }
        public List<Point3D> nodes
        {
            get
            {
                switch (this.type)
                {
                    case PFPInterfaceType.INDIVIDUAL:
                        // Returns the PFP element's own list, not a copy, so edits through this
                        // list change the wrapped element.
                        return this.pfp_element.nodes;
                    default:
                        // A SPRING element reports a new one-item list holding a single node
                        // chosen by spring_location.
                        switch (this.spring_location)
                        {
                            case PFPSpringLocation.BEGIN:
                                return new List<Point3D> { this.pfp_element.nodes.First() };
                            case PFPSpringLocation.MID:
                                return new List<Point3D> { this.pfp_element.nodes.Last() };
                            default:
                                // This branch indexes position 1, so the PFP element needs at
                                // least two nodes.
                                return new List<Point3D> { this.pfp_element.nodes[1] };
                        }
                }

            }
        }
        public List<int> nIDs
        {
            get
            {
                switch (this.type)
                {
                    case PFPInterfaceType.INDIVIDUAL:
                        // As with nodes, this is the wrapped element's list itself, so IDs
                        // assigned through it land on the PFP element.
                        return this.pfp_element.nIDs;
                    default:
                        switch (this.spring_location)
                        {
                            case PFPSpringLocation.BEGIN:
                                return new List<int> { this.pfp_element.nIDs.First() };
                            case PFPSpringLocation.MID:
                                return new List<int> { this.pfp_element.nIDs.Last() };
                            default:
                                return new List<int> { this.pfp_element.nIDs[1] };
                        }
                }

            }
        }
        public int eID { get; set; }
        /// <summary>
        /// Distinct from eID: this is the wrapped PFP element's ID, while eID belongs to the
        /// interface.
        /// </summary>
        public int pfp_element_eID { get { return this.pfp_element.eID; } }
        public double length { get; private set; }

        /// <summary>
        /// Stages are not stored here. They always mirror the wrapped element, and that is why the
        /// serialisation writes none.
        /// </summary>
        public Stage install_stage { get { return this.pfp_element.install_stage; } }
        public Stage remove_stage { get { return this.pfp_element.remove_stage; } }

        /// <summary>
        /// length defaults to -1 when the caller gives none, and it is written and read back
        /// unchanged.
        /// </summary>
        public PFPInterfaceElement(PFPElement p, PFPInterfaceType _type, double _length = -1, PFPSpringLocation _spring_location = PFPSpringLocation.BEGIN)
        {
            this.eID = -1;
            this.pfp_element = p;
            this.type = _type;
            this.length = _length;
            this.spring_location = _spring_location;
        }

        #region Serialisation

        private IStagedProject proj;

        public PFPInterfaceElement(IStagedProject _proj)
        {
            this.proj = _proj;
        }

        /// <summary>
        /// Layout: PFP uID, eID, length, type as int, spring location as int.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.pfp_element.uID);
            shObject.Write(this.eID);
            shObject.Write(this.length);
            shObject.Write((int)this.type);
            shObject.Write((int)this.spring_location);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            var pfellUID = shObject.ReadString();
            // An unresolved uID still reads the rest of the record but leaves pfp_element null, so
            // later property access throws.
            object pfpObject;
            shDoc.ArbitraryData.TryGetValue(pfellUID, out pfpObject);

            this.pfp_element = pfpObject as PFPElement;
            this.eID = shObject.ReadInt32();
            this.length = shObject.ReadDouble();
            this.type = (PFPInterfaceType)shObject.ReadInt32();
            this.spring_location = (PFPSpringLocation)shObject.ReadInt32();
        }
        /// <summary>
        /// Same layout as the overload above. The uID is resolved in the dictionary that
        /// PFPElement's BinaryReader overload fills.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToPFPElement)
        {
            var pfellUID = reader.ReadString();
            object pfpObject;
            uidToPFPElement.TryGetValue(pfellUID, out pfpObject);

            this.pfp_element = pfpObject as PFPElement;
            this.eID = reader.ReadInt32();
            this.length = reader.ReadDouble();
            this.type = (PFPInterfaceType)reader.ReadInt32();
            this.spring_location = (PFPSpringLocation)reader.ReadInt32();
        }

        #endregion
    }
}
