/*
 * Backs the stage list editor. Each stage from the project settings is wrapped in a StageWrapper,
 * and the first wrapper is passed to every later one as its first stage. Adding and deleting go
 * through addStageAtIndex and removeStage, and each collection change runs OnPreviewStagesChange,
 * which points every wrapper at the stage now at index 0 and re-hooks FirstChanged_. FirstChanged_
 * handles the names the wrappers forward and, when two or more rows are selected, copies PWP
 * methods or spreads times across the selection. Cached groundwater Method and PWPMethodByStage
 * drive the isTimeOn and isPwp flags.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for StagesUserControl.xaml
    /// </summary>
    public partial class StagesUserControl : UserControl, INotifyPropertyChanged, IGeneratedUserControl
    {
        public StagesUserControl()
        {
            // The collections are created before InitializeComponent, so they exist when the
            // markup is loaded.
            this.DataContext = this;
            // This runs while wrapped_stages is still null, which the highlight_is_on setter
            // checks for.
            highlight_is_on = false;
            wrapped_stages = new ObservableCollection<StageWrapper>();
            selected_stages = new ObservableCollection<StageWrapper>();
            InitializeComponent();
        }
        /// <summary>
        /// Holds the last FirstChanged_ delegate that OnPreviewStagesChange stored; Cleanup uses it
        /// to unsubscribe.
        /// </summary>
        PropertyChangedEventHandler first_stage_change_handler;
        GroundwaterSettings _gw_settings;
        /// <summary>
        /// Function to initialize this window.
        /// </summary>
        /// <param name="args">This window should get the project settings as an argument.</param>
        public void Initialize(object[] args)
        {
            // Only arguments that are CAD2DProjectSettings are used. The first stage gets a null
            // first-stage argument so it refers to itself, and every later wrapper gets the first
            // wrapper.
            foreach (var a in args)
            {
                var settings = a as CAD2DProjectSettings;
                if (settings != null)
                {
                    this.units = settings.units;
                    _gw_settings = settings.GWSettings;
                    if (settings.Stages.Count > 0)
                    {
                        var first_stage = new StageWrapper(settings.Stages[0], null, units, settings.GWSettings);
                        wrapped_stages.Add(first_stage);
                        for (var indx = 1; indx < settings.Stages.Count; indx++)
                        {
                            var wrapped_stage = new StageWrapper(settings.Stages[indx], first_stage, units, settings.GWSettings);
                            wrapped_stages.Add(wrapped_stage);
                        }
                        StageCount = settings.Stages.Count;
                        // Hooked only after the initial Adds, so building the list does not run
                        // OnPreviewStagesChange.
                        wrapped_stages.CollectionChanged += OnPreviewStagesChange;
                        settings.GWSettings.PropertyChangedExtended += GWSettings_PropertyChangedExtended;
                        foreach (var a_ in wrapped_stages)
                        {
                            // Every wrapper, the first one included, forwards its events to
                            // FirstChanged_.
                            PropertyChangedEventHandler change_handler = new PropertyChangedEventHandler(FirstChanged_);
                            a_.PropertyChanged += change_handler;
                        }
                    }
                    NotifyPropertyChanged("StageCount");
                    // Set outside the stage block, so the visibility flags follow the settings
                    // even when there are no stages. The setters notify only when the value
                    // differs from the current one.
                    gw_setting_Method = _gw_settings.Method;
                    gw_setting_PWPMethodByStage = _gw_settings.PWPMethodByStage;
                }
            }
        }

        /// <summary>
        /// For a CAD2DProjectSettings argument, unhooks FirstChanged_ and each wrapper's own
        /// handlers, then the collection and settings events.
        /// </summary>
        public void Cleanup(object[] args)
        {
            foreach (var a in args)
            {
                if (a is CAD2DProjectSettings)
                {
                    foreach (StageWrapper first_stage in wrapped_stages)
                    {
                        first_stage.PropertyChanged -= first_stage_change_handler;
                        first_stage.Cleanup();
                    }
                    wrapped_stages.CollectionChanged -= OnPreviewStagesChange;
                    _gw_settings.PropertyChangedExtended -= GWSettings_PropertyChangedExtended;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The units used to represented the settings.
        /// </summary>
        public Units units { get; set; }
        /// <summary>
        /// List of stages wrapped in a stagewrapper that implements the pwp per stage.
        /// </summary>
        public ObservableCollection<StageWrapper> wrapped_stages { get; set; }

        GWMethod _gw_setting_Method;
        /// <summary>
        /// isTimeOn and isPwp are computed from this cache, so a change notifies both.
        /// </summary>
        public GWMethod gw_setting_Method
        {
            get
            {
                return _gw_setting_Method;
            }
            set
            {
                if (_gw_setting_Method != value)
                {
                    _gw_setting_Method = value;
                    NotifyPropertyChanged("isTimeOn");
                    NotifyPropertyChanged("gw_setting_Method");
                    NotifyPropertyChanged("isPwp");
                }
            }
        }
        bool _gw_setting_PWPMethodByStage;
        /// <summary>
        /// Cached copy of the settings' PWPMethodByStage. A change notifies isPwp, which reads it.
        /// </summary>
        public bool gw_setting_PWPMethodByStage
        {
            get
            {
                return _gw_setting_PWPMethodByStage;
            }
            set
            {
                if (_gw_setting_PWPMethodByStage != value)
                {
                    _gw_setting_PWPMethodByStage = value;
                    NotifyPropertyChanged("gw_setting_PWPMethodByStage");
                    NotifyPropertyChanged("isPwp");
                }
            }
        }
        /// <summary>
        /// Control property for the number of stages, that can be changed for copying or deleting stages.
        /// </summary>
        public int StageCount
        {
            get
            {
                // The count always comes from wrapped_stages; the setter is how the UI resizes the
                // list.
                return wrapped_stages.Count;
            }
            set
            {
                var current = wrapped_stages.Count;
                // Only 1 to 999 is accepted. For example, going from 5 to 3 removes the last stage
                // twice, and going from 5 to 7 appends two stages.
                if (value != current && value > 0 && value < 1000)
                {
                    if (current > value)
                    {
                        for (; value < current; current--)
                        {
                            // One stage a step, from the end, as raising the count appends at the end.
                            removeStage(wrapped_stages.Last());
                        }
                    }
                    else
                    {
                        for (; value > current; current++)
                        {
                            addStageAtIndex(wrapped_stages.Count);
                        }
                    }
                    // Clearing the selection leaves no removed wrapper in selected_stages.
                    selected_stages.Clear();
                    NotifyPropertyChanged("StageCount");
                }
            }
        }
        /// <summary>
        /// Property to show the 1970 Conversion button.
        /// </summary>
        public bool show1970button { get; set; }
        /// <summary>
        /// The 1970 button sets this to false. Each wrapper keeps its own is_time1970_on, and that
        /// is what UpdateTime reads.
        /// </summary>
        bool _is_time1970_on;
        /// <summary>
        /// Property that encapsulates whether the times should be synced between Time and Time of 1970.
        /// </summary>
        public bool is_time1970_on
        {
            get
            {
                return _is_time1970_on;
            }
            set
            {
                if (value != _is_time1970_on)
                {
                    _is_time1970_on = value;
                    NotifyPropertyChanged("is_time1970_on");
                }
            }
        }

        private ObservableCollection<StageWrapper> selected_stages;
        /// <summary>
        /// True once any row is selected, including a single one.
        /// </summary>
        public bool MoreThanOneStage
        {
            get { return selected_stages.Count > 0; }
        }

        bool _highlight_is_on;
        /// <summary>
        /// Always notifies and pushes the value to every wrapper; a wrapper shows it only when its
        /// added flag is set.
        /// </summary>
        public bool highlight_is_on
        {
            get
            {
                return _highlight_is_on;
            }
            set
            {
                _highlight_is_on = value;
                NotifyPropertyChanged("highlight_is_on");
                if (wrapped_stages != null)
                {
                    foreach (var stage in wrapped_stages)
                    {
                        stage.to_highlight = value;
                    }
                }
            }
        }

        #region Visibility properties

        public bool isPwp
        {
            get
            {
                // PWP columns apply only for a transient method chosen per stage.
                return this.gw_setting_Method == GWMethod.GW_TRANSIENT && gw_setting_PWPMethodByStage;
            }
        }
        public bool isTimeOn
        {
            get
            {
                return this.gw_setting_Method == GWMethod.GW_TRANSIENT;
            }
        }

        public Units.TimeUnits time_unit { get; set; }

        /// <summary>
        /// Mirrors the settings' bulk changes into the cached fields, whose setters raise the
        /// visibility names.
        /// </summary>
        private void GWSettings_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "Method")
            {
                gw_setting_Method = (GWMethod)args.NewValue;
                return;
            }
            if (args.PropertyName == "PWPMethodByStage")
            {
                gw_setting_PWPMethodByStage = (bool)args.NewValue;
                return;
            }
        }
        #endregion



        #region Selection events
        /// <summary>
        /// Keeps selected_stages in step with the list control's selection, removing first and then
        /// adding. The add buttons use selected_stages[0] as their anchor.
        /// </summary>
        private void StageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var se in e.RemovedItems)
            {
                var s = se as StageWrapper;
                if (s != null)
                {
                    selected_stages.Remove(s);
                }
            }
            foreach (var se in e.AddedItems)
            {
                var s = se as StageWrapper;
                if (s != null)
                {
                    selected_stages.Add(s);
                }
            }
            this.NotifyPropertyChanged("MoreThanOneStage");
        }
        #endregion

        #region Bulk Changes
        /// <summary>
        /// Receives every name a wrapper raises on its PropertyChanged event. When the sender is
        /// the first-stage wrapper, any event makes the others run UpdateTime, each gated by that
        /// wrapper's own is_time1970_on.
        /// </summary>
        public void FirstChanged_(object sender, PropertyChangedEventArgs e)
        {
            StageWrapper first_stage = sender as StageWrapper;
            if(first_stage.first_stage_reference == first_stage.stage_)
            {
                foreach(var w in wrapped_stages)
                {
                    if (w != first_stage)
                    {
                        w.UpdateTime();
                    }
                }
            }
            // The first stage may not be transient. Whichever wrapper sent pwp_method, a first
            // wrapper left on GW_TRANSIENT is reset to GW_SURFACES.
            if (e.PropertyName == "pwp_method" && wrapped_stages.First().PWPMethod == GWMethod.GW_TRANSIENT)
            {
                MessageBox.Show("Fist Stage PWP Method has to be Steady or Phreatic.");
                wrapped_stages.First().PWPMethod = GWMethod.GW_SURFACES;
            }
            if (selected_stages.Count <= 1)
            {
                //only bulk change if more than 1 stage is selected.
                return;
            }
            // Copies the sender's PWPMethod onto every other selected later stage whose PWP is
            // editable; the first stage is skipped.
            if (e.PropertyName == "pwp_method")
            {
                StageWrapper sender_ = sender as StageWrapper;
                for (var indx = 0; indx < selected_stages.Count; indx++)
                {
                    if (selected_stages[indx] != sender_ 
                        && selected_stages[indx].stage_ != selected_stages[indx].first_stage_reference
                        && selected_stages[indx].to_enable_pwp)
                        selected_stages[indx].PWPMethod = sender_.PWPMethod;
                }
            }
            if (e.PropertyName == "TimeBulk")
            {
                StageWrapper sender_ = sender as StageWrapper;
                // div counts the selected enabled stages up to and including the sender, so the
                // sender's offset from the first stage splits into equal steps.
                var div = 1; //starts by one because the denominator is from [Sender, Sender+Width], width = 3 if [senderindex + 2]
                for (var indx = 0; indx < selected_stages.Count; indx++)
                {
                    var w = selected_stages[indx];
                    if (w.stage_ != w.first_stage_reference 
                        && wrapped_stages.IndexOf(w) < wrapped_stages.IndexOf(sender_)
                        && w.to_enable_time)
                    {
                        div++;
                    }
                }
                // Example: stages S0 to S4, with S0 first at Time 0, S1 to S4 selected and
                // enabled, and S3 set to 30. Two selected stages come before S3, so div is 3 and
                // increment is 10.
                var increment = ((sender_.stage_.Time - sender_.first_stage_reference.Time) / div);
                var acu_offset = 0;
                // acu_offset counts the selected enabled stages met so far, not counting the
                // sender. In the example, S1 gets 0 + 1 * 10 = 10 and S2 gets 20, counted from the
                // first stage. S4 gets 30 + (3 - 3 + 1) * 10 = 40, continuing the step past the
                // sender.
                for (var indx = 0; indx < wrapped_stages.Count; indx++)
                {
                    var w = wrapped_stages[indx];
                    if (w != sender_ && w.stage_ != w.first_stage_reference && selected_stages.Contains(w) && w.to_enable_time)
                    {
                        acu_offset++;
                        if (wrapped_stages.IndexOf(w) >= wrapped_stages.IndexOf(sender_))
                        {
                            w.stage_.Time = (double)sender_.stage_.Time + ((acu_offset - div + 1) * increment);
                        }
                        else
                        {
                            w.stage_.Time = (double)w.first_stage_reference.Time + (acu_offset * increment);
                        }
                        // Each moved stage then runs SyncTimeFromTime1970 against the first stage,
                        // using the control's units.
                        w.stage_.SyncTimeFromTime1970(w.first_stage_reference, units);
                    }
                }
            }
        }
        /// <summary>
        /// Runs after every change to wrapped_stages. The stage at index 0 becomes every wrapper's
        /// first stage, which refreshes their enable flags and pwp_options, and each wrapper then
        /// runs UpdateTime.
        /// </summary>
        public void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            NotifyPropertyChanged("MoreThanOneStage");
            foreach (var w in wrapped_stages)
            {
                w.first_stage_reference = wrapped_stages[0].stage_;
                w.UpdateTime();
            }
            // Delegates built from the same instance method compare equal. Once a delegate is
            // stored, -= removes one FirstChanged_ subscription if one exists before one is added.
            // This loop is also how wrappers inserted by addStageAtIndex get subscribed.
            foreach (var s in wrapped_stages)
            {
                s.PropertyChanged -= first_stage_change_handler;
                first_stage_change_handler = new PropertyChangedEventHandler(FirstChanged_);
                s.PropertyChanged += first_stage_change_handler;
            }
        }
        #endregion
        #region Add/Remove Stages
        /// <summary>
        /// Valid positions are 0 through Count, where Count appends; any other position is ignored.
        /// At least one stage must exist, since First throws on an empty collection.
        /// </summary>
        void addStageAtIndex(int indx)
        {
            if (indx > wrapped_stages.Count || indx < 0) return;
            // The name uses the count, not the position: inserting anywhere into four stages
            // yields "Stage 5".
            StageWrapper stageToAdd = new StageWrapper(new Stage(string.Format("Stage {0}", wrapped_stages.Count + 1)),
                                                        wrapped_stages.First<StageWrapper>(),
                                                        units,
                                                        _gw_settings)
            {
                added = true,
                to_highlight = this.highlight_is_on,
            };
            // The new wrapper is built against the current first stage, so under GW_TRANSIENT it
            // starts as transient.
            if (stageToAdd.first_stage_reference != stageToAdd.stage_ && gw_setting_Method == GWMethod.GW_TRANSIENT)
            {
                stageToAdd.PWPMethod = GWMethod.GW_TRANSIENT;
            }
            // With a global transient method, all existing later stages are set to GW_TRANSIENT
            // too.
            if (gw_setting_Method == GWMethod.GW_TRANSIENT && gw_setting_PWPMethodByStage == false)
            {
                foreach (var r in wrapped_stages)
                {
                    if (r.first_stage_reference != r.stage_)
                    {
                        r.PWPMethod = GWMethod.GW_TRANSIENT;
                    }
                }
            }
            if (stageToAdd.first_stage_reference == stageToAdd.stage_ && gw_setting_Method == GWMethod.GW_SURFACES)
            {
                stageToAdd.PWPMethod = GWMethod.GW_SURFACES;
            }
            // Inserting last raises CollectionChanged, so OnPreviewStagesChange sees the wrapper
            // with its PWPMethod already set.
            wrapped_stages.Insert(indx, stageToAdd);
        }
        /// <summary>
        /// Remove raises CollectionChanged, which repoints the wrappers. If the first wrapper was
        /// removed, the new first one is set to GW_SURFACES and the references are set again. That
        /// branch reads wrapped_stages[0], so at least one stage must remain.
        /// </summary>
        void removeStage(StageWrapper s)
        {
            var prev_index = wrapped_stages.IndexOf(s);
            wrapped_stages.Remove(s);
            if (prev_index == 0)
            {
                wrapped_stages[0].PWPMethod = GWMethod.GW_SURFACES;
                foreach (var w in wrapped_stages)
                {
                    w.first_stage_reference = wrapped_stages[0].stage_;
                }
            }
        }
        private void AddStageAfterCurrent(object sender, RoutedEventArgs e)
        {
            // Inserts after selected_stages[0], or appends when nothing is selected. For example,
            // with that stage at index 2 the new one lands at 3.
            var new_stage_indx = selected_stages.Count == 0 ? wrapped_stages.Count : wrapped_stages.IndexOf(selected_stages[0]) + 1;
            addStageAtIndex(new_stage_indx);
            NotifyPropertyChanged("StageCount");
        }
        private void AddStageBeforeCurrent(object sender, RoutedEventArgs e)
        {
            // Inserts at selected_stages[0]'s index, which pushes that stage down, or at the top
            // when nothing is selected.
            var new_stage_indx = selected_stages.Count == 0 ? 0 : wrapped_stages.IndexOf(selected_stages[0]);
            addStageAtIndex(new_stage_indx);
            NotifyPropertyChanged("StageCount");
        }
        private void DeleteStage(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the last stage is removed. Otherwise each pass takes
            // selected_stages[0], which removeStage does not remove from selected_stages. The loop
            // ends when StageSelectionChanged drops removed rows or only one stage is left.
            if (wrapped_stages.Count() > 1)
            {
                if (selected_stages.Count == 0)
                {
                    removeStage(wrapped_stages.Last());
                }
                while (selected_stages.Count > 0)
                {
                    var s = selected_stages[0];
                    if(wrapped_stages.Count == 1)
                    {
                        break;
                    }
                    removeStage(s);
                }
            }
            selected_stages.Clear();
            NotifyPropertyChanged("StageCount");
            // A deletion can make a transient stage the first one, so it is reset to GW_SURFACES.
            if (wrapped_stages.First().PWPMethod == GWMethod.GW_TRANSIENT)
            {
                wrapped_stages.First().PWPMethod = GWMethod.GW_SURFACES;
            }
        }
        #endregion
        /// <summary>
        /// Turns the control-level flag off and asks each wrapper to resync; UpdateTime acts only
        /// on wrappers whose own is_time1970_on is set.
        /// </summary>
        private void show_1970_button_Click(object sender, RoutedEventArgs e)
        {
            is_time1970_on = false;
            NotifyPropertyChanged("is_time1970_on");
            foreach (var s in wrapped_stages)
            {
                s.UpdateTime();
            }
        }
    }
}
