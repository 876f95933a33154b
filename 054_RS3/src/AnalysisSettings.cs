using System;
using System.Linq;
using System.ComponentModel;
using LORRAVIA;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Settings for one analysis run. Every field set in the constructor is also copied by copyFrom
    /// and written by toXML, so a new setting has to be added in all four places, or it is silently
    /// lost on copy or save.
    /// </summary>
    public class AnalysisSettings : PropertyChangedRaiser, IXMLConvertible, IGravityDirection
    {
        private const string RS3_ANALYSIS_VERSION_LABEL = "RS3_ANALYSIS_VERSION";
        /// <summary>
        /// Written into the document metadata by toXML. On load, any value above 0.0 means the
        /// saved gravity direction is a unit vector and can be kept.
        /// </summary>
        private const double RS3_ANALYSIS_VERSION = 1.0;

        public Units Units { get; protected set; }
        public Vector3D GravityDirection { get; private set; }
        /// <summary>
        /// Gravity is stored as a unit direction plus this magnitude, so the two are never mixed.
        /// The magnitude is 9.80665 in metric units and 32.174 otherwise.
        /// </summary>
        public double GravityMagnitude()
        {
            return Units.IsMetric ? 9.80665 : 32.174;
        }
        
        /// <summary>
        /// Unit vector pointing down the Z axis. Older files that stored a scaled vector are reset
        /// to this value on load.
        /// </summary>
        private Vector3D GetDefaultGravityDirection()
        {
            return new Vector3D(0.0, 0.0, -1.0);
        }

        private AnalysisMethod method_;
        private SolverType _solver;
        private LoadStepType load_step_type_;


        public enum AnalysisMethod
        {
            [Description("Uncoupled")]
            UNCOUPLED,
            [Description("Coupled (Biot)")]
            COUPLED_BIOT
        }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public AnalysisMethod Method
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
        /// The numeric order of these members is what the file stores (see toXML), so new members
        /// go at the end. DIRECT_GPU and FGMRES_AMG_GPU share descriptions with other members, so a
        /// lookup from description back to member is ambiguous.
        /// </summary>
        public enum SolverType
        {
            [Description("Direct")]
            DIRECT,
            [Description("PCG with ICT Preconditioner")]
            ITERATIVE,
            [Description("Automatic")]
            AUTO,
            [Description("Direct")]
            DIRECT_GPU,
            [Description("FGMRES with AMG Preconditioner")]
            FGMRES_AMG_GPU,
            [Description("FGMRES with AMG Preconditioner")]
            FGMRES_AMG_PRECONDITIONER,
            [Description("FGMRES with ILU Preconditioner (Suitable for computers with less than 4 cores)")]
            FGMRESG_ILU_PRECONDITONER
        }
        public SolverType Solver
        {
            get { return _solver; }
            // Unlike the other setters, this raises PropertyChanged even when the value has not
            // changed.
            set {
                _solver = value;
                RaisePropertyChanged("Solver");
            }
        }

        /// <summary>
        /// Saved as its integer value, so reordering these members changes the meaning of existing
        /// files.
        /// </summary>
        public enum LoadStepType
        {
            [Description("Automatic")]
            LoadAuto,
            [Description("Fixed")]
            LoadFixed,
            [Description("Adaptive")]
            LoadAdaptive
        }

        public LoadStepType load_step_type
        {
            get { return load_step_type_; }
            set
            {
                // Compares against the property rather than the field; the result is the same.
                if (value != load_step_type)
                {
                    load_step_type_ = value;
                    RaisePropertyChanged("load_step_type");
                }
            }
        }


        /// <summary>
        /// Saved as an integer like the other enums, so the order of these members is part of the
        /// file format.
        /// </summary>
        public enum ConvergenceCriteria
        { 
            [Description("Absolute Energy")]
            ABSOLUTE_ENERGY,
            [Description("Absolute Force")]
            ABSOLUTE_FORCE,
            [Description("Absolute Force & Energy")]
            ABSOLUTE_FORCE_ENERGY          
        }
        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public ConvergenceCriteria Convergence { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public double SolverFillLevel { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public double SolverTolerance { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public bool AccelerateInitialStiffness { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public int Iterations { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public double Tolerance { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public double AlphaMax { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public double AlphaMin { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        private int _numLoadSteps;
        public int NumberLoadSteps
        {
            get { return _numLoadSteps; }
            set
            {
                if (value != _numLoadSteps)
                {
                    _numLoadSteps = value;
                    RaisePropertyChanged("NumberLoadSteps");
                }
            }
        }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public bool is_tensile_failure_HoekBrown { get; set; }

        /// <summary>
        /// Member needed for Export to RS2 as distinct variable.
        /// </summary>
        public bool is_tensile_failure_shear_strehgth { get; set; }

        // For joint stiffness in tension
        public bool joint_tension_reduces_joint_stiffness { get; set; }

        /// <summary>
        /// Copied by copyFrom, but not saved or loaded, so it keeps the constructor value of 0.01
        /// after a reload.
        /// </summary>
        public double joint_tension_reduce_factor { get; set; }

        public bool AbortUponFailure
        {
            get;
            set;
        }

        public bool IsAcceleratedConvergenceActive { get; set; }

        /// <summary>
        /// If true, then RS3 will default use the default material for advanced geomaterials if that material exceeds the failure criterion. 
        /// If false, then RS3 will use the geomaterial values input in advanced mode. 
        /// </summary>
        public bool UseDefaultMaterialForAdvancedMaterialsInPlasticRegion { get; set; }

        /**
         * If true, we will save a file in the .rs3_cache directory after each growth stage. 
         * If an analysis is aborted, we can delete all cache files. 
         * If the analysis is interrupted by an error, we can restore from the cache files. 
         */
        public bool EnableFileRecovery { get; set; }

        private int _IterationsTrackConvergence;
        public int IterationsTrackConvergence
        {
            get { return _IterationsTrackConvergence; }
            set
            {
                if (value != _IterationsTrackConvergence)
                {
                    _IterationsTrackConvergence = value;
                    RaisePropertyChanged("IterationsTrackConvergence");
                }
            }
        }
        private int _IterationsMin;
        public int IterationsMin
        {
            get { return _IterationsMin; }
            set
            {
                if (value != _IterationsMin)
                {
                    _IterationsMin = value;
                    RaisePropertyChanged("IterationsMin");
                }
            }
        }
        private double _LoadIncrementMax;
        public double LoadIncrementMax
        {
            get { return _LoadIncrementMax; }
            set
            {
                if (value != _LoadIncrementMax)
                {
                    _LoadIncrementMax = value;
                    RaisePropertyChanged("LoadIncrementMax");
                }
            }
        }
        private double _LoadIncrementMin;
        public double LoadIncrementMin
        {
            get { return _LoadIncrementMin; }
            set
            {
                if (value != _LoadIncrementMin)
                {
                    _LoadIncrementMin = value;
                    RaisePropertyChanged("LoadIncrementMin");
                }
            }
        }
        private double _LoadIncrementInitial;
        public double LoadIncrementInitial
        {
            get { return _LoadIncrementInitial; }
            set
            {
                if (value != _LoadIncrementInitial)
                {
                    _LoadIncrementInitial = value;
                    RaisePropertyChanged("LoadIncrementInitial");
                }
            }
        }
        private bool _ScaleForceIncrementUp;
        public bool ScaleForceIncrementUp
        {
            get { return _ScaleForceIncrementUp; }
            set
            {
                if (value != _ScaleForceIncrementUp)
                {
                    _ScaleForceIncrementUp = value;
                    RaisePropertyChanged("ScaleForceIncrementUp");
                }
            }
        }
        private double _ScaleForceIncrementUpVal;
        public double ScaleForceIncrementUpVal
        {
            get { return _ScaleForceIncrementUpVal; }
            set
            {
                if (value != _ScaleForceIncrementUpVal)
                {
                    _ScaleForceIncrementUpVal = value;
                    RaisePropertyChanged("ScaleForceIncrementUpVal");
                }
            }
        }
        private bool _ScaleForceIncrementDown;
        public bool ScaleForceIncrementDown
        {
            get { return _ScaleForceIncrementDown; }
            set
            {
                if (value != _ScaleForceIncrementDown)
                {
                    _ScaleForceIncrementDown = value;
                    RaisePropertyChanged("ScaleForceIncrementDown");
                }
            }
        }
        private double _ScaleForceIncrementDownVal;
        public double ScaleForceIncrementDownVal
        {
            get { return _ScaleForceIncrementDownVal; }
            set
            {
                if (value != _ScaleForceIncrementDownVal)
                {
                    _ScaleForceIncrementDownVal = value;
                    RaisePropertyChanged("ScaleForceIncrementDownVal");
                }
            }
        }

        /**
         * Only copy over advanced settings.
         * This way, advanced settings can be applied to a model without changing the filename,
         * which means that the usual defaultDirectory and the historical output folders are sensed correctly.
         * Otherwise, it is very hard to notice differences compared to the previous analysis.
         */
        public void copyFromAdvancedOnly(AnalysisSettings other)
        {
            IterationsTrackConvergence = other.IterationsTrackConvergence;
            IterationsMin = other.IterationsMin;
            LoadIncrementMin = other.LoadIncrementMin;
            LoadIncrementMax = other.LoadIncrementMax;
            LoadIncrementInitial = other.LoadIncrementInitial;
            ScaleForceIncrementUp = other.ScaleForceIncrementUp;
            ScaleForceIncrementUpVal = other.ScaleForceIncrementUpVal;
            ScaleForceIncrementDown = other.ScaleForceIncrementDown;
            ScaleForceIncrementDownVal = other.ScaleForceIncrementDownVal;
        }

        /**
         * Restores the default advanced settings.
         */
        public void restoreDefaultsAdvanced()
        {
            IterationsTrackConvergence = 5;
            IterationsMin = 20;
            LoadIncrementMin = 0.05;
            LoadIncrementMax = 1.0;
            LoadIncrementInitial = 0.1;
            ScaleForceIncrementUp = true;
            ScaleForceIncrementUpVal = 1.3;
            ScaleForceIncrementDown = true;
            ScaleForceIncrementDownVal = 0.5;
            IsAcceleratedConvergenceActive = true;
            UseDefaultMaterialForAdvancedMaterialsInPlasticRegion = true;
            EnableFileRecovery = true;
        }



        

        /// <summary>
        /// The units object passed in is kept by reference, not copied, and copyFrom later writes
        /// into it.
        /// </summary>
        public AnalysisSettings(Units units)
        {
            Units = units;

            GravityDirection = GetDefaultGravityDirection();

            // These defaults also act as the fallback values in fromXML whenever an item is
            // missing from an older file.
            Method = AnalysisMethod.UNCOUPLED;  // uncoupled by default.
            Solver = SolverType.AUTO;  // Automatic Solver
            Convergence = ConvergenceCriteria.ABSOLUTE_FORCE_ENERGY;
            SolverFillLevel = 0;
            SolverTolerance = 0.001;
            AccelerateInitialStiffness = true;
            Iterations = 500;  // by default 500
            Tolerance = 0.001;
            AlphaMax = 10;  // by default 10
            AlphaMin = 0.1;   // by default 0.1
            load_step_type = LoadStepType.LoadAuto;
            NumberLoadSteps = 10;  // by default 10
            IterationsTrackConvergence = 5;  // by default 5
            IterationsMin = 20;  // by default 20
            LoadIncrementMin = 0.05;  // by default 0.05
            LoadIncrementMax = 1.0;  // by default 1
            LoadIncrementInitial = 0.1;  // by default 0.1
            ScaleForceIncrementUp = true;
            ScaleForceIncrementUpVal = 1.3;  // by default 1.3
            ScaleForceIncrementDown = true;
            ScaleForceIncrementDownVal = 0.5;  // by default 0.5
            AbortUponFailure = false;  // no identical setting in UI, keep set to false for default
            is_tensile_failure_HoekBrown = false;
            is_tensile_failure_shear_strehgth = true;  // for default
            joint_tension_reduces_joint_stiffness = true;
            joint_tension_reduce_factor = 0.01;
            IsAcceleratedConvergenceActive = true;
            UseDefaultMaterialForAdvancedMaterialsInPlasticRegion = true;
            EnableFileRecovery = true;
        }
        /// <summary>
        /// If other is an RS3 model, it has units which overrides the user's default
        /// If other is an RS2 model, it does not know units
        /// Therefore, we keep the user's selected units when copying.
        /// NOTE: we used to just copy the units over, now we need this custom copyFrom. 
        /// </summary>
        /// <param name="other"></param>
        public AnalysisSettings(AnalysisSettings other, Units units)
        {
            Units = units;
            GravityDirection = GetDefaultGravityDirection();
            copyFrom(other);
        }
        /// <summary>
        /// Copies every setting. When other.Units is null, the current units are kept
        /// unchanged.
        /// </summary>
        public virtual void copyFrom(AnalysisSettings other)
        {
            if (other.Units != null)
            {
                // Copies values into the existing units object rather than replacing the
                // reference, so anyone holding this Units sees the change.
                Units.copyFrom(other.Units);
            }
            
            GravityDirection = other.GravityDirection;
            Method = other.Method;
            Solver = other.Solver;
            Convergence = other.Convergence;
            SolverFillLevel = other.SolverFillLevel;
            SolverTolerance = other.SolverTolerance;
            AccelerateInitialStiffness = other.AccelerateInitialStiffness;
            Iterations = other.Iterations;
            Tolerance = other.Tolerance;
            AlphaMax = other.AlphaMax;
            AlphaMin = other.AlphaMin;
            // NumberLoadSteps is copied before load_step_type, which comes last; both setters
            // raise PropertyChanged.
            NumberLoadSteps = other.NumberLoadSteps;
            IterationsTrackConvergence = other.IterationsTrackConvergence;
            IterationsMin = other.IterationsMin;
            LoadIncrementMax = other.LoadIncrementMax;
            LoadIncrementMin = other.LoadIncrementMin;
            LoadIncrementInitial = other.LoadIncrementInitial;
            ScaleForceIncrementUp = other.ScaleForceIncrementUp;
            ScaleForceIncrementUpVal = other.ScaleForceIncrementUpVal;
            ScaleForceIncrementDown = other.ScaleForceIncrementDown;
            ScaleForceIncrementDownVal = other.ScaleForceIncrementDownVal;
            AbortUponFailure = other.AbortUponFailure;
            IsAcceleratedConvergenceActive = other.IsAcceleratedConvergenceActive;
            UseDefaultMaterialForAdvancedMaterialsInPlasticRegion = other.UseDefaultMaterialForAdvancedMaterialsInPlasticRegion;
            EnableFileRecovery = other.EnableFileRecovery;
            is_tensile_failure_HoekBrown = other.is_tensile_failure_HoekBrown;
            is_tensile_failure_shear_strehgth = other.is_tensile_failure_shear_strehgth;
            joint_tension_reduces_joint_stiffness = other.joint_tension_reduces_joint_stiffness;
            joint_tension_reduce_factor = other.joint_tension_reduce_factor;
            load_step_type = other.load_step_type;
        }
        /// <summary>
        /// Each item is read with the current value as its fallback, so fields missing from the
        /// file keep whatever the object held before the load.
        /// </summary>
        public void fromXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {

            Units.fromXML(xAnalysisSettings.ObjectElement("Units"), xDoc);
            // This value may be replaced below with the default direction when the file carries no
            // analysis version newer than 0.0.
            GravityDirection = xAnalysisSettings.Item("GravityDirection", GravityDirection);
            Method = (AnalysisMethod)xAnalysisSettings.Item("AnalysisMethod", (int)Method);
            Solver = (SolverType)xAnalysisSettings.Item("SolverType", (int)Solver);
            Convergence = (ConvergenceCriteria)xAnalysisSettings.Item("ConvergenceCriteria", (int)Convergence);
            SolverFillLevel = xAnalysisSettings.Item("SolverFillLevel", SolverFillLevel);
            SolverTolerance = xAnalysisSettings.Item("SolverTolerance", SolverTolerance);
            AccelerateInitialStiffness = xAnalysisSettings.Item("AccelerateInitialStiffness", AccelerateInitialStiffness);
            Iterations = xAnalysisSettings.Item("Iterations", Iterations);
            Tolerance = xAnalysisSettings.Item("Tolerance", Tolerance);
            AlphaMax = xAnalysisSettings.Item("AlphaMax", AlphaMax);
            AlphaMin = xAnalysisSettings.Item("AlphaMin", AlphaMin);
            load_step_type = (LoadStepType)xAnalysisSettings.Item("load_step_type", (int) load_step_type);
            NumberLoadSteps = xAnalysisSettings.Item("NumberLoadSteps", NumberLoadSteps);
            IterationsTrackConvergence = xAnalysisSettings.Item("IterationsTrackConvergence", IterationsTrackConvergence);
            IterationsMin = xAnalysisSettings.Item("IterationsMin", IterationsMin);
            LoadIncrementMax = xAnalysisSettings.Item("LoadIncrementMax", LoadIncrementMax);
            LoadIncrementMin = xAnalysisSettings.Item("LoadIncrementMin", LoadIncrementMin);
            LoadIncrementInitial = xAnalysisSettings.Item("LoadIncrementInitial", LoadIncrementInitial);
            ScaleForceIncrementUp = xAnalysisSettings.Item("ScaleForceIncrementUp", ScaleForceIncrementUp);
            ScaleForceIncrementUpVal = xAnalysisSettings.Item("ScaleForceIncrementUpVal", ScaleForceIncrementUpVal);
            ScaleForceIncrementDown = xAnalysisSettings.Item("ScaleForceIncrementDown", ScaleForceIncrementDown);
            ScaleForceIncrementDownVal = xAnalysisSettings.Item("ScaleForceIncrementDownVal", ScaleForceIncrementDownVal);
            AbortUponFailure = xAnalysisSettings.Item("AbortUponFailure", AbortUponFailure);
            is_tensile_failure_HoekBrown = xAnalysisSettings.Item("is_tensile_failure_HoekBrown", is_tensile_failure_HoekBrown);
            is_tensile_failure_shear_strehgth = xAnalysisSettings.Item("is_tensile_failure_shear_strehgth", is_tensile_failure_shear_strehgth);
            // These three items use fixed fallbacks rather than the current values. A file without
            // IsAcceleratedConvergenceActive therefore loads as false, even though a new object
            // defaults to true.
            IsAcceleratedConvergenceActive = xAnalysisSettings.Item("IsAcceleratedConvergenceActive", false);                                   // false default
            UseDefaultMaterialForAdvancedMaterialsInPlasticRegion = xAnalysisSettings.Item("UseDefaultMaterialForAdvancedMaterialsInPlasticRegion", true);            
            EnableFileRecovery = xAnalysisSettings.Item("EnableFileRecovery", true);  // default to true if this variable doesn't appear in the serialization
                                                                                       // this support deserializing older RS3 (2.0.1) models.
                                                                                       
            // Older files saved the gravity direction with its magnitude, e.g. (0,0,-9.8).
            // So, we force update older rs3 files to have the default gravity direction. 
            // This variable is defined to test older rs3 model versions. 
            bool apply_default_gravity_direction = true;
            // A file without the label, or with version 0.0, falls back to the default gravity
            // direction.
            if (xDoc.Metadata.ContainsKey(RS3_ANALYSIS_VERSION_LABEL))
            {
                // A version string that System.Version cannot parse throws here.
                Version ver = new Version(xDoc.Metadata[RS3_ANALYSIS_VERSION_LABEL]);
                Version ver0 = new Version("0.0");
                // Only for rs3 files after v0, don't apply the default gravity direction.
                if (ver.CompareTo(ver0) > 0)
                {
                    apply_default_gravity_direction = false;
                }
            }
            
            if (apply_default_gravity_direction)
            {
                GravityDirection = GetDefaultGravityDirection();
            }

        }

        /// <summary>
        /// Item names and enum-to-integer casts here must stay in step with fromXML.
        /// </summary>
        public XObjectElement toXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {
            xAnalysisSettings.Add(Units.toXML(new XObjectElement("Units", typeof(Units)), xDoc));
            xAnalysisSettings.Item("GravityDirection", GravityDirection);
            xAnalysisSettings.Item("AnalysisMethod", (int)Method);
            xAnalysisSettings.Item("SolverType", (int)Solver);
            xAnalysisSettings.Item("ConvergenceCriteria", (int)Convergence);
            xAnalysisSettings.Item("SolverFillLevel", SolverFillLevel);
            xAnalysisSettings.Item("SolverTolerance", SolverTolerance);
            xAnalysisSettings.Item("AccelerateInitialStiffness", AccelerateInitialStiffness);
            xAnalysisSettings.Item("Iterations", Iterations);
            xAnalysisSettings.Item("Tolerance", Tolerance);
            xAnalysisSettings.Item("AlphaMax", AlphaMax);
            xAnalysisSettings.Item("AlphaMin", AlphaMin);
            xAnalysisSettings.Item("load_step_type", (int) load_step_type);
            xAnalysisSettings.Item("NumberLoadSteps", NumberLoadSteps);
            xAnalysisSettings.Item("IterationsTrackConvergence", IterationsTrackConvergence);
            xAnalysisSettings.Item("IterationsMin", IterationsMin);
            xAnalysisSettings.Item("LoadIncrementMax", LoadIncrementMax);
            xAnalysisSettings.Item("LoadIncrementMin", LoadIncrementMin);
            xAnalysisSettings.Item("LoadIncrementInitial", LoadIncrementInitial);
            xAnalysisSettings.Item("ScaleForceIncrementUp", ScaleForceIncrementUp);
            xAnalysisSettings.Item("ScaleForceIncrementUpVal", ScaleForceIncrementUpVal);
            xAnalysisSettings.Item("ScaleForceIncrementDown", ScaleForceIncrementDown);
            xAnalysisSettings.Item("ScaleForceIncrementDownVal", ScaleForceIncrementDownVal);
            xAnalysisSettings.Item("AbortUponFailure", AbortUponFailure);
            xAnalysisSettings.Item("is_tensile_failure_HoekBrown", is_tensile_failure_HoekBrown);
            xAnalysisSettings.Item("is_tensile_failure_shear_strehgth", is_tensile_failure_shear_strehgth);
            xAnalysisSettings.Item("IsAcceleratedConvergenceActive", IsAcceleratedConvergenceActive);
            xAnalysisSettings.Item("UseDefaultMaterialForAdvancedMaterialsInPlasticRegion", UseDefaultMaterialForAdvancedMaterialsInPlasticRegion);
            xAnalysisSettings.Item("EnableFileRecovery", EnableFileRecovery);

            // Stamps 1.0 into the metadata, which tells fromXML on the next load to keep the
            // stored gravity direction.
            xDoc.addVersionMetadata(RS3_ANALYSIS_VERSION_LABEL, RS3_ANALYSIS_VERSION, "F3");
            return xAnalysisSettings;
        }
    }
}
