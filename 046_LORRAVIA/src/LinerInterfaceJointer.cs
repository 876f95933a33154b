/*
 * Builds and stores, per liner, the extra joint nodes that give each interface layer of a lining
 * composition its own node IDs over the stages in which that layer exists. ConstructInterfaces
 * reads a liner's interface layers, gets closed nodes and end-interface faces from the solid
 * jointer, and fills maps keyed by (layer index, node ID). It creates a new JointNode whenever no
 * node under a key is active at the layer's install stage. The per-liner maps then answer queries
 * for interface faces, the previous covering layer, nodes new at a stage and the node active at a
 * stage. The jID counter and rid2jn are shared across all liners, so Clear must set the starting
 * ID before a build, and the serialisation methods write and read all state in one fixed order
 * with file-version checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JointNode = LORRAVIA.SolidElementJointer.JointNode;

namespace LORRAVIA
{
    /// <summary>
    /// State persists across calls: each ConstructInterfaces call adds one liner's entries under
    /// its UID, and the getters read those entries until Clear or fromSerialObject replaces them.
    /// </summary>
    public class LinerInterfaceJointer: ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Emptied at the start of serialisation, deserialisation and ConstructInterfaces; only
        /// deserialisation writes a warning into it.
        /// </summary>
        public string Log { get; private set; } = "";

        /// <summary>
        /// Supplies the stage ordering (lessThan, lessThanOrEqual) used for every active-range
        /// test, and the stage list used to resolve stage UIDs on load.
        /// </summary>
        IStagedProject project;
        /// <summary>
        /// jID is the next internal joint ID to hand out and grows by one for each new JointNode;
        /// jID_init keeps the start value given to Clear. Both are -1 until Clear runs.
        /// </summary>
        int jID = -1, jID_init = -1;
        /// <summary>
        /// Keyed by (composition layer index, original node ID); the value is (redirect ID, install
        /// stage, removal stage). When no end-interface face exists, entries are seeded with the
        /// negated node ID, e.g. node 57 in layer 2 gives (2,57) -&gt; (-57, ...), so the rid2jn
        /// keys they yield can never equal a real node ID.
        /// </summary>
        Dictionary<(int, int), Tuple<int, Stage, Stage>> nid2rid_void = new Dictionary<(int, int), Tuple<int, Stage, Stage>>();
        /// <summary>
        /// A key can hold several JointNodes with different stage ranges; IsActiveJn and
        /// GetActiveJn pick the one whose half-open [install, removal) range covers a stage.
        /// </summary>
        Dictionary<(int,int), IList<JointNode>> rid2jn = new Dictionary<(int, int), IList<JointNode>>(); //[ORGlnr_uid, ORG jID_origid]=(JOINT) nlnr_uid, jID_ninid (internal)

        /// <summary>
        /// The list is stored sorted by composition index; GetPreviousInterfaceLayer walks it
        /// backwards and IsAfterInterface reverses it, so both depend on that order.
        /// </summary>
        Dictionary<string, List<Tuple<int, Stage, Stage>>> lnr_to_interface_layers = new Dictionary<string, List<Tuple<int, Stage, Stage>>>(); //[lnr_uid]= list[(int, int)] = (ref to private nid2rid_void, (before first void, after last void) stages)

        /// <summary>
        /// Records the last internal ID assigned to each (layer, redirect ID) key for that liner.
        /// </summary>
        Dictionary<string, Dictionary<(int, int), int>> lnr_to_rid2jnid = new Dictionary<string, Dictionary<(int, int), int>>(); //[lnr_uid, jID_origid] == (interface)jID_ninid
        /// <summary>
        /// Holds the same JointNode objects as rid2jn, so numbering a node here also numbers it
        /// there; on load the links are restored by node uID.
        /// </summary>
        Dictionary<string, Dictionary<(int, int), JointNode>> lnr_to_jnid2jn = new Dictionary<string, Dictionary<(int, int), JointNode>>(); //[lnr_uid,jID_ninid] == JointNode
        /// <summary>
        /// The key list is the layer index followed by the face's node IDs; the bool marks an end
        /// interface.
        /// </summary>
        Dictionary<string, Dictionary<List<int>, Tuple<List<int>, bool>>> lnr_to_face2interface = new Dictionary<string, Dictionary<List<int>, Tuple<List<int>, bool>>>(); //[lnr_uid,face] == (interface face ids, endint) 

        /// <summary>
        /// Only stores the project; jID stays -1 until Clear is called.
        /// </summary>
        public LinerInterfaceJointer(IStagedProject proj)
        {
            this.project = proj;
            
        }

        #region __CLASS METHODS__

        /// <summary>
        /// Must run before a fresh build: otherwise jID stays -1, the first node created gets ID
        /// -1, and the cur_jID &gt;= 0 check leaves it out of its face. All liner maps and the
        /// shared node store are emptied.
        /// </summary>
        public void Clear(int jID_start) //@impt
        {
            this.jID = jID_start;
            this.jID_init = jID_start;
            this.nid2rid_void.Clear();
            this.rid2jn.Clear();
            this.lnr_to_interface_layers.Clear();
            this.lnr_to_rid2jnid.Clear();
            this.lnr_to_jnid2jn.Clear();
            this.lnr_to_face2interface.Clear();
            this.Log = "";
        }
        #endregion

        /*##################_ Serialisation methods _##################*/
        #region __SERIALIZABLE__
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Fields are written in a fixed order: counters, nid2rid_void, rid2jn, interface
            // layers, rid2jnid, jnid2jn, face2interface. fromSerialObject reads them back in the
            // same order.
            Log = "";

            shObject.Write(jID);
            shObject.Write(jID_init);

            shObject.Write(nid2rid_void.Count);
            foreach (var kvp_l1 in nid2rid_void)
            {
                var key_l1 = kvp_l1.Key;
                shObject.Write(key_l1.Item1);
                shObject.Write(key_l1.Item2);

                var val_l1 = kvp_l1.Value;
                shObject.Write(val_l1.Item1);
                // Stages are saved by UID and resolved against the project stages, or against the
                // BEFORE_FIRST/AFTER_LAST sentinels, on load.
                shObject.Write(val_l1.Item2.UID);
                shObject.Write(val_l1.Item3.UID);
            }


            shObject.Write(rid2jn.Count);
            foreach (var kvp_l1 in rid2jn)
            {
                var key_l1 = kvp_l1.Key;
                shObject.Write(key_l1.Item1);
                shObject.Write(key_l1.Item2);

                var val_l1 = kvp_l1.Value;
                // A count precedes each node list, since one key can hold several nodes; readers
                // of files older than 3.007 expect exactly one node and no count.
                shObject.Write(val_l1.Count);

                foreach (var val_l2 in val_l1)
                {
                    // Full JointNode data is written only here; later maps refer to these nodes by
                    // uID.
                    val_l2.toSerialObject(shObject, shDoc);
                }
            }


            shObject.Write(lnr_to_interface_layers.Count);
            foreach (var kvp_l1 in lnr_to_interface_layers)
            {
                shObject.Write(kvp_l1.Key);

                var val_l1 = kvp_l1.Value;
                shObject.Write(val_l1.Count);
                foreach (var val_l2 in val_l1)
                {
                    shObject.Write(val_l2.Item1);
                    shObject.Write(val_l2.Item2.UID);
                    shObject.Write(val_l2.Item3.UID);
                }
            }


            shObject.Write(lnr_to_rid2jnid.Count);
            foreach (var kvp_l1 in lnr_to_rid2jnid)
            {
                shObject.Write(kvp_l1.Key);

                var val_l1 = kvp_l1.Value;
                shObject.Write(val_l1.Count);

                foreach (var kvp_l2 in val_l1)
                {
                    var key_l2 = kvp_l2.Key;
                    shObject.Write(key_l2.Item1);
                    shObject.Write(key_l2.Item2);

                    shObject.Write(kvp_l2.Value);
                }
            }

            
            shObject.Write(lnr_to_jnid2jn.Count);
            foreach (var kvp_l1 in lnr_to_jnid2jn)
            {
                shObject.Write(kvp_l1.Key);

                var val_l1 = kvp_l1.Value;
                shObject.Write(val_l1.Count);

                foreach (var kvp_l2 in val_l1)
                {
                    var key_l2 = kvp_l2.Key;
                    shObject.Write(key_l2.Item1);
                    shObject.Write(key_l2.Item2);

                    // Only the node's uID is written, so the read side can link this entry back to
                    // the node object loaded from rid2jn instead of making a copy.
                    shObject.Write(kvp_l2.Value.uID);
                }
            }


            shObject.Write(lnr_to_face2interface.Count);
            foreach(var kvp_l1 in lnr_to_face2interface)
            {
                shObject.Write(kvp_l1.Key);

                var val_l1 = kvp_l1.Value;
                shObject.Write(val_l1.Count);
                foreach(var kvp_l2 in val_l1)
                {
                    var key_l2 = kvp_l2.Key;
                    // Variable-length int lists are written as a count followed by their elements,
                    // for both the face key and the interface face.
                    shObject.Write(key_l2.Count());
                    foreach(var key_l3 in key_l2)
                    {
                        shObject.Write(key_l3);
                    }

                    var val_l2 = kvp_l2.Value.Item1;
                    var val_l2_endInt = kvp_l2.Value.Item2;
                    shObject.Write(val_l2.Count());
                    foreach (var val_l3 in val_l2)
                    {
                        shObject.Write(val_l3);
                    }

                    shObject.Write(val_l2_endInt);
                }
            }



            return shObject;
        }


        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The file version picks which blocks exist: the jID counters from 2.013, interface
            // layers from 2.011, and per-key node lists from 3.007.
            double fileversion = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");

            Log = "";
            
            // For older files the counters are not read and keep their current values.
            if (2.013 <= fileversion)
            {
                jID = shObject.ReadInt32();
                jID_init =  shObject.ReadInt32();
            }

            var nn_cnt = shObject.ReadInt32();
            nid2rid_void = new Dictionary<(int, int), Tuple<int,Stage, Stage>>(nn_cnt);
            
            for (int i = 0; i < nn_cnt; i++)
            {
                var lnr_uid = shObject.ReadInt32();
                var jn_uid = shObject.ReadInt32();

                var key= (lnr_uid, jn_uid);

                var val_g_uid = shObject.ReadInt32();
                var in_stage_id = shObject.ReadString();
                var rm_stage_id = shObject.ReadString();

                Stage in_stg, rm_stg;
                // Sentinel stages are matched first, because they are not expected to be found in
                // the project's stage list; an unknown UID makes Find return null.
                if (in_stage_id == Stage.BEFORE_FIRST.UID)
                    in_stg = Stage.BEFORE_FIRST;
                else if (in_stage_id == Stage.AFTER_LAST.UID)
                    in_stg = Stage.AFTER_LAST;
                else
                    in_stg = project.Stages.ToList().Find(s => s.UID == in_stage_id);

                if (rm_stage_id == Stage.AFTER_LAST.UID)
                    rm_stg = Stage.AFTER_LAST;
                else if (rm_stage_id == Stage.BEFORE_FIRST.UID)
                    rm_stg = Stage.BEFORE_FIRST;
                else
                    rm_stg = project.Stages.ToList().Find(s => s.UID == rm_stage_id);

                nid2rid_void[key] = new Tuple<int, Stage, Stage>(val_g_uid, in_stg, rm_stg);
            }


            // Maps node uID to the loaded JointNode so that lnr_to_jnid2jn can point to the same
            // instances rather than new copies.
            Dictionary<string, JointNode> uid2jn = new Dictionary<string, JointNode>();
            var lnr_uid_cnt = shObject.ReadInt32();
            // Before 3.007 each key stored one node with no count, so it is wrapped in a
            // one-element list to match the current shape.
            if (fileversion < 3.007)
            {
                this.rid2jn = new Dictionary<(int, int), IList<JointNode>>(lnr_uid_cnt);
                for (int i=0;i< lnr_uid_cnt; i++)
                {
                    var uid = shObject.ReadInt32();
                    var jn_uid = shObject.ReadInt32();

                    var key = (uid, jn_uid);

                    var jn = new JointNode(project);
                    jn.fromSerialObject(shObject, shDoc);
                    rid2jn[key] = new List<JointNode>() { jn };
                    uid2jn[jn.uID] = jn;
                }
            }
            else
            {
                this.rid2jn = new Dictionary<(int, int), IList<JointNode>>(lnr_uid_cnt);
                for (int i = 0; i < lnr_uid_cnt; i++)
                {
                    var uid = shObject.ReadInt32();
                    var jn_uid = shObject.ReadInt32();

                    var key = (uid, jn_uid);
                    var n_jn = shObject.ReadInt32();
                    var jns = new List<JointNode>(n_jn);
                    for (int j=0;j< n_jn; j++)
                    {
                        var jn = new JointNode(project);
                        jn.fromSerialObject(shObject, shDoc);
                        jns.Add(jn);
                        uid2jn[jn.uID] = jn;
                    }
                    rid2jn[key] = jns;
                }
            }


            // For files before 2.011 this block is absent and lnr_to_interface_layers keeps its
            // current contents.
            if (2.011 <= fileversion)
            {
                var cntr = shObject.ReadInt32();
                this.lnr_to_interface_layers = new Dictionary<string, List<Tuple<int, Stage, Stage>>>(cntr);
                for (int i = 0; i < cntr; i++)
                {
                    var lnr_uid = shObject.ReadString();
                    var val_l1_cnt = shObject.ReadInt32();
                    var val_l1 = new List<Tuple<int, Stage, Stage>>(cntr);
                    for (int j = 0; j < val_l1_cnt; j++)
                    {
                        var val_l2 = shObject.ReadInt32();
                        var instage_id = shObject.ReadString();
                        var rmstage_id = shObject.ReadString();

                        Stage input_stg, rmv_stg;
                        if (instage_id == Stage.BEFORE_FIRST.UID)
                            input_stg = Stage.BEFORE_FIRST;
                        else if (instage_id == Stage.AFTER_LAST.UID)
                            input_stg = Stage.AFTER_LAST;
                        else
                            input_stg = project.Stages.ToList().Find(s => s.UID == instage_id);

                        if (rmstage_id == Stage.AFTER_LAST.UID)
                            rmv_stg = Stage.AFTER_LAST;
                        else if (rmstage_id == Stage.BEFORE_FIRST.UID)
                            rmv_stg = Stage.BEFORE_FIRST;
                        else
                            rmv_stg = project.Stages.ToList().Find(s => s.UID == rmstage_id);
                        val_l1.Add(new Tuple<int, Stage, Stage>(val_l2, input_stg, rmv_stg));
                    }

                    lnr_to_interface_layers[lnr_uid] = val_l1;
                }
            }


            var cntr1 = shObject.ReadInt32();
            lnr_to_rid2jnid = new Dictionary<string, Dictionary<(int, int), int>>(cntr1);
            for (int i = 0; i < cntr1; i++)
            {
                var key_l1 = shObject.ReadString();
                var cnt = shObject.ReadInt32();
                var val_l1 = new Dictionary<(int, int), int>(cnt);
                for (int j = 0; j < cnt; j++)
                {
                    var val_l2_k1 = shObject.ReadInt32();
                    var val_l2_k2 = shObject.ReadInt32();
                    var key_l2 = (val_l2_k1, val_l2_k2);

                    var val_l2_v1 = shObject.ReadInt32();

                    val_l1[key_l2] = val_l2_v1;
                }
                lnr_to_rid2jnid[key_l1] = val_l1;
            }


            // Caps the warning at one message; entries whose node uID is missing from uid2jn are
            // left out of the rebuilt map.
            int jn_not_found = 0;
            var cntr2 = shObject.ReadInt32();
            this.lnr_to_jnid2jn = new Dictionary<string, Dictionary<(int, int), JointNode>>(cntr2);
            for (int i = 0; i < cntr2; i++)
            {
                var key_l1 = shObject.ReadString();

                var cnt = shObject.ReadInt32();
                var val_l1 = new Dictionary<(int, int), JointNode>(cnt);

                for (int j = 0; j < cnt; j++)
                {
                    var val_l2_k1 = shObject.ReadInt32();
                    var val_l2_k2 = shObject.ReadInt32();

                    var key_l2 = (val_l2_k1, val_l2_k2);
                    string jn_uid = shObject.ReadString();
                    if (uid2jn.ContainsKey(jn_uid))
                        val_l1[key_l2] = uid2jn[jn_uid];
                    else if (jn_not_found < 1)
                    {
                        Log = ("<WARNING>There are updates to the support elements and/or its dependencies. Please re-mesh and save as necessary.");
                        jn_not_found++;
                    }
                }
                lnr_to_jnid2jn[key_l1] = val_l1;
            }


            var cntr3 = shObject.ReadInt32();
            // Face keys are rebuilt as new lists, one int at a time, mirroring the
            // count-then-items layout written by toSerialObject.
            lnr_to_face2interface = new Dictionary<string, Dictionary<List<int>, Tuple<List<int>, bool> >>(cntr3);
            for (int i = 0; i < cntr3; i++)
            {
                var key_l1 = shObject.ReadString();

                var cnt = shObject.ReadInt32();
                var val_l1 = new Dictionary< List<int>, Tuple<List<int>, bool> > (cnt);

                for (int j = 0; j < cnt; j++)
                {
                    var key_l2_cnt = shObject.ReadInt32();
                    var val_l2_k1 = new List<int>(key_l2_cnt);
                    for(int k=0;k<key_l2_cnt;k++)
                    {
                        var val_l3 = shObject.ReadInt32();
                        val_l2_k1.Add(val_l3);
                    }

                    var val_l2_v1_cnt = shObject.ReadInt32();
                    var val_l2_v1 = new List<int>(val_l2_v1_cnt);
                    for (int k = 0; k < val_l2_v1_cnt; k++)
                    {
                        var val_l3 = shObject.ReadInt32();
                        val_l2_v1.Add(val_l3);
                    }

                    var val_l2_endInt = shObject.ReadBoolean();

                    val_l1[val_l2_k1]= new Tuple<List<int>, bool>(val_l2_v1, val_l2_endInt);
                }
                lnr_to_face2interface[key_l1] = val_l1;
            }

        }

        /// <summary>
        /// Reads nothing from the reader and leaves all state unchanged.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, Object> idToObjectMap)
        {
        }
        #endregion

        #region __PUBLIC METHODS__
        /// <summary>
        /// Returns without changes when the solid jointer, its closed nodes, the lining composition
        /// or the liner properties are null, or when the lining has no interface. Otherwise it
        /// replaces this liner's four maps but adds to the shared nid2rid_void and rid2jn.
        /// </summary>
        public void ConstructInterfaces(LinerGeometryNode lnr, IReadOnlyCollection<IReadOnlyList<IReadOnlyList<int>>> faces, StagedSolidJointer sJointer)
        {//@impt
            Log = "";

            var closednodes = sJointer?.ClosedNodes;
            if (closednodes is null)
                return;

            var lnr_op = lnr?.ParentOperation as LinerOperationNode;
            var lnr_op_lindata = lnr_op?.AppliedProperty as LiningData;
            if (lnr_op_lindata?.Composition == null || lnr?.LinerAppProp is null)
                return;
            if (!lnr_op_lindata.HasInterface)
                return;

            // Per-layer stages come from each composite item relative to the liner operation's
            // install and removal stages.
            var installstage = lnr_op.Duration.InstallationStage;
            var removalstage = lnr_op.Duration.RemovalStage;

            bool flipLnrOrientationAndInt = lnr.LinerAppProp.FlipLinerOrientation;

            List<Tuple<int, Stage, Stage>> new_layers = new List<Tuple<int, Stage, Stage>>();
            // Only InterfaceData items become layers, identified by their composition index.
            // Layers that install at AFTER_LAST never exist and are skipped, e.g. a composition of
            // [lining, interface, lining, interface] gives layers 1 and 3.
            for (int i = 0; i < lnr_op_lindata.Composition.Count; i++)
            {
                CompositeItem ci = lnr_op_lindata.Composition[i];
                if (ci?.Item is InterfaceData int_data)
                {
                    var int_install = ci.InstallationStage(installstage, removalstage);
                    var int_rmENd = ci.RemovalStage(installstage, removalstage);
                    if (int_install != Stage.AFTER_LAST)
                        new_layers.Add(new Tuple<int, Stage, Stage>(i, int_install, int_rmENd));
                }
            }
            // With no interface layer that ever exists, this liner's maps keep whatever they held
            // before.
            if (!new_layers.Any())
                return;

            var rid2jnid = new Dictionary<(int, int), int>();
            var jnid2jn = new Dictionary<(int, int), JointNode>();
            // The comparer lets face keys match by content, since each key is a freshly built
            // list.
            var face2interface = new Dictionary<List<int>, Tuple<List<int>, bool>>(new Mesher3D.IntOrderEqualityComparer());

            foreach (var face in faces.SelectMany(connected => connected)) //all faces, even exposed bits or closed bits
            {
                // The end layer is the last in composition order; its face is taken from the solid
                // jointer at that layer's install stage, and if one exists it is used as the end
                // interface directly.
                var endLyr = new_layers.Last();
                var endInt_JointFace = sJointer.GetJointFace(lnr.UID, face, endLyr.Item2); //_NOTE: at end interface, skin the iFace since the adjacent jSolid/liner may have been refinemented already.
                var endInt_ex = (endInt_JointFace != null);
                var endInt_jFace = (endInt_ex) ? new List<int>(endInt_JointFace) : new List<int>();

                foreach (var lyr_install_stg in new_layers)
                {
                    //@1. CACHE JNs
                    var lyr = lyr_install_stg.Item1;
                    var _install_stage = lyr_install_stg.Item2;
                    var _removal_stage = lyr_install_stg.Item3;

                    var iFace = new List<int>();
                    // Reference comparison of tuples: this branch is taken only for the end-layer
                    // tuple itself.
                    if (lyr_install_stg == new_layers.Last() && endInt_ex)
                    {
                        iFace = endInt_jFace;
                    }
                    else
                    {
                        // Seeding is needed only when there is no end face, because only then does
                        // rid_update read nid2rid_void. An entry is replaced when absent, or when
                        // the new removal stage is not after the stored install stage and the
                        // stored removal stage is not after the new install stage.
                        if (!(endInt_ex))
                        {
                            for (int j = 0; j < face.Count(); j++) //initialise
                            {
                                var rid_new = face[j];
                                var idxkey = (lyr, rid_new);
                                if ((!nid2rid_void.ContainsKey(idxkey))
                                    || ((project.lessThanOrEqual(_removal_stage, nid2rid_void[idxkey].Item2)) //_check the invalid stage cases.
                                    && (project.lessThanOrEqual(nid2rid_void[idxkey].Item3, _install_stage)))
                                    )
                                {//initialise nid2rid_void to negative as a "flag" to let identfify 
                                    nid2rid_void[idxkey] = new Tuple<int, Stage, Stage>((-rid_new), _install_stage, _removal_stage);
                                }
                            }
                        }

                        // endInt_jFace[j] is indexed by the same position as face[j], so the solid
                        // jointer's face is expected to list its nodes in the same order.
                        for (int j = 0; j < face.Count(); j++)
                        {
                            var rid_new = face[j];
                            var idxkey = (lyr, rid_new);
                            var isRid_ClosedNode = closednodes.Contains(rid_new);
                            // Flags the outermost non-end layer: the first layer normally, or the
                            // last when the liner orientation is flipped, and only when there are
                            // at least two layers.
                            var isLast_NonEnd_Lyr = (new_layers.Count > 1) && ((flipLnrOrientationAndInt) ? lyr_install_stg == new_layers.Last() : lyr_install_stg == new_layers.First());
                            // Chooses the key for this node: closed nodes keep their own ID; with
                            // an end face, the outermost non-end layer keeps the original node and
                            // other layers take the matching end-face node; otherwise the redirect
                            // ID from nid2rid_void is used.
                            var rid_update = (isRid_ClosedNode) ? rid_new:
                                (endInt_ex) ? ((isLast_NonEnd_Lyr) ? rid_new :  endInt_jFace[j]) :
                                nid2rid_void[idxkey].Item1;
                            var iid_new = (lyr, rid_update); //@_NOTE: an iid cannot be the same as the rid, since ANY iid changes trigger an update/rebuild without checking all rid's inverse mapping!

                            int cur_jID = -1;
                            // Closed nodes get no interface JointNode; their original node ID goes
                            // straight into the interface face.
                            if (isRid_ClosedNode)
                                cur_jID = rid_new;
                            else if ((!rid2jn.ContainsKey(iid_new)) || (!IsActiveJn(rid2jn[iid_new], _install_stage)) )
                            {
                                // A new node is made when the key has no node, or none of its
                                // nodes is active at this layer's install stage, e.g. an earlier
                                // node covering [S1,S3) does not cover install stage S3, so a
                                // second node is appended.
                                var jn_new = new JointNode(rid_new, jID, _install_stage, _removal_stage, project);

                                // The per-liner map is keyed by the internal ID, whereas rid2jnid
                                // is keyed by (layer, redirect ID).
                                var key = (lyr, jID);
                                jnid2jn[key] = jn_new;

                                rid2jnid[iid_new] = jID;
                                if (rid2jn.ContainsKey(iid_new))
                                {
                                    rid2jn[iid_new].Add(jn_new);
                                }
                                else
                                {
                                    rid2jn[iid_new] = new List<JointNode>() { jn_new };
                                }
                                cur_jID = jID;
                                jID++;
                            }
                            else
                            {
                                // An active node already exists for this stage, so it is shared
                                // and no ID is used up.
                                var jn_init = GetActiveJn(rid2jn[iid_new], _install_stage);

                                var key = (lyr, jn_init.jID_internal);
                                jnid2jn[key] = jn_init;

                                rid2jnid[iid_new] = jn_init.jID_internal;
                                cur_jID = rid2jnid[iid_new];
                            }
                            if (cur_jID >= 0)
                                iFace.Add(cur_jID);
                        }
                    }

                    // The end face flag is true when iFace is the very list taken from the solid
                    // jointer, or for composition index 0.
                    if (iFace != null && iFace.Any())
                    {
                        var key = new List<int>() { lyr };
                        key.AddRange(face);
                        face2interface.ContainsKey(key);
                       face2interface[key] = new Tuple<List<int>, bool>( iFace, ((iFace == endInt_jFace)|| lyr==0 ));


                    }
                }
            }

            // Orders layers by composition index, which the backward walks in
            // GetPreviousInterfaceLayer and IsAfterInterface rely on.
            new_layers.Sort(delegate (Tuple<int, Stage, Stage> a, Tuple<int, Stage, Stage> b)
            {
                return (a.Item1 < b.Item1) ? -1 : ((a.Item1 == b.Item1) ? 0 :  1);
            });

            lnr_to_interface_layers[lnr.UID] = new_layers;
            lnr_to_rid2jnid[lnr.UID] = rid2jnid;
            lnr_to_jnid2jn[lnr.UID] = jnid2jn;
            lnr_to_face2interface[lnr.UID] = face2interface;
        }






        /// <summary>
        /// Must be called before LocalJID2SolidJointNode is read; until then the property is null.
        /// </summary>
        public void UpdateLocalJID2SolidJointNode(StagedSolidJointer j)
        {
            LocalJID2SolidJointNode = j.LocalJID2SolidJointNode();
        }
        public Dictionary<int, SolidJointNode> LocalJID2SolidJointNode { get; private set; }

        /// <summary>
        /// Builds the same [layer, face...] key as ConstructInterfaces and returns a copy of the
        /// stored interface face. When the liner or key is unknown, it returns an empty list and
        /// sets isEndInterface to false.
        /// </summary>
        public List<int> GetInterface(string lnr_uid, int interface_layer_i, List<int> face, out bool isEndInterface)
        {
            isEndInterface = false;
            var key = new List<int>() { interface_layer_i };
            key.AddRange(face);
            if (!lnr_to_face2interface.ContainsKey(lnr_uid) || !lnr_to_face2interface[lnr_uid].ContainsKey(key))
                return new List<int>();

            var list = new List<int>(lnr_to_face2interface[lnr_uid][key].Item1);
            isEndInterface = lnr_to_face2interface[lnr_uid][key].Item2;
            return list;
        }


        /// <summary>
        /// Returns a copy of the interface face of the nearest earlier layer that covers layer j's
        /// stages. It falls back to a copy of the original face when there are no layers, no such
        /// layer, or no entry for the face.
        /// </summary>
        public List<int> GetInterfacePrevious(string lnr_uid, int interface_layer_j, List<int> face)
        {
            if (!lnr_to_interface_layers.ContainsKey(lnr_uid) || !lnr_to_interface_layers[lnr_uid].Any() || !lnr_to_face2interface.ContainsKey(lnr_uid))
                return new List<int>(face);

            int interface_layer_i = GetPreviousInterfaceLayer(lnr_uid, interface_layer_j);
            if (interface_layer_i < 0)
                return new List<int>(face);

            var key = new List<int>() { interface_layer_i };
            key.AddRange(face);
            if (!lnr_to_face2interface[lnr_uid].ContainsKey(key))
            {
                return new List<int>(face);
            }

            return new List<int>(lnr_to_face2interface[lnr_uid][key].Item1);
        }
        /// <summary>
        /// Walks backwards from layer j to the first earlier layer whose range contains j's range.
        /// For layers [(0,S1,S5),(2,S2,S4)] and j=2 it returns 0. If layer 0 were (S3,S5), S3 falls
        /// strictly inside (S2,S4), giving -1. If layer j is first, it returns -1.
        /// </summary>
        public int GetPreviousInterfaceLayer(string lnr_uid, int interface_layer_j)
        {
            //@layer_k cannot be before J, and the stage must cover range of interface layer j.
            if (!lnr_to_interface_layers.ContainsKey(lnr_uid) || !lnr_to_interface_layers[lnr_uid].Any())
                return -1;

            var lnrs = lnr_to_interface_layers[lnr_uid];
            var current_layer_out = lnrs.Find(l => l.Item1 == interface_layer_j);
            var st = current_layer_out.Item2;
            var en = current_layer_out.Item3;
            var idx = lnrs.IndexOf(current_layer_out);
            idx--;

            int out_layer = -1;
            // A conflicting layer only sets -1 and the walk continues. If the walk reaches index 0
            // without either case, the first layer's index is kept.
            for (; idx >= 0; idx--)
            {//_NOTE: adjacency also consider the previous layer is null.
                out_layer = lnrs[idx].Item1;
                var curr_st = lnrs[idx].Item2;
                var curr_en = lnrs[idx].Item3;

                if ( project.lessThanOrEqual(curr_st, st) && project.lessThanOrEqual(en, curr_en)) //preserve (i,st:end)
                {
                    break;
                }
                else if ((project.lessThan(st, curr_st) && project.lessThan(curr_st, en)) || (project.lessThan(st, curr_en) && project.lessThan(curr_en, en))) //invalid case (i,st:curr_st)->(j,curr_st:end) or (i,st:curr_en)->(j,curr_en:end)
                {
                    out_layer = -1;
                }
            }

            return out_layer;
        }
        /// <summary>
        /// Returns false only when the liner has no layers; otherwise it returns true and sets
        /// interface_layer_i to the highest-indexed layer below layer_n that is active at s, or
        /// leaves it at -1 when none is.
        /// </summary>
        public bool IsAfterInterface(string lnr_uid, int layer_n, Stage s, out int interface_layer_i)
        {
            interface_layer_i = -1;
            if (!lnr_to_interface_layers.ContainsKey(lnr_uid) || !lnr_to_interface_layers[lnr_uid].Any())
                return false;

            foreach (var lyr_interface_iter in lnr_to_interface_layers[lnr_uid].Reverse<Tuple<int, Stage, Stage>>())
            {//@reverse to find the latest 
                var lyr_interface_i = lyr_interface_iter.Item1;
                var st = lyr_interface_iter.Item2;
                var en = lyr_interface_iter.Item3;
                if (lyr_interface_i < layer_n && project.lessThanOrEqual(st, s) && project.lessThan(s, en))
                {
                    interface_layer_i = lyr_interface_i;
                    return true;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns this liner's nodes of layer_i whose install stage equals s, each internal ID
        /// once. The first pass only counts entries to size the result, so the capacity can exceed
        /// the result when nodes repeat.
        /// </summary>
        public IReadOnlyList<JointNode> GetNewInterfaceNodes(string lnr_uid, int layer_i, Stage s)
        {
            if (!lnr_to_jnid2jn.ContainsKey(lnr_uid))
                return new List<JointNode>();

            int len = 0;
            foreach (var kvp in lnr_to_jnid2jn[lnr_uid])
            {
                var lyr = kvp.Key.Item1;
                var jid_org = kvp.Key.Item2;
                var jn = kvp.Value;
                if (lyr != layer_i || jn.install_stage != s)
                    continue;
                len++;
            }

            var uids = new HashSet<int>();
            var res = new List<JointNode>(len);
            foreach (var kvp in lnr_to_jnid2jn[lnr_uid])
            {
                var lyr = kvp.Key.Item1;
                var jid_org = kvp.Key.Item2;
                var jn = kvp.Value;
                if (lyr != layer_i || jn.install_stage != s || uids.Contains(jn.jID_internal))
                    continue;
                res.Add(jn);
                uids.Add(jn.jID_internal);
            }

            return res.AsReadOnly();
        }
        /// <summary>
        /// Spans every liner built since the last Clear or load, not only one liner.
        /// </summary>
        public IReadOnlyList<JointNode> GetAddedInterfaceNodes()
        {
            return rid2jn.Values.SelectMany(n => n).ToList().AsReadOnly();
        }
        /// <summary>
        /// Numbers unnumbered nodes consecutively and returns the next free ID, e.g. nid_start 100
        /// and three nodes with one already numbered gives 100 and 101, returning 102.
        /// </summary>
        public int NumberInterfaceNodes(string lnr_uid, int layer_i, Stage s, int nid_start)
        {
            var nid = nid_start;
            var interfaces = GetNewInterfaceNodes(lnr_uid, layer_i, s);
            foreach (var jn in interfaces)
            {
                if (jn.IsNumbered())
                    continue;
                jn.nID = nid;
                nid++;
            }
            return nid;
        }
        /// <summary>
        /// Resets only nodes reachable through the per-liner maps to -1; nodes held only in rid2jn
        /// keep their numbers.
        /// </summary>
        public void ClearNodeNumbers()
        {
            if (this.lnr_to_jnid2jn is null)
                return;

            foreach (var layerdict in this.lnr_to_jnid2jn.Values)
            {
                foreach (var jn in layerdict.Values)
                {
                    jn.nID = -1;
                }
            }
        }
        /// <summary>
        /// Returns the node under (layer_i, jID) only if s lies in its half-open range [install,
        /// removal); otherwise, or when the key is unknown, it returns null.
        /// </summary>
        public JointNode GetActiveJointNode(string lnr_uid, int layer_i, int jID, Stage s)
        {
            var key = (layer_i, jID);
            if (!this.lnr_to_jnid2jn.ContainsKey(lnr_uid) || !this.lnr_to_jnid2jn[lnr_uid].ContainsKey(key))
                return null;

            var jn = this.lnr_to_jnid2jn[lnr_uid][key];
            if (project.lessThanOrEqual(jn.install_stage, s) && project.lessThan(s, jn.remove_stage))
                return jn;
            return null;
        }

        #endregion

        #region __HELPER METHODS__
        /// <summary>
        /// The range is half-open: a node removed at stage S is no longer active at S.
        /// </summary>
        private bool IsActiveJn(IList<JointNode> jns, Stage s)
        {
            return jns.Any(jn => project.lessThanOrEqual(jn.install_stage, s) && project.lessThan(s, jn.remove_stage));
        }

        /// <summary>
        /// When several nodes are active, the first in list order is returned, which is the
        /// earliest added.
        /// </summary>
        private JointNode GetActiveJn(IList<JointNode> jns, Stage s)
        {
            if (!IsActiveJn(jns, s))
                return null;

            return jns.First(jn => project.lessThanOrEqual(jn.install_stage, s) && project.lessThan(s, jn.remove_stage));
        }

        #endregion
    }
}
