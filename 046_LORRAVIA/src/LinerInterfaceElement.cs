/*
 * Describes one lining interface element with the same stage, layer, normal and node-ID fields as
 * LinerElement, plus flags for an end interface, an after-interface side and attachment to a void.
 * The new-element constructor always starts nIDs as -1 slots, while nIDs_internal keeps the given
 * IDs, and IsComplete checks the unjointed list. toSerialObject fixes the stream order. The
 * hierarchical reader adds fields according to the file version, with defaults for older files,
 * while the binary reader reads a shorter layout that ends at isEndInterface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using devDept.Geometry;

namespace LORRAVIA
{
    public class LinerInterfaceElement : ILiningElement
    {
        /// <summary>
        /// Set only by the project constructor; both readers need it to resolve stage UIDs.
        /// </summary>
        private IStagedProject proj;

        public string uID { get; private set; }
        public int eID { get; set; }

        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        public List<int> nIDs { get; set; }

        public List<int> nIDs_internal { get; private set; }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so the caller and this element share it.
        /// </summary>
        public void OverrideNIDsInternal(List<int> nids)
        {
            nIDs_internal = nids;
        }

        public int layer { get; private set; }

        public Vector3D normal { get; private set; }
        public int eID_cxn { get; private set; }
        public int subEntityIdx { get; private set; }

        /// <summary>
        /// The three flags are set by the full and copy constructors; a project-constructed element
        /// gets them only from a reader.
        /// </summary>
        public bool isEndInterface { get; private set; }

        public bool isAfterInterface { get; private set; }
        public bool isAttachedToVoid { get; private set; }

        public List<int> nIDs_unjointed { get; private set; }

        public LinerInterfaceElement(List<int> _nids, int _layer, int _eID_cxn, Stage _install_stage, Stage _remove_stage, int sub_idx, Vector3D _normal, bool _isEndInterface, bool _afterInterface, bool _isAttachedToVoid, List<int> _nids_uj)
        {
            this.uID = Guid.NewGuid().ToString();
            this.eID = -1;
            // Unlike LinerElement, outward IDs start unassigned whatever the flags are. Example:
            // _nids [2, 5] gives nIDs [-1, -1] and nIDs_internal [2, 5].
            this.nIDs = Enumerable.Repeat(-1, _nids.Count).ToList();
            this.nIDs_internal = new List<int>(_nids);
            this.layer = _layer;
            this.normal = _normal;
            this.eID_cxn = _eID_cxn;
            this.install_stage = _install_stage;
            this.remove_stage = _remove_stage;
            this.subEntityIdx = sub_idx;
            this.isEndInterface = _isEndInterface;
            this.isAfterInterface = _afterInterface;
            this.isAttachedToVoid = _isAttachedToVoid;
            this.nIDs_unjointed = _nids_uj;
        }

        /// <summary>
        /// Keeps the source uID and flags but builds new lists, normal and stage objects, so list
        /// edits on the copy do not reach the source.
        /// </summary>
        public LinerInterfaceElement(LinerInterfaceElement l)
        {
            this.uID = l.uID;
            this.eID = l.eID;
            this.nIDs = new List<int>(l.nIDs);
            this.nIDs_internal = new List<int>(l.nIDs_internal);
            this.layer = l.layer;
            this.normal = new Vector3D(l.normal.X, l.normal.Y, l.normal.Z);
            this.eID_cxn = l.eID_cxn;
            this.install_stage = new Stage(l.install_stage);
            this.remove_stage = new Stage(l.remove_stage);
            this.subEntityIdx = l.subEntityIdx;
            this.isEndInterface = l.isEndInterface;
            this.isAfterInterface = l.isAfterInterface;
            this.isAttachedToVoid = l.isAttachedToVoid;
            this.nIDs_unjointed = new List<int>(l.nIDs_unjointed);
        }

        public LinerInterfaceElement(IStagedProject _proj)
        {
            proj = _proj;
        }

        /// <summary>
        /// Stream order: uID, eID, both stage UIDs, nIDs, nIDs_internal, layer, eID_cxn,
        /// subEntityIdx, normal, isEndInterface, nIDs_unjointed, isAttachedToVoid,
        /// isAfterInterface. Here nIDs_internal follows nIDs directly, unlike in LinerElement, and
        /// both readers depend on this order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.uID);
            shObject.Write(this.eID);
            shObject.Write(install_stage.UID);
            shObject.Write(this.remove_stage.UID);
            shObject.Write(this.nIDs.Count);
            foreach (int nid in this.nIDs)
            {
                shObject.Write(nid);
            }
            shObject.Write(this.nIDs_internal.Count);
            foreach (int nid in this.nIDs_internal)
            {
                shObject.Write(nid);
            }
            shObject.Write(this.layer);
            shObject.Write(this.eID_cxn);
            shObject.Write(this.subEntityIdx);
            shObject.Write(this.normal.X);
            shObject.Write(this.normal.Y);
            shObject.Write(this.normal.Z);
            shObject.Write(this.isEndInterface);

            shObject.Write(nIDs_unjointed.Count);
            foreach(int nidj in nIDs_unjointed)
            {
                shObject.Write(nidj);
            }
            shObject.Write(isAttachedToVoid);
            shObject.Write(isAfterInterface);
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The document's file version decides which trailing fields exist in the stream.
            double ver = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            this.uID = shObject.ReadString();
            this.eID = shObject.ReadInt32();

            var install_stage_id = shObject.ReadString();
            var remove_stage_id = shObject.ReadString();

            // Sentinel stages are matched first; List.Find yields null when no project stage
            // carries the UID.
            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID? Stage.AFTER_LAST :
                this.proj.Stages.ToList().Find(s => s.UID == install_stage_id);

            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                this.proj.Stages.ToList().Find(s => s.UID == remove_stage_id);


            int nNodes = shObject.ReadInt32();
            this.nIDs = new List<int>(nNodes);
            for(int n = 0; n < nNodes; n++)
            {
                int nid = shObject.ReadInt32();
                this.nIDs.Add(nid);
            }
            // Read immediately after nIDs, matching this class's write order rather than
            // LinerElement's.
            int nNodesi = shObject.ReadInt32();
            this.nIDs_internal = new List<int>(nNodesi);
            for (int n = 0; n < nNodesi; n++)
            {
                int nid = shObject.ReadInt32();
                this.nIDs_internal.Add(nid);
            }
            this.layer = shObject.ReadInt32();
            this.eID_cxn = shObject.ReadInt32();
            this.subEntityIdx = shObject.ReadInt32();
            double x = shObject.ReadDouble();
            double y = shObject.ReadDouble();
            double z = shObject.ReadDouble();
            
            this.normal = new Vector3D(x, y, z);
            this.isEndInterface = shObject.ReadBoolean();
            this.nIDs_unjointed = new List<int>(nNodes);
            // From version 2.013 the unjointed list is read. Older files get one -1 per entry in
            // nIDs, which makes IsComplete false for any non-empty element.
            if (2.013 <= ver)
            {
                int nNodesu = shObject.ReadInt32();
                this.nIDs_unjointed = new List<int>(nNodesu);
                for (int n = 0; n < nNodesu; n++)
                {
                    int nid = shObject.ReadInt32();
                    this.nIDs_unjointed.Add(nid);
                }
            } 
            else
            {
                this.nIDs_unjointed = Enumerable.Repeat(-1, nNodes).ToList();
            }

            // The bound is strict: at exactly 3.001 the flag is not read and defaults to false.
            if(3.001 < ver)
            {
                isAttachedToVoid = shObject.ReadBoolean();
            }
            else
            {
                isAttachedToVoid = false;
            }

            // This bound is also strict, so files at 3.007 or earlier derive the flag from the
            // layer. Example: layer 0 gives true and layer 2 gives false.
            if (3.007 < ver)
            {
                isAfterInterface = shObject.ReadBoolean();
            }
            else
            {
                isAfterInterface = layer == 0;
            }
        }
        /// <summary>
        /// The binary layout stops after isEndInterface and version is not consulted. As a result,
        /// isAttachedToVoid and isAfterInterface keep their default of false, and nIDs_unjointed
        /// copies nIDs.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            this.uID = reader.ReadString();
            this.eID = reader.ReadInt32();

            var install_stage_id = reader.ReadString();
            var remove_stage_id = reader.ReadString();

            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                this.proj.Stages.ToList().Find(s => s.UID == install_stage_id);

            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                this.proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            int nNodes = reader.ReadInt32();
            this.nIDs = new List<int>(nNodes);
            for (int n = 0; n < nNodes; ++n)
            {
                int nid = reader.ReadInt32();
                this.nIDs.Add(nid);
            }

            int nNodesi = reader.ReadInt32();
            this.nIDs_internal = new List<int>(nNodesi);
            for (int n = 0; n < nNodesi; n++)
            {
                int nid = reader.ReadInt32();
                this.nIDs_internal.Add(nid);
            }
            this.layer = reader.ReadInt32();
            this.eID_cxn = reader.ReadInt32();
            this.subEntityIdx = reader.ReadInt32();
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            double z = reader.ReadDouble();

            this.normal = new Vector3D(x, y, z);
            this.isEndInterface = reader.ReadBoolean();
            this.nIDs_unjointed = new List<int>(this.nIDs);
        }

        /// <summary>
        /// True only when no unjointed node ID is negative, meaning every slot has been assigned;
        /// an empty list counts as complete.
        /// </summary>
        public bool IsComplete()
        {
            return nIDs_unjointed.All(n => n >= 0);
        }
    }
}
