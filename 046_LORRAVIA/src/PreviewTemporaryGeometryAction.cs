/*
 * Shows a list of entities as preview nodes in the TemporaryGeometry and keeps a reusable node
 * pool in step with that list. Do walks the entities by index. Slots the pool already has are
 * refilled from the entity and put back in CurrentPreviewList, and missing slots get new nodes
 * from PreviewNodeCreator. Pool nodes past the entity count are disconnected and taken off the
 * list but stay in the pool. Undo runs Do again.
 */
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class PreviewTemporaryGeometryAction : UndoableAction, INodesPoolForTemporaryGeometry
    {
        protected readonly TemporaryGeometry _temporaryGeometry;
        /// <summary>
        /// Each tuple holds the entity, display name, property data and label, in that order.
        /// </summary>
        protected List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> _inputEntities;
        public List<Object> UIData = null;
        private List<PrimitiveGeomNode> _nodePool;
        /// <summary>
        /// When given, this supplies the UID of the node created for entity i, so it needs an entry
        /// for every index that gets a new node.
        /// </summary>
        private List<string> _uidForGeometries;

        private bool _previewSelectable;
        private bool _useInputColours;
        private bool _useInputTransparency;
        private double _InputTransparency = 0.15;
        private bool _useCustomLineWeight;
        private double _CustomLineWeight = 2.0;


        /// <summary>
        /// Action for temporary preview geometry.
        /// </summary>
        /// <param name="tempGeometry">Temporary data of RFC project</param>
        /// <param name="entity_pool">List of entities to be added to temporary geometry</param>
        /// <param name="UI_objects">Additional UI structure objects that will be used to show forms and other visualisation in temporary geometry</param>
        /// <param name="preview_selectable">Whether the geometry is selectable in 3D view or not</param>
        public PreviewTemporaryGeometryAction(TemporaryGeometry tempGeometry, List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> entity_pool, List<PrimitiveGeomNode> node_pool,
            List<Object> UI_objects = null, bool preview_selectable = false, List<string> uidForGeometries = null, bool useInputColours = false, bool useInputTransparency = false, double inputTransparency = 0.15, bool useCustomLineWeight = false, double CustomLineWeight = 2.0) : base("Preview")
        {
            _temporaryGeometry = tempGeometry;
            _inputEntities = entity_pool;
            UIData = UI_objects;
            _nodePool = node_pool;
            _previewSelectable = preview_selectable;
            _uidForGeometries = uidForGeometries;
            _useInputColours = useInputColours;
            _useInputTransparency = useInputTransparency;
            _InputTransparency = inputTransparency;
            _useCustomLineWeight = useCustomLineWeight;
            _CustomLineWeight = CustomLineWeight;

            // UIData first holds the caller's list; when that list exists, it is replaced by a new
            // list of ObjectCopier.Clone results in the same order.
            if (UI_objects != null)
            {
                UIData = new List<object>();
                foreach (Object o in UI_objects)
                {
                    UIData.Add(ObjectCopier.Clone(o)); // clone the whole stuff so the real UIdata won't be modify, should be handled by binding but whatever
                }
            }
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public List<PrimitiveGeomNode> NodesPool { get { return _nodePool; } }

        /// <summary>
        /// The default factory builds plain PreviewGeometryNode instances; the setter ignores null,
        /// so Do always has a creator.
        /// </summary>
        private IPreviewGeometryNodeCreatable _previewNodeCreator = new DefaultPreviewGeometryNodeCreator();
        public IPreviewGeometryNodeCreatable PreviewNodeCreator
        {
            get { return _previewNodeCreator; }
            set
            {
                if (value != null)
                {
                    _previewNodeCreator = value;
                }
            }
        }

        public override bool Do()
        {
            var graph = _temporaryGeometry.PreviewManager.Graph;
            bool success = true;
            // If either list is null, nothing is touched and Do reports success.
            if (_inputEntities != null && _nodePool != null)
            {
                bool somethingChanges = false;
                for (int i = 0; i < _inputEntities.Count; i++)
                {
                    // On reuse, the pool node at the same index takes this entity's colour, name,
                    // clean entity, properties and a single label that replaces its old ones.
                    if (i < _nodePool.Count)
                    {
                        if (_nodePool[i] is PreviewGeometryNode pNode)
                        {
                            pNode.InputColour = _inputEntities[i].Item1.Color;
                        }
                        _nodePool[i].Name = _inputEntities[i].Item2;
                        _nodePool[i].setCleanEntity(_inputEntities[i].Item1, true, true);
                        _nodePool[i].updateOriginalEntityFromClean(false);
                        _nodePool[i].ApplyPropertyForAllStages(_inputEntities[i].Item3);
                        _nodePool[i].Labels.Clear();
                        _nodePool[i].Labels.Add(_inputEntities[i].Item4);
                        // Only a node that is not already shown is reconnected and added, and that
                        // counts as a change.
                        if (!_temporaryGeometry.CurrentPreviewList.Contains(_nodePool[i]))
                        {
                            somethingChanges = true;
                            _nodePool[i].ReconnectListeners();
                            _temporaryGeometry.CurrentPreviewList.Add(_nodePool[i]);
                        }
                    }
                    else
                    {
                        bool isDormant = true;
                        string role = CAD3DGraph.PREVIEW_ROLE;
                        // Non-selectable previews are dormant with PREVIEW_ROLE; selectable ones
                        // use PREVIEW_ROLE_SELECTABLE and stay active. isDormant also goes to the
                        // creator as initializeLater.
                        if (_previewSelectable)
                        {
                            role = CAD3DGraph.PREVIEW_ROLE_SELECTABLE;
                            isDormant = false;
                        }
                        _inputEntities[i].Item1.Visible = true;
                        var uid = _uidForGeometries != null ? _uidForGeometries[i] : System.Guid.NewGuid().ToString();
                        // The name returned here, not Item2 itself, becomes the node's name.
                        var name = graph.NodeNames.AddOrMakeUniqueName(uid, _inputEntities[i].Item2);
                        PreviewGeometryNode node = _previewNodeCreator.CreatePreviewGeometryNode(uid, name, _inputEntities[i].Item1, _inputEntities[i].Item4, graph, isDormant, _useInputColours, _useInputTransparency, _InputTransparency, _useCustomLineWeight, _CustomLineWeight);
                        node.Role = role;
                        node.ApplyPropertyForAllStages(_inputEntities[i].Item3);
                        bool good = node != null;
                        if (good)
                        {
                            node.IsDormant = isDormant;
                            somethingChanges = true;
                            // Appending while i equals the pool count keeps pool index and entity
                            // index aligned; for example, with 2 pooled nodes and 4 entities, the
                            // new nodes land at indices 2 and 3.
                            _temporaryGeometry.CurrentPreviewList.Add(node);
                            _nodePool.Add(node);
                        }
                        success &= good;
                    }
                }

                // For example, with 5 pooled nodes and 3 entities, nodes 3 and 4 are disconnected
                // and removed from the preview list but stay in the pool.
                for (int i = _inputEntities.Count; i < _nodePool.Count; i++)
                {
                    // Listeners are disconnected even for nodes already off the list. A later Do
                    // reconnects a node only when it re-adds it to the list.
                    _nodePool[i].DisconnectListeners();
                    if (_temporaryGeometry.CurrentPreviewList.Contains(_nodePool[i]))
                    {
                        _temporaryGeometry.CurrentPreviewList.Remove(_nodePool[i]);
                        somethingChanges = true;
                    }
                }

                // FinalizeCollection runs at most once per Do, and only if a node was added to or
                // removed from the preview list; refreshing reused nodes alone does not trigger
                // it.
                if (somethingChanges)
                {
                    _temporaryGeometry.CurrentPreviewList.FinalizeCollection();
                }
            }

            return success;
        }

        /// <summary>
        /// Undo re-applies the stored inputs through Do rather than reversing anything.
        /// </summary>
        public override bool Undo()
        {
            return Do();
        }


        /// <summary>
        /// This creator is used unless PreviewNodeCreator is set, and it forwards every argument to
        /// the labelled PreviewGeometryNode constructor.
        /// </summary>
        private class DefaultPreviewGeometryNodeCreator : IPreviewGeometryNodeCreatable
        {
            public PreviewGeometryNode CreatePreviewGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater, bool useInputColour, bool useInputTransparency, double inputTransparency, bool useCustomLineWeight, double customLineWeight)
            {
                return new PreviewGeometryNode(uid, name, cleanEnt, label, graph, initializeLater, useInputColour, useInputTransparency, inputTransparency, useCustomLineWeight, customLineWeight);
            }
        }
    }
}
