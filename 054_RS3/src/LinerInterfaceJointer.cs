/*
 * Creates and tracks the extra joint nodes that split liner faces at interface layers, one set per
 * staging interval, and answers the mesh, analysis and graphics code that asks which joint IDs
 * stand in for a face's nodes at a given stage. ConstructInterfaces turns a liner's interface
 * layers into stage intervals, then for each face and interface layer it takes the solid side's
 * local joint IDs, reuses a joint node still active at that stage, or creates a new one from the
 * running jID counter. Results are kept per liner UID as a list of Interfacing records, while
 * rid2jn and nid2rid_void carry joint nodes and node replacements across intervals. Queries find
 * the single Interfacing active at a stage and read its maps; the serialization pair writes and
 * reads all of this in a fixed order and upgrades older file layouts on load. Clear resets the
 * counter and maps, and ConstructInterfaces only adds to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORRAVIA;
using Newtonsoft.Json.Linq;
using JointNode = LORRAVIA.SolidElementJointer.JointNode;

namespace RS3
{
    /// <summary>
    /// Holds joint-node state for every liner and persists it through
    /// ISerialHierarchicalConvertible; all stage ordering goes through the project's lessThan and
    /// lessThanOrEqual.
    /// </summary>
    internal class LinerInterfaceJointer : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Warning text from the latest operation; toSerialObject, fromSerialObject,
        /// ConstructInterfaces and Clear each reset it to empty, so it only reflects the most
        /// recent call.
        /// </summary>
        public string Log { get; private set; } = "";

        #region Fields
        /// <summary>
        /// Used for every stage comparison and to resolve stages from their UIDs when loading.
        /// </summary>
        IStagedProject project;
        /// <summary>
        /// Next joint ID to hand out; ConstructInterfaces uses the value and then increments it, so
        /// IDs keep rising across liners and intervals until Clear sets a new start.
        /// </summary>
        int jID = -1;
        /// <summary>
        /// Start value given to Clear, saved and restored alongside jID.
        /// </summary>
        int jID_init = -1;
        /// <summary>
        /// For a node without a solid neighbor, ConstructInterfaces stores the negated node ID with
        /// the interval's stages, e.g. node 57 on layer 2 gives (2,57) → (-57, in, rm); that
        /// negative ID then becomes the second part of the rid2jn key.
        /// </summary>
        Dictionary<ValueTuple<int, int>, Tuple<int, Stage, Stage>> nid2rid_void = new Dictionary<ValueTuple<int, int>, Tuple<int, Stage, Stage>>(); // Maps layer-ordered nID (vi) to interface node rID (vj) that replaced it
        /// <summary>
        /// Each list holds joint nodes for the same (layer, id) installed at different stages, and
        /// IsActiveJn and GetActiveJn pick one by stage; Interfacing records refer to these nodes
        /// only by uID, so this map has to be loaded first.
        /// </summary>
        Dictionary<ValueTuple<int, int>, IList<JointNode>> rid2jn = new Dictionary<ValueTuple<int, int>, IList<JointNode>>(); // Maps layer, rID to corresponding interface joint nodes
        /// <summary>
        /// List order is the order intervals were produced; GetSlaveNodeID and
        /// IsInterfacingChanging treat index 0 as the first interval and compare each entry with
        /// the one before it.
        /// </summary>
        Dictionary<string, List<Interfacing>> lnr_to_interfaces = new Dictionary<string, List<Interfacing>>();
        #endregion
        #region Methods
        /// <summary>
        /// LocalJID2SolidJointNode is taken from the solid jointer once, here; GetSlaveNodeID and
        /// GetNodeChangeID read it later, and Clear does not refresh it.
        /// </summary>
        public LinerInterfaceJointer(IStagedProject proj, StagedSolidJointer sJointer)
        {
            project = proj;
            LocalJID2SolidJointNode = sJointer.LocalJID2SolidJointNode();
        }

        /// <summary>
        /// Sets both the counter and its recorded start to jID_start and empties every map, so the
        /// next ConstructInterfaces calls build from scratch.
        /// </summary>
        public void Clear(int jID_start)
        {
            jID = jID_start;
            jID_init = jID_start;
            nid2rid_void.Clear();
            rid2jn.Clear();
            lnr_to_interfaces.Clear();
            Log = "";
        }

        #endregion
        #region ISerialHierarchicalConvertible
        // Serialization
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
      // The write order is jID, jID_init, nid2rid_void, rid2jn, then the interface lists, and it
      // has to match the newest branch of fromSerialObject field by field.
      Log = "";
      shObject.Write(jID);
            shObject.Write(jID_init);
            shObject.Write(nid2rid_void.Count);
            foreach (KeyValuePair<ValueTuple<int, int>, Tuple<int, Stage, Stage>> pair in nid2rid_void)
            {
                ValueTuple<int, int> ni = pair.Key;
                shObject.Write(ni.Item1);
                shObject.Write(ni.Item2);
                Tuple<int, Stage, Stage> ri = pair.Value;
                shObject.Write(ri.Item1);
                // Stages are written by UID; on load the BEFORE_FIRST and AFTER_LAST sentinels are
                // matched by UID before the project's stage list is searched.
                shObject.Write(ri.Item2.UID);
                shObject.Write(ri.Item3.UID);
            }

            shObject.Write(rid2jn.Count);
            foreach (KeyValuePair<ValueTuple<int, int>, IList<JointNode>> pair in rid2jn)
            {
                ValueTuple<int, int> lr = pair.Key;
                shObject.Write(lr.Item1);
                shObject.Write(lr.Item2);
                IList<JointNode> jn = pair.Value;
                // The count is read back only for files of version 3.007 or later; the older
                // branch expects exactly one node per key.
                shObject.Write(jn.Count);
                foreach (JointNode jni in jn)
                {
                    // The uID restored from this node data is what Interfacing entries use on load
                    // to find the same instance.
                    jni.toSerialObject(shObject, shDoc);
                }
            }

            // Save interface staging
            shObject.Write(lnr_to_interfaces.Count);
            foreach (KeyValuePair<string, List<Interfacing>> pair in lnr_to_interfaces)
            {
                string uid = pair.Key;
                IList<Interfacing> ifaces = pair.Value;
                shObject.Write(uid);
                shObject.Write(ifaces.Count);
                foreach (Interfacing itf in ifaces)
                {
                    // Interfacing writes only the uIDs of its joint nodes, which is why rid2jn is
                    // written before this block.
                    itf.toSerialObject(shObject, shDoc);
                }
            }

            return shObject;
        }
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Check version
            var version = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
			// Files older than 2.013 hold no counter values, so jID and jID_init keep whatever
			// they held before the load.
			Log = "";
			if (2.013 <= version)
            {
                jID = shObject.ReadInt32();
                jID_init = shObject.ReadInt32();
            }

            int len = shObject.ReadInt32();
            nid2rid_void = new Dictionary<ValueTuple<int, int>, Tuple<int, Stage, Stage>>(len);
            for (int k = 0; k < len; k++)
            {
                int layer = shObject.ReadInt32();
                int nid_old = shObject.ReadInt32();
                ValueTuple<int, int> ni = new ValueTuple<int, int>(layer, nid_old);
                int nid_new = shObject.ReadInt32();
                string in_stage_id = shObject.ReadString();
                string rm_stage_id = shObject.ReadString();
                // Sentinel stages are checked first; otherwise the project's stages are searched
                // by UID, and Find returns null when none matches, so the tuple can hold a null
                // stage.
                Stage in_stage = (in_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                    in_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                    project.Stages.ToList().Find(s => s.UID == in_stage_id));
                Stage rm_stage = (rm_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                    rm_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                    project.Stages.ToList().Find(s => s.UID == rm_stage_id));
                nid2rid_void[ni] = new Tuple<int, Stage, Stage>(nid_new, in_stage, rm_stage);
            }

            // Collects every loaded joint node by uID so the interface data read afterwards links
            // to these same instances rather than to copies.
            Dictionary<string, JointNode> uid2jn = new Dictionary<string, JointNode>();
            int len1 = shObject.ReadInt32();
			// Before 3.007 each key was followed directly by a single node, which is wrapped in a
			// one-element list to fit the current map shape.
			if (version < 3.007) // Original order of staging JID loaded
			{
				rid2jn = new Dictionary<ValueTuple<int, int>, IList<JointNode>>(len1);
				for (int k = 0; k < len1; k++)
				{
					int layer = shObject.ReadInt32();
					int rid = shObject.ReadInt32();

					ValueTuple<int, int> lr = new ValueTuple<int, int>(layer, rid);
					JointNode jn = new JointNode(project);
					jn.fromSerialObject(shObject, shDoc);
					rid2jn[lr] = new List<JointNode>() { jn };
					uid2jn[jn.uID] = jn;
				}
			}
			else // New order of mapping staging JIDs
			{
				// From 3.007 each key carries a count and then that many nodes, one per staged
				// installation.
				rid2jn = new Dictionary<ValueTuple<int, int>, IList<JointNode>>(len1);
				for (int k = 0; k < len1; k++)
				{
					int layer = shObject.ReadInt32();
					int rid = shObject.ReadInt32();
					ValueTuple<int, int> lr = new ValueTuple<int, int>(layer, rid);
					int count = shObject.ReadInt32();
					List<JointNode> jns = new List<JointNode>(count);
					for (int i = 0; i < count; i++)
					{
						JointNode jn = new JointNode(project);
						jn.fromSerialObject(shObject, shDoc);
						jns.Add(jn);
						uid2jn[jn.uID] = jn;
					}
					rid2jn[lr] = jns;
				}
			}

			// Load interface staging
			if (version <= 3.012) // Upgrade file if too old
            {
                // Files up to 3.012 kept interface data in four separate per-liner maps, read here
                // in order (layer lists from 2.011 on, then f2jID, f2j and f2local) and merged
                // into one Interfacing per liner further down.
                var oldlnr_to_interfaces = new Dictionary<string, List<Tuple<int, Stage, Stage>>>();
                if (2.011 <= version)
                {
                    // Each entry is a layer index with its install and removal stages; only the
                    // layer indexes are used when the Interfacing is built.
                    int len3 = shObject.ReadInt32();
                    oldlnr_to_interfaces = new Dictionary<string, List<Tuple<int, Stage, Stage>>>(len3);
                    for (int k = 0; k < len3; k++)
                    {
                        string uid = shObject.ReadString();

                        int count = shObject.ReadInt32();
                        List<Tuple<int, Stage, Stage>> ifaces = new List<Tuple<int, Stage, Stage>>(len3);
                        for (int i = 0; i < count; i++)
                        {
                            int layer_index = shObject.ReadInt32();
                            string instage_id = shObject.ReadString();
                            string rmstage_id = shObject.ReadString();
                            Stage instage = (instage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                                instage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                                project.Stages.ToList().Find(s => s.UID == instage_id));
                            Stage rmstage = (rmstage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                                rmstage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                                project.Stages.ToList().Find(s => s.UID == rmstage_id));
                            ifaces.Add(new Tuple<int, Stage, Stage>(layer_index, instage, rmstage));
                        }
                        oldlnr_to_interfaces[uid] = ifaces;
                    }
                }
                // Per liner, maps (layer, id) to a joint ID, passed on as the Interfacing's
                // rID2jnID.
                int len4 = shObject.ReadInt32();
                var oldlnr_to_f2jID = new Dictionary<string, Dictionary<ValueTuple<int, int>, int>>(len4);
                for (int k = 0; k < len4; k++)
                {
                    string uid = shObject.ReadString();
                    int count = shObject.ReadInt32();
                    Dictionary<ValueTuple<int, int>, int> f2jID = new Dictionary<ValueTuple<int, int>, int>(count);
                    for (int i = 0; i < count; i++)
                    {
                        int layer = shObject.ReadInt32();
                        int rid = shObject.ReadInt32();
                        ValueTuple<int, int> lr = new ValueTuple<int, int>(layer, rid);
                        int jID = shObject.ReadInt32();
                        f2jID[lr] = jID;
                    }
                    oldlnr_to_f2jID[uid] = f2jID;
                }
                int len5 = shObject.ReadInt32();
                var oldlnr_to_f2j = new Dictionary<string, Dictionary<ValueTuple<int, int>, JointNode>>(len5);
                // Limits the warning to one message per load, however many references fail;
                // unresolved references are left out of f2j.
                int len5_skip = 0;
                for (int k = 0; k < len5; k++)
                {
                    string uid = shObject.ReadString();
                    int count = shObject.ReadInt32();
                    Dictionary<ValueTuple<int, int>, JointNode> f2j = new Dictionary<ValueTuple<int, int>, JointNode>(count);
                    for (int i = 0; i < count; i++)
                    {
                        int layer = shObject.ReadInt32();
                        int rid = shObject.ReadInt32();
                        ValueTuple<int, int> lr = new ValueTuple<int, int>(layer, rid);
                        var uid_jn = shObject.ReadString();
                        if (uid2jn.ContainsKey(uid_jn))
                        {
							f2j[lr] = uid2jn[uid_jn];
						}
                        else if (len5_skip < 1)
                        {
							Log += $"<WARNING>There are updates to the support elements and/or its dependencies. Please re-mesh and save as necessary.{Environment.NewLine}";
                            ++len5_skip;
                        }
                    }
                    oldlnr_to_f2j[uid] = f2j;
                }
                int len6 = shObject.ReadInt32();
                // These face keys use default List equality; the Interfacing constructor copies
                // them into a dictionary keyed with IntOrderEqualityComparer.
                var oldlnr_to_f2local = new Dictionary<string, Dictionary<List<int>, Tuple<List<int>, bool>>>(len6);
                for (int k = 0; k < len6; k++)
                {
                    string uid = shObject.ReadString();
                    int count = shObject.ReadInt32();
                    Dictionary<List<int>, Tuple<List<int>, bool>> f2iface = new Dictionary<List<int>, Tuple<List<int>, bool>>(count);
                    for (int i = 0; i < count; i++)
                    {
                        int n1 = shObject.ReadInt32();
                        List<int> face = new List<int>(n1);
                        for (int j = 0; j < n1; j++)
                        {
                            int nj = shObject.ReadInt32();
                            face.Add(nj);
                        }
                        int n2 = shObject.ReadInt32();
                        List<int> f2iface1 = new List<int>(n2);
                        for (int j = 0; j < n2; j++)
                        {
                            int nj = shObject.ReadInt32();
                            f2iface1.Add(nj);
                        }
                        bool has_sibling_neighbor = shObject.ReadBoolean();
                        f2iface[face] = new Tuple<List<int>, bool>(f2iface1, has_sibling_neighbor);
                    }
                    oldlnr_to_f2local[uid] = f2iface;
                }

                // Scans the old joint nodes of all liners together for the earliest install stage
                // and the earliest removal stage; e.g. nodes (S2,S5) and (S1,S6) give in S1 and rm
                // S5, and these shared values go to every upgraded Interfacing.
                Stage in_stage = null;
                Stage rm_stage = null;
                foreach (var dic in oldlnr_to_f2j.Values)
                {
                    foreach (var jns in dic.Values)
                    {
                        var instage = jns.install_stage;
                        var rmstage = jns.remove_stage;
                        in_stage = (in_stage is null ? instage : (project.lessThan(instage, in_stage) ? instage : in_stage));
                        rm_stage = (rm_stage is null ? rmstage : (project.lessThan(rmstage, rm_stage) ? rmstage : rm_stage));
                    }
                }

                // Only as many liners as the smallest map holds are visited, taken by position
                // from oldlnr_to_interfaces; e.g. three layer lists but two f2j entries visit the
                // first two keys. Files before 2.011 have no layer lists, so the count is 0 and
                // nothing is built.
                int count_loop = Math.Min(Math.Min(Math.Min(oldlnr_to_interfaces.Count, oldlnr_to_f2local.Count),oldlnr_to_f2j.Count),oldlnr_to_f2jID.Count);
                for (int i = 0; i < count_loop; i++)
				{
					string uid = oldlnr_to_interfaces.ElementAt(i).Key;
                    // A liner missing from any of the four maps gets no Interfacing.
                    if (!(oldlnr_to_interfaces.ContainsKey(uid) && oldlnr_to_f2local.ContainsKey(uid) && oldlnr_to_f2j.ContainsKey(uid) && oldlnr_to_f2jID.ContainsKey(uid)))
                    {
                        continue; // Meaning there are missing elements in upgraded file
                    }                   
                    List<int> Interface_layers = oldlnr_to_interfaces[uid].Select(ilyr => ilyr.Item1).ToList();
                    Dictionary<ValueTuple<int, int>, int> jnID_ci = oldlnr_to_f2jID[uid];
                    Dictionary<ValueTuple<int, int>, JointNode> jnID2jn_ci = oldlnr_to_f2j[uid];
                    var f2local = oldlnr_to_f2local[uid];
                    // When no old joint node was found, the interval defaults to the first project
                    // stage through AFTER_LAST.
                    in_stage = (in_stage is null ? project.Stages.First() : in_stage);
                    rm_stage = (rm_stage is null ? Stage.AFTER_LAST : rm_stage);

                    // Each upgraded liner gets a single Interfacing spanning the combined
                    // interval, with its maps passed over as read.
                    Interfacing iface = new Interfacing(uid, in_stage, rm_stage, Interface_layers, jnID_ci, jnID2jn_ci, f2local);
                    if (!lnr_to_interfaces.ContainsKey(uid))
					{
                        lnr_to_interfaces[uid] = new List<Interfacing>();
					}
                    lnr_to_interfaces[uid].Add(iface);
                }
                // Older files stop here; the direct Interfacing layout below is not present in
                // them.
                return;
            }
            // From 3.013 on, Interfacing records are stored directly, and each one relinks its
            // joint nodes through uid2jn.
            int len7 = shObject.ReadInt32();
			lnr_to_interfaces = new Dictionary<string, List<Interfacing>>(len7);
            for (int k = 0; k < len7; k++)
            {
                string uid = shObject.ReadString();
				int count = shObject.ReadInt32();
                List<Interfacing> ifaces = new List<Interfacing>(count);
                for (int i = 0; i < count; i++)
                {
                    Interfacing iface = new Interfacing();
					iface.fromSerialObject(shObject, shDoc, project, uid2jn, Log);
                    ifaces.Add(iface);
				}
				lnr_to_interfaces[uid] = ifaces;
			}
        }

        /// <summary>
        /// Left empty; loading goes only through the SerialHierarchicalObjectElement overload.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // This method is obsolete, so do nothing.
        }

        #endregion
        #region Interfacing
        /// <summary>
        /// Builds one Interfacing per staging interval for the liner. For every face node list and
        /// interface layer it assembles the face's joint IDs from the solid jointer's local IDs,
        /// from a node ID in the closed set, or from a joint node reused or newly created in
        /// rid2jn, and records the list under the key [layer, face nodes].
        /// </summary>
        public void ConstructInterfaces(LinerGeometryNode lnr, IReadOnlyCollection<IReadOnlyList<IReadOnlyList<int>>> faces, StagedSolidJointer sJointer)
        {
            Log = "";
            // Nothing is built when sJointer is not a SolidJointerBase or has no closed-node set.
            var closedset = (sJointer as SolidJointerBase)?.ClosedNodes; // Contains node IDs interfacing with solids that are closed. To these, we don't need to create new joint nodes.
            if (closedset is null)
            {
                return;
            }
            // Each staging entry is (install stage, removal stage, interface layer indexes).
            if (!GetInterfaceStaging(lnr, out var interface_staging))
            { // means n/a or never active
                return;
            }
            foreach (var (in_stage, rm_stage, interface_layers) in interface_staging)
            {
                var stage = in_stage; // Start staging items
                var stage_rm = rm_stage; // End staging items
                var iLayers = interface_layers; // Layers containing interfaces
                // Per-interval maps: (layer, key id) to joint ID, (layer, jID) to joint node, and
                // face key to (joint IDs, flag); a fresh set is made for every interval.
                var jnID_ci = new Dictionary<ValueTuple<int, int>, int>();
                var jnID2jn_ci = new Dictionary<ValueTuple<int, int>, JointNode>(); // Maps interface number to associated jn
                var jnFace2interface_ci = new Dictionary<List<int>, Tuple<List<int>, bool>>(new LORRAVIA.Mesher3D.IntOrderEqualityComparer());
                // SelectMany flattens the groups, so faces from every group are handled alike.
                foreach (var connected in faces.SelectMany(connected => connected))
				{
                    // Null when no solid jointer exists at or before the interval's start, or when
                    // any node has no active local joint ID there; in either case the face counts
                    // as having no solid neighbor.
                    var volface = GetSolidElementJointFace(sJointer, lnr.UID, connected, stage); // State of solid mesh outside interface layer
                    bool has_sibling_neighbor = volface is not null;
					// The solid face has one entry per face node, in the same order, which lets
					// twin[j] pair with connected[j] below.
					var twin = has_sibling_neighbor ? new List<int>(volface) : new List<int>();
					foreach (var lnrlayer in iLayers) // Assumed to be sorted from high to low
					{
                        var f = new List<int>(); // Interfacing face to be submitted
                        // On the last listed layer a face with a solid neighbor reuses the solid's
                        // local joint IDs directly, with no new joint nodes.
                        if (lnrlayer == iLayers.Last() && has_sibling_neighbor)
						{
							f = twin;
						}
                        else
                        {
                            // Without a solid neighbor each node's key (layer, nID) is pointed at
                            // -nID for this interval, so the nid lookup below finds an entry; an
                            // existing entry is replaced only when its install stage is at or
                            // after this interval's removal and its removal at or before this
                            // interval's install.
                            if (!has_sibling_neighbor)
							{
                                for (int l = 0; l < connected.Count(); l++)
                                {
                                    var nID = connected[l];
                                    var rid_key = new ValueTuple<int, int>(lnrlayer, nID);
                                    if (!nid2rid_void.ContainsKey(rid_key) || (project.lessThanOrEqual(stage_rm, nid2rid_void[rid_key].Item2) && project.lessThanOrEqual(nid2rid_void[rid_key].Item3, stage))) // add sentinel if valid
                                    {
                                        nid2rid_void[rid_key] = new Tuple<int, Stage, Stage>(-nID, stage, stage_rm);
                                    }
                                }
                            }
                            for (int j = 0; j < connected.Count(); j++)
                            {
                                var nID = connected[j];
								var rid_key = new ValueTuple<int, int>(lnrlayer, nID);
								// Check existing conditions to see if interface node already created. Conditions:
								//1. A closed mesh had to have generated interface nodes earlier
								//2. An open mesh does not only if there is no sibling interface neighbor
								//3. A node which is on the rim triggers creation of an outward facing node too.
								//In the latter two cases, the node could have either been created initially as an
								//interior node
								bool nodeIsClosed = closedset.Contains(nID);
								// True only on the first listed layer when there are at least two;
								// e.g. layers [1,4] give true for layer 1, and a single-layer list
								// gives false throughout.
								bool rimTriggerCreation = iLayers.Count > 1 && lnrlayer == iLayers.First();
								// Closed nodes keep their node ID; with a solid neighbor the rim
								// layer uses the node ID and other layers the solid's local ID at
								// the same position; otherwise the nid2rid_void value is used,
								// e.g. node 57 without neighbor gives -57 and key (layer,-57).
								var nid = (nodeIsClosed ? nID : has_sibling_neighbor ? (rimTriggerCreation ? nID : twin[j]) : nid2rid_void[rid_key].Item1);
								var ri = new ValueTuple<int, int>(lnrlayer, nid);
								var jid = -1;
								// A closed node's own ID goes into the face and no joint node is
								// made for it.
								if (nodeIsClosed)
								{
									jid = nID;
								}
								else if (!(rid2jn.ContainsKey(ri) && IsActiveJn(rid2jn[ri], stage)))
								{
									// The return value is ignored; on failure staging keeps
									// (BEFORE_FIRST, AFTER_LAST). The new node gets the interval's
									// install stage but the layer's own removal stage.
									GetLiningLayerStaging(lnr, lnrlayer, out var staging);
									JointNode jn = new JointNode(nID, jID, stage, staging.Item2, project);
									var rj_key = new ValueTuple<int, int>(lnrlayer, jID);
									jnID2jn_ci[rj_key] = jn;

									jnID_ci[ri] = jID;
									// Appended rather than replaced, so nodes from earlier
									// intervals stay in the list and IsActiveJn picks among them
									// by stage.
									if (rid2jn.ContainsKey(ri))
									{
										rid2jn[ri].Add(jn);
									}
									else
									{
										rid2jn[ri] = new List<JointNode>() { jn };
									}
									jid = jID;
									jID++;
								}
								else
								{
									// A node already active at this stage, from an earlier
									// interval or an earlier face, is shared by reference, so
									// later changes such as nID assignment show in every interval
									// that holds it.
									var jn = GetActiveJn(rid2jn[ri], stage);
									jid = jn.jID_internal;
									var rj_key = new ValueTuple<int, int>(lnrlayer, jn.jID_internal);
									if (!jnID2jn_ci.ContainsKey(rj_key))
									{
										jnID2jn_ci[rj_key] = jn; // Shared instance, no need to update
									}
									if (!jnID_ci.ContainsKey(ri))
									{
										jnID_ci[ri] = jn.jID_internal; // Add reference to local instance
									}
								}

								if (jid >= 0)
								{
									f.Add(jid);
								}
							}
                        }
                        // A face that produced no IDs gets no entry.
                        if (f is not null && f.Any())
						{
							var fkey = FaceToFKey(lnrlayer, connected);
                            // The flag is true when f is the twin list itself, a reference
                            // comparison that holds only after the solid-neighbor branch, or when
                            // the layer is 0.
                            jnFace2interface_ci[fkey] = new Tuple<List<int>, bool>(f, f == twin || (lnrlayer == 0));
                        }
                    }
                }
                if (!lnr_to_interfaces.ContainsKey(lnr.UID))
				{
					lnr_to_interfaces[lnr.UID] = new List<Interfacing>();
				}
				// Intervals are appended; calling again without Clear adds more Interfacing
				// records, and GetInterfacing returns false for any stage where more than one is
				// active.
				var iface = new Interfacing(lnr.UID, stage, stage_rm, iLayers, jnID_ci, jnID2jn_ci, jnFace2interface_ci);
                lnr_to_interfaces[lnr.UID].Add(iface);
            }
        }

        // To construct analysis model
        public Dictionary<int, SolidJointNode> LocalJID2SolidJointNode { get; private set; }
        /// <summary>
        /// Returns the joint IDs and flag stored for the face on that interface layer in the
        /// interval active at s, or an empty list with false when there is no such interval or
        /// entry.
        /// </summary>
        public Tuple<IReadOnlyList<int>, bool> GetInterface(string lnr_uid, int interface_layer_i, IReadOnlyList<int> face, Stage s)
		{
            if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
			{
                var nd_empty = new List<int>();
                return new Tuple<IReadOnlyList<int>, bool>(nd_empty, false); // Shouldn't occur, better be safe
			}
            // The key is the layer followed by the face nodes, e.g. layer 2 and face [10,11,12]
            // give [2,10,11,12].
            var face_key = FaceToFKey(interface_layer_i, face);
            if (!iface.face2Interface.ContainsKey(face_key))
			{
				var nd_empty = new List<int>();
				return new Tuple<IReadOnlyList<int>, bool>(nd_empty, false); // Shouldn't happen, but better be safe
			}
            return iface.face2Interface[face_key];
        }

		/// <summary>
		/// Looks up the face on the interface layer listed just before interface_layer_j; every
		/// failure returns a copy of the input face, so callers get a same-length list.
		/// </summary>
		public IReadOnlyList<int> GetInterfacePrevious(string lnr_uid, int interface_layer_j, IReadOnlyList<int> face, Stage s)
		{
            if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
            {
                return new List<int>(face); // Shouldn't occur, better be safe
            }
            var i_prev = GetPreviousInterfaceLayer(lnr_uid, interface_layer_j, face, s);
            if (i_prev < 0)
			{
                return new List<int>(face); // Shouldn't occur, better be safe
            }
            var face_key = FaceToFKey(i_prev, face);
            if (!iface.face2Interface.ContainsKey(face_key))
            {
                return new List<int>(face); // Shouldn't happen, but better be safe
            }
            return iface.face2Interface[face_key].Item1;
        }

		/// <summary>
		/// Returns the layer that comes before interface_layer_j in the active interval's layer
		/// list, e.g. [1,3,5] with 3 gives 1, while 1 or an absent layer gives -1.
		/// </summary>
		public int GetPreviousInterfaceLayer(string lnr_uid, int interface_layer_j, IReadOnlyList<int> face, Stage s)
		{
			if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
			{
				return -1; // Shouldn't occur, better be safe
			}
			var ilayers = iface.InterfaceLayers.ToList();
			if (!ilayers.Contains(interface_layer_j))
			{
				return -1; // Shouldn't occur, better be safe
			}
			var i_prev = ilayers.IndexOf(interface_layer_j) - 1;
			if (i_prev < 0 || i_prev >= ilayers.Count)
			{
                return -1; // Shouldn't occur, better be safe
			}
            return ilayers[i_prev];
		}
		/// <summary>
		/// Sets interface_layer_i to the last listed interface layer below layer_n. Example with
		/// layers [1,3,5]: layer_n 4 walks 5 then 3 and returns 3; layer_n 1 finds none, so it
		/// returns true with -1. False comes only when no interval is active at s.
		/// </summary>
		public bool IsAfterInterface(string lnr_uid, int layer_n, Stage s, out int interface_layer_i)
        {
			interface_layer_i = -1;
			if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
            {
                return false; // Means interface does not exist at this stage, therefore this element is not after the interface
            }

            foreach (var layer_i in iface.InterfaceLayers.ToList().AsEnumerable().Reverse()) // Structure sorted such that layer 0 is at the end of the container
            {
                if (layer_i < layer_n)
                {
                    interface_layer_i = layer_i;
                    return true;
                }
            }
            return true; // Means element is subject to full interface layer
        }

        /// <summary>
        /// Returns each joint node of the active interval that was installed exactly at s, with
        /// each jID_internal appearing once even if the node sits under several keys.
        /// </summary>
        public IReadOnlyList<JointNode> GetNewInterfaceNodes(string lnr_uid, Stage s)
        {
            if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
            {
                return new List<JointNode>();
            }
            HashSet<int> ids = new HashSet<int>();
            List<JointNode> jns = new List<JointNode>(iface.jnID2jn.Count);
            foreach (var jn in iface.jnID2jn.Values)
            {
                if (!ids.Contains(jn.jID_internal) && project.StagesAreEqual(jn.install_stage, s))
                {
                    jns.Add(jn);
                    ids.Add(jn.jID_internal);
                }
            }
            return jns.AsReadOnly();
        }

        /// <summary>
        /// Same search as IsAfterInterface but gives -1 both when no interval is active and when no
        /// listed layer lies below liner_layer_i.
        /// </summary>
        int GetDependentInterfaceLayer(string lnr_uid, int liner_layer_i, Stage s)
        {
            if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
            {
                return -1;
            }
            foreach (var layer in iface.InterfaceLayers.ToList().AsEnumerable().Reverse()) // Structure sorted such that layer 0 is at the end of the container
            {
                if (layer < liner_layer_i)
                {
                    return layer;
                }
            }
            return -1;
        }

        /// <summary>
        /// Flattens every joint node of every layer, id and stage held in rid2jn.
        /// </summary>
        public IReadOnlyList<JointNode> GetAddedInterfaceNodes()
		{
            return rid2jn.Values.SelectMany(n => n).ToList().AsReadOnly();
		}

        /// <summary>
        /// Gives consecutive node numbers from nid_start to this stage's new nodes and returns the
        /// next free number; e.g. nid_start 100 with three unnumbered nodes gives 100, 101, 102 and
        /// returns 103.
        /// </summary>
        public int NumberInterfaceNodes(string lnr_uid, int layer_i, Stage s, int nid_start)
        {
            var i = nid_start;
            foreach (var jn in GetNewInterfaceNodes(lnr_uid, s))
            {
                // Nodes already numbered keep their number and do not use up a value.
                if (jn.IsNumbered()) // Meaning it has been added from previous staging
                    continue;
                jn.nID = i;
                ++i;
            }
            return i;
        }

        /// <summary>
        /// Finds the node a joint node is tied to at stage s. The check only requires that the
        /// node's nID_dual appears in the active interval. In the first interval this is nID_dual
        /// itself; in later ones it is the solid jointer's local ID for that node at s, mapped to
        /// its global joint ID.
        /// </summary>
        public bool GetSlaveNodeID(string lnr_uid, Stage s, JointNode jn, out int sID, StagedSolidJointer sJointer)
        {
            sID = -1;
            if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
            {
                return false;
            }
            if (!iface.GetSortedInterfaceNodes(project, jn).Any())
            {
                return false;
            }
            int i = lnr_to_interfaces[lnr_uid].IndexOf(iface);
            if (i < 0)
			{
                return false; // Shouldn't occur
			}
            if (i == 0)
			{
                sID = jn.nID_dual;
                return true;
			}
            var altnodes = new List<int>() { jn.nID_dual };
            var solidface = GetSolidElementJointFace(sJointer, lnr_uid, altnodes, s);
            if (solidface?.Any() == true && LocalJID2SolidJointNode.TryGetValue(solidface.First(), out var vnode))
            {
                sID = vnode.GlobalJID;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets nID to -1 for the joint nodes of every interval so NumberInterfaceNodes numbers
        /// them again; the return leaves the whole method, not just the current liner.
        /// </summary>
        public void ClearNodeNumbers()
        {
            foreach (var ifaces in lnr_to_interfaces.Values)
            {
                foreach (var iface in ifaces)
                {
                    if (iface.jnID2jn is null)
                        return;
                    foreach (var jn in iface.jnID2jn.Values)
                    {
                        jn.nID = -1;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the joint node stored under (layer_i, jID) in the interval active at s, or null
        /// when there is no active interval or no entry.
        /// </summary>
        public JointNode GetActiveJointNode(string lnr_uid, int layer_i, int jID, Stage s)
		{

            if (!GetInterfacing(lnr_uid, s, out Interfacing iface))
			{
                return null;
			}
            var ll_ji = new ValueTuple<int, int>(layer_i, jID);
            if (!iface.jnID2jn.ContainsKey(ll_ji))
            {
                return null;
            }
			return iface.jnID2jn[ll_ji];
		}

        #endregion
        #region UpdateInterfaces
        // Used to construct graphics
        public bool GetLiningElementNodeStaging(LinerGeometryNode lnr, ILiningElement le, out Dictionary<Stage, IReadOnlyList<ValueTuple<int, int, int>>> stage2inodes) // nID, Layer, rID
        {
            // For a lining element, lists per stage the (local node, interface layer, joint ID)
            // triples whose joint IDs change after the element's install stage. Only intervals
            // that start later and whose layer window differs from the previous interval are
            // checked, and a stage is listed only when the face gained joint IDs missing from the
            // previous active interval.
            stage2inodes = new Dictionary<Stage, IReadOnlyList<ValueTuple<int, int, int>>>();
            if (lnr is null || !lnr_to_interfaces.ContainsKey(lnr.UID))
            {
                return false;
            }
            if (le is LinerElement liner && !liner.after_interface)
            {
                return false; // Not an element with after-interface nodes
            }
            if (project is not RS3Project s3p || !s3p.HasFEMesh)
            {
                return false; // Has not been meshed
            }
            var Mesh = s3p.GetFEMesh;
            // Offset inside nIDs_internal from a face node to its after-interface counterpart: 6
            // with midside nodes, 3 without.
            var d1 = HasMidsideNodes() ? 6 : 3;
            var ifaces = lnr_to_interfaces[lnr.UID];
            for (int iface_i = 0; iface_i < ifaces.Count; iface_i++)
            {
                var iface = ifaces[iface_i];
                // Only intervals that start strictly after the element's install stage can change
                // its nodes.
                if (!project.lessThanOrEqual(iface.StageIn, le.install_stage))
				{
					// An interface element uses its own layer; other elements use the nearest
					// listed interface layer below theirs.
					var neighbor_i = le is LinerInterfaceElement ? le.layer : GetDependentInterfaceLayer(lnr.UID, le.layer, le.install_stage); // Access the affected face on neighbor cell
                    bool is_interfacing = IsInterfacingChanging(lnr.UID, iface, neighbor_i);
                    if (is_interfacing)
					{
						for (int i = 0; i < le.nIDs_unjointed.Count(); i++)
						{
							var key_to_face = FaceToFKey(neighbor_i, le.nIDs_unjointed);
							// The face is also tried in reversed node order, since it may be
							// stored under either orientation.
							var key_to_face_rev = FaceToFKey(neighbor_i, Mesh.ReverseFaceNodeOrder(le.nIDs_unjointed).ToList());
							if (iface.face2Interface.ContainsKey(key_to_face) || iface.face2Interface.ContainsKey(key_to_face_rev)) // Face interfacing
							{
								// Because revising interface may cause changes, need to reference the previous interface for faces that are stack atop each other.
								var s = iface.StageIn;
								var key_to_interface = iface.face2Interface.ContainsKey(key_to_face) ? key_to_face : key_to_face_rev;
								var nids = iface.face2Interface[key_to_interface].Item1;
								// This interval's index in the liner's list is passed as the start
								// interval index, and nodes are written only when the current face
								// has joint IDs that the earlier interval's face did not have.
								if (GetPreviousActiveInterfaceElement(ifaces, iface_i, s, key_to_interface, out var pnds) && nids.Except(pnds).Any())
								{
									// When only the reversed key matched, the stored IDs are
									// reversed back so that position k lines up with the element's
									// k-th node.
									var list = iface.face2Interface[key_to_interface].Item1;
                                    if (!iface.face2Interface.ContainsKey(key_to_face))
									{
										list = Mesh.ReverseFaceNodeOrder(list).ToList();
                                    }
									List<ValueTuple<int, int, int>> nodes = new List<ValueTuple<int, int, int>>();
									for (int k = 0; k < list.Count; k++)
									{
										// Position k pairs the element's k-th local node with the
										// k-th joint ID of the face.
										var nID_le = le.nIDs_internal[k]; // local node number
										if (le is LinerInterfaceElement il && il.isAfterInterface)
										{
											// E.g. d1 = 3 and k = 1 read nIDs_internal[4], the
											// after-interface copy of the second node.
											nID_le = le.nIDs_internal[k + d1]; // local node number at distance d1 for after-interface node
										}
										var jID = list[k];
										nodes.Add(new ValueTuple<int, int, int>(nID_le, neighbor_i, jID));
									}
									// Keyed by the interval's start stage; a later match for the
									// same stage overwrites the list.
									stage2inodes[s] = nodes;
								}
							}
						}
					}
				}
			}

			return stage2inodes.Any();
		}

        /// <summary>
        /// Builds a global-node to new-node map for a stage's changed triples: triples known to the
        /// active interval map to their joint node's nID, and the rest map to the global joint ID
        /// of the solid joint node with that jID, when one exists.
        /// </summary>
        public Dictionary<int, int> GetNodeChangeID(string lnr_uid, ILiningElement le, Stage s, IReadOnlyList<ValueTuple<int, int, int>> nID_chg)
		{
            Dictionary<int, int> map2nIDs = new Dictionary<int, int>();
            if (!GetInterfacing(lnr_uid, s, out Interfacing iface) || iface is null)
            {
                return map2nIDs;
            }
            // A triple belongs to the interval when (layer, joint ID) is a key of its joint-node
            // map.
            var filtered_nIDs = nID_chg.Where(n => iface.jnID2jn.ContainsKey(new ValueTuple<int, int>(n.Item2, n.Item3))).ToList();
            foreach (var (nID_le, neighbor_i, jID) in filtered_nIDs)
            {
                var rj = new ValueTuple<int, int>(neighbor_i, jID);
                var jn = iface.jnID2jn[rj];
                // nIDs_internal and nIDs are paired by position, so the index of the local node
                // picks its global node.
                var i = le.nIDs_internal.ToList().IndexOf(nID_le);
                var nID = le.nIDs[i]; // global node number
                map2nIDs[nID] = jn.nID;
            }
            if (LocalJID2SolidJointNode is not null)
			{
                foreach (var (nID_le, neighbor_i, jID_) in nID_chg.ToList().Except(filtered_nIDs))
				{
                    var jID = jID_;
                    if (LocalJID2SolidJointNode.ContainsKey(jID))
					{
                        var vn = LocalJID2SolidJointNode[jID];
                        var i = le.nIDs_internal.ToList().IndexOf(nID_le);
                        var nID = le.nIDs[i]; // global node number
                        map2nIDs[nID] = vn.GlobalJID;
                    }
				}
			}
            return map2nIDs;
		}

		/// <summary>
		/// Compares a window of up to three layers around layer_i in this interval and the previous
		/// one. E.g. [1,3,5] against [1,3] at layer 3 gives [1,3,5] and [1,3], which differ, so
		/// true; at layer 1 both give [1,3], so false. The first interval gives false, and a layer
		/// missing from either list gives true.
		/// </summary>
		bool IsInterfacingChanging(string lnr_uid, Interfacing iface, int layer_i)
		{
            if (!lnr_to_interfaces.ContainsKey(lnr_uid))
			{
                return false;
			}
            var ifaces = lnr_to_interfaces[lnr_uid];
            var i_this = ifaces.IndexOf(iface);
            if (i_this < 1 || ifaces.Count() <= i_this)
			{
                return false; // Indicates this instance to be the first interface, not preceded by another one
			}
            var iIL = ifaces[i_this].InterfaceLayers.ToList();
            var jIL = ifaces[i_this-1].InterfaceLayers.ToList();
            var i_A = iIL.IndexOf(layer_i);
            var i_B = jIL.IndexOf(layer_i);
            if (i_A < 0 || i_B < 0)
			{
                return true;
			}
            // Positions outside the list are dropped, so windows at the ends hold two layers.
            var ws = new List<int>() { i_A - 1, i_A, i_A + 1 }.Where(j => (0 <= j && j < iIL.Count));
            var wp = new List<int>() { i_B - 1, i_B, i_B + 1 }.Where(j => (0 <= j && j < jIL.Count));

            var l_s = ws.Select(idx => iIL[idx]).ToList();
            var l_p = wp.Select(idx => jIL[idx]).ToList();
            return !(l_s.Count == l_p.Count && l_s.Zip(l_p, (x, y) => x == y).All(b => b));

        }


        /// <summary>
        /// Scans the earlier intervals from the nearest backwards for one covering s that holds the
        /// face key; unlike IsInStage, its removal stage is included, so an interval ending exactly
        /// at s still counts.
        /// </summary>
        bool GetPreviousActiveInterfaceElement(IList<Interfacing> itr, int i_start, Stage s, List<int> face_key, out IReadOnlyList<int> prev_face)
		{
			for (int i = i_start - 1; i >= 0; i--) // Locate the last interface that was neighboring this element
			{
				if (i < itr.Count)
				{
					var iface = itr[i];
					if (project.lessThanOrEqual(iface.StageIn, s) && project.lessThanOrEqual(s, iface.StageRm) && iface.face2Interface.ContainsKey(face_key))
					{
						prev_face = iface.face2Interface[face_key].Item1;
                        return true;
                    }
				}
			}
            prev_face = Array.Empty<int>();
			return false;
		}

        /// <summary>
        /// Derives a composition layer's install and removal stages from the liner operation's
        /// duration; on any missing data or out-of-range index it returns false and leaves
        /// (BEFORE_FIRST, AFTER_LAST).
        /// </summary>
        private bool GetLiningLayerStaging(LinerGeometryNode lnr, int layer_i, out ValueTuple<Stage,Stage> staging)
		{
            staging = new ValueTuple<Stage, Stage>(Stage.BEFORE_FIRST, Stage.AFTER_LAST); // BEFORE lowest, AFTER last
            var op = lnr?.ParentOperation as LinerOperationNode;
            if (op?.AppliedProperty is not LiningData ld || ld.Composition is null || lnr.LinerAppProp is null)
                return false;
            if (layer_i < 0 || ld.Composition.Count <= layer_i)
                return false;
            var install_stage = op.Duration.InstallationStage;
            var remove_stage = op.Duration.RemovalStage;
            var cmp_item = ld.Composition[layer_i];
            var save0 = cmp_item.InstallationStage(install_stage, remove_stage);
            var save1 = cmp_item.RemovalStage(install_stage, remove_stage);
            staging = new ValueTuple<Stage, Stage>(save0, save1);
            return true;
        }

		/// <summary>
		/// Collects the composition layers that are interface layers with resolvable staging, turns
		/// their stagings into the intervals from StageIntervals.UniqueIntervals, and pairs each
		/// interval with the layers whose staging intersects it. Layers are added in increasing
		/// composition index.
		/// </summary>
		bool GetInterfaceStaging(LinerGeometryNode lnr, out List<Tuple<Stage,Stage,List<int>>> interface_staging)
		{
            interface_staging = new List<Tuple<Stage, Stage, List<int>>>();
            var ld = (lnr?.ParentOperation as LinerOperationNode)?.AppliedProperty as LiningData;
            if (ld?.Composition is null || lnr.LinerAppProp is null || !ld.HasInterface)
			{
                return false;
			}
            var liningStagings = new List<Tuple<int, Stage, Stage>>();
            for (int i = 0; i < ld.Composition.Count; i++)
			{
                // Layers whose install stage is AFTER_LAST never become active and are left out.
                if (ld.Composition[i]?.Item is InterfaceData && GetLiningLayerStaging(lnr, i, out var save) && save.Item1 != Stage.AFTER_LAST)
                {
					liningStagings.Add(new Tuple<int, Stage, Stage>(i, save.Item1, save.Item2));
				}
			}
            if (!liningStagings.Any())
			{
                return false;
			}

			var ifacePullIntervals = new StageIntervals(project);
			foreach (var (_, save0, save1) in liningStagings)
			{
                ifacePullIntervals.AddStaging(save0, save1);
			}

			var processedIntervals = ifacePullIntervals.UniqueIntervals;

            if (processedIntervals is null || !processedIntervals.Any())
			{
                return false;
			}
            foreach (var (s0, s0rm) in processedIntervals)
            {
                List<int> layer_idx = new List<int>();
				var uniqueIntervals = new StageIntervals(project);

                foreach (var (p, s1, s2) in liningStagings)
                {
                    // A fresh StageIntervals serves only to call Intersect; a non-null result
                    // means the layer's staging overlaps the interval.
                    if (uniqueIntervals.Intersect(s0, s0rm, s1, s2) is not null)
                        layer_idx.Add(p);
                }
                // Intervals that no layer overlaps are dropped.
                if (layer_idx.Any())
                    interface_staging.Add(Tuple.Create(s0, s0rm, layer_idx));
            }
            return interface_staging.Any();
        }

		/// <summary>
		/// Maps face nodes to the solid jointer's local joint IDs for the liner at stage stg, or
		/// null when none can be mapped.
		/// </summary>
		List<int> GetSolidElementJointFace(StagedSolidJointer j, string uid, IReadOnlyList<int> nids, Stage stg)
		{
            if (j?.Stage2SolidJointer is null)
			{
                return null;
			}
            SolidJointer sj = null;
            // Walks back from stg to the first stage and uses the latest stage that has a solid
            // jointer.
            for (Stage first = project.Stages.First(), s = stg; project.lessThanOrEqual(first, s); s = project.previous(s))
			{
                if (j.Stage2SolidJointer.TryGetValue(s, out sj))
				{
                    break;
				}
			}
            if (sj is null)
			{
                return null; // Nothing found
			}
            List<int> vn = new List<int>();
            int vid = 0;
            foreach (var nid in nids)
			{
                // A single node without an active local ID makes the whole face null rather than a
                // partial list.
                if (!sj.GetActiveLocalJID(nid, uid, out vid))
				{
                    return null; // At least one node is invalid
				}
                vn.Add(vid);
            }
            return vn;
        }



        #endregion
        #region Helpers
        /// <summary>
        /// Active means install ≤ s &lt; remove; e.g. a node installed at S2 and removed at S4 is
        /// active at S2 and S3 but not at S4.
        /// </summary>
        bool IsActiveJn(IList<JointNode> jns, Stage s)
		{
            return jns.Any(jn => project.lessThanOrEqual(jn.install_stage,s) && project.lessThan(s, jn.remove_stage));
        }
        /// <summary>
        /// Returns the first active node in list order, or null when none is active.
        /// </summary>
        JointNode GetActiveJn(IList<JointNode> jns, Stage s)
		{
            if (!IsActiveJn(jns, s))
			{
                return null;
			}
            return jns.First(jn => project.lessThanOrEqual(jn.install_stage, s) && project.lessThan(s, jn.remove_stage));
        }
		/// <summary>
		/// Succeeds only when exactly one interval of the liner is active at s; e.g. with [S1,S3)
		/// and [S3,S5), S3 selects the second.
		/// </summary>
		bool GetInterfacing(string lnr_uid, Stage s, out Interfacing iface)
		{
            iface = null;
            if (!lnr_to_interfaces.ContainsKey(lnr_uid) || !lnr_to_interfaces[lnr_uid].Any())
			{
                return false;
			}
            var ss = lnr_to_interfaces[lnr_uid].Where(itf => itf.IsInStage(project, s));
            if (!ss.Any())
			{
                return false;
			}
            if (ss.Count() != 1)
			{
                return false; // Should not happen
			}
            iface = ss.First();
            return true;
		}
        /// <summary>
        /// Builds the face key as the layer followed by the face nodes, keeping node order.
        /// </summary>
        private List<int> FaceToFKey(int layer_idx, IReadOnlyList<int> face)
		{
            var key = new List<int>() { layer_idx };
            key.AddRange(face);
            return key;
        }
        /// <summary>
        /// True only for an RS3Project that has a mesh with midside nodes.
        /// </summary>
        public bool HasMidsideNodes()
        {
            return project is RS3Project s3p && s3p.HasFEMesh && s3p.GetFEMesh.HasMidSideNodes;
        }
        #endregion

        /// <summary>
        /// One staging interval of one liner: its stages, interface layers, joint IDs per (layer,
        /// id), joint nodes per (layer, jID) and joint IDs per face key, plus lookup tables built
        /// by Initialize.
        /// </summary>
        class Interfacing
		{
            public Interfacing(string uid, Stage s1, Stage s2, List<int> iLayers, Dictionary<ValueTuple<int, int>, int> r2j, Dictionary<ValueTuple<int,int>,JointNode> j2jn, Dictionary<List<int>, Tuple<List<int>, bool>> f2itf)
			{
                _lnr_uid = uid;
                _stage_in = s1;
                _stage_rm = s2;
                _interface_layers = iLayers;
                _rID2jnID = r2j;
                _jnID2jn = j2jn;
                // Face keys are copied into a new dictionary using IntOrderEqualityComparer; the
                // other maps are kept as the references passed in.
                _face2interface = new Dictionary<List<int>, Tuple<IReadOnlyList<int>, bool>>(new LORRAVIA.Mesher3D.IntOrderEqualityComparer());
                foreach (var pair in f2itf)
				{
                    var (nd_id_ns, has_sibling_neighbor) = pair.Value;
                    _face2interface[pair.Key] = new Tuple<IReadOnlyList<int>, bool>(nd_id_ns, has_sibling_neighbor);
                }
                Initialize();
            }
            /// <summary>
            /// Used before fromSerialObject, which fills every field.
            /// </summary>
            public Interfacing() { }

            string _lnr_uid = "";
            public string UID => _lnr_uid;
            Stage _stage_in;
            public Stage StageIn => _stage_in;
            Stage _stage_rm;
            public Stage StageRm => _stage_rm;

            List<int> _interface_layers = new List<int>();
            public IReadOnlyList<int> InterfaceLayers => _interface_layers;

            Dictionary<ValueTuple<int, int>, int> _rID2jnID = new Dictionary<ValueTuple<int, int>, int>();
            public IReadOnlyDictionary<ValueTuple<int, int>, int> rID2jnID => _rID2jnID;
            Dictionary<ValueTuple<int, int>, JointNode> _jnID2jn = new Dictionary<ValueTuple<int, int>, JointNode>();
            public IReadOnlyDictionary<ValueTuple<int, int>, JointNode> jnID2jn => _jnID2jn;
            Dictionary<List<int>, Tuple<IReadOnlyList<int>,bool>> _face2interface = new Dictionary<List<int>, Tuple<IReadOnlyList<int>,bool>>();
            public IReadOnlyDictionary<List<int>, Tuple<IReadOnlyList<int>, bool>> face2Interface => _face2interface;
            /// <summary>
            /// Built by Initialize: joint nodes grouped by nID_dual, read by
            /// GetSortedInterfaceNodes.
            /// </summary>
            Dictionary<int, IList<JointNode>> _nID2jn = new Dictionary<int, IList<JointNode>>();
            /// <summary>
            /// Built by Initialize only when the interval has no joint nodes: face node to joint
            /// ID, read by GetSolidVirtualNode.
            /// </summary>
            Dictionary<int, int> _nID2sjID = new Dictionary<int, int>();

            /// <summary>
            /// Active means install ≤ s &lt; removal, the same half-open rule as for joint nodes.
            /// </summary>
            public bool IsInStage(IStagedProject p, Stage s)
			{
                return p.lessThanOrEqual(_stage_in, s) && p.lessThan(s, _stage_rm);
            }

            /// <summary>
            /// Returns the nodes sharing jn's nID_dual ordered by install stage, or an empty list
            /// when jn is null or unknown here.
            /// </summary>
            public IList<JointNode> GetSortedInterfaceNodes(IStagedProject p, JointNode jn)
            {
                if (jn is null || !_nID2jn.ContainsKey(jn.nID_dual))
                {
                    return new List<JointNode>();
                }
                List<JointNode> jnodes = _nID2jn[jn.nID_dual].ToList();
                // Earlier install sorts first, equal install stages compare as 0, otherwise 1.
                jnodes.Sort((a,b) => p.lessThan(a.install_stage, b.install_stage) ? -1 : p.lessThanOrEqual(a.install_stage, b.install_stage) ? 0 : 1);
                return jnodes;
            }

            /// <summary>
            /// Follows jn's nID_dual to a joint ID and then to its solid joint node, giving null
            /// when either lookup misses.
            /// </summary>
            public SolidJointNode GetSolidVirtualNode(IStagedProject p, JointNode jn, IReadOnlyDictionary<int, SolidJointNode> LocalJID2SolidJointNode)
			{
                if (jn is null || !_nID2sjID.ContainsKey(jn.nID_dual))
                {
                    return null;
                }
                int jid = _nID2sjID[jn.nID_dual];
                if (!LocalJID2SolidJointNode.ContainsKey(jid))
				{
                    return null;
				}
                return LocalJID2SolidJointNode[jid];
            }

            /// <summary>
            /// Writes the interval in the order fromSerialObject reads it; joint nodes are written
            /// only as (layer, jID, uID) and are themselves stored in the outer rid2jn.
            /// </summary>
            public void toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
			{
                shObject.Write(_lnr_uid);
                shObject.Write(_stage_in.UID);
                shObject.Write(_stage_rm.UID);
                shObject.Write(_interface_layers.Count);
                foreach (var layer in _interface_layers)
				{
                    shObject.Write(layer);
                }
                shObject.Write(_rID2jnID.Count);
                foreach (var pair in _rID2jnID)
				{
                    var ij = pair.Key;
                    shObject.Write(ij.Item1);
                    shObject.Write(ij.Item2);
                    shObject.Write(pair.Value);
                }
                shObject.Write(_jnID2jn.Count);
                foreach (var pair in _jnID2jn)
				{
                    var ij = pair.Key;
                    shObject.Write(ij.Item1);
                    shObject.Write(ij.Item2);
                    shObject.Write(pair.Value.uID);
                }
                shObject.Write(_face2interface.Count);
                foreach (var pair in _face2interface)
				{
                    var f2iface = pair.Key;
                    shObject.Write(f2iface.Count);
                    foreach (var j in f2iface)
					{
                        shObject.Write(j);
                    }
					var (nd_ids, has_sibling_neighbor) = pair.Value;
					{
                        shObject.Write(nd_ids.Count());
                        foreach (var jID in nd_ids)
						{
							shObject.Write(jID);
						}
                        shObject.Write(has_sibling_neighbor);
                    }
				}
			}

			/// <summary>
			/// Reads the interval back, resolving stages through the project and joint nodes
			/// through the uID map built from rid2jn, then rebuilds the lookup tables.
			/// </summary>
			public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, IStagedProject proj, IReadOnlyDictionary<string, JointNode> jns, string Log)
			{
                var uid = shObject.ReadString();
                var instageid = shObject.ReadString();
                var rmstageid = shObject.ReadString();
                _lnr_uid = uid;
                _stage_in = proj.GetStage(instageid);
                _stage_rm = proj.GetStage(rmstageid);

                int len0 = shObject.ReadInt32();
                _interface_layers = new List<int>(len0);
                for (int k = 0; k < len0; k++)
                {
                    var layer = shObject.ReadInt32();
                    _interface_layers.Add(layer);
                }

                int len1 = shObject.ReadInt32();
                _rID2jnID = new Dictionary<ValueTuple<int, int>, int>(len1);
                for (int k = 0; k < len1; k++)
                {
                    var layer = shObject.ReadInt32();
                    var nid = shObject.ReadInt32();
                    var jid = shObject.ReadInt32();
                    _rID2jnID[new ValueTuple<int, int>(layer, nid)] = jid;
                }

                int len2_skip = 0;
                int len2 = shObject.ReadInt32();
                _jnID2jn = new Dictionary<ValueTuple<int, int>, JointNode>(len2);
                for (int k = 0; k < len2; k++)
                {
                    var layer = shObject.ReadInt32();
                    var jid = shObject.ReadInt32();
                    var jn_uid = shObject.ReadString();
                    // A uID not present in the loaded nodes gives null.
                    JointNode jn = jns.ContainsKey(jn_uid) ? jns[jn_uid] : null;
                    if (jn is null && len2_skip < 1)
					{
						Log += $"<WARNING>There are updates to the support elements and/or its dependencies. Please re-mesh and save as necessary.{Environment.NewLine}";
                        ++len2_skip;
					}
                    // Unresolved joint nodes are not stored, since Initialize and other readers
                    // use their properties without checking.
                    if (jn is not null)
                    {
                        _jnID2jn[new ValueTuple<int, int>(layer, jid)] = jn;
                    }
                }

                int len3 = shObject.ReadInt32();
                // The comparer must match the one used at construction so face-key lookups behave
                // alike after a load.
                _face2interface = new Dictionary<List<int>, Tuple<IReadOnlyList<int>, bool>>(new LORRAVIA.Mesher3D.IntOrderEqualityComparer());
                for (int k = 0; k < len3; k++)
                {
                    var ln = shObject.ReadInt32();
                    List<int> face_vars = new List<int>(ln);
                    for (int i = 0; i < ln; i++)
                    {
                        var fj = shObject.ReadInt32();
                        face_vars.Add(fj);
                    }
                    var len6 = shObject.ReadInt32();
                    List<int> iface_vals = new List<int>(len6);
                    for (int i = 0; i < len6; i++)
                    {
                        var fj = shObject.ReadInt32();
                        iface_vals.Add(fj);
                    }
                    bool has_sibling_neighbor = shObject.ReadBoolean();
					
                    _face2interface[face_vars] = new Tuple<IReadOnlyList<int>, bool>(iface_vals, has_sibling_neighbor);
                }
                // Has to run after _jnID2jn and _face2interface are filled, since it derives its
                // tables from them.
                Initialize();

            }
            /// <summary>
            /// Groups joint nodes by nID_dual and, when there are none, pairs face nodes with joint
            /// IDs by position; e.g. key [2,10,11,12] with IDs [40,41,42] gives 10→40, 11→41 and
            /// 12→42.
            /// </summary>
            void Initialize()
			{
                foreach (var jn in _jnID2jn.Values)
                {
                    var i = jn.nID_dual;
                    if (!_nID2jn.ContainsKey(i))
                    {
                        _nID2jn[i] = new List<JointNode>();
                    }
                    _nID2jn[i].Add(jn);
                }

                if (!_jnID2jn.Any())
				{
                    foreach (var pair in _face2interface)
					{
                        if (pair.Key.Count >= 2)
						{
                            // Drops the leading layer index from the key; entries whose node and
                            // ID counts differ are skipped.
                            var nf = pair.Key.GetRange(1, pair.Key.Count - 1);
                            var ni = pair.Value.Item1.ToList();
                            if (nf.Count == ni.Count)
                            {
                                for (int i = 0; i < ni.Count; i++)
                                {
                                    _nID2sjID[nf[i]] = ni[i];
                                }
                            }
						}
					}
				}
			}
        }
    }
}
