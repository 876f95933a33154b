/*
 * Builds, renumbers and serializes the solid joint nodes of one meshed stage. CreateJointInfo
 * calls constructMaps to link each part face to the tet on its normal side, and each face node to
 * its tets on that side. It then splits the tets around each node into disjoint groups and creates
 * one SolidJointNode per usable group, filling NID2SolidJointNodes and TetID2UIDs.
 * LocalNumberingOfJointNodes afterwards assigns consecutive local ids across nodes. toSerialObject
 * and fromSerialObject write and read the same sequence of blocks, and a fixed marker string
 * stands in for any null collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using EntityOperators.Map;
using static EntityOperators.MeshUtility;
using devDept.Geometry;

namespace LORRAVIA
{
  /// <summary>Writer helper utility</summary>
  public static class JointWriterUtility
  {
    /// <summary />
    public static void WriteIntCollection(SerialHierarchicalObjectElement r, ICollection<int> s) {
      // A null collection is written as the marker alone; otherwise a name tag, the count and each
      // item follow, so a reader can test the first string against the marker before reading a
      // count.
      if( r == null || s == null ) { r?.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"); return; }
      r.Write(nameof(s));
      r.Write(s.Count);
      foreach( var f in s ) { r.Write(f); }
    }

    /// <summary />
    public static void WriteStrCollection(SerialHierarchicalObjectElement r, ICollection<string> s) {
      // Same layout as WriteIntCollection, for strings.
      if( r == null || s == null ) { r?.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"); return; }
      r.Write(nameof(s));
      r.Write(s.Count);
      foreach( var f in s ) { r.Write(f); }
    }
  }

  /// <summary>Solid meshes of jointed parts</summary>
  public class SolidJointer : SolidJointerBase, ISerialHierarchicalConvertible
  {
    /// <summary>Static constructor for solid jointing stage definition, usually used during deserialization</summary>
    public static SolidJointer Create(IMesher3D m, CAD3DGraph g, KeyedList<int, SolidJointNode> nid2sjns, KeyedHashset<int, string> tetid2uids) => (m != null && g != null && nid2sjns != null && tetid2uids != null ? new SolidJointer(m, g) { NID2SolidJointNodes = nid2sjns, TetID2UIDs = tetid2uids } : null);

    /// <summary>Static constructor for solid jointing stage definition, usually used during class' instantiating</summary>
    public static SolidJointer Create(IMesher3D m, CAD3DGraph g) => (m != null && g != null ? new SolidJointer(m, g) : null);

    /// <summary>Default constructor instantiation</summary>
    protected SolidJointer(IMesher3D m, CAD3DGraph g) : base(m, g) { }
    
    /// <summary>
    /// <para>Points joint nodes to appropriate tets. Sets nid2sjns, ftetid2uids, nid2uids.</para>
    /// <para>uid2parts: joint_node_ID : unique_part_IDs_on_nodes_referenced_multiple_times</para>
    /// <para>nid2sjns: joint_node_ID : joint_nodes</para>
    /// <para>ftetid2uids: aux_map</para>
    /// <para>nid2uids: aux_map</para>
    /// </summary>
    public bool CreateJointInfo(KeyedList<string, JointablePart> uid2parts, IList<(int, int, int, int)> tets, ISet<int> invalid_tetids, IEnumerable<string> uids_of_joint_enforced = null) {
      // An empty tet list fails. invalid_tetids must be non-null because it is queried below
      // without a check.
      if( tets == null || !tets.Any() ) { return false; }
      if( !constructMaps(uid2parts, out var nid2ntetids, out var nid2ftetids, out var ftetid2uids, out var nid2uids)
        || !GetTris(uid2parts, out HashSet<(int, int, int)> valid_trids) ) { return false; }

      var open_nids = OpenNodes;
      var closed_nids = ClosedNodes;
      // Nodes lying on any part listed in uids_of_joint_enforced are added to OpenNodes when the
      // base supplies that set; an empty enforced list adds nothing.
      if( open_nids != null && uids_of_joint_enforced != null ) {
        IEnumerable<int> forced
          = uids_of_joint_enforced.Any()
            ? nid2uids.Where(kv => kv.Value.Overlaps(uids_of_joint_enforced)).Select(kv => kv.Key)
            : new int[] { };
        open_nids.AddRange(forced);
      }

      // Both maps are rebuilt from scratch, so a second call discards the joint nodes from earlier
      // calls.
      NID2SolidJointNodes = new KeyedList<int, SolidJointNode>();
      TetID2UIDs = new KeyedHashset<int, string>();

      var nid_tetids_list = new HashSet<(int, int)>();
      // Nodes are visited in ascending id order and only if they have tets on a face's normal
      // side; closed nodes and nodes with no face tet are skipped.
      foreach( var f_nid_ntetids in nid2ntetids.OrderBy(kv => kv.Key).Where(kv => kv.Value.Any()) ) {
        var f_nid = f_nid_ntetids.Key;
        if( closed_nids != null && closed_nids.Contains(f_nid) ) { continue; }
        if( !nid2ftetids.TryGetValue(f_nid, out var f_ftetids) || !f_ftetids.Any() ) { continue; }

        var valid_tetids = Mesher.GetElementsConnectedToNode(f_nid).Where(e => !invalid_tetids.Contains(e)).ToArray();
        // Tets around the node, minus invalid ones, are split into disjoint groups by
        // Tet.FindDisjoint; if the split fails, the node is skipped.
        if( !Tet.FindDisjoint(tets.SubSet(valid_tetids), out List<List<int>> disjoints, null, valid_trids, int.MaxValue) ) { continue; }

        int f_idx = 0;
        foreach( var disjoint_tetall in disjoints ) {
          // disjoints holds positions within the selected subset, and SubSet on valid_tetids maps
          // them back to element ids.
          var disjoint_tetids = valid_tetids.SubSet(disjoint_tetall); if( disjoint_tetids == null ) { continue; }
          // A group becomes a joint node only if it contains both a face tet of this node and a
          // tet on a face's normal side.
          var f_local_ftetids = f_ftetids.Intersect(disjoint_tetids);
          if( !f_local_ftetids.Any() ) { continue; }
          var local_ntetids_all = f_nid_ntetids.Value.Intersect(disjoint_tetids);
          if( !local_ntetids_all.Any() ) { continue; }
          // f_idx counts accepted groups from 0 for each node, so a node with two usable groups
          // gets joint nodes with indices 0 and 1; the set stops the same (node, index) pair from
          // being registered twice.
          if( nid_tetids_list.Add((f_nid, f_idx)) ) {
            var sjn = new SolidJointNode(f_nid, f_idx, local_ntetids_all, null);
            NID2SolidJointNodes.Add(f_nid, sjn);
            var fut2uids = new HashSet<string>();
            foreach( var f_ftetid in f_local_ftetids ) {
              if( ftetid2uids.TryGetValue(f_ftetid, out var f_uids) ) {
                fut2uids.AddRange(f_uids);
              }
            }
            // Every side tet of the group is tagged with the UIDs of the parts whose face tets
            // fall in that group.
            foreach( var u in local_ntetids_all ) { TetID2UIDs.Add(u, fut2uids); }
            f_idx++;
          }
        }
      }

      return NID2SolidJointNodes != null && TetID2UIDs != null;
    }

    /// <summary>Constructs required aux. maps. Returns false if some error</summary>
    protected bool constructMaps(KeyedList<string, JointablePart> uid2parts, out KeyedHashset<int, int> nid2ntetids, out KeyedHashset<int, int> nid2ftetids, out KeyedHashset<int, string> ftetid2uids, out KeyedHashset<int, string> nid2uids) {
      nid2ntetids = nid2ftetids = null;
      ftetid2uids = nid2uids = null;
      if( uid2parts == null ) { return false; }

      nid2ntetids = new KeyedHashset<int, int>();
      nid2ftetids = new KeyedHashset<int, int>();
      ftetid2uids = new KeyedHashset<int, string>();
      nid2uids = new KeyedHashset<int, string>();

      foreach( var f_uid_junid in uid2parts ) {
        foreach( var f_junid in f_uid_junid.Value ) {
          foreach( var f_jgnid_isclosed_junids_ns in f_junid.FaceGeometry ) {
            foreach( var f_junids in f_jgnid_isclosed_junids_ns.Item3 ) {
              // Each face is a node tuple, and the tets attached to it are the candidates for the
              // one lying on the face's normal side.
              var f_tetids_fconn = Mesher.GetElementsConnectedToFace(f_junids);
              if( f_tetids_fconn == null ) { continue; }
              var f_ftetid = -1;

              // The face centroid is the origin for the side test; a null or MaxValue average
              // falls back to the face's first node.
              var pt = Geometer.pointSetAverage(f_junids.Select(nID => Mesher.Nodes[nID]).ToList());
              var pt_average = pt == null || pt == Point3D.MaxValue ? Mesher.Nodes[f_junids.First()] : pt;

              // The first candidate whose centre lies on the Item4 normal side becomes the face
              // tet; a face with none is skipped entirely.
              foreach( var c_tetid in f_tetids_fconn ) {
                if( sidednessTest(c_tetid, pt_average, f_jgnid_isclosed_junids_ns.Item4) ) { f_ftetid = c_tetid; break; }
              }
              if( f_ftetid == -1 ) {
                continue;
              }
              ftetid2uids.Add(f_ftetid, f_junid.UID);

              // For each face node the face tet is recorded. A node with no connected tets stops
              // there, so it gets no UID and no side tets. Other nodes also get the part UID and
              // every surrounding tet whose centre lies on the normal side, measured from the node
              // itself.
              foreach( var f_junid2 in f_junids ) {
                nid2ftetids.Add(f_junid2, f_ftetid);
                var f_ntetids = Mesher.GetElementsConnectedToNode(f_junid2);
                if( f_ntetids == null || !f_ntetids.Any() ) { continue; }
                var nonpt = Mesher.Nodes[f_junid2];
                nid2uids.Add(f_junid2, f_junid.UID);
                foreach( var f_ntetid in f_ntetids ) {
                  if( sidednessTest(f_ntetid, nonpt, f_jgnid_isclosed_junids_ns.Item4) ) {
                    nid2ntetids.Add(f_junid2, f_ntetid);
                  }
                }
              }
            }
          }
        }
      }

      return nid2ntetids != null && nid2ftetids != null && ftetid2uids != null && nid2uids != null;
    }

    /// <summary />
    protected bool sidednessTest(int tetid, Point3D o, Vector3D n, double tol = 1.0E-9) {
      // True when the tet centre lies strictly in front of o along n: the unit vector from o to
      // the centre, dotted with n, must exceed tol. Example: with n = (0,0,1), a centre straight
      // above o gives 1 and true, while a centre in the plane gives 0 and false. n is not
      // normalized, so its length scales the test; an invalid tet id or a centre equal to o gives
      // false.
      if( Mesher?.Elements == null || !Mesher.Elements.IsValidReadOnlyCollectionIndex(tetid) || Mesher.Nodes == null || o == null || n == null ) { return false; }
      var tet_centre = Mesher.GetElementCentre(tetid);
      if( tet_centre == null ) { return false; }
      var nv = new Vector3D(o, tet_centre);
      if( nv.IsZero ) { return false; }
      nv.Normalize();
      return Vector3D.Dot(nv, n) > tol;
    }

    /// <summary>Joint nodes locator, connector and updater. Sets local joint IDs of solid joint nodes</summary>
    public bool LocalNumberingOfJointNodes(IEnumerable<int> nids, Dictionary<SolidJointNode, SolidJointNode> coupling, int start, out int offset) {
      // offset returns the next free id; nodes absent from NID2SolidJointNodes leave it unchanged.
      offset = start;
      if( NID2SolidJointNodes == null || nids == null || coupling == null ) { return false; }
      foreach( var nid in nids ) {
        if( NID2SolidJointNodes.TryGetValue(nid, out var sjns) && sjns.Any() ) {
          foreach( var sjn in sjns ) {
            // A partner found in the coupling map is attached before numbering.
            if( coupling.TryGetValue(sjn, out var sjn_alt) && sjn_alt != null ) { sjn.Couple(sjn_alt); }
            // Local ids are the running offset plus each joint node's InitJID, and the next node
            // starts after the largest one. Example: start 10 and a node with InitJIDs 0 and 1
            // give 10 and 11, and offset becomes 12.
            sjn.SetLocalJID(offset + sjn.InitJID);
          }
          offset = sjns.Max(sjn => sjn.LocalJID) + 1;
        }
      }
      return true;
    }

    /// <summary />
    public bool ActivateNodes(IEnumerable<int> nids) => (ActiveJointNodes = (nids != null ? new HashSet<int>(nids) : null)) != null;

    /// <summary />
    public bool DeactivateNodes(IEnumerable<int> nids) => (InactiveJointNodes = (nids != null ? new HashSet<int>(nids) : null)) != null;

    /// <summary>Keyed map of NIDs to solid joint nodes</summary>
    public KeyedList<int, SolidJointNode> NID2SolidJointNodes { get; private set; } = null; // nid : sjns

    /// <summary />
    public HashSet<int> ActiveJointNodes { get; private set; } = null;

    /// <summary />
    public HashSet<int> InactiveJointNodes { get; private set; } = null;

    /// <summary>Aux. map</summary>
    public KeyedHashset<int, string> TetID2UIDs { get; private set; } = null;

    /// <summary>Serial read object (calls base and then adds/overrides)</summary>
    public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
      if( shObject == null || shDoc == null ) { return; }
      // Missing or NaN version metadata becomes -1, which also turns off the version-gated block
      // at the end.
      double ver = shDoc == null ? -1.0 : shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
      ver = double.IsNaN(ver) ? -1.0 : ver;

      // The first string is either the null marker or a name tag whose text is ignored; only a
      // non-marker string is followed by a count.
      string test = shObject.ReadString();
      if( test != null && !test.Equals("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ) {
        var cnt = shObject.ReadInt32();
        NID2SolidJointNodes = new KeyedList<int, SolidJointNode>(cnt);
        for( int i = 0; i < cnt; i++ ) {
          var f_nid = shObject.ReadInt32();
          var f_test = shObject.ReadString();
          // A per-node null marker, or a list that yields no joint nodes, leaves that node out of
          // the map.
          if( f_test != null && !f_test.Equals("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ) {
            var cnt2 = shObject.ReadInt32();
            var sjns = new List<SolidJointNode>(cnt2);
            for( int j = 0; j < cnt2; j++ ) {
              // Joint nodes that fail to read are dropped, while the loop still runs cnt2 times.
              if( SolidJointNode.FromSerialObject(shObject, shDoc, out var sjn) ) {
                sjns.Add(sjn);
              }
            }
            if( sjns.Count != 0 ) {
              NID2SolidJointNodes.Add(f_nid, sjns);
            }
          }
        }
      }

      // Both sets are replaced by new instances before reading, so they are non-null after this
      // call.
      JointReaderUtility.ReadIntCollection(shObject, ActiveJointNodes = new HashSet<int>());
      JointReaderUtility.ReadIntCollection(shObject, InactiveJointNodes = new HashSet<int>());

      // TetID2UIDs is read only for file versions above 3.004; otherwise it keeps its current
      // value, although toSerialObject always writes this block.
      if( ver > 3.004 ) {
        var test2 = shObject.ReadString();
        if( test2 != null && !test2.Equals("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ) {
          var cnt = shObject.ReadInt32();
          TetID2UIDs = new KeyedHashset<int, string>(cnt);
          for( int i = 0; i < cnt; i++ ) {
            var f_tetid = shObject.ReadInt32();
            var uids = new HashSet<string>();
            JointReaderUtility.ReadStrCollection(shObject, uids);
            TetID2UIDs.Add(f_tetid, uids);
          }
        }
      }
    }
    
    /// <summary>Serial write object (calls base and then adds/overrides)</summary>
    public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
      // Blocks are written in the order fromSerialObject reads them: joint node map, active set,
      // inactive set, then TetID2UIDs.
      if( shObject == null || shDoc == null ) { return shObject; }

      if( NID2SolidJointNodes == null ) {
        shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
      } else {
        // The name tag only marks the block as non-null; the reader does not check its text.
        shObject.Write(nameof(NID2SolidJointNodes));
        shObject.Write(NID2SolidJointNodes.Count);

        foreach( var f_nid_sjns in NID2SolidJointNodes ) {
          shObject.Write(f_nid_sjns.Key);
          if( f_nid_sjns.Value == null ) {
            shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
          } else {
            shObject.Write(nameof(f_nid_sjns.Value));
            shObject.Write(f_nid_sjns.Value.Count);
            foreach( var s in f_nid_sjns.Value ) {
              // Each joint node writes itself; a null node list is written as the marker, so the
              // reader expects no count for it.
              s.ToSerialObject(shObject, shDoc);
            }
          }
        }
      }

      JointWriterUtility.WriteIntCollection(shObject, ActiveJointNodes);
      JointWriterUtility.WriteIntCollection(shObject, InactiveJointNodes);
      
      if( TetID2UIDs == null ) {
        shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
      } else {
        shObject.Write(nameof(TetID2UIDs));
        shObject.Write(TetID2UIDs.Count);
        foreach( var f in TetID2UIDs ) {
          shObject.Write(f.Key);
          // Each tet id is followed by its UID set in the WriteStrCollection layout, matching
          // ReadStrCollection on the read side.
          JointWriterUtility.WriteStrCollection(shObject, f.Value);
        }
      }
      
      return shObject;
    }
  }
}
