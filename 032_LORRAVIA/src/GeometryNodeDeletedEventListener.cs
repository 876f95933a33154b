/*
 * Forwards node deletions to two separate handler lists, one for single nodes and one for batches.
 * Each list is filled by its own register method, which ignores null, and handlers run in
 * registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class GeometryNodeDeletedEventListener
    {
        readonly IList<INodeDeletedHandleable> _handlers = new List<INodeDeletedHandleable>();
        readonly IList<INodesDeletedHandleable> _multiNodesHandlers =
            new List<INodesDeletedHandleable>();

        public GeometryNodeDeletedEventListener()
        {
        }

        public void RegisterNodeDeletedHandler(INodeDeletedHandleable handler)
        {
            if (handler == null)
            {
                return;
            }
            _handlers.Add(handler);
        }

        public void RegisterNodesDeletedHandler(INodesDeletedHandleable handler)
        {
            if (handler == null)
            {
                return;
            }
            _multiNodesHandlers.Add(handler);
        }

        /// <summary>
        /// Throws when graph or node is null. An exception from a handler stops the loop and
        /// reaches the caller.
        /// </summary>
        public void OnGeometryNodeDeleted(CAD3DGraph graph, GeometryNode node)
        {
            if (graph == null || node == null)
            {
                throw new ArgumentNullException(@"Null arguments.");
            }

            foreach (INodeDeletedHandleable handle in _handlers)
            {
                handle.HandleNodeDeleted(graph, node);
            }
        }

        public void OnGeometryNodesDeleted(CAD3DGraph graph, IList<GeometryNode> nodes)
        {
            // An empty list also throws ArgumentNullException, even though no argument is null.
            if (graph == null || nodes == null || !nodes.Any())
            {
                throw new ArgumentNullException(@"Null arguments.");
            }

            foreach (INodesDeletedHandleable handle in _multiNodesHandlers)
            {
                // An exception from a handler is shown in a message box, and the loop goes on to
                // the next handler.
                try
                {
                    handle.HandleNodesDeleted(graph, nodes);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
