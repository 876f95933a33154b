/*
 * Lets the user pick which geometry nodes to collapse by ranking them on a measure read from
 * CollapseSettings.Ranges and selecting the small ones. Nodes become VolumeViewModel rows.
 * updateWithSortMethod sorts these rows into AllVolumeViewModelsRaw. ReProcessData copies, trims
 * and transforms their measures into AllVolumeViewModels, and ProcessDataForChartType turns those
 * into line-plot and histogram series. Each collapse mode selects differently: by ratio to the
 * largest, by keeping the N largest, by a typed threshold, or by a threshold clicked on the chart.
 * Selection is mirrored to and from the 3D view through events, with _respondToSelection muting
 * the echo of changes the window makes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Charts;
using devDept.Geometry;
using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for CollapseSmallVolumesWindow.xaml
    /// </summary>
    public partial class CollapseSmallVolumesWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Selection strategies the mode setter switches between. AUTOMATIC picks measures at most
        /// 1% of the largest, and NUMBER_OF_REMAINING leaves the NumVolumesToKeep largest
        /// unselected. REMOVE_LESS_THAN uses SimpleThresholdValue, while ADVANCED uses the
        /// chart-driven ThresholdValue together with trimming and data transforms.
        /// </summary>
        public enum eCollapseMode { AUTOMATIC, NUMBER_OF_REMAINING, REMOVE_LESS_THAN, ADVANCED }

        /// <summary>
        /// Bounds for the keep-count input. The lower bound is fixed at 2. The upper bound is one
        /// less than the number of ranked nodes, so at least one node is still selected, and it
        /// falls back to Int32.MaxValue before any ranking exists.
        /// </summary>
        public int MinNumVolumesToKeep { get { return 2; } }
        public int MaxNumVolumesToKeep { get { return this.AllVolumeViewModelsRaw == null ? Int32.MaxValue : this.AllVolumeViewModelsRaw.Count - 1; } }

        /// <summary>
        /// Supplies the unit suffixes used in SelectionString and in the remove button label; it is
        /// set once in the constructor.
        /// </summary>
        public Units WindowUnits { get; }

        /// <summary>
        /// View control whose SelectedNodes are read back when an external selection reset has to
        /// be reconciled in OnGeometryNodesSelectionFinalized.
        /// </summary>
        private ActivePieces _activePieces;
        /// <summary>
        /// Last value under the chart crosshair and whether one was present. storeCrosshairHittest
        /// writes them as the pointer moves, and userClickOnChart turns a valid one into
        /// ThresholdValue.
        /// </summary>
        private bool _validSamplerValue;
        private double _samplerValue;

        /// <summary>
        /// Backing field for the mode. The constructor writes it directly, so none of the setter's
        /// selection work runs before the ranked data exists.
        /// </summary>
        private eCollapseMode _currentCollapseMode = eCollapseMode.AUTOMATIC;
        public eCollapseMode CurrentCollapseMode
        {
            get
            {
                return this._currentCollapseMode;
            }
            set
            {
                // Keeps the previous mode so the branch below can tell when ADVANCED is being
                // left.
                eCollapseMode modeDifference = this._currentCollapseMode;
                if ( this._currentCollapseMode != value )
                {
                    this._currentCollapseMode = value;

                    // Entering ADVANCED only enlarges the window to fit the chart; the data itself
                    // is rebuilt in the switch below.
                    if ( value == eCollapseMode.ADVANCED )
                    {
                        this.Width = 1000;
                        this.Height = 800;
                    }
                    else if ( value != eCollapseMode.ADVANCED && modeDifference == eCollapseMode.ADVANCED )
                    {
                        // Leaving ADVANCED resets the sort to VOLUME and drops any transform, so
                        // the simple modes start from raw volumes. The mode field already holds
                        // the new value, so the reprocessing done here keeps every node instead of
                        // trimming NumFilteredVolumes of them.
                        this.CollapseSettings.SortMethod = CollapseSmallVolumeSettings.VolumeSortMethod.VOLUME;
                        this.DataModification = CollapseSmallVolumeSettings.eDataModifications.NONE;
                        this.updateWithSortMethod();
                        this.Width = 700;
                        this.Height = 250;
                    }

                    // Reapplies the new mode's selection rule to the current rows. For example,
                    // NUMBER_OF_REMAINING with NumVolumesToKeep 2 over 10 rows selects the 8
                    // smallest.
                    switch ( value )
                    {
                        case eCollapseMode.AUTOMATIC:
                            this.PerformAutomaticSelection();
                            break;

                        case eCollapseMode.NUMBER_OF_REMAINING:
                            this.SelectSmallestVolumes( this.NumVolumesToKeep );
                            break;

                        case eCollapseMode.REMOVE_LESS_THAN:
                            this.SelectBelowThreshold( this.SimpleThresholdValue );
                            break;

                        case eCollapseMode.ADVANCED:
                            // Assigning NaN always passes the setter's inequality check, because
                            // NaN != NaN is true. SelectBelowThreshold(NaN) therefore runs and
                            // deselects every row, since all comparisons with NaN are false.
                            // updateWithSortMethod then rebuilds the ranking, the trim and the
                            // transformed copies for the chart.
                            this.ThresholdValue = double.NaN;
                            this.updateWithSortMethod();
                            break;
                    }

                    // The Is* flags are computed from the mode field, so they are announced
                    // alongside the mode for bound controls to refresh.
                    this.NotifyPropertyChanged( "CurrentCollapseMode" );
                    this.NotifyPropertyChanged( "CollapseModeIsAdvanced" );
                    this.NotifyPropertyChanged( "CollapseModeIsNumberOfVolumes" );
                    this.NotifyPropertyChanged( "CollapseModeIsThreshold" );
                }
            }
        }

        public bool CollapseModeIsAdvanced { get { return this._currentCollapseMode == eCollapseMode.ADVANCED; } }

        public bool CollapseModeIsNumberOfVolumes { get { return this._currentCollapseMode == eCollapseMode.NUMBER_OF_REMAINING; } }
        public bool CollapseModeIsThreshold { get { return this._currentCollapseMode == eCollapseMode.REMOVE_LESS_THAN; } }

        /// <summary>
        /// Transform that ReProcessData applies to the displayed measures; NONE keeps the raw
        /// values.
        /// </summary>
        private CollapseSmallVolumeSettings.eDataModifications _dataModification = CollapseSmallVolumeSettings.eDataModifications.NONE;
        public CollapseSmallVolumeSettings.eDataModifications DataModification
        {
            get
            {
                return this._dataModification;
            }
            set
            {
                if ( this._dataModification != value )
                {
                    this._dataModification = value;
                    // A cumulative distribution is not drawn as a histogram: choosing it while the
                    // histogram is shown switches the chart to the line plot first. That ChartType
                    // assignment does not loop back here, because IsHistogram is then false.
                    if ( this.IsCumulativeDistribution && this.IsHistogram )
                    {
                        this.ChartType = eChartTypes.LINE_PLOT;
                    }
                    // Recomputes the transformed copies and the chart data at once. This also
                    // replaces AllVolumeViewModels with fresh copies, which start unselected.
                    this.ReProcessData();
                    this.NotifyPropertyChanged( "DataModification" );
                    this.NotifyPropertyChanged( "IsNormalized" );
                    this.NotifyPropertyChanged( "IsLogarithm" );
                    this.NotifyPropertyChanged( "IsCubeRoot" );
                    this.NotifyPropertyChanged( "IsCumulativeDistribution" );
                }
            }
        }

        public enum eChartTypes { HISTOGRAM, LINE_PLOT }
        /// <summary>
        /// Chart currently shown. Both series are computed regardless; the type only decides how
        /// crosshair hits are read and whether CUMULATIVE_DISTRIBUTION may stay active.
        /// </summary>
        eChartTypes _chartType = eChartTypes.LINE_PLOT;
        public eChartTypes ChartType
        {
            get
            {
                return this._chartType;
            }
            set
            {
                if ( this._chartType != value )
                {
                    this._chartType = value;
                    // Mirror of the rule in DataModification: picking the histogram while a
                    // cumulative distribution is active drops the transform to NONE, which
                    // reprocesses the data.
                    if ( this.IsHistogram && this.IsCumulativeDistribution )
                    {
                        this.DataModification = CollapseSmallVolumeSettings.eDataModifications.NONE;
                    }
                    this.NotifyPropertyChanged( "ChartType" );
                }
                // These two are raised even when the value did not change, so bound controls
                // re-read them on every assignment.
                this.NotifyPropertyChanged( "IsHistogram" );
                this.NotifyPropertyChanged( "IsLinePlot" );
            }
        }

        public bool IsCumulativeDistribution { get { return this._dataModification == CollapseSmallVolumeSettings.eDataModifications.CUMULATIVE_DISTRIBUTION; } }
        public bool IsHistogram { get { return this._chartType == eChartTypes.HISTOGRAM; } }
        public bool IsLinePlot { get { return this._chartType == eChartTypes.LINE_PLOT; } }


        /// <summary>
        /// Lower-cased description of the current sort method, inserted into SelectionString.
        /// </summary>
        public string MetricString
        {
            get
            {
                return this.CollapseSettings.SortMethod.GetDescription().ToLower();
            }
        }

        /// <summary>
        /// Counts selections in the displayed list, which in ADVANCED mode may be shorter than the
        /// raw list. NumVolumesNotSelected subtracts that count from the raw count, and both give 0
        /// before any data exists.
        /// </summary>
        public int NumVolumesSelected
        {
            get
            {
                return this.AllVolumeViewModels == null ? 0 : this.AllVolumeViewModels.Where( n => n.IsSelected ).Count();
            }
        }
        public int NumVolumesNotSelected
        {
            get
            {
                return this.AllVolumeViewModelsRaw == null ? 0 : this.AllVolumeViewModelsRaw.Count - this.NumVolumesSelected;
            }
        }


        /// <summary>
        /// Slider step divisions over the measure range: a range from 2 to 12 gives a small step of
        /// 0.1 and a large step of 1. NUM_BINS is the histogram bin count.
        /// </summary>
        public const int FILTER_NUM_SMALL_STEPS = 100;
        public const int FILTER_NUM_LARGE_STEPS = 10;
        public const int NUM_BINS = 40;
        /// <summary>
        /// Number of largest volumes trimmed in ADVANCED mode. _userFilteredVolume records that the
        /// user set it, which stops updateWithSortMethod from replacing it with the 3% rule.
        /// </summary>
        private int _numFilteredVolumes = 2;
        private bool _userFilteredVolume = false;
        public int NumFilteredVolumes
        {
            get
            {
                return this._numFilteredVolumes;
            }
            set
            {
                if ( this._numFilteredVolumes != value )
                {
                    this._numFilteredVolumes = value;
                    this._userFilteredVolume = true;

                    // Trimming changes which copies are shown, so the data and the chart are
                    // rebuilt right away.
                    this.ReProcessData();
                    this.NotifyPropertyChanged( "NumFilteredVolumes" );
                }
            }
        }

        /// <summary>
        /// Smallest ranked measure, since AllVolumeViewModelsRaw is in ascending order. Nodes
        /// without a value in the range carry NaN, which sorts before every number and would appear
        /// here.
        /// </summary>
        public double UnfilteredMinVolume { get { return this.AllVolumeViewModelsRaw == null ? 0 : this.AllVolumeViewModelsRaw[ 0 ].Measure; } }
        public double UnfilteredMaxVolume { get { return this.AllVolumeViewModelsRaw == null ? 0 : this.AllVolumeViewModelsRaw[ this.AllVolumeViewModels.Count - 1 ].Measure; } }

        /// <summary>
        /// Number of largest volumes left unselected in NUMBER_OF_REMAINING mode; changing it
        /// reselects immediately.
        /// </summary>
        private int _numVolumesToKeep = 2;
        public int NumVolumesToKeep
        {
            get
            {
                return this._numVolumesToKeep;
            }
            set
            {
                if ( this._numVolumesToKeep != value )
                {
                    this._numVolumesToKeep = value;
                    this.SelectSmallestVolumes( this._numVolumesToKeep );
                    this.NotifyPropertyChanged( "NumVolumesToKeep" );
                }
            }
        }

        /// <summary>
        /// Threshold for REMOVE_LESS_THAN mode; measures less than or equal to it become selected
        /// as soon as it changes.
        /// </summary>
        private double _simpleThresholdValue = 10;
        public double SimpleThresholdValue
        {
            get
            {
                return this._simpleThresholdValue;
            }
            set
            {
                if ( this._simpleThresholdValue != value )
                {
                    this._simpleThresholdValue = value;
                    this.SelectBelowThreshold( this._simpleThresholdValue );
                    this.NotifyPropertyChanged( "SimpleThresholdValue" );
                }
            }
        }

        /// <summary>
        /// Threshold chosen in ADVANCED mode. It is compared against the displayed measures, which
        /// may be transformed. NaN means no threshold and selects nothing.
        /// </summary>
        private double _thresholdValue = double.NaN;
        public double ThresholdValue
        {
            get
            {
                return this._thresholdValue;
            }
            set
            {
                if ( this._thresholdValue != value )
                {
                    this._thresholdValue = value;
                    this.SelectBelowThreshold( this._thresholdValue );

                    this.NotifyPropertyChanged( "ThresholdValue" );
                    // All of these derived values read ThresholdValue, so they are raised together
                    // after the reselection.
                    this.NotifyPropertyChanged( "SelectionString" );
                    this.NotifyPropertyChanged( "DoesThresholdMatchSelection" );
                    this.NotifyPropertyChanged( "LinePlotThresholdMarkerValue" );
                    this.NotifyPropertyChanged( "HistogramThresholdMarkerValue" );
                }
            }
        }


        /// <summary>
        /// X position of the line-plot marker: the last point whose value is at or below the
        /// threshold, found by scanning from the end. With Y values 1, 3, 7 and a threshold of 5,
        /// the scan stops at index 1 and returns 1. A threshold below every value, or NaN, gives
        /// NaN.
        /// </summary>
        public double LinePlotThresholdMarkerValue
        {
            get
            {
                for ( int ii = this._statsData.Count - 1; ii >= 0; ii-- )
                {
                    if ( this._statsData[ ii ].Y <= this.ThresholdValue )
                    {
                        return this._statsData[ ii ].X;
                    }
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// Label of the highest bin whose upper bound is at or below the threshold, found by
        /// scanning bins from the last. The label is empty when no bin qualifies.
        /// </summary>
        public string HistogramThresholdMarkerValue
        {
            get
            {
                for ( int ii = this._histogramStatsData.Count - 1; ii >= 0; ii-- )
                {
                    if ( this._histogramStatsData[ ii ].Item3 <= this.ThresholdValue )
                    {
                        return this._histogramStatsData[ ii ].Item1;
                    }
                }
                return ""; // assumption here since each plot is organized with the 0th index containing the lowest values, which are the first to be selected
            }
        }

        /// <summary>
        /// Reads the first and last line-plot points, which are the smallest and largest displayed
        /// measures because the data keeps its ascending order.
        /// </summary>
        public string MinMaxString
        {
            get
            {
                string ret = "Minimum Value: " + this.FormatDoubleValueWithMinimalDecimals( this._statsData[ 0 ].Y ) + "\n";
                ret += "Maximum Value: " + this.FormatDoubleValueWithMinimalDecimals( this._statsData[ this._statsData.Count - 1 ].Y );
                return ret;
            }
        }

        /// <summary>
        /// Picks the unit suffix from the sort method. VOLUME uses volume units, SURFACE_AREA uses
        /// area units, and any other method uses length units.
        /// </summary>
        public string SelectionString
        {
            get
            {
                string ret = "";
                if ( this.CollapseSettings.SortMethod == CollapseSmallVolumeSettings.VolumeSortMethod.VOLUME )
                {
                    ret = this.WindowUnits.volume();
                }
                else if ( this.CollapseSettings.SortMethod == CollapseSmallVolumeSettings.VolumeSortMethod.SURFACE_AREA )
                {
                    ret = this.WindowUnits.area();
                }
                else
                {
                    ret = this.WindowUnits.length();
                }
                return "Selected all volumes with " + this.MetricString + " below " + this.FormatDoubleValueWithMinimalDecimals( this.ThresholdValue ) + " " + ret;
            }
        }

        /// <summary>
        /// True only when the selection is exactly the set of displayed measures at or below the
        /// threshold, and false for a NaN threshold. Measures that are NaN fail both comparisons,
        /// so they never cause a mismatch.
        /// </summary>
        public bool DoesThresholdMatchSelection
        {
            get
            {
                if ( double.IsNaN( this.ThresholdValue ) )
                {
                    return false;
                }

                foreach ( VolumeViewModel vm in this.AllVolumeViewModels )
                {
                    if ( vm.Measure <= this.ThresholdValue && !vm.IsSelected )
                    {
                        return false;
                    }
                    else if ( vm.Measure > this.ThresholdValue && vm.IsSelected )
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Label text, built once in the constructor with the window's volume unit.
        /// </summary>
        public string RemoveVolumesButtonContent { get; } = "";

        /// <summary>
        /// Nodes passed in by the caller, together with a lookup map that the property setter
        /// rebuilds whenever they are replaced.
        /// </summary>
        private IReadOnlyList<GeometryNode> _allCollapsibleGeometryNodes;
        private IDNodeMap _gometryNodesByUID;

        // This list is the Raw values from the data, but re-sorted.
        // When advanced mode filters out volumes, only that smaller subset is saved in this list.
        // The filtered volumes are removed permanently, so if advanced mode is exited the filter is lost.
        private List<VolumeViewModel> AllVolumeViewModelsRaw;
        // This list contains the data is modified by the sort method contained in the RangeFinder parameter
        // and the data modification boxes like log, or normalize.
        // if DataModifications are of type anything other than none,
        // the data in the volumeViewModes must be copies, or else modifications to this list would overwrite AvailRaw data.
        private List<VolumeViewModel> AllVolumeViewModelsModified;

        /// <summary>
        /// Registered as a dependency property, so bindings pick up each replacement of the list
        /// made by ReProcessData and by the node setter.
        /// </summary>
        public static readonly DependencyProperty AllVolumeViewModelsProperty =
            DependencyProperty.Register( "AllVolumeViewModels", typeof( List<VolumeViewModel> ), typeof( CollapseSmallVolumesWindow ) );

        /// <summary>
        /// Line-plot points (index, measure) and histogram bins (label, count, upper bound), both
        /// rebuilt by ProcessDataForChartType.
        /// </summary>
        private List<Point2DViewModel> _statsData;
        private List<Tuple<string, int, double>> _histogramStatsData;

        /// <summary>
        /// Replacing the node list rebuilds both lookups and creates one row per node with Measure
        /// set to NaN. updateWithSortMethod must run afterwards to fill in the measures and the
        /// ranked lists. Duplicate UIDs make the KeyedCollection Add throw an ArgumentException.
        /// </summary>
        private IReadOnlyList<GeometryNode> AllCollapsibleGeometryNodes
        {
            get
            {
                return this._allCollapsibleGeometryNodes;
            }
            set
            {
                this._allCollapsibleGeometryNodes = value;

                this._gometryNodesByUID = new IDNodeMap();
                foreach ( GeometryNode geometryNodeToAdd in this._allCollapsibleGeometryNodes )
                {
                    this._gometryNodesByUID.Add( geometryNodeToAdd );
                }

                // updateWithSortMethod writes measures into these original rows through
                // _volumeViewModelsByUID. The list assigned here is replaced by copies once
                // ReProcessData runs.
                this.AllVolumeViewModels = this.AllCollapsibleGeometryNodes.Select( ( gn ) => new VolumeViewModel( gn ) ).ToList();

                this._volumeViewModelsByUID = new IDVolumeViewModelMap();

                foreach ( VolumeViewModel volumeVmToAdd in this.AllVolumeViewModels )
                {
                    this._volumeViewModelsByUID.Add( volumeVmToAdd );
                }
            }
        }

        /// <summary>
        /// List bound to the volume list and used by every selection method. After ReProcessData it
        /// holds copies of the raw rows, trimmed and transformed as configured.
        /// </summary>
        public List<VolumeViewModel> AllVolumeViewModels
        {
            get
            {
                return (List<VolumeViewModel>)this.GetValue( AllVolumeViewModelsProperty );
            }
            set
            {
                this.SetValue( AllVolumeViewModelsProperty, value );
            }
        }

        /// <summary>
        /// The private setter raises a change only for a new list instance, which
        /// ProcessDataForChartType supplies on each run.
        /// </summary>
        public List<Point2DViewModel> StatsData
        {
            get
            {
                return this._statsData;
            }
            private set
            {
                if ( this._statsData != value )
                {
                    this._statsData = value;
                    this.NotifyPropertyChanged( "StatsData" );
                    this.NotifyPropertyChanged( "MinMaxString" );
                }
            }
        }

        public List<Tuple<string, int, double>> HistogramStatsData
        {
            get
            {
                return this._histogramStatsData;
            }
            set
            {
                if ( this._histogramStatsData != value )
                {
                    this._histogramStatsData = value;
                    this.NotifyPropertyChanged( "HistogramStatsData" );
                }
            }
        }

        /***************************************************************
        * Processing for sort method dependencies
        ***************************************************************/
        public static readonly DependencyProperty CollapseSettingsProperty =
            DependencyProperty.Register( "CollapseSettings", typeof( CollapseSmallVolumeSettings ), typeof( CollapseSmallVolumesWindow ) );

        /// <summary>
        /// Holds the sort method and the per-method Ranges that updateWithSortMethod reads: a
        /// minimum, a maximum and a value per node.
        /// </summary>
        public CollapseSmallVolumeSettings CollapseSettings
        {
            get
            {
                return (CollapseSmallVolumeSettings)this.GetValue( CollapseSettingsProperty );
            }
            set
            {
                this.SetValue( CollapseSettingsProperty, value );
            }
        }

        /// <summary>
        /// Re-ranks everything whenever the sort method combo box changes.
        /// </summary>
        private void volumeSortMethodComboBoxSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            this.updateWithSortMethod();
        }

        /// <summary>
        /// Defaults to 2 and is set to the node count in the constructor.
        /// </summary>
        public static readonly DependencyProperty KeepVolumesCountProperty =
            DependencyProperty.Register( "KeepVolumesCount", typeof( int ), typeof( CollapseSmallVolumesWindow ), new PropertyMetadata( 2 ) );

        public int KeepVolumesCount
        {
            get
            {
                return (int)this.GetValue( KeepVolumesCountProperty );
            }
            set
            {
                this.SetValue( KeepVolumesCountProperty, value );
            }
        }

        /// <summary>
        /// Measure range and slider steps for the current sort method, assigned in
        /// updateWithSortMethod each time it ranks the nodes.
        /// </summary>
        public static readonly DependencyProperty MeasureMinimumProperty =
            DependencyProperty.Register( "MeasureMinimum", typeof( double ), typeof( CollapseSmallVolumesWindow ),
                new PropertyMetadata( new PropertyChangedCallback( OnMeasureMinimumChanged ) ) );

        public double MeasureMinimum
        {
            get
            {
                return (double)this.GetValue( MeasureMinimumProperty );
            }
            set
            {
                this.SetValue( MeasureMinimumProperty, value );
            }
        }


        public static void OnMeasureMinimumChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
        {
        }

        public static readonly DependencyProperty MeasureMaximumProperty =
            DependencyProperty.Register( "MeasureMaximum", typeof( double ), typeof( CollapseSmallVolumesWindow ),
                new PropertyMetadata( new PropertyChangedCallback( OnMeasureMaximumChanged ) ) );

        public double MeasureMaximum
        {
            get
            {
                return (double)this.GetValue( MeasureMaximumProperty );
            }
            set
            {
                this.SetValue( MeasureMaximumProperty, value );
            }
        }

        public static void OnMeasureMaximumChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
        {
        }

        public static readonly DependencyProperty MeasureSmallIncrementProperty =
            DependencyProperty.Register( "MeasureSmallIncrement", typeof( double ), typeof( CollapseSmallVolumesWindow ),
                new PropertyMetadata( new PropertyChangedCallback( OnMeasureSmallIncrementChanged ) ) );

        public double MeasureSmallIncrement
        {
            get
            {
                return (double)this.GetValue( MeasureSmallIncrementProperty );
            }
            set
            {
                this.SetValue( MeasureSmallIncrementProperty, value );
            }
        }

        public static void OnMeasureSmallIncrementChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
        {
        }

        public static readonly DependencyProperty MeasureLargeIncrementProperty =
            DependencyProperty.Register( "MeasureLargeIncrement", typeof( double ), typeof( CollapseSmallVolumesWindow ),
                new PropertyMetadata( new PropertyChangedCallback( OnMeasureLargeIncrementChanged ) ) );

        public double MeasureLargeIncrement
        {
            get
            {
                return (double)this.GetValue( MeasureLargeIncrementProperty );
            }
            set
            {
                this.SetValue( MeasureLargeIncrementProperty, value );
            }
        }

        public static void OnMeasureLargeIncrementChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
        {
        }

        public static readonly DependencyProperty MeasureValueProperty =
            DependencyProperty.Register( "MeasureValue", typeof( double ), typeof( CollapseSmallVolumesWindow ),
                new PropertyMetadata( new PropertyChangedCallback( OnMeasureValueChanged ) ) );

        public double MeasureValue
        {
            get
            {
                return (double)this.GetValue( MeasureValueProperty );
            }
            set
            {
                this.SetValue( MeasureValueProperty, value );
            }
        }

        public static void OnMeasureValueChanged( DependencyObject d, DependencyPropertyChangedEventArgs args )
        {
        }


        /// <summary>
        /// Clears every displayed selection with _respondToSelection off, so per-item list changes
        /// raise no notifications, then announces the counts once. RespondToInternalSelection
        /// listens for NumVolumesSelected and pushes the result to the 3D view.
        /// </summary>
        private void deselectAllButton_Click( object sender, RoutedEventArgs e )
        {
            this._respondToSelection = false;
            foreach ( VolumeViewModel vm in this.AllVolumeViewModels )
            {
                vm.IsSelected = false;
            }
            this._respondToSelection = true;

            this.NotifyPropertyChanged( "NumVolumesSelected" );
            this.NotifyPropertyChanged( "NumVolumesNotSelected" );
            this.NotifyPropertyChanged( "DoesThresholdMatchSelection" );
        }

        /// <summary>
        /// Same pattern as deselectAllButton_Click, but marks every displayed row as selected.
        /// </summary>
        private void selectAllButton_Click( object sender, RoutedEventArgs e )
        {
            this._respondToSelection = false;
            foreach ( VolumeViewModel vm in this.AllVolumeViewModels )
            {
                vm.IsSelected = true;
            }
            this._respondToSelection = true;

            this.NotifyPropertyChanged( "NumVolumesSelected" );
            this.NotifyPropertyChanged( "NumVolumesNotSelected" );
            this.NotifyPropertyChanged( "DoesThresholdMatchSelection" );
        }

        /// <summary>
        /// Whether cluster display is on. Turning it on first sends the current selection to the
        /// view through previewItemSelection and then raises ShowClustersChanged; turning it off
        /// raises ClearClusters.
        /// </summary>
        private bool _showingClusters = false;
        public bool ShowingClusters
        {
            get
            {
                return this._showingClusters;
            }
            set
            {
                if ( this._showingClusters != value )
                {
                    this._showingClusters = value;

                    this.NotifyPropertyChanged( "ShowingClusters" );

                    if ( this._showingClusters )
                    {
                        this.previewItemSelection();
                        this.ShowClustersChanged?.Invoke( this, new System.EventArgs() );
                    }
                    else
                    {
                        this.ClearClusters?.Invoke( this, new System.EventArgs() );
                    }
                }
            }
        }

        /// <summary>
        /// ShowClustersChanged and ClearClusters follow ShowingClusters, and
        /// CollapseSelectedVolumes fires from the collapse button. SelectionChanged carries the Add
        /// and Remove batches of nodes built by previewItemSelection.
        /// </summary>
        public event System.EventHandler ShowClustersChanged;
        public event System.EventHandler ClearClusters;
        public event System.EventHandler CollapseSelectedVolumes;
        public event NotifyCollectionChangedEventHandler SelectionChanged;


        /// <summary>
        /// Fires for changes to the list box's SelectedItems. It is ignored while a bulk change has
        /// _respondToSelection off.
        /// </summary>
        private void selectedItemsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if ( this._respondToSelection )
            {
                this.NotifyPropertyChanged( "NumVolumesSelected" );
                this.NotifyPropertyChanged( "NumVolumesNotSelected" );
                this.NotifyPropertyChanged( "DoesThresholdMatchSelection" );
            }
        }


        /// <summary>
        /// Ranks all collapsible nodes by the current sort method and rebuilds everything
        /// downstream. AllCollapsibleGeometryNodes, _volumeViewModelsByUID and CollapseSettings
        /// must describe the same nodes. A node whose UID is missing from the map makes the
        /// KeyedCollection indexer throw a KeyNotFoundException.
        /// </summary>
        private void updateWithSortMethod()
        {
            // One accessor per sort method, indexed by the enum's integer value. The loop
            // therefore treats the VolumeSortMethod values from VOLUME upward as indices 0 to 2.
            Func<GeometryNode, double>[] volFunctions = new Func<GeometryNode, double>[ 3 ];

            for ( CollapseSmallVolumeSettings.VolumeSortMethod ii = CollapseSmallVolumeSettings.VolumeSortMethod.VOLUME;
                (int)ii < volFunctions.Length;
                ii++ )
            {
                // Copying the loop variable into a per-iteration local gives each lambda its own
                // index. If the lambdas captured ii directly, they would all read its final value,
                // 3.
                int index = (int)ii;

                volFunctions[ index ] = ( gn ) =>
                {
                    double value;
                    // Nodes without an entry in the range get NaN, which OrderBy's default double
                    // comparer places before every number.
                    if ( !this.CollapseSettings.Ranges[ index ].AllValues.TryGetValue( gn, out value ) )
                    {
                        value = double.NaN;
                    }
                    return value;
                };
            }

            int sortIndex = (int)this.CollapseSettings.SortMethod;

            this.MeasureMinimum = this.CollapseSettings.Ranges[ sortIndex ].Min;
            this.MeasureMaximum = this.CollapseSettings.Ranges[ sortIndex ].Max;
            // Example: Min 2 and Max 12 give a delta of 10, a small increment of 0.1 and a large
            // one of 1. The slider value starts at the minimum.
            double delta = this.MeasureMaximum - this.MeasureMinimum;
            this.MeasureSmallIncrement = delta / FILTER_NUM_SMALL_STEPS;
            this.MeasureLargeIncrement = delta / FILTER_NUM_LARGE_STEPS;
            this.MeasureValue = this.MeasureMinimum;

            IOrderedEnumerable<GeometryNode> volumeOrdered = this.AllCollapsibleGeometryNodes.OrderBy( volFunctions[ sortIndex ] );


            List<VolumeViewModel> rawValues = new List<VolumeViewModel>();
            // Walks the ordered nodes and reuses the original row for each one by UID, writing the
            // measure for the current method into it. AllVolumeViewModelsRaw thus ends up in
            // ascending measure order.
            for ( int ii = 0; ii < volumeOrdered.Count(); ii++ )
            {
                GeometryNode gn = volumeOrdered.ElementAt( ii );
                double vol;
                if ( !this.CollapseSettings.Ranges[ sortIndex ].AllValues.TryGetValue( gn, out vol ) )
                {
                    vol = double.NaN;
                }

                VolumeViewModel gnModel = this._volumeViewModelsByUID[ gn.UID ];
                gnModel.Measure = vol;
                rawValues.Add( gnModel );
            }

            // The raw list assigned here contains every node; ADVANCED trimming is applied only to
            // the copies made in ReProcessData.
            this.AllVolumeViewModelsRaw = rawValues;

            this.NotifyPropertyChanged( "MaxNumVolumesToKeep" );
            this.NotifyPropertyChanged( "UnfilteredMinVolume" );
            this.NotifyPropertyChanged( "UnfilteredMaxVolume" );

            //filter if in advanced
            //set max to the first value that is < 3%
            if ( !this._userFilteredVolume && this.CurrentCollapseMode == eCollapseMode.ADVANCED )
            {
                // Only while the user has not set NumFilteredVolumes, the scan starts at the
                // second-largest row and moves down. The first row below 3% of the largest sets
                // the trim count to its distance from the top. Example: measures 1, 2, 50, 80, 100
                // give ratios 0.8 and 0.5, then 0.02 at ii = 3, so the three largest are trimmed
                // and 1 and 2 remain. If no row qualifies, the previous count stays.
                double maxValue = rawValues[ rawValues.Count - 1 ].Measure;
                for ( int ii = 1; ii < rawValues.Count; ii++ )
                {
                    int index = rawValues.Count - 1 - ii;
                    if ( rawValues[ index ].Measure / maxValue < 0.03 )
                    {
                        // Writes the field rather than the property, so _userFilteredVolume stays
                        // false and ReProcessData is not run twice.
                        this._numFilteredVolumes = ii;
                        this.NotifyPropertyChanged( "NumFilteredVolumes" );
                        break;
                    }
                }
            }

            // Rebuilds the copies and the chart data from the new ranking; the fresh copies start
            // unselected.
            this.ReProcessData();

            this.NotifyPropertyChanged( "MetricString" );
        }

        /// <summary>
        /// Guard flag: while it is false, list-box changes and incoming view selection events are
        /// ignored, so changes made here are not echoed back into the window.
        /// </summary>
        bool _respondToSelection = true;
        /// <summary>
        /// Compares each displayed row with its node's own IsSelected and sends only the
        /// differences. It raises at most one Add batch for nodes to select and one Remove batch
        /// for nodes to deselect. Each batch is raised only if it is non-empty, with a null sender
        /// and a starting index of 0.
        /// </summary>
        private void previewItemSelection()
        {
            List<GeometryNode> gnsToSelect = new List<GeometryNode>();
            List<GeometryNode> gnsToDeselect = new List<GeometryNode>();

            foreach ( VolumeViewModel vm in this.AllVolumeViewModels )
            {
                if ( vm.IsSelected != vm.Node.IsSelected )
                {
                    if ( vm.IsSelected )
                    {
                        gnsToSelect.Add( vm.Node );
                    }
                    else
                    {
                        gnsToDeselect.Add( vm.Node );
                    }
                }
            }

            if ( this.SelectionChanged != null )
            {
                if ( gnsToSelect.Count > 0 )
                {
                    this.SelectionChanged( null, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Add, gnsToSelect, 0 ) );
                }
                if ( gnsToDeselect.Count > 0 )
                {
                    this.SelectionChanged( null, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, gnsToDeselect, 0 ) );
                }
            }
        }

        /// <summary>
        /// Each transform button toggles. Clicking the active transform returns to NONE, clicking
        /// another switches to it, and the DataModification setter then reprocesses the data.
        /// </summary>
        private void normalizeButtonClick( object sender, RoutedEventArgs e )
        {
            this.DataModification = ( this._dataModification == CollapseSmallVolumeSettings.eDataModifications.NORMALIZED ) ?
                CollapseSmallVolumeSettings.eDataModifications.NONE :
                CollapseSmallVolumeSettings.eDataModifications.NORMALIZED;
        }

        private void logarithmButtonClick( object sender, RoutedEventArgs e )
        {
            this.DataModification = ( this._dataModification == CollapseSmallVolumeSettings.eDataModifications.LOGARITHM ) ?
                CollapseSmallVolumeSettings.eDataModifications.NONE :
                CollapseSmallVolumeSettings.eDataModifications.LOGARITHM;
        }

        private void cubeRootButtonClick( object sender, RoutedEventArgs e )
        {
            this.DataModification = ( this._dataModification == CollapseSmallVolumeSettings.eDataModifications.CUBE_ROOT ) ?
                CollapseSmallVolumeSettings.eDataModifications.NONE :
                CollapseSmallVolumeSettings.eDataModifications.CUBE_ROOT;
        }

        private void cumulativeDistributionButtonClick( object sender, RoutedEventArgs e )
        {
            this.DataModification = ( this._dataModification == CollapseSmallVolumeSettings.eDataModifications.CUMULATIVE_DISTRIBUTION ) ?
                CollapseSmallVolumeSettings.eDataModifications.NONE :
                CollapseSmallVolumeSettings.eDataModifications.CUMULATIVE_DISTRIBUTION;
        }
        /// <summary>
        /// Chart-type buttons set the type directly; the setter resolves the conflict between the
        /// histogram and the cumulative distribution.
        /// </summary>
        private void histogramButtonClick( object sender, RoutedEventArgs e )
        {
            this.ChartType = eChartTypes.HISTOGRAM;
        }

        private void linePlotButtonClick( object sender, RoutedEventArgs e )
        {
            this.ChartType = eChartTypes.LINE_PLOT;
        }

        /// <summary>
        /// Only raises CollapseSelectedVolumes with a null sender; the window itself does no
        /// collapsing.
        /// </summary>
        private void collapseButtonHandler( object sender, RoutedEventArgs e )
        {
            this.CollapseSelectedVolumes?.Invoke( null, new EventArgs() );
        }

        /***************************************************************
        * Processing for when changing advanced filter options
        ***************************************************************/
        private void ReProcessData()
        {
            // In ADVANCED mode the top NumFilteredVolumes rows of the ascending raw list are left
            // out. For example, 10 raw rows with a trim of 3 keep the 7 smallest. Other modes keep
            // every row.
            int numVolumesProcessed = ( this.CurrentCollapseMode == eCollapseMode.ADVANCED ) ?
                (this.AllVolumeViewModelsRaw.Count - this.NumFilteredVolumes) :
                this.AllVolumeViewModelsRaw.Count;

            //First, filter out any unnecessary volumes
            //Copy data using a copy constructor to maintain reference and allow for modifications
            this.AllVolumeViewModelsModified = this.AllVolumeViewModelsRaw.GetRange( 0, numVolumesProcessed ).ConvertAll<VolumeViewModel>( ( vm ) => { return new VolumeViewModel( vm ); } );

            // Alias for the copy list; the loop below writes the transformed values through it
            // into the same objects.
            List<VolumeViewModel> modifiedVolumeViewModels = this.AllVolumeViewModelsModified;

            //Second, do any data modifications
            if ( this.DataModification != CollapseSmallVolumeSettings.eDataModifications.NONE )
            {
                //This list is needed because calculating the DM left the prior data unchanged
                //So we must calculate the new values in a list, then overwrite the data once all calculations have completed
                //Otherwise the same modification would be performed multiple times

                List<double> volumes = new List<double>();
                // Copies the measures out first, so each transform reads only untouched values.
                foreach ( VolumeViewModel vm in this.AllVolumeViewModelsModified )
                {
                    volumes.Add( vm.Measure );
                }

                List<double> modifiedData = new List<double>();
                switch ( this.DataModification )
                {
                    //NORM
                    case CollapseSmallVolumeSettings.eDataModifications.NORMALIZED:
                        // NORMALIZED rescales to the range 0 to 1 with (d - min) / (max - min), so
                        // 2, 4, 10 become 0, 0.25, 1.
                        double maxValue = double.MinValue;
                        double minValue = double.MaxValue;

                        foreach ( double d in volumes )
                        {
                            maxValue = Math.Max( maxValue, d );
                            minValue = Math.Min( minValue, d );
                        }

                        foreach ( double d in volumes )
                        {
                            modifiedData.Add( ( d - minValue ) / ( maxValue - minValue ) );
                        }
                        break;
                    //LOG
                    case CollapseSmallVolumeSettings.eDataModifications.LOGARITHM:
                        //This is log of x+1 to ensure all values are >0
                        foreach ( double d in volumes )
                        {
                            // Log10(1 + d) maps 0 to 0 and 9 to 1.
                            modifiedData.Add( Math.Log10( 1 + d ) );
                        }
                        break;
                    //CUBE
                    case CollapseSmallVolumeSettings.eDataModifications.CUBE_ROOT:
                        foreach ( double d in volumes )
                        {
                            // Cube root through Math.Pow, so 27 becomes about 3.
                            modifiedData.Add( Math.Pow( d, 1.0 / 3.0 ) );
                        }
                        break;
                    //ACCUMULATE
                    case CollapseSmallVolumeSettings.eDataModifications.CUMULATIVE_DISTRIBUTION:
                        // CUMULATIVE_DISTRIBUTION replaces each value with the running sum divided
                        // by the total. For example, 1, 1, 2 become 0.25, 0.5, 1, and the last
                        // value reaches 1.
                        double total = 0;
                        foreach ( double d in volumes )
                        {
                            total += d;
                        }

                        double temp = 0;
                        foreach ( double d in volumes )
                        {
                            temp += d;
                            modifiedData.Add( temp / total );
                        }
                        break;
                }

                //Overwrite the data
                for ( int ii = 0; ii < modifiedData.Count; ii++ )
                {
                    // Writes the results back in order. Index ii matches in both lists because
                    // modifiedData was built from the same sequence.
                    modifiedVolumeViewModels[ ii ].Measure = modifiedData[ ii ];
                }
            }

            //Finally, calculate graph
            this.AllVolumeViewModels = modifiedVolumeViewModels;
            // Builds the chart data from AllVolumeViewModelsModified, which is the same list
            // object now assigned to AllVolumeViewModels.
            this.ProcessDataForChartType();
        }

        /// <summary>
        /// Builds both chart series from the displayed copies: a line plot of index against
        /// measure, and NUM_BINS equal-width bins between the smallest and the largest measure.
        /// </summary>
        private void ProcessDataForChartType()
        {
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            List<Point2DViewModel> statsData = new List<Point2DViewModel>();
            for ( int ii = 0; ii < this.AllVolumeViewModelsModified.Count; ii++ )
            {
                double value = this.AllVolumeViewModelsModified[ ii ].Measure;
                minValue = Math.Min( minValue, value );
                maxValue = Math.Max( maxValue, value );
                statsData.Add( new Point2DViewModel( new Point2D( ii, value ) ) );
            }
            this.StatsData = statsData;

            // Example: measures from 0 to 40 give a bin width of 1, so bin 0 ends at 1, bin 1 ends
            // at 2, and so on.
            double binWidth = ( maxValue - minValue ) / NUM_BINS;
            List<Tuple<string, int, double>> histStatsData = new List<Tuple<string, int, double>>();
            int volumeIndex = 0;
            for ( int ii = 0; ii < NUM_BINS; ii++ )
            {
                int numValuesCounted = 0;
                // Each bin stores its upper bound. The label is that bound in G6 format, and the
                // numeric bound is what the threshold markers and chart clicks use.
                double maxValueOfBucket = ( minValue + ( ( ii + 1 ) * binWidth ) );
                string labelBase = this.FormatDoubleValueWithMinimalDecimals( maxValueOfBucket );

                //For every value that doesn't fit into the current bin, progress through the stat data until encountering a value that must be included into that bin
                while ( volumeIndex < this.AllVolumeViewModelsModified.Count && this.AllVolumeViewModelsModified[ volumeIndex ].Measure <= maxValueOfBucket )
                {
                    // Counting consecutive rows works because the measures are in ascending order:
                    // the walk stops at the first value above the bound, and the next bin resumes
                    // from there.
                    numValuesCounted++;
                    volumeIndex++;
                }

                //store the stats
                histStatsData.Add( new Tuple<string, int, double>
                (
                    labelBase,
                    numValuesCounted,
                    maxValueOfBucket
                ) );
            }
            this.HistogramStatsData = histStatsData;
        }

        /// <summary>
        /// Selects every displayed measure that is at most 1% of the last, largest one; with a
        /// largest of 500, measures up to 5 are selected. It runs with _respondToSelection off and
        /// announces the counts once.
        /// </summary>
        private void PerformAutomaticSelection()
        {
            double largestVolume = this.AllVolumeViewModels[ this.AllVolumeViewModels.Count - 1 ].Measure;

            this._respondToSelection = false;
            List<VolumeViewModel> selected = new List<VolumeViewModel>();
            foreach ( VolumeViewModel vm in this.AllVolumeViewModels )
            {
                if ( vm.Measure / largestVolume <= 0.01 )
                {
                    selected.Add( vm );
                    vm.IsSelected = true;
                }
                else
                {
                    vm.IsSelected = false;
                }
            }
            this._respondToSelection = true;

            this.NotifyPropertyChanged( "NumVolumesSelected" );
            this.NotifyPropertyChanged( "NumVolumesNotSelected" );
        }

        /// <summary>
        /// Selects all but the last numToKeep displayed rows, which hold the largest measures. With
        /// 10 rows and numToKeep 2, the test 10 - ii &gt; 2 holds for ii from 0 to 7, so eight rows
        /// are selected. A numToKeep at or above the row count selects none.
        /// </summary>
        private void SelectSmallestVolumes( int numToKeep )
        {
            this._respondToSelection = false;
            List<VolumeViewModel> selected = new List<VolumeViewModel>();
            for ( int ii = 0; ii < this.AllVolumeViewModels.Count; ii++ )
            {
                VolumeViewModel vm = this.AllVolumeViewModels[ ii ];

                if ( ( this.AllVolumeViewModels.Count - ii ) > numToKeep )
                {
                    selected.Add( vm );
                    vm.IsSelected = true;
                }
                else
                {
                    vm.IsSelected = false;
                }
            }
            this._respondToSelection = true;

            this.NotifyPropertyChanged( "NumVolumesSelected" );
            this.NotifyPropertyChanged( "NumVolumesNotSelected" );
        }

        /// <summary>
        /// Selects measures less than or equal to value and deselects the rest. A NaN value selects
        /// nothing, because every comparison with NaN is false.
        /// </summary>
        private void SelectBelowThreshold( double value )
        {
            this._respondToSelection = false;
            List<VolumeViewModel> selected = new List<VolumeViewModel>();
            foreach ( VolumeViewModel vm in this.AllVolumeViewModels )
            {
                if ( vm.Measure <= value )
                {
                    selected.Add( vm );
                    vm.IsSelected = true;
                }
                else
                {
                    vm.IsSelected = false;
                }
            }
            this._respondToSelection = true;

            this.NotifyPropertyChanged( "NumVolumesSelected" );
            this.NotifyPropertyChanged( "NumVolumesNotSelected" );
            this.NotifyPropertyChanged( "DoesThresholdMatchSelection" );
        }

        /// <summary>
        /// G6 keeps at most six significant digits and drops trailing zeros, so 2.5000 prints as
        /// 2.5, while very large or very small values switch to exponent form.
        /// </summary>
        private string FormatDoubleValueWithMinimalDecimals( double value )
        {
            return value.ToString( "G6" );
        }

        /// <summary>
        /// Records the value under the crosshair as the pointer moves. On the line plot this is the
        /// point's value. On the histogram, the point's argument label is matched to a bin and that
        /// bin's upper bound is used. When there is no crosshair group, the sample is marked
        /// invalid and a click does nothing.
        /// </summary>
        private void storeCrosshairHittest( object sender, CustomDrawCrosshairEventArgs e )
        {
            if ( sender is ChartControl )
            {
                if ( e.CrosshairElementGroups.Count > 0 )
                {
                    this._validSamplerValue = true;
                    if ( this.IsLinePlot )
                    {
                        this._samplerValue = e.CrosshairElementGroups[ 0 ].CrosshairElements[ 0 ].SeriesPoint.Value;
                        return;
                    }

                    string argument = e.CrosshairElementGroups[ 0 ].CrosshairElements[ 0 ].SeriesPoint.Argument;
                    foreach ( Tuple<string, int, double> bin in this._histogramStatsData )
                    {
                        if ( bin.Item1 == argument )
                        {
                            this._samplerValue = bin.Item3;
                            return;
                        }
                    }
                }
                else
                {
                    this._validSamplerValue = false;
                }
            }
        }

        /// <summary>
        /// Turns the last valid crosshair sample into ThresholdValue, which reselects rows and
        /// updates the markers.
        /// </summary>
        private void userClickOnChart( object sender, MouseButtonEventArgs e )
        {
            if ( this._validSamplerValue )
            {
                this.ThresholdValue = this._samplerValue;
            }
        }

        /// <summary>
        /// One row per node: the node, its name and UID copied at construction, the measure for the
        /// current sort method and transform, and the row's own selection state.
        /// </summary>
        public class VolumeViewModel : PropertyChangedRaiser
        {
            private GeometryNode _node;
            public GeometryNode Node
            {
                get
                {
                    return this._node;
                }
                set
                {
                    if ( this._node != value )
                    {
                        this._node = value;

                        this.RaisePropertyChanged( "Node" );
                    }
                }
            }

            private string _name;
            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    if ( this._name != value )
                    {
                        this._name = value;

                        this.RaisePropertyChanged( "Name" );
                    }
                }
            }

            private string _uid;
            public string UID
            {
                get
                {
                    return this._uid;
                }
                set
                {
                    if ( this._uid != value )
                    {
                        this._uid = value;

                        this.RaisePropertyChanged( "UID" );
                    }
                }
            }

            private double _measure;
            public double Measure
            {
                get
                {
                    return this._measure;
                }
                set
                {
                    if ( this._measure != value )
                    {
                        this._measure = value;

                        this.RaisePropertyChanged( "Measure" );
                    }
                }
            }

            private bool _isSelected;
            public bool IsSelected
            {
                get
                {
                    return this._isSelected;
                }
                set
                {
                    if ( this._isSelected != value )
                    {
                        this._isSelected = value;

                        this.RaisePropertyChanged( "IsSelected" );
                    }
                }
            }

            /// <summary>
            /// Measure starts as NaN until updateWithSortMethod writes the ranked value.
            /// </summary>
            public VolumeViewModel( GeometryNode gn )
            {
                this.Node = gn;
                this.Name = gn.Name;
                this.UID = gn.UID;
                this.Measure = double.NaN;
            }

            //This is needed to make a deep copy for sorting and processing operations
            public VolumeViewModel( VolumeViewModel vm )
            {
                // IsSelected is not copied, so every copy starts unselected. A transform can then
                // change Measure without touching the original raw row.
                this.Node = vm.Node;
                this.Name = vm.Name;
                this.UID = vm.UID;
                this.Measure = vm.Measure;
            }
        }

        /// <summary>
        /// Keyed by UID, so updateWithSortMethod can find the original row for each ranked node.
        /// </summary>
        public class IDVolumeViewModelMap : KeyedCollection<string, VolumeViewModel>
        {
            protected override string GetKeyForItem( VolumeViewModel item )
            {
                return item.UID;
            }
        }

        /// <summary>
        /// Rebuilds after a collapse, and the order matters. First the node list recreates the UID
        /// maps. Then fresh settings are computed for the new nodes with the same sort method. Only
        /// after that can updateWithSortMethod look up ranges and rows for them. The resulting
        /// copies start unselected.
        /// </summary>
        public void SetWithNewGeometryAfterCollapse( IList<GeometryNode> allCollapsibleGeometry )
        {
            this.AllCollapsibleGeometryNodes = allCollapsibleGeometry.ToList();
            this.CollapseSettings = new CollapseSmallVolumeSettings( this.CollapseSettings.SortMethod, allCollapsibleGeometry );
            this.updateWithSortMethod();
        }

        /// <summary>
        /// Completes a selection change coming from the view. If a Reset was seen in
        /// OnGeometryNodesSelectionChanged, selection is rebuilt from the UIDs of the view's
        /// SelectedNodes. Either way, the counts and the match flag are announced.
        /// </summary>
        public void OnGeometryNodesSelectionFinalized( object sender )
        {
            if ( this._respondToSelection )
            {
                // This is periodically a problem, so perform the following just for sure
                if ( this._respondToFinalizeAsReset )
                {
                    this._respondToSelection = false;

                    // Collects the UIDs of the view's selected nodes, then marks each displayed
                    // row by membership, so rows absent from the view end up deselected.
                    HashSet<string> ids = new HashSet<string>();
                    foreach ( IViewIndependentEntityWrapper ievew in this._activePieces.SelectedNodes )
                    {
                        ids.Add( ievew.ViewIndependentNode.UID );
                    }

                    foreach ( VolumeViewModel vm in this.AllVolumeViewModels )
                    {
                        vm.IsSelected = ids.Contains( vm.UID );
                    }

                    this._respondToFinalizeAsReset = false;
                    this._respondToSelection = true;
                }

                this.NotifyPropertyChanged( "NumVolumesSelected" );
                this.NotifyPropertyChanged( "NumVolumesNotSelected" );
                this.NotifyPropertyChanged( "DoesThresholdMatchSelection" );
            }
        }

        /// <summary>
        /// Set when the view reports a Reset, so that the next finalize rebuilds selection from the
        /// view instead of the Reset clearing it immediately.
        /// </summary>
        bool _respondToFinalizeAsReset = false;
        /// <summary>
        /// Applies view selection changes to the displayed rows, matching them by node reference. A
        /// row changes only when exactly one displayed row holds the node, so nodes trimmed away in
        /// ADVANCED mode are skipped. The flag is off meanwhile, so the row updates are not echoed
        /// back.
        /// </summary>
        public void OnGeometryNodesSelectionChanged( object sender, NotifyCollectionChangedEventArgs args )
        {
            if ( this._respondToSelection )
            {
                this._respondToSelection = false;

                // due to trouble with _respondToFinalizeAsReset, don't clear anything for clear action
                if ( args.Action == NotifyCollectionChangedAction.Reset )
                {
                    // A Reset only records the request; the rebuild happens in
                    // OnGeometryNodesSelectionFinalized.
                    this._respondToFinalizeAsReset = true;
                }
                else if ( args.Action == NotifyCollectionChangedAction.Remove )
                {
                    if ( args.OldItems != null )
                    {
                        foreach ( GeometryNode gn in args.OldItems.OfType<GeometryNode>() )
                        {
                            IEnumerable<VolumeViewModel> availVolEntry = this.AllVolumeViewModels.Where( ( vm ) => vm.Node == gn );

                            if ( availVolEntry.Count() == 1 )
                            {
                                availVolEntry.ElementAt( 0 ).IsSelected = false;
                            }
                        }
                    }
                }
                else if ( args.Action == NotifyCollectionChangedAction.Add )
                {
                    // An Add event selects each matching row, under the same one-match rule as the
                    // Remove branch above.
                    foreach ( GeometryNode gn in args.NewItems.OfType<GeometryNode>() )
                    {
                        IEnumerable<VolumeViewModel> availVolEntry = this.AllVolumeViewModels.Where( ( vm ) => vm.Node == gn );

                        if ( availVolEntry.Count() == 1 )
                        {
                            availVolEntry.ElementAt( 0 ).IsSelected = true;
                        }
                    }
                }

                this._respondToSelection = true;
            }
        }


        /// <summary>
        /// Sets the settings before the nodes, because the node setter builds the rows that
        /// updateWithSortMethod later ranks. InitializeComponent must run before volumeListBox is
        /// used.
        /// </summary>
        public CollapseSmallVolumesWindow( Window parent, CollapseSmallVolumeSettings collapseSettings, IList<GeometryNode> allCollapsibleGeometry, Units windowUnits, CAD3DGraph graph ) : base( parent, graph.GlobalOffset )
        {
            // The window binds to its own properties.
            this.DataContext = this;

            this._activePieces = graph.GeometryDisplayControl;
            this.CollapseSettings = collapseSettings;

            this.AllCollapsibleGeometryNodes = allCollapsibleGeometry.ToList();

            // Writing the fields rather than the properties skips setters that would reselect or
            // reprocess before AllVolumeViewModelsRaw exists.
            this._chartType = eChartTypes.LINE_PLOT;
            this._dataModification = CollapseSmallVolumeSettings.eDataModifications.NONE;
            this._numFilteredVolumes = 2;
            this._thresholdValue = double.NaN;
            this._validSamplerValue = false;

            this._userFilteredVolume = false; //if false, and if mode == advanced, then we go to the first < 3% of the largest value

            this._showingClusters = false;
            this._simpleThresholdValue = 10;
            this._numVolumesToKeep = 2;
            this._currentCollapseMode = eCollapseMode.AUTOMATIC;
            this.WindowUnits = windowUnits;
            this.RemoveVolumesButtonContent = "Remove Volumes Less Than (" + this.WindowUnits.volume() + ")";

            this.InitializeComponent();


            // First ranking and chart build; it needs the settings, the node maps and the fields
            // set above.
            this.updateWithSortMethod();

            // The following is needed because we need to respond
            // when the view model is updated, not only when selection happens.
            base.PropertyChanged += RespondToInternalSelection;
            // Starts at the total node count.
            this.KeepVolumesCount = this.AllCollapsibleGeometryNodes.Count;
            ( (INotifyCollectionChanged)this.volumeListBox.SelectedItems ).CollectionChanged += this.selectedItemsCollectionChanged;
            // The initial automatic selection waits until the window is loaded.
            this.Loaded += this.OnWindowLoaded;
        }

        /// <summary>
        /// Runs the base closing logic, then removes the list box name from the window's name
        /// scope.
        /// </summary>
        protected override void on_closing(
            object sender,
            CancelEventArgs e )
        {
            base.on_closing( sender, e );

            this.UnregisterName( "volumeListBox" );
        }

        /// <summary>
        /// Applies the initial AUTOMATIC selection once the window is loaded.
        /// </summary>
        public void OnWindowLoaded( object sender, System.EventArgs args )
        {
            this.PerformAutomaticSelection();
        }

        /// <summary>
        /// Pushes selection to the view whenever NumVolumesSelected is announced, which the
        /// selection methods and buttons here do. _respondToSelection is off meanwhile, so the
        /// echoed view events are ignored.
        /// </summary>
        public void RespondToInternalSelection( object sender, System.ComponentModel.PropertyChangedEventArgs args )
        {
            if ( args.PropertyName == "NumVolumesSelected" )
            {
                this._respondToSelection = false;
                this.previewItemSelection();
                this._respondToSelection = true;
            }
        }

        /// <summary>
        /// UID lookup built from the original rows in the AllCollapsibleGeometryNodes setter.
        /// </summary>
        private IDVolumeViewModelMap _volumeViewModelsByUID;
    }
}
