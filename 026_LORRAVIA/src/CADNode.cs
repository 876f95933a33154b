using System;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the nodes of a CAD model, 2D and 3D: a unique id, a name, the staged project the
    /// node belongs to and the group the node is in at each stage. Renaming raises
    /// PropertyChanged with the old and new name.
    /// </summary>
    public abstract class CADNode : PropertyChangedRaiser, ICopyAssignable
    {
        [RFCJson.Serializable]
        private string _uid;

        [RFCJson.Serializable]
        private string _name;

        [RFCJson.Serializable]
        private ReferencedStageDictionary<GroupModel> _nodeGrouping;

        protected IStagedProject _stagedProject;

        /// <summary>
        /// For deserialization; OnDeserialize sets the project afterwards.
        /// </summary>
        protected CADNode()
        {
        }

        /// <summary>
        /// A node with a new unique id.
        /// </summary>
        protected CADNode(string name, IStagedProject stagedProject) : this(Guid.NewGuid().ToString(), name, stagedProject)
        {
        }

        protected CADNode(string uid, string name, IStagedProject stagedProject)
        {
            _uid = uid;
            _name = name;
            _stagedProject = stagedProject;
            if (stagedProject != null)
            {
                _nodeGrouping = new ReferencedStageDictionary<GroupModel>(stagedProject, null);
            }
        }

        public string UID
        {
            get { return _uid; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    string old = _name;
                    _name = value;
                    RaisePropertyChanged(nameof(Name), old, value);
                }
            }
        }

        public IStagedProject StagedProject
        {
            get { return _stagedProject; }
        }

        /// <summary>
        /// The group of the node at each stage; null where it is in none.
        /// </summary>
        public ReferencedStageDictionary<GroupModel> NodeGrouping
        {
            get { return _nodeGrouping; }
        }

        /// <summary>
        /// Puts the node into the group (null: none) from the stage on.
        /// </summary>
        public void UpdateNodeGrouping(Stage stage, GroupModel group)
        {
            if (_nodeGrouping == null)
            {
                return;
            }
            GroupModel old = _nodeGrouping[stage];
            _nodeGrouping.Update(stage, group);
            RaisePropertyChanged(nameof(NodeGrouping), old, group);
        }

        /// <summary>
        /// Copies the name and the grouping; the id stays this node's own.
        /// </summary>
        public virtual void CopyAssign(object from)
        {
            CADNode other = (CADNode)from;
            Name = other.Name;
            if (other._nodeGrouping != null)
            {
                if (_nodeGrouping == null)
                {
                    _nodeGrouping = new ReferencedStageDictionary<GroupModel>(other._nodeGrouping);
                }
                else
                {
                    _nodeGrouping.copyFrom(other._nodeGrouping);
                }
            }
        }

        /// <summary>
        /// Called after the node was read back, with the project it now belongs to.
        /// </summary>
        public virtual void OnDeserialize(IStagedProject project)
        {
            _stagedProject = project;
            if (_nodeGrouping == null && project != null)
            {
                _nodeGrouping = new ReferencedStageDictionary<GroupModel>(project, null);
            }
        }

        /// <summary>
        /// Detaches the node from everything it listens to, before it is dropped.
        /// </summary>
        public virtual void DisconnectListeners()
        {
            if (_stagedProject != null)
            {
                _stagedProject.PreviewStageCollectionChange -= OnPreviewStagesChange;
                _stagedProject.Stages.CollectionChanged -= OnStagesChanged;
            }
        }

        /// <summary>
        /// Attaches the node again to what DisconnectListeners detached it from.
        /// </summary>
        public virtual void ReconnectListeners()
        {
            connectListeners();
        }

        /// <summary>
        /// Attaches the node to the stage changes of its project; DisconnectListeners must mirror
        /// it.
        /// </summary>
        protected virtual void connectListeners()
        {
            if (_stagedProject != null)
            {
                _stagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                _stagedProject.Stages.CollectionChanged += OnStagesChanged;
            }
        }

        /// <summary>
        /// Called before a stage is added to or removed from the project.
        /// </summary>
        public virtual void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// Called after the project's stages changed.
        /// </summary>
        public virtual void OnStagesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
        }
    }
}
