/*
 * Lets the user edit or create a colour table, either interpolated between a minimum and a maximum
 * colour or built from a hand-picked list of custom colours. The constructor stores the table and
 * the shared format list, and setup then copies the table's state into the controls. The handlers
 * keep ColourList and the table's SelectedCustomColours aligned by index and refresh the list box
 * binding after each change. Okay rewrites the table's colour list from the chosen source and, for
 * a new table, appends it to the format list, once ValidateParameters has checked the colour count
 * and the name. ColourToBrushConverter turns Color values into brushes for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Xpf.Editors;
using LORRAVIA.UserInterface;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;



namespace LORRAVIA
{
    /// <summary>
    /// Convert a Color to the corresponding BRUSH
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Wraps a Color in a SolidColorBrush; any other value, null included, yields null, so the
        /// binding gets no brush.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                return new SolidColorBrush(color);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the Color-to-brush direction is supported, so the converter works in one-way
            // bindings only.
            throw new NotImplementedException();
        }

        #endregion
    }


    public partial class AutoFormatWindow : ModelessWindow
    {
        /// <summary>
        /// Position in the derived-colour sequence passed to getDefaultPropertyColor; it is
        /// post-incremented after each use and reset to 0 when the picker changes while no entry is
        /// selected.
        /// </summary>
        private int _currentCustomColourIndex = 1;
        /// <summary>
        /// Offset that Okay adds when it numbers a new custom table.
        /// </summary>
        private int _startingCustomIndex = 100;
        /// <summary>
        /// One-element palette whose only entry is overwritten before each getDefaultPropertyColor
        /// call; readonly fixes the array reference, not its content.
        /// </summary>
        private readonly Color[] _DEFAULT_COLOURS = {Color.FromArgb(255, 151, 50, 215) };


        #region Access Methods

        public IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get { return _DEFAULT_COLOURS; }
        }
        /// <summary>
        /// Working copy of the custom colours; its entries stay aligned by index with the table's
        /// SelectedCustomColours.
        /// </summary>
        private ObservableCollection<Color> ColourList { get; set; }

        private ObservableCollection<Color> _colourListDisplayed;

        /// <summary>
        /// The same as ColourList, except, the Display collection is rebuilt each time it is read
        /// </summary>
        public ObservableCollection<Color> ColourListDisplayed
        {
            // Refills the same collection instance from ColourList on every read, so refreshing a
            // binding target that reads this property shows the current list; Okay uses whatever
            // the last read put here.
            get
            {
                _colourListDisplayed.Clear();

                foreach (Color color in ColourList)
                {
                    _colourListDisplayed.Add(color);

                }
                return _colourListDisplayed;
            }
            private set
            {
                _colourListDisplayed = value;
            }
        }



        private ObservableCollection<ColourTable> _formatList;
        public ObservableCollection<ColourTable> FormatList
        {
            get
            {
                return _formatList;
            }
            private set
            {
                _formatList = value;
            }
        }

        
       

        private ColourTable _colourTable;
        public ColourTable ColourTable
        {
            get
            {
                return _colourTable;
            }
            set
            {
                _colourTable =  value;
            }
        }

        /// <summary>
        /// True when the dialog creates a table that Okay appends to the format list, false when an
        /// existing table is edited.
        /// </summary>
        private bool _newTable { get; set; }



        #endregion


        #region Inherited
        public AutoFormatWindow(Window parent, ColourTable table, ObservableCollection<ColourTable> AutoFormatList, bool newFormat)
            : base(parent, true)
        {
            // DataContext and the fields are set before InitializeComponent so that bindings find
            // them when the XAML loads; setup runs afterwards because it writes to the named
            // controls.
            DataContext = this;
            _colourTable = table;
            _colourTable.IsCustomColourTable = true;
            _colourListDisplayed = new ObservableCollection<Color>();
            ColourList = new ObservableCollection<Color>();
            // Gives the table a fresh collection holding the same colours, so later adds and
            // removes change this new instance and not the one the table held before the dialog
            // opened.
            _colourTable.SelectedCustomColours = new ObservableCollection<Color>(table.SelectedCustomColours);
                   
            _formatList = AutoFormatList;
            _newTable = newFormat;

            InitializeComponent();
            setup();
        }


        #endregion



        private void setup()
        {
            // A Custom source copies the saved colours into ColourList; any other source leaves it
            // empty at this point.
            switch (_colourTable.ColourSource)
            {
                case ColourTable.ColourTableSource.Interpolation:
                    interpolateRadioButton.IsChecked = true;
                    break;
                case ColourTable.ColourTableSource.Custom:
                    customRadioButton.IsChecked = true;
                    foreach (Color color in _colourTable.SelectedCustomColours)
                    {
                        ColourList.Add(color);
                    }
                    break;
            }
            minColourBox.Color = _colourTable.MinColour;
            maxColourBox.Color = _colourTable.MaxColour;

            // Covers the interpolation case, so the saved custom list is shown whichever source is
            // chosen.
            if (ColourList.Count() == 0 && _colourTable.SelectedCustomColours.Count() != 0)
            {
                foreach (Color color in _colourTable.SelectedCustomColours)
                {
                    ColourList.Add(color);
                }
            }

            colourListBox.GetBindingExpression(ListBox.ItemsSourceProperty).UpdateTarget();

            // Select proper method on combobox
            interpolationMethodComboBox.SelectedItem = EnumViewConverter.GetEnumDescription(_colourTable.Interpolation);

            // Seeds the picker with a colour derived from the last saved entry at index 1, which
            // moves the index to 2 for the next add.
            if (_colourTable.SelectedCustomColours.Count() != 0)
            {
                _DEFAULT_COLOURS[0] = _colourTable.SelectedCustomColours.Last();
                Color nextColour =  PropertyList.getDefaultPropertyColor(_currentCustomColourIndex++, // index will increment each time a new default colour it grabbed
                        DEFAULT_COLOURS, ColourTable.BLEND_MAX_FACTOR, ColourTable.BLEND_STEP_SIZE);
                customColourPick.Color = nextColour;
            }

            // Number appended to a new table's name: with 5 tables in the list and 3 built-in
            // kinds, it is 5 - 3 + 1 = 3.
            int autoFormattingToolsCount = FormatList.Count() - EnumUtil<ColourTable.BuiltInTable>.Count + 1;

            if (_newTable)
            {
                // Strips a trailing number separated by spaces or tabs before appending the new
                // one, so "Heat 2" becomes "Heat 3" and not "Heat 2 3".
                Regex r = new Regex(@"[ \t]+\d+$");
                string cleanName = r.Replace(_colourTable.Name, String.Empty);

                newColourTableName.Text = cleanName + " " + autoFormattingToolsCount;

                _colourTable.Name = newColourTableName.Text;
            }
            else
            {
                newColourTableName.Text = _colourTable.Name;
            }


        }

        #region UI Handlers

        /// <summary>
        /// Invoked when either custom or interpolation radio buttons are clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnAutoFormatClick(object sender, RoutedEventArgs e)
        {

            if (sender == interpolateRadioButton)
            {
                this.ColourTable.ColourSource = ColourTable.ColourTableSource.Interpolation;

            }
            else if (sender == customRadioButton)
            {
                this.ColourTable.ColourSource = ColourTable.ColourTableSource.Custom;
            }

        }

        /// <summary>
        /// Invoked when a new interpolating method is selected.
        /// Stores the selected method on the colour table.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnSelectedInterpolationChanged(object sender, SelectionChangedEventArgs args)
        {

            // Maps the displayed description back to its enum value by comparing it against each
            // value's description; the first match wins, and no match leaves Interpolation
            // unchanged.
            string selectedInterpolationMethod = (string) interpolationMethodComboBox.SelectedItem;
            foreach (ColourTable.InterpolationType value  in Enum.GetValues(typeof(ColourTable.InterpolationType)))
            {
                if (selectedInterpolationMethod.Equals(EnumViewConverter.GetEnumDescription(value)))
                {
                    this.ColourTable.Interpolation = value;
                    return;
                }
            }
        }

        /// <summary>
        /// When ever a new item in the custom colour box is selected, 
        /// show its colour in the custom colour picker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnSelectedExistingColourClick(object sender, SelectionChangedEventArgs args)
        {
            // SelectedIndex is -1 when nothing is selected, and in that case the picker keeps its
            // colour.
            int index = colourListBox.SelectedIndex;

            if (index != -1)
            {
                customColourPick.Color = ColourList[index];
            }
            colourListBox.SelectedIndex = index;
        }


        public override void Okay()
        {

            // The table is rebuilt from scratch: two entries, min then max, for interpolation;
            // otherwise the displayed custom colours in their order.
            _colourTable.Table.Clear();
            if (_colourTable.ColourSource.Equals(ColourTable.ColourTableSource.Interpolation))
            {
                _colourTable.Table.Add(_colourTable.MinColour);
                _colourTable.Table.Add(_colourTable.MaxColour);				
			}
			else
			{
				foreach (Color colour in _colourListDisplayed)
				{
					_colourTable.Table.Add(colour);
				}
			}
			// A custom table suits one interval per colour; an interpolating table suits any
			// count, so it suggests none (0).
			_colourTable.SuggestedIntervalCount = _colourTable.ColourSource.Equals(ColourTable.ColourTableSource.Interpolation) ? 0 : _colourTable.Table.Count;

			if (_newTable)
            {
                // Computed before the table is added: with 5 entries and 3 built-in kinds the
                // index is 100 + 5 - 3 = 102.
                _colourTable.CustomColourTableIndex = _startingCustomIndex +  FormatList.Count - EnumUtil<ColourTable.BuiltInTable>.Count;
                _formatList.Add(_colourTable);
            }

            base.Okay();
        }

        /// <summary>
        /// Rejects a custom table with fewer than two colours, and a new table whose trimmed name
        /// matches any listed name ignoring case; otherwise the base checks decide.
        /// </summary>
        protected override bool ValidateParameters()
        {
            // Check if custom colour set actually makes available colours
            if (ColourList.Count < 2)
                if (_colourTable.ColourSource.Equals(ColourTable.ColourTableSource.Custom))
                {
                    MessageBox.Show("At least two custom entries must be defined", AppDomain.CurrentDomain.FriendlyName  );
                    return false;
                }
            if (_newTable)
            {
                foreach (ColourTable table in FormatList)
                {
                    if (_colourTable.Name.Trim().Equals(table.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show("Please pick a name different from one of the tables", AppDomain.CurrentDomain.FriendlyName);
                        return false;

                    }

                }
            }
            return base.ValidateParameters();
        }

        public void addButtonHandler(object sender, RoutedEventArgs args)
        {
            // The picker's colour becomes the base for the derived colour, and the index then
            // advances, so repeated adds from the same base give successive colours.
            _DEFAULT_COLOURS[0] = customColourPick.Color;
            Color newColour = PropertyList.getDefaultPropertyColor(_currentCustomColourIndex++, // index will increment each time a new default colour it grabbed
                        DEFAULT_COLOURS, ColourTable.BLEND_MAX_FACTOR, ColourTable.BLEND_STEP_SIZE);

            // Added to both lists at the same position to keep their indexes aligned.
            ColourList.Add(newColour);
            _colourTable.SelectedCustomColours.Add(newColour);
            colourListBox.GetBindingExpression(ListBox.ItemsSourceProperty).UpdateTarget();
        }

        public void deleteButtonHandler(object sender, RoutedEventArgs args)
        {
            // With nothing selected, the last entry is removed; an empty list gives -1 and nothing
            // happens.
            int selectedIndex = colourListBox.SelectedIndex;
            if (selectedIndex == -1)
            {
                selectedIndex = colourListBox.Items.Count - 1;
            }
            if (selectedIndex != -1)
            {
                ColourList.RemoveAt(selectedIndex);
                _colourTable.SelectedCustomColours.RemoveAt(selectedIndex);
                colourListBox.GetBindingExpression(ListBox.ItemsSourceProperty).UpdateTarget();
                if (colourListBox.Items.Count > selectedIndex)
                {
                    colourListBox.SelectedIndex = selectedIndex;
                }
                else
                {
                    colourListBox.SelectedIndex = colourListBox.Items.Count - 1;
                }
                // Ends with no selection, so a later picker change does not overwrite an entry.
                colourListBox.SelectedIndex = -1;
            }

        }

        public void customColourHandler(object sender, EditValueChangedEventArgs e)
        {
            // With an entry selected, the picker colour replaces it in both lists; with none
            // selected, the index is reset so the next add starts the derived sequence at 0.
            int selectedIndex = colourListBox.SelectedIndex;
            if (selectedIndex != -1)
            {
                ColourList[selectedIndex] = customColourPick.Color;
                _colourTable.SelectedCustomColours[selectedIndex] = customColourPick.Color;
                colourListBox.GetBindingExpression(ListBox.ItemsSourceProperty).UpdateTarget();

            }
            else
            {

                _currentCustomColourIndex = 0;
            }

        }
        #endregion

    }
}
