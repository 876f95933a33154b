/*
 * Describes one lining element by its layer, normal, connected element, install and remove stages,
 * and three node-ID lists, with -1 marking an unassigned slot. Fields are read and written in a
 * fixed order. IsComplete reports whether every unjointed slot has been filled. The copy
 * constructor keeps the same uID but gets its own lists, normal and stages. Both readers branch on
 * a file version to decide which trailing fields are present, and fill in defaults for older
 * streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using devDept.Geometry;

namespace LORRAVIA
{
    public class LinerElement: ILiningElement
    {
        /// <summary>
        /// Set only by the project constructor; both readers look up stored stage UIDs in
        /// proj.Stages.
        /// </summary>
        private IStagedProject proj;

        public string uID { get; private set; }
        public int eID { get; set; }

        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        public List<int> nIDs { get; set; }

        public List<int> nIDs_internal { get; private set; }

        /// <summary>
        /// Assigns the caller's list itself rather than a copy, so later changes to that list show
        /// through here.
        /// </summary>
        public void OverrideNIDsInternal(List<int> nids)
        {
            nIDs_internal = nids;
        }

        public int layer { get; private set; }

        public Vector3D normal { get; private set; }
        public int eID_cxn { get; private set; }
        public int subEntityIdx { get; private set; }

        public bool after_interface { get; private set; }

        public bool isOnSolid { get; private set; }

        public List<int> nIDs_unjointed { get; private set; }

        public LinerElement(List<int> _nids, int _layer, int _eID_cxn, Stage _install_stage, Stage _remove_stage, int sub_idx, Vector3D _normal, bool _after_interface, bool _isOnSolid, List<int> _nids_uj)
        {
            this.uID = Guid.NewGuid().ToString();
            this.eID = -1;
            // For an element after the interface, the outward node IDs start as -1 while
            // nIDs_internal keeps the given IDs. Example: _nids [4, 7, 9] gives nIDs [-1, -1, -1]
            // and nIDs_internal [4, 7, 9]; otherwise both lists are copies of [4, 7, 9].
            this.nIDs = _after_interface ? Enumerable.Repeat(-1, _nids.Count).ToList() : new List<int>(_nids);
            this.nIDs_internal = new List<int>(_nids);
            this.layer = _layer;
            this.normal = _normal;
            this.eID_cxn = _eID_cxn;
            this.install_stage = _install_stage;
            this.remove_stage = _remove_stage;
            this.subEntityIdx = sub_idx;
            this.after_interface = _after_interface;
            this.isOnSolid = _isOnSolid;
            // The unjointed list is stored as passed, not copied.
            this.nIDs_unjointed = _nids_uj;
        }

        /// <summary>
        /// Keeps the source uID, so the copy and the original share an identity, while the lists,
        /// normal and stages are new objects. Editing the copy's lists therefore leaves the source
        /// unchanged.
        /// </summary>
        public LinerElement(LinerElement l)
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
            this.after_interface = l.after_interface;
            this.isOnSolid = l.isOnSolid;
            this.nIDs_unjointed = new List<int>(l.nIDs_unjointed);
        }

        public LinerElement(IStagedProject _proj)
        {
            proj = _proj;
        }

        /// <summary>
        /// Stream order: uID, eID, both stage UIDs, nIDs, layer, eID_cxn, subEntityIdx, normal X Y
        /// Z, after_interface, nIDs_internal, isOnSolid, then nIDs_unjointed. Each list is written
        /// as its count followed by its values, and the hierarchical reader expects exactly this
        /// sequence.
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
            shObject.Write(this.layer);
            shObject.Write(this.eID_cxn);
            shObject.Write(this.subEntityIdx);
            shObject.Write(this.normal.X);
            shObject.Write(this.normal.Y);
            shObject.Write(this.normal.Z);
            shObject.Write(after_interface);
            shObject.Write(nIDs_internal.Count);
            foreach (int nid in nIDs_internal)
            {
                shObject.Write(nid);
            }
            shObject.Write(isOnSolid);
            shObject.Write(nIDs_unjointed.Count);
            foreach (int nidj in nIDs_unjointed)
            {
                shObject.Write(nidj);
            }
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The document's file version decides below whether an nIDs_unjointed list is present
            // in the stream.
            double ver = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            this.uID = shObject.ReadString();
            this.eID = shObject.ReadInt32();

            var install_stage_id = shObject.ReadString();
            var remove_stage_id = shObject.ReadString();
            // Sentinel stages are matched by UID first. Otherwise Enumerable.Single requires
            // exactly one project stage with that UID and throws on none or several, unlike the
            // Find lookups used by the bolt classes.
            if (install_stage_id == Stage.AFTER_LAST.UID)
                this.install_stage = Stage.AFTER_LAST;
            else if (install_stage_id == Stage.BEFORE_FIRST.UID)
                this.install_stage = Stage.BEFORE_FIRST;
            else
                this.install_stage = this.proj.Stages.Single(s => s.UID == install_stage_id);

            if (remove_stage_id == Stage.BEFORE_FIRST.UID)
                this.remove_stage = Stage.BEFORE_FIRST;
            else if (remove_stage_id == Stage.AFTER_LAST.UID)
                this.remove_stage = Stage.AFTER_LAST;
            else
                this.remove_stage = this.proj.Stages.Single(s => s.UID == remove_stage_id);

            int nNodes = shObject.ReadInt32();
            this.nIDs = new List<int>(nNodes);
            for (int n = 0; n < nNodes; n++)
            {
                int nid = shObject.ReadInt32();
                this.nIDs.Add(nid);
            }
            // Scalars and the normal follow the nIDs list in the same order toSerialObject wrote
            // them.
            this.layer = shObject.ReadInt32();
            this.eID_cxn = shObject.ReadInt32();
            this.subEntityIdx = shObject.ReadInt32();
            double x = shObject.ReadDouble();
            double y = shObject.ReadDouble();
            double z = shObject.ReadDouble();

            this.normal = new Vector3D(x, y, z);
            this.after_interface = shObject.ReadBoolean();
            int nNodesi = shObject.ReadInt32();
            this.nIDs_internal = new List<int>(nNodesi);
            for (int n = 0; n < nNodesi; n++)
            {
                int nid = shObject.ReadInt32();
                this.nIDs_internal.Add(nid);
            }
            isOnSolid = shObject.ReadBoolean();
            this.nIDs_unjointed = new List<int>(nNodes);
            // Files at version 2.013 or later carry nIDs_unjointed. For older files every slot is
            // set to -1, one per entry in nIDs, so IsComplete reports false unless nIDs is empty.
            if(2.013<=ver)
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
        }
        /// <summary>
        /// The binary layout matches toSerialObject up to after_interface. nIDs_internal and
        /// isOnSolid follow only from version 2.009, and no unjointed list is read.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            this.uID = reader.ReadString();
            this.eID = reader.ReadInt32();
            var install_stage_id = reader.ReadString();
            var remove_stage_id = reader.ReadString();
            if (install_stage_id == Stage.AFTER_LAST.UID)
                this.install_stage = Stage.AFTER_LAST;
            else if (install_stage_id == Stage.BEFORE_FIRST.UID)
                this.install_stage = Stage.BEFORE_FIRST;
            else
                this.install_stage = this.proj.Stages.Single(s => s.UID == install_stage_id);

            // Same stage resolution as the hierarchical reader, including the Single lookup that
            // throws unless exactly one stage matches.
            if (remove_stage_id == Stage.BEFORE_FIRST.UID)
                this.remove_stage = Stage.BEFORE_FIRST;
            else if (remove_stage_id == Stage.AFTER_LAST.UID)
                this.remove_stage = Stage.AFTER_LAST;
            else
                this.remove_stage = this.proj.Stages.Single(s => s.UID == remove_stage_id);

            int nNodes = reader.ReadInt32();
            this.nIDs = new List<int>(nNodes);
            for (int n = 0; n < nNodes; ++n)
            {
                int nid = reader.ReadInt32();
                this.nIDs.Add(nid);
            }
            this.layer = reader.ReadInt32();
            this.eID_cxn = reader.ReadInt32();
            this.subEntityIdx = reader.ReadInt32();
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            double z = reader.ReadDouble();

            this.normal = new Vector3D(x, y, z);
            this.after_interface = reader.ReadBoolean();

            // Default for streams older than 2.009: nIDs_internal copies nIDs, and isOnSolid keeps
            // its default of false. Example: at version 2.005 both lists end up equal.
            this.nIDs_internal = new List<int>(this.nIDs);
            if (2.009 <= version)
            {
                int nNodesi = reader.ReadInt32();
                this.nIDs_internal = new List<int>(nNodesi);
                for (int n = 0; n < nNodesi; n++)
                {
                    int nid = reader.ReadInt32();
                    this.nIDs_internal.Add(nid);
                }
                this.isOnSolid = reader.ReadBoolean();
            }


            // On this path nIDs_unjointed is always rebuilt from nIDs, so its -1 slots are exactly
            // those of nIDs.
            this.nIDs_unjointed = new List<int>(this.nIDs);
        }

        /// <summary>
        /// True when every unjointed node ID is 0 or more, that is, none is still -1; an empty list
        /// gives true because All holds vacuously.
        /// </summary>
        public bool IsComplete()
        {
            return nIDs_unjointed.All(n => n >= 0);
        }

    }
}
