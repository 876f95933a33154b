/*
 * Builds operation nodes in the CAD graph. Each one combines input geometry nodes into new child
 * geometry, and the method adds it to the graph's node list. The hand-built methods mostly follow
 * one sequence. They construct the node with a fresh GUID id and a placeholder name, call
 * attachOperation on every input, and then call perform(). On success they add the operation node
 * and then its children to NodesWritable, wrapped in begin/endLongNodeListOperation when
 * getShouldBeginLongNodeListOperation asks for it. On failure they detach every input and return
 * null. The methods that take a background worker build the node through
 * RFCBackgroundWorker.RunOnGUIIfPossible and pass it to addGeomProcOperationNode. The reapply
 * methods rebuild an existing operation using oldToNewNodeMap and then record the new children in
 * that map.
 */
using CM2Interop;
using CM2Util;
using devDept.Geometry;
using devDept.Graphics;
using IGLUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Mesh3DInterop;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
namespace LORRAVIA
{
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection
    {
        /// <summary>
        /// Creates a collapse operation over the given volumes and returns it, or null if perform
        /// fails. The partition settings come only from GeomSettings.PartitionExternalOption; the
        /// other three settings are passed as null.
        /// </summary>
        public CollapseSmallVolumesOperationNode addCollapseSmallVolumes(IList<GeometryNode> toCollapse)
        {
            // Remains null on the failure path, so the single return at the end covers both
            // outcomes.
            CollapseSmallVolumesOperationNode your_new_node = null;
            var partition_settings = new VolumeSkin.PartitionSettings(GeomSettings.PartitionExternalOption, null, null, null);
            your_new_node = new CollapseSmallVolumesOperationNode(
                Guid.NewGuid().ToString(),
                "<collapse>",
                partition_settings,
                toCollapse,
                this);

            // The node's own Parents list is used instead of toCollapse, so attach here and detach
            // on failure walk the same set.
            foreach (GeometryNode rn in your_new_node.Parents)
            {
                rn.attachOperation(your_new_node);
            }

            // perform runs after attaching, so every parent already knows about the operation
            // while it executes.
            if (your_new_node.perform())
            {
                // The count is the operation node plus one per child. For example, 3 children give
                // 4 nodes, and the helper decides from that number whether to batch the additions.
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    // The flag is computed once and reused below, so the end call is made only
                    // when the begin call was made.
                    beginLongNodeListOperation();
                }

                // The operation node goes into the list before its children, matching the order of
                // the other add methods.
                NodesWritable.Add(your_new_node);
                foreach (var cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                // On failure every parent drops the reference to the failed operation, so the
                // graph is left as it was before the call.
                foreach (GeometryNode rn in your_new_node.Parents)
                {
                    rn.detachOperation(your_new_node);
                }
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Constructs the fast-collapse node, on the GUI thread when RunOnGUIIfPossible allows it,
        /// then passes it to addGeomProcOperationNode with no GeomProcArgs. That helper's result is
        /// returned directly.
        /// </summary>
        public FastCollapseVolumesOperationNode addFastCollapseVolumesOperation(IReadOnlyCollection<GeometryNode> gns, RFCBackgroundWorker bw = null)
        {
            FastCollapseVolumesOperationNode op = null;
            // The lambda assigns op as a side effect, and the helper call below reads op after
            // RunOnGUIIfPossible returns.
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new FastCollapseVolumesOperationNode(Guid.NewGuid().ToString(), "<collapse>", gns, this, bw), bw);
            return addGeomProcOperationNode(op, null, bw);
        }

        /// <summary>
        /// Turns the selected polylines into planar polygons. num_existing_polygons is passed to
        /// the node as it stands, and the node is returned on success or null on failure.
        /// </summary>
        public CreatePlanarPolygonNode addCreatePolygons(IList<ObservableIndexedGeometryNode> polylines, int num_existing_polygons)
        {
            CreatePlanarPolygonNode your_new_node = null;
            // Unwraps the underlying graph nodes from the observable items, keeping their order.
            // The same list is used for attach, property copy and detach.
            List<GeometryNode> toMake = polylines.Select(ci => ci.Node).ToList();

            your_new_node = new CreatePlanarPolygonNode(
                Guid.NewGuid().ToString(),
                "<polygons>",
                toMake,
                num_existing_polygons,
                this);

            foreach (var rn in toMake)
            {
                rn.attachOperation(your_new_node);
            }

            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);
                foreach (GeometryNode cn in your_new_node.Children)
                {
                    // Every child copies its properties from the first input polyline, so this
                    // path requires at least one polyline in the input.
                    cn.ApplyProperties(toMake[0]);
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var rn in toMake)
                {
                    rn.detachOperation(your_new_node);
                }
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Builds a remesh operation over the given geometries. The GeomProcArgs and worker are
        /// passed both to the node's constructor and to addGeomProcOperationNode.
        /// </summary>
        public RemeshOperationNode addRemeshOperationNode(IReadOnlyCollection<GeometryNode> gns, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            RemeshOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new RemeshOperationNode(Guid.NewGuid().ToString(), 
                "<remesh geometries>", 
                gns, this, 
                gpa, 
                bw), 
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Builds a merge operation the same way as remesh: the node is constructed through
        /// RunOnGUIIfPossible and then passed to addGeomProcOperationNode.
        /// </summary>
        public MergeOperationNode addMergeOperationNode(IReadOnlyCollection<GeometryNode> gns, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            MergeOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new MergeOperationNode(Guid.NewGuid().ToString(),
                "<merge geometries>",
                gns, this,
                gpa,
                bw),
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Builds a volume-creation operation. The chosen CreateVolumeOperationNode.Option is
        /// passed to the node's constructor, and the rest follows the remesh pattern.
        /// </summary>
        public CreateVolumeOperationNode addCreateVolumeOperationNode(IReadOnlyCollection<GeometryNode> gns, CreateVolumeOperationNode.Option option, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            CreateVolumeOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new CreateVolumeOperationNode(Guid.NewGuid().ToString(),
                "<create volumes>",
                gns, this,
                option,
                gpa,
                bw),
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Builds a surface split with the given SplitOption. No GeomProcArgs are accepted, so the
        /// helper receives null for them.
        /// </summary>
        public SplitSurfaceOperationNode addSplitSurfaceOperationNode(IReadOnlyCollection<GeometryNode> gns, SplitSurfaceOperationNode.SplitOption option, RFCBackgroundWorker bw = null)
	    {
            SplitSurfaceOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new SplitSurfaceOperationNode(Guid.NewGuid().ToString(),
                "<split surface>",
                gns, this,
                option,
                bw),
                bw);
            return addGeomProcOperationNode(op, null, bw);
        }

        /// <summary>
        /// Builds a cut of toCutOut from toCutFrom. reverseCutOutNormal is passed to the node's
        /// constructor, and the call then goes through the shared helper.
        /// </summary>
        public DifferenceNode addDifference(GeometryNode toCutFrom, GeometryNode toCutOut, bool reverseCutOutNormal = false, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            DifferenceNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new DifferenceNode(Guid.NewGuid().ToString(),
                "<cut>",
                toCutFrom, toCutOut, reverseCutOutNormal, this, gpa, bw),
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Splits the input volumes into two union groups. Non-null volumes that are not external
        /// pieces form a plain UnionNode. Non-null external pieces form a ConformalUnionNode. For
        /// example, five inputs with one null and two external pieces give one UnionNode of two and
        /// one ConformalUnionNode of two. Returns the nodes whose perform succeeded, or null if
        /// none did.
        /// </summary>
        public List<UnionNode> addUnion(IList<GeometryNode> origVolumes, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            List<UnionNode> uns = new List<UnionNode>();
            // Both union nodes are built inside one GUI-thread call. If RunOnGUIIfPossible reports
            // false, the method returns null before any perform runs.
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                // The null-conditional makes a null input list produce no group instead of
                // throwing. Null entries are filtered out before GetIsExternalPiece is called on
                // them.
                var unionableVolumes = origVolumes?.Where(gn => gn != null && !GetIsExternalPiece(gn)).ToArray();
                if (unionableVolumes != null && unionableVolumes.Any())
                {
                    // A group is created only when it has at least one volume, so uns may hold
                    // zero, one or two nodes.
                    uns.Add(new UnionNode(Guid.NewGuid().ToString(),
                        "<union>",
                        unionableVolumes, this, gpa, bw));
                }
                var conformalUnionableVolumes = origVolumes?.Where(gn => gn != null && GetIsExternalPiece(gn)).ToArray();
                if (conformalUnionableVolumes != null && conformalUnionableVolumes.Any())
                {
                    uns.Add(new ConformalUnionNode(Guid.NewGuid().ToString(),
                        "<union>",
                        conformalUnionableVolumes, this, gpa, bw));
                }

                // The lambda always reports true, so the early return depends only on what
                // RunOnGUIIfPossible itself returns.
                return true;
            }, bw))
            {
                return null;
            }
            // Progress handling is set up before any perform call, so progress from both unions
            // goes to the worker.
            gpa?.AddRemoveProgressUpdateHandler(bw);
            // The timer is reset so that the report below covers only the union work.
            bw?.EventTimer?.Reset();
            bw?.ReportProgress(0, "Begin Union");

            // ToList forces every node's perform to run, including those after a failed one. Input
            // order is kept in the result.
            var performed_uns = uns.Where(un => un.perform()).ToList();
            
            // rep is null when there is no worker or no timer, and the IsNullOrEmpty check then
            // skips the message.
            var rep = bw?.EventTimer?.Report();
            if(!string.IsNullOrEmpty(rep))
                gpa?.Msg?.Update(rep + "\n");

            // Removes the event handlers that were added for this run, pairing with the
            // subscription made before perform.
            gpa?.unsub_all_event_hdls();

            // An empty list is turned into null, so callers test for null and never for an empty
            // list.
            if (!performed_uns.Any()) return null;
            return performed_uns;
        }

        /// <summary>
        /// Builds a material-boundary collapse over the given volumes through RunOnGUIIfPossible
        /// and then addGeomProcOperationNode.
        /// </summary>
        public CollapseMaterialBoundaryNode addCollapseMaterialBoundary(IList<GeometryNode> origVolumes, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            CollapseMaterialBoundaryNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new CollapseMaterialBoundaryNode(Guid.NewGuid().ToString(),
                "<collapse material boundary>",
                origVolumes, this, gpa, bw),
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Builds the intersection of two volumes. The order of volume0 and volume1 is passed to
        /// the node unchanged.
        /// </summary>
        public IntersectionNode addIntersection(GeometryNode volume0, GeometryNode volume1, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            IntersectionNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new IntersectionNode(Guid.NewGuid().ToString(),
                "<common>",
                volume0, volume1, this, gpa, bw),
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Builds a split of toSplit by the splitter geometry and registers it through the shared
        /// helper.
        /// </summary>
        public SplitterNode addSplit(GeometryNode toSplit, GeometryNode splitter, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            SplitterNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new SplitterNode(Guid.NewGuid().ToString(),
                "<split>",
                toSplit, splitter, this, gpa, bw),
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Extrudes a profile along a direction with the given offset and depth, optionally closing
        /// the volume. The first child receives appliedProperty for all stages. Returns the node,
        /// or null if perform fails.
        /// </summary>
        public ExtrusionNode addExtrusion(GeometryNode profile, Vector3D direction, double offset, double depth, bool close_volume, PropertyData appliedProperty)
        {
            ExtrusionNode your_new_node = null;

            your_new_node = new ExtrusionNode(
                Guid.NewGuid().ToString(),
                "<extrusion>",
                profile,
                direction,
                offset,
                depth,
                close_volume,
                this);

            // Only the profile is a parent of this operation, so it is the only node attached here
            // and detached on failure.
            profile.attachOperation(your_new_node);

            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                // After the operation node is added, the first child gets appliedProperty for all
                // stages, before any child is added. This requires perform to have produced at
                // least one child.
                NodesWritable.Add(your_new_node);
                (your_new_node.Children.First() as GeometryNode).ApplyPropertyForAllStages(appliedProperty);
                
                foreach (var cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                profile.detachOperation(your_new_node);
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Extrudes a surface in dir and cuts with it. The elevation is first converted through
        /// ExtrudeAndCutNode.OffsetElevation, and the node is returned, or null on failure.
        /// </summary>
        public ExtrudeAndCutNode addExtrudedAndCutSurface(GeometryNode surface, Vector3D dir, double offset, double elevation, PropertyData appliedProperty)
        {
            ExtrudeAndCutNode your_new_node = null;

            // The node receives this derived elevation, computed from the surface's CleanEntity,
            // not the caller's raw elevation.
            double offsetElevation = ExtrudeAndCutNode.OffsetElevation(surface.CleanEntity, elevation);

            your_new_node = new ExtrudeAndCutNode(
                Guid.NewGuid().ToString(),
                "<extrusion>",
                surface,
                dir,
                offset,
                offsetElevation,
                this);

            surface.attachOperation(your_new_node);

            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);

                foreach (var cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                surface.detachOperation(your_new_node);
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Rebuilds an extrusion from an existing one with its direction, offset, depth and closing
        /// flag. The profile is resolved through oldToNewNodeMap, so a chain of reapplied
        /// operations uses the newest geometry.
        /// </summary>
        public ExtrusionNode reapplyExtrusion(ExtrusionNode oldExtrusion, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            GeometryNode newProfile;
            // A profile that has no entry in the map was not rebuilt, so the original profile is
            // used.
            if (oldToNewNodeMap.ContainsKey(oldExtrusion.Profile))
            {
                newProfile = oldToNewNodeMap[oldExtrusion.Profile] as GeometryNode;
            }
            else
            {
                newProfile = oldExtrusion.Profile;
            }
            // The property is passed as null here, so the first child of the new extrusion gets
            // ApplyPropertyForAllStages(null) in addExtrusion.
            ExtrusionNode newExtrusion = addExtrusion(newProfile, oldExtrusion.Direction, oldExtrusion.Offset, oldExtrusion.Depth, oldExtrusion.CloseVolume, null);
            if (newExtrusion != null)
            {
                // Only the first child is recorded. Dictionary.Add throws if the old child is
                // already a key, so each old extrusion can be reapplied into a given map only
                // once.
                oldToNewNodeMap.Add(oldExtrusion.Children[0], newExtrusion.Children[0]);
            }
            return newExtrusion;
        }

        /// <summary>
        /// Sweeps a profile along a rail, passing the closing, reversal, profile-point, normal and
        /// roll-angle settings to the node. Returns the node, or null on failure.
        /// </summary>
        public SweepNode addSweep(GeometryNode profile, GeometryNode rail, bool close_volume, bool reverse_path, Point2D profilePoint, Vector3D profileNormal, double profileRollAngleRadians, PropertyData appliedProperty)
        {
            SweepNode your_new_node = null;

            your_new_node = new SweepNode(
                Guid.NewGuid().ToString(),
                "<sweep>",
                profile,
                rail,
                close_volume,
                reverse_path,
                profilePoint,
                profileNormal,
                profileRollAngleRadians,
                this);

            // Both profile and rail are parents of the sweep, so both are attached here and both
            // are detached on failure.
            profile.attachOperation(your_new_node);
            rail.attachOperation(your_new_node);

            if (your_new_node.perform())
            {
                // Unlike most methods here, this one uses no long-list batching, because at most
                // two nodes are added.
                NodesWritable.Add(your_new_node);

                // Only the first child gets the property and is added to the list, and only when
                // perform produced at least one child. Any further children are not added here.
                if (your_new_node.Children.Count > 0)
                {
                    (your_new_node.Children.First() as GeometryNode).ApplyPropertyForAllStages(appliedProperty);
                    NodesWritable.Add(your_new_node.Children[0]);
                }
            }
            else
            {
                profile.detachOperation(your_new_node);
                rail.detachOperation(your_new_node);
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Rebuilds a sweep with all of its settings. The profile and the rail are each resolved
        /// through oldToNewNodeMap on their own, falling back to the originals when unmapped.
        /// </summary>
        public SweepNode reapplySweep(SweepNode oldSweep, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            GeometryNode newProfile;
            if (oldToNewNodeMap.ContainsKey(oldSweep.Profile))
            {
                newProfile = oldToNewNodeMap[oldSweep.Profile] as GeometryNode;
            }
            else
            {
                newProfile = oldSweep.Profile;
            }
            GeometryNode newRail;
            if (oldToNewNodeMap.ContainsKey(oldSweep.Rail))
            {
                newRail = oldToNewNodeMap[oldSweep.Rail] as GeometryNode;
            }
            else
            {
                newRail = oldSweep.Rail;
            }
            SweepNode newSweep = addSweep(newProfile, newRail, oldSweep.CloseVolume, oldSweep.ReversePath, oldSweep.ProfileOffset, oldSweep.ProfileNormal, oldSweep.ProfileRollAngleRadians, null);
            // The child mapping is recorded only when both the old and the new sweep have a first
            // child, matching the guarded child handling in addSweep.
            if (newSweep != null && oldSweep.Children.Count > 0 && newSweep.Children.Count > 0)
            {
                oldToNewNodeMap.Add(oldSweep.Children[0], newSweep.Children[0]);
            }
            return newSweep;
        }

        /// <summary>
        /// Lofts through the given curves with the given degree and end caps. Every child gets the
        /// role and its own default property, and the node is returned, or null on failure.
        /// </summary>
        public LoftNode addLoft(IList<ObservableIndexedGeometryNode> curves, int degree, bool cap0, bool cap1, string role)
        {
            LoftNode your_new_node = null;

            your_new_node = new LoftNode(
                Guid.NewGuid().ToString(),
                "<loft>",
                curves,
                degree,
                cap0,
                cap1,
                this);

            // Each curve's underlying node becomes a parent, in the order of the curves list.
            foreach (var rn in curves)
            {
                rn.Node.attachOperation(your_new_node);
            }

            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);
                // Each child is added to the list first, then given the caller's role, then its
                // default property. GetDefaultProperty is called with the child, so its result may
                // depend on the role set just before.
                foreach (GeometryNode cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                    cn.Role = role;
                    cn.ApplyPropertyForAllStages(GetDefaultProperty(cn));
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var rn in curves)
                {
                    rn.Node.detachOperation(your_new_node);
                }
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Revolves a profile about revolvingAxis through center, from startAngle by deltaAngle,
        /// using the given slices and tolerance. Every child receives appliedProperty.
        /// </summary>
        public RevolveNode addRevolve(GeometryNode profile, PropertyData appliedProperty, double startAngle, double deltaAngle, Vector3D revolvingAxis, Point3D center, int slices, double tolerance)
        {
            RevolveNode your_new_node = null;

            your_new_node = new RevolveNode(
                Guid.NewGuid().ToString(),
                "<revolve>",
                profile,
                this,
                startAngle,
                deltaAngle,
                revolvingAxis,
                center,
                slices,
                tolerance);

            profile.attachOperation(your_new_node);

            if (your_new_node.perform())
            {
                // The count passed is a fixed 2, meaning the operation node plus one child,
                // whatever Children.Count is.
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(2);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);
                // Each child gets appliedProperty for all stages before it is added to the list.
                foreach (var cn in your_new_node.Children)
                {
                    (cn as GeometryNode).ApplyPropertyForAllStages(appliedProperty);
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                profile.detachOperation(your_new_node);
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Applies a Transformation to a list of geometries, with optional parameters, as one
        /// operation. Every input is a parent and the node is returned, or null on failure.
        /// </summary>
        public TransformationNode addTransformation(IList<GeometryNode> origGeom, Transformation transf, TransformationParameters parameters = null)
        {
            TransformationNode your_new_node = null;

            your_new_node = new TransformationNode(
                Guid.NewGuid().ToString(),
                "<transform>",
                origGeom,
                transf,
                this,
                parameters);

            foreach (var rn in origGeom)
            {
                rn.attachOperation(your_new_node);
            }

            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);
                foreach (var cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var rn in origGeom)
                {
                    rn.detachOperation(your_new_node);
                }
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Rebuilds a transformation with the same Transformation and Parameters, replacing each
        /// parent with its mapped new node when one exists. The new children are recorded against
        /// the old ones by index.
        /// </summary>
        public TransformationNode reapplyTransformation(TransformationNode oldTransf, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            // The capacity is preset to the old parent count. The loop keeps parent order, so the
            // children of the new operation line up with the old ones by index.
            IList<GeometryNode> newParents = new List<GeometryNode>(oldTransf.Parents.Count);
            foreach (GeometryNode oldParent in oldTransf.Parents)
            {
                if (oldToNewNodeMap.ContainsKey(oldParent))
                {
                    newParents.Add(oldToNewNodeMap[oldParent] as GeometryNode);
                }
                else
                {
                    newParents.Add(oldParent);
                }
            }
            TransformationNode newTransf = addTransformation(newParents, oldTransf.Transformation, oldTransf.Parameters);
            if (newTransf != null)
            {
                // The pairing is by position: old child i maps to new child i. It therefore
                // requires the new operation to have at least as many children as the old one, and
                // an old child that is already a key in the map makes Add throw.
                for (int i = 0; i < oldTransf.Children.Count; i++)
                {
                    oldToNewNodeMap.Add(oldTransf.Children[i], newTransf.Children[i]);
                }
            }
            return newTransf;
        }

        /// <summary>
        /// Transforms selected pieces of one geometry node. Only geomNode is attached, and the node
        /// plus only its first child are added without long-list batching.
        /// </summary>
        public SubEntityTransformationNode addSubEntityTransformation(GeometryNode geomNode, IList<EntityPiece> origGeom, Transformation transf)
        {
            SubEntityTransformationNode your_new_node = null;
            your_new_node = new SubEntityTransformationNode(
                Guid.NewGuid().ToString(),
                "<transform>",
                geomNode,
                origGeom,
                transf,
                this);
            geomNode.attachOperation(your_new_node);
            if (your_new_node.perform())
            {
                NodesWritable.Add(your_new_node);
                // Only the first child is added, so this path requires perform to produce at least
                // one child.
                NodesWritable.Add(your_new_node.Children[0]);
            }
            else
            {
                geomNode.detachOperation(your_new_node);
                your_new_node = null;
            }
            return your_new_node;
        }

        /// <summary>
        /// Creates a path operation that attaches a LinearPath with the given name to a parent
        /// geometry node. On success the node and its first child are added.
        /// </summary>
        public PathNode addPath(GeometryNode parent, LinearPath path, string name)
        {
            PathNode your_new_node = null;
            your_new_node = new PathNode(
                Guid.NewGuid().ToString(),
                "<path>",
                parent,
                path,
                name,
                this);
            parent.attachOperation(your_new_node);
            if (your_new_node.perform())
            {
                NodesWritable.Add(your_new_node);
                NodesWritable.Add(your_new_node.Children[0]);
            }
            else
            {
                parent.detachOperation(your_new_node);
                your_new_node = null;
            }
            return your_new_node;
        }

        /// <summary>
        /// Reprofiles a parent geometry with the given Solid. It follows the same single-parent,
        /// first-child-only sequence as addPath.
        /// </summary>
        public ReprofileNode addReprofile(GeometryNode parent, Solid reprofileSolid)
        {
            ReprofileNode your_new_node = null;
            your_new_node = new ReprofileNode(
                Guid.NewGuid().ToString(), 
                "<reprofile>", 
                parent,
                reprofileSolid, 
                this);
            parent.attachOperation(your_new_node);
            if (your_new_node.perform())
            {
                NodesWritable.Add(your_new_node);
                NodesWritable.Add(your_new_node.Children[0]);
            }
            else
            {
                parent.detachOperation(your_new_node);
                your_new_node = null;
            }
            return your_new_node;
        }

        /// <summary>
        /// Sections a volume along a SegmentPath into pieces of the given segment lengths, with the
        /// direction flag, using the GUI-thread construction and the shared helper.
        /// </summary>
        public SegmentNode addSegment(
            GeometryNode volume, 
            GeometryNode pathNode, 
            SegmentPath path, 
            List<double> segmentLengths,
            bool directionFlipped,
            GeomProcArgs gpa = null, 
            RFCBackgroundWorker bw = null)
        {
            SegmentNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => op = new SegmentNode(Guid.NewGuid().ToString(),
                "<section>", volume, path, segmentLengths, directionFlipped, 
                this, gpa, bw),
                bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Builds a sequence over a volume from path, line and region entries. The out log stays
        /// null on success and carries the node's Log when perform fails.
        /// </summary>
        public SequenceNode addSequence(GeometryNode volume, SegmentPath path, IList<SeqDesignLineEntry> lines, IList<SeqDesignRegionEntry> regions, out string log)
        {
            SequenceNode your_new_node = null;
            // The out parameter must be assigned on every path, so it is cleared first and
            // overwritten only on failure.
            log = null;
            your_new_node = new SequenceNode(
                Guid.NewGuid().ToString(), 
                "<sequence>", 
                volume,
                path, 
                lines, 
                regions, 
                this);
            volume.attachOperation(your_new_node);
            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);
                foreach (var cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                // The log is read before detaching, while the failed node still holds its state
                // from perform.
                log = your_new_node.Log;
                volume.detachOperation(your_new_node);
                your_new_node = null;
            }
            return your_new_node;
        }

        /// <summary>
        /// Extracts bounding curves from the selected surfaces. Every surface is a parent, and all
        /// children are added without copying properties.
        /// </summary>
        public ExtractBoundingCurveNode addExtractBoundingCurve(IList<ObservableIndexedGeometryNode> origSurfs)
        {
            ExtractBoundingCurveNode your_new_node = null;
            List<GeometryNode> toMake = origSurfs.Select(ci => ci.Node).ToList();

            your_new_node = new ExtractBoundingCurveNode(
                Guid.NewGuid().ToString(),
                "<bounding_curves>",
                toMake,
                this);

            foreach (var rn in toMake)
            {
                rn.attachOperation(your_new_node);
            }

            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);
                foreach (var cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var rn in toMake)
                {
                    rn.detachOperation(your_new_node);
                }
                your_new_node = null;
            }

            return your_new_node;
        }

        /// <summary>
        /// Reverses the selected curves as one operation. The children are paired with the inputs
        /// by position.
        /// </summary>
        public ReverseCurveNode addReverseCurve(IList<ObservableIndexedGeometryNode> curvesItems)
        {
            ReverseCurveNode your_new_node = null;
            List<GeometryNode> toReverse = curvesItems.Select(ci => ci.Node).ToList();

            your_new_node = new ReverseCurveNode(
                Guid.NewGuid().ToString(),
                "<reverse_curve>",
                toReverse,
                this);

            foreach (var rn in toReverse)
            {
                rn.attachOperation(your_new_node);
            }

            if (your_new_node.perform())
            {
                bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                if (shouldBeginSinkOperation)
                {
                    beginLongNodeListOperation();
                }

                NodesWritable.Add(your_new_node);
                // ctr walks the inputs alongside the children, so child i takes Role and
                // properties from input i. This requires no more children than inputs.
                int ctr = 0;
                foreach (GeometryNode cn in your_new_node.Children)
                {
                    NodesWritable.Add(cn);
                    // Role is set explicitly from the input, and ApplyProperties then copies the
                    // input's properties onto the reversed curve.
                    cn.Role = toReverse[ctr].Role;
                    cn.ApplyProperties(toReverse[ctr]);
                    ctr++;
                }
                if (shouldBeginSinkOperation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var rn in toReverse)
                {
                    rn.detachOperation(your_new_node);
                }
                your_new_node = null;
            }

            return your_new_node;
        }
        /// <summary>
        /// Creates a standalone section node from a transformation. It has no parents and no
        /// perform step, so it is added directly and always returned.
        /// </summary>
        public SectionNode addSectionNode(Transformation transformation)
        {
            // The section data is created empty and given the transformation before the node is
            // constructed from it.
            var sData = new SingleSectionData();
            sData.SetTransformation(transformation);
            SectionNode n = new SectionNode(Guid.NewGuid().ToString(), "Section", sData, this);
            n.Role = SECTION_ROLE;
            NodesWritable.Add(n);
            return n;
        }
        /// <summary>
        /// Creates a section-plane node with the caller's name and data, marks it with SECTION_ROLE
        /// and adds it directly, like addSectionNode.
        /// </summary>
        public SectionPlaneNode add_section_plane_node(string name, SectionPlaneNodeData data)
        {
            SectionPlaneNode n = new SectionPlaneNode(Guid.NewGuid().ToString(), name, this, data);
            n.Role = SECTION_ROLE;
            NodesWritable.Add(n);
            return n;
        }

        /// <summary>
        /// Sections a surface by a set of planes into curves. Returns null without creating
        /// anything when surf or planes is null, and also when perform fails.
        /// </summary>
        public SectionGeomByPlaneNode addSectionGeomCurve(ObservableIndexedGeometryNode surf, IList<ObservableIndexedGeometryNode> planes)
        {
            SectionGeomByPlaneNode your_new_node = null;

            if (surf != null && planes != null)
            {
                List<GeometryNode> toMake = planes.Select(ci => ci.Node).ToList();

                your_new_node = new SectionGeomByPlaneNode(
                    Guid.NewGuid().ToString(),
                    "<sectioning_curves>",
                    surf.Node,
                    toMake,
                    this);

                // The surface and every plane are all parents. Each is attached before perform,
                // and on failure each is detached.
                surf.Node.attachOperation(your_new_node);
                foreach (var rn in toMake)
                {
                    rn.attachOperation(your_new_node);
                }

                if (your_new_node.perform())
                {
                    bool shouldBeginSinkOperation = getShouldBeginLongNodeListOperation(1 + your_new_node.Children.Count);
                    if (shouldBeginSinkOperation)
                    {
                        beginLongNodeListOperation();
                    }

                    NodesWritable.Add(your_new_node);
                    foreach (var cn in your_new_node.Children)
                    {
                        NodesWritable.Add(cn);
                    }
                    if (shouldBeginSinkOperation)
                    {
                        endLongNodeListOperation();
                    }
                }
                else
                {
                    surf.Node.detachOperation(your_new_node);
                    foreach (var rn in toMake)
                    {
                        rn.detachOperation(your_new_node);
                    }
                    your_new_node = null;
                }
            }

            return your_new_node;
        }
    }
}
