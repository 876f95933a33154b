using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;

using devDept.Geometry;

using Serilog;

using System.Runtime.CompilerServices;
using LORRAVIA;
namespace RS3
{
    /// <summary>
    /// Stores data relating to a RS3 project's groundwater analysis settings. These settings indicate
    /// the maximum number of solver iterations, the tolerance, etc.
    /// </summary>
    public class GroundwaterSettings : PropertyChangedRaiser, IXMLConvertible
    {
        #region Private Members
        
        private RS3Project _stagedProject;
        /// <summary>
        /// stores the type of PWP Method selected, options include:
        /// GWMethod.Undefined, GWMethod.None, GWMethod.Transient and GWMethod.Steady        
        /// </summary>
        private GWMethod method_; 
        public bool PWPMethodByStage_;
        private int _loadSteps;
        public double PoreFluidWeight_;

        private bool _isNegativePorePressureCutoff;
        private double _negativePorePressureCutoff;

        #endregion

        #region Public Methods
        /// <summary>
        /// To static check if a PWP is enabled, used by GWBCNode
        /// </summary>
        /// <param name="method">GWMethod to enable</param>
        public static bool IsSeepageAnalysis(GWMethod method)
        {
            return method == GWMethod.GW_TRANSIENT || method == GWMethod.GW_STEADYSTATE;
        }
        public static bool NonSeepageAnalysis(GWMethod method)
        {
            return method == GWMethod.GW_NONE;
        }
        #endregion
        #region Public Properties
        public enum LoadStepType
        {
            [Description("Auto")]
            Auto,
            [Description("Fixed")]
            Fixed
        }
        public enum TimeStepType
        {
            [Description("Auto")]
            Auto,
            [Description("Fixed")]
            Fixed
        }

        /// <summary>
        /// The property setters compare against the current value, so an event is raised only on a
        /// real change.
        /// </summary>
        private LoadStepType load_step_type_;
        public LoadStepType load_step_type
        {
            get { return load_step_type_; }
            set
            {
                if (load_step_type != value)
                {
                    load_step_type_ = value;
                    RaisePropertyChanged("load_step_type");
                }
            }
        }

        private TimeStepType time_step_type_;
        public TimeStepType time_step_type
        {
            get { return time_step_type_; }
            set
            {
                if (value != time_step_type)
                {
                    time_step_type_ = value;
                    RaisePropertyChanged("time_step_type");
                }
            }
        }
        public int max_num_iterations { get; set; }
        public double fluid_bulk_modulus { get; set; }
        public bool is_add_fluid_body_force { get; set; }
        public bool is_scale_tolerance { get; set; }
        public bool is_hydraulics_definable
        {
            get
            {
                // Everything except Undefined allows hydraulic properties, including None.
                return Method != GWMethod.GW_NONE;
            }
        }

        public RS3Project StagedProject { get { return _stagedProject; } }

    
        /// <summary>
        /// Gets or sets the method of PWP Analysis to use
        /// </summary>
        public GWMethod Method
        {
            get { return method_; }
            set
            {
                if (value != method_)
                {
                    method_ = value;
                    RaisePropertyChanged("Method");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether whether PWP should be assigned by stage, if false, the Method above indicates the only setting
        /// of the current GWBC operations
        /// </summary>
        public bool PWPMethodByStage { get { return PWPMethodByStage_; }
            set
            {
                if(value != PWPMethodByStage_)
                {
                    PWPMethodByStage_ = value;
                    RaisePropertyChanged("PWPMethodByStage");
                }
            }
        }

        /// <summary>
        /// Gets or sets the tolerance with which iterations should converge to
        /// </summary>
        public double Tolerance { get; set; }

        /// <summary>
        /// Gets or sets the number of load steps to use. Only applicable if Load step type is set to Auto.
        /// </summary>
        public int LoadSteps
        {
            get { return _loadSteps; }
            set
            {
                if (_loadSteps != value)
                {
                    _loadSteps = value;
                    RaisePropertyChanged("LoadSteps");                    
                }
                
            }
        }

        /// <summary>
        /// Gets or sets the number of time steps to use. Only applicable if Time step type is set to Auto.
        /// </summary>
        public int TimeSteps { get; set; }

        public double PoreFluidWeight
        {
            get { return PoreFluidWeight_; }
            set
            {
                if (value == PoreFluidWeight_)
                    return;
                PoreFluidWeight_ = value;                

                RaisePropertyChanged("PoreFluidWeight");
            }
        }

        public bool IsNegativePorePressureCutoff
        {
            get { return _isNegativePorePressureCutoff; }
            set
            {
                if (value != _isNegativePorePressureCutoff)
                {
                    _isNegativePorePressureCutoff = value;
                    RaisePropertyChanged("IsNegativePorePressureCutoff");
                }
            }
        }

        public double NegativePorePressureCutoff
        {
            get { return _negativePorePressureCutoff; }
            set
            {
                if (value != _negativePorePressureCutoff)
                {
                    _negativePorePressureCutoff = value;
                    RaisePropertyChanged("NegativePorePressureCutoff");
                }
            }
        }
        #endregion
        /// <summary>
        /// Gets whether the analysis method indicated is transient
        /// </summary>
        /// <returns>True if the analysis method is transient, false otherwise.</returns>
        public bool isTransient()
        {
            return Method == GWMethod.GW_TRANSIENT;
        }

        #region Constructors
        public GroundwaterSettings()
        {

            // These defaults differ from restoreDefaults. Here Tolerance is 1e-6, while
            // restoreDefaults sets 0.001.
            Method = GWMethod.GW_NONE;
            PWPMethodByStage = false;
            Tolerance = 1e-6;
            LoadSteps = 1;
            TimeSteps = 1;
            load_step_type = LoadStepType.Auto;
            time_step_type = TimeStepType.Auto;
            max_num_iterations = 500;
            fluid_bulk_modulus = 2200000;
            is_add_fluid_body_force = true;
            is_scale_tolerance = true;
        }
   

        public GroundwaterSettings(RS3Project project):this()
        {            
            _stagedProject = project;
            // Subscribes to stage change events. The handlers are empty.
            _stagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
            _stagedProject.Stages.CollectionChanged += OnStagesChanged;
            // Load step settings are copied from the solid analysis only when that analysis uses
            // the coupled Biot method.
            MapLoadStepFromSolid(project.AnalysisSetting);
        }

        /// <summary>
        /// Copies the load step type and number of load steps from an instance of the AnalysisSettings
        /// class to members of this instance that hold similar information, returning true if the
        /// data copied is valid. If specified load step type in analysisSettings is not a valid conversion
        /// to load step type in this instance, nothing is copied and the method returns false.
        /// </summary>
        /// <param name="analysisSettings">An instance of the AnalysisSettings class from which data is to
        /// be copied.</param>
        public bool MapLoadStepFromSolid(AnalysisSettings analysisSettings)
        {
            if (analysisSettings == null)
                throw new ArgumentNullException("analysisSettings");

            // Returns false without copying for analysis methods other than coupled Biot.
            if (analysisSettings.Method != AnalysisSettings.AnalysisMethod.COUPLED_BIOT)
                return false;

            switch (analysisSettings.load_step_type)
            {
                case AnalysisSettings.LoadStepType.LoadAuto:
                case AnalysisSettings.LoadStepType.LoadAdaptive:
                    load_step_type = LoadStepType.Auto;
                    break;
                case AnalysisSettings.LoadStepType.LoadFixed:
                    load_step_type = LoadStepType.Fixed;
                    break;
                default:
                    return false;
            }
            LoadSteps = analysisSettings.NumberLoadSteps;

            return true;
        }
        /// <summary>
        /// No project is linked, so the stage events are not subscribed and the legacy fromXML
        /// paths skip project values.
        /// </summary>
        public GroundwaterSettings(GroundwaterSettings other)
        {
            copyFrom(other);
        }
        #endregion

        #region Public Methods
        public virtual void copyFrom(GroundwaterSettings other)
        {
            Method = other.Method;            
            PWPMethodByStage = other.PWPMethodByStage;
            Tolerance = other.Tolerance;
            LoadSteps = other.LoadSteps;
            TimeSteps = other.TimeSteps;
            load_step_type = other.load_step_type;
            time_step_type = other.time_step_type;
            max_num_iterations = other.max_num_iterations;
            fluid_bulk_modulus = other.fluid_bulk_modulus;
            is_add_fluid_body_force = other.is_add_fluid_body_force;
            is_scale_tolerance = other.is_scale_tolerance;
            PoreFluidWeight = other.PoreFluidWeight;
            IsNegativePorePressureCutoff = other.IsNegativePorePressureCutoff;
            NegativePorePressureCutoff = other.NegativePorePressureCutoff;
        }
        #endregion

        #region Event Handlers

        void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        #endregion

        #region Helpers

        /// <summary>
        /// This overload is not an Object.Equals override, and GetHashCode is unchanged. A null
        /// other throws.
        /// </summary>
        public bool Equals(GroundwaterSettings other)
        {
            bool equal = true;

            equal &= this.Method.Equals(other.Method);
            equal &= this.PWPMethodByStage.Equals(other.PWPMethodByStage);
            equal &= this.Tolerance.Equals(other.Tolerance);
            equal &= this.LoadSteps.Equals(other.LoadSteps);
            equal &= this.TimeSteps.Equals(other.TimeSteps);
            equal &= this.load_step_type.Equals(other.load_step_type);
            equal &= this.time_step_type.Equals(other.time_step_type);
            equal &= this.max_num_iterations.Equals(other.max_num_iterations);
            equal &= this.fluid_bulk_modulus.Equals(other.fluid_bulk_modulus);
            equal &= this.is_add_fluid_body_force.Equals(other.is_add_fluid_body_force);
            equal &= this.is_scale_tolerance.Equals(other.is_scale_tolerance);
            equal &= this.PoreFluidWeight.Equals(other.PoreFluidWeight);            
            equal &= this.IsNegativePorePressureCutoff.Equals(other.IsNegativePorePressureCutoff);
            equal &= this.NegativePorePressureCutoff.Equals(other.NegativePorePressureCutoff);

            return equal;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Pressure conversions are rounded to 3 places and unit weight to 5. restoreDefaults
            // uses 5 for weight and 4 for bulk modulus.
            this.PoreFluidWeight = Units.SpecialConversions(this.PoreFluidWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 5);
            this.fluid_bulk_modulus = Units.SpecialConversions(this.fluid_bulk_modulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            this.NegativePorePressureCutoff = Units.SpecialConversions(this.NegativePorePressureCutoff, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        #endregion

        public void fromXML(XObjectElement xGWSettings, XDocumentWithMetadata xDoc)
        {          
            var version = xDoc.getVersionMetadata("RS3_GROUNDWATER_SETTING_VERSION");
            // A missing version is read as -1, so older files take the legacy path.
            version = double.IsNaN(version) ? -1.0 : version;
            Method = (GWMethod)xGWSettings.Item("GWMethod", (int)Method);
            PWPMethodByStage = xGWSettings.Item("PWPMethodByStage", PWPMethodByStage);
            Tolerance = xGWSettings.Item("Tolerance", Tolerance);

            // Files without both load step keys take these values from the project's solid
            // analysis settings.
            if (!(xGWSettings.HasItem("load_step_type") && xGWSettings.HasItem("LoadSteps")))
            {//transition to solid
                if (_stagedProject != null)
                {
                    switch (_stagedProject.AnalysisSetting.load_step_type)
                    {
                        case AnalysisSettings.LoadStepType.LoadAuto:
                        case AnalysisSettings.LoadStepType.LoadAdaptive:
                            load_step_type = LoadStepType.Auto;
                            break;
                        case AnalysisSettings.LoadStepType.LoadFixed:
                            load_step_type = LoadStepType.Fixed;
                            break;
                        default:
                            break;
                    }
                    LoadSteps = _stagedProject.AnalysisSetting.NumberLoadSteps;                   
                }
            }            
            else
            {//new file loading
                load_step_type = (LoadStepType)xGWSettings.Item("load_step_type", (int)load_step_type);
                LoadSteps = xGWSettings.Item("LoadSteps", LoadSteps);
            }

                        
            // The version is compared with a tolerance so that 1.0 read back from text still
            // matches.
            if (NumericExtensions.IsEqualTo(version, 1.0, 2.220446049250313e-16) || version > 1.0)
            {
                time_step_type = (TimeStepType)xGWSettings.Item("time_step_type", (int)time_step_type);
                TimeSteps = xGWSettings.Item("TimeSteps", TimeSteps);
                max_num_iterations = xGWSettings.Item("max_num_iterations", max_num_iterations);
            }
            else //Load PWP from before
            {
                // In older files the auto flag sets a default that an explicit time_step_type
                // value then overrides.
                var is_auto_time = true;
                is_auto_time = xGWSettings.Item("is_auto_time", is_auto_time);
                time_step_type = is_auto_time ? TimeStepType.Auto : TimeStepType.Fixed;

                time_step_type = (TimeStepType)xGWSettings.Item("time_step_type", (int)time_step_type);
                TimeSteps = xGWSettings.Item("TimeSteps", TimeSteps);
                if (_stagedProject != null)
                    max_num_iterations = _stagedProject.AnalysisSetting.Iterations;
            }

            fluid_bulk_modulus = xGWSettings.Item("fluid_bulk_modulus", fluid_bulk_modulus);
            is_add_fluid_body_force = xGWSettings.Item("is_add_fluid_body_force", is_add_fluid_body_force);
            is_scale_tolerance = xGWSettings.Item("is_scale_tolerance", is_scale_tolerance);

            PoreFluidWeight = xGWSettings.Item("PoreFluidWeight", PoreFluidWeight);
            // The misspelled key "Cuttoff" must stay the same in toXML and fromXML, or saved files
            // will not load.
            IsNegativePorePressureCutoff = xGWSettings.Item("IsNegativePorePressureCuttoff", IsNegativePorePressureCutoff);
            NegativePorePressureCutoff = xGWSettings.Item("NegativePorePressureCuttoff", NegativePorePressureCutoff);
        }

        public XObjectElement toXML(XObjectElement xGWSettings, XDocumentWithMetadata xDoc)
        {            
            // The version written must match the check in fromXML.
            xDoc.addVersionMetadata("RS3_GROUNDWATER_SETTING_VERSION", 1.0, "F3");
            xGWSettings.Item("GWMethod", (int)Method);
            xGWSettings.Item("PWPMethodByStage", PWPMethodByStage);
            xGWSettings.Item("Tolerance", Tolerance);
            xGWSettings.Item("LoadSteps", LoadSteps);
            xGWSettings.Item("TimeSteps", TimeSteps);

            xGWSettings.Item("load_step_type", (int)load_step_type);
            xGWSettings.Item("time_step_type", (int)time_step_type);
            xGWSettings.Item("max_num_iterations", max_num_iterations);
            xGWSettings.Item("fluid_bulk_modulus", fluid_bulk_modulus);
            xGWSettings.Item("is_add_fluid_body_force", is_add_fluid_body_force);
            xGWSettings.Item("is_scale_tolerance", is_scale_tolerance);



            xGWSettings.Item("PoreFluidWeight", PoreFluidWeight);
            xGWSettings.Item("IsNegativePorePressureCuttoff", IsNegativePorePressureCutoff);
            xGWSettings.Item("NegativePorePressureCuttoff", NegativePorePressureCutoff);

            return xGWSettings;

        }

        /// <summary>
        /// Restores the default PWP settings
        /// 
        ///  Restore Defaults
        ///  {
        ///     Tolerance = 0.001
        ///     Load steps = 1
        ///     Time steps = 1
        ///     Load step type = auto
        ///     Time step type = auto
        ///     Max Number of Iterations = 500
        ///     Fluid Bulk Modulus = 2200 MPa (PressureConvertUnit(2200,MPa)
        ///     Is add fluid body force = true
        ///     Pore Fluid Weight = 9.81 kN/m3 (UnitWeightConvertUnit(0.00981,kN/m3))
        ///     Is Negative Pore Pressure Cutoff = False
        ///     Pore Negative Pore Pressure Cutoff = 0 (PressureConvertUnit(0,MPa)
        ///  }
        /// </summary>
        public void restoreDefaults(Units units)
        {            
            restoreDefaults_unitDependentValues(units);
            Tolerance = 0.001;
            LoadSteps = 1;            
            TimeSteps = 1;
            load_step_type = LoadStepType.Auto;            
            time_step_type = TimeStepType.Auto;
            max_num_iterations = 500;            
            this.is_add_fluid_body_force = true;
            
            // The backing field is set directly, so no PropertyChanged event is raised. Method,
            // PWPMethodByStage, is_scale_tolerance and the fluid body force are not reset.
            _isNegativePorePressureCutoff = false;
        }

        public void restoreDefaults_unitDependentValues(Units units)
        {            
            // The values are given in the base units, 0.00981 unit weight and 2200 pressure, and
            // converted to the project units.
            PoreFluidWeight = units.convert_unit_weight(0.00981, 5);           
            fluid_bulk_modulus = units.convert_pressure(2200.0, 4);
            _negativePorePressureCutoff = units.convert_pressure(0.0, 3);
        }
    }
}
