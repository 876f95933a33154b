/*
 * Holds undoable actions that add SSR and SSR Exclude geometry nodes to an RS3ModelGraph or edit
 * their clean entity and primitive parameters, plus an action that switches PWP interpolation
 * surface data and the DFN node types. Each add action builds its node on the first Do, puts the
 * same node back on later Do calls, and removes that node's subtree on Undo.
 * DFNOperationNode.BuildAppliedDFN collects volume nodes by id and builds DFN data over their
 * combined box. It then moves that data to the set location, and perform turns each usable placed
 * mesh into a child geometry node. Static helpers clip DFN meshes against volumes and join the
 * pieces.
 */
using EyeshotExtension;
using System;
using System.Collections.Generic;
using System.Linq;
using Tooler;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System.IO.Compression;
using Xceed.Wpf.Toolkit;
using UnitParsingConverter;
using DFN3DModel;
using System.Windows.Media;

namespace RS3
{
	#region add/remove SSR geometry

	public partial class AddSSRGeomAction : UndoableAction
	{
		#region constructors

		/// <summary>
		/// create an operation that will add SSR on resources in geomNodes entities
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="appliedProperty"></param>
		/// <param name="ssrName"></param>
		/// <param name="origEntity"></param>
		/// <param name="cleanEntity"></param>
		/// <param name="role">role of entity, as was in the old RS2 api "Add SSR", which treated various ones differently.</param>
		public AddSSRGeomAction(RS3ModelGraph graph, PropertyData appliedProperty, string ssrName, Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters Params = null)
			: base("Add " + ssrName)
		{
			_graph = graph;
			_appliedProperty = appliedProperty;
			_ssrName = ssrName;
			_originalEntity = origEntity;
			_cleanEntity = cleanEntity;
			_role = role;
			_params = Params;

			// NewNode stays null until a first Do succeeds; Do uses this to tell a first run from
			// a redo.
			NewNode = null;
			// This action is flagged as changing results but not the mesh.
			Affects.Add("Mesh", false);
			Affects.Add("Results", true);

		}

		#endregion constructors

		public override bool Do()
		{
			bool success = false;
			Log = "";
			if (NewNode == null)
			{
				// Either entity is enough; the action fails only when both are null.
				if (_originalEntity == null && _cleanEntity == null)
					Log = String.Format("Could not create {0}", _ssrName);
				else
				{
					// If addSSR returns null, NewNode stays null, so a later Do tries a full
					// creation again.
					NewNode = _graph.addSSR(_originalEntity, _cleanEntity, _ssrName, _role, _appliedProperty);
					if (NewNode == null)
						Log = String.Format("Failed to add {0}", _ssrName);
					else
					{
						// Params are attached only on creation; on redo the node keeps the ones it
						// already carries.
						NewNode.Params = _params;

						success = true;
					}
				}
			}
			else
			{
				/* redo the action, entity and nodes already created */
				success = _graph.addExistingNode(NewNode);
				if (!success)
					Log = String.Format("Failed to add {0}", _ssrName);
			}
			// Scale factors are recomputed on every Do, even a failed one.
			_graph.computeScaleFactors(true);
			return success;
		}

		public override bool Undo()
		{
			Log = "";
			// The node object is kept in NewNode after removal, so the next Do re-adds the same
			// node through addExistingNode instead of building a new one.
			var success = _graph.removeSubTreeFromGraph(NewNode);
			if (!success)
				Log = String.Format("Failed to remove {0}", _ssrName);
			_graph.computeScaleFactors(true);
			return success;
		}
	}

	public partial class EditSSRGeomAction : UndoableAction
	{
		/// <summary>
		/// node.Name is read here, so a null node throws at construction.
		/// </summary>
		public EditSSRGeomAction(RS3ModelGraph graph, SSRGeomNode node, Entity newCleanEntity, Entity oldCleanEntity, PrimitiveParameters Params = null)
			: base("Edit " + node.Name)
		{
			_graph = graph;
			_node = node;
			_newCleanEntity = newCleanEntity;
			_oldCleanEntity = oldCleanEntity;
			_params = Params;

			Affects.Add("Mesh", false);
			Affects.Add("Results", true);
		}

		public override bool Do()
		{
			Log = "";
			// With no new entity, Do fails before touching the node or the scale factors.
			if (_newCleanEntity == null)
			{
				Log = "Could not create edited SSR Geometry.";
				return false;
			}

			if (_node != null)
			{
				// The order matters: the clean entity is set first, the original entity is rebuilt
				// from it, and then scale factors are recomputed from the updated geometry.
				_node.setCleanEntity(_newCleanEntity);

				_node.updateOriginalEntityFromClean();

				_graph.computeScaleFactors(true);

				// Swapping makes the field hold whatever must be restored. With the node on P0 and
				// the action built with P1, Do leaves the node on P1 and the field on P0, and Undo
				// swaps them back.
				var temp = _node.Params;
				_node.Params = _params;
				_params = temp;

				return true;
			}
			return false;
		}

		public override bool Undo()
		{
			Log = "";
			if (_node != null)
			{
				// Undo reverses Do by setting the old clean entity and running the same rebuild
				// and recompute.
				_node.setCleanEntity(_oldCleanEntity);

				_node.updateOriginalEntityFromClean();

				_graph.computeScaleFactors(true);

				var temp = _node.Params;
				_node.Params = _params;
				_params = temp;

				return true;
			}
			return false;
		}
	}

	#endregion add/remove SSR geometry

	#region add/remove SSR Exclude geometry

	public partial class AddSSRExcludeGeomAction : UndoableAction
	{
		#region constructors

		/// <summary>
		/// create an operation that will add SSR on resources in geomNodes entities
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="appliedProperty"></param>
		/// <param name="ssrExcludeName"></param>
		/// <param name="origEntity"></param>
		/// <param name="cleanEntity"></param>
		/// <param name="role">role of entity, as was in the old RS2 api "Add SSR", which treated various ones differently.</param>
		public AddSSRExcludeGeomAction(RS3ModelGraph graph, PropertyData appliedProperty, string ssrExcludeName, Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters Params = null)
			: base("Add " + ssrExcludeName)
		{
			_graph = graph;
			_appliedProperty = appliedProperty;
			_ssrExcludeName = ssrExcludeName;
			_originalEntity = origEntity;
			_cleanEntity = cleanEntity;
			_role = role;
			_params = Params;

			NewNode = null;
			Affects.Add("Mesh", false);
			Affects.Add("Results", true);

		}

		#endregion constructors

		public override bool Do()
		{
			bool success = false;
			Log = "";
			if (NewNode == null)
			{
				if (_originalEntity == null && _cleanEntity == null)
					Log = String.Format("Could not create {0}", _ssrExcludeName);
				else
				{
					// Follows the same first-run and redo flow as AddSSRGeomAction.Do, but the
					// node comes from addExcludeSSR.
					NewNode = _graph.addExcludeSSR(_originalEntity, _cleanEntity, _ssrExcludeName, _role, _appliedProperty);
					if (NewNode == null)
						Log = String.Format("Failed to add {0}", _ssrExcludeName);
					else
					{
						NewNode.Params = _params;

						success = true;
					}
				}
			}
			else
			{
				/* redo the action, entity and nodes already created */
				success = _graph.addExistingNode(NewNode);
				if (!success)
					Log = String.Format("Failed to add {0}", _ssrExcludeName);
			}
			// As in the SSR add action, this runs whether or not the add succeeded.
			_graph.computeScaleFactors(true);
			return success;
		}

		public override bool Undo()
		{
			Log = "";
			// The removed node stays in NewNode so a redo can put it back through addExistingNode.
			var success = _graph.removeSubTreeFromGraph(NewNode);
			if (!success)
				Log = String.Format("Failed to remove {0}", _ssrExcludeName);
			_graph.computeScaleFactors(true);
			return success;
		}
	}

	public partial class EditSSRExcludeGeomAction : UndoableAction
	{
		#region constructors

		/// <summary>
		/// create operation to update the clean geometry entity
		/// </summary>
		/// <param name="graph"></param>
		/// <param name="node">geometry node whose clean geometry will be updated</param>
		/// <param name="newCleanEntity"></param>
		/// <param name="oldCleanEntity"></param>
		public EditSSRExcludeGeomAction(RS3ModelGraph graph, SSRExcludeGeomNode node, Entity newCleanEntity, Entity oldCleanEntity, PrimitiveParameters Params = null)
			: base("Edit " + node.Name)
		{
			_graph = graph;
			_node = node;
			_newCleanEntity = newCleanEntity;
			_oldCleanEntity = oldCleanEntity;
			_params = Params;

			Affects.Add("Mesh", false);
			Affects.Add("Results", true);
		}

		#endregion constructors

		public override bool Do()
		{
			Log = "";
			if (_newCleanEntity == null)
			{
				Log = "Could not create edited SSR Exclude Geometry.";
				return false;
			}

			if (_node != null)
			{
				_node.setCleanEntity(_newCleanEntity);

				_node.updateOriginalEntityFromClean();

				_graph.computeScaleFactors(true);

				// The same two-way swap as in EditSSRGeomAction, so alternating Do and Undo
				// switches the node between the two parameter sets.
				var temp = _node.Params;
				_node.Params = _params;
				_params = temp;

				return true;
			}
			return false;
		}

		public override bool Undo()
		{
			Log = "";
			if (_node != null)
			{
				_node.setCleanEntity(_oldCleanEntity);

				_node.updateOriginalEntityFromClean();

				_graph.computeScaleFactors(true);

				var temp = _node.Params;
				_node.Params = _params;
				_params = temp;

				return true;
			}
			return false;
		}
	}

	#endregion add/remove SSR Exclude geometry

	public partial class EditPWPInterpolationSurfaceAction : UndoableAction
	{
		//constructor
		public EditPWPInterpolationSurfaceAction(RS3Project p, PWPInterpolationSurfaceGeometryNode waterGN, PWPInterpolationSurfaceData oldWater, PWPInterpolationSurfaceData newWater) :
			base("Edit PWP Interpolation Surface")
		{
			_proj = p;
			_waterNode = waterGN;
			// The action keeps its own instance, built from oldWater and filled again through
			// copyFrom, so Undo does not read the caller's object.
			_oldWaterProperty = new PWPInterpolationSurfaceData(oldWater);
			_oldWaterProperty.copyFrom(oldWater);
			// The new data is kept as passed, not copied.
			_newWaterProperty = newWater;
			// Neither mesh nor results are flagged as affected by this edit.
			Affects.Add("Mesh", false);
			Affects.Add("Results", false);
		}

		//redo action: in RS3, Do is what we call for redo, not Redo
		public override bool Do()
		{
			//Do the change
			_waterNode.ApplyPropertyForAllStages(_newWaterProperty);
			// The data is applied to every stage of the node and then handed to the project; both
			// Do and Undo report success without checking anything.
			_proj.UpdatePropertyData(_newWaterProperty);

			return true;
		}

		//undo action: in RS3, Undo is what we call for undo, not UndoLastChange
		public override bool Undo()
		{
			//Undo the change
			_waterNode.ApplyPropertyForAllStages(_oldWaterProperty);
			_proj.UpdatePropertyData(_oldWaterProperty);

			return true;
		}
	}

	public class DFNSetNode : PrimitiveGeomNode
	{
		/// <summary>
		/// The base receives null and then e as its entity arguments, and uses the project's
		/// GeomGraph.
		/// </summary>
		public DFNSetNode(string uid, string name, RS3Project proj, Entity e, Color dfnset_color) : base(uid, name, null, e, proj.GeomGraph)
		{
			FileLabel = "DFNSetNode";
			NodeType += "DFNSetNode";
			Role = CAD3DGraph.CONSTRUCTION_ROLE;

			// One colour property named "DFN" is applied to all stages, so the set draws in the
			// given colour.
			var color_property = new ColourPropertyData("DFN", dfnset_color);
			ApplyPropertyForAllStages(color_property);
            
		}
	}

	/// <summary>
	/// This class allows to store DFN implementations that are displayed in the model view
	/// </summary>
	public partial class DFNOperationNode : OperationNode
	{
		public DFNOperationNode(string uid, string name, IList<DFNSetNode> parents, RS3Project proj, DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data) : base(uid, name, proj.RS3ModelGraph)
		{
			NodeType += "DFNOperationNode";
			FileLabel = "DFNOperationNode";
			Role = CAD3DGraph.OPERATION_ROLE;

			// A null parents list leaves the node with no parents.
			if (parents != null)
			{
				foreach (var p in parents)
				{
					addParent(p);
				}
			}
			_DFNSettings = dfn_settings;
			_Proj = proj;
			_DFN_Data = dfn_data;
		}

		#region properties
		public IReadOnlyList<DFNData> DFNData { get { return _DFN_Data; } }
		public DFNApplicationSettings AppliedSettings { get { return _DFNSettings; } }
		#endregion

		public override bool perform()
		{
			// With no data, perform returns false before clearing children, so existing children
			// stay.
			if (_DFN_Data == null || !_DFN_Data.Any()) { return false; }

			//Remove the children to start over
			clearChildren();
			// Creating the children is bracketed by begin and end calls on the long node-list
			// operation.
			_Proj.GeomGraph.beginLongNodeListOperation();

			foreach (var data in _DFN_Data)
			{
				var dfn_applied_entity = data.DFNAppliedEntity;
				// Entries without a placed mesh, or whose mesh has no triangles or no vertices,
				// are skipped.
				if (dfn_applied_entity == null || !dfn_applied_entity.Triangles.Any() || !dfn_applied_entity.Vertices.Any())
				{
					continue;
				}

				// For example, settings named "DFN 1" and data named "Set A" give the child name
				// "DFN 1: Set A".
				var name = _DFNSettings.Name + ": " + data.Name;
				var propertyID = data.PropertyID;

				InterfaceData fp = default(InterfaceData);
				// A child is made only when the property id resolves; otherwise the entry is
				// silently left out.
				if (AuxCADProject.GetDFNPropertyFromID(_Proj, propertyID, ref fp))
				{
					var child = new DFNGeometryNode(Guid.NewGuid().ToString(), name, this, _Proj, dfn_applied_entity, fp);
					addChild(child);
				}

			}

			_Proj.GeomGraph.endLongNodeListOperation();
			return true;
		}

		/// <summary>
		/// Called after the DFN has been clipped; It sets the flow and material properties to each of the resulting solids
		/// </summary>
		public void BuildAppliedDFN()
		{
			// Nothing is built without settings that name a DFN to use.
			if (_DFNSettings?.DFNToUse == null) { return; }

			List<GeometryNode> materialNodes = new List<GeometryNode>();
			List<GeometryNode> boundingNodes = new List<GeometryNode>();

			// Ids whose node is missing or is not a GeometryNode are dropped, so only resolved
			// volumes bound the DFN.
			foreach (var id in _DFNSettings.MaterialVolumesID2Name.Keys)
			{
				var cadnode = _Proj.RS3ModelGraph.getNodeFromID(id);

				if (cadnode != null)
				{
					var node = cadnode as GeometryNode;
					if (node != null) { materialNodes.Add(node); }
				}

			}

			foreach (var id in _DFNSettings.ControlVolumesID2Name.Keys)
			{
				var cadnode = _Proj.RS3ModelGraph.getNodeFromID(id);

				if (cadnode != null)
				{
					var node = cadnode as GeometryNode;
					if (node != null) { boundingNodes.Add(node); }
				}

			}

			// A failed build leaves an empty list, which ApplyPlacement then returns unchanged.
			if (!GetExtendedDFNData(_DFNSettings.DFNToUse, materialNodes, boundingNodes, out _DFN_Data))
			{
				_DFN_Data = new List<DFNData>();
			}

			// The shift runs from the DFN box minimum to LocationSmCoords. With a box minimum of
			// (0,0,0) and a location of (10,5,0), every mesh moves by (10,5,0).
			Point3D refPoint = AppliedSettings.DFNToUse.BoxMin.Clone() as Point3D;
			_DFN_Data = ApplyPlacement(_DFN_Data, refPoint, AppliedSettings.LocationSmCoords);

		}

		/// <summary>
		/// Clones the DFN entities, assigns the properties, and compute the bounding box and returns the data.
		/// </summary>
		/// <param name="dfn_to_adapt">If no !dfn.Any() then return false</param>
		/// <param name="mvols"></param>
		/// <param name="cvols"></param>
		/// <param name="dfnData"></param>
		/// <returns></returns>
		public static bool GetExtendedDFNData(DFNSetModel dfn_to_adapt, IReadOnlyList<GeometryNode> mvols, IReadOnlyList<GeometryNode> cvols, out IReadOnlyList<DFNData> dfnData)
		{
			var dfn = dfn_to_adapt.DFNItems;
			List<DFNData> result = new List<DFNData>();

			// Returns false with an empty list when the DFN has no items or both volume lists are
			// empty; otherwise the combined box of both lists is passed to the corner-based
			// overload.
			if (!dfn.Any() || (!mvols.Any() && !cvols.Any()))
			{
				dfnData = result.AsReadOnly(); return false;
			}

			Point3D boxmin, boxmax;
			GetExtents(mvols, cvols, out boxmin, out boxmax);

			return GetExtendedDFNData(dfn_to_adapt, boxmin, boxmax, out dfnData);

		}

		public static IReadOnlyList<DFNData> ApplyPlacement(IReadOnlyList<DFNData> dfn_data, Point3D refPt, Point3D newLocation)
		{
			// Empty input is returned as the same instance.
			if (!dfn_data.Any()) { return dfn_data; }

			List<DFNData> results = new List<DFNData>();


			Vector3D vectorToApply = new Vector3D(refPt, newLocation);

			foreach (var data in dfn_data)
			{
				// The clone starts from DFNEntity, not from the placed entity, so calling this
				// again does not add shifts on top of each other.
				var mesh_clone = data.DFNEntity.Clone() as Mesh;
				mesh_clone.Translate(vectorToApply);

				// A copy of each DFNData carries the moved mesh as its DFNAppliedEntity, and the
				// input list is left as it was.
				DFNData d = new DFNData(data);
				d.DFNAppliedEntity = mesh_clone;
				results.Add(d);
			}
			return results;
		}

		public static void GetExtents(IReadOnlyList<GeometryNode> mvols, IReadOnlyList<GeometryNode> cvols, out Point3D boxmin, out Point3D boxmax)
		{
			// The box is the component-wise minimum and maximum over both lists. Boxes
			// (0,0,0)-(1,1,1) and (-1,2,0)-(3,3,3) give (-1,0,0)-(3,3,3), and two empty lists give
			// null for both outputs.
			Point3D boxmn = null, boxmax_ = null;

			foreach (var node in mvols)
			{
				// The first corner is cloned so later min and max steps do not share the node's
				// own point.
				boxmn = boxmn == null ? node.BoxMin.Clone() as Point3D : Aux.GetMinComponents(boxmn, node.BoxMin);
				boxmax_ = boxmax_ == null ? node.BoxMax.Clone() as Point3D : Aux.GetMaxComponents(boxmax_, node.BoxMax);
			}

			foreach (var node in cvols)
			{
				boxmn = boxmn == null ? node.BoxMin.Clone() as Point3D : Aux.GetMinComponents(boxmn, node.BoxMin);
				boxmax_ = boxmax_ == null ? node.BoxMax.Clone() as Point3D : Aux.GetMaxComponents(boxmax_, node.BoxMax);
			}

			boxmin = boxmn;
			boxmax = boxmax_;
		}

		/// <summary>
		/// Returns a list of dfnData whose entities (DFNEntity) are clipped using the majority vols and then cleaned by the minority vols.
		/// </summary>
		/// <param name="dfn_data"></param>
		/// <param name="mvols"></param>
		/// <param name="cvols"></param>
		/// <returns></returns>
		public static IReadOnlyList<DFNData> GetClippedDFN(IReadOnlyList<DFNData> dfn_data, IReadOnlyList<GeometryNode> mvols,
			IReadOnlyList<GeometryNode> cvols)
		{
			// Each placed mesh is cloned before clipping. An entry with no surviving pieces is
			// dropped, a single piece is used as is, and several pieces are joined into one mesh.
			if (!dfn_data.Any()) { return dfn_data; }

			List<DFNData> results = new List<DFNData>();

			foreach (var data in dfn_data)
			{

				var cloned_mesh = data.DFNAppliedEntity.Clone() as Mesh;

				var clipped_meshes = ClipDFN(data.Name, cloned_mesh, mvols, cvols);
				if (!clipped_meshes.Any()) { continue; }

				Mesh concatenated_mesh = clipped_meshes.Count == 1 ? clipped_meshes.First() : ConcatMeshes(clipped_meshes);

                // A joined mesh left with no triangles or vertices is dropped as well.
                if (concatenated_mesh != null && concatenated_mesh.Triangles.Any() && concatenated_mesh.Vertices.Any())
				{
					DFNData dd = new DFNData(data);
					dd.DFNAppliedEntity = concatenated_mesh;
					results.Add(dd);
				}

			}

			return results;
		}

		/// <summary>
		/// Every material volume crops the mesh, and each successful crop is cropped again by every
		/// control volume when there are any. Two material and three control volumes therefore give
		/// up to six pieces, and no material volumes give an empty list.
		/// </summary>
		private static IList<Mesh> ClipDFN(string dfn_name, Mesh dfn_entity, IReadOnlyList<GeometryNode> mvols, IReadOnlyList<GeometryNode> cvols)
		{
			List<Mesh> results = new List<Mesh>();
			if (mvols == null || !mvols.Any()) { return results; }

			foreach (var mnode in mvols)
			{
				Mesh mesh;
				if (DoClipping(mnode?.Entity as Mesh, dfn_entity, out mesh))
				{
					if (cvols.Any())
					{
						foreach (var cnode in cvols)
						{
							Mesh c_mesh;
							if (DoClipping(cnode?.Entity as Mesh, mesh, out c_mesh))
							{
								results.Add(c_mesh);
							}
						}
					}
					else
					{
						results.Add(mesh);
					}
				}

			}
			return results.ToList();
		}

		private static bool DoClipping(Mesh bounding_vol, Mesh geometry_to_crop, out Mesh geometry_cropped)
		{
			geometry_cropped = null;
			// Both meshes must be non-null and valid; on any failure the output is null and the
			// result is false.
			if (bounding_vol == null || !bounding_vol.IsValid()) { return false; }
			if (geometry_to_crop == null || !geometry_to_crop.IsValid()) { return false; }

			if (!Geometer.SurfaceCropping(bounding_vol, geometry_to_crop, ref geometry_cropped)) { geometry_cropped = null; return false; }

			return true;
		}

		private static Mesh ConcatMeshes(IList<Mesh> ms)
		{
			int vert_count = 0, tri_count = 0;
			foreach (var m in ms)
			{
				vert_count += m.Vertices.Count();
				tri_count += m.Triangles.Count();
			}

			// The lists are sized up front from the summed vertex and triangle counts.
			List<Point3D> verts = new List<Point3D>(vert_count);
			List<IndexTriangle> tris = new List<IndexTriangle>(tri_count);

			foreach (var m in ms)
			{
				// Each triangle index is shifted by the number of vertices already added: after a
				// first mesh with 4 vertices, the second mesh's triangle (0,1,2) becomes (4,5,6).
				// Shared vertices are not merged.
				int prev_vert_count = verts.Count;

				verts.AddRange(m.Vertices);

				List<IndexTriangle> new_tris = new List<IndexTriangle>();

				foreach (var t in m.Triangles)
				{
					new_tris.Add(new IndexTriangle(t.V1 + prev_vert_count, t.V2 + prev_vert_count, t.V3 + prev_vert_count));
				}

				tris.AddRange(new_tris);
			}

			// An empty Smooth mesh is created, and its arrays are then replaced with the joined
			// vertices and triangles.
			Mesh result = new Mesh(0, 0, Mesh.natureType.Smooth);
			result.Vertices = verts.ToArray();
			result.Triangles = tris.ToArray();

			return result;
		}

	}

}
