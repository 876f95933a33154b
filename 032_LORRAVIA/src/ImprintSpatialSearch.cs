/*
 * Finds the external geometry nodes an imprinter projects onto and turns each hit into a hidden
 * auxiliary imprint node. FindEntitiesInProjection filters the externals through the
 * construction-role test and every injected IImprintable, maps each one to its imprint target, and
 * picks a volume or terrain projection processor by wizard mode. It then restores per-external
 * meshes and post-processes each against a mesh built from the imprinted triangles. Each external
 * whose result has component 0 gets a new node in the graph, and all results are appended to the
 * caller's ref collections. Last, the imprinter is reset to its default property, hidden and added
 * to the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA.Imprinting;

namespace LORRAVIA
{
    public class ImprintSpatialSearch
    {
        private const string IMPRINT_AUXILIARY_GEOMETRY_NAME = "Imprint Auxiliary Geometry";

        /// <summary>
        /// With no checkers, All returns true, so only the construction-role test filters
        /// externals.
        /// </summary>
        private readonly List<IImprintable> _imprintableCheckers = new List<IImprintable>();

        public ImprintSpatialSearch(IEnumerable<IImprintable> imprintableCheckers)
        {
            if (imprintableCheckers != null && imprintableCheckers.Any())
            { _imprintableCheckers.AddRange(imprintableCheckers); }
        }

        public void FindEntitiesInProjection(
            HashSet<GeometryNode> externals,
            PrimitiveGeomNode imprinter,
            CAD3DGraph geomGraph,
            Stage targetStage,
            BCApplicationWizardParameters bcParams,
            string pickedGeometryID,
            ref HashSet<GeometryNode> selected_nodes,
            ref List<EntityPiece> selected_faces,
            ref List<GeometryNode> imprinted_nodes)
        {
            // The query is deferred, so the checkers run again each time it is enumerated.
            var imprintable = externals.Where(ext => ExternalImprintable(ext, imprinter, targetStage));

            // Returning here leaves the ref collections and the imprinter untouched.
            if (CollectionUtil.Empty(imprintable))
            { return; }

            // Keys are imprint targets and values are the externals as passed in. Dictionary.Add
            // throws if two externals resolve to the same target.
            var targetOnSourceExternalsMap = GetImprintingTargetSourceMap(imprintable);
            var imprintableExternals = targetOnSourceExternalsMap.Keys.ToArray();

            IImprintSurfaceProcessable imprintProcessor;
            if (bcParams.bc_application_mode == BCGeometryProjectionMode.VollumeProjection)
            {
                // The picked node is looked up by UID, and First throws when no node matches.
                var pickedExternalSet = new HashSet<GeometryNode>
                {
                    geomGraph.Nodes.Where(n => n.UID == pickedGeometryID).OfType<GeometryNode>().First()
                };

                imprintProcessor = new VolumeProjectionSurfaceProcessor(
                    geomGraph,
                    imprintableExternals,
                    pickedExternalSet,
                    imprinter,
                    bcParams);
            }
            else 
            { 
                imprintProcessor = new TerrainProjectionSurfaceProcessor(geomGraph, imprintableExternals, imprinter, bcParams); 
            }

            var imprinted = imprintProcessor.FindImprintedSurfaces();
            var processParameters = imprintProcessor.Parameters;

            // A null result returns before the imprinter is modified or selected.
            if (imprinted == null)
            { return; }

            var resultedMeshes = VolumesMeshRestoration.RestoreVolumesMesh(
                imprinted,
                processParameters.Intersection.EtchersExclusive,
                processParameters.ConcatenatedMesh);

            // A single mesh of the imprinted triangles from the etchers-exclusive mesh is shared
            // by every post-processor below.
            var newMesh = SubSetMeshCreator.CreateMeshFromTrianglesSubSet(
                    processParameters.Intersection.EtchersExclusive.Mesh,
                    imprinted.ImprintedTrianglesOnIntersected);
                    
            var newMeshes = new[] { newMesh };

            foreach(var (ext, mt) in resultedMeshes)
            {
                var pp = new PostProcessor(mt, newMeshes);

                pp.PeformPostProcess();
                KeyedHashset<int, int> cmi = pp.ComponentsToMeshIndexMapping.ComponentToMtIndex;

                // Component 0 is the imprinted part (ImprintedNodeSelectedFacesFinder reads the
                // same index); externals without it produce no node.
                if (cmi.ContainsKey(0))
                {
                    var primitiveGeometryNode = CreateResultedImprintNode(mt, geomGraph, cmi);

                    geomGraph.addSurfaceImprintWritable(primitiveGeometryNode);

                    primitiveGeometryNode.hide_from_visibility_tree = true;
                    primitiveGeometryNode.IsVisibleOverride = false;

                    // ext here is a target key, so imprinted_nodes receives the target while
                    // selected_nodes receives the original external.
                    var imprint_operand = targetOnSourceExternalsMap[ext];

                    imprinted_nodes.Add(ext);
                    selected_nodes.Add(imprint_operand);
                    selected_nodes.Add(primitiveGeometryNode);
                    selected_faces.AddRange(ImprintedNodeSelectedFacesFinder.FindSelectedFaces(primitiveGeometryNode));
                }
            }

            // The imprinter's default property is applied to every stage before it is hidden.
            imprinter.ApplyPropertyForAllStages(geomGraph.GetDefaultProperty(imprinter));

            imprinter.IsVisibleOverride = false;
            imprinter.hide_from_visibility_tree = true;
            selected_nodes.Add(imprinter);
        }

        bool ExternalImprintable(GeometryNode external, PrimitiveGeomNode imprinter, Stage targetStage)
        {
            // The && short-circuits, so construction-role nodes, which include the auxiliary nodes
            // made here, never reach the checkers.
            return
            (external.Role != CAD3DGraph.CONSTRUCTION_ROLE) &&
            _imprintableCheckers.All(checker => checker.IsImprintable(external, imprinter, targetStage));
        }

        static Dictionary<GeometryNode, GeometryNode> GetImprintingTargetSourceMap(IEnumerable<GeometryNode> externals)
        {
            var res = new Dictionary<GeometryNode, GeometryNode>();

            foreach (var ext in externals)
            { res.Add(FindImprintTarget(ext), ext); }

            return res;
        }

        static GeometryNode FindImprintTarget(GeometryNode ext)
        {
            if (!(ext is SurfaceImprintGeometryNode))
            { return ext; }
            else
            {
                // An earlier surface imprint is replaced by its first parent, so the new imprint
                // lands on the underlying geometry.
                return ext.Parents[0] as GeometryNode;
            }
        }

        static PrimitiveGeomNode CreateResultedImprintNode(
            Mesh imprintedMesh, 
            CAD3DGraph graph, 
            KeyedHashset<int, int> componentToMtIndex)
        {
            // The new node gets a fresh GUID as its uid and carries only the mesh, with no
            // geometry.
            var primitiveGeometryNode = new PrimitiveGeomNode(
                Guid.NewGuid().ToString(), //uid
                IMPRINT_AUXILIARY_GEOMETRY_NAME,
                null,                  //geometry
                imprintedMesh,         //mesh
                graph,                 //geom graph
                false, false, null);   //primitive parameters

            primitiveGeometryNode.Role = CAD3DGraph.CONSTRUCTION_ROLE;
            primitiveGeometryNode.ApplyPropertyForAllStages(graph.GetDefaultProperty(primitiveGeometryNode));
            // The sub-entity list is built from the component map so that faces can later be
            // traced back to their component.
            primitiveGeometryNode.Sub = new SubEntityList(primitiveGeometryNode, false, componentToMtIndex, null, false);

            return primitiveGeometryNode;
        }
    }
}
