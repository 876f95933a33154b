/*
 * Builds preview nodes from a list of entity tuples and appends them, as one undoable step, to the
 * temporary geometry's current preview list and to a node pool shared with the caller. The
 * constructor only stores inputs and settings, replacing any UI objects with clones. Do creates
 * one node per tuple and records each one in _addedNodes. Undo uses that record to disconnect and
 * remove exactly those nodes from both lists, leaving nodes added by other actions in place. The
 * preview collection is finalized once per batch, not once per node.
 */
using System;
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Adds preview nodes without clearing the existing ones. Undo removes the nodes Do added
    /// from the preview list and the pool.
    /// </summary>
    public class AddPreviewTemporaryGeometryAction : UndoableAction
    {
        #region Private fields

        //baggage for undo/redo
        TemporaryGeometry _temporaryGeometry;
        /// <summary>
        /// Holds only the nodes created by Do since the last Undo; Undo removes these from the
        /// shared lists and then empties this list.
        /// </summary>
        List<PrimitiveGeomNode> _addedNodes = new List<PrimitiveGeomNode>();

        //input data and setups
        List<System.Tuple<Entity, string, PropertyData, LabelModel>> _inputEntities;
        /// <summary>
        /// Set to the caller's list and then, when that list is not null, replaced by a new list of
        /// clones in the constructor.
        /// </summary>
        public List<object> UIData;
        /// <summary>
        /// This is the caller's list itself, not a copy, so Do and Undo add to it and remove from
        /// it in place.
        /// </summary>
        List<PrimitiveGeomNode> _nodePool;
        /// <summary>
        /// When given, it is read by the same index as _inputEntities, so it needs at least as many
        /// entries as there are tuples.
        /// </summary>
        List<string> _uidForGeometries;
        bool _previewSelectable;
        bool _useInputColours;
        bool _useInputTransparency;
        double _InputTransparency = 0.15;
        bool _useCustomLineWeight;
        double _CustomLineWeight = 2;
        #endregion

        public AddPreviewTemporaryGeometryAction(TemporaryGeometry tempGeometry, List<System.Tuple<Entity, string, PropertyData, LabelModel>> entity_pool, List<PrimitiveGeomNode> node_pool, List<object> UI_objects = null, bool preview_selectable = false, List<string> uidForGeometries = null, bool useInputColours = false, bool useInputTransparency = false, double inputTransparency = 0.15, bool useCustomLineWeight = false, double CustomLineWeight = 2)
            : base("Preview")
        {
            _temporaryGeometry = tempGeometry;

            // redoables and undoables
            _inputEntities = entity_pool;
            UIData = UI_objects;

            //pools for temporary nodes
            _nodePool = node_pool;

            _previewSelectable = preview_selectable;
            _uidForGeometries = uidForGeometries;

            _useInputColours = useInputColours;
            _useInputTransparency = useInputTransparency;
            _InputTransparency = inputTransparency;

            _useCustomLineWeight = useCustomLineWeight;
            _CustomLineWeight = CustomLineWeight;

            // Each object is cloned through EntityOperators.ObjectCopier, so UIData no longer
            // shares the caller's list.
            if (UI_objects != null)
            {
                UIData = new List<object>();
                foreach (var v in UI_objects)
                {
                    UIData.Add(EntityOperators.ObjectCopier.Clone<object>(v));
                }
            }
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            var graph = this._temporaryGeometry.PreviewManager.Graph;
            bool check = true;
            // If either list is null, nothing is added and Do still returns true.
            if (_inputEntities != null && _nodePool != null)
            {
                bool hasNodes = false;
                for (int i = 0; i < _inputEntities.Count; i++)
                {
                    bool selectable = true;
                    string preview_role_desired = CAD3DGraph.PREVIEW_ROLE;
                    // A selectable preview gets the selectable role but is built with selectable
                    // false and is not dormant; otherwise the node is built with selectable true
                    // and marked dormant.
                    if (_previewSelectable)
                    {
                        preview_role_desired = CAD3DGraph.PREVIEW_ROLE_SELECTABLE;
                        selectable = false;
                    }
                    _inputEntities[i].Item1.Visible = true;
                    // Given uids are used in order; without them each node gets a fresh GUID, so
                    // running Do again after Undo gives new ids.
                    var new_uid = _uidForGeometries != null ? _uidForGeometries[i] : Guid.NewGuid().ToString();
                    // Item2 is the wanted name; the graph's name registry keys it by the new uid
                    // and changes it if it is already taken.
                    var madeunique_name = graph.NodeNames.AddOrMakeUniqueName(new_uid, _inputEntities[i].Item2);
                    var node = new PreviewGeometryNode(new_uid, madeunique_name, _inputEntities[i].Item1, _inputEntities[i].Item4, graph, selectable, _useInputColours, _useInputTransparency, _InputTransparency, _useCustomLineWeight, _CustomLineWeight);
                    node.Role = preview_role_desired;
                    node.ApplyPropertyForAllStages(_inputEntities[i].Item3);
                    bool added = node != null;
                    if (added)
                    {
                        node.IsDormant = selectable;
                        hasNodes = true;
                        _temporaryGeometry.CurrentPreviewList.Add(node);
                        _nodePool.Add(node);
                        _addedNodes.Add(node);
                    }
                    check = check && added;
                }
                // Finalizing once after the loop, and only when something was added, avoids a
                // separate collection update for each node.
                if (hasNodes)
                {
                    _temporaryGeometry.CurrentPreviewList.FinalizeCollection();
                }
            }
            return check;
        }

        public override bool Undo()
        {
            foreach (var node in _addedNodes)
            {
                // Listeners are disconnected before the node leaves both lists; each removal is by
                // reference.
                node.DisconnectListeners();
                _temporaryGeometry.CurrentPreviewList.Remove(node);
                _nodePool.Remove(node);
            }
            // Finalize only if nodes were actually removed; Undo returns true even when there was
            // nothing to undo.
            if (_addedNodes.Count > 0)
            {
                _temporaryGeometry.CurrentPreviewList.FinalizeCollection();
            }
            _addedNodes.Clear();
            return true;
        }
    }
}
