/*
 * Serializes a project's geometry graph into a hierarchical binary document, node by node, and
 * writes the mesh nodes into a separate document of their own. WriteBody walks the graph on the
 * GUI thread and skips the three mesh labels. For each other node it opens one named object under
 * the root object and points the inherited _shCurrentNodeObject at it while WriteNode runs.
 * WriteNode lets the base writer try first, then dispatches on the node's file label to a Create
 * method that appends that kind's fields, mostly after a prefix from CreateCommonNodeData,
 * CreateCommonGeometryNodeData, CreatePropertyApplicatorNode or
 * CreateBoundaryApplicationGeometryNode. Each list is written as its count followed by its items,
 * so the order of the write calls is the record layout. SaveMeshNodes uses its own document and
 * root object rather than the shared fields, and writes the mesh-labelled nodes that the
 * constructor counted.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using DFN3DModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Tooler;
namespace RS3
{
    /// <summary>
    /// Adds the node kinds of this model graph to the base NodeWriter. The base class supplies the
    /// shared document state (_shDoc, _shRootObject, _shCurrentNodeObject) and the common prefix
    /// writers that every Create method here builds on.
    /// </summary>
    public class RS3NodeWriter : LORRAVIA.NodeWriter
    {
                public const string RS3_MODEL_GRAPH_FILE_VERSION_LABEL = "RS3_MODEL_GRAPH_FILE_VERSION";
                public const double RS3_MODEL_GRAPH_FILE_VERSION = 2.008;

        /// <summary>
        /// Root label passed to WriteHeaderWithRootLabel when the graph document's header is
        /// written.
        /// </summary>
        public const string RS3_MODEL_GRAPH_FILE_ROOT_LABEL = "RS3_MODEL_GRAPH";

        /// <summary>
        /// Number of mesh-labelled nodes found in GeomGraph at construction. SaveMeshNodes writes
        /// it as the leading count of the mesh document, so nodes added to the graph after this
        /// writer is built are not reflected in it.
        /// </summary>
        int numMeshNodes;

        /// <summary>
        /// Name of the nested object that holds a region-of-interest node's field points when it
        /// has any. When it has none, the null sentinel string is used as the name instead.
        /// </summary>
        private const string FIELD_POINTS_LABEL = "Field Points";

        /// <summary>
        /// Splits the graph's nodes into two counters by file label: mesh nodes into numMeshNodes,
        /// everything else into the inherited numGeomNodes. For example, three nodes labelled
        /// MeshGeometryNode, MeshOperationNode and DFNSetNode give numMeshNodes 2 and numGeomNodes
        /// 1.
        /// </summary>
        public RS3NodeWriter(LORRAVIA.Project project_) : base(project_)
        {
            numGeomNodes = 0;
            numMeshNodes = 0;
            foreach (LORRAVIA.CAD3DNode n in project.GeomGraph.Nodes)
            {
                // These are the same three labels that WriteBody skips and SaveMeshNodes writes,
                // so each node lands in exactly one counter. A new mesh label would have to be
                // added to all three places to keep the counts consistent.
                if (n.FileLabel == "MeshGeometryNode" || n.FileLabel == "MeshOperationNode" || n.FileLabel == "MeshOperationNode2017")
                    numMeshNodes++;
                else
                    numGeomNodes++;
            }

        }

        /// <summary>
        /// The root label is written first through the base helper. The geometry node version
        /// metadata is then added to _shDoc, after that base call.
        /// </summary>
        protected override void WriteHeader(System.IO.Stream output_stream)
        {
            base.WriteHeaderWithRootLabel(output_stream, RS3_MODEL_GRAPH_FILE_ROOT_LABEL);
            _shDoc.addVersionMetadata("RS3_GEOMETRY_NODE_VERSION_LABEL", 1.006, "F3");
        }

        /// <summary>
        /// Writes two lookup tables from the RS3 model graph into one object named
        /// bc_mapping_references. The first is the imprint lookup: its count, then key and value
        /// pairs. The second is the BC lookup: for each key, a piece count with three fields per
        /// piece, then an index count with the indices. For example, a BC entry with 2 pieces and 3
        /// indices writes the key, 2, six piece values, 3 and three ints.
        /// </summary>
        protected override void WriteBCPropagationMaps()
        {
            _shDoc.addVersionMetadata("rs3_bc_propagation", 1.0, "F3");

            LORRAVIA.SerialHierarchicalObjectElement lookup = _shRootObject.beginWriteNewObject("bc_mapping_references");

            // The project must be an RS3Project here. The as-cast yields null otherwise, and the
            // lookup access on the next line then fails.
            var rs3project = project as RS3Project;
            var imprint_lookup = rs3project.RS3ModelGraph.imprinted_lookup;
            lookup.Write(imprint_lookup.Count);
            foreach (var map in imprint_lookup)
            {
                lookup.Write(map.Key);
                lookup.Write(map.Value);
            }
            var bc_map = rs3project.RS3ModelGraph.bc_lookup;
            lookup.Write(bc_map.Count);
            foreach (var map in bc_map)
            {
                lookup.Write(map.Key);

                var pieces = map.Value.Item1;
                var indices = map.Value.Item2;

                lookup.Write(pieces.Count);
                foreach (var piece in pieces)
                {
                    // If the piece has no view-independent node, or that node has no UID, an empty
                    // string is written. Each piece record therefore stays at three values (ID,
                    // level, RefID).
                    var id = piece?.ViewIndependentNode?.UID;
                    if (id == null)
                        id = "";
                    lookup.Write(id);
                    // The entity level enum is stored as its int value.
                    lookup.Write((int)piece.EntityLevel);
                    lookup.Write(piece.RefID);
                }

                lookup.Write(indices.Count);
                foreach (var idx in indices)
                {
                    lookup.Write(idx);
                }
            
            }
            // Closes bc_mapping_references. Every write in this method between the begin and this
            // end belongs to that object.
            _shRootObject.endWriteNewObject();
        }

        /// <summary>
        /// If the base writer recognises nodeType it has already written the node, and the method
        /// returns true at once. Otherwise the label selects a Create method that appends to the
        /// object WriteBody opened. A label with no case writes nothing more, yet the method still
        /// returns true for any non-null node. Each case casts with as, so a node whose runtime
        /// type does not match its label reaches its Create method as null.
        /// </summary>
        protected override bool WriteNode(string nodeType, LORRAVIA.CAD3DNode node)
        {
            if (base.WriteNode(nodeType, node))
                return true;

            switch (nodeType)
            {
                // The ImportEX3 operation is written through the fid-mapped DivideAllOperationNode
                // path, so its record has the same layout as that base operation.
                case "ImportEX3ExternalOperationNode":
                    CreateImportEX3ExternalOperationNode(node as ImportEX3ExternalOperation);
                    break;
                case "TunnelSequenceOperationNode":
                    TunnelSequenceOperationNode sequenceOpNode = node as TunnelSequenceOperationNode;

                    CreateTunnelSequenceOperationNode(sequenceOpNode);
                    break;
                case "TunnelGeometryNode":
                    TunnelGeometryNode tunnelGeomNode = node as TunnelGeometryNode;
                    CreateTunnelGeometryNode(tunnelGeomNode);
                    break;
                case "TunnelSequenceGeometryNode":
                    TunnelSequenceNode sequenceGeomNode = node as TunnelSequenceNode;
                    CreateTunnelSequenceGeometryNode(sequenceGeomNode);
                    break;
                case "DFNSetNode":
                    CreateDFNSetNode(node as DFNSetNode);
                    break;
                case "DFNGeometryNode":
                    CreateDFNGeometryNode(node as DFNGeometryNode);
                    break;
                case "DFNControlVolumeNode":
                    CreateDFNControlVolumeNode(node as DFNControlVolumeNode);
                    break;
                case "DFNOperationNode":
                    CreateDFNOperationNode(node as DFNOperationNode);
                    break;
                case "EmbeddedImprintNode":
                    LORRAVIA.EmbeddedImprintNode inNode = node as LORRAVIA.EmbeddedImprintNode;
                    CreateEmbeddedImprintedNode(inNode);
                    break;

                case "BoreholeApplicationNode":
                    LORRAVIA.BoreholeApplicationNode baNode = node as LORRAVIA.BoreholeApplicationNode;
                    CreateBoreholeApplicationNode(baNode);
                    break;
                case "BoreholeNode":
                    LORRAVIA.BoreholeNode bNode = node as LORRAVIA.BoreholeNode;
                    CreateBoreholeNode(bNode);
                    break;
                case "WP_LoadNode":
                    LORRAVIA.WP_LoadNode WpNode = node as LORRAVIA.WP_LoadNode;
                    CreateWP_LoadNode(WpNode);
                    break;
                case "PWPPointSetNode":
                    LORRAVIA.PWPPointSetNode psNode = node as LORRAVIA.PWPPointSetNode;
                    CreatePWPPointSetNode(psNode);
                    break;
                case "WP_LoadOperationNode":
                    LORRAVIA.WP_LoadOperationNode WpOpNode = node as LORRAVIA.WP_LoadOperationNode;
                    CreateWP_LoadOperationNode(WpOpNode);
                    break;
                case "DisplacementOperationNode":
                    LORRAVIA.DisplacementOperationNode dmoNode = node as LORRAVIA.DisplacementOperationNode;
                    CreateDisplacementOperationNode(dmoNode);
                    break;
                case "DisplacementGeometryNode":
                    LORRAVIA.DisplacementGeometryNode dmNode = node as LORRAVIA.DisplacementGeometryNode;
                    CreateDisplacementGeometryNode(dmNode);
                    break;
                case "GWBCOperationNode":
                    GWBCOperationNode gwbcoNode = node as GWBCOperationNode;
                    CreateGWBCOperationNode(gwbcoNode);
                    break;
                case "GWBCGeometryNode":
                    GWBCGeometryNode gwbcNode = node as GWBCGeometryNode;
                    CreateGWBCGeometryNode(gwbcNode);
                    break;
                case "DynamicBCOperationNode":
                    DynamicBCOperationNode dynbcoNode = node as DynamicBCOperationNode;
                    CreateDynamicBCOperationNode(dynbcoNode);
                    break;
                case "DynamicBCGeometryNode":
                    DynamicBCGeometryNode dynbcNode = node as DynamicBCGeometryNode;
                    CreateDynamicBCGeometryNode(dynbcNode);
                    break;
                case "WickDrainOperationNode":
                    WickDrainOperationNode wdoNode = node as WickDrainOperationNode;
                    CreateWickDrainOperationNode(wdoNode);
                    break;
                case "WickDrainGeometryNode":
                    WickDrainGeometryNode wdNode = node as WickDrainGeometryNode;
                    CreateWickDrainGeometryNode(wdNode);
                    break;
                case "Slide3DResultNode":
                    LORRAVIA.Slide3DResultNode ssrNode = node as LORRAVIA.Slide3DResultNode;
                    CreateSlide3DResultNode(ssrNode);
                    break;
                // Three study-region labels share one writer, so their records differ only in the
                // label that names the enclosing object.
                case "SSRExcludeGeomNode":
                case "SSRGeomNode":
                case "HigherOrderElementsRegion":
                    CreateStudyRegionNode(node as IStudyRegionNode);
                    break;

                case "PlaneQueryNode":
                    LORRAVIA.PlaneQueryNode pqNode = node as LORRAVIA.PlaneQueryNode;
                    CreatePlaneQueryNode(pqNode);
                    break;
                case "PolylineQueryNode":
                    LORRAVIA.PolylineQueryNode plNode = node as LORRAVIA.PolylineQueryNode;
                    CreatePolylineQueryNode(plNode);
                    break;
            
                case "EmbeddedMultisurfaceLineQueryNode":
                    EmbeddedMultisurfaceLineQueryNode embMultiPLNode = node as EmbeddedMultisurfaceLineQueryNode;
                    CreateEmbeddedMultisurfaceLineQueryNode(embMultiPLNode);
                    break;

                case "FluidFlowQueryNode":
                    FluidFlowQueryNode ffqNode = node as FluidFlowQueryNode;
                    CreateFluidFlowQueryNode(ffqNode);
                    break;
                case "StressRibbonQueryNode":
                    LORRAVIA.StressRibbonQueryNode srqNode = node as LORRAVIA.StressRibbonQueryNode;
                    CreateStressRibbonQueryNode(srqNode);
                    break;

                case "LinerOperationNode":
                    LORRAVIA.LinerOperationNode loNode = node as LORRAVIA.LinerOperationNode;
                    CreateLinerOperationNode(loNode);
                    break;
                case "LinerGeometryNode":
                    LORRAVIA.LinerGeometryNode lgeometry = node as LORRAVIA.LinerGeometryNode;
                    CreateLinerGeometryNode(lgeometry);
                    break;
                case "UserFrameNode":
                    CreateDefinedCoordinateNode(node as UserFrameNode);
                    break;

              
                case "ClusterCoordinatesNode":
                    CreateClusterCoordinateNode(node as ClusterCoordinatesNode);
                    break;

                case "IsosurfaceNode":
                    LORRAVIA.IsosurfaceNode iso = node as LORRAVIA.IsosurfaceNode;
                    CreateIsosurfaceNode(iso);
                    break;

                case "YieldedElementSet":
                    YieldedElementSet ysn = node as YieldedElementSet;
                    CreateYieldedElementSet(ysn);
                    break;
                case "ExteriorQueryNode":
                    LORRAVIA.ExteriorQueryNode eqn = node as LORRAVIA.ExteriorQueryNode;
                    CreateExteriorQueryNode(eqn);
                    break;
                case "ExcavationQueryNode":
                    LORRAVIA.ExcavationQueryNode xqn = node as LORRAVIA.ExcavationQueryNode;
                    CreateExcavationQueryNode(xqn);
                    break;
                case "ModelFacetQueryOperationNode":
                    ModelFacetQueryOperationNode ffon = node as ModelFacetQueryOperationNode;
                    CreateModelFacetQueryOperationNode(ffon);
                    break;
                case "ModelFacetQueryNode":
                    ModelFacetQueryNode ffn = node as ModelFacetQueryNode;
                    CreateModelFacetQueryNode(ffn);
                    break;
                // The displacement-vector, deformation and discharge-velocity pairs all share the
                // two deformation-related writers. Each operation record is common node data plus
                // ResultMaterial; each geometry record is common geometry data plus
                // ResultsMaterial.
                case "DisplacementVectorsOperationNode":
                    DisplacementVectorsOperationNode dvon = node as DisplacementVectorsOperationNode;
                    CreateDeformationRelatedOperationNode(dvon);
                    break;
                case "DisplacementVectorsNode":
                    DisplacementVectorsNode dvn = node as DisplacementVectorsNode;
                    CreateDeformationRelatedNode(dvn);
                    break;
                case "DeformationOperationNode":
                    DeformationOperationNode don = node as DeformationOperationNode;
                    CreateDeformationRelatedOperationNode(don);
                    break;
                case "DeformationNode":
                    DeformationNode dn = node as DeformationNode;
                    CreateDeformationRelatedNode(dn);
                    break;
                case "DischargeVelocityOperationNode":
                    DischargeVelocityOperationNode divon = node as DischargeVelocityOperationNode;
                    CreateDeformationRelatedOperationNode(divon);
                    break;
                case "DischargeVelocityNode":
                    DischargeVelocityNode divn = node as DischargeVelocityNode;
                    CreateDeformationRelatedNode(divn);
                    break;
                case "BoltOperationNode":
                    LORRAVIA.BoltOperationNode bolt = node as LORRAVIA.BoltOperationNode;
                    CreateBoltOperationNode(bolt);
                    break;
                case "BoltGeometryNode":
                    LORRAVIA.BoltGeometryNode boltGeo = node as LORRAVIA.BoltGeometryNode;
                    CreateBoltGeometryNode(boltGeo);
                    break;

                case "LoadOperationNode":
                    LORRAVIA.LoadOperationNode load = node as LORRAVIA.LoadOperationNode;
                    CreateLoadOperationNode(load);
                    break;
                case "LoadGeometryNode":
                    LORRAVIA.LoadGeometryNode loadGeo = node as LORRAVIA.LoadGeometryNode;
                    CreateLoadGeometryNode(loadGeo);
                    break;

                case "PFPOperationNode":
                    LORRAVIA.PFPOperationNode PFP = node as LORRAVIA.PFPOperationNode;
                    CreatePFPOperationNode(PFP);
                    break;

                case "PFPGeometryNode":
                    LORRAVIA.PFPGeometryNode PFPgeo = node as LORRAVIA.PFPGeometryNode;
                    CreatePFPGeometryNode(PFPgeo);
                    break;

                case "BeamOperationNode":
                    LORRAVIA.BeamOperationNode beam = node as LORRAVIA.BeamOperationNode;
                    CreateBeamOperationNode(beam);
                    break;

                case "BeamGeometryNode":
                    LORRAVIA.BeamGeometryNode beamGeo = node as LORRAVIA.BeamGeometryNode;
                    CreateBeamGeometryNode(beamGeo);
                    break;

                // The PWP interpolation surface and the discharge-section-on-boundary nodes have
                // no dedicated layout. They reuse the generic applicator operation writer and the
                // boundary-application geometry writer.
                case "PWPInterpolationSurfaceOperationNode":
                    PWPInterpolationSurfaceOperationNode isn = node as PWPInterpolationSurfaceOperationNode;
                    CreatePropertyApplicatorNode(isn);
                    break;
                case "PWPInterpolationSurfaceGeometryNode":
                    PWPInterpolationSurfaceGeometryNode isg = node as PWPInterpolationSurfaceGeometryNode;
                    CreatePWPInterpolationNode(isg);
                    break;

                case "DischargeSectionOperationNode":
                    DischargeSectionOperationNode dischargeSectionOperationNode = node as DischargeSectionOperationNode;
                    CreateDischargeSectionOperationNode(dischargeSectionOperationNode);
                    break;
                case "DischargeSectionGeometryNode":
                    DischargeSectionGeometryNode dischargeSectionGeometryNode = node as DischargeSectionGeometryNode;
                    CreateDischargeSectionGeometryNode(dischargeSectionGeometryNode);
                    break;

                case "DischargeSectionOnBoundaryOperationNode":
                    DischargeSectionOnBoundaryOperationNode cutSectionOperationNode = node as DischargeSectionOnBoundaryOperationNode;
                    CreatePropertyApplicatorNode(cutSectionOperationNode);
                    break;
                case "DischargeSectionOnBoundaryGeometryNode":
                    DischargeSectionOnBoundaryGeometryNode cutSectionGeometryNode = node as DischargeSectionOnBoundaryGeometryNode;
                    CreateBoundaryApplicationGeometryNode(cutSectionGeometryNode);
                    break;


                case "MeshRefinementNode":
                    LORRAVIA.MeshRefinementNode mns = node as LORRAVIA.MeshRefinementNode;
                    CreateMeshRefinementGeometryNode(mns);
                    break;

                case "AnisotropicSurfaceOperationNode":
                    LORRAVIA.AnisotropicSurfaceOperationNode asop = node as LORRAVIA.AnisotropicSurfaceOperationNode;
                    CreateAnisotropicSurfaceOperationNode(asop);
                    break;

                case "AnisotropicSurfaceGeometryNode":
                    LORRAVIA.AnisotropicSurfaceGeometryNode asn = node as LORRAVIA.AnisotropicSurfaceGeometryNode;
                    CreateAnisotropicSurfaceGeometryNode(asn);
                    break;

                case "AnisotropicSurfaceByLocationNode":
                    LORRAVIA.AnisotropicSurfaceByLocationNode abn = node as LORRAVIA.AnisotropicSurfaceByLocationNode;
                    CreateAnisotropicSurfaceByLocationNode(abn);
                    break;

                case "JointSurfaceGeometryNode":
                    JointSurfaceGeometryNode jgn = node as JointSurfaceGeometryNode;
                    CreateJointSurfaceGeometryNode(jgn);
                    break;

                case "JointSurfaceOperationNode":
                    JointSurfaceOperationNode jon = node as JointSurfaceOperationNode;
                    CreateJointSurfaceOperationNode(jon);
                    break;

                case "RegionOfInterestNode":
                    RegionOfInterestNode rin = node as RegionOfInterestNode;
                    CreateRegionOfInterestNode(rin);
                    break;

                case "ContourPlaneNode":
                    CreateContourPlaneNode(node as LORRAVIA.ContourPlaneNode);
                    break;

                // Include and exclude plastic regions share one writer. The record stores the
                // IsExcept flag after the study-region data.
                case "PlasticIncludeRegionNode":
                case "PlasticExcludeRegionNode":
                    CreatePlasticRegionNode(node as PlasticRegionNode);
                    break;
                // Labels with no case here write nothing beyond what the base writer and WriteBody
                // already put in the object.
                default:
                    break;
            }

            // The return value reports only whether a node was supplied. It does not report
            // whether any case matched.
            if (node == null)
                return false;
            return true;
        }

        /// <summary>
        /// Delegates to the base class's fid-mapped operation writer with no fields of its own.
        /// </summary>
        protected void CreateImportEX3ExternalOperationNode(LORRAVIA.DivideAllOperationNode n)
        {
            createFidMappedOperationNOde(n);
        }

        /// <summary>
        /// The sender must be an RFCBackgroundWorker; otherwise the method returns without writing
        /// anything or setting a Result. All writing runs inside ExecOnGUI, on the GUI thread.
        /// Mesh-labelled nodes are skipped here because SaveMeshNodes writes them to a separate
        /// stream.
        /// </summary>
        protected override void WriteBody(object sender, DoWorkEventArgs e)
        {
            LORRAVIA.RFCBackgroundWorker bw = sender as LORRAVIA.RFCBackgroundWorker;
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            if (bw == null) return;

            bw.LongActionHandler.ExecOnGUI(() =>
            {
                for (int i = 0; i < project.GeomGraph.Nodes.Count; i++)
                { 
                    var n = project.GeomGraph.Nodes[i];

                    if (n.FileLabel != "MeshGeometryNode" && n.FileLabel != "MeshOperationNode" && n.FileLabel != "MeshOperationNode2017")
                    {
                        // A node with an empty FileLabel is named by its full runtime type name,
                        // namespace included. For example, a node of type RS3.Foo with label "" is
                        // written under "RS3.Foo".
                        string nodeType = n.GetType().ToString();
                        if (n.FileLabel != "")
                            nodeType = n.FileLabel;

                        // The order matters: open the node object, point _shCurrentNodeObject at
                        // it, write, clear the field, close. The Create methods write to
                        // _shCurrentNodeObject, so it must refer to the open node object while
                        // WriteNode runs.
                        _shCurrentNodeObject = _shRootObject.beginWriteNewObject(nodeType);
                        WriteNode(nodeType, n);
                        bw.LongActionHandler.KeepAlive(1000);
                        // The field is cleared before the object is closed, so between nodes it
                        // refers to no node object.
                        _shCurrentNodeObject = null;
                        _shRootObject.endWriteNewObject();
                    }

                    // Progress is reported at most about every 100 ms of elapsed stopwatch time,
                    // not on every node, to limit calls to ReportProgress.
                    if (bw != null && sw.ElapsedMilliseconds > 100)
                    {
                        // The fraction is taken before node i is written. For example, i = 5 of
                        // 200 nodes gives 100 × 0.025 = 2.5, truncated to 2; i = 0 gives 0, which
                        // Math.Max raises to 1, so a reported value is never 0.
                        int percent = Math.Max(1, (int)(100 * (i / (double)(project.GeomGraph.Nodes.Count))));
                        bw.ReportProgress(percent);
                        sw.Restart();
                    }
                    // KeepAlive runs on every iteration, mesh nodes included, so even a run of
                    // skipped nodes keeps the long action alive.
                    bw.LongActionHandler.KeepAlive(1000);
                }

                if (bw != null)
                {
                    // 100 percent and a true Result are set only once the loop over all nodes has
                    // finished without throwing.
                    bw.ReportProgress(100);
                    bw.Result = true;
                }
            });
        }

        /// <summary>
        /// The displacement, groundwater BC, dynamic BC, wick drain, liner, PFP, beam and WP load
        /// operation writers all add nothing to the applicator prefix. Their records are exactly
        /// CreatePropertyApplicatorNode's output.
        /// </summary>
        void CreateDisplacementOperationNode(LORRAVIA.DisplacementOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }

        void CreateGWBCOperationNode(GWBCOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }

        void CreateDynamicBCOperationNode(DynamicBCOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }

        void CreateWickDrainOperationNode(WickDrainOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }

        void CreateLinerOperationNode(LORRAVIA.LinerOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }


        /// <summary>
        /// Unlike the other applicator operations, the bolt operation writes its application
        /// properties before the applicator prefix. After the prefix it writes the BC application
        /// parameters, so the record has three parts in that order.
        /// </summary>
        void CreateBoltOperationNode(LORRAVIA.BoltOperationNode n)
        {
            _shDoc.addVersionMetadata("RFC_BOLT_VERSION_LABEL", 1.001, "F3");

            n.BoltAppProps.toSerialObject(_shCurrentNodeObject, _shDoc);

            CreatePropertyApplicatorNode(n);

            // Older nodes may have no application parameters; a default set in surface mode is
            // attached to the node itself before writing, so saving changes the in-memory model.
            if (n.bc_application_parameters == null)
            {
                n.bc_application_parameters = new LORRAVIA.BCApplicationWizardParameters();
                n.bc_application_parameters.mode = LORRAVIA.BCGeometryApplicationMode.Surface;
            }

            // This always writes a parameter block, because a missing one was just replaced with a
            // default in surface mode.
            n.bc_application_parameters.Write(_shCurrentNodeObject);
        }

        void CreatePFPOperationNode(LORRAVIA.PFPOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }

        void CreateBeamOperationNode(LORRAVIA.BeamOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }

        /// <summary>
        /// The record is common node data followed by the water property ID. WaterProperty must be
        /// set, or the property access fails.
        /// </summary>
        void CreateDischargeSectionOperationNode(DischargeSectionOperationNode n)
        {
            CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.WaterProperty.ID);
        }

        /// <summary>
        /// The writes go to the xNode argument rather than _shCurrentNodeObject, so this works
        /// inside SaveMeshNodes' separate document. The layout is UID, Name, Role, the parent count
        /// and parent UIDs, then the child count and child UIDs. For example, a node with one
        /// parent and two children writes eight values.
        /// </summary>
        protected void CreateCommonMeshNodeData(LORRAVIA.CAD3DNode n, LORRAVIA.SerialHierarchicalObjectElement xNode)
        {

            xNode.Write(n.UID);
            xNode.Write(n.Name);
            xNode.Write(n.Role);
            xNode.Write(n.Parents.Count);
            foreach (CAD3DNode p in n.Parents)
                xNode.Write(p.UID);
            xNode.Write(n.Children.Count);
            foreach (CAD3DNode c in n.Children)
                xNode.Write(c.UID);
        }


        /// <summary>
        /// A null log is replaced by the fixed sentinel string, so the record always has a string
        /// in that slot.
        /// </summary>
        void CreateMeshOperationNode(MeshOperationNode n, LORRAVIA.SerialHierarchicalDocumentWithMetadata xDoc, LORRAVIA.SerialHierarchicalObjectElement xNode)
        {
            CreateCommonMeshNodeData(n, xNode);
            if (n.Log != null)
                xNode.Write(n.Log);
            else
                xNode.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
        }

        /// <summary>
        /// Same layout as the MeshOperationNode record. Only the object label the caller opened
        /// tells the two apart.
        /// </summary>
        void CreateMeshOperationNode2017(MeshOperationNode2017 n, LORRAVIA.SerialHierarchicalDocumentWithMetadata xDoc, LORRAVIA.SerialHierarchicalObjectElement xNode)
        {
            CreateCommonMeshNodeData(n, xNode);
            if (n.Log != null)
                xNode.Write(n.Log);
            else
                xNode.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
        }

        /// <summary>
        /// After the common mesh data and the selection flag, the skin entity is written through
        /// EyeshotBinWriter as a one-element array. The mesh itself is then serialized into the
        /// same object.
        /// </summary>
        void CreateMeshGeometryNode(MeshGeometryNode n, LORRAVIA.SerialHierarchicalDocumentWithMetadata xDoc, LORRAVIA.SerialHierarchicalObjectElement xNode )
        {
           CreateCommonMeshNodeData(n, xNode);
            xNode.Write(n.IsSelected);

            LORRAVIA.EyeshotBinWriter eWriter = new LORRAVIA.EyeshotBinWriter(xDoc, xNode, project);
            eWriter.WriteElements(new Entity[] { n.Skin });

            n.Msh.toSerialObject(xNode, xDoc);
        }

        /// <summary>
        /// A result node writes only the common geometry prefix, with no fields of its own.
        /// </summary>
        void CreateSlide3DResultNode(LORRAVIA.Slide3DResultNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// The study-region interface is cast to GeometryNode for the common prefix. The
        /// study-region styling and parameters follow it.
        /// </summary>
        void CreateStudyRegionNode(LORRAVIA.IStudyRegionNode n)
        {
            CreateCommonGeometryNodeData(n as LORRAVIA.GeometryNode);

            CreateCommonStudyRegionData(n);
        }

        /// <summary>
        /// The plane is written through the entity factory writer, followed by the results
        /// material.
        /// </summary>
        void CreatePlaneQueryNode(LORRAVIA.PlaneQueryNode n)
        {
            CreateCommonGeometryNodeData(n);
            LORRAVIA.EyeshotBinWriter eWriter = new LORRAVIA.EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project);

            LORRAVIA.LORRAVIAEntityFactoryWriter.CreateXElementForPlane(n.Plane, _shCurrentNodeObject);

            _shCurrentNodeObject.Write(n.ResultsMaterial);
        }

        /// <summary>
        /// This polyline record is the leading part of the embedded multisurface line, fluid flow
        /// and stress ribbon query records. Those writers append their fields after the primitive
        /// parameters written here.
        /// </summary>
        void CreatePolylineQueryNode(LORRAVIA.PolylineQueryNode n)
        {
            CreateCommonGeometryNodeData(n);
            LORRAVIA.LORRAVIAEntityFactoryWriter.CreateXElementForVertices(n.Outline, _shCurrentNodeObject);

            _shCurrentNodeObject.Write(n.ResultsMaterial);

            // The sample generation location is stored as an int, followed by the sample count.
            _shCurrentNodeObject.Write((int)n.SampleGenerationLocation);
            _shCurrentNodeObject.Write(n.NumSamples);

            create_primitive_parameters(n.PolylineParams);
        }

        /// <summary>
        /// Writes the outline vertices, then the sample location through WriteEnum rather than an
        /// int cast, then the sample count, all after the common node data.
        /// </summary>
        [Obsolete]
        void CreateEmbeddedLineQueryOperationNode(EmbeddedLineQueryOperationNode n)
        {
            CreateCommonNodeData(n);
            LORRAVIA.LORRAVIAEntityFactoryWriter.CreateXElementForVertices(n.Vertices, _shCurrentNodeObject);
            _shCurrentNodeObject.WriteEnum(n.SampleGenerationLocation);
            _shCurrentNodeObject.Write(n.NumSamples);
        }

        /// <summary>
        /// The record is the polyline query record followed by the liner layer index.
        /// </summary>
        [Obsolete]
        void CreateEmbeddedLineQueryGeometryNode(EmbeddedLineQueryGeometryNode n)
        {
            CreatePolylineQueryNode(n);
            _shCurrentNodeObject.Write(n.LinerLayerIndex);
        }

        void CreateEmbeddedMultisurfaceLineQueryNode(EmbeddedMultisurfaceLineQueryNode n)
        {
            CreatePolylineQueryNode(n);
            _shCurrentNodeObject.Write(n.LinerLayerIndex);
            // Only a null PropertyDataID becomes the sentinel string. An empty string is written
            // as it is.
            string prop_id = (n.PropertyDataID == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : n.PropertyDataID);
            _shCurrentNodeObject.Write(prop_id);
        }

        /// <summary>
        /// Fluid flow and stress ribbon queries append the same three fields after the polyline
        /// prefix: the integration method as an int, the custom-step flag and the step size.
        /// </summary>
        void CreateFluidFlowQueryNode(FluidFlowQueryNode n)
        {
            CreatePolylineQueryNode(n);
            _shCurrentNodeObject.Write((int)n.FlowIntegrationMethod);
            _shCurrentNodeObject.Write(n.UseCustomStepSize);
            _shCurrentNodeObject.Write(n.CustomStepSize);
        }

        void CreateStressRibbonQueryNode(LORRAVIA.StressRibbonQueryNode n)
        {
            CreatePolylineQueryNode(n);
            _shCurrentNodeObject.Write((int)n.FlowIntegrationMethod);
            _shCurrentNodeObject.Write(n.UseCustomStepSize);
            _shCurrentNodeObject.Write(n.CustomStepSize);
        }

        /// <summary>
        /// These geometry writers (displacement, groundwater BC, dynamic BC, wick drain, load, PWP
        /// interpolation, WP load) add nothing to the boundary-application prefix.
        /// </summary>
        void CreateDisplacementGeometryNode(LORRAVIA.DisplacementGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }

        void CreateGWBCGeometryNode(GWBCGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }

        void CreateDynamicBCGeometryNode(DynamicBCGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }

        void CreateWickDrainGeometryNode(WickDrainGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }

        /// <summary>
        /// Two liner flags follow the boundary-application data. LinerAppProp must be set, or the
        /// property access fails.
        /// </summary>
        void CreateLinerGeometryNode(LORRAVIA.LinerGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
            _shCurrentNodeObject.Write(n.LinerAppProp.FlipLinerOrientation);
            _shCurrentNodeObject.Write(n.LinerAppProp.AutoRemoveInExcavated);
        }

        /// <summary>
        /// The frame goes into a nested object named by the node's own FileLabel. A non-empty
        /// FileLabel also named the outer object, so the label appears twice in the hierarchy.
        /// </summary>
        void CreateDefinedCoordinateNode(UserFrameNode n)
        {
            CreateCommonGeometryNodeData(n);

            var baseObject = _shCurrentNodeObject.beginWriteNewObject(n.FileLabel);
            n.UserDefinedFrame.ToSerialObject(baseObject, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// The cluster data sits in a nested object named CoordinateClusterData, after the common
        /// geometry prefix.
        /// </summary>
        void CreateClusterCoordinateNode(ClusterCoordinatesNode n)
        {
            CreateCommonGeometryNodeData(n);

            var baseObject = _shCurrentNodeObject.beginWriteNewObject("CoordinateClusterData");

            n.Cluster.ToSerialObject(baseObject, _shDoc);

            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// The isosurface data is serialized straight into the node object, with no nested object,
        /// unlike the frame and cluster nodes.
        /// </summary>
        void CreateIsosurfaceNode(LORRAVIA.IsosurfaceNode n)
        {
            CreateCommonGeometryNodeData(n);
            n.Data.ToSerialObject(_shCurrentNodeObject, _shDoc);
        }

        void CreateYieldedElementSet(YieldedElementSet n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Exterior and excavation queries have the same layout: the geometry prefix plus the
        /// results material.
        /// </summary>
        void CreateExteriorQueryNode(LORRAVIA.ExteriorQueryNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.Write(n.ResultsMaterial);
        }

        void CreateExcavationQueryNode(LORRAVIA.ExcavationQueryNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.Write(n.ResultsMaterial);
        }

        /// <summary>
        /// After the boundary data come three count-prefixed lists: start points, end points, and
        /// the map from bolt index to piece index. The start and end counts are written separately.
        /// For example, two bolts and three pieces write 2 and two points, 2 and two points, then 3
        /// and three ints.
        /// </summary>
        void CreateBoltGeometryNode(LORRAVIA.BoltGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);

            Dictionary<string, object> appProps = new Dictionary<string, object>();
            _shCurrentNodeObject.Write(n.StartLocations.Count);
            foreach (Point3D p in n.StartLocations)
            {
                SerialHierarchicalDocumentWithMetadataExtension.pointToBinary(_shDoc, p);

            }
            _shCurrentNodeObject.Write(n.EndLocations.Count);
            foreach (Point3D p in n.EndLocations)
            {
                SerialHierarchicalDocumentWithMetadataExtension.pointToBinary(_shDoc, p);
            }

            _shCurrentNodeObject.Write(n.BoltIndexToPieceIndex.Count);
            foreach (int i in n.BoltIndexToPieceIndex)
                _shCurrentNodeObject.Write(i);
        }

        /// <summary>
        /// Same three lists as the bolt geometry record. Here the application properties sit
        /// between the boundary data and the start points.
        /// </summary>
        void CreatePFPGeometryNode(LORRAVIA.PFPGeometryNode n)
        {
            Dictionary<string, object> appProps = new Dictionary<string, object>();
            CreateBoundaryApplicationGeometryNode(n);

            n.PFPAppProps.toSerialObject(_shCurrentNodeObject, _shDoc);
            _shCurrentNodeObject.Write(n.StartLocations.Count);
            foreach (Point3D p in n.StartLocations)
            {
                SerialHierarchicalDocumentWithMetadataExtension.pointToBinary(_shDoc, p);

            }
            _shCurrentNodeObject.Write(n.EndLocations.Count);
            foreach (Point3D p in n.EndLocations)
            {
                SerialHierarchicalDocumentWithMetadataExtension.pointToBinary(_shDoc, p);
            }

            _shCurrentNodeObject.Write(n.PFPIndexToPieceIndex.Count);
            foreach (int i in n.PFPIndexToPieceIndex)
                _shCurrentNodeObject.Write(i);
        }
        /// <summary>
        /// The beam application properties follow the boundary-application data.
        /// </summary>
        void CreateBeamGeometryNode(LORRAVIA.BeamGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
            n.BeamAppProps.toSerialObject(_shCurrentNodeObject, _shDoc);
        }

        void CreateLoadGeometryNode(LORRAVIA.LoadGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }

        void CreatePWPInterpolationNode(PWPInterpolationSurfaceGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }

        void CreateDischargeSectionGeometryNode(DischargeSectionGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// The record is common node data, then the imprinted entity, then the mapping as a count
        /// followed by ints, then the host ID. For example, a mapping of four entries writes 4 and
        /// four values before HostID.
        /// </summary>
        protected void CreateEmbeddedImprintedNode(LORRAVIA.EmbeddedImprintNode n)
        {
            CreateCommonNodeData(n);
            new LORRAVIA.EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project).WriteElements(new Entity[] { n.Entity });

            var map = n.GetMapping();
            _shCurrentNodeObject.Write(map.Count);
            foreach (var i in map)
                _shCurrentNodeObject.Write(i);

            _shCurrentNodeObject.Write(n.HostID);
        }


        void CreateTunnelSequenceGeometryNode(TunnelSequenceNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        void CreateTunnelGeometryNode(TunnelGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Written in the order LoadTunnelSequenceOperationNode reads it: the placement settings and
        /// the ID of the attached design, the overridden planes per operation, the attached
        /// operations, the beam references with their regions, then the auxiliary stages.
        /// </summary>
        void CreateTunnelSequenceOperationNode(TunnelSequenceOperationNode n)
        {
            CreateCommonNodeData(n);

            // The placement settings supply every value from the name down to the install stage.
            TunnelDesigner.TunnelApplicationSettings app_data = n.GetPlamentSettings();
            _shCurrentNodeObject.Write(app_data.Name ?? "");
            // Only the red, green and blue components are stored; alpha is not written.
            _shCurrentNodeObject.Write(app_data.Colour.R);
            _shCurrentNodeObject.Write(app_data.Colour.G);
            _shCurrentNodeObject.Write(app_data.Colour.B);
            _shCurrentNodeObject.Write(app_data.placement.X);
            _shCurrentNodeObject.Write(app_data.placement.Y);
            _shCurrentNodeObject.Write(app_data.placement.Z);
            _shCurrentNodeObject.Write(app_data.ref_point.X);
            _shCurrentNodeObject.Write(app_data.ref_point.Y);
            _shCurrentNodeObject.Write(app_data.ref_point.Z);
            // The orientation is stored as trend and plunge in degrees, followed by its direction
            // type as an enum.
            _shCurrentNodeObject.Write(app_data.orientation.DegTrend);
            _shCurrentNodeObject.Write(app_data.orientation.DegPlunge);
            _shCurrentNodeObject.WriteEnum(app_data.orientation.DirectionType);
            _shCurrentNodeObject.Write(app_data.use_existing);
            // A missing install stage is written as "<nostage>"; the reader falls back to the
            // first stage for an unknown UID.
            _shCurrentNodeObject.Write(string.IsNullOrEmpty(app_data.install_stage?.UID) ? "<nostage>" : app_data.install_stage.UID);
            // With no attached model, an empty string is written in the model ID slot.
            _shCurrentNodeObject.Write(n.GetModel()?.ID ?? "");

            // tunnel operations to overridden planes
            var operation_to_region = n.getOperationToRegion();
            _shCurrentNodeObject.Write(operation_to_region.Count);
            foreach (var kvp in operation_to_region)
            {
                // Each operation entry is its UID, the region ID, then a plane count with six
                // doubles per plane: origin X, Y, Z, then the Z axis X, Y, Z. For example, two
                // planes write 2 and then 12 doubles.
                _shCurrentNodeObject.Write(kvp.Key.UID);
                _shCurrentNodeObject.Write(kvp.Value.region_id);
                _shCurrentNodeObject.Write(kvp.Value.planes.Count);
                foreach (devDept.Geometry.Plane plane in kvp.Value.planes)
                {
                    _shCurrentNodeObject.Write(plane.Origin.X);
                    _shCurrentNodeObject.Write(plane.Origin.Y);
                    _shCurrentNodeObject.Write(plane.Origin.Z);
                    _shCurrentNodeObject.Write(plane.AxisZ.X);
                    _shCurrentNodeObject.Write(plane.AxisZ.Y);
                    _shCurrentNodeObject.Write(plane.AxisZ.Z);
                }
            }

            // operations attached: the design sequence ID, then the operation node's UID
            var operation_to_model = n.getOperationToModel();
            _shCurrentNodeObject.Write(operation_to_model.Count);
            foreach (var kvp in operation_to_model)
            {
                _shCurrentNodeObject.Write(kvp.Value.ID);
                _shCurrentNodeObject.Write(kvp.Key.UID);
            }

            // tunnel beams: each entity reference as node UID, level, index, then the regions
            var beam_faces = n.getBeamFaces();
            _shCurrentNodeObject.Write(beam_faces.Count);
            foreach (var kvp in beam_faces)
            {
                _shCurrentNodeObject.Write(kvp.Key.UID);
                // A null list of entity pieces is written as a count of 0, so the entry still has
                // its count slot.
                List<EntityPiece> ents = kvp.Value.ents ?? new List<EntityPiece>();
                _shCurrentNodeObject.Write(ents.Count);
                foreach (EntityPiece ep in ents)
                {
                    _shCurrentNodeObject.Write(ep.Node.UID);
                    _shCurrentNodeObject.Write((int)ep.EntityLevel);
                    _shCurrentNodeObject.Write(ep.RefID);
                }
                // Null surfaces are written as an empty array, so every beam entry still ends with
                // an element block.
                new LORRAVIA.EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project).WriteElements((kvp.Value.surfs ?? new List<devDept.Eyeshot.Entities.Region>()).ToArray());
            }

            // stages the node added to the project
            var aux = _shCurrentNodeObject.beginWriteNewObject("aux_stages");
            // The auxiliary stages go into a nested aux_stages object as a count followed by stage
            // IDs.
            IReadOnlyList<string> aux_stages = n.GetAuxiliaryStages();
            aux.Write(aux_stages.Count);
            foreach (string sid in aux_stages)
            {
                aux.Write(sid);
            }
            _shCurrentNodeObject.endWriteNewObject();
        }

        void CreateDFNSetNode(DFNSetNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Null and empty set or DFN IDs are both replaced by placeholder strings. The parts list
        /// follows as a count and one enum per part.
        /// </summary>
        void CreateDFNGeometryNode(DFNGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.Write(string.IsNullOrEmpty(n.DFNModelID.SetID) ? "<dfnset_null_ID>" : n.DFNModelID.SetID);
            _shCurrentNodeObject.Write(string.IsNullOrEmpty(n.DFNModelID.DFNID) ? "<dfn_null_ID>" : n.DFNModelID.DFNID);

            _shCurrentNodeObject.Write(n.DFNModelID.Parts.Count);
            foreach (var part in n.DFNModelID.Parts)
                _shCurrentNodeObject.WriteEnum(part);
        }

        void CreateDFNControlVolumeNode(DFNControlVolumeNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// When AppliedSettings is null, only the common node data is written, so the record is
        /// shorter than one with settings. Otherwise the layout is: DFN ID, location X, Y, Z, the
        /// install and remove stage UIDs, the material map, then the control volumes.
        /// </summary>
        void CreateDFNOperationNode(DFNOperationNode n)
        {
            CreateCommonNodeData(n);

            var settings = n.AppliedSettings;
            if (settings == null)
                return;

            _shCurrentNodeObject.Write(settings.DFN.ID);
            _shCurrentNodeObject.Write(settings.LocationSmCoords.X);
            _shCurrentNodeObject.Write(settings.LocationSmCoords.Y);
            _shCurrentNodeObject.Write(settings.LocationSmCoords.Z);

            // A missing or empty stage UID is written as <nostage>, for both the install and the
            // remove stage.
            _shCurrentNodeObject.Write(string.IsNullOrEmpty(settings?.InstallStage?.UID) ? "<nostage>" : settings.InstallStage.UID);
            _shCurrentNodeObject.Write(string.IsNullOrEmpty(settings?.RemoveStage?.UID) ? "<nostage>" : settings.RemoveStage.UID);

            // The material volumes are written as a count followed by ID and name pairs.
            _shCurrentNodeObject.Write(settings.MaterialVolumesID2Name.Count);
            foreach (var kvp in settings.MaterialVolumesID2Name)
            {
                _shCurrentNodeObject.Write(kvp.Key);
                _shCurrentNodeObject.Write(kvp.Value);
            }

            // Control volumes are nested lists. For example, two volumes with 3 and 1 material IDs
            // write 2, ID, 3, m, m, m, ID, 1, m.
            _shCurrentNodeObject.Write(settings.ControlVolumes.Count);
            foreach (var cv in settings.ControlVolumes)
            {
                _shCurrentNodeObject.Write(cv.ControlVolumeNodeID);
                _shCurrentNodeObject.Write(cv.MaterialNodeIDs.Count);
                foreach (var mn in cv.MaterialNodeIDs)
                {
                    _shCurrentNodeObject.Write(mn);
                }
            }
        }

        void CreateWP_LoadOperationNode(LORRAVIA.WP_LoadOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
        }

        void CreateWP_LoadNode(LORRAVIA.WP_LoadNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }


        void CreatePWPPointSetNode(LORRAVIA.PWPPointSetNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Common geometry data, then the IsUsed flag.
        /// </summary>
        void CreateMeshRefinementGeometryNode(LORRAVIA.MeshRefinementNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.Write(n.IsUsed);

        }

        /// <summary>
        /// The operation writes ResultMaterial and the geometry node writes ResultsMaterial; the
        /// property names differ between the two classes.
        /// </summary>
        void CreateModelFacetQueryOperationNode(ModelFacetQueryOperationNode n)
        {
            CreateCommonNodeData(n);

            _shCurrentNodeObject.Write(n.ResultMaterial);
        }

        void CreateModelFacetQueryNode(ModelFacetQueryNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.Write(n.ResultsMaterial);
        }

        /// <summary>
        /// Shared by the displacement-vector, deformation and discharge-velocity operation nodes,
        /// as dispatched in WriteNode.
        /// </summary>
        void CreateDeformationRelatedOperationNode(DeformationRelatedOperationNode n)
        {
            CreateCommonNodeData(n);

            _shCurrentNodeObject.Write(n.ResultMaterial);
        }

        void CreateDeformationRelatedNode(DeformationRelatedNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.Write(n.ResultsMaterial);

        }

        protected void CreateAnisotropicSurfaceGeometryNode(LORRAVIA.AnisotropicSurfaceGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// After common node data come the anisotropic property's ID and the IsParentDeletable
        /// flag. AnisotropicSurfaceProperty must be set.
        /// </summary>
        void CreateAnisotropicSurfaceOperationNode(LORRAVIA.AnisotropicSurfaceOperationNode n)
        {
            CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.AnisotropicSurfaceProperty.ID);

            _shCurrentNodeObject.Write(n.IsParentDeletable);
        }

        protected void CreateAnisotropicSurfaceByLocationNode(LORRAVIA.AnisotropicSurfaceByLocationNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Write the project mesh to a file.
        /// </summary>
        public void SaveMeshNodes(string path)
        {
            // A mesh file left from an earlier save is deleted first.
            if (Alphaleonis.Win32.Filesystem.File.Exists(path))
                Alphaleonis.Win32.Filesystem.File.Delete(path);
            // Opens with FileMode.Create, so a path that does not yet exist is created and written.
            using (FileStream fs = Alphaleonis.Win32.Filesystem.File.Open(path, FileMode.Create))
                SaveMeshNodes(fs, false);
        }



        /// <summary>
        /// Writes nothing when the model graph has no FEMeshNode: no document is begun, and the
        /// stream is left untouched. The method uses a local document and root object, not the
        /// shared _sh fields, so it can run outside WriteBody. The local project hides the field
        /// with an RS3Project cast, which must succeed.
        /// </summary>
        public void SaveMeshNodes(System.IO.Stream output_stream, bool leave_open)
        {
            var project = this.project as RS3Project;
            if (project.RS3ModelGraph.FEMeshNode != null)
            {
                LORRAVIA.SerialHierarchicalDocumentWithMetadata xDoc = new LORRAVIA.SerialHierarchicalDocumentWithMetadata();
                xDoc.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");

                // Starts a document on the stream with root label RFC_TET_MESH, after the Eyeshot
                // writer version metadata has been added.
                var rootObject = xDoc.beginSave(output_stream, "RFC_TET_MESH", out string fileVersion);

                // The number of records that follow is written before the loop. It comes from the
                // constructor's count over GeomGraph, while the loop walks RS3ModelGraph.Nodes.
                rootObject.Write(numMeshNodes);

                for (int i = 0; i < project.RS3ModelGraph.Nodes.Count; i++)
                {


                    // Only the three mesh labels produce a record. Any other label reaches default
                    // and continues to the next node, writing nothing.
                    string nodeType = project.RS3ModelGraph.Nodes[i].FileLabel;
                    switch (nodeType)
                    {
                        case "MeshGeometryNode":
                            var curNodeObject = rootObject.beginWriteNewObject(nodeType);
                            MeshGeometryNode feMeshNode = project.RS3ModelGraph.Nodes[i] as MeshGeometryNode;
                            CreateMeshGeometryNode(feMeshNode, xDoc, curNodeObject);
                            curNodeObject = null;
                            rootObject.endWriteNewObject();
                            break;
                        case "MeshOperationNode":
                            curNodeObject = rootObject.beginWriteNewObject(nodeType);
                            MeshOperationNode feMeshOpNode = project.RS3ModelGraph.Nodes[i] as MeshOperationNode;
                            CreateMeshOperationNode(feMeshOpNode, xDoc, curNodeObject);
                            curNodeObject = null;
                            rootObject.endWriteNewObject();
                            break;
                        case "MeshOperationNode2017":
                            curNodeObject= rootObject.beginWriteNewObject(nodeType);
                            MeshOperationNode2017 feMeshOpNode2017 = project.RS3ModelGraph.Nodes[i] as MeshOperationNode2017;
                            CreateMeshOperationNode2017(feMeshOpNode2017, xDoc, curNodeObject);
                            curNodeObject = null;
                            rootObject.endWriteNewObject();
                            break;
                        default:
                            continue;
                    }
                

                }
                // leave_open is passed through to endSave. The path overload passes false and also
                // disposes its FileStream.
                xDoc.endSave(leave_open);
            }
           
        }

        /// <summary>
        /// Joint surface geometry and operation nodes write only the common geometry or node
        /// prefix.
        /// </summary>
        protected void CreateJointSurfaceGeometryNode(JointSurfaceGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        protected void CreateJointSurfaceOperationNode(JointSurfaceOperationNode n)
        {
            CreateCommonNodeData(n);
        }

        /// <summary>
        /// RegionOfInterestNode is passed in from WriteNode, so the grid-box field-point layout is
        /// its record. The layout is: geometry prefix, grid spacing X, Y, Z, primitive parameters,
        /// field points, the refine flag, then the transformations. Transformations must be
        /// non-null.
        /// </summary>
        protected void CreateRegionOfInterestNode(LORRAVIA.StressGridBoxFieldPointNode n)
        {
            CreateCommonGeometryNodeData(n);

            _shCurrentNodeObject.Write(n.GridSpacingX);
            _shCurrentNodeObject.Write(n.GridSpacingY);
            _shCurrentNodeObject.Write(n.GridSpacingZ);

            // The nested object's name records whether the value is present. A null value gives
            // the sentinel name and an empty object body, because the null-conditional call writes
            // nothing.
            var gpObj = _shCurrentNodeObject.beginWriteNewObject(n.GeometryPrimitiveParameters != null ? n.GeometryPrimitiveParameters.TypeLabel : "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            n.GeometryPrimitiveParameters?.toSerialObject(gpObj, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            var fpObj = _shCurrentNodeObject.beginWriteNewObject(n.FieldPoints != null ? FIELD_POINTS_LABEL : "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            n.FieldPoints?.toSerialObject(fpObj, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            _shCurrentNodeObject.Write(n.RefineAroundStressGrid);

            // The Transformations object holds a count, then one matrix per transformation written
            // through _shDoc.
            var tfsObj = _shCurrentNodeObject.beginWriteNewObject("Transformations");
            tfsObj.Write(n.Transformations.Count);
            foreach (var v in n.Transformations)
            {
                _shDoc.matrixToBinary(v.Matrix);
            }
            _shCurrentNodeObject.endWriteNewObject();

        }

        /// <summary>
        /// The plane data goes into a nested ContourPlaneNodeData object after the common geometry
        /// prefix.
        /// </summary>
        protected void CreateContourPlaneNode(LORRAVIA.ContourPlaneNode n)
        {
            CreateCommonGeometryNodeData(n);

            var pObj = _shCurrentNodeObject.beginWriteNewObject("ContourPlaneNodeData");
            n.PlaneData.ToSerialObject(pObj, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// The study-region record is followed by IsExcept and the associated node IDs, count
        /// first. For example, two IDs write the flag, 2, ID1, ID2.
        /// </summary>
        protected void CreatePlasticRegionNode(PlasticRegionNode n)
        {
            CreateStudyRegionNode(n);
            _shCurrentNodeObject.Write(n.IsExcept);
            _shCurrentNodeObject.Write(n.AssociatedNodeIDs.Count);
            foreach(var id in n.AssociatedNodeIDs)
            {
                _shCurrentNodeObject.Write(id);
            }
        }

        /// <summary>
        /// Styling is written as the pattern as an int, the line weight, then the colour in A, R,
        /// G, B order. The parameters follow in a nested object named by their TypeLabel, or by the
        /// sentinel string when they are null.
        /// </summary>
        protected void CreateCommonStudyRegionData(LORRAVIA.IStudyRegionNode n)
        {
            _shCurrentNodeObject.Write((int)n.Pattern);
            _shCurrentNodeObject.Write(n.LineWeight);
            _shCurrentNodeObject.Write(n.Colour.A);
            _shCurrentNodeObject.Write(n.Colour.R);
            _shCurrentNodeObject.Write(n.Colour.G);
            _shCurrentNodeObject.Write(n.Colour.B);

            var paramsObj = _shCurrentNodeObject.beginWriteNewObject(n.Params!=null?n.Params.TypeLabel: "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            n.Params?.toSerialObject(paramsObj, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }
    }
}
