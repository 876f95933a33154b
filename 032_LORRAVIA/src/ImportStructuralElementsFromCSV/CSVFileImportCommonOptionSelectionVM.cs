/*
 * Holds the first-page choices for importing line segments from a CSV or text file: the chosen
 * file, how geometry is defined, which orientation form is used, and three import flags. Every
 * setter raises a change notification only when the value actually differs. The browse command
 * opens a single-file dialog and, on confirmation, sets FileName and then FileSelected.
 * FileSelected therefore stays false until a file is picked, even though FileName starts with
 * placeholder text.
 */
using System.Runtime.CompilerServices;
using System.Windows.Documents.DocumentStructures;
using System.Windows.Input;
using Microsoft.Win32;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
	public abstract class CSVFileImportCommonOptionSelectionVM : DialogViewModelBase
	{

		#region Private Members
		/// <summary>
		/// Two-valued choice behind both IsDefineBy properties; with only two members, setting
		/// either property to false selects the other member.
		/// </summary>
		private enum DefineGeometryBy { StartEnd, StartOrientationLength };
		private string _fileName;
		private DefineGeometryBy _defineGeometryBy;
		private LineSegmentOrientationType _orientationType;
		private bool _importProperties;
		private bool _importStagingSettings;
		private bool _autoRemoveInExcavated;

		private RelayCommand _browseFileCommand;
		private bool _fileSelected;
		#endregion

		#region Constructor
		/// <summary>
		/// Defaults are start-orientation-length geometry with trend/plunge and all three import
		/// flags on; isMultiStage is fixed for the instance, since IsMultiStage has only a getter.
		/// </summary>
		public CSVFileImportCommonOptionSelectionVM(bool isMultiStage)
		{
			// initial values
			_defineGeometryBy = DefineGeometryBy.StartOrientationLength;
			_orientationType = LineSegmentOrientationType.TrendPlunge;
			_importProperties = true;
			_importStagingSettings = true;
			_autoRemoveInExcavated = true;
			_fileName = "No file chosen.";
			_fileSelected = false;
			
			IsMultiStage = isMultiStage;
		}
		#endregion

		#region Properties
		public override string DefaultTitle
		{
			get { return "Import Line Segment from CSV";}
		}
		public bool IsMultiStage { get; }
		public ICommand BrowseFileCommand
		{
			get
			{
				// Created on first read and cached, so every binding gets the same command
				// instance; its can-execute predicate always returns true.
				return _browseFileCommand ?? (_browseFileCommand = new RelayCommand(
					parameter => OnBrowse(parameter),
					parameter => { return true; }));
			}
		}
		public string FileName
		{
			get
			{
				return _fileName;
			}
			set
			{
				if (_fileName != value)
				{
					_fileName = value;
					NotifyPropertyChanged("FileName");
				}
			}
		}
		public bool FileSelected
		{
			get
			{
				return _fileSelected;
			}
			set
			{
				if (_fileSelected != value)
				{
					_fileSelected = value;
					NotifyPropertyChanged("FileSelected");
				}
			}
		}
		/// <summary>
		/// IsDefineByStartEnd and IsDefineByStartOrientation are complementary views of
		/// _defineGeometryBy, and a change through either notifies both so paired bound controls
		/// stay consistent. For example, setting this to false while already StartOrientationLength
		/// changes nothing and raises nothing.
		/// </summary>
		public bool IsDefineByStartEnd
		{
			get
			{
				return (_defineGeometryBy == DefineGeometryBy.StartEnd);
			}
			set
			{
				var tmp = value ? DefineGeometryBy.StartEnd : DefineGeometryBy.StartOrientationLength;
				if (_defineGeometryBy != tmp)
				{
					_defineGeometryBy = tmp;
					NotifyPropertyChanged("IsDefineByStartEnd");
					NotifyPropertyChanged("IsDefineByStartOrientation");
				}
			}
		}
		public bool IsDefineByStartOrientation
		{
			get
			{
				return (_defineGeometryBy == DefineGeometryBy.StartOrientationLength);
			}
			set
			{
				var tmp = value ? DefineGeometryBy.StartOrientationLength : DefineGeometryBy.StartEnd;
				if (_defineGeometryBy != tmp)
				{
					_defineGeometryBy = tmp;
					NotifyPropertyChanged("IsDefineByStartOrientation");
					NotifyPropertyChanged("IsDefineByStartEnd");
				}
			}
		}
		public LineSegmentOrientationType OrientationType
		{
			get
			{
				return _orientationType;
			}

			set
			{
				if (_orientationType != value)
				{
					_orientationType = value;
					NotifyPropertyChanged("OrientationType");
				}
			}
		}
		public bool ImportProperties
		{
			get
			{
				return _importProperties;
			}

			set
			{
				if (_importProperties != value)
				{
					_importProperties = value;
					NotifyPropertyChanged("ImportProperties");
				}
			}
		}	
		public bool ImportStagingSettings
		{
			get
			{
				return _importStagingSettings;
			}

			set
			{
				if (_importStagingSettings != value)
				{
					_importStagingSettings = value;
					NotifyPropertyChanged("ImportStagingSettings");
				}
			}
		}
		public virtual bool AutoRemoveInExcavated
		{
			get
			{
				return _autoRemoveInExcavated;
			}

			set
			{
				if (_autoRemoveInExcavated != value)
				{
					_autoRemoveInExcavated = value;
					NotifyPropertyChanged("AutoRemoveInExcavated");
				}
			}
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// A cancelled or closed dialog leaves both properties untouched, because GetValueOrDefault
		/// turns a null result into false.
		/// </summary>
		protected virtual void OnBrowse(object obj)
		{
			var dialog = new OpenFileDialog
			{
				Filter = "Text files (*.txt; *.csv)|*.txt; *.csv",
				Multiselect = false
			};

			if (dialog.ShowDialog().GetValueOrDefault())
			{
				this.FileName = dialog.FileName;
				this.FileSelected = true;
			}
		}
		#endregion
	}
}
