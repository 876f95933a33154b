/*
 * Builds a CSV-import input panel around a delimiter selector (DataDelimiterBox), a start value
 * box (StartIntBox) and a growing set of numeric spin edits, one per column index to pick. The
 * constructor sets the data context and wires the two fixed editors to caller handlers, or to
 * placeholder handlers when none are given. Callers then add labelled spin edits with
 * AddSpinEditControl, which fills three stacked panels in turn. SafeSpinEditClear removes every
 * spin edit and label, and Unsubscriber only detaches handlers. Both must receive the same handler
 * instances that were attached earlier, or nothing is detached.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for CSVParserControl.xaml
    /// </summary>
    public partial class CSVParserControl : UserControl
    {
        /// <summary>
        /// Per-panel child limit. Each spin edit brings a label with it, so a panel holds four
        /// label/box pairs before the next panel is used.
        /// </summary>
        private const int MAX_CHILDREN = 8;

        // This UserControl is used to take user inputs for CSVParsing.
        // DataDelimiter accepts a char and StartInt accepts an int.
        // Beisdes that we also have a variable number of SpinEdits that
        // userinput for setting the column indices.
        // These are dynamically added and removed from the UI.

        public CSVParserControl(System.Object datacontext, SelectionChangedEventHandler ComboBoxSelectionEventHandler = null, EditValueChangedEventHandler editValueChangedEventHandler = null, bool IsEditMode = false)
        {
            InitializeComponent();
            // Grid lines appear only in edit mode, as a layout aid.
            MainGrid.ShowGridLines = IsEditMode;
            DataContext = datacontext;

            // A caller handler replaces the placeholder entirely; exactly one of the two is
            // subscribed, and Unsubscriber relies on receiving the same argument to remove the
            // right one.
            if (ComboBoxSelectionEventHandler != null)
            {
                DataDelimiterBox.SelectionChanged += ComboBoxSelectionEventHandler;
            }
            else
            {
                DataDelimiterBox.SelectionChanged += DataDelimiterBox_SelectionChanged;
            }

            if (editValueChangedEventHandler != null)
            {
                StartIntBox.EditValueChanged += editValueChangedEventHandler;
            }
            else
            {
                StartIntBox.EditValueChanged += StartIntBox_EditValueChanged;
            }
        }
        /// <summary>
        /// Placeholder that only warns the user, so a missing handler shows up at run time instead
        /// of failing silently.
        /// </summary>
        private void DataDelimiterBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MessageBox.Show("Combo Box Selection Changed Not Implemented Please assign a binding");
        }

        private void StartIntBox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            MessageBox.Show("Edit Value Box Not Implemented Please assign a Binding");
        }

        /// <summary>
        /// Adds a right-aligned label and a spin edit limited to [1, max_val] that starts at value,
        /// and subscribes XthIntBoxValueChanged to it. The caller keeps the returned control and
        /// must later pass the same handler to SafeSpinEditClear or Unsubscriber.
        /// </summary>
        public LORRAVIASpinEdit AddSpinEditControl(string name, int max_val, int value, EditValueChangedEventHandler XthIntBoxValueChanged)
        {
            int minValue = 1; // This is currently Hardcoded because the value is same in every use case we will need.
            // A simple edit option exists to change this value.
            string labelText = name;

            var labelBlock = new TextBlock();
            labelBlock.Text = labelText;
            // NaN width lets the label size itself to its text.
            labelBlock.Width = double.NaN;
            labelBlock.TextAlignment = TextAlignment.Right;
            labelBlock.VerticalAlignment = VerticalAlignment.Center;
            labelBlock.Margin = new Thickness(10, 2, 2, 2);

            // The label is placed before its spin edit exists, so the test uses MAX_CHILDREN - 1.
            // With 8, a panel holding 6 children still takes the label (6 < 7), and the spin edit
            // test after it sees 7 < 8, so the pair stays together. The ninth child goes to the
            // next panel. ColumnDefinitionStackPanel2 has no limit and takes every pair beyond the
            // first two full panels.
            if (((ColumnDefinitionStackPanel.Children.Count >= MAX_CHILDREN - 1) && (ColumnDefinitionStackPanel1.Children.Count >= MAX_CHILDREN - 1)))
            {
                ColumnDefinitionStackPanel2.Children.Add(labelBlock);
            }
            else if ((ColumnDefinitionStackPanel.Children.Count >= MAX_CHILDREN - 1) && (ColumnDefinitionStackPanel1.Children.Count < MAX_CHILDREN - 1))
            {
                ColumnDefinitionStackPanel1.Children.Add(labelBlock);
            }
            else
            {
                ColumnDefinitionStackPanel.Children.Add(labelBlock);
            }


            var XthIntBox = new LORRAVIASpinEdit();
            XthIntBox.MinWidth = 80;
            XthIntBox.MaxWidth = 80;
            XthIntBox.Width = 80;
            XthIntBox.Margin = new Thickness(2, 2, 2, 2);
            XthIntBox.MinValue = minValue;
            XthIntBox.MaxValue = max_val;
            XthIntBox.Value = value;
            XthIntBox.EditValueChanged += XthIntBoxValueChanged;

            // Uses the full limit because the label was just added. For example, the first panel
            // now holds 8 after a label went to ColumnDefinitionStackPanel1, whose count of 1 is
            // below 8, so the spin edit joins its label there.
            if ((ColumnDefinitionStackPanel.Children.Count >= MAX_CHILDREN) && (ColumnDefinitionStackPanel1.Children.Count >= MAX_CHILDREN))
            {
                ColumnDefinitionStackPanel2.Children.Add(XthIntBox);
            }
            else if ((ColumnDefinitionStackPanel.Children.Count >= MAX_CHILDREN) && (ColumnDefinitionStackPanel1.Children.Count < MAX_CHILDREN))
            {
                ColumnDefinitionStackPanel1.Children.Add(XthIntBox);
            }
            else
            {
                ColumnDefinitionStackPanel.Children.Add(XthIntBox);
            }

            // The returned control lets the caller read or preset its value later without
            // searching the panels.
            return XthIntBox;
        }

        /// <summary>
        /// Detaches the given handler from every spin edit in all three panels before emptying
        /// them, so the discarded controls no longer reference it. Labels are cleared too; the
        /// fixed delimiter and start boxes are untouched.
        /// </summary>
        public void SafeSpinEditClear(EditValueChangedEventHandler XthIntBoxValueChanged)
        {
            foreach (var child in ColumnDefinitionStackPanel.Children)
            {
                if (child is LORRAVIASpinEdit)
                {
                    (child as LORRAVIASpinEdit).EditValueChanged -= XthIntBoxValueChanged;
                }
            }
            // The panel is cleared after the loop, because clearing it while it is being
            // enumerated would invalidate the enumeration.
            ColumnDefinitionStackPanel.Children.Clear();

            foreach (var child in ColumnDefinitionStackPanel1.Children)
            {
                if (child is LORRAVIASpinEdit)
                {
                    (child as LORRAVIASpinEdit).EditValueChanged -= XthIntBoxValueChanged;
                }
            }
            ColumnDefinitionStackPanel1.Children.Clear();

            foreach (var child in ColumnDefinitionStackPanel2.Children)
            {
                if (child is LORRAVIASpinEdit)
                {
                    (child as LORRAVIASpinEdit).EditValueChanged -= XthIntBoxValueChanged;
                }
            }
            ColumnDefinitionStackPanel2.Children.Clear();
        }

        /// <summary>
        /// Detaches handlers without removing any controls: the shared spin edit handler from every
        /// spin edit, plus the delimiter and start-box handlers. Pass the same optional handlers
        /// given to the constructor, because a null argument removes the placeholder instead.
        /// </summary>
        public void Unsubscriber(EditValueChangedEventHandler XthIntBoxValueChanged, SelectionChangedEventHandler ComboBoxSelectionEventHandler = null, EditValueChangedEventHandler editValueChangedEventHandler = null)
        {
            foreach (var child in ColumnDefinitionStackPanel.Children)
            {
                if (child is LORRAVIASpinEdit)
                {
                    (child as LORRAVIASpinEdit).EditValueChanged -= XthIntBoxValueChanged;
                }
            }

            foreach (var child in ColumnDefinitionStackPanel1.Children)
            {
                if (child is LORRAVIASpinEdit)
                {
                    (child as LORRAVIASpinEdit).EditValueChanged -= XthIntBoxValueChanged;
                }
            }

            foreach (var child in ColumnDefinitionStackPanel2.Children)
            {
                if (child is LORRAVIASpinEdit)
                {
                    (child as LORRAVIASpinEdit).EditValueChanged -= XthIntBoxValueChanged;
                }
            }

            // This mirrors the constructor's choice, so a null argument here matches a null
            // argument there.
            if (ComboBoxSelectionEventHandler != null)
            {
                DataDelimiterBox.SelectionChanged -= ComboBoxSelectionEventHandler;
            }
            else
            {
                DataDelimiterBox.SelectionChanged -= DataDelimiterBox_SelectionChanged;
            }

            if (editValueChangedEventHandler != null)
            {
                StartIntBox.EditValueChanged -= editValueChangedEventHandler;
            }
            else
            {
                StartIntBox.EditValueChanged -= StartIntBox_EditValueChanged;
            }
        }
    }
}
