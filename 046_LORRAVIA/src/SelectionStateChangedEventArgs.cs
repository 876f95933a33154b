/*
 * Event data for a selection change, carrying the model whose selection changed and an untyped
 * context object.
 */
using System;

namespace LORRAVIA
{
    public class SelectionStateChangedEventArgs : EventArgs
    {
        public SelectionStateChangedEventArgs(ISelectableModel selectableModel, object selectionChangedContext)
        {
            this.SelectableModel = selectableModel;
            this.SelectionChangedContext = selectionChangedContext;
        }
        public ISelectableModel SelectableModel { get; }
        public object SelectionChangedContext { get; }
    }
}
