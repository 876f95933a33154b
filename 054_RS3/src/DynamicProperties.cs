/*
 * Holds the analysis-wide settings for dynamic runs: on/off switches, the time history mode, mass
 * and stiffness coefficients, two frequency/damping pairs, time stepping and two integration
 * parameters. Properties with explicit setters notify only when the value differs, while the plain
 * auto-properties raise nothing. New instances take restoreDefaults, and copies take copyFrom.
 * fromXML and toXML round-trip the same settings except is_compute_natural_freq, which is never
 * written and is reset on load.
 */
using LORRAVIA;

namespace RS3
{
    public class DynamicProperties : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// Time history of analysis
        /// </summary>
        public enum TimeHistoryType
        {
            TimeAuto,
            TimeStepS,
            NumTimeSteps,

            /// <summary>
            /// Placed last, so its integer value 3 equals the number of members before it.
            /// </summary>
            kTimeHistoryTypeSize
        }

        /// <summary>
        /// Backing fields that the public wrappers compare against to decide whether to notify.
        /// </summary>
        bool is_alpla_m_on_;
        bool is_dynamic_on_;
        bool is_time1970_on_;
        TimeHistoryType time_history_type_;

        double frequency1_;
        double frequency2_;
        double damping_ratio1_;
        double damping_ratio2_;


        // UI does this ...
        public bool is_alpha_m_on
        {
            get { return is_alpla_m_on_; }
            set
            {
                // Reads and writes the field spelled is_alpla_m_on_, while the notification uses
                // the name is_alpha_m_on.
                if (value != is_alpla_m_on_)
                {
                    is_alpla_m_on_ = value;
                    RaisePropertyChanged("is_alpha_m_on");
                }
            }
        }

        /// <summary>
        /// Only the time step is converted between the two unit systems; every other setting is
        /// left as stored.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            this.time_step_s = Units.TimeConversion(time_step_s, oldUnit, newUnit, 7);
        }

        // UI does this..
        public bool is_dynamic_on
        {
            get { return is_dynamic_on_; }
            set
            {
                if (value != is_dynamic_on_)
                {
                    is_dynamic_on_ = value;
                    RaisePropertyChanged("is_dynamic_on");
                }
            }
        }

        // UI does this..
        public bool is_time1970_on
        {
            get { return is_time1970_on_; }
            set
            {
                if (value != is_time1970_on_)
                {
                    is_time1970_on_ = value;
                    // Also raises to_enable_time, so anything bound to that name is re-evaluated
                    // whenever this switch flips.
                    RaisePropertyChanged("to_enable_time");
                    RaisePropertyChanged("is_time1970_on");
                }
            }
        }

        // UI does this ...
        public TimeHistoryType time_history_type
        {
            set
            {
                if (value != time_history_type_)
                {
                    time_history_type_ = value;
                    RaisePropertyChanged("time_history_type");
                }
            }
            get { return time_history_type_; }
        }

        public bool is_implicit { get; set; } // depricated

        /// <summary>
        /// Private auto-property that stores the value behind betta_k; alpha_m_ below plays the
        /// same role for alpha_m.
        /// </summary>
        double betta_k_ { get; set; } // for stiffness

        // UI does this ...
        public double betta_k
        {
            set
            {
                if (value != betta_k_)
                {
                    betta_k_ = value;
                    RaisePropertyChanged("betta_k");
                }
            }
            get { return betta_k_; }
        }

        double alpha_m_ { get; set; } // for mass

        // UI does this ..
        public double alpha_m
        {
            set
            {
                if (value != alpha_m_)
                {
                    alpha_m_ = value;
                    RaisePropertyChanged("alpha_m");
                }
            }
            get { return alpha_m_; }
        }

        // UI does this ...
        public double frequency1
        {
            set
            {
                if (value != frequency1_)
                {
                    frequency1_ = value;
                    RaisePropertyChanged("frequency1");
                }
            }
            get { return frequency1_; }
        }

        // UI does this ...
        public double frequency2
        {
            set
            {
                if (value != frequency2_)
                {
                    frequency2_ = value;
                    RaisePropertyChanged("frequency2");
                }
            }
            get { return frequency2_; }
        }

        // UI does this ...
        public double damping_ratio1
        {
            set
            {
                if (value != damping_ratio1_)
                {
                    damping_ratio1_ = value;
                    RaisePropertyChanged("damping_ratio1");
                }
            }
            get { return damping_ratio1_; }
        }

        // UI does this ...
        public double damping_ratio2
        {
            set
            {
                if (value != damping_ratio2_)
                {
                    damping_ratio2_ = value;
                    RaisePropertyChanged("damping_ratio2");
                }
            }
            get { return damping_ratio2_; }
        }

        /// <summary>
        /// Time step to be used in dynamic analysis
        /// </summary>
        public double time_step_s { get; set; }

        /// <summary>
        /// Number of time steps to be used in dynamic analysis
        /// </summary>
        public int num_time_steps { get; set; }

        /// <summary>
        /// betta, gamma, time_step_s, num_time_steps and is_compute_natural_freq are plain
        /// auto-properties, so changing them raises no notification.
        /// </summary>
        public double betta { get; set; }
        public double gamma { get; set; }
        public bool is_compute_natural_freq { get; set; }

        /// <summary>
        /// The copy constructor skips restoreDefaults, so every field starts at zero or false until
        /// copyFrom overwrites all sixteen settings.
        /// </summary>
        public DynamicProperties(DynamicProperties other) { this.copyFrom(other); }
        public DynamicProperties() { this.restoreDefaults(); }

        /// <summary>
        /// Defaults: dynamic analysis off, automatic time history, alpha_m 1.5 and switched on,
        /// betta_k 0.002, frequencies 5 and 20 with zero damping ratios, one time step of 1.0,
        /// betta 0.25 and gamma 0.5.
        /// </summary>
        public void restoreDefaults()
        {
            this.is_alpha_m_on = true;
            this.time_history_type = DynamicProperties.TimeHistoryType.TimeAuto;
            this.is_implicit = true;
            this.alpha_m = 1.5;
            this.betta_k = 2e-3;
            this.frequency1 = 5;
            this.frequency2 = 20;
            this.damping_ratio1 = 0;
            this.damping_ratio2 = 0;
            this.time_step_s = 1.0;
            this.num_time_steps = 1;
            this.betta = 0.25;
            this.gamma = 0.5;
            this.is_dynamic_on = false;
            this.is_time1970_on = false;
            this.is_compute_natural_freq = false;
        }

        public void copyFrom(DynamicProperties other)
        {
            this.is_alpha_m_on = other.is_alpha_m_on;
            this.time_history_type = other.time_history_type;
            this.is_implicit = other.is_implicit;
            this.alpha_m = other.alpha_m;
            this.betta_k = other.betta_k;
            this.frequency1 = other.frequency1;
            this.frequency2 = other.frequency2;
            this.damping_ratio1 = other.damping_ratio1;
            this.damping_ratio2 = other.damping_ratio2;
            this.time_step_s = other.time_step_s;
            this.num_time_steps = other.num_time_steps;
            this.betta = other.betta;
            this.gamma = other.gamma;
            this.is_dynamic_on = other.is_dynamic_on;
            this.is_time1970_on = other.is_time1970_on;
            this.is_compute_natural_freq = other.is_compute_natural_freq;
        }

        public void fromXML(XObjectElement xDynamicData, XDocumentWithMetadata xDoc)
        {
            // Each key falls back to the current value, so an archive lacking a key keeps what the
            // object held, such as the values set by restoreDefaults.
            is_dynamic_on = xDynamicData.Item("is_dynamic_on", is_dynamic_on);
            is_time1970_on = xDynamicData.Item("is_time1970_on", is_time1970_on);
            is_alpha_m_on = xDynamicData.Item("is_alpha_m_on", is_alpha_m_on);
            // The enum is stored and read back as its integer value.
            this.time_history_type = (TimeHistoryType)xDynamicData.Item("time_history_type", (int)this.time_history_type);
            this.is_implicit = xDynamicData.Item("is_implicit", is_implicit);
            this.alpha_m = xDynamicData.Item("alpha_m", alpha_m);
            // The archive keys are beta_k and beta, not the property names betta_k and betta.
            // toXML uses the same keys, so both sides must change together.
            this.betta_k = xDynamicData.Item("beta_k", betta_k);
            this.frequency1 = xDynamicData.Item("frequency1", frequency1);
            this.frequency2 = xDynamicData.Item("frequency2", frequency2);
            this.damping_ratio1 = xDynamicData.Item("damping_ratio1", damping_ratio1);
            this.damping_ratio2 = xDynamicData.Item("damping_ratio2", damping_ratio2);
            this.time_step_s = xDynamicData.Item("time_step_s", time_step_s);
            this.num_time_steps = xDynamicData.Item("num_time_steps", num_time_steps);
            this.betta = xDynamicData.Item("beta", betta);
            this.gamma = xDynamicData.Item("gamma", gamma);
            // Not read from the archive: every load turns natural-frequency computation off.
            this.is_compute_natural_freq = false;
        }

        /// <summary>
        /// Writes fifteen settings under the keys fromXML reads; is_compute_natural_freq is left
        /// out.
        /// </summary>
        public XObjectElement toXML(XObjectElement xDynamicData, XDocumentWithMetadata xDoc)
        {
            xDynamicData.Item("is_dynamic_on", is_dynamic_on);
            xDynamicData.Item("is_time1970_on", is_time1970_on);
            xDynamicData.Item("is_alpha_m_on", is_alpha_m_on);
            xDynamicData.Item("time_history_type", (int)this.time_history_type);
            xDynamicData.Item("is_implicit", is_implicit);
            xDynamicData.Item("alpha_m", alpha_m);
            xDynamicData.Item("beta_k", betta_k);
            xDynamicData.Item("frequency1", frequency1);
            xDynamicData.Item("frequency2", frequency2);
            xDynamicData.Item("damping_ratio1", damping_ratio1);
            xDynamicData.Item("damping_ratio2", damping_ratio2);
            xDynamicData.Item("time_step_s", time_step_s);
            xDynamicData.Item("num_time_steps", num_time_steps);
            xDynamicData.Item("beta", betta);
            xDynamicData.Item("gamma", gamma);
            return xDynamicData;
        }
    }
}
