using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using devDept.Geometry;

using LORRAVIA;
using LORRAVIA.StageFactors;

namespace RS3
{
	/// <summary>
	/// This class generates interface and liner elements.
	/// </summary>
	internal class LiningElementGenerator
	{

		/// <summary>
		/// Takes the mesher, both jointers, the liner node and the shared per-liner element map.
		/// Initialize runs here, so faces, normals and interface joints are built before any
		/// Construct call.
		/// </summary>
		public LiningElementGenerator(
			RS3Project proj,
			Mesher3D m3D,
			LiningInterfaceJointer interfacer,
			StagedSolidJointer jointer,
			LinerGeometryNode lnr,
			Dictionary<string, IList<ILiningElement>> lnr_elements)
		{
			this._proj = proj;
			this._m3D = m3D;
			this._interfaceJointer = interfacer;
			this._ssJointer = jointer;
			this._lnr = lnr;
			this._linerUID_To_linerElements = lnr_elements;
			this.Initialize();
		}

		/// <summary>
		/// This method constructs all liner and interface elements for the BALD liner.
		/// </summary>
		public bool ConstructLiningElements()
		{
			// Stays false unless a call below creates the first entry for this liner UID in the
			// shared map. Once any composition layer sets it true, later layers keep it true.
			bool is_well_formed = false;
			List<Tuple<int, Stage, Stage>> active_interface_layers = null;

			// Layers are handled from the inside out. IsAfterInterface refills the active
			// interface list for each layer and index, and both construct methods read it.
			for (int layer_i = 0; layer_i < this._liner_prop.Composition.Count; ++layer_i)
			{
				CompositeItem citem = this._liner_prop.Composition[layer_i];
				citem.InstallationStage(this._lnr_install_stage, this._lnr_remove_stage);
				citem.RemovalStage(this._lnr_install_stage, this._lnr_remove_stage);

				// Each tuple holds the previous interface layer index (negative when there is
				// none) with the install and remove stages of that active span.
				this._liner_prop.IsAfterInterface(layer_i, this._lnr_install_stage, this._lnr_remove_stage, out active_interface_layers);

				if (citem.Item is LinerLayerData)
				{
					is_well_formed |= this.ConstructLinerElements(active_interface_layers, layer_i);
				}
				else if (citem.Item is InterfaceData)
				{
					is_well_formed |= this.ConstructInterfaceElements(active_interface_layers, layer_i);
				}
			}

			return is_well_formed;
		}

		/// <summary>
		/// Creates one LinerElement per mesh face, for each active interface span of this layer.
		/// The node lists are the interface nodes (joint nodes where they exist) and the raw face
		/// nodes.
		/// </summary>
		private bool ConstructLinerElements(List<Tuple<int, Stage, Stage>> active_interface_layers, int layer_i)
		{
			bool is_well_formed = false;

			// Stresses are averaged at liner layers over the faces of boundary elements. 
			foreach (Tuple<int, Stage, Stage> active_interface_layer in active_interface_layers)
			{
				for (int j = 0; j < this._faces.Count(); ++j)
				{
					int actv_intfc_layer_i = active_interface_layer.Item1;
					bool has_prev_interfc = actv_intfc_layer_i >= 0;

					List<List<int>> face = this._faces[j];
					int subEntityPieceIndex = this._subEntityPieceIdx[j];
					Vector3D normal = this._normals[j];

					foreach (List<int> face_i in face)
					{
						// Get the early and late dates for the excavation and the mesh.
						Stage stage_in = active_interface_layer.Item2;
						Stage stage_out = active_interface_layer.Item3;

						// Get the element id of the soil/structure near the bald liner. Note that the BALD can only belong to one element in 3D while multiple solids attach to it.
						ReadOnlyCollection<int> near_elements = this._m3D.FaceNodeIDs_To_AdjElementIDs[face_i].AsReadOnly();
						var (connecting_element_near, connecting_element_far, connecting_element) = LiningElementAux.GetConnectingElements(this._m3D, face_i, normal, this._solid_uids);

						// Check if there are to be joints used. This is done in some case such as touching liner intersections.
						List<int> nodeIDs_interface_prev = null;
						List<int> nodeIDs_interface_next = null;
						if (this._ssJointer != null)
						{
							if (has_prev_interfc)
							{
								// When a previous interface layer exists, the liner sits on that
								// interface's nodes. A missing interface yields null, and then the
								// raw face nodes are used.
								nodeIDs_interface_prev = this._interfaceJointer.GetInterface(this._lnr.UID, actv_intfc_layer_i, face_i, stage_in)?.Item1.ToList() ?? null;
							}
							else if (near_elements.Count > 1 || (near_elements.Count == 1 && !LiningElementAux.IsElementOnSide(this._m3D, face_i, near_elements.First(), normal)))
							{
								nodeIDs_interface_next = this.GetApplicableSolidNodeNumbers(connecting_element, face_i, stage_in).ToList();
							}
						}

						// Compose the final element indices to go in the mesh data.
						List<int> nodeIDs_for_elements_interface = new List<int>(nodeIDs_interface_prev != null && nodeIDs_interface_prev.Any() ? nodeIDs_interface_prev : nodeIDs_interface_next ?? face_i);
						List<int> nodeIDs_for_elements_liner = new List<int>(face_i);

						// Ensure the elements have an outward facing normal that agrees with the outermost solid's.
						Point3D v0 = this._m3D.Nodes[face_i[0]];
						Point3D v1 = this._m3D.Nodes[face_i[1]];
						Point3D v2 = this._m3D.Nodes[face_i[2]];

						// Check orientation. Reverse element if normal and face normal direction don't agree.
						Vector3D face_normal = new Vector3D(v0, v1, v2);
						face_normal.Normalize();
						// Both lists are reversed together so their nodes keep pairing by
						// position.
						if (Vector3D.Dot(face_normal, normal) < 0)
						{
							// Reverse element.
							nodeIDs_for_elements_interface = this._m3D.ReverseFaceNodeOrder(nodeIDs_for_elements_interface).ToList();
							nodeIDs_for_elements_liner = this._m3D.ReverseFaceNodeOrder(nodeIDs_for_elements_liner).ToList();
						}

						int first_interface_layer_i = this._liner_prop.GetFirstActiveInterfaceLayer(stage_in, this._lnr_install_stage, this._lnr_remove_stage);
						int last_interface_layer_i = this._liner_prop.GetLastActiveInterfaceLayer(stage_in, this._lnr_install_stage, this._lnr_remove_stage);
						// With a previous interface, an interface exists only when the last active
						// interface layer lies inside this layer. Without one, it starts true and
						// is narrowed by the check below.
						bool intfc_exists = has_prev_interfc ? last_interface_layer_i < layer_i : true;
						if (intfc_exists && near_elements.Count() < 2)
						{
							bool is_solid_near = LiningElementAux.IsElementOnSide(this._m3D, face_i, near_elements.First(), normal);
							// On a single-sided face, no interface is kept for an outer layer when
							// the solid lies against the normal. It is also dropped for a layer
							// inside the first interface when the solid lies on the normal side.
							if ((!is_solid_near && layer_i > 0) || (is_solid_near && layer_i < first_interface_layer_i)) // near opposite to normal direction
							{
								intfc_exists = false;
							}
						}

						if (!intfc_exists) connecting_element = -1;

						// Auto removal only makes the end stage the latest excavation stage of all
						// adjacent elements. It applies when every adjacent element is excavated
						// inside the span.
						if (this._lnr.LinerAppProp.AutoRemoveInExcavated && this.IsAutoRemoved(near_elements, stage_in, stage_out, out Stage new_stage_out))
						{
							stage_out = new_stage_out;
						}

						ILiningElement interface_elem = new LinerElement(
							this._lnr.UID,
							nodeIDs_for_elements_interface,
							layer_i,
							connecting_element_near,
							stage_in,
							stage_out,
							subEntityPieceIndex,
							normal,
							has_prev_interfc,
							intfc_exists, // deactivation may change.
							nodeIDs_for_elements_liner,
							connecting_element_far,
							connecting_element);

						// The first element added for a liner UID creates its list and is the only
						// case that sets the success flag.
						if (this._linerUID_To_linerElements.ContainsKey(this._lnr.UID))
						{
							this._linerUID_To_linerElements[this._lnr.UID].Add(interface_elem);
						}
						else
						{
							is_well_formed = true;
							this._linerUID_To_linerElements.Add(this._lnr.UID, new List<ILiningElement>() { interface_elem });
						}

						// Node staging is attached after the element is registered, so the jointer
						// sees the element's final nodes and stages.
						if (this._interfaceJointer.GetLiningElementNodeStaging(this._lnr, interface_elem, out var interfaceNodeStaging))
						{
							interface_elem.AddInterfaceNodeStaging(this._proj, interfaceNodeStaging);
						}
					}
				}
			}
			return is_well_formed;
		}

		/// <summary>
		/// Detects and returns whether an 'excavated' property exists on a liner stage for every element adjacent
		/// to a liner element. The second return value is the auto-removed stage.
		/// </summary>
		private bool IsAutoRemoved(IList<int> eIDs, Stage cInstallStage, Stage cRemoveStage, out Stage autoRemoveStage)
		{
			autoRemoveStage = cRemoveStage;
			List<Stage> autoRemoveStages = new List<Stage>();
			// Loop through each adjacent element, retrieve last excavation stage, and return true if all match
			foreach (int eID in eIDs)
			{
				if (this.GetExcavationStage(eID, cInstallStage, cRemoveStage, out Stage source_stage))
				{
					autoRemoveStages.Add(source_stage);
				}
			}
			// Counts match only when each element supplied exactly one excavation stage, so one
			// unexcavated neighbour keeps the liner in place.
			if(autoRemoveStages.Count() == eIDs.Count())
			{
				// Find latest auto removed stage of the adjacent elements (i.e. need to see all of soil gone before removing liner)
				autoRemoveStages.Sort((x, y) =>
				{
					if (this._proj.lessThan(x, y)) { return -1; }
					else if (this._proj.lessThanOrEqual(x, y)) { return 0; }
					else { return 1; }
				});
				autoRemoveStage = autoRemoveStages.Last();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Creates one LinerInterfaceElement per face for each active span. It also adds extra
		/// elements for stage periods in which the interface side changes between material and
		/// liner.
		/// </summary>
		private bool ConstructInterfaceElements(List<Tuple<int, Stage, Stage>> active_interface_layers, int layer_i)
		{
			bool is_well_formed = false;
			// Stresses are averaged at interfaces over the faces of boundary elements, which are determined exemplary
			// for the first face.
			foreach (Tuple<int, Stage, Stage> active_interface_layer in active_interface_layers)
			{
				for (int j = 0; j < this._faces.Count(); ++j)
				{
					int prev_intfc_layer = active_interface_layer.Item1;
					bool has_prev_interfc = prev_intfc_layer >= 0;

					List<List<int>> face = this._faces[j];
					int subEntityPieceIndex = this._subEntityPieceIdx[j];
					_ = this._faceIDs[j];
					Vector3D normal = this._normals[j];
					
					foreach (List<int> face_i in face)
					{
						// Get the early and late dates for the excavation and the mesh.
						Stage stage_in = active_interface_layer.Item2;
						Stage stage_out = active_interface_layer.Item3;

						// Get the element id of the soil/structure near the bald liner. Note that the BALD can only belong 
						// to one element in 3D while multiple solids attach to it.
						List<int> near_elements = this._m3D.FaceNodeIDs_To_AdjElementIDs[face_i];
						var (connecting_element_near, connecting_element_far, connecting_element) = LiningElementAux.GetConnectingElements(this._m3D, face_i, normal, this._solid_uids);

						// Check if there are to be joints used. This is done in some case such as touching liner intersections.
						var (nodeIDs_interface, is_liner_next) = this._interfaceJointer.GetInterface(this._lnr.UID, layer_i, face_i, stage_in);

						IReadOnlyList<int> nodeIDs_for_elements = face_i;
						if (has_prev_interfc)
						{
							// The near side reuses the previous interface layer's nodes, so
							// stacked interfaces share nodes with no gap.
							nodeIDs_for_elements = this._interfaceJointer.GetInterfacePrevious(this._lnr.UID, layer_i, face_i, stage_in).ToList();
						}
						else if (near_elements.Count > 1 || (near_elements.Count == 1 && !LiningElementAux.IsElementOnSide(this._m3D, face_i, near_elements.First(), normal)) )
						{
							nodeIDs_for_elements = this.GetApplicableSolidNodeNumbers(connecting_element, face_i, stage_in).ToList();
						}

						List<int> nodeIDs_for_opp = new List<int>(face_i);
						bool? is_liner_prev = is_liner_next;

						// There is the case for intersecting interfaces where the next layer is an interface and the previous layer is a liner. 
						bool is_layer_last = this._liner_prop.IsLastActiveInterface(layer_i, this._lnr_install_stage, this._lnr_remove_stage);
						if (is_liner_next || is_layer_last)
						{
							// On an inner face between two solids, the first layer connects to the
							// other neighbour, not to the one GetConnectingElements picked.
							if (near_elements.Count() == 2 && layer_i == 0)
							{
								connecting_element_near = near_elements.Except(new List<int>() { connecting_element_near }).ToList().First();
							}
							else if (near_elements.Count() < 2)
							{
								bool not_first = layer_i == this._liner_prop.GetFirstActiveInterfaceLayer(stage_in, this._lnr_install_stage, this._lnr_remove_stage) && !this._liner_prop.IsLinerPrev(layer_i, this._lnr_install_stage, this._lnr_remove_stage);
								bool not_last = is_layer_last && !this._liner_prop.IsLinerAfter(layer_i, this._lnr_install_stage, this._lnr_remove_stage);
								// Note the non-short-circuit |, which groups as (last layer index
								// | not_last). A null is_liner_prev marks this interface as the
								// first or edge interface, kept for the whole analysis.
								if ((!LiningElementAux.IsElementOnSide(this._m3D, face_i, near_elements.First(), normal) && layer_i == this._liner_prop.Composition.Count - 1 | not_last) ||
									LiningElementAux.IsElementOnSide(this._m3D, face_i, connecting_element_near, normal) && not_first)
								{
									is_liner_prev = null;
								}
							}
						}

						// If there is to be an interface at the start or the end of the analysis; we keep it. 
						bool is_layer_first = is_liner_prev == null;

						Vector3D ws_normal = (normal.Clone() as Vector3D);
						// The first interface on a face points against the liner normal. Later
						// interfaces keep the normal, so orientation flips between the soil side
						// and the liner side.
						if (!has_prev_interfc) ws_normal.Negate();

						// Ensure the elements have an outward facing normal that agrees with the outermost solid's.
						Point3D v0 = this._m3D.Nodes[face_i[0]];
						Point3D v1 = this._m3D.Nodes[face_i[1]];
						Point3D v2 = this._m3D.Nodes[face_i[2]];
						Vector3D face_normal = new Vector3D(v0, v1, v2);
						face_normal.Normalize();

						// All three node lists are reversed together so near and far nodes stay
						// paired by position after the flip.
						if (Vector3D.Dot(face_normal, ws_normal) < 0)
						{
							// Reverse element.
							nodeIDs_interface = this._m3D.ReverseFaceNodeOrder(nodeIDs_interface).ToList();
							nodeIDs_for_elements = this._m3D.ReverseFaceNodeOrder(nodeIDs_for_elements).ToList();
							nodeIDs_for_opp = this._m3D.ReverseFaceNodeOrder(nodeIDs_for_opp).ToList();
						}

						// The element node list is near-side nodes followed by far-side nodes, in
						// that order. This makes it twice the face size.
						List<int> nodeIDs_for_elements_interface = new List<int>(nodeIDs_for_elements);
						nodeIDs_for_elements_interface.AddRange(nodeIDs_interface);

						List<Tuple<Stage, bool>> stg2mat = new List<Tuple<Stage, bool>>();
						// The stage_out from before any context clipping is kept so the last
						// auxiliary period can run until it.
						Stage cached_stage_out = stage_out;
						// When the interface is attached to a liner it is never treated as first,
						// and its end stage is cut back to the first non-material stage of the
						// adjacent geometry.
						if (this._liner_prop.IsInterfaceAttachedToLiner(layer_i, this._lnr_install_stage, this._lnr_remove_stage))
						{
							is_liner_prev = false;
							is_layer_first = false;

							// This side of the interface attaches to the liner. The side facing the soil requires both deactivation and changeing to a liner element.
							// We just find the first stage staring from the late staging above, but before the late staging, that this excavation is not material.
							stage_out = this.GetAttachedElementContext(connecting_element_near, layer_i, stage_in, stage_out, this._liner_prop,
								this._lnr_install_stage, this._lnr_remove_stage, out stg2mat);
						}

						if (is_liner_prev == true)
						{
							stage_out = this.GetAttachedElementContext(connecting_element_near, layer_i, stage_in, stage_out, this._liner_prop,
								this._lnr_install_stage, this._lnr_remove_stage, out stg2mat);
							
						}
						// Check if liner should be inactivated instead of excavated
						else if (this._lnr.LinerAppProp.AutoRemoveInExcavated && this.IsAutoRemoved(near_elements, stage_in, stage_out, out Stage new_stage_out))
						{
							stage_out = new_stage_out;
						}

						// Need to fix staging when liner object is inside surface object (but not actually attached), but stage_out happens after insertion
						// This occurs when an interface with higher layer_i (e.g. 1) is present but no liner layer
						// It then attempts to change to liner after that further interface after the completion of that one layer
						if (near_elements.Count < 2 && 0 < layer_i && layer_i < this._liner_prop.Composition.Count - 1 && !LiningElementAux.IsElementOnSide(this._m3D, face_i, connecting_element_near, normal))
						{
							stage_out = this.GetAttachToLinerStageChanges(layer_i, stage_in, stage_out,
							this._liner_prop, this._lnr_install_stage, this._lnr_remove_stage, out stg2mat);
						}

						// Only interfaces that back onto a liner keep the connecting element.
						// Every other case records -1.
						if (is_liner_prev != true)
							connecting_element = -1;

						ILiningElement interface_elem = new LinerInterfaceElement(
									this._lnr.UID,
									nodeIDs_for_elements_interface,
									layer_i,
									connecting_element_near,
									stage_in,
									stage_out,
									subEntityPieceIndex,
									ws_normal,
									is_liner_next,
									has_prev_interfc,
									is_layer_first,
									nodeIDs_for_opp,
									connecting_element_far,
									connecting_element
									);

						if (this._linerUID_To_linerElements.ContainsKey(this._lnr.UID))
						{
							this._linerUID_To_linerElements[this._lnr.UID].Add(interface_elem);
						}
						else
						{
							is_well_formed = true;
							this._linerUID_To_linerElements.Add(this._lnr.UID, new List<ILiningElement>() { interface_elem });
						}

						// Also add nodal staging that's used in staged solids.
						if (this._interfaceJointer.GetLiningElementNodeStaging(this._lnr, interface_elem, out var interfaceNodeStaging))
						{
							interface_elem.AddInterfaceNodeStaging(this._proj, interfaceNodeStaging);
						}

						// Add auxiliary elements if they exist
						for (int aux_i = 0; aux_i < stg2mat.Count(); ++aux_i)
						{
							Stage aux_stage_in = stg2mat[aux_i].Item1;
							Stage aux_stage_out = aux_i + 1 < stg2mat.Count() ? stg2mat[aux_i+1].Item1 : cached_stage_out;
							bool aux_is_liner_prev = stg2mat[aux_i].Item2;
							if (aux_is_liner_prev)
							{
								ILiningElement aux_interface_elem = new LinerInterfaceElement(
								this._lnr.UID,
								nodeIDs_for_elements_interface,
								layer_i,
								connecting_element_near,
								aux_stage_in,
								aux_stage_out,
								subEntityPieceIndex,
								ws_normal,
								is_liner_next,
								has_prev_interfc,
								!aux_is_liner_prev,
								nodeIDs_for_opp,
								connecting_element_far,
								true,
								connecting_element);
								// This uses the node staging from the main element above. It may
								// be unassigned if that lookup returned false.
								aux_interface_elem.AddInterfaceNodeStaging(this._proj, interfaceNodeStaging);
								// The list for this UID always exists here, because the main
								// element was added just before.
								this._linerUID_To_linerElements[this._lnr.UID].Add(aux_interface_elem);
							}
						}
					}
				}
			}
			return is_well_formed;
		}

		/// <summary>
		/// Unapplies prior liners from the nodes connected to the liner element to get to the latest applicable material property--usually soil.
		/// If jointer is valid, at the minimum returns the prior liner nodes.
		/// </summary>
		private IReadOnlyList<int> GetApplicableSolidNodeNumbers(int eid, IReadOnlyList<int> nids, Stage stg)
		{
			// If there isn't a valid jointer, then just return the local ids.
			if (this._ssJointer?.Stage2SolidJointer == null) { return nids; }

			SolidJointer jointer = null;
			// Walks backwards from stg to the first project stage. It depends on previous()
			// stepping toward the first stage so the loop ends.
			for (Stage s0 = this._proj.Stages.First(), s1 = stg; this._proj.lessThanOrEqual(s0, s1); s1 = this._proj.previous(s1))
			{
				if (this._ssJointer.Stage2SolidJointer.TryGetValue(s1, out jointer)) { break; }
			}

			if (jointer is null) { return nids; }

			List<int> nids_new = new List<int>();
			int localID = 0;

			foreach (int nid in nids)
			{
				if (jointer.GetActiveLocalJID(nid, eid, out localID))
					nids_new.Add(localID);
				else
					nids_new.Add(nid);
			}

			return nids_new;
		}

		/// <summary>
		/// Clips the span [s0, s1] to the period when the next liner layer outward is absent. Only
		/// middle interface layers with a liner layer further out qualify. Returns true only when
		/// the span changed.
		/// </summary>
		private bool GetAttachedLinerStaging(LiningData lnr_prop, int layer_i, Stage s0, Stage s1, Stage lnr_install_stage, Stage lnr_remove_stage, out Stage void_startstage, out Stage void_endstage)
		{
			// It can happen that the adjacent liner is inactivated or excavated (generally at a different time) and the interface should
			// only represent the intersection 'filler' during that period. For construction simulation, this leads to a contradiction
			// since the number of solids stays the same, though needs to be taken out of the water/structure calculation otherwise 
			// the project will already be structurally invalid for the rest.
			void_startstage = s0;
			void_endstage = s1;


			// The first and last layers, and layers that are not interfaces, never change.
			if (layer_i <= 0 || lnr_prop.Composition.Count - 1 <= layer_i || !(lnr_prop.Composition[layer_i].Item is InterfaceData))
			{
				return false;
			}
			else
			{
				// Check the NEXT layer. E.g. retaining wall surrounded by clay -> Clay layer here. Clay will have slot out part of the instant the interface is removed.
				var lnr_neighbour = lnr_prop.Composition
					.ToList().GetRange(layer_i + 1, lnr_prop.Composition.Count() - layer_i - 1)
					.FirstOrDefault(c => c.Item is LinerLayerData);
				if (null == lnr_neighbour) return false;

				Stage lnr_neighbour_install = lnr_neighbour.InstallationStage(lnr_install_stage, lnr_remove_stage);
				Stage lnr_neighbour_remove = lnr_neighbour.RemovalStage(lnr_install_stage, lnr_remove_stage);

				bool is_member_changed = false;
				// If the neighbour is installed after s0 and is still present at s1, the void ends
				// at its install stage. If it is removed before s1, the void starts at its removal
				// stage. If both happen, both ends change.
				if (this._proj.lessThan(s0, lnr_neighbour_install) && this._proj.lessThanOrEqual(s1, lnr_neighbour_remove))
				{
					void_endstage = lnr_neighbour_install;
					is_member_changed = true;
				}
				else if (this._proj.lessThanOrEqual(lnr_neighbour_install, s0) && this._proj.lessThan(lnr_neighbour_remove, s1))
				{
					void_startstage = lnr_neighbour_remove;
					is_member_changed = true;
				}
				else if (this._proj.lessThan(s0, lnr_neighbour_install) && this._proj.lessThan(lnr_neighbour_remove, s1))
				{
					void_endstage = lnr_neighbour_install;
					void_startstage = lnr_neighbour_remove;
					is_member_changed = true;
				}

				return is_member_changed;
			}
		}

		/// <summary>
		/// Records each stage in [s0, s1) where a liner is present or absent outward of layer_i.
		/// Each entry holds the stage and the new state, starting from 'no liner'. Layer 0 never
		/// has a liner, so it gives no entries.
		/// </summary>
		private void GetInterfaceElementStagingAfterLinerRemoval(int layer_i, Stage s0, Stage s1, LiningData lnr_prop, Stage lnr_install_stage, Stage lnr_remove_stage, out List<Tuple<Stage, bool>> stg2mat)
		{
			stg2mat = new List<Tuple<Stage, bool>>();
			bool had_liner = false;

			for (Stage s_in = s0; this._proj.lessThan(s_in, s1); s_in = this._proj.next(s_in))
			{
				bool has_liner = layer_i > 0 && lnr_prop.IsLinerAfterAtStage(layer_i, lnr_install_stage, lnr_remove_stage, s_in);
				if (has_liner != had_liner)
				{
					stg2mat.Add(Tuple.Create(s_in, has_liner));
				}
				had_liner = has_liner;
			}
		}


		private Stage GetAttachToLinerStageChanges(int layer_i, Stage s_in, Stage s_rm, LiningData lnr_prop, Stage lnr_install_stage, Stage lnr_remove_stage,
			out List<Tuple<Stage, bool>> stg2mat)
		{
			stg2mat = new List<Tuple<Stage, bool>>();
			Stage nextRmStage = s_rm;
			if (this.GetAttachedLinerStaging(lnr_prop, layer_i, s_in, s_rm, lnr_install_stage, lnr_remove_stage, out Stage void_stage_in, out Stage void_stage_out))
			{
				// The void starts at the span's start, so the element is cut at s_in. Changes are
				// tracked from void_stage_out to the old end.
				if (s_in == void_stage_in)
				{
					// Hole forms when liner is removed, change liner to soil staging up to excavation
					this.GetInterfaceElementStagingAfterLinerRemoval(layer_i, void_stage_out, nextRmStage, lnr_prop, lnr_install_stage, lnr_remove_stage, out stg2mat);
					nextRmStage = s_in;
				}
				else if (nextRmStage == void_stage_out)
				{
					// Change from soil to liner element starting at void_stage_in, with activation at void_stage_out
					this.GetInterfaceElementStagingAfterLinerRemoval(layer_i, void_stage_in, nextRmStage, lnr_prop, lnr_install_stage, lnr_remove_stage, out stg2mat);
					nextRmStage = void_stage_in;
				}
			}
			return nextRmStage;

		}

		/// <summary>
		/// Returns the first stage in [s0, s1) where the adjacent geometry is not material, or s1
		/// if there is none. Material changes after that stage go into stg2mat.
		/// </summary>
		private Stage GetAttachedElementContext(int eID, int layer_i, Stage s0, Stage s1, LiningData lnr_prop, Stage lnr_install_stage, Stage lnr_remove_stage, 
			out List<Tuple<Stage, bool>> stg2mat)
		{
			/*
			Goes through the excavation and liner properties to get the geometry's previous stage that isn't structural. Else, gets the first liner stage
			since at that stage, the liner structure has kicked in.
			*/
			stg2mat = new List<Tuple<Stage, bool>>();
			// Returns s1 only when the lookup fails, since a failed lookup always leaves gn null.
			if (!this.GetGeometryNode(eID, out GeometryNode gn) && gn is null)
			{
				return s1;
			}

			StageDictionary<PropertyData> gn_apropstages = gn.AppliedProperties;
			if (!gn_apropstages.ProjectContainsStage(s0))
			{
				return s1;
			}
			Stage nextEnd = null;
			bool is_last_mat = false;
			for (Stage s = s0; this._proj.lessThan(s, s1); s = this._proj.next(s))
			{
				if (gn_apropstages.ProjectContainsStage(s))
				{
					bool is_mat = this.IsMaterial(gn_apropstages[s], layer_i, s, lnr_prop, lnr_install_stage, lnr_remove_stage);
					// Until the first non-material stage is found, nextEnd stays null and no
					// changes are recorded. Material stages before that point are skipped.
					if (nextEnd == null)
					{
						nextEnd = is_mat ? null : s;
					}
					else
					{
						if (is_mat != is_last_mat)
						{
							stg2mat.Add(Tuple.Create(s, is_mat));
						}
						is_last_mat = is_mat;
					}
				}
			}

			return nextEnd ?? s1;
		}

		private bool IsMaterial(PropertyData mat, int layer_i, Stage s, LiningData lnr_prop, Stage lnr_install_stage, Stage lnr_remove_stage)
		{
			// Conditions:
			// false: if prop exists and is excavation.
			// true: if prop exists and is not excavation.
			// false: if prop exists and is excavation, but liner is not after that liner layer; the interface adjacent to this liner layer is unaffected from staging.
			// true: if prop exists and is excavation, but liner is after that liner layer.
			// true: if prop exists and is not excavation, and liner is there.
			return !(mat is ExcavationMaterial) || (layer_i > 0 && lnr_prop.IsLinerAfterAtStage(layer_i, lnr_install_stage, lnr_remove_stage, s));
		}

		/// <summary>
		/// Finds the first stage in [install, remove) where element eID's geometry has an
		/// excavation property. Elements with no geometry node return false.
		/// </summary>
		private bool GetExcavationStage(int eID, Stage cInstallStage, Stage cRemoveStage, out Stage excavated_stage)
		{
			excavated_stage = null;

			if (!this.GetGeometryNode(eID, out GeometryNode gn))
			{
				return false;
			}

			StageDictionary<PropertyData> gn_apropstages = gn.AppliedProperties;

			for (Stage s = cInstallStage; this._proj.lessThan(s, cRemoveStage); s = this._proj.next(s))
			{
				if (gn_apropstages.ProjectContainsStage(s) && gn_apropstages[s] is ExcavationMaterial)
				{
					excavated_stage = s;
					return true;
				}
			}

			return false;
		}

		private bool GetGeometryNode(int eID, out GeometryNode gn)
		{
			gn = null;

			// Get the element id of the soil/structure near the bald liner.
			if (!this._m3D.ElementID_To_GeometryUID.ContainsKey(eID))
			{
				return false;
			}

			string geom_uid = this._m3D.ElementID_To_GeometryUID[eID];
			CAD3DNode f_node = this._proj.GeomGraph.getNodeFromID(geom_uid);
			if (!(f_node is GeometryNode))
			{
				return false;
			}

			gn = (f_node as GeometryNode);

			return true;
		}

		private void Initialize()
		{
			// With no parent solids, the method returns early and leaves the faces empty. Any
			// later construct call then creates nothing.
			this._solid_uids = this._lnr?.ParentOperation?.Parents?.Select(p => p.UID).ToHashSet();

			if(this._solid_uids == null || !this._solid_uids.Any()) { return; }

			// Obtain physical properties, install stage and remove stage of bald liner element.
			this._liner_prop = (this._lnr.ParentOperation as LinerOperationNode).AppliedProperty as LiningData;

			this._lnr_install_stage = (this._lnr.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
			this._lnr_remove_stage = (this._lnr.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;

			// We define the bald liners elements as the determined boundary faces of the solid bodies by comparing the geometry 
			// of the liner onto a solid element. Effectively, the boundary found by the soild element scan (GetElementGeometryOn)
			// is mapped onto the points that satisfy the liner geometry constraint.
			this._m3D.GetFacesAndNormalsOn(this._lnr, out this._faces, out this._normals, out this._subEntityPieceIdx, out this._faceIDs);
			// The normals are taken from the liner's own orientation, so every later dot-product
			// test uses that side convention.
			this._normals = this._normals.ConvertAll(n => this._lnr.orientNormal(n));

			// Generate the interface joints given the faces/elements that describe the bald liner.
			this._interfaceJointer.ConstructInterfaces(this._lnr, this._faces, this._normals, this._solid_uids);
		}

		private Vector3D ws(Vector3D n)
		{
			return this._lnr.orientNormal(n);
		}

		private RS3Project _proj;
		private Mesher3D _m3D;
		private LiningInterfaceJointer _interfaceJointer;
		private StagedSolidJointer _ssJointer;
		private LinerGeometryNode _lnr;

		private LiningData _liner_prop;
		private LORRAVIA.Stage _lnr_install_stage;
		private LORRAVIA.Stage _lnr_remove_stage;

		private HashSet<string> _solid_uids = new HashSet<string>();
		private Dictionary<string, IList<ILiningElement>> _linerUID_To_linerElements = new Dictionary<string, IList<ILiningElement>>();
		private List<List<List<int>>> _faces = new List<List<List<int>>>();
		private List<Vector3D> _normals = new List<Vector3D>();
		private List<int> _subEntityPieceIdx = new List<int>();
		private List<(string, int)> _faceIDs = new List<(string, int)>();
	}
}
