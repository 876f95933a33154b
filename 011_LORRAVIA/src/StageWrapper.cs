/*
 * Wraps one construction stage for the stage list: it mirrors the groundwater settings' Method and
 * PWPMethodByStage and works out which time, 1970-time and PWP fields a row may edit. Each wrapper
 * holds a reference to the first stage, and the first wrapper points at its own stage. Changes on
 * the wrapped stage arrive in ChildChanged. ChildChanged re-raises them on the wrapper's own
 * PropertyChanged event as pwp_method, TimeBulk, TimeStartFrom1970Bulk or StageWrapper, and
 * resyncs Time against TimeStartFrom1970 through the first stage and units. Cleanup detaches the
 * handlers that the constructor hooks.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public class StageWrapper : PropertyChangedRaiser
    {
        /// <summary>
        /// These delegates are kept in fields so that Cleanup can unsubscribe the same instances
        /// from stage_ and from the first stage.
        /// </summary>
        readonly PropertyChangedEventHandler change_handler;
        readonly PropertyChangedExtendedEventHandler change_handler_ext;
        readonly PropertyChangedEventHandler first_stage_change_handler;
        readonly PropertyChangedExtendedEventHandler first_stage_change_handler_ext;
        GroundwaterSettings gw_settings;

        /// <summary>
        /// Raw highlight flag; the to_highlight getter combines it with added.
        /// </summary>
        bool to_highlight_;
        bool to_show_error_;

        /// <summary>
        /// _Method mirrors gw_settings.Method; Gw_settings_PropertyChanged keeps it in step after
        /// construction.
        /// </summary>
        GWMethod _Method;
        GWMethod _PWPMethod;
        /// <summary>
        /// True when the PWP method is chosen per stage rather than globally; several enable flags
        /// read it.
        /// </summary>
        bool _PWPMethodByStage;
        bool _is_time1970_on;
        bool _added;
        Stage first_stage_reference_;

        /// <summary>
        /// The first stage's choices leave out GW_TRANSIENT, and nth_pwp_types adds it for later
        /// stages. Both lists hold description strings, not enum values.
        /// </summary>
        readonly ObservableCollection<string> first_pwp_types = new ObservableCollection<string>() { EnumViewConverter.GetEnumDescription(GWMethod.GW_STEADYSTATE), EnumViewConverter.GetEnumDescription(GWMethod.GW_STEADYSTATE_TIME_DEPENDENT), EnumViewConverter.GetEnumDescription(GWMethod.GW_SURFACES)};
        readonly ObservableCollection<string> nth_pwp_types = new ObservableCollection<string>() { EnumViewConverter.GetEnumDescription(GWMethod.GW_STEADYSTATE), EnumViewConverter.GetEnumDescription(GWMethod.GW_STEADYSTATE_TIME_DEPENDENT), EnumViewConverter.GetEnumDescription(GWMethod.GW_SURFACES), EnumViewConverter.GetEnumDescription(GWMethod.GW_TRANSIENT)};
        public Stage stage_ { get; set; }
        /// <summary>
        /// Method and PWPMethodByStage are read from gw_settings before the stage events are
        /// hooked. Passing a null first_stage makes this wrapper the first stage.
        /// </summary>
        public StageWrapper(Stage s, StageWrapper first_stage, Units units_ , GroundwaterSettings gw_settings_)
        {
            // The wrapper edits a new Stage built from s, not s itself.
            stage_ = new Stage(s);
            units = units_;
            gw_settings = gw_settings_;
            Method = gw_settings.Method;
            PWPMethodByStage = gw_settings.PWPMethodByStage;
            added = false;
            to_show_error_ = false;
            change_handler = new PropertyChangedEventHandler(this.ChildChanged);
            change_handler_ext = new PropertyChangedExtendedEventHandler(this.ChildChanged);
            stage_.PropertyChanged += change_handler;
            stage_.PropertyChangedExtended += change_handler_ext;
            if (first_stage != null)
            {
                // A later stage listens to the first stage, so any change there runs FirstChanged
                // and resyncs this stage's 1970 time.
                first_stage_reference = first_stage.stage_;
                first_stage_change_handler = new PropertyChangedEventHandler(this.FirstChanged);
                first_stage_reference_.PropertyChanged += first_stage_change_handler;
                first_stage_change_handler_ext = new PropertyChangedExtendedEventHandler(this.FirstChanged);
                first_stage_reference_.PropertyChangedExtended += first_stage_change_handler_ext;
            }
            else
            {
                // The field is set directly, so no notifications fire during construction. The
                // test stage_ == first_stage_reference is what marks the first stage throughout.
                first_stage_reference_ = stage_;
            }
            if (gw_settings != null)
            {
                gw_settings.PropertyChangedExtended += Gw_settings_PropertyChanged;
            }
        }
        /// <summary>
        /// Detaches the stage, first-stage and settings handlers hooked in the constructor.
        /// </summary>
        public void Cleanup()
        {
            stage_.PropertyChanged -= change_handler;
            stage_.PropertyChangedExtended -= change_handler_ext;
            first_stage_reference.PropertyChanged -= first_stage_change_handler;
            first_stage_reference.PropertyChangedExtended -= first_stage_change_handler_ext;
            if (gw_settings != null)
            {
                gw_settings.PropertyChangedExtended -= Gw_settings_PropertyChanged;
            }
        }
        public bool to_highlight
        {
            get
            {
                // Highlight shows only on wrappers flagged added, which the stage list sets for
                // stages it creates. For example, to_highlight_ true with added false reads false.
                return to_highlight_ && added;
            }
            set
            {
                if (to_highlight_ != value)
                {
                    to_highlight_ = value;
                    RaisePropertyChanged("to_highlight");
                }
            }
        }
        public bool to_show_error
        {
            get
            {
                return to_show_error_;
            }
            set
            {
                if (value != to_show_error_)
                {
                    to_show_error_ = value;
                    RaisePropertyChanged("to_show_error");
                }
            }
        }
        /// <summary>
        /// The first stage is always true. A later stage is true when PWP is global and Method is
        /// GW_TRANSIENT, or when PWP is per stage and both PWPMethod and Method are GW_TRANSIENT.
        /// </summary>
        public bool to_enable_time_1970
        {
            get
            {
                if (stage_ == first_stage_reference)
                    return true;
                if(PWPMethodByStage == false && Method == GWMethod.GW_TRANSIENT)
                    return true;
                if(PWPMethod == GWMethod.GW_TRANSIENT && PWPMethodByStage && Method == GWMethod.GW_TRANSIENT)
                    return true;
                return false;
            }
            // The setter ignores value and only raises a change notification.
            set
            {
                RaisePropertyChanged("to_enable_time_1970");
            }
        }
        /// <summary>
        /// Time is never editable on the first stage. On later stages it is editable only while
        /// is_time1970_on is off and a transient rule holds; the per-stage branch checks PWPMethod
        /// but not Method.
        /// </summary>
        public bool to_enable_time
        {
            get
            {
                if (stage_ == first_stage_reference)
                    return false;
                if (PWPMethodByStage == false && Method == GWMethod.GW_TRANSIENT && is_time1970_on == false)
                        return true;
                if (PWPMethod == GWMethod.GW_TRANSIENT && PWPMethodByStage && is_time1970_on == false)
                        return true;
                return false;
            }
        }
        public bool to_enable_pwp
        {
            get
            {
                // PWP is editable on the first stage, and on later stages only when PWP is chosen
                // per stage.
                return stage_ == first_stage_reference || PWPMethodByStage;
            }
        }

        /// <summary>
        /// Raised after Method or PWPMethodByStage changes, because the enable flags read both.
        /// </summary>
        protected void RaiseTimeProperties()
        {
            RaisePropertyChanged("to_enable_time");
            RaisePropertyChanged("to_enable_pwp");
            RaisePropertyChanged("is_time1970_on");
            RaisePropertyChanged("PWPMethod");
        }
        public GWMethod Method
        {
            get
            {
                return _Method;
            }
            set 
            {
                if (_Method != value)
                {
                    _Method = value;
                    RaisePropertyChanged("Method");
                    RaiseTimeProperties();
                }
            }
        }
        public GWMethod PWPMethod
        {
            // Per-stage PWP choice. Changing it refreshes to_enable_time and to_enable_pwp, which
            // depend on it.
            get
            {
                return _PWPMethod;
            }
            set
            {
                if(_PWPMethod != value)
                {
                    _PWPMethod = value;
                    RaisePropertyChanged("PWPMethod");
                    RaisePropertyChanged("to_enable_time");
                    RaisePropertyChanged("to_enable_pwp");
                }
            }
        }
        public bool PWPMethodByStage
        {
            get 
            {
                return _PWPMethodByStage; 
            }
            set
            {
                if(value != _PWPMethodByStage)
                {
                    _PWPMethodByStage = value;
                    
                    RaisePropertyChanged("PWPMethodByStage");
                    RaiseTimeProperties();
                }
            }
        }
        public bool is_time1970_on
        {
            get { return _is_time1970_on; }
            set
            {
                if (value != _is_time1970_on)
                {
                    _is_time1970_on = value;
                    RaisePropertyChanged("is_time1970_on");
                }
            }
        }
        /// <summary>
        /// Set true only for stages created by the stage list. It gates to_highlight, which is why
        /// that name is raised as well.
        /// </summary>
        public bool added
        {
            get
            {
                return _added;
            }
            set
            {
                if (value != _added)
                {
                    _added = value;
                    RaisePropertyChanged("added");
                    RaisePropertyChanged("to_highlight");
                }
            }
        }

        /// <summary>
        /// The setter notifies even when the value is the same. It refreshes every property that
        /// compares stage_ with the reference, pwp_options included. The stage list reassigns it
        /// whenever the first stage changes.
        /// </summary>
        public Stage first_stage_reference
        {
            get
            {
                return first_stage_reference_;
            }
            set
            {
                first_stage_reference_ = value;
                RaisePropertyChanged("first_stage_reference");
                RaisePropertyChanged("to_enable_time"); 
                RaisePropertyChanged("to_enable_time_1970");
                RaisePropertyChanged("to_enable_pwp");
                RaisePropertyChanged("pwp_options");
            }
        }
        /// <summary>
        /// A first stage is offered three methods and a later one four, GW_TRANSIENT included.
        /// </summary>
        public ObservableCollection<string> pwp_options
        {
            get
            {
                if (stage_ == first_stage_reference)
                {
                    return first_pwp_types;
                }
                return nth_pwp_types;
            }
        }
        public Units units;

        #region Event listener for Bulk changes
        /// <summary>
        /// Mirrors bulk changes from the groundwater settings, and each setter raises its own
        /// dependent names. PWPMethod is re-raised after PWPMethodByStage changes, since its
        /// editability depends on it.
        /// </summary>
        private void Gw_settings_PropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "Method")
            {
                Method = (GWMethod)e.NewValue;
                return;
            }
            if (e.PropertyName == "PWPMethodByStage")
            {
                PWPMethodByStage = (bool)e.NewValue;
                RaisePropertyChanged("PWPMethod");
            }
        }

        /// <summary>
        /// Runs on every change of the first stage, whatever property changed, and resyncs this
        /// stage's 1970 time from it.
        /// </summary>
        public void FirstChanged(object sender, PropertyChangedEventArgs e)
        {
            stage_.SyncTime1970FromTime(first_stage_reference, units);
        }
        /// <summary>
        /// Resyncs only when this wrapper's is_time1970_on is set; UpdateTimeBack below syncs the
        /// other way with no condition.
        /// </summary>
        public void UpdateTime()
        {
            if (is_time1970_on == true)
            {
                stage_.SyncTime1970FromTime(first_stage_reference, units);
            }
        }
        public void UpdateTimeBack()
        {
            stage_.SyncTimeFromTime1970(first_stage_reference, units);
        }
        #endregion

        /// <summary>
        /// Declared here and raised directly by ChildChanged. The stage list subscribes to it to
        /// receive the forwarded names below.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stage bulk change detecting method.
        /// </summary>
        public void ChildChanged(object sender, PropertyChangedEventArgs e)
        {
            // Captured once, so the first-stage test stays fixed for the whole call.
            bool is_first_stage = stage_ == first_stage_reference;
            // Forwarding happens before the sender check, for any sender. Time and
            // TimeStartFrom1970 are forwarded only while the stage's ignore_time_update is false.
            if (PropertyChanged != null)
            {
                if (e.PropertyName == "pwp_method")
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("pwp_method"));
                }
                else if (e.PropertyName == "Time" && stage_.ignore_time_update == false)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("TimeBulk"));
                }
                else if (e.PropertyName == "TimeStartFrom1970" && stage_.ignore_time_update == false)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("TimeStartFrom1970Bulk"));
                }
            }

            // Events whose sender is not a Stage stop here, after forwarding.
            if(sender as Stage == null)
            {
                return;
            }

            RaisePropertyChanged("to_enable_time");
            RaisePropertyChanged("to_enable_time_1970");
            // While ignore_time_update is set, the enable flags are still refreshed but no time
            // sync runs.
            if(stage_.ignore_time_update == true)
            {
                return;
            }
            // On the first stage, a Time change only signals StageWrapper, which lets the stage
            // list resync the others. Later stages rebuild Time from their 1970 value against the
            // first stage.
            if(e.PropertyName == "Time")
            {
                if (is_first_stage)
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("StageWrapper"));
                    }
                    return;
                }
                stage_.SyncTimeFromTime1970(first_stage_reference, units);
            }
            // On the first stage, after syncing, TimeStartFrom1970 is written through
            // first_stage_reference, which is the same object here. Time is then set to 0 and
            // StageWrapper is signalled.
            if(e.PropertyName == "TimeStartFrom1970")
            {
                stage_.SyncTime1970FromTime(first_stage_reference, units);
                if(is_first_stage)
                {
                    first_stage_reference.TimeStartFrom1970 = stage_.TimeStartFrom1970;
                    stage_.Time = 0;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("StageWrapper"));
                    }
                }
            }
        }
    }
}
