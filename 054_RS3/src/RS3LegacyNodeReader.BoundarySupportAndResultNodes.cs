/*
 * Rebuilds boundary-application, operation and result nodes of the 3D geometry graph from the
 * legacy binary stream held in reader. Most loaders first pull the fields common to their node
 * family through LoadCommonBoundaryApplicationGeometryNodeData or LoadCommonGeometryNodeData. They
 * then read any type-specific fields in stream order and build the node inside
 * project.LongActionHandler.ExecOnGUI. Afterwards they bind the clean entity, role, per-stage
 * properties and selection state. Applied properties resolve against the shared stages and
 * propertyData lookups, and parent operation nodes against nodes, so these must already hold every
 * key the stream names. Parents and children go back to the caller through out parameters for
 * linking.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#pragma warning disable CA1416

namespace RS3
{
    //!brief Class RS3LegacyNodeReader. Reads a requested node from the project3d binary file
    public partial class RS3LegacyNodeReader
    {
        #region BOUNDARY APPLICATION NODE

        /// <summary>
        /// Builds a GWBCGeometryNode from the common boundary-application fields alone; no
        /// type-specific data follows these fields in the stream for this node type.
        /// </summary>
        private CAD3DNode LoadGWBCGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            // Declared outside the lambda so the GUI-thread action can assign it. The lines after
            // ExecOnGUI use loadedNode directly, so they rely on the action having run by the time
            // the call returns.
            GWBCGeometryNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new GWBCGeometryNode(UID, Name, origEntity, cleanEntity, entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, true);
            }));

            // Binds the clean entity to the new node. Here this runs outside the GUI action,
            // unlike the water-surface, interpolation-surface and result loaders further down,
            // which do it inside.
            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            // Each applied-property entry pairs a stage key (Item1) with a property key (Item2).
            // The sentinel key gives null for that stage, and any other key is looked up in
            // propertyData, so every non-sentinel key must already be present there.
            foreach (var item in appliedProperties)
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

            loadedNode.IsSelected = isSelected;


            return loadedNode;
        }

        /// <summary>
        /// Same read and build sequence as the GWBC loader, with one extra final step that rebuilds
        /// the node's sub-entity structure from the legacy list.
        /// </summary>
        private CAD3DNode LoadDynamicBCGeometryNode(out List<string> parents, out List<string> children)
        {

            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            DynamicBCGeometryNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new DynamicBCGeometryNode(UID, Name, origEntity, cleanEntity, entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, true);
            }));

            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            foreach (var item in appliedProperties)
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

            loadedNode.IsSelected = isSelected;
            // Runs last, after role, properties and selection are set, and feeds in the
            // subEntities list that came back with the common fields.
            loadedNode.Sub.BuildFromLegacy(subEntities);

            return loadedNode;
        }

        /// <summary>
        /// A wick drain node takes its parent operation node at construction. The parents list must
        /// therefore hold at least one name, and nodes must already contain that parent before this
        /// loader runs.
        /// </summary>
        private CAD3DNode LoadWickDrainGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity, out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            WickDrainGeometryNode loadedNode = null;
            // Only the first parent name is used. It is captured before the GUI action, and the
            // lookup happens inside it, where the as cast yields null if the entry is not an
            // OperationNode.
            var parent_name = parents[0];
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new WickDrainGeometryNode(UID, Name, origEntity, cleanEntity, entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, nodes[parent_name] as OperationNode, this.propertyData[0] as WickDrainAppProperties, true);
            }));

            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            // Besides applying each per-stage property, every non-sentinel entry overwrites
            // WickDrainProperties, so the last such entry wins. For entries (s1,"A"),
            // (s2,sentinel), (s3,"B") it ends as propertyData["B"] cast to WickDrainAppProperties,
            // or null if that value is of another type.
            foreach (var item in appliedProperties)
            {
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

                if (item.Item2 != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                    loadedNode.WickDrainProperties = this.propertyData[item.Item2] as WickDrainAppProperties;
            }

            loadedNode.IsSelected = isSelected;


            return loadedNode;
        }
        #endregion

        #region OPERATION NODE


        /// <summary>
        /// Builds a liner node. One or two boolean flags, depending on the file version, follow the
        /// common boundary-application fields in the stream and go to the constructor.
        /// </summary>
        private CAD3DNode LoadLinerGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            // Must be read right after the common fields, because the stream has no tags and the
            // reads must match the writer's order.
            var fliporientation = reader.ReadBoolean();

            var autorm = false;
            // Files older than 2.008 do not carry the second flag, so autorm stays false. For
            // example, version 2.007 reads one boolean here and 2.008 reads two.
            if (version >= 2.008)
            {
                autorm = reader.ReadBoolean();
            }

            LinerGeometryNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new LinerGeometryNode(UID, Name, origEntity, cleanEntity, entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, fliporientation, autorm, true);
            }));

            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            foreach (var item in appliedProperties)
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

            loadedNode.IsSelected = isSelected;
            // As in the dynamic boundary loader, rebuilding the sub-entities comes after
            // everything else has been set on the node.
            loadedNode.Sub.BuildFromLegacy(subEntities);

            return loadedNode;
        }

        /// <summary>
        /// Builds a bolt node. After the common fields come the bolt application properties, then
        /// three count-prefixed lists: start points, end points and Int32 face indices. The new
        /// node is tied to its parent operation node.
        /// </summary>
        private CAD3DNode LoadBoltGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            var dummyPropDataList = new Dictionary<string, object>();
            var boltAppProps = new BoltApplicationProperties();
            // Parses the properties from reader with the file's version. It is handed a fresh
            // local dictionary rather than the shared propertyData.
            boltAppProps.fromSerialObject(reader, version, dummyPropDataList);            

            // Each list is an Int32 count followed by that many items. For example, a count of 2
            // is followed by two points, each read by pointFromBinary.
            var nStartLocations = reader.ReadInt32();
            var startLocations = new List<Point3D>(nStartLocations);
            for (var i = 0; i < nStartLocations; i++)
                startLocations.Add(reader.pointFromBinary());

            var nEndLocations = reader.ReadInt32();
            var endLocations = new List<Point3D>(nStartLocations);
            for (var i = 0; i < nEndLocations; i++)
                endLocations.Add(reader.pointFromBinary());

            // Same layout, but each item is a raw Int32. A count of 0 gives an empty list and no
            // further reads.
            var nBoltsToFace = reader.ReadInt32();
            var boltToFace = new List<int>(nBoltsToFace);
            for (var i = 0; i < nBoltsToFace; i++)
                boltToFace.Add(reader.ReadInt32());

            BoltGeometryNode loadedNode = null;
            var parent_name = parents[0];
            // The parent's BoltAppProps are replaced with the properties just read, but only when
            // the parent is a BoltOperationNode. For any other parent type these properties are
            // not used further in this method.
            var boltOperation = nodes[parent_name] as OperationNode;
            if (boltOperation != null && boltOperation is BoltOperationNode)
            {
                (boltOperation as BoltOperationNode).BoltAppProps = boltAppProps;
            }

            // The constructor receives the parent plus the three lists read above. The bolt
            // properties reach the node only through the parent assignment.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new BoltGeometryNode(UID, Name, origEntity, cleanEntity,
                    entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, nodes[parent_name] as OperationNode,
                startLocations, endLocations, boltToFace, true);
            }));

            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            foreach (var item in appliedProperties)
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

            loadedNode.IsSelected = isSelected;

            return loadedNode;
        }

        /// <summary>
        /// Reads the same stream layout as the bolt loader: application properties, then start
        /// points, end points and face indices. Here the PFPApplicationProperties go straight into
        /// the node constructor, and the parent node is not modified.
        /// </summary>
        private CAD3DNode LoadPFPGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            var dummyPropDataList = new Dictionary<string, object>();
            var pfpAppProps = new PFPApplicationProperties();
            // Consumes the PFP properties from reader with the file version, using a local
            // dictionary in place of the shared propertyData.
            pfpAppProps.fromSerialObject(reader, version, dummyPropDataList);

            var nStartLocations = reader.ReadInt32();
            var startLocations = new List<Point3D>(nStartLocations);
            for (var i = 0; i < nStartLocations; i++)
                startLocations.Add(reader.pointFromBinary());

            var nEndLocations = reader.ReadInt32();
            var endLocations = new List<Point3D>(nStartLocations);
            for (var i = 0; i < nEndLocations; i++)
                endLocations.Add(reader.pointFromBinary());

            // Count-prefixed Int32 list, read in the same way as the two point lists before it.
            var nPFPToFace = reader.ReadInt32();
            var pfpToFace = new List<int>(nPFPToFace);
            for (var i = 0; i < nPFPToFace; i++)
                pfpToFace.Add(reader.ReadInt32());

            PFPGeometryNode loadedNode = null;
            var parent_name = parents[0];
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new PFPGeometryNode(UID, Name, origEntity, cleanEntity,
                    entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, nodes[parent_name] as OperationNode,
                pfpAppProps, startLocations, endLocations, pfpToFace, true);
            }));


            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            foreach (var item in appliedProperties)
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

            loadedNode.IsSelected = isSelected;

            return loadedNode;
        }

        /// <summary>
        /// Builds a beam node. BeamApplicationProperties follow the common fields and are passed,
        /// together with the parent operation node, to the constructor.
        /// </summary>
        private CAD3DNode LoadBeamGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            var beamAppProps = new BeamApplicationProperties();
            // Parsed with the fixed version value 1.001 and a null dictionary, not with the file's
            // version read elsewhere.
            beamAppProps.fromSerialObject(reader, 1.001, null);

            // The first parent name must exist in nodes. The as cast hands null to the constructor
            // if that entry is not an OperationNode.
            var parent_name = parents[0];
            BeamGeometryNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new BeamGeometryNode(UID, Name, origEntity, cleanEntity, entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, nodes[parent_name] as OperationNode, beamAppProps, true);
            }));

            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            foreach (var item in appliedProperties)
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

            loadedNode.IsSelected = isSelected;

            return loadedNode;
        }

        /// <summary>
        /// Builds a LoadGeometryNode from the common boundary-application fields alone; no extra
        /// data is read for this type.
        /// </summary>
        private CAD3DNode LoadLoadGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            LoadGeometryNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new LoadGeometryNode(UID, Name, origEntity, cleanEntity, entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, true);
            }));

            GeometryNode.SetEntityData(cleanEntity, loadedNode);

            loadedNode.Role = Role;

            foreach (var item in appliedProperties)
                loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

            loadedNode.IsSelected = isSelected;

            return loadedNode;
        }

        /// <summary>
        /// Uses the plain geometry common reader, which yields no entity level or sub-entity
        /// indices. The node is created with an explicit null parent, and every binding step,
        /// including the external-divided flag, runs inside the GUI action.
        /// </summary>
        private CAD3DNode LoadWaterSurfaceGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities);


            WaterSurfaceGeometryNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new WaterSurfaceGeometryNode(UID, Name, origEntity, cleanEntity, label, parent: null, cad_project.GeomGraph, true);

                GeometryNode.SetEntityData(cleanEntity, loadedNode);

                // Records in the graph the external-divided flag read with the common fields. The
                // boundary-application loaders above do not make this call.
                CAD3DGraph.SetIsExternalDivided(loadedNode, isExternalDivided);

                loadedNode.Role = Role;

                foreach (var item in appliedProperties)
                    loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

                loadedNode.IsSelected = isSelected;
            }));

            return loadedNode;
        }
        /// <summary>
        /// Same pattern as the water surface loader, except that this constructor takes no parent
        /// argument.
        /// </summary>
        private CAD3DNode LoadWaterSurfaceByLocationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities);


            WaterSurfaceByLocationNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new WaterSurfaceByLocationNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, true);

                GeometryNode.SetEntityData(cleanEntity, loadedNode);

                CAD3DGraph.SetIsExternalDivided(loadedNode, isExternalDivided);

                loadedNode.Role = Role;

                foreach (var item in appliedProperties)
                    loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

                loadedNode.IsSelected = isSelected;
            }));

            return loadedNode;
        }

        /// <summary>
        /// Same pattern as the water surface loader, with the node again created under a null
        /// parent and all binding done on the GUI thread.
        /// </summary>
        private CAD3DNode LoadDischargeSectionNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities);

            DischargeSectionGeometryNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new DischargeSectionGeometryNode(UID, Name, origEntity, cleanEntity, label, parent: null, cad_project.GeomGraph, true);

                GeometryNode.SetEntityData(cleanEntity, loadedNode);

                CAD3DGraph.SetIsExternalDivided(loadedNode, isExternalDivided);

                loadedNode.Role = Role;

                foreach (var item in appliedProperties)
                    loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

                loadedNode.IsSelected = isSelected;
            }));

            return loadedNode;
        }

        /// <summary>
        /// Reads a complete property-applicator node from the stream. It then copies that node's
        /// UID, name, sub-entity pieces, applied property, duration and graph into a new
        /// PWPInterpolationSurfaceOperationNode that starts with an empty geometry list. The
        /// applicator node itself is not returned.
        /// </summary>
        private CAD3DNode LoadPWPInterpolationSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            // The nested load consumes the applicator's data from reader and fills parents and
            // children for this node.
            var propApplicator = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;
            PWPInterpolationSurfaceOperationNode loadedNode = null;

            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new PWPInterpolationSurfaceOperationNode(
                    propApplicator.UID,
                    propApplicator.Name,
                new List<GeometryNode>(),
                propApplicator.SubEntityPieces,
                propApplicator.AppliedProperty,
                propApplicator.Duration,
                propApplicator.GeomGraph);
            }));

            return loadedNode;
        }

        /// <summary>
        /// Reads the boundary-application common fields. Unlike the other boundary loaders, it
        /// binds entity data, external-divided flag, role, properties and selection all inside the
        /// GUI action.
        /// </summary>
        private CAD3DNode LoadPWPInterpolationSurfaceGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                 out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities, out var entityLevel, out var subEntitiesIdx);

            PWPInterpolationSurfaceGeometryNode loadedNode = null;


            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                loadedNode = new PWPInterpolationSurfaceGeometryNode(UID, Name, origEntity, cleanEntity, entityLevel, subEntitiesIdx, label, cad_project.GeomGraph, true);

                GeometryNode.SetEntityData(cleanEntity, loadedNode);

                CAD3DGraph.SetIsExternalDivided(loadedNode, isExternalDivided);

                loadedNode.Role = Role;

                foreach (var item in appliedProperties)
                    loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

                loadedNode.IsSelected = isSelected;
            }));

            return loadedNode;
        }

        #endregion

        #region RESULTS NODE

        /// <summary>
        /// Builds an isosurface result node from the plain geometry common fields with a fresh
        /// RS3IsosurfaceData. Its plot settings are read from the stream afterwards and applied
        /// once the node exists.
        /// </summary>
        private CAD3DNode LoadIsosurfaceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity, out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities);

            IsosurfaceNode loadedNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The constructor takes no original or clean entity. The clean entity is attached
                // only through SetEntityData on the next step.
                loadedNode = new IsosurfaceNode(UID, Name, label, cad_project.GeomGraph, true, new RS3IsosurfaceData());

                GeometryNode.SetEntityData(cleanEntity, loadedNode);

                CAD3DGraph.SetIsExternalDivided(loadedNode, isExternalDivided);

                loadedNode.Role = Role;

                foreach (var item in appliedProperties)
                    loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

                loadedNode.IsSelected = isSelected;
            }));

            //Read Isosurface extra data                       
            var dataTypeToPlot = reader.ReadUInt64();
            // These reads follow all the common fields in the stream: a UInt64 data type, a double
            // value, an Int32 colour-source code and then a colour. Changing their order would
            // misread every later byte.
            var value = reader.ReadDouble();
            // The Int32 is cast to the enum without a range check, so a code outside the defined
            // members is stored unchanged.
            var sourceOfColour = (IsosurfaceData.ColourSource)reader.ReadInt32();

            var dummyPropDataList = new Dictionary<string, object>();

            var custColor = SerialHierarchicalDocumentWithMetadata.colourFromBinary(reader);

            // Runs after the GUI action, on the node it created. The data type and plot value are
            // set together through one call, and the colour fields are then set directly on Data.
            loadedNode.SetDataTypeAndValueToPlot(dataTypeToPlot, value);
            loadedNode.Data.SourceOfColour = sourceOfColour;
            loadedNode.Data.CustomColour = custColor;


            return loadedNode;
        }

        /// <summary>
        /// Builds a yielded element set from the plain geometry common fields. Like the isosurface,
        /// it gets no entity through its constructor and is bound to the clean entity inside the
        /// GUI action.
        /// </summary>
        private CAD3DNode LoadYieldedElementSet(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out var UID, out var Name, out var Role, out parents, out children, out var origEntity, out var cleanEntity,
                out var label, out var isExternalDivided, out var appliedProperties, out var isSelected, out var subEntities);

            YieldedElementSet loadedNode = null;

            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Only UID, name, label and graph are passed. Role, properties, selection and the
                // external-divided flag are all applied on the following lines within the same
                // action.
                loadedNode = new YieldedElementSet(UID, Name, label, cad_project.GeomGraph, true);

                GeometryNode.SetEntityData(cleanEntity, loadedNode);

                CAD3DGraph.SetIsExternalDivided(loadedNode, isExternalDivided);

                loadedNode.Role = Role;

                foreach (var item in appliedProperties)
                    loadedNode.ApplyProperty(stages[item.Item1], item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[item.Item2]);

                loadedNode.IsSelected = isSelected;
            }));

            return loadedNode;
        }

        #endregion
    }
}
