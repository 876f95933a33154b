/*
 * Reads an RS3 project's model graph back from a serialized hierarchical document and turns each
 * stored node record into a graph node. ReadNode first lets the base reader try each record, then
 * dispatches on the node type string to a type-specific loader, or marks the record as skipped.
 * The loaders shown here read a common header, then their own fields, from the current node object
 * in the order the file stores them, so a change to the order of reads shifts every later read.
 * They build the node inside an ExecOnGUI callback and use it once that call returns. Version
 * metadata in the document decides which optional fields are present, and ReadBCPropagationMaps
 * rebuilds the boundary-condition lookup tables on the RS3 model graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Graphics;
using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.StageFactors;
using Tooler;
using System.Reflection;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Collections;
using System.Windows.Media.Media3D;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace RS3
{
    public partial class RS3NodeReader : NodeReader
    {
        /// <summary>
        /// The base project cast with `as`, so this is null when the project is not an RS3Project;
        /// most methods below dereference it without a check.
        /// </summary>
        public RS3Project rs3_project => this.project as RS3Project;
        /// <summary>
        /// Each entry pairs a node with two lists of UID strings; the list starts empty so entries
        /// can be added without a null check.
        /// </summary>
        protected List<Tuple<CAD3DNode, List<string>, List<string>>> meshParentsChildren = new List<Tuple<CAD3DNode, List<string>, List<string>>>();

        /// <summary>
        /// The project is handed to the base reader, and rs3_project depends on it being an
        /// RS3Project.
        /// </summary>
        public RS3NodeReader(Project project_) : base(project_)
        {
        }

        /// <summary>
        /// Builds user-facing warning text from the loaded graph, returning an empty string when
        /// there is no model graph or no open document.
        /// </summary>
        public string GetNotifyActionMsg()
        {
            if (this.rs3_project?.RS3ModelGraph == null || this._shDoc == null)
            {
                return "";
            }
            string msg = "";
            // A missing label comes back as NaN in the other readers here; NaN < 1.005 is false,
            // so files without the label never get the warning, while a label of 1.004 does.
            double version_label = this._shDoc.getVersionMetadata($"RS3_GEOMETRY_NODE_VERSION_LABEL");
            // The null-conditional yields null when getModelLeaves returns null, which the test
            // below guards against; OfType keeps only liner geometry leaves.
            IEnumerable<LinerGeometryNode> lgns = this.rs3_project.RS3ModelGraph.getModelLeaves()?.OfType<LinerGeometryNode>();
            if (version_label < 1.005 && lgns != null)
            {
                // Only older files with at least one jointed liner leaf that already has children
                // produce the warning.
                if (lgns.Any(n => n.HasJoint && n.Children.Any()))
                {
                    // Each warning line ends with a newline so that further lines can be
                    // concatenated onto msg.
                    msg += "<WARNING>It is strongly recommended to re-mesh this model in order to get updated interface elements." + Environment.NewLine;
                }
            }
            return msg;
        }


        /// <summary>
        /// The stream holds two count-prefixed tables: first model UID to analysis UID string
        /// pairs, then per analysis UID a count-prefixed list of entity pieces followed by a
        /// count-prefixed list of integers.
        /// </summary>
        protected override void ReadBCPropagationMaps()
        {
            // load bc persistence maps
            double version = this._shDoc.getVersionMetadata("rs3_bc_propagation");
            // Files whose rs3_bc_propagation version is missing (NaN) or below 1 have no mapping
            // section; returning early leaves the graph's lookup tables as they were.
            if (Double.IsNaN(version) || version < 1)
            {
                return;
            }
            // Even with a valid version the element may be absent, in which case nothing is
            // loaded.
            SerialHierarchicalObjectElement sxEleBCMapping = this._shRootObject.ReadObjectElement("bc_mapping_references");
            if (sxEleBCMapping == null)
            {
                return;
            }
            // The count is read before the table; a count of zero leaves imprinted_lookup empty
            // but still replaced.
            int imprinted_lookup_count = sxEleBCMapping.ReadInt32();
            // A fresh dictionary replaces any earlier table; the indexer assignment below means a
            // repeated model UID keeps only its last analysis UID.
            this.rs3_project.RS3ModelGraph.imprinted_lookup = new Dictionary<string, string>();
            for (int map_i = 0; map_i < imprinted_lookup_count; map_i++)
            {
                var modelUID = sxEleBCMapping.ReadString();
                var analysisUID = sxEleBCMapping.ReadString();
                this.rs3_project.RS3ModelGraph.imprinted_lookup[modelUID] = analysisUID;
            }

            int bc_lookup_count = sxEleBCMapping.ReadInt32();
            // The count is passed only as a capacity hint; entries that fail validation are not
            // added, so the final count can be smaller.
            this.rs3_project.RS3ModelGraph.bc_lookup = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>(bc_lookup_count);
            for (int entry_i = 0; entry_i < bc_lookup_count; entry_i++)
            {
                // Tracks whether every piece of this entry loaded; one null piece invalidates the
                // whole entry.
                bool allEntityPiecesValid = true;
                string analysisUID = sxEleBCMapping.ReadString();
                int analysis_piece_count = sxEleBCMapping.ReadInt32();
                List<EntityPiece> eps = new List<EntityPiece>(analysis_piece_count);
                for (int piece_i = 0; piece_i < analysis_piece_count; piece_i++)
                {
                    // A null result is not added to eps but clears allEntityPiecesValid.
                    EntityPiece ep = this.LoadEntityPiece(sxEleBCMapping, this._shDoc);
                    bool epValid = ep != null;
                    if (ep != null)
                    {
                        eps.Add(ep);
                    }
                    if (!epValid)
                    {
                        allEntityPiecesValid = false;
                    }
                }
                // The integer list is read even when the entry is already invalid, so the reader
                // stays aligned on the start of the next entry.
                int model_pieces_count = sxEleBCMapping.ReadInt32();
                List<int> bAscend = new List<int>(model_pieces_count);
                for (int model_piece_i = 0; model_piece_i < model_pieces_count; model_piece_i++)
                {
                    bAscend.Add(sxEleBCMapping.ReadInt32());
                }
                // An entry is stored only if all pieces loaded and both lists are non-empty; for
                // example 3 declared pieces with one null gives 2 in eps and a false flag, so the
                // entry is dropped. A repeated analysis UID overwrites the earlier entry.
                if (allEntityPiecesValid && eps.Any() && bAscend.Any())
                {
                    this.rs3_project.RS3ModelGraph.bc_lookup[analysisUID] = new Tuple<List<EntityPiece>, List<int>>(eps, bAscend);
                }
            }
        }

        /// <summary>
        /// Supplies a default root label when the caller gives none, then defers all header reading
        /// to the base reader.
        /// </summary>
        protected override void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            if (rootLabel == null)
            {
                // Without a label the base reader looks for the RS3 model graph root.
                rootLabel = "RS3_MODEL_GRAPH";
            }
            base.ReadHeader(stream, rootLabel, out log);
        }

        /// <summary>
        /// Returns true, with skipNode set for types that are read past without building a node,
        /// including unknown types.
        /// </summary>
        protected override bool ReadNode(string nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, GeometryNodesReadArgs readArgs)
        {
            // Out parameters start as empty lists and null, but the base call below assigns them
            // again.
            parents = new List<string>();
            children = new List<string>();
            newn = null;
            // The base reader handles the shared node types; when it accepts the record its result
            // is returned as is, after archiving the applied properties of a geometry node.
            if (base.ReadNode(nodeType, out newn, out skipNode, out parents, out children, readArgs))
            {
                if (newn != null && newn is GeometryNode entity)
                {
                    entity.AppliedProperties.Arxive();
                }
                return true;
            }
            // The base call may have set skipNode; it is reset so that only the cases below decide
            // skipping.
            skipNode = false;
            // Each case either builds a node through a loader, or sets skipNode with newn left
            // null so the caller passes over the record.
            switch (nodeType)
            {
                case "ImportEX3ExternalOperationNode":
                    // parse
                    newn = LoadImportEX3ExternalOperationNode(out parents, out children);
                    break;
                case "TunnelSequenceOperationNode":
                    // parse
                    newn = LoadTunnelSequenceOperationNode(out parents, out children);
                    break;
                case "TunnelSequenceGeometryNode":
                    // parse
                    newn = LoadTunnelSequenceGeometryNode(out parents, out children);
                    break;
                case "TunnelGeometryNode":
                    // parse
                    newn = LoadTunnelGeometryNode(out parents, out children);
                    break;
                case "DFNSetNode":
                    // parse
                    newn = LoadDFNSetNode(out parents, out children);
                    break;
                case "DFNGeometryNode":
                    // parse
                    newn = LoadDFNGeometryNode(out parents, out children);
                    break;
                case "DFNControlVolumeNode":
                    // parse
                    newn = LoadDFNControlVolumeNode(out parents, out children);
                    break;
                case "DFNOperationNode":
                    // parse
                    newn = LoadDFNOperationNode(out parents, out children);
                    break;
                case "EmbeddedImprintNode":
                    // parse
                    newn = LoadEmbeddedImprintedNode(out parents, out children);
                    break;
                case "BoreholeApplicationNode":
                    // parse
                    newn = this.LoadBoreholeApplicationNode(out parents, out children);
                    break;
                case "BoreholeNode":
                    // parse
                    newn = this.LoadBoreholeNode(out parents, out children);
                    break;
                case "PredividedExternalPieceNode":
                    newn = LoadPredividedExternalPieceNode(out parents, out children);
                    break;
                case "LoadOperationNode":
                    // parse
                    newn = LoadLoadOperationNode(ref parents, ref children);
                    break;
                case "LoadGeometryNode":
                    // parse
                    newn = LoadLoadGeometryNode(ref parents, ref children);
                    break;
                case "WP_LoadNode":
                    // parse
                    newn = LoadWP_LoadNode(out parents, out children);
                    break;
                case "WP_LoadOperationNode":
                    // parse
                    newn = LoadWP_LoadOperationNode(out parents, out children);
                    break;
                case "Slide3DResultNode":
                    // parse
                    newn = LoadSlide3DResultNode(out parents, out children);
                    break;
                case "SSRGeomNode":
                    // parse
                    newn = LoadSSRGeomNode(out parents, out children);
                    break;
                case "SSRExcludeGeomNode":
                    // parse
                    newn = LoadSSRExcludeGeomNode(out parents, out children);
                    break;
                case "DisplacementOperationNode":
                    // parse
                    newn = LoadDisplacementOperationNode(out parents, out children);
                    break;
                case "DisplacementGeometryNode":
                    // parse
                    newn = LoadDisplacementGeometryNode(out parents, out children);
                    break;
                case "GWBCOperationNode":
                    // parse
                    newn = LoadGWBCOperationNode(out parents, out children);
                    break;
                case "GWBCGeometryNode":
                    // parse
                    newn = LoadGWBCGeometryNode(out parents, out children);
                    break;
                case "WickDrainOperationNode":
                    // parse
                    newn = LoadWickDrainOperationNode(out parents, out children);
                    break;
                case "WickDrainGeometryNode":
                    // parse
                    newn = LoadWickDrainGeometryNode(out parents, out children);
                    break;
                case "DynamicBCOperationNode":
                    newn = LoadDynamicBCOperationNode(out parents, out children);
                    break;
                case "DynamicBCGeometryNode":
                    newn = LoadDynamicBCGeometryNode(out parents, out children);
                    break;
                case "PlaneQueryNode":
                    newn = LoadPlaneQueryNode(out parents, out children);
                    break;
                case "PolylineQueryNode":
                    newn = LoadPolylineQueryNode(out parents, out children);
                    break;
                case "EmbeddedLineQueryOperationNode":
                    // These two query types move the reader to the end of the node object before
                    // flagging the record as skipped.
                    this._shCurrentNodeObject.skipToEnd();
                    skipNode = true;
                    break;
                case "EmbeddedLineQueryGeometryNode":
                    this._shCurrentNodeObject.skipToEnd();
                    skipNode = true;
                    break;
                case "EmbeddedMultisurfaceLineQueryNode":
                    // parse
                    newn = LoadEmbeddedMultisurfaceLineQueryNode(out parents, out children);
                    break;
                case "FluidFlowQueryNode":
                    // parse
                    newn = LoadFluidFlowQueryNode(out parents, out children);
                    break;
                case "StressRibbonQueryNode":
                    // parse
                    newn = LoadStressRibbonQueryNode(out parents, out children);
                    break;
                case "LinerContourOperationNode":
                    skipNode = true;
                    break;
                case "MultiLinerContourOperationNode":
                    skipNode = true;
                    break;
                case "LinerContourGeometryNode":
                    skipNode = true;
                    break;
                case "MultiLinerContourGeometryNode":
                    skipNode = true;
                    break;
                case "JointContourOperationNode":
                    skipNode = true;
                    break;
                case "MultiJointContourOperationNode":
                    skipNode = true;
                    break;
                case "JointContourGeometryNode":
                    skipNode = true;
                    break;
                case "MultiJointContourGeometryNode":
                    skipNode = true;
                    break;
                case "LinerOperationNode":
                    newn = this.LoadLinerOperationNode(out parents, out children);
                    break;
                case "LinerGeometryNode":
                    newn = this.LoadLinerGeometryNode(out parents, out children);
                    break;
                case "UserFrameNode":
                    newn = this.LoadDefinedCoordinatesNode(out parents, out children);
                    break;
                case "ClusterCoordinatesNode":
                    newn = this.LoadClusterCoordinateNode(out parents, out children);
                    break;
                case "IsosurfaceNode":
                    newn = this.LoadIsosurfaceNode(out parents, out children);
                    // An isosurface that cannot be built is treated as a skipped record rather
                    // than as a null node.
                    if (newn == null)
                    {
                        skipNode = true;
                    }
                    break;
                case "DischargeSectionQueryOperationNode":
                    skipNode = true;
                    break;
                case "DischargeSectionQueryGeometryNode":
                    skipNode = true;
                    break;
                case "YieldedElementSet":
                    // parse
                    newn = LoadYieldedElementSet(out parents, out children);
                    break;
                case "ExteriorQueryNode":
                    // parse
                    newn = LoadExteriorQueryNode(out parents, out children);
                    break;
                case "ExcavationQueryNode":
                    // parse
                    newn = LoadExcavationQueryNode(out parents, out children);
                    break;
                case "ModelFacetQueryOperationNode":
                    // parse
                    newn = this.LoadModelFacetQueryOperationNode(out parents, out children);
                    break;
                case "ModelFacetQueryNode":
                    // parse
                    newn = this.LoadModelFacetQueryNode(out parents, out children);
                    break;
                case "DisplacementVectorsOperationNode":
                    newn = this.LoadDisplacementVectorsOperationNode(out parents, out children);
                    break;
                case "DisplacementVectorsNode":
                    newn = this.LoadDisplacementVectorsNode(out parents, out children);
                    break;
                case "DeformationOperationNode":
                    newn = this.LoadDeformationOperationNode(out parents, out children);
                    break;
                case "DeformationNode":
                    newn = this.LoadDeformationNode(out parents, out children);
                    break;
                case "DischargeVelocityOperationNode":
                    // parse
                    newn = LoadDischargeVelocityOperationNode(ref skipNode, out parents, out children);
                    break;
                case "DischargeVelocityNode":
                    // parse
                    newn = LoadDischargeVelocityNode(ref skipNode, out parents, out children);
                    break;
                case "BoltContourOperationNode":
                case "MultiBoltContourOperationNode":
                    skipNode = true;
                    break;
                case "BoltContourGeometryNode":
                case "MultiBoltContourGeometryNode":
                    skipNode = true;
                    break;
                case "BoltOperationNode":
                    // parse
                    newn = LoadBoltOperationNode(out parents, out children);
                    break;
                case "BoltGeometryNode":
                    // parse
                    newn = LoadBoltGeometryNode(out parents, out children);
                    break;
                case "BFPContourOperationNode":
                case "MultiBFPContourOperationNode":
                    skipNode = true;
                    break;
                case "MultiBFPContourGeometryNode":
                case "BFPContourGeometryNode":
                    skipNode = true;
                    break;
                case "PFPOperationNode":
                    // parse
                    newn = LoadPFPOperationNode(out parents, out children);
                    break;
                case "PFPGeometryNode":
                    // parse
                    newn = LoadPFPGeometryNode(out parents, out children);
                    break;
                case "BeamOperationNode":
                    // parse
                    newn = LoadBeamOperationNode(out parents, out children);
                    break;
                case "BeamGeometryNode":
                    // parse
                    newn = LoadBeamGeometryNode(out parents, out children);
                    break;
                case "PWPInterpolationSurfaceOperationNode":
                    // parse
                    newn = LoadPWPInterpolationSurfaceOperationNode(out parents, out children);
                    break;
                case "PWPInterpolationSurfaceGeometryNode":
                    // parse
                    newn = LoadPWPInterpolationSurfaceGeometryNode(out parents, out children);
                    break;
                case "DischargeSectionOperationNode":
                    // parse
                    newn = LoadDischargeSectionOperationNode(out parents, out children);
                    break;
                case "DischargeSectionGeometryNode":
                    // parse
                    newn = LoadDischargeSectionNode(out parents, out children);
                    break;
                case "DischargeSectionOnBoundaryOperationNode":
                    newn = LoadDischargeSectionOnBoundaryOperationNode(out parents, out children);
                    break;
                case "DischargeSectionOnBoundaryGeometryNode":
                    newn = LoadDischargeSectionOnBoundaryGeometryNode(out parents, out children);
                    break;
                case "MeshRefinementNode":
                    newn = LoadMeshRefinementNode(out parents, out children);
                    break;
                case "MeshGeometryNode":
                case "MeshOperationNode":
                case "MeshOperationNode2017":
                    skipNode = true;
                    break;
                case "MeshQualityGeometryNode":
                case "MeshQualityOperationNode":
                    // Mesh quality records are always skipped; the version check only adjusts the
                    // expected node count.
                    double mqn_version = this._shDoc.getVersionMetadata($"RS3_GEOMETRY_NODE_VERSION_LABEL");
                    if (double.IsNaN(mqn_version) || mqn_version < 1)
                    {
                        // A missing label (NaN) or one below 1 adds one to numNodes; a label of 1
                        // or higher leaves it unchanged.
                        readArgs.numNodes++;  // added 2 kinds of mesh quality node - 1 more node than 2017 version
                    }
                    skipNode = true;
                    break;
                case "AnisotropicSurfaceOperationNode":
                    // parse
                    newn = LoadAnisotropicSurfaceOperationNode(out parents, out children);
                    break;
                case "AnisotropicSurfaceGeometryNode":
                    // parse
                    newn = LoadAnisotropicSurfaceGeometryNode(out parents, out children);
                    break;
                case "AnisotropicSurfaceByLocationNode":
                    // parse
                    newn = LoadAnisotropicSurfaceByLocationNode(out parents, out children);
                    break;
                case "JointSurfaceGeometryNode":
                    newn = LoadJointSurfaceGeometryNode(out parents, out children);
                    break;
                case "JointSurfaceOperationNode":
                    newn = LoadJointSurfaceOperationNode(out parents, out children);
                    break;


                case "RegionOfInterestNode":
                    // parse
                    newn = LoadRegionOfInterestNode(out parents, out children);
                    break;
                case "ContourPlaneNode":
                    // parse
                    newn = LoadContourPlaneNode(out parents, out children);
                    break;
                case "PlasticIncludeRegionNode":
                case "PlasticExcludeRegionNode":
                    // Both plastic region types are resolved by reflection: the type name read
                    // from the file is joined to the namespace of PlasticIncludeRegionNode, so
                    // "PlasticExcludeRegionNode" maps to the sibling type in that namespace.
                    Assembly asm = Assembly.GetAssembly(typeof(PlasticIncludeRegionNode));
                    string nspae = typeof(PlasticIncludeRegionNode).Namespace;
                    Type T = asm.GetType(nspae + "." + nodeType);
                    newn = LoadPlasticRegionNode(T, out parents, out children);

                    break;


                case "HigherOrderElementsRegion":
                    newn = LoadHigherOrderRegionNode(out parents, out children);
                    break;
                case "ImportedBoltGeometryNode":
                    // Imported bolt geometry is given the project's bolt property library while it
                    // is loaded.
                    newn = LoadImportedBoltGeometryNode(ref parents, ref children, this.rs3_project.BoltPropsLibrary);
                    break;
                case "BlockModelNode":
                    skipNode = true;
                    break;
                // An unrecognised type gives no node and sets skipNode, and the method still
                // returns true.
                default:
                    {
                        // unkown node type!
                        skipNode = true;
                        break;
                    }
            }
            // Every geometry node built by the switch has its applied properties archived, as in
            // the base branch above.
            if (newn != null && newn is GeometryNode node)
            {
                node.AppliedProperties.Arxive();
            }
            // Once the base reader has declined the record this method always reports true, and
            // skipNode tells the caller whether a node was built.
            return true;
        }

        /// <summary>
        /// Reads the common node header, builds the import operation on the GUI thread, adjusts its
        /// role, and reads its id map only when the project has no archive.
        /// </summary>
        private CAD3DNode LoadImportEX3ExternalOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            ImportEX3ExternalOperation n = null;
            // n is assigned inside the callback and is used straight after ExecOnGUI returns.
            this.project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new ImportEX3ExternalOperation(UID, Name, cad_project.GeomGraph);
            }));
            // A stored construction role is changed to the operation role; any other role is kept
            // as read.
            if (Role == CAD3DGraph.CONSTRUCTION_ROLE)
            {
                Role = CAD3DGraph.OPERATION_ROLE;
            }
            n.Role = Role;
            // The id map is read from the current node object only when the project has no
            // archive; otherwise those reads are not done here.
            if (!CAD3DProjectExtension.ArchiveExists(this.project))
            {
                n.ReadFid2Uidx(this._shCurrentNodeObject, this._shDoc);
            }
            return n;
        }

        /// <summary>
        /// Reads the common geometry header and builds a Slide3D result node on the GUI thread,
        /// then restores its stage-by-stage properties and selection state.
        /// </summary>
        private CAD3DNode LoadSlide3DResultNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExtDivided,
                out List<Tuple<string, string>> appliedProperties, out bool geomNodeSelected, out SubEntityList explodedGeometry);

            Slide3DResultNode n = null;
            this.project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The node is built from both the original and the clean entity read from the
                // file, with the stored label.
                n = new Slide3DResultNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, false, true);

                // Links the clean entity back to its node before properties are applied.
                GeometryNode.SetEntityData(cleanEntity, n);
                n.Role = Role;

                foreach (Tuple<string, string> p in appliedProperties)
                {
                    // Each pair holds a stage key and a property key, and both are looked up in
                    // the reader's stage and property tables.
                    n.ApplyProperty(this.stages[p.Item1], this.propertyData[p.Item2]);
                }

                n.IsSelected = geomNodeSelected;
            }));

            return n;
        }

        /// <summary>
        /// Reads a study region geometry node; files whose geometry node version is above 1.003
        /// also store style fields and box parameters right after the common header.
        /// </summary>
        private CAD3DNode LoadSSRGeomNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExtDivided,
                out List<Tuple<string, string>> appliedProperties, out bool geomNodeSelected, out SubEntityList explodedGeometry);

            int pattern = 0;
            float lineweight = 0f;
            byte alpha = 0;
            byte r = 0;
            byte g = 0;
            byte b = 0;
            PrimitiveBoxParameters param = null;

            double version = this._shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            // NaN becomes -1 so that files without the label take the older layout; for example
            // 1.003 reads no style data while 1.004 does.
            version = Double.IsNaN(version) ? -1 : version;
            bool interpreted_version_2 = version > 1.003;
            if (version > 1.003)
            {
                // The style fields must be read here, before the node is built, because they
                // follow the common header in the stream.
                this.LoadCommonStudyRegionData(out pattern, out lineweight, out alpha, out r, out g, out b, out param);
            }

            SSRGeomNode n = null;
            this.project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new SSRGeomNode(UID, Name, origEntity, cleanEntity, null, cad_project.GeomGraph, true, null);
                GeometryNode.SetEntityData(cleanEntity, n);
                CAD3DGraph.SetIsExternalDivided(n, isExtDivided);
                n.Role = Role;

                foreach (Tuple<string, string> p in appliedProperties)
                {
                    // A property key equal to the fixed marker string is applied as a null
                    // property, so a stage can carry an explicit empty assignment instead of
                    // failing the lookup.
                    n.ApplyProperty(this.stages[p.Item1], p.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[p.Item2]);
                }

                n.IsSelected = geomNodeSelected;
            }));
            // Style values are assigned outside the GUI callback and only for newer files; older
            // files keep the defaults set by the constructor.
            if (interpreted_version_2)
            {
                n.Pattern = (StipplePattern)pattern;
                n.LineWeight = lineweight;
                // FromArgb takes alpha first, matching the read order alpha, red, green, blue.
                n.Colour = System.Windows.Media.Color.FromArgb(alpha, r, g, b);
                n.Params = param;
            }

            return n;
        }

        /// <summary>
        /// Same layout and version rule as LoadSSRGeomNode, building an exclusion region instead.
        /// </summary>
        private CAD3DNode LoadSSRExcludeGeomNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExtDivided,
                out List<Tuple<string, string>> appliedProperties, out bool geomNodeSelected, out SubEntityList explodedGeometry);

            int pattern = 0;
            float lineweight = 0f;
            byte alpha = 0;
            byte r = 0;
            byte g = 0;
            byte b = 0;
            PrimitiveBoxParameters param = null;

            double version = this._shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            version = Double.IsNaN(version) ? -1 : version;
            bool interpreted_version_2 = version > 1.003;
            // For a label of 1.003 or lower, or none, no style data is read and the node keeps its
            // constructor defaults.
            if (version > 1.003)
            {
                this.LoadCommonStudyRegionData(out pattern, out lineweight, out alpha, out r, out g, out b, out param);
            }
            SSRExcludeGeomNode n = null;
            this.project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new SSRExcludeGeomNode(UID, Name, origEntity, cleanEntity, null, cad_project.GeomGraph, true, null);
                GeometryNode.SetEntityData(cleanEntity, n);
                CAD3DGraph.SetIsExternalDivided(n, isExtDivided);
                n.Role = Role;

                foreach (Tuple<string, string> p in appliedProperties)
                {
                    n.ApplyProperty(this.stages[p.Item1], p.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[p.Item2]);
                }

                n.IsSelected = geomNodeSelected;
            }));
            if (interpreted_version_2)
            {
                n.Pattern = (StipplePattern)pattern;
                n.LineWeight = lineweight;
                n.Colour = System.Windows.Media.Color.FromArgb(alpha, r, g, b);
                n.Params = param;
            }

            return n;
        }

        /// <summary>
        /// Reads a plastic include or exclude region whose concrete type T was resolved by the
        /// caller; the third header string is the node's role.
        /// </summary>
        private GeometryNode LoadPlasticRegionNode(System.Type T, out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string NodeType, out parents, out children,
                out _, out Entity mesh, out _, out _, out _, out _, out _);

            // Style data is read unconditionally here, and LoadCommonStudyRegionData itself
            // decides whether box parameters follow.
            LoadCommonStudyRegionData(out int pattern, out float lineweight, out byte alpha, out byte r, out byte g, out byte b, out PrimitiveBoxParameters param);

            // The except flag and the count-prefixed list of associated IDs are read before the
            // role check, so the stream is fully read even when null is returned.
            bool isExcept = this._shCurrentNodeObject.ReadBoolean();
            int nAssociatedIDs = this._shCurrentNodeObject.ReadInt32();
            List<string> associatedIDs = new List<string>(nAssociatedIDs);
            for (int i = 0; i < nAssociatedIDs; i++)
            {
                string id = this._shCurrentNodeObject.ReadString();
                associatedIDs.Add(id);
            }

            // Records whose role is not a plastic role produce no node.
            if (!RS3ModelGraph.IsPlasticRole(NodeType))
            {
                return null;
            }

            GeometryNode n = null;
            this.project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Only a constructor with exactly the parameters (string, string, Entity,
                // RS3ModelGraph, bool) is accepted; if none exists n stays null.
                ConstructorInfo ci = T.GetConstructor(new Type[] { typeof(System.String), typeof(System.String), typeof(Entity), typeof(RS3ModelGraph), typeof(bool) });
                if (ci == null)
                {
                    return;
                }
                n = ci.Invoke(new object[] { UID, Name, mesh, this.rs3_project.RS3ModelGraph, isExcept }) as GeometryNode;
            }));

            // Null is also returned when construction failed or the instance is not a
            // PlasticRegionNode.
            if (!(n is PlasticRegionNode pn))
            {
                return null;
            }

            pn.Pattern = (StipplePattern)pattern;
            pn.LineWeight = lineweight;
            pn.Colour = System.Windows.Media.Color.FromArgb(alpha, r, g, b);

            // Associated IDs are added in the order they were stored.
            foreach (string linerID in associatedIDs)
            {
                pn.AddAssociatedNodeID(linerID);
            }

            pn.Params = param;

            return n;
        }

        /// <summary>
        /// Reads a higher-order element region: the common header, the study region style data,
        /// then a node built on the GUI thread with the mesh entity.
        /// </summary>
        private GeometryNode LoadHigherOrderRegionNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string _, out parents, out children,
                out _, out Entity mesh, out _, out _, out _, out _, out _);

            LoadCommonStudyRegionData(out int pattern, out float lineweight, out byte alpha, out byte r, out byte g, out byte b, out PrimitiveBoxParameters param);


            HigherOrderElementsRegionNode n = null;
            this.project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The graph is cast with `as`, so the constructor gets null if the project graph
                // is not an RS3ModelGraph.
                n = new HigherOrderElementsRegionNode(UID, Name, mesh, cad_project.GeomGraph as RS3ModelGraph);
            }));
            n.Pattern = (StipplePattern)pattern;
            n.LineWeight = lineweight;
            n.Colour = System.Windows.Media.Color.FromArgb(alpha, r, g, b);

            n.Params = param;

            return n;
        }

        /// <summary>
        /// Reads study region style in a fixed order: an int pattern, a float line weight, then
        /// alpha, red, green and blue bytes; box parameters follow only for geometry node versions
        /// above 1.003.
        /// </summary>
        protected void LoadCommonStudyRegionData(out int pattern, out float lineweight, out byte alpha, out byte r, out byte g, out byte b, out PrimitiveBoxParameters param)
        {
            pattern = this._shCurrentNodeObject.ReadInt32();
            lineweight = this._shCurrentNodeObject.ReadSingle();
            alpha = this._shCurrentNodeObject.ReadByte();
            r = this._shCurrentNodeObject.ReadByte();
            g = this._shCurrentNodeObject.ReadByte();
            b = this._shCurrentNodeObject.ReadByte();
            param = null;

            double version = this._shDoc.getVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL");
            version = Double.IsNaN(version) ? -1 : version;
            if (version > 1.003)
            {
                // The next object is read whatever its label; a null element or the fixed marker
                // label means no box parameters, leaving param null.
                SerialHierarchicalObjectElement paramObj = this._shCurrentNodeObject.ReadObjectElement(null);
                if (paramObj != null && paramObj.Label != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                {
                    param = new PrimitiveBoxParameters();
                    param.fromSerialObject(paramObj, this._shDoc);
                }
            }
        }

        /// <summary>
        /// Reads a mesh node header from xNode: UID, name and role strings, then a count-prefixed
        /// list of parent UIDs and a count-prefixed list of child UIDs; a count of zero gives an
        /// empty list.
        /// </summary>
        protected void LoadCommonMeshNodeData(SerialHierarchicalDocumentWithMetadata xDoc, SerialHierarchicalObjectElement xNode, out string uID, out string name, out string role,
                                        out List<string> parents, out List<string> children)
        {
            uID = xNode.ReadString();
            name = xNode.ReadString();
            role = xNode.ReadString();
            int parents_count = xNode.ReadInt32();
            parents = new List<string>(parents_count);
            for (int parent_i = 0; parent_i < parents_count; parent_i++)
            {
                parents.Add(xNode.ReadString());
            }
            int children_count = xNode.ReadInt32();
            children = new List<string>(children_count);
            for (int child_i = 0; child_i < children_count; child_i++)
            {
                children.Add(xNode.ReadString());
            }
        }

        /// <summary>
        /// Rebuilds a mesh geometry node: the mesh header, a selection flag, the stored entities,
        /// then the mesher state, with the mesher class chosen by the mesher file version.
        /// </summary>
        private CAD3DNode LoadMeshGeometryNode(SerialHierarchicalDocumentWithMetadata xDoc, SerialHierarchicalObjectElement xNode, out List<string> parents, out List<string> children, out string log)
        {
            log = "";
            this.LoadCommonMeshNodeData(xDoc, xNode, out string UID, out string Name, out string Role,
                out parents, out children);
            // The flag is read to move the stream past it, even though its value is replaced next.
            bool isSelected = xNode.ReadBoolean();
            isSelected = false; //MeshGeometryNodes should never be selected on import (they are selected for a second in the constructor)
            EyeshotBinReader rdr = new EyeshotBinReader(xDoc, xNode);
            rdr.LoadElements();

            // MESHER3D_FILE_VERSION decides the mesher class: 3 or above builds TetMesh2019, below
            // 3 builds TetMesh2017.
            double fl_ver = xDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            MeshSettings settings = this.rs3_project.MeshSetting;
            Mesher3D msh = null;
            // A mesher is built only when the project's mesh settings are tetrahedral and the
            // version metadata is present.
            if (settings.IsTetMesh() && !double.IsNaN(fl_ver))
            {
                if (fl_ver >= 3)
                {
                    msh = new RS3.TetMesh2019(this.rs3_project, this.rs3_project, ((ICAD3DProject)this.rs3_project).GeomGraph, settings);
                }
                else
                {
                    msh = new RS3.TetMesh2017(this.rs3_project, this.rs3_project, ((ICAD3DProject)this.rs3_project).GeomGraph, settings);
                }
            }
            if (msh == null)
            {
                // Non-tetrahedral settings or a missing mesher version leave msh null and end the
                // load with this exception.
                throw new NullReferenceException("Could not construct msh object");
            }
            // The mesher reads its own state from the same node object, after the entities read by
            // rdr.
            msh.fromSerialObject(xNode, xDoc);
            CAD3DNode mg = new MeshGeometryNode(UID, Name, msh, null, this.rs3_project);
            mg.Role = Role;
            ((GeometryNode)mg).IsSelected = isSelected;
            // A version of 3 or above always built a TetMesh2019 above, so the log comes from that
            // mesher; older files return an empty log.
            log = fl_ver >= 3 ? (msh as TetMesh2019)?.Log : "";
            return mg;
        }
    }
}
