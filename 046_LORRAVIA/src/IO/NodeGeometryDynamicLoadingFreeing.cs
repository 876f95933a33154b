/*
 * Loads stored geometry for graph nodes from a database and attaches it to those nodes. The
 * private read overload picks the nodes that lack a clean entity or a sub-entity mesh.
 * worker_DoWork reads and LZ4-unwraps their rows from the "entities" and "subentities" tables.
 * worker_RunWorkerCompleted then installs the results on nodes found by UID, either inline or
 * through a BackgroundWorker. The public overloads only choose the database and the node set.
 * SetIsDynamicallyLoadedAction is an undoable switch of ForceLoadIntoMemory on chosen nodes, and
 * each switch is followed by fetch_nodes_in_memory.
 */
using System.Collections.Generic;
using System.Linq;
using GeneralLib;
using LORRAVIA.IO;
using LORRAVIA.IO.Shapefiles;

namespace LORRAVIA.IO
{
    public class NodeGeometryDynamicLoadingFreeing
    {
        /// <summary>
        /// Undoable action that writes one ForceLoadIntoMemory value to the geometry nodes whose
        /// UIDs were given, then asks the graph to fetch nodes in memory.
        /// </summary>
        public class SetIsDynamicallyLoadedAction : UndoableAction
        {
            readonly LORRAVIA.CAD3DGraph _graph;
            readonly bool _is_dynamically_loaded;
            readonly System.Collections.Generic.HashSet<string> _node_uids_to_load;

            public SetIsDynamicallyLoadedAction(LORRAVIA.CAD3DGraph graph, bool is_dynamically_loaded, params string[] node_uids_to_load) : base("set_is_dynamically_loaded_action")
            {
                if (graph == null)
                    throw new System.ArgumentNullException(nameof(graph));
                this._graph = graph;
                this._is_dynamically_loaded = is_dynamically_loaded;
                // Copying the UIDs into a set collapses duplicates and makes the per-node Contains
                // check in Do and Undo a hash lookup.
                this._node_uids_to_load = new System.Collections.Generic.HashSet<string>(node_uids_to_load);
            }

            public override bool Do()
            {
                if ((this._node_uids_to_load?.Count ?? 0) == 0)
                    return true;

                // UIDs that match no GeometryNode in the graph are ignored. fetch_nodes_in_memory
                // below runs only after every matching flag has been written.
                this._graph.Nodes.OfType<LORRAVIA.GeometryNode>()
                    .Where(gn => this._node_uids_to_load.Contains(gn.UID))
                    .ForEach(gn => gn.ForceLoadIntoMemory = this._is_dynamically_loaded);

                this._graph.fetch_nodes_in_memory();

                return true;
            }

            public override bool Undo()
            {
                if ((this._node_uids_to_load?.Count ?? 0) == 0)
                    return true;

                // Undo writes the negation of the value that Do wrote. It does not restore a value
                // stored per node.
                this._graph.Nodes.OfType<LORRAVIA.GeometryNode>()
                    .Where(gn => this._node_uids_to_load.Contains(gn.UID))
                    .ForEach(gn => gn.ForceLoadIntoMemory = !this._is_dynamically_loaded);

                this._graph.fetch_nodes_in_memory();

                return true;
            }
        }

        /// <summary>
        /// Forwards with in_background false and no callback, so both loading and installing run on
        /// the caller's thread before this returns.
        /// </summary>
        public static void read(Database database, LORRAVIA.CAD3DGraph graph, System.Collections.Generic.IEnumerable<LORRAVIA.GeometryNode> nodes_to_load, bool delayed_notification)
        {
            read(database, graph, nodes_to_load, delayed_notification, false, null);
        }

        private static void read(Database database, LORRAVIA.CAD3DGraph graph, System.Collections.Generic.IEnumerable<LORRAVIA.GeometryNode> nodes_to_load,
            bool delayed_notification, bool in_background = false, System.Action callback = null)
        {
            if (nodes_to_load == null)
                return;

            // The document carries writer and Eyeshot version metadata. It is handed to
            // EntityTable.get_entities, which deserializes each entity blob.
            var shdoc = new SerialHierarchicalDocumentWithMetadata();
            shdoc.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");
            shdoc.Metadata.Add("EYESHOT_VERSION_LABEL", LORRAVIA.LORRAVIAPersisterConstants.GetEyeshotVersion());

            // The node sets and UID arrays are taken once, here, so the worker reads fixed arrays
            // and not the lazy input sequence. A node with neither an entity nor a mesh appears in
            // both lists.
            var entityless_nodes = nodes_to_load.Where(gn => gn.CleanEntity == null).ToArray();
            var subless_nodes = nodes_to_load.Where(gn => gn.Sub?.Mesh == null).ToArray();
            var entityless_uids = entityless_nodes.Select(n => n.UID).ToArray();
            var subless_uids = subless_nodes.Select(n => n.UID).ToArray();

            // Does only database reads and decoding and touches no node. The two dictionaries go
            // back through args.Result as a tuple.
            void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs args)
            {
                var entity_dict = LORRAVIA.IO.NodeGeometryDynamicLoadingFreeing.load_entities(database, entityless_uids, shdoc);
                var subentity_dict = LORRAVIA.IO.NodeGeometryDynamicLoadingFreeing.load_subentities(database, subless_uids);
                args.Result = (entity_dict, subentity_dict);
            }

            void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
            {
                // The cast must match the tuple built in worker_DoWork. Both dictionaries are
                // keyed by node UID.
                var (entity_dict, subentity_dict) = ((Dictionary<string, devDept.Eyeshot.Entities.Entity[]>,
                    Dictionary<string, SubEntityTuple>)) args.Result;

                foreach (var elem in entity_dict)
                {
                    // A UID that no longer resolves to a GeometryNode in the graph is skipped
                    // silently.
                    var node = graph.getNodeFromID(elem.Key) as LORRAVIA.GeometryNode;
                    if (node != null)
                    {
                        // The clean entity list is set first, because
                        // updateOriginalEntityFromClean derives the original entity from it.
                        node.setCleanEntityList(elem.Value, false, false);
                        node.updateOriginalEntityFromClean(false);
                    }
                }

                foreach (var elem in subentity_dict)
                {
                    var node = graph.getNodeFromID(elem.Key) as LORRAVIA.GeometryNode;
                    if (node != null)
                    {
                        var tuples = elem.Value;

                        // Replaces any existing Sub with a fresh SubEntityList. Its five lookup
                        // tables are filled before BuildFrom, which receives the same list, and
                        // the list is then marked not dormant.
                        node.Sub = new LORRAVIA.SubEntityList(node: node);
                        node.Sub.set_point_to_mesh_triangles(tuples.point2meshtriangles);
                        node.Sub.set_mesh_triangles_to_face(tuples.meshtriangles2face);
                        node.Sub.set_face_to_contours(tuples.face2contours);
                        node.Sub.set_face_to_component(tuples.face2component);
                        node.Sub.set_edge_verts_to_edge_id(tuples.edgeverts2edgeid);
                        node.Sub.BuildFrom(node.Sub);
                        node.Sub.IsDormant = false;
                    }
                }
                // Change notifications and the callback happen only when delayed_notification is
                // true. With false, callback is never invoked.
                if (delayed_notification)
                {
                    // Only entity-less nodes that actually received a clean entity are notified.
                    // Their sub-entity is held dormant while notifyCleanEntitiesChanged runs and
                    // is re-enabled afterwards.
                    foreach (var node in entityless_nodes.Where(gn => gn.CleanEntity != null))
                    {
                        node.SetSubEntityDormant(true);
                        node.notifyCleanEntitiesChanged();
                        node.SetSubEntityDormant(false);
                    }

                    callback?.Invoke();
                }
            }

            // In the background case read returns at once. The completed handler is raised through
            // the SynchronizationContext captured by RunWorkerAsync, so node updates stay off the
            // worker thread when a UI context exists.
            if (in_background)
            {
                var worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
            else
            {
                // The synchronous path calls both handlers directly. It wraps the result as a
                // completed, non-cancelled run with no error, so both paths share one install
                // routine.
                var args = new System.ComponentModel.DoWorkEventArgs(null);
                worker_DoWork(null, args);
                var wa = new System.ComponentModel.RunWorkerCompletedEventArgs(args.Result, null, false);
                worker_RunWorkerCompleted(null, wa);
            }
        }

        /// <summary>
        /// Does nothing unless the path is a valid archive. The database is disposed when loading
        /// returns, which is possible because this path loads synchronously.
        /// </summary>
        public static void read_all_nodes_if_path_is_archive(string path, LORRAVIA.CAD3DGraph graph, bool delayed_notification)
        {
            if (!Archiver.is_valid_archive(path))
                return;
            using (Database database = Database.open_at(path, false))
            {
                read_all_nodes(database, graph, delayed_notification);
            }
        }

        public static void read_all_nodes(Database database, LORRAVIA.CAD3DGraph graph, bool delayed_notification)
        {
            var nodes_to_load = graph.GeometryNodes.OfType<LORRAVIA.GeometryNode>();
            read(database: database, graph: graph, nodes_to_load: nodes_to_load, delayed_notification: delayed_notification);
        }

        /// <summary>
        /// The graph is taken from the first node. An empty sequence, or a first node without a
        /// graph, ends the call without loading anything.
        /// </summary>
        public static void read(string location, System.Collections.Generic.IEnumerable<LORRAVIA.GeometryNode> nodes_to_load, bool delayed_notification)
        {
            if (!Database.is_valid_database(location))
                return;

            var graph = nodes_to_load.FirstOrDefault()?.GeomGraph;
            if (graph == null)
                return;

            using (Database database = Database.open_at(location, false))
            {
                read(database, graph, nodes_to_load, delayed_notification);
            }
        }

        public static void read_nodes_required_immediately(Database database, LORRAVIA.CAD3DGraph graph, bool delayed_notification)
        {
            // Loads only the node set that CAD3DGraph.GeometryNodeDataRequiredImmediately returns
            // for this graph.
            var nodes_to_load = LORRAVIA.CAD3DGraph.GeometryNodeDataRequiredImmediately(graph);
            read(database: database, graph: graph, nodes_to_load: nodes_to_load, delayed_notification: delayed_notification);
        }

        /// <summary>
        /// Returns null for a null database or null UIDs, and an empty dictionary for no UIDs.
        /// Otherwise it reads the whole "entities" table once and indexes it by uid, and
        /// ToDictionary throws if two rows share a uid. UIDs with no row, or whose blob
        /// deserializes to null, are left out of the result.
        /// </summary>
        protected static Dictionary<string, devDept.Eyeshot.Entities.Entity[]> load_entities(Database database,
            IEnumerable<string> uids_to_load, LORRAVIA.SerialHierarchicalDocumentWithMetadata shdoc)
        {
            if (uids_to_load == null || database == null)
                return null;
            var entity_dict = new Dictionary<string, devDept.Eyeshot.Entities.Entity[]>();
            if (!uids_to_load.Any())
                return entity_dict;
            var entities = database.get_all_table_entries<EntityTable>("entities");
            var temp = entities.ToDictionary(entity => entity.uid);

            foreach (var uid in uids_to_load)
            {
                if (temp.TryGetValue(uid, out var entity))
                {
                    var deserialized_entities = EntityTable.get_entities(LZ4.LZ4Codec.Unwrap(entity.serialized), shdoc);

                    if (deserialized_entities != null)
                        entity_dict[uid] = deserialized_entities;
                }
            }
            return entity_dict;
        }

        /// <summary>
        /// Same contract as load_entities, but for the "subentities" table. Each row becomes a
        /// SubEntityTuple holding five decoded lookup tables.
        /// </summary>
        protected static Dictionary<string, SubEntityTuple> load_subentities(Database database, IEnumerable<string> uids_to_load)
        {
            if (uids_to_load == null || database == null)
                return null;

            var subentity_dict = new Dictionary<string, SubEntityTuple>();
            if (!uids_to_load.Any())
                return subentity_dict;

            var subentities = database.get_all_table_entries<SubEntityTable>("subentities");
            var temp = subentities.ToDictionary(subentity => subentity.uid);

            foreach (var uid in uids_to_load)
            {
                if (temp.TryGetValue(uid, out var subentity))
                {
                    // A null column is replaced by an empty byte array before LZ4 unwrapping, so a
                    // missing column reaches its decoder as empty input, not as null.
                    var empty_byte_array = new byte[0];
                    var subEntityTuple = new SubEntityTuple
                    {
                        point2meshtriangles = LORRAVIA.SubEntityList.get_point_to_mesh_triangles(
                                                bytes: LZ4.LZ4Codec.Unwrap(subentity.point_to_mesh_triangles ?? empty_byte_array)),
                        meshtriangles2face = LORRAVIA.SubEntityList.get_mesh_triangles_to_face(
                                                bytes: LZ4.LZ4Codec.Unwrap(subentity.mesh_triangles_to_face ?? empty_byte_array)),
                        face2contours = LORRAVIA.SubEntityList.get_face_to_contours(
                                                bytes: LZ4.LZ4Codec.Unwrap(subentity.face_to_contour_edges ?? empty_byte_array)),
                        face2component = LORRAVIA.SubEntityList.get_face_to_component(
                                                bytes: LZ4.LZ4Codec.Unwrap(subentity.face_to_components ?? empty_byte_array)),
                        edgeverts2edgeid = LORRAVIA.SubEntityList.get_edge_verts_to_edge_id(
                                                bytes: LZ4.LZ4Codec.Unwrap(subentity.vertex_pairs_to_edge ?? empty_byte_array))
                    };
                    subentity_dict[uid] = subEntityTuple;
                }
            }
            return subentity_dict;
        }
    }
}
