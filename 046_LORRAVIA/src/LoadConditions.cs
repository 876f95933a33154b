/*
 * Holds a load property: the load type selects which of three owned sub-loads (uniform,
 * non-uniform, elevation) is active, and the orientation settings turn the type into a direction
 * vector. Every constructor runs init, which may hook the project's stage-change preview event and
 * creates fresh sub-loads and a stage-factor dictionary; the copy constructor then overwrites them
 * from the source. Stage factors scale the magnitude per stage: getChangeInStageFactor reports how
 * that scale changes from one stage to the next, and greatestMagnitude bounds it over all stages.
 * The enum, coordinate, angle and flag properties raise change notifications with old and new
 * values only when a value actually changes.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Collections.Specialized;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    public abstract class LoadConditions: PropertyData
    {
        /// <summary>
        /// The second label of each attribute is the file label. PONDED_WATER and SPRING have no
        /// entry in LoadTypeToType, and Load returns no sub-load for them.
        /// </summary>
        public enum LoadType
        {
            [DescriptionWithFileLabel("Uniform Load", "UniformLoad")] UNIFORM,
            [DescriptionWithFileLabel("Non-Uniform Load", "NonUniformLoad")] NON_UNIFORM,
            [DescriptionWithFileLabel("Elevation Load", "ElevationLoad")] ELEVATION,
            [DescriptionWithFileLabel("Ponded Water Load", "PondedWaterLoad")] PONDED_WATER,
            [DescriptionWithFileLabel("Spring", "Spring")] SPRING
        };

        public enum LoadAttachmentType
        {
            [DescriptionWithFileLabel("Solid Material", "SolidMaterial")] SOLID,
            [DescriptionWithFileLabel("Liner", "Liner")] LINER,
            [DescriptionWithFileLabel("Beam", "Beam")] BEAM,
            [DescriptionWithFileLabel("Mix", "Mix")] MIX
        };

        public enum LoadOrientationType
        {
            [DescriptionWithFileLabel("Normal", "Normal")] NORMAL,
            [DescriptionWithFileLabel("Local +x", "LocalX")] LOCAL_X,
            [DescriptionWithFileLabel("Local +y", "LocalY")] LOCAL_Y,
            [DescriptionWithFileLabel("Local +z", "LocalZ")] LOCAL_Z,
            [DescriptionWithFileLabel("Vector (x,y,z)", "VectorXYZ")] VECTOR_XYZ,
            [DescriptionWithFileLabel("Trend/Plunge", "TrendPlunge")] TREND_PLUNGE
        };

        public enum eLoadAction
        {
            [DescriptionWithFileLabel("Variable", "VariableActionLoad")] VARIABLE,
            [DescriptionWithFileLabel("Permanent", "PermanentActionLoad")] PERMANENT
        };

        public const string FILELABEL = "Load Property";

        /// <summary>
        /// Selects which sub-load Load, Magnitude, greatestMagnitude and getChangeInStageFactor
        /// use; the default enum value is UNIFORM.
        /// </summary>
        protected LoadType _loadTypeIndex;
        protected LoadAttachmentType _loadAttachment;

        /// <summary>
        /// The orientation type decides which of the vector, trend/plunge and flip fields
        /// getConstantNormal and Vector read.
        /// </summary>
        protected LoadOrientationType _orientationType;
        protected double _vectorX;
        protected double _vectorY;
        protected double _vectorZ;
        protected double _trend;
        protected double _plunge;
        protected bool _flipOrientation;

        protected Boolean _isLoadExcessPP;
        protected Boolean _applyStageFactors;


        // In order of apperance        
        public static IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }
        /// <summary>
        /// The named constructor uses the first colour; the list is exposed read-only.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 255, 0, 72),
            Color.FromArgb(255, 95, 0, 72),
            Color.FromArgb(255, 196, 255, 101),
        };

        /// <summary>
        /// GetTypeFromLoadType uses this map to look up sub-load classes; a type without an entry
        /// yields null there.
        /// </summary>
        private static Dictionary<LoadType, Type> LoadTypeToType = new Dictionary<LoadType, Type>()
        {
            { LoadType.UNIFORM, typeof(UniformLoad) },
            { LoadType.NON_UNIFORM, typeof(NonUniformLoad) },
            { LoadType.ELEVATION, typeof(ElevationLoad) }
        };

        public static double BLEND_MAX_FACTOR { get { return 0; } }

        public static double BLEND_STEP_SIZE { get { return 1; } }
        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/Entities/traction.ico";
        }

        /// <summary>
        /// The attachment is set after init and written straight to the field, so no change
        /// notification is raised for it.
        /// </summary>
        public LoadConditions(IStagedProject project, string name, LoadAttachmentType attachment) : base(name, DEFAULT_COLOURS[0], "Load", project)
        {
            init(subscribe: true);
            _loadAttachment = attachment;
        }

        public LoadConditions(IStagedProject project) : base("Load", project)
        {
            init(subscribe: true);            
        }

        /// <summary>
        /// Subscribes to the target project's stage event only when the source belongs to a
        /// different project. The sub-loads and stage factors that init creates are then replaced
        /// by copyFrom.
        /// </summary>
        public LoadConditions(LoadConditions other, IStagedProject project) : base("Load", project)
        {
            init(subscribe: other.StagedProject != project);
            copyFrom(other);
        }

        /// <summary>
        /// Must run before anything reads the sub-loads or StageFactors, because they start null.
        /// StageFactors is built from the current project with a default LoadStageFactors.
        /// </summary>
        void init(Boolean subscribe = true)
        {
            // Skipped when there is no project, so a load without a project never receives
            // stage-change previews.
            if (subscribe && !(StagedProject is null))
            {
                StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
            }
            FileLabel = FILELABEL;
            StageFactors = new StageDictionary<LoadStageFactors>(StagedProject, new LoadStageFactors());
            UniformLoad = new UniformLoad();
            NonUniformLoad = new NonUniformLoad();
            ElevationLoad = new ElevationLoad();
        }

        /// <summary>
        /// Silently ignores anything that is not LoadConditions. Values go to fields, so no change
        /// notifications fire. Each sub-load is a new instance filled by its copyFrom, and
        /// StageFactors is a new dictionary built by its copy constructor.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (!(other is LoadConditions)) return;

            LoadConditions temp = other as LoadConditions;

            _loadTypeIndex = temp.LoadTypeIndex;

            _loadAttachment = temp.LoadAttachment;

            UniformLoad = new UniformLoad();
            UniformLoad.copyFrom(temp.UniformLoad);

            NonUniformLoad = new NonUniformLoad();
            NonUniformLoad.copyFrom(temp.NonUniformLoad);

            ElevationLoad = new ElevationLoad();
            ElevationLoad.copyFrom(temp.ElevationLoad);

            _orientationType = temp.OrientationType;
            _vectorX = temp.VectorX;
            _vectorY = temp.VectorY;
            _vectorZ = temp.VectorZ;
            _trend = temp.Trend;
            _plunge = temp.Plunge;
            _flipOrientation = temp.FlipOrientation;

            _isLoadExcessPP = temp._isLoadExcessPP;
            _applyStageFactors = temp.ApplyStageFactors;

            StageFactors = new StageDictionary<LoadStageFactors>(temp.StageFactors);
        }

        /// <summary>
        /// Get uniform load magnitude. Used for pass-through calculations like FoS
        /// </summary>
        public virtual Double Magnitude(Stage s = null, Point3D location = null, Point3D ref_location = null)
        {
            // Only a uniform load has a single magnitude; every other type returns 0, and the
            // stage and location arguments do not affect the result.
            if (this.LoadTypeIndex == LoadType.UNIFORM)
            {
                return UniformLoad.Magnitude;
            }
            else
            {
                return 0;
            }
        }

        public void GetPointsAndNormals()
        {
        }

        /// <summary>
        /// NORMAL is the only orientation reported as non-constant. Every other type, including
        /// VECTOR_XYZ and TREND_PLUNGE, gets a fixed direction from getConstantNormal.
        /// </summary>
        public Boolean isConstantNormal()
        {
            if (OrientationType == LoadOrientationType.NORMAL)
                return false;
            return true;
        }

        public Vector3D getConstantNormal()
        {
            // The direction starts from +x, so NORMAL keeps that fallback. The result is negated
            // unless FlipOrientation is set; for example, LOCAL_Z with no flip returns (0,0,-1).
            Vector3D norm = new Vector3D(1, 0, 0);
            if (OrientationType == LoadOrientationType.LOCAL_X)
                norm = new Vector3D(1, 0, 0);
            else if (OrientationType == LoadOrientationType.LOCAL_Y)
                norm = new Vector3D(0, 1, 0);
            else if (OrientationType == LoadOrientationType.LOCAL_Z)
                norm = new Vector3D(0, 0, 1);
            // This chain is separate from the one above, but all the types tested are distinct, so
            // at most one branch replaces norm.
            if (OrientationType == LoadOrientationType.VECTOR_XYZ)
                norm = new Vector3D(VectorX, VectorY, VectorZ);
            else if (OrientationType == LoadOrientationType.TREND_PLUNGE)
            {
                // Trend and plunge are in degrees. Here the direction comes from LinearDirection,
                // not from the formula in Vector.
                LinearDirection ld = new LinearDirection();
                ld.DegTrend = Trend;
                ld.DegPlunge = Plunge;
                norm = new Vector3D(ld.Vector.X, ld.Vector.Y, ld.Vector.Z);
            }
            
            if (!this.FlipOrientation)
                norm *= -1.0;
            
            norm.Normalize();

            return norm;
        }

        /// <summary>
        /// Subclasses react here to stage collection changes that the project previews; init wires
        /// this handler up.
        /// </summary>
        public abstract void OnPreviewStagesChange(Object sender, NotifyCollectionChangedEventArgs args);

        [DisplayName("Type")]
        [SearchableSelectorProperty("GetLoadIfMatchingLoadType", "GetTypeFromLoadType", SearchableSelectorLocation.InDeclaringClass, SearchableSelectorLocation.InDeclaringClass, true, true, true)]        
		[DisplayProperty("Type", "LoadTypeIndex")]
        [ComboProperty(typeof(LoadType))]
		public LoadType LoadTypeIndex
        {
            get
            {
                return this._loadTypeIndex;
            }
            set
            {
                // Assigning the current value raises nothing. A real change raises LoadTypeIndex
                // with the old and new values, and each similar setter below follows the same
                // pattern.
                if (value != _loadTypeIndex)
                {
                    LoadType oldValue = _loadTypeIndex;
                    _loadTypeIndex = value;
                    RaisePropertyChanged("LoadTypeIndex", oldValue, value);
                }
            }
        }

        [DisplayProperty("Load Attachment Type", "LoadAttachment")]
        [ComboProperty(typeof(LoadAttachmentType))]
        public LoadAttachmentType LoadAttachment
        {
            get
            {
                return this._loadAttachment;
            }
            set
            {
                if (value != this._loadAttachment)
                {
                    LoadAttachmentType oldValue = this._loadAttachment;
                    this._loadAttachment = value;
                    RaisePropertyChanged("LoadAttachment", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Returns the sub-load chosen by LoadTypeIndex, or null for PONDED_WATER and SPRING. The
        /// inactive sub-loads keep their data.
        /// </summary>
        public virtual Load Load
        {
            get
            {
                if (LoadTypeIndex == LoadType.UNIFORM)
                    return UniformLoad;
                else if (LoadTypeIndex == LoadType.NON_UNIFORM)
                    return NonUniformLoad;
                else if (LoadTypeIndex == LoadType.ELEVATION)
                    return ElevationLoad;

                return null;
            }
        }

        /// <summary>
        /// Get a load, but only of it matches the load type. Checked by SearchableSelector
        /// </summary>
        public Load GetLoadIfMatchingLoadType(LoadType loadType)
        {
            // Returns null for any type other than the current one, and also for a matching type
            // that has no sub-load.
            if (loadType == LoadTypeIndex)
            {
                return Load;
            }
            return null;
        }

        /// <summary>
        /// Get the Type corresponding to a Load Type. Checked by SearchableSelector
        /// </summary>
        public static Type GetTypeFromLoadType(LoadType loadType)
        {
            // ContainsKey guards the indexer, which would throw for PONDED_WATER or SPRING.
            if (!LoadTypeToType.ContainsKey(loadType)) return null;
            return LoadTypeToType[loadType];
        }


        public UniformLoad UniformLoad { get; set; }

        public NonUniformLoad NonUniformLoad { get; set; }

        /// <summary>
        /// Unlike the other two sub-loads, this one can be replaced only from inside the class.
        /// </summary>
        public ElevationLoad ElevationLoad { get; private set; }

        [DisplayName("Orientation Type")]
        [SearchableProperty(true, true)]
		public LoadOrientationType OrientationType
        {
            get { return this._orientationType; }
            set
            {
                if (value != this._orientationType)
                {
                    LoadOrientationType oldValue = this._orientationType;
                    this._orientationType = value;
                    RaisePropertyChanged("OrientationType", oldValue, value);
                }
            }
        }

        public double VectorX
        {
            get { return _vectorX; }
            set
            {
                if (value != this._vectorX)
                {
                    Double oldValue = this._vectorX;
                    this._vectorX = value;
                    RaisePropertyChanged("VectorX", oldValue, value);
                }
            }
        }

        public double VectorY
        {
            get { return _vectorY; }
            set
            {
                if (value != this._vectorY)
                {
                    Double oldValue = this._vectorY;
                    this._vectorY = value;
                    RaisePropertyChanged("VectorY", oldValue, value);
                }
            }
        }

        public double VectorZ
        {
            get { return _vectorZ; }
            set
            {
                if (value != this._vectorZ)
                {
                    Double oldValue = this._vectorZ;
                    this._vectorZ = value;
                    RaisePropertyChanged("VectorZ", oldValue, value);
                }
            }
        }

        public double Trend
        {
            get { return _trend; }
            set
            {
                if (this._trend != value)
                {
                    Double oldValue = this._trend;
                    this._trend = value;
                    RaisePropertyChanged("Trend", oldValue, value);
                }
            }
        }

        public double Plunge
        {
            get { return _plunge; }
            set
            {
                if (this._plunge != value)
                {
                    Double oldValue = this._plunge;
                    this._plunge = value;
                    RaisePropertyChanged("Plunge", oldValue, value);
                }
            }
        }

        public virtual Boolean FlipOrientation
        {
            get { return _flipOrientation; }
            set
            {
                if (this._flipOrientation != value)
                {
                    Boolean oldValue = this._flipOrientation;
                    this._flipOrientation = value;
                    RaisePropertyChanged("FlipOrientation", oldValue, value);
                }
            }
        }

        public Vector3D Vector
        {
            get
            {
                // Gives a normalised direction for VECTOR_XYZ and TREND_PLUNGE, axis unit vectors
                // for the local types and null for NORMAL. Unlike getConstantNormal, it ignores
                // FlipOrientation.
                Vector3D vector = null;

                if (OrientationType == LoadOrientationType.VECTOR_XYZ)
                {
                    vector = new Vector3D(VectorX, VectorY, VectorZ);
                    vector.Normalize();
                }
                else if (OrientationType == LoadOrientationType.TREND_PLUNGE)
                {
                    // Trend is measured from +y toward +x, and a positive plunge points down:
                    // trend 90 with plunge 0 gives (1,0,0), and trend 0 with plunge 90 gives about
                    // (0,0,-1).
                    vector = new Vector3D(
                        Math.Sin(Trend * Math.PI / 180.0) * Math.Cos(Plunge * Math.PI / 180.0),
                        Math.Cos(Trend * Math.PI / 180.0) * Math.Cos(Plunge * Math.PI / 180.0),
                        -1.0 * Math.Sin(Plunge * Math.PI / 180.0)
                    );

                    vector.Normalize();
                }
                else if (OrientationType == LoadOrientationType.LOCAL_X)
                {
                    return new Vector3D(1, 0, 0);
                }
                else if (OrientationType == LoadOrientationType.LOCAL_Y)
                {
                    return new Vector3D(0, 1, 0);
                }
                else if (OrientationType == LoadOrientationType.LOCAL_Z)
                {
                    return new Vector3D(0, 0, 1);
                }
                else
                {
                    return null;
                }

                return vector;
            }
            // The fields are written directly, so no change notification is raised. The stored
            // trend and plunge are in degrees, as the getter reads them.
            set
            {
                // Normalises the passed vector object itself before storing it. The angles invert
                // the getter: (0,0,-1) gives plunge atan2(1,0) = 90 and trend atan2(0,0) = 0,
                // matching the getter's example.
                value.Normalize();
                this._vectorX = value.X;
                this._vectorY = value.Y;
                this._vectorZ = value.Z;
                this._plunge = Math.Atan2(-value.Z, Math.Sqrt(value.X * value.X + value.Y * value.Y)) * 180.0 / Math.PI;
                this._trend = Math.Atan2(value.X, value.Y) * 180.0 / Math.PI;
            }
        }

        public bool IsLoadExcessPP
        {
            get { return _isLoadExcessPP; }
            set
            {
                if (this._isLoadExcessPP != value)
                {
                    Boolean oldValue = this._isLoadExcessPP;
                    this._isLoadExcessPP = value;
                    RaisePropertyChanged("IsLoadExcessPP", oldValue, value);
                }
            }
        }

        public bool ApplyStageFactors
        {
            get { return _applyStageFactors; }
            set
            {
                if (this._applyStageFactors != value)
                {
                    Boolean oldValue = this._applyStageFactors;
                    this._applyStageFactors = value;
                    RaisePropertyChanged("ApplyStageFactors", oldValue, value);
                }
            }
        }

        private List<string> _allowedEntries;

        public List<string> AllowedEntries
        {
            get
            {
                // Builds a new two-entry list on every read and replaces _allowedEntries with it,
                // so each caller gets its own list.
                _allowedEntries = new List<string>();
                _allowedEntries.Add("Other : Stage");
                _allowedEntries.Add("Other : Factor");
                return _allowedEntries;
            }
            set
            {
                if (!value.Equals(_allowedEntries))
                {
                    _allowedEntries = value;
                    RaisePropertyChanged("AllowedEntries");
                }
            }
        }
        /// <summary>
        /// Relates a primary analysis stage to a magnitude factor and a direction factor
        /// </summary>
        public StageDictionary<LoadStageFactors> StageFactors { get; set; }



        /// <summary>
        /// For progressive caching. Get the value to multiply resultant the normals by between the two stages
        /// </summary>
        public virtual Tuple<Boolean, Double> getChangeInStageFactor(Stage s, Stage s_install, Stage s_remove, Boolean hasValidMaterialInCurrentStage, Double elevation = 0)
        {
            // Returns (contains material, factor change). It gives (false, 0) when the current
            // stage has no valid material, for the BEFORE_FIRST and AFTER_LAST sentinels, and when
            // the factor equals the previous stage's.
            Boolean stageContainsMaterial = false;

            Double v = 0;
            if (!hasValidMaterialInCurrentStage) return new Tuple<bool, double>(stageContainsMaterial, v);
            // previous is looked up before the sentinel check and is null when there is no
            // project.
            Stage previous = StagedProject?.previous(s);

            if (s == Stage.AFTER_LAST || s == Stage.BEFORE_FIRST) return new Tuple<bool, double>(stageContainsMaterial, v);

            Double ms_new = 0;

            switch (LoadTypeIndex)
            {
                case LoadType.UNIFORM:
                case LoadType.NON_UNIFORM: 
                case LoadType.ELEVATION:
                    // Removal is tested before installation, so when s is both, the change is the
                    // negated factor of the previous stage, which cancels what was applied there.
                    if (s == s_remove) 
                    {
                        ms_new = ApplyStageFactors ? -StageFactors[previous].MagnitudeFactor : -1; 
                    }
                    else if (s == s_install) 
                    {
                        // At installation the full factor of s applies, or 1 when stage factors
                        // are off.
                        ms_new = ApplyStageFactors ? StageFactors[s].MagnitudeFactor : 1; 
                    }
                    else 
                    {
                        // Between installation and removal only the difference counts: factors of
                        // 1.5 at s and 1.0 before it give 0.5. With stage factors off both values
                        // are 1, so this branch returns (false, 0).
                        Double v1 = ApplyStageFactors ? StageFactors[s].MagnitudeFactor : 1; 
                        Double v2 = ApplyStageFactors ? StageFactors[previous].MagnitudeFactor : 1;

                        if (v1 == v2)
                            return new Tuple<Boolean, Double>(stageContainsMaterial, v);

                        ms_new = v1 - v2; 
                    }
                    break;
                default:
                    break;
            }

            stageContainsMaterial = true;
            return new Tuple<Boolean, Double>(stageContainsMaterial, ms_new);
        }

        /// <summary>
        /// Determine the maximum possible value of this load, if used in all staging options
        /// </summary>
        public virtual Double greatestMagnitude(Boolean stagefactors = true)
        {
            // Takes the largest absolute magnitude of the active sub-load's values: points of -3
            // and 2 give 3.
            Double maxload = 0;

            if (LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                maxload = Math.Abs(this.UniformLoad.Magnitude);
            }
            else if (LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM)
            {
                foreach (var pdl in NonUniformLoad.Points)
                {
                    if (Math.Abs(pdl.Magnitude) > maxload)
                        maxload = Math.Abs(pdl.Magnitude);
                }
            }
            else if (LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                foreach (var pdl in ElevationLoad.Points)
                {
                    if (Math.Abs(pdl.Magnitude) > maxload)
                        maxload = Math.Abs(pdl.Magnitude);
                }
            }

            // The multiplier starts at 1, so factors below 1 never lower the bound: factors of 0.5
            // and 2.5 give 2.5, which turns 3 into 7.5. Skipped when there are no stage factors,
            // the caller passes false, or ApplyStageFactors is off.
            if (StageFactors.Count > 0 & stagefactors && ApplyStageFactors)
            {
                Double max_factor = 1.0;
                foreach (var sf in StageFactors.OrderedValues())
                {
                    if (Math.Abs(sf.MagnitudeFactor) > max_factor) max_factor = Math.Abs(sf.MagnitudeFactor);
                }
                maxload *= max_factor;
            }

            return maxload;
        }

        #region Methods
        public override XObjectElement toXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            // Adds nothing of its own; serialisation is left entirely to the base class.
            base.toXML(xLoadData, xDoc);

            return xLoadData;
        }

        public override void fromXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLoadData, xDoc);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // All three sub-loads are converted, not only the active one.
            UniformLoad.ConvertToUnit(oldUnit, newUnit);
            NonUniformLoad.ConvertToUnit(oldUnit, newUnit);
            ElevationLoad.ConvertToUnit(oldUnit, newUnit);
        }

        public virtual void restoreDefaults(Units units)
        {
            // Type, attachment and orientation go through their setters and may raise
            // notifications. The vector, angles and flags are written to fields silently, with
            // (0,0,1) as the default vector. Each sub-load then restores its own defaults.
            LoadTypeIndex = LoadType.UNIFORM;
            LoadAttachment = LoadAttachmentType.SOLID;
            OrientationType = LoadOrientationType.NORMAL;
            _vectorX = 0;
            _vectorY = 0;
            _vectorZ = 1;
            _trend = 0;
            _plunge = 0;
            _flipOrientation = false;
            _isLoadExcessPP = false;
            _applyStageFactors = false;
            UniformLoad.restoreDefaults(units);
            NonUniformLoad.restoreDefaults(units);
            ElevationLoad.restoreDefaults(units);
        }
        #endregion

    }
}
