/*
 * Keeps, for one piece of geometry, a per-stage record of which property applies to it, driven by
 * the PropertyApplicatorNode above it. The node subscribes to its applicator's change events, and
 * each "Duration" or "AppliedProperty" change makes storeAppliedProperties rebuild
 * _appliedProperties. The rebuilt map holds the applied property at the installation stage and the
 * dummy property at the removal stage, with the dummy property also as its default. Changes to the
 * project's stage list are handled in two steps: OnPreviewStagesChange moves the duration off a
 * stage that is about to go, and OnStagesChanged then rebuilds or trims the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators.Map;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using IGLUtil;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    public class BoundaryApplicationGeometryNode : DerivedGeometryNode, IUnusableGeometryNode, ITaggable
    {
        public EntityLevel AppliedOn
        {
            get; protected set;
        }

        public List<int> SubEntityPieceIdx
        {
            get; protected set;
        }

        public const string FLIP_DIRECTION = "FlipOrientation";

        /// <summary>
        /// Chains to the labelled constructor with a null label, so the event subscriptions and the
        /// first storeAppliedProperties call happen there; the tuple carries the entity, the level
        /// it is applied on, and the sub-entity piece indices.
        /// </summary>
        public BoundaryApplicationGeometryNode(string uid, string name, PropertyApplicatorNode parent,
                Tuple<Entity, EntityLevel, List<int>> appliedGeometry, bool requiresSubEntities,
                bool initializeLater)
        : this(uid, name, parent, appliedGeometry, null, requiresSubEntities, initializeLater)
        {
            Role = CAD3DGraph.BOUNDARY_ROLE;
            FileLabel = "BoundaryApplicationGeometryNode";
            AppliedOn = appliedGeometry.Item2;
            SubEntityPieceIdx = appliedGeometry.Item3;
        }

        /// <summary>
        /// Passes null as the original entity and the tuple's entity as the clean entity, and takes
        /// the graph from the applicator parent.
        /// </summary>
        public BoundaryApplicationGeometryNode(string uid, string name, PropertyApplicatorNode parent,
                Tuple<Entity, EntityLevel, List<int>> appliedGeometry, LabelModel label,
                bool requiresSubEntities, bool initializeLater)
        : base(uid, name, null, appliedGeometry.Item1, label, parent, parent.GeomGraph, requiresSubEntities, initializeLater)
        {
            NodeType += "PropertyApplied";
            Role = CAD3DGraph.BOUNDARY_ROLE;
            // Both handlers hang off the same event; each one filters on its own property name, so
            // a single notification triggers at most one rebuild.
            parent.PropertyChangedExtended += OnApplicatorDurationChanged;

            // For new properties getting applied
            parent.PropertyChangedExtended += OnApplicatorPropChanged;

            FileLabel = "BoundaryApplicationGeometryNode";
            AppliedOn = appliedGeometry.Item2;
            SubEntityPieceIdx = appliedGeometry.Item3;
            // Runs last so that AppliedOn and SubEntityPieceIdx are already set when the stage map
            // is first built.
            storeAppliedProperties();
        }

        /// <summary>
        /// Unlike the applicator constructor, this one subscribes to no parent events; if the
        /// parent is not a PropertyApplicatorNode, storeAppliedProperties leaves the map empty with
        /// only the dummy default.
        /// </summary>
        public BoundaryApplicationGeometryNode(string uid, string name, Entity origEntity,
                Entity cleanEntity, EntityLevel applied_on, List<int> idx,
                LabelModel label, CAD3DGraph graph, bool requiresSubEntities,
                bool initializeLater, OperationNode parent = null)
        : base(uid, name, origEntity, cleanEntity, label, parent, graph, requiresSubEntities, initializeLater)
        {
            NodeType += "PropertyApplied";
            Role = CAD3DGraph.BOUNDARY_ROLE;
            FileLabel = "BoundaryApplicationGeometryNode";
            AppliedOn = applied_on;
            SubEntityPieceIdx = idx;
            storeAppliedProperties();
        }

        public override void addParent(CAD3DNode p)
        {
            base.addParent(p);
            // Each added parent gets the same two handlers, so its later property changes also
            // rebuild this node's stage map.
            p.PropertyChangedExtended += OnApplicatorDurationChanged;
            p.PropertyChangedExtended += OnApplicatorPropChanged;
        }

        public virtual void OnApplicatorDurationChanged(object sender,
                PropertyChangedExtendedEventArgs args)
        {
            if (!IsDormant && args.PropertyName == "Duration")
            {
                storeAppliedProperties();
            }
        }

        public void OnApplicatorPropChanged(object sender,
                PropertyChangedExtendedEventArgs args)
        {
            if (!IsDormant && args.PropertyName == "AppliedProperty")
            {
                storeAppliedProperties();
            }
        }

        /// <summary>
        /// Builds the candidate map first and swaps it in only when it differs, so listeners are
        /// not notified for a rebuild that changes nothing.
        /// </summary>
        public void storeAppliedProperties()
        {
            if (IsDormant)
                return;

            var new_props = new StageDictionary<PropertyData>(GeomGraph.StagedProject, GeomGraph.StagedProject.DummyPropOb());
            var old_data = (ParentOperation as PropertyApplicatorNode)?.AppliedProperty;
            var propop = ParentOperation as PropertyApplicatorNode;
            // With no applicator parent the map is reset to the dummy default without raising a
            // change event.
            if (propop == null)
            {
                PreviewPropertyChange(APPLIED_PROPERTIES);
                _appliedProperties.Clear();
                _appliedProperties.SetDefaultValue(GeomGraph.StagedProject.DummyPropOb());
                return;
            }
            var dur = propop.Duration;

            // BEFORE_FIRST cannot be stored as a key, so the installation stage is pinned to the
            // project's first stage. This writes through to the shared duration object and raises
            // its own InstallationStage notification.
            if (dur.InstallationStage == Stage.BEFORE_FIRST)
            {
                dur.InstallationStage = GeomGraph.StagedProject.Stages[0];
            }
            // Example: a duration from S2 to S4 gives the two entries {S2: property, S4: dummy}.
            new_props.Add(dur.InstallationStage, propop.AppliedProperty);
            new_props.Add(dur.RemovalStage, GeomGraph.StagedProject.DummyPropOb());

            if (!AreStagePropertiesEqual(_appliedProperties, new_props))
            {
                PreviewPropertyChange(APPLIED_PROPERTIES);

                _appliedProperties.Clear();
                _appliedProperties.SetDefaultValue(GeomGraph.StagedProject.DummyPropOb());
                foreach (var kvp in new_props.StageValues)
                {
                    _appliedProperties.Add(kvp.Key, kvp.Value);
                }

                var dict = new Dictionary<string, object>
                {
                    { STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, dur.InstallationStage }
                };
                // The context entry tells listeners the stage from which the new property takes
                // effect.
                RaisePropertyChanged(APPLIED_PROPERTIES, old_data, propop.AppliedProperty, dict);
            }
        }

        /// <summary>
        /// Compares only the explicit stage entries, not the default values. Two maps are equal
        /// when they have the same stage count and each stage maps to the same value under the !=
        /// operator.
        /// </summary>
        private bool AreStagePropertiesEqual(StageDictionary<PropertyData> dict1, StageDictionary<PropertyData> dict2)
        {
            if (dict1 == null && dict2 == null) return true;
            if (dict1 == null || dict2 == null) return false;

            var values1 = dict1.StageValues;
            var values2 = dict2.StageValues;

            if (values1.Count != values2.Count) return false;

            foreach (var kvp in values1)
            {
                try
                {
                    if (!values2.TryGetValue(kvp.Key, out PropertyData value) || kvp.Value != value)
                    {
                        return false;
                    }
                }
                catch (ArgumentNullException)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the whole map so that p applies from start_stage, and the value read for
        /// end_stage is placed at the stage after end_stage.
        /// </summary>
        public override void ApplyPropertyForStages(PropertyData p, Stage start_stage, Stage end_stage)
        {
            void add_staged_prop(Stage stage, PropertyData prop)
            {
                // Stages that are null or not in the project are skipped silently, so an
                // out-of-range end leaves only the start entry.
                if (stage is null || !_stagedProject.Stages.Contains(stage))
                    return;

                _appliedProperties.Add(stage, prop);
            }

            if (IsDormant)
                return;

            PreviewPropertyChange(APPLIED_PROPERTIES);

            var old_prop = (ParentOperation as PropertyApplicatorNode)?.AppliedProperty;

            _appliedProperties.Clear();
            _appliedProperties.SetDefaultValue(GeomGraph.StagedProject.DummyPropOb());

            _appliedProperties.TryGetValue(end_stage, out PropertyData old_end);

            add_staged_prop(start_stage, p);
            add_staged_prop(_stagedProject.next(end_stage), old_end);

            // A null property still resets the map but raises no change event.
            if (p != null)
            {
                var dict = new Dictionary<string, object>
                {
                    { STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, start_stage }
                };
                RaisePropertyChanged(APPLIED_PROPERTIES, old_prop, p, dict);
            }
        }

        /// <summary>
        /// Sets p from stage s onward: entries after s are dropped via RemoveAfter before p is
        /// added at s. A null p becomes the dummy property.
        /// </summary>
        public override void ApplyProperty(Stage s, PropertyData p)
        {
            if (IsDormant)
                return;
            if (s is null)
            {
                return;
            }
            else if (s == Stage.BEFORE_FIRST)
            {
                s = GeomGraph.StagedProject.Stages[0];
            }
            else if (s == Stage.AFTER_LAST)
            {
                return;
            }

            PreviewPropertyChange(APPLIED_PROPERTIES);

            // Read before the map changes so that the event can report the old value.
            var old = _appliedProperties[s];

            if (p is null)
            {
                p = GeomGraph.StagedProject.DummyPropOb();
            }
            _appliedProperties.RemoveAfter(s);
            _appliedProperties.Add(s, p);
            // The preview is raised even when nothing ends up changing; the change event itself is
            // raised only for a different property.
            if (old != p)
            {
                var dict = new Dictionary<string, object>
                {
                    { STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, s }
                };
                RaisePropertyChanged(APPLIED_PROPERTIES, old, p, dict);
            }
        }

        /// <summary>
        /// Runs before the stage is removed, while the next-stage lookup still works from the stage
        /// being removed. Only the first removed item is checked. The installation stage takes
        /// precedence over the removal stage when they are the same stage.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (IsDormant)
                return;
            var parentOpNode = (ParentOperation as PropertyApplicatorNode);
            if (parentOpNode == null)
                return;
            var appliedProperty = parentOpNode.AppliedProperty;
            var parentOpNodeDuration = parentOpNode.Duration;
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                var beforeList = new List<Stage>();
                if (args.OldItems != null)
                    beforeList = args.OldItems.Cast<Stage>().ToList();

                if (beforeList[0] == parentOpNodeDuration.InstallationStage)
                {
                    parentOpNodeDuration.InstallationStage = GeomGraph.StagedProject.next(parentOpNodeDuration.InstallationStage);
                }
                else if (beforeList[0] == parentOpNodeDuration.RemovalStage)
                {
                    parentOpNodeDuration.RemovalStage = GeomGraph.StagedProject.next(parentOpNodeDuration.RemovalStage);
                }
            }
        }

        /// <summary>
        /// Runs after the stage list has changed and relies on the preview handler having already
        /// moved the duration.
        /// </summary>
        public override void OnStagesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (IsDormant)
                return;

            var parentOpNode = (ParentOperation as PropertyApplicatorNode);
            var appliedProperty = parentOpNode?.AppliedProperty;
            var parentOpNodeDuration = parentOpNode?.Duration;

            var action = args.Action;
            switch (action)
            {
                // On Reset, the stages listed in NewItems are removed as keys from the map.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    var afterList = new List<Stage>();
                    if (args.NewItems != null)
                        afterList = args.NewItems.Cast<Stage>().ToList();
                    _appliedProperties.RemoveKeys(afterList);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Rebuilds from the already-adjusted duration, so no entry stays keyed on the
                    // removed stage.
                    storeAppliedProperties();
                    break;
            }
        }

        /// <summary>
        /// Solids are replaced by their mesh conversions before being stored; any other entity,
        /// including non-solids, passes through unchanged.
        /// </summary>
        public override void setCleanEntityList(IEnumerable<Entity> values, bool clone,
                                        bool notifyOfChange = true)
        {
            List<Entity> converted = new List<Entity>();
            foreach (var val in values)
            {
                converted.Add((val as Solid)?.ConvertToMesh(true) ?? val);
            }

            base.setCleanEntityList(converted, clone, notifyOfChange);
        }
    }

}
