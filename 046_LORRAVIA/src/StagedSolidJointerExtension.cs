using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using EntityOperators.Map;
using JointNode = LORRAVIA.SolidElementJointer.JointNode;

namespace LORRAVIA
{
	public static class StagedSolidJointerExtension
	{
		/// <summary>
		/// Tries to find Active JIDs. If found, element will be generated.
		/// Does not create an active JID. It belongs to the responsibility of the GlobalJID Manager. See "TryGenerateGlobalJIDs(HashSet<string> missingUIDs)".
		/// </summary>
		/// <param name="j">this</param>
		/// <returns>Returns Skip if certain preconditions were not met.</returns>
		public static JointElementGenerator.Result JointElementIDToMapOfNIDs(this StagedSolidJointer j, Stage s, out System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>> e2nMap)
		{
			e2nMap = null; // Map: e2n: eID -> nID -> jID
			if (j?.Stage2SolidJointer == null || s == null) { return JointElementGenerator.Result.Skip; } // this (not the embedded) StagedSolidJointer.Stage2SolidJointer is null
			if (!j.Stage2SolidJointer.TryGetValue(s, out var sj) || !sj.GetActiveJointNodes(out var sjns)) { return JointElementGenerator.Result.Skip; } // sj: active SolidJointer at stage s, active nodes
			e2nMap = new Dictionary<int, Dictionary<int, int>>();
			foreach (var sjn in sjns.Where(sjn => sjn?.TetIDs != null))
			{
				// Any active node with TetIDs but no global JID aborts the whole map, leaving a
				// partly filled e2nMap.
				if (sjn.GlobalJID == -1) { return JointElementGenerator.Result.Error; } // Error: sjn has TetIDs, yet no active JID assigned
				var jid = sjn.GlobalJID;
				foreach (var eID in sjn.TetIDs)
				{
					if (!e2nMap.TryGetValue(eID, out var n2jMap))
					{
						n2jMap = new Dictionary<int, int>();
						e2nMap.Add(eID, n2jMap);
					}
					// If two active nodes share a NID for one element, the first JID seen wins.
					if (!n2jMap.ContainsKey(sjn.NID)) { n2jMap.Add(sjn.NID, jid); }
				}
			}
			// e2nMap is assigned before the loop, so this always returns Success once the loop
			// ends.
			return e2nMap == null ? JointElementGenerator.Result.Error : JointElementGenerator.Result.Success;
		}

		public static int GetActiveJointNode(this StagedSolidJointer j, string uid, int nid, Stage s)
		{
			if (j?.Stage2SolidJointer == null) { return -1; }
			if (!j.Stage2SolidJointer.TryGetValue(s, out var sj)) { return -1; }
			if (!sj.GetActiveLocalJID(nid, uid, out var lid)) { return -1; }
			return lid;
		}

		public static List<int> GetJointedElement(this StagedSolidJointer j, int tetid, Stage s)
		{
			if (j?.Stage2SolidJointer == null || j.Stage2HeadOfInterval == null) { return null; }
			if (!j.Stage2HeadOfInterval.TryGetValue(s, out var hoi)) { return null; }
			// The jointer is looked up at the head of the interval that contains s, not at s
			// itself.
			if (!j.Stage2SolidJointer.TryGetValue(hoi, out var sj)) { return null; }
			if (j.Mesher?.Elements == null || !j.Mesher.Elements.IsValidReadOnlyCollectionIndex(tetid)) { return null; }
			var jeids = new List<int>();
			foreach (var nid in j.Mesher.Elements[tetid])
			{
				// The output has one entry per element node, in the element's own node order.
				jeids.Add(j.GetActiveJNID(nid, tetid, s, out var jid) ? jid : nid); // replaces tets with active jt if possible, otherwise keep tet
			}
			return jeids;
		}

		public static System.Collections.Generic.List<int> GetJointFace(this StagedSolidJointer j, string uid, System.Collections.Generic.IReadOnlyList<int> nids, Stage s)
		{
			if (j?.Stage2SolidJointer == null) { return null; } // this (not the embedded) StagedSolidJointer.Stage2SolidJointer is null
			if (!j.Stage2SolidJointer.TryGetValue(s, out var sj))
			{
				return null;
			} // sj: active SolidJointer at stage s
			var jns = new List<int>();
			foreach (var nid in nids)
			{
				// One node without an active local JID discards the whole face.
				if (!sj.GetActiveLocalJID(nid: nid, uid: uid, out var jn)) { return null; }
				jns.Add(jn);
			}
			return jns;
		}

		/// <summary>
		/// True only when some stage holds a non-empty node map.
		/// </summary>
		public static bool HasJoints(this StagedSolidJointer j) { return j?.Stage2SolidJointer != null && j.Stage2SolidJointer.Any(kv => kv.Value?.NID2SolidJointNodes != null && kv.Value.NID2SolidJointNodes.Any()); }

		/// <summary>
		/// Returns int.MinValue when there are no joints, so callers can tell this apart from any
		/// real JID.
		/// </summary>
		public static int MaxJID(this StagedSolidJointer j) { return !j.HasJoints() ? int.MinValue : j.Stage2SolidJointer.Where(kv => kv.Value?.NID2SolidJointNodes != null).SelectMany(kv => kv.Value.NID2SolidJointNodes.Values.SelectMany(sjns => sjns).Select(sjn => sjn.LocalJID)).Max(); }

		public static Dictionary<int, SolidJointNode> LocalJID2SolidJointNode(this StagedSolidJointer j)
		{
			if (j?.Stage2SolidJointer == null) { return null; }
			var jid2sjn = new Dictionary<int, SolidJointNode>();
			foreach (var sj in j.Stage2SolidJointer.Values)
			{
				foreach (var sjns in sj.NID2SolidJointNodes.Values)
				{
					foreach (var sjn in sjns)
					{
						// Unassigned (-1) JIDs are skipped, and for a JID found at several stages
						// the first one met is kept.
						if (sjn.LocalJID == -1 || jid2sjn.ContainsKey(sjn.LocalJID)) { continue; }
						jid2sjn.Add(sjn.LocalJID, sjn);
					}
				}
			}
			return jid2sjn;
		}

		public static bool UID2SolidJointNode(this StagedSolidJointer ssj, out Dictionary<string, SolidJointNode> uid2sjn)
		{
			uid2sjn = null;
			if (ssj?.Stage2SolidJointer == null) { return false; } // this (not the embedded) StagedSolidJointer.Stage2SolidJointer is null
			uid2sjn = new Dictionary<string, SolidJointNode>();
			foreach (var kv in ssj.Stage2SolidJointer)
			{
				if (kv.Value?.NID2SolidJointNodes?.Values == null) { continue; }
				var sjns = kv.Value.NID2SolidJointNodes.Values?.SelectMany(nodes => nodes);
				foreach (var sjn in sjns)
				{
					// Nodes with no UID are left out, and when a UID repeats the first node is
					// kept.
					if (string.IsNullOrEmpty(sjn?.UID) || uid2sjn.ContainsKey(sjn.UID)) { continue; }
					uid2sjn.Add(sjn.UID, sjn);
				}
			}
			return true;
		}

		/// <summary>
		/// Adds one SolidJointer for each stage defined in proj, that has new JointNodes in sej.
		/// Because Jet-Elements' Mappings from (this Stage, eID) source to a goal jid,
		/// I need to flip the order of nids.
		/// </summary>
		public static void ConvertFromSolidElementJointer(this StagedSolidJointer ssj, IStagedProject proj, SolidElementJointer sej)
		{
			if (ssj == null || proj?.Stages == null || sej == null) { return; }
			// Any existing stage map is replaced, not merged into.
			ssj.Stage2SolidJointer = new Dictionary<Stage, SolidJointer>();
			foreach (var stage in proj.Stages)
			{
				// A stage gets no entry when it has no new joint nodes, no jointing elements or no
				// element-to-UID lookup.
				if (!sej.HasNewJointNodes(stage)) { continue; }
				var jes = sej.GetNewJointingInElements(stage);
				if (jes == null || !jes.Any() || !sej.GetElementIDToJointerUIDs(s: stage, tetid2uids: out var t2uidMap)) { continue; }
				var sj = SolidJointer.Create(m: ssj.Mesher, g: ssj.Graph, nid2sjns: new KeyedList<int, SolidJointNode>(), tetid2uids: t2uidMap);
				if (sj == null) { continue; } // suboptimal effort, may not be accounting for things that happened beyond this method
				// --> Fill sj with NewJointNodes.
				// Find NewNIDs used in this stage and for each of them find the set of eIDs.
				var nodeID2eIDsMap = new KeyedHashset<(int jid, int nid), int>();
				foreach (var je in jes)
				{
					var nps = je.getNewJointNodePairs(stage);
					if (nps == null || !nps.Any()) { continue; }
					for (var i = 0; i < nps.Count;)
					{
						// Pairs are read two at a time, node first and joint second; an odd count
						// would index past the end on the last read.
						var nid = nps[i++];
						var jid = nps[i++];
						// Keying on (jid, nid) collects every element that shares the same
						// node-to-joint pair into one set.
						nodeID2eIDsMap.Add((jid, nid), je.eID);
					}
				}
				// --> create newJointNodes
				foreach (var kv in nodeID2eIDsMap)
				{
					var jt = new SolidJointNode(kv.Key.nid, init_jid: -1, tetids: kv.Value);
					jt.SetGlobalJID(kv.Key.jid, null);
					// Add is keyed by NID, so two pairs with the same nid and different jids reach
					// Add with the same key.
					sj.NID2SolidJointNodes.Add(jt.NID, jt);
				}
				// Every node created here is activated, so GetActiveJointNodes sees them for this
				// stage.
				sj.ActivateNodes(sj.NID2SolidJointNodes.Keys); // --> activate all new JointNodes
				ssj.Stage2SolidJointer.Add(stage, sj);
			}
			// Rebuilt last so that Stage2HeadOfInterval matches the stages just added.
			ssj.ConstructStage2HeadOfInterval();
		}
	}
}
