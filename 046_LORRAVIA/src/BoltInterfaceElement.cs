/*
 * Wraps a BoltElement and exposes its ID, stages, connections and nodes by delegation, adding only
 * its own element ID and a grout install stage. Serialising stores just the bolt's uID, so reading
 * restores the link from the uID dictionary that the BoltElement readers fill. The project
 * constructor leaves the wrapped bolt unset until one of the readers runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;


namespace LORRAVIA
{
    public class BoltInterfaceElement: IBoltElement
    {
        private IStagedProject proj;
        private BoltElement bolt_element;
        /// <summary>
        /// Delegating getters like this one read from the wrapped bolt each time, so they reflect
        /// later changes to that bolt.
        /// </summary>
        public int bID { get { return bolt_element.bID; } }

        public int eID { get; set; }

        public Stage install_grout_stage { get; private set; }
        public Stage install_stage { get { return bolt_element.install_stage; } }
        public Stage remove_stage { get { return bolt_element.remove_stage; } }

        public List<int> e_cxn { get { return bolt_element.e_cxn; } }
        public List<Point3D> nodes { get { return bolt_element.nodes; } }
        public List<int> nIDs { get { return bolt_element.nIDs; } }

        /// <summary>
        /// The wrapped bolt's element ID, kept separate from this interface's own eID.
        /// </summary>
        public int bolt_element_eID { get { return bolt_element.eID; } }

        public BoltInterfaceElement(BoltElement b, Stage _install_grout_stage = null)
        {
            this.eID = -1;
            this.bolt_element = b;
            // With no grout stage given, grouting takes the bolt's install stage, so the interface
            // starts together with the bolt.
            install_grout_stage = _install_grout_stage == null ? b.install_stage : _install_grout_stage;
        }

        public BoltInterfaceElement(IStagedProject _proj)
        {
            proj = _proj;
        }

        /// <summary>
        /// Writes three fields: the bolt uID, this eID and the grout stage UID; both readers expect
        /// that order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.bolt_element.uID);
            shObject.Write(this.eID);
            shObject.Write(this.install_grout_stage.UID);
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            var uID = shObject.ReadString();
            // If the bolt is not registered yet, eID and the stage are still read so the stream
            // stays in step, but bolt_element stays null. Any later getter that goes through the
            // bolt would then throw.
            object boltObject;
            shDoc.ArbitraryData.TryGetValue(uID, out boltObject);
            this.bolt_element = boltObject as BoltElement;
            this.eID = shObject.ReadInt32();
            var install_stage_id = shObject.ReadString();
            // BEFORE_FIRST and AFTER_LAST are matched by UID first; otherwise List.Find yields
            // null if no project stage has that UID.
            this.install_grout_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                this.proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            
        }

        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> uidToBoltElement)
        {
            var uID = reader.ReadString();
            // In the binary format an unknown uID still reads the remaining fields, so the stream
            // stays in step; the bolt reference stays null.
            object boltObject;
            uidToBoltElement.TryGetValue(uID, out boltObject);
            this.bolt_element = boltObject as BoltElement;
            this.eID = reader.ReadInt32();

            var install_stage_id = reader.ReadString();
            // Same stage resolution as the hierarchical reader; version is not consulted.
            this.install_grout_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                this.proj.Stages.ToList().Find(s => s.UID == install_stage_id);
        }
    }
}
