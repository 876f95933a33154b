// Stand-in for DevExpress.Xpf.Grid.DataViewBase (outside library not served by any registry):
// the view that shows the rows of a grid or tree list, here as a WPF data grid. A click on a
// column header goes to OnColumnHeaderClick (sorting by that column), a right click on it raises
// ShowGridMenu, a double click on a row runs RowDoubleClickCommand.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Grid
{
    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty RowDoubleClickCommandProperty = DependencyProperty.Register(
            nameof(RowDoubleClickCommand), typeof(ICommand), typeof(DataViewBase), new PropertyMetadata(null));

        static DataViewBase()
        {
            TemplateProperty.OverrideMetadata(typeof(DataViewBase), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><Border x:Name='PART_Host'/></ControlTemplate>")));
        }

        protected DataViewBase()
        {
            Presenter = new GridPresenter(this);
        }

        public DataControlBase DataControl { get; private set; }

        public ICommand RowDoubleClickCommand
        {
            get { return (ICommand)GetValue(RowDoubleClickCommandProperty); }
            set { SetValue(RowDoubleClickCommandProperty, value); }
        }

        public bool AllowEditing { get; set; } = true;

        public bool ShowIndicator { get; set; } = true;

        public event GridMenuEventHandler ShowGridMenu;

        internal GridPresenter Presenter { get; }

        /// <summary>Brings the row with the handle into sight.</summary>
        public void ScrollIntoView(int rowHandle)
        {
            ScrollIntoView(DataControl?.GetRow(rowHandle));
        }

        /// <summary>Brings the row into sight.</summary>
        public void ScrollIntoView(object row)
        {
            if (row != null && DataControl != null && DataControl.IsRowVisible(DataControl.FindRow(row)))
                Presenter.ScrollIntoView(row);
        }

        /// <summary>The default sorts the rows by the column.</summary>
        protected virtual void OnColumnHeaderClick(ColumnBase column, bool isShift, bool isCtrl)
        {
            DataControl?.SortBy(column);
        }

        internal void ColumnHeaderClick(ColumnBase column)
        {
            OnColumnHeaderClick(column, Keyboard.Modifiers.HasFlag(ModifierKeys.Shift), Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
        }

        internal void RaiseShowGridMenu(GridMenuEventArgs args)
        {
            ShowGridMenu?.Invoke(this, args);
        }

        internal void RowDoubleClick(object row)
        {
            var command = RowDoubleClickCommand;
            if (command != null && command.CanExecute(row))
                command.Execute(row);
        }

        /// <summary>Whether the node is shown; a tree list view asks its CustomNodeFilter handlers.</summary>
        internal virtual bool FilterNode(TreeListNode node, bool visible)
        {
            return visible;
        }

        internal virtual void Attach(DataControlBase dataControl)
        {
            DataControl = dataControl;
            Presenter.Attach(dataControl);
        }

        internal void OnRowsChanged()
        {
            Presenter.ShowRows();
        }

        internal void OnSelectionChanged()
        {
            Presenter.ShowSelection();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Host") is Border host)
            {
                if (Presenter.Parent is Border old)
                    old.Child = null;
                host.Child = Presenter;
            }
        }

        /// <summary>The row handle and column under the element (or nothing when it is outside the rows).</summary>
        internal void HitTest(DependencyObject element, out int rowHandle, out ColumnBase column, out bool inRow, out bool onHeader)
        {
            Presenter.HitTest(element, out rowHandle, out column, out inRow, out onHeader);
        }
    }
}
