/*
 * Merges chosen volumes into neighbouring exterior volumes of the graph by mesh union. The static
 * findVolumesToCollapseOnto pairs each volume with the exterior volume that shares the most
 * coincident triangles, and it gathers chains of such pairings under one target. The constructor
 * turns those groups into UID tuples and registers every involved node as a parent. perform then
 * unites each group's meshes and adds one derived node per group as a child, or it fills Log and
 * adds none. loadFromFile can supply the groups and log instead of the constructor's search.
 */
using System;
using System.Collections.Generic;
using CM2Util;
using static CM2Util.VolumeSkin;
using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using Dallatix.RTree;
using System.Linq;

namespace LORRAVIA
{
    public class CollapseSmallVolumesOperationNode : OperationNode, DataModel.IHaveParentsRequiredImmediately
    {
        public CollapseSmallVolumesOperationNode(string uid, string name, PartitionSettings settings, IList<GeometryNode> toCollapse, CAD3DGraph graph) :
            base(uid, name, graph)
        {
            FileLabel = nameof(CollapseSmallVolumesOperationNode);
            // The three sets come from the given settings, but the unions in perform always use
            // low quality.
            Settings = new PartitionSettings(PartitionSettings.Quality.Low, settings.ISet, settings.RSet, settings.TSet);

            // With a null toCollapse, no groups are built and no parents are added;
            // _collapsedVolumes then stays null until loadFromFile sets it, and perform reads it.
            if (toCollapse != null)
            {
                var collapseMap = findVolumesToCollapseOnto(toCollapse, graph);
                _collapsedVolumes = new List<Tuple<string, List<string>, string>>(collapseMap.Count);
                foreach (var group in collapseMap)
                {
                    var collapseTargetUID = group.Item1.UID;
                    var toCollapseUIDs = group.Item2.Select(gn => gn.UID).ToList();
                    // Item3 holds the UID of the merged node; it stays null until perform
                    // succeeds.
                    var collapseSkinNewUID = (string)null;
                    var collapseGroup = Tuple.Create(collapseTargetUID, toCollapseUIDs, collapseSkinNewUID);
                    _collapsedVolumes.Add(collapseGroup);
                }

                // A set is used so that a node appearing in several groups, or as both target and
                // source, is added as a parent once; growParents receives that final count before
                // the adds.
                var addedParents = new HashSet<GeometryNode>();
                foreach (var collapseGroup in _collapsedVolumes)
                {
                    var target = graph.getNodeFromID(collapseGroup.Item1) as GeometryNode;
                    addedParents.Add(target);
                    foreach (var gn in collapseGroup.Item2)
                    {
                        var source = graph.getNodeFromID(gn) as GeometryNode;
                        addedParents.Add(source);
                    }
                }
                growParents(addedParents.Count);
                foreach (var gn in addedParents)
                {
                    addParent(gn);
                }

            }
        }

        public PartitionSettings Settings { get; private set; }

        public IReadOnlyList<Tuple<string, IReadOnlyList<string>, string>> getCollapsedVolumes()
        {
            // Each list is copied with ToList, so callers cannot change the stored groups through
            // the result.
            return _collapsedVolumes.Select(group => Tuple.Create(group.Item1, (IReadOnlyList<string>)group.Item2.ToList(), group.Item3)).ToList();
        }

        public string Log { get; protected set; }

        public void loadFromFile(List<Tuple<string, List<string>, string>> collapsedVolumes, string log)
        {
            _collapsedVolumes = collapsedVolumes;
            Log = log;
        }

        public override bool perform()
        {
            var goodOperation = true;
            // Children from an earlier run are removed first, so a failed run leaves this node
            // with none.
            clearChildren();

            var success = true;
            var results = new List<Mesh>(_collapsedVolumes.Count);
            foreach (var collapseGroup in _collapsedVolumes)
            {
                // The target mesh goes first, followed by each source mesh of the group.
                var toUnite = new List<Mesh>(1 + collapseGroup.Item2.Count);
                var collapseTarget = (GeometryNode)GeomGraph.getNodeFromID(collapseGroup.Item1);
                toUnite.Add((Mesh)collapseTarget.CleanEntity);
                var unionEntities = new List<GeometryNode>(collapseGroup.Item2.Count);
                foreach (var gn in collapseGroup.Item2)
                {
                    var n = (GeometryNode)GeomGraph.getNodeFromID(gn);
                    unionEntities.Add(n);
                    toUnite.Add((Mesh)n.CleanEntity);
                }

                var outputs = CM2Util.Boolean.Union(toUnite, Settings, null);

                // A group counts as merged only if the union returns exactly one non-null mesh;
                // any other result, such as two separate pieces, fails the whole operation.
                if (outputs.Count == 1 && outputs.Single() != null)
                {
                    results.Add(outputs.Single());
                }
                else
                {
                    success = false;
                    // Log names the failing target and its sources. The loop stops at the first
                    // failing group, so later groups are not tried.
                    Log = "Failed to Collapse into " + collapseTarget.Name + ":" + Environment.NewLine;
                    foreach (var union in unionEntities)
                    {
                        Log += union.Name + Environment.NewLine;
                    }
                    break;
                }
            }

            if (success)
            {
                // results grows only while every group succeeds, so results[i] belongs to
                // _collapsedVolumes[i].
                for (var i = 0; i < results.Count; i++)
                {
                    var first = GeomGraph.getNodeFromID(_collapsedVolumes[i].Item1) as GeometryNode;
                    var newGUID = Guid.NewGuid().ToString();
                    // The merged node keeps the target's name, role and properties but gets a
                    // fresh GUID on every successful run, and that GUID is written back into
                    // Item3.
                    GeometryNode newNode = new DerivedGeometryNode(newGUID, first.Name, null, results[i], this, GeomGraph);
                    newNode.Role = first.Role;
                    newNode.ApplyProperties(first);
                    addChild(newNode);
                    _collapsedVolumes[i] = Tuple.Create(_collapsedVolumes[i].Item1, _collapsedVolumes[i].Item2, newGUID);
                }

                goodOperation = true;
                // A successful run clears any log left by an earlier failure or by loadFromFile.
                Log = null;
            }
            else
            {
                goodOperation = false;
            }

            return goodOperation;
        }

        /// <summary>
        /// Candidate targets are the graph's exterior volume leaves, indexed by bounding box in an
        /// R-tree so each volume tests only targets whose boxes overlap its own. Returns one tuple
        /// per final target, listing every volume that collapses into it, directly or through a
        /// chain.
        /// </summary>
        public static List<Tuple<GeometryNode, List<GeometryNode>>> findVolumesToCollapseOnto(IList<GeometryNode> toCollapse, CAD3DGraph graph)
        {
            var allExteriorVolumesAreCollapseTargets = graph.getExternalVolumeLeaves();
            var collapseTargets = new RTree<GeometryNode>();
            // Per-target triangle R-trees are built on first use and reused when later volumes
            // test the same target.
            var collapseTrianglesMap = new Dictionary<GeometryNode, RTree<IndexTriangle>>();
            foreach (var gn in allExteriorVolumesAreCollapseTargets)
            {
                var rect = getRTreeRectForEntity(gn.CleanEntity);
                collapseTargets.Add(rect, gn);
            }

            // parent records the target each collapsed volume chose; children holds, for each
            // current root, every volume gathered under it.
            var parent = new Dictionary<GeometryNode, GeometryNode>();
            var children = new Dictionary<GeometryNode, HashSet<GeometryNode>>();

            foreach (var gnToCollapse in toCollapse)
            {
                var meshToCollapse = (Mesh)gnToCollapse.CleanEntity;
                var rect = getRTreeRectForEntity(meshToCollapse);
                var gnPossibleParents = collapseTargets.Intersects(rect);

                GeometryNode bestParent = null;
                var bestMatchingTriangles = 0;
                foreach (var gnPossibleParent in gnPossibleParents)
                {
                    // A volume to collapse can itself be an exterior leaf, so it is skipped as its
                    // own candidate.
                    if (gnToCollapse != gnPossibleParent)
                    {
                        var meshPossibleParents = (Mesh)gnPossibleParent.CleanEntity;
                        if (!collapseTrianglesMap.TryGetValue(gnPossibleParent, out var possibleParentTriangles))
                        {
                            possibleParentTriangles = new RTree<IndexTriangle>();
                            foreach (var tri in meshPossibleParents.Triangles)
                            {
                                var triRect = getRTreeRectForTriangle(meshPossibleParents, tri);
                                possibleParentTriangles.Add(triRect, tri);
                            }
                            collapseTrianglesMap.Add(gnPossibleParent, possibleParentTriangles);

                        }

                        var matchedTriangles = new HashSet<int>();
                        var possibleChildTriangles = meshToCollapse.Triangles;
                        for (var childTriIndex = 0; childTriIndex < meshToCollapse.Triangles.Length; childTriIndex++)
                        {
                            var childTri = possibleChildTriangles[childTriIndex];
                            var childTriRect = getRTreeRectForTriangle(meshToCollapse, childTri);
                            var childVertices = new[]
                            {
                                meshToCollapse.Vertices[childTri.V1],
                                meshToCollapse.Vertices[childTri.V2],
                                meshToCollapse.Vertices[childTri.V3]
                            };

                            // Only parent triangles whose boxes overlap the child triangle are
                            // compared vertex by vertex.
                            var overlappingParentTris = possibleParentTriangles.Intersects(childTriRect);
                            foreach (var parentTri in overlappingParentTris)
                            {
                                var parentVertices = new[]
                               {
                                    meshPossibleParents.Vertices[parentTri.V1],
                                    meshPossibleParents.Vertices[parentTri.V2],
                                    meshPossibleParents.Vertices[parentTri.V3]
                               };
                                var dist = new[] { double.MaxValue, double.MaxValue, double.MaxValue };
                                var best = new[] { -1, -1, -1 };
                                // Each child vertex is matched to its nearest parent vertex by
                                // squared distance.
                                for (var child = 0; child < 3; child++)
                                {
                                    for (var par = 0; par < 3; par++)
                                    {
                                        var d = Point3D.DistanceSquared(childVertices[child], parentVertices[par]);
                                        if (d < dist[child])
                                        {
                                            dist[child] = d;
                                            best[child] = par;
                                        }
                                    }
                                }

                                // The triangle counts as shared only when the three nearest parent
                                // vertices are distinct and each squared distance is below about
                                // 2.2e-16, so the triangles coincide in any vertex order. One
                                // match is enough, hence the break, and each child triangle is
                                // counted at most once.
                                if (best[0] != best[1] && best[1] != best[2] && best[2] != best[0] && dist[0] < 2.220446049250313e-16 && dist[1] < 2.220446049250313e-16 && dist[2] < 2.220446049250313e-16)
                                {
                                    matchedTriangles.Add(childTriIndex);
                                    break;
                                }
                            }
                        }

                        // The comparison is strict: a candidate with no shared triangles is never
                        // chosen, and on a tie the candidate reached first stays. Example: 6
                        // shared triangles with A and 9 with B picks B.
                        if (bestMatchingTriangles < matchedTriangles.Count)
                        {
                            bestMatchingTriangles = matchedTriangles.Count;
                            bestParent = gnPossibleParent;
                        }
                    }
                }

                if (bestParent != null)
                {
                    var root = bestParent;
                    // The loop follows recorded choices to the end of the chain; the volume found
                    // there is the group key.
                    while (parent.TryGetValue(root, out var r))
                    {
                        root = r;
                    }
                    // A volume that is already the root of its chosen target stays a target.
                    if (root == gnToCollapse)
                    {
                        continue;
                    }
                    // If a volume listed twice in toCollapse reaches this line twice, parent.Add
                    // throws.
                    parent.Add(gnToCollapse, bestParent);

                    if (!children.TryGetValue(root, out var actualChildren))
                    {
                        actualChildren = new HashSet<GeometryNode>();
                        children.Add(root, actualChildren);
                    }
                    actualChildren.Add(gnToCollapse);
                    // If this volume was itself a group key, its gathered volumes move to the new
                    // root and its own entry is removed. Keys are therefore always volumes that
                    // have no recorded parent.
                    if (children.TryGetValue(gnToCollapse, out var shouldBeMyChildren))
                    {
                        foreach (var c in shouldBeMyChildren)
                        {
                            if (!actualChildren.Contains(c))
                            {
                                actualChildren.Add(c);
                            }
                        }
                        children.Remove(gnToCollapse);
                    }
                }
            }

            var result = new List<Tuple<GeometryNode, List<GeometryNode>>>();
            foreach (var par in children)
            {
                var c = par.Value.ToList();
                result.Add(Tuple.Create(par.Key, c));
            }
            return result;
        }

        /// <summary>
        /// Builds the axis-aligned box of one triangle. Rectangle takes minX, minY, maxX, maxY,
        /// then minZ, maxZ. Example: vertices (0,0,0), (2,1,0) and (1,3,5) give Rectangle(0, 0, 2,
        /// 3, 0, 5).
        /// </summary>
        public static Rectangle getRTreeRectForTriangle(Mesh mesh, IndexTriangle tri)
        {
            var min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            var max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
            var verts = new[] { mesh.Vertices[tri.V1], mesh.Vertices[tri.V2], mesh.Vertices[tri.V3] };
            foreach (var v in verts)
            {
                if (v.X < min.X)
                {
                    min.X = v.X;
                }
                if (v.Y < min.Y)
                {
                    min.Y = v.Y;
                }
                if (v.Z < min.Z)
                {
                    min.Z = v.Z;
                }
                if (max.X < v.X)
                {
                    max.X = v.X;
                }
                if (max.Y < v.Y)
                {
                    max.Y = v.Y;
                }
                if (max.Z < v.Z)
                {
                    max.Z = v.Z;
                }
            }

            return new Rectangle(min.X, min.Y, max.X, max.Y, min.Z, max.Z);
        }

        public static Rectangle getRTreeRectForEntity(Entity ent)
        {
            // A null BoxMin means the box has not been computed; it is updated on the entity
            // itself before being read.
            if (ent.BoxMin == null)
            {
                ent.UpdateBoundingBox(new TraversalParams());
            }
            return new Rectangle(ent.BoxMin.X, ent.BoxMin.Y, ent.BoxMax.X, ent.BoxMax.Y, ent.BoxMin.Z, ent.BoxMax.Z);
        }

        /// <summary>
        /// The constructor or loadFromFile sets this list; perform replaces tuples in place to
        /// record merged UIDs.
        /// </summary>
        private List<Tuple<string, List<string>, string>> _collapsedVolumes;
    }
}
