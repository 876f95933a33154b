/*
 * Reads a saved model's node graph from a binary stream, adding the model-specific node types to
 * the base NodeReader. ReadNode offers each stored type name to the base reader first. Types the
 * base declines go by name to a private loader; mesh-dependent result types and unknown names are
 * marked as skipped. Each loader reads its fields from _shCurrentNodeObject in a fixed order,
 * builds the node inside project.LongActionHandler.ExecOnGUI, and resolves stage and property ids
 * against the inherited stages and propertyData collections. UpdateBCConnections hides parent
 * geometries that a load or bolt operation was not applied to, and the section overrides build
 * section plane nodes from stream or supplied data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;


namespace Slide3
{
   /// <summary>
   /// StreamNodeReader with knowledge about derived classes
   /// </summary>
   public class SlideNodeReader : NodeReader
   {
      /// <summary>
      /// Passes the project straight to the base reader. Everything the loaders use, such as
      /// stages, propertyData, parentsChildren, _shDoc and _shCurrentNodeObject, is inherited
      /// rather than declared in this class.
      /// </summary>
      public SlideNodeReader(Project project_) : base(project_)
      { }



      /// <summary>
      /// Every path returns true, so callers learn the outcome from newn and skipNode instead. A
      /// recognised type fills newn from its loader. The listed mesh-dependent types and any
      /// unknown name set skipNode and leave newn null. A type the base reader handles returns with
      /// whatever the base assigned.
      /// </summary>
      override protected bool ReadNode(
          string nodeType, 
          out CAD3DNode newn, out bool skipNode,
          out List<string> parents, out List<string> children,
          GeometryNodesReadArgs readArgs)
      {
         // we need to initialize these fully in children class, we can't call base first because the
         // base would skip the RFC stuff if it returned true, we need to nest the true conditions
         // because if the base returns false, it never initializes the out variables
         parents = new List<string>();
         children = new List<string>();
         newn = null;
         // The base reader gets first refusal on every node type; when it recognises one, the node
         // is reported as handled, so the Slide-specific cases below are only reached for types the
         // base does not handle.
         if (base.ReadNode(nodeType, out newn, out skipNode, out parents, out children, readArgs))
         {
            // Geometry nodes created by the base reader get the same Arxive call as those built by
            // the loaders below, so both routes leave applied properties in one state.
            if (newn is GeometryNode)
            {
               // by default all nodes are not arxived, no setter on IsArxived
               (newn as GeometryNode).AppliedProperties.Arxive();
            }
            return true;
         }
         else
         {
            // inner false
            skipNode = false; // inner false overrides the outer and says don't skip this node for mesh loaded nodes
         }


         // Some loaders are reached by two stored spellings, such as "Slide.BoltOperationNode" and
         // "BoltOperationNode", or "Slide.WP_LoadNode" and "WP_LoadNode", so either name yields
         // the same node type.
         switch (nodeType)
         {
         case "BoreholeApplicationNode":
            newn = LoadBoreholeApplicationNode(out parents, out children);
            break;
         case "BoreholeNode":
            newn = LoadBoreholeNode(out parents, out children);
            break;
         case "PredividedExternalPieceNode":
            newn = LoadPredividedExternalPieceNode(out parents, out children);
            break;
         case "ExternalSplitterNode":
            newn = LoadExternalSplitterNode(out parents, out children);
            break;
         case "ExternalPresplittedNode":
            newn = LoadExternalPresplittedNode(out parents, out children);
            break;
         case "Slide.BoltOperationNode":
         case "BoltOperationNode":
            newn = LoadBoltOperationNode(out parents, out children);
            break;
         case "BoltGeometryNode":
            newn = LoadBoltGeometryNode(out parents, out children);
            break;
         case "LoadOperationNode":
            // These loaders take parents and children by ref, so they get the lists the base call
            // left in those variables, not the fresh lists created at the top. The base call
            // overwrote them through its out parameters.
            newn = LoadLoadOperationNode(ref parents, ref children);
            break;
         case "LoadGeometryNode":
            newn = LoadLoadGeometryNode(ref parents, ref children);
            break;
         case "PWPPointSetNode":
            newn = LoadPWPPointSetNode(out parents, out children);
            break;
         case "Slide.WP_LoadNode":
         case "WP_LoadNode":
            newn = LoadWP_LoadNode(out parents, out children);
            break;
         case "WP_LoadOperationNode":
            newn = LoadWP_LoadOperationNode(out parents, out children);
            break;
         case "UserDefSurfaceNode":
            newn = LoadSurfaceNode(out parents, out children);
            break;
         case "NurbCPGrid":
            newn = LoadNurbCPGridNode(out parents, out children);
            break;
         case "AnisotropicSurfaceOperationNode":
            newn = LoadAnisotropicSurfaceOperationNode(out parents, out children);
            break;
         case "AnisotropicSurfaceGeometryNode":
            newn = LoadAnisotropicSurfaceGeometryNode(out parents, out children);
            break;
         case "AnisotropicSurfaceByLocationNode":
            newn = LoadAnisotropicSurfaceByLocationNode(out parents, out children);
            break;
         case "SlopeLimitOperationNode":
            newn = LoadSlopeLimitOperationNode(out parents, out children);
            break;
         case "SlopeLimitGeometryNode":
            newn = LoadSlopeLimitGeometryNode(out parents, out children);
            break;
         case "SlopeLimitAreaNode":
            newn = LoadSlopeLimitAreaNode(out parents, out children);
            break;
         case "SlopeLimitEntityNode":
            newn = LoadSlopeLimitEntityNode(out parents, out children);
            break;
         case "SlopeLimitZLimitSurfaceNode":
            newn = LoadSlopeLimitZLimitSurfaceNode(out parents, out children);
            break;
         case "SlopeLimitNonProjectionSurfaceNode":
            newn = LoadSlopeLimitNonProjectionSurfaceNode(out parents, out children);
            break;
         case "FocusSearchGeometryNode":
            newn = LoadFocusSearchGeometryNode(out parents, out children);
            break;
         case "WeakLayerSurfaceOperationNode":
            newn = LoadWeakLayerOperationNode(out parents, out children);
            break;
         case "WeakLayerSurfaceGeometryNode":
            newn = LoadWeakLayerGeometryNode(out parents, out children);
            break;
         case "WeakLayerSurfaceByLocationNode":
            newn = LoadWeakLayerSurfaceByLocationNode(out parents, out children);
            break;
         case "MultiplanarSurfaceOperationNode":
            newn = LoadMultiPlanarSurfaceOperationNode(out parents, out children);
            break;
         case "MultiplanarSurfaceGeometryNode":
            newn = LoadMultiPlanarSurfaceGeometryNode(out parents, out children);
            break;
         case "UserDefinedSurfaceOperationNode":
            newn = LoadUserDefinedOperationNode(out parents, out children);
            break;
         case "UserDefinedSurfaceGeometryNode":
            newn = LoadUserDefinedGeometryNode(out parents, out children);
            break;
         case "GridSearchGeometryNode":
            newn = LoadGridSearchNode(out parents, out children);
            break;
         case "TensionCrackOperationNode":
            newn = LoadTensionCrackOperationNode(out parents, out children);
            break;
         case "TensionCrackGeometryNode":
            newn = LoadTensionCrackGeometryNode(out parents, out children);
            break;
         case "TensionCrackByLocationNode":
            newn = LoadTensionCrackByLocationNode(out parents, out children);
            break;
         case "MultiplanarIntersectedPlanesNode":
            newn = LoadMultiPlanarIntersectionGeometryNode(out parents, out children);
            break;
         case "SlideSectionNode":
            // Section and multi-section loaders also take ref lists. They come from the base
            // reader, because this class overrides only the section instantiation hooks further
            // down.
            newn = LoadSectionNode(ref parents, ref children);
            break;
         case "SlideMultiSectionOperationNode":
            newn = LoadMultiSectionOperationNode(ref parents, ref children);
            break;
         case "SlideSectionCutNode":
            newn = LoadSlideSectionCutNode(out parents, out children);
            break;
         case "SlideGeosyntheticNode":
            newn = LoadSlideGeosyntheticNode(out parents, out children);
            break;
         case "UserDefinedResultsVolume":
            newn = LoadUserDefinedResultsVolumeNode(out parents, out children);
            break;
         // skipping, we do not want to read any of the dependent on mesh stuff
         case "BoltContourGeometryNode":
         case "PolylineQueryNode":
         case "YieldedElementSet":
         case "ExteriorQueryNode":
         case "MeshOperationNode":
         case "MeshGeometryNode":
         case "BombardmentNode":
         case "SSRGeomNode":
         case "FluidFlowQueryNode":
         case "MeshRefinementNode":
         case "SSRExcludeGeomNode":
         case "CuttingPlaneResultNode":
         case "DischargeSectionQueryOperationNode":
         case "DischargeSectionOperationNode":
         case "ModelFacetQueryOperationNode":
         case "DischargeSectionGeometryNode":
         case "BoltContourOperationNode":
         case "ExcavationQueryNode":
         case "ModelFacetQueryNode":
         case "StressRibbonQueryNode":
         case "MeshOperationNode2017":
         case "PlaneQueryNode":
         case "IsosurfaceNode":
         case "DischargeSectionQueryGeometryNode":
         case "AllResultNode":
         case "PWPInterpolationSurfaceOperationNode":
         case "PWPInterpolationSurfaceGeometryNode":
            // newn stays null here, so the GeometryNode check after the switch does nothing, and
            // the method returns true with skipNode set.
            skipNode = true;
            break;
         case "ImportedBoltGeometryNode":
            // The bolt property library comes from the project only when the project is a
            // SlideProject. Otherwise the null-conditional passes null to the loader.
            newn = LoadImportedBoltGeometryNode(ref parents, ref children, (project as SlideProject)?.BoltPropsLibrary);
            break;
         default:
            // Unknown type names are skipped like the mesh-dependent list but return at once. They
            // miss the Arxive step, which a null newn would not reach anyway.
            skipNode = true;
            return true;
         }

         // Only results that are GeometryNode instances get Arxive. Null results and nodes of
         // other types pass through unchanged.
         if (newn is GeometryNode)
         {
            // by default all nodes are not arxived, no setter on IsArxived
            (newn as GeometryNode).AppliedProperties.Arxive();
         }

         return true;
      }

      /// <summary>
      /// A null root label becomes the default graph label before the base header read. Any other
      /// value is passed through unchanged, and the base fills the log.
      /// </summary>
      override protected void ReadHeader(Stream stream, string rootLabel, out string log)
      {
         if (rootLabel == null)
         {
            rootLabel = "SLIDE_MODEL_GRAPH";
         }

         base.ReadHeader(stream, rootLabel, out log);
      }

      /// <summary>
      /// Needs only the common node data. The node starts with an empty geometry list and is
      /// attached to the BoreholeContainer of GeomGraph, viewed through an as-cast to
      /// SlideModelGraph.
      /// </summary>
      private CAD3DNode LoadBoreholeApplicationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
         BoreholeApplicationNode n = null;

         // The constructor runs inside the delegate given to ExecOnGUI, and n is read right after
         // the call. The lines that follow therefore depend on the delegate having run before
         // ExecOnGUI returns. The same pattern appears in every stream loader below.
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new BoreholeApplicationNode(UID,
                                                Name,
                                                new List<GeometryNode>(),
                                                (cad_project.GeomGraph as SlideModelGraph).BoreholeContainer
            );
         });

         // Role is set outside the delegate, from the value read with the common node data.
         n.Role = Role;

         return n;
      }
      private CAD3DNode LoadBoreholeNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

         // After the common data, the fields are read in stored order: external-divided flag,
         // selected flag, then the borehole property id. Reordering these reads would shift every
         // later read for this node.
         bool isExternalDivided = _shCurrentNodeObject.ReadBoolean();
         bool isSelected = _shCurrentNodeObject.ReadBoolean();
         isSelected = false;
         string borehole_prop_id = _shCurrentNodeObject.ReadString();
         BoreholeData applied_borehole_prop = null;
         // Scans the project's borehole library in order and stops at the first entry whose ID
         // equals the stored id. If nothing matches, applied_borehole_prop stays null and the node
         // is built and applied with null.
         foreach (BoreholeData borehole_prop in (project as SlideProject).BoreholePropsLibrary)
         {
            if (borehole_prop.ID == borehole_prop_id)
            {
               applied_borehole_prop = borehole_prop;
               break;
            }
         }

         BoreholeNode n = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The trailing true flag is passed to the constructor together with the container from
            // the model graph. The property found above is the node's initial borehole data.
            n = new BoreholeNode(UID,
                                 applied_borehole_prop,
                                 (cad_project.GeomGraph as SlideModelGraph).BoreholeContainer,
                                 true
            );

            // The external-divided flag read from the stream is applied through the graph helper,
            // not set on the node directly.
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            // Role is fixed to BOREHOLE_ROLE here. The Role value read with the common data is not
            // used for this node.
            n.Role = SlideModelGraph.BOREHOLE_ROLE;
            // this bypasses checks, need to use a serialzed id instead of a typed id and then grab from the props library
            n.ApplyPropertyForAllStages(applied_borehole_prop);
            n.IsSelected = isSelected;
         });

         return n;
      }
      /// <summary>
      /// A predivided external piece uses the common geometry reader overload that also returns a
      /// stored volume, followed by one extra string.
      /// </summary>
      private CAD3DNode LoadPredividedExternalPieceNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         Entity origEntity, cleanEntity;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList SubentityList;
         double Volume;
         // This overload returns a Volume in addition to the usual fields. The value is applied
         // after construction through UpdateVolume, once the sub-entities are rebuilt.
         LoadCommonGeometryNodeData(out UID,
                                    out Name,
                                    out Role,
                                    out parents, out children,
                                    out origEntity, out cleanEntity,
                                    out label,
                                    out isExternalDivided,
                                    out appliedProperties,
                                    out isSelected,
                                    out SubentityList, out Volume);

         // extra data to read here
         string sourceSurfaceNodeUID = _shCurrentNodeObject.ReadString();

         // The source surface UID read just above moves the stream past this type's extra field.
         // It is not passed to the node constructor.
         PredividedExternalPieceNode n = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new PredividedExternalPieceNode(UID, Name, origEntity, cleanEntity,
                                                label,
                                                cad_project.GeomGraph,
                                                true);
            // SetEntityData links the clean entity to the new node. It runs inside the delegate,
            // right after construction and before the flag, role and property steps.
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            // Each tuple pairs a stage id (Item1) with a property id (Item2). Tuples whose stage
            // is missing from stages are dropped. Otherwise the property id is resolved in
            // propertyData, except that the reserved null marker string applies null at that
            // stage. Example: (s1, P) with s1 known applies P at s1; (s9, P) with s9 unknown
            // changes nothing.
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });

         // Sub-entities are rebuilt from the stored list using _shDoc after the node exists,
         // outside the GUI delegate. UpdateVolume then sets the volume read with the common data.
         n.Sub.BuildFromVersion(SubentityList, _shDoc);
         n.UpdateVolume(Volume);

         return n;
      }
      private CAD3DNode LoadBoltOperationNode(out List<string> parents, out List<string> children)
      {
         // The bolt version label from the document decides further down whether BC application
         // parameters follow in this node's data.
         double version = _shDoc.getVersionMetadata("RFC_BOLT_VERSION_LABEL");

         SlideBoltApplicationProperties boltAppProps = new SlideBoltApplicationProperties();
         // The bolt application properties are read from the current node object before the
         // property-applicator fields, matching the stored order.
         boltAppProps.fromSerialObject(_shCurrentNodeObject, _shDoc);

         // The generic applicator loader reads the shared operation fields and sets parents and
         // children. Its node serves only as a source of values for the bolt operation built next
         // and is not returned.
         PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

         SlideBoltOperationNode nn = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Copied from the applicator node: UID, Name, SubEntityPieces, AppliedProperty,
            // Duration and GeomGraph. The child geometry list starts empty, the bolt properties
            // read above are attached, and the remaining slots get null.
            nn = new SlideBoltOperationNode(n.UID, n.Name,
                                           new List<GeometryNode>(),
                                           n.SubEntityPieces,
                                           null, null,
                                           n.AppliedProperty,
                                           boltAppProps,
                                           n.Duration,
                                           n.GeomGraph,
                                           null,
                                           null,
                                           null);
         });

         // If construction left no BC parameters, a default object in apply-to-all-static mode is
         // created. A node from this loader therefore never carries null parameters, and
         // UpdateBCConnections can read their mode.
         if (nn.bc_application_parameters == null)
         {
            nn.bc_application_parameters = new BCApplicationWizardParameters();
            nn.bc_application_parameters.mode = BCGeometryApplicationMode.applyToAllStaticBoundaries; // references no geometry, like the apply-to-all modes
         }
         // Version gate. A version of 1.001 or later reads BC parameters from the stream over the
         // defaults; 1.0 keeps the defaults. A NaN version fails the comparison and also skips the
         // read.
         if (version >= 1.001)
         {
            nn.bc_application_parameters.Read(_shCurrentNodeObject);
         }

         return nn;
      }

      private CAD3DNode LoadBoltGeometryNode(out List<string> parents, out List<string> children)
      {
         string UID, Name, Role;
         Entity origEntity, cleanEntity;
         EntityLevel appliedOn;
         List<int> subEntitiesIdx;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList SubEntityList;
         
         // The boundary-application variant returns the common geometry data plus the entity level
         // the bolt applies on and the list of sub-entity indices.
         LoadCommonBoundaryApplicationGeometryNodeData(
            out UID,
            out Name,
            out Role,
            out parents, out children,
            out origEntity, out cleanEntity,
            out label,
            out isExternalDivided,
            out appliedProperties,
            out isSelected,
            out SubEntityList,
            out appliedOn,
            out subEntitiesIdx);

            Dictionary<string, object> dummyHash = new Dictionary<string, object>();

            // Three counted blocks follow in order: start points, end points, then one integer per
            // bolt-to-face entry. Each block is a 32-bit count and then that many items. Example:
            // counts 2, 2, 1 read two points, two points and one integer.
            int startCount = _shCurrentNodeObject.ReadInt32();
            List<Point3D> startLocations = new List<Point3D>(startCount);
            for (int i = 0; i < startCount; i++)
            {
               startLocations.Add(_shDoc.pointFromBinary());
            }

            // End points are read the same way as start points, using their own count from the
            // stream.
            int endCount = _shCurrentNodeObject.ReadInt32();
            List<Point3D> endLocations = new List<Point3D>(startCount);
            for (int i = 0; i < endCount; i++)
            {
               endLocations.Add(_shDoc.pointFromBinary());
            }

            // The bolt-to-face entries are plain integers read from the node object, not points
            // from the document.
            int boreholeToFaceCount = _shCurrentNodeObject.ReadInt32();
            List<int> boltToFace = new List<int>(boreholeToFaceCount);
            for (int i = 0; i < boreholeToFaceCount; i++)
            {
               boltToFace.Add(_shCurrentNodeObject.ReadInt32());
            }

            // Added for the fact that we have started writing geosynthetic information as part of the Slide3 bolt data.
            if (appliedProperties.Any(a =>
            {
                // is there a bolting property being applied?
                if (a.Item2 != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" && propertyData.Contains(a.Item2))
                {
                // is that property bolting of a geosynthetic type
                SlideBoltData candidate = propertyData[a.Item2] as SlideBoltData;
                    // A property that is not SlideBoltData makes its tuple count as false. The
                    // whole test is true once any tuple resolves to bolt data whose BoltType is
                    // GEOTEXTILE. Null-marker ids and ids missing from propertyData are false
                    // without a lookup.
                    if (candidate == null)
                    return false;
                    else
                    return candidate.BoltType == BoltType.GEOTEXTILE;
                }
                else
                    return false;
            }))
            {
                // This is a bolt operation node with a geosynthetic bolt applied to it.
                // We will now create a geosynthetic geometry node in its place.
    
                // Get this geometry node's parent
                string parent = parents[0];
                // Then get the application properties from that parent.
                SlideBoltApplicationProperties parentapp = parentsChildren.Where(t => t.Item1 is SlideBoltOperationNode).Select(t => t.Item1 as SlideBoltOperationNode).FirstOrDefault(op => op.UID == parent)?.SlideBoltAppProps;

                // Get rid of construction entries
                Tuple<CAD3DNode, List<string>, List<string>> constructionEntry = parentsChildren.FirstOrDefault(t => t.Item1.Role == SlideModelGraph.CONSTRUCTION_ROLE && t.Item3.Contains(parent));
                // The parent's bolt application properties and the construction entry listing that
                // parent in its third item were both fetched from parentsChildren before anything
                // is removed. Removing first would leave both lookups empty. Every entry with the
                // construction node's UID is removed, and then the bolt operation itself.
                if (constructionEntry != null)
                {
                    parentsChildren.RemoveAll(t => t.Item1.UID == constructionEntry.Item1.UID);
                }
                // get rid of parenting bolt operation node
                parentsChildren.RemoveAll(t => t.Item1.UID == parent);

                // clear out the parents and children here
                // We have no guarantee that this bolt gave us all the parents and children we expect for a geosynthetic.
                parents.Clear();
                // Both lists are emptied, so the geosynthetic node returned below carries no
                // parent or child UIDs from this bolt's data.
                children.Clear();


                // Chooses where the four corners come from. Example: start and end counts of 1 and
                // 1, or 0, fall back to the parent's primary and secondary paths. Counts of 2 and
                // 3 use the first two points of each list. Counts of 2 and 1 match neither branch
                // and return null.
                if (startLocations.Count <= 1 && endLocations.Count <= 1)
                {
                    // Fall back on the paths stored with the parent bolt operation.
                    if (parentapp?.PrimaryPath?.StartPoint != null && parentapp.PrimaryPath.EndPoint != null &&
                        parentapp.SecondaryPath?.StartPoint != null && parentapp.SecondaryPath.EndPoint != null)
                    {
                        // The fallback needs all four path points on the parent's properties. If
                        // any of them, or parentapp itself, is null, the method returns null and
                        // no node is produced.
                        Point3D primaryStart = parentapp.PrimaryPath.StartPoint;
                        Point3D primaryEnd = parentapp.PrimaryPath.EndPoint;
                        Point3D secondaryStart = parentapp.SecondaryPath.StartPoint;
                        Point3D secondaryEnd = parentapp.SecondaryPath.EndPoint;
                        // The planar mesh is a closed polygon: primary start, primary end,
                        // secondary start, secondary end, then primary start again. The four
                        // anchoring flags come straight from the parent's GeoTextAnchoredSeg
                        // values.
                        Mesh pathMesh = Mesh.CreatePlanar(new List<Point3D>() { primaryStart, primaryEnd, secondaryStart, secondaryEnd, primaryStart }, Mesh.natureType.Smooth);
                        return BuildGeosyntheticNode(UID, Name, Role, pathMesh, primaryStart, primaryEnd, secondaryStart, secondaryEnd, parentapp.GeoTextAnchoredSeg1, parentapp.GeoTextAnchoredSeg2, parentapp.GeoTextAnchoredSeg3, parentapp.GeoTextAnchoredSeg4, appliedProperties, isSelected);
                    }
                    // We don't have the info we need to recreate the geosynthetic. Just quit.
                    return null;
                }
                else if (startLocations.Count > 1 && endLocations.Count > 1)
                {
                    // Uses the same closed-polygon order with the first two start points and then
                    // the first two end points. Points past index 1 are ignored.
                    Mesh m = Mesh.CreatePlanar(new List<Point3D>() { startLocations[0], startLocations[1], endLocations[0], endLocations[1], startLocations[0] }, Mesh.natureType.Smooth);
                    // Without parent properties, each anchoring flag becomes false through the
                    // parentapp != null guard, instead of failing on a null reference.
                    return BuildGeosyntheticNode(UID, Name, Role, m, startLocations[0], startLocations[1], endLocations[0], endLocations[1], parentapp != null && parentapp.GeoTextAnchoredSeg1, parentapp != null && parentapp.GeoTextAnchoredSeg2, parentapp != null && parentapp.GeoTextAnchoredSeg3, parentapp != null && parentapp.GeoTextAnchoredSeg4, appliedProperties, isSelected);
                }
                else
                {
                    // We don't have the info we need to recreate the geosynthetic. Just quit.
                    return null;
                }
            }



            // The rest of the method is the ordinary bolt path, reached only when no applied
            // property is geotextile bolt data.
            SlideBoltGeometryNode n = null;

            string parent_uid = parents[0];

            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The start locations, end locations and bolt-to-face list go to the node as read,
                // with the entity level and sub-entity indices from the boundary reader. The fifth
                // slot is null.
                n = new SlideBoltGeometryNode(UID, Name,
                                             origEntity, cleanEntity,
                                             appliedOn, subEntitiesIdx,
                                             label,
                                             cad_project.GeomGraph,
                                             null,
                                             startLocations,
                                             endLocations,
                                             boltToFace,
                                             true);
            });

            // Unlike most geometry loaders here, entity data, role, stage properties and selection
            // are set after the GUI delegate returns, not inside it.
            GeometryNode.SetEntityData(cleanEntity, n);
            n.Role = Role;

            // Same stage filter and null-marker handling as the other geometry loaders. Only
            // stages present in stages receive a property.
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }

            n.IsSelected = isSelected;

            return n;
      }

      private CAD3DNode LoadTensionCrackGeometryNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                out origEntity, out cleanEntity,
                                out label,
                                out isExternalDivided,
                                out appliedProperties,
                                out isSelected,
                                    out subEntityList);

         // Follows the common geometry pattern. Construction, entity link, external-divided flag,
         // role, stage properties and selection all run inside one GUI delegate.
         TensionCrackGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // A tension crack geometry node takes a label and a null slot before the graph. The
            // trailing true flag matches the other geometry constructors in this reader.
            n = new TensionCrackGeometryNode(UID, Name, origEntity, cleanEntity,
                                       label,
                                       null,
                                       cad_project.GeomGraph,
                                       true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });

         return n;

      }
      private CAD3DNode LoadTensionCrackByLocationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         Entity origEntity, cleanEntity;
         LabelModel label;
         bool isExternalDivided;
         string Role;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         // The geometry node version comes from document metadata, not from the node object. The
         // check below treats NaN the same as an old version.
         double version = _shDoc.getVersionMetadata("SLIDE3_GEOMETRY_NODE_VERSION_LABEL");
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         // A NaN version or one below 1.0 adds the re-divide instructions to the log and moves
         // both entities by minus the graph's GlobalOffset. Example: version 0.9 or NaN triggers
         // this; 1.0 and later load the entities as read.
         if (Double.IsNaN(version) || version < 1.0)
         {
            string msg = "This file has been incorrectly saved with a Tension Crack. Please re-divide the External volume:" + Environment.NewLine +
                        "1. Go to Geometry > Clear External." + Environment.NewLine +
                        "2. Select the External volume." + Environment.NewLine +
                        "3. Go to Geometry > Set as External." + Environment.NewLine +
                        "4. Go to Geometry > 3D Boolean > Divide All Geometry." + Environment.NewLine +
                        "Ensure your material assignments, supports, loads, etc., are correct.";
            // addLogMessageIfNotAlreadyPresent is given the whole multi-line text, so each tension
            // crack node loaded from such a file offers the same message.
            addLogMessageIfNotAlreadyPresent(msg);

            // Each entity is translated only when present. A null origEntity or cleanEntity stays
            // null and skips the translation.
            if (origEntity != null)
            {
               origEntity.Translate(-1 * cad_project.GeomGraph.GlobalOffset);
            }
            if (cleanEntity != null)
            {
               cleanEntity.Translate(-1 * cad_project.GeomGraph.GlobalOffset);
            }
         }

         TensionCrackByLocationNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The constructor has no null slot, unlike the geometry variant, but the rest of the
            // setup inside the delegate is the same.
            n = new TensionCrackByLocationNode(UID, Name, origEntity, cleanEntity,
                                       label,
                                       cad_project.GeomGraph,
                                       true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });

         return n;
      }

      private CAD3DNode LoadAnisotropicSurfaceByLocationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         Entity origEntity, cleanEntity;
         LabelModel label;
         bool isExternalDivided;
         string Role;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);
         // Same layout and setup as the tension crack by-location loader, without the version
         // check or translation.
         AnisotropicSurfaceByLocationNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new AnisotropicSurfaceByLocationNode(UID, Name, origEntity, cleanEntity,
                                       label,
                                       cad_project.GeomGraph,
                                       true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }
      private CAD3DNode LoadExternalSplitterNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

         //this should really only be read once
         ExternalSplitterNode n = null;
         // Built with two null arguments and the graph. Only UID, name and role come from the
         // stored data, and role is set after the delegate.
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new ExternalSplitterNode(
                    UID, Name,
                    null, null,
            cad_project.GeomGraph);
         });
         n.Role = Role;
         return n;
      }
      private CAD3DNode LoadExternalPresplittedNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

         //this should really only be read once
         ExternalPresplittedNode n = null;
         // Same construction as the splitter loader, from the common node data only.
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new ExternalPresplittedNode(UID, Name, null, null,
                      cad_project.GeomGraph);
         });
         n.Role = Role;

         return n;
      }
      private CAD3DNode LoadWP_LoadOperationNode(out List<string> parents, out List<string> children)
      {
         // The generic applicator loader supplies every field. Nothing beyond it is read from the
         // stream for this type.
         PropertyApplicatorNode n = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

         WP_LoadOperationNode nn = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Built from the applicator's UID, name, sub-entity pieces, applied property, duration
            // and graph, with an empty geometry list.
            nn = new WP_LoadOperationNode(n.UID, n.Name,
                                          new List<GeometryNode>(),
                                          n.SubEntityPieces,
                                          n.AppliedProperty,
                                          n.Duration,
                                          n.GeomGraph);
         });

         return nn;
      }
      private CAD3DNode LoadWP_LoadNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         Entity origEntity;
         Entity cleanEntity;
         EntityLevel appliedOn;
         List<int> subEntitiesIdx;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;

         // Uses the boundary-application reader, so the entity level and sub-entity indices are
         // passed to the node alongside both entities.
         LoadCommonBoundaryApplicationGeometryNodeData(
             out UID,
             out Name,
             out Role,
             out parents, out children,
             out origEntity, out cleanEntity,
             out label,
             out isExternalDivided,
             out appliedProperties,
             out isSelected,
             out subEntityList,
             out appliedOn,
             out subEntitiesIdx);

         WP_LoadNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new WP_LoadNode(UID, Name, origEntity, cleanEntity,
                                          appliedOn, subEntitiesIdx,
                                          label,
                                          cad_project.GeomGraph,
                                          true);
         });
         // Entity link, role, properties and selection happen after the delegate returns, as in
         // the bolt geometry loader.
         GeometryNode.SetEntityData(cleanEntity, n);
         n.Role = Role;

         // Stage properties follow the shared rule: unknown stages are skipped and the null marker
         // applies null.
         foreach (Tuple<string, string> t in appliedProperties)
         {
            if (stages.Contains(t.Item1))
            {
               n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
            }
         }

         n.IsSelected = isSelected;
         return n;
      }
      private CAD3DNode LoadPWPPointSetNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         Entity origEntity;
         Entity cleanEntity;
         string Role;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                       out Name,
                                       out Role,
                                       out parents, out children,
                                    out origEntity, out cleanEntity,
                                    out label,
                                    out isExternalDivided,
                                    out appliedProperties,
                                    out isSelected,
                                       out subEntityList);

         PWPPointSetNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The point set is built from both entities and the graph. The label and
            // external-divided flag read with the common data are not given to this constructor.
            n = new PWPPointSetNode(UID, Name,
                                       origEntity, cleanEntity,
                                       cad_project.GeomGraph);
         });
         // Entity data, role and properties are applied after the GUI call, and selection is
         // restored last.
         GeometryNode.SetEntityData(cleanEntity, n);
         n.Role = Role;

         foreach (Tuple<string, string> t in appliedProperties)
         {
            if (stages.Contains(t.Item1))
            {
               n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
            }
         }

         n.IsSelected = isSelected;
         return n;
      }

      private CAD3DNode LoadSlideSectionCutNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;

         // A section cut stores the common node data, a guide plane, the ids of the nodes it cuts,
         // and one flag.
         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

         // Four doubles form the guide plane's coefficient array. They are read in stored order
         // and handed to Plane as one array.
         double[] guidePlaneValues = new double[4];
         for (int i = 0; i < 4; i++)
         {
            guidePlaneValues[i] = _shCurrentNodeObject.ReadDouble();
         }

         Plane plane = new Plane(guidePlaneValues);
         GuidePlane guidePlane = new GuidePlane(plane);

         // A 32-bit count precedes the cut node ids. Example: a count of 3 reads three strings; a
         // count of 0 gives an empty list.
         int cutCount = _shCurrentNodeObject.ReadInt32();
         List<string> cutNodeIDS = new List<string>(cutCount);

         for (int i = 0; i < cutCount; i++)
         {
            cutNodeIDS.Add(_shCurrentNodeObject.ReadString());
         }

         // The surface-result flag is the last field for this type and goes straight to the
         // constructor.
         bool isSurfaceResultCut = _shCurrentNodeObject.ReadBoolean();

         SlideSectionCutNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new SlideSectionCutNode(UID, Name,
                                         guidePlane, cutNodeIDS, isSurfaceResultCut,
                                         null, cad_project.GeomGraph);
         });

         n.Role = Role;

         return n;
      }

      private CAD3DNode LoadSurfaceNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         Entity origEntity;
         string Role;
         Entity cleanEntity;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;
         // Uses the no-entity variant of the common geometry reader, and the node is built from
         // origEntity and the graph only.
         LoadNoEntityCommonGeometryNodeData(out UID,
                                          out Name,
                                          out Role,
                                          out parents, out children,
                                          out origEntity, out cleanEntity,
                                          out label,
                                          out isExternalDivided,
                                          out appliedProperties,
                                          out isSelected,
                                          out subEntityList);

         SurfaceNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new SurfaceNode(UID, Name, origEntity, cad_project.GeomGraph);
         });
         // Role is fixed to SURFACE_ROLE instead of the stored value.
         n.Role = SlideModelGraph.SURFACE_ROLE;

         // Stage properties are applied after the GUI call. Selection is not restored for surface
         // nodes in this loader.
         foreach (Tuple<string, string> t in appliedProperties)
         {
            if (stages.Contains(t.Item1))
            {
               n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
            }
         }

         return n;
      }

      private CAD3DNode LoadSlideGeosyntheticNode(out List<string> parents, out List<string> children)
      {
         string UID, Name, Role;
         Entity origEntity, cleanEntity;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
                                    out origEntity, out cleanEntity, out label, out isExternalDivided,
                                    out appliedProperties, out isSelected, out subEntityList);

         // After the common geometry data come four points (two start, two end) from the document,
         // then four anchoring flags from the node object, in that order.
         Point3D StartPoint1 = _shDoc.pointFromBinary();
         Point3D StartPoint2 = _shDoc.pointFromBinary();
         Point3D EndPoint1 = _shDoc.pointFromBinary();
         Point3D EndPoint2 = _shDoc.pointFromBinary();
         bool GeoTextAnchoredSeg1 = _shCurrentNodeObject.ReadBoolean();
         bool GeoTextAnchoredSeg2 = _shCurrentNodeObject.ReadBoolean();
         bool GeoTextAnchoredSeg3 = _shCurrentNodeObject.ReadBoolean();
         bool GeoTextAnchoredSeg4 = _shCurrentNodeObject.ReadBoolean();



         // cleanEntity goes through an as-cast, so a clean entity that is not a Mesh reaches the
         // builder as null.
         return BuildGeosyntheticNode(UID, Name, Role, cleanEntity as Mesh, StartPoint1, StartPoint2, EndPoint1, EndPoint2, GeoTextAnchoredSeg1, GeoTextAnchoredSeg2, GeoTextAnchoredSeg3, GeoTextAnchoredSeg4, appliedProperties, isSelected);
      }


      /// <summary>
      /// Shared by the geosynthetic loader and the geotextile branch of the bolt loader. Points
      /// reach the constructor in the order pt1 to pt4 with the four segment flags. Role, stage
      /// properties and selection are applied after the GUI delegate.
      /// </summary>
      private CAD3DNode BuildGeosyntheticNode(string UID, string Name, string Role, Mesh entity, Point3D pt1, Point3D pt2, Point3D pt3, Point3D pt4, bool seg1, bool seg2, bool seg3, bool seg4, List<Tuple<string, string>> appliedProperties, bool isSelected)
      {
         SlideGeosyntheticNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The slot after the flags is null, and the graph comes from cad_project.
            n = new SlideGeosyntheticNode(UID, Name, entity, pt1, pt2, pt3, pt4, seg1, seg2, seg3, seg4, null, cad_project.GeomGraph);
         });
         n.Role = Role;

         foreach (Tuple<string, string> t in appliedProperties)
         {
            if (stages.Contains(t.Item1))
            {
               n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
            }
         }

         n.IsSelected = isSelected;
         return n;
      }

       private CAD3DNode LoadNurbCPGridNode(out List<string> parents, out List<string> children)
        {
         string UID;
         string Name;
         Entity origEntity;
         Entity cleanEntity;
         string Role;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                       out Name,
                                       out Role,
                                       out parents, out children,
                                    out origEntity, out cleanEntity,
                                    out label,
                                    out isExternalDivided,
                                    out appliedProperties,
                                    out isSelected,
                                       out subEntityList);

            NurbControlPointGridNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
             // The constructor's first argument is null, followed by UID, name, both entities and
             // the graph.
             n = new NurbControlPointGridNode(null,UID, Name,
                                                origEntity, cleanEntity,
                                                cad_project.GeomGraph);
            });
         // Role and stage properties are set after the delegate. Selection is not restored for
         // this node type here.
         n.Role = Role;

         foreach (Tuple<string, string> t in appliedProperties)
         {
            if (stages.Contains(t.Item1))
            {
               n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
            }
         }

         return n;
      }

      /// <summary>
      /// A user-defined results volume is read in the primitive layout: the common geometry data
      /// and then the object of its primitive parameters.
      /// </summary>
      private CAD3DNode LoadUserDefinedResultsVolumeNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         Entity origEntity;
         Entity cleanEntity;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);
         // The primitive parameters are a nested object element read after the common data.
         // load_primitive_parameters converts them before the node is built, and the constructor
         // gets them as its last argument.
         PrimitiveParameters parameters = load_primitive_parameters(_shCurrentNodeObject.ReadObjectElement());

         Model.UserDefinedResultsVolumeNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The flags true and false are passed in fixed positions before the parameters. Entity
            // link, flags, role, properties and selection follow inside the same delegate.
            n = new Model.UserDefinedResultsVolumeNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph, true, false, parameters);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      /// <summary>
      /// Operation nodes of this family read only the common node data, a property id and a
      /// parent-deletable flag.
      /// </summary>
      private CAD3DNode LoadAnisotropicSurfaceOperationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;

         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
         PropertyData appliedProperty = null;
         string data_id = _shCurrentNodeObject.ReadString();
         // The id is looked up in propertyData for each type test. A property of neither
         // anisotropic type leaves appliedProperty null, and the node is built without one.
         if (propertyData[data_id] is AnisotropicSurfaceData)
         {
            appliedProperty = propertyData[data_id] as AnisotropicSurfaceData;
         }
         else if (propertyData[data_id] is AnisotropicSurfaceByLocationData)
         {
            appliedProperty = propertyData[data_id] as AnisotropicSurfaceByLocationData;
         }
         // The flag is read after the property id, whether or not the id resolved, so the stream
         // stays in step.
         bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

         AnisotropicSurfaceOperationNode nn = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Role is not set on operation nodes built in this family. The constructor gets the
            // property, the graph and the parent-deletable flag.
            nn = new AnisotropicSurfaceOperationNode(UID, Name,
                                       appliedProperty,
                                       cad_project.GeomGraph,
                                       isParentDeletable);
         });


         return nn;
      }


      private CAD3DNode LoadTensionCrackOperationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;

         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
         PropertyData appliedProperty = null;
         string data_id = _shCurrentNodeObject.ReadString();
         // Accepts either tension crack data type for the same property id, as the anisotropic
         // operation loader does.
         if (propertyData[data_id] is TensionCrackData)
         {
            appliedProperty = propertyData[data_id] as TensionCrackData;
         }
         else if (propertyData[data_id] is TensionCrackByLocationData)
         {
            appliedProperty = propertyData[data_id] as TensionCrackByLocationData;
         }
         bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

         TensionCrackOperationNode nn = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Built the same way as the other operation nodes, with the property, the graph and
            // the parent-deletable flag.
            nn = new TensionCrackOperationNode(UID, Name,
                                       appliedProperty,
                                       cad_project.GeomGraph,
                                       isParentDeletable);
         });
         return nn;
      }

      private CAD3DNode LoadFocusSearchGeometryNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;
         Entity origEntity;
         Entity cleanEntity;
         LabelModel label;
         bool isExternalDivided;
         List<Tuple<string, string>> appliedProperties;
         bool isSelected;
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         // Geometry-style common data comes first, then a property id, resolved only when it names
         // FocusSearchSettings. Any other property type leaves appliedProperty null.
         PropertyData appliedProperty = null;
         string data_id = _shCurrentNodeObject.ReadString();
         if (propertyData[data_id] is FocusSearchSettings)
         {
            appliedProperty = propertyData[data_id] as FocusSearchSettings;
         }

         FocusSearchGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Only the clean entity and the settings reach the node. Role, stage properties and
            // selection read with the common data are not applied here.
            n = new FocusSearchGeometryNode(UID, Name,
                                               cleanEntity,
                                       appliedProperty as FocusSearchSettings,
                                       cad_project.GeomGraph);
         });
         return n;
      }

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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         AnisotropicSurfaceGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Same construction as the other surface geometry nodes: both entities, label, a null
            // slot, the graph and true, then the usual setup inside the delegate.
            n = new AnisotropicSurfaceGeometryNode(UID, Name,
                                         origEntity, cleanEntity,
                                         label,
                                         null,
                                         cad_project.GeomGraph,
                                         true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
                if (stages.Contains(t.Item1))
                {
                    n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
                }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      private CAD3DNode LoadSlopeLimitOperationNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;

            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
         PropertyData appliedProperty = null;
         string data_id = _shCurrentNodeObject.ReadString();
         // Only SlopeLimitData is accepted for this operation. Anything else leaves the property
         // null before the parent-deletable flag is read.
         if (propertyData[data_id] is SlopeLimitData)
         {
            appliedProperty = propertyData[data_id] as SlopeLimitData;
         }
         bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

         SlopeLimitOperationNode nn = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            nn = new SlopeLimitOperationNode(UID, Name,
                                       appliedProperty as SlopeLimitData,
                                       cad_project.GeomGraph,
                                       isParentDeletable);
         });


         return nn;

        }

      private CAD3DNode LoadSlopeLimitGeometryNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         SlopeLimitGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Constructed like the anisotropic and weak-layer surface geometry nodes, with setup
            // inside the delegate.
            n = new SlopeLimitGeometryNode(UID, Name,
                                         origEntity, cleanEntity,
                                         label,
                                         null,
                                         cad_project.GeomGraph,
                                         true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      /// <summary>
      /// The slope-limit area, entity, non-projection and Z-limit surface loaders share one layout.
      /// Each reads the common geometry data, then builds its node from both entities, a null, the
      /// graph, true and a trailing null.
      /// </summary>
      private CAD3DNode LoadSlopeLimitAreaNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         SlopeLimitAreaNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The label read with the common data is not passed to the area node. The entity,
            // flag, role, property and selection steps match the other loaders.
            n = new SlopeLimitAreaNode(UID, Name,
                                     origEntity, cleanEntity,
                                     null,
                                     cad_project.GeomGraph,
                                     true, null);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      private CAD3DNode LoadSlopeLimitEntityNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         SlopeLimitEntityNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Same constructor shape as the area node, with the same setup inside the delegate.
            n = new SlopeLimitEntityNode(UID, Name,
                                     origEntity, cleanEntity,
                                     null,
                                     cad_project.GeomGraph,
                                     true, null);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      private CAD3DNode LoadSlopeLimitNonProjectionSurfaceNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         SlopeLimitNonProjectionSurfaceNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Same shape again for the non-projection surface, built from both entities.
            n = new SlopeLimitNonProjectionSurfaceNode(UID, Name,
                                     origEntity, cleanEntity,
                                     null,
                                     cad_project.GeomGraph,
                                     true, null);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      private CAD3DNode LoadSlopeLimitZLimitSurfaceNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         SlopeLimitZLimitSurfaceNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The Z-limit surface follows the same construction and setup as the other slope-limit
            // geometry nodes.
            n = new SlopeLimitZLimitSurfaceNode(UID, Name,
                                     origEntity, cleanEntity,
                                     null,
                                     cad_project.GeomGraph,
                                     true, null);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }
      private CAD3DNode LoadMultiPlanarIntersectionGeometryNode(out List<string> parents, out List<string> children)
        {
            string UID;
            string Name;
            string Role;
            // The intersected-planes node comes from the common node data alone, with null
            // entities.
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            //this should really only be read once
            MultiplanarIntersectedPlanesNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
               n = new MultiplanarIntersectedPlanesNode(UID, Name,
                                                         null, null,
                                                        cad_project.GeomGraph,
                                                        true);
               // Role is set inside the delegate here, unlike the splitter and presplitted
               // loaders, which set it after the call.
               n.Role = Role;
            });

            return n;
        }

      private CAD3DNode LoadMultiPlanarSurfaceGeometryNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);

         MultiplanarSurfaceGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Multiplanar surface geometry nodes use the shared surface constructor shape and full
            // setup inside the delegate.
            n = new MultiplanarSurfaceGeometryNode(UID, Name,
                                         origEntity, cleanEntity,
                                         label,
                                         null,
                                         cad_project.GeomGraph,
                                         true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      private CAD3DNode LoadWeakLayerGeometryNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID, 
                                   out Name, 
                                   out Role,
                                   out parents, 
                                   out children, 
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);
         WeakLayerSurfaceGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // Weak-layer geometry is built like the other surface geometry nodes: entity link,
            // external flag, role, stage properties, selection.
            n = new WeakLayerSurfaceGeometryNode(UID, Name,
                                         origEntity, cleanEntity,
                                         label,
                                         null,
                                         cad_project.GeomGraph,
                                         true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }

      private CAD3DNode LoadWeakLayerSurfaceByLocationNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);
         WeakLayerSurfaceByLocationNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The by-location variant omits the null slot but is otherwise set up the same way.
            n = new WeakLayerSurfaceByLocationNode(UID, Name,
                                       origEntity, cleanEntity,
                                       label,
                                       cad_project.GeomGraph,
                                       true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }
      private CAD3DNode LoadWeakLayerOperationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;

         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
         PropertyData appliedProperty = null;
         string data_id = _shCurrentNodeObject.ReadString();
         // Only WeakLayerSurfaceData is accepted for the id. The parent-deletable flag is read
         // afterwards in every case.
         if (propertyData[data_id] is WeakLayerSurfaceData)
         {
            appliedProperty = propertyData[data_id] as WeakLayerSurfaceData;
         }
         bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

         WeakLayerSurfaceOperationNode nn = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            nn = new WeakLayerSurfaceOperationNode(UID, Name,
                                      appliedProperty as WeakLayerSurfaceData,
                                      cad_project.GeomGraph,
                                      isParentDeletable);
         });

         return nn;
      }

      private CAD3DNode LoadMultiPlanarSurfaceOperationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;

         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
         PropertyData appliedProperty = null;
         string data_id = _shCurrentNodeObject.ReadString();
         // Only MultiplanarSurfaceData is accepted. Otherwise the operation is built with a null
         // property.
         if (propertyData[data_id] is MultiplanarSurfaceData)
         {
            appliedProperty = propertyData[data_id] as MultiplanarSurfaceData;
         }
         bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

         MultiplanarSurfaceOperationNode nn = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            nn = new MultiplanarSurfaceOperationNode(UID, Name,
                                       appliedProperty as MultiplanarSurfaceData,
                                       cad_project.GeomGraph,
                                       isParentDeletable);

         });

         return nn;
      }
      private CAD3DNode LoadUserDefinedGeometryNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         LoadCommonGeometryNodeData(out UID,
                                   out Name,
                                   out Role,
                                   out parents, out children,
                                   out origEntity, out cleanEntity,
                                   out label,
                                   out isExternalDivided,
                                   out appliedProperties,
                                   out isSelected,
                                   out subEntityList);
         UserDefinedSurfaceGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            n = new UserDefinedSurfaceGeometryNode(UID, Name,
                                         origEntity, cleanEntity,
                                         label,
                                         null,
                                         cad_project.GeomGraph,
                                         true);
            GeometryNode.SetEntityData(cleanEntity, n);
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  // Besides the usual per-stage application, each stage's property that is
                  // UserDefinedSurfaceData is copied to surface_params.
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
                  // The as-cast leaves prop null for other property types, so surface_params is
                  // only replaced by user-defined surface data. When several stages qualify, the
                  // last tuple wins. Example: s1 with P1 then s2 with P2 leaves P2.
                  UserDefinedSurfaceData prop = propertyData[t.Item2] as UserDefinedSurfaceData;
                  if (prop != null)
                  {
                     n.surface_params = prop;
                  }
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }
      private CAD3DNode LoadUserDefinedOperationNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name;
         string Role;

         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
         PropertyData appliedProperty = null;
         string data_id = _shCurrentNodeObject.ReadString();
         // Only UserDefinedSurfaceData is accepted for the operation's property id.
         if (propertyData[data_id] is UserDefinedSurfaceData)
         {
            appliedProperty = propertyData[data_id] as UserDefinedSurfaceData;
         }
         bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();
         UserDefinedSurfaceOperationNode nn = null;

         project.LongActionHandler.ExecOnGUI(() =>
         {
            nn = new UserDefinedSurfaceOperationNode(UID, Name,
                                      appliedProperty as UserDefinedSurfaceData,
                                       cad_project.GeomGraph,
                                       isParentDeletable);
         });
         return nn;
      }

      private CAD3DNode LoadGridSearchNode(out List<string> parents, out List<string> children)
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
         SubEntityList subEntityList;
         // Grid search uses the no-entity common reader, as the surface loader does.
         LoadNoEntityCommonGeometryNodeData(out UID,
                                          out Name,
                                          out Role,
                                          out parents, out children,
                                          out origEntity, out cleanEntity,
                                          out label,
                                          out isExternalDivided,
                                          out appliedProperties,
                                          out isSelected,
                                          out subEntityList);
         GridSearchGeometryNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The grid search constructor takes a null before the label, and its final flag is
            // false where the other geometry loaders pass true.
            n = new GridSearchGeometryNode(UID, Name,
                                         origEntity, cleanEntity,
                                         null,
                                         label,
                                         cad_project.GeomGraph,
                                         false);
            // No SetEntityData call is made for grid search nodes. The external flag, role,
            // properties and selection are set as in the other loaders.
            CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
            n.Role = Role;
            foreach (Tuple<string, string> t in appliedProperties)
            {
               if (stages.Contains(t.Item1))
               {
                  n.ApplyProperty(stages[t.Item1], t.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t.Item2]);
               }
            }
            n.IsSelected = isSelected;
         });
         return n;
      }



      /// <summary>
      /// Hides from the visibility tree the parent geometries of load and bolt operations
      /// that the operation was not applied on
      /// </summary>
      /// <param name="project">Geometry to update</param>
      override protected void UpdateBCConnections(ICAD3DProject project)
      {
         // Visits every node in the project's graph. Only load geometry nodes and bolt geometry
         // nodes that have parents are examined, and the rest are left unchanged.
         foreach (CAD3DNode n in project.GeomGraph.Nodes)
         {
            //special put any geometries with a LoadOperation parent into hide by default unless a load references them

            if ((n is LoadGeometryNode) && (n.Parents.Count > 0))
            {
               // Only the first parent is treated as the operation. A load geometry node whose
               // first parent is not a LoadOperationNode is left alone.
               LoadOperationNode op = n.Parents[0] as LoadOperationNode;
               if (op != null)
               {
                  BCApplicationWizardParameters bc_app_parameters = op.bc_application_parameters;
                  // In the apply-to-all modes the operation references no geometry, so nothing is
                  // hidden; continue moves on to the next node.
                  if (bc_app_parameters.mode == BCGeometryApplicationMode.applyToAllStaticBoundaries || bc_app_parameters.mode == BCGeometryApplicationMode.applyToAllDynamicBoundaries)
                  {
                     continue; // these two modes don't reference a geometry
                  }

                  // geom_node_ids lists the geometries the operation was applied to, and each
                  // operation parent missing from that set is flagged hide_from_visibility_tree.
                  // Example: parents A, B, C with ids {A} hides B and C. An empty id set hides
                  // none.
                  HashSet<string> appllied_on_ids = new HashSet<string>(bc_app_parameters.geom_node_ids);
                  for (int ii = 0; ii < op.Parents.Count; ii++)
                  {
                     GeometryNode dn = op.Parents[ii] as GeometryNode;
                     if (appllied_on_ids.Count > 0)
                     {
                        if (!appllied_on_ids.Contains(dn.UID))
                        {
                           dn.hide_from_visibility_tree = true;
                        }
                     }
                  }
               }
            }

            // Bolt geometry under a SlideBoltOperationNode gets the same rule. The default
            // parameters set in LoadBoltOperationNode ensure bolt operations from that loader have
            // a mode to test here.
            if ((n is SlideBoltGeometryNode) && (n.Parents.Count > 0))
            {
               SlideBoltOperationNode op = n.Parents[0] as SlideBoltOperationNode;
               if (op != null)
               {
                  BCApplicationWizardParameters bc_app_parameters = op.bc_application_parameters;
                  if (bc_app_parameters.mode == BCGeometryApplicationMode.applyToAllStaticBoundaries || bc_app_parameters.mode == BCGeometryApplicationMode.applyToAllDynamicBoundaries)
                  {
                     continue; // these two modes don't reference a geometry
                  }

                  // Same hiding rule as for loads. Operation parents not named in geom_node_ids
                  // are hidden once the set is non-empty.
                  HashSet<string> appllied_on_ids = new HashSet<string>(bc_app_parameters.geom_node_ids);
                  for (int ii = 0; ii < op.Parents.Count; ii++)
                  {
                     GeometryNode dn = op.Parents[ii] as GeometryNode;
                     if (appllied_on_ids.Count > 0)
                     {
                        if (!appllied_on_ids.Contains(dn.UID))
                        {
                           dn.hide_from_visibility_tree = true;
                        }
                     }
                  }
               }
            }
         }


          return;
      }

      override protected CAD3DNode LoadSectionPlaneNode(out List<string> parents, out List<string> children)
      {
         string UID;
         string Name, Role;
         LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);


         // The order is display name, an RGB colour as three bytes, then U, V and strike doubles,
         // the result file name and file location strings, and the slope direction enum.
         string section_display_name = _shCurrentNodeObject.ReadString();
         byte r = _shCurrentNodeObject.ReadByte();
         byte g = _shCurrentNodeObject.ReadByte();
         byte b = _shCurrentNodeObject.ReadByte();

         double _u = _shCurrentNodeObject.ReadDouble();
         double _v = _shCurrentNodeObject.ReadDouble();
         double _strike = _shCurrentNodeObject.ReadDouble();
         string _resultFileName = _shCurrentNodeObject.ReadString();
         string _slide2FileLocation = _shCurrentNodeObject.ReadString();

         SlideSectionPlaneNodeData.SlopeDirection slope_dir = _shCurrentNodeObject.ReadEnum<SlideSectionPlaneNodeData.SlopeDirection>();

         // Groups of minimum surfaces follow. A group count comes first, then, for each group, a
         // surface count and that many surfaces.
         int minSurfaceByAnalysisTypesCount = _shCurrentNodeObject.ReadInt32();
         Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>> analysisTypeToMinSurfaces = new Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>>();
         for (int subMinSurfacesIdx = 0; subMinSurfacesIdx < minSurfaceByAnalysisTypesCount; subMinSurfacesIdx++)
         {
            int gmsCount = _shCurrentNodeObject.ReadInt32();
            List<GlobalMinimumSurface> gmses = new List<GlobalMinimumSurface>();
            // A group's dictionary key is the AnalysisType of the last surface read in it, and an
            // empty group keeps the None key. Example: types X then Y in one group are stored
            // under Y. Groups that end with the same type overwrite earlier ones.
            SlideAnalysisTypes key = SlideAnalysisTypes.None;
            for (int gmsIdx = 0; gmsIdx < gmsCount; gmsIdx++)
            {
               GlobalMinimumSurface gms = new GlobalMinimumSurface();

               // Each surface is read in this order: ID, DataMode, centre, factor pairs, vertices,
               // Radius, B1, entry and exit points, AnalysisType, FOS.
               gms.ID = _shCurrentNodeObject.ReadInt32();
               gms.DataMode = _shCurrentNodeObject.ReadInt32();

               // Points are stored as 3D. Only X and Y are kept for the 2D centre, the vertices
               // and the entry and exit points.
               Point3D pt2d = _shDoc.pointFromBinary();
               gms.Center = new System.Windows.Point(pt2d.X, pt2d.Y);
               // Per-analysis factors of safety come as a count of enum and double pairs. A
               // repeated analysis type keeps the last value read.
               int valueCount = _shCurrentNodeObject.ReadInt32();
               for (int valueSetIdx = 0; valueSetIdx < valueCount; valueSetIdx++)
               {
                  SlideAnalysisTypes analysisType = _shCurrentNodeObject.ReadEnum<SlideAnalysisTypes>();
                  double fs = _shCurrentNodeObject.ReadDouble();
                  gms.AnalysisTypeToFS[analysisType] = fs;
               }
               // vertices on gms
               int pt_count = _shCurrentNodeObject.ReadInt32();
               for (int ii = 0; ii < pt_count; ii++)
               {
                  Point3D pt3d = _shDoc.pointFromBinary();
                  gms.Vertices.Add(new System.Windows.Point(pt3d.X, pt3d.Y));
               }
               gms.Radius = _shCurrentNodeObject.ReadDouble();

               gms.B1 = _shCurrentNodeObject.ReadDouble();
               Point3D energyGradeEnteyPoint = _shDoc.pointFromBinary();
               Point3D energyGradeExitPoint = _shDoc.pointFromBinary();
               gms.EntryPoint = new System.Windows.Point(energyGradeEnteyPoint.X, energyGradeEnteyPoint.Y);
               gms.ExitPoint = new System.Windows.Point(energyGradeExitPoint.X, energyGradeExitPoint.Y);
               gms.AnalysisType = _shCurrentNodeObject.ReadEnum<SlideAnalysisTypes>();
               key = gms.AnalysisType;
               gms.FOS = _shCurrentNodeObject.ReadDouble();

               gmses.Add(gms);
            }
            analysisTypeToMinSurfaces[key] = gmses;

         }
         // Times are stored as XML date strings parsed as local time. A string that fails to parse
         // gives DateTime.MinValue instead of stopping the read.
         string resultReadTimeStr = _shCurrentNodeObject.ReadString();
         DateTime resultReadTime = DateTime.MinValue;
         try
         {
            resultReadTime = XmlConvert.ToDateTime(resultReadTimeStr, XmlDateTimeSerializationMode.Local);
         }
         catch (Exception ex)
         {
            resultReadTime = DateTime.MinValue;
         }
         string exportTImeStr = _shCurrentNodeObject.ReadString();
         DateTime exportTime = DateTime.MinValue;
         try
         {
            exportTime = XmlConvert.ToDateTime(exportTImeStr, XmlDateTimeSerializationMode.Local);
         }
         catch (Exception ex)
         {
            exportTime = DateTime.MinValue;
         }
         // The modified flag is the final field. All values read above are then gathered into one
         // section plane data object.
         bool modifiedInSlide2 = _shCurrentNodeObject.ReadBoolean();
         SlideSectionPlaneNodeData data = new SlideSectionPlaneNodeData
         {
            display_name = section_display_name,
            color = System.Drawing.Color.FromArgb(r, g, b),
            x = _u,
            y = _v,
            strike_degrees = _strike,
            ResultFileName = _resultFileName,
            Slide2FileLocation = _slide2FileLocation,
            SlopeFailureDirection = slope_dir,
            AnalysisTypeToMinSurfacesDict = analysisTypeToMinSurfaces,
            ResultReadTime = resultReadTime,
            ExportTime = exportTime,
            ModifiedInSlide2 = modifiedInSlide2
         };

         SectionPlaneNode n = null;
         project.LongActionHandler.ExecOnGUI(() =>
         {
            // The node is named with the section display name read above, and the assembled data
            // object is passed whole.
            n = new SectionPlaneNode(UID, section_display_name, cad_project.GeomGraph, data);
         });


         return n;
      }

      /// <summary>
      /// Builds a section plane node from supplied SingleSectionData without reading the stream.
      /// The input goes through an as-cast to SlideSingleSectionData, the colour is converted
      /// through ColourManagement, and the slope direction is cast between enum types.
      /// </summary>
      protected override CAD3DNode InstantiateSectionNode(string UID, string name, SingleSectionData singleSectionData)
      {
         SlideSingleSectionData sd = singleSectionData as SlideSingleSectionData;
         SlideSectionPlaneNodeData data = new SlideSectionPlaneNodeData
         {
            display_name = sd.Name,
            color = LORRAVIA.ColourManagement.ConvertColour(sd.Colour),
            x = sd.U,
            y = sd.V,
            strike_degrees = sd.Strike,
            ResultFileName = sd.ResultFileName,
            Slide2FileLocation = sd.Slide2FileLocation,
            SlopeFailureDirection = (SlideSectionPlaneNodeData.SlopeDirection)sd.SlopeFailureDirection,
            AnalysisTypeToMinSurfacesDict = sd.AnalysisTypeToMinSurfacesDict,
            ResultReadTime = sd.ResultReadTime,
            ExportTime = sd.ExportTime,
            ModifiedInSlide2 = sd.ModifiedInSlide2
         };
         // The minimum surfaces in the dictionary are translated by the point (0, Z) of the
         // section before the node is created.
         data.TranslateGlobalMinimumSurfaces(data.AnalysisTypeToMinSurfacesDict, new System.Windows.Point(0.0, sd.Z));
         // This node is constructed directly on the calling thread rather than through ExecOnGUI,
         // unlike the stream loaders above.
         return new SectionPlaneNode(UID, name, cad_project.GeomGraph, data);
      }

      protected override CAD3DNode InstantiateMultiSectionOperationNode(string UID, string name, IList<SingleSectionData> lstChildren)
      {
         // Builds the multi-section operation from the supplied section list and graph, with null
         // in the third slot. Nothing is read from the stream.
         return new SlideMultiSectionOperationNode(UID, name, null, lstChildren, cad_project.GeomGraph);
      }



   }
}
