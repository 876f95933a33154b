/*
 * Extension helpers on CAD3DGraph that query its external geometry: they check and refresh face
 * maps, pick out leaves that have joints, index leaves by UID, and derive the excavation stage
 * intervals of each volume from its staged material properties. The generic part works in two
 * steps. NodeToConnectedNodes builds a multimap from source nodes to connected nodes through a
 * caller-supplied delegate. UpdateConnection then applies a pair of the add/remove parent/child
 * helpers to each pair, in both directions. Most helpers return null or false, rather than
 * throwing, when the graph or an input is missing.
 */
using DeswikEntities = Deswik.Entities.Cad;
using Eyeshot = devDept.Eyeshot;
using Entities = devDept.Eyeshot.Entities;
using Geometry = devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;


namespace LORRAVIA
{
    public static class CAD3DGraphExtension
    {
        /// <summary>
        /// True only if some face-mapped item reports an invalid face map; a null graph or a null
        /// FaceMapped collection gives false.
        /// </summary>
        public static bool FaceMapNeedsUpdate(this CAD3DGraph g)
        {
            var fms = g?.FaceMapped;
            return fms?.Any(fm => !fm.IsFaceMapValid) ?? false;
        }

        /// <summary>
        /// Refreshes every face-mapped item against one UID lookup, built from the boundary map of
        /// all descendants of the external node. It returns false and touches nothing if there are
        /// no face-mapped items, no external node, no descendants or no map.
        /// </summary>
        public static bool MapFacesOnExternalPieces(this CAD3DGraph g)
        {
            var fms = g?.FaceMapped;
            if (fms == null || !fms.Any()) return false;

            if (g?.External == null) return false;

            HashSet<GeometryNode> external_gns = new HashSet<GeometryNode>();
            g.External.CollectDescendants(external_gns);
            if (external_gns.Count == 0) return false;

            var bmap = GeometryBoundaryMap.Create(external_gns);
            if (bmap == null) return false;

            // ToDictionary copies the boundary map's UID lookup into a new Dictionary, which is
            // then shared by every GetMappedFaces call in the loop.
            var UID2IGN = bmap.UID2IGN.ToDictionary(kv => kv.Key, kv => kv.Value);

            foreach (var fm in fms)
            {
                fm.GetMappedFaces(UID2IGN);
            }

            return true;
        }

        public static bool AnyIStrictlyJointableNode(this CAD3DGraph g)
        {
            var isjs = LeafIStrictlyJointableNodes(g);

            return isjs?.Any() ?? false;
        }

        /// <summary>
        /// Filters the external geometry leaves down to IStrictlyJointable nodes whose HasJoint is
        /// true; null entries count as having no joint.
        /// </summary>
        public static IEnumerable<IStrictlyJointable> LeafIStrictlyJointableNodes(this CAD3DGraph g)
        {
            if (g == null) return null;

            var leaves = g.getExternalGeometryLeaves();
            if (leaves == null) return null;

            var isj = leaves.OfType<IStrictlyJointable>();
            if (isj == null) return null;

            // The query is deferred, so HasJoint is read again each time the result is enumerated.
            return isj.Where(sj => sj?.HasJoint ?? false );
        }

        public static IList<GeometryNode> LeafIStrictlyJointableGeometryNodes(this CAD3DGraph g)
        {
            var isjn = g.LeafIStrictlyJointableNodes();
            if (isjn == null) return null;

            var gn = isjn.OfType<GeometryNode>();
            if (gn == null) return null;

            return gn.ToArray();
        }

        public static Dictionary<string, GeometryNode> UID2ExternalGeometryLeafNode(this CAD3DGraph g)
        {
            if (g == null) return null;

            return UID2GeometryNode(g.getExternalGeometryLeaves());
        }

        public static Dictionary<string, GeometryNode> UID2ExternalVolumeLeafNode(this CAD3DGraph g)
        {
            if (g == null) return null;
            
            return UID2GeometryNode(g.getExternalVolumeLeaves());
        }

        /// <summary>
        /// Distinct drops repeated references to the same node, but two different nodes sharing a
        /// UID would still make ToDictionary throw an ArgumentException.
        /// </summary>
        public static Dictionary<string, GeometryNode> UID2GeometryNode(this IEnumerable<GeometryNode> gns)
        {
            if (gns == null) return null;

            var _gns = gns.WhereInstanced();
            if (_gns == null) return null;

            return _gns.Distinct().ToDictionary(gn => gn.UID, gn => gn);
        }

        /// <summary>
        /// Builds, per external volume leaf UID, the stage intervals during which it is excavated.
        /// An interval opens at a stage holding an ExcavationMaterial and closes at a later stage
        /// holding any other MaterialProperty; non-material stage values are ignored.
        /// </summary>
        public static KeyedHashset<string, Tuple<Stage, Stage>> UID2Excavated(this CAD3DGraph g, IStagedProject proj)
        {
            var UID2GeometryLeafNode = g.UID2ExternalVolumeLeafNode();
            if (UID2GeometryLeafNode == null) return null;
            if (proj == null) return null;

            //Volume type excavated
            KeyedHashset<string, Tuple<Stage, Stage>> VolumeType_UID2Excavated = new KeyedHashset<string, Tuple<Stage, Stage>>();
            var volumes = from kv in UID2GeometryLeafNode
                          where kv.Value?.AppliedProperties != null
                          select kv;
            foreach (var kv in volumes)
            {
                // from = AFTER_LAST marks that no interval is open; a later excavation stage seen
                // before any closing stage replaces the start.
                Stage from = Stage.AFTER_LAST;
                Stage to = Stage.BEFORE_FIRST;
                var sorted_stageProperties = kv.Value.AppliedProperties.OrderedStageValues();
                foreach (var ss in sorted_stageProperties)
                {
                    var stage = ss.Key;
                    if (ss.Value is MaterialProperty mp)
                    {
                        if (mp is ExcavationMaterial)
                        {
                            from = stage;
                        }
                        else
                        {
                            to = stage;
                        }
                        // Checked after every material stage. With proj.lessThan ordering s1
                        // before s3 before s5, the sequence excavate s1, fill s3, excavate s5
                        // traces as follows: at s3, from=s1 and to=s3, so (s1,s3) is added and
                        // from resets. At s5, from=s5 while to stays s3, so nothing is added here.
                        if (proj.lessThan(from, to))
                        {
                            VolumeType_UID2Excavated.Add(kv.Key, new Tuple<Stage, Stage>(from, to));
                            from = Stage.AFTER_LAST;
                        }
                    }
                }
                // Closes an interval still open after the last stage. In the trace above, from=s5
                // comes after to=s3, giving (s5, AFTER_LAST).
                if (from != Stage.AFTER_LAST && proj.lessThan(to, from))
                {
                    VolumeType_UID2Excavated.Add(kv.Key, new Tuple<Stage, Stage>(from, Stage.AFTER_LAST));
                }
            }

            return VolumeType_UID2Excavated;
        }

        public delegate IEnumerable<Destination> GetConnectedNodes<Source, Destination>(Source node)
            where Source : CAD3DNode
            where Destination : CAD3DNode;

        /// <summary>
        /// Returns null for null or empty nodes or a null delegate; nodes whose delegate result is
        /// null are skipped.
        /// </summary>
        public static KeyedHashset<Source, Destination> NodeToConnectedNodes<Source, Destination>(this IEnumerable<Source> nodes, GetConnectedNodes<Source, Destination> del)
            where Source : CAD3DNode
            where Destination : CAD3DNode
        {
            if (nodes == null || !nodes.Any() || del == null) return null;

            KeyedHashset<Source, Destination> _s2d = new KeyedHashset<Source, Destination>();
            foreach (var node in nodes)
            {
                var destinationNodes = del(node);
                if (destinationNodes == null) continue;

                foreach (var destinationNode in destinationNodes)
                {
                    _s2d.Add(node, destinationNode);
                }
            }
            return _s2d;
        }

        public delegate bool ConnectionDelegate<Source, Destination>(Source s, Destination d)
            where Source : CAD3DNode
            where Destination : CAD3DNode;

        /// <summary>
        /// These four helpers match ConnectionDelegate, so they can be passed to UpdateConnection.
        /// </summary>
        public static bool RemoveParent<Source, Destination>(Source s, Destination d)
            where Source : CAD3DNode
            where Destination : CAD3DNode
        {
            if (s == null || d == null) return false;

            return s.removeParent(d);
        }

        public static bool RemoveChild<Source, Destination>(Source s, Destination d)
            where Source : CAD3DNode
            where Destination : CAD3DNode
        {
            if (s == null || d == null) return false;

            return s.removeChild(d);
        }

        public static bool ConnectParent<Source, Destination>(Source s, Destination d)
            where Source : CAD3DNode
            where Destination : CAD3DNode
        {
            // Only the null check decides the result; addParent's own outcome is not reported.
            bool valid = s != null && d != null;
            if (valid) s.addParent(d);

            return valid;
        }

        public static bool ConnectChild<Source, Destination>(Source s, Destination d)
            where Source : CAD3DNode
            where Destination : CAD3DNode
        {
            bool valid = s != null && d != null;
            if (valid) s.addChild(d);

            return valid;
        }

        /// <summary>
        /// For each source and each of its destinations, calls del1(source, destination) and then
        /// del2(destination, source). For example, ConnectChild with ConnectParent links both
        /// sides. Because of &amp;&amp;, del2 is skipped for a pair whose del1 failed. The loop
        /// still visits every pair, and the result is false if any pair failed.
        /// </summary>
        public static bool UpdateConnection<Source, Destination>(
            this KeyedHashset<Source, Destination> s2d,
            ConnectionDelegate<Source, Destination> del1,
            ConnectionDelegate<Destination, Source> del2
            )
            where Source : CAD3DNode
            where Destination : CAD3DNode
        {
            if (s2d == null || !s2d.Any() || del1 == null || del2 == null) return false;

            bool valid = true;
            foreach (var kv in s2d)
            {
                var source = kv.Key;
                foreach (var destination in kv.Value)
                {
                    valid &=
                        del1(source, destination) &&
                        del2(destination, source);
                }
            }
            return valid;
        }
    }
}
