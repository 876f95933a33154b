/*
 * Builds and tracks the interface nodes that joint a staged liner's layers to each other and to
 * neighbouring solid elements, and answers staged queries about them. ConstructInterfaces splits a
 * liner's interface layers into stage intervals and walks every liner face. Each face position
 * gets the liner node itself for closed nodes, the solid jointer's local joint ID on the outermost
 * layer, or a newly numbered InterfaceNode, and each interval is recorded as one Interfacing per
 * liner in lnr_to_interfaces. Between calls to Clear the maps nid2rid_void, rid2jn and
 * lnr_to_interfaces and the jID counter are shared across liners, so a node still active at a
 * later interval's start is reused rather than recreated. Query methods look up the single
 * Interfacing active at a stage, number new nodes, and translate liner element nodes into
 * interface or solid global IDs, while toSerialObject and fromSerialObject persist the same state
 * with readers for older file layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORRAVIA;
using devDept.Geometry;

using Newtonsoft.Json.Linq;

namespace RS3 {
    /// <summary>
    /// Handle all interface jointing of LinerInterfaceElements and InterfaceNodes.
    /// This class is thread-safe after constructing the following dictionaries and assuming these dictionaries are not changed externally:
    ///     lnr_to_interfaces, rid2jn, nid2rid_void
    /// </summary>
    internal class LiningInterfaceJointer : ISerialHierarchicalConvertible {
        // Private
        private IStagedProject _proj = null;
        /// <summary>
        /// Mesher used only to find the solid element on the far side of a liner face;
        /// ConstructInterfaces returns without building anything while it is null.
        /// </summary>
        private IMesher3D _m3D = null;
        /// <summary>
        /// Source of closed nodes, per-stage solid jointers and the local-to-global solid joint
        /// map; ConstructInterfaces and GetSolidElementJointFace return early without it.
        /// </summary>
        private StagedSolidJointer _ssJointer = null;
        /// <summary>
        /// Collects user-facing warnings; Clear, toSerialObject, fromSerialObject and
        /// ConstructInterfaces each start it empty.
        /// </summary>
        public string Log { get; private set; } = "";
        /// <summary>
        /// Next internal joint ID to hand out; ConstructInterfaces gives it to each new
        /// InterfaceNode and then increments it, so IDs stay distinct across all liners built since
        /// the last Clear.
        /// </summary>
        private int jID = -1;
        /// <summary>
        /// Starting value passed to Clear, kept next to jID so both are written and read back
        /// together.
        /// </summary>
        private int jID_init = -1;
        // key: (nID, jID); value: (eID, install stage, remove stage);
        private Dictionary<(int,int), Tuple<int, Stage, Stage>> nid2rid_void = new Dictionary<(int, int), Tuple<int, Stage, Stage>>();
        // Key: (eID, jID); value: Interface Nodes corresponding to the interface element/jointing node
        private Dictionary<(int,int), IList<InterfaceNode>> rid2jn = new Dictionary<(int, int), IList<InterfaceNode>>();
        // Key: (LinerUID); value: List of jointed interface
        private Dictionary<string, List<Interfacing>> lnr_to_interfaces = new Dictionary<string, List<Interfacing>>();
        // Properties
        public Dictionary<int, SolidJointNode> LocalJID2SolidJointNode { get; private set; }

        /// <summary>
        /// Reads the solid jointer's local-joint-ID map once here; GetNodeChangeID and
        /// GetSlaveNodeID use this property rather than calling sJointer again.
        /// </summary>
        public LiningInterfaceJointer(IStagedProject proj, IMesher3D msh, StagedSolidJointer sJointer) {
            _proj = proj;
            _m3D = msh;
            _ssJointer = sJointer;
            LocalJID2SolidJointNode = sJointer.LocalJID2SolidJointNode();
        }

        /// <summary>
        /// Clear mappings from liners and liner elements to interfaces 
        /// </summary>
        public void Clear(int jID_start) {
            // Run before a batch of ConstructInterfaces calls: it sets the first joint ID to hand
            // out and empties the shared maps, since nodes left in rid2jn would otherwise be found
            // active and reused by the next build.
            jID = jID_start;
            jID_init = jID_start;
            nid2rid_void.Clear();
            rid2jn.Clear();
            lnr_to_interfaces.Clear();
            Log = "";
        }

        // Serialization
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The write order, counters, nid2rid_void, rid2jn, then lnr_to_interfaces, is the
            // order the newest branch of fromSerialObject reads back, so a field added here must
            // be added there at the same position.
            Log = "";
            // Not serializing so we need to reinitialize
            shObject.Write(jID);
            shObject.Write(jID_init);
            //
            shObject.Write(nid2rid_void.Count);
            foreach (var kv in nid2rid_void) {
                var k = kv.Key;
                // Keys are written as their two ints; in ConstructInterfaces these are the
                // interface layer index and the liner node ID.
                shObject.Write(k.Item1);
                shObject.Write(k.Item2);
                var v = kv.Value;
                shObject.Write(v.Item1);
                // Stages are stored by UID and resolved against the project's stage list on load.
                shObject.Write(v.Item2.UID);
                shObject.Write(v.Item3.UID);
            }
            //
            shObject.Write(rid2jn.Count);
            foreach (var kv in rid2jn) {
                var k = kv.Key;
                shObject.Write(k.Item1);
                shObject.Write(k.Item2);
                var v = kv.Value;
                // Each rid2jn entry is a count followed by its nodes, the list layout
                // fromSerialObject reads for files from version 3.007 on.
                shObject.Write(v.Count);
                foreach (var vv in v)
                {
                    vv.toSerialObject(shObject, shDoc);
                }
            }
            // 3 Jul 2021 ( V3.006 )
            shObject.Write(lnr_to_interfaces.Count);
            // Interfacing objects write only the UIDs of their nodes; every such node was taken
            // from or added to rid2jn during construction, so it is written above and can be
            // relinked by UID when read.
            foreach (var kv in lnr_to_interfaces)
            {
                var k = kv.Key;
                var v = kv.Value;
                shObject.Write(k);
                shObject.Write(v.Count);
                foreach (var vv in v)
                {
                    vv.toSerialObject(shObject, shDoc);
                }
            }
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The file version chosen here decides below which layout is read for each block.
            double ver = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            Log = "";

            // Files before version 2.013 carry no joint-ID counters, so jID and jID_init keep the
            // values they had before loading.
            if (2.013 <= ver)
            {
                jID = shObject.ReadInt32();
                jID_init = shObject.ReadInt32();
            }
            // Node IDs and staging for Interface/Jointer node as key of nid2rid
            int nid2rid_void_len = shObject.ReadInt32();
            // Entries are rebuilt with stages resolved from their stored UIDs: the two sentinel
            // UIDs map to BEFORE_FIRST and AFTER_LAST, any other UID is searched in the project's
            // stages and becomes null when no stage matches, as List.Find returns the default.
            nid2rid_void = new Dictionary<(int, int), Tuple<int, Stage, Stage>>(nid2rid_void_len);
            for (var i = 0; i < nid2rid_void_len; i++) {
                int nID = shObject.ReadInt32();
                int jID = shObject.ReadInt32();
                var k = (nID, jID);
                int eID = shObject.ReadInt32();
                string in_stage_id = shObject.ReadString();
                string rm_stage_id = shObject.ReadString();

                Stage inStage = in_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                                in_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                                _proj.Stages.ToList().Find(s => s.UID == in_stage_id);
                //
                Stage rmStage = rm_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                                rm_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                                _proj.Stages.ToList().Find(s => s.UID == rm_stage_id);

                nid2rid_void[k] = new Tuple<int, Stage, Stage>(eID, inStage, rmStage);
            }

            // Every InterfaceNode read below is indexed by its uID, so Interfacing entries, which
            // store only node UIDs, link back to the very node objects held in rid2jn.
            var jns = new Dictionary<string, InterfaceNode>();

            int s_rid2jn = shObject.ReadInt32();
            // Before version 3.007 each rid2jn key stored a single node, which is wrapped in a
            // one-element list to fit the current list-valued map.
            if (ver < 3.007)
            {
                rid2jn = new Dictionary<(int, int), IList<InterfaceNode>>(s_rid2jn);

                for (int i = 0; i < s_rid2jn; i++)
                {
                    int eID = shObject.ReadInt32();
                    int iID = shObject.ReadInt32();
                    var k = (eID, iID);
                    // V.3.008: Added as dependency, install, and remove stage
                    InterfaceNode jn = new InterfaceNode(_proj);
                    jn.fromSerialObject(shObject, shDoc);
                    rid2jn[k] = new List<InterfaceNode> { jn };
                    jns[jn.uID] = jn;
                }
            }
            else
            {
                // From version 3.007 on each key holds a count and then that many nodes, one for
                // each stage span in which a node was created under that key.
                rid2jn = new Dictionary<(int, int), IList<InterfaceNode>>(s_rid2jn);
                for (int k = 0; k < s_rid2jn; k++)
                {
                    int eID = shObject.ReadInt32();
                    int iID = shObject.ReadInt32();
                    var key = (eID, iID);
                    // V.3.008: Added as dependency, install, and remove stage
                    int s_jn = shObject.ReadInt32();
                    var v = new List<InterfaceNode>(s_jn);
                    for (int m = 0; m < s_jn; m++)
                    {
                        InterfaceNode jn = new InterfaceNode(_proj);
                        jn.fromSerialObject(shObject, shDoc);
                        v.Add(jn);
                        jns[jn.uID] = jn;
                    }

                    rid2jn[key] = v;
                }
            }

            // 3 Jul 2021 ( V3.006 )
            if (ver <= 3.012)
            {
                // Files up to version 3.012 stored four separate per-liner maps instead of
                // Interfacing objects; they are read into these temporaries and merged into one
                // Interfacing per liner further down.
                var s_lnr_to_interfaces = new Dictionary<string, List<Tuple<int, Stage, Stage>>>();
                var s_layer2rid = new Dictionary<string, Dictionary<(int, int), int>>();
                var s_layer2jn = new Dictionary<string, Dictionary<(int, int), InterfaceNode>>();
                var s_f2i = new Dictionary<string, Dictionary<List<int>, Tuple<List<int>, bool>>>();
                // The liner-to-interface-layer block exists only from version 2.011; for older
                // files this map stays empty, so the merge loop below runs zero times and no
                // Interfacing is rebuilt.
                if (2.011 <= ver)
                {
                    int s_lnr_to_interface = shObject.ReadInt32();
                    s_lnr_to_interfaces = new Dictionary<string, List<Tuple<int, Stage, Stage>>>(s_lnr_to_interface);
                    for (int i = 0; i < s_lnr_to_interface; ++i)
                    {
                        string k = shObject.ReadString();
                        int s_interface = shObject.ReadInt32();
                        var v = new List<Tuple<int, Stage, Stage>>(s_lnr_to_interface);
                        for (int h = 0; h < s_interface; h++)
                        {
                            int ilyr = shObject.ReadInt32();
                            string instage_id = shObject.ReadString();
                            string rmstage_id = shObject.ReadString();
                            Stage lyrInStage = instage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                                            instage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                                            _proj.Stages.ToList().Find(s => s.UID == instage_id);
                            //
                            Stage lyrRmStage = rmstage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                                            rmstage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                                            _proj.Stages.ToList().Find(s => s.UID == rmstage_id);
                            v.Add(new Tuple<int, Stage, Stage>(ilyr, lyrInStage, lyrRmStage));
                        }

                        s_lnr_to_interfaces[k] = v;
                    }
                }
                //
                int s_layer2jnID = shObject.ReadInt32();
                s_layer2rid = new Dictionary<string, Dictionary<(int, int), int>>(s_layer2jnID);
                for (int i = 0; i < s_layer2jnID; ++i)
                {
                    string k = shObject.ReadString();
                    int s_r2jn = shObject.ReadInt32();
                    var v = new Dictionary<(int, int), int>(s_r2jn);
                    for (int h = 0; h < s_r2jn; h++)
                    {
                        int eID = shObject.ReadInt32();
                        int jID = shObject.ReadInt32();
                        var r_j = (eID, jID);
                        int jid = shObject.ReadInt32();
                        v[r_j] = jid;
                    }

                    s_layer2rid[k] = v;
                }
                //
                const int WARNING_MAX = 1;
                // The warning is added at most once however many node UIDs are missing, and a
                // missing node is simply left out of the per-liner map.
                int num_warnings = 0;
                int n_layer2jn = shObject.ReadInt32();
                s_layer2jn = new Dictionary<string, Dictionary<(int, int), InterfaceNode>>(n_layer2jn);
                for (int i = 0; i < n_layer2jn; ++i)
                {
                    string k = shObject.ReadString();
                    int s_jn = shObject.ReadInt32();
                    var v = new Dictionary<(int, int), InterfaceNode>(s_jn);
                    for (int h = 0; h < s_jn; h++)
                    {
                        int eID = shObject.ReadInt32();
                        int jID = shObject.ReadInt32();
                        var r_j = (eID, jID); // eID and jID for corresponding jn.
                        string jn_uid = shObject.ReadString();
                        if (jns.ContainsKey(jn_uid)) {
                            v[r_j] = jns[jn_uid];
                        }
                        else if (num_warnings < WARNING_MAX) {
                            Log += $"<WARNING>There are updates to the support elements and/or its dependencies. Please re-mesh and save as necessary.{Environment.NewLine}";
                            ++num_warnings;
                        }
                    }

                    s_layer2jn[k] = v;
                }
                //
                int s_face2itf = shObject.ReadInt32();
                s_f2i = new Dictionary<string, Dictionary<List<int>, Tuple<List<int>, bool>>>(s_face2itf);
                for (int i = 0; i < s_face2itf; ++i)
                {
                    string k = shObject.ReadString();
                    int s_f2inod = shObject.ReadInt32();
                    var v = new Dictionary<List<int>, Tuple<List<int>, bool>>(s_f2inod);
                    for (int h = 0; h < s_f2inod; h++)
                    {
                        int n1 = shObject.ReadInt32();
                        var nIDs = new List<int>(n1);
                        for (int j = 0; j < n1; j++)
                        {
                            //
                            int nID = shObject.ReadInt32();
                            nIDs.Add(nID);
                        }

                        //
                        int n2 = shObject.ReadInt32();
                        var nIDs2 = new List<int>(n2);
                        for (int j = 0; j < n2; j++)
                        {
                            //
                            int nID = shObject.ReadInt32();
                            nIDs2.Add(nID);
                        }

                        //
                        bool b = shObject.ReadBoolean();
                        //
                        v[nIDs] = new Tuple<List<int>, bool>(nIDs2, b);
                    }

                    s_f2i[k] = v;
                }

                // Settng staging
                Stage inStage = null, rmStage = null;
                // One install and one removal stage are shared by every rebuilt Interfacing: the
                // earliest install stage and the earliest removal stage over all legacy nodes, as
                // lessThan keeps the earlier of each pair; nodes installed at S3 and S1, for
                // example, give S1.
                foreach (var D in s_layer2jn.Values) {
                    foreach (var D2 in D.Values) {
                        var st_in = D2.install_stage;
                        var st_rm = D2.remove_stage;
                        inStage = inStage == null ? st_in : _proj.lessThan(st_in, inStage) ? st_in : inStage;
                        rmStage = rmStage == null ? st_rm : _proj.lessThan(st_rm, rmStage) ? st_rm : rmStage;
                    }
                }
                //
                int layNum = Math.Min(Math.Min(Math.Min(s_lnr_to_interfaces.Count, s_f2i.Count),
                                               s_layer2jn.Count),
                                      s_layer2rid.Count);
                // Merging walks the first layNum liner keys of the staging map, layNum being the
                // smallest of the four map sizes, and builds an Interfacing only when all four
                // maps hold that liner.
                for (int i = 0; i < layNum; ++i)
                {
                    var tup = s_lnr_to_interfaces.ElementAt(i);
                    string key = tup.Key;
                    if (s_lnr_to_interfaces.ContainsKey(key) &&
                        s_f2i.ContainsKey(key) &&
                        s_layer2jn.ContainsKey(key) &&
                        s_layer2rid.ContainsKey(key))
                    {
                        var s_interfaceLayers = s_lnr_to_interfaces[key].Select(ilyr => ilyr.Item1).ToList();
                        var s_rid2jid = s_layer2rid[key];
                        var s_jnID2jn = s_layer2jn[key];
                        var s_face2jn = s_f2i[key];
                        // When no legacy node supplied stages, the Interfacing spans from the
                        // project's first stage to AFTER_LAST.
                        inStage = inStage == null ? _proj.Stages.First() : inStage;
                        rmStage = rmStage == null ? Stage.AFTER_LAST: rmStage;
                        var itf = new Interfacing(key, inStage, rmStage, s_interfaceLayers, s_rid2jid, s_jnID2jn, s_face2jn);
                        if (!lnr_to_interfaces.ContainsKey(key)) {
                            lnr_to_interfaces[key] = new List<Interfacing>();
                        }
                        lnr_to_interfaces[key].Add(itf);
                    }
                } 
            }
            else
            {
                // Files after version 3.012 store each liner's Interfacing list directly; each
                // Interfacing relinks its nodes through jns.
                int n1 = shObject.ReadInt32();
                lnr_to_interfaces = new Dictionary<string, List<Interfacing>>(n1);
                for (int i = 0; i < n1; ++i) {
                    string k = shObject.ReadString();
                    int n2 = shObject.ReadInt32();
                    var v = new List<Interfacing>(n2);
                    for (int j = 0; j < n2; j++){
                        var itf = new Interfacing();
                        itf.fromSerialObject(shObject, shDoc, _proj, jns, Log);
                        v.Add(itf);
                    }

                    lnr_to_interfaces[k] = v;
                }
            }
        }

        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap) {

        }

        #region Construct Interface Jointing Entities
        /// <summary>
        /// Current scope:
        /// - <s,lnr> -> rs_itf; i.e the interafce is constructed on each liners.
        /// - Some Limitations of InterfaceElements:
        ///     - An interface element can only split into at most 2 later interface elements.
        ///     - By all means, LinerInterfaceElement here is a 2D element.
        /// </summary>
        /// <param name="lnr"></param>
        /// <param name="faces"></param>
        /// <param name="face_normals"></param>
        /// <param name="solid_uids"></param>
        public void ConstructInterfaces(LinerGeometryNode lnr, IReadOnlyList<IReadOnlyList<IReadOnlyList<int>>> faces, IList<Vector3D> face_normals, HashSet<string> solid_uids)
        {
            // Builds the interface nodes for one liner. faces and face_normals are parallel, one
            // normal per face group, and each group holds node-ID lists of liner elements; a count
            // mismatch or a missing dependency returns without building anything.
            Log = "";
            if (_m3D == null || _ssJointer == null || faces == null || face_normals == null || solid_uids == null ||
                faces.Count != face_normals.Count)
            {
                return;
            }

            // Nodes in ClosedNodes are jointed by their own liner node ID instead of through an
            // interface node.
            var activeClosedNodes = _ssJointer?.ClosedNodes;
            if (activeClosedNodes == null)
            {
                return;
            }

            List<Tuple<Stage, Stage, List<int>>> interface_staging;
            // Each entry is one stage interval with the ascending interface-layer indices active
            // in it; every interval gets its own Interfacing, appended to the liner's list in the
            // order GetInterfaceStaging returns them.
            if (!GetInterfaceStaging(lnr, out interface_staging)) {
                return;
            }

            foreach (var ilyr in interface_staging) {
                (Stage t0, Stage t1, List<int> interfaceLayerIndex) = (ilyr.Item1, ilyr.Item2, ilyr.Item3);

                //
                var rid2jid = new Dictionary<(int, int), int>(); // per face per duration per node, each liner interface element has a single set of interface nodes.
                // Keyed by (interface layer, internal joint ID); collects every node used in this
                // interval, whether created here or reused from rid2jn.
                var jnID2jn = new Dictionary<(int, int), InterfaceNode>();
                var f2jn = new Dictionary<List<int>, Tuple<List<int>, bool>>(new Mesher3D.IntOrderEqualityComparer()); // key: NodeIDs of liner element, value: NodeIDs of (Ordered) interface element
                //
                for (int c = 0; c < faces.Count; ++c)
                {
                    var face = faces[c];
                    Vector3D normal = face_normals[c];
                    foreach (var INids in face)
                    {
                        //
                        int jside_eID = LiningElementAux.GetConnectingElements(_m3D, INids, normal, solid_uids).Item1;
                        //
                        var eFN = GetSolidElementJointFace(jside_eID, INids, t0);
                        bool hasNeEle = eFN != null;
                        var neIDs = hasNeEle ? new List<int>(eFN) : new List<int>();
                        //
                        foreach (var layer_i in interfaceLayerIndex)
                        {
                            //
                            var nn_IIDs = new List<int>(); // Local InterfaceElement node IDs for the face.
                            // On the outermost interface layer of the interval a face touching a
                            // solid uses the solid's joint IDs directly as its interface nodes, so
                            // no InterfaceNode is created for that layer.
                            if (layer_i == interfaceLayerIndex.Last() && hasNeEle)
                            {
                                nn_IIDs = neIDs;
                            }
                            else
                            {
                                // Against a void, each liner node gets an entry keyed by (layer,
                                // node ID) whose negated node ID serves below as the rid2jn key,
                                // so faces sharing that node on that layer share one interface
                                // node. An existing entry is replaced only when t1 is at or before
                                // its install stage and its removal stage is at or before t0.
                                if (!hasNeEle)
                                {
                                    for (int i = 0; i < INids.Count(); i++)
                                    {
                                        var new_iid = INids[i];
                                        var k1 = (layer_i, new_iid);
                                        //
                                        if ((!nid2rid_void.ContainsKey(k1)) ||
                                            (_proj.lessThanOrEqual(t1, nid2rid_void[k1].Item2) &&
                                                _proj.lessThanOrEqual(nid2rid_void[k1].Item3, t0)))
                                        {
                                            nid2rid_void[k1] = new Tuple<int, Stage, Stage>(-new_iid, t0, t1); // the negative sign indicated that the node points to itself
                                                                                                               // Only when the new staging is inside the staging of previously assigned nodes can overwrite.
                                        }
                                    }

                                }

                                // Assigning
                                for (int i = 0; i < INids.Count(); i++)
                                {
                                    var liner_nid = INids[i];
                                    var k1 = (layer_i, liner_nid);
                                    bool hasActiveCloseNode = activeClosedNodes.Contains(liner_nid);
                                    // With several interface layers the first layer prefers the
                                    // liner node ID as key; e.g. layers [1,3,5] facing a solid key
                                    // layer 1 by liner node, layer 3 by neIDs[i], and layer 5
                                    // takes neIDs directly as above.
                                    bool prefering_same_nID = (interfaceLayerIndex.Count > 1) && (layer_i == interfaceLayerIndex.First());
                                    // pass_nID is the key under which this position's interface
                                    // node is shared: a closed node uses the liner node, a face
                                    // with a solid neighbour uses the liner node or the solid
                                    // joint ID as described above, and a void face uses the
                                    // negated node ID from nid2rid_void.
                                    var pass_nID = hasActiveCloseNode ? liner_nid : hasNeEle ? (prefering_same_nID ? liner_nid : neIDs[i]) : nid2rid_void[k1].Item1;
                                    var k2 = (layer_i, pass_nID);
                                    int v = -1;
                                    // A closed node contributes its own liner node ID and creates
                                    // nothing.
                                    if (hasActiveCloseNode)
                                    {
                                        v = liner_nid;
                                    }
                                    else if ((!rid2jn.ContainsKey(k2)) || (!IsActiveJn(rid2jn[k2], t0)))
                                    {
                                        // A new node is created only when no node under k2 is
                                        // active at t0, i.e. none has install at or before t0 and
                                        // removal after t0. It installs at t0, is removed with its
                                        // liner layer (AFTER_LAST when that layer's staging cannot
                                        // be read), and records the jointed solid element.
                                        GetLiningLayerStaging(lnr, layer_i, out var ys1);
                                        var jn = new InterfaceNode(liner_nid, jID, t0, ys1.Item2, jside_eID, _proj);
                                        var layer_jid = (layer_i, jID);
                                        jnID2jn[layer_jid] = jn;
                                        rid2jid[k2] = jID;
                                        // Appending keeps nodes of earlier intervals under the
                                        // same key, so an interval starting after their removal
                                        // gets its own node while serialization still writes all
                                        // of them.
                                        if (rid2jn.ContainsKey(k2))
                                        {
                                            rid2jn[k2].Add(jn);
                                        }
                                        else
                                        {
                                            rid2jn[k2] = new List<InterfaceNode> { jn };
                                        }

                                        // The new node's internal ID is what goes into the
                                        // interface face, and jID advances so the next node gets a
                                        // different ID.
                                        v = jID;
                                        ++jID;
                                    }
                                    else
                                    {
                                        // A node still active at t0 is reused by its internal ID,
                                        // so faces in this and later intervals or liners sharing
                                        // the key joint to the same node; it is added to this
                                        // interval's maps only if not already present.
                                        var jn = GetActiveJn(rid2jn[k2], t0);
                                        v = jn.jID_internal;
                                        var layer_jid = (layer_i, jn.jID_internal);
                                        if (!jnID2jn.ContainsKey(layer_jid))
                                        {
                                            jnID2jn[layer_jid] = jn;
                                        }

                                        if (!rid2jid.ContainsKey(k2))
                                        {
                                            rid2jid[k2] = jn.jID_internal;
                                        }
                                    }

                                    if (v >= 0)
                                    {
                                        nn_IIDs.Add(v);
                                    }
                                }
                            }

                            //Opposite faces does not exist.
                            if ((nn_IIDs != null && nn_IIDs.Any()))
                            {

                                // Face keys are the layer followed by the liner node IDs, e.g.
                                // layer 2 with nodes [10,11,12] gives [2,10,11,12]; the first face
                                // to claim a key keeps it.
                                var nnn_fkey = FaceToFKey(layer_i, INids);
                                if (!f2jn.ContainsKey(nnn_fkey))
                                {
                                    // The flag is true when the interface nodes are the solid's
                                    // own joint IDs, that is the very list assigned from neIDs, or
                                    // when the layer is 0.
                                    f2jn.Add(nnn_fkey, new Tuple<List<int>, bool>(nn_IIDs, (nn_IIDs == neIDs || layer_i == 0)));
                                }

                                // Update Negative Cases.
                                var neg_face_key = nnn_fkey.Select(o => -o).ToList();
                                // A second entry under the fully negated key, [-2,-10,-11,-12] for
                                // the example above, points to the same interface nodes, so both
                                // signed forms of a face can be looked up.
                                var neg_val = new Tuple<List<int>, bool>(nn_IIDs, (nn_IIDs == neIDs || layer_i == 0));
                                if (!f2jn.ContainsKey(neg_face_key))
                                {
                                    f2jn.Add(neg_face_key, neg_val);
                                }
                            }
                        }
                    }
                }

                // The interval's Interfacing is appended even if no face produced an entry.
                if (!lnr_to_interfaces.ContainsKey(lnr.UID))
                {
                    lnr_to_interfaces[lnr.UID] = new List<Interfacing>();
                }
                var itf = new Interfacing(lnr.UID, t0, t1, interfaceLayerIndex, rid2jid, jnID2jn, f2jn);
                lnr_to_interfaces[lnr.UID].Add(itf);
            }
        }

        /// <summary>
        /// Get a cross-section's interface NodeIDs, ordered by nodes. (From 0-th solid layer to N-th solid layer)
        /// </summary>
        /// <param name="lnr_uid"></param>
        /// <param name="interface_layer_i"></param>
        /// <param name="face">Corresponding NodeIDs of the face's</param>
        /// <param name="s"></param>
        /// <returns></returns>
        public Tuple<IReadOnlyList<int>, bool> GetInterface(string lnr_uid, int interface_layer_i, IReadOnlyList<int> face, Stage s) {
            // Reads the face mapping from the single Interfacing of the liner active at s; an
            // inactive liner, several overlapping Interfacings or an unknown face all give an
            // empty list with false.
            if (!GetInterfacing(lnr_uid, s, out var itr)) {
                return new Tuple<IReadOnlyList<int>, bool>(new List<int>(),false);
            }

            List<int> key = FaceToFKey(interface_layer_i, face);
            if (!itr.face2Interface.ContainsKey(key)) {
                return new Tuple<IReadOnlyList<int>, bool>(new List<int>(), false);
            }

            return itr.face2Interface[key];
        }
        public IReadOnlyList<int> GetInterfacePrevious(string lnr_uid, int interface_layer_j, IReadOnlyList<int> face, Stage s) {
            // Falls back to a copy of the liner face itself when there is no earlier interface
            // layer or no mapping, so every path returns a node list; e.g. layers [1,3,5] with j=3
            // read the face key on layer 1.
            var faceReturn = new List<int>(face);
            if (!GetInterfacing(lnr_uid, s, out var itr)) {
                return faceReturn;
            }

            int i = GetPreviousInterfaceLayer(lnr_uid, interface_layer_j, face, s);
            if (i < 0) {
                return faceReturn;
            }

            List<int> key = FaceToFKey(i, face);
            if (!itr.face2Interface.ContainsKey(key))
            {
                return faceReturn;
            }
            return itr.face2Interface[key].Item1;
        }

        /// <summary>
        /// There is a Horizontal Jump for all new interface jointed
        /// </summary>
        /// <param name="lnr_uid"></param>
        /// <param name="interface_layer_i"></param>
        /// <param name="face"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public int GetPreviousInterfaceLayer(string lnr_uid, int interface_layer_j, IReadOnlyList<int> face, Stage s) {
            // Finds the interface layer listed just before interface_layer_j in the active
            // Interfacing; for [1,3,5] and j=5 the result is 3, while j=1 or a layer not in the
            // list gives -1.
            if (!GetInterfacing(lnr_uid, s, out var itr)) {
                return -1;
            }

            var ilayers = new List<int>(itr.InterfaceLayers);
            if (!ilayers.Contains(interface_layer_j)) {
                return -1;
            }

            int jj = ilayers.IndexOf(interface_layer_j) - 1;
            if (jj < 0 || jj >= ilayers.Count)
            {
                return -1;
            }
            return ilayers[jj];
        }

        /// <summary>
        /// Verify if the current liner layer is after interface and find its immediate interface layer.
        /// </summary>
        /// <param name="layer_n"></param>
        /// <param name="layer_i"></param>
        /// <returns></returns>
        public bool IsAfterInterface(string lnr_uid, int layer_n, Stage s, out int interface_layer_i) {
            // Walks the interface layers from the last listed down and reports the first one below
            // layer_n; e.g. [1,3] with layer_n 4 gives 3 and with layer_n 2 gives 1.
            interface_layer_i = -1;
            if (!GetInterfacing(lnr_uid, s, out var itr)) {
                return false;
            }

            // The ordered
            foreach (int i in new List<int>(itr.InterfaceLayers).Reverse<int>())
            {
                if (i < layer_n) {
                    interface_layer_i = i;
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Even if interface nodes from previous stages are introspulable, we need to create new interface nodes for new FE allocations in each stages as the solver need this.
        /// </summary>
        /// <param name="lnr_uid"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public IReadOnlyList<InterfaceNode> GetNewInterfaceNodes(string lnr_uid, Stage s) {
            // Nodes whose install stage equals s are the ones that need new FE nodes at s;
            // pass_iids keeps each internal joint ID at most once even if it sits under several
            // keys.
            var jns = new List<InterfaceNode>();
            if (!GetInterfacing(lnr_uid, s, out var itr)) {
                return jns;
            }

            var pass_iids = new HashSet<int>();
            foreach (var jn in itr.jnID2jn.Values) {
                if (!pass_iids.Contains(jn.jID_internal) && _proj.StagesAreEqual(jn.install_stage, s)) {
                    jns.Add(jn);
                    pass_iids.Add(jn.jID_internal);
                }
            }

            return jns.AsReadOnly();
        }
        
        /// <summary>
        /// Return all added jointing node
        /// </summary>
        /// <returns></returns>
        public IReadOnlyList<InterfaceNode> GetAddedInterfaceNodes() {
            // Flattens every node list in rid2jn, so nodes of all stages and all liners built
            // since the last Clear are returned.
            return rid2jn.Values.SelectMany(n => n).ToList().AsReadOnly();
        }
        
        /// <summary>
        /// ASSUMING THE CURRENT FIRST INTERFACE LAYER IS INDEX 1.
        /// </summary>
        /// <param name="lnr_uid"></param>
        /// <param name="interface_i"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public int NumberInterfaceNodes(string lnr_uid, int layer_i, Stage s, int nid_start) {
            // Gives consecutive numbers from nid_start to the nodes new at s that are not yet
            // numbered and returns the next free number; e.g. nid_start 100 with three such nodes
            // numbers them 100, 101, 102 and returns 103.
            int begin_nid = nid_start;
            foreach (var jn in GetNewInterfaceNodes(lnr_uid,s)) {
                if (!jn.IsNumbered()) {
                    jn.nID = begin_nid;
                    ++begin_nid;
                }
            }

            return begin_nid;
        }

        public bool GetSlaveNodeID(string lnr_uid, Stage s, InterfaceNode jn, out int sID)
        {
            // Resolves what a jointing node attaches to at s. Nodes of the liner's first
            // Interfacing attach to their dual node ID; for later Interfacings the dual ID is
            // mapped through the jside solid element's joint face at s to a global solid joint ID.
            sID = -1;
            if (!GetInterfacing(lnr_uid, s, out var itr))
            {
                return false;
            }

            // Get the Jn Interfacing group first.
            var jns = itr.GetSortedInterfaceNodes(_proj, jn);
            if (!jns.Any())
            {
                return false;
            }

            //
            int b = lnr_to_interfaces[lnr_uid].IndexOf(itr);
            if (b < 0)
            {
                return false;
            }

            // InterfaceElements first series.
            if (b == 0)
            {
                sID = jn.nID_dual;
                return true;
            }

            // Jointing elements after first series.
            var nn = new List<int>() { jn.nID_dual }; // Getting the corresponding solid element joint face with SolidJointNetwork

            // The initial stage may have changed.
            var f = GetSolidElementJointFace(jn.eID_jside, nn, s);
            if (f == null || !f.Any())
            {
                return false;
            }

            // The single-node face gives one local joint ID, whose solid joint node supplies the
            // global ID.
            if (LocalJID2SolidJointNode.TryGetValue(f.First(), out var solN))
            {
                sID = solN.GlobalJID;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reset the node numbers of all interface nodes.
        /// </summary>
        public void ClearNodeNumbers() {
            // Sets nID to -1 on the nodes reachable through each Interfacing so
            // NumberInterfaceNodes can assign them again.
            foreach (var s1 in lnr_to_interfaces) {
                foreach (var nc in s1.Value)
                {
                    if (nc.jnID2jn == null) {
                        return;
                    }

                    foreach (var jn in nc.jnID2jn.Values) {
                        jn.nID = -1;
                    }
                }
            }
        }

        public InterfaceNode GetActiveJointNode(string  lnr_uid, int layer_i, int jID, Stage s) {
            // Looks a node up by (interface layer, internal joint ID) in the Interfacing active at
            // s; null when none matches.
            if (!GetInterfacing(lnr_uid, s, out var itr)) {
                return null;
            }

            var k1 = (layer_i, jID);
            if (!itr.jnID2jn.ContainsKey(k1))
            {
                return null;
            }
            //
            return itr.jnID2jn[k1];
        }

        /// <summary>
        /// Get All interface nodes that has been changed and returned all active interface nodes.
        /// sID is only for solid elements.
        /// For liner elements adjacent to volume corners / volumes, it uses existing solid nodes for jounting.
        /// </summary>
        /// <returns></returns>
        public bool GetLiningElementNodeStaging(LinerGeometryNode lnr, ILiningElement le, out Dictionary<Stage, IReadOnlyList<(int,int,int)>> stage2inodes)
        {
            // Collects per stage the node replacements of one liner element as triples (element
            // internal node ID, interface layer, joint node ID). A stage gets an entry when a
            // later Interfacing starts after the element is installed, changes the layers next to
            // its layer, maps its face, and adds joint IDs absent from the face's earlier mapping.
            stage2inodes = new Dictionary<Stage, IReadOnlyList<(int, int, int)>>();
            if (lnr == null || !lnr_to_interfaces.ContainsKey(lnr.UID))
            {
                return false;
            }

            // Plain liner elements take part only once they are after an interface; other element
            // types continue.
            if (le is LinerElement ele && !ele.after_interface)
            {
                return false;
            }

            // Face orientation is reversed through the FE mesh, so without one nothing is
            // collected.
            if (!(_proj is RS3Project prj) || !prj.HasFEMesh)
            {
                return false;
            }
            var msh = prj.GetFEMesh;
            // For interface elements after an interface the internal node IDs are read
            // nodesPerFace positions further on, e.g. index k+6 with midside nodes.
            int nodesPerFace = HasMidsideNodes() ? 6 : 3;

            var itfs = lnr_to_interfaces[lnr.UID];
            for (int itf_i = 0; itf_i < itfs.Count; itf_i++)
            {
                var itf = itfs[itf_i];
                // Only Interfacings that start strictly after the element's install stage can
                // change its nodes.
                if (!_proj.lessThanOrEqual(itf.StageIn, le.install_stage))
                {
                    // An interface element uses its own layer; any other liner element uses the
                    // nearest interface layer below its layer in the Interfacing active at its
                    // install stage.
                    int interface_i = le is LinerInterfaceElement ? le.layer : GetDependentInterfaceLayer(lnr.UID, le.layer, le.install_stage);
                    if (IsInterfacingChanging(lnr.UID, itf, interface_i))
                    {
                        for (int j = 0; j < le.nIDs_unjointed.Count(); j++)
                        {
                            // For both directions, the service has staging if either key is satisfied.
                            var fKey1 = FaceToFKey(interface_i, le.nIDs_unjointed);
                            var fKey2 = FaceToFKey(interface_i, msh.ReverseFaceNodeOrder(le.nIDs_unjointed).ToList());
                            if (itf.face2Interface.ContainsKey(fKey1) || itf.face2Interface.ContainsKey(fKey2))
                            {
                                var stg = itf.StageIn;
                                var qq = itf.face2Interface.ContainsKey(fKey1) ? fKey1 : fKey2;
                                var n0_joint = itf.face2Interface[qq].Item1;
                                // If this service still has staging. 
                                bool hasPrev = GetPreviousActiveInterfaceElement(itfs, itf_i, stg, qq, out var n1_joint);
                                var n_joint = itf.face2Interface[qq].Item1;
                                if (itf.face2Interface.ContainsKey(fKey2) && !itf.face2Interface.ContainsKey(fKey1))
                                {
                                    n_joint = msh.ReverseFaceNodeOrder(n_joint).ToList();
                                }

                                // A stage is recorded only when the new mapping brings at least
                                // one joint ID absent from the earlier one; previous [7,8,9] and
                                // new [7,8,12] qualify, while the same IDs in another order do
                                // not.
                                if (hasPrev && n0_joint.Except(n1_joint).Any())
                                {
                                    var n_le = new List<(int,int,int)>();
                                    for (int k = 0; k < n_joint.Count; ++k) {
                                        //
                                        int nID_internal = le.nIDs_internal[k];
                                        if (le is LinerInterfaceElement le1 && le1.isAfterInterface)
                                        {
                                            nID_internal = le.nIDs_internal[k + nodesPerFace];
                                        }

                                        int j_nID = n_joint[k];
                                        n_le.Add((nID_internal, interface_i, j_nID));
                                    }

                                    // A later match for the same stage overwrites the list stored
                                    // earlier.
                                    stage2inodes[stg] = n_le;
                                }
                            }
                        }
                    }
                }
            }

            return stage2inodes.Any();
        }

        public Dictionary<int, int> GetNodeChangeID(string lnr_uid, ILiningElement le, Stage s, IReadOnlyList<(int, int, int)> nID_chg)
        {
            // Turns triples from GetLiningElementNodeStaging into a map from the element's current
            // node ID to its replacement: an interface node's numbered nID when (layer, joint ID)
            // is a key of the active Interfacing, otherwise a solid joint node's global ID. The
            // current node ID sits in nIDs at the position of the internal ID in nIDs_internal.
            var rs = new Dictionary<int, int>();
            if (!GetInterfacing(lnr_uid, s, out var itr) || itr == null)
            {
                return rs; // will not change node ID if interface element staging is not active at the staging s. (assuming it's exclusive).
            }

            //
            var nID_chg_itf = nID_chg.Where(n => itr.jnID2jn.ContainsKey((n.Item2, n.Item3))).ToList();
            foreach (var ll in nID_chg_itf)
            {
                int lID = ll.Item1;
                int jID_intl = ll.Item2;
                int jID = ll.Item3;
                var k1 = (jID_intl, jID);
                var jn = itr.jnID2jn[k1];
                int loc = le.nIDs_internal.ToList().IndexOf(lID);
                int nID_new = le.nIDs[loc];
                rs[nID_new] = jn.nID;
            }

            if (LocalJID2SolidJointNode != null) {
                // Triples handled above are excluded by tuple equality; those with no matching
                // solid joint node are left out of the result.
                foreach (var ll in nID_chg.ToList().Except(nID_chg_itf)) {
                    int lID = ll.Item1;
                    int jID = ll.Item3;
                    if (LocalJID2SolidJointNode.ContainsKey(jID)) {
                        var jn1 = LocalJID2SolidJointNode[jID];
                        int loc = le.nIDs_internal.ToList().IndexOf(lID);
                        int nID_new = le.nIDs[loc];
                        rs[nID_new] = jn1.GlobalJID;
                    }
                }
            }

            return rs;
        }
        #endregion

        #region Utilities

        /// <summary>
        /// return current j + 1 == current_lyr_i afeter jump or remains the same...? assume j+k will fufill this..
        /// </summary>
        /// <param name="lnr_uid"></param>
        /// <param name="iface"></param>
        /// <param name="layer_i"></param>
        /// <returns></returns>
        private bool IsInterfacingChanging(string lnr_uid, Interfacing iface, int layer_i) {
            // Compares the layer and its immediate neighbours in this Interfacing's layer list
            // with the same window in the previous Interfacing. The first Interfacing never counts
            // as changing, and a layer missing from either list always does; e.g. previous [1,3]
            // and current [1,2,3] for layer 3 compare [2,3] with [1,3] and report a change.
            if (!lnr_to_interfaces.ContainsKey(lnr_uid))
            {
                return false;
            }

            var itfs = lnr_to_interfaces[lnr_uid];
            int i = itfs.IndexOf(iface);
            if (i < 1  || itfs.Count() <= i) {
                return false;
            }

            var iIL = new List<int>(itfs[i].InterfaceLayers);
            var jIL = new List<int>(itfs[i - 1].InterfaceLayers);
            int p = iIL.IndexOf(layer_i);
            int q = jIL.IndexOf(layer_i);
            if (p < 0 || q < 0)
            {
                return true;
            }

            var indexIl_i = new List<int> { p - 1, p, p + 1 }.Where(j => 0 <= j && j < iIL.Count);
            var indexIl_j = new List<int> { q - 1, q, q + 1 }.Where(j => 0 <= j && j < jIL.Count);
            var i_layers = indexIl_i.Select(idx => iIL[idx]).ToList();
            var j_layers = indexIl_j.Select(idx => jIL[idx]).ToList();

            // If those values are the same, then the interfacing is basically the same. 
            return !(i_layers.Count == j_layers.Count && i_layers.Zip(j_layers, (x, y) => x == y).All(b => b));
        }

        /// <summary>
        /// Iterate backwards to find which existing face it jump from !!!!!
        /// Due to how interface jointed, 1 interfaced InterfaceElement can only attach to 2 other existing InterfaceElements
        /// </summary>
        /// <param name="jns"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool GetPreviousActiveInterfaceElement(IList<Interfacing> itr, int i_start, Stage s, List<int> face_key, out IReadOnlyList<int> prev_face) {
            // Scans earlier Interfacings from i_start-1 down to 0 and returns the face mapping of
            // the first whose span contains s with both ends inclusive, so one removed exactly at
            // s is still found when s is the start of the next.
            for (int i = i_start - 1; i >= 0; --i)
            {
                if (i < itr.Count) {
                    var itf = itr[i];
                    if (_proj.lessThanOrEqual(itf.StageIn, s) && _proj.lessThanOrEqual(s, itf.StageRm) && itf.face2Interface.ContainsKey(face_key)) {
                        prev_face = itf.face2Interface[face_key].Item1;
                        return true;
                    }
                }
            }

            prev_face = System.Array.Empty<int>();
            return false;
        }

        private bool GetLiningLayerStaging(LinerGeometryNode lnr, int layer_i, out (Stage,Stage) c) {
            // Defaults to the whole project span; on success the layer's install and removal
            // stages come from its composition entry relative to the liner operation's
            // installation and removal stages.
            c.Item1 = Stage.BEFORE_FIRST;
            c.Item2 = Stage.AFTER_LAST;
            var lnrOpNd = lnr?.ParentOperation as LinerOperationNode;
            var oLnD = lnrOpNd?.AppliedProperty as LiningData;
            if (oLnD?.Composition == null || lnr.LinerAppProp == null) {
                return false;
            }

            // A layer index outside the composition keeps the defaults and returns false.
            if (layer_i < 0 || oLnD.Composition.Count <= layer_i) {
                return false;
            }

            var stg1 = lnrOpNd.Duration.InstallationStage;
            var stg2 = lnrOpNd.Duration.RemovalStage;
            var comp = oLnD.Composition[layer_i];
            c.Item1 = comp.InstallationStage(stg1, stg2);
            c.Item2 = comp.RemovalStage(stg1, stg2);
            return true;
        }

        private bool GetInterfaceStaging(LinerGeometryNode lnr, out List<Tuple<Stage, Stage, List<int>>> interface_staging) {
            // Only composition layers holding InterfaceData with readable staging installed before
            // AFTER_LAST are kept, in ascending layer order.
            interface_staging = new List<Tuple<Stage, Stage, List<int>>>();
            var lnrOpNd = lnr?.ParentOperation as LinerOperationNode;
            var oLnD = lnrOpNd?.AppliedProperty as LiningData;
            if (oLnD?.Composition == null || lnr.LinerAppProp == null || !oLnD.HasInterface) {
                return false;
            }

            var list1 = new List<Tuple<int, Stage, Stage>>();
            for (int i = 0; i < oLnD.Composition.Count; ++i) {
                if (oLnD.Composition[i]?.Item is InterfaceData && GetLiningLayerStaging(lnr, i, out var s1) && s1.Item1 != Stage.AFTER_LAST) {
                    list1.Add(new Tuple<int, Stage, Stage>(i, s1.Item1, s1.Item2));
                }
            }

            if (!list1.Any()) {
                return false;
            }

            // Overlaps too: non-negative intersections.
            var s_intvl = new StageIntervals(_proj);
            // The layer spans feed StageIntervals, and each of its unique intervals becomes one
            // entry listing every interface layer whose span intersects it; an interval met by
            // layers 1 and 3 gives (st1, st2, [1,3]). The ascending order matters for First and
            // Last in ConstructInterfaces.
            foreach (var ilyr in list1) {
                s_intvl.AddStaging(ilyr.Item2, ilyr.Item3);
            }

            var j = s_intvl.UniqueIntervals;
            if (j == null || !j.Any()) {
                return false;
            }
            
            //
            foreach (var s_ttl1 in j) {
                (Stage st1, Stage st2) = (s_ttl1.Item1, s_ttl1.Item2);
                //
                var ss = new List<int>();
                // t serves only for its Intersect helper; a null result means no overlap.
                var t = new StageIntervals(_proj);
                foreach (var ilyr in list1) {
                    (int layer_i, Stage tx0, Stage tx1) = (ilyr.Item1, ilyr.Item2, ilyr.Item3);
                    if (t.Intersect(st1, st2, tx0, tx1) != null) {
                        ss.Add(layer_i);
                    }
                }

                if (ss.Any()) {
                    interface_staging.Add(new Tuple<Stage, Stage, List<int>>(st1, st2, ss));
                }
            }

            return interface_staging.Any();
        }

        /// <summary>
        /// Face of a single element (solid).
        /// </summary>
        /// <param name="eID"></param>
        /// <param name="nids"></param>
        /// <returns></returns>
        private List<int> GetSolidElementJointFace(int eID, IReadOnlyList<int> nids, Stage stg) {
            // Get SolidJointer at staging s.
            // get localJIDs.
            if (_ssJointer?.Stage2SolidJointer == null) {
                return null;
            }

            // Walks back from stg toward the first project stage and uses the first stage that has
            // a solid jointer, so a stage without its own jointer takes the latest earlier one.
            SolidJointer npr = null;
            var first = _proj.Stages.First();
            for (var s = stg; _proj.lessThanOrEqual(first, s); s = _proj.previous(s)) {
                if (_ssJointer.Stage2SolidJointer.TryGetValue(s, out npr)) {
                    break;
                }
            }

            if (npr == null) {
                return null;
            }
            //
            var face = new List<int>();
            int mj = 0;
            // Every node must have an active local joint ID for element eID; one miss discards the
            // whole face, which callers treat as not jointed to a solid.
            foreach (int n in nids) {
                if (!npr.GetActiveLocalJID(n, eID, out mj)) {
                    return null;
                }
                face.Add(mj);
            }
            return face;
        }

        private bool IsActiveJn(IList<InterfaceNode> jns, Stage s) {
             // Active means installed at or before s and removed strictly after s.
             return jns.Any(jn => {
                return _proj.lessThanOrEqual(jn.install_stage, s) && 
                       _proj.lessThan(s, jn.remove_stage);});
        }

        private InterfaceNode GetActiveJn(IList<InterfaceNode> jns, Stage s) {
            if (!IsActiveJn(jns, s)) {
                return null;
            }

            // When several nodes are active at s, the first in list order is returned.
            return jns.First(jn => {
                return _proj.lessThanOrEqual(jn.install_stage, s) &&
                       _proj.lessThan(s, jn.remove_stage);});
        }

        /// <summary>
        /// Get the single interfacing of the liner that is active at stage s.
        /// </summary>
        /// <param name="lnr_uid"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private bool GetInterfacing(string lnr_uid, Stage s, out Interfacing iface) {
            // Exactly one Interfacing must be active at s; none or several both return false.
            iface = null;
            if (!lnr_to_interfaces.ContainsKey(lnr_uid) || !lnr_to_interfaces[lnr_uid].Any())
            {
                return false;
            }

            var itf = lnr_to_interfaces[lnr_uid].Where(f => f.IsInStage(_proj, s));
            if (!itf.Any()) {
                return false;
            }

            // Reverse staging may occur, but no interface can traverse on itself
            if (itf.Count() != 1) {
                return false;
            }
            iface = itf.First();
            return true;
        }

        private int GetDependentInterfaceLayer(string lnr_uid, int liner_layer_i, Stage s) {
            if (!GetInterfacing(lnr_uid, s, out var itr)) {
                return -1;
            }

            // Scans interface layers from the last listed down for the first below the liner
            // layer; [1,3] with liner layer 5 gives 3, and -1 when none is below.
            foreach (int i in new List<int>(itr.InterfaceLayers).Reverse<int>()) {
                if (i < liner_layer_i) {
                    return i;
                }
            }

            return -1;
        }

        private List<int> FaceToFKey(int layer_idx, IReadOnlyList<int> face) {
            // Putting the layer first keeps the same nodes on different layers under different
            // keys.
            var k = new List<int> { layer_idx};
            k.AddRange(face);
            return k;
        }

        public bool HasMidsideNodes()
        {
            // True only with an FE mesh that has midside nodes; it sets the 3 or 6 nodes per face
            // in GetLiningElementNodeStaging.
            return _proj is RS3Project prj && prj.HasFEMesh && prj.GetFEMesh.HasMidSideNodes;
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Holds one stage interval of a liner's interface jointing: its layers, node-key to
        /// joint-ID map, joint nodes and face mappings, plus two indices rebuilt by Initialize and
        /// never serialized.
        /// </summary>
        private class Interfacing {
            private Stage _stage_in = null;
            private Stage _stage_rm = null;
            private string _lnr_uid = "";
            private List<int> _interface_layers = new List<int>();
            private Dictionary<(int, int), int> _rID2jnID = new Dictionary<(int, int), int>();
            private Dictionary<(int, int), InterfaceNode> _jnID2jn = new Dictionary<(int, int), InterfaceNode>(); // Access node class from here!!!
            private Dictionary<List<int>, Tuple<IReadOnlyList<int>, bool>> _face2interface = new Dictionary<List<int>, Tuple<IReadOnlyList<int>,bool>>();
            private Dictionary<int, IList<InterfaceNode>> _nID2jn = new Dictionary<int, IList<InterfaceNode>>(); // negative nIDs + solid element interfaced (Hashing, Only for writing)
            /// <summary>
            /// Filled only when there are no joint nodes: maps each face node ID from the face keys
            /// to the interface ID at the same position.
            /// </summary>
            private Dictionary<int, int> _nID2sjID = new Dictionary<int, int>();
            // Getters
            public string UID => _lnr_uid;
            public Stage StageIn => _stage_in;
            public Stage StageRm => _stage_rm;
            public IReadOnlyList<int> InterfaceLayers => _interface_layers;
            public IReadOnlyDictionary<(int, int), int> rID2jnID => _rID2jnID;
            public IReadOnlyDictionary<(int, int), InterfaceNode> jnID2jn => _jnID2jn;
            public IReadOnlyDictionary<List<int>, Tuple<IReadOnlyList<int>, bool>> face2Interface => _face2interface;

            public Interfacing(string uid, Stage s1, Stage s2,
                List<int> iLayers,
                Dictionary<(int, int), int> r2j,
                Dictionary<(int, int), InterfaceNode> j2jn,
                Dictionary<List<int>, Tuple<List<int>, bool>> f2itf) {
                _lnr_uid = uid;
                _stage_in = s1;
                _stage_rm = s2;
                _interface_layers = iLayers;
                _rID2jnID = r2j;
                _jnID2jn = j2jn;
                // The face map uses the same comparer as f2jn in ConstructInterfaces, and values
                // are re-typed as read-only lists.
                _face2interface = new Dictionary<List<int>, Tuple<IReadOnlyList<int>, bool>>(new Mesher3D.IntOrderEqualityComparer());
                foreach (var kv in f2itf) {
                    var vv = kv.Value;
                    var (v, b) = (vv.Item1, vv.Item2);
                    _face2interface[kv.Key] = new Tuple<IReadOnlyList<int>, bool>(v, b);
                }

                // Builds the derived indices from the maps just set.
                Initialize();
            }

            /// <summary>
            /// Leaves the object empty for fromSerialObject to fill.
            /// </summary>
            public Interfacing() { }

            #region Queries
            public bool IsInStage(IStagedProject p, Stage s) {
                // Half-open span: active from the install stage up to, but not including, the
                // removal stage.
                return p.lessThanOrEqual(_stage_in, s) && p.lessThan(s, _stage_rm);
            }

            public IList<InterfaceNode> GetSortedInterfaceNodes(IStagedProject p, InterfaceNode jn) {
                // Returns the nodes sharing jn's dual node ID, ordered by install stage with the
                // earliest first.
                if (jn == null || !_nID2jn.ContainsKey(jn.nID_dual)) {
                    return new List<InterfaceNode>();
                }

                var lc = new List<InterfaceNode>(_nID2jn[jn.nID_dual]);
                lc.Sort
                (
                    delegate (InterfaceNode a, InterfaceNode b) {
                        return p.lessThan(a.install_stage, b.install_stage) ? -1 :
                               p.lessThanOrEqual(a.install_stage, b.install_stage) ? 0 : 1;
                    }
                );
                return lc;
            }

            public SolidJointNode GetSolidVirtualNode(IStagedProject p, InterfaceNode jn, IReadOnlyDictionary<int, SolidJointNode> LocalJID2SolidJointNode) {
                // Looks the dual node ID up in _nID2sjID and then in the supplied solid joint map;
                // null when either step misses.
                if (jn == null || !_nID2sjID.ContainsKey(jn.nID_dual)) {
                    return null;
                }

                int lJid = _nID2sjID[jn.nID_dual];
                if (!LocalJID2SolidJointNode.ContainsKey(lJid)) {
                    return null;
                }

                return LocalJID2SolidJointNode[lJid];
            }
            #endregion
 
            #region Serialization
            public void toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
                // Written in the order fromSerialObject reads: UID, stage UIDs, layers, rID2jnID,
                // node UIDs of jnID2jn, then face mappings.
                shObject.Write(_lnr_uid);
                shObject.Write(_stage_in.UID);
                shObject.Write(_stage_rm.UID);
                shObject.Write(_interface_layers.Count);
                foreach (int n1 in _interface_layers) {
                    shObject.Write(n1);
                }

                shObject.Write(_rID2jnID.Count);
                foreach (var kv in _rID2jnID) {
                    var k1 = kv.Key;
                    int n1 = k1.Item1, n2 = k1.Item2, n3 = kv.Value;
                    shObject.Write(n1);
                    shObject.Write(n2);
                    shObject.Write(n3);
                }

                shObject.Write(_jnID2jn.Count);
                foreach (var kv in _jnID2jn) {
                    var k1 = kv.Key;
                    int n1 = k1.Item1, n2 = k1.Item2;
                    shObject.Write(n1);
                    shObject.Write(n2);
                    // Only the node's UID is stored; the node itself is written in the outer
                    // rid2jn block.
                    shObject.Write(kv.Value.uID);
                }

                shObject.Write(_face2interface.Count);
                foreach (var kv in _face2interface)
                {
                    var k1 = kv.Key;
                    shObject.Write(k1.Count);
                    foreach (var n1 in k1) {
                        shObject.Write(n1);
                    }
                    var v1 = kv.Value;
                    {
                        var IIDs = v1.Item1;
                        var b = v1.Item2;
                        shObject.Write(IIDs.Count());
                        foreach (var n1 in IIDs) {
                            shObject.Write(n1);
                        }

                        shObject.Write(b);
                    }
                }
            }

            public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, 
                IStagedProject proj,
                IReadOnlyDictionary<string, InterfaceNode> jns,
                string Log) {

                string uid = shObject.ReadString();
                string keyIn = shObject.ReadString();
                string keyRm = shObject.ReadString();
                _lnr_uid = uid;
                // Stages are resolved by UID through the project.
                _stage_in = proj.GetStage(keyIn);
                _stage_rm = proj.GetStage(keyRm);
                int n1 = shObject.ReadInt32();
                _interface_layers = new List<int>(n1);
                for (int i = 0; i < n1; i++) {
                    int j = shObject.ReadInt32();
                    _interface_layers.Add(j);
                }

                int n2 = shObject.ReadInt32();
                _rID2jnID = new Dictionary<(int, int), int>(n2);
                for (int i = 0; i < n2; i++) {
                    int ilyr = shObject.ReadInt32();
                    int nID = shObject.ReadInt32();
                    int jID = shObject.ReadInt32();
                    _rID2jnID[(ilyr, nID)] = jID;
                }

                int num_warnings = 0;
                int n3 = shObject.ReadInt32();
                _jnID2jn = new Dictionary<(int, int), InterfaceNode>(n3);
                for (int i = 0; i < n3; i++) {
                    int ilyr = shObject.ReadInt32();
                    int j = shObject.ReadInt32();
                    string jn_uid = shObject.ReadString();
                    // A node UID that is not in the loaded set is dropped, so readers of jnID2jn
                    // never get null values.
                    var jn = jns.ContainsKey(jn_uid) ? jns[jn_uid] : null;
                    if (jn == null && num_warnings < 1) {
                        Log += $"<WARNING>There are updates to the support elements and/or its dependencies. Please re-mesh and save as necessary.{Environment.NewLine}";
                        ++num_warnings;
                    }
                    if (jn != null) {
                        _jnID2jn[(ilyr, j)] = jn;
                    }
                }

                int n4 = shObject.ReadInt32();
                // The face map uses the same comparer as in the constructor.
                _face2interface = new Dictionary<List<int>, Tuple<IReadOnlyList<int>, bool>>(new Mesher3D.IntOrderEqualityComparer());
                for (int i = 0; i < n4; ++i) {
                    int n5 = shObject.ReadInt32();
                    var k1 = new List<int>(n5);
                    for (int j = 0; j < n5; j++) {
                        int facekkIndx = shObject.ReadInt32();
                        k1.Add(facekkIndx);
                    }

                    //
                    int n5_1 = shObject.ReadInt32();
                    var nIDs = new List<int>(n5_1);
                    for (int j = 0; j < n5_1; j++) {
                        int nID = shObject.ReadInt32();
                        nIDs.Add(nID);
                    }
                    //
                    bool b = shObject.ReadBoolean();
                    _face2interface[k1] = new Tuple<IReadOnlyList<int>, bool>(nIDs, b);
                }

                // Derived indices are rebuilt after loading because they are not written.
                Initialize();
                return;
            }
            #endregion
 
            private void Initialize() {
                // Groups nodes by dual node ID for GetSortedInterfaceNodes.
                foreach (InterfaceNode jn in _jnID2jn.Values) {
                    int j = jn.nID_dual;
                    if (!_nID2jn.ContainsKey(j)) {
                        _nID2jn[j] = new List<InterfaceNode>();
                    }

                    _nID2jn[j].Add(jn);
                }

                // Fill jn.nID2sjID
                // Used to update to global ID of solid elements at each staging s
                if (!_jnID2jn.Any()) {
                    // Key [2,10,11,12] with interface IDs [40,41,42] drops the layer and maps 10
                    // to 40, 11 to 41 and 12 to 42, and its negated twin maps -10, -11, -12 the
                    // same way; keys whose node count differs from the value's are skipped.
                    foreach (var kv in _face2interface) {
                        var k1 = kv.Key;
                        var v1 = kv.Value;
                        if (k1.Count >= 2) {
                            var k2 = k1.GetRange(1, k1.Count - 1);
                            var iids = new List<int>(v1.Item1);
                            if (k2.Count == iids.Count) {
                                for (int i = 0; i < iids.Count; ++i) {
                                    _nID2sjID[k2[i]] = iids[i];
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
