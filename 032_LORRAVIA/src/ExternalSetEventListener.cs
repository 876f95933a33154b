/*
 * Passes each change of the "External" property on to every registered handler, in the order they
 * were added. The old and new values go to the handlers as GeometryNode. An exception from one
 * handler is shown in a message box and the remaining handlers still run.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public class ExternalSetEventListener
    {
        public void RegisterHandler(IExternalSetHandleable handler)
        {
            // A null handler is ignored, so the loop in OnExternalSet never has to check for null.
            if (handler == null) return;

            _handlers.Add(handler);
        }

        public void OnExternalSet(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName != "External") return;

            foreach (var handler in _handlers)
            {
                try
                {
                    // An old or new value that is not a GeometryNode reaches the handler as null.
                    handler.HandleExternalSet(args.OldValue as GeometryNode, args.NewValue as GeometryNode);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private readonly IList<IExternalSetHandleable> _handlers = new List<IExternalSetHandleable>();
    }
}
