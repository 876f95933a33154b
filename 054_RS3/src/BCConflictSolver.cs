/*
 * Splits boundary-condition assignments in the project's model graph that clash with a newly
 * applied one of the same property type, so that their stage ranges and geometry no longer
 * overlap. ResolveConflictsIfAny gathers the existing applicator operations from the graph leaves.
 * ResolveConflictForOne then compares each of them with the new node by stage overlap and shared
 * entity pieces, removes the old operation and rebuilds the uncovered parts through addGeometry.
 * Every removed and added operation is recorded in two lists, which UndoConflictSolving and
 * RedoConflictSolving replay in opposite directions, so those two calls need a prior
 * ResolveConflictsIfAny.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class BCConflictSolver
    {
        /// <summary>
        /// Operations taken out of the graph and the ones created in their place during the last
        /// resolve; both stay null until ResolveConflictsIfAny creates them.
        /// </summary>
        private IList<PropertyApplicatorNode> deleted_conflicting;
        private IList<PropertyApplicatorNode> added_conflicting;
        private RS3Project _project;
        private PropertyApplicatorNode _newNode;
        private BoundaryApplicationDuration _duration;
        /// <summary>
        /// Its ToString text picks the graph call in addGeometry.
        /// </summary>
        private Type type;
        /// <summary>
        /// Only the runtime type of this property is used, to select which existing operations can
        /// conflict.
        /// </summary>
        private PropertyData prop_type;

        public string Log { get; private set; } // notifies the user what changes have been made 

        public BCConflictSolver(RS3Project project, PropertyApplicatorNode newNode, Type type_, PropertyData prop_type_)
        {
            deleted_conflicting = null;
            added_conflicting = null;
            _project = project;
            _newNode = newNode;
            // Copied once here; UpdateDuration can replace it later without touching the node's
            // own duration.
            _duration = _newNode.Duration;
            type = type_;
            prop_type = prop_type_;
        }

        /// <summary>
        /// Changes only the stage range used for the overlap tests, so call it before
        /// ResolveConflictsIfAny for it to take effect.
        /// </summary>
        public void UpdateDuration (BoundaryApplicationDuration d)
        {
            _duration = d;
        }

        /** 
         * Resolve conflict with one BC
         */
        private void ResolveConflictForOne(PropertyApplicatorNode operation)
        {
            int newIS = _project.getIndexSilent(_duration.InstallationStage);
            int newRS = _project.getIndexSilent(_duration.RemovalStage);
            int oldIS = _project.getIndexSilent(operation.Duration.InstallationStage);
            int oldRS = _project.getIndexSilent(operation.Duration.RemovalStage);
            // nsIS..nsRS is the stage overlap of the two ranges; for example, new 4..6 and old
            // 2..8 give 4..6.
            int nsIS = Math.Max(newIS, oldIS);
            int nsRS = Math.Min(newRS, oldRS);
            // True when the old range lies wholly inside the new one, since nsIS is the later
            // installation and nsRS the earlier removal.
            bool impacted_by_new = oldIS >= nsIS && (oldRS <= nsRS);

            // An empty or reversed overlap means the two never act in the same stage, so nothing
            // changes.
            if (nsIS >= nsRS)
            {
                return;
            }

            List<LORRAVIA.EntityPiece> new_ = new List<LORRAVIA.EntityPiece>();
            PropertyData property = operation.AppliedProperty;
            HashSet<EntityPiece> hash = new HashSet<EntityPiece>();
            HashSet<GeometryNode> oparent = new HashSet<GeometryNode>();
            PropertyApplicatorNode thisNode = _newNode;
            bool changeconflict = false;

            // Calculate the new geometry
            foreach (EntityPiece subEntityPiece in operation.SubEntityPieces)
            {
                // hash keeps the old pieces that the new node does not also cover; any shared
                // piece marks a geometric conflict.
                bool found = true;
                foreach (EntityPiece sbep in thisNode.SubEntityPieces)
                {
                    if (sbep.Equals(subEntityPiece))
                    {
                        changeconflict = true;
                        found = false;
                        break;
                    }
                }
                if (found) {
                    hash.Add(subEntityPiece);
                }
            }

            // Overlap in stages without a shared piece is not a conflict.
            if (!changeconflict)
            {
                return;
            }

            // Get the parents
            foreach (GeometryNode og in operation.Parents)
            {
                oparent.Add(og);
            }
            new_ = hash.ToList();
            List<GeometryNode> pformer = oparent.ToList();

            //Resolve Conflict
            // Case 1: if new stage has completely covered the old range
            if (new_.Count == 0 & impacted_by_new)
            {
                // When every old piece is shared and the whole old range is covered, the old
                // operation is dropped with no replacement.
                _project.RS3ModelGraph.removeSubTreeFromGraph(operation);
                deleted_conflicting.Add(operation);
                return;
            }

            // Case 2: new stage is within the old range
            {
                // Example with stages 0..9, old 2..8 and new 4..6 sharing one piece: the first
                // segment 2..4 keeps all old pieces, the middle 4..6 keeps only the unshared ones,
                // the last 6..8 keeps all, and the old operation is removed.
                List<EntityPiece> old = new List<LORRAVIA.EntityPiece>();
                foreach (EntityPiece sep in operation.SubEntityPieces)
                {
                    old.Add(sep);
                }

                // Case 1F: first segment
                {
                    BoundaryApplicationDuration d1 = new BoundaryApplicationDuration();
                    d1.InstallationStage = operation.Duration.InstallationStage;
                    // A negative index maps back to BEFORE_FIRST, just as a removal index at or
                    // past the stage count maps to AFTER_LAST below.
                    d1.RemovalStage = nsIS < 0 ? RS3Stage.BEFORE_FIRST : _project.Stages[nsIS];

                    if (oldIS < nsIS && (d1.InstallationStage != d1.RemovalStage))
                    {
                        // Skips a segment that would run from BEFORE_FIRST to the first stage.
                        if (d1.InstallationStage != RS3Stage.BEFORE_FIRST || nsIS != 0) {
                            PropertyApplicatorNode op1 = addGeometry(pformer, old, property, d1);
                            if (op1 != null)
                                added_conflicting.Add(op1);
                        }
                    }

                    // Case 1M: middle segment
                    {
                        BoundaryApplicationDuration d2 = new BoundaryApplicationDuration();
                        d2.InstallationStage = nsIS < 0 ? RS3Stage.BEFORE_FIRST : _project.Stages[nsIS];
                        d2.RemovalStage = nsRS >= _project.Stages.Count ? RS3Stage.AFTER_LAST : _project.Stages[nsRS];

                        // Skipped when no unshared piece is left, so the new node alone covers the
                        // overlap.
                        if (nsIS < nsRS && (d2.InstallationStage != d2.RemovalStage) && (new_.Count > 0))
                        {
                            HashSet<GeometryNode> parents = new HashSet<GeometryNode>();
                            foreach (EntityPiece ep in new_)
                            {
                                // Parents for the kept pieces come from each piece itself rather
                                // than from the old operation's parents.
                                parents.Add(ep.ViewIndependentNode);
                            }
                            PropertyApplicatorNode op2 = addGeometry(parents.ToList(), new_, property, d2);
                            if (op2 != null)
                                added_conflicting.Add(op2);
                        }

                        // Case 1L: last segment
                        {
                            BoundaryApplicationDuration d3 = new BoundaryApplicationDuration();
                            d3.InstallationStage = nsRS >= _project.Stages.Count ? RS3Stage.AFTER_LAST : _project.Stages[nsRS];
                            d3.RemovalStage = operation.Duration.RemovalStage;

                            if (nsRS < oldRS && (d3.InstallationStage != d3.RemovalStage))
                            {
                                // Skips a segment that would end at AFTER_LAST while starting from
                                // the stage-count index.
                                if (d3.RemovalStage != RS3Stage.AFTER_LAST || nsRS != _project.Stages.Count) {
                                    PropertyApplicatorNode op3 = addGeometry(pformer, old, property, d3);
                                    if (op3 != null)
                                        added_conflicting.Add(op3);
                                }
                            }
                            // Reached in every case that did not return earlier, so the old
                            // operation is replaced by the segments just added, which may be none.
                            _project.RS3ModelGraph.removeSubTreeFromGraph(operation);
                            deleted_conflicting.Add(operation);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Chooses the graph call from the node type name, given with or without a namespace. Any
        /// other type name, or a graph call that fails, returns null, and the caller skips it.
        /// </summary>
        private PropertyApplicatorNode addGeometry(IList<GeometryNode> parents, IList<EntityPiece> geometry, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            string type_str = type.ToString();
            LORRAVIA.PropertyApplicatorNode added = null;

            switch (type_str)
            {
                case "RS3.DynamicBCGeometryNode":
                case "RFC.DynamicBCGeometryNode":
                case "DynamicBCGeometryNode":
                    string localLog = "";
                    // Dynamic BC data goes through addDynamicBC, which reports into localLog;
                    // other properties are added as dynamic loads and are validated only when the
                    // result is a DynamicBCOperationNode.
                    if (appliedProperty is RS3.DynamicBCData)
                    {
                        added = _project.RS3ModelGraph.addDynamicBC(parents, geometry, appliedProperty, duration, out localLog);
                    }
                    else
                    {
                        // issuing null in its place will cause job to fail, since it expects a dynamic assignment
                        added = _project.RS3ModelGraph.addDynamicLoad(parents, geometry, appliedProperty, duration);
                        DynamicBCOperationNode op = added as RS3.DynamicBCOperationNode;
                        if (op != null)
                            op.ValidateLocation(out localLog);

                    }
                    // Appending to a null Log yields just the message, so Log stays null when
                    // nothing was reported.
                    if (!String.IsNullOrEmpty(localLog))
                        Log += localLog + Environment.NewLine;

                    break;
                case "GWBCGeometryNode":
                case "RS3.GWBCGeometryNode":
                case "RFC.GWBCGeometryNode":
                    added = _project.RS3ModelGraph.addGWBC(parents, geometry, appliedProperty, duration);
                    break;
                case "DisplacementGeometryNode":
                case "RS3.DisplacementGeometryNode":
                case "RFC.DisplacementGeometryNode":
                    added = _project.RS3ModelGraph.addDisplacement(parents, geometry, appliedProperty, duration);
                    break;
                case "RFC.LinerBCGeometryNode":      // BC changed to work for liners
                case "LORRAVIA.LinerBCGeometryNode":
                    // Liner BCs are added to GeomGraph, not to RS3ModelGraph.
                    added = _project.GeomGraph.addLinerBC(parents, geometry, appliedProperty, duration);
                    break;
            }
            return added;
        }

        /**
         * Find out if there are conflicts and resolve it
         * Since resolve all at once the list of node at the last minute, and we can add node here, otherwise we would have to repeatedly resolve the problems
         */
        public void ResolveConflictsIfAny()
        {
            // Reset on each run so that Log reports only this resolve.
            Log = null;

            deleted_conflicting = new List<PropertyApplicatorNode>();
            added_conflicting = new List<PropertyApplicatorNode>();

            // ToList snapshots the leaves before ResolveConflictForOne starts changing the graph;
            // the match is on exact runtime type, so subclasses of the property type are not
            // included.
            List<CAD3DNode> current = _project.RS3ModelGraph.getLeaves().Where(i => i is GeometryNode && (i as GeometryNode).ParentOperation is PropertyApplicatorNode && ((i as GeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty.GetType() == prop_type.GetType()).ToList();
            // Several leaves can share one operation; the set ensures each operation is resolved
            // once.
            HashSet<PropertyApplicatorNode> hash = new HashSet<PropertyApplicatorNode>();

            // Determine affected operations
            foreach (BoundaryApplicationGeometryNode bg in current)
            {
                hash.Add(bg.ParentOperation as PropertyApplicatorNode);
            }

            // Calculate solution
            foreach (PropertyApplicatorNode parent in hash)
            {
                // The new node must not be split against itself.
                if (parent != _newNode)
                    ResolveConflictForOne(parent);
            }
        }

        public bool UndoConflictSolving()
        {
            // The &= still runs every call after a failure, and the result is false if any call
            // failed.
            bool success = true;

            // Undo puts the removed operations back before taking out their replacements.
            foreach (PropertyApplicatorNode node in deleted_conflicting){
                success &= _project.RS3ModelGraph.addExistingNode(node);
            }
            foreach (PropertyApplicatorNode node in added_conflicting){
                success &= _project.RS3ModelGraph.removeSubTreeFromGraph(node);
            }

            return success;
        }

        public bool RedoConflictSolving()
        {
            bool success = true;

            // Redo mirrors undo: the replacements go back first, then the originals are removed
            // again.
            foreach (PropertyApplicatorNode node in added_conflicting){
                success &= _project.RS3ModelGraph.addExistingNode(node);
            }
            foreach (PropertyApplicatorNode node in deleted_conflicting){
                success &= _project.RS3ModelGraph.removeSubTreeFromGraph(node);
            }

            return success;
        }
    }
}
