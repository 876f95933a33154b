/*
 * Keeps a collection of 2D view models and passes its condensed change notifications on to
 * subscribers; the node-aware subclass also keeps node view models in step with the CAD nodes they
 * show. Node sources (a database or temporary geometry) are hooked up through their condensed
 * change and finalize events. Added nodes get a view from the factory passed to the constructor,
 * removed nodes lose all their views, and finalization forces the collection to notify. Two
 * dictionaries map each view model to its node and each node to its list of views, and the node
 * add and remove paths update both along with the collection.
 */
using System;
using System.Collections.Generic;
using RFCCollections;

namespace LORRAVIA;

public class CAD2DViewModelContainer
{
    /// <summary>
    /// Built with the same delay value that CAD2DDatabase defines for its collections.
    /// </summary>
    protected LORRAVIAObservableCollection<IRFC2DViewModel> _viewModels = new (CAD2DDatabase.DatabaseCollectionDelay);

    /// <summary>
    /// Handlers are attached straight to the inner collection's condensed event, so subscribers see
    /// its changes without a wrapper.
    /// </summary>
    public event NotifyCondensedCollectionChangedEventHandler ViewModelsCollectionChangedCondensed
    {
        add { _viewModels.CollectionChangedCondensed += value; }
        remove { _viewModels.CollectionChangedCondensed -= value; }
    }

    public virtual void AddViewModel(IRFC2DViewModel newViewModel)
    {
        _viewModels.Add(newViewModel);
    }

    public virtual void RemoveViewModel(IRFC2DViewModel viewModel)
    {
        // The view model is detached before it leaves the collection.
        viewModel.detach();
        _viewModels.Remove(viewModel);
    }
}

public class CAD2DNodeViewModelContainer : CAD2DViewModelContainer
{
    /// <summary>
    /// Invoked once per added node to build that node's default view.
    /// </summary>
    protected Func<CADNode, CAD2DNodeViewModel> _getDefaultNodeViewAction;

    /// <summary>
    /// Many views may show one node, but each view maps back to a single node, so the reverse map
    /// holds lists.
    /// </summary>
    protected Dictionary<CAD2DNodeViewModel, CADNode> _nodeViewModelToNode = new ();
    protected Dictionary<CADNode, List<CAD2DNodeViewModel>> _nodeToNodeViewModels = new ();

    public CAD2DNodeViewModelContainer(Func<CADNode, CAD2DNodeViewModel> getDefaultNodeViewAction) 
    {
        _getDefaultNodeViewAction = getDefaultNodeViewAction;
    }

    protected internal CAD2DNodeViewModelContainer() { }

    /// <summary>
    /// Subscribes first, then seeds views for the nodes the database already holds.
    /// </summary>
    public void AttachDatabase(CAD2DDatabase database)
    {
        database.NodeCollectionChangedCondensed += CurrentNodesChanged;
        database.NodeCollectionFinalized += NodeChangeFinalized;

        // For new databases, add all existing nodes as new ViewModels
        AddAllDatabaseNodesAsNewViewModels(database);
    }

    /// <summary>
    /// Only unsubscribes; views already created for the database's nodes stay in the container.
    /// </summary>
    public void DetachDatabase(CAD2DDatabase database)
    {
        database.NodeCollectionChangedCondensed -= CurrentNodesChanged;
        database.NodeCollectionFinalized -= NodeChangeFinalized;
    }

    /// <summary>
    /// Unlike AttachDatabase, existing nodes are not seeded here; only later additions produce
    /// views.
    /// </summary>
    public void AttachTemporaryGeometry(CAD2DTemporaryGeometry temporaryGeometry)
    {
        temporaryGeometry.NodeCollectionChangedCondensed += CurrentNodesChanged;
        temporaryGeometry.NodeCollectionFinalized += NodeChangeFinalized;
    }

    public void DetachTemporaryGeometry(CAD2DTemporaryGeometry temporaryGeometry)
    {
        temporaryGeometry.NodeCollectionChangedCondensed -= CurrentNodesChanged;
        temporaryGeometry.NodeCollectionFinalized -= NodeChangeFinalized;
    }

    /// <summary>
    /// Additions are handled before removals, so a node both added and removed in one batch gets a
    /// view and then loses it again.
    /// </summary>
    protected virtual void CurrentNodesChanged(object sender, CondensedCollectionChangedEventArgs args)
    {
        foreach (CADNode addedNode in args.AddedItems)
        {
            // Default behavior is that each node creates a view
            CAD2DNodeViewModel defaultNodeView = _getDefaultNodeViewAction.Invoke(addedNode);
            
            AddNodeViewModel(defaultNodeView);
        }

        foreach (CADNode removedNode in args.RemovedItems)
        {
            // Default behavior is to remove view for all nodes
            RemoveNode(removedNode);
        }
    }

    /// <summary>
    /// Forces the view collection to notify once the source reports that its node changes are
    /// final.
    /// </summary>
    protected virtual void NodeChangeFinalized(object sender)
    {
        _viewModels.ForceNotification();
    }

    public void AddAllDatabaseNodesAsNewViewModels(CAD2DDatabase database)
    {
        // For new databases, add all existing nodes as new ViewModels
        foreach (CADNode addedNode in database.GetAllNodes())
        {
            // Skips nodes that already have a view, so seeding twice does not duplicate them;
            // ContainsValue scans every entry of the map.
            if (_nodeViewModelToNode.ContainsValue(addedNode)) continue;

            // Default behavior is that each node creates a view
            CAD2DNodeViewModel defaultNodeView = _getDefaultNodeViewAction.Invoke(addedNode);
            
            AddNodeViewModel(defaultNodeView);
        }
    }

    /// <summary>
    /// Node views are routed through AddNodeViewModel so both dictionaries are updated; other view
    /// models only join the collection.
    /// </summary>
    public override void AddViewModel(IRFC2DViewModel newViewModel)
    {
        if (newViewModel is CAD2DNodeViewModel nodeView)
        {
            AddNodeViewModel(nodeView);
            return;
        }

        base.AddViewModel(newViewModel);
    }

    public void AddNodeViewModel(CAD2DNodeViewModel nodeView)
    {
        CADNode viewedNode = nodeView.Node;
            
        _viewModels.Add(nodeView);

        _nodeViewModelToNode[nodeView] = viewedNode;

        // The first view for a node creates its list; later views for the same node are appended.
        if (_nodeToNodeViewModels.ContainsKey(viewedNode))
        {
            _nodeToNodeViewModels[viewedNode].Add(nodeView);
        }
        else
        {
            _nodeToNodeViewModels[viewedNode] = new List<CAD2DNodeViewModel> { nodeView };
        }
    }

    /// <summary>
    /// Returns the stored list itself, or a fresh empty list when the node has no views.
    /// </summary>
    public List<CAD2DNodeViewModel> GetNodeViews(CADNode node)
    {
        if (_nodeToNodeViewModels.TryGetValue(node, out List<CAD2DNodeViewModel> views))
        {
            return views;
        }

        return new List<CAD2DNodeViewModel>();
    }

    public CADNode GetNode(CAD2DNodeViewModel nodeViewModel)
    {
        if (_nodeViewModelToNode.TryGetValue(nodeViewModel, out CADNode node))
        {
            return node;
        }

        return null;
    }

    public override void RemoveViewModel(IRFC2DViewModel viewModel)
    {
        // Node views skip the base path so that their dictionary entries are removed too.
        if (viewModel is CAD2DNodeViewModel nodeView)
        {
            viewModel.detach();
            RemoveNodeViewModel(nodeView);
            return;
        }

        base.RemoveViewModel(viewModel);
    }

    public void RemoveNodeViewModel(CAD2DNodeViewModel nodeViewModel)
    {
        nodeViewModel.detach();
        _viewModels.Remove(nodeViewModel);

        // Looks the list up by the view's Node property; the list stays in the map even when it
        // becomes empty.
        if (_nodeToNodeViewModels.TryGetValue(nodeViewModel.Node, out List<CAD2DNodeViewModel> views))
        {
            views.Remove(nodeViewModel);
        }

        _nodeViewModelToNode.Remove(nodeViewModel);
    }

    public void RemoveNode(CADNode node)
    {
        // Explicitly Remove VMs which are visualizing this node
        if (_nodeToNodeViewModels.TryGetValue(node, out List<CAD2DNodeViewModel> nodeViews))
        {
            // Iterates over a copy because RemoveNodeViewModel removes entries from this same
            // list.
            foreach (CAD2DNodeViewModel nodeView in new List<CAD2DNodeViewModel>(nodeViews))
            {
                RemoveNodeViewModel(nodeView);
            }

            // Drops the node's key, which RemoveNodeViewModel alone leaves in place.
            _nodeToNodeViewModels.Remove(node);
        }
    }

    public void InvalidateAllIntersectedViews()
    {
        foreach (var nodeToViews in _nodeToNodeViewModels)
        {
            // Only polyline nodes whose polyline is an Intersecting2DPolyline qualify; their
            // polyline entities are told to refresh their visualization.
            if (nodeToViews.Key is Polyline2DNode polylineNode && polylineNode.Polyline is Intersecting2DPolyline)
            {
                foreach (CAD2DNodeViewModel nodeViewModel in nodeToViews.Value)
                {
                    foreach (RFC2DEntity viewedEntity in nodeViewModel.ViewedEntities)
                    {
                        if (viewedEntity is LORRAVIA2DPolylineEntity polylineEntity)
                        {
                            polylineEntity.NotifyOfVisualizationChangeExternal();
                        }
                    }
                }
            }
        }
    }
}
