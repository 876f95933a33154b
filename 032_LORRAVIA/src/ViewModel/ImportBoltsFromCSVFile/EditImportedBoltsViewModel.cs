/*
 * Drives a dialog that edits an existing imported bolt group: its name, bolt properties, install
 * and removal stages, auto-removal flag, and per-bolt geometry shown in a grid as start point,
 * trend, plunge and length. The constructor reads these from the node, builds the grid rows and
 * starts a temporary-geometry preview through the nested EditPropertyPreviewer. Grid edits, row
 * additions and deletions and bolt-property changes are sent to that preview by index. A count of
 * invalid rows plus stage validation set HasInvalidData, which blocks OnOkay, and Cleanup detaches
 * the handlers subscribed here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using devDept.Geometry;
using LORRAVIA.Bolts;
using LORRAVIA.GenericViewModel;
using LORRAVIA.ViewModel.BoltUtilities;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using SystemIcons = System.Drawing.SystemIcons;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public class EditImportedBoltsViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Grid rows are created in the order of node.BoltGeometryDataList, and the same list is
        /// handed to the preview, so the index-based preview updates below rely on both keeping
        /// that order.
        /// </summary>
        public EditImportedBoltsViewModel(ImportedBoltGeometryNode node, ICAD3DProject proj, IReadOnlyObservableCollection<Stage> stages, ICollectionView boltCollectionView, bool isMultiStage = false)
        {
            m_importedBoltGeometryNodeName = node.Name;
            m_proj = proj;

            m_stages = stages;
            InstallStageList = new ObservableCollection<Stage>(stages);

            var prop = node.Property;
            m_installStage = prop.StagingSettings.InstallStage;
            m_removalStage = prop.StagingSettings.RemovalStage;

            // Only BoltData items of the view's underlying source collection are copied, so any
            // filter or sort on the view is ignored.
            BoltPropertiesLibrary = boltCollectionView.SourceCollection.OfType<BoltData>().ToList();

            m_selectedBoltData = prop.ImportedBoltData;

            var data = node.BoltGeometryDataList;
            IsMultiStage = isMultiStage;
            // The counter starts at zero and afterwards changes only when a row reports an IsValid
            // change, so it tracks rows that became invalid during editing minus those that became
            // valid again.
            m_invalidRows = 0;

            GenerateStartEndPointsViewModel(data);
            AutoRemoveInExcavated = node.BoltAppProps.AutoRemoveInExcavated;

            Previewer = new EditPropertyPreviewer(proj.GeomGraph.TemporaryGeom, data, prop, node);
            Previewer.StartPreview();
        }

        public override string DefaultTitle => "Edit Imported Bolts";

        /// <summary>
        /// Converts the system warning icon into a WPF ImageSource, creating a new bitmap on every
        /// read.
        /// </summary>
        public ImageSource WarningIconSource => Imaging.CreateBitmapSourceFromHIcon(
            SystemIcons.Warning.Handle,
            System.Windows.Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());

        public StartTrendPlungeLengthPointsDataGridViewModel StartTrendPlungeLengthPointsPointsViewModel { get; private set; }

        public string ImportedBoltGeometryNodeName
        {
            get => m_importedBoltGeometryNodeName;
            set
            {
                if (m_importedBoltGeometryNodeName == value)
                {
                    return;
                }

                m_importedBoltGeometryNodeName = value;
                NotifyPropertyChanged(nameof(ImportedBoltGeometryNodeName));
            }
        }

        /*Stores selected bolt properties*/
        public BoltData SelectedBoltData
        {
            get => m_selectedBoltData;
            set
            {
                // Uses IsPropertyEqual rather than reference equality, so assigning a different
                // BoltData with equal properties neither notifies nor updates the preview.
                if (m_selectedBoltData.IsPropertyEqual(value))
                {
                    return;
                }

                m_selectedBoltData = value;
                NotifyPropertyChanged(nameof(SelectedBoltData));

                Previewer.SetBoltData(value);
            }
        }

        /*Stores Installation Stage*/
        public Stage InstallStage
        {
            get => m_installStage;
            set
            {
                if (m_installStage.Equals(value))
                {
                    return;
                }

                m_installStage = value;

                // In a staged project, if the current removal stage is not after the new install
                // stage, removal is reset to Stage.AFTER_LAST; for example, moving install onto
                // the current removal stage pushes removal past the last stage. Unstaged projects
                // keep the removal stage as it is. RemovalStageList and HasInvalidData are
                // re-announced because both depend on InstallStage.
                if (m_proj is IStagedProject proj)
                {
                    if (proj.lessThanOrEqual(RemovalStage, value))
                    {
                        RemovalStage = Stage.AFTER_LAST;
                    }
                }
                
                NotifyPropertyChanged(nameof(InstallStage));
                NotifyPropertyChanged(nameof(RemovalStageList));
                NotifyPropertyChanged(nameof(HasInvalidData));
            }
        }

        /*Stores the Removal Stage*/
        public Stage RemovalStage
        {
            get => m_removalStage;
            set
            {
                if (m_removalStage.Equals(value))
                {
                    return;
                }

                m_removalStage = value;
                // HasInvalidData is re-announced because stage validation reads RemovalStage.
                NotifyPropertyChanged(nameof(RemovalStage));
                NotifyPropertyChanged(nameof(HasInvalidData));
            }
        }

        /*Stores Bolt Properties library*/
        public List<BoltData> BoltPropertiesLibrary { get; }

        /*Stores available Staging Panel list of Installation Stages*/
        public ObservableCollection<Stage> InstallStageList { get; }

        /*Stores available Staging Panel list of Removal Stages*/
        public ObservableCollection<Stage> RemovalStageList
        {
            get
            {
                if (m_proj is IStagedProject proj)
                {
                    // Rebuilt on every read: in a staged project it holds the stages strictly
                    // after InstallStage followed by Stage.AFTER_LAST. Otherwise it returns the
                    // shared list containing only Stage.AFTER_LAST.
                    ObservableCollection<Stage> list = new ObservableCollection<Stage>(m_stages.Where(s => proj.lessThan(InstallStage, s)));
                    list.Add(Stage.AFTER_LAST);
                    return list;
                }

                return _defaultUnstagedRemovalStageList;
            }

        }

        public bool IsMultiStage { get; }

        public bool HasInvalidData
        {
            get
            {
                // True when any row is counted invalid or when, in a multi-stage project, the
                // install and removal pair fails StagingSettingsValidator.
                return m_invalidRows > 0 || !IsStageSettingValid();
            }
        }

        public bool AutoRemoveInExcavated
        {
            get => m_autoRemoveInExcavated;
            set
            {
                if (m_autoRemoveInExcavated == value)
                {
                    return;
                }

                m_autoRemoveInExcavated = value;
                NotifyPropertyChanged(nameof(AutoRemoveInExcavated));
            }
        }

        /// <summary>
        /// Maps each grid column key to a tuple of header text, zero-based column position and a
        /// boolean flag, all passed to StartTrendPlungeLengthPointsDataGridViewModel.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, int, bool>> _columns = new Dictionary<string, Tuple<string, int, bool>>()
        {
            // column name to column property
            {"StartX", new Tuple<string, int, bool>("Start X", 0, true)},
            {"StartY", new Tuple<string, int, bool>("Start Y", 1, true)},
            {"StartZ", new Tuple<string, int, bool>("Start Z", 2, true)},
            {"Trend", new Tuple<string, int, bool>("Trend", 3, true)},
            {"Plunge", new Tuple<string, int, bool>("Plunge", 4, true)},
            {"Length", new Tuple<string, int, bool>("Length", 5, true)},
        };

        private void GenerateStartEndPointsViewModel(ObservableCollection<ImportedBoltGeometryData> importedBoltGeometryDataList)
        {
            var points = new DelayedObservableCollection<StartTrendPlungeLengthPoint>();

            _pointCollectionManager = new TreePointCollectionManager();

            foreach (var data in importedBoltGeometryDataList)
            {
                var startX = data.StartX;
                var startY = data.StartY;
                var startZ = data.StartZ;

                // Stored geometry is start and end points, so each row converts them to trend,
                // plunge and length for display. Each point is also registered with
                // _pointCollectionManager, which later maps a point back to its index.
                var vecTPL = GeometryDataConverter.ConvertFromStartEndPointsToStartTrendPlungeLength(startX, startY, startZ, data.EndX, data.EndY, data.EndZ);
                var pt = new StartTrendPlungeLengthPoint(startX, startY, startZ, vecTPL.Item1, vecTPL.Item2, vecTPL.Item3, data);
                points.Add(pt);
                _pointCollectionManager.Add(pt);
            }

            StartTrendPlungeLengthPointsPointsViewModel = new StartTrendPlungeLengthPointsDataGridViewModel(points, _columns);

            if (StartTrendPlungeLengthPointsPointsViewModel == null)
            {
                return;
            }

            // Bind to PropertyChangedEvent for each point view model 
            foreach (var point in StartTrendPlungeLengthPointsPointsViewModel.points)
            {
                if (point == null) continue;

                point.PropertyChanged += StartTrendPlungeLengthPointOnPropertyChanged;
            }

            StartTrendPlungeLengthPointsPointsViewModel.PointCollectionChanged += PointCollectionChanged;
        }

        public override void OnOkay(object parameter)
        {
            // While HasInvalidData is true, the dialog shows an error box and stays open; only
            // valid data reaches base.OnOkay.
            if (HasInvalidData)
            {
                MessageBox.Show($@"Invalid data inputs found.{'\n'}Make changes to your data and try again.", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            base.OnOkay(parameter);
        }

        public override void Cleanup()
        {
            if (StartTrendPlungeLengthPointsPointsViewModel != null)
            {
                StartTrendPlungeLengthPointsPointsViewModel.PointCollectionChanged -=
                    PointCollectionChanged;

                // Unsubscribes from every point the grid holds at cleanup time, which includes
                // rows added later through PointCollectionChanged.
                foreach (var point in StartTrendPlungeLengthPointsPointsViewModel.points)
                {
                    if (point == null) continue;

                    point.PropertyChanged -= StartTrendPlungeLengthPointOnPropertyChanged;
                }
            }
            base.Cleanup();
        }

        private bool IsStageSettingValid()
        {
            // Single-stage projects always pass; multi-stage ones use the Res flag from
            // StagingSettingsValidator.
            return !IsMultiStage || IsMultiStage && StagingSettingsValidator.Validate(m_stages, InstallStage, RemovalStage).Res;
        }

        public EditPropertyPreviewer Previewer { get; }

        private void StartTrendPlungeLengthPointOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is StartTrendPlungeLengthPoint point))
            {
                return;
            }

            switch (e.PropertyName)
            {
                // An IsValid change moves the invalid-row count by one in either direction. A row
                // turning invalid also clears its preview entry by passing null at its index.
                // Points the collection manager cannot find are ignored.
                case nameof(StartTrendPlungeLengthPoint.IsValid):
                    var idx = GetIndex(point);
                    if (idx < 0)
                    {
                        return;
                    }

                    if (point.IsValid)
                    {
                        m_invalidRows--;
                    }
                    else
                    {
                        m_invalidRows++;
                        Previewer.SetBoltEntry(idx, null);
                    }

                    NotifyPropertyChanged(nameof(HasInvalidData));
                    break;
                case nameof(StartTrendPlungeLengthPoint.StartX):
                case nameof(StartTrendPlungeLengthPoint.StartY):
                case nameof(StartTrendPlungeLengthPoint.StartZ):
                case nameof(StartTrendPlungeLengthPoint.Plunge):
                case nameof(StartTrendPlungeLengthPoint.Length):
                case nameof(StartTrendPlungeLengthPoint.Trend):
                    // Coordinate or orientation edits refresh the preview entry at the point's
                    // index with its current geometry, but only while the row is valid.
                    if (point.IsValid)
                    {
                        var index = GetIndex(point);
                        Previewer.SetBoltEntry(index, point.GeometryData.ImportedGeometryData);
                    }
                    break;
            }
        }

        private int GetIndex(StartTrendPlungeLengthPoint point) => _pointCollectionManager.IndexOf(point);

        private void PointCollectionChanged(object sender, EventArgs e)
        {
            if (!(e is StartTrendPlungeLengthPointsDataGridViewModel.NotifyPointCollectionChangedEventArgs args))
            {
                return;
            }

            // Added rows are subscribed and inserted into the collection manager at their grid
            // index, so later index lookups shift with them. A single added row is inserted into
            // the preview at that index, while several are appended to the end of the preview
            // entries.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                var addedIdxList = args.NewIndices;
                List<ImportedBoltGeometryData> addedGeometryDataList = new List<ImportedBoltGeometryData>();

                foreach (var idx in addedIdxList)
                {
                    var point = StartTrendPlungeLengthPointsPointsViewModel.points[idx];
                    point.PropertyChanged += StartTrendPlungeLengthPointOnPropertyChanged;
                    _pointCollectionManager.Insert(idx, point);

                    addedGeometryDataList.Add(point.GeometryData.ImportedGeometryData);
                }

                if (addedGeometryDataList.Count == 1)
                {
                    Previewer.InsertBoltEntry(addedIdxList.First(), addedGeometryDataList.First());
                }
                else if (addedGeometryDataList.Count > 1)
                {
                    Previewer.AppendBoltEntries(addedGeometryDataList);
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                // Each removed point is looked up by index in the grid collection, then
                // unsubscribed and dropped from the collection manager before the preview deletes
                // the same indices. This requires the indices to still point at the rows being
                // removed when this handler runs.
                var deletedIdxList = args.ToDeleteIndices;
                foreach (var idx in deletedIdxList)
                {
                    var point = StartTrendPlungeLengthPointsPointsViewModel.points[idx];
                    point.PropertyChanged -= StartTrendPlungeLengthPointOnPropertyChanged;
                    _pointCollectionManager.Remove(point);
                }

                Previewer.DeleteBoltEntries(deletedIdxList);
            }
        }

        private readonly ICAD3DProject m_proj;

        private string m_importedBoltGeometryNodeName;

        private BoltData m_selectedBoltData;

        private Stage m_installStage;
        private Stage m_removalStage;

        private readonly IReadOnlyObservableCollection<Stage> m_stages;

        private int m_invalidRows;
        private TreePointCollectionManager _pointCollectionManager;
        /// <summary>
        /// Static and shared by every instance; returned as the removal stage list for unstaged
        /// projects.
        /// </summary>
        private static ObservableCollection<Stage> _defaultUnstagedRemovalStageList = new ObservableCollection<Stage>{ Stage.AFTER_LAST };
        private bool m_autoRemoveInExcavated;

        /// <summary>
        /// Wraps a preview held in the project's temporary geometry. StartPreview must run first,
        /// because every method except EndPreview goes through the preview node it captures.
        /// </summary>
        public class EditPropertyPreviewer
        {
            public EditPropertyPreviewer(TemporaryGeometry tempGeom, IEnumerable<ImportedBoltGeometryData> geometryDataList, ImportedBoltProperty boltProperty, ImportedBoltGeometryNode nodeToEdit)
            {
                _tempGeom = tempGeom;
                _geometryDataList = geometryDataList;
                _boltProperty = boltProperty;
                _nodeToEdit = nodeToEdit;
            }

            public bool StartPreview()
            {
                // Sets the action as the current preview and keeps the first
                // PreviewEditImportedBoltsGeometryNode among the returned motion targets.
                var action = new PreviewEditImportedBoltsAction(_tempGeom, _geometryDataList, _boltProperty, _nodeToEdit, false);
                _tempGeom.SetPreview(action, false, false, out var motionTargets);

                _previewNode = motionTargets.OfType<PreviewEditImportedBoltsGeometryNode>().First();
                return _previewNode != null;
            }

            public void SetBoltData(BoltData boltData)
            {
                // Changes the property on the preview node, not on the node being edited.
                _previewNode.PreviewProperty.ImportedBoltData = boltData;
            }

            public void SetBoltEntry(int idx, ImportedBoltGeometryData geometryData)
            {
                _previewNode.OnSetBoltEntry(idx, geometryData);
            }

            public void InsertBoltEntry(int idx, ImportedBoltGeometryData geometryData)
            {
                _previewNode.OnInsertNewBoltEntry(idx, geometryData);
            }

            public void AppendBoltEntries(IEnumerable<ImportedBoltGeometryData> boltGeometryDataList)
            {
                _previewNode.OnAppendNewBoltEntries(boltGeometryDataList);
            }

            public void DeleteBoltEntries(IEnumerable<int> indices)
            {
                _previewNode.OnDeleteBoltEntries(indices);
            }

            /// <summary>
            /// Returns a new list, so adding or removing items in the result does not change the
            /// preview node's collection.
            /// </summary>
            public IEnumerable<ImportedBoltGeometryData> GetBoltEntries()
            {
                return _previewNode.BoltEntries.ToList();
            }

            public void EndPreview()
            {
                _tempGeom.EndPreview();
            }

            private readonly TemporaryGeometry _tempGeom;
            private readonly IEnumerable<ImportedBoltGeometryData> _geometryDataList;
            private readonly ImportedBoltProperty _boltProperty;
            private readonly ImportedBoltGeometryNode _nodeToEdit;

            private PreviewEditImportedBoltsGeometryNode _previewNode;
        }
    }
}
