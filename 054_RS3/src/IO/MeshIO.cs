/*
 * Writes a model graph's mesh into an Archiver and rebuilds it from there. Saving records the mesh
 * nodes and their graph links in the "mesh/meta" table. It then writes each mesher map as a binary
 * blob under a "mesh/{uid}/..." key in the "mesh_data" key-value storage, and writes quality data
 * as separate database tables. Loading recreates the nodes from "mesh/meta" and reads the same
 * keys back into one MeshDataStoreForLoading. It then builds a tet mesher from that store and
 * links the nodes into the graph. Each writer below has a loader whose reads must mirror its
 * writes field by field, and node creation and graph changes go through the GUI thread when a
 * background worker is given.
 */
using LORRAVIA;
using LORRAVIA.IO;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace RS3.IO
{
    /// <summary>
    /// All members are static and keep no state between calls; the archive is the only thing shared
    /// between saving and loading.
    /// </summary>
    public class MeshIO
    {
        /// <summary>
        /// Row layout of the "mesh/meta" table, one row per mesh geometry or operation node. The
        /// table's columns come from these fields through create_table&lt;MeshMetaEntry&gt;, and
        /// _mesh_already_in_archive reads the uid column by this field's name.
        /// </summary>
        private class MeshMetaEntry
        {
            public string uid;
            public string file_label;
            public string name;
            public string role;
            public int parent_count, children_count;
            /// <summary>
            /// UID arrays packed with BitConverterExtension.GetBytes on save and unpacked with
            /// ToStringArray on load.
            /// </summary>
            public byte[] parent_uids_serialized, children_uids_serialized;
            /// <summary>
            /// Operation node log; the empty string for nodes that are not MeshOperationNode or
            /// have no log.
            /// </summary>
            public string log;
        }

        /// <summary>
        /// Sentinel for a stored log: a meta entry whose log equals this text is loaded as a null
        /// Log, while any other text, including the empty string, is kept as it is.
        /// </summary>
        private const string NULL_LOG = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

        /// <summary>
        /// Entry point for saving; returns silently on a null archiver or graph. When every mesh
        /// node is already recorded, it rewrites just the support blob. Otherwise it erases all
        /// mesh tables and writes the full mesh in a fixed order, reporting progress when a worker
        /// is given.
        /// </summary>
        public static void save_mesh_in_database(
            Archiver archiver, RS3ModelGraph graph, RFCBackgroundWorker background_worker)
        {
            if (archiver is null) return;
            if (graph is null) return;

            // Single() throws unless the graph holds exactly one MeshGeometryNode. Its mesher
            // supplies every map written below, all keyed by this node's UID.
            var gn = graph.Nodes.OfType<MeshGeometryNode>().ToArray().Single();
            var mesh = gn.Msh;
            // Only the support blob is rewritten here; the meta, node, element, face and quality
            // data already in the archive stay as they are.
            if (_mesh_already_in_archive(archiver, graph))
            {
                _save_support_data(archiver, gn.UID, mesh);
                return;
            }

            background_worker?.ReportProgress(1, $"Begin writing mesh...");

            // Erases every table whose name starts with "mesh", so the old meta table and the
            // per-UID quality tables are gone before rewriting.
            remove_mesh_related_tables(archiver);
            var database = archiver.database;
            background_worker?.ReportProgress(10, $"Writing mesh meta data...");
            _save_mesh_meta(database, graph);

            // The key-value storage is dropped and recreated so no key from a previous mesh
            // survives in it.
            archiver.remove_arbitrary_value_table("mesh_data");
            archiver.create_key_value_storage("mesh_data");

            background_worker?.ReportProgress(20, $"Writing mesh settings...");
            _save_mesh_settings(archiver, gn.UID, mesh);
            background_worker?.ReportProgress(30, $"Writing mesh node data...");
            _save_mesh_nodes_data(archiver, gn.UID, mesh);
            background_worker?.ReportProgress(40, $"Writing mesh element data...");
            _save_mesh_elements(archiver, gn.UID, mesh);
            background_worker?.ReportProgress(60, $"Writing mesh edge connection data...");
            // The three edge maps are written under separate keys: element id to geometry UID, UID
            // to element ids, and edge id to edge node ids.
            _save_mesh_edge_ids_to_uids(archiver, gn.UID, mesh);
            _save_mesh_uid_to_edge_ids(archiver, gn.UID, mesh);
            _save_edge_id_to_edge_node_ids(archiver, gn.UID, mesh);
            background_worker?.ReportProgress(70, $"Writing mesh face data...");
            _save_mesh_face_data(archiver, gn.UID, mesh);
            background_worker?.ReportProgress(80, $"Writing support data...");
            _save_support_data(archiver, gn.UID, mesh);
            background_worker?.ReportProgress(90, $"Writing mesh quality data...");
            // Quality data goes to ordinary database tables rather than into the key-value
            // storage.
            _save_quality_data(database, gn.UID, mesh);

            // save things that's not in mesher class here.
            archiver.add_key_value_to_storage("mesh_data", $"mesh/{gn.UID}/min_height", mesh.MinElementSize, BitConverter.GetBytes);

            background_worker?.ReportProgress(100, $"Writing mesh finished...");
            // Blocks the calling thread for 200 ms after the final report, only when a worker
            // exists.
            if (background_worker is object) Thread.Sleep(200);
        }

        /// <summary>
        /// True when no mesh geometry or operation node UID in the graph is missing from the uid
        /// column of "mesh/meta". Example: graph UIDs {A, B} and table {A, B, C} leave nothing
        /// after Except, so the result is true; graph {A, D} leaves D, so the result is false.
        /// </summary>
        private static bool _mesh_already_in_archive(Archiver archive, RS3ModelGraph graph)
        {
            var meta0 = archive.database.get_all_table_entries<string>("mesh/meta", nameof(MeshMetaEntry.uid)).ToArray();
            var uids_in_graph = graph.Nodes
                .Where(n => n is MeshGeometryNode || n is MeshOperationNode)
                .Select(n => n.UID);

            return uids_in_graph.Except(meta0).ToArray().Any() == false;
        }

        /// <summary>
        /// With no worker the action runs inline on the calling thread; otherwise it is handed to
        /// the worker's LongActionHandler to run on the GUI thread.
        /// </summary>
        private static void _run_on_gui_if_working(RFCBackgroundWorker worker, Action action)
        {
            if (worker is null) action();
            else worker.LongActionHandler.ExecOnGUI(action);
        }

        /// <summary>
        /// Entry point for loading; log receives the TetMesh2019 log or stays empty. It reads the
        /// node meta, then for each mesh geometry node loads every stored map into one shared
        /// store. It then builds the mesher and resets the node with it, and finally links all
        /// loaded nodes into the graph.
        /// </summary>
        public static void load_mesh_in_database(
            Archiver archiver, RS3Project project, RS3NodeReader reader, out string log, RFCBackgroundWorker background_worker, double version)
        {
            log = "";
            background_worker?.ReportProgress(0, "Beginning to load mesh...");
            var graph = project.RS3ModelGraph;
            var mesh_data_store = new MeshDataStoreForLoading();

            // Collected lazily with Append and only materialized by ToList during linking, after
            // every node has been processed.
            var nodes_to_link = Enumerable.Empty<(CAD3DNode node, string[] parent_uids, string[] children_uids)>();
            (CAD3DNode node, string[] parent_uids, string[] children_uids)[] loaded_nodes_with_meta = null;
            // _load_and_create_nodes_with_meta is an iterator, so ToArray inside the action forces
            // every node constructor to run within this call, on the GUI thread when a worker is
            // given. Deferring the enumeration would run them later, on whichever thread
            // enumerated.
            _run_on_gui_if_working(background_worker, () =>
            {
                loaded_nodes_with_meta = _load_and_create_nodes_with_meta(archiver.database, graph).ToArray();
            });

            double min_height = default;
            // When "mesh/meta" is missing the array is empty, no mesher is built and FEMeshNode
            // ends up null.
            foreach (var thing in loaded_nodes_with_meta)
            {
                CAD3DNode node = thing.node;
                string[] parent_uids = thing.parent_uids;
                string[] children_uids = thing.children_uids;
                nodes_to_link = nodes_to_link.Append((node, parent_uids, children_uids));

                if (node is MeshGeometryNode mesh_gn)
                {
                    background_worker?.ReportProgress(5, $"Loading mesh settings...");
                    // Loads follow the save order, though each key is read independently into its
                    // own field of the store.
                    _load_mesh_settings(archiver, node.UID, mesh_data_store);
                    background_worker?.ReportProgress(10, $"Loading node data...");
                    _load_mesh_nodes_data(archiver, node.UID, mesh_data_store);
                    background_worker?.ReportProgress(20, $"Loading element data...");
                    _load_mesh_elements(archiver, node.UID, mesh_data_store);
                    background_worker?.ReportProgress(30, $"Loading edge connection data...");
                    _load_mesh_edge_ids_to_uids(archiver, node.UID, mesh_data_store);
                    _load_mesh_uid_to_edge_ids(archiver, node.UID, mesh_data_store);
                    _load_edge_id_to_edge_node_ids(archiver, node.UID, mesh_data_store);
                    background_worker?.ReportProgress(40, $"Loading face data...");
                    _load_mesh_face_data(archiver, node.UID, mesh_data_store);
                    background_worker?.ReportProgress(50, $"Loading support data...");
                    _load_support_data(archiver, node.UID, mesh_data_store);
                    background_worker?.ReportProgress(60, $"Loading quality data...");
                    _load_quality_data(archiver.database, node.UID, mesh_data_store);
                    // Reads back the 8-byte double written with BitConverter.GetBytes at the end
                    // of save_mesh_in_database.
                    archiver.get_value_from_storage("mesh_data", $"mesh/{node.UID}/min_height", b => BitConverter.ToDouble(b, 0), out min_height);
                    mesh_data_store.min_height = min_height;

                    Mesher3D mesh = null;

                    // Files of exactly version 2.013 get TetMesh2017; otherwise a TetMesh2019 is
                    // built only when the project's mesh settings are tetrahedral. Either mesher
                    // receives the project, the graph and MeshSetting.
                    if (version == 2.013)
                    {
                        mesh = new TetMesh2017(project, project, graph, project.MeshSetting);
                    }
                    else if (project.MeshSetting.IsTetMesh())
                    {
                        mesh = new TetMesh2019(project, project, graph, project.MeshSetting);
                    }

                    // Reached with mesh still null when neither case matched; loading stops with a
                    // NullReferenceException.
                    if (mesh is null) throw new NullReferenceException("mesh");
                    background_worker?.ReportProgress(80, $"Building mesh...");
                    // The mesher consumes everything read above from the data store.
                    mesh.from_query_settings(mesh_data_store);

                    // Only TetMesh2019 exposes a log here, and a null log becomes the empty
                    // string.
                    if (mesh is TetMesh2019 tetmesh)
                    {
                        log = tetmesh.Log ?? "";
                    }

                    // Reset changes a graph node, so it goes through the GUI thread like node
                    // creation does.
                    _run_on_gui_if_working(background_worker, () =>
                        mesh_gn.Reset(mesh)
                    );
                }
            }

            background_worker?.ReportProgress(90, $"Linking mesh...");
            _run_on_gui_if_working(background_worker, () =>
            {
                // Links every loaded node to its stored parent and child UIDs. It then sets
                // FEMeshNode to the one MeshGeometryNode, or to null when none was loaded;
                // SingleOrDefault throws if more than one was.
                reader.link_mesh_related_nodes_with_offspring_and_ancestors(nodes_to_link.ToList());
                var mesh_geometry_node = nodes_to_link.Select(t => t.node)
                    .OfType<MeshGeometryNode>().SingleOrDefault(node => node is object);
                graph.FEMeshNode = mesh_geometry_node;
            });

            background_worker?.ReportProgress(100, $"Mesh loaded...");
            if (background_worker is object) Thread.Sleep(200);
        }

        /// <summary>
        /// Erases each table whose name begins with "mesh": "mesh/meta", every
        /// "mesh/{uid}/quality_*" table and any other table with that prefix.
        /// </summary>
        public static void remove_mesh_related_tables(Archiver archive)
        {
            var database = archive.database;
            foreach (var name in database.get_table_names())
                if (name.StartsWith("mesh"))
                    database.erase_table(name);
        }

        /// <summary>
        /// Yields one tuple per meta row whose file_label names a known node type: a new node plus
        /// its parent and child UID arrays. Rows with any other label are skipped. Geometry nodes
        /// get only UID, name and role, while operation nodes also get the project's MeshSetting
        /// and their log.
        /// </summary>
        private static IEnumerable<(CAD3DNode node, string[] parent_uids, string[] children_uids)> _load_and_create_nodes_with_meta(
            Database database, RS3ModelGraph graph)
        {
            // An archive without a meta table has no mesh, so nothing is yielded.
            if (!database.exist_table("mesh/meta")) yield break;

            var meta_entries = database.get_all_table_entries<MeshMetaEntry>("mesh/meta");

            var project = graph.StagedProject as RS3Project;

            foreach (var entry in meta_entries)
            {
                // Unpacks the UID arrays that _save_mesh_meta packed with
                // BitConverterExtension.GetBytes.
                var parent_uids = BitConverterExtension.ToStringArray(entry.parent_uids_serialized, 0, int.MaxValue).ToArray();
                var children_uids = BitConverterExtension.ToStringArray(entry.children_uids_serialized, 0, int.MaxValue).ToArray();
                // file_label holds the node's FileLabel from save time and is matched against the
                // type names here.
                switch (entry.file_label)
                {
                    case (nameof(MeshGeometryNode)):
                        var mesh_gn = new MeshGeometryNode(entry.uid, entry.name, null, null, project)
                        {
                            Role = entry.role
                        };
                        yield return (mesh_gn, parent_uids, children_uids);
                        break;
                    case (nameof(MeshOperationNode)):
                        var mesh_op = new MeshOperationNode(entry.uid, entry.name, new List<GeometryNode>(), project.MeshSetting, project, null, null)
                        {
                            Role = entry.role,
                            Log = entry.log == NULL_LOG ? null : entry.log
                        };
                        yield return (mesh_op, parent_uids, children_uids);
                        break;
                    case (nameof(MeshOperationNode2017)):
                        var mesh_op_2017 = new MeshOperationNode2017(entry.uid, entry.name, new List<GeometryNode>(), project.MeshSetting, project, null, null)
                        {
                            Role = entry.role,
                            Log = entry.log == NULL_LOG ? null : entry.log
                        };
                        yield return (mesh_op_2017, parent_uids, children_uids);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Recreates "mesh/meta" with one MeshMetaEntry per mesh geometry or operation node in the
        /// graph. Each entry stores name, role, log and the UIDs of its parents and children, so
        /// the loader can relink them.
        /// </summary>
        private static void _save_mesh_meta(
            Database database, RS3ModelGraph graph)
        {
            // record the graph, not the project flow
            // so duplicate nodes entries could occur if some mesh nodes are references
            database.erase_table("mesh/meta");
            database.create_table<MeshMetaEntry>("mesh/meta");
            // The Select is lazy, so rows are built while add_table_entries enumerates them.
            var meta = graph.Nodes.Where(n => n is MeshGeometryNode || n is MeshOperationNode).Select(n => new MeshMetaEntry()
            {
                uid = n.UID,
                file_label = n.FileLabel,
                name = n.Name,
                role = n.Role,
                parent_count = n.Parents.Count,
                children_count = n.Children.Count,
                parent_uids_serialized = BitConverterExtension.GetBytes(n.Parents.Select(p => p.UID).ToArray()),
                children_uids_serialized = BitConverterExtension.GetBytes(n.Children.Select(c => c.UID).ToArray()),
                log = (n as MeshOperationNode)?.Log ?? ""
            });
            database.add_table_entries("mesh/meta", meta);
        }

        /// <summary>
        /// Keeps the settings document as raw bytes for the mesher to parse. When the key is
        /// missing, the store's settings field stays as it was.
        /// </summary>
        private static void _load_mesh_settings(
            Archiver archiver, string uid, MeshDataStoreForLoading settings)
        {
            var settings_path = $"mesh/{uid}/settings";
            // can not find version, might be old file, just return
            if (!archiver.get_raw_value_from_storage("mesh_data", settings_path, out byte[] raw))
                return;

            settings.raw_mesh_settings = raw;
        }

        /// <summary>
        /// Serializes mesher.Settings into an in-memory hierarchical document with root
        /// "mesh_settings" and stores its bytes under "mesh/{uid}/settings".
        /// </summary>
        private static void _save_mesh_settings(
            Archiver archiver, string uid, IMesh3D mesher)
        {
            var settings_path = $"mesh/{uid}/settings";
            SerialHierarchicalDocumentWithMetadata doc = new SerialHierarchicalDocumentWithMetadata();
            MemoryStream stream = new MemoryStream();
            var root = doc.beginSave(stream, "mesh_settings", out _);
            mesher.Settings.toSerialObject(root, doc);
            doc.endSave(true);
            // Bytes are taken after endSave, so the stored value holds the document as finished.
            archiver.add_key_value_to_storage("mesh_data", settings_path, stream.ToArray());
            stream.Dispose();
        }

        /// <summary>
        /// Reads four blobs: the packed node coordinates and three lookup maps. Each map blob
        /// starts with an entry count followed by fixed-order fields that mirror
        /// _save_mesh_nodes_data.
        /// </summary>
        private static void _load_mesh_nodes_data(
            Archiver archiver, string uid, MeshDataStoreForLoading settings)
        {
            var merging_arrays_path = $"mesh/{uid}/nodes";
            archiver.get_raw_value_from_storage("mesh_data", merging_arrays_path, out byte[] all_bytes);
            // The nodes blob holds a single byte block of packed points; get_bytes returns it and
            // ToPointEnumerable cuts it into 24-byte points.
            BitReader reader = new BitReader(all_bytes);
            settings.nodes = ToPointEnumerable(reader.get_bytes()).ToArray();
            // occurs less times than nodes, so different file
            var v2n_path = $"mesh/{uid}/vertex_id_to_node_id";
            archiver.get_raw_value_from_storage("mesh_data", v2n_path, out byte[] v2n_bytes);
            var v2n_reader = new BitReader(v2n_bytes);
            var count = v2n_reader.get_int();
            // Capacity is pre-sized from the stored count; each record is a string uid, an int id
            // and an int node index.
            settings.vertex_id_to_node_id = new Dictionary<(string uid, int element_id), int>(count);
            for (int i = 0; i < count; ++i)
            {
                var key_uid = v2n_reader.get_string();
                var key_id = v2n_reader.get_int();
                var value = v2n_reader.get_int();
                settings.vertex_id_to_node_id[(key_uid, key_id)] = value;
            }


            var p2n_path = $"mesh/{uid}/point_to_node_idx";
            archiver.get_raw_value_from_storage("mesh_data", p2n_path, out byte[] p2n_bytes);
            var p2n_reader = new BitReader(p2n_bytes);
            var count2 = p2n_reader.get_int();
            settings.point_to_node_idx = new Dictionary<Point3D, int>(count2);
            for (int i = 0; i < count2; ++i)
            {
                // Coordinates are read in X, Y, Z order, followed by the node index, as they were
                // written.
                var key = new Point3D(p2n_reader.get_double(), p2n_reader.get_double(), p2n_reader.get_double());
                var value = p2n_reader.get_int();//idx
                settings.point_to_node_idx[key] = value;
            }

            var n2e_path = $"mesh/{uid}/node_id_to_edge_ids";
            archiver.get_raw_value_from_storage("mesh_data", n2e_path, out byte[] n2e_bytes);
            var n2e_reader = new BitReader(n2e_bytes);
            var count3 = n2e_reader.get_int();
            // Each value is a byte block of Int32s, expanded back into a list.
            settings.node_id_to_edge_ids = new Dictionary<int, List<int>>(count3);
            for (int i = 0; i < count3; ++i)
            {
                var key = n2e_reader.get_int();
                var value = n2e_reader.get_bytes();
                settings.node_id_to_edge_ids[key] = value.ToInt32Array().ToList();
            }
        }

        /// <summary>
        /// Writes the node coordinates and the three lookup maps, each under its own key. After
        /// each flush the same builder is used again for the next key's records.
        /// </summary>
        private static void _save_mesh_nodes_data(Archiver archiver, string uid, IMesh3D mesher)
        {
            BitBuilder builder = new BitBuilder();
            var merging_arrays_path = $"mesh/{uid}/nodes";

            // Points are packed at 24 bytes each and wrapped as one byte block, so the loader can
            // take them with a single get_bytes.
            builder.add_bytes(GetBytes(mesher.Nodes));
            archiver.add_key_value_to_storage("mesh_data", merging_arrays_path, builder.flush());

            var v2n_path = $"mesh/{uid}/vertex_id_to_node_id";
            builder.add_int(mesher.VertexID_To_NodeID.Count);
            foreach (var kvp in mesher.VertexID_To_NodeID)
            {
                builder.add_string(kvp.Key.uid);
                // Item2 is the int part of the (uid, id) key; it is written after the uid string
                // to match the loader's read order.
                builder.add_int(kvp.Key.Item2);
                builder.add_int(kvp.Value);
            }
            archiver.add_key_value_to_storage("mesh_data", v2n_path, builder.flush());

            var p2n_path = $"mesh/{uid}/point_to_node_idx";
            builder.add_int(mesher.Vertex_To_NodeIdx.Count);
            foreach (var kvp in mesher.Vertex_To_NodeIdx)
            {
                builder.add_double(kvp.Key.X);
                builder.add_double(kvp.Key.Y);
                builder.add_double(kvp.Key.Z);
                builder.add_int(kvp.Value);
            }
            archiver.add_key_value_to_storage("mesh_data", p2n_path, builder.flush());

            var n2e_path = $"mesh/{uid}/node_id_to_edge_ids";
            builder.add_int(mesher.NodeID_To_EdgeID.Count);
            foreach (var kvp in mesher.NodeID_To_EdgeID)
            {
                builder.add_int(kvp.Key);
                builder.add_bytes(BitConverterExtension.GetBytes(kvp.Value));
            }
            archiver.add_key_value_to_storage("mesh_data", n2e_path, builder.flush());
        }

        /// <summary>
        /// Reads the element connectivity and the bounding box records written by
        /// _save_mesh_elements.
        /// </summary>
        private static void _load_mesh_elements(
            Archiver archiver, string uid, MeshDataStoreForLoading settings)
        {
            var elements_path = $"mesh/{uid}/elements";
            archiver.get_raw_value_from_storage("mesh_data", elements_path, out byte[] element_bytes);
            BitReader reader = new BitReader(element_bytes);
            int count = reader.get_int();
            settings.elements = new List<List<int>>(count);
            for (int i = 0; i < count; ++i)
                settings.elements.Add(reader.get_bytes().ToInt32Array().ToList());

            var elements_q_path = $"mesh/{uid}/elementsq";
            archiver.get_raw_value_from_storage("mesh_data", elements_q_path, out byte[] element_q_bytes);
            BitReader reader_q = new BitReader(element_q_bytes);
            int count_q = reader_q.get_int();
            settings.elementsq = new List<(double minx, double miny, double minz, double maxx, double maxy, double maxz, int key)>(count_q);
            for (int i = 0; i < count_q; ++i)
                settings.elementsq.Add((reader_q.get_double(), reader_q.get_double(), reader_q.get_double(), reader_q.get_double(), reader_q.get_double(), reader_q.get_double(), reader_q.get_int()));
        }

        /// <summary>
        /// Writes the elements as a count plus one node-index block each, then the bounding box
        /// records.
        /// </summary>
        private static void _save_mesh_elements(
            Archiver archiver, string uid, IMesh3D mesher)
        {
            var elements_path = $"mesh/{uid}/elements";
            BitBuilder builder = new BitBuilder();

            builder.add_int(mesher.Elements.Count);
            foreach (var element in mesher.Elements)
                builder.add_bytes(BitConverterExtension.GetBytes(element));
            archiver.add_key_value_to_storage("mesh_data", elements_path, builder.flush());

            // ElementsQ is queried with its own overall bounds, and only the count of that result
            // is used below, as the number of box records.
            var intersected = mesher.ElementsQ.Intersects(mesher.ElementsQ.getBounds());
            var nodes = mesher.Nodes;
            
            var elements_q_path = $"mesh/{uid}/elementsq";
            builder.add_int(intersected.Count);
            for (int i = 0; i < intersected.Count; ++i)
            {
                var q_ids = mesher.Elements[i];
                // The box spans the element's first four nodes, so an element with fewer than four
                // indices would throw. Example: nodes (0,0,0), (1,0,0), (0,2,0) and (0,0,3) give
                // min (0,0,0) and max (1,2,3).
                Utility.ComputeBoundingBox(
                    new List<Point3D> { nodes[q_ids[0]], nodes[q_ids[1]], nodes[q_ids[2]], nodes[q_ids[3]] },
                    out Point3D min, out Point3D max);
                builder.add_double(min.X);
                builder.add_double(min.Y);
                builder.add_double(min.Z);
                builder.add_double(max.X);
                builder.add_double(max.Y);
                builder.add_double(max.Z);
                // The loop index is stored as the record's key.
                builder.add_int(i);
            }
            archiver.add_key_value_to_storage("mesh_data", elements_q_path, builder.flush());
        }

        /// <summary>
        /// Reads "eid2uids": a count, then an int element id and a string geometry UID per entry.
        /// </summary>
        private static void _load_mesh_edge_ids_to_uids(
            Archiver archiver, string uid, MeshDataStoreForLoading settings)
        {
            var eid2uids_path = $"mesh/{uid}/eid2uids";
            archiver.get_raw_value_from_storage("mesh_data", eid2uids_path, out byte[] eid2uids_bytes);
            var reader = new BitReader(eid2uids_bytes);
            var count = reader.get_int();
            settings.edge_id_to_uid = new Dictionary<int, string>(count);
            for (int i = 0; i < count; ++i)
            {
                // The indexer argument is evaluated before the right-hand side, so get_int runs
                // before get_string, matching the write order.
                settings.edge_id_to_uid[reader.get_int()] = reader.get_string();
            }
        }

        private static void _save_mesh_edge_ids_to_uids(Archiver archiver, string uid, IMesh3D mesher)
        {
            var builder = new BitBuilder();
            var eid2uids_path = $"mesh/{uid}/eid2uids";
            builder.add_int(mesher.ElementID_To_GeometryUID.Count);
            foreach (var kvp in mesher.ElementID_To_GeometryUID)
            {
                builder.add_int(kvp.Key);
                builder.add_string(kvp.Value);
            }
            archiver.add_key_value_to_storage("mesh_data", eid2uids_path, builder.flush());
        }

        /// <summary>
        /// Reads "uid2eids": a count, then per entry a UID string and a byte block of element ids,
        /// turned into a set so repeated ids collapse.
        /// </summary>
        private static void _load_mesh_uid_to_edge_ids(
            Archiver archiver, string uid, MeshDataStoreForLoading settings)
        {
            var uid2eids_path = $"mesh/{uid}/uid2eids";
            archiver.get_raw_value_from_storage("mesh_data", uid2eids_path, out byte[] uid2eids_bytes);
            var reader = new BitReader(uid2eids_bytes);
            var count = reader.get_int();
            settings.uid_to_edge_id = new Dictionary<string, HashSet<int>>(count);
            for (int i = 0; i < count; ++i)
            {
                var key = reader.get_string();
                var bytes = reader.get_bytes();
                settings.uid_to_edge_id[key] = bytes.ToInt32Array().ToHashSet();
            }
        }

        private static void _save_mesh_uid_to_edge_ids(Archiver archiver, string uid, IMesh3D mesher)
        {
            var builder = new BitBuilder();
            var uid2eids_path = $"mesh/{uid}/uid2eids";
            builder.add_int(mesher.GeometryUID_To_ElementIDs.Count);
            foreach (var kvp in mesher.GeometryUID_To_ElementIDs)
            {
                builder.add_string(kvp.Key);
                builder.add_bytes(BitConverterExtension.GetBytes(kvp.Value));
            }
            archiver.add_key_value_to_storage("mesh_data", uid2eids_path, builder.flush());
        }

        /// <summary>
        /// Reads the three face maps in the layouts written by _save_mesh_face_data.
        /// </summary>
        private static void _load_mesh_face_data(
            Archiver archiver, string uid, MeshDataStoreForLoading settings)
        {
            var adj_elem_path = $"mesh/{uid}/adj_elements";
            archiver.get_raw_value_from_storage("mesh_data", adj_elem_path, out byte[] adj_elem_bytes);
            var reader = new BitReader(adj_elem_bytes);
            var count = reader.get_int();
#pragma warning disable CS0618 // Type or member is obsolete
            settings.face_nodeid_to_adj_elementids = new Dictionary<List<int>, List<int>>(count, new Mesher3D.IntOrderEqualityComparer());
#pragma warning restore CS0618 // Type or member is obsolete
            for (int i = 0; i < count; ++i)
            {
                var nodes = reader.get_bytes().ToInt32Array().ToList();
                var elems = reader.get_bytes().ToInt32Array().ToList();
                // Per entry, the face node id block comes first, then the adjacent element id
                // block.
                settings.face_nodeid_to_adj_elementids[nodes] = elems;
            }

            var face_id_2_face_node_ids = $"mesh/{uid}/face_id_2_face_node_ids";
            archiver.get_raw_value_from_storage("mesh_data", face_id_2_face_node_ids, out byte[] face_id_2_face_node_ids_bytes);
            var reader_ft = new BitReader(face_id_2_face_node_ids_bytes);
            var count2 = reader_ft.get_int();
            settings.face_id_to_face_node_ids = new Dictionary<(string uid, int element_id), List<List<int>>>(count2);
            for (int i = 0; i < count2; ++i)
            {
                var key_uid = reader_ft.get_string();
                var key_id = reader_ft.get_int();
                // Values are nested int arrays decoded with ToArrayOfInt32Arrays.
                settings.face_id_to_face_node_ids[(key_uid, key_id)] = reader_ft.get_bytes().ToArrayOfInt32Arrays().ToList();
            }


            var adj_face_path = $"mesh/{uid}/edge_node_ids_to_adj_face_node_ids";
            archiver.get_raw_value_from_storage("mesh_data", adj_face_path, out byte[] adj_face_bytes);
            var adj_face_reader = new BitReader(adj_face_bytes);
            var count3 = adj_face_reader.get_int();
#pragma warning disable CS0618 // Type or member is obsolete
            // List keys again, so the same Mesher3D comparer is supplied.
            settings.edge_node_ids_to_adj_face_node_ids = new Dictionary<List<int>, List<List<int>>>(count3, new Mesher3D.IntOrderEqualityComparer());
#pragma warning restore CS0618 // Type or member is obsolete
            for (int i = 0; i < count3; ++i)
            {
                var edge_node_ids = adj_face_reader.get_bytes().ToInt32Array().ToList();
                var face_node_idss = adj_face_reader.get_bytes().ToArrayOfInt32Arrays().ToList();
                settings.edge_node_ids_to_adj_face_node_ids[edge_node_ids] = face_node_idss;
            }
        }

        /// <summary>
        /// Writes the three face maps, each as a count plus records. List keys and values are
        /// encoded as byte blocks with BitConverterExtension.GetBytes.
        /// </summary>
        private static void _save_mesh_face_data(Archiver archiver, string uid, IMesh3D mesher)
        {
            var builder = new BitBuilder();

            // adjacent elements
            // face node ids -> adjacent element ids
            var face_nodeids_to_elem_path = $"mesh/{uid}/adj_elements";
            builder.add_int(mesher.FaceNodeIDs_To_AdjElementIDs.Count);
            foreach (var kvp in mesher.FaceNodeIDs_To_AdjElementIDs)
            {
                byte[] k_bytes = BitConverterExtension.GetBytes(kvp.Key);
                byte[] v_bytes = BitConverterExtension.GetBytes(kvp.Value);
                builder.add_bytes(k_bytes);
                builder.add_bytes(v_bytes);
            }
            archiver.add_key_value_to_storage("mesh_data", face_nodeids_to_elem_path, builder.flush());

            var face_id_2_face_node_ids = $"mesh/{uid}/face_id_2_face_node_ids";
            builder.add_int(mesher.FaceID_To_FaceNodeIDs.Count);
            foreach (var kvp in mesher.FaceID_To_FaceNodeIDs)
            {
                builder.add_string(kvp.Key.uid);
                builder.add_int(kvp.Key.Item2);
                builder.add_bytes(BitConverterExtension.GetBytes(kvp.Value));
            }
            archiver.add_key_value_to_storage("mesh_data", face_id_2_face_node_ids, builder.flush());

            // this is needed because some edges might have multiple face_node_ids
            var adj_face_path = $"mesh/{uid}/edge_node_ids_to_adj_face_node_ids";
            builder.add_int(mesher.EdgeNodeIDs_To_AdjFaceNodeIDs.Count);
            foreach (var kvp in mesher.EdgeNodeIDs_To_AdjFaceNodeIDs)
            {
                byte[] k_bytes = BitConverterExtension.GetBytes(kvp.Key);
                byte[] v_bytes = BitConverterExtension.GetBytes(kvp.Value);
                builder.add_bytes(k_bytes);
                builder.add_bytes(v_bytes);
            }
            archiver.add_key_value_to_storage("mesh_data", adj_face_path, builder.flush());
        }

        /// <summary>
        /// Reads "edge_id_to_edge_node_ids": a count, then per entry a (uid string, int id) key and
        /// a block of nested node id arrays.
        /// </summary>
        private static void _load_edge_id_to_edge_node_ids(
            Archiver archiver, string uid, MeshDataStoreForLoading settings)
        {
            var edge_path = $"mesh/{uid}/edge_id_to_edge_node_ids";
            archiver.get_raw_value_from_storage("mesh_data", edge_path, out byte[] edge_bytes);
            var reader = new BitReader(edge_bytes);
            var count = reader.get_int();
            settings.edge_id_to_edge_node_ids = new Dictionary<(string uid, int element_id), List<List<int>>>(count);
            for (int i = 0; i < count; ++i)
            {
                var key_uid = reader.get_string();
                var key_id = reader.get_int();
                var values = reader.get_bytes().ToArrayOfInt32Arrays().ToList();
                settings.edge_id_to_edge_node_ids[(key_uid, key_id)] = values;
            }
        }

        /// <summary>
        /// Writes each edge map entry's key uid, key id and nested node id lists, in the order the
        /// loader reads them.
        /// </summary>
        private static void _save_edge_id_to_edge_node_ids(Archiver archiver, string uid, IMesh3D mesher)
        {
            var builder = new BitBuilder();

            var face_id_2_face_node_ids = $"mesh/{uid}/edge_id_to_edge_node_ids";
            builder.add_int(mesher.EdgeID_To_EdgeNodeIDs.Count);
            foreach (var kvp in mesher.EdgeID_To_EdgeNodeIDs)
            {
                builder.add_string(kvp.Key.uid);
                builder.add_int(kvp.Key.Item2);
                builder.add_bytes(BitConverterExtension.GetBytes(kvp.Value));
            }
            archiver.add_key_value_to_storage("mesh_data", face_id_2_face_node_ids, builder.flush());
        }

        /// <summary>
        /// Reads the four quality tables. The measure table has two shapes: a single value column,
        /// or row/column/measurement rows that are regrouped into a jagged list.
        /// </summary>
        private static void _load_quality_data(
            Database database, string uid, MeshDataStoreForLoading settings)
        {
            var qual_name_path = $"mesh/{uid}/quality_name";
            settings.quality_name = database.get_all_table_entries<string>(qual_name_path).ToList();

            var qual_range_path = $"mesh/{uid}/quality_range";
            settings.quality_range = database.get_all_table_entries<(double, double)>(qual_range_path).ToList();

            var qual_def_range_path = $"mesh/{uid}/quality_default_range";
            settings.quality_default_range = database.get_all_table_entries<(double, double)>(qual_def_range_path).ToList();

            var qual_meas_path = $"mesh/{uid}/quality_measure";
            var columns = database.get_table_columns(qual_meas_path);
            // One column means each stored double is a whole row holding a single measurement.
            if (columns.Length == 1) // old style value only
            {
                settings.quality_measure = database.get_all_table_entries<double>(qual_meas_path)
                    .Select(value => new List<double> { value }).ToList();
            }
            else
            {
                // Sorting by row and then column rebuilds each row in order, and a new inner list
                // starts when row_index reaches the current row count. Example: (0,0,a), (0,1,b),
                // (1,0,c) gives [[a, b], [c]]. A row saved empty writes no entries, so it is
                // absent on load and later rows take its index.
                var entries = database.get_all_table_entries<QualityMeasurementTableEntry>(qual_meas_path)
                    .OrderBy(m => m.row_index).ThenBy(m => m.column_index);
                settings.quality_measure = new List<List<double>>();
                foreach (var entry in entries)
                {
                    if (entry.row_index >= settings.quality_measure.Count) settings.quality_measure.Add(new List<double>());
                    settings.quality_measure.Last().Add(entry.measurement);
                }
            }
        }

        /// <summary>
        /// Row type of the two-dimensional "quality_measure" table, with one measurement per (row,
        /// column) cell.
        /// </summary>
        private struct QualityMeasurementTableEntry
        {
            public int row_index;
            public int column_index;
            public double measurement;
        }

        /// <summary>
        /// Erases and recreates each quality table before filling it, so earlier rows for this UID
        /// are replaced.
        /// </summary>
        private static void _save_quality_data(
            Database database, string uid, IMesh3D mesher)
        {
            var qual_name_path = $"mesh/{uid}/quality_name";
            database.erase_table(qual_name_path);
            database.create_table<string>(qual_name_path, new string[] { "name" });
            database.add_table_entries(qual_name_path, mesher.QualityName);

            var qual_range_path = $"mesh/{uid}/quality_range";
            database.erase_table(qual_range_path);
            database.create_table<(double min, double max)>(qual_range_path, "min", "max" );
            database.add_table_entries(qual_range_path, mesher.QualityRange.Select(t => (t.Item1, t.Item2)));

            var qual_def_range_path = $"mesh/{uid}/quality_default_range";
            database.erase_table(qual_def_range_path);
            database.create_table<(double min, double max)>(qual_def_range_path, "min", "max");
            database.add_table_entries(qual_def_range_path, mesher.DefaultQualityRange.Select(t => (t.Item1, t.Item2)));

            var qual_meas_path = $"mesh/{uid}/quality_measure";
            database.erase_table(qual_meas_path);
            database.create_table<QualityMeasurementTableEntry>(qual_meas_path);
            // Flattens the jagged QualityMeasure into one entry per cell. Example: [[0.5, 0.7],
            // [0.9]] yields (0,0,0.5), (0,1,0.7), (1,0,0.9).
            var entries = Enumerable.Range(0, mesher.QualityMeasure.Count).SelectMany(i =>
            {
                var measurements = mesher.QualityMeasure[i];
                return Enumerable.Range(0, measurements.Count).Select(j =>
                {
                    return new QualityMeasurementTableEntry
                    {
                        row_index = i,
                        column_index = j,
                        measurement = measurements[j]
                    };
                });
            });
            database.add_table_entries(qual_meas_path, entries);
        }

        /// <summary>
        /// When no support blob is stored, the store's raw support data is left untouched.
        /// </summary>
        private static void _load_support_data(
            Archiver archive, string uid, MeshDataStoreForLoading settings)
        {
            var support_path = $"mesh/{uid}/support";
            archive.get_raw_value_from_storage("mesh_data", support_path, out byte[] support_bytes);
            if (support_bytes is null) return;
            settings.raw_support_data = support_bytes;
        }

        /// <summary>
        /// Serializes the mesher's optional support parts into a "mesh_support" document tagged
        /// with version 3.016 and stores it under "mesh/{uid}/support". Each part is preceded by a
        /// marker saying whether it follows; this order is the layout any reader of the blob has to
        /// follow.
        /// </summary>
        private static void _save_support_data(Archiver archive, string uid, IMesh3D mesher)
        {
            var support_path = $"mesh/{uid}/support";
            SerialHierarchicalDocumentWithMetadata doc = new SerialHierarchicalDocumentWithMetadata();
            MemoryStream stream = new MemoryStream();
            var root = doc.beginSave(stream, "mesh_support", out _);
            doc.addVersionMetadata("MESHER3D_FILE_VERSION", 3.016, "F3");
            // The marker string comes first, and the part's serialized data follows only when the
            // part exists.
            root.Write(mesher.SolidJointer is null ? "NotJointable" : "IsJointable");
            if (mesher.SolidJointer is object)
            {
                mesher.SolidJointer.toSerialObject(root, doc);
            }
            root.Write(mesher.SupportElements is null ? "DoesNotGenerateSupportElements" : "CanGenerateSupportElements");
            if (mesher.SupportElements is object)
            {
                mesher.SupportElements.toSerialObject(root, doc);
            }
            root.Write(mesher.DischargeElements is null ? "DoesNotGenerateElements" : "CanGenerateDischargeElements");
            if(mesher.DischargeElements is object)
            {
                mesher.DischargeElements.toSerialObject(root, doc);
            }
            // The joint elements use a bool marker instead of a marker string.
            root.Write(mesher.JointElements is object);
            mesher.JointElements?.toSerialObject(root, doc);
            doc.endSave(true);
            archive.add_key_value_to_storage("mesh_data", support_path, stream.ToArray());
            stream.Dispose();
        }

        #region utilities

        /// <summary>
        /// Uses 24 bytes per point: X, Y and Z as doubles in BitConverter's machine byte order.
        /// </summary>
        private static byte[] GetBytes(Point3D point)
        {
            return new[] { point.X, point.Y, point.Z }.SelectMany(BitConverter.GetBytes).ToArray();
        }

        private static byte[] GetBytes(IEnumerable<Point3D> points)
        {
            return points.SelectMany(GetBytes).ToArray();
        }

        /// <summary>
        /// Yields one point per full 24 bytes and ignores trailing bytes short of a point. Example:
        /// 50 bytes give two points and drop the last 2 bytes.
        /// </summary>
        private static IEnumerable<Point3D> ToPointEnumerable(byte[] bytes)
        {
            const int point_size = sizeof(double) * 3;
            for (int start_index = 0;
                bytes.Length - start_index >= point_size;
                start_index += point_size)
            {
                yield return ToPoint3D(bytes, start_index);
            }
        }

        /// <summary>
        /// Returns null when fewer than 24 bytes remain after start_index.
        /// </summary>
        private static Point3D ToPoint3D(byte[] bytes, int start_index = 0)
        {
            const int point_size = sizeof(double) * 3;
            if (bytes.Length - start_index < point_size) return null;
            var x = BitConverter.ToDouble(bytes, start_index);
            var y = BitConverter.ToDouble(bytes, start_index + sizeof(double));
            var z = BitConverter.ToDouble(bytes, start_index + sizeof(double) * 2);
            return new Point3D(x, y, z);
        }
        #endregion
    }
}
