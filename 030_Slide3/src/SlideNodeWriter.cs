using System.Collections.Generic;
using System.IO;
using System.Xml;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Writes the model graph of a slope in the layout SlideNodeReader reads: the root label
    /// "SLIDE_MODEL_GRAPH" with the geometry node version in the metadata, then one object per
    /// node named by its file label. Node types the base writer knows are written there; the
    /// slope-specific ones are written here, field for field in the order their loaders read.
    /// </summary>
    public class SlideNodeWriter : NodeWriter
    {
        public const string SLIDE_MODEL_GRAPH_FILE_ROOT_LABEL = "SLIDE_MODEL_GRAPH";

        public SlideNodeWriter(Project project_) : base(project_)
        {
            numGeomNodes = project.GeomGraph.Nodes.Count;
        }

        protected override void WriteHeader(Stream geometry_stream)
        {
            base.WriteHeaderWithRootLabel(geometry_stream, SLIDE_MODEL_GRAPH_FILE_ROOT_LABEL);
            _shDoc.addVersionMetadata(PersisterConstants.SLIDE3_GEOMETRY_NODE_VERSION_LABEL, PersisterConstants.SLIDE3_GEOMETRY_NODE_VERSION, "F3");
        }

        protected override bool WriteNode(string nodeType, CAD3DNode node)
        {
            // Node types the base writer knows are written there.
            if (base.WriteNode(nodeType, node))
                return true;

            switch (nodeType)
            {
                // The slope limit geometry nodes carry only the common geometry node data.
                case SlopeLimitGeometryNode.FILE_LABEL:
                case SlopeLimitAreaNode.FILE_LABEL:
                case SlopeLimitEntityNode.FILE_LABEL:
                case SlopeLimitNonProjectionSurfaceNode.FILE_LABEL:
                case SlopeLimitZLimitSurfaceNode.FILE_LABEL:
                    CreateCommonGeometryNodeData(node as GeometryNode);
                    return true;
                // Tension crack and weak layer surfaces carry the common geometry node data; their
                // operation nodes carry their common data, the ID of their property and whether
                // their parent may be deleted.
                case TensionCrackGeometryNode.FILE_LABEL:
                case TensionCrackByLocationNode.FILE_LABEL:
                case WeakLayerSurfaceGeometryNode.FILE_LABEL:
                case WeakLayerSurfaceByLocationNode.FILE_LABEL:
                    CreateCommonGeometryNodeData(node as GeometryNode);
                    return true;
                case "SlopeLimitOperationNode":
                    SlopeLimitOperationNode sl = node as SlopeLimitOperationNode;
                    CreateCommonNodeData(sl);
                    _shCurrentNodeObject.Write(sl.SlopeLimitProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(sl.IsParentDeletable);
                    return true;
                // A focus search region carries the common geometry node data and the ID of its
                // settings; the grid of a grid search is written without its entity.
                case FocusSearchGeometryNode.FILE_LABEL:
                    FocusSearchGeometryNode fs = node as FocusSearchGeometryNode;
                    CreateCommonGeometryNodeData(fs);
                    _shCurrentNodeObject.Write(fs.settings?.ID ?? "");
                    return true;
                case GridSearchGeometryNode.FILE_LABEL:
                    CreateNoEntityGeometryNodeData(node as GeometryNode);
                    return true;
                case WeakLayerSurfaceOperationNode.FILE_LABEL:
                    WeakLayerSurfaceOperationNode wl = node as WeakLayerSurfaceOperationNode;
                    CreateCommonNodeData(wl);
                    _shCurrentNodeObject.Write(wl.WeakLayerProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(wl.IsParentDeletable);
                    return true;
                case TensionCrackOperationNode.FILE_LABEL:
                    TensionCrackOperationNode tc = node as TensionCrackOperationNode;
                    CreateCommonNodeData(tc);
                    _shCurrentNodeObject.Write(tc.TensionCrackProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(tc.IsParentDeletable);
                    return true;
                // Anisotropic, multiplanar and user-defined surfaces: the geometry nodes carry the
                // common geometry node data, the operation nodes their common data, the ID of their
                // property and whether their parent may be deleted.
                case "AnisotropicSurfaceGeometryNode":
                case "AnisotropicSurfaceByLocationNode":
                case MultiplanarSurfaceGeometryNode.FILE_LABEL:
                case UserDefinedSurfaceGeometryNode.FILE_LABEL:
                    CreateCommonGeometryNodeData(node as GeometryNode);
                    return true;
                case "AnisotropicSurfaceOperationNode":
                    AnisotropicSurfaceOperationNode an = node as AnisotropicSurfaceOperationNode;
                    CreateCommonNodeData(an);
                    _shCurrentNodeObject.Write(an.AnisotropicSurfaceProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(an.IsParentDeletable);
                    return true;
                case MultiplanarSurfaceOperationNode.FILE_LABEL:
                    MultiplanarSurfaceOperationNode mp = node as MultiplanarSurfaceOperationNode;
                    CreateCommonNodeData(mp);
                    _shCurrentNodeObject.Write(mp.MultiplanarSurfaceProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(mp.IsParentDeletable);
                    return true;
                case UserDefinedSurfaceOperationNode.FILE_LABEL:
                    UserDefinedSurfaceOperationNode ud = node as UserDefinedSurfaceOperationNode;
                    CreateCommonNodeData(ud);
                    _shCurrentNodeObject.Write(ud.UserDefinedSurfaceProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(ud.IsParentDeletable);
                    return true;
                // The planes cutting a volume are a splitter: only the common data goes in the
                // graph stream, the split maps go to the geometry database.
                case MultiplanarIntersectedPlanesNode.FILE_LABEL:
                    CreateSplitterNode(node as SplitterNode);
                    return true;
                // A user-defined slip surface node is written without its entity; the control point
                // grid of a NURBS surface and the pore pressure point sets with theirs.
                case SurfaceNode.FILE_LABEL:
                    CreateNoEntityGeometryNodeData(node as GeometryNode);
                    return true;
                case NurbControlPointGridNode.FILE_LABEL:
                case "PWPPointSetNode":
                    CreateCommonGeometryNodeData(node as GeometryNode);
                    return true;
                // Boreholes: the application node carries its common data, each borehole its
                // common data, flags and the ID of its borehole property.
                case "BoreholeApplicationNode":
                    CreateBoreholeApplicationNode(node as BoreholeApplicationNode);
                    return true;
                case "BoreholeNode":
                    CreateBoreholeNode(node as BoreholeNode);
                    return true;
                // Loads and ponded water loads: the operations in the property applicator layout
                // (loads with their application parameters), the geometry in the boundary
                // application layout.
                case LoadOperationNode.NodeFileLabel:
                    CreateLoadOperationNode(node as LoadOperationNode);
                    return true;
                case LoadGeometryNode.NodeFileLabel:
                    CreateLoadGeometryNode(node as LoadGeometryNode);
                    return true;
                case "WP_LoadOperationNode":
                    CreatePropertyApplicatorNode(node as PropertyApplicatorNode);
                    return true;
                case "WP_LoadNode":
                    CreateBoundaryApplicationGeometryNode(node as BoundaryApplicationGeometryNode);
                    return true;
                // Supports: bolt operations and bolt geometry, and geosynthetic sheets.
                case "BoltOperationNode":
                    CreateSlideBoltOperationNode(node as BoltOperationNode);
                    return true;
                case "BoltGeometryNode":
                    CreateSlideBoltGeometryNode(node as BoltGeometryNode);
                    return true;
                case SlideGeosyntheticNode.FILE_LABEL:
                    CreateSlideGeosyntheticNode(node as SlideGeosyntheticNode);
                    return true;
                // Sections: a section carries the ID of its section data, a multi-section
                // operation the IDs of its sections' data, a section cut its plane, the IDs of the
                // cut nodes and whether it cuts a surface result.
                case "SlideSectionNode":
                    CreateSectionNode(node as SectionNode);
                    return true;
                case "SlideMultiSectionOperationNode":
                    CreateMultiSectionOperationNode(node as MultiSectionOperationNode);
                    return true;
                case "SlideSectionCutNode":
                    SlideSectionCutNode cut = node as SlideSectionCutNode;
                    CreateSectionCutNode(cut);
                    _shCurrentNodeObject.Write(cut.IsSurfaceResultCut);
                    return true;
                // A user-defined results volume is a primitive: its geometry data and parameters.
                case "UserDefinedResultsVolume":
                    CreatePrimitiveGeomNode(node as PrimitiveGeomNode);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The bolt application properties (the placement, then the slope's pile rotation and
        /// anchored edges, from bolt version 1.002), the property applicator data and the
        /// application parameters. Parameters missing on the node are written as the apply-to-all
        /// mode the reader takes for files without them.
        /// </summary>
        private void CreateSlideBoltOperationNode(BoltOperationNode n)
        {
            _shDoc.addVersionMetadata("RFC_BOLT_VERSION_LABEL", SlideBoltApplicationProperties.SLIDE_BOLT_APP_PROPS_VERSION, "F3");

            SlideBoltApplicationProperties slideAppProps = n.BoltAppProps as SlideBoltApplicationProperties;
            if (slideAppProps != null)
            {
                slideAppProps.toSerialObject(_shCurrentNodeObject, _shDoc);
            }
            else
            {
                // Plain bolt placement: the slope fields follow at their defaults.
                (n.BoltAppProps ?? new BoltApplicationProperties()).toSerialObject(_shCurrentNodeObject, _shDoc);
                _shCurrentNodeObject.Write(0.0);
                _shCurrentNodeObject.Write(false);
                _shCurrentNodeObject.Write(false);
                _shCurrentNodeObject.Write(false);
                _shCurrentNodeObject.Write(false);
            }

            CreatePropertyApplicatorNode(n);

            BCApplicationWizardParameters parameters = n.bc_application_parameters;
            if (parameters == null)
            {
                parameters = new BCApplicationWizardParameters();
                parameters.mode = BCGeometryApplicationMode.applyToAllStaticBoundaries;
            }
            parameters.Write(_shCurrentNodeObject);
        }

        /// <summary>
        /// The boundary application data, then the start and end locations, each a count followed
        /// by the points, and the piece index of each bolt, a count followed by the indices.
        /// </summary>
        private void CreateSlideBoltGeometryNode(BoltGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);

            _shCurrentNodeObject.Write(n.StartLocations.Count);
            foreach (Point3D p in n.StartLocations)
            {
                _shDoc.pointToBinary(p);
            }
            _shCurrentNodeObject.Write(n.EndLocations.Count);
            foreach (Point3D p in n.EndLocations)
            {
                _shDoc.pointToBinary(p);
            }

            _shCurrentNodeObject.Write(n.BoltIndexToPieceIndex.Count);
            foreach (int i in n.BoltIndexToPieceIndex)
            {
                _shCurrentNodeObject.Write(i);
            }
        }

        /// <summary>
        /// The common geometry data, then the four corners and the four anchored-edge flags.
        /// </summary>
        private void CreateSlideGeosyntheticNode(SlideGeosyntheticNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shDoc.pointToBinary(n.Pt1);
            _shDoc.pointToBinary(n.Pt2);
            _shDoc.pointToBinary(n.Pt3);
            _shDoc.pointToBinary(n.Pt4);
            _shCurrentNodeObject.Write(n.Seg1Anchored);
            _shCurrentNodeObject.Write(n.Seg2Anchored);
            _shCurrentNodeObject.Write(n.Seg3Anchored);
            _shCurrentNodeObject.Write(n.Seg4Anchored);
        }

        /// <summary>
        /// The section plane, then the 2D model it was exported to: result file and 2D file, the
        /// slope direction, the minimum surfaces of each analysis type (points in the section's
        /// coordinates, as 3D points with Z 0), the read and export times as XML date text, and
        /// whether the 2D model was changed. A plain section plane writes empty values.
        /// </summary>
        protected override void CreateSectionPlaneNode(SectionPlaneNode section_plane_node)
        {
            base.CreateSectionPlaneNode(section_plane_node);

            SlideSectionPlaneNodeData data = section_plane_node.section_data as SlideSectionPlaneNodeData ?? new SlideSectionPlaneNodeData();
            _shCurrentNodeObject.Write(data.ResultFileName ?? "");
            _shCurrentNodeObject.Write(data.Slide2FileLocation ?? "");
            _shCurrentNodeObject.WriteEnum(data.SlopeFailureDirection);

            Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>> surfaces = data.AnalysisTypeToMinSurfacesDict ?? new Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>>();
            _shCurrentNodeObject.Write(surfaces.Count);
            foreach (List<GlobalMinimumSurface> gmses in surfaces.Values)
            {
                _shCurrentNodeObject.Write(gmses.Count);
                foreach (GlobalMinimumSurface gms in gmses)
                {
                    _shCurrentNodeObject.Write(gms.ID);
                    _shCurrentNodeObject.Write(gms.DataMode);
                    _shDoc.pointToBinary(new Point3D(gms.Center.X, gms.Center.Y, 0));
                    _shCurrentNodeObject.Write(gms.AnalysisTypeToFS.Count);
                    foreach (KeyValuePair<SlideAnalysisTypes, double> fs in gms.AnalysisTypeToFS)
                    {
                        _shCurrentNodeObject.WriteEnum(fs.Key);
                        _shCurrentNodeObject.Write(fs.Value);
                    }
                    _shCurrentNodeObject.Write(gms.Vertices.Count);
                    foreach (System.Windows.Point v in gms.Vertices)
                    {
                        _shDoc.pointToBinary(new Point3D(v.X, v.Y, 0));
                    }
                    _shCurrentNodeObject.Write(gms.Radius);
                    _shCurrentNodeObject.Write(gms.B1);
                    _shDoc.pointToBinary(new Point3D(gms.EntryPoint.X, gms.EntryPoint.Y, 0));
                    _shDoc.pointToBinary(new Point3D(gms.ExitPoint.X, gms.ExitPoint.Y, 0));
                    _shCurrentNodeObject.WriteEnum(gms.AnalysisType);
                    _shCurrentNodeObject.Write(gms.FOS);
                }
            }

            _shCurrentNodeObject.Write(XmlConvert.ToString(data.ResultReadTime, XmlDateTimeSerializationMode.Local));
            _shCurrentNodeObject.Write(XmlConvert.ToString(data.ExportTime, XmlDateTimeSerializationMode.Local));
            _shCurrentNodeObject.Write(data.ModifiedInSlide2);
        }
    }
}
