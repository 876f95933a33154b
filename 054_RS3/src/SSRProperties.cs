/*
 * This holds the strength reduction factor settings: the on switch, the SRF range and step, the
 * convergence type, the iteration limit, the tolerance and several flags. Some setters raise
 * property change events only when the value really changes. The others are plain auto properties
 * that notify nothing. The settings can be reset to defaults, copied in full or only in their
 * advanced subset, and read from or written to XML under keys equal to the property names.
 */
using LORRAVIA;

namespace RS3
{
    public class SSRProperties : PropertyChangedRaiser, IXMLConvertible
    {
        #region Nested Enumerations
        /// <summary>
        /// The Description attributes give the display text. kConvergeTypeSize is not a real type;
        /// its value is 3, one past the last real member.
        /// </summary>
        public enum SSRConvergeType
        {
            [System.ComponentModel.Description("Absolute Energy")]
            ABSOLUTE_ENERGY,
            [System.ComponentModel.Description("Absolute Force")]
            ABSOLUTE_FORCE,
            [System.ComponentModel.Description("Absolute Force & Energy")]
            ABSOLUTE_FORCE_ENERGY,
            kConvergeTypeSize
        };
        #endregion
        
        #region Constructor
        /// <summary>
        /// SRF_is_on is set here rather than in restoreDefaults, so resetting the defaults later
        /// leaves the on switch as it is.
        /// </summary>
        public SSRProperties()
        {
            SRF_is_on = false;
            restoreDefaults();
        }

        /// <summary>
        /// The copy starts from C# field defaults (false, zero, ABSOLUTE_ENERGY). A null argument
        /// therefore leaves those values and not the ones restoreDefaults sets.
        /// </summary>
        public SSRProperties(SSRProperties other)
        {
            copyFrom(other);
        }


        /// <summary>
        /// Each notifying property is set through its setter, so an event is raised only where the
        /// default differs from the current value.
        /// </summary>
        public void restoreDefaults()
        {
            SRF_userdefined = false;
            SRF_accelerate_advanced = true;
            SRF_accelerate = false;
            SRF_tensilestrength = true;
            SRF_convergencetype = SSRConvergeType.ABSOLUTE_FORCE_ENERGY;
            SRF_coupled = true;
            SRF_iterations = 500;
            SRF_tolerance = 0.001;
            SRF_auto = true;
            SRF_delta_FOS = 0.01;
            SRF_max = 2.0;
            SRF_min = 1.0;
            SRF_step_size = 0.2;
        }

        /// <summary>
        /// Only six settings are copied here. SRF_is_on, SRF_auto, SRF_accelerate, SRF_coupled,
        /// SRF_delta_FOS and the SRF range and step keep their own values. Unlike copyFrom there is
        /// no null check, so a null argument throws.
        /// </summary>
        public void copyFromAdvancedOnly(SSRProperties other)
        {
            SRF_userdefined = other.SRF_userdefined;
            SRF_accelerate_advanced = other.SRF_accelerate_advanced;
            SRF_tensilestrength = other.SRF_tensilestrength;
            SRF_iterations = other.SRF_iterations;
            SRF_tolerance = other.SRF_tolerance;
            SRF_convergencetype = other.SRF_convergencetype;
        }

        /// <summary>
        /// All fourteen settings are copied. A null argument is ignored and leaves this object
        /// unchanged.
        /// </summary>
        public void copyFrom(SSRProperties other)
        {
            if (other != null)
            {
                this.SRF_is_on = other.SRF_is_on;
                this.SRF_userdefined = other.SRF_userdefined;
                this.SRF_accelerate = other.SRF_accelerate;
                this.SRF_tensilestrength = other.SRF_tensilestrength;
                this.SRF_convergencetype = other.SRF_convergencetype;
                this.SRF_coupled = other.SRF_coupled;
                this.SRF_iterations = other.SRF_iterations;
                this.SRF_tolerance = other.SRF_tolerance;
                this.SRF_accelerate_advanced = other.SRF_accelerate_advanced;
                this.SRF_auto = other.SRF_auto;
                this.SRF_delta_FOS = other.SRF_delta_FOS;
                this.SRF_max = other.SRF_max;
                this.SRF_min = other.SRF_min;
                this.SRF_step_size = other.SRF_step_size;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// SRF_is_on, SRF_max, SRF_min, SRF_step_size, SRF_delta_FOS and SRF_coupled are auto
        /// properties and raise no change event. The other eight notify through
        /// RaisePropertyChanged.
        /// </summary>
        public bool SRF_is_on
        {
            get;
            set;
        } 
        public bool SRF_auto
        {
            get { return _srf_auto;}
            set
            {
                // The equality check suppresses events for unchanged values. The event name is a
                // string, so it must be kept in step with the property name.
                if (value != _srf_auto)
                {
                    _srf_auto = value;
                    RaisePropertyChanged("SRF_auto");
                }
            }
        }
        public double SRF_max
        {
            get;
            set;
        }
        public double SRF_min
        {
            get;
            set;
        }
        public double SRF_step_size
        {
            get;
            set;
        }
        public long SRF_iterations
        {
            get { return _srf_iteration; }
            set
            {
                if (value != _srf_iteration)
                {
                    _srf_iteration = value;
                    RaisePropertyChanged("SRF_iterations");
                }
            }
        }
        public double SRF_tolerance
        {
            get { return _srf_tolerance; }
            set
            {
                // The doubles are compared exactly, so any difference, however small, raises the
                // event.
                if (value != _srf_tolerance)
                {
                    _srf_tolerance = value;
                    RaisePropertyChanged("SRF_tolerance");
                }
            }
        }
        public double SRF_delta_FOS
        {
            get;
            set;
        }

        public bool SRF_userdefined
        {
            get { return _srf_user_defined;}
            set
            {
                if (value != _srf_user_defined)
                {
                    _srf_user_defined = value;
                    RaisePropertyChanged("SRF_userdefined");
                }
            }
        }
        public bool SRF_accelerate
        {
            get { return _srf_accelerate; }
            set
            {
                if (value != _srf_accelerate)
                {
                    _srf_accelerate = value;
                    RaisePropertyChanged("SRF_accelerate");
                }
            }
        }
        public bool SRF_accelerate_advanced
        {
            get { return _srf_accelerate_advanced; }
            set
            {
                if (value != _srf_accelerate_advanced)
                {
                    _srf_accelerate_advanced = value;
                    RaisePropertyChanged("SRF_accelerate_advanced");
                }
            }
        }
        public bool SRF_tensilestrength
        {
            get { return _srf_tensilie;}
            set
            {
                if (value != _srf_tensilie)
                {
                    _srf_tensilie = value;
                    RaisePropertyChanged("SRF_tensilestrength");
                }
            }
        }
        public SSRConvergeType SRF_convergencetype
        {
            get { return _srf_convergencetype; }
            set
            {
                if (value != _srf_convergencetype)
                {
                    _srf_convergencetype = value;
                    RaisePropertyChanged("SRF_convergencetype");
                }
            }
        }
        public bool SRF_coupled
        {
            get;
            set;
        }
        #endregion

        #region Members
        /// <summary>
        /// Backing fields exist only for the properties that raise change notifications.
        /// </summary>
        private bool _srf_auto;
        private long _srf_iteration;
        private double _srf_tolerance;
        private bool _srf_user_defined;
        private bool _srf_accelerate;
        private bool _srf_accelerate_advanced;
        private bool _srf_tensilie;
        private SSRConvergeType _srf_convergencetype;
        #endregion
        #region XML Architecture
        /// <summary>
        /// Each key is read with the current value as fallback, so a key missing from the XML
        /// leaves that setting unchanged.
        /// </summary>
        public void fromXML(XObjectElement xSSRData, XDocumentWithMetadata xDoc)
        {
            SRF_is_on = xSSRData.Item("SRF_is_on", SRF_is_on);
            SRF_userdefined = xSSRData.Item("SRF_userdefined", SRF_userdefined);
            SRF_accelerate = xSSRData.Item("SRF_accelerate", SRF_accelerate);
            SRF_accelerate_advanced = xSSRData.Item("SRF_accelerate_advanced", SRF_accelerate_advanced);
            SRF_tensilestrength = xSSRData.Item("SRF_tensilestrength", SRF_tensilestrength);
            // The stored value is an int, and the enum cast does no range check, so an unknown
            // number is kept as is.
            SRF_convergencetype = (SSRConvergeType)xSSRData.Item("SRF_convergencetype", (int)SRF_convergencetype);
            SRF_coupled = xSSRData.Item("SRF_coupled", SRF_coupled);
            SRF_iterations = xSSRData.Item("SRF_iterations", SRF_iterations);
            SRF_tolerance = xSSRData.Item("SRF_tolerance", SRF_tolerance);
            SRF_auto = xSSRData.Item("SRF_auto", SRF_auto);
            SRF_delta_FOS = xSSRData.Item("SRF_delta_FOS", SRF_delta_FOS);
            SRF_max = xSSRData.Item("SRF_max", SRF_max);
            SRF_min = xSSRData.Item("SRF_min", SRF_min);
            SRF_step_size = xSSRData.Item("SRF_step_size", SRF_step_size);
        }

        /// <summary>
        /// All fourteen settings are written under the keys fromXML reads, with the convergence
        /// type as its int value. The element passed in is returned.
        /// </summary>
        public LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xSSRData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            xSSRData.Item("SRF_is_on", SRF_is_on);
            xSSRData.Item("SRF_userdefined", SRF_userdefined);
            xSSRData.Item("SRF_accelerate", SRF_accelerate);
            xSSRData.Item("SRF_accelerate_advanced", SRF_accelerate_advanced);
            xSSRData.Item("SRF_tensilestrength", SRF_tensilestrength);
            xSSRData.Item("SRF_convergencetype", (int)SRF_convergencetype);
            xSSRData.Item("SRF_coupled", SRF_coupled);
            xSSRData.Item("SRF_iterations", SRF_iterations);
            xSSRData.Item("SRF_tolerance", SRF_tolerance);
            xSSRData.Item("SRF_auto", SRF_auto);
            xSSRData.Item("SRF_delta_FOS", SRF_delta_FOS);
            xSSRData.Item("SRF_max", SRF_max);
            xSSRData.Item("SRF_min", SRF_min);
            xSSRData.Item("SRF_step_size", SRF_step_size);
            
            return xSSRData;
        }
        #endregion
    }
}
