/*
 * Passes a node's property assignment change, with the new and old property, to every registered
 * handler in order; null handlers are ignored at registration.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class GeometryNodePropertyAssignmentChangedListener
    {
        public void RegisterHandler(INodePropertyAssignmentChangedHandleable handler)
        {
            if (handler == null)
                return;
            _handlers.Add(handler);
        }

        public void OnPropertyAssignmentChanged(ICAD3DProject proj, GeometryNode target,
            PropertyData newProp, PropertyData oldProp)
        {
            // target is not checked, so handlers may receive a null node. A null proj, newProp or
            // oldProp throws before any handler runs.
            if (proj == null || newProp == null || oldProp == null)
                throw new ArgumentNullException("proj, newProp or oldProp");

            foreach (INodePropertyAssignmentChangedHandleable handle in _handlers)
                handle.HandlePropertyChanged(proj, target, newProp, oldProp);
        }

        private IList<INodePropertyAssignmentChangedHandleable> _handlers =
            new List<INodePropertyAssignmentChangedHandleable>();
    }
}
