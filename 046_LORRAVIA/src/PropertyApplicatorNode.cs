/*
 * Defines the operation that applies a property to selected geometry for a span of construction
 * stages, together with the duration object that holds that span. Its parents are geometry nodes.
 * perform turns the chosen sub-entity pieces into entity tuples and creates one
 * BoundaryApplicationGeometryNode child for each tuple. Those children listen for this node's
 * "AppliedProperty" and "Duration" notifications. BoundaryApplicationDuration raises its own
 * notifications, with old and new values, when either stage changes.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class PropertyApplicatorNode : OperationNode, IPropagatable, IValidChildNodeOfModelLeaf, ITaggable
    {
        protected List<Tuple<Entity, EntityLevel, List<int>>> _appliedGeometry;

        protected PropertyData applied_property;

        private BoundaryApplicationDuration _duration;

        /// <summary>
        /// Leaves AppliedGeometry unset, so it is derived from SubEntityPieces the first time it is
        /// read.
        /// </summary>
        public PropertyApplicatorNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            NodeType += "PropertyApplication";
            FileLabel = "PropertyApplicatorNode";
            foreach (var parent in geometryNodes)
            {
                addParent(parent);
            }
            SubEntityPieces = new List<EntityPiece>(subEntities);
            AppliedProperty = appliedProperty;
            Duration = duration;
        }
        // Add a new constructor to accept appliedGeometry
        public PropertyApplicatorNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, IList<Tuple<Entity, EntityLevel, List<int>>> appliedGeometry, PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph)
           : base(uid, name, graph)
        {
            NodeType += "PropertyApplication";
            FileLabel = "PropertyApplicatorNode";
            foreach (var parent in geometryNodes)
            {
                addParent(parent);
            }
            SubEntityPieces = new List<EntityPiece>(subEntities);
            // Copied into a new list so that later edits to the caller's list do not reach this
            // node.
            AppliedGeometry = new List<Tuple<Entity, EntityLevel, List<int>>>(appliedGeometry);
            AppliedProperty = appliedProperty;
            Duration = duration;
        }

        /// <summary>
        /// True when at least one parent is propagatable and says it can propagate; a null or empty
        /// parent list gives false.
        /// </summary>
        public virtual bool CanPropagate()
        {
            if (Parents == null)
            {
                return false;
            }
            foreach (var parent in Parents)
            {
                if ((parent as IPropagatable)?.CanPropagate() ?? false)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rejects only a duration whose installation and removal stages compare equal with ==; the
        /// stages are not checked for order here.
        /// </summary>
        public virtual bool ValidateDuration()
        {
            if (Duration.InstallationStage == Duration.RemovalStage)
            {
                return false;
            }
            return true;
        }

        public List<EntityPiece> SubEntityPieces { get; private set; }

        public List<Tuple<Entity, EntityLevel, List<int>>> AppliedGeometry
        {
            get
            {
                // Lazily computed once and cached; perform overwrites the cache on every run.
                if (_appliedGeometry == null)
                {
                    _appliedGeometry = Geometer.getEntityFromEntityPieces(SubEntityPieces);
                }
                return _appliedGeometry;
            }
            private set
            {
                _appliedGeometry = value;
            }
        }

        public virtual PropertyData AppliedProperty
        {
            get
            {
                return applied_property;
            }

            // Notifies only on a real change, and that notification is what makes child nodes
            // rebuild their stage maps.
            set
            {
                if (value != applied_property)
                {
                    applied_property = value;
                    RaisePropertyChanged("AppliedProperty");
                }
            }
        }

        public BoundaryApplicationDuration Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // Only replacing the whole duration object raises "Duration" here; changing a
                // stage on the same object raises on that object instead.
                if (value != _duration)
                {
                    _duration = value;
                    RaisePropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// Re-raises "Duration" from this node, so it can forward stage changes made inside a
        /// duration object when it is wired to that object's event.
        /// </summary>
        public void OnDurationChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            RaisePropertyChanged("Duration");
        }

        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {

        }

        /// <summary>
        /// Rebuilds children from scratch: existing children are cleared and one child is created
        /// per geometry tuple. AppliedProperty must be non-null because its Name seeds each child's
        /// display name.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            AppliedGeometry = Geometer.getEntityFromEntityPieces(SubEntityPieces);
            foreach (var micl_tup in AppliedGeometry)
            {
                // A fresh GUID serves as each child's uid, and the graph's name registry derives a
                // unique display name from the property name.
                string old_name = System.Guid.NewGuid().ToString();
                string old_nice_name = AppliedProperty.Name;
                string new_name = GeomGraph.NodeNames.AddOrMakeUniqueName(old_name, old_nice_name);
                GeometryNode newNode = new BoundaryApplicationGeometryNode(old_name, new_name, this, micl_tup, false, false);
                addChild(newNode);
            }
            return true;
        }
    }

    public class BoundaryApplicationDuration : PropertyChangedRaiser
    {
        Stage _installationStage;
        Stage _removalStage;

        /// <summary>
        /// Creates two new Stage instances rather than leaving the fields null.
        /// </summary>
        public BoundaryApplicationDuration()
        {
            _installationStage = new Stage("");
            _removalStage = new Stage("");
        }

        public BoundaryApplicationDuration(Stage install_stage, Stage remove_stage)
        {
            _installationStage = install_stage;
            _removalStage = remove_stage;
        }

        /// <summary>
        /// Copies the stage references, not any event subscribers of d.
        /// </summary>
        public BoundaryApplicationDuration(BoundaryApplicationDuration d)
        {
            _installationStage = d.InstallationStage;
            _removalStage = d.RemovalStage;
        }

        public static BoundaryApplicationDuration AllStages
        {
            get
            {
                // Returns a new instance on each call, so callers can change its stages without
                // affecting others.
                return new BoundaryApplicationDuration(Stage.BEFORE_FIRST, Stage.AFTER_LAST);
            }
        }

        public Stage InstallationStage
        {
            get
            {
                return _installationStage;
            }
            set
            {
                if (value != _installationStage)
                {
                    Stage old = _installationStage;
                    _installationStage = value;
                    RaisePropertyChanged(nameof(InstallationStage), old, value);
                }
            }
        }

        public Stage RemovalStage
        {
            get
            {
                return _removalStage;
            }
            set
            {
                if (value != _removalStage)
                {
                    Stage old = _removalStage;
                    _removalStage = value;
                    RaisePropertyChanged(nameof(RemovalStage), old, value);
                }
            }
        }

        /// <summary>
        /// Example: with removal at S4, a first excavation at S3 returns true, while one at S4 or
        /// later returns false. The out value is set in every case.
        /// </summary>
        public bool IsVolumeExcavatedInDuration(GeometryNode gn, IStagedProject proj,
            out Stage stage_excavated)
        {
            stage_excavated = gn.get_first_excavated_stage(proj, InstallationStage, RemovalStage);
            // If it's excavated at or after the removal stage, it doesn't matter
            if (proj.lessThanOrEqual(RemovalStage, stage_excavated))
            {
                return false;
            }
            return true;
        }
    }
}
