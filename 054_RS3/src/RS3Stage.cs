using System.ComponentModel;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A stage that is either a quasi-static or a dynamic analysis and has its own
    /// pore water pressure method.
    /// </summary>
    public class RS3Stage : Stage
    {
        private bool _isDynamic;

        /// <summary>
        /// New stages default to quasi-static with steady seepage pore pressure.
        /// </summary>
        public RS3Stage(string name) : base(name)
        {
            IsDynamic = false;
            pwp_method = _default;
        }

        public RS3Stage(string uid, string name) : base(uid, name)
        {
            IsDynamic = false;

            pwp_method = _default;
        }

        /// <summary>
        /// Copying from a plain Stage falls back to the defaults, since it has no dynamic flag or
        /// pore pressure method.
        /// </summary>
        public RS3Stage(Stage s) : base(s)
        {
            if (s is RS3Stage rs)
            {
                IsDynamic = rs.IsDynamic;
                pwp_method = rs.pwp_method;
            }
            else
            {
                IsDynamic = false;
                pwp_method = _default;
            }
        }

        /// <summary>
        /// Specifies if the stage is a quasi-static stage (false) or a dynamic stage (true)
        /// </summary>
        public bool IsDynamic {
            get { return _isDynamic; }
            set
            {
                // A change also raises both to_enable_time properties, since they depend on this
                // value; those events carry no old or new value.
                if (value != _isDynamic)
                {
                    var tmpOldValue = _isDynamic;
                    _isDynamic = value;
                    RaisePropertyChanged(new PropertyChangedEventArgs("IsDynamic"));
                    RaisePropertyChangedExtended(new PropertyChangedExtendedEventArgs("IsDynamic", tmpOldValue, value));
                    RaisePropertyChanged(new PropertyChangedEventArgs("to_enable_time_1970"));
                    RaisePropertyChangedExtended(new PropertyChangedExtendedEventArgs("to_enable_time_1970", NoDataObject.Instance, NoDataObject.Instance));
                    RaisePropertyChanged(new PropertyChangedEventArgs("to_enable_time"));
                    RaisePropertyChangedExtended(new PropertyChangedExtendedEventArgs("to_enable_time", NoDataObject.Instance, NoDataObject.Instance));
                }
            }
        }

        private static Stage _beforeFirst;
        /// <summary>
        /// Special stage representing the time before the start of the analysis.
        /// </summary>
        public static Stage BEFORE_FIRST
        {
            get
            {
                // The instance is built on first use and then shared.
                if (_beforeFirst == null)
                {
                    _beforeFirst = new RS3Stage(Stage.BEFORE_FIRST);
                }

                return _beforeFirst;
            }
        }

        private static Stage _afterLast;
        /// <summary>
        /// Special stage representing the time one step after the end of the analysis.
        /// </summary>
        public static Stage AFTER_LAST
        {
            get
            {
                if (_afterLast == null)
                {
                    _afterLast = new RS3Stage(Stage.AFTER_LAST);
                }

                return _afterLast;
            }
        }

        private GWMethod _pwpMethod;
        private readonly GWMethod _default = GWMethod.GW_STEADYSTATE;

        /// <summary>
        /// Specifies the method of the pwp analysis
        /// </summary>
        public GWMethod pwp_method {
            get { return _pwpMethod; }
            set
            {
                // As with IsDynamic, a change also refreshes both to_enable_time properties.
                if (value != _pwpMethod)
                {
                    var tmpOldValue = _pwpMethod;
                    _pwpMethod = value;
                    RaisePropertyChanged(new PropertyChangedEventArgs("pwp_method"));
                    RaisePropertyChangedExtended(new PropertyChangedExtendedEventArgs("pwp_method", tmpOldValue, value));
                    RaisePropertyChanged(new PropertyChangedEventArgs("to_enable_time_1970"));
                    RaisePropertyChangedExtended(new PropertyChangedExtendedEventArgs("to_enable_time_1970", NoDataObject.Instance, NoDataObject.Instance));
                    RaisePropertyChanged(new PropertyChangedEventArgs("to_enable_time"));
                    RaisePropertyChangedExtended(new PropertyChangedExtendedEventArgs("to_enable_time", NoDataObject.Instance, NoDataObject.Instance));
                }
            }
        }

        public override void copyFrom(Stage s)
        {
            base.copyFrom(s);

            // Only an RS3Stage source updates these values; any other source keeps the current
            // ones.
            if (s is RS3Stage rs)
            {
                IsDynamic = rs.IsDynamic;
                pwp_method = rs.pwp_method;
            }
        }

        /// <summary>
        /// Read the XML representation of the RS3 stage
        /// </summary>
        /// <param name="xStage">XObjectElement containing the stage data</param>
        /// <param name="xDoc">XDoc containing any metadata definitions necessary to support the XObjectElement</param>
        public override void fromXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStage, xDoc);

            // Missing entries keep the current values, so older files read without error.
            IsDynamic = xStage.Item("IsDynamic", IsDynamic);
            pwp_method = (GWMethod)xStage.Item("PWPMethod", (int)pwp_method);
        }

        /// <summary>
        /// Populate an XObjectElement object with the equivalent XML data for the RS3 stage
        /// </summary>
        /// <param name="xStage">XObjectElement to be populated</param>
        /// <param name="xDoc">XDoc on which the XObjectElement is dependant</param>
        /// <returns>The populated XObjectElement</returns>
        public override XObjectElement toXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStage, xDoc);

            xStage.Item("IsDynamic", IsDynamic);
            // The method is stored as its integer value, so reordering the GWMethod enum would
            // change the meaning of saved files.
            xStage.Item("PWPMethod", (int)pwp_method);
            return xStage;
        }

        /// <summary>
        /// The static helpers treat null or a non-RS3 stage as quasi-static, method 0 and time 0.
        /// The setters do nothing for those inputs.
        /// </summary>
        public static bool IsStageDynamic(Stage input) {
            if (input == null) return false;
            if (!(input is RS3Stage)) return false;
            return ((input as RS3Stage)).IsDynamic;
        }

        public static void SetIsDynamic(Stage input, bool is_dynamic) {
            if (input == null) return;
            if (!(input is RS3Stage)) return;
            ((input as RS3Stage)).IsDynamic = is_dynamic;
        }

        public static GWMethod GetGWMethod(Stage input) {
            if (input == null) return 0;
            if (!(input is RS3Stage)) return 0;
            return ((input as RS3Stage)).pwp_method;
        }

        public static void SetGWMethod(Stage input, GWMethod method) {
            if (input == null) return;
            if (!(input is RS3Stage)) return;
            ((input as RS3Stage)).pwp_method = method;
        }

        public static double GetTime(Stage input) {
            if (input == null) return 0;
            if (!(input is RS3Stage)) return 0;
            return ((input as RS3Stage)).Time;
        }

        public static void SetTime(Stage input, double Time) {
            if (input == null) return;
            if (!(input is RS3Stage)) return;
            ((input as RS3Stage)).Time = Time;
        }
    }
}
