/*
 * Holds the preview state: an observable list of the nodes on show, a pool of nodes created for
 * preview, and a PreviewUndoRedoManager that keeps the undo history of preview actions.
 * AddToPreview appends nodes. SetPreview can clear first and then runs a
 * PreviewTemporaryGeometryAction or an action given by the caller. Either call can go through the
 * manager or just call Do. The private clear, reached from EndPreview, SetLoadForSelectedPreview
 * and SetPreview with clear_stack, disconnects listeners, empties both lists and drops the undo
 * and redo history. The pre- and post-action hooks are empty.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class TemporaryGeometry : IUndoRedoContainer
    {
        public TemporaryGeometry(CAD3DGraph graph)
        {
            CurrentPreviewList = new FinalizableObservableCollection<GeometryNode>();
            GeometryPool = new List<PrimitiveGeomNode>();
            // The manager is given this container, so the actions it runs work on these lists.
            PreviewManager = new PreviewUndoRedoManager(this, graph);
            IsNewNoLocation = true;
        }

        /// <summary>
        /// Removes only the first matching node, and only from the preview list, not from
        /// GeometryPool. An unknown uid does nothing. Passing false lets a caller remove several
        /// nodes and finalize once.
        /// </summary>
        public void RemoveItemFromPreviewList(string uid, bool finalizeCollection)
        {
            int index = -1;
            for (int i = 0; i < CurrentPreviewList.Count; i++)
            {
                if (CurrentPreviewList[i].UID == uid)
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                CurrentPreviewList[index].DisconnectListeners();
                CurrentPreviewList.RemoveAt(index);
                if (finalizeCollection)
                {
                    CurrentPreviewList.FinalizeCollection();
                }
            }
        }

        public bool ContainsNode(string uid)
        {
            foreach (var node in CurrentPreviewList)
            {
                if (node.UID == uid)
                {
                    return true;
                }
            }
            return false;
        }

        public FinalizableObservableCollection<GeometryNode> CurrentPreviewList { get; private set; }

        public List<PrimitiveGeomNode> GeometryPool { get; private set; }

        public string CleanActionID { get; set; }

        /// <summary>
        /// Exposes the same preview manager under the base type that IUndoRedoContainer requires.
        /// </summary>
        public UndoRedoManager UndoRedoManager
        {
            get { return PreviewManager; }
        }

        public PreviewUndoRedoManager PreviewManager { get; protected set; }

        public bool IsModified { get; set; }

        public bool IsNewNoLocation { get; set; }

        public void AddPreActions(UndoableAction action)
        {

        }

        public void DoPreActions(UndoableAction action)
        {

        }

        public void AddPostActions(UndoableAction action)
        {

        }

        public void DoPostActions(UndoableAction action)
        {

        }

        /// <summary>
        /// A null pool returns false before any action is made. With update_stack false, the
        /// action's Do runs directly and the manager never sees it.
        /// </summary>
        public bool AddToPreview(List<System.Tuple<Entity, string, PropertyData, LabelModel>> entity_pool, bool update_stack, List<object> UI_objects = null, bool preview_selectable = false, List<string> uidsForGeometry = null, bool useInputColours = false, bool useInputTransparency = false, double inputTransparency = 0.15, bool useCustomLineWeight = false, double CustomLineWeight = 2)
        {
            if (entity_pool == null)
            {
                return false;
            }
            UndoableAction action = new AddPreviewTemporaryGeometryAction(this, entity_pool, GeometryPool, UI_objects, preview_selectable, uidsForGeometry, useInputColours, useInputTransparency, inputTransparency, useCustomLineWeight, CustomLineWeight);
            if (update_stack)
            {
                return PreviewManager.DoAction(action);
            }
            else
            {
                return action.Do();
            }
        }

        /// <summary>
        /// Everything is cleared first, so the load action starts from empty lists and an empty
        /// history.
        /// </summary>
        public bool SetLoadForSelectedPreview(List<System.Tuple<Entity, string, PropertyData, LabelModel>> entity_pool)
        {
            clear();
            return new PreviewLoadForSelectedAction(this, entity_pool, GeometryPool).Do();
        }

        /// <summary>
        /// Forwards with the same defaults that the other overloads declare.
        /// </summary>
        public bool SetPreview(List<System.Tuple<Entity, string, PropertyData, LabelModel>> entity_pool, bool clear_stack, bool update_stack, out List<PrimitiveGeomNode> nodes)
        {
            return SetPreview(entity_pool, clear_stack, update_stack, out nodes, null, false, null, false, false, 0.15, false, 2);
        }
        public bool SetPreview(List<System.Tuple<Entity, string, PropertyData, LabelModel>> entity_pool, bool clear_stack = false, bool update_stack = true, List<object> UI_objects = null, bool preview_selectable = false, List<string> uidsForGeometry = null, bool useInputColours = false, bool useInputTransparency = false, double inputTransparency = 0.15, bool useCustomLineWeight = false, double CustomLineWeight = 2)
        {
            return SetPreview(entity_pool, clear_stack, update_stack, out List<PrimitiveGeomNode> nodes, UI_objects, preview_selectable, uidsForGeometry, useInputColours, useInputTransparency, inputTransparency, useCustomLineWeight, CustomLineWeight);
        }
        public bool SetPreview(List<System.Tuple<Entity, string, PropertyData, LabelModel>> entity_pool, bool clear_stack, bool update_stack, out List<PrimitiveGeomNode> nodes, List<object> UI_objects = null, bool preview_selectable = false, List<string> uidsForGeometry = null, bool useInputColours = false, bool useInputTransparency = false, double inputTransparency = 0.15, bool useCustomLineWeight = false, double CustomLineWeight = 2)
        {
            PreviewTemporaryGeometryAction previewAction = new PreviewTemporaryGeometryAction(this, entity_pool, GeometryPool, UI_objects, preview_selectable, uidsForGeometry, useInputColours, useInputTransparency, inputTransparency, useCustomLineWeight, CustomLineWeight);
            return SetPreview<PreviewTemporaryGeometryAction>(previewAction, clear_stack, update_stack, out nodes);
        }

        /// <summary>
        /// nodes is set only on success and is the action's NodesPool.
        /// </summary>
        public bool SetPreview<T>(T previewAction, bool clear_stack, bool update_stack, out List<PrimitiveGeomNode> nodes)
            where T : UndoableAction, INodesPoolForTemporaryGeometry
        {
            nodes = null;
            bool check = false;
            if (previewAction == null)
            {
                return check;
            }
            // Clearing runs before the action, so when the action does go through the manager, its
            // history starts from empty.
            if (clear_stack)
            {
                clear();
            }
            if (update_stack)
            {
                check = PreviewManager.DoAction(previewAction);
            }
            else
            {
                check = previewAction.Do();
            }
            if (check)
            {
                nodes = previewAction.NodesPool;
            }
            return check;
        }

        public void EndPreview()
        {
            clear();
        }

        #region Implementation details
        /// <summary>
        /// Does nothing when there is no manager. Listeners are disconnected before each list is
        /// emptied, and the preview collection is finalized so its observers see that it is empty.
        /// </summary>
        private void clear()
        {
            if (PreviewManager != null)
            {
                if (GeometryPool != null)
                {
                    foreach (var v in GeometryPool)
                    {
                        v.DisconnectListeners();
                    }
                    GeometryPool.Clear();
                }
                if (CurrentPreviewList != null)
                {
                    foreach (var v in CurrentPreviewList)
                    {
                        v.DisconnectListeners();
                    }
                    CurrentPreviewList.Clear();
                    CurrentPreviewList.FinalizeCollection();
                }
                PreviewManager.ClearRedo();
                PreviewManager.ClearUndo();
            }
        }

        #endregion
    }
}
