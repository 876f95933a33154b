/*
 * Holds the solver, iteration, preconditioner, load-step and gravity choices for an analysis, and
 * raises a change notification only when a value actually changes. The units-only constructor
 * hands off to the base class's initialization, which this class joins by overriding
 * setOriginalDefaults and the default file name. The copy constructor instead pulls every value
 * from another instance through copyFrom. toXML and fromXML write and read the same keys, but
 * Units is not one of them. In every bulk assignment AnalysisMode is set before
 * UsingPreconditioner, so the incoming preconditioner flag, not the one the FMM switch forces, is
 * what remains.
 */
using devDept.Geometry;
using LORRAVIA;

namespace Examine3
{
    public class AnalysisSettings : DefaultsContainer
    {
        /// <summary>
        /// Each member carries a display text and a file label through DescriptionWithFileLabel;
        /// these labels can differ from the member names, as AM_FMM is labelled "GMRES_FMM".
        /// </summary>
        public enum SolverType
        {
            [DescriptionWithFileLabel("Direct", "Direct")]
            DIRECT,

            [DescriptionWithFileLabel("Iterative", "Iterative")]
            ITERATIVE
        };

        public enum eAnalysisMode
        {
            [DescriptionWithFileLabel("Traditional", "Traditional")]
            AM_TRADITIONAL,

            [DescriptionWithFileLabel("Fast Multipole Method", "GMRES_FMM")]
            AM_FMM
        };

        public enum eIterativePreconditioner
        {
            [DescriptionWithFileLabel("Left Jacobi", "LeftJacobi")]
            LEFT_JACOBI,

            [DescriptionWithFileLabel("Right Jacobi", "RightJacobi")]
            RIGHT_JACOBI
        };

        public enum eLoadStepType
        {
            [DescriptionWithFileLabel("Automatic", "Automatic")]
            LoadAuto,

            [DescriptionWithFileLabel("Fixed", "Fixed")]
            LoadFixed
        };

        #region Properties

        public override string DescriptionString => "analysis settings";

        private SolverType _solver;
        private eAnalysisMode _analysisMode;
        private int _iterations;
        private double _tolerance;
        private bool _usingPreconditioner;
        private eIterativePreconditioner _iterativePreconditioner;
        private int _numberOfLoadSteps;
        private eLoadStepType _loadStepType;

        /// <summary>
        /// Base-class hook naming the XML file associated with these defaults.
        /// </summary>
        protected override string defaultFileName => "AnalysisSettingsDefaults.xml";

        public LORRAVIA.Units Units { get; protected set; }
        public Vector3D GravityDirection { get; protected set; }
        /// <summary>
        /// Standard gravity in SI units (9.80665 m/s²) when Units is metric, otherwise in imperial
        /// units (32.174 ft/s²); the sign and direction come from GravityDirection, not from this
        /// value.
        /// </summary>
        public double GravityMagnitude() => Units.IsMetric ? 9.80665 : 32.174;
        public SolverType Solver
        {
            get => _solver;
            // Like every setter here, it compares before assigning, so setting the current value
            // again raises no PropertyChanged event.
            set
            {
                if (_solver != value)
                {
                    _solver = value;
                    RaisePropertyChanged("Solver");
                }
            }
        }
        public eAnalysisMode AnalysisMode
        {
            get => _analysisMode;
            set
            {
                if (_analysisMode != value)
                {
                    _analysisMode = value;
                    // Choosing FMM turns off the preconditioner, so listeners see a
                    // UsingPreconditioner change before the AnalysisMode change; leaving FMM does
                    // not turn it back on.
                    if (_analysisMode == eAnalysisMode.AM_FMM)
                    {
                        UsingPreconditioner = false;
                    }
                    RaisePropertyChanged("AnalysisMode");
                }
            }
        }
        public int Iterations
        {
            get => _iterations;
            set
            {
                if (_iterations != value)
                {
                    _iterations = value;
                    RaisePropertyChanged("Iterations");
                }
            }
        }
        public double Tolerance
        {
            get => _tolerance;
            set
            {
                // The comparison is exact floating-point equality, so a value differing only in
                // the last bit still counts as a change and is notified.
                if (_tolerance != value)
                {
                    _tolerance = value;
                    RaisePropertyChanged("Tolerance");
                }
            }
        }
        public bool UsingPreconditioner
        {
            get => _usingPreconditioner;
            set
            {
                if (_usingPreconditioner != value)
                {
                    _usingPreconditioner = value;
                    RaisePropertyChanged("UsingPreconditioner");
                }
            }
        }
        public eIterativePreconditioner IterativePreconditioner
        {
            get => _iterativePreconditioner;
            set
            {
                if (_iterativePreconditioner != value)
                {
                    _iterativePreconditioner = value;
                    RaisePropertyChanged("IterativePreconditioner");
                }
            }
        }

        /// <summary>
        /// Field initializers run before either constructor body, so these limits start at 1.0 and
        /// 0.1 even though setOriginalDefaults never assigns them.
        /// </summary>
        double _upperBoundScalingLimit = 1.0;
        double _lowerBoundScalingLimit = 0.1;

        [DisplayProperty("Upper bound scaling limit", "UpperBoundScalingLimit")]
        public double UpperBoundScalingLimit
        {
            get => _upperBoundScalingLimit;
            set
            {
                if ( _upperBoundScalingLimit != value)
                {
                    _upperBoundScalingLimit = value;
                    RaisePropertyChanged("UpperBoundScalingLimit");
                }
            }
        }

        [DisplayProperty("Lower bound scaling limit", "LowerBoundScalingLimit")]
        public double LowerBoundScalingLimit
        {
            get => _lowerBoundScalingLimit;
            set
            {
                if (_lowerBoundScalingLimit != value)
                {
                    _lowerBoundScalingLimit = value;
                    RaisePropertyChanged("LowerBoundScalingLimit");
                }
            }
        }              

        public int NumberOfLoadSteps
        {
            get => _numberOfLoadSteps;
            set
            {
                if (_numberOfLoadSteps != value)
                {
                    _numberOfLoadSteps = value;
                    RaisePropertyChanged("NumberOfLoadSteps");
                }
            }
        }
        public eLoadStepType LoadStepType
        {
            get => _loadStepType;
            set
            {
                if (_loadStepType != value)
                {
                    _loadStepType = value;
                    RaisePropertyChanged("LoadStepType");
                }
            }
        }

        #endregion

        /// <summary>
        /// The direction set here is overwritten straight away by copyFrom. This path does not call
        /// initializeDuringConstruction, so every value comes from other rather than from defaults.
        /// </summary>
        public AnalysisSettings(AnalysisSettings other, LORRAVIA.Units units)
        {
            Units = units;
            GravityDirection = new Vector3D(0, 0, -1);
            copyFrom(other);
        }

        public void copyFrom(AnalysisSettings other)
        {
            // Units is copied into the existing Units object rather than replaced, so the instance
            // passed to the constructor is changed; a null source keeps the current units.
            if ( other.Units != null )
            {
                Units.copyFrom(other.Units);
            }
            GravityDirection = other.GravityDirection;
            Solver = other.Solver;
            // Must stay ahead of UsingPreconditioner: if other uses FMM with the preconditioner
            // on, this line clears the flag and the later line sets it back to true.
            AnalysisMode = other.AnalysisMode;
            Iterations = other.Iterations;
            Tolerance = other.Tolerance;
            LoadStepType = other.LoadStepType;
            NumberOfLoadSteps = other.NumberOfLoadSteps;
            UsingPreconditioner = other.UsingPreconditioner;
            IterativePreconditioner = other.IterativePreconditioner;
            UpperBoundScalingLimit = other.UpperBoundScalingLimit;
            LowerBoundScalingLimit = other.LowerBoundScalingLimit;
        }

        #region save and load 

        public override void fromXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {
            // Each read passes the property's current value alongside its key. Solver is read
            // under "SolverType", matching toXML. AnalysisMode is read before UsingPreconditioner
            // for the same reason as in copyFrom.
            GravityDirection = xAnalysisSettings.Item("GravityDirection", GravityDirection);
            Solver = xAnalysisSettings.Item("SolverType", Solver);
            AnalysisMode = xAnalysisSettings.Item("AnalysisMode", AnalysisMode);
            Iterations = xAnalysisSettings.Item("Iterations", Iterations);
            Tolerance = xAnalysisSettings.Item("Tolerance", Tolerance);
            LoadStepType = xAnalysisSettings.Item("LoadStepType", LoadStepType);
            NumberOfLoadSteps = xAnalysisSettings.Item("NumberOfLoadSteps", NumberOfLoadSteps);
            UsingPreconditioner = xAnalysisSettings.Item("UsingPreconditioner", UsingPreconditioner);
            IterativePreconditioner = xAnalysisSettings.Item("IterativePreconditioner", IterativePreconditioner);
            UpperBoundScalingLimit = xAnalysisSettings.Item("UpperBoundScalingLimit", UpperBoundScalingLimit);
            LowerBoundScalingLimit = xAnalysisSettings.Item("LowerBoundScalingLimit", LowerBoundScalingLimit);
        }

        public override XObjectElement toXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {
            xAnalysisSettings.Item("GravityDirection", GravityDirection);
            xAnalysisSettings.Item("SolverType", Solver);
            xAnalysisSettings.Item("AnalysisMode", AnalysisMode);
            xAnalysisSettings.Item("Iterations", Iterations);
            xAnalysisSettings.Item("Tolerance", Tolerance);
            xAnalysisSettings.Item("LoadStepType", LoadStepType);
            xAnalysisSettings.Item("NumberOfLoadSteps", NumberOfLoadSteps);
            xAnalysisSettings.Item("UsingPreconditioner", UsingPreconditioner);
            xAnalysisSettings.Item("IterativePreconditioner", IterativePreconditioner);
            xAnalysisSettings.Item("UpperBoundScalingLimit", UpperBoundScalingLimit);
            xAnalysisSettings.Item("LowerBoundScalingLimit", LowerBoundScalingLimit);
            return xAnalysisSettings;
        }

        #endregion

        public AnalysisSettings(LORRAVIA.Units units)
        {
            Units = units;
            // Units must be set before this call in case the defaults step needs them.
            initializeDuringConstruction();
        }

        /// <summary>
        /// Sets only seven values; UsingPreconditioner, IterativePreconditioner and the scaling
        /// limits keep whatever they hold.
        /// </summary>
        protected override void setOriginalDefaults()
        {
            GravityDirection = new Vector3D(0, 0, -1);
            Solver = SolverType.ITERATIVE;
            AnalysisMode = eAnalysisMode.AM_TRADITIONAL;
            Iterations = 500;
            Tolerance = 0.05;
            LoadStepType = eLoadStepType.LoadAuto;
            NumberOfLoadSteps = 10;
        }
    } // end of AnalysisSettings
}
