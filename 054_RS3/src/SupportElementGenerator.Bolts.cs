/*
 * Turns each bolt node into finite elements stored per bolt UID in _boltUID_To_boltElements, a map
 * all three construction methods read and write. constructBoltElements discretizes every valid
 * bolt segment against its associated face's triangles. It then builds elements by bolt type: one
 * spanning element when fully bonded, elements split at bond-length cuts with staged interfaces
 * for tiebacks, or one element plus interface per piece otherwise. For boundary heads it calls
 * constructBoltConnectivity, which appends hinge and coupler crossing elements.
 * update_bolt_connectivity strips those crossing elements and rebuilds them from their stored
 * data, so it needs constructBoltElements to have run first.
 */
using devDept.Geometry;
using LORRAVIA;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
  public partial class SupportElementGenerator : ISerialHierarchicalConvertible
  {
    /// <summary>
    /// Returns true only when the bolt UID had no element list before this call, which is also the
    /// only case that subscribes bolt_PropertyChanged; the elements themselves are appended to the
    /// shared map as a side effect.
    /// </summary>
    private bool constructBoltElements(IBoltNode bgn)
    {
      // Clearing instead of removing keeps the key, so a rebuild leaves notify_property_changed
      // false and does not subscribe the property-change handler a second time.
      if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
      {
          _boltUID_To_boltElements[bgn.UID].Clear();
      }

      var bolt_prop = bgn.BoltProperty;
      var duration = bgn.Duration;
      // Caches each face id's triangle node lists and an R-tree over them, so several bolt indices
      // on the same face build the tree only once within this call.
      var face_3tris = new Dictionary<(string, int), Tuple<List<List<int>>, RTree<int>>>();
      var valid_body_idx = bgn.GetValidBoltIdxs();

      bool notify_property_changed = false;
      foreach (var body_idx in valid_body_idx)
      {
        var face_id = bgn.GetAssociatedFaceID(body_idx);
        
        List<List<int>> tris = new List<List<int>>();
        RTree<int> faceTree = new RTree<int>();

        // If the face id is neither cached nor in FaceID_To_FaceNodeIDs, tris and faceTree stay
        // empty and are still passed on to discretizeLinearSupport.
        if (face_3tris.ContainsKey(face_id))
        {
          tris = face_3tris[face_id].Item1;
          faceTree = face_3tris[face_id].Item2;
        }
        else if(_m3D.FaceID_To_FaceNodeIDs.ContainsKey(face_id))
        {
          tris = _m3D.FaceID_To_FaceNodeIDs[face_id];
          faceTree = GetFaceRTree(tris);
          face_3tris[face_id] = new Tuple<List<List<int>>, RTree<int>>(tris, faceTree);
        }

        var start = bgn.StartLocation(body_idx).Clone() as Point3D;
        var direction = bgn.GetDirection(body_idx);
        // Indices with no start point or with a null or zero direction produce no elements.
        if (direction is null || direction.IsZero || start is null) { continue; }
        var length = bgn.GetLength(body_idx);
        // For example, start (0,0,0), direction (0,0,-1) and length 5 give an end of (0,0,-5).
        var end = start + direction * length;
        // hole_pts holds clones of start and end; the casts only retype what Clone returns.
        var hole_pts = new Tuple<Point3D, Point3D>((Point2D)start.Clone() as Point3D, (Point2D)end.Clone() as Point3D);
        var hole_direction = new Vector3D(hole_pts.Item1, hole_pts.Item2);
        // hole_direction is made unit length so the tieback code can step back from the end by a
        // bond length in model units.
        hole_direction.Normalize();
        
        List<int> bolt_head_cnx = new List<int>();
        List<int> bolt_cnx = new List<int>();
        List<List<Point3D>> bolt_pieces = new List<List<Point3D>>();
        
        // Head type is BOUNDARY when the head lies on a boundary, NONE when the face id has a
        // non-empty name but index -1, and INTERNAL otherwise. Only BOUNDARY heads later get face
        // plate or coupler elements.
        var support_elem_type = bgn.IsBoltHeadOnBoundary(body_idx) ? LinearSupportHeadType.BOUNDARY :
          (!String.IsNullOrEmpty(face_id.Item1) && face_id.Item2 == -1) ? LinearSupportHeadType.NONE : LinearSupportHeadType.INTERNAL;
        string extension_reinforcement_id;
        // On success the out values give the head connectivity, one connectivity entry per piece
        // kept in step with bolt_pieces, the pieces themselves, which the code below treats as
        // running from start to end, and an extension reinforcement id.
        var found_linear_support_discret = discretizeLinearSupport(hole_pts, tris, faceTree, duration,
          support_elem_type,
          out bolt_head_cnx, out bolt_cnx, out bolt_pieces, out extension_reinforcement_id);

        if (found_linear_support_discret)
        {
          //if 8 nodes quad is supported
          if (this._m3D.HasMidSideNodes)
          {
            // Appends each piece's midpoint as a third node for quadratic meshes; a piece from
            // (0,0,0) to (2,0,0) gains (1,0,0). The tieback code relies on index 2 holding this
            // midpoint.
            for (int k = 0; k < bolt_pieces.Count; k++)
            {
              var bolt_piece = bolt_pieces[k];
              var count = bolt_piece.Count;
              var mid = (bolt_piece.First() + bolt_piece.Last()) / 2;
              //assumes that linear elements are quads/hexes
              bolt_pieces[k].Add(mid);
            }
          }

          BoltElement bolt_element_first = null;

            // A fully bonded bolt is one element from the first point of the first piece to the second
            // point of the last piece, carrying all of bolt_cnx.
            if (bolt_prop.BoltType == BoltType.FULLY_BONDED)
            {
                var element_nodes = new List<Point3D>();
                var point_a = bolt_pieces.First()[0]; //first piece first point
                var point_b = bolt_pieces.Last()[1]; //last piece second point

                element_nodes.Add(point_a);
                element_nodes.Add(point_b);

                // Removal stage defaults to the duration's and is replaced by what
                // isExcavatedInDuration reports when auto-removal in excavated regions is on; the
                // other branches set stages the same way.
                var stage = duration.RemovalStage;

                if (bgn.BoltAppProps.AutoRemoveInExcavated)
                {
                  isExcavatedInDuration(bolt_cnx, duration, out stage);
                }

                var bolt_element = new BoltElement(body_idx, bolt_cnx, element_nodes, duration.InstallationStage, stage);
                if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
                {
                    _boltUID_To_boltElements[bgn.UID].Add(bolt_element);
                }
                else
                {
                    // Only a newly created list marks the bolt as constructed for the first time.
                    notify_property_changed = true;
                    var val = new List<IBoltElement>() { bolt_element };
                    _boltUID_To_boltElements.Add(bgn.UID, val);
                }
                bolt_element_first = bolt_element;
            }
            else if (bolt_prop.BoltType == BoltType.TIEBACK_BOLT)
            {
                var full_bolt_length = hole_pts.Item1.DistanceTo(hole_pts.Item2);

                // Taken with as, so tieback type properties must implement
                // IBoltStagableBondLength; both bond lengths are derived from the full hole
                // length.
                var bolt_stage_type = bolt_prop.BoltTypeProps as IBoltStagableBondLength;
                var primary_bond_length = bolt_stage_type.GetPrimaryBondLength(full_bolt_length);
                var secondary_bond_length = bolt_stage_type.GetSecondaryBondLength(full_bolt_length);

                // Cuts are measured back from the hole's end along the unit hole_direction; with a
                // 10 m hole and primary bond length 4, malandro_pt_pc_sc sits 6 m from the start.
                // A non-positive bond length leaves the cut null and skips that zone.
                var malandro_pt_pc_sc = primary_bond_length > 0 ? hole_pts.Item2 - primary_bond_length * hole_direction : null; // Primary Cut and Secondary Cut 

                var malandro_pt_pc_pc = secondary_bond_length > 0 ? hole_pts.Item2 - secondary_bond_length * hole_direction : null;
                // direction_hole points from end back to start, the direction in which the loop
                // below walks the pieces.
                var direction_hole = new Vector3D(hole_pts.Item2, hole_pts.Item1);
                // Pieces are reversed and their first two points swapped, so the loop visits them
                // from the hole's end toward the head with each piece pointing away from the end.
                // The midpoint keeps index 2, and bolt_cnx is reversed to stay aligned.
                bolt_pieces.Reverse(); //reverses bolt face pieces

                if (_m3D.HasMidSideNodes)
                {
                  bolt_pieces = bolt_pieces.Select(b => new List<Point3D>() { b[1], b[0], b[2]}).ToList();
                }
                else
                {
                  bolt_pieces = bolt_pieces.Select(b => new List<Point3D>() { b[1], b[0] }).ToList();
                }

                bolt_cnx.Reverse();

                List<BoltElement> bolt_elements = new List<BoltElement>();
                List<BoltInterfaceElement> bolt_interface_elements = new List<BoltInterfaceElement>();
                // Each piece is tested against malandro_pt_pc_sc while it is set, then against
                // malandro_pt_pc_pc, and falls into the last branch once both are null. A cut is
                // cleared once a piece reaches or crosses it, so each cut splits at most one
                // piece.
                for (int i = 0; i < bolt_pieces.Count(); i++)
                {
                  var bolt_piece = bolt_pieces[i];
                  var cnx = new List<int>(1) { bolt_cnx[i] };
                  var stage = duration.RemovalStage;
                  if (bgn.BoltAppProps.AutoRemoveInExcavated)
                  {
                    isExcavatedInDuration(cnx, duration, out stage);
                  }

                  if (malandro_pt_pc_sc != null)
                  {
                    var pc_sc_first = new Vector3D(bolt_piece[0], malandro_pt_pc_sc); // p_cut - first point of bolt piece direction vector
                    var pc_sc_second = new Vector3D(bolt_piece[1], malandro_pt_pc_sc);// p_cut - second point of bolt piece direction vector

                    // A positive dot means the cut lies further toward the head than that piece
                    // point, so the point is on the end side of the cut, inside the bonded zone.
                    double dot_sc_1 = Vector3D.Dot(pc_sc_first, direction_hole);
                    double dot_sc_2 = Vector3D.Dot(pc_sc_second, direction_hole);

                    // Dots within 1E-8 of the hole length are snapped to zero, so a point lying on
                    // the cut counts as exactly on it despite rounding.
                    if (Math.Abs(dot_sc_1) < 1E-8*full_bolt_length)
                    {
                      dot_sc_1 = 0;
                    }

                    if (Math.Abs(dot_sc_2) < 1E-8 * full_bolt_length)
                    {
                      dot_sc_2 = 0;
                    }

                    // When the piece's first point sits on the cut, the cut is cleared so
                    // following pieces are checked against the next cut.
                    if (dot_sc_1 == 0)
                    {
                      malandro_pt_pc_sc = null;
                    }
                    else if (dot_sc_1 > 0 && dot_sc_2 >= 0)
                    {
                      // The whole piece lies inside the zone: one element whose interface is
                      // active from installation. If it ends exactly on the cut, that cut is done.
                      Mesher3D.swap_edge_pts(bolt_piece);
                      var bolt_element = new BoltElement(body_idx, cnx, bolt_piece, duration.InstallationStage, stage);
                      bolt_elements.Add(bolt_element);
                      var bolt_interface = new BoltInterfaceElement(bolt_element, duration.InstallationStage);
                      bolt_interface_elements.Add(bolt_interface);
                      if (dot_sc_2 == 0)
                      {
                        malandro_pt_pc_sc = null;
                      }
                    }
                    else if (dot_sc_1 > 0 && dot_sc_2 < 0)
                    {
                      // The piece crosses the cut, so it is split there into two elements sharing
                      // cnx, each given a fresh midpoint on quadratic meshes.
                      var bolt_element_pts_1 = new List<Point3D>();
                      bolt_element_pts_1.Add(bolt_piece[0].Clone() as Point3D);
                      bolt_element_pts_1.Add(malandro_pt_pc_sc.Clone() as Point3D);
                      if (_m3D.HasMidSideNodes)
                      {
                        var found = (bolt_element_pts_1[0] + bolt_element_pts_1[1]) / 2;
                        bolt_element_pts_1.Add(found);
                      }

                      var bolt_element_pts_2 = new List<Point3D>();
                      bolt_element_pts_2.Add(malandro_pt_pc_sc.Clone() as Point3D);
                      bolt_element_pts_2.Add(bolt_piece[1]);
                      if (_m3D.HasMidSideNodes)
                      {
                        var found = (bolt_element_pts_2[0] + bolt_element_pts_2[1]) / 2;
                        bolt_element_pts_2.Add(found);
                      }

                      Mesher3D.swap_edge_pts(bolt_element_pts_1);
                      var bolt_element_1 = new BoltElement(body_idx, cnx, bolt_element_pts_1, duration.InstallationStage, stage);
                      bolt_elements.Add(bolt_element_1);
                      var bolt_interface_1 = new BoltInterfaceElement(bolt_element_1, duration.InstallationStage);
                      bolt_interface_elements.Add(bolt_interface_1);
                      Mesher3D.swap_edge_pts(bolt_element_pts_2);
                      var bolt_element_2 = new BoltElement(body_idx, cnx, bolt_element_pts_2, duration.InstallationStage, stage);
                      bolt_elements.Add(bolt_element_2);
                      // The end-side part bonds at installation. The head-side part bonds at the
                      // installation stage plus the Installation offset when IsSecondaryBondLength
                      // is set, and otherwise only at Stage.AFTER_LAST.
                      var stage2 = bolt_stage_type.IsSecondaryBondLength ? _staged_project.plus(duration.InstallationStage, bolt_stage_type.Installation) : Stage.AFTER_LAST;
                      var bolt_interface_2 = new BoltInterfaceElement(bolt_element_2, stage2);
                      bolt_interface_elements.Add(bolt_interface_2);
                      malandro_pt_pc_sc = null;
                    }
                  }
                  else if(malandro_pt_pc_pc != null)
                  {
                    var pc_pc_first = new Vector3D(bolt_piece[0], malandro_pt_pc_pc); // p_cut - first point of bolt piece direction vector
                    var pc_pc_second = new Vector3D(bolt_piece[1], malandro_pt_pc_pc);// p_cut - second point of bolt piece direction vector

                    double dot_pc_1 = Vector3D.Dot(pc_pc_first, direction_hole);
                    double dot_pc_2 = Vector3D.Dot(pc_pc_second, direction_hole);
                    // The outer if has no braces and governs only the inner one. On the last
                    // piece, a second point slightly past the cut (within 1E-4 of the hole length)
                    // counts as on it; installStage below is computed for every piece.
                    if (i == bolt_pieces.Count - 1)
                      if (dot_pc_2 < 0 && dot_pc_2 > -1.0E-4*full_bolt_length)
                      {
                        dot_pc_2 = 0;
                      }

                      // Interfaces in this second zone become active at installation plus the
                      // bond's Installation offset.
                      var installStage = _staged_project.plus(duration.InstallationStage, bolt_stage_type.Installation);
                    if (dot_pc_1 == 0)
                    {
                      malandro_pt_pc_pc = null;
                    }
                    else if (dot_pc_1 > 0 && dot_pc_2 >= 0)
                    {
                      Mesher3D.swap_edge_pts(bolt_piece);
                      var bolt_element = new BoltElement(body_idx, cnx, bolt_piece, duration.InstallationStage, stage);
                      bolt_elements.Add(bolt_element);
                      var bolt_interface = new BoltInterfaceElement(bolt_element, installStage);
                      bolt_interface_elements.Add(bolt_interface);
                      if (dot_pc_2 == 0)
                        malandro_pt_pc_pc = null;
                    }
                    else if (dot_pc_1 > 0 && dot_pc_2 < 0)
                    {
                      // Crossing the second cut: the end-side part bonds at installStage, and the
                      // head-side part only at Stage.AFTER_LAST.
                      var bolt_element_pts_1 = new List<Point3D>();

                      bolt_element_pts_1.Add(bolt_piece[0].Clone() as Point3D);
                      bolt_element_pts_1.Add(malandro_pt_pc_pc.Clone() as Point3D);
                      if (_m3D.HasMidSideNodes)
                      {
                        var found = (bolt_element_pts_1[0] + bolt_element_pts_1[1]) / 2;
                        bolt_element_pts_1.Add(found);
                      }

                      var bolt_element_pts_2 = new List<Point3D>();
                      bolt_element_pts_2.Add(malandro_pt_pc_pc.Clone() as Point3D);
                      bolt_element_pts_2.Add(bolt_piece[1]);
                      if (_m3D.HasMidSideNodes)
                      {
                        var found = (bolt_element_pts_2[0] + bolt_element_pts_2[1]) / 2;
                        bolt_element_pts_2.Add(found);
                      }
                      Mesher3D.swap_edge_pts(bolt_element_pts_1);
                      var bolt_element_1 = new BoltElement(body_idx, cnx, bolt_element_pts_1, duration.InstallationStage, stage);
                      bolt_elements.Add(bolt_element_1);
                      var bolt_interface_1 = new BoltInterfaceElement(bolt_element_1, installStage);
                      bolt_interface_elements.Add(bolt_interface_1);
                      Mesher3D.swap_edge_pts(bolt_element_pts_2);
                      var bolt_element_2 = new BoltElement(body_idx, cnx, bolt_element_pts_2, duration.InstallationStage, stage);
                      bolt_elements.Add(bolt_element_2);
                      var bolt_interface_2 = new BoltInterfaceElement(bolt_element_2, Stage.AFTER_LAST);
                      bolt_interface_elements.Add(bolt_interface_2);
                      malandro_pt_pc_pc = null;
                    }
                  }
                  else
                  {
                    // Pieces past every cut get an interface active only from Stage.AFTER_LAST.
                    Mesher3D.swap_edge_pts(bolt_piece);
                    var bolt_element = new BoltElement(body_idx, cnx, bolt_piece, duration.InstallationStage, stage);
                    bolt_elements.Add(bolt_element);
                    var bolt_interface = new BoltInterfaceElement(bolt_element, Stage.AFTER_LAST);
                    bolt_interface_elements.Add(bolt_interface);
                  }
                }
                if (bolt_elements.Any())
                {
                  // Reversing restores head-first order, so the first element is the head element
                  // and becomes bolt_element_first for the connectivity step.
                  bolt_elements.Reverse();
                  foreach (var bolt_element in bolt_elements)
                  {
                    if(bolt_element == bolt_elements.First())
                    {
                      bolt_element_first = bolt_element;
                    }

                    if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
                    {
                      _boltUID_To_boltElements[bgn.UID].Add(bolt_element);
                    }
                    else
                    {
                      notify_property_changed = true;
                      var val = new List<IBoltElement>();
                      val.Add(bolt_element);
                      _boltUID_To_boltElements.Add(bgn.UID, val);
                    }
                  }
                }
                if (bolt_interface_elements.Any())
                {
                  // Interfaces are reversed the same way and appended after all bolt elements. The
                  // map entry exists by now because every interface was created together with an
                  // element.
                  bolt_interface_elements.Reverse();
                  bolt_interface_elements.ForEach(b_interface =>
                  {
                    _boltUID_To_boltElements[bgn.UID].Add(b_interface);
                  });
                }
            }
            else
            {
              List<BoltInterfaceElement> bolt_interface_elements = new List<BoltInterfaceElement>();
              foreach(var bolt_piece in bolt_pieces)
              {
                // IndexOf compares lists by reference, so it finds this piece's own position and
                // selects its matching connectivity entry.
                var cnx = new List<int>(1) { bolt_cnx[bolt_pieces.IndexOf(bolt_piece)] };
                var stage = duration.RemovalStage;
                if (bgn.BoltAppProps.AutoRemoveInExcavated)
                {
                  isExcavatedInDuration(cnx, duration, out stage);
                }
                var bolt_element = new BoltElement(body_idx, cnx, bolt_piece, duration.InstallationStage, stage);
                if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
                {
                  _boltUID_To_boltElements[bgn.UID].Add(bolt_element);
                }
                else
                {
                  notify_property_changed = true;
                  var val = new List<IBoltElement>();
                  val.Add(bolt_element);
                  _boltUID_To_boltElements.Add(bgn.UID, val);
                }

                // The first piece is the head piece, so its element is the one crossing elements
                // attach to.
                if(bolt_piece == bolt_pieces.First())
                {
                  bolt_element_first = bolt_element;
                }

                // Fully bonded bolts get no interface elements.
                if (!(bolt_prop.BoltType == BoltType.FULLY_BONDED))
                {
                  var bolt_interface = new BoltInterfaceElement(bolt_element, null);
                  bolt_interface_elements.Add(bolt_interface);
                }
              }
              

              if (bolt_interface_elements.Any())
              {
                bolt_interface_elements.ForEach(b_interface =>
                {
                  _boltUID_To_boltElements[bgn.UID].Add(b_interface);
                });
              }
            }
            List<int> cnx_face;

          // Tieback bolts keep bolt_cnx reversed, so the head connectivity is then its last entry
          // instead of the first.
          if (bolt_prop.BoltType == BoltType.TIEBACK_BOLT)
          {
            cnx_face = new List<int>(1) { bolt_cnx.Last() };
          }
          else
          {
            cnx_face = new List<int>(1) { bolt_cnx.First() };
          }

          // The face plate's removal stage is found from the head connectivity alone, the same way
          // as element removal stages.
          var stage_facePlate = duration.RemovalStage;
            if (bgn.BoltAppProps.AutoRemoveInExcavated)
            {
              isExcavatedInDuration(cnx_face, duration, out stage_facePlate);
            }

            if(support_elem_type == LinearSupportHeadType.BOUNDARY)
            {
              constructBoltConnectivity(bolt_prop, bgn, hole_direction, bolt_head_cnx, bolt_element_first, duration, stage_facePlate);
            }
        }
      }
      if (notify_property_changed)
      {
          // bolt was constructed so listen to its property change
          bolt_prop.PropertyChanged += bolt_PropertyChanged;
      }
      return notify_property_changed;
    }

    private bool hasBoltConnectingElements(BoltData bolt_prop)
    {
      // True when the type properties enable attached face plates or joint shear; properties
      // implementing neither interface give false.
      var has_faceplates = bolt_prop.BoltTypeProps is IBoltFacePlate ? (bolt_prop.BoltTypeProps as IBoltFacePlate).IsAttachedFacePlates: false;
      var has_coupler = bolt_prop.BoltTypeProps is IBoltJointShear ? (bolt_prop.BoltTypeProps as IBoltJointShear).IsJointShear : false;
      return has_faceplates || has_coupler;
    }
    /// <summary>
    /// Adds crossing elements at the bolt head, using v as the bolt direction and rm_stage as the
    /// latest removal. It needs the bolt's list to exist already and does nothing when neither
    /// plates nor couplers are enabled.
    /// </summary>
    private void constructBoltConnectivity(BoltData bolt_prop, IBoltNode bgn, Vector3D v, List<int> bolt_head_cnx, BoltElement bolt_element_first, BoundaryApplicationDuration duration, Stage rm_stage)
    {
      if (!_boltUID_To_boltElements.ContainsKey(bgn.UID))
        return;

      if (!hasBoltConnectingElements(bolt_prop))
        return;

      var is_face_plates = bolt_prop.BoltTypeProps is IBoltFacePlate ? (bolt_prop.BoltTypeProps as IBoltFacePlate).IsAttachedFacePlates : false;
      var is_coupler = bolt_prop.BoltTypeProps is IBoltJointShear ? (bolt_prop.BoltTypeProps as IBoltJointShear).IsJointShear : false;

      var liner_prntDuration = new BoundaryApplicationDuration(duration.InstallationStage, rm_stage);
      // Looks for liners over the head connectivity during the bolt's active span. It returns the
      // head liners and the liner interface entries with their durations.
      var has_liner_overlap = doesLinerExist(bolt_head_cnx, liner_prntDuration, v, LiningConnectionType.FIRST_LINER_AT_INSTALL, out List<ILiningElement> ltrsHead, out List<Tuple<LinerInterfaceElement, BoundaryApplicationDuration>> ltrsInterface);
      //If we have a plate, we always add a hinge to the bolt, as the plate is allowed to rotate.
      if (is_face_plates)
      {
        var spec = BoltCrossingElement.BoltCrossingType.HINGE;
        var crossing_liner_id = SupportElementGenerator.NoLinerUID;
        // Without a liner, the hinge records NoLinerUID and lasts until rm_stage.
        IBoltElement plate_on_hinge = new BoltCrossingElement(spec, bolt_element_first, v, crossing_liner_id, bolt_head_cnx, bolt_element_first.install_stage, rm_stage);
        if (has_liner_overlap)
        {
          var liner_head = ltrsHead.First();
          crossing_liner_id = liner_head.uID;
          // With a liner, the hinge ties to the first head liner and is removed at whichever comes
          // first, that liner's removal or rm_stage; a liner removed at stage 3 with rm_stage 5
          // gives 3.
          var bdryDuration = this._staged_project.lessThan(liner_head.remove_stage, rm_stage) ? liner_head.remove_stage : rm_stage;
          plate_on_hinge = new BoltCrossingElement(spec, bolt_element_first, v, crossing_liner_id, bolt_head_cnx, bolt_element_first.install_stage, bdryDuration);
        }
        _boltUID_To_boltElements[bgn.UID].Add(plate_on_hinge);
      }

      var has_plot_coupler = false;
      // has_plot_coupler is always false here, so couplers depend only on a liner overlap with a
      // non-empty interface list; && binds tighter than ||.
      var has_added_coupler = has_liner_overlap && ltrsInterface != null && ltrsInterface.Any() || has_plot_coupler;
      if (is_coupler && has_added_coupler)
      {
        foreach (var ltrInterface in ltrsInterface)
        {
          // Each coupler lives over the overlap of the bolt and liner interface durations: the
          // later installation and the earlier removal. A bolt installed at 2 with an interface
          // from 4 to 6 and rm_stage 5 gives 4 to 5.
          var install_stage = _staged_project.lessThan(duration.InstallationStage, ltrInterface.Item2.InstallationStage) ? ltrInterface.Item2.InstallationStage : duration.InstallationStage;
          var rmv_stage = _staged_project.lessThan(ltrInterface.Item2.RemovalStage, rm_stage) ? ltrInterface.Item2.RemovalStage : rm_stage;
          var spec = BoltCrossingElement.BoltCrossingType.BCJ;
          var crossing_liner_id = ltrInterface.Item1.uID;
          IBoltElement plate_on_coupler = new BoltCrossingElement(spec, bolt_element_first, v, crossing_liner_id, bolt_head_cnx, install_stage, rmv_stage);
          _boltUID_To_boltElements[bgn.UID].Add(plate_on_coupler);
        }
      }
    }

    /// <summary>
    /// Rebuilds a bolt's crossing elements after a change and keeps all of its other elements.
    /// </summary>
    private void update_bolt_connectivity(IBoltNode bgn)
    {
      if (!_boltUID_To_boltElements.ContainsKey(bgn.UID))
        return;
      var bolt_prop = bgn.BoltProperty;
      var duration = bgn.Duration;

      if (!hasBoltConnectingElements(bolt_prop))
        return;

      // Crossing elements are pulled out and the list is replaced by the rest before rebuilding,
      // because constructBoltConnectivity appends new crossing elements and would otherwise add
      // them a second time.
      var b_crossing_eles = _boltUID_To_boltElements[bgn.UID].Where(b => b is BoltCrossingElement).ToList();
      var plate_ignored_list = _boltUID_To_boltElements[bgn.UID].Where(b => !(b is BoltCrossingElement)).ToList();
      _boltUID_To_boltElements[bgn.UID] = plate_ignored_list;
      // Each bID is rebuilt only once, so several crossing elements sharing one bID lead to a
      // single constructBoltConnectivity call.
      var done_bgrp_bx_ids = new HashSet<int>();
      foreach (var crossing_ele_i in b_crossing_eles)
      {
        var crossing_ele = crossing_ele_i as BoltCrossingElement;
        if (crossing_ele == null)
          continue;
        if (done_bgrp_bx_ids.Contains(crossing_ele_i.bID))
          continue;
        var bolt_head_cnx = crossing_ele.face_cnx;
        var bolt_head_element = crossing_ele.bolt_element;
        var first_bository_dir = (Vector2D)crossing_ele.bolt_dir.Clone() as Vector3D;
        // The rebuild reuses the head connectivity, head element, direction and removal stage
        // stored on the old crossing element. Installation stage and properties come from the
        // current bolt node.
        constructBoltConnectivity(bolt_prop, bgn, first_bository_dir, bolt_head_cnx, bolt_head_element, duration, crossing_ele_i.remove_stage);
        done_bgrp_bx_ids.Add(crossing_ele_i.bID);
      }
    }
  }
}
