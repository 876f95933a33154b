/*
 * Pairs a bolt element with an interface element and a grout install stage of its own. Staging,
 * connections, nodes and node ids are not stored here but read through the wrapped BoltElement on
 * each access. Serialization writes only the bolt uID, eID and the grout stage UID, and both
 * readers take these three fields back in that order, resolving the bolt through a uID lookup and
 * the stage through the sentinels and then the project.
 */
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class BoltInterfaceElement : IBoltElement
    {

        public int bID => bolt_element.bID;
        public int eID { get; set; }
        public LORRAVIA.Stage install_stage { get { return bolt_element.install_stage; } }
        public LORRAVIA.Stage remove_stage { get { return bolt_element.remove_stage; } }
        public List<int> e_cxn { get { return bolt_element.e_cxn; } }

        /// <summary>
        /// Forwards straight to the bolt's nodes, unlike BoltCrossingElement, which builds a
        /// one-element list.
        /// </summary>
        public List<devDept.Geometry.Point3D> nodes { get { return bolt_element.nodes; } }
        public List<int> nIDs { get { return bolt_element.nIDs; } }
        public int bolt_element_eID { get { return bolt_element.eID; } }

        public LORRAVIA.Stage install_grout_stage { get; private set; }

        /// <summary>
        /// A null grout stage falls back to the bolt's install stage, and b is then dereferenced,
        /// so it must not be null in that case.
        /// </summary>
        public BoltInterfaceElement(BoltElement b, LORRAVIA.Stage _install_grout_stage = null)
        {
            eID = -1;
            bolt_element = b;
            install_grout_stage = _install_grout_stage==null? b.install_stage: _install_grout_stage;
        }

        /// <summary>
        /// Leaves bolt_element and the grout stage unset until a fromSerialObject call fills them;
        /// proj is needed there for stage lookups.
        /// </summary>
        public BoltInterfaceElement(LORRAVIA.IStagedProject _proj)
        {
            proj = _proj;

        }

        private LORRAVIA.IStagedProject proj;
        private BoltElement bolt_element;

        public LORRAVIA.SerialHierarchicalObjectElement toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(bolt_element.uID);
            shObject.Write(eID);
            // Must stay third, after eID, to match both readers.
            shObject.Write(install_grout_stage.UID);
            return shObject;
        }

        public void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            string boltElement_uid = shObject.ReadString();
            // An unknown bolt uID leaves bolt_element unset; the remaining fields are still read.
            shDoc.ArbitraryData.TryGetValue(boltElement_uid, out object boltObject);
            
            bolt_element = boltObject as BoltElement;
            eID = shObject.ReadInt32();
            string install_stage_id = shObject.ReadString();
            // A UID that is neither sentinel nor a project stage leaves install_grout_stage null.
            install_grout_stage = (install_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                    LORRAVIA.Stage.BEFORE_FIRST :
                                    (install_stage_id == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                        LORRAVIA.Stage.AFTER_LAST :
                                        proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == install_stage_id);
        }

        /// <summary>
        /// Same layout as the hierarchical reader; version is not used, and a uID missing from
        /// uidToBoltElement leaves bolt_element null.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToBoltElement)
        {
            string boltElement_uid = reader.ReadString();
            uidToBoltElement.TryGetValue(boltElement_uid, out object boltObject);

            bolt_element = boltObject as BoltElement;
            eID = reader.ReadInt32();
            string install_stage_id = reader.ReadString();
            install_grout_stage = (install_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                    LORRAVIA.Stage.BEFORE_FIRST :
                                    (install_stage_id == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                        LORRAVIA.Stage.AFTER_LAST :
                                        proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == install_stage_id);

        }
    }
}
