/*
 * Checks, for one stage, whether each node that carries solid joint nodes has as many joint ids as
 * the tetrahedra around it call for. ValidateJoints first gets per-node joint ids from the stage's
 * SolidJointer through getUsedJointNodes. It then splits the tets around every part face node into
 * disjoint groups and compares the counts: a node with n groups must carry n-1 joint ids. Tets and
 * geometry nodes are read from the Mesher and Graph held by the base class.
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
  /// <summary>Solid meshes of jointed parts validation class</summary>
  public class SolidJointValidation : SolidJointerBase
  {
    /// <summary>Object creation of subclasses creating method</summary>
    public static SolidJointValidation Create(StagedSolidJointer j, Mesher3D m, CAD3DGraph g) => (j != null && m != null && g != null ? new SolidJointValidation(j, m, g) : null);


    /// <summary>Joint nodes locator, connector and updater</summary>
    public StagedSolidJointer Jointer { get; protected set; }

    /// <summary>Default constructor instantiation</summary>
    protected SolidJointValidation( StagedSolidJointer j, Mesher3D m, CAD3DGraph g ) : base(m, g) { Jointer = j; }

    /// <summary>Validates if solid joints are appropriate. Returns 'incorrectly_jointed_nids'</summary>
    public bool ValidateJoints( Stage stage, KeyedList<string, JointablePart> uid2parts, out List<int> incorrectly_jointed_nids ) {
      incorrectly_jointed_nids = null;

      // A false result here means the stage or its jointer has no joint nodes to read; an empty id
      // map counts as valid, so true is returned before uid2parts is even checked.
      if( !getUsedJointNodes(stage, out var vid2jids) ) { return false; }
      if( !vid2jids.Any() ) { return true; }
      if( uid2parts == null ) { return false; }

      #region Count disjoint tet groups around jointable nodes
      //-------------------------------------------------------------------------

      var jgns = JointGeometryNodes(Graph);
      // Validation needs at least one joint geometry node in the graph; otherwise it fails.
      if( jgns == null || !jgns.Any() ) { return false; }

      // valid_trids, built by GetTris from the parts, is handed to Tet.FindDisjoint when grouping
      // the tets around each node.
      if( !GetTris(uid2parts, out HashSet<(int, int, int)> valid_trids) ) { return false; }
      // Tuple copy of all mesh elements, so element ids from GetElementsConnectedToNode can select
      // entries through SubSet.
      var tets_array = Mesher.Elements.Select(e => (e[0], e[1], e[2], e[3])).ToArray();

      // Every node on any part face; the set removes nodes shared by several faces or parts.
      var jointablenids = new HashSet<int>();
      foreach( var f_uid_junid in uid2parts ) {
        foreach( var f_junid in f_uid_junid.Value ) {
          foreach( var f_jgnid_isclosed_junids_ns in f_junid.FaceGeometry ) {
            foreach( var f_junids in f_jgnid_isclosed_junids_ns.Item3 ) {
              jointablenids.AddRange(f_junids);
            }
          }
        }
      }

      var jointablenids2tetcnts = new Dictionary<int, int>();
      foreach( var f_nid in jointablenids ) {
        var tetids = Mesher.GetElementsConnectedToNode(f_nid);
        // A node for which FindDisjoint fails gets no entry and is later reported as incorrectly
        // jointed.
        if( Tet.FindDisjoint(tets_array.SubSet(tetids), out List<List<int>> disjoints, null, valid_trids, int.MaxValue) ) {
          jointablenids2tetcnts[f_nid] = disjoints.Count;
        }
      }

      //-------------------------------------------------------------------------
      #endregion
      #region Count up valid neighbours with graph one

      incorrectly_jointed_nids = new List<int>();
      // Every node that has joint ids is checked, and any node missing from the group counts is
      // reported straight away.
      foreach( var f_nid_jids in vid2jids ) {
        if( !jointablenids2tetcnts.TryGetValue(f_nid_jids.Key, out var tetcnt) ) {
          incorrectly_jointed_nids.Add(f_nid_jids.Key); continue;
        }
        // Rule: n disjoint tet groups need n-1 distinct joint ids. Example: a node with 3 groups
        // and ids {4, 7} passes; with only {4} it is reported.
        if( f_nid_jids.Value.Count != tetcnt-1 ) {
          incorrectly_jointed_nids.Add(f_nid_jids.Key);
        }
      }

      //-------------------------------------------------------------------------
      #endregion
      return incorrectly_jointed_nids != null;
    }

    /// <summary>Fetches NID to its joint ids that are complete (the ones that are not jointed don't have global joint ids yet)</summary>
    protected bool getUsedJointNodes(Stage stage, out KeyedHashset<int, int> vid2jids) {
      vid2jids = null;
      if( Jointer?.Stage2SolidJointer == null || stage == null ) { return false; }
      if( !Jointer.Stage2SolidJointer.TryGetValue(stage, out SolidJointer j)
        || j?.NID2SolidJointNodes == null || !j.NID2SolidJointNodes.Any() ) { return false; }
      // Picks the first kind of id, in the order Init, Local, Global, that is set (not -1) on
      // every joint node; if no kind is complete, None leaves every id at -1.
      var which
        = j.NID2SolidJointNodes.All(kv => kv.Value.All(sjn => sjn.InitJID != -1)) ? JointIDForValidation.Init
        : j.NID2SolidJointNodes.All(kv => kv.Value.All(sjn => sjn.LocalJID != -1)) ? JointIDForValidation.Local
        : j.NID2SolidJointNodes.All(kv => kv.Value.All(sjn => sjn.GlobalJID != -1)) ? JointIDForValidation.Global
        : JointIDForValidation.None;

      vid2jids = new KeyedHashset<int, int>();
      foreach( var f_nid_sjns in j.NID2SolidJointNodes ) {
        foreach( var f_sjn in f_nid_sjns.Value ) {
          int f_jid = -1;
          switch( which ) {
            case JointIDForValidation.Init: f_jid = f_sjn.InitJID; break;
            case JointIDForValidation.Local: f_jid = f_sjn.LocalJID; break;
            case JointIDForValidation.Global: f_jid = f_sjn.GlobalJID; break;
          }
          // Ids go into a per-node set, so duplicates collapse; under None every node ends up with
          // the single id -1.
          vid2jids.Add(f_nid_sjns.Key, f_jid);
        }
      }

      return j.NID2SolidJointNodes.Any() == vid2jids.Any();
    }

    /// <summary>Enumvals for joint IDs used for validation</summary>
    private enum JointIDForValidation { None, Init, Local, Global }
  }
}
