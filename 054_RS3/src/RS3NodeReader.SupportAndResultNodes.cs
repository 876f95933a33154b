using LORRAVIA;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace RS3
{
    public partial class RS3NodeReader : LORRAVIA.NodeReader
    {
        /// <summary>
        /// Loads a user defined coordinate node.
        /// </summary>
        private CAD3DNode LoadDefinedCoordinatesNode(out List<string> parents, out List<string> children)
        {
            //first load common node data (from the definition in RFCCore.CAD3DNode and all its parent classes)
            string UID;
            string Name;
            string Role;
            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            LabelModel Label;
            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            // Reads the shared geometry-node block. Every field in it has to be consumed here,
            // even though only UID, Name and Role reach the new node, because the object element
            // read next starts right after this block.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            UserDefinedCoordinateFrame data = new UserDefinedCoordinateFrame(); //this needs to be initialized AFTER the RS2 translators have been initialized
                                                                                //also we can't initialize it after the object element call, because out params mess everything up and need to be null...

            //object elenment is the section of the node that is unique to this node...
            SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement();

            // ReadObjectElement can return null. In that case the frame keeps whatever state its
            // parameterless constructor gave it, and the node is still created from it.
            if (element != null)
            {
                data.FromSerialObject(element, _shDoc);
            }

            UserFrameNode newNode = null;
            // The lambda assigns newNode on the GUI thread. The Role assignment below dereferences
            // it, so this depends on ExecOnGUI having run the lambda by the time it returns.
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Built from the identity fields, the project's geometry graph (reached through a
                // CAD3DProject cast), four null arguments and the decoded frame.
                newNode = new UserFrameNode(UID, Name, (cad_project as CAD3DProject).GeomGraph, null, null, null, null, data);
            });

            //we need to set the role after we create the node, to maintain flexible role support
            newNode.Role = Role;

            return newNode;
        }

        /// <summary>
        /// Reads a coordinate cluster node: the shared geometry block, then an optional object
        /// element decoded into a CoordinateCluster and wrapped in a ClusterCoordinatesNode.
        /// </summary>
        private CAD3DNode LoadClusterCoordinateNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            LabelModel Label;
            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;
            // Same common block as the user frame loader. The cluster's own data only starts after
            // it.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            CoordinateCluster data = new CoordinateCluster(4, ""); //this needs to be initialized AFTER the RS2 translators have been initialized
                                                                   //also we can't initialize it after the object element call, because out params mess everything up and need to be null...
            var element = _shCurrentNodeObject.ReadObjectElement();

            // The Name from the common block overrides whatever name FromSerialObject decoded, but
            // only when an element was present. With no element, the cluster keeps the name it was
            // constructed with.
            if (element != null)
            {
                data.FromSerialObject(element, _shDoc);
                data.Name = Name;
            }

            ClusterCoordinatesNode newNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Unlike the user frame, this node takes only the UID, the cluster data and the
                // graph. The display name travels inside data.
                newNode = new ClusterCoordinatesNode(UID, data, (cad_project as CAD3DProject).GeomGraph);
            });
            newNode.Role = Role;
            return newNode;
        }

        /// <summary>
        /// Reads a PFP geometry node applied on a boundary: the boundary-application block, PFP
        /// application properties, then three length-prefixed lists of start points, end points and
        /// face indices.
        /// </summary>
        private CAD3DNode LoadPFPGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr; //apply color and material from this entity onto the piece ptr
            EntityLevel appliedOn = EntityLevel.ENTITY;
            List<int> subEntitiesIdx;

            LabelModel Label;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            // Besides the shared fields, this block fills appliedOn and subEntitiesIdx for the
            // node constructor. The EntityLevel.ENTITY initial value above never survives, because
            // the callee must assign every out parameter.
            LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource, out appliedOn, out subEntitiesIdx);

            // The PFP properties read straight from the current node object rather than from an
            // object element, so they consume the bytes that follow the boundary block.
            PFPApplicationProperties pfpAppProps = new PFPApplicationProperties();
            pfpAppProps.fromSerialObject(_shCurrentNodeObject, _shDoc);

            // Each list is an Int32 count followed by that many items. For example, a count of 2
            // reads two points, while a count of 0 leaves an empty list and reads nothing more. A
            // negative count makes the List constructor throw ArgumentOutOfRangeException.
            int numStarts = _shCurrentNodeObject.ReadInt32();
            List<devDept.Geometry.Point3D> startLocations = new List<devDept.Geometry.Point3D>(numStarts);
            for (int i = 0; i < numStarts; i++)
            {
                startLocations.Add(_shDoc.pointFromBinary());
            }

            // End points come after all start points and before the face list. Swapping any of
            // these three reads would misalign every value after it.
            int numEnds = _shCurrentNodeObject.ReadInt32();
            List<devDept.Geometry.Point3D> endLocations = new List<devDept.Geometry.Point3D>(numEnds);
            for (int i = 0; i < numEnds; i++)
            {
                endLocations.Add(_shDoc.pointFromBinary());
            }

            // The face list holds one Int32 per entry, read directly from the node object rather
            // than through _shDoc as the points are.
            int numFaces = _shCurrentNodeObject.ReadInt32();
            List<int> pfpToFace = new List<int>(numFaces);
            for (int i = 0; i < numFaces; i++)
            {
                pfpToFace.Add(_shCurrentNodeObject.ReadInt32());
            }

            PFPGeometryNode resultNode = null;
            // Indexing parents[0] throws if the common block produced an empty parent list.
            string parent = parents[0];

            //need to use invoke here because this node has 3D entities (DFN components) inside it
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Receives the entity level, sub-entity indices, PFP properties and the three
                // lists built above.
                resultNode = new PFPGeometryNode(UID, Name, initialEntityToMatchInitialPiecePtr, currentColorEntityToMatchCurrentPiecePtr, appliedOn, subEntitiesIdx, Label, (cad_project as CAD3DProject).GeomGraph, null, pfpAppProps, startLocations, endLocations, pfpToFace, true);
            });
            // Tags the colour entity with the new node. This runs after the GUI call returns,
            // whereas the discharge section loader does the same step inside the lambda.
            GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, resultNode);

            resultNode.Role = Role;

            foreach (var assigned_prop in applied_properties)
            {
                // Each tuple is (stage id, property local id). The stage is looked up in
                // this.stages. The sentinel id becomes null instead of going to propertyData, so a
                // stage can be recorded with no property; any other id is looked up in
                // propertyData.
                resultNode.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
            }
            // Selection is restored last, after role and properties.
            resultNode.IsSelected = IsSelected;

            return resultNode;
        }

        /// <summary>
        /// Follows the PFP loader up to the application properties, but reads
        /// BeamApplicationProperties and has no start, end or face lists after them.
        /// </summary>
        private CAD3DNode LoadBeamGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr; //apply color and material from this entity onto the piece ptr
            EntityLevel appliedOn = EntityLevel.ENTITY;
            List<int> subEntitiesIdx;

            LabelModel Label;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource, out appliedOn, out subEntitiesIdx);

            BeamApplicationProperties beamAppProps = new BeamApplicationProperties();
            // Beam properties are read from the current node object right after the boundary
            // block, and they are the last node-specific data in this record.
            beamAppProps.fromSerialObject(_shCurrentNodeObject, _shDoc);

            BeamGeometryNode resultNode = null;
            // As in the PFP loader, this index throws on an empty parent list.
            string parent = parents[0];

            //need to use invoke here because this node has 3D entities (DFN components) inside it
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The constructor takes the beam properties in place of the PFP properties and
                // lists.
                resultNode = new BeamGeometryNode(UID, Name, initialEntityToMatchInitialPiecePtr, currentColorEntityToMatchCurrentPiecePtr, appliedOn, subEntitiesIdx, Label, (cad_project as CAD3DProject).GeomGraph, null, beamAppProps, true);
            });
            GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, resultNode);

            resultNode.Role = Role;

            // Stored properties are applied as in the PFP loader, with the sentinel id meaning
            // null.
            foreach (var assigned_prop in applied_properties)
            {
                resultNode.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
            }
            resultNode.IsSelected = IsSelected;

            return resultNode;
        }

        /// <summary>
        /// Builds a discharge section from the shared geometry block alone; no node-specific fields
        /// follow it in the stream.
        /// </summary>
        private CAD3DNode LoadDischargeSectionNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            LabelModel Label;
            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            DischargeSectionGeometryNode newNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // All follow-up setup runs inside the same GUI call here, so entity data, the
                // external-divided flag, role, properties and selection are all set before
                // ExecOnGUI returns.
                newNode = new DischargeSectionGeometryNode(UID, Name, initialEntityToMatchInitialPiecePtr, currentColorEntityToMatchCurrentPiecePtr,
                Label, null, (cad_project as CAD3DProject).GeomGraph, true);

                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, newNode);

                // Passes the flag read from the common block to CAD3DGraph.SetIsExternalDivided
                // for this node.
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(newNode, IsExternalDivided);
                newNode.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    newNode.ApplyProperty(stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                newNode.IsSelected = IsSelected;
            });

            return newNode;
        }

        /// <summary>
        /// Loads the shared property-applicator data into an intermediate node, then copies its
        /// fields into a DischargeSectionOnBoundaryOperationNode.
        /// </summary>
        private CAD3DNode LoadDischargeSectionOnBoundaryOperationNode(out List<string> parents, out List<string> children)
        {
            // The parents and children filled by this call are the ones returned to the caller.
            // The cast result only serves as a carrier for the fields copied below.
            var bnode = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode; //the common data to all applied conditions nodes

            DischargeSectionOnBoundaryOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The geometry list starts empty. Sub-entity pieces, applied property, duration
                // and graph all come from the intermediate node, which is not returned.
                newNode = new DischargeSectionOnBoundaryOperationNode(bnode.UID, bnode.Name, new List<GeometryNode>(), bnode.SubEntityPieces,
                    bnode.AppliedProperty, bnode.Duration, bnode.GeomGraph);
            });

            return newNode;
        }

        /// <summary>
        /// Protected, unlike the other loaders here. Reads a boundary-applied discharge section
        /// from the boundary block with no extra fields.
        /// </summary>
        protected CAD3DNode LoadDischargeSectionOnBoundaryGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr; //apply color and material from this entity onto the piece ptr
            EntityLevel appliedOn = EntityLevel.ENTITY;
            List<int> subEntitiesIdx;

            LabelModel Label;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource, out appliedOn, out subEntitiesIdx);

            DischargeSectionOnBoundaryGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The constructor receives the entity level and sub-entity indices from the
                // boundary block.
                node = new DischargeSectionOnBoundaryGeometryNode(UID, Name, initialEntityToMatchInitialPiecePtr,
                    currentColorEntityToMatchCurrentPiecePtr, appliedOn, subEntitiesIdx, Label, (cad_project as CAD3DProject).GeomGraph, true);
            });

            // This loader does not set the external split flag. That value is read from the
            // stream and then dropped.
            GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node);

            // Role, properties and selection are set after the GUI call, outside the lambda.
            node.Role = Role;

            foreach (var assigned_prop in applied_properties)
            {
                node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
            }
            node.IsSelected = IsSelected;

            return node;
        }
        
        /// <summary>
        /// Same pattern as the discharge operation loader: the property-applicator data is copied
        /// into a PWPInterpolationSurfaceOperationNode with an empty geometry list.
        /// </summary>
        private CAD3DNode LoadPWPInterpolationSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            var bnode = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode; //the common data to all applied conditions nodes

            PWPInterpolationSurfaceOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                newNode = new PWPInterpolationSurfaceOperationNode(bnode.UID, bnode.Name, new
                    List<GeometryNode>(), bnode.SubEntityPieces, bnode.AppliedProperty, bnode.Duration, bnode.GeomGraph);
            });

            return newNode;
        }

        /// <summary>
        /// Loads a boundary-applied PWP interpolation surface from the boundary block alone. Like
        /// the discharge section loader, it does all setup inside one GUI call.
        /// </summary>
        private CAD3DNode LoadPWPInterpolationSurfaceGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr; //apply color and material from this entity onto the piece ptr
            EntityLevel appliedOn = EntityLevel.ENTITY;
            List<int> subEntitiesIdx;

            LabelModel Label;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource, out appliedOn, out subEntitiesIdx);

            PWPInterpolationSurfaceGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new PWPInterpolationSurfaceGeometryNode(UID, Name, initialEntityToMatchInitialPiecePtr,
                    currentColorEntityToMatchCurrentPiecePtr, appliedOn, subEntitiesIdx, Label, (cad_project as CAD3DProject).GeomGraph, true);
                // Entity tagging, the external-divided flag, role, stored properties and selection
                // are all applied before the GUI call returns.
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });
            return node;
        }

        /// <summary>
        /// Loads an isosurface result node and keeps it only if the cached solids results still
        /// provide its data type.
        /// </summary>
        private CAD3DNode LoadIsosurfaceNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel Label;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr; //apply color and material from this entity onto the piece ptr
            string Role;
            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            // Declared outside the lambda so the GUI call can assign it and the code afterwards
            // can fill its Data.
            IsosurfaceNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // A fresh RS3IsosurfaceData is passed in; the node's Data is filled from the
                // stream only after the GUI call.
                node = new IsosurfaceNode(UID, Name, Label, (cad_project as CAD3DProject).GeomGraph, true, new RS3IsosurfaceData());
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });

            // The isosurface fields follow the common block directly in the node object, so this
            // read must come after LoadCommonGeometryNodeData. It runs outside the GUI call.
            node.Data.FromSerialObject(_shCurrentNodeObject, _shDoc);

            // If the results metadata has no solid data type matching Data.DataType, null is
            // returned. The record has still been fully read and the node already set up, so the
            // stream stays aligned while the caller gets no node.
            if (!this.rs3_project.CachedResults.SolidsResultsMetaData.doesSolidDataTypeExist(node.Data.DataType))
            {
                node = null;
            }

            return node;
        }

        /// <summary>
        /// Loads a yielded element set from the common geometry block only, with all setup done
        /// inside the GUI call.
        /// </summary>
        private CAD3DNode LoadYieldedElementSet(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel Label;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            string Role;
            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            YieldedElementSet node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The constructor takes no entity. The colour entity from the common block is
                // linked through SetEntityData on the next line.
                node = new YieldedElementSet(UID, Name, Label, (cad_project as CAD3DProject).GeomGraph, true);
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });

            return node;
        }

        /// <summary>
        /// Loads an exterior query result from the common block plus one Int32 that this
        /// constructor does not take.
        /// </summary>
        private CAD3DNode LoadExteriorQueryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel Label;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            // Loading serial data here so that it doesn't throw the loaders off
            int resultMaterial = _shCurrentNodeObject.ReadInt32();

            ExteriorQueryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // resultMaterial is not passed here. Only the facet query, displacement,
                // deformation and discharge velocity loaders hand it to their constructors.
                node = new ExteriorQueryNode(UID, Name, Label, (cad_project as CAD3DProject).GeomGraph, true);
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });

            return node;
        }

        /// <summary>
        /// Uses the same record layout and setup as the exterior query loader, but produces an
        /// ExcavationQueryNode.
        /// </summary>
        private CAD3DNode LoadExcavationQueryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel Label;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            // Loading serial data here so that it doesn't throw the loaders off
            int resultMaterial = _shCurrentNodeObject.ReadInt32();

            ExcavationQueryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // As with the exterior query, the Int32 read above is not a constructor argument.
                node = new ExcavationQueryNode(UID, Name, Label, (cad_project as CAD3DProject).GeomGraph, true);
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });

            return node;
        }

        /// <summary>
        /// Loads a facet query result: the common block, then an Int32 result material that is
        /// passed to the node.
        /// </summary>
        private CAD3DNode LoadModelFacetQueryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel Label;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            // Loading serial data here so that it doesn't throw the loaders off
            int resultMaterial = _shCurrentNodeObject.ReadInt32();

            ModelFacetQueryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Uses rs3_project.RS3ModelGraph as the graph instead of the CAD3DProject cast
                // used by the neighbouring loaders.
                node = new ModelFacetQueryNode(UID, Name, Label, rs3_project.RS3ModelGraph, null, resultMaterial, true);
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });

            return node;
        }

        /// <summary>
        /// Loads displacement vectors: the common block and an Int32 result material that the
        /// constructor receives.
        /// </summary>
        private CAD3DNode LoadDisplacementVectorsNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel Label;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            // Loading serial data here so that it doesn't throw the loaders off
            int resultMaterial = _shCurrentNodeObject.ReadInt32();

            DisplacementVectorsNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The result material follows the null argument, in the same position as in the
                // deformation and discharge velocity constructors.
                node = new DisplacementVectorsNode(UID, Name, Label, (cad_project as CAD3DProject).GeomGraph, null, resultMaterial, true);
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });

            return node;
        }

        /// <summary>
        /// Loads a deformation result with the same layout as displacement vectors: the common
        /// block, then an Int32 result material.
        /// </summary>
        private CAD3DNode LoadDeformationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel Label;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;
            string Role;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                out applied_properties, out IsSelected, out subEntitiesSource);

            // Loading serial data here so that it doesn't throw the loaders off
            int resultMaterial = _shCurrentNodeObject.ReadInt32();

            DeformationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Built with the project's geometry graph and the result material read above; the
                // rest of the setup runs in the same GUI call.
                node = new DeformationNode(UID, Name, Label, (cad_project as CAD3DProject).GeomGraph, null, resultMaterial, true);
                GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                node.Role = Role;
                foreach (var assigned_prop in applied_properties)
                {
                    node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                }
                node.IsSelected = IsSelected;
            });

            return node;
        }

        /// <summary>
        /// Reads a discharge velocity record only when the stored geometry-node version is at least
        /// 1.001. Otherwise it reads nothing and tells the caller, through skipNode, to move on.
        /// </summary>
        private CAD3DNode LoadDischargeVelocityNode(ref bool skipNode, out List<string> parents, out List<string> children)
        {
            LabelModel Label;

            string UID;
            string Name;
            string Role;

            Entity initialEntityToMatchInitialPiecePtr;
            Entity currentColorEntityToMatchCurrentPiecePtr;

            bool IsExternalDivided;
            List<Tuple<string /*stage*/, string /*local id*/>> applied_properties;
            bool IsSelected;
            SubEntityList subEntitiesSource;

            int resultMaterial;

            // Declared before the version test so both branches return the same variable.
            DischargeVelocityNode node = null;
            // Check version number of the geometry nodes
            double resil_nodes_version_number = _shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            // For example, a stored version of 1.0 fails this test and takes the skip path, while
            // 1.001 or higher loads normally. The comparison uses the double taken from the
            // document's version metadata.
            if (1.001 <= resil_nodes_version_number)
            {
                // On the load path the record layout matches the other result nodes: the common
                // block, then one Int32 result material.
                LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                                out initialEntityToMatchInitialPiecePtr, out currentColorEntityToMatchCurrentPiecePtr, out Label, out IsExternalDivided,
                                out applied_properties, out IsSelected, out subEntitiesSource);

                // Loading serial data here so that it doesn't throw the loaders off
                resultMaterial = _shCurrentNodeObject.ReadInt32();

                project.LongActionHandler.ExecOnGUI(() =>
                {
                    // Construction and all follow-up setup happen inside one GUI call, as in the
                    // deformation loader.
                    node = new DischargeVelocityNode(UID, Name, Label, (cad_project as CAD3DProject).GeomGraph, null, resultMaterial, true);
                    GeometryNode.SetEntityData(currentColorEntityToMatchCurrentPiecePtr, node); //in case we need it later
                    LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, IsExternalDivided);
                    node.Role = Role;
                    foreach (var assigned_prop in applied_properties)
                    {
                        node.ApplyProperty(this.stages[assigned_prop.Item1], assigned_prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[assigned_prop.Item2]);
                    }
                    node.IsSelected = IsSelected;
                });
            }
            else
            {
                // Node already read so will break the following loader
                node = null;
                // Prompt that loader to skip this node and read a new one
                skipNode = true;
                
                // Out parameters must be assigned on every path, so both lists are set to null. A
                // caller acting on skipNode receives null lists here.
                parents = null;
                children = null;
            }
            
             // Returns null on the skip path. Because skipNode is passed by ref, the caller's
             // prior value is left unchanged on the load path.
             return node;
        }

        /// <summary>
        /// Loads a borehole application from the basic common node data only, with no geometry
        /// block.
        /// </summary>
        private CAD3DNode LoadBoreholeApplicationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;

            // Only the identity, role and parent/child lists are read; no entity, label or
            // property data is read for this node kind.
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            BoreholeApplicationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The borehole container comes from cad_project.GeomGraph cast to RS3ModelGraph,
                // and the node starts with an empty geometry list.
                newNode = new BoreholeApplicationNode(UID, Name, new List<GeometryNode>(), (cad_project.GeomGraph as RS3ModelGraph).BoreholeContainer);
            });

            // A construction role is interpreted as operation
            if (Role == LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE)
            {
                Role = LORRAVIA.CAD3DGraph.OPERATION_ROLE;
            }

            // Assigned after the remap, so a stored construction role ends up as the operation
            // role; any other role is kept as read.
            newNode.Role = Role;
            return newNode;
        }
    }
}
