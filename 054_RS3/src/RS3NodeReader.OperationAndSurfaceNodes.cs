/*
 * Rebuilds bolt, operation, load, mesh-refinement, anisotropic-surface and joint-surface nodes of
 * the geometry graph from a serialized hierarchical document, then fixes up cross-node data once
 * every node exists. Each Load method reads the shared header through a common helper, then reads
 * its own fields from _shCurrentNodeObject in a fixed order. It builds the node inside
 * project.LongActionHandler.ExecOnGUI and then sets role, applied properties and selection. Parent
 * and child UIDs go back through out parameters for the caller to link. PostProcessToolData and
 * UpdateBCConnections then walk the finished graph to rebuild tool dictionaries and to hide
 * parents that a boundary-condition application does not use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

namespace RS3
{
    public partial class RS3NodeReader : LORRAVIA.NodeReader
    {
        #region Serialization
        // loads support node
        private CAD3DNode LoadBoltGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            EntityLevel appliedOn;
            List<int> subEntitiesIdx;
            LabelModel label;
            string Role;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            SubEntityList sub;
            // This call must come first, because it moves the stream past the common header that
            // the bolt-specific fields follow.
            this.LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out sub, out appliedOn, out subEntitiesIdx);
            // Each list is an Int32 count followed by that many entries, so a count of 0 gives an
            // empty list and reads no entries.
            int startLoc_pt_count = _shCurrentNodeObject.ReadInt32();
            List<Point3D> startLocations = new List<Point3D>(startLoc_pt_count);
            for (int i = 0; i < startLoc_pt_count; i++)
            {
                startLocations.Add(_shDoc.pointFromBinary());
            }
            var endLoc_pt_count = _shCurrentNodeObject.ReadInt32();
            List<Point3D> endLocations = new List<Point3D>(startLoc_pt_count);
            for (int i = 0; i < endLoc_pt_count; i++)
            {
                endLocations.Add(_shDoc.pointFromBinary());
            }
            var bToF_count = _shCurrentNodeObject.ReadInt32();
            List<int> boltToFace = new List<int>(bToF_count);
            for (int i = 0; i < bToF_count; i++)
            {
                boltToFace.Add(_shCurrentNodeObject.ReadInt32());
            }

            BoltGeometryNode node = null;
            var parent = parents[0];
            // node is assigned inside the delegate and used on the next lines, so this code
            // depends on the delegate having run by the time ExecOnGUI returns.
            project.LongActionHandler.ExecOnGUI(() =>
                node = new BoltGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, null, startLocations, endLocations, boltToFace, true));

            // Links the cleaned entity back to its owning node once the node exists.
            GeometryNode.SetEntityData(cleanEntity, node);
            node.Role = Role;
            // Each tuple holds a stage UID and a property UID. Stages not present in stages are
            // skipped without error, and NULL_UID applies null for that stage instead of a stored
            // property.
            foreach (Tuple<string, string> tuple in appliedProperties)
            {
                if (stages.Contains(tuple.Item1))
                    node.ApplyProperty(stages[tuple.Item1], tuple.Item2 == NULL_UID ? null : propertyData[tuple.Item2]);
            }
            // Selection is restored last, after the properties have been applied.
            node.IsSelected = isSelected;
            return node;
        }

        /// <summary>
        /// Reuses the base property-applicator loader for all stored fields, then rebuilds the
        /// result as a PFPOperationNode with the same UID, name, sub-entity pieces, applied
        /// property, duration and graph. Geometry parents start as an empty list and are filled in
        /// later through the returned parent UIDs.
        /// </summary>
        private CAD3DNode LoadPFPOperationNode(out List<string> parents, out List<string> children)
        {
            PropertyApplicatorNode node = base.LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;
            PFPOperationNode pfp_node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                pfp_node = new PFPOperationNode(node.UID, node.Name, new List<GeometryNode>(), node.SubEntityPieces, null, null, node.AppliedProperty,
                                                null, node.Duration, node.GeomGraph));
            return pfp_node;
        }

        /// <summary>
        /// Same pattern as the PFP loader: the base applicator node supplies the data, and the
        /// returned BeamOperationNode starts with an empty geometry list.
        /// </summary>
        private CAD3DNode LoadBeamOperationNode(out List<string> parents, out List<string> children)
        {
            PropertyApplicatorNode node = base.LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;
            BeamOperationNode beam_node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                beam_node = new BeamOperationNode(node.UID, node.Name, new List<GeometryNode>(), node.SubEntityPieces, node.AppliedProperty,
                                                  null, node.Duration, node.GeomGraph));
            return beam_node;
        }
        
        /// <summary>
        /// Reads the common header and then one property UID that names the applied
        /// discharge-section data.
        /// </summary>
        private CAD3DNode LoadDischargeSectionOperationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            this.LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            PropertyData applied = null;
            string output_prop_uid = _shCurrentNodeObject.ReadString();
            // applied is set only when the stored property is DischargeSectionData; otherwise the
            // node is built with a null property.
            if (propertyData[output_prop_uid] is DischargeSectionData)
                applied = propertyData[output_prop_uid] as DischargeSectionData;

            DischargeSectionOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new DischargeSectionOperationNode(UID, Name, applied, cad_project.GeomGraph));
            // Nodes saved with the construction role are restored with the operation role, and any
            // other role is kept as stored. The same mapping recurs in the operation loaders
            // below.
            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
                Role = CAD3DGraph.OPERATION_ROLE;
            node.Role = Role;
            return node;
        }

        /// <summary>
        /// Unlike the loaders that read from _shCurrentNodeObject, this one reads the header and
        /// then a log string from the element passed in as xNode.
        /// </summary>
        private CAD3DNode LoadMeshOperationNode(SerialHierarchicalDocumentWithMetadata xDoc, SerialHierarchicalObjectElement xNode,
                                                out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            this.LoadCommonMeshNodeData(xDoc, xNode, out UID, out Name, out Role, out parents, out children);

            // The log string must be read right after the header, because that is its position in
            // the stream.
            string log = xNode.ReadString();

            // The node takes the project's current mesh setting, and none is read from the file.
            var mesh_setting = rs3_project.MeshSetting;
            MeshOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new MeshOperationNode(UID, Name, new List<GeometryNode>(), mesh_setting, rs3_project, null, null));

            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
                Role = CAD3DGraph.OPERATION_ROLE;
            node.Role = Role;

            // NULL_UID in the log slot means no log was stored, so Log is only assigned for any
            // other value.
            if (log != NULL_UID)
                node.Log = log;

            return node;
        }

        /// <summary>
        /// Reads the same fields in the same order as LoadMeshOperationNode, but builds a
        /// MeshOperationNode2017.
        /// </summary>
        private CAD3DNode LoadMeshOperationNode2017(SerialHierarchicalDocumentWithMetadata xDoc, SerialHierarchicalObjectElement xNode,
                                                    out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            LoadCommonMeshNodeData(xDoc, xNode, out UID, out Name, out Role, out parents, out children);

            string log = xNode.ReadString();

            var mesh_setting = rs3_project.MeshSetting;
            MeshOperationNode2017 node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new MeshOperationNode2017(UID, Name, new List<GeometryNode>(), mesh_setting, rs3_project, null, null));

            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
                Role = CAD3DGraph.OPERATION_ROLE;
            node.Role = Role;

            if (log != NULL_UID)
                node.Log = log;

            return node;
        }

        /// <summary>
        /// After the header, a single Int32 type value is read and passed to the constructor as
        /// resultMaterial. The node is built on rs3_project.RS3ModelGraph instead of
        /// cad_project.GeomGraph.
        /// </summary>
        private CAD3DNode LoadModelFacetQueryOperationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            base.LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            // LOAD type
            int resultMaterial = _shCurrentNodeObject.ReadInt32(); // "Type"
            ModelFacetQueryOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new ModelFacetQueryOperationNode(UID, Name, null, resultMaterial, rs3_project.RS3ModelGraph));
            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
                Role = CAD3DGraph.OPERATION_ROLE;
            node.Role = Role;
            return node;
        }

        /// <summary>
        /// Same layout as the facet query loader: the header, then one Int32 type value. The node
        /// is built with a null geometry node on the geometry graph.
        /// </summary>
        private CAD3DNode LoadDisplacementVectorsOperationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            base.LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            // LOAD type
            int resultMaterial = _shCurrentNodeObject.ReadInt32(); // "Type"
            DisplacementVectorsOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new DisplacementVectorsOperationNode(UID, Name, (GeometryNode)null, resultMaterial, cad_project.GeomGraph));
            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
                Role = CAD3DGraph.OPERATION_ROLE;
            node.Role = Role;

            return node;
        }

        /// <summary>
        /// Same layout and role mapping as the displacement-vectors loader, but it builds a
        /// DeformationOperationNode.
        /// </summary>
        private CAD3DNode LoadDeformationOperationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            base.LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            // LOAD type
            int resultMaterial = _shCurrentNodeObject.ReadInt32(); // "Type"

            DeformationOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new DeformationOperationNode(UID, Name, (GeometryNode)null, resultMaterial, cad_project.GeomGraph));
            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
                Role = CAD3DGraph.OPERATION_ROLE;
            node.Role = Role;

            return node;
        }

        /// <summary>
        /// Loading depends on the geometry-node version stored in the document metadata. Files
        /// older than 1.001 carry no data for this node, so the method reports it through skipNode
        /// instead of reading anything.
        /// </summary>
        private CAD3DNode LoadDischargeVelocityOperationNode(ref bool skipNode, out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            int resultMaterial;
            DischargeVelocityOperationNode node = null;

            double datafilever = _shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            // For example, a version of 1.001 or higher reads the header and type. A version of
            // 1.0 takes the else branch, reads nothing, and returns null with skipNode set.
            if (1.001 <= datafilever)
            {
                string Role;
                this.LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
                // LOAD type
                resultMaterial = _shCurrentNodeObject.ReadInt32(); // "Type"
                project.LongActionHandler.ExecOnGUI(() =>
                    node = new DischargeVelocityOperationNode(UID, Name, (GeometryNode)null, resultMaterial, cad_project.GeomGraph));
                // Unlike the other operation loaders, the construction role is not remapped here.
                node.Role = Role;
            }
            else
            {
                skipNode = true;
                node = null;
                parents = null;
                children = null;
            }

            return node;
        }

        /// <summary>
        /// Converts the base property-applicator node into a WP_LoadOperationNode, keeping its
        /// sub-entity pieces, applied property, duration and graph. Geometry parents start as an
        /// empty list.
        /// </summary>
        private CAD3DNode LoadWP_LoadOperationNode(out List<string> parents, out List<string> children)
        {
            PropertyApplicatorNode node = base.LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;
            WP_LoadOperationNode wp_node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                wp_node = new WP_LoadOperationNode(node.UID, node.Name, new List<GeometryNode>(), node.SubEntityPieces,
                                              node.AppliedProperty, node.Duration, node.GeomGraph));
            return wp_node;
        }

        /// <summary>
        /// Same shared header and property re-application as the bolt loader, but with no extra
        /// fields after the header.
        /// </summary>
        private CAD3DNode LoadWP_LoadNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            EntityLevel appliedOn;
            List<int> subEntitiesIdx;
            LabelModel label;
            string Role;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            SubEntityList sub;
            this.LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out sub, out appliedOn, out subEntitiesIdx);

            WP_LoadNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new WP_LoadNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true));

            // The entity-to-node link is set before the role and properties are applied.
            GeometryNode.SetEntityData(cleanEntity, node);
            node.Role = Role;
            foreach (Tuple<string, string> tuple in appliedProperties)
            {
                if (stages.Contains(tuple.Item1))
                    node.ApplyProperty(stages[tuple.Item1], tuple.Item2 == NULL_UID ? null : propertyData[tuple.Item2]);
            }
            node.IsSelected = isSelected;
            return node;
        }
        #region Mesh Refinement Node
        /// <summary>
        /// Restores a mesh refinement node from the common geometry header, a usage flag, and
        /// refinement settings whose source depends on the file's saved version.
        /// </summary>
        private CAD3DNode LoadMeshRefinementNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity _Entity;
            Entity origEntity;
            LabelModel label;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            SubEntityList sub;
            string Role;
            bool isSelected;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                                       out origEntity, out _Entity, out label, out isExternalDivided,
                                       out appliedProperties, out isSelected, out sub);

            // The usage flag comes directly after the header, for both old and new files.
            bool usage = _shCurrentNodeObject.ReadBoolean();

            double elementsize;
            MeshRefinementSettings settings = null;

            // Files saved before 2.007 store a bare element size. For example, a file saved at
            // 2.006 reads one double and wraps it in new settings with the fixed defaults below.
            // Those settings are registered both in the project and in this reader's propertyData
            // so later lookups find them.
            if (project.file_saved_version < 2.007)
            {
                elementsize = _shCurrentNodeObject.ReadDouble();
                project.LongActionHandler.ExecOnGUI(() =>
                {
                    settings = new MeshRefinementSettings(elementsize,
                                                          2.0,
                                                          0,
                                                          -1,
                                                          0);
                    cad_project.AddPropertyData(settings);
                    this.propertyData.Add(settings);
                });
            }
            else
            {
                // Newer files store no size. The settings are the property named by the first
                // applied-property tuple, and that property must already be loaded and must be
                // MeshRefinementSettings.
                if (appliedProperties.Any() && propertyData.ReadOnlyContainsKey(appliedProperties.First().Item2)
                    && propertyData[appliedProperties.First().Item2] is MeshRefinementSettings)
                    settings = propertyData[appliedProperties.First().Item2] as MeshRefinementSettings;
                else
                    return null;
            }

            MeshRefinementNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new MeshRefinementNode(UID, Name, _Entity, settings, cad_project.GeomGraph));

            // The usage flag is copied onto the finished node as IsUsed.
            node.IsUsed = usage;

            return node;
        }
        #endregion

        #region Anisotropic Surface Node
        /// <summary>
        /// Reads the header, the UID of the applied anisotropic surface property, and a flag saying
        /// whether the parent may be deleted, in that order.
        /// </summary>
        private CAD3DNode LoadAnisotropicSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            base.LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            PropertyData applied = null;
            string as_uid = _shCurrentNodeObject.ReadString();
            // The stored property is accepted if it is either of the two anisotropic data types;
            // otherwise applied stays null.
            if (propertyData[as_uid] is AnisotropicSurfaceData)
                applied = propertyData[as_uid] as AnisotropicSurfaceData;
            else if (propertyData[as_uid] is AnisotropicSurfaceByLocationData)
                applied = propertyData[as_uid] as AnisotropicSurfaceByLocationData;
            bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();
            AnisotropicSurfaceOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new AnisotropicSurfaceOperationNode(UID, Name, applied, cad_project.GeomGraph, isParentDeletable));
            return node;
        }

        /// <summary>
        /// Rebuilds a geometry node from the common geometry header and re-applies its per-stage
        /// properties. No node-specific fields follow the header.
        /// </summary>
        private CAD3DNode LoadAnisotropicSurfaceByLocationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            LabelModel label;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            SubEntityList sub;
            base.LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out sub);

            AnisotropicSurfaceByLocationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new AnisotropicSurfaceByLocationNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph,
                                                           true));
            GeometryNode.SetEntityData(cleanEntity, node);
            // The external-divided flag read in the header is restored through the graph helper,
            // not set on the node directly.
            CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
            node.Role = Role;
            foreach (Tuple<string, string> tuple in appliedProperties)
            {
                if (stages.Contains(tuple.Item1))
                    node.ApplyProperty(stages[tuple.Item1], tuple.Item2 == NULL_UID ? null : propertyData[tuple.Item2]);
            }
            node.IsSelected = isSelected;

            return node;
        }

        /// <summary>
        /// Follows the same steps as the by-location loader, but the node is built with a null
        /// argument between the label and the graph.
        /// </summary>
        private CAD3DNode LoadAnisotropicSurfaceGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            LabelModel label;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            SubEntityList sub;
            base.LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out sub);

            AnisotropicSurfaceGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new AnisotropicSurfaceGeometryNode(UID, Name, origEntity, cleanEntity, label, null, cad_project.GeomGraph, true));
            GeometryNode.SetEntityData(cleanEntity, node);
            CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
            node.Role = Role;
            foreach (Tuple<string, string> tuple in appliedProperties)
            {
                if (stages.Contains(tuple.Item1))
                    node.ApplyProperty(stages[tuple.Item1], tuple.Item2 == NULL_UID ? null : propertyData[tuple.Item2]);
            }
            node.IsSelected = isSelected;
            return node;
        }
        #endregion

        #region Joint Surface Node
        /// <summary>
        /// Rebuilds a joint surface geometry node, re-applies its stage properties and then
        /// restores its sub-entity list.
        /// </summary>
        private CAD3DNode LoadJointSurfaceGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            Entity origEntity;
            Entity cleanEntity;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel label;
            SubEntityList sub;
            base.LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out sub);

            JointSurfaceGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
                node = new JointSurfaceGeometryNode(UID, Name, Role, origEntity, cleanEntity, cad_project.GeomGraph, true));
            GeometryNode.SetEntityData(cleanEntity, node);
            CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
            node.Role = Role;
            foreach (Tuple<string, string> tuple in appliedProperties)
            {
                if (stages.Contains(tuple.Item1))
                    node.ApplyProperty(stages[tuple.Item1], tuple.Item2 == NULL_UID ? (project as RS3Project)?.DummyPropOb() : propertyData[tuple.Item2]);
            }
            node.IsSelected = isSelected;

            // Sub is rebuilt from the sub-entity data read in the header, using the document,
            // after the properties have been applied.
            node.Sub.BuildFromVersion(sub, _shDoc);
            return node;
        }

        /// <summary>
        /// Reads only the common header. The role is remapped from construction to operation, as in
        /// the other operation loaders.
        /// </summary>
        private CAD3DNode LoadJointSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            base.LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            JointSurfaceOperationNode node = null;
            // The joint surface operation is restored with no surfaces, property or stages. Only its
            // identity and graph link come from the file.
            project.LongActionHandler.ExecOnGUI(() => node = new JointSurfaceOperationNode(UID, Name, null,
                                                              null, null, null, cad_project.GeomGraph));
            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
                Role = CAD3DGraph.OPERATION_ROLE;
            node.Role = Role;
            return node;
        }
        #endregion
        #endregion

        #region OtherFunctions
        /// <summary>
        /// Runs over the whole graph after loading, when every node exists, so nodes can resolve
        /// references to one another. Nothing is done when only node metadata was loaded.
        /// </summary>
        protected override void PostProcessToolData(ICAD3DProject project)
        {
            if (OnlyLoadNodeMetaData)
                return;

            foreach (CAD3DNode node in project.GeomGraph.Nodes)
            {
                // Tunnel sequence nodes rebuild their dictionaries against
                // nodes_mightNotContainYourNode. DFN operation nodes rebuild their applied DFN.
                // Every other node type is left unchanged.
                if (node is TunnelSequenceOperationNode tunnel_seq_node)
                    tunnel_seq_node.BuildDictionaries(nodes_mightNotContainYourNode);
                else if (node is DFNOperationNode dfn_node)
                    dfn_node.BuildAppliedDFN();
            }
        }

        ///<summary>Updates BC wizard parameters including entity and geometry connections</summary>
        protected override void UpdateBCConnections(ICAD3DProject project)
        {
            foreach (CAD3DNode node in project.GeomGraph.Nodes)
            {
                if (node is EmbeddedImprintNode imprint_node)
                    imprint_node.SetHostFromID();

                // load geometry node hide
                if (node is LoadGeometryNode load_node && load_node.Parents.Count > 0)
                {
                    // Only a first parent that is a LoadOperationNode is handled. For any other
                    // first parent, continue skips the rest of this node's checks, including the
                    // bolt check.
                    if (!(load_node.Parents[0] is LoadOperationNode load_op_node))
                        continue;

                    var app_para = load_op_node.bc_application_parameters;

                    // Surface and Wizard modes leave every parent visible. The continue here skips the
                    // rest of this node's checks, including the bolt check below, and moves on to
                    // the next node.
                    if (app_para.mode == BCGeometryApplicationMode.Surface || app_para.mode == BCGeometryApplicationMode.Wizard)
                        continue;

                    // An empty ID list hides nothing. For example, with ids {A} and operation
                    // parents A and B, only B is hidden. This pass only ever sets the hide flag to
                    // true and never clears it.
                    HashSet<string> uids = new HashSet<string>(app_para.geom_node_ids);
                    for (int idx = 0; idx < load_op_node.Parents.Count; idx++)
                    {
                        GeometryNode parent = load_op_node.Parents[idx] as GeometryNode;

                        if (uids.Count > 0 && !uids.Contains(parent.UID))
                        {
                            parent.hide_from_visibility_tree = true;
                        }
                    }
                } // end of load geometry node hidding

                // load bolt geometry node hide
                if (node is BoltGeometryNode bolt_node)
                {
                    // A bolt geometry node with no parents has nothing to check, so the loop moves
                    // on to the next node.
                    if (bolt_node.Parents.Count <= 0)
                        continue;

                    // Same hiding rule as for load geometry nodes, applied to the parents of a
                    // BoltOperationNode.
                    if (bolt_node.Parents[0] is BoltOperationNode bolt_op_node)
                    {
                        var app_para = bolt_op_node.bc_application_parameters;

                        // In Surface and Wizard modes all parents of the bolt operation stay
                        // visible.
                        if (app_para.mode == BCGeometryApplicationMode.Surface || app_para.mode == BCGeometryApplicationMode.Wizard)
                            continue;

                        HashSet<string> uids = new HashSet<string>(app_para.geom_node_ids);
                        for (int idx = 0; idx < bolt_op_node.Parents.Count; idx++)
                        {
                            GeometryNode parent = bolt_op_node.Parents[idx] as GeometryNode;

                            if (uids.Count > 0 && !uids.Contains(parent.UID))
                            {
                                parent.hide_from_visibility_tree = true;
                            }
                        }
                    }
                } // end of load bolt geometry node hide
            } // end of foreach
        }
        #endregion
    }
}
