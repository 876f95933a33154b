using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;


namespace LORRAVIA
{
    public abstract class GenericDataGridUserControlViewModel : LORRAVIA.GenericViewModel.ViewModelBase
    {
        private string _set_title;
        public string set_title
        {
            get
            {
                return _set_title;
            }
            set
            {
                // Notifies only on a real change, unlike have_sets, which notifies on every
                // assignment.
                if (_set_title != value)
                {
                    _set_title = value;
                    NotifyPropertyChanged("set_title");
                }
            }
        }

        public Dictionary<string, System.Tuple<string, int, bool>> column_types = new Dictionary<string, System.Tuple<string, int, bool>>();

        public bool have_sets
        {
            get
            {
                return _have_sets;
            }
            set
            {
                _have_sets = value;
                NotifyPropertyChanged("have_sets");
            }
        }
        private bool _have_sets = true;

        protected const string DefaultFilter = "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*";

        private string filter_import;
        private bool ask_for_file_location_on_export;



        /// <summary>
        /// filter sets the import dialog's file types only; export always offers .txt and .csv.
        /// ask_for_file_location decides whether export shows a save dialog.
        /// </summary>
        public GenericDataGridUserControlViewModel(Dictionary<string, System.Tuple<string, int, bool>> columns, string title, bool has_sets, string filter = DefaultFilter, bool ask_for_file_location = true)
        {
            column_types = columns;
            set_title = title;
            have_sets = has_sets;
            filter_import = filter;
            ask_for_file_location_on_export = ask_for_file_location;
        }

        private RelayCommand _dataGridAppend;
        private RelayCommand _dataGridImport;
        private RelayCommand _dataGridExport;

        public ICommand DataGridAppend
        {
            get
            {
                if (_dataGridAppend == null)
                {
                    // Created on first access and then reused; its can-execute delegate always
                    // returns true, so the command is never disabled.
                    _dataGridAppend = new RelayCommand(
                        p =>
                        {
                            AppendPointsToData();
                        },
                        p =>
                        {
                            return true;
                        });
                }
                return _dataGridAppend;
            }
        }
        /// <summary>
        /// An entry of the grid's Import menu: its caption, the command it runs and the name of its
        /// icon.
        /// </summary>
        public class ImportMenuItem
        {
            public string Caption { get; set; }
            public ICommand Command { get; set; }
            public string Icon { get; set; }
        }

        /// <summary>
        /// The entries of the Import menu, for grids that offer more than the plain data file import.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ImportMenuItem> ImportMenuItems { get; set; }

        public ICommand DataGridImport
        {
            get
            {
                if (_dataGridImport == null)
                {
                    _dataGridImport = new RelayCommand(
                        p =>
                        {
                            ImportSurfacePoints();
                        },
                        p =>
                        {
                            return true;
                        });
                }
                return _dataGridImport;
            }
        }
        public ICommand DataGridExport
        {
            get
            {
                if (_dataGridExport == null)
                {
                    _dataGridExport = new RelayCommand(
                        p =>
                        {
                            ExportSurfacePoints();
                        },
                        p =>
                        {
                            return true;
                        });
                }
                return _dataGridExport;
            }
        }

        private void ImportSurfacePoints()
        {
            // The dialog is prefilled with the grid title as the file name and allows a single
            // file only.
            OpenFileDialog op = new OpenFileDialog
            {
                FileName = set_title,
                DefaultExt = ".txt",
                Filter = filter_import,
                Multiselect = false
            };

            Nullable<bool> result = op.ShowDialog();
            // ShowDialog returns a nullable bool; both false (cancel) and null leave the data
            // untouched.
            if (result != true)
            {
                return;
            }

            var importedSurfPointsPath = op.FileName;
            LoadPointsFromFile(importedSurfPointsPath);
        }

        public abstract void AddPointToData(int index);
        public abstract void DeletePointsFromData(HashSet<int> indices);
        public abstract void AppendPointsToData();
                                                       
        public abstract void SavePointsToFile(string file_name);
        public abstract void LoadPointsFromFile(string file_name);

        private void ExportSurfacePoints()
        {
            string save_file_name = string.Empty;
            // When the dialog is skipped, SavePointsToFile receives save_file_name with its
            // initial value.
            if (ask_for_file_location_on_export)
            {
                SaveFileDialog sf = new SaveFileDialog
                {
                    FileName = set_title,
                    DefaultExt = ".txt",
                    Filter = "Text files(*.txt)|*.txt" + "|Comma-separated values(*.csv)|*.csv",
                };

                Nullable<bool> result = sf.ShowDialog();
                // Cancelling the save dialog returns before SavePointsToFile, so nothing is
                // written.
                if (result != true)
                {
                    return;
                }

                save_file_name = sf.FileName;
            }
            SavePointsToFile(save_file_name);
        }


        public void DataGridGeneratingColumns(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            string orig_header = e.Column.Header.ToString();

            // Columns whose property is not in column_types are cancelled and never appear in the
            // grid.
            if (!column_types.ContainsKey(orig_header))
            {
                e.Cancel = true;
            }
            else
            {
                // For example, the entry "X" → ("Easting", 0, true) shows the X property as
                // "Easting" in the first display position. With false in Item3 the header still
                // changes but the position is left alone.
                e.Column.Header = column_types[orig_header].Item1;
                if (column_types[orig_header].Item3)
                {
                    e.Column.DisplayIndex = column_types[orig_header].Item2;
                }
                e.Cancel = false;
            }
            PostGridGenerated();
        }

        public abstract IEnumerable GetPoints();

        /// <summary>
        /// Called after a paste appended rows at the end of the points, the first at startFrom.
        /// </summary>
        public virtual void PointsAppendedFromPaste(int startFrom)
        {
        }

        public virtual void DataGridEditing()
        {
        }

        public RFCGenericEventHandler GridGeneratedPostProcess
        {
            get;
            set;
        }
        public virtual void PostGridGenerated()
        {
            GridGeneratedPostProcess?.Invoke();
        }
        
        public RFCGenericEventHandler RefreshPlot
        {
            get;
            set;
        }
        public RFCGenericEventHandler CutPastePostProcessEvent
        {
            get;
            set;
        }
        /// <summary>
        /// RefreshPlot runs before CutPastePostProcessEvent, so the owner's handler sees an already
        /// refreshed plot.
        /// </summary>
        public void CutPastePostProcess()
        {
            RefreshPlot?.Invoke();
            CutPastePostProcessEvent?.Invoke();
        }
    }
}
