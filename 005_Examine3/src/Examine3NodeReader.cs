/*
 * Reads the Examine3-specific node records of a serialized model graph on top of the base node
 * reader. ReadNode lets the base reader try each record first, and falls back to a switch on the
 * type name that picks a private loader. Each loader reads the shared header through the base
 * helpers, then reads its own fields from _shCurrentNodeObject in stream order, often gated by the
 * file's version metadata, and builds the node inside ExecOnGUI. The loaders share the stages and
 * propertyData lookups and the NodesLoaded event, which PostProcessToolData raises once after
 * linking. EnsureNodeLists and UpdateBCConnections then prune or hide nodes based on their grid
 * links and load-operation parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

using Alphaleonis.Win32.Filesystem;
using Examine3;
using File = Alphaleonis.Win32.Filesystem.File;


namespace Examine3
{
    /// <summary>
    /// Adds Examine3 node types to the base reader. Every loader must read exactly the fields its
    /// node wrote, in the same order, because all loaders share one cursor on the current node
    /// object.
    /// </summary>
    public class Examine3NodeReader : LORRAVIA.NodeReader
    {
        /// <summary>
        /// Uses an as cast on the base project, so it is null when the project is not an
        /// Examine3Project; the loaders that use it dereference it without a check.
        /// </summary>
        public Examine3Project examine3_project
        {
            get
            {
                return project as Examine3Project;
            }
        }

        public Examine3NodeReader(LORRAVIA.Project project_) : base(project_)
        {
        }

        ~Examine3NodeReader()
        {
        }

        protected override void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            // The ?? keeps a label supplied by the caller and uses the Examine3 graph label only
            // when none is given.
            rootLabel = rootLabel ?? "Examine3_MODEL_GRAPH";
            base.ReadHeader(stream, rootLabel, out log);
        }

        /// <summary>
        /// Runs the base list building first, then drops each contour plane or stress ribbon query
        /// node whose attached stress grid UID does not match any loaded node key. This keeps the
        /// later linking step from meeting a node whose grid was never read. Matches are collected
        /// in a separate list first and removed afterwards, because removing from parentsChildren
        /// while enumerating it would invalidate the enumerator.
        /// </summary>
        protected override void EnsureNodeLists()
        {
            base.EnsureNodeLists();
            // Each entry pairs a node with its parent and child UID lists, so a whole entry can be
            // removed from parentsChildren as one object.
            List<Tuple<LORRAVIA.CAD3DNode, List<string>, List<string>>> relationships_to_remove = new List<Tuple<LORRAVIA.CAD3DNode, List<string>, List<string>>>();

            foreach (var nodeParentChild in parentsChildren)
            {
                LORRAVIA.CAD3DNode node = nodeParentChild.Item1;

                // Stays null for every other node type, so only these two types can ever be pruned
                // here.
                string attached_grid_uid = null;
                if (node is LORRAVIA.ContourPlaneNode)
                {
                    attached_grid_uid = (node as LORRAVIA.ContourPlaneNode).PlaneData.AttachedStressGridNodeUID;
                }
                else if (node is StressRibbonQueryNode)
                {
                    attached_grid_uid = (node as StressRibbonQueryNode).stressGridBoxUID;
                }

                // Example: a contour plane whose AttachedStressGridNodeUID is "g1" is queued for
                // removal when no node is keyed "g1". A null UID never queues the node.
                if (attached_grid_uid != null && !nodes_mightNotContainYourNode.ContainsKey(attached_grid_uid))
                {
                    relationships_to_remove.Add(nodeParentChild); continue;
                }
            }

            foreach (var rel in relationships_to_remove)
            {
                parentsChildren.Remove(rel);
                // The node is removed from the node collection as well as from the relationship
                // list, so neither linking nor the rest of the read sees it.
                nodes_mightNotContainYourNode.Remove(rel.Item1);
            }
        }

        protected override bool ReadNode(string nodeType, out LORRAVIA.CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, LORRAVIA.NodeReader.GeometryNodesReadArgs readArgs)
        {
            // These defaults satisfy the out contract; the base call below then supplies its own
            // values for all of them.
            parents = new List<string>();
            children = new List<string>();
            newn = null;

            // When the base reader recognises the type, the node is reported as handled and its
            // skipNode result is passed through to the caller.
            if (base.ReadNode(nodeType, out newn, out skipNode, out parents, out children, readArgs))
            {
                // Geometry nodes from the base reader get Arxive on their applied properties, the
                // same step this class applies to its own nodes at the end.
                if (newn != null && newn is LORRAVIA.GeometryNode)
                    (newn as LORRAVIA.GeometryNode).AppliedProperties.Arxive();

                return true;
            }

            // Reached only when the base reader did not handle the type. From here on, skipNode is
            // true only for unknown types and for an isosurface the loader rejects.
            skipNode = false;

            //if the base class couldn't read it, try the Examine3 derived types

            switch (nodeType)
            {
                case "PredividedExternalPieceNode":
                    newn = LoadPredividedExternalPieceNode(out parents, out children);
                    break;
                case "LoadOperationNode":
                    newn = LoadLoadOperationNode(out parents, out children);
                    break;
                case "LoadGeometryNode":
                    newn = LoadLoadGeometryNode(out parents, out children);
                    break;
                case "PolylineQueryNode":
                    newn = LoadPolylineQueryNode(out parents, out children);
                    break;
                case "StressRibbonQueryNode":
                    newn = LoadStressRibbonQueryNode(out parents, out children);
                    break;
                // LoadIsosurfaceNode returns null when the cached results lack the node's data
                // type, and the node is then marked to be skipped rather than added.
                case "IsosurfaceNode":
                    newn = LoadIsosurfaceNode(out parents, out children);
                    if (newn == null)
                        skipNode = true;
                    break;
                case "ModelFacetQueryOperationNode":
                    newn = LoadModelFacetQueryOperationNode(out parents, out children);
                    break;
                case "ModelFacetQueryNode":
                    newn = LoadModelFacetQueryNode(out parents, out children);
                    break;
                case "MeshRefinementNode":
                    newn = LoadMeshRefinementNode(out parents, out children);
                    break;
                case "JointSurfaceOperationNode":
                    newn = LoadJointSurfaceOperationNode(out parents, out children);
                    break;
                case "JointNode":
                    newn = LoadJointNode(out parents, out children);
                    break;
                case "GroundSurfaceOperationNode":
                    newn = LoadGroundSurfaceOperationNode(out parents, out children);
                    break;
                case "GroundSurfaceNode":
                    newn = LoadGroundSurfaceNode(out parents, out children);
                    break;
                case "FieldPointsSurfaceOperationNode":
                    newn = LoadFieldPointsSurfaceOperationNode(out parents, out children);
                    break;
                case "FieldPointsSurfaceNode":
                    newn = LoadFieldPointsSurfaceNode(out parents, out children);
                    break;
                case "StressGridPlaneNode":
                    newn = LoadStressGridPlaneNode(out parents, out children);
                    break;
                case "StressGridBoxNode":
                    newn = LoadStressGridBoxNode(out parents, out children);
                    break;
                case "PolylineFieldPointNode":
                    newn = LoadPolylineFieldPointNode(out parents, out children);
                    break;
                case "FieldPointCloudNode":
                    newn = LoadFieldPointCloudNode(out parents, out children);
                    break;
                case "ContourPlaneNode":
                    newn = LoadContourPlaneNode(out parents, out children);
                    break;
                case "PlaneQueryNode":
                    newn = LoadPlaneQueryNode(out parents, out children);
                    break;
                default:
                    // Unknown types are skipped without this class reading any of their fields.
                    skipNode = true;
                    break;
            }

            // Same Arxive step as the base path, applied to the node built by a loader above.
            if (newn != null && newn is LORRAVIA.GeometryNode)
                (newn as LORRAVIA.GeometryNode).AppliedProperties.Arxive();

            // Returns true in every case, so callers must use skipNode and newn, not the return
            // value, to tell whether a node was produced.
            return true;
        }


        /// <summary>
        /// Reads the shared geometry header, which here includes the sub-entity list and volume,
        /// then one trailing string. It builds the node on the GUI thread and applies the
        /// sub-entities and volume after that.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadPredividedExternalPieceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub, out double volume);
            // The string is read and discarded so that the cursor sits past this record's last
            // field.
            _shCurrentNodeObject.ReadString();

            LORRAVIA.PredividedExternalPieceNode n = null;
            // n is assigned inside the delegate and dereferenced right after ExecOnGUI. The code
            // below therefore depends on the delegate having run by the time the call returns.
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new LORRAVIA.PredividedExternalPieceNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, true);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    // Item1 is a stage UID and Item2 a property UID. NULL_UID in Item2 applies a
                    // null property for that stage instead of looking one up.
                    n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }
                n.IsSelected = isSelected;
            });
            // Sub-entities are rebuilt from the versioned list against the document, and the
            // volume is set, only after the GUI-side construction has created n.
            n.Sub.BuildFromVersion(sub, _shDoc);
            n.UpdateVolume(volume);
            return n;
        }

        /// <summary>
        /// After the shared header, the layout is a point list, a result material int, a sample
        /// location type stored as an int, and a sample count, read in that order.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadPolylineQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity _, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);
            List<Point3D> verts = new List<Point3D>();
            LORRAVIA.EyeshotBinReader reader = new LORRAVIA.EyeshotBinReader(_shDoc, _shCurrentNodeObject);
            LORRAVIA.LORRAVIAEntityFactoryReader.LoadPointList(verts, _shCurrentNodeObject, _shDoc);
            int resultMaterial = _shCurrentNodeObject.ReadInt32();
            // The sample type is stored as a raw int and cast, so an int with no matching member
            // passes through unchecked.
            LORRAVIA.PolylineQueryNode.SampleType sampleGenerationLocation = (LORRAVIA.PolylineQueryNode.SampleType)_shCurrentNodeObject.ReadInt32();
            int numSamples = _shCurrentNodeObject.ReadInt32();

            LORRAVIA.PolylineQueryNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new LORRAVIA.PolylineQueryNode(UID, Name, verts, sampleGenerationLocation, numSamples, label, cad_project.GeomGraph, resultMaterial, true);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stageKey in appliedProperties)
                {
                    n.ApplyProperty(stages[stageKey.Item1], (stageKey.Item2 == NULL_UID) ? null : propertyData[stageKey.Item2]);
                }
                n.IsSelected = isSelected;
            });
            return n;
        }

        /// <summary>
        /// Starts with the same layout as a polyline query: points, then a material int that is
        /// read and dropped, the sample type and the count. Ribbon fields follow: integration
        /// method, custom step flag and size, box min and max, grid UID, a value array, and the
        /// sample locations.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadStressRibbonQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity _, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);
            List<Point3D> verts = new List<Point3D>();
            LORRAVIA.EyeshotBinReader reader = new LORRAVIA.EyeshotBinReader(_shDoc, _shCurrentNodeObject);
            LORRAVIA.LORRAVIAEntityFactoryReader.LoadPointList(verts, _shCurrentNodeObject, _shDoc);
            // This int sits where a polyline query keeps its result material. The ribbon reads it
            // only to advance the cursor.
            _shCurrentNodeObject.ReadInt32();
            LORRAVIA.PolylineQueryNode.SampleType sampleGenerationLocation = (LORRAVIA.PolylineQueryNode.SampleType)_shCurrentNodeObject.ReadInt32();
            int numSamples = _shCurrentNodeObject.ReadInt32();
            LORRAVIA.FlowLineQueryNode.IntegrationMethod integrationMethod = _shCurrentNodeObject.ReadEnum<LORRAVIA.FlowLineQueryNode.IntegrationMethod>();
            bool useCustomStepSize = _shCurrentNodeObject.ReadBoolean();
            double customStepSize = _shCurrentNodeObject.ReadDouble();
            // C# evaluates the arguments left to right, so the three doubles are consumed as X, Y
            // and Z in stream order. The next line reads the max corner the same way.
            Point3D min = new Point3D(_shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble());
            Point3D max = new Point3D(_shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble());
            string sgUID = _shCurrentNodeObject.ReadString();


            // The value array is length-prefixed: len 3 reads three doubles, and len 0 yields an
            // empty array.
            int len = _shCurrentNodeObject.ReadInt32();
            List<double> tempValueList = new List<double>();
            for (int i = 0; i < len; i++)
            {
                tempValueList.Add(_shCurrentNodeObject.ReadDouble());
            }
            double[] tempValues = tempValueList.ToArray();

            // Each sample is a point of three doubles, an index count, then that many ints.
            // Example: a count of 2, with samples holding 3 and 1 indices, consumes 6 doubles, 2
            // counts and 4 indices.
            int numListSamples = _shCurrentNodeObject.ReadInt32();
            List<Tuple<Point3D, IList<int>>> IListSamples = new List<Tuple<Point3D, IList<int>>>();
            for (int i = 0; i < numListSamples; ++i)
            {
                Point3D pt = new Point3D(_shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble());
                int numIndices = _shCurrentNodeObject.ReadInt32();
                IList<int> indices = new List<int>();
                for (int j = 0; j < numIndices; ++j)
                {
                    indices.Add(_shCurrentNodeObject.ReadInt32());
                }
                IListSamples.Add(new Tuple<Point3D, IList<int>>(pt, indices));
            }

            StressRibbonQueryNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {

                // Unlike most loaders here, this one builds the node against the Examine3 model
                // graph. The ribbon's grid UID, box corners and values all go to the constructor.
                n = new StressRibbonQueryNode(UID, min, max, sgUID, Name, verts, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, examine3_project.Examine3ModelGraph, true, tempValues);
                // The sample locations read above are attached right after construction, before
                // entity data and properties are set.
                n.SetSampleLocations(IListSamples);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }

                n.IsSelected = isSelected;
            });
            return n;
        }

        /// <summary>
        /// Reads the boundary-application variant of the header, which adds the entity level the
        /// load applies to and the sub-entity indices. Only construction runs inside ExecOnGUI;
        /// entity data, role, properties and selection are set afterwards on the calling thread.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadLoadGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub, out LORRAVIA.EntityLevel appliedOn, out List<int> subEntitiesIdx);

            LORRAVIA.LoadGeometryNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new LORRAVIA.LoadGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true);
            });
            LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

            n.Role = Role;
            foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
            {
                n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
            }

            n.IsSelected = isSelected;
            return n;
        }

        /// <summary>
        /// Builds the node with an empty IsosurfaceData, fills it from the "Data" element, and then
        /// checks that the cached solid results know its data type. If they do not, the method
        /// returns null after the node has already been built and configured.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadIsosurfaceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity _, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);

            LORRAVIA.IsosurfaceNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new LORRAVIA.IsosurfaceNode(UID, Name, label, cad_project.GeomGraph, true, new LORRAVIA.IsosurfaceData());
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }

                n.IsSelected = isSelected;
            });

            // The element is looked up by the label "Data". When it is absent, the node keeps the
            // empty data it was constructed with.
            LORRAVIA.SerialHierarchicalObjectElement dataElement = _shCurrentNodeObject.ReadObjectElement("Data");
            if (dataElement != null)
            {
                n.Data.FromSerialObject(dataElement, _shDoc);
            }

            // Example: a node whose saved data type is missing from the solid results metadata
            // returns null, and ReadNode then sets skipNode.
            if (!examine3_project.CachedResults.SolidsResultsMetaData.doesSolidDataTypeExist(n.Data.DataType))
            {
                n = null;
            }
            return n;
        }

        #region field point cloud readers 

        /// <summary>
        /// Reads only the plain node header and one bool that controls whether the parent is
        /// deletable. No geometry, label or applied properties are stored for this node type.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadFieldPointsSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

            FieldPointsSurfaceOperationNode fpson = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                fpson = new FieldPointsSurfaceOperationNode(UID, cad_project.GeomGraph, isParentDeletable);
            });
            return fpson;
        }
        /// <summary>
        /// After the geometry header come the field points, the mesh triangles and a refine flag.
        /// After construction, the reader takes the point-to-UID map, the mesh settings, the
        /// per-stage supplemental data and the groundness set, in that order.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadFieldPointsSurfaceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);
            double version = _shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");

            List<Point3D> fieldPoints = null;
            List<IndexTriangle> meshTriangles = null;
            LORRAVIA.SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement(null);

            // A missing element, or one labelled NULL_UID, marks a list that was not saved, and
            // null is then passed on to the node instead of an empty list.
            if (element != null && element.Label != NULL_UID)
            {
                fieldPoints = new List<Point3D>();
                LORRAVIA.SerializationExtensions.fromSerialObject(fieldPoints, element, _shDoc);
            }

            element = _shCurrentNodeObject.ReadObjectElement(null);
            if (element != null && element.Label != NULL_UID)
            {
                meshTriangles = new List<IndexTriangle>();
                LORRAVIA.SerializationExtensions.fromSerialObject(meshTriangles, element, _shDoc);
            }

            bool refineAroundStressGrid = _shCurrentNodeObject.ReadBoolean();

            FieldPointsSurfaceNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new FieldPointsSurfaceNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph, null, refineAroundStressGrid, true);
                n.SetMeshTriangles(meshTriangles, false);
                n.SetFieldPoints(fieldPoints, false);

                //this must be done here after the FPS is inited, so that the FPS has had time to register the mesh being set which will reset the point to UIDs...
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                n.IsSelected = isSelected;
            });
            // The map is the next object element in the stream and is null when that element is
            // absent or labelled NULL_UID.
            n.FieldPointIndexToUIDs = loadPointIndexToUIDs();

            element = _shCurrentNodeObject.ReadObjectElement(null);

            if (element != null && element.Label != NULL_UID)
            {
                // Mesh settings are read into the node's existing MeshSettings only when the
                // element was written. Otherwise the node keeps its constructed settings.
                n.MeshSettings.fromSerialObject(element, _shDoc);
            }

            // Layout: a count of stage entries, each with a stage UID, a value count and that many
            // ints. Entries for unknown stages are still read in full, to keep the cursor right,
            // and then dropped. A repeated stage UID replaces the earlier set.
            int supplementalNodeDataMapCount = _shCurrentNodeObject.ReadInt32();
            Dictionary<LORRAVIA.Stage, HashSet<int>> supplementalNodeData = new Dictionary<LORRAVIA.Stage, HashSet<int>>();
            for (int i = 0; i < supplementalNodeDataMapCount; ++i)
            {
                string stageUID = _shCurrentNodeObject.ReadString();
                int supplementalNodeDataValueSize = _shCurrentNodeObject.ReadInt32();
                HashSet<int> supplementalNodeDataValues = new HashSet<int>();
                for (int j = 0; j < supplementalNodeDataValueSize; ++j)
                {
                    supplementalNodeDataValues.Add(_shCurrentNodeObject.ReadInt32());
                }

                if (stages.Contains(stageUID))
                    supplementalNodeData[stages[stageUID]] = supplementalNodeDataValues;
            }

            // A count followed by that many ints; the HashSet collapses repeated values.
            int supplementalGroundnessSetSize = _shCurrentNodeObject.ReadInt32();
            HashSet<int> ground_ness = new HashSet<int>();
            for (int i = 0; i < supplementalGroundnessSetSize; ++i)
            {
                ground_ness.Add(_shCurrentNodeObject.ReadInt32());
            }

            // Both supplemental collections are handed over together, after all of their data has
            // been read.
            n.SetSupplementalElementData(supplementalNodeData, ground_ness);

            return n;
        }

        /// <summary>
        /// Reads only the plain node header. The name goes to the constructor and the role is not
        /// applied.
        /// </summary>
        GroundSurfaceOperationNode LoadGroundSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            GroundSurfaceOperationNode gson = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                gson = new GroundSurfaceOperationNode(UID, Name, cad_project.GeomGraph);
            });
            return gson;
        }
        /// <summary>
        /// The node is built from the geometry header alone, and it is also stored as the model
        /// graph's ground surface node. A second such record in one file would replace the first.
        /// </summary>
        GroundSurfaceNode LoadGroundSurfaceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);

            GroundSurfaceNode gsn = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                gsn = new GroundSurfaceNode(UID, Name, cleanEntity, origEntity, cad_project.GeomGraph, true);
                examine3_project.Examine3ModelGraph.GroundSurfaceNode = gsn;
            });
            return gsn;
        }

        /// <summary>
        /// Builds the node from an optional data element; when the element is absent, null data
        /// goes to the constructor. Properties are applied only for stage UIDs present in stages,
        /// so entries for unknown stages are ignored.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadContourPlaneNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);

            LORRAVIA.ContourPlaneNodeData data = null;
            LORRAVIA.SerialHierarchicalObjectElement iotSHO = _shCurrentNodeObject.ReadObjectElement(null);
            if (iotSHO != null)
                {
                data = new LORRAVIA.ContourPlaneNodeData(iotSHO, _shDoc);
            }

            LORRAVIA.ContourPlaneNode newNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The geometry graph is passed through an as cast, so a graph that is not an
                // Examine3ModelGraph reaches the constructor as null.
                newNode = new LORRAVIA.ContourPlaneNode(Name, cad_project.GeomGraph as Examine3ModelGraph, data);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> stage_stageUID_prop in appliedProperties)
                {
                    if (stages.Contains(stage_stageUID_prop.Item1))
                    {
                        newNode.ApplyProperty(stages[stage_stageUID_prop.Item1], (stage_stageUID_prop.Item2 == NULL_UID) ? null : propertyData[stage_stageUID_prop.Item2]);
                    }
                }
                newNode.IsSelected = isSelected;
            });

            return newNode;
        }

        /// <summary>
        /// After the header the layout is a plane, then a result material int. The node is built as
        /// the Examine3 plane query subtype.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadPlaneQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity _, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);

            devDept.Geometry.Plane plane = null;
            LORRAVIA.EyeshotBinReader reader = new LORRAVIA.EyeshotBinReader(_shDoc, _shCurrentNodeObject);
            plane = LORRAVIA.LORRAVIAEntityFactoryReader.LoadPlane(_shCurrentNodeObject);
            int resultMaterial = _shCurrentNodeObject.ReadInt32();

            LORRAVIA.PlaneQueryNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new Examine3PlaneQueryNode(plane, UID, Name, label, cad_project.GeomGraph, resultMaterial, true);
                // Binding the clean entity back to the node is deferred to NodesLoaded, which
                // PostProcessToolData raises once after linking. Each handler captures its own n.
                NodesLoaded += (object sender, EventArgs args) => { n.CleanEntity.EntityData = n; };
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }

                n.IsSelected = isSelected;
            });
            return n;

        }
        /// <summary>
        /// This record has the most version branches. Files newer than 1.0 store enums; 1.0 and
        /// older store plain ints. Example at 1.018: type and density enums, two resolutions,
        /// plane, points, triangles, refine flag, a dropped double and the UID map, with no
        /// settings element and no supplemental data. At 1.0: two ints, two resolutions and the
        /// plane, nothing more.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadStressGridPlaneNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);
            double version = _shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");

            LORRAVIA.StressGridFieldPointNode.eMeshType meshType;
            // LOW applies whenever the file does not store a density, which is the case for
            // version 1.019 and later.
            Examine3MeshSettings.eMeshDensity legacyStartDensityIdx = Examine3MeshSettings.eMeshDensity.LOW;
            if (version > 1.0)
            {
                meshType = _shCurrentNodeObject.ReadEnum<LORRAVIA.StressGridFieldPointNode.eMeshType>();
                // Only files in the range above 1.0 and below 1.019 carry the legacy density enum
                // after the mesh type.
                if (version < 1.019)
                {
                    legacyStartDensityIdx = _shCurrentNodeObject.ReadEnum<Examine3MeshSettings.eMeshDensity>();
                }
            }
            else
            {
                meshType = (LORRAVIA.StressGridFieldPointNode.eMeshType)_shCurrentNodeObject.ReadInt32();
                legacyStartDensityIdx = (Examine3MeshSettings.eMeshDensity)_shCurrentNodeObject.ReadInt32();
            }

            // The settings start from the legacy density. For version 1.019 and later, they are
            // then read from the settings element further down.
            Examine3FieldPointMeshSettings param2 = new Examine3FieldPointMeshSettings(legacyStartDensityIdx);

            // The horizontal resolution comes before the vertical one in the stream. SetParameters
            // at the end takes them in the opposite order.
            int MeshResolution = _shCurrentNodeObject.ReadInt32();
            int MeshResolutionVertical = _shCurrentNodeObject.ReadInt32();

            LORRAVIA.SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement(null);
            LORRAVIA.PrimitivePlaneParameters param = null;
            if (element != null && element.Label != NULL_UID)
            {
                param = new LORRAVIA.PrimitivePlaneParameters();
                param.fromSerialObject(element, _shDoc);
            }

            List<Point3D> fieldPoints = null;
            List<IndexTriangle> meshTriangles = null;
            // Field points and triangles exist only in files newer than 1.0. For older files both
            // stay null when passed to the node.
            if (version > 1.0)
            {
                element = _shCurrentNodeObject.ReadObjectElement(null);
                if (element != null && element.Label != NULL_UID)
                {
                    fieldPoints = new List<Point3D>();
                    LORRAVIA.SerializationExtensions.fromSerialObject(fieldPoints, element, _shDoc);
                }

                element = _shCurrentNodeObject.ReadObjectElement(null);
                if (element != null && element.Label != NULL_UID)
                {
                    meshTriangles = new List<IndexTriangle>();
                    LORRAVIA.SerializationExtensions.fromSerialObject(meshTriangles, element, _shDoc);
                }
            }

            StressGridPlaneFieldPointNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The constructor receives the field point role, but the role read from the file
                // is assigned a few lines later.
                n = new StressGridPlaneFieldPointNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph as Examine3ModelGraph, true, Examine3ModelGraph.FIELD_POINT_ROLE, param);
                n.SetMeshTriangles(meshTriangles, false);
                n.SetFieldPoints(fieldPoints, false);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    if (stages.Contains(stage_propertyKey.Item1))
                        n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }

                n.IsSelected = isSelected;
            });

            if (version >= 1.004)
            {
                n.RefineAroundStressGrid = _shCurrentNodeObject.ReadBoolean();
            }
            // Files from 1.013 up to, but not including, 1.019 hold one double here. It is read
            // only to advance the cursor.
            if(1.013 <= version && version < 1.019)
            {
                _shCurrentNodeObject.ReadDouble();
            }
            if(version >= 1.016)
            {
                n.FieldPointIndexToUIDs = loadPointIndexToUIDs();
            }
            if (version >= 1.019)
            {
                element = _shCurrentNodeObject.ReadObjectElement(null);
                if (element != null && element.Label != NULL_UID)
                {
                    param2.fromSerialObject(element, _shDoc);
                }
            }

            // Same supplemental layout as the field points surface: per-stage int sets, where
            // unknown stages are read and dropped, followed by the groundness set.
            if(version >= 1.023)
            {
                int supplementalNodeDataMapCount = _shCurrentNodeObject.ReadInt32();
                Dictionary<LORRAVIA.Stage, HashSet<int>> supplementalNodeData = new Dictionary<LORRAVIA.Stage, HashSet<int>>();
                for (int i = 0; i < supplementalNodeDataMapCount; ++i)
                {
                    string stageUID = _shCurrentNodeObject.ReadString();
                    int supplementalNodeDataValueSize = _shCurrentNodeObject.ReadInt32();
                    HashSet<int> supplementalNodeDataValues = new HashSet<int>();
                    for (int j = 0; j < supplementalNodeDataValueSize; ++j)
                    {
                        supplementalNodeDataValues.Add(_shCurrentNodeObject.ReadInt32());
                    }

                    if (stages.Contains(stageUID))
                        supplementalNodeData[stages[stageUID]] = supplementalNodeDataValues;
                }

                int supplementalGroundnessSetSize = _shCurrentNodeObject.ReadInt32();
                HashSet<int> ground_ness = new HashSet<int>();
                for (int i = 0; i < supplementalGroundnessSetSize; ++i)
                {
                    ground_ness.Add(_shCurrentNodeObject.ReadInt32());
                }

                n.SetSupplementalElementData(supplementalNodeData, ground_ness);
            }

            // Parameters are applied last, with change notification off, once the settings may
            // have been updated from the 1.019 element.
            n.SetParameters(meshType, param2, MeshResolutionVertical, MeshResolution, notifyOfChange: false);

            return n;
        }

        /// <summary>
        /// The layout is three int grid spacings, then the box parameters, and the field points for
        /// files newer than 1.0. Newer files follow the node with a refine flag (1.004 and later)
        /// and a transform list (1.022 and later).
        /// </summary>
        private LORRAVIA.CAD3DNode LoadStressGridBoxNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);

            double version = _shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");

            int GridSpacingX = _shCurrentNodeObject.ReadInt32();
            int GridSpacingY = _shCurrentNodeObject.ReadInt32();
            int GridSpacingZ = _shCurrentNodeObject.ReadInt32();

            LORRAVIA.SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement(null);
            LORRAVIA.PrimitiveBoxParameters param = null;
            if (element != null && element.Label != NULL_UID)
            {
                param = new LORRAVIA.PrimitiveBoxParameters();
                param.fromSerialObject(element, _shDoc);
            }

            List<Point3D> fieldPoints = null;
            if (version > 1.0)
            {
                element = _shCurrentNodeObject.ReadObjectElement(null);
                if (element != null && element.Label != NULL_UID)
                {
                    fieldPoints = new List<Point3D>();
                    LORRAVIA.SerializationExtensions.fromSerialObject(fieldPoints, element, _shDoc);
                }
            }

            LORRAVIA.StressGridBoxFieldPointNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new LORRAVIA.StressGridBoxFieldPointNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph as Examine3ModelGraph, true, Examine3ModelGraph.FIELD_POINT_ROLE, param, null);
                // Spacings are set right after construction with the final flag false, and the
                // field points follow.
                n.SetParameters(GridSpacingX, GridSpacingY, GridSpacingZ, false);
                n.SetFieldPoints(fieldPoints, false);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    if (stages.Contains(stage_propertyKey.Item1))
                        n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }

                n.IsSelected = isSelected;
            });

            if (version >= 1.004)
            {
                n.RefineAroundStressGrid = _shCurrentNodeObject.ReadBoolean();
            }
            if(version >= 1.022)
            {
                element = _shCurrentNodeObject.ReadObjectElement(null);
                // When the element is absent, the node keeps whatever Transformations it was
                // constructed with. Otherwise the list is replaced.
                if (element != null)
                {
                    // The transform count comes from the element, while each 4x4 matrix comes from
                    // the document reader. Example: a count of 2 reads two matrices and appends
                    // two transformations.
                    int transformCount = element.ReadInt32();
                    n.Transformations = new List<Transformation>();
                    for (int x = 0; x < transformCount; x++)
                    {
                        double[,] sixteen_doubles = _shDoc.fourByFourMatrixFromBinary();
                        n.Transformations.Add(new devDept.Geometry.Transformation(sixteen_doubles));
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// The layout is the sample type enum and the sample count, plus one extra int for files
        /// older than 1.015, then the outline element and the field points element.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadPolylineFieldPointNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);
            double version = _shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");

            LORRAVIA.PolylineQueryNode.SampleType sampleType = _shCurrentNodeObject.ReadEnum<LORRAVIA.PolylineQueryNode.SampleType>();
            int numSamples = _shCurrentNodeObject.ReadInt32();
            if (version < 1.015)
            {
                // The int is read and dropped; files at 1.015 and later do not contain it.
                _shCurrentNodeObject.ReadInt32();
            }

            LORRAVIA.SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement(null);
            List<Point3D> outline = null;
            if (element != null && element.Label != NULL_UID)
            {
                outline = new List<Point3D>();
                LORRAVIA.SerializationExtensions.fromSerialObject(outline, element, _shDoc);
            }

            element = _shCurrentNodeObject.ReadObjectElement(null);
            List<Point3D> fieldPoints = null;
            if (element != null && element.Label != NULL_UID)
            {
                fieldPoints = new List<Point3D>();
                LORRAVIA.SerializationExtensions.fromSerialObject(fieldPoints, element, _shDoc);
            }

            PolylineFieldPointNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new PolylineFieldPointNode(UID, Name, outline, sampleType, numSamples, cad_project.GeomGraph, true, Examine3ModelGraph.FIELD_POINT_ROLE);
                n.SetFieldPoints(fieldPoints, false);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    if (stages.Contains(stage_propertyKey.Item1))
                        n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }

                n.IsSelected = isSelected;
            });

            return n;
        }

        private LORRAVIA.CAD3DNode LoadFieldPointCloudNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity origEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);
            // A vertex count followed by that many points read from the document. A count of 0
            // gives an empty cloud.
            int numVertex = _shCurrentNodeObject.ReadInt32();

            List<Point3D> points = new List<Point3D>();

            for (int i = 0; i < numVertex; ++i)
            {
                points.Add(LORRAVIA.SerialHierarchicalDocumentWithMetadataExtension.pointFromBinary(_shDoc));
            }
            LORRAVIA.FieldPointCloudNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new LORRAVIA.FieldPointCloudNode(UID, Name, points, cad_project.GeomGraph, true, Examine3ModelGraph.FIELD_POINT_ROLE);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    if (stages.Contains(stage_propertyKey.Item1))
                        n.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }

                n.IsSelected = isSelected;
            });
            return n;
        }
        #endregion field point cloud readers

        /// <summary>
        /// The version is taken from a separate load version label, not the Examine3 file version.
        /// The base property applicator record is read first and then rewrapped as an Examine3 load
        /// operation.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadLoadOperationNode(out List<string> parents, out List<string> children)
        {
            double version = _shDoc.getVersionMetadata("RFC_LOAD_VERSION_LABEL");

            LORRAVIA.PropertyApplicatorNode appln = LoadPropertyApplicatorNode(out parents, out children) as LORRAVIA.PropertyApplicatorNode;

            Examine3LoadOperationNode loadOpNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // An operation node is created only when the applied property is
                // Examine3LoadConditions; otherwise none is returned and the node is skipped. It
                // starts with no geometry parents, and relationships are linked later.
                if (appln.AppliedProperty is Examine3LoadConditions cond)
                    loadOpNode = new Examine3LoadOperationNode(appln.UID, appln.Name, new List<LORRAVIA.GeometryNode>(), appln.SubEntityPieces, cond, appln.Duration, appln.GeomGraph);
            });
            // Null is returned when the applied property was not load conditions.
            if (loadOpNode == null)
                return null;

            // Records older than 1.001 carry no application parameters. Defaulting to
            // apply-to-all-static-boundaries makes UpdateBCConnections skip such operations.
            if(loadOpNode.bc_application_parameters == null)
            {
                loadOpNode.bc_application_parameters = new LORRAVIA.BCApplicationWizardParameters();
                loadOpNode.bc_application_parameters.mode = LORRAVIA.BCGeometryApplicationMode.applyToAllStaticBoundaries;
            }

            if (version >= 1.001)
            {
                // For 1.001 and later, the parameters stored in the stream are read into the
                // object set up above.
                loadOpNode.bc_application_parameters.Read(_shCurrentNodeObject);
            }

            return loadOpNode;
        }

        /// <summary>
        /// Reads the plain node header and a result material int. The node starts with no parents,
        /// which are linked later.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadModelFacetQueryOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            int resultMaterial = _shCurrentNodeObject.ReadInt32();

            ModelFacetQueryOperationNode fqn = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                fqn = new ModelFacetQueryOperationNode(UID, Name, null, resultMaterial, examine3_project.Examine3ModelGraph);
            });

            // A construction role stored in the file is mapped to the operation role; every other
            // role is kept as read.
            if (Role == LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE)
                Role = LORRAVIA.CAD3DGraph.OPERATION_ROLE;

            fqn.Role = Role;

            return fqn;
        }


        /// <summary>
        /// Reads the geometry header, then a result material int. The node is built against the
        /// Examine3 model graph with no parent passed in.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadModelFacetQueryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity _, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList _);
            int resultMaterial = _shCurrentNodeObject.ReadInt32();
            ModelFacetQueryNode mfqn = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                mfqn = new ModelFacetQueryNode(UID, Name, label, examine3_project.Examine3ModelGraph, null, resultMaterial, true);
                LORRAVIA.GeometryNode.SetEntityData(cleanEntity, mfqn);

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(mfqn, isExternalDivided);
                mfqn.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    mfqn.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }
                mfqn.IsSelected = isSelected;
            });
            return mfqn;
        }

        /// <summary>
        /// The version is read from metadata before the header, which does not move the cursor. The
        /// settings come from the applied properties rather than from fields of this record.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadMeshRefinementNode(out List<string> parents, out List<string> children)
        {
            double version = _shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity _, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel _, out bool _, out List<Tuple<string, string>> appliedProperties, out bool _, out LORRAVIA.SubEntityList _);

            bool isUsed = _shCurrentNodeObject.ReadBoolean();
            LORRAVIA.MeshRefinementSettings settings = null;
            // Only the first applied property counts. Example: given two entries, only the first's
            // property UID is checked and must map to MeshRefinementSettings. Otherwise the method
            // returns null.
            if (appliedProperties.Any() && propertyData.ReadOnlyContainsKey(appliedProperties.First().Item2) && propertyData[appliedProperties.First().Item2] is LORRAVIA.MeshRefinementSettings)
            {
                settings = propertyData[appliedProperties.First().Item2] as LORRAVIA.MeshRefinementSettings;
            }
            else
            {
                return null;
            }

            bool refinementRegionApplied = false;
            // Files from 1.005 onward store whether the refinement region was applied; earlier
            // files leave it false.
            if(version >= 1.005)
            {
                refinementRegionApplied = _shCurrentNodeObject.ReadBoolean();
            }

            LORRAVIA.MeshRefinementNode n = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                n = new LORRAVIA.MeshRefinementNode(UID, Name, cleanEntity, settings, cad_project.GeomGraph);
                if(refinementRegionApplied)
                {
                    n.SetRegionUsed();
                }
            });
            // IsUsed is set after construction, outside the GUI delegate.
            n.IsUsed = isUsed;
            return n;
        }

        /// <summary>
        /// Reads an optional element that holds a count followed by that many UID strings. It
        /// returns null when the element is missing or labelled NULL_UID, and an empty array for a
        /// count of 0.
        /// </summary>
        protected string[] loadTriangleIndexToUID()
        {
            string[] output = null;
            var element = _shCurrentNodeObject.ReadObjectElement(null);
            if (element != null && element.Label != NULL_UID)
            {
                var nodePaneCount = element.ReadInt32();
                List<string> uids = new List<string>();
                for (int i = 0; i < nodePaneCount; i++)
                {
                    uids.Add(element.ReadString());
                }
                output = uids.ToArray();
            }
            return output;
        }

        /// <summary>
        /// Reads an optional element that holds a count of point entries, each with a point index,
        /// a UID count and that many UID strings. NULL_UID strings are dropped. Example: index 4
        /// with ["a", NULL_UID] adds only (4, "a").
        /// </summary>
        protected KeyedHashset<int, string> loadPointIndexToUIDs()
        {
            var element = _shCurrentNodeObject.ReadObjectElement(null);
            if (element == null || element.Label == NULL_UID)
            {
                return null;
            }

            KeyedHashset<int, string> output = new KeyedHashset<int, string>(0);
            var numPointUIDs = element.ReadInt32();
            for (int i = 0; i < numPointUIDs; ++i)
            {
                var pointIndex = element.ReadInt32();
                var pointUIDsSize = element.ReadInt32();
                // A point whose UID count is 0 adds nothing, and the loop moves on to the next
                // entry.
                if (pointUIDsSize != 0)
                    for (int j = 0; j < pointUIDsSize; ++j)
                    {
                        var uid = element.ReadString();
                        if (!string.Equals(uid, NULL_UID))
                        {
                            output.Add(pointIndex, uid);
                        }
                    }
            }
            return output;
        }

        /// <summary>
        /// Reads the plain header, a property UID, a deletable flag, a joint name, and the edge
        /// condition. The node takes this stored joint name, not the name from the header.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadJointSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);


            LORRAVIA.PropertyData appliedProperty = null;
            string propertyUID = _shCurrentNodeObject.ReadString();
            // An unknown property UID falls back to the project's excavated material object. A
            // known UID whose property is not JointData leaves the applied property null.
            if (!propertyData.ReadOnlyContainsKey(propertyUID))
            {
                appliedProperty = examine3_project.ExcavatedMaterialOb();
            }
            else if (propertyData[propertyUID] is JointData)
            {
                appliedProperty = propertyData[propertyUID];
            }


            bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();
            string newJointName = _shCurrentNodeObject.ReadString();
            eJointEdgeConditions jointEdgeCondition = _shCurrentNodeObject.ReadEnum<eJointEdgeConditions>();
            JointSurfaceOperationNode json = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                json = new JointSurfaceOperationNode(UID, newJointName, appliedProperty, cad_project.GeomGraph, isParentDeletable, jointEdgeCondition);
            });
            return json;
        }
        /// <summary>
        /// The layout is a double for files older than 1.017, the edge condition, mesh triangles,
        /// mesh points and the triangle-to-UID list. The mesh lists default to empty, not null,
        /// when their elements are absent.
        /// </summary>
        private LORRAVIA.CAD3DNode LoadJointNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, out devDept.Eyeshot.Entities.Entity originalEntity, out devDept.Eyeshot.Entities.Entity cleanEntity, out LORRAVIA.LabelModel label, out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

            double version = _shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");
            if (version < 1.017)
            {
                // The double is read only to advance the cursor.
                _shCurrentNodeObject.ReadDouble();
            }

            eJointEdgeConditions jointEndConditions = _shCurrentNodeObject.ReadEnum<eJointEdgeConditions>();
            List<IndexTriangle> meshTriangles = new List<IndexTriangle>();
            LORRAVIA.SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement(null);
            if (element != null && element.Label != NULL_UID)
            {
                LORRAVIA.SerializationExtensions.fromSerialObject(meshTriangles, element, _shDoc);
            }
            List<Point3D> meshPoints = new List<Point3D>();
            element = _shCurrentNodeObject.ReadObjectElement(null);
            if (element != null && element.Label != NULL_UID)
            {
                LORRAVIA.SerializationExtensions.fromSerialObject(meshPoints, element, _shDoc);
            }




            string[] triangleIndexToUID = loadTriangleIndexToUID();
            JointNode jointNode = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Built with a null label. Its sub-entities are then rebuilt from the header's
                // list, with the false flag passed through.
                jointNode = new JointNode(UID, Name, originalEntity, cleanEntity, null /*label*/, cad_project.GeomGraph, true);
                jointNode.Sub.BuildFrom(sub, false);

                jointNode.JointEdgeConditions = jointEndConditions;
                jointNode.JointMeshTriangles = meshTriangles;
                jointNode.JointMeshNodes = meshPoints;
                if (triangleIndexToUID != null)
                {
                    // ToArray gives the node its own copy of the array.
                    jointNode.TriangleIndexToUID = triangleIndexToUID.ToArray();
                }

                // As with the plane query, the clean entity is bound to the node only when
                // NodesLoaded fires after linking.
                NodesLoaded += (object sender, EventArgs args) =>
                {
                    jointNode.CleanEntity.EntityData = jointNode;
                };

                LORRAVIA.CAD3DGraph.SetIsExternalDivided(jointNode, isExternalDivided);
                jointNode.Role = Role;
                foreach (Tuple<string, string> stage_propertyKey in appliedProperties)
                {
                    if (stages.Contains(stage_propertyKey.Item1))
                        jointNode.ApplyProperty(stages[stage_propertyKey.Item1], (stage_propertyKey.Item2 == NULL_UID) ? null : propertyData[stage_propertyKey.Item2]);
                }
                jointNode.IsSelected = isSelected;
            });
            return jointNode;
        }

        /// <summary>
        /// Raised once the nodes are linked and their entities read; the handlers are then dropped
        /// so a later read does not call them again.
        /// </summary>
        protected event EventHandler NodesLoaded;

        /// <summary>
        /// Base post-processing runs first, and then every handler the loaders attached during this
        /// read fires once.
        /// </summary>
        protected override void PostProcessToolData(LORRAVIA.ICAD3DProject project)
        {
            base.PostProcessToolData(project);
            NodesLoaded?.Invoke(this, new EventArgs());
            // Clearing the event also releases the closures, which hold references to the nodes
            // loaded in this read.
            NodesLoaded = null;
        }

        /// <summary>
        /// For each load geometry node whose first parent is an Examine3 load operation in a
        /// selective mode, every geometry parent of that operation not listed in geom_node_ids is
        /// hidden. Example: with ids {A} and parents A and B, only B is hidden. An empty id list
        /// hides nothing. Nodes are only ever hidden here, never shown again.
        /// </summary>
        protected override void UpdateBCConnections(LORRAVIA.ICAD3DProject project)
        {
            foreach (LORRAVIA.CAD3DNode node in project.GeomGraph.Nodes)
            {
                if (node is LORRAVIA.LoadGeometryNode)
                {
                    var n = node as LORRAVIA.LoadGeometryNode;
                    if (n.Parents.Count > 0)
                    {
                        var par = n.Parents[0] as Examine3LoadOperationNode;
                        // A first parent of any other type leaves this load geometry node
                        // unprocessed.
                        if (par == null) continue;

                        var app_data = par.bc_application_parameters;
                        // The two apply-to-all modes have no explicit selection, so none of their
                        // parents are hidden.
                        if (app_data.mode == LORRAVIA.BCGeometryApplicationMode.applyToAllStaticBoundaries || app_data.mode == LORRAVIA.BCGeometryApplicationMode.applyToAllDynamicBoundaries) continue;

                        HashSet<string> geom_converter = new HashSet<string>(app_data.geom_node_ids);
                        // An operation with several load geometry children is visited once per
                        // child. Setting the flag again has no further effect.
                        for (int i = 0; i < par.Parents.Count; ++i)
                        {
                            var geom_node = (par.Parents[i]) as LORRAVIA.GeometryNode;
                            if (geom_converter.Count > 0 && !geom_converter.Contains(geom_node.UID))
                            {
                                geom_node.hide_from_visibility_tree = true;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Loads a surface mesh file into the model graph's surface mesh, with the geometry graph
        /// marked dormant while the load runs.
        /// </summary>
        public void ReadMesh(string meshFileName)
        {
            examine3_project.GeomGraph.IsDormant = true;

            // A missing file loads nothing, and the graph is still set back to active.
            if (File.Exists(meshFileName))
            {
                // Access and IO exceptions are caught here, so IsDormant is reset afterwards. Any
                // other exception propagates and leaves the graph dormant.
                try {
                    examine3_project.Examine3ModelGraph.SurfaceMesh.LoadMesh(meshFileName, examine3_project.Examine3ModelGraph);
                }
                catch (UnauthorizedAccessException ueex) { var m = ueex.Message; }
                catch (IOException io) { var m = io.Message; }
            }

            examine3_project.GeomGraph.IsDormant = false;
        }
    }
}
