using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using LORRAVIA.UserInterface;
using MathNet.Numerics.LinearAlgebra;

namespace LORRAVIA {
    /// <summary>
    /// Interaction logic for ImportPointCloudDataTextFileWindow.xaml
    /// </summary>
    public partial class ImportPointCloudDataTextFileWindow : ModelessGeometryWindow {
        private string[] f_name;
        private string[] g_titles;
        private int lines_skipped;
        ObservableCollection<CloudCSVRow> _datagrid = new ObservableCollection<CloudCSVRow>();
        public ObservableCollection<CloudCSVRow> full_datagrid = new ObservableCollection<CloudCSVRow>();
        private List<int> headerlines;
        private string extension = "";
        private System.Windows.Visibility _visibility = System.Windows.Visibility.Hidden;
        private bool _DataValuesToShow = true;
        private bool initialized = false;
        private int g_columns;
        public bool decimalChanged = false;
        public bool delimChanged = false;
        private bool startChosen = false;
        public ObservableCollection<CloudCSVRow> datagrid {
            get { return _datagrid; }
            set { _datagrid = value; }
        }
        public bool IsInitializationOK {
            get { return initialized; }
        }
        public bool AllowEmptyRows { get; private set; }
        /// <summary>
        /// Determines if the parsed data is valid enough to proceed with import, based on 
        /// whether necessary header titles are detectable and whether there any lines at all
        /// for conversion after parsing. 
        /// </summary>
        public bool IsParsedDataValid { get; private set; }

        /// <summary>
        /// Rebuilds the whole preview from the files. It splits lines on the chosen delimiter, maps
        /// file columns to value fields, checks each row as numbers, and fills the display grid
        /// from the start line onward. col_num is replaced by the parser's column count whenever
        /// one is detected.
        /// </summary>
        private void parse_file(int col_num) {
            int def1 = 1;
            int def2 = 2;
            int def3 = 3;
            int def4 = 4;
            int def5 = 5;
            int bw = 1;

            //reset skip label
            SkipLabel.Content = null;

            //reset to start
            if(g_columns == 1) {
                OneIntBoxOne.Value = 1;
            } else if(g_columns == 2) {
                TwoIntBoxOne.Value = 1;
                TwoIntBoxTwo.Value = 1;
            } else if(g_columns == 3) {
                ThreeIntBoxOne.Value = 1;
                ThreeIntBoxTwo.Value = 1;
                ThreeIntBoxThree.Value = 1;
            } else if(g_columns == 4) {
                FourIntBoxOne.Value = 1;
                FourIntBoxTwo.Value = 1;
                FourIntBoxThree.Value = 1;
                FourIntBoxFour.Value = 1;
            } else if(g_columns == 5) {
                FiveIntBoxOne.Value = 1;
                FiveIntBoxTwo.Value = 1;
                FiveIntBoxThree.Value = 1;
                FiveIntBoxFour.Value = 1;
                FiveIntBoxFive.Value = 1;
            }

            //get delims
            ComboBoxItem actualDelim = GetDelimiters();
            // Space mode splits on tabs as well as spaces.
            char[] delims;
            if(actualDelim.Name == "DataSpace") {
                delims = new char[] { ' ', '\t' };
            } else if(actualDelim.Name == "DataSemi") {
                delims = new char[] { ';' };
            } else {
                delims = new char[] { ',' };
            }

            // Both collections are rebuilt on every parse, not cleared. The grid is pointed at the
            // new display collection at the end of this method.
            datagrid = new ObservableCollection<CloudCSVRow>();
            full_datagrid = new ObservableCollection<CloudCSVRow>();

            ParseDelimiterSeparatedData parser = new ParseDelimiterSeparatedData(f_name, g_columns, delims, false);
            // The parser reports -1 when it cannot find where the table starts or how many columns
            // it has. In that case col_num keeps the caller's value, and IsParsedDataValid becomes
            // false, which the OK path can check.
            if(parser.StartTableValue != -1 && parser.NumColumns != -1) {
                col_num = parser.NumColumns;
                // initialized is cleared around this assignment so that StartIntBoxValueChanged
                // ignores the change. Otherwise it would call parse_file again from inside
                // parse_file.
                initialized = false;
                // The start line the parser detects is applied until the user chooses one. Later
                // reparses keep the start line the user chose.
                if(!startChosen) {
                    StartIntBox.Value = parser.StartTableValue;
                }
                initialized = true;
                IsParsedDataValid = true;
                // These are kept as 1-based line numbers so the display loop can tell header lines
                // apart from bad data lines.
                headerlines = new List<int>(parser.Headerlines);
            } else {
                IsParsedDataValid = false;
                headerlines = new List<int>();
            }

            int line = 1;
            /* Add row to datagrid for display and separate out each column of data */
            foreach(string[] row in parser.Datagrid) {
                // The row keeps its 1-based position in the parser output as its line number.
                CloudCSVRow new_row = new CloudCSVRow(line);
                foreach(string field in row) {
                    string item = field;
                    if(DecimalComma.IsSelected) {
                        item = item.Replace(',', '.');
                    }
                    // Null fields are dropped, so a row can end up with fewer entries in row_data
                    // than the delimiters suggest.
                    if(item != null) {
                        new_row.row_data.Add(item.Trim());
                    }
                }

                full_datagrid.Add(new_row);
                line += 1;
            }

            // Each column selector is limited to 1 through the detected column count. bw is the
            // lowest column number the user may pick.
            OneIntBoxOne.MinValue = bw;
            OneIntBoxOne.MaxValue = col_num;

            TwoIntBoxOne.MinValue = bw;
            TwoIntBoxOne.MaxValue = col_num;
            TwoIntBoxTwo.MinValue = bw;
            TwoIntBoxTwo.MaxValue = col_num;

            ThreeIntBoxOne.MinValue = bw;
            ThreeIntBoxOne.MaxValue = col_num;
            ThreeIntBoxTwo.MinValue = bw;
            ThreeIntBoxTwo.MaxValue = col_num;
            ThreeIntBoxThree.MinValue = bw;
            ThreeIntBoxThree.MaxValue = col_num;

            FourIntBoxOne.MinValue = bw;
            FourIntBoxOne.MaxValue = col_num;
            FourIntBoxTwo.MinValue = bw;
            FourIntBoxTwo.MaxValue = col_num;
            FourIntBoxThree.MinValue = bw;
            FourIntBoxThree.MaxValue = col_num;
            FourIntBoxFour.MinValue = bw;
            FourIntBoxFour.MaxValue = col_num;

            FiveIntBoxOne.MinValue = bw;
            FiveIntBoxOne.MaxValue = col_num;
            FiveIntBoxTwo.MinValue = bw;
            FiveIntBoxTwo.MaxValue = col_num;
            FiveIntBoxThree.MinValue = bw;
            FiveIntBoxThree.MaxValue = col_num;
            FiveIntBoxFour.MinValue = bw;
            FiveIntBoxFour.MaxValue = col_num;
            FiveIntBoxFive.MinValue = bw;
            FiveIntBoxFive.MaxValue = col_num;

            // These values are reset again before the defaults below are applied. The spin edits
            // fire their change handlers while full_datagrid is already populated.
            ThreeIntBoxOne.Value = 1;
            ThreeIntBoxTwo.Value = 1;
            ThreeIntBoxThree.Value = 1;

            FourIntBoxOne.Value = 1;
            FourIntBoxTwo.Value = 1;
            FourIntBoxThree.Value = 1;
            FourIntBoxFour.Value = 1;

            FiveIntBoxOne.Value = 1;
            FiveIntBoxTwo.Value = 1;
            FiveIntBoxThree.Value = 1;
            FiveIntBoxFour.Value = 1;
            FiveIntBoxFive.Value = 1;

            if(g_columns == 1) {
                // With enough columns, value field n is taken from file column n. For example, a
                // 3-column import of "x y z" puts x, y and z into data1, data2 and data3. Only
                // rows with at least col_num fields get values.
                if(col_num >= 1) {
                    /* set the first int box and column to data from the first column */
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data1 = row.row_data[def1 - 1]; } }
                    OneIntBoxOne.Value = 1;
                } else {
                    // With too few detected columns, every value field falls back to file column
                    // one for any non-empty row.
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data1 = row.row_data[def1 - 1]; } }
                }
            } else if(g_columns == 2) {
                if(col_num >= 2) {
                    /* set the first int box and column to data from the first column */
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data2 = row.row_data[def2 - 1]; } }
                    TwoIntBoxOne.Value = 1;
                    TwoIntBoxTwo.Value = 2;
                } else {
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data2 = row.row_data[def1 - 1]; } }
                }
            } else if(g_columns == 3) {
                if(col_num >= 3) {
                    /* set the first int box and column to data from the first column */
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data2 = row.row_data[def2 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data3 = row.row_data[def3 - 1]; } }
                    ThreeIntBoxOne.Value = 1;
                    ThreeIntBoxTwo.Value = 2;
                    ThreeIntBoxThree.Value = 3;
                } else {
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data2 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data3 = row.row_data[def1 - 1]; } }
                }
            } else if(g_columns == 4) {
                if(col_num >= 4) {
                    /* set the first int box and column to data from the first column */
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data2 = row.row_data[def2 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data3 = row.row_data[def3 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data4 = row.row_data[def4 - 1]; } }
                    FourIntBoxOne.Value = 1;
                    FourIntBoxTwo.Value = 2;
                    FourIntBoxThree.Value = 3;
                    FourIntBoxFour.Value = 4;
                } else {
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data2 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data3 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data4 = row.row_data[def1 - 1]; } }
                }
            } else if(g_columns == 5) {
                if(col_num >= 5) {
                    /* set the first int box and column to data from the first column */
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data2 = row.row_data[def2 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data3 = row.row_data[def3 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data4 = row.row_data[def4 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count >= col_num) { row.data5 = row.row_data[def5 - 1]; } }
                    FiveIntBoxOne.Value = 1;
                    FiveIntBoxTwo.Value = 2;
                    FiveIntBoxThree.Value = 3;
                    FiveIntBoxFour.Value = 4;
                    FiveIntBoxFive.Value = 5;
                } else {
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data1 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data2 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data3 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data4 = row.row_data[def1 - 1]; } }
                    foreach(CloudCSVRow row in full_datagrid) { if(row.row_data.Count > 0) { row.data5 = row.row_data[def1 - 1]; } }
                }
            }
            /* double check for valid rows */
            lines_skipped = 0;
            // A value column is tested as a number only when g_columns says it is in use. Unused
            // columns count as valid, so a 3-column import never fails on data4 or data5.
            // The text holds a point as its decimal separator by now, so it is read in the
            // invariant culture.
            foreach(var row in full_datagrid) {
                bool v1_valid = double.TryParse(row.data1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v1);
                bool v2_valid = true;
                bool v3_valid = true;
                bool v4_valid = true;
                bool v5_valid = true;
                bool v6_valid = true;
                if(g_columns > 1) { v2_valid = double.TryParse(row.data2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v2); }
                if(g_columns > 2) { v3_valid = double.TryParse(row.data3, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v3); }
                if(g_columns > 3) { v4_valid = double.TryParse(row.data4, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v4); }
                if(g_columns > 4) { v5_valid = double.TryParse(row.data5, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v5); }
                if(g_columns > 5) { v6_valid = double.TryParse(row.data6, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v6); }
                // A row fails when any used column will not parse. That includes a column left
                // null because the row was too short to be mapped.
                if(!v1_valid || !v2_valid || !v3_valid || !v4_valid || !v5_valid || !v6_valid) {
                    row.dirty = true;
                    lines_skipped += 1;
                }
            }
            // Add full datagrid rows to display datagrid that are valid
            int bad_line = -1;
            int kk;
            // StartIntBox.Value and MaxValue are 1-based file line numbers, so kk - 1 indexes
            // full_datagrid. This relies on the parser yielding one Datagrid row per file line.
            // Otherwise the same line number points at a different row, or past the end. The loop
            // stops at the first line that is neither a header nor a full, parseable row, unless
            // AllowEmptyRows is set.
            for(kk = (int)StartIntBox.Value; kk <= StartIntBox.MaxValue; kk++) {
                // A row qualifies only when it has at least col_num fields and passed the numeric
                // check above. Both conditions must hold, because a short row can still have
                // parsed values left over from column one.
                if(full_datagrid[kk - 1].row_data.Count >= col_num && !full_datagrid[kk - 1].dirty) {
                    datagrid.Add(full_datagrid[kk - 1]);
                } else if(!AllowEmptyRows && !headerlines.Contains(kk)) {
                    bad_line = kk;
                    break;
                }
            }
            if(bad_line != -1) {
                // Only the first failing line is reported. lines_skipped counts every dirty row
                // but is not shown here.
                SkipLabel.Content = string.Format("Invalid format starting from line {0}", bad_line);
            }
            pointsdatagrid.ItemsSource = datagrid;
            pointsdatagrid.Items.Refresh();
            return;
        }



        public string Extension {
            get => extension;
            set => extension = value;
        }

        public System.Windows.Visibility NoDataCheckBoxVisibility {
            get {
                return _visibility;
            }
            set {
                if(_visibility != value) {
                    _visibility = value;
                }
            }
        }

        public ComboBoxItem GetDelimiters() {
            // The file extension picks the delimiter only until the user changes it. After
            // delimChanged is set, the combo box selection is used as it stands.
            if(Extension != "" && !delimChanged) {
                // Only the two exact cases ".csv" and ".CSV" select comma. Every other extension,
                // including mixed case, selects space.
                if(Extension == ".csv" || Extension == ".CSV") {
                    DataComma.IsSelected = true;
                } else {
                    DataSpace.IsSelected = true;
                }
                return (ComboBoxItem)DataDelimiterBox.SelectedItem;
            } else {
                return (ComboBoxItem)DataDelimiterBox.SelectedItem;
            }
        }

        //Executes when selection is changed from period to comma in decimal box
        private void DecimalDataSelectionChanged(object sender, RoutedEventArgs e) {
            if(!initialized) {
                return;
            }

            decimalChanged = true;

            parse_file(g_columns);
        }
        //executes when selection is changed in the other box
        private void DelimiterDataSelectionChanged(object sender, RoutedEventArgs e) {
            if(!initialized) {
                return;
            }

            delimChanged = true;

            parse_file(g_columns);
        }

        /// <summary>
        /// Constructor of window to import a single file for column assignment.
        /// </summary>
        /// <param name="filename">The file to import</param>
        /// <param name="col_change">Indication of whether data has already been imported
        /// or is being imported fresh.</param>
        /// <param name="titles">The titles of the columns names based on import type</param>
        /// <param name="columns">The number of data columns required by import type</param>
        /// <param name="ext">file extension -- used to determined which delimiter box is set on loading</param>
        /// <param name="allowEmptyRows">Allow rows without data to be imported into grid</param>
        public ImportPointCloudDataTextFileWindow(string filename, bool col_change, string[] titles, int columns, string ext, bool allowEmptyRows) {
            int bw = 1;
            initialized = false;
            AllowEmptyRows = allowEmptyRows;
            IsParsedDataValid = false;
            InitializeComponent();
            DataValuesToShow = true;
            Extension = ext;

            //Set display fields
            if(columns == 1) {
                OneStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 2) {
                TwoStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 3) {
                ThreeStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 4) {
                FourStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 5) {
                FiveStackPanel.Visibility = System.Windows.Visibility.Visible;
            }

            f_name = new[] { filename };
            /* Open first file for title and row information */
            lines_skipped = 0;
            g_titles = titles;
            g_columns = columns;
            int line_count = 1;
            StringBuilder str_builder = new StringBuilder();
            // Every line is numbered in the preview with a leading tab, which matches the 1-based
            // start line box.
            using(new WaitCursor()) {
                /* preview of the file */
                try {
                    using(StreamReader fileReader = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
                        string line = fileReader.ReadLine();
                        while(line != null) {
                            str_builder.Append("\t" + line_count.ToString() + "\t" + line + "\n");
                            line = fileReader.ReadLine();
                            line_count += 1;
                        }
                    }
                } catch {

                }

                // line_count stays 1 both when the file is empty and when opening it threw, so
                // both cases close the window.
                if(line_count == 1) {
                    System.Windows.MessageBox.Show("File reading failed");
                    Cancel();
                    return;
                }

                DisplayFileBox.Text = str_builder.ToString();

                initialized = true;
                StartIntBox.MinValue = bw;
                // The start box covers every line read. Its maximum is also the last index the
                // display loop in parse_file visits.
                StartIntBox.MaxValue = line_count - 1;

                // -1 means no column count is known yet. parse_file replaces it once the parser
                // detects the columns.
                parse_file(-1);
            }
        }

        /// <summary>
        /// Constructor of window to import one or more files for column assignment.
        /// </summary>
        /// <param name="filenames">String array with one or more selected filenames</param>
        /// <param name="col_change">Indication of whether data has already been imported
        /// or is being imported fresh.</param>
        /// <param name="titles">The titles of the columns names based on import type</param>
        /// <param name="columns">The number of data columns required by import type</param>
        /// <param name="ext">file extension</param>
        /// <param name="allowEmptyRows">Allow rows without data to be imported into grid</param>
        public ImportPointCloudDataTextFileWindow(string[] filenames, bool col_change, string[] titles, int columns, string ext, bool allowEmptyRows) {
            int bw = 1;
            initialized = false;
            AllowEmptyRows = allowEmptyRows;
            IsParsedDataValid = false;
            InitializeComponent();

            //Set display fields
            if(columns == 1) {
                OneStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 2) {
                TwoStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 3) {
                ThreeStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 4) {
                FourStackPanel.Visibility = System.Windows.Visibility.Visible;
            } else if(columns == 5) {
                FiveStackPanel.Visibility = System.Windows.Visibility.Visible;
            }

            /* Add filenames to array */
            f_name = new string[filenames.Length];
            Array.Copy(filenames, f_name, filenames.Length);
            /* Open first file for title and row information */
            lines_skipped = 0;
            g_titles = titles;
            g_columns = columns;

            StringBuilder str_builder = new StringBuilder();

            int line_count = 1;
            /* Read the lines of each file into the preview */
            using(new WaitCursor()) {
                // Lines from all files are numbered as one continuous sequence. The read-failure
                // test below only fires if nothing has been read by the time a file is checked, so
                // an unreadable later file is passed over.
                for(int i = 0; i < f_name.Count(); i++) {
                    try {
                        using(StreamReader sr = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(f_name[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
                            string line = sr.ReadLine();
                            while(line != null) {
                                str_builder.Append("\t" + line_count.ToString() + "\t" + line + "\n");
                                line = sr.ReadLine();
                                line_count += 1;
                            }
                        }
                    } catch {
                    }

                    if(line_count == 1) {
                        MessageBox.Show("File reading failed");
                        Cancel();
                        return;
                    }
                }

                DisplayFileBox.Text = str_builder.ToString();



                initialized = true;
                StartIntBox.MinValue = bw;
                StartIntBox.MaxValue = line_count - 1;

                parse_file(-1);
            }
        }


        public void parseBasedOnExtension(string ext) {
            if(ext == ".csv4d") {
                // Index 2 is the Semicolon item in the delimiter box. File columns 2 to 5 are then
                // mapped to the four value fields before accepting.
                DataDelimiterBox.SelectedIndex = 2;
                FourIntBoxOne.Value = 2;
                FourIntBoxTwo.Value = 3;
                FourIntBoxThree.Value = 4;
                FourIntBoxFour.Value = 5;
                OK_Button_Click(null, null);
            }
        }

        /// <summary>
        /// Hides the default imported columns that do not have
        /// viable corresponding variable yet, and relabels the
        /// headers for other columns. 
        /// </summary>
        private void DataGridGeneratingColumns(
            object sender, DataGridAutoGeneratingColumnEventArgs e) {
            string col_param = e.Column.Header.ToString();

            if(col_param == "data1") {
                e.Column.Header = g_titles[0];
                e.Column.DisplayIndex = 0;
                e.Cancel = false;
            } else if(col_param == "data2" && g_columns > 1) {
                e.Column.DisplayIndex = 1;
                e.Column.Header = g_titles[1];
                e.Cancel = false;
            } else if(col_param == "data3" && g_columns > 2) {
                e.Column.DisplayIndex = 2;
                e.Column.Header = g_titles[2];
                e.Cancel = false;
            } else if(col_param == "data4" && g_columns > 3) {
                e.Column.DisplayIndex = 3;
                e.Column.Header = g_titles[3];
                e.Cancel = false;
            } else if(col_param == "data5" && g_columns > 4) {
                e.Column.DisplayIndex = 4;
                e.Column.Header = g_titles[4];
                e.Cancel = false;
            } else {
                e.Cancel = true;
            }
        }

        /* _______________ CONTROLS HANDLERS _______________ */
        /// <summary>
        /// Event handling method when data is edited in the spin edit box
        /// for the first data column.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Events related to changes in the FirstIntBox.</param>
        private void FirstIntBoxValueChanged(object sender, RoutedEventArgs e) {
            LORRAVIASpinEdit senderObject = sender as LORRAVIASpinEdit;
            // A value of -1 is passed over. Otherwise new_value - 1 would be used as an index.
            if(senderObject == null || senderObject.Value == -1) { return; }

            int new_value = (int)senderObject.Value;
            /* Update rows with new data */
            foreach(CloudCSVRow row in full_datagrid) {
                // Rows too short for the chosen column keep their previous value, not an empty
                // one.
                if(new_value <= row.row_data.Count) {
                    row.data1 = row.row_data[new_value - 1];
                }
            }
            pointsdatagrid.Items.Refresh();
        }

        /// <summary>
        /// Event handling method when data is edited in the spin edit box
        /// for the second data column.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Events related to changes in the SecondIntBox.</param>
        private void SecondIntBoxValueChanged(object sender, RoutedEventArgs e) {
            LORRAVIASpinEdit senderObject = sender as LORRAVIASpinEdit;
            if(senderObject == null || senderObject.Value == -1) { return; }

            int new_value = (int)senderObject.Value;
            /* Update rows with new data */
            foreach(CloudCSVRow row in full_datagrid) {
                if(new_value <= row.row_data.Count) {
                    row.data2 = row.row_data[new_value - 1];
                }
            }
            pointsdatagrid.Items.Refresh();
        }

        /// <summary>
        /// Event handling method when data is edited in the spin edit box
        /// for the third data column.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Events related to changes in the ThirdIntBox.</param>
        private void ThirdIntBoxValueChanged(object sender, RoutedEventArgs e) {
            LORRAVIASpinEdit senderObject = sender as LORRAVIASpinEdit;
            if(senderObject == null || senderObject.Value == -1) { return; }

            int new_value = (int)senderObject.Value;
            /* Update rows with new data */
            foreach(CloudCSVRow row in full_datagrid) {
                if(new_value <= row.row_data.Count) {
                    row.data3 = row.row_data[new_value - 1];
                }
            }
            pointsdatagrid.Items.Refresh();
        }


        /// <summary>
        /// Event handling method when data is edited in the spin edit box.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Events related to changes in the FourthIntBox.</param>
        private void FourthIntBoxValueChanged(object sender, RoutedEventArgs e) {
            LORRAVIASpinEdit senderObject = sender as LORRAVIASpinEdit;
            if(senderObject == null || senderObject.Value == -1) { return; }

            int new_value = (int)senderObject.Value;
            /* Update rows with new data */
            foreach(CloudCSVRow row in full_datagrid) {
                if(new_value <= row.row_data.Count) {
                    row.data4 = row.row_data[new_value - 1];
                }
            }
            pointsdatagrid.Items.Refresh();
        }

        /// <summary>
        /// Event handling method when data is edited in the spin edit box.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Events related to changes in the FifthIntBox.</param>
        private void FifthIntBoxValueChanged(object sender, RoutedEventArgs e) {
            LORRAVIASpinEdit senderObject = sender as LORRAVIASpinEdit;
            if(senderObject == null || senderObject.Value == -1) { return; }

            int new_value = (int)senderObject.Value;
            /* Update rows with new data */
            foreach(CloudCSVRow row in full_datagrid) {
                if(new_value <= row.row_data.Count) {
                    row.data5 = row.row_data[new_value - 1];
                }
            }
            pointsdatagrid.Items.Refresh();
        }

        /// <summary>
        /// Event handling method when data is edited in the spin edit box
        /// for the starting row.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Events related to changes in the StartxIntBox.</param>
        private void StartIntBoxValueChanged(object sender, RoutedEventArgs e) {
            if(StartIntBox == null) { return; }
            if(!initialized) { return; }
            /* grab the start int box - update datalist starting position update dataview list */
            int start_pos = (int)StartIntBox.Value;
            int start_num = 0;

            // Reparses only when the chosen start line exists. The field count of that line is
            // passed as the column count.
            if(start_pos - 1 < full_datagrid.Count) {
                start_num = full_datagrid[start_pos - 1].row_data.Count;
            } else {
                return;
            }
            startChosen = true;
            parse_file(start_num);
        }
        /// <summary>
        /// Event handling method when data is edited in the spin edit box
        /// for the number of columns.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Events related to changes in the ColumnsxIntBox.</param>
        private void ImportIntBoxValueChanged(object sender, RoutedEventArgs e) {
            if(!initialized) {
                return;
            }
            LORRAVIASpinEdit senderObject = sender as LORRAVIASpinEdit;
            if(senderObject == null) { return; }

            int default_first = 0;
            int default_second = 0;
            int default_third = 0;
            int default_fourth = 0;

            // The current mapping is kept so it carries over when the panel for the new column
            // count is shown. default_fourth is -1 when coming from three columns, so the fourth
            // box keeps its own value.
            if(g_columns == 3) {
                ThreeStackPanel.Visibility = System.Windows.Visibility.Hidden;
                default_first = (int)ThreeIntBoxOne.Value;
                default_second = (int)ThreeIntBoxTwo.Value;
                default_third = (int)ThreeIntBoxThree.Value;
                default_fourth = -1;
            } else if(g_columns == 4) {
                FourStackPanel.Visibility = System.Windows.Visibility.Hidden;
                default_first = (int)FourIntBoxOne.Value;
                default_second = (int)FourIntBoxTwo.Value;
                default_third = (int)FourIntBoxThree.Value;
                default_fourth = (int)FourIntBoxFour.Value;
            } else if(g_columns == 5) {
                FiveStackPanel.Visibility = System.Windows.Visibility.Hidden;
                default_first = (int)FiveIntBoxOne.Value;
                default_second = (int)FiveIntBoxTwo.Value;
                default_third = (int)FiveIntBoxThree.Value;
                default_fourth = (int)FiveIntBoxFour.Value;
            }

            int num_columns = (int)senderObject.Value;
            if(num_columns == 3) {
                ThreeStackPanel.Visibility = System.Windows.Visibility.Visible;
                ThreeIntBoxOne.Value = default_first;
                ThreeIntBoxTwo.Value = default_second;
                ThreeIntBoxThree.Value = default_third;
            } else if(num_columns == 4) {
                FourStackPanel.Visibility = System.Windows.Visibility.Visible;
                FourIntBoxOne.Value = default_first;
                FourIntBoxTwo.Value = default_second;
                FourIntBoxThree.Value = default_third;
                if(default_fourth != -1) {
                    FourIntBoxFour.Value = default_fourth;
                }
            } else if(num_columns == 5) {
                FiveStackPanel.Visibility = System.Windows.Visibility.Visible;
                FiveIntBoxOne.Value = default_first;
                FiveIntBoxTwo.Value = default_second;
                FiveIntBoxThree.Value = default_third;
                if(default_fourth != -1) {
                    FiveIntBoxFour.Value = default_fourth;
                }
            }

            g_columns = num_columns;

            /* Clear column and reload to avoid empty columns */
            pointsdatagrid.ItemsSource = null;
            pointsdatagrid.ItemsSource = datagrid;
            pointsdatagrid.Items.Refresh();
        }
        /// <summary>
        /// Event handling method when the Okay Button is clicked.
        /// </summary>
        /// <param name="sender">Object being sent from.</param>
        /// <param name="e">Click events from the Okay Button.</param>
        private void OK_Button_Click(object sender, RoutedEventArgs e) {
            // Every parsed row is converted, including dirty ones and rows before the start line.
            // A failed parse leaves 0 in the field.
            foreach(var row in full_datagrid) {

                double.TryParse(row.data1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v1);
                double.TryParse(row.data2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v2);
                double.TryParse(row.data3, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v3);
                double.TryParse(row.data4, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v4);
                double.TryParse(row.data5, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v5);
                double.TryParse(row.data6, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out row.v6);
            }

            Okay();
        }

        public bool DataValuesToShow {
            get { return _DataValuesToShow; }
            set { _DataValuesToShow = value; }
        }

        private void OnCheckboxChecked(object sender, RoutedEventArgs e) {
            if(DataValuesCheckBox.IsChecked == true) {
                FourIntBoxFour.Visibility = Visibility.Hidden;
                FourLabelFour.Visibility = Visibility.Hidden;
                // Checking "No data values" turns the four-column layout into a three-column
                // import. The value field then drops out of validation and the grid.
                g_columns = 3;
                DataValuesToShow = false;
            } else {
                FourIntBoxFour.Visibility = Visibility.Visible;
                FourLabelFour.Visibility = Visibility.Visible;
                g_columns = 4;
                DataValuesToShow = true;
            }
            // Resetting the source rebuilds the columns so data4 shows or hides to match
            // g_columns.
            pointsdatagrid.ItemsSource = null;
            pointsdatagrid.ItemsSource = datagrid;
        }
    }
}
