/*
 * Wraps a grid row-filter event for one entity; setting IsFiltered true hides the row and marks
 * the grid event handled, so this visibility applies.
 */
using DevExpress.Xpf.Grid;

namespace LORRAVIA
{
    public class FilterEntityEventArgs
    {
        public EntityViewModel Entity { get; }

        private RowFilterEventArgs _originalArgs;
        public bool IsFiltered { set { _originalArgs.Visible = !value; _originalArgs.Handled = true; } }

        public FilterEntityEventArgs(RowFilterEventArgs originalArgs, EntityViewModel entity)
        {
            _originalArgs = originalArgs;
            Entity = entity;
        }
    }
}
