/*
 * Imprints boundary-condition footprints onto hidden temporary copies of the non-construction
 * external volumes. The constructor only gathers targets and qualifying BC parameters.
 * ProcessImprintsOnGeometries creates one temporary primitive per target, then applies each BC in
 * turn. Each imprint replaces the clean entities of the temporary nodes it touches, so later BCs
 * work on already-imprinted meshes. PostProcess pairs each imprinted copy with its target into a
 * result, and afterwards the copies are deleted from the graph. The two UID maps, the list of
 * imprint-area meshes and the set of imprinted nodes are shared across these steps.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators.Map;
using LORRAVIA;
using LORRAVIA.Imprinting;

namespace RS3{
	public class BCPropagationImprintProcess {
		private readonly CAD3DProject _project;

		private readonly IEnumerable<GeometryNode> _allExternalVolumes;

		private readonly IEnumerable<BCApplicationWizardParameters> _bcParams;

		private readonly Dictionary<string,GeometryNode> _targetVolumeIDToTempPrimitiveMap;
		
		private readonly Dictionary<string, GeometryNode> _tempPrimitiveIDToTargetMap;

		private readonly List<Mesh> _imprintAreaMeshes;

		private readonly HashSet<GeometryNode> _imprintedNodes;

		private readonly List<BCImprintProcessResult> _processedResults;

		public List<BCImprintProcessResult> ProcessResults => _processedResults;

		public BCPropagationImprintProcess(CAD3DProject proj){
			_project = proj;
			// This is a deferred query, enumerated again by each loop over it.
			_allExternalVolumes = proj.GeomGraph.getExternalGeometryLeaves().Where(n => n.Role != CAD3DGraph.CONSTRUCTION_ROLE);
			_bcParams = proj.GeomGraph.Nodes.OfType<IBCApplicationProvider>().Where(ImprintApplicable).Select(p => p.bc_application_parameters);
			_targetVolumeIDToTempPrimitiveMap = new Dictionary<string, GeometryNode>();
			_tempPrimitiveIDToTargetMap = new Dictionary<string, GeometryNode>();
			_imprintAreaMeshes = new List<Mesh>();
			_imprintedNodes = new HashSet<GeometryNode>();
			_processedResults = new List<BCImprintProcessResult>();
		}

		public bool ProcessImprintsOnGeometries() {
			foreach (GeometryNode target in _allExternalVolumes) {
				GeometryNode tempPrimitive = CreateTempPrimitiveFromTargetVolume(_project, target);
				// Dictionary.Add throws if two targets share a UID.
				_targetVolumeIDToTempPrimitiveMap.Add(target.UID, tempPrimitive);
				_tempPrimitiveIDToTargetMap.Add(tempPrimitive.UID, target);
			}

			foreach (BCApplicationWizardParameters bcParam in _bcParams){
				// The first failing BC stops the run. The temporary nodes are deleted and false is
				// returned, so no results are produced.
				if (!DoImprints(bcParam)) {
					ClearTempPrimitives();
					return false;
				}
			}

			PostProcess();
			return ClearTempPrimitives();
		}

		private bool DoImprints(BCApplicationWizardParameters bcParam) {
			// This is a live view of the temporary copies, not a snapshot.
			ICollection<GeometryNode> volumes = _targetVolumeIDToTempPrimitiveMap.Values;
			GeometryNode primitive = BCApplicationWizard.CreatePrimitiveForWizard(_project,bcParam);
			IImprintSurfaceProcessable processor;
			if (bcParam.bc_application_mode == BCGeometryProjectionMode.VollumeProjection){
				// Volume projection needs every referenced node id to be one of the targets;
				// otherwise the BC fails.
				if (bcParam.geom_node_ids.Any(id => !_targetVolumeIDToTempPrimitiveMap.ContainsKey(id))) return false;
				var intersectedVolumes = bcParam.geom_node_ids.Select(id => _targetVolumeIDToTempPrimitiveMap[id]).ToHashSet();
				processor = new VolumeProjectionSurfaceProcessor(_project.GeomGraph, volumes, intersectedVolumes, primitive, bcParam);
			}
			else{
				processor = new TerrainProjectionSurfaceProcessor(_project.GeomGraph, volumes, primitive, bcParam);
			}
			var processResult = processor.FindImprintedSurfaces();
			SurfaceProcessParameters procParameters = processor.Parameters;
			// Parameters are read before the null check, but they are used only on success.
			if (processResult == null) return false;

			// Builds a mesh from just the imprinted triangles of the intersection's exclusive
			// etcher mesh. It is kept for post-processing every target.
			var imprintedMesh = SubSetMeshCreator.CreateMeshFromTrianglesSubSet(procParameters.Intersection.EtchersExclusive.Mesh, processResult.ImprintedTrianglesOnIntersected);
			_imprintAreaMeshes.Add(imprintedMesh);
			var restored = VolumesMeshRestoration.RestoreVolumesMeshWithIntersection(processResult, imprintedMesh, CheckRestoredMeshClosenessRequired);

			foreach ((GeometryNode node, Mesh m) in restored) {
				_imprintedNodes.Add(node);
				// Overwriting the temporary node's mesh is what makes successive BCs accumulate on
				// the same copy.
				node.setCleanEntity(m, true);
			}

			return true;
		}

		private void PostProcess(){
			foreach (GeometryNode target in _allExternalVolumes){
				GeometryNode tempPrimitive = _targetVolumeIDToTempPrimitiveMap[target.UID];
				// Targets that no BC touched produce no result.
				if (!_imprintedNodes.Contains(tempPrimitive)) continue;
				var preProcessor = new PostProcessor(tempPrimitive.CleanEntity as Mesh,_imprintAreaMeshes, true, target.CleanEntity as Mesh);
				preProcessor.PeformPostProcess();
				// The result keeps a reference to the imprinted temporary mesh, which stays usable
				// after the temporary nodes are deleted.
				_processedResults.Add(new(target,tempPrimitive.CleanEntity as Mesh,preProcessor.ToHostMapping.ToHostMapping,preProcessor.ComponentsToMeshIndexMapping.ComponentToMtIndex));
			}
		}
		
		private bool ClearTempPrimitives(){
			// With nothing to delete, this reports success, so calling Clear again after a run is
			// harmless.
			if (CollectionUtil.Empty(_targetVolumeIDToTempPrimitiveMap)) return true;
			UndoableAction del = _project.GeomGraph.DeleteMultipleNodesAction(_targetVolumeIDToTempPrimitiveMap.Values.ToArray());
			// The map is emptied before the deletion runs, so a repeated call won't try to delete
			// the same nodes again.
			_targetVolumeIDToTempPrimitiveMap.Clear();
			return del.Do();
		}

		public void Clear() {
			ClearTempPrimitives();
		}

		public class BCImprintProcessResult{

			public GeometryNode Source { get; }

			public Mesh ImprintedMesh { get; }

			public List<int> ToHostMapping { get; }

			public KeyedHashset<int, int> ComponentsToTrianglesIndex { get; }

			public BCImprintProcessResult(GeometryNode source,Mesh imprintedMesh,List<int> toHostMapping,KeyedHashset<int, int> componentsToMTIdx){
				Source = source;
				ImprintedMesh = imprintedMesh;
				ToHostMapping = toHostMapping;
				ComponentsToTrianglesIndex = componentsToMTIdx;
			}
		}

		/// <summary>
		/// A null provider or null parameters count as not applicable, as do any modes other than
		/// box, cylinder or polyline.
		/// </summary>
		private static bool ImprintApplicable(IBCApplicationProvider bcProvider){
			BCApplicationWizardParameters parameters = bcProvider?.bc_application_parameters;
			return parameters != null
				&& (parameters.mode == BCGeometryApplicationMode.Box
				|| parameters.mode == BCGeometryApplicationMode.Cylinder
				|| parameters.mode == BCGeometryApplicationMode.Polyline);
		}

		public static GeometryNode CreateTempPrimitiveFromTargetVolume(ICAD3DProject proj, GeometryNode targetVolume){
			Entity meshAlgo = targetVolume.CleanEntity;
			// The copy starts with the target's clean entity and is hidden and excluded from the
			// visibility tree.
			PrimitiveGeomNode primitive = new PrimitiveGeomNode(System.Guid.NewGuid().ToString(), $"Temp Imprint: {targetVolume.Name}", meshAlgo, meshAlgo, proj.GeomGraph);
			primitive.hide_from_visibility_tree = true;
			primitive.IsVisibleOverride = false;
			proj.GeomGraph.addSurfaceImprintWritable(primitive);
			return primitive;
		}

		private bool CheckRestoredMeshClosenessRequired(GeometryNode node){
			// A closed restored mesh is required only for temporary copies whose target is not a
			// DFN node. Unknown nodes are never checked.
			return _tempPrimitiveIDToTargetMap.TryGetValue(node.UID, out GeometryNode target) && target is not DFNGeometryNode;
		}
	}
}
