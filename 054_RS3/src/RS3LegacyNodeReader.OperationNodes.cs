/*
 * Rebuilds operation, load, annotation and mesh-refinement nodes of a CAD graph from a legacy
 * binary project stream, reading each node's fields in a fixed order through the shared reader.
 * Each loader first pulls the common node header through LoadCommonNodeData or one of the
 * geometry-node variants, then reads its own trailing fields. Stored IDs are resolved through the
 * shared nodes, propertyData and stages lookups, so those need to hold the referenced entries
 * before these loaders run. Most boundary-style loaders call LoadPropertyApplicatorNode to consume
 * a full applicator record, then rebuild a more specific node type from its values. Nodes are
 * constructed inside project.LongActionHandler.ExecOnGUI delegates, and the values assigned there
 * are used right after the call returns, so every loader relies on the delegate having run by
 * then.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORRAVIA;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;

namespace RS3
{
    public partial class RS3LegacyNodeReader
    {
        #region binaryreader approach

        /// <summary>
        /// Groups a super-entity ID with an Eyeshot entity and the EntityLevel it is taken at.
        /// </summary>
        private class PieceData
        {
            public string SuperEntityID;
            public devDept.Eyeshot.Entities.Entity Piece;
            public EntityLevel Level;

            public PieceData()
            {
            }
        }

        /// <summary>
        /// Carries a node counter for geometry node reads, starting at zero.
        /// </summary>
        private class GeometryNodesReadArgs
        {
            public int numNodes;

            public GeometryNodesReadArgs()
            {
                this.numNodes = 0;
            }
        }

        /// <summary>
        /// Consumes one property-applicator record in this order: the common header, the list of
        /// picked sub-entity pieces, the applied property ID, the install and removal stage UIDs,
        /// and an optional block of view entities. It then builds the node. parents and children
        /// come straight from the header. The other operation loaders call this first and reuse its
        /// values, so this read order also defines the start of their records.
        /// </summary>
        private CAD3DNode LoadPropertyApplicatorNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            string towwz;
            LoadCommonNodeData(out UID, out Name, out towwz, out parents, out children);
            #endregion


            // Count of sub-entity pieces; each one below takes a node id string, an Eyeshot
            // element, a level int and five integer ids.
            int numberOfPieces = reader.ReadInt32();

            List<EntityPiece> parentPieces = new List<EntityPiece>(numberOfPieces);

            Int64 pos;

            for (int i = 0; i < numberOfPieces; ++i)
            {
                String nodeid = reader.ReadString();

                // A new legacy Eyeshot reader is built over the same BinaryReader for each
                // element, and reading continues from the shared reader afterwards.
                LegacyEyeshotBinReader EyeshotReader = new LegacyEyeshotBinReader(reader);

                var element = EyeshotReader.LoadElement();

                EntityLevel level = (EntityLevel)reader.ReadInt32();

                // All five ids are read every time to stay aligned with the stream, even though at
                // most one of them is kept.
                int vertexId = reader.ReadInt32();
                int lineId = reader.ReadInt32();
                int regionId = reader.ReadInt32();
                int faceId = reader.ReadInt32();
                int polylineId = reader.ReadInt32();

                // Picks the id that matches the element's kind: an IFace takes faceId, a
                // LinearPath takes polylineId, a Point takes vertexId, and anything else gets -1.
                // For example, a LinearPath read with ids 3, 4, 5, 6, 7 keeps 7. lineId and
                // regionId never feed the result.
                int id = element is IFace ? faceId : element is LinearPath ? polylineId : element is Point ? vertexId : -1;


                // The owning node is looked up by its stored id among the already loaded nodes;
                // the 'as' cast gives null if that entry is not a GeometryNode.
                EntityPiece parentPiece = new EntityPiece(nodes[nodeid] as GeometryNode, element, level, id);

                parentPieces.Add(parentPiece);
            }


            PropertyData appliedProperty = null;

            string appliedPropertyID = reader.ReadString();
            // The property is resolved through propertyData by its stored ID, so property data has
            // to be loaded before operation nodes.
            appliedProperty = propertyData[appliedPropertyID];

            BoundaryApplicationDuration duration = new BoundaryApplicationDuration();
            // Each stage UID is compared against the fixed BEFORE_FIRST and AFTER_LAST UIDs first;
            // any other UID is looked up in the loaded stages.
            String installUID = reader.ReadString();
            String removeUID = reader.ReadString();

            if (installUID == RS3Stage.AFTER_LAST.UID)
            {
                //Account for older project files where "after last" stage is called "AFTER_LAST" instead of "AFTER_LAST_STAGE"
                duration.InstallationStage = staged_project.Stages.First();
            }
            else if (installUID == RS3Stage.BEFORE_FIRST.UID)
            {
                duration.InstallationStage = RS3Stage.BEFORE_FIRST;
            }
            else
            {
                duration.InstallationStage = stages[installUID];
            }

            if (removeUID == RS3Stage.BEFORE_FIRST.UID)
            {
                duration.RemovalStage = RS3Stage.AFTER_LAST;
            }
            else if (removeUID == RS3Stage.AFTER_LAST.UID)
            {
                //Account for older project files where "after last" stage is called "AFTER_LAST" instead of "AFTER_LAST_STAGE"
                duration.RemovalStage = RS3Stage.AFTER_LAST;
            }
            else
            {
                duration.RemovalStage = stages[removeUID];
            }


            List<Tuple<Entity, EntityLevel, List<int>>> viewEntities = null;

            // Optional section: the position is saved and a string is tried. If the string is not
            // the HasAppliedGeometry tag, the stream is rewound so the next read sees the bytes
            // untouched. This needs a seekable stream, and viewEntities stays null when the tag is
            // absent.
            pos = reader.BaseStream.Position;
            if (reader.ReadString() != "HasAppliedGeometry")
            {
                reader.BaseStream.Position = pos;
            }
            else
            {
                // Each view entity is stored as an Eyeshot element, its level, and then a
                // count-prefixed list of int indices; a count of zero gives an empty list.
                var viewEntitiesCount = reader.ReadInt32();
                viewEntities = new List<Tuple<Entity, EntityLevel, List<int>>>(viewEntitiesCount);

                for(int j = 0; j < viewEntitiesCount; ++j)
                {
                    Entity entity = new LegacyEyeshotBinReader(reader).LoadElement();
                    EntityLevel entityLevel = (EntityLevel)reader.ReadInt32();
                    int indexCount = reader.ReadInt32();
                    List<int> indexList = new List<int>(indexCount);

                    for(int k = 0; k < indexCount; ++k)
                    {
                        indexList.Add(reader.ReadInt32());
                    }

                    viewEntities.Add(new Tuple<Entity, EntityLevel, List<int>>(entity, entityLevel, indexList));

                }
            }


            #region Create Node

            PropertyApplicatorNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    // With no stored view entities, the constructor without them is used;
                    // otherwise they are passed on as read.
                    if (viewEntities == null)
                    {
                        n = new PropertyApplicatorNode(UID, Name, new List<GeometryNode>(), parentPieces, appliedProperty, duration, cad_project.GeomGraph);

                    }
                    else
                    {
                        n = new PropertyApplicatorNode(UID, Name, new List<GeometryNode>(), parentPieces, viewEntities, appliedProperty, duration, cad_project.GeomGraph);

                    }
                }
            );

            // Role is set after the delegate, which relies on ExecOnGUI having run it and assigned
            // n before returning.
            n.Role = towwz;
            return n;
            #endregion
        }

        private CAD3DNode LoadDisplacementOperationNode(out List<String> parents, out List<String> children)
        {
            // Reads the whole applicator record, then builds a DisplacementOperationNode from its
            // UID, Name, SubEntityPieces, AppliedProperty, Duration and GeomGraph; only those
            // values carry over to the returned node.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;


            #region Create Node

            DisplacementOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new DisplacementOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, n.GeomGraph);
                }
            );

            return nn;
            #endregion
        }

        private CAD3DNode LoadGWBCOperationNode(out List<String> parents, out List<String> children)
        {
            // Reuses the applicator record like the other operation loaders, but the new node is
            // tied to project.RS3ModelGraph rather than n.GeomGraph.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;


            GWBCOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new GWBCOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, project.RS3ModelGraph);
                }
            );
            return nn;
        }

        private CAD3DNode LoadDynamicBCOperationNode(out List<String> parents, out List<String> children)
        {
            // As in the GWBC loader, the applicator record is read in full and the new node is
            // given project.RS3ModelGraph.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            DynamicBCOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new DynamicBCOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, project.RS3ModelGraph);
                }
            );
            return nn;
        }

        private CAD3DNode LoadWickDrainOperationNode(out List<String> parents, out List<String> children)
        {
            // Builds a WickDrainOperationNode from the applicator record's values; the stream
            // layout is the same as for a plain applicator.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            WickDrainOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new WickDrainOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, n.GeomGraph);
                }
            );

            return nn;
        }

        private CAD3DNode LoadLinerOperationNode(out List<String> parents, out List<String> children)
        {
            // Builds a LinerOperationNode from the applicator record; no extra fields are read
            // after it.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            LinerOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new LinerOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, n.GeomGraph);
                }
            );
            
            return nn;
        }

        private CAD3DNode LoadBoltOperationNode(out List<String> parents, out List<String> children)
        {
            // BoltOperationNode takes extra constructor arguments that are passed as null here;
            // only the applicator record's values fill it.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            BoltOperationNode nn = null;
            
            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new BoltOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, null, null, n.AppliedProperty, null, n.Duration, n.GeomGraph);
                }
            );
            return nn;
        }

        private CAD3DNode LoadPFPOperationNode(out List<String> parents, out List<String> children)
        {
            // PFPOperationNode uses the same argument shape as the bolt loader, with the same
            // three nulls.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            PFPOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new PFPOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, null, null, n.AppliedProperty, null, n.Duration, n.GeomGraph);
                }
            );
            return nn;
        }

        private CAD3DNode LoadBeamOperationNode(out List<String> parents, out List<String> children)
        {
            // BeamOperationNode gets one null argument between AppliedProperty and Duration.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            BeamOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new BeamOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, null, n.Duration, n.GeomGraph);
                }
            );
            return nn;
        }

        private CAD3DNode LoadLoadOperationNode(out List<String> parents, out List<String> children)
        {
            // Builds a LoadOperationNode from the applicator record, then makes sure it has wizard
            // parameters.
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            LoadOperationNode nn = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    nn = new LoadOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, n.GeomGraph);
                }
            );

            // Files may hold no wizard parameters for a load, so a surface-mode default is
            // filled in to keep bc_application_parameters non-null.
            if(nn.bc_application_parameters == null)
            {
                nn.bc_application_parameters = new BCApplicationWizardParameters();
                nn.bc_application_parameters.mode = BCGeometryApplicationMode.Surface;
            }


            return nn;
        }

        /// <summary>
        /// Reads the common header, a property ID and a parent-deletable flag, then builds a water
        /// surface node without any sub-entity pieces.
        /// </summary>
        private CAD3DNode LoadWaterSurfaceOperationNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            string towwz;
            LoadCommonNodeData(out UID, out Name, out towwz, out parents, out children);
            #endregion


            PropertyData appliedProperty = null;

            string appliedPropertyID = reader.ReadString();
            // Only WaterSurfaceData or PWPInterpolationSurfaceData is accepted; any other property
            // type leaves appliedProperty null, and the node is built without one.
            if (propertyData[appliedPropertyID] is WaterSurfaceData)
            {
                appliedProperty = propertyData[appliedPropertyID] as WaterSurfaceData;
            }
            else if (propertyData[appliedPropertyID] is PWPInterpolationSurfaceData)
            {
                appliedProperty = propertyData[appliedPropertyID] as PWPInterpolationSurfaceData;
            }



            // Read after the property ID in every case, so the flag stays in step with the stream
            // even when the property was rejected.
            bool isParentDeletable = reader.ReadBoolean();

            #region Create Node

            WaterSurfaceOperationNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    n = new WaterSurfaceOperationNode(UID, Name, appliedProperty, cad_project.GeomGraph, isParentDeletable);
                }
            );

            return n;
            #endregion
        }


        /// <summary>
        /// Reads the common header and a property ID; the node receives the property only when it
        /// is DischargeSectionData, and null otherwise.
        /// </summary>
        private CAD3DNode LoadDischargeSectionOperationNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            string towwz;
            LoadCommonNodeData(out UID, out Name, out towwz, out parents, out children);
            #endregion


            PropertyData appliedProperty = null;

            string appliedPropertyID = reader.ReadString();
            if (propertyData[appliedPropertyID] is DischargeSectionData)
            {
                appliedProperty = propertyData[appliedPropertyID] as DischargeSectionData;
            }



            #region Create Node

            DischargeSectionOperationNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    n = new DischargeSectionOperationNode(UID, Name, appliedProperty, cad_project.GeomGraph);
                }
            );

            return n;
            #endregion
        }

        /// <summary>
        /// Reads the common header and a stored log string. The mesh settings are not read from
        /// this record but taken from rs3_project.MeshSetting.
        /// </summary>
        private CAD3DNode LoadMeshOperationNode(out List<String> parents, out List<String> children)
        {
        #region common geometry node data

        string UID;
            string Name;
            string towwz;
            LoadCommonNodeData(out UID, out Name, out towwz, out parents, out children);
            #endregion

            String log = reader.ReadString();


            MeshSettings mesh_setting = rs3_project.MeshSetting;

            #region Create Node

            MeshOperationNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    // The two trailing constructor arguments are passed as null.
                    n = new MeshOperationNode(UID, Name, new List<GeometryNode>(), mesh_setting, rs3_project, null, null);
                }
            );

            n.Role = towwz;

            // The log is compared with a fixed sentinel string. When they match, Log keeps
            // whatever value the constructor gave it; otherwise the stored text is assigned.
            string final_string = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

            if (log != final_string)
            {
                n.Log = log;
            }

            return n;
            #endregion
        }

        /// <summary>
        /// Reads the common header and one int for the result material, then builds a query node
        /// with no parent, attached to project.RS3ModelGraph.
        /// </summary>
        private CAD3DNode LoadModelFacetQueryOperationNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            string Role;
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            #endregion

            int _result_material = reader.ReadInt32();


            #region Create Node

            ModelFacetQueryOperationNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    n = new ModelFacetQueryOperationNode(UID, Name, null, _result_material, project.RS3ModelGraph);
                }
            );

            n.Role = Role;
            return n;
            #endregion
        }

        /// <summary>
        /// Same layout as the facet query loader: the header, then an int result material. The node
        /// is created with a null parent on cad_project.GeomGraph.
        /// </summary>
        private CAD3DNode LoadDisplacementVectorsOperationNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            string Role;
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            #endregion

            int _result_material = reader.ReadInt32();


            #region Create Node

            DisplacementVectorsOperationNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    // Casting null to GeometryNode selects the constructor overload that takes a
                    // single GeometryNode.
                    n = new DisplacementVectorsOperationNode(UID, Name, (GeometryNode)null, _result_material, cad_project.GeomGraph);
                }
            );

            n.Role = Role;
            return n;
            #endregion
        }

        /// <summary>
        /// Reads the header and a result material int, and builds a deformation node with no
        /// parent.
        /// </summary>
        private CAD3DNode LoadDeformationOperationNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            string Role;
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            #endregion

            int _result_material = reader.ReadInt32();


            #region Create Node

            DeformationOperationNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    n = new DeformationOperationNode(UID, Name, (GeometryNode)null, _result_material, cad_project.GeomGraph);
                }
            );

            n.Role = Role;
            return n;
            #endregion
        }

        /// <summary>
        /// Reads an optional label: first a tag string, then, for the one recognized tag, a
        /// LeaderAndBoreholeImageModel that reads its own payload with version 1.001. Returns null
        /// when the tag is the sentinel or any other value.
        /// </summary>
        private LabelModel LoadLabelModel()
        {
            LabelModel label = null;

            string tag = reader.ReadString();
            if (tag != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                if(tag == "RFC.LeaderAndBoreholeImageModel")
                {
                    label = new LeaderAndBoreholeImageModel();

                    label.fromSerialObject(reader, 1.001, null);
                }
            }

            return label;
        }

        /// <summary>
        /// Reads the applicator record and rebuilds it as a WP_LoadOperationNode with the same
        /// values.
        /// </summary>
        private CAD3DNode LoadWP_LoadOperationNode(out List<String> parents, out List<String> children)
        {
            PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            WP_LoadOperationNode nn = null;

            project.LongActionHandler.ExecOnGUI(
               (Action)delegate
               {
                   nn = new WP_LoadOperationNode(n.UID, n.Name, new List<GeometryNode>(), n.SubEntityPieces, n.AppliedProperty, n.Duration, n.GeomGraph);
               }
               );

            return nn;
        }
        /// <summary>
        /// Reads the boundary-application variant of the geometry header, which also supplies the
        /// level the node is applied on and the sub-entity indices. It then builds the node and
        /// applies its per-stage properties.
        /// </summary>
        private CAD3DNode LoadWP_LoadNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            EntityLevel appliedOn;
            List<int> subEntitiesIdx;
            LabelModel label;

            string towwz;
            bool isHidden;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out towwz, out parents, out children, out origEntity, out cleanEntity, out label, out isHidden, out appliedProperties, out isSelected, out SubEntityList subEntities, out appliedOn, out subEntitiesIdx);
            #endregion

            WP_LoadNode n = null;

            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    n = new WP_LoadNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true);

                }
            );

            // Links cleanEntity back to its node after construction, outside the GUI delegate.
            GeometryNode.SetEntityData(cleanEntity, n);

            n.Role = towwz;

            // Each pair holds a stage UID and a property ID. The sentinel ID applies null for that
            // stage, and any other ID is resolved through propertyData; for example, (S1,
            // sentinel) applies null in stage S1.
            foreach (Tuple<String, String> appliedProperty in appliedProperties)
            {
                n.ApplyProperty(stages[appliedProperty.Item1], appliedProperty.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[appliedProperty.Item2]);
            }

            // IsSelected is restored last, after the properties are applied.
            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Reads the common geometry header and builds a point-set node from the original and clean
        /// entities; the label, hidden flag and sub-entity list read by the header are not passed
        /// to it.
        /// </summary>
        private CAD3DNode LoadPWPPointSetNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;

            string towwz;
            LabelModel label;
            bool isHidden;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LoadCommonGeometryNodeData(out UID, out Name, out towwz, out parents, out children, out origEntity, out cleanEntity, out label, out isHidden, out appliedProperties, out isSelected, out SubEntityList subEntities);
            #endregion

            PWPPointSetNode n = null;

            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    n = new PWPPointSetNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph);
                }
            );

            GeometryNode.SetEntityData(cleanEntity, n);

            n.Role = towwz;

            foreach (Tuple<String, String> appliedProperty in appliedProperties)
            {
                n.ApplyProperty(stages[appliedProperty.Item1], appliedProperty.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[appliedProperty.Item2]);
            }

            n.IsSelected = isSelected;
            return n;
        }


        



        /// <summary>
        /// Reads the common geometry header, then, inside the GUI delegate, an annotation type int
        /// and that type's parameters, and builds the node.
        /// </summary>
        private CAD3DNode LoadAnnotationNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            string Role;
            List<Tuple<String, String>> appliedProperties;
            Boolean isSelected;
            LabelModel label;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out bool isHidden, out appliedProperties, out isSelected, out SubEntityList subEntities);
            #endregion

            AnnotationNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    // These stream reads run inside the delegate, so the reader position after
                    // this method depends on ExecOnGUI having run the delegate before returning,
                    // as the returned n also does.
                    AnnotationParameters param = AnnotationParameters.CreateNewParameters((eAnnotationType)reader.ReadInt32());
                    // The parameters object is created from the stored type first, then fills
                    // itself from the stream using version 1.001.
                    param.fromSerialObject(reader, 1.001, null);

                    n = new AnnotationNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph, param);

                    GeometryNode.SetEntityData(cleanEntity, n);

                    n.Role = Role;

                    foreach (Tuple<String, String> appliedProperty in appliedProperties)
                    {
                        n.ApplyProperty(stages[appliedProperty.Item1], appliedProperty.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[appliedProperty.Item2]);
                    }

                    n.IsSelected = isSelected;

                }
            );





            return n;
        }


        /// <summary>
        /// Reads the common geometry header and a used flag. Depending on the file version, it then
        /// reads either an element size or nothing more, and builds a refinement node from the
        /// resolved settings. Returns null when a newer file lacks a matching applied property.
        /// </summary>
        private CAD3DNode LoadMeshRefinementNode(out List<String> parents, out List<String> children)
        {
            #region common geometry node data

            string UID;
            string Name;
            Entity cleanEntity;
            
            string towwz;
            Entity origEntity;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LoadCommonGeometryNodeData(out UID, out Name, out towwz, out parents, out children, out origEntity, out cleanEntity, out LabelModel label, out bool isHidden, out appliedProperties, out isSelected, out SubEntityList subEntities);


            #endregion






            #region read additional properties

            
            bool isUsed = reader.ReadBoolean();







            MeshRefinementSettings settings = null;
            // Files older than 2.007 store the element size inline. For example, version 2.006
            // reads a double and builds settings from it and 2.0, registering them in both
            // cad_project and propertyData so later lookups find them.
            if (version < 2.007)
            {
                Double elementsize = reader.ReadDouble();
                project.LongActionHandler.ExecOnGUI(
                    (Action)delegate
                    {
                        settings = new MeshRefinementSettings(elementsize, 2.0);
                        cad_project.AddPropertyData(settings);
                        propertyData.Add(settings);
                    }
                );
            }
            else
            {
                // From 2.007 on, the settings come from the first applied property, which has to
                // exist in propertyData and be MeshRefinementSettings.
                if (appliedProperties.Any() && propertyData.ReadOnlyContainsKey(appliedProperties.First().Item2) &&
                    propertyData[appliedProperties.First().Item2] is MeshRefinementSettings)
                {
                    settings = propertyData[appliedProperties.First().Item2] as MeshRefinementSettings;
                }
                else
                {
                    // No node is created in this case; the record's bytes have already been
                    // consumed, so the stream stays aligned for the next node.
                    return null;
                }
            }
            #endregion


            #region create new node

            MeshRefinementNode n = null;

            // Have to have ExecOnGUI, otherwise Eyeshot mesh becomes invisible
            project.LongActionHandler.ExecOnGUI(
                (Action)delegate
                {
                    n = new MeshRefinementNode(UID, Name, cleanEntity, settings, cad_project.GeomGraph);
                }
            );

            // IsUsed is set after construction from the flag read earlier.
            n.IsUsed = isUsed;


            #endregion


            return n;
        }

        
        #endregion
    }
}
