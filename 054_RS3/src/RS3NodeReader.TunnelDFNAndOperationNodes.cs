/*
 * Rebuilds tunnel, DFN, embedded-imprint and RFC operation nodes from one node object in a
 * sequential binary stream. Each loader first reads the shared header through LoadCommonNodeData
 * or LoadCommonGeometryNodeData, which also fills the parents and children lists. It then reads
 * its own fields in a fixed order, so every read must match the order the writer used. Stage ids
 * are resolved through the shared stages map and property ids through propertyData. Each node is
 * constructed inside project.LongActionHandler.ExecOnGUI, and any steps that follow use the node
 * after that call has returned.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media;

using LORRAVIA;
using Tooler;
using System.Xml.Linq;

namespace RS3
{
    public partial class RS3NodeReader : NodeReader
    {
        #region Tunnel nodes
        /// <summary>
        /// Reads a tunnel sequence operation in fixed sections: header, overridden planes per
        /// operation, operation-to-geometry links, beam auxiliary references, and an optional
        /// aux_stages trailer. It then builds the node on the GUI thread and maps a construction
        /// role to the operation role.
        /// </summary>
        protected CAD3DNode LoadTunnelSequenceOperationNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            TunnelSequenceOperationNode n = null;

            // Stays null unless exactly one design library entry matches the stored id.
            TunnelDesigner.TunnelDesignModel tunnel_model = null;
            TunnelDesigner.TunnelApplicationSettings app_data = new TunnelDesigner.TunnelApplicationSettings();
            // Keyed by geometry node id with the operation id as value, so each geometry node maps
            // to at most one operation.
            Dictionary<String, String> operations_attached = new Dictionary<String, String>();
            Dictionary<string, ReapplicationFlat> operation_to_region = new Dictionary<string, ReapplicationFlat>();
            // Keyed by geometry node id; each value pairs the entity references with the region
            // surfaces read for that node.
            Dictionary<string, BeamAuxRefs> beam_subs = new Dictionary<string, BeamAuxRefs>();

            {
                // The header is read as name, RGB bytes, placement point, reference point, two
                // angles, orientation type, use-existing flag, install stage id and design model
                // id.
                string tunnel_name = _shCurrentNodeObject.ReadString();
                byte red = _shCurrentNodeObject.ReadByte();
                byte green = _shCurrentNodeObject.ReadByte();
                byte blue = _shCurrentNodeObject.ReadByte();
                app_data.Name = tunnel_name;
                app_data.Colour = System.Windows.Media.Color.FromRgb(red, green, blue);

                double placement_x = _shCurrentNodeObject.ReadDouble();
                double placement_y = _shCurrentNodeObject.ReadDouble();
                double placement_z = _shCurrentNodeObject.ReadDouble();
                app_data.placement = new devDept.Geometry.Point3D(placement_x, placement_y, placement_z);

                double ref_point_x = _shCurrentNodeObject.ReadDouble();
                double ref_point_y = _shCurrentNodeObject.ReadDouble();
                double ref_point_z = _shCurrentNodeObject.ReadDouble();
                app_data.ref_point = new devDept.Geometry.Point3D(ref_point_x, ref_point_y, ref_point_z);

                // The first angle becomes the trend and the second the plunge; both are read
                // before the direction type even though they are assigned after it.
                double angle = _shCurrentNodeObject.ReadDouble();
                double angle2 = _shCurrentNodeObject.ReadDouble();

                LinearDirectionType orient_type = _shCurrentNodeObject.ReadEnum<LinearDirectionType>();
                app_data.orientation = new LinearDirection();
                app_data.orientation.DirectionType = orient_type;
                app_data.orientation.DegTrend = angle;
                app_data.orientation.DegPlunge = angle2;

                bool use_existing = _shCurrentNodeObject.ReadBoolean();
                app_data.use_existing = use_existing;

                string install_stage_id = _shCurrentNodeObject.ReadString();
                // Stage fallback: a known id is used directly; otherwise the project's first stage
                // is used, or BEFORE_FIRST when the project has no stages.
                if (stages.Contains(install_stage_id))
                {
                    app_data.install_stage = stages[install_stage_id];
                }
                else
                {
                    if (this.rs3_project?.Stages?.Count > 0)
                    {
                        install_stage_id = this.rs3_project.Stages.First().UID;
                        app_data.install_stage = stages[install_stage_id];
                    }
                    else
                    {
                        app_data.install_stage = RS3Stage.BEFORE_FIRST;
                    }
                }

                String prop_id = _shCurrentNodeObject.ReadString();
                // Library entries are matched on ID. Zero or several matches leave tunnel_model
                // null, so an ambiguous id attaches no model.
                IEnumerable<TunnelDesigner.TunnelDesignModel> tool_data_list = rs3_project.TunnelDesignLibrary.Where(i => i.ID == prop_id);

                if (tool_data_list.Count() == 1)
                {
                    tunnel_model = tool_data_list.First();  // the attached model
                }
            }

            { /// tunnel operations to overridden planes
                // Each record holds an operation id, an integer reapplication configuration and a
                // count of planes, each stored as a centre point followed by a normal.
                int n_operation_to_regions = _shCurrentNodeObject.ReadInt32();
                for (int i = 0; i < n_operation_to_regions; i++)
                {
                    String operation_id = _shCurrentNodeObject.ReadString();
                    int reapplication_config = _shCurrentNodeObject.ReadInt32();
                    int n_overriden_regions = _shCurrentNodeObject.ReadInt32();
                    List<devDept.Geometry.Plane> planes_list = new List<devDept.Geometry.Plane>(n_overriden_regions);
                    for (int p = 0; p < n_overriden_regions; p++)
                    {
                        double center_x = _shCurrentNodeObject.ReadDouble();
                        double center_y = _shCurrentNodeObject.ReadDouble();
                        double center_z = _shCurrentNodeObject.ReadDouble();
                        double normal_x = _shCurrentNodeObject.ReadDouble();
                        double normal_y = _shCurrentNodeObject.ReadDouble();
                        double normal_z = _shCurrentNodeObject.ReadDouble();
                        devDept.Geometry.Vector3D normal_vector = new devDept.Geometry.Vector3D(normal_x, normal_y, normal_z);
                        // After normalising, a normal whose length is below 1e-6 is replaced by
                        // the +Z axis, so every plane gets a usable direction; a stored normal of
                        // (0,0,0) becomes (0,0,1).
                        normal_vector.Normalize();
                        double close_to_zero = 1.0e-6;
                        if(normal_vector.Length < close_to_zero)
                        {
                            normal_vector = new devDept.Geometry.Vector3D(0, 0, 1);
                        }
                        planes_list.Add(new devDept.Geometry.Plane(
                                new devDept.Geometry.Point3D(center_x, center_y, center_z),
                                normal_vector
                            ));
                    }
                    // The indexer is used, so a repeated operation id replaces the earlier entry:
                    // the last record wins.
                    operation_to_region[operation_id] = new ReapplicationFlat(reapplication_config, planes_list);
                }
            }

            { /// Read operations attached
                int n_attached = _shCurrentNodeObject.ReadInt32();
                for (int j = 0; j < n_attached; j++)
                {
                    String operation_id = _shCurrentNodeObject.ReadString();
                    String geometry_node_id = _shCurrentNodeObject.ReadString();
                    // The pair is stored as operation id then geometry id, but keyed by geometry
                    // id; a repeated geometry id keeps the last operation read.
                    operations_attached[geometry_node_id] = operation_id;
                }
            }

            { /// Tunnel beams auts
                int n_beams = _shCurrentNodeObject.ReadInt32();
                for (int j = 0; j < n_beams; j++)
                {
                    String geometry_node_id = _shCurrentNodeObject.ReadString();
                    int n_guids_entityleve = _shCurrentNodeObject.ReadInt32();
                    // Each reference is read as guid, level, index but stored in the tuple as
                    // (guid, index, level); consumers must follow the tuple order, not the stream
                    // order.
                    List<System.Tuple<string, int, EntityLevel>> attached_refs = new List<System.Tuple<string, int, EntityLevel>>(n_guids_entityleve);

                    for (int ei = 0; ei < n_guids_entityleve; ei++)
                    {
                        string entity_guid = _shCurrentNodeObject.ReadString();
                        EntityLevel level = (EntityLevel)_shCurrentNodeObject.ReadInt32();
                        int index = _shCurrentNodeObject.ReadInt32();
                        attached_refs.Add(new Tuple<string, int, EntityLevel>(entity_guid, index, level));
                    }

                    /// Reads the region entities
                    devDept.Eyeshot.Entities.Entity[] loaded = new EyeshotBinReader(_shDoc, _shCurrentNodeObject).LoadElements();
                    // Each loaded entity is cast with "as", so the list holds one slot per loaded
                    // element in load order.
                    List<devDept.Eyeshot.Entities.Region> regions = new List<devDept.Eyeshot.Entities.Region>();
                    foreach (devDept.Eyeshot.Entities.Entity entity in loaded)
                    {
                        regions.Add(entity as devDept.Eyeshot.Entities.Region);
                    }

                    // A repeated geometry node id overwrites the earlier beam entry.
                    beam_subs[geometry_node_id] = new BeamAuxRefs { ents_refs = attached_refs, surfs = regions };
                }
            }

            /// Auxiliary data to describe BC and indexing updates
            HashSet<String> aux_stages = new HashSet<string>();
            // The aux_stages block is optional and read only if data remains in the node object.
            // An element with any other label is consumed but ignored, leaving aux_stages empty.
            if (!_shCurrentNodeObject.getIsEndOfObject())
            {
                SerialHierarchicalObjectElement serial_obj = _shCurrentNodeObject.ReadObjectElement(null);
                if (serial_obj != null && serial_obj.Label == "aux_stages")
                {
                    int n_aux = serial_obj.ReadInt32();
                    for (int i = 0; i < n_aux; i++)
                    {
                        string sid = serial_obj.ReadString();
                        aux_stages.Add(sid);
                    }
                }
            }

            // All parsed collections are handed to the constructor inside ExecOnGUI. n is used
            // right after, so the delegate must have run before ExecOnGUI returns.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new TunnelSequenceOperationNode(UID, Name, 
                    tunnel_model, null, rs3_project,
                    app_data,
                    operations_attached,
                    operation_to_region,
                    beam_subs,
                    aux_stages.ToList());
            }));

            // Nodes saved with the construction role are loaded with the operation role; any other
            // role is kept as read.
            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
            {
                Role = CAD3DGraph.OPERATION_ROLE;
            }
            n.Role = Role;

            return n;
        }
        /// <summary>
        /// Loads a tunnel geometry node from the common geometry header and keeps its stored
        /// selection state and role. Sub-entities are built only when
        /// determine_sub_entity_construction allows it.
        /// </summary>
        protected CAD3DNode LoadTunnelGeometryNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            devDept.Eyeshot.Entities.Entity origEntity, cleanEntity;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel labelModel;
            SubEntityList subEntities;
            double volume;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out labelModel, out isExternalDivided, out appliedProperties, out isSelected, out subEntities, out volume);

            // This decision is passed to the constructor and also controls the later
            // BuildFromVersion call, so the two stay consistent.
            bool create_sub = determine_sub_entity_construction(cleanEntity, subEntities);

            TunnelGeometryNode n = null;

            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new TunnelGeometryNode(UID, Name, origEntity, cleanEntity, null, cad_project.GeomGraph, create_sub, true, null, null, 0.0);
                GeometryNode.SetEntityData(cleanEntity, n);
                CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                // Each applied pair is (stage id, property id); pairs whose stage is not in stages
                // are skipped without error.
                foreach (Tuple<string, string> applied in appliedProperties)
                {
                    if (stages.Contains(applied.Item1))
                    {
                        // A property id equal to the fixed sentinel string applies null for that
                        // stage; any other id is looked up in propertyData.
                        n.ApplyProperty(stages[applied.Item1], applied.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied.Item2]);
                    }
                }
                // Unlike the sequence and DFN loaders below, this loader restores the saved
                // selection flag.
                n.IsSelected = isSelected;
            }));

            if (create_sub)
            {
                // Sub-entities are built from the read list after construction, outside the GUI
                // delegate, and use _shDoc for version-dependent reading.
                n.Sub.BuildFromVersion(subEntities, _shDoc);
            }

            // The stored volume is set after construction rather than computed from the entity.
            n.UpdateVolume(volume);
            return n;
        }
        /// <summary>
        /// Loads a tunnel sequence geometry node attached to the RS3 model graph. Selection is
        /// always reset to false, and the role read from the header is not assigned to the node.
        /// </summary>
        protected CAD3DNode LoadTunnelSequenceGeometryNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            devDept.Eyeshot.Entities.Entity origEntity, cleanEntity;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel labelModel;
            SubEntityList subEntities;
            double volume;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out labelModel, out isExternalDivided, out appliedProperties, out isSelected, out subEntities, out volume);

            TunnelSequenceNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Uses the original and clean entities and rs3_project.RS3ModelGraph rather than
                // the CAD geometry graph.
                n = new TunnelSequenceNode(UID, Name, origEntity, cleanEntity, rs3_project.RS3ModelGraph);
                GeometryNode.SetEntityData(cleanEntity, n);
                CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                foreach (Tuple<string, string> applied in appliedProperties)
                {
                    if (stages.Contains(applied.Item1))
                    {
                        n.ApplyProperty(stages[applied.Item1], applied.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied.Item2]);
                    }
                }
                n.IsSelected = false;
            }));

            n.UpdateVolume(volume);
            return n;
        }

        #endregion

        #region DFN nodes
        /// <summary>
        /// Loads a DFN set node from the common geometry header, using only the clean entity and a
        /// transparent colour, then applies per-stage properties, role and stored volume.
        /// </summary>
        private CAD3DNode LoadDFNSetNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            devDept.Eyeshot.Entities.Entity origEntity, cleanEntity;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel labelModel;
            SubEntityList subEntities;
            double volume;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out labelModel, out isExternalDivided, out appliedProperties, out isSelected, out subEntities, out volume);

            DFNSetNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new DFNSetNode(UID, Name, rs3_project,
                            cleanEntity, Colors.Transparent);
                GeometryNode.SetEntityData(cleanEntity, n);
                foreach (Tuple<string, string> applied in appliedProperties)
                {
                    if (stages.Contains(applied.Item1))
                    {
                        n.ApplyProperty(stages[applied.Item1], applied.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied.Item2]);
                    }
                }
                n.IsSelected = false;
            }));

            n.Role = Role;
            n.UpdateVolume(volume);
            return n;
        }

        /// <summary>
        /// Loads a DFN geometry node. After the common header it reads a set id, a DFN id and, for
        /// newer files, a list of part types that together form the tool model id.
        /// </summary>
        private CAD3DNode LoadDFNGeometryNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            devDept.Eyeshot.Entities.Entity origEntity, cleanEntity;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel labelModel;
            SubEntityList subEntities;
            double volume;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out labelModel, out isExternalDivided, out appliedProperties, out isSelected, out subEntities, out volume);

            DFNGeometryNode n = null;
          
            string setID = _shCurrentNodeObject.ReadString();
            string dfnID = _shCurrentNodeObject.ReadString();
            List<DFN3DModel.DFNModel.DFNPartType> parts = new List<DFN3DModel.DFNModel.DFNPartType>();

            // The part list exists only from geometry node version 1.003. A file at version 1.002
            // reads no count and leaves parts empty, so the stream position stays correct for
            // older files.
            var version = _shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            if (version >= 1.003)
            {
                int number_parts = _shCurrentNodeObject.ReadInt32();
                for (int i = 0; i < number_parts; i++)
                {
                    DFN3DModel.DFNModel.DFNPartType part = _shCurrentNodeObject.ReadEnum<DFN3DModel.DFNModel.DFNPartType>();
                    parts.Add(part);
                }
            }

            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The set id, DFN id and part list are combined into one DFNToolModelID passed to
                // the constructor.
                n = new DFNGeometryNode(UID, Name, null, rs3_project,
                            cleanEntity, null, new DFNToolModelID( setID, dfnID, parts));
                GeometryNode.SetEntityData(cleanEntity, n);
                foreach (Tuple<string, string> applied in appliedProperties)
                {
                    if (stages.Contains(applied.Item1))
                    {
                        n.ApplyProperty(stages[applied.Item1], applied.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied.Item2]);
                    }
                }
                n.IsSelected = false;
            }));

            n.Role = Role;
            n.UpdateVolume(volume);
            return n;
        }

        /// <summary>
        /// Loads a DFN control volume node in the geometry graph from the common header, resetting
        /// selection and restoring role and volume.
        /// </summary>
        private CAD3DNode LoadDFNControlVolumeNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            devDept.Eyeshot.Entities.Entity origEntity, cleanEntity;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel labelModel;
            SubEntityList subEntities;
            double volume;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out labelModel, out isExternalDivided, out appliedProperties, out isSelected, out subEntities, out volume);

            DFNControlVolumeNode n = null;

            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new DFNControlVolumeNode(UID, Name, cleanEntity, rs3_project.GeomGraph);
                GeometryNode.SetEntityData(cleanEntity, n);
                foreach (Tuple<string, string> applied in appliedProperties)
                {
                    if (stages.Contains(applied.Item1))
                    {
                        n.ApplyProperty(stages[applied.Item1], applied.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied.Item2]);
                    }
                }
                n.IsSelected = false;
            }));

            n.Role = Role;
            n.UpdateVolume(volume);
            return n;
        }

        /// <summary>
        /// Reads a DFN operation as set id, placement, install and removal stages, control-volume
        /// overrides and named control volumes. These are packed into DFNApplicationSettings for
        /// the node.
        /// </summary>
        private CAD3DNode LoadDFNOperationNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
              
            DFNOperationNode n = null;
            string app_data_set_id = _shCurrentNodeObject.ReadString();
            DFN3DModel.DFNSetModel dfn_set_model;
            // If the set id is not found in the project, a placeholder set named "<New DFN>" is
            // used, spanning (0,0,0) to (10,10,10), so loading continues.
            if (!rs3_project.GetDFN(app_data_set_id, out dfn_set_model))
            {
                dfn_set_model = new DFN3DModel.DFNSetModel("<New DFN>", "", System.Drawing.Color.Transparent, 
                    new devDept.Geometry.Point3D(0, 0, 0), new devDept.Geometry.Point3D(10,10,10));
            }
           
            double placement_x = _shCurrentNodeObject.ReadDouble();
            double placement_y = _shCurrentNodeObject.ReadDouble();
            double placement_z = _shCurrentNodeObject.ReadDouble();
            devDept.Geometry.Point3D placement = new devDept.Geometry.Point3D(placement_x, placement_y, placement_z);

            string start_installed_id = _shCurrentNodeObject.ReadString();
            // Start stage uses the same fallback as the tunnel install stage: a known id, else the
            // first project stage, else BEFORE_FIRST.
            Stage start_installed = stages.Contains(start_installed_id) ? stages[start_installed_id]
                : (rs3_project?.Stages?.Count > 0 ? stages[rs3_project.Stages.First().UID] : RS3Stage.BEFORE_FIRST);

            string removed_id = _shCurrentNodeObject.ReadString();
            // The removal stage is AFTER_LAST when the stored id is AFTER_LAST's UID or is not a
            // known stage; otherwise it resolves through stages.
            Stage last_removed = (removed_id == RS3Stage.AFTER_LAST.UID || !stages.Contains(removed_id))
                ? RS3Stage.AFTER_LAST : stages[removed_id];

            int n_control_volume_overrides = _shCurrentNodeObject.ReadInt32();
            // Add is used here, so a repeated parameter id in the stream raises an exception
            // instead of overwriting.
            Dictionary<string, string> overrides = new Dictionary<string, string>(n_control_volume_overrides);
            for (int i = 0; i < n_control_volume_overrides; i++)
            {
                string p_id = _shCurrentNodeObject.ReadString();
                string val = _shCurrentNodeObject.ReadString();
                overrides.Add(p_id, val);
            }

            // Each control volume is a name followed by a counted list of geometry node ids; an
            // empty count gives a volume with no nodes.
            int n_control_volumes = _shCurrentNodeObject.ReadInt32();
            List<DFN3DModel.ControlVolume> control_volumes = new List<DFN3DModel.ControlVolume>(n_control_volumes);
            for (int i = 0; i < n_control_volumes; i++)
            {
                string name = _shCurrentNodeObject.ReadString();
                int n_nodes = _shCurrentNodeObject.ReadInt32();
                List<string> gnids = new List<string>();
                for (int j = 0; j < n_nodes; j++)
                {
                    string gnid = _shCurrentNodeObject.ReadString();
                    gnids.Add(gnid);
                }
                control_volumes.Add(new DFN3DModel.ControlVolume(name, gnids));
            }

            // Settings are built on the loading thread; only the node constructor runs on the GUI
            // thread.
            DFN3DModel.DFNApplicationSettings app_data = new DFN3DModel.DFNApplicationSettings(dfn_set_model, placement,
                start_installed, last_removed, overrides, control_volumes);

            project.LongActionHandler.ExecOnGUI   
            (new Action(() =>
            {
                n = new DFNOperationNode(UID, Name, null, rs3_project, app_data, null);
            }));

            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
            {
                Role = CAD3DGraph.OPERATION_ROLE;
            }
            n.Role = Role;

            return n;
        }

        #endregion

        /// <summary>
        /// Loads an embedded imprint node. Its first loaded entity is the clean geometry, followed
        /// by an optional sub-entity name map, an index mapping list and the host node id.
        /// </summary>
        protected CAD3DNode LoadEmbeddedImprintedNode(out List<String> parents, out List<String> children)
        {
            string UID, Name, Role;
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            devDept.Eyeshot.Entities.Entity[] levels = new EyeshotBinReader(_shDoc, _shCurrentNodeObject).LoadElements();
            // Only the first loaded element is used; any further elements are ignored.
            devDept.Eyeshot.Entities.Entity cleanEntity = levels[0];

            // Regenerated with tolerance 0.0 before any sub-entity data is read for it.
            cleanEntity.Regen(0.0);

            SubEntityList sub = null;
            // The sub-entity map is present in the stream only when no archive exists for the
            // project and the entity is a face; otherwise nothing is read here.
            if (!CAD3DProjectExtension.ArchiveExists(project) && cleanEntity is devDept.Eyeshot.Entities.IFace)
            {
                /// Read the subentity name map
                int firstItem = _shCurrentNodeObject.ReadInt32();
                if (firstItem != -1)  /// -1 implies no entries
                {
                    sub = new SubEntityList(null, true, null, null, true);
                    // These two entries pass the already-read first item and a required flag to
                    // fromSerialObject through the document.
                    _shDoc.ArbitraryData.Add("REQUIRES_SUBENTITIES", true);
                    _shDoc.ArbitraryData.Add("FirstItem", firstItem);
                    sub.fromSerialObject(_shCurrentNodeObject, _shDoc);

                    // Removing both entries afterwards limits them to this one fromSerialObject
                    // call.
                    _shDoc.ArbitraryData.Remove("FirstItem");
                    _shDoc.ArbitraryData.Remove("REQUIRES_SUBENTITIES");
                }
            }


            EmbeddedImprintNode n = null;

            // A counted list of integers; a count of zero gives an empty mapping.
            int n_mapping = _shCurrentNodeObject.ReadInt32();
            List<int> mapping = new List<int>(n_mapping);
            for (int i = 0; i < n_mapping; i++)
            {
                mapping.Add(_shCurrentNodeObject.ReadInt32());
            }
            // The host id is the last field of this node and goes to the constructor as its second
            // argument.
            string host_id = _shCurrentNodeObject.ReadString();
            
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new EmbeddedImprintNode(UID, host_id, cleanEntity, cad_project.GeomGraph, mapping, true);
            }));

            // Runs after construction, using sub, which stays null when no map was read.
            n.Sub.BuildFromVersion(sub, _shDoc);
            return n;
        }

        #region RFC nodes

        /// <summary>
        /// Each RFC loader reads a generic property applicator node, then copies its UID, name,
        /// sub-entity pieces, applied property and duration into a typed node with an empty
        /// geometry list; the intermediate node is discarded.
        /// </summary>
        private CAD3DNode LoadDisplacementOperationNode(out List<String> parents, out List<String> children)
        {
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            DisplacementOperationNode nn = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Displacement keeps the applicator's own GeomGraph.
                nn = new DisplacementOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, n.GeomGraph);
            }));

            return nn;
        }

        /// <summary>
        /// GWBC uses rs3_project.RS3ModelGraph instead of the applicator's graph.
        /// </summary>
        private CAD3DNode LoadGWBCOperationNode(out List<String> parents, out List<String> children)
        {
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            GWBCOperationNode nn = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                nn = new GWBCOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, rs3_project.RS3ModelGraph);
            }));

            return nn;
        }

        /// <summary>
        /// Same pattern as GWBC: it is bound to the RS3 model graph.
        /// </summary>
        private CAD3DNode LoadDynamicBCOperationNode(out List<String> parents, out List<String> children)
        {
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            DynamicBCOperationNode nn = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                nn = new DynamicBCOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, rs3_project.RS3ModelGraph);
            }));

            return nn;
        }

        /// <summary>
        /// Same pattern, bound to the RS3 model graph.
        /// </summary>
        private CAD3DNode LoadWickDrainOperationNode(out List<String> parents, out List<String> children)
        {
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            WickDrainOperationNode nn = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                nn = new WickDrainOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, rs3_project.RS3ModelGraph);
            }));

            return nn;
        }

        /// <summary>
        /// Same pattern, but it keeps the applicator's own GeomGraph, like displacement.
        /// </summary>
        private CAD3DNode LoadLinerOperationNode(out List<String> parents, out List<String> children)
        {
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            LinerOperationNode nn = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                nn = new LinerOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, n.GeomGraph);
            }));

            return nn;
        }

        /// <summary>
        /// Bolt nodes carry extra data. Bolt application properties are read before the common
        /// applicator data, and wizard parameters are read after it when the bolt version allows.
        /// </summary>
        private CAD3DNode LoadBoltOperationNode(out List<String> parents, out List<String> children)
        {
            // Read once from document metadata and tested after construction to decide whether
            // wizard parameters follow in the stream.
            double version = _shDoc.getVersionMetadata("RFC_BOLT_VERSION_LABEL");
            BoltApplicationProperties boltAppProps = new BoltApplicationProperties();
            // This read must come before LoadPropertyApplicatorNode because the bolt properties
            // come first in the node object.
            boltAppProps.fromSerialObject(_shCurrentNodeObject, _shDoc);
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            BoltOperationNode nn = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Reuses the applicator's graph and passes null for several optional constructor
                // arguments.
                nn = new BoltOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, null, null, n.AppliedProperty, boltAppProps, n.Duration, n.GeomGraph, null, null, null);
            }));

            // Older files carry no wizard parameters, so a default set in surface mode is
            // created before any read, keeping the field non-null for all versions.
            if (nn.bc_application_parameters == null)
            {
                nn.bc_application_parameters = new BCApplicationWizardParameters();
                nn.bc_application_parameters.mode = BCGeometryApplicationMode.Surface;
            }
            // Version 1.000 keeps the surface-mode defaults; version 1.001 or later reads the
            // stored parameters over them.
            if (version >= 1.001)
            {
                nn.bc_application_parameters.Read(_shCurrentNodeObject);
            }

            return nn;
        }

        #endregion
    }
}
