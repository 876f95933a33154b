/*
 * Rebuilds graph nodes from a legacy binary project stream: primitive, Slide3D result, SSR,
 * derived, mesh, borehole, borehole surface, external piece, split, boundary, displacement and
 * query nodes. Each loader first reads the fields its node family shares through
 * LoadCommonGeometryNodeData, LoadCommonBoundaryApplicationGeometryNodeData or LoadCommonNodeData,
 * which also fill the parents and children lists handed back to the caller, then reads its own
 * trailing fields in a fixed order. Most loaders build the node inside
 * project.LongActionHandler.ExecOnGUI, then link the clean entity, restore the divided flag and
 * role, and apply per-stage properties looked up by string key in stages and propertyData. A fixed
 * sentinel ID stands for "no property". All loaders share one reader, so each must consume exactly
 * its record's bytes or every later record is read out of step.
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
    /// <summary>
    /// Node reader for legacy project files
    /// </summary>
    public partial class RS3LegacyNodeReader
    {
        /// <summary>
        /// Reads a primitive geometry node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadPrimitiveGeomNode(out List<string> parents, out List<string> children)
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
            SubEntityList SubEntities;
            // Consumes the shared geometry record and returns its parts as out values. The parents
            // and children lists come straight from this call. Everything this method reads
            // afterwards must follow that record in stream order.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            // Only files of version 2.003 or later store a primitive-parameter string. For version
            // 2.002 nothing more is read and param stays null. For 2.003 one string is read and
            // passed, with the version, to load_primitive_parameters. Reading the string only
            // under that test keeps older streams aligned with the next record.
            PrimitiveParameters param = version >= 2.003 ? load_primitive_parameters(reader.ReadString(), version) : null;
            // Decides from the clean entity and the legacy sub-entity list whether this node gets
            // a sub-entity structure. The same flag goes to the constructor and later gates
            // BuildFromLegacy, so the structure is only filled when it was requested at
            // construction.
            bool create_sub = determine_sub_entity_construction(cleanEntity, SubEntities);

            // Declared outside the lambda so the GUI block can assign it and the code after
            // ExecOnGUI can use and return it.
            PrimitiveGeomNode primGeomNode = null;

            
            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Every value passed here was read before ExecOnGUI. Nothing inside the GUI block
                // touches the reader, so the stream position does not depend on when the delegate
                // runs.
                primGeomNode = new PrimitiveGeomNode(UID,
                                                        Name,
                                                        origEntity,
                                                        cleanEntity,
                                                        label,
                                                        cad_project.GeomGraph,
                                                        create_sub,
                                                        true,
                                                        param,
                                                        null,
                                                        null);
                #region Generated node level operations
                // Links the clean entity to the new node right after construction, before role,
                // properties and selection are set on it.
                GeometryNode.SetEntityData(cleanEntity, primGeomNode);
                // The divided flag read with the common record is restored through the static
                // CAD3DGraph helper rather than a node property.
                CAD3DGraph.SetIsExternalDivided(primGeomNode, isExternalDivided);
                #endregion
                // Role is taken as stored in the file.
                primGeomNode.Role = Role;
                // Each tuple pairs a stage key (Item1) with a property ID (Item2). The sentinel ID
                // yields null instead of a propertyData lookup, so a stage can be restored with no
                // property. For example, a tuple (key, sentinel) calls ApplyProperty(stages[key],
                // null), while (key, id) applies propertyData[id].
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    primGeomNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
                }

                // Selection is restored from the flag read with the common record, after role and
                // properties are in place.
                primGeomNode.IsSelected = isSelected;
            }));

            // Sub-entities are rebuilt on the calling thread after the GUI block, and only when
            // create_sub was true. This step dereferences primGeomNode, so it depends on the GUI
            // delegate having assigned it by this point.
            if (create_sub)
            {
                primGeomNode.Sub.BuildFromLegacy(SubEntities);
            }


            return primGeomNode;
        }

        /// <summary>
        /// Reads a slide3D result version geometry node from reader
        /// 
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadSlide3DResultNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            LabelModel label;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            bool isExternalDivided;
            SubEntityList SubEntities;
            // Consumes the full common geometry record so the reader ends up at the start of the
            // next record, even though only some of its fields are passed on below.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            Slide3DResultNode slidGeomNode = null;


            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Built from the common fields alone: this node type stores no extra fields after
                // the common record, and no sub-entity rebuild follows the construction.
                slidGeomNode = new Slide3DResultNode(UID,
                                                        Name,
                                                        origEntity,
                                                        cleanEntity,
                                                        label,
                                                        cad_project.GeomGraph,
                                                        false,
                                                        true);
                #region Generated node level operations
                // Links the clean entity to the node. Unlike the neighbouring loaders, no divided
                // flag is restored here.
                GeometryNode.SetEntityData(cleanEntity, slidGeomNode);
                #endregion

                slidGeomNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // Every listed stage receives a null property whatever ID the file stored. The
                    // per-stage entries are kept, but nothing from propertyData is attached.
                    slidGeomNode.ApplyProperty(stages[appliedProp.Item1], null);
                }

                // Selection is cleared here instead of using the isSelected value read from the
                // file.
                slidGeomNode.IsSelected = false;
            }));

            return slidGeomNode;
        }

        /// <summary>
        /// Reads a SSR Geometry node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadSSRGeomNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel label;
            SubEntityList SubEntities;
            // SSR nodes store nothing after the common record, so this one call is the whole read
            // for the node.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            SSRGeomNode ssrGeomNode = null;
            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Null is passed in the label slot, so the label read with the common record is
                // not given to this node.
                ssrGeomNode = new SSRGeomNode(UID,
                                                Name,
                                                origEntity,
                                                cleanEntity,
                                                null,
                                                cad_project.GeomGraph,
                                                true,
                                                null,
                                                null,
                                                null);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, ssrGeomNode);
                CAD3DGraph.SetIsExternalDivided(ssrGeomNode, isExternalDivided);
                #endregion
                ssrGeomNode.Role = Role;
                // Same sentinel handling as the other loaders: the sentinel ID maps a stage to
                // null, and any other ID is looked up in propertyData.
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    ssrGeomNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
                }

                // Selection comes from the stored flag, set last inside the GUI block.
                ssrGeomNode.IsSelected = isSelected;
            }));

            return ssrGeomNode;
        }


        /// <summary>
        /// Reads a SSR exclusion geometry node from reader
        /// </summary>
        /// <param name="parents"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadSSRExcludeGeomNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            LabelModel label;
            SubEntityList SubEntities;
            // Reads and builds exactly like LoadSSRGeomNode; only the node type created differs.
            // Both rely on nothing following the common record for this node type.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            SSRExcludeGeomNode ssrExcludeGeomNode = null;
            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Same constructor arguments as the SSR loader, including the null label and the
                // trailing nulls.
                ssrExcludeGeomNode = new SSRExcludeGeomNode(UID,
                                                Name,
                                                origEntity,
                                                cleanEntity,
                                                null,
                                                cad_project.GeomGraph,
                                                true,
                                                null,
                                                null,
                                                null);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, ssrExcludeGeomNode);
                CAD3DGraph.SetIsExternalDivided(ssrExcludeGeomNode, isExternalDivided);
                #endregion
                ssrExcludeGeomNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    ssrExcludeGeomNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
                }

                ssrExcludeGeomNode.IsSelected = isSelected;
            }));

            return ssrExcludeGeomNode;
        }

        /// <summary>
        /// Derived geometry node reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadDerivedGeometryNode(out List<string> parents, out List<string> children)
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
            SubEntityList SubEntities;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            // Same sub-entity decision as the primitive loader. Derived nodes have no
            // primitive-parameter string, so nothing is read between the common record and this
            // call.
            bool create_sub = determine_sub_entity_construction(cleanEntity, SubEntities);

            DerivedGeometryNode derivedGeomNode = null;

            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The null after the label and the create_sub flag follow the constructor's own
                // argument order. The flag must match the later BuildFromLegacy test so that a
                // structure requested here is also filled.
                derivedGeomNode = new DerivedGeometryNode(UID,
                                                          Name,
                                                          origEntity,
                                                          cleanEntity,
                                                          label,
                                                          null,
                                                          cad_project.GeomGraph,
                                                          create_sub,
                                                          true,
                                                          null,
                                                          null);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, derivedGeomNode);
                CAD3DGraph.SetIsExternalDivided(derivedGeomNode, isExternalDivided);
                #endregion

                derivedGeomNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // Property IDs resolve through propertyData exactly as in the other loaders,
                    // with the sentinel giving null.
                    derivedGeomNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : propertyData[appliedProp.Item2]);
                }

                derivedGeomNode.IsSelected = isSelected;
            }));

            // Runs on the calling thread once the GUI block has produced the node, and only when a
            // sub structure was requested.
            if (create_sub)
                derivedGeomNode.Sub.BuildFromLegacy(SubEntities);

            return derivedGeomNode;
        }

        /// <summary>
        /// Reads a mesh node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadMeshGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            // Only the basic node record is read here: UID, name, role and the parent and child
            // links. Mesh nodes store no entities, label or per-stage property list.
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            // The selection Boolean must still be read to move the reader past it; the value is
            // then replaced by false.
            bool isSelected = reader.ReadBoolean();
            isSelected = false;

            // Reads one serialized element with the legacy Eyeshot binary reader wrapped around
            // the same stream. The as-cast gives null when the element is not a Mesh.
            Mesh mesh = new LegacyEyeshotBinReader(reader).LoadElement() as Mesh;

            // The project's mesh settings choose the mesher: a TetMesh2017 is created only when
            // IsTetMesh() is true, and tetmesh is null otherwise.
            MeshSettings meshing = rs3_project.MeshSetting;
            // rs3_project is passed for the first two arguments, with its geometry graph and the
            // settings object.
            Mesher3D tetmesh = meshing.IsTetMesh() ? new TetMesh2017(rs3_project, rs3_project, rs3_project.GeomGraph, meshing): null;

            // Recomputes the mesh's bounding box before the mesher state is read.
            mesh.UpdateBoundingBox(null);

            // The mesher restores its own serialized state from the same reader, directly after
            // the mesh element, and is given the file version.
            tetmesh.fromSerialObject(reader, version, null);

            // Built on the calling thread without ExecOnGUI, wrapping the mesher and the project.
            MeshGeometryNode meshNode = new MeshGeometryNode(UID, Name, tetmesh, null, rs3_project);

            meshNode.Role = Role;
            // Selection is forced off, matching the overwritten flag above.
            meshNode.IsSelected = false;

            return meshNode;
        }

        /// <summary>
        /// Reads a Borehole node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadBoreholeNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            // Boreholes use only the basic node record; their extra fields follow it directly.
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            // Two Booleans follow the basic record in this order: first the divided flag, then
            // selection. Both must be read to keep the reader aligned.
            bool isExternalDivided = reader.ReadBoolean();
            bool isSelected = reader.ReadBoolean();
            isSelected = false;// We don't really need this information

            // ID of the borehole property, matched below against project.BoreholePropsLibrary
            // rather than propertyData.
            string prop_ID = reader.ReadString();

            BoreholeData applied_borehole_prop = null;

            // Linear scan that stops at the first library entry with an equal ID. If no entry
            // matches, applied_borehole_prop stays null, and that null reaches both the
            // constructor and ApplyPropertyForAllStages.
            foreach (BoreholeData property in project.BoreholePropsLibrary)
                if (property.ID == prop_ID)
                {
                    applied_borehole_prop = property;
                    break;
                }

            BoreholeNode boreholeNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The node is placed in the model graph's borehole container and receives the
                // property directly; no name, entities or label are passed.
                boreholeNode = new BoreholeNode(UID, applied_borehole_prop, (cad_project.GeomGraph as RS3ModelGraph).BoreholeContainer, true);
                #region Generated node level operations
                CAD3DGraph.SetIsExternalDivided(boreholeNode, isExternalDivided);
                #endregion
                // Role is fixed to the borehole role constant, so the Role value read from the
                // file is not applied.
                boreholeNode.Role = CAD3DGraph.BOREHOLE_ROLE;

                // One property covers every stage, which is why borehole records carry no
                // per-stage property list.
                boreholeNode.ApplyPropertyForAllStages(applied_borehole_prop);

                // isSelected was set to false above, so the node always starts unselected.
                boreholeNode.IsSelected = isSelected;
            }));

            return boreholeNode;
        }

        /// <summary>
        /// Reads a borehole surface node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadBoreholeSurfaceNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            LabelModel label;
            PropertyData materialPositive;
            PropertyData materialNegative;
            bool isExternalDivided;

            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;

            SubEntityList SubEntities;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            // Two property IDs follow the common record: first the positive-side material, then
            // the negative-side one. They must be read in that order.
            string prop_ID = reader.ReadString();

            // The sentinel ID gives no material. Any other ID must be a key of propertyData.
            if (prop_ID == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                materialPositive = null;
            else
                materialPositive = this.propertyData[prop_ID];

            // Second ID, read only after the first has been resolved, with the same sentinel rule.
            prop_ID = reader.ReadString();

            if (prop_ID == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                materialNegative = null;
            else
                materialNegative = this.propertyData[prop_ID];


            BoreholeSurfaceNode boreholeSurfaceNode = null;

            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Both materials are passed at construction; per-stage properties from the common
                // record are applied afterwards as well.
                boreholeSurfaceNode = new BoreholeSurfaceNode(UID,
                                                                          Name,
                                                                          origEntity,
                                                                          cleanEntity,
                                                                          label,
                                                                          null,
                                                                          materialPositive,
                                                                          materialNegative,
                                                                          cad_project.GeomGraph,
                                                                          true);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, boreholeSurfaceNode);
                CAD3DGraph.SetIsExternalDivided(boreholeSurfaceNode, isExternalDivided);
                #endregion
                boreholeSurfaceNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // The per-stage list is applied in addition to the two materials given to the
                    // constructor.
                    boreholeSurfaceNode.ApplyProperty(stages[appliedProp.Item1],
                        appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[appliedProp.Item2]);
                }

                boreholeSurfaceNode.IsSelected = isSelected;
            }));

            // BoreholeSurface doesn't need sub-entities but it's required to inialize the internal members with the values.
            boreholeSurfaceNode.Sub.BuildFromLegacy(SubEntities);

            return boreholeSurfaceNode;
        }

        /// <summary>
        /// Reads a predividedExternalPiece node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadPredividedExternalPieceNode(out List<string> parents, out List<string> children)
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
            SubEntityList SubEntities;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            // Reads one string that this node type stores after the common record and discards it.
            // Skipping it would leave the reader inside this record when the next node is loaded.
            reader.ReadString();

            PredividedExternalPieceNode predividedExternalPieceNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Built from the common fields only, since the extra string carries nothing the
                // node uses.
                predividedExternalPieceNode = new PredividedExternalPieceNode(UID,
                                                          Name,
                                                          origEntity,
                                                          cleanEntity,
                                                          label,
                                                          cad_project.GeomGraph,
                                                          true);
                #region Generated node level operations
                // Entity link and divided flag are restored inside the GUI block, as in the
                // primitive loader.
                GeometryNode.SetEntityData(cleanEntity, predividedExternalPieceNode);
                CAD3DGraph.SetIsExternalDivided(predividedExternalPieceNode, isExternalDivided);
                #endregion

                predividedExternalPieceNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    predividedExternalPieceNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : propertyData[appliedProp.Item2]);
                }

                predividedExternalPieceNode.IsSelected = isSelected;
            }));

            // ExternalPiece doesn't need sub-entities but it's required to inialize the internal members with the values.
            predividedExternalPieceNode.Sub.BuildFromLegacy(SubEntities);

            return predividedExternalPieceNode;
        }

        /// <summary>
        /// load splitted geometry node
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadSplittedGeometryNode(out List<string> parents, out List<string> children)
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
            SubEntityList SubEntities;
            // Split geometry nodes store nothing after the common record.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            SplittedGeometryNode splittedGeometryNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The trailing 0.0 is a fixed argument and is not read from the stream.
                splittedGeometryNode = new SplittedGeometryNode(UID,
                                                                Name,
                                                                origEntity,
                                                                cleanEntity,
                                                                label,
                                                                null,
                                                                cad_project.GeomGraph,
                                                                true,
                                                                0.0);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, splittedGeometryNode);
                CAD3DGraph.SetIsExternalDivided(splittedGeometryNode, isExternalDivided);
                #endregion

                splittedGeometryNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // Unlike every other loader here, the sentinel does not become null. Each
                    // sentinel stage gets a new ExcavationMaterial(null), so every listed stage
                    // ends up with a property object. Other IDs are looked up in propertyData as
                    // usual.
                    PropertyData prop = null;
                    if (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                        prop = new ExcavationMaterial(null);
                    else
                        prop = propertyData[appliedProp.Item2];
                    splittedGeometryNode.ApplyProperty(stages[appliedProp.Item1],
                        prop);
                }

                splittedGeometryNode.IsSelected = isSelected;
            }));

            // Rebuilt unconditionally on the calling thread, once the GUI block has assigned the
            // node.
            splittedGeometryNode.Sub.BuildFromLegacy(SubEntities);

            return splittedGeometryNode;
        }

        /// <summary>
        /// Reads a plane query node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadPlaneQueryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel label;
            Entity cleanEntity;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            Entity origEntity;
            SubEntityList SubEntities;
            // Query nodes still carry the full common geometry record, which is read first so the
            // plane data lines up.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            devDept.Geometry.Plane plane = null;

            // Plane data comes directly after the common record and is read by a legacy Eyeshot
            // binary reader wrapped around the same stream.
            LegacyEyeshotBinReader eyeshot_bin_reader = new LegacyEyeshotBinReader(reader);
            plane = eyeshot_bin_reader.LoadPlane();


            // One Int32 follows the plane; it is passed to the constructor as resultMaterial.
            int resultMaterial = reader.ReadInt32();

            PlaneQueryNode planeNode = null;

            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Built from the plane, identity, label and graph. The entities from the common
                // record are not passed here, but cleanEntity is still linked to the node below.
                planeNode = new PlaneQueryNode(plane,
                                                        UID,
                                                        Name,
                                                        label,
                                                        cad_project.GeomGraph,
                                                        resultMaterial,
                                                        true);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, planeNode);
                CAD3DGraph.SetIsExternalDivided(planeNode, isExternalDivided);
                #endregion
                planeNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // Per-stage properties are restored like those of geometry nodes, with the
                    // sentinel giving null.
                    planeNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
                }

                planeNode.IsSelected = isSelected;
            }));

            return planeNode;
        }

        /// <summary>
        /// Reads a polyline query node from reader
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadPolylineQueryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel label;
            Entity cleanEntity;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            Entity origEntity;
            SubEntityList SubEntities;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            // LoadPointList fills verts in place from the stream; the list is then handed to the
            // node as its vertex list.
            List<Point3D> verts = new List<Point3D>();
            new LegacyEyeshotBinReader(reader).LoadPointList(verts);

            // Three Int32 values follow the points in this order: result material, sample-location
            // value (cast to PolylineQueryNode.SampleType) and sample count.
            int resultMaterial = reader.ReadInt32();
            PolylineQueryNode.SampleType sampleGenerationLocation = (PolylineQueryNode.SampleType)reader.ReadInt32();
            int numSamples = reader.ReadInt32();

            PolylineQueryNode polylineNode = null;

            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The sampling settings and vertices read above define the node; resultMaterial
                // and the flag follow the graph argument.
                polylineNode = new PolylineQueryNode(UID,
                                                        Name,
                                                        verts,
                                                        sampleGenerationLocation,
                                                        numSamples,
                                                        label,
                                                        cad_project.GeomGraph,
                                                        resultMaterial,
                                                        true,
                                                        null);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, polylineNode);
                CAD3DGraph.SetIsExternalDivided(polylineNode, isExternalDivided);
                #endregion
                polylineNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // Same per-stage restore as the other query nodes.
                    polylineNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
                }

                polylineNode.IsSelected = isSelected;
            }));

            return polylineNode;
        }

        /// <summary>
        /// Reads fluid flow query nodes from reader
        /// </summary>
        /// <param name="parents"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadFluidFlowQueryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel label;
            Entity cleanEntity;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            Entity origEntity;
            SubEntityList SubEntities;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            List<Point3D> verts = new List<Point3D>();
            // The start of this record has the same layout as a polyline query: common record,
            // point list, then three Int32 values.
            new LegacyEyeshotBinReader(reader).LoadPointList(verts);

            int resultMaterial = reader.ReadInt32();
            PolylineQueryNode.SampleType sampleGenerationLocation = (PolylineQueryNode.SampleType)reader.ReadInt32();
            int numSamples = reader.ReadInt32();

            // Flow-line settings come next. The integration method is an Int32 cast to
            // FlowLineQueryNode.IntegrationMethod, then a Boolean custom-step flag, then the step
            // size as a double. The double is read even when the flag is false, since it always
            // occupies the stream.
            FlowLineQueryNode.IntegrationMethod integration = (FlowLineQueryNode.IntegrationMethod)reader.ReadInt32();
            bool useCustomStepSize = reader.ReadBoolean();
            double customStepSize = reader.ReadDouble();

            FluidFlowQueryNode fluidNode = null;

            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // This node is created in project.RS3ModelGraph, while the polyline loader uses
                // cad_project.GeomGraph. The flow settings are passed in the order they were read.
                fluidNode = new FluidFlowQueryNode(UID,
                                                    Name,
                                                    verts,
                                                    sampleGenerationLocation,
                                                    numSamples,
                                                    integration,
                                                    useCustomStepSize,
                                                    customStepSize,
                                                    label,
                                                    project.RS3ModelGraph,
                                                    true);
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, fluidNode);
                CAD3DGraph.SetIsExternalDivided(fluidNode, isExternalDivided);
                #endregion
                fluidNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // Sentinel handling and the propertyData lookup match the other loaders.
                    fluidNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
                }

                fluidNode.IsSelected = isSelected;
            }));

            return fluidNode;
        }

        /// <summary>
        /// read stress ribbon query node
        /// </summary>
        /// <param name="parents"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadStressRibbonQueryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            LabelModel label;
            Entity cleanEntity;
            bool isExternalDivided;
            string Role;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            Entity origEntity;
            SubEntityList SubEntities;
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities);

            List<Point3D> verts = new List<Point3D>();
            // Same stream layout as the fluid flow loader: common record, points, three Int32
            // query values, then integration method, custom-step flag and step size.
            new LegacyEyeshotBinReader(reader).LoadPointList(verts);

            int resultMaterial = reader.ReadInt32();
            PolylineQueryNode.SampleType sampleGenerationLocation = (PolylineQueryNode.SampleType)reader.ReadInt32();
            int numSamples = reader.ReadInt32();

            // Read unconditionally in the same order as the fluid flow record, so the two formats
            // stay interchangeable at the byte level.
            FlowLineQueryNode.IntegrationMethod integration = (FlowLineQueryNode.IntegrationMethod)reader.ReadInt32();
            bool useCustomStepSize = reader.ReadBoolean();
            double customStepSize = reader.ReadDouble();

            StressRibbonQueryNode ribNode = null;

            // graphical node creation for new nodes are allowed on GUI context. This will solve the issue of getting invalid operation exception 
            // from Eyeshot graphical components.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Receives the same argument set as FluidFlowQueryNode, also in
                // project.RS3ModelGraph.
                ribNode = new StressRibbonQueryNode(UID,
                                                    Name,
                                                    verts,
                                                    sampleGenerationLocation,
                                                    numSamples,
                                                    integration,
                                                    useCustomStepSize,
                                                    customStepSize,
                                                    label,
                                                    project.RS3ModelGraph,
                                                    true
                    );
                #region Generated node level operations
                GeometryNode.SetEntityData(cleanEntity, ribNode);
                CAD3DGraph.SetIsExternalDivided(ribNode, isExternalDivided);
                #endregion
                ribNode.Role = Role;
                foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
                {
                    // Per-stage properties are restored after the entity link and divided flag.
                    ribNode.ApplyProperty(stages[appliedProp.Item1],
                        (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
                }

                ribNode.IsSelected = isSelected;
            }));

            return ribNode;
        }

        /// <summary>
        /// Reads a Boundary Application geometry node from reader
        /// Supports legacy formats as well
        /// </summary>
        /// <returns></returns>
        private LORRAVIA.CAD3DNode LoadBoundaryApplicationGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            EntityLevel AppliedOn;
            List<int> SubEntitiesIdx;

            LabelModel label;
            SubEntityList SubEntities;
            string Role;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            // Uses the boundary-application variant of the common reader. It also returns the
            // entity level the node applies to and the indices of the chosen sub-entities.
            LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities, out AppliedOn, out SubEntitiesIdx);


            BoundaryApplicationGeometryNode boundaryApplicationNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // SubEntities != null serves as the sub-structure flag, and the same test gates
                // BuildFromLegacy below. A record without sub-entities therefore gets neither the
                // structure nor the rebuild.
                boundaryApplicationNode = new BoundaryApplicationGeometryNode(UID,
                                                                               Name,
                                                                               origEntity,
                                                                               cleanEntity,
                                                                               AppliedOn,
                                                                               SubEntitiesIdx,
                                                                               label,
                                                                               cad_project.GeomGraph,
                                                                               SubEntities != null,
                                                                               true,
                                                                               null);
            }));

            // Only construction runs inside ExecOnGUI here. Entity linking, role, properties and
            // selection are set afterwards on the calling thread, which requires the node to exist
            // once ExecOnGUI returns.
            GeometryNode.SetEntityData(cleanEntity, boundaryApplicationNode);

            boundaryApplicationNode.Role = Role;
            foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
            {
                // Per-stage properties use the same sentinel rule: null for the sentinel,
                // otherwise a propertyData lookup.
                boundaryApplicationNode.ApplyProperty(stages[appliedProp.Item1],
                    (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
            }

            // Selection comes from the flag read with the boundary record.
            boundaryApplicationNode.IsSelected = isSelected;

            // Rebuilds from the legacy list only when one was read, matching the flag passed to
            // the constructor.
            if (SubEntities != null)
                boundaryApplicationNode.Sub.BuildFromLegacy(SubEntities);

            return boundaryApplicationNode;
        }

        /// <summary>
        /// Rebuilds a displacement node from a boundary-application record. It reads the same
        /// fields as LoadBoundaryApplicationGeometryNode and builds the node on the GUI thread with
        /// the entity level and sub-entity indices. It then links the entity and restores role,
        /// per-stage properties and selection on the calling thread, and never rebuilds
        /// sub-entities.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadDisplacementGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            Entity origEntity;
            Entity cleanEntity;
            EntityLevel AppliedOn;
            List<int> subEntitiesIdx;

            LabelModel label;
            string Role;
            bool isExternalDivided;
            List<Tuple<string, string>> appliedProperties;
            bool isSelected;
            SubEntityList SubEntities;
            LoadCommonBoundaryApplicationGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out SubEntities, out AppliedOn, out subEntitiesIdx);


            DisplacementGeometryNode displacementNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Gets the entity level and index list from the boundary record, but no
                // sub-structure flag.
                displacementNode = new DisplacementGeometryNode(UID,
                                                                               Name,
                                                                               origEntity,
                                                                               cleanEntity,
                                                                               AppliedOn,
                                                                               subEntitiesIdx,
                                                                               label,
                                                                               cad_project.GeomGraph,
                                                                               true);
            }));

            // Runs after ExecOnGUI on the calling thread, so it needs displacementNode to have
            // been assigned there.
            GeometryNode.SetEntityData(cleanEntity, displacementNode);

            displacementNode.Role = Role;
            foreach (Tuple<string, string> appliedProp in appliedProperties)// Applying properties from list...
            {
                // Each stage key maps through stages, and each property ID through propertyData
                // unless it is the sentinel.
                displacementNode.ApplyProperty(stages[appliedProp.Item1],
                    (appliedProp.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : this.propertyData[appliedProp.Item2]);
            }

            // Selection is restored from the stored flag as the last step before returning.
            displacementNode.IsSelected = isSelected;

            return displacementNode;
        }
    }
}
