/*
 * Models a joint surface whose interface property holds from an install stage until an optional
 * removal stage, kept as a stage-keyed property map over a dummy default. GetJointedParts maps
 * each surface face to mesh face node groups that separate exactly two elements, finds through
 * TryGetRemovalStage the stage at which adjacent excavation ends the joint, and groups faces by
 * that stage into JointablePart records. CreateUpdate builds a fresh node from a remeshed surface,
 * carrying over this node's property and stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

namespace RS3
{
	/// <summary>
	/// Geometry visualization for a joint surface.
	/// </summary>
	public class JointSurfaceGeometryNode : DerivedGeometryNode, IAdditionalFaceConstraint, IAdditionalMeshConstraint,
		ISurfaceForDivide, ITaggable, IStrictlyJointable, IJointable, IJointDuration, IPersistentSurface, IGraphGeometryNode
	{
		public JointSurfaceGeometryNode(string uid, string name, string role, Entity orig, Entity surface, InterfaceData interfaceProperty,
			Stage instage, Stage rmvstage, CAD3DGraph graph, bool initializeLater = true, UserDefinedEdges udes = null)
			: base(uid, name, orig, surface, null, graph, true, initializeLater, null, udes)
		{
			FileLabel = "JointSurfaceGeometryNode";
			Role = role;
			AppliedProperties.SetDefaultValue(graph.StagedProject.DummyPropOb());
			ApplyPropertyForStages(interfaceProperty, instage, rmvstage);
		}

		public JointSurfaceGeometryNode(string uid, string name, string role, Entity orig, Entity surface, CAD3DGraph graph, bool initializeLater = true)
			: base(uid, name, orig, surface, null, graph, true, initializeLater)
		{
			FileLabel = "JointSurfaceGeometryNode";
			Role = role;
			AppliedProperties.SetDefaultValue(graph.StagedProject.DummyPropOb());
		}

		public JointSurfaceGeometryNode(string uid, string name, Entity orig, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater = true)
					: base(uid, name, orig, surface, parent, graph, true, initializeLater)
		{
			FileLabel = "JointSurfaceGeometryNode";
			Role = CAD3DGraph.JOINTSURFACE_ROLE;
			AppliedProperties.SetDefaultValue(graph.StagedProject.DummyPropOb());
		}

		public override void ApplyPropertyForStages(PropertyData p, Stage start_stage, Stage end_stage)
		{
			// Dormant nodes keep their current property map unchanged.
			if (IsDormant)
			{
				return;
			}

			PreviewPropertyChange("AppliedProperties");
			// The previous InterfaceData is captured before the map is cleared, so the change
			// notification can report it as the old value.
			PropertyData prev_prop_on_interface = null;
			if (_appliedProperties != null)
			{
				if (_appliedProperties.Values.Any(prop => prop is InterfaceData))
				{
					prev_prop_on_interface = _appliedProperties.Values.First(prop => prop is InterfaceData);
				}
			}

			PropertyData dummy_prop = GeomGraph.StagedProject.DummyPropOb();
			// The map is rebuilt, so it holds at most one install/removal pair; e.g. start 2, end
			// 5 gives {2: p, 5: dummy}, with the dummy default covering stages before 2.
			_appliedProperties.Clear();
			_appliedProperties.SetDefaultValue(dummy_prop);
			_appliedProperties.Add(start_stage, p);

			// With end_stage AFTER_LAST no removal key is added, which JointRemovalStage reads as
			// never removed.
			if (end_stage != Stage.AFTER_LAST)
			{
				_appliedProperties.Add(end_stage, dummy_prop);
			}

			if (p != null)
			{
				// When no interface property was set before, the dummy property is reported as the
				// old value.
				RaisePropertyChanged("AppliedProperties", prev_prop_on_interface == null ? (object)dummy_prop : (object)prev_prop_on_interface, 
					(object)p, null);
			}
		}

		/// <summary>
		/// The assigned interface property for these interface meshes.
		/// </summary>
		public InterfaceData InterfaceProperty
		{
			get
			{
				// A map with no InterfaceData entry yields a default pair whose Value is null, so
				// this returns null.
				var ia = AppliedProperties?.FirstOrDefault(prop => prop.Value is InterfaceData).Value;
				return ia as InterfaceData;
			}
		}

		public Stage JointInstallStage
		{
			get
			{
				// The install stage is the first non-null key, which ApplyPropertyForStages adds
				// as start_stage; an empty map gives null.
				if (AppliedProperties == null || !AppliedProperties.Any() || !AppliedProperties.Keys.Any() || !AppliedProperties.Keys.Any(s => s != null))
				{
					return null;
				}

				return AppliedProperties.Keys.First(s => s != null);
			}
		}

		public virtual Stage JointRemovalStage
		{
			get
			{
				// Fewer than two non-null keys means no removal entry, so the joint lasts through
				// AFTER_LAST.
				if (AppliedProperties == null || AppliedProperties.Keys.Count(s => s != null) < 2)
				{
					return Stage.AFTER_LAST;
				}

				return AppliedProperties.Keys.Last(s => s != null);
			}
		}

		/// <summary>
		/// True if the current interface geometry node has installed an interface property.
		/// </summary>
		public bool HasJoint
		{
			get { return true; }
		}

		/// <summary>
		/// Return the installed interface data.
		/// </summary>
		public IEnumerable<InterfaceData> GetInterfaceData()
		{
			if (InterfaceProperty != null)
			{
				return InterfaceProperty.GetEnumerable();
			}

			return null;
		}

		/// <summary>
		/// Return the array of mesh nodes and geometry nodes across the interface geometry node.
		/// </summary>
		/// <param name="m3d">the 3d mesh</param>
		/// <param name="parts">The resulting immutable mesh nodes and geometry nodes</param>
		/// <returns>False if unable to return the mesh nodes</returns>
		public bool GetJointedParts(IMesher3D m3d, IStagedProject proj, KeyedHashset<string, Tuple<Stage, Stage>> uid2excavated, 
			out List<JointablePart> parts)
		{
			parts = null;
			// Only a tetrahedral mesher with an excavation map is handled; every early return
			// leaves parts null.
			if (!(m3d is TetrahedralMesher) || uid2excavated == null)
			{
				return false;
			}

			if (m3d?.FaceID_To_FaceNodeIDs == null || m3d.FaceNodeIDs_To_AdjElementIDs == null || m3d.ElementID_To_GeometryUID == null || proj == null ||
				!HasJoint || Sub?.MTtoFace?.ReverseKeys == null)
			{
				return false;
			}

			var nodeids2elementids = m3d.FaceNodeIDs_To_AdjElementIDs;
			Dictionary<int, Vector3D> faceid2normal = new Dictionary<int, Vector3D>();    //mt face id = nhed face id
			                                                                              //stage, nhed face id (= mt face id), adjacent node ids

			Dictionary<Stage, KeyedList<int, List<int>>> jointstage2face2nodeids = new Dictionary<Stage, KeyedList<int, List<int>>>();
			// Each surface face is keyed by this node's UID and face id to find its mesh node
			// groups; faces with no normal or no node groups are skipped.
			foreach (int hed_face in Sub?.MTtoFace?.ReverseKeys)
			{
				var face_cadid = (UID, hed_face);
				var normal = Sub.GetFaceNormal(hed_face);
				if (normal == null || !m3d.FaceID_To_FaceNodeIDs.TryGetValue(face_cadid, out List<List<int>> node_groups))
				{
					continue;
				}

				faceid2normal.Add(hed_face, normal);
				foreach (var ng in node_groups)
				{
					if (!nodeids2elementids.TryGetValue(ng, out List<int> eleids))
					{
						continue;
					}

					// A node group adjacent to exactly two elements has elements on both sides of
					// the surface; any other count is skipped.
					if (eleids.Count != 2)	//enough to say it is not a splitter on the surface
					{
						continue;
					}
					else if (!TryGetRemovalStage(ng, JointInstallStage, JointRemovalStage, out Stage removal, m3d, proj, uid2excavated))
					{
						continue;
					}

					// A group whose removal is at or before installation never acts as a joint, so
					// it is dropped.
					if (proj.lessThanOrEqual(removal, JointInstallStage))
					{
						continue;
					}

					// Groups are bucketed first by removal stage, then by face id.
					if (!jointstage2face2nodeids.TryGetValue(removal, out KeyedList<int, List<int>> face2nodes))
					{
						face2nodes = new KeyedList<int, List<int>>(0);
						jointstage2face2nodeids.Add(removal, face2nodes);
					}

					face2nodes.Add(hed_face, ng);
				}
			}

			// Each distinct removal stage becomes one part sharing the install stage; the result
			// is true only if at least one part was built.
			parts = new List<JointablePart>();
			foreach (var stage2facenodepair in jointstage2face2nodeids)
			{
				var face_geom = new List<Tuple<string, int, List<List<int>>, Vector3D>>();
				foreach (var face_nodes_pair in stage2facenodepair.Value)
				{
					var normal = faceid2normal[face_nodes_pair.Key];
					face_geom.Add(new Tuple<string, int, List<List<int>>, Vector3D>(UID, face_nodes_pair.Key, face_nodes_pair.Value, normal));
				}

				parts.Add(new JointablePart()
				{
					UID = this.UID,
					InstallStage = JointInstallStage,
					RemovalStage = stage2facenodepair.Key,
					FaceGeometry = face_geom,
				});
			}

			return parts.Any();
		}

		/// <summary>
		/// JointSurfaceGeometryNode implementation of IPersistentSurface.CreateUpdate...
		/// </summary>
		public IPersistentSurface CreateUpdate(MeshWithUserDefinedEdges m, IPersistentSurface prev)
		{
			// Returns null unless prev is also a joint surface and the mesh has triangles and
			// vertices.
			if (!(prev is JointSurfaceGeometryNode) || m?.Triangles == null || !(m.Triangles?.Any()).GetValueOrDefault(false) || 
				m.Vertices == null || m.Vertices.Count() < 1)
			{
				return null;
			}

			// Triangles are oriented before building the Mesh; the new node gets a fresh GUID,
			// prev's role, this node's property and stages, and is initialized immediately.
			EntityOperators.MeshUtility.OrientTriangles(m.Triangles);
			var udes = new UserDefinedEdges() { PatchEdges = m.Edges };
			return new JointSurfaceGeometryNode(System.Guid.NewGuid().ToString(), Name, (prev as IGraphGeometryNode).Role, null,
				new Mesh(m.Vertices, m.Triangles), InterfaceProperty, JointInstallStage, JointRemovalStage, GeomGraph, false, udes);
		}
		#region Private

		string IAdditionalMeshConstraint.UID => UID;

		private static bool TryGetRemovalStage(List<int> nids, Stage install, Stage uninstall, out Stage removal,
			IMesher3D m3d, IStagedProject proj, KeyedHashset<string, Tuple<Stage, Stage>> uid2excavated)
		{
			// Removal starts at the uninstall stage and can only move earlier; false is returned
			// when inputs are missing or the node group has no adjacent elements.
			removal = Stage.AFTER_LAST;
			if (nids == null || install == null || uninstall == null || !m3d.FaceNodeIDs_To_AdjElementIDs.TryGetValue(nids, out List<int> adjecentelementids))
			{
				return false;
			}

			removal = uninstall;
			foreach (var eid in adjecentelementids)
			{
				var parent = m3d.GetGeometryNodeUID(eid);
				if (string.IsNullOrEmpty(parent) || !uid2excavated.TryGetValue(parent, out HashSet<Tuple<Stage, Stage>> excavatedpairs))
				{
					continue;
				}

				foreach (var pair in excavatedpairs)
				{
					var excavate = pair.Item1;
					var unrepair = pair.Item2;
					// Each excavated adjacent element's (excavate, unrepair) pairs are checked,
					// stopping at the first match per element. E.g. install 2, uninstall 6: pair
					// (4, 7) fails the first test, passes the second, so removal becomes 4; a pair
					// (1, 3) on another element gives removal 2, which GetJointedParts then
					// discards.
					if (proj.lessThanOrEqual(excavate, install) && proj.lessThan(install, unrepair))
					{
						removal = install;
						break;
					}
					else if (proj.lessThanOrEqual(install, excavate) && proj.lessThanOrEqual(excavate, uninstall) && proj.lessThan(excavate, removal))
					{
						removal = excavate;
						break;
					}
				}
			}

			return removal != null;
		}
		#endregion
	}
}
