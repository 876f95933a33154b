/*
 * Attaches a load condition to a face, edge or vertex of CAD geometry. It also carries static
 * helpers that work out load direction and elevation-based load magnitudes. When the node connects
 * its listeners, it subscribes to the staged project's preview of stage collection changes. A pure
 * removal of stages there yields an undoable action that moves the parent load operation's
 * installation and removal stages onto surviving stages and drops stage factors that fall outside
 * the new range. If no valid range remains, the action deletes the node. Direction comes from the
 * load's explicit vector or a geometry normal, then passes through orientLoadDirection and
 * optional normalization.
 */
using static LORRAVIA.BoundaryApplication;
using LORRAVIA.StageFactors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Deswik.Serialization;
using RFCCollections;

namespace LORRAVIA
{
    /// <summary>
    /// A geometry node in the load role whose applied properties are keyed by stage and kept in
    /// step with stage removals through an undoable action.
    /// </summary>
    public class LoadGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Hides the base label with new; both constructors copy it into FileLabel.
        /// </summary>
        public new const String NodeFileLabel = "LoadGeometryNode";
        public const string FLIP_DIRECTION = "FlipDirection";

        public LoadGeometryNode(String uid, String name, PropertyApplicatorNode parent, Tuple<devDept.Eyeshot.Entities.Entity, EntityLevel, List<int>> applied_geometry, LoadConditions appliedProperty, bool initializeLater)
            : base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            this.FileLabel = NodeFileLabel;
            // Only face, edge and vertex levels are kept; any other level set by the base
            // constructor is reset to NONE.
            if (this.AppliedOn != EntityLevel.FACE && this.AppliedOn != EntityLevel.EDGE && this.AppliedOn != EntityLevel.VERTEX)
            {
                this.AppliedOn= EntityLevel.NONE;
            }
            this.Role = CAD3DGraph.LOAD_ROLE;
        }

        public LoadGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEntity, devDept.Eyeshot.Entities.Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater) : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater)
        {
            this.FileLabel = NodeFileLabel;
            this.Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>
        /// Forwards to RaisePropertyChanged, so outside code can raise a property change for this
        /// node with an optional load as the value.
        /// </summary>
        public void Call(String name, LoadConditions tempProp = null)
        {
            this.RaisePropertyChanged(name, tempProp);
        }

        public static devDept.Geometry.Vector3D getLoadDirection(LoadConditions load_property, EntityPiece face_edge_vertex, bool normalize)
        {
            // An explicit vector on the load takes precedence over the geometry; the normal of the
            // picked piece is used only when no vector is set.
            var d = load_property.Vector != null ? load_property.Vector.Clone() as devDept.Geometry.Vector3D : null;
            if (d == null)
            {
                devDept.Geometry.Vector3D d_temp = new devDept.Geometry.Vector3D();
                switch (face_edge_vertex.EntityLevel)
                {
                    case EntityLevel.FACE:
                    case EntityLevel.EDGE:
                    case EntityLevel.VERTEX:
                        d_temp =  face_edge_vertex.GetNormal().Clone() as devDept.Geometry.Vector3D;
                        break;
                    default:
                        // Levels other than face, edge or vertex give null, so callers must handle
                        // a null direction.
                        return null;
                }
                d = d_temp;
            }
            // Orientation is applied before normalizing, so a flipped vector is still scaled to
            // unit length afterwards when requested.
            d = orientLoadDirection(load_property, d);
            if (normalize)
            {
                d.Normalize();
            }
            return d;
        }

        public static devDept.Geometry.Vector3D getLoadDirection(LoadConditions load_property, devDept.Geometry.Vector3D normal, bool normalize)
        {
            var d = load_property.Vector != null ? load_property.Vector.Clone() as devDept.Geometry.Vector3D : null;
            if (d == null)
            {
                // The caller's normal is passed in without cloning, but orientLoadDirection
                // returns a fresh vector, so the later Normalize does not alter it.
                d = normal;
            }
            d = orientLoadDirection(load_property, d);
            if (normalize)
            {
                d.Normalize();
            }
            return d;
        }

        /// <summary>
        /// Decides whether to negate the direction and always returns a new vector, leaving d
        /// untouched.
        /// </summary>
        public static devDept.Geometry.Vector3D orientLoadDirection(LoadConditions load_property, devDept.Geometry.Vector3D d)
        {
            //The Flip Orientation Checkbox was repurposed to represent direction as well
            bool shouldFlip = load_property.FlipOrientation;
            if (load_property.OrientationType == LoadConditions.LoadOrientationType.NORMAL)
            {
                // For NORMAL orientation the checkbox meaning is inverted. With FlipOrientation
                // false, (0,0,1) becomes (0,0,-1). For any other orientation type, false leaves
                // (0,0,1) unchanged.
                shouldFlip = !load_property.FlipOrientation;
            }

            var light_d = new devDept.Geometry.Vector3D(d.X, d.Y, d.Z);

            if (shouldFlip)
            {
                light_d.Negate();
            }
            return light_d;
        }

        /// <summary>
        /// Sets each point's magnitude to grow linearly with distance along gravity from the
        /// reference point. The reference point is found once, before the loop.
        /// </summary>
        public static void setElevationMagnitudes(double topMagnitude, double deltaLoad, devDept.Geometry.Vector3D gravity, ObservableCollection<LoadPoint> Points)
        {
            devDept.Geometry.Point3D hp = getMaximumElevationPtOnLoadPoints(gravity, Points);
            foreach (var s in Points)
            {
                s.Magnitude = getElevationMagnitude(topMagnitude, deltaLoad, gravity, hp, s.Point);
            }
        }

        /// <summary>
        /// Picks the point with the largest projection onto gravity. Ties keep the first such
        /// point, and an empty collection returns the origin.
        /// </summary>
        public static devDept.Geometry.Point3D getMaximumElevationPtOnLoadPoints(devDept.Geometry.Vector3D gravity, ObservableCollection<LoadPoint> Points)
        {
            var hs = double.MinValue;
            var hp = new devDept.Geometry.Point3D(0, 0, 0);
            foreach (var s in Points)
            {
                var h = devDept.Geometry.Vector3D.Dot(s.Point, gravity);
                if (h > hs)
                {
                    hs = h;
                    hp = s.Point;
                }
            }
            return hp;
        }

        /// <summary>
        /// Worked example: gravity (0,0,1), reference z=10, pt z=4, deltaLoad 2, topMagnitude 5
        /// gives (10-4)*2+5 = 17. The reference point itself gets exactly topMagnitude.
        /// </summary>
        public static double getElevationMagnitude(double topMagnitude, double deltaLoad, devDept.Geometry.Vector3D gravity, devDept.Geometry.Point3D max_elevation_pt, devDept.Geometry.Point3D pt)
        {
            var topElevation = devDept.Geometry.Vector3D.Dot(max_elevation_pt, gravity);
            var p = devDept.Geometry.Vector3D.Dot(pt, gravity);

            return (topElevation - p) * deltaLoad + topMagnitude;
        }


        /// <summary>
        /// Only a pure removal, with no new items and at least one old item, produces an action.
        /// Adds, replaces and moves return null.
        /// </summary>
        private UndoableAction GeneratePreActionForStageCollectionChanged (object sender, NotifyCollectionChangedEventArgs args)
        {
            UndoableAction action = null;
            if (args.NewItems == null && args.OldItems?.Count > 0 )
            {
                action = UpdateLoadForStageCollectionRemovedAction.CreateUpdateLoadingStageFactorsAction(args.OldItems, this);
            } 
            
            return action;
        }

        public override void DisconnectListeners()
        {
            base.DisconnectListeners();
            // Must mirror the subscription in connectListeners so the handler is not left attached
            // to the project.
            _stagedProject.PreviewStageCollectionChangeActionGenerator -= this.GeneratePreActionForStageCollectionChanged;
        }

        protected override void connectListeners()
        {
            base.connectListeners();
            _stagedProject.PreviewStageCollectionChangeActionGenerator += this.GeneratePreActionForStageCollectionChanged;
        }

        /// <summary>
        /// Rebuilds the stage-keyed property map from scratch: the start stage holds p and the end
        /// stage holds a DummyProperty that marks where the load stops.
        /// </summary>
        public override void ApplyPropertyForStages(PropertyData p, Stage start_stage, Stage end_stage) 
        {
            if (this.IsDormant)
            {
                return;
            }
            // Preview is raised before the map is cleared, so listeners see the state before the
            // change.
            this.PreviewPropertyChange(APPLIED_PROPERTIES);

            // The parent's current property is captured before the map is rebuilt; it is passed on
            // as the old value in the change notification.
            PropertyData prev_property = (ParentOperation as PropertyApplicatorNode)?.AppliedProperty;
            _appliedProperties.Clear();
            _appliedProperties.SetDefaultValue(GeomGraph.StagedProject.DummyPropOb());

            void add_staged_prop(Stage stage, PropertyData prop)
            {
                // Null stages and stages not in the project are skipped, so an invalid start or
                // end simply leaves no entry.
                if (!(stage == null || !_stagedProject.Stages.Contains(stage)))
                {
                    _appliedProperties.Add(stage, prop);
                }
            }
            //Get the value at the end_stage start
            _appliedProperties.TryGetValue(end_stage, out var end_prop);
            //If there is a valid start_stage add it to the collection
            add_staged_prop(start_stage, p);
            add_staged_prop(end_stage, new DummyProperty());
            // No change event is raised when p is null, although the map has still been cleared
            // and refilled.
            if (p != null) 
            {
                var param = new Dictionary<string, object>
                {
                    { CAD3DNode.STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, start_stage }
                };
                // The start stage travels in the event context under the starting-stage key.
                this.RaisePropertyChanged(APPLIED_PROPERTIES, prev_property, p, param);
            }
        }

        public bool IsProjectedLoad()
        {
            var mode = (ParentOperation as LoadOperationNode)?.bc_application_parameters?.mode;
            // True only when the parent is a LoadOperationNode with a mode set to anything but
            // Surface; a missing parent or mode gives false.
            return mode.HasValue && mode.Value != BCGeometryApplicationMode.Surface;
        }

        /// <summary>
        /// Undoable repair of a load after stages are removed. It shifts the duration onto
        /// surviving stages, removes affected stage factors, or deletes the node when no valid
        /// range is left.
        /// </summary>
        private class UpdateLoadForStageCollectionRemovedAction : UndoableAction
        {
            private readonly LoadGeometryNode _loadGeomNode;
            private readonly LoadConditions _load;
            private readonly LoadOperationNode _loadOperation;
            private readonly BoundaryApplicationDuration _oldDuration;
            private readonly HashSet<Stage> _removedStages;
            private readonly CAD3DGraph _graph;
            /// <summary>
            /// Filled on the first Do only, so a redo removes the same entries and Undo can add
            /// back exactly what was removed.
            /// </summary>
            private List<(Stage, LoadStageFactors)> _stageFactorsToRemove = new List<(Stage, LoadStageFactors)>();
            /// <summary>
            /// Once set, a later Do does not queue the delete again, and Undo returns without
            /// restoring anything.
            /// </summary>
            private bool _loadDeletedDueToInvalidDuration = false;

            public UpdateLoadForStageCollectionRemovedAction(
                HashSet<Stage> removedStages, LoadGeometryNode loadGeometryNode) : base("Update Loading Stage Factors")
            {
                this._removedStages = removedStages;
                this._loadGeomNode = loadGeometryNode;
                if (loadGeometryNode.ParentOperation is LoadOperationNode)
                {
                    this._loadOperation = loadGeometryNode.ParentOperation as LoadOperationNode;
                    // A copy of the duration taken at construction, which Undo restores and Do
                    // starts from.
                    this._oldDuration = new BoundaryApplicationDuration(this._loadOperation.Duration);
                    if (this._loadOperation.AppliedProperty is LoadConditions loadCond)
                    {
                        _load = loadCond;
                    }
                }
                this._graph = this._loadGeomNode.GeomGraph;

                this.Affects.Add("Mesh", false);
                this.Affects.Add("Results", true);
            }

            public override bool Do()
            {
                // The array stays in project order, so its last element is the final remaining
                // stage.
                var _remainingStages = _loadGeomNode._stagedProject.Stages.Where(s => !_removedStages.Contains(s)).ToArray(); // this is sorted
                var newDuration = new BoundaryApplicationDuration(_oldDuration); 

                if (_removedStages.Contains(_loadOperation.Duration.InstallationStage))
                {
                    // A removed installation stage moves forward to the next stage that is not
                    // being removed.
                    newDuration.InstallationStage = GetNextAvaiableInstallStage(_loadOperation.Duration.InstallationStage, _loadGeomNode._stagedProject);
                }

                if (_removedStages.Contains(_loadOperation.Duration.RemovalStage))
                {
                    // A removed removal stage moves backward instead, so the load's span only
                    // shrinks.
                    newDuration.RemovalStage = GetNextAvailableRemovalStage(_loadOperation.Duration.RemovalStage, _loadGeomNode._stagedProject, _remainingStages);
                }

                // Installation must come strictly before removal. Otherwise the node is deleted
                // through a post action and no durations or factors are changed.
                if (!(_loadGeomNode._stagedProject.lessThan(newDuration.InstallationStage, newDuration.RemovalStage))
                    && !_loadDeletedDueToInvalidDuration)
                {
                    PostActions.Add(new DeleteNodeAction(_graph, _loadGeomNode));
                    this._loadDeletedDueToInvalidDuration = true;
                    return true;
                }

                if (!_stageFactorsToRemove.Any())
                {
                    //GET ALL THE STAGE FACTORS (NUMBERS) THAT SHOULD GET REMOVED IN THIS COLLECTION CHANGE
                    foreach (var key_val in _load.StageFactors.StageValues)
                    {
                        // Drops factors on removed stages and on stages at or after the new
                        // removal stage, where the load no longer applies.
                        if (_removedStages.Contains(key_val.Key) || _loadGeomNode._stagedProject.lessThanOrEqual(newDuration.RemovalStage, key_val.Key))
                        {
                            _stageFactorsToRemove.Add((key_val.Key, key_val.Value));
                        }
                    }
                }

                // The operation's shared Duration object is changed in place, not replaced.
                _loadOperation.Duration.InstallationStage = newDuration.InstallationStage;
                _loadOperation.Duration.RemovalStage = newDuration.RemovalStage;

                foreach (var key_val in _stageFactorsToRemove)
                {
                    _load.StageFactors.Remove(key_val.Item1);
                }
                return true;
            }

            public override bool Undo()
            {
                if (_loadDeletedDueToInvalidDuration)
                {
                    return true;
                }
                _loadOperation.Duration.InstallationStage = _oldDuration.InstallationStage;
                _loadOperation.Duration.RemovalStage = _oldDuration.RemovalStage;

                foreach (var key_val in _stageFactorsToRemove)
                {
                    _load.StageFactors.Add(key_val.Item1, key_val.Item2);
                }
                // Re-applies the restored property over the restored range so the node's stage map
                // matches the durations again.
                this._loadGeomNode.ApplyPropertyForStages(_loadOperation.AppliedProperty, _loadOperation.Duration.InstallationStage, _loadOperation.Duration.RemovalStage);
                return true;
            }

            /// <summary>
            /// Steps forward with NextStage until it reaches a stage outside the removed set; for
            /// stages A,B,C with B removed, installing at B yields C.
            /// </summary>
            private Stage GetNextAvaiableInstallStage(Stage oldInstallStage, IStagedProject stagedProj)
            {
                Stage new_install_stage = oldInstallStage;
                do
                {
                    new_install_stage = stagedProj.NextStage(new_install_stage);
                } while (_removedStages.Contains(new_install_stage));
                return new_install_stage;
            }

            private Stage GetNextAvailableRemovalStage(Stage oldRemovalStage, IStagedProject stagedProj, Stage[] stagesAfterRemoval) {
                Stage new_removal_stage = oldRemovalStage;
                do
                {
                    new_removal_stage = stagedProj.previous(new_removal_stage);
                } while (_removedStages.Contains(new_removal_stage));
                // Landing on the last surviving stage means the load should run to the end, so
                // AFTER_LAST is used. For stages A,B,C,D with D removed and removal at D, C is
                // reached and becomes AFTER_LAST.
                if (new_removal_stage == stagesAfterRemoval.Last()) {
                    new_removal_stage = Stage.AFTER_LAST;
                }
                return new_removal_stage;
            }

            public static UpdateLoadForStageCollectionRemovedAction CreateUpdateLoadingStageFactorsAction(IList removedItems, LoadGeometryNode loadGeometryNoded)
            {
                HashSet<Stage> removedStages = new HashSet<Stage>();
                // Non-stage items are ignored, and duplicate stages collapse in the hash set.
                foreach (var o in removedItems)
                {
                    if (o is Stage removedStage)
                    {
                        removedStages.Add(removedStage);
                    }
                }

                return new UpdateLoadForStageCollectionRemovedAction(removedStages, loadGeometryNoded);
            }
        }
    }
}
