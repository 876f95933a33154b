/*
 * Extends a grid table view and a check box with click behaviour for a node grid whose
 * IsNodeSelected column drives selection. A left-button release on the view toggles the selection
 * of a clicked row, a whole group, or a shift-click range. It uses the remembered last clicked row
 * as the range anchor, and a plain click elsewhere in a row first clears the project's selection.
 * The header check box copies its new value into the visible cells of the columns tagged with its
 * name, using the view's list of visible cells.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using System.Windows;

namespace LORRAVIA
{
    public class DXMultipleActiveItemView : TableView
    {
        //Last row that was clicked on
        int lastClickedRow;

        public DXMultipleActiveItemView() : base()
        {
            // Uses the tunnelling preview event, which reaches the view before any bubbling
            // MouseLeftButtonUp handlers.
            PreviewMouseLeftButtonUp += customMouseUp;
        }

        private void customMouseUp(object sender, MouseButtonEventArgs e)
        {
            var vm = ((DataControlBase)DataControl).DataContext as VisibilityViewModel;
            //Exits this if statement if the OperatingMode is Assign Properties
            if (vm != null && vm.CADViewModel != null && vm.CADViewModel.CADProj != null && vm.CADViewModel.CADProj.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter != EntityLevel.HideModelNode)
            {
                var clickedView = e.Source as TableView;
                if (clickedView is not null)
                {
                    // Hit-tests the element actually under the pointer to learn whether a footer,
                    // a group row or a data row, and which column, was clicked.
                    var hi = clickedView.CalcHitInfo(e.OriginalSource as DependencyObject);

                    if (hi.HitTest == TableViewHitTest.Footer)
                    {
                        return;
                    }
                    // Group row click: every visible child is set to the opposite of the first
                    // child's current value, so a group whose first child is selected becomes
                    // unselected, and otherwise selected. If the first child is hidden,
                    // selectGroup stays false and the visible children are all set to true; if its
                    // cell value is not a bool, nothing changes.
                    if (hi.InRow && clickedView.Grid.IsGroupRowHandle(hi.RowHandle))
                    {
                        var selectCount = clickedView.Grid.GetChildRowCount(hi.RowHandle);
                        //Determines If Selection or Deselection will be
                        bool? selectGroup = false;
                        //Finds the column "IsNodeSelected"
                        GridColumn selectCol = clickedView.Grid.Columns.First(f => f.FieldName == "IsNodeSelected");
                        if (selectCol != null)
                        {
                            for (int i = 0; i < selectCount; i++)
                            {
                                //Gets the childRowHandle for each child of the Group Row
                                int childRowHandle = clickedView.Grid.GetChildRowHandle(hi.RowHandle, i);

                                //Check if IsNodeSelected is Visible. Prevents from selecting a node that is not visible.
                                if (clickedView.Grid.IsRowVisible(childRowHandle))
                                {
                                    //Checks the selection of the first node in the group.
                                    if (i == 0)
                                    {
                                        selectGroup = clickedView.Grid.GetCellValue(childRowHandle, selectCol) as bool?;
                                    }
                                    if (selectGroup is not null)
                                    {
                                        ((GridControl)DataControl).SetCellValue(childRowHandle, selectCol, !selectGroup);
                                    }
                                }
                            }
                            //Performs One operation per all of the children of the group.
                            return;
                        }
                    }
                    //if the click is in a row.
                    else if (hi.InRow)
                    {

                        GridColumn selectCol = clickedView.Grid.Columns.First(f => f.FieldName == "IsNodeSelected");

                        //set the value of the node to the flip of the current value.
                        if (hi.Column != null && hi.Column.FieldName == "IsNodeVisible")
                        {
                            // Clicks on the visibility column leave the selection untouched.
                            return;
                        }
                        if (selectCol is not null)
                        {
                            bool? isChecked = clickedView.Grid.GetCellValue(hi.RowHandle, selectCol) as bool?;
                            //To identify the second sweep of the mouse.
                            bool onSelectOrDilect = false;
                            //Shift or persistent click mode
                            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) &&
                                !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                // A plain click outside the IsNodeSelected column clears the whole
                                // selection first, so the click ends with only this row selected;
                                // clicks on the check column itself keep the rest of the
                                // selection.
                                if (hi.Column != selectCol)
                                {
                                    //clear the previous selection when another column is clicked without shift or ctrl.
                                    UnselectAllNodes(e.Source as TableView);
                                    onSelectOrDilect = true;
                                }
                            }


                            if (isChecked != null)
                            {
                                // Shift extends from the last clicked row up to, but not
                                // including, the clicked row, giving each row the opposite of the
                                // clicked row's old value; the clicked row is then set by the
                                // toggle below. Example: last row 2, clicked row 5, row 5
                                // unchecked: rows 2, 3 and 4 become checked, then row 5.
                                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                {
                                    //only set this node and the nodes between with this value.
                                    if (lastClickedRow >= 0 && clickedView.Grid.IsRowVisible(lastClickedRow))
                                    {
                                        if (lastClickedRow < hi.RowHandle)
                                        {
                                            //if shift click need to update all nodes in between.
                                            for (int i = lastClickedRow; i < hi.RowHandle; i++)
                                            {
                                                ((GridControl)DataControl).SetCellValue(i, selectCol, !isChecked);
                                            }
                                        }
                                        else
                                        {
                                            for (int i = lastClickedRow; i > hi.RowHandle; i--)
                                            {
                                                ((GridControl)DataControl).SetCellValue(i, selectCol, !isChecked);
                                            }
                                        }
                                    }
                                }

                                // When the click lands on the IsNodeSelected cell itself, this
                                // code does not write that cell.
                                if (hi.Column != null && hi.Column.FieldName == "IsNodeSelected")
                                {

                                }
                                else
                                {
                                    ((GridControl)DataControl).SetCellValue(hi.RowHandle, selectCol, !isChecked);
                                }
                                // After a clearing plain click on an already selected row, the
                                // toggle has just set it to false, so it is set back to true; an
                                // unselected row was already set to true by the toggle.
                                if (onSelectOrDilect && (bool)isChecked)
                                {
                                    ((GridControl)DataControl).SetCellValue(hi.RowHandle, selectCol, true);
                                }

                                // Stored as the anchor for the next shift-click; it is 0 until a
                                // row has been clicked.
                                lastClickedRow = hi.RowHandle;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unselect all of the nodes in the graph.
        /// </summary>
        /// <param name="view"></param>
        static void UnselectAllNodes(TableView view)
        {
            var vm = ((GridControl)((DataViewBase)view).DataControl).DataContext as VisibilityViewModel;
            if (vm is not null)
            {
                // Clears the selection in the project's display control rather than in the grid,
                // passing the view as the sender.
                vm.CADViewModel.CADProj.GeomGraph.GeometryDisplayControl.ClearSelection(view);
            }
        }
        public List<Object> GetVisibleCells()
        {
            List<Object> cells = new List<object>();
            var grid = (GridControl)DataControl;
            // Walks rows in visible order and maps each index to its row handle, so hidden rows
            // are skipped and cells come out row by row; with 3 visible rows and 2 visible columns
            // the list holds 6 cells.
            for (int rowIdx = 0; rowIdx < grid.VisibleRowCount; rowIdx++)
            {
                int rowHandle = grid.GetRowHandleByVisibleIndex(rowIdx);
                foreach (GridColumn column in grid.Columns.Where(c => c.Visible))
                {
                    var itemData = new GridCell(rowHandle, column);
                    cells.Add(itemData);
                }
            }
            return cells;
        }
    }
    public class DXCheckEditHeader : CheckEdit
    {
        public DXCheckEditHeader() : base() {
           EditValueChanging += customCheckEditChanging;
            
        }
        private void customCheckEditChanging(Object sender, EditValueChangingEventArgs e) {
            // Acts only when the header's DataContext is the grid itself; the grid's View must
            // then be a DXMultipleActiveItemView, or the cast throws.
            if (this.DataContext is GridControl)
            {
                foreach (var item in ((DXMultipleActiveItemView)((GridControl)this.DataContext).View).GetVisibleCells())
                {
                    var item1 = (GridCell)item;
                    int rowHandle = item1.RowHandle;
                    // A column is targeted by setting its Tag to this editor's Name; the new value
                    // is then written into that column for every visible row, so one header check
                    // box drives its whole column.
                    if ((item1.Column.Tag as String) == this.Name)
                    {
                        ((GridControl)this.DataContext).SetCellValue(rowHandle, item1.Column, e.NewValue);
                    }
                }
            }
        }
       
    }
}
