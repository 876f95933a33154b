/*
 * Rebuilds a project's geometry and mesh node graph from node-history binary files.
 * ReadGeometryNodes reads a header (global offset, node count, GUID) and then runs
 * read_geometry_nodes_in_bk as a long action; it dispatches on each record's type tag, puts each
 * loaded node into nodes and keeps its parent and child UIDs in parentsChildren. A second long
 * action then runs LoadParentsChildren on the GUI thread, which turns those UIDs into links and
 * adds the nodes to the geometry graph. ReadMeshNodes does the same for mesh records,
 * synchronously. Every helper reads from the shared reader field at its current position, so each
 * must consume exactly its own bytes in file order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.IO;
using System.Security.Cryptography;

using Point = devDept.Eyeshot.Entities.Point;
using Alphaleonis.Win32.Filesystem;
using EntityOperators.Map;
using LORRAVIA;
using System.Drawing;
using LORRAVIA.StageFactors;

namespace RS3
{
    //this class is dedicated to reading the node-only-history .bin files
    public partial class RS3LegacyNodeReader
    {
        /// <summary>
        /// The project given to the constructor. The fields below hold the same object under its
        /// CAD, staged and RS3 views.
        /// </summary>
        protected RS3Project project;



        /// <summary>
        /// The same project seen as ICAD3DProject. It gives access to the geometry graph and the
        /// property library used while loading.
        /// </summary>
        protected ICAD3DProject cad_project;
        /// <summary>
        /// The same project seen as IStagedProject. It is read once in the constructor to copy the
        /// stage list.
        /// </summary>
        protected IStagedProject staged_project;

        /// <summary>
        /// The same project as RS3Project. It is used only to assign FEMeshNode after a mesh file
        /// is read.
        /// </summary>
        private RS3Project rs3_project;

        /// <summary>
        /// The format version given to the constructor. It is passed to sub.fromSerialObject when a
        /// face's sub-entity list is read.
        /// </summary>
        private double version;

        /// <summary>
        /// The getter exposes the cad_project view. Assigning through the setter leaves the field
        /// unchanged.
        /// </summary>
        public ICAD3DProject cad_project_
        {
            get { return cad_project; }
            set
            { 
            }

        }
        /// <summary>
        /// The getter exposes the staged_project view. As with cad_project_, the setter does not
        /// change the field.
        /// </summary>
        public IStagedProject staged_project_
        {
            get { return staged_project; }
            set
            {

            }

        }


        // item instance
        private StageList stages = new StageList();
        /// <summary>
        /// A copy of the project's property library, filled once in the constructor.
        /// </summary>
        private PropertyList propertyData = new PropertyList();
        /// <summary>
        /// Every node read from either file, keyed by UID. LoadParentsChildren resolves parent and
        /// child UIDs against this map, and in the link loops a UID missing from it is skipped
        /// silently.
        /// </summary>
        public IDNodeMap nodes = new IDNodeMap();

        /// <summary>
        /// Piece data keyed by the UID of a SubEntityTransformationNode. LoadParentsChildren turns
        /// each entry into EntityPiece objects only after all nodes exist, because each piece
        /// refers to another node by UID.
        /// </summary>
        private Dictionary<string, List<PieceData>> operationPieces = new Dictionary<string, List<PieceData>>();
        /// <summary>
        /// Each stored node paired with the parent and child UID lists from its record. The list is
        /// kept until reading ends so that a link can name a node that appears later in the file.
        /// It is never cleared, so a later read adds to it.
        /// </summary>
        private List<Tuple<CAD3DNode, List<string>, List<string>>> parentsChildren = new List<Tuple<CAD3DNode, List<string>, List<string>>>();

        /// <summary>
        /// The stream of the file currently being read. Every Load helper reads from it at its
        /// current position, so the order of calls defines the file layout.
        /// </summary>
        private BinaryReader reader;


        /// <summary>
        /// Keeps the project under its three views and copies the current stages and property
        /// library into local lists. The assignments have no cast, so RS3Project must convert
        /// implicitly to both ICAD3DProject and IStagedProject.
        /// </summary>
        public RS3LegacyNodeReader(RS3Project project_, double version_)
        {
            this.project = project_;
            {
                this.version = version_;
            }
            this.staged_project = project;
            this.cad_project = project;
            this.rs3_project = project;

            // These are copies taken at construction. Stages or properties added to the project
            // later are not seen by this reader.
            foreach (Stage s in staged_project.Stages)
                stages.Add(s);

            foreach (PropertyData pd in cad_project.PropertyLibrary)
                propertyData.Add(pd);
            

        }

        /// <summary>
        /// Disposes the reader if the field still holds one. After a using block ends, the field
        /// still refers to the disposed reader. A second Dispose on a BinaryReader has no further
        /// effect.
        /// </summary>
        ~RS3LegacyNodeReader()
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }

        /// <summary>
        /// Loads every geometry record in geomFileName into the project. It returns false only when
        /// an UnauthorizedAccessException or IOException escapes the reading block, and true
        /// otherwise. The import flag changes only the progress captions. After the records are
        /// read, the nodes are linked on the GUI thread. Then, if a loaded node's UID equals the
        /// header GUID, that node is made the external geometry.
        /// </summary>
        public bool ReadGeometryNodes(string geomFileName, bool import=false)
        {
            // The graph stays dormant for the whole bulk load. Both catch branches and the normal
            // exit set it back to active.
            cad_project.GeomGraph.IsDormant = true;
            // Declared outside the try because the external-node lookup after the reading block
            // needs it.
            string guid = "";

            try
            {
                // The using block disposes the stream when DoLongAction returns.
                // read_geometry_nodes_in_bk reads through this reader, so all record reading must
                // finish inside that call.
                using (reader = new BinaryReader(Alphaleonis.Win32.Filesystem.File.Open(
                            geomFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)))
                {


                    // Header order is X, Y and Z of the global offset as doubles, then the Int32
                    // node count, then the GUID string. Changing any of these reads shifts every
                    // record that follows.
                    Vector3D offset = new Vector3D(0, 0, 0);

                    offset.X = reader.ReadDouble();
                    offset.Y = reader.ReadDouble();
                    offset.Z = reader.ReadDouble();

                    cad_project.GeomGraph.loadGlobalOffsetWithoutNotify(offset);

                    //Since the legacy node history bin is not a full cmdr bin, there is not a block structure and need to read the total number of nodes
                    int number_of_nodes = reader.ReadInt32();

                    guid = reader.ReadString();

                    // Only the node count is passed to the worker through
                    // DoWorkEventArgs.Argument. The record bytes themselves come from the shared
                    // reader field.
                    GeometryNodesReadArgs args = new GeometryNodesReadArgs();

                    args.numNodes = number_of_nodes;

                    // Both branches do the same reading work; only the caption shown to the user
                    // differs.
                    if(!import) project.LongActionHandler.SetupLongAction("Reading geometry nodes",
                        true, false, null);
                    else project.LongActionHandler.SetupLongAction("Determining used properties", true, false, null);
                    project.LongActionHandler.DoLongAction(read_geometry_nodes_in_bk, args);


                }

            }
            catch (System.UnauthorizedAccessException e)
            {
                string error = e.Message;
                // Sets the graph back to active before reporting failure, so it is not left
                // dormant.
                cad_project.GeomGraph.IsDormant = false;
                return false;
            }
            catch (System.IO.IOException e)
            {
                //Used when the file open is locked by another process, or when the file is being saved or written to
                string error = e.Message;
                cad_project.GeomGraph.IsDormant = false;
                return false;
            }

            // Linking is a separate long action after the file is closed, because it works only on
            // the in-memory nodes and parentsChildren collections.
            if (!import) 
                project.LongActionHandler.SetupLongAction("Establishing relationship between nodes", false, false, null);
            else 
                project.LongActionHandler.SetupLongAction("Analyzing property data", false, false, null);
            // ExecOnGUI runs LoadParentsChildren on the GUI thread rather than the worker thread,
            // so all graph edits from linking happen there.
            project.LongActionHandler.DoLongAction(((sender, e) => 
                        {
                            (sender as LORRAVIA.RFCBackgroundWorker).LongActionHandler.ExecOnGUI(() => {    
                            LoadParentsChildren();
                            
                            });
                            
                        }), null);


            // setExternal is called only when a node with the header GUID was actually loaded and
            // kept. A GUID naming a skipped or unknown type leaves the external node unset.
            if (nodes.Contains(guid))
                cad_project.GeomGraph.setExternal((nodes[guid] as GeometryNode));

            cad_project.GeomGraph.IsDormant = false;

            return true;
        }

        /// <summary>
        /// Worker body for ReadGeometryNodes. It reads args.numNodes records, each made of a type
        /// tag string, a body specific to that type and a closing label string. A tag with or
        /// without its namespace prefix maps to the same loader. Each loader returns the node and,
        /// through out parameters, its parent and child UID lists. For skipped types no body is
        /// read, so the label is read straight after the tag.
        /// </summary>
        private void read_geometry_nodes_in_bk(object sender, DoWorkEventArgs e)
        {
            // worker is null when the sender is not an RFCBackgroundWorker. In that case progress
            // reporting is skipped and reading still runs.
            RFCBackgroundWorker worker = sender as RFCBackgroundWorker;
            GeometryNodesReadArgs args = e.Argument as GeometryNodesReadArgs;


            // This timer limits progress reports to one each time more than 100 ms has passed
            // since the last report.
            Stopwatch timer = new Stopwatch();
            timer.Restart();

            // Each pass consumes one record: its tag, its body when the type is loaded, and its
            // label.
            for (int itr = 0; itr < args.numNodes; itr++)
            {
                string nodeType = reader.ReadString();
                CAD3DNode node = null;
                List<string> parents = null;
                List<string> children = null;
                bool dontSave = false;
                // An unrecognised type tag leaves node null with no body read and dontSave false,
                // so no node is added and the following reads start mid-record.
                switch (nodeType)
                {
                    // Invalid nodes are dropped. dontSave is set and node stays null, so only the
                    // label is read after the tag.
                    case "<RFC.InvalidGeomNode>":
                        dontSave = true;
                        break;
                    case "<Slide3DResultNode>":
                        node = LoadSlide3DResultNode(out parents, out children);
                        break;
                    case "<PrimitiveGeomNode>":
                    case "<RFC.PrimitiveGeomNode>":
                        node = LoadPrimitiveGeomNode(out parents, out children);
                        break;
                    case "<SSRGeomNode>":
                    case "<RFC.SSRGeomNode>":
                        node = LoadSSRGeomNode(out parents, out children);
                        break;

                    case "<SSRExcludeGeomNode>":
                    case "<RFC.SSRExcludeGeomNode>":
                        node = LoadSSRExcludeGeomNode(out parents, out children);
                        break;

                    case "<DerivedGeometryNode>":
                    case "<RFC.DerivedGeometryNode>":
                        node = LoadDerivedGeometryNode(out parents, out children);
                        break;
                    case "<SplittedGeometryNode>":
                    case "<RFC.SplittedGeometryNode>":
                        node = LoadSplittedGeometryNode(out parents, out children);
                        break;
                    case "<BoreholeApplicationNode>":
                    case "<RFC.BoreholeApplicationNode>":
                        node = LoadBoreholeApplicationNode(out parents, out children);
                        break;
                    case "<BoreholeNode>":
                    case "<RFC.BoreholeNode>":
                        node = LoadBoreholeNode(out parents, out children);
                        break;
                    case "<BoreholeSurfaceNode>":
                    case "<RFC.BoreholeSurfaceNode>":
                        node = LoadBoreholeSurfaceNode(out parents, out children);
                        break;


                    case "<PredividedExternalPieceNode>":
                    case "<RS3.PredividedExternalPieceNode>":
                        node = LoadPredividedExternalPieceNode(out parents, out children);
                        break;
                    case "<DisplacementOperationNode>":
                    case "<RS3.DisplacementOperationNode>":
                        node = LoadDisplacementOperationNode(out parents, out children);
                        break;
                    case "<DisplacementGeometryNode>":
                    case "<RS3.DisplacementGeometryNode>":
                        node = LoadDisplacementGeometryNode(out parents, out children);
                        break;
                    case "<GWBCOperationNode>":
                    case "<RS3.GWBCOperationNode>":
                        node = LoadGWBCOperationNode(out parents, out children);
                        break;
                    case "<RS3.GWBCGeometryNode>":
                    case "<GWBCGeometryNode>":
                        node = LoadGWBCGeometryNode(out parents, out children);
                        break;
                    case "<WickDrainOperationNode>":
                    case "<RS3.WickDrainOperationNode>":
                        node = LoadWickDrainOperationNode(out parents, out children);
                        break;
                    case "<WickDrainGeometryNode>":
                    case "<RS3.WickDrainGeometryNode>":
                        node = LoadWickDrainGeometryNode(out parents, out children);
                        break;
                    case "<DynamicBCOperationNode>":
                    case "<RS3.DynamicBCOperationNode>":
                        node = LoadDynamicBCOperationNode(out parents, out children);
                        break;
                    case "<DynamicBCGeometryNode>":
                    case "<RS3.DynamicBCGeometryNode>":
                        node = LoadDynamicBCGeometryNode(out parents, out children);
                        break;
                    case "<BoundaryApplicationGeometryNode>":
                    case "<RS3.BoundaryApplicationGeometryNode>":
                        node = LoadBoundaryApplicationGeometryNode(out parents, out children);
                        break;
                    case "<RFC.DifferenceNode>":
                    case "<DifferenceNode>":
                        node = LoadDifferenceNode(out parents, out children);
                        break;
                    case "<RFC.IntersectionNode>":
                    case "<IntersectionNode>":
                        node = LoadIntersectionNode(out parents, out children);
                        break;
                    case "<RFC.LoftNode>":
                    case "<LoftNode>":
                        node = LoadLoftNode(out parents, out children);
                        break;
                    case "<RFC.ReverseCurveNode>":
                    case "<ReverseCurveNode>":
                        node = LoadReverseCurveNode(out parents, out children);
                        break;
                    case "<ExtractBoundingCurveNode>":
                    case "<RFC.ExtractBoundingCurveNode>":
                        node = LoadExtractBoundingCurveNode(out parents, out children);
                        break;
                    case "<SplitterNode>":
                    case "<RFC.SplitterNode>":
                        node = LoadSplitterNode(out parents, out children);
                        break;
                    case "<ImprintVertexNode>":
                    case "<RFC.ImprintVertexNode>":
                        node = LoadImprintVertexNode(out parents, out children);
                        break;
                    case "<RFC.ImprintEdgeNode>":
                    case "<ImprintEdgeNode>":
                        node = LoadImprintEdgeNode(out parents, out children);
                        break;
                    case "<ExternalExtensionNode>":
                    case "<RFC.ExternalExtensionNode>":
                        node = LoadExternalExtensionNode(out parents, out children);
                        break;
                    case "<ExternalSplitterNode>":
                    case "<RS3.ExternalSplitterNode>":
                        node = LoadExternalSplitterNode(out parents, out children);
                        break;
                    case "<ExternalPresplittedNode>":
                    case "<RS3.ExternalPresplittedNode>":
                        node = LoadExternalPresplittedNode(out parents, out children);
                        break;
                    case "<RFC.ExtrusionNode>":
                    case "<ExtrusionNode>":
                        node = LoadExtrusionNode(out parents, out children);
                        break;
                    // Revolve and copy records are matched only by their unprefixed tags.
                    case "<RevolveNode>":
                        node = LoadRevolveNode(out parents, out children);
                        break;
                    case "<CopyNode>":
                        node = LoadCopyNode(out parents, out children);
                        break;
                    case "<RFC.SweepNode>":
                    case "<SweepNode>":
                        node = LoadSweepNode(out parents, out children);
                        break;
                    case "<TransformationNode>":
                    case "<RFC.TransformationNode>":
                        node = LoadTransformationNode(out parents, out children);
                        break;
                    case "<SubEntityTransformationNode>":
                    case "<RFC.SubEntityTransformationNode>":
                        node = LoadSubEntityTransformationNode(out parents, out children);
                        break;
                    case "<RFC.UnionNode>":
                    case "<UnionNode>":
                        node = LoadUnionNode(out parents, out children);
                        break;
                    case "<CreatePlanarPolygonNode>":
                    case "<RFC.CreatePlanarPolygonNode>":
                        node = LoadPlanarPolygonNode(out parents, out children);
                        break;
                    case "<PropertyApplicatorNode>":
                    case "<RS3.PropertyApplicatorNode>":
                        node = LoadPropertyApplicatorNode(out parents, out children);
                        break;
                    // Embankment records are dropped without reading a body, like the other
                    // dontSave cases.
                    case "<RFC.EmbankmentNode>":
                    case "<EmbankmentNode>":
                        dontSave = true;
                        break;
                    case "<SegmentNode>":
                    case "<RFC.SegmentNode>":
                        node = LoadSegmentNode(out parents, out children);
                        break;
                    case "<SectionGeomByPlaneNode>":
                    case "<RFC.SectionGeomByPlaneNode>":
                        node = LoadSectionGeomByPlaneNode(out parents, out children);
                        break;
                    case "<RFC.PlaneQueryNode>":
                    case "<PlaneQueryNode>":
                        node = LoadPlaneQueryNode(out parents, out children);
                        break;
                    case "<PolylineQueryNode>":
                    case "<RFC.PolylineQueryNode>":
                        node = LoadPolylineQueryNode(out parents, out children);
                        break;

                    case "<FluidFlowQueryNode>":
                    case "<RS3.FluidFlowQueryNode>":
                        node = LoadFluidFlowQueryNode(out parents, out children);
                        break;
                    case "<StressRibbonQueryNode>":
                    case "<RS3.StressRibbonQueryNode>":
                        node = LoadStressRibbonQueryNode(out parents, out children);
                        break;


                    // Liner contour operation and geometry nodes are skipped, while the liner
                    // operation and geometry nodes below are loaded. Bolt, BFP and
                    // discharge-section-query nodes follow the same pattern.
                    case "<LinerContourOperationNode>":
                    case "<RS3.LinerContourOperationNode>":
                        dontSave = true;
                        break;
                    case "<LinerContourGeometryNode>":
                    case "<RS3.LinerContourGeometryNode>":
                        dontSave = true;
                        break;
                    case "<LinerOperationNode>":
                    case "<RS3.LinerOperationNode>":
                        node = LoadLinerOperationNode(out parents, out children);
                        break;
                    case "<LinerGeometryNode>":
                    case "<RS3.LinerGeometryNode>":
                        node = LoadLinerGeometryNode(out parents, out children);
                        break;
                    case "<RS3.IsosurfaceNode>":
                    case "<IsosurfaceNode>":
                        node = LoadIsosurfaceNode(out parents, out children);
                        break;


                    case "<DischargeSectionQueryOperationNode>":
                    case "<RS3.DischargeSectionQueryOperationNode>":
                        dontSave = true;
                        break;
                    case "<DischargeSectionQueryGeometryNode>":
                    case "<RS3.DischargeSectionQueryGeometryNode>":
                        dontSave = true;
                        break;
                    case "<YieldedElementSet>":
                    case "<RS3.YieldedElementSet>":
                        node = LoadYieldedElementSet(out parents, out children);
                        break;
                    case "<ExteriorQueryNode>":
                    case "<RS3.ExteriorQueryNode>":
                        node = LoadExteriorQueryNode(out parents, out children);
                        break;
                    case "<ExcavationQueryNode>":
                    case "<RS3.ExcavationQueryNode>":
                        node = LoadExcavationQueryNode(out parents, out children);
                        break;
                    case "<ModelFacetQueryOperationNode>":
                    case "<RS3.ModelFacetQueryOperationNode>":
                        node = LoadModelFacetQueryOperationNode(out parents, out children);
                        break;
                    case "<ModelFacetQueryNode>":
                    case "<RS3.ModelFacetQueryNode>":
                        node = LoadModelFacetQueryNode(out parents, out children);
                        break;
                    case "<DisplacementVectorsOperationNode>":
                    case "<RS3.DisplacementVectorsOperationNode>":
                        node = LoadDisplacementVectorsOperationNode(out parents, out children);
                        break;
                    case "<DisplacementVectorsNode>":
                    case "<RS3.DisplacementVectorsNode>":
                        node = LoadDisplacementVectorsNode(out parents, out children);
                        break;
                    case "<DeformationOperationNode>":
                    case "<RS3.DeformationOperationNode>":
                        node = LoadDeformationOperationNode(out parents, out children);
                        break;

                    case "<RS3.DeformationNode>":
                    case "<DeformationNode>":
                        node = LoadDeformationNode(out parents, out children);
                        break;

                    case "<BoltContourOperationNode>":
                    case "<RS3.BoltContourOperationNode>":
                        dontSave = true;
                        break;
                    case "<BoltContourGeometryNode>":
                    case "<RS3.BoltContourGeometryNode>":
                        dontSave = true;
                        break;
                    case "<BoltOperationNode>":
                    case "<RS3.BoltOperationNode>":
                        node = LoadBoltOperationNode(out parents, out children);
                        break;
                    case "<RS3.BoltGeometryNode>":
                    case "<BoltGeometryNode>":
                        node = LoadBoltGeometryNode(out parents, out children);
                        break;
                    case "<BFPContourOperationNode>":
                    case "<RS3.BFPContourOperationNode>":
                        dontSave = true;
                        break;
                    case "<BFPContourGeometryNode>":
                    case "<RS3.BFPContourGeometryNode>":
                        dontSave = true;
                        break;
                    case "<RS3.PFPOperationNode>":
                    case "<PFPOperationNode>":
                        node = LoadPFPOperationNode(out parents, out children);
                        break;
                    case "<RS3.PFPGeometryNode>":
                    case "<PFPGeometryNode>":
                        node = LoadPFPGeometryNode(out parents, out children);
                        break;
                    case "<BeamOperationNode>":
                    case "<RS3.BeamOperationNode>":
                        node = LoadBeamOperationNode(out parents, out children);
                        break;
                    case "<RS3.BeamGeometryNode>":
                    case "<BeamGeometryNode>":
                        node = LoadBeamGeometryNode(out parents, out children);
                        break;

                    case "<LoadOperationNode>":
                    case "<RS3.LoadOperationNode>":
                        node = LoadLoadOperationNode(out parents, out children);
                        break;
                    case "<RS3.LoadGeometryNode>":
                    case "<LoadGeometryNode>":
                        node = LoadLoadGeometryNode(out parents, out children);
                        break;

                    case "<WaterSurfaceOperationNode>":
                    case "<RFC.WaterSurfaceOperationNode>":
                        node = LoadWaterSurfaceOperationNode(out parents, out children);
                        break;
                    case "<WaterSurfaceGeometryNode>":
                    case "<RFC.WaterSurfaceGeometryNode>":
                        node = LoadWaterSurfaceGeometryNode(out parents, out children);
                        break;
                    case "<WaterSurfaceByLocationNode>":
                    case "<RFC.WaterSurfaceByLocationNode>":
                        node = LoadWaterSurfaceByLocationNode(out parents, out children);
                        break;
                    case "<PWPInterpolationSurfaceOperationNode>":
                    case "<RS3.PWPInterpolationSurfaceOperationNode>":
                        node = LoadPWPInterpolationSurfaceOperationNode(out parents, out children);
                        break;
                    case "<PWPInterpolationSurfaceGeometryNode>":
                    case "<RS3.PWPInterpolationSurfaceGeometryNode>":
                        node = LoadPWPInterpolationSurfaceGeometryNode(out parents, out children);
                        break;

                    case "<DischargeSectionOperationNode>":
                    case "<RFC.DischargeSectionOperationNode>":
                        node = LoadDischargeSectionOperationNode(out parents, out children);
                        break;
                    case "<DischargeSectionGeometryNode>":
                    case "<RFC.DischargeSectionGeometryNode>":
                        // The discharge-section geometry tag maps to LoadDischargeSectionNode.
                        node = LoadDischargeSectionNode(out parents, out children);
                        break;

                    case "<RS3.PWPPointSetNode>":
                    case "<PWPPointSetNode>":
                        node = LoadPWPPointSetNode(out parents, out children);
                        break;

                    // Only the RS3-prefixed tag is recognised for this type.
                    case "<RS3.WP_LoadNode>":
                        node = LoadWP_LoadNode(out parents, out children);
                        break;

                    case "<WP_LoadOperationNode>":
                    case "<RS3.WP_LoadOperationNode>":
                        node = LoadWP_LoadOperationNode(out parents, out children);
                        break;

                    case "<RFC.AnnotationNode>":
                    case "<AnnotationNode>":
                        node = LoadAnnotationNode(out parents, out children);
                        break;

                    case "<MeshRefinementNode>":
                    case "<RS3.MeshRefinementNode>":
                        node = LoadMeshRefinementNode(out parents, out children);
                        break;
                }

                // Every record ends with a label string. It is read to move past it but is not
                // stored, whether or not the node is kept.
                string label = reader.ReadString();
                // A node is stored only when a loader returned one. None of the skip branches set
                // node, so in practice the null test decides.
                if(!dontSave && node != null) 
                {
                    if(node is GeometryNode) (node as GeometryNode).AppliedProperties.Arxive();
                    nodes.Add(node);
                    // Links are kept as UIDs for now. They are resolved in LoadParentsChildren
                    // once every record is in nodes.
                    parentsChildren.Add(new Tuple<CAD3DNode, List<string>, List<string>>(node, parents, children));
                }
                
                
                if (worker != null && timer.ElapsedMilliseconds > 100)
                {
                    // Example: at itr 250 of 1000 nodes this reports 25. At itr 0 the result is 0,
                    // and Max raises it to 1. Because itr is always below numNodes, 100 is
                    // reported only after the loop.
                    int progress = Math.Max(1, (int)(100.0 * itr / args.numNodes));
                    worker.ReportProgress(progress);
                    timer.Restart();

                }
                
            }
            // The final report marks completion, whatever percentage was last sent inside the
            // loop.
            if (worker != null)
                worker.ReportProgress(100);
        }

        /// <summary>
        /// Loads mesh operation and mesh geometry nodes from meshFileName, links them through
        /// LoadParentsChildren, and sets the project's FEMeshNode to the last mesh geometry node
        /// read. It runs on the calling thread without a long action. If the file does not exist,
        /// no reading or linking happens and FEMeshNode is set to null. Caught exceptions are not
        /// reported to the caller.
        /// </summary>
        public void ReadMeshNodes(string meshFileName)
        {
            cad_project.GeomGraph.IsDormant = true;

            // If several mesh geometry records appear, the last one wins. It stays null when the
            // file contains none.
            MeshGeometryNode meshNode = null;
            if (Alphaleonis.Win32.Filesystem.File.Exists(meshFileName))
            {
                bool validFile = false;
                try
                {
                    using (reader = new BinaryReader(Alphaleonis.Win32.Filesystem.File.Open(
                           meshFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)))
                    {



                        // validFile is set as soon as the file opens. So if a read fails part-way,
                        // linking still runs over the nodes read so far.
                        validFile = true;
                        // Mesh files start directly with an Int32 record count. There is no offset
                        // or GUID header as in the geometry file.
                        int nodeCount = reader.ReadInt32();
                        for (int i = 0; i < nodeCount; i++)
                        {
                            string nodeType = reader.ReadString();
                            CAD3DNode node = null;
                            List<string> parents = null;
                            List<string> children = null;
                            switch (nodeType)
                            {
                                case "<MeshGeometryNode>":
                                case "<RS3.MeshGeometryNode>":
                                    node = LoadMeshGeometryNode(out parents, out children);
                                    // The as-cast gives null if the loader returned a node of
                                    // another type, leaving meshNode null for this record.
                                    meshNode = node as MeshGeometryNode;
                                    break;
                                case "<MeshOperationNode>":
                                case "<RS3.MeshOperationNode>":
                                    node = LoadMeshOperationNode(out parents, out children);
                                    break;
                            }

                            // Unlike the geometry reader there is no skip list here; an unknown
                            // type adds no node.
                            if (node != null)
                            {
                                // Mesh nodes go into the same nodes map as geometry nodes, so
                                // their links can point to nodes from an earlier geometry read.
                                nodes.Add(node);
                                parentsChildren.Add(new Tuple<CAD3DNode, List<string>, List<string>>(node, parents, children));
                            }


                            // As in the geometry file, each record ends with a label string that
                            // is read and discarded.
                            string label = reader.ReadString();


                        }
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    string error = e.Message;
                }
                catch (System.IO.IOException e)
                {
                    //Used when the file open is locked by another process, or when the file is being saved or written to
                    string error = e.Message;
                }

                if (validFile)
                    LoadParentsChildren();
            }
            
            // Assigned whether or not reading succeeded, so a failed or missing file clears the
            // project's mesh node.
            rs3_project.RS3ModelGraph.FEMeshNode = meshNode;
            cad_project.GeomGraph.IsDormant = false;

        }
        /// <summary>
        /// Resolves the deferred links. For each stored node it adds every parent and child UID
        /// that exists in nodes and is not yet linked, then adds the node to the geometry graph if
        /// it is not already there. It then builds EntityPiece lists for pending
        /// SubEntityTransformationNode data and recomputes the graph bounding box. It walks the
        /// whole parentsChildren list, so a call after a second read revisits nodes from the first;
        /// the duplicate checks stop those links from being added twice.
        /// </summary>
        protected void LoadParentsChildren()
        {
            foreach (Tuple<CAD3DNode, List<string>, List<string>> pc in parentsChildren)
            {
                foreach (string pc_node in pc.Item2)
                {
                    // Both conditions must hold. UIDs not in nodes are skipped. The Any test
                    // compares by UID and ignores null entries, so a parent that is already linked
                    // is not added again.
                    if(nodes.Contains(pc_node) && 
                        !pc.Item1.Parents.Any(p=> p != null && p.UID == pc_node))
                    {
                        pc.Item1.addParent(nodes[pc_node]);
                        // KeepAlive(1000) is called after each parent, child or graph insertion,
                        // not once per loop pass.
                        project.LongActionHandler.KeepAlive(1000);
                    }
                }
                foreach (string pc_node in pc.Item3)
                {
                    // The child loop applies the same two rules as the parent loop, against the
                    // node's Children collection.
                    if(nodes.Contains(pc_node) && 
                        !pc.Item1.Children.Any(c=> c != null && c.UID == pc_node))
                    {
                        pc.Item1.addChild(nodes[pc_node]);
                        project.LongActionHandler.KeepAlive(1000);
                    }
                    
                }
                // Nodes already in the graph, for example from an earlier read with this reader,
                // are not added again.
                if (!cad_project.GeomGraph.Nodes.Contains(pc.Item1))
                {
                    cad_project.GeomGraph.addExistingConnectedNode(pc.Item1);
                    project.LongActionHandler.KeepAlive(1000);
                }
            }

            //For version 3.2 of RS3 to read files written by earlier versions
            foreach (KeyValuePair<string, List<PieceData>> pieceData in operationPieces)
            {
                
                // Unlike the link loops, these lookups have no Contains check. Each key and each
                // SuperEntityID must name a loaded node of the cast type, or the indexer or the
                // later member access throws.
                SubEntityTransformationNode operationNode = nodes[pieceData.Key] as SubEntityTransformationNode;
                List<EntityPiece> pieces = new List<EntityPiece>(pieceData.Value.Count);
                foreach (PieceData pd in pieceData.Value)
                {
                    // Each piece pairs the node named by SuperEntityID with the stored piece and
                    // level.
                    pieces.Add(new EntityPiece(nodes[pd.SuperEntityID] as GeometryNode, pd.Piece, pd.Level));
                }
                    
                // The whole piece list replaces the node's pieces in one call. Running the method
                // again rebuilds the same list from operationPieces.
                operationNode.setPieces(pieces);
            }

            // The bounding box is recomputed once, after all graph insertions and piece updates.
            cad_project.GeomGraph.computeBoundingBox();
        }

        /// <summary>
        /// Returns true for a face that has a sub-entity list, or for any LinearPath or Point
        /// whatever sub holds. It returns false for null input and for other entity types. Example:
        /// an IFace with sub null gives false, while a Point with sub null gives true.
        /// </summary>
        private bool determine_sub_entity_construction(Entity input, SubEntityList sub)
        {
            bool is_sub_entity = false;

            if (input != null)
            {
                if ((input is IFace && sub != null) || input is LinearPath || input is Point)
                    is_sub_entity = true;
            }

            return is_sub_entity;
        }
        /// <summary>
        /// Reads the header shared by every node record. It reads the UID, name and role strings,
        /// then an Int32 count followed by that many parent UIDs, then an Int32 count followed by
        /// that many child UIDs. A role of External is renamed to Geology. A zero count gives an
        /// empty list. A negative count makes the List constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void LoadCommonNodeData(out string uID, out string name, out string role, out List<string> parents, out List<string> children)
        {
            uID = reader.ReadString();
            name = reader.ReadString();
            role = reader.ReadString();

            //if role = external convert from legacy to Geology?
            if (role == "External") role = "Geology";

            // The count is also used as the list's capacity, so the list never reallocates while
            // it is filled.
            int parentCount = reader.ReadInt32();
            parents = new List<string>(parentCount);
            for (int i = 0; i < parentCount; i++)
                parents.Add(reader.ReadString());

            int childrenCount = reader.ReadInt32();
            children = new List<string>(childrenCount);
            for (int i = 0; i < childrenCount; i++)
                children.Add(reader.ReadString());
        }
        /// <summary>
        /// Reads the layout shared by geometry records after the common node header. In order it
        /// reads the original and clean entities, a label model, the external-divided flag, an
        /// optional applied-property block, a selection flag, and, for face entities only, a
        /// sub-entity list. Every out value is assigned on every path. When a block is absent,
        /// callers get an empty property list and a null sub.
        /// </summary>
        private void LoadCommonGeometryNodeData(out string uID, out string name, out string role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected,
            out SubEntityList sub)
        {
            LoadCommonNodeData(out uID, out name, out role, out parents, out children);

            //Load entities and label
            LegacyEyeshotBinReader reader_el = new LegacyEyeshotBinReader(reader);
            // The original entity is read before the clean one, and this order must match the
            // file.
            origEntity = reader_el.LoadElement();
            cleanEntity = reader_el.LoadElement();

            // The label model follows the two entities directly.
            label = LoadLabelModel();

            // flags
            isExternalDivided = reader.ReadBoolean();

            //fixes for issue responding to selection changing 
            appliedProperties = new List<Tuple<string, string>>(cad_project.PropertyLibrary.Count);
            // A fixed marker string in place of the block means there are no applied properties.
            // Otherwise an Int32 count follows, then that many pairs of property ID and
            // application type strings, then a closing string.
            string appliedPropData = reader.ReadString();
            if (appliedPropData != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                int propertyCount = reader.ReadInt32();
                for (int i = 0; i < propertyCount; i++)
                {
                    string propID = reader.ReadString();
                    string appType = reader.ReadString();
                    appliedProperties.Add(new Tuple<string, string>(propID, appType));
                }
                // The closing string is read only to move the stream past the block.
                string endDataLabel = reader.ReadString();
            }
            // The stored selection flag is read to stay aligned with the file but then discarded.
            // Loaded nodes always start unselected.
            isSelected = reader.ReadBoolean(); isSelected = false;

            //Load Sub Entity List
            if (cleanEntity is IFace)
            {
                // For faces an Int32 comes first. A value of -1 means there is no sub-entity list.
                // Any other value is passed to fromSerialObject as FirstItem, because that count
                // has already been read from the stream here.
                int entitiesCount = reader.ReadInt32();
                if (entitiesCount == -1)
                {
                    sub = null;
                }
                else
                {
                    // The clean entity is regenerated with Regen(0) before the list is filled. The
                    // map passes the REQUIRES_SUBENTITIES flag and the count already read.
                    sub = new SubEntityList(null, true);

                    cleanEntity.Regen(0);
                    Dictionary<string, object> objMap = new Dictionary<string, object>();
                    objMap.Add("REQUIRES_SUBENTITIES", true);
                    objMap.Add("FirstItem", entitiesCount);
                    sub.fromSerialObject(reader, version, objMap);
                }
            }
            else sub = null;

        }

        /// <summary>
        /// Extends the common geometry layout for boundary-application records. It adds an Int32
        /// EntityLevel and an optional list of Int32 sub-entity piece indices. The list is present
        /// only when the next string equals HasSubEntityPieceIdxs. Otherwise the stream is moved
        /// back to where it was, so the caller reads those bytes again. subEntitiesIdx is an empty
        /// list when the block is absent.
        /// </summary>
        private void LoadCommonBoundaryApplicationGeometryNodeData(out string uID, out string name, out string role, out List<string> parents, out List<string> children,
    out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected,
    out SubEntityList sub, out EntityLevel applied_on, out List<int> subEntitiesIdx)
        {
            LoadCommonGeometryNodeData(out uID, out name, out role, out parents, out children,
                out origEntity, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected,
                out sub);

            // The cast has no range check. An integer with no matching named member still becomes
            // an EntityLevel value.
            applied_on = (EntityLevel)reader.ReadInt32();

            subEntitiesIdx = new List<int>();
            // The position is saved before the check string is read, because that read consumes a
            // length-prefixed string. Without the rewind, the next field would start partway into
            // other data.
            long pos = reader.BaseStream.Position;
            string hasSubEntityIndices = reader.ReadString();
            if (hasSubEntityIndices.Equals("HasSubEntityPieceIdxs"))
            {
                int indicesCount = reader.ReadInt32();
                subEntitiesIdx = new List<int>(indicesCount);
                for (int i = 0; i < indicesCount; i++)
                {
                    subEntitiesIdx.Add(reader.ReadInt32());
                }
            }
            else reader.BaseStream.Position = pos;

        }

        /// <summary>
        /// Creates the parameter object for a primitive from its type name and lets it read its own
        /// data from the shared reader, using the version argument. That argument hides the version
        /// field. An unrecognised name returns null and reads nothing, so the stream stays just
        /// after param_id and callers must handle null.
        /// </summary>
        private PrimitiveParameters load_primitive_parameters(string param_id, Double version)
        {
            PrimitiveParameters parameter = null;
            switch (param_id)
            {
                case "BoxParameters":
                    parameter = new PrimitiveBoxParameters(); break;
                case "CylinderParameters":
                    parameter = new PrimitiveCylinderParameters(); break;
                case "ConeParameters":
                    parameter = new PrimitiveConeParameters(); break;
                case "SphereParameters":
                    parameter = new PrimitiveSphereParameters(); break;
                case "TorusParameters":
                    parameter = new PrimitiveTorusParameters(); break;
                case "SpringParameters":
                    parameter = new PrimitiveSpringParameters(); break;
                case "EllipsoidParameters":
                    parameter = new PrimitiveEllipsoidParameters(); break;
                case "PolylineParameters":
                    parameter = new PolylineParameters(); break;
            }


            // Deserialisation happens only for a recognised type. Each parameter class reads its
            // own fields from the current position.
            if (parameter != null)
                parameter.FromSerial(reader, version);

            return parameter;
        }


    }
}
