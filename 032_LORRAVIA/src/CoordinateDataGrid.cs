/*
 * Extends the WPF DataGrid to edit a list of points whose ItemsSource is an ObservableCollection
 * of NotifyingPoint3D. Three bool dependency properties hold per-axis enabled flags, and one
 * shared callback copies whichever flag changed onto the first point only. Ctrl+V and Ctrl+C are
 * handled here to move numbers between the clipboard and the selected cells. Column display index
 * 0 maps to X, 1 to Y, and any other index to Z.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using DevExpress.Xpf.Docking.Base;
using System;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using System.Windows;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// This is a WPF datagrid extension for editing lists of points.  It is bound to an
    /// ObservableCollection of NotifyingPoint3D objects.
    /// </summary>
    public class CoordinateDataGrid : DataGrid
    {
        public CoordinateDataGrid() : base()
        {
        }

        /// <summary>
        /// Returns null when ItemsSource is unset or is a different collection type, so callers
        /// must check it before indexing.
        /// </summary>
        public ObservableCollection<NotifyingPoint3D> Points
        {
            get
            {
                return this.ItemsSource as ObservableCollection<NotifyingPoint3D>;
            }
        }

        /// <summary>
        /// The X, Y and Z flags default to false and share OnEnabledChanged, which tells them apart
        /// by their registered names.
        /// </summary>
        public static readonly DependencyProperty IsXEnabledProperty =
            DependencyProperty.Register("IsXEnabled", typeof(bool), typeof(CoordinateDataGrid), new PropertyMetadata(false, new PropertyChangedCallback(OnEnabledChanged)));

        public bool IsXEnabled
        {
            get { return (bool)GetValue(IsXEnabledProperty); }
            set
            {
                SetValue(IsXEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty IsYEnabledProperty =
            DependencyProperty.Register("IsYEnabled", typeof(bool), typeof(CoordinateDataGrid), new PropertyMetadata(false, new PropertyChangedCallback(OnEnabledChanged)));

        public bool IsYEnabled
        {
            get { return (bool)GetValue(IsYEnabledProperty); }
            set
            {
                SetValue(IsYEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty IsZEnabledProperty =
            DependencyProperty.Register("IsZEnabled", typeof(bool), typeof(CoordinateDataGrid), new PropertyMetadata(false, new PropertyChangedCallback(OnEnabledChanged)));

        public bool IsZEnabled
        {
            get { return (bool)GetValue(IsZEnabledProperty); }
            set
            {
                SetValue(IsZEnabledProperty, value);
            }
        }

        /// <summary>
        /// Nothing happens when the sender is not this grid type, Points is null or the list is
        /// empty; otherwise only Points[0] receives the changed flag.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var v = sender as CoordinateDataGrid;

            if ((v != null) && (v.Points != null) && (v.Points.Count > 0))
            {
                if (args.Property.Name == "IsXEnabled")
                {
                    v.Points[0].IsXEnabled = v.IsXEnabled;
                }
                else if (args.Property.Name == "IsYEnabled")
                {
                    v.Points[0].IsYEnabled = v.IsYEnabled;
                }
                else if (args.Property.Name == "IsZEnabled")
                {
                    v.Points[0].IsZEnabled = v.IsZEnabled;
                }
            }
        }

        /// <summary>
        /// Each move of the current cell without Shift or Ctrl held empties SelectedCells, which
        /// the Ctrl+C and Ctrl+V handlers read.
        /// </summary>
        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            // The mask keeps only Shift and Ctrl, so with Alt alone held the result is zero and
            // the selection is cleared.
            if ((Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) == 0)
                this.SelectedCells.Clear();
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl is read from the live keyboard state, so either Ctrl key counts; with Ctrl
            // held, keys other than V and C still reach the base handler.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.V)
                {
                    // Only text is read; if the clipboard holds none, the method returns without
                    // calling the base handler.
                    string clipboardtext = Clipboard.GetData(DataFormats.Text) as String;
                    if (clipboardtext == null)
                        return;
                    // Only the first parsed row, data[0], is used; its fields are paired with
                    // SelectedCells by position, and the loop stops when either runs out.
                    List<string[]> data = LORRAVIADataGrid.parseClipboardData(clipboardtext);
                    // Pastes only when at least one cell is selected.
                    if ((data != null) && (data.Count > 0) && (this.SelectedCells.Count > 0))
                    {
                        // Example: data[0] = {"1.5", "abc", "3"} with the X and Y cells of one row
                        // selected sets X to 1.5 and leaves Y unchanged because "abc" fails to
                        // parse, while "3" has no cell and is dropped.
                        for (int index = 0; ((index < this.SelectedCells.Count) && (index < data[0].Length)); index++)
                        {
                            DataGridCellInfo selCell = this.SelectedCells[index];
                            string strvalue = data[0][index];
                            double dvalue;
                            NotifyingPoint3D pointvalue = selCell.Item as NotifyingPoint3D;
                            // TryParse uses the current culture, so the decimal separator must
                            // match it; cells whose row item is not a NotifyingPoint3D are
                            // skipped.
                            if ((pointvalue != null) && double.TryParse(strvalue, out dvalue))
                            {
                                // DisplayIndex is the column's visible position, so reordering
                                // columns changes which coordinate a cell writes.
                                if (selCell.Column.DisplayIndex == 0)
                                {
                                    pointvalue.X = dvalue;
                                }
                                else if (selCell.Column.DisplayIndex == 1)
                                {
                                    pointvalue.Y = dvalue;
                                }
                                else
                                {
                                    pointvalue.Z = dvalue;
                                }
                            }
                        }
                    }
                    return;
                }
                else if (e.Key == Key.C)
                {
                    // Each point cell adds its value and a tab in SelectedCells order, so the text
                    // ends with a tab; AppendFormat uses the current culture.
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < this.SelectedCells.Count; i++)
                    {
                        DataGridCellInfo selCell = this.SelectedCells[i];
                        NotifyingPoint3D pointvalue = selCell.Item as NotifyingPoint3D;
                        if (pointvalue != null)
                        {
                            if (selCell.Column.DisplayIndex == 0)
                            {
                                sb.AppendFormat("{0}\t", pointvalue.X);
                            }
                            else if (selCell.Column.DisplayIndex == 1)
                            {
                                sb.AppendFormat("{0}\t", pointvalue.Y);
                            }
                            else
                            {
                                sb.AppendFormat("{0}\t", pointvalue.Z);
                            }
                        }
                        // The clipboard is replaced after each cell, so after the last one it
                        // holds every value; with no selected cells it keeps its previous
                        // contents.
                        Clipboard.Clear();
                        Clipboard.SetText(sb.ToString());
                    }
                    return;
                }
            }
            base.OnPreviewKeyDown(e);
        }
    }

}
