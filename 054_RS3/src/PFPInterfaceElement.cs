/*
 * Wraps one PFPElement as an interface element of one of two types. INDIVIDUAL exposes all of the
 * parent's nodes and node IDs, while SPRING exposes a single node chosen by spring_location.
 * Stages, pID and connectivity all come from the parent, so only eID, length, type and spring
 * location are stored. Serialization writes the parent's uID, and loading looks it up in the table
 * that PFPElement.fromSerialObject fills.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

namespace RS3 {
    public class PFPInterfaceElement : IPFPElement {
        IStagedProject proj;
        public enum PFPInterfaceType { INDIVIDUAL, SPRING }
        public enum PFPSpringLocation { BEGIN, MID, END }
        public PFPInterfaceType type { get; private set; }
        
        PFPElement pfp_element;
        public int pID { get { return pfp_element.pID; } }
        public int eID { get; set; }
        public Stage install_stage { get { return pfp_element.install_stage; } }
        public Stage remove_stage { get { return pfp_element.remove_stage; } }
        public List<int> e_cxn { get { return pfp_element.e_cxn; } }
        /// <summary>
        /// For SPRING, BEGIN picks the parent's first node, MID its last node and END the node at
        /// index 1; with parent nodes [a, b, c] these give [a], [c] and [b]. END needs at least two
        /// nodes. INDIVIDUAL returns the parent's own list, so edits to it change the parent.
        /// </summary>
        public List<Point3D> nodes { get {
                if (type == PFPInterfaceType.SPRING) {
                    if (spring_location == PFPSpringLocation.BEGIN)
                        return new List<Point3D>(1) { pfp_element.nodes.First() };
                    else if (spring_location == PFPSpringLocation.MID)
                        return new List<Point3D>(1) { pfp_element.nodes.Last() };
                    else
                        return new List<Point3D>(1) { pfp_element.nodes[1] };
                } else
                    return pfp_element.nodes;
            }
        }
        /// <summary>
        /// Applies the same BEGIN, MID and END choice as nodes to the parent's nIDs, so a spring
        /// node and its ID come from the same index as long as the parent's two lists line up.
        /// </summary>
        public List<int> nIDs {
            get {
                if (type == PFPInterfaceType.SPRING) {
                    if (spring_location == PFPSpringLocation.BEGIN)
                        return new List<int>(1) { pfp_element.nIDs.First() };
                    else if (spring_location == PFPSpringLocation.MID)
                        return new List<int>(1) { pfp_element.nIDs.Last() };
                    else
                        return new List<int>(1) { pfp_element.nIDs[1] };
                } else
                    return pfp_element.nIDs;
            }
        }

        public int pfp_element_eID { get { return pfp_element.eID; } }
        public double length { get; private set; }
        public PFPSpringLocation spring_location;

        /// <summary>
        /// length defaults to -1 and spring_location to BEGIN when not given. For INDIVIDUAL the
        /// location is stored but not used by nodes or nIDs.
        /// </summary>
        public PFPInterfaceElement(PFPElement p, PFPInterfaceType _type, double _length = -1, PFPSpringLocation _spring_location = PFPSpringLocation.BEGIN) {
            eID = -1;
            pfp_element = p;
            type = _type;
            length = _length;
            spring_location = _spring_location;
        }

        public PFPInterfaceElement(IStagedProject _proj) {
            proj = _proj;
        }

        /// <summary>
        /// Record layout: parent uID, eID, length, type as int, then spring_location as int; both
        /// readers follow this order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            shObject.Write(pfp_element.uID);
            shObject.Write(eID);
            shObject.Write(length);
            shObject.Write((int)type);
            shObject.Write((int)spring_location);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            string pfp_element_uID = shObject.ReadString();
            // If the parent uID is unknown, pfp_element stays unset but the remaining fields are
            // still read, so the rest of this object's record is not left in the stream.
            shDoc.ArbitraryData.TryGetValue(pfp_element_uID, out object pfpObject);
            pfp_element = pfpObject as PFPElement;
            eID = shObject.ReadInt32();
            length = shObject.ReadDouble();
            type = (PFPInterfaceType)shObject.ReadInt32();
            spring_location = (PFPSpringLocation)shObject.ReadInt32();
        }

        /// <summary>
        /// Reads the same fields in the same order as the overload above, but from a BinaryReader,
        /// and finds the parent through the caller's uID dictionary.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToPFPElement) {
            string pfp_element_uID = reader.ReadString();
            uidToPFPElement.TryGetValue(pfp_element_uID, out object pfpObject);
            pfp_element = pfpObject as PFPElement;
            eID = reader.ReadInt32();
            length = reader.ReadDouble();
            type = (PFPInterfaceType)reader.ReadInt32();
            spring_location = (PFPSpringLocation)reader.ReadInt32();
        }
    }
}
