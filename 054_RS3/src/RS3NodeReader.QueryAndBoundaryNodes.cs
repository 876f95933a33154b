/*
 * Rebuilds borehole, predivided-piece, query and boundary-application nodes of an RS3 model graph
 * from a serialized node stream, with one private loader per node kind. Each loader first reads
 * the fields its family shares through LoadCommonNodeData, LoadCommonGeometryNodeData or
 * LoadCommonBoundaryApplicationGeometryNodeData. It then reads its own trailing fields from
 * _shCurrentNodeObject in the exact order they were written, so changing a read or a version check
 * shifts every field after it. The polyline-based query loaders share a further block read by
 * LoadCommonPolylineQueryNodeData. Nodes are constructed inside
 * project.LongActionHandler.ExecOnGUI, stored per-stage property assignments are replayed through
 * ApplyProperty, and parent and child IDs go back to the caller through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Entities;


namespace RS3
{
    /// <summary>
    /// Class for loading a RS3 project. Inherits from NodeReader, which holds the shared methods for loading common RFC project files, as well as some RS2 functionality.
    /// </summary>
    public partial class RS3NodeReader : NodeReader
    {
        #region Borehole Node
        /// <summary>
        /// Reads the common node header, an external-divided flag, a selection flag and the ID of
        /// the applied borehole property, then builds a BoreholeNode inside the borehole container
        /// of the RS3 model graph.
        /// </summary>
        private CAD3DNode LoadBoreholeNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            bool isExternalDivided = _shCurrentNodeObject.ReadBoolean();

            // The selection flag still has to be read to move the stream past it, but it is
            // overwritten with false on the next line, so a borehole loaded here starts unselected
            // whatever was stored.
            bool isSelected = _shCurrentNodeObject.ReadBoolean();
            isSelected = false;

            string appliedBoreholePropertyID = _shCurrentNodeObject.ReadString();
            BoreholeData applied_borehole_prop = null;
            // Linear search of BoreholePropsLibrary, stopping at the first entry whose ID matches.
            // If no entry matches, applied_borehole_prop stays null, and that null goes to both
            // the constructor and ApplyPropertyForAllStages.
            foreach (BoreholeData borehole_prop in (project as RS3Project).BoreholePropsLibrary)
            {
                if (borehole_prop.ID == appliedBoreholePropertyID)
                {
                    applied_borehole_prop = borehole_prop;
                    break;
                }
            }

            BoreholeNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new BoreholeNode(UID, applied_borehole_prop, (cad_project.GeomGraph as RS3ModelGraph).BoreholeContainer, true);
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                // The role is taken from CAD3DGraph.BOREHOLE_ROLE, not from the Role read in the
                // header.
                node.Role = CAD3DGraph.BOREHOLE_ROLE;
                // A single borehole property is applied to every stage at once, unlike the other
                // loaders, which replay stored stage/property pairs one by one.
                node.ApplyPropertyForAllStages(applied_borehole_prop);
                node.IsSelected = isSelected;
            });

            return node;
        }
        #endregion

        #region Predivided External Piece Node
        /// <summary>
        /// Uses the overload of LoadCommonGeometryNodeData that also yields a stored entity volume,
        /// then reads one extra string before building a PredividedExternalPieceNode.
        /// </summary>
        private CAD3DNode LoadPredividedExternalPieceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix, out double entityVol);

            string appliedPropertyDataID = _shCurrentNodeObject.ReadString();

            PredividedExternalPieceNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new PredividedExternalPieceNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, true);
                // Links the clean entity back to the new node so the geometry can be traced to its
                // owner.
                GeometryNode.SetEntityData(cleanEntity, node);
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                node.Role = Role;
                foreach (Tuple<string, string> applied_data in appliedProperties)
                {
                    // Each tuple pairs a stage key (Item1) with a property key (Item2). When Item2
                    // equals the reserved sentinel string, null is applied instead of a lookup, so
                    // a stage can be stored with no property. For example, a pair of "S2" and the
                    // sentinel becomes ApplyProperty(stages["S2"], null).
                    node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                }
                node.IsSelected = isSelected;
            });

            // Runs after ExecOnGUI has returned and dereferences node, so construction must be
            // finished by then. The sub-entity matrix is rebuilt using the document's version
            // information, and the volume is then restored from the value read in the header.
            node.Sub.BuildFromVersion(storedSubEntityMatrix, this._shDoc);
            node.UpdateVolume(entityVol);

            return node;
        }
        #endregion

        #region Query Nodes
        /// <summary>
        /// After the common geometry data, the stream holds a plane, read through
        /// LORRAVIAEntityFactoryReader.LoadPlane, followed by an Int32 result material. The two
        /// reads must stay in this order.
        /// </summary>
        private CAD3DNode LoadPlaneQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix);

            Plane plane = null;
            EyeshotBinReader read_manager = new EyeshotBinReader(this._shDoc, this._shCurrentNodeObject);

            plane = LORRAVIAEntityFactoryReader.LoadPlane(this._shCurrentNodeObject);
            int resultMaterial = this._shCurrentNodeObject.ReadInt32();

            PlaneQueryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The result material goes to the constructor as a raw int here, while the
                // embedded line loaders cast it to Results.Material.
                node = new PlaneQueryNode(plane, UID, Name, label, cad_project.GeomGraph, resultMaterial, true);
                GeometryNode.SetEntityData(cleanEntity, node);
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                node.Role = Role;
                foreach (Tuple<string, string> applied_data in appliedProperties)
                {
                    node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                }

                node.IsSelected = isSelected;
            });

            return node;
        }

        /// <summary>
        /// Reads the common geometry data, then the shared polyline block, and builds a
        /// PolylineQueryNode. polylineParams is null for files older than the gate in
        /// LoadCommonPolylineQueryNodeData and is passed on as null.
        /// </summary>
        private CAD3DNode LoadPolylineQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix);
            List<Point3D> verts;
            int resultMaterial;
            PolylineQueryNode.SampleType sampleGenerationLocation;
            int numSamples;
            PolylineParameters polylineParams;
            LoadCommonPolylineQueryNodeData(out verts, out resultMaterial, out sampleGenerationLocation, out numSamples, out polylineParams);

            PolylineQueryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new PolylineQueryNode(UID, Name, verts, sampleGenerationLocation, numSamples, cad_project.GeomGraph, resultMaterial, true, polylineParams);
                GeometryNode.SetEntityData(cleanEntity, node);
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                node.Role = Role;
                foreach (Tuple<string, string> applied_data in appliedProperties)
                {
                    node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                }

                node.IsSelected = isSelected;
            });

            return node;
        }

        /// <summary>
        /// Reads the block shared by the polyline-based query nodes: a point list, then three Int32
        /// values (result material, sample type, sample count), then an optional parameter object.
        /// Callers read further fields right after this, so the layout here fixes where their data
        /// begins.
        /// </summary>
        private void LoadCommonPolylineQueryNodeData(out List<Point3D> verts, out int resultMaterial, out PolylineQueryNode.SampleType sampleGenerationLocation, out int numSamples, out PolylineParameters polylineParams)
        {
            verts = new List<Point3D>();
            LORRAVIAEntityFactoryReader.LoadPointList(verts, this._shCurrentNodeObject, this._shDoc);

            resultMaterial = this._shCurrentNodeObject.ReadInt32();
            // The sample type is stored as an Int32 and cast. A C# enum cast does not check the
            // value, so an unknown integer becomes an undefined SampleType without error.
            sampleGenerationLocation = (PolylineQueryNode.SampleType)this._shCurrentNodeObject.ReadInt32();
            numSamples = this._shCurrentNodeObject.ReadInt32();

            // Default for files that hold no parameter object.
            polylineParams = null;
            //Old versions do not have line parameters so check version
            double version = this._shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            // The gate reads the document-wide geometry node version, not a per-node value. For
            // example, at label version 1.005 no element is read and polylineParams stays null; at
            // 1.006 or later one object element is consumed.
            if (1.006 <= version)
            {
                SerialHierarchicalObjectElement line_params_el = this._shCurrentNodeObject.ReadObjectElement();
                // The as cast yields null if load_primitive_parameters returns something other
                // than PolylineParameters.
                polylineParams = load_primitive_parameters(line_params_el) as PolylineParameters;
            }
        }

        /// <summary>
        /// Reads and builds only when the geometry node version is at least 1.002. Otherwise it
        /// consumes nothing, sets skipNode, nulls both out lists and returns null.
        /// </summary>
        [Obsolete]
        private CAD3DNode LoadEmbeddedLineQueryOperationNode(ref bool skipNode, out List<string> parents, out List<string> children)
        {
            EmbeddedLineQueryOperationNode node = null;
            double version = this._shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            if (1.002 <= version)
            {
                LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

                List<Point3D> verts = new List<Point3D>();
                LORRAVIAEntityFactoryReader.LoadPointList(verts, this._shCurrentNodeObject, this._shDoc);
                // Unlike the other loaders, which read an Int32 and cast it, this one reads the
                // sample type with ReadEnum, so the stored encoding has to match that reader.
                PolylineQueryNode.SampleType sampleGenerationLocation = this._shCurrentNodeObject.ReadEnum<PolylineQueryNode.SampleType>();
                int numSamples = this._shCurrentNodeObject.ReadInt32();

                project.LongActionHandler.ExecOnGUI(() =>
                {
                    // Built with null as the third argument and with the liner results metadata
                    // from the project's cached results.
                    node = new EmbeddedLineQueryOperationNode(UID, Name, null, this.rs3_project.CachedResults.LinersResultsMetaData, verts, sampleGenerationLocation, numSamples, this.rs3_project.GeomGraph);
                });
                // Role is assigned after ExecOnGUI returns, on the calling thread, not inside the
                // lambda.
                node.Role = Role;
            }
            else
            {
                // C# requires every out parameter to be assigned on all paths, so the skip branch
                // sets them to null explicitly.
                node = null;
                skipNode = true;
                parents = null;
                children = null;
            }
            return node;
        }

        /// <summary>
        /// Uses the same 1.002 gate and skip behaviour as the operation-node loader. Within the
        /// gate it reads the common geometry data, a point list, and then Int32 result material,
        /// sample type, sample count and liner layer index. It does not read the optional parameter
        /// object that LoadCommonPolylineQueryNodeData handles.
        /// </summary>
        [Obsolete]
        private CAD3DNode LoadEmbeddedLineQueryGeometryNode(ref bool skipNode, out List<string> parents, out List<string> children)
        {
            EmbeddedLineQueryGeometryNode node = null;
            double version = this._shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            if (1.002 <= version)
            {
                LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                           out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                           out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix);

                List<Point3D> verts = new List<Point3D>();
                LORRAVIAEntityFactoryReader.LoadPointList(verts, this._shCurrentNodeObject, this._shDoc);
                int resultMaterial = this._shCurrentNodeObject.ReadInt32();
                PolylineQueryNode.SampleType sampleGenerationLocation = (PolylineQueryNode.SampleType)this._shCurrentNodeObject.ReadInt32();
                int numSamples = this._shCurrentNodeObject.ReadInt32();
                int linerLayerIndex = this._shCurrentNodeObject.ReadInt32();
                project.LongActionHandler.ExecOnGUI(() =>
                {
                    // The stored result material integer is cast to Results.Material, and the cast
                    // does not check the range.
                    node = new EmbeddedLineQueryGeometryNode(UID, Name, cad_project.GeomGraph, verts, sampleGenerationLocation, numSamples, linerLayerIndex, (Results.Material)resultMaterial, true);
                    GeometryNode.SetEntityData(cleanEntity, node);
                    CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                    node.Role = Role;
                    foreach (Tuple<string, string> applied_data in appliedProperties)
                    {
                        node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                    }

                    node.IsSelected = isSelected;
                });

            }
            else
            {
                node = null;
                skipNode = true;
                parents = null;
                children = null;
            }
            return node;
        }

        /// <summary>
        /// Reads the common geometry data, then the shared polyline block, including its
        /// version-gated parameter object. After that come an Int32 liner layer index and a
        /// property data ID string, in that order.
        /// </summary>
        private CAD3DNode LoadEmbeddedMultisurfaceLineQueryNode(out List<string> parents, out List<string> children)
        {
            EmbeddedMultisurfaceLineQueryNode node = null;
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix);

            List<Point3D> verts;
            int resultMaterial;
            PolylineQueryNode.SampleType sampleGenerationLocation;
            int numSamples;
            PolylineParameters polylineParams;//Needed for loading, but actual values not used.
            LoadCommonPolylineQueryNodeData(out verts, out resultMaterial, out sampleGenerationLocation, out numSamples, out polylineParams);

            int linerLayerIndex = this._shCurrentNodeObject.ReadInt32();
            string propertyDataID = this._shCurrentNodeObject.ReadString();
            // The same reserved sentinel used for applied properties marks "no property data" here
            // and is turned into null.
            if (propertyDataID == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                propertyDataID = null;
            }

            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The property data ID goes to the constructor as a plain string, separate from
                // the per-stage properties replayed below. The graph passed is
                // rs3_project.RS3ModelGraph.
                node = new EmbeddedMultisurfaceLineQueryNode(UID, Name, rs3_project.RS3ModelGraph, verts, sampleGenerationLocation, numSamples, linerLayerIndex, propertyDataID, (Results.Material)resultMaterial, true);
                GeometryNode.SetEntityData(cleanEntity, node);
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                node.Role = Role;
                foreach (Tuple<string, string> applied_data in appliedProperties)
                {
                    node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                }
                node.IsSelected = isSelected;
            });
            return node;
        }

        private CAD3DNode LoadFluidFlowQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix);

            List<Point3D> verts;
            int resultMaterial;
            PolylineQueryNode.SampleType sampleGenerationLocation;
            int numSamples;
            PolylineParameters polylineParams;//Needed for loading, but actual values not used.
            LoadCommonPolylineQueryNodeData(out verts, out resultMaterial, out sampleGenerationLocation, out numSamples, out polylineParams);

            // After the polyline block come an Int32 integration method, a custom-step flag and a
            // double step size. The double is read whether or not the flag is set, so all three
            // fields are always present in the stream.
            FlowLineQueryNode.IntegrationMethod integrationMethod = (FlowLineQueryNode.IntegrationMethod)this._shCurrentNodeObject.ReadInt32();
            bool useCustomStepSize = this._shCurrentNodeObject.ReadBoolean();
            double customStepSize = _shCurrentNodeObject.ReadDouble();

            FluidFlowQueryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Receives the header label and is built on rs3_project.RS3ModelGraph.
                node = new FluidFlowQueryNode(UID, Name, verts, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, rs3_project.RS3ModelGraph, true);
                GeometryNode.SetEntityData(cleanEntity, node);
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                node.Role = Role;
                foreach (Tuple<string, string> applied_data in appliedProperties)
                {
                    node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                }
                node.IsSelected = isSelected;
            });
            return node;
        }

        /// <summary>
        /// Reads exactly the same fields in the same order as LoadFluidFlowQueryNode, and differs
        /// only in building a StressRibbonQueryNode.
        /// </summary>
        private CAD3DNode LoadStressRibbonQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix);

            List<Point3D> verts;
            int resultMaterial;
            PolylineQueryNode.SampleType sampleGenerationLocation;
            int numSamples;
            PolylineParameters polylineParams;//Needed for loading, but actual values not used.
            LoadCommonPolylineQueryNodeData(out verts, out resultMaterial, out sampleGenerationLocation, out numSamples, out polylineParams);

            // Uses the FlowLineQueryNode.IntegrationMethod enum, like the fluid flow loader.
            FlowLineQueryNode.IntegrationMethod integrationMethod = (FlowLineQueryNode.IntegrationMethod)this._shCurrentNodeObject.ReadInt32();
            bool useCustomStepSize = this._shCurrentNodeObject.ReadBoolean();
            double customStepSize = _shCurrentNodeObject.ReadDouble();

            StressRibbonQueryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new StressRibbonQueryNode(UID, Name, verts, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, rs3_project.RS3ModelGraph, true);
                GeometryNode.SetEntityData(cleanEntity, node);
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                node.Role = Role;
                foreach (Tuple<string, string> applied_data in appliedProperties)
                {
                    node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                }
                node.IsSelected = isSelected;
            });
            return node;
        }

        #endregion

        #region Displacement Boundary Geometry Node

        /// <summary>
        /// The boundary-application header adds the entity level the condition is applied on and
        /// the indices of the chosen sub-entities to the usual geometry data.
        /// </summary>
        private CAD3DNode LoadDisplacementGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix,
                                       out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            DisplacementGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // A Solid that passes IsValid is converted to a mesh before the node is built. A
                // Solid that fails IsValid, or any entity that is not a Solid, is passed through
                // unchanged.
                if (cleanEntity is Solid && ((Solid)cleanEntity).IsValid())
                {
                    cleanEntity = ((Solid)cleanEntity).ConvertToMesh();
                }
                node = new DisplacementGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true);
            });

            // The lambda captures the cleanEntity variable itself, so once it has run this call
            // receives the converted mesh. SetEntityData, the role, the properties and the
            // selection are all set on the calling thread after ExecOnGUI.
            GeometryNode.SetEntityData(cleanEntity, node);
            node.Role = Role;
            foreach (Tuple<string, string> applied_data in appliedProperties)
            {
                node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
            }

            node.IsSelected = isSelected;

            return node;
        }

        #endregion

        #region GWBC Boundary Geometry

        /// <summary>
        /// Same steps as the displacement loader, including the Solid-to-mesh conversion; the only
        /// difference is that a GWBCGeometryNode is built.
        /// </summary>
        private CAD3DNode LoadGWBCGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix,
                                       out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            GWBCGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The reassignment to the mesh inside the lambda is what SetEntityData receives
                // below.
                if (cleanEntity is Solid && ((Solid)cleanEntity).IsValid())
                {
                    cleanEntity = ((Solid)cleanEntity).ConvertToMesh();
                }
                node = new GWBCGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true);
            });

            GeometryNode.SetEntityData(cleanEntity, node);
            node.Role = Role;
            foreach (Tuple<string, string> applied_data in appliedProperties)
            {
                node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
            }

            node.IsSelected = isSelected;

            return node;
        }

        #endregion

        #region Dynamic Loading BC Geometry Node (RS3 1.0)
        /// <summary>
        /// Unlike the displacement and GWBC loaders, this one does no Solid-to-mesh conversion and
        /// does rebuild the sub-entity matrix.
        /// </summary>
        private CAD3DNode LoadDynamicBCGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix,
                                       out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            DynamicBCGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new DynamicBCGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true);
            });

            // Linking, role and property replay happen outside ExecOnGUI, as in the other boundary
            // loaders.
            GeometryNode.SetEntityData(cleanEntity, node);
            node.Role = Role;
            foreach (Tuple<string, string> applied_data in appliedProperties)
            {
                node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
            }
            node.IsSelected = isSelected;
            // Rebuilt last, after properties and selection, from the matrix read in the header and
            // the document's version information.
            node.Sub.BuildFromVersion(storedSubEntityMatrix, this._shDoc);

            return node;
        }
        #endregion

        #region Wick Drains
        /// <summary>
        /// Reads only the boundary-application header; no trailing wick-specific fields follow it
        /// in the stream.
        /// </summary>
        private CAD3DNode LoadWickDrainGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix,
                                       out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            WickDrainGeometryNode node = null;
            string wickID = parents[0];

            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new WickDrainGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, null, propertyData.ElementAt(0) as WickDrainAppProperties, true);
            });

            GeometryNode.SetEntityData(cleanEntity, node);
            node.Role = Role;
            foreach (Tuple<string, string> applied_data in appliedProperties)
            {
                // The property is applied per stage as in the other loaders, and
                // WickDrainProperties is then updated below.
                node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
                // WickDrainProperties is replaced for every non-sentinel pair, so with several
                // stages the last non-null entry in appliedProperties order decides it. If every
                // pair is the sentinel, the value given to the constructor stays.
                if (applied_data.Item2 != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                {
                    node.WickDrainProperties = propertyData[applied_data.Item2] as WickDrainAppProperties;
                }
            }
            node.IsSelected = isSelected;

            return node;
        }
        #endregion

        #region Geomembrane Line Boundary Geometry

        /// <summary>
        /// After the boundary-application header the stream holds a flip-orientation flag and, in
        /// newer files, an auto-remesh flag.
        /// </summary>
        private CAD3DNode LoadLinerGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                       out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                       out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList storedSubEntityMatrix,
                                       out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            bool fliporientation = this._shCurrentNodeObject.ReadBoolean();


            // This gate checks project.file_saved_version, whereas the polyline loaders check the
            // geometry node version label. For example, a file saved at 2.007 leaves autorm false
            // and reads no byte, while 2.008 or later reads one boolean.
            bool autorm = false;
            // Liner auto remeshing logic was added in v2.008 so don't try to read if prior to v2.008
            if (2.008 <= project.file_saved_version)
            {
                autorm = this._shCurrentNodeObject.ReadBoolean();
            }
            LinerGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Both flags go to the constructor, so a file without the auto-remesh field always
                // loads with it turned off.
                node = new LinerGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, fliporientation, autorm, true);
            });

            GeometryNode.SetEntityData(cleanEntity, node); //Usually done in node creation, but add in multisurface compatibility requiring a pre-constructed entity
            node.Role = Role;
            // Each stage's pair is replayed in stored order, and the sentinel is mapped to null.
            foreach (Tuple<string, string> applied_data in appliedProperties)
            {
                //Apply each property (since more than one property is possible
                node.ApplyProperty(stages[applied_data.Item1], applied_data.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[applied_data.Item2]);
            }

            // As in the dynamic loader, the sub-entity matrix is rebuilt only after properties and
            // selection are set.
            node.IsSelected = isSelected;

            //Load storedSubEntityMatrix
            node.Sub.BuildFromVersion(storedSubEntityMatrix, this._shDoc);

            return node;
        }
        #endregion
    }
}
