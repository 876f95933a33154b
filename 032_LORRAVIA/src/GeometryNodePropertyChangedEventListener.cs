/*
 * Three listener classes keep lists of registered handlers and pass each incoming change
 * notification to every handler in registration order. Null handlers are ignored and duplicates
 * are kept, so a handler registered twice is called twice. Node changes are filtered by sender
 * type and by a per-handler predicate, and exceptions are shown and swallowed. View changes pass
 * only the sender-type check. Material changes reject null arguments by throwing.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class GeometryNodePropertyChangedEventListener
    {
        public void RegisterHandler(IGeometryNodePropertyChangedHandleable handler)
        {
            if (handler != null)
            {
                _handlers.Add(handler);
            }
        }

        public void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            GeometryNode geomNode = sender as GeometryNode;
            if (geomNode == null)
                return;

            foreach (IGeometryNodePropertyChangedHandleable handler in _handlers)
            {
                // A handler that throws has its message shown, and the loop goes on to the next
                // handler.
                try 
                {
                    if (handler.IsGeometryNodePropertyChangeHandleable(geomNode, args))
                    {
                        handler.HandleGeometryNodePropertyChanged(geomNode, args);
                    }
                }
                catch (Exception e) 
                {
                    System.Windows.MessageBox.Show(e.Message);
                }
               
            }
        }

        private readonly IList<IGeometryNodePropertyChangedHandleable> _handlers = new List<IGeometryNodePropertyChangedHandleable>();



    }

    public class GeometryNodeViewPropertyChangedEventListener
    {
        public void RegisterHandler(IGeometryNodeViewPropertyChangedHandleable handler )
        {
            if(handler != null)
            {
                _handlers.Add(handler);
            }
        }

        public void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            GeometryNodeView geomNode = sender as GeometryNodeView;
            if (geomNode == null)
                return;

            foreach (IGeometryNodeViewPropertyChangedHandleable handler in _handlers)
            {
                // There is no try block here: an exception from one handler stops the remaining
                // handlers and propagates to the code that raised the event.
                handler.HandleGeometryNodeViewPropertyChanged( geomNode, args.PropertyName);
            }
        }

        private readonly IList<IGeometryNodeViewPropertyChangedHandleable> _handlers = new List<IGeometryNodeViewPropertyChangedHandleable>();
    }


    public class MaterialDefinitionChangedEventListener
    {
        public void RegisterHandler(IMaterialDefinitionChangedHandleable handler)
        {
            if(handler == null)
                return;

            _handlers.Add(handler);
        }

        public void OnMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp )
        {
            // All three arguments are required; any null throws before a handler is called.
            if (proj == null || newProp == null || oldProp == null)
                throw new ArgumentNullException("Null arguments.");

            foreach (IMaterialDefinitionChangedHandleable handler in _handlers)
            {
                handler.HandleMaterialDefinitionChanged(proj, newProp, oldProp );
            }

        }

        private IList<IMaterialDefinitionChangedHandleable> _handlers = new List<IMaterialDefinitionChangedHandleable>();



    }
}
