using System;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// One construction stage of a staged project. A stage is known by its UID: two Stage objects
    /// with the same UID (a stage and its copy) are equal, and BEFORE_FIRST and AFTER_LAST are the
    /// two sentinels outside every project's stage list. Time is the stage time in the project's
    /// time unit, counted from the first stage; TimeStartFrom1970 is the same moment in seconds
    /// since 1970.
    /// </summary>
    public class Stage : PropertyChangedRaiser, IEquatable<Stage>
    {
        #region Sentinels

        /// <summary>
        /// The time before the first stage of any project.
        /// </summary>
        public static readonly Stage BEFORE_FIRST = new Stage("BEFORE_FIRST", "BEFORE_FIRST");

        /// <summary>
        /// The time after the last stage of any project.
        /// </summary>
        public static readonly Stage AFTER_LAST = new Stage("AFTER_LAST", "AFTER_LAST");

        #endregion

        #region Instance Data

        private string _uid;
        private string _name;
        private double _time;
        private double _timeStartFrom1970;

        #endregion

        #region Constructors

        /// <summary>
        /// A new stage with a new UID.
        /// </summary>
        public Stage(string name) : this(Guid.NewGuid().ToString(), name)
        {
        }

        public Stage(string uid, string name)
        {
            _uid = uid;
            _name = name;
        }

        /// <summary>
        /// A copy keeps the UID, so it equals the stage it was copied from.
        /// </summary>
        public Stage(Stage s)
        {
            _uid = s.UID;
            _name = s.Name;
            _time = s.Time;
            _timeStartFrom1970 = s.TimeStartFrom1970;
        }

        #endregion

        #region Properties

        public string UID
        {
            get { return _uid; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    string old = _name;
                    _name = value;
                    RaisePropertyChanged("Name", old, value);
                }
            }
        }

        /// <summary>
        /// Stage time in the project's time unit, counted from the first stage.
        /// </summary>
        public double Time
        {
            get { return _time; }
            set
            {
                if (_time != value)
                {
                    double old = _time;
                    _time = value;
                    RaisePropertyChanged("Time", old, value);
                }
            }
        }

        /// <summary>
        /// Stage time as seconds since 1970-01-01.
        /// </summary>
        public double TimeStartFrom1970
        {
            get { return _timeStartFrom1970; }
            set
            {
                if (_timeStartFrom1970 != value)
                {
                    double old = _timeStartFrom1970;
                    _timeStartFrom1970 = value;
                    RaisePropertyChanged("TimeStartFrom1970", old, value);
                }
            }
        }

        /// <summary>
        /// True while one of the two times is being set from the other, so listeners of the
        /// change do not sync it back.
        /// </summary>
        public bool ignore_time_update { get; private set; }

        #endregion

        #region Time

        /// <summary>
        /// Sets TimeStartFrom1970 from Time: the first stage's start plus Time in seconds.
        /// </summary>
        public void SyncTime1970FromTime(Stage first_stage, Units units)
        {
            ignore_time_update = true;
            TimeStartFrom1970 = first_stage.TimeStartFrom1970 + Time * Units.getTimeFactor(units.TimeUnit, false);
            ignore_time_update = false;
        }

        /// <summary>
        /// Sets Time from TimeStartFrom1970: the seconds since the first stage's start, in the
        /// project's time unit.
        /// </summary>
        public void SyncTimeFromTime1970(Stage first_stage, Units units)
        {
            ignore_time_update = true;
            Time = (TimeStartFrom1970 - first_stage.TimeStartFrom1970) * Units.getTimeFactor(units.TimeUnit, true);
            ignore_time_update = false;
        }

        /// <summary>
        /// The name, followed by the stage time and its unit when time is on, e.g.
        /// "Stage 2 (10 d)".
        /// </summary>
        public string GetFullName(Units units, bool isTimeOn = false)
        {
            if (!isTimeOn || units == null)
                return Name;
            return string.Format("{0} ({1} {2})", Name, Time, units.time(Units.LabelLength.SHORT));
        }

        #endregion

        #region Copy and Persistence

        /// <summary>
        /// Takes the name and times of s; the UID stays.
        /// </summary>
        public virtual void copyFrom(Stage s)
        {
            Name = s.Name;
            Time = s.Time;
            TimeStartFrom1970 = s.TimeStartFrom1970;
        }

        /// <summary>
        /// Reads the stage and registers it in the document under its UID, so stage factors read
        /// later find it there.
        /// </summary>
        public virtual void fromXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            _uid = xStage.Item("UID", _uid);
            _name = xStage.Item("Name", _name);
            _time = xStage.Item("Time", _time);
            _timeStartFrom1970 = xStage.Item("TimeStartFrom1970", _timeStartFrom1970);
            xDoc.ArbitraryData[_uid] = this;
        }

        public virtual XObjectElement toXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            xStage.Item("UID", _uid);
            xStage.Item("Name", _name);
            xStage.Item("Time", _time);
            xStage.Item("TimeStartFrom1970", _timeStartFrom1970);
            return xStage;
        }

        #endregion

        #region Change Events

        /// <summary>
        /// Raises only the plain PropertyChanged event.
        /// </summary>
        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            InvokeChangelessEvent(e.PropertyName);
        }

        #endregion

        #region Equality

        public bool Equals(Stage other)
        {
            return !ReferenceEquals(other, null) && UID == other.UID;
        }

        public static bool operator ==(Stage s0, Stage s1)
        {
            if (ReferenceEquals(s0, s1))
                return true;
            if (ReferenceEquals(s0, null) || ReferenceEquals(s1, null))
                return false;
            return s0.Equals(s1);
        }

        public static bool operator !=(Stage s0, Stage s1)
        {
            return !(s0 == s1);
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
