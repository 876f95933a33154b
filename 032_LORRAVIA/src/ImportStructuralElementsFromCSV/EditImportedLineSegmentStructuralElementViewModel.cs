using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DevExpress.Xpf.Grid;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using LORRAVIA.UserInterface.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UnitParsingConverter;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
	/// <summary>
	/// Edit dialog for an imported node; keeps the grid rows, the preview entries and the per-row
	/// PropertyChanged subscriptions in step, and Cleanup must undo every subscription made here.
	/// </summary>
	public class EditImportedLineSegmentStructuralElementViewModel : DialogViewModelBase
	{
		/// <summary>
		/// Column key to display name, column position and a flag; the manager gets its own copy so
		/// it cannot alter this shared static table.
		/// </summary>
		private static readonly Dictionary<string, Tuple<string, int, bool>> Columns = new Dictionary<string, Tuple<string, int, bool>>
		{
			{ "StartX", Tuple.Create("Start X", 0, true) },
			{ "StartY", Tuple.Create("Start Y", 1, true) },
			{ "StartZ", Tuple.Create("Start Z", 2, true) },
			{ "Trend", Tuple.Create("Trend", 3, true) },
			{ "Plunge", Tuple.Create("Plunge", 4, true) },
			{ "Length", Tuple.Create("Length", 5, true) }
		};

		private string _nodeName;
		private readonly LineSegmentPointCollectionManager _pointCollectionManager;
		private bool _autoRemoveInExcavated;

		/// <summary>
		/// Shared property/stage editing viewmodel for this node.
		/// </summary>
		public PropertyEditVM PropertyEditVM { get; }

		/// <summary>
		/// previewer for this node.
		/// </summary>
		public EditImportedLineSegmentStructuralElementPreviewer Previewer { get; }

		/// <summary>
		/// message service used to display informational dialogs.
		/// </summary>
		public IMessageBoxService MessageBoxService { get; set; }

		/// <summary>
		/// Initializes a new instance of the EditImportedLineSegmentStructuralElementViewModel class.
		/// </summary>
		/// <param name="node"></param>
		public EditImportedLineSegmentStructuralElementViewModel(
			LineSegmentStructuralElementGeometryNode node,
			Vector3D globalOffset,
			string defaultTitle,
			bool isMultiStage,
			bool autoRemoveInExcavated,
			PropertyEditVM propertyEditVM,
			EditImportedLineSegmentStructuralElementPreviewer previewer = null)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			if (defaultTitle == null)
			{
				throw new ArgumentNullException(nameof(defaultTitle));
			}

			if (propertyEditVM == null)
			{
				throw new ArgumentNullException(nameof(propertyEditVM));
			}

			Title = defaultTitle;

			PropertyEditVM = propertyEditVM;
			PropertyEditVM.PropertyChanged += OnPropertyEditPropertyChanged;

			_nodeName = node.Name;
			AutoRemoveInExcavated = autoRemoveInExcavated;
			_pointCollectionManager = new LineSegmentPointCollectionManager(
				node.GeometryDataList, globalOffset, new Dictionary<string, Tuple<string, int, bool>>(Columns));
			_pointCollectionManager.InvalidRowCountChanged += OnInvalidRowCountChanged;
			// The manager subscribes to its rows before the previewer hooks them, so validity is
			// already tracked when preview events start arriving.
			_pointCollectionManager.SubscribeAll();

			Previewer = previewer;
			if (Previewer != null)
			{
				// Rows are only hooked when a previewer exists; Cleanup unhooks under the same
				// condition, so both must change together.
				DataGridViewModel.PointCollectionChanged += OnPreviewPointCollectionChanged;
				foreach (LineSegmentStartTrendPlungeLengthPoint point in DataGridViewModel.points)
				{
					if (point != null)
					{
						point.PropertyChanged += OnPreviewPointPropertyChanged;
					}
				}

				// Called after the hooks are attached; the return value is ignored, and a false
				// result only leaves the entry calls as no-ops.
				Previewer.StartPreview();
			}
		}

		/// <summary>
		/// defines the default dialog title.
		/// </summary>
		public override string DefaultTitle
		{
			// Returns empty; the shown title comes from defaultTitle, set in the constructor.
			get { return ""; }
		}

		/// <summary>
		/// Gets or sets the name of the node.
		/// </summary>
		public string NodeName
		{
			get
			{
				return _nodeName;
			}

			set
			{
				if (_nodeName != value)
				{
					_nodeName = value;
					NotifyPropertyChanged(nameof(NodeName));
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether any row contains invalid geometry data.
		/// </summary>
		/// <remarks>
		/// This property reports whether at least on of the datagridpoint object is invalid, or whether invalid property input is inputted.
		/// When true, the UI should disable accepting geometry edits.
		/// </remarks>
		public bool HasInvalidData
		{
			get { 
				// True if any grid row is invalid or the stage setting is invalid; both sources
				// raise a change notification for this property.
				return _pointCollectionManager.HasInvalidRows || !this.PropertyEditVM.StageSettingValid;
			}
		}
		private void OnPropertyEditPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(PropertyEditVM.StageSettingValid))
			{
				NotifyPropertyChanged(nameof(HasInvalidData));
			}
			else if (args.PropertyName == nameof(PropertyEditVM.SelectedPropertyData))
			{
				// Only the property choice reaches the preview; stage changes only affect
				// validity.
				Previewer?.SetProperty(PropertyEditVM.SelectedPropertyData);
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the elements are removed automatically
		/// when excavated.
		/// </summary>
		public bool AutoRemoveInExcavated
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
					NotifyPropertyChanged(nameof(AutoRemoveInExcavated));
				}
			}
		}

		public LineSegmentPointsDataGridViewModel DataGridViewModel => _pointCollectionManager.DataGridViewModel;

		public ImageSource WarningIconSource =>
			Imaging.CreateBitmapSourceFromHIcon(
				SystemIcons.Warning.Handle,
				Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());

		public List<LineSegmentStructuralElementGeometry> GetEditedGeometryList()
		{
			return _pointCollectionManager.GetEditedGeometryList();
		}
		
		/// <summary>
		/// Executes the Okay action. If the command has been set, it is invoked and any additional
		/// work is done in this viewmodel.
		/// </summary>
		/// <param name="parameter"></param>
		public override void OnOkay(object parameter)
		{
			// If grid contains validation errors, stop the save.
			// Do NOT close the dialog.
			if (HasInvalidData)
			{
				var msg = string.Join("\n",
				    "Invalid data inputs found.",
				    "Make changes to your data and try again.");

				// With no message service set, the dialog still stays open but shows no reason.
				MessageBoxService?.ShowMessageBox(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			base.OnOkay(parameter);
		}

		/// <summary>
		/// Clears the temporary object from scene.
		/// </summary>
		public override void Cleanup()
		{
			// Ends the preview before unhooking; unhooking afterwards stops late row events from
			// reaching a finished preview.
			Previewer?.EndPreview();
			if (Previewer != null)
			{
				DataGridViewModel.PointCollectionChanged -= OnPreviewPointCollectionChanged;
				foreach (LineSegmentStartTrendPlungeLengthPoint point in DataGridViewModel.points)
				{
					if (point != null)
					{
						point.PropertyChanged -= OnPreviewPointPropertyChanged;
					}
				}
			}

			_pointCollectionManager.InvalidRowCountChanged -= OnInvalidRowCountChanged;
			_pointCollectionManager.UnsubscribeAll();

			PropertyEditVM.PropertyChanged -= OnPropertyEditPropertyChanged;
			base.Cleanup();
		}

		private void OnInvalidRowCountChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(HasInvalidData));
		}

		#region Preview helpers

		/// <summary>
		/// Only these names touch preview geometry; changes to other properties skip the preview
		/// update. IsValid is included so a row becoming valid or invalid redraws.
		/// </summary>
		private static readonly HashSet<string> PreviewGeometryPropertyNames = new HashSet<string>(StringComparer.Ordinal)
		{
			nameof(LineSegmentStartTrendPlungeLengthPoint.StartX),
			nameof(LineSegmentStartTrendPlungeLengthPoint.StartY),
			nameof(LineSegmentStartTrendPlungeLengthPoint.StartZ),
			nameof(LineSegmentStartTrendPlungeLengthPoint.Trend),
			nameof(LineSegmentStartTrendPlungeLengthPoint.Plunge),
			nameof(LineSegmentStartTrendPlungeLengthPoint.Length),
			nameof(LineSegmentStartTrendPlungeLengthPoint.IsValid)
		};

		/// <summary>
		/// Syncs preview geometry list structure to match the grid rows.
		/// </summary>
		private void OnPreviewPointCollectionChanged(object sender, EventArgs e)
		{
			if (Previewer == null)
			{
				return;
			}

			var args = e as LineSegmentPointsDataGridViewModel.NotifyPointCollectionChangedEventArgs;
			if (args == null)
			{
				return;
			}

			var points = DataGridViewModel.points;

			// One new index is treated as an insert at that position, more than one as an append
			// at the end, so multi-row adds are assumed to land at the end of the grid.
			if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				// Insert: contiguous indices means a single-row insertion.
				// Append: contiguous indices means a multi-row append.
				if (args.NewIndices.Count == 1)
				{
					int index = args.NewIndices[0];
					if (index >= 0 && index < points.Count)
					{
						var point = points[index];
						if (point != null)
						{
							Previewer.InsertSegmentEntry(index, point.Geometry);
							point.PropertyChanged += OnPreviewPointPropertyChanged;
						}
					}
				}
				else if (args.NewIndices.Count > 1)
				{
					var geoms = new List<LineSegmentStructuralElementGeometry>();
					foreach (int index in args.NewIndices)
					{
						if (index < 0 || index >= points.Count)
						{
							continue;
						}

						var point = points[index];

						// Missing and invalid rows get a null entry, as in the row handler, so the
						// preview list stays aligned with the grid.
						geoms.Add(point != null && point.IsValid ? point.Geometry : null);
					}

					if (geoms.Count > 0)
					{
						Previewer.AppendSegmentEntries(geoms);
					}

					foreach (int index in args.NewIndices)
					{
						if (index >= 0 && index < points.Count && points[index] != null)
						{
							points[index].PropertyChanged += OnPreviewPointPropertyChanged;
						}
					}
				}
			}
			else if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				// Handlers are removed by looking up each index in the current list, so the rows
				// must still be present when this event fires.
				foreach (int index in args.ToDeleteIndices)
				{
					if (index >= 0 && index < points.Count)
					{
						var point = points[index];
						if (point != null)
						{
							point.PropertyChanged -= OnPreviewPointPropertyChanged;
						}
					}
				}
				Previewer.DeleteSegmentEntries(args.ToDeleteIndices);
			}
		}

		/// <summary>
		/// Updates a single preview entry when any row geometry field changes.
		/// Invalid rows are indicated by passing a null geometry entry.
		/// </summary>
		private void OnPreviewPointPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Previewer == null || e?.PropertyName == null)
			{
				return;
			}

			if (!PreviewGeometryPropertyNames.Contains(e.PropertyName))
			{
				return;
			}

			var point = sender as LineSegmentStartTrendPlungeLengthPoint;
			if (point == null)
			{
				return;
			}

			// Looks the row up by reference, because the row's own index shifts as rows are
			// inserted or deleted.
			int index = _pointCollectionManager.IndexOf(point);
			if (index < 0)
			{
				return;
			}

			// null indicates "invalid" and leads to NaN preview entries.
			var geom = point.IsValid ? point.Geometry : null;
			Previewer.SetSegmentEntry(index, geom);
		}
		#endregion
	}
}
