/*
 * Forwards change notifications for the "External" property to every registered handler, passing
 * the old and new values cast to GeometryNode, which gives null when a value is not a
 * GeometryNode. Handlers run in registration order, and an exception from one is shown in a
 * message box without stopping the rest.
 */
using System.Collections.Generic;
using System.Windows;
using LORRAVIA;

namespace BlockModel
{
    public class ExternalSetEventListener
    {
        private readonly IList<IExternalSetHandleable> _handlers = new List<IExternalSetHandleable>();

        /// <summary>
        /// A null handler is ignored, but the same handler can be added twice and will then be
        /// called twice.
        /// </summary>
        public void RegisterHandler(IExternalSetHandleable handler)
        {
            if (handler == null)
            {
                return;
            }

            _handlers.Add(handler);
        }

        public void OnExternalSet(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName != "External")
            {
                return;
            }

            foreach (var handler in _handlers)
            {
                try
                {
                    handler.HandleExternalSet(args.OldValue as GeometryNode, args.NewValue as GeometryNode);
                }
                catch (System.Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }
    }
}
