using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRAVIA
{
    /// <summary>
    /// Multiplicative factors for liner material properties at one construction stage. Every factor
    /// defaults to 1, which leaves the base property unchanged; a factor of 0.5 on a Young's
    /// modulus of 30000 gives 15000 for that stage.
    /// </summary>
    public class LinerStageFactors : StageableValues, ICopyableObject
    {
        public LinerStageFactors()
        {
            restoreDefault();
        }

        public LinerStageFactors(LinerStageFactors other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// Copies only when obj is a LinerStageFactors (or a subclass); any other type, or null,
        /// leaves this instance unchanged without error. A new factor field must be added here, in
        /// clone, restoreDefault, fromXML and toXML, or it will silently keep its old or default
        /// value.
        /// </summary>
        public virtual void CopyFrom(object obj)
        {
            var o = obj as LinerStageFactors;
            if (o != null)
            {
                // The stage is copied by reference, so both instances point at the same Stage
                // object.
                _stage = o._stage;
                _standard_YoungsModulus = o._standard_YoungsModulus;
                _standard_PoissonsRatio = o._standard_PoissonsRatio;
                _standard_CompressiveStrength = o._standard_CompressiveStrength;
                _standard_CompressiveStrengthResidual = o._standard_CompressiveStrengthResidual;
                _standard_TensileStrength = o._standard_TensileStrength;
                _standard_TensileStrengthResidual = o._standard_TensileStrengthResidual;
                _standard_ShearStrength = o._standard_ShearStrength;
                _standard_Thickness = o._standard_Thickness;
                _standard_Area = o._standard_Area;
                _standard_MomentOfInertia = o._standard_MomentOfInertia;

                _geosynthetic_TensileModulus = o._geosynthetic_TensileModulus;
                _geosynthetic_TensileStrength = o._geosynthetic_TensileStrength;
                _geosynthetic_TensileStrengthResidual = o._geosynthetic_TensileStrengthResidual;

                _reinforcedConcrete_Thickness = o._reinforcedConcrete_Thickness;
                _reinforcedConcrete_YoungsModulus = o._reinforcedConcrete_YoungsModulus;
                _reinforcedConcrete_PoissonsRatio = o._reinforcedConcrete_PoissonsRatio;
                _reinforcedConcrete_ShearStrength = o._reinforcedConcrete_ShearStrength;
                _reinforcedConcrete_CompressiveStrength = o._reinforcedConcrete_CompressiveStrength;
                _reinforcedConcrete_TensileStrength = o._reinforcedConcrete_TensileStrength;
            }
        }

        /// <summary>
        /// Builds the copy field by field rather than through CopyFrom, so it must be kept in step
        /// with CopyFrom by hand. It always returns the base type: the subclass declares its own
        /// clone, which hides this one instead of overriding it.
        /// </summary>
        public LinerStageFactors clone()
        {
            return new LinerStageFactors()
            {
                _stage = _stage,
                _standard_YoungsModulus = _standard_YoungsModulus,
                _standard_PoissonsRatio = _standard_PoissonsRatio,
                _standard_CompressiveStrength = _standard_CompressiveStrength,
                _standard_CompressiveStrengthResidual = _standard_CompressiveStrengthResidual,
                _standard_TensileStrength = _standard_TensileStrength,
                _standard_TensileStrengthResidual = _standard_TensileStrengthResidual,
                _standard_ShearStrength = _standard_ShearStrength,
                _standard_Thickness = _standard_Thickness,
                _standard_Area = _standard_Area,
                _standard_MomentOfInertia = _standard_MomentOfInertia,

                _geosynthetic_TensileModulus = _geosynthetic_TensileModulus,
                _geosynthetic_TensileStrength = _geosynthetic_TensileStrength,
                _geosynthetic_TensileStrengthResidual = _geosynthetic_TensileStrengthResidual,

                _reinforcedConcrete_Thickness = _reinforcedConcrete_Thickness,
                _reinforcedConcrete_YoungsModulus = _reinforcedConcrete_YoungsModulus,
                _reinforcedConcrete_PoissonsRatio = _reinforcedConcrete_PoissonsRatio,
                _reinforcedConcrete_ShearStrength = _reinforcedConcrete_ShearStrength,
                _reinforcedConcrete_CompressiveStrength = _reinforcedConcrete_CompressiveStrength,
                _reinforcedConcrete_TensileStrength = _reinforcedConcrete_TensileStrength,
            };
        }

        /// <summary>
        /// Resets every factor to 1 so that properties are unscaled, and ties the factors to
        /// BEFORE_FIRST until a real stage is assigned.
        /// </summary>
        public virtual void restoreDefault()
        {
            // BEFORE_FIRST is also the fallback when a stored stage name cannot be resolved on
            // load.
            _stage = Stage.BEFORE_FIRST;
            _standard_YoungsModulus = 1;
            _standard_PoissonsRatio = 1;
            _standard_CompressiveStrength = 1;
            _standard_CompressiveStrengthResidual = 1;
            _standard_TensileStrength = 1;
            _standard_TensileStrengthResidual = 1;
            _standard_ShearStrength = 1;
            _standard_Thickness = 1;
            _standard_Area = 1;
            _standard_MomentOfInertia = 1;

            _geosynthetic_TensileModulus = 1;
            _geosynthetic_TensileStrength = 1;
            _geosynthetic_TensileStrengthResidual = 1;

            _reinforcedConcrete_Thickness = 1;
            _reinforcedConcrete_PoissonsRatio = 1;
            _reinforcedConcrete_YoungsModulus = 1;
            _reinforcedConcrete_ShearStrength = 1;
            _reinforcedConcrete_CompressiveStrength = 1;
            _reinforcedConcrete_TensileStrength = 1;
        }

        /// <summary>
        /// The stage is stored in XML as a UID and resolved through the document's ArbitraryData
        /// table, so stages must be registered there before factors are read. Each factor keeps its
        /// current value when its element is absent, so older files load with the defaults.
        /// </summary>
        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            string stagename = xStageFactors.Item("Stage", "");
            // An unknown or empty stage key falls back to BEFORE_FIRST instead of failing.
            if (xDoc.ArbitraryData.ContainsKey(stagename))
            {
                // The "as" cast gives null if the entry under that key is not a Stage, so _stage
                // can end up null here.
                _stage = xDoc.ArbitraryData[stagename] as Stage;
            }
            else
            {
                _stage = Stage.BEFORE_FIRST;
            }

            // Element names here must match those written in toXML exactly, or values saved by one
            // will not round-trip through the other.
            _standard_YoungsModulus = xStageFactors.Item("Standard_YoungsModulus", _standard_YoungsModulus);
            _standard_PoissonsRatio = xStageFactors.Item("Standard_PoissonsRatio", _standard_PoissonsRatio);
            _standard_CompressiveStrength = xStageFactors.Item("Standard_CompressiveStrength", _standard_CompressiveStrength);
            _standard_CompressiveStrengthResidual = xStageFactors.Item("Standard_CompressiveStrengthResidual", _standard_CompressiveStrengthResidual);
            _standard_TensileStrength = xStageFactors.Item("Standard_TensileStrength", _standard_TensileStrength);
            _standard_TensileStrengthResidual = xStageFactors.Item("Standard_TensileStrengthResidual", _standard_TensileStrengthResidual);
            _standard_ShearStrength = xStageFactors.Item("Standard_ShearStrength", _standard_ShearStrength);
            _standard_Thickness = xStageFactors.Item("Standard_Thickness", _standard_Thickness);
            _standard_Area = xStageFactors.Item("Standard_Area", _standard_Area);
            _standard_MomentOfInertia = xStageFactors.Item("Standard_MomentOfInertia", _standard_MomentOfInertia);

            _geosynthetic_TensileModulus = xStageFactors.Item("Geosynthetic_TensileModulus", _geosynthetic_TensileModulus);
            _geosynthetic_TensileStrength = xStageFactors.Item("Geosynthetic_TensileStrength", _geosynthetic_TensileStrength);
            _geosynthetic_TensileStrengthResidual = xStageFactors.Item("Geosynthetic_TensileStrengthResidual", _geosynthetic_TensileStrengthResidual);

            _reinforcedConcrete_Thickness = xStageFactors.Item("ReinforcedConcrete_Thickness", _reinforcedConcrete_Thickness);
            _reinforcedConcrete_YoungsModulus = xStageFactors.Item("ReinforcedConcrete_YoungsModulus", _reinforcedConcrete_YoungsModulus);
            _reinforcedConcrete_PoissonsRatio = xStageFactors.Item("ReinforcedConcrete_PoissonsRatio", _reinforcedConcrete_PoissonsRatio);
            _reinforcedConcrete_ShearStrength = xStageFactors.Item("ReinforcedConcrete_ShearStrength", _reinforcedConcrete_ShearStrength);
            _reinforcedConcrete_CompressiveStrength = xStageFactors.Item("ReinforcedConcrete_CompressiveStrength", _reinforcedConcrete_CompressiveStrength);
            _reinforcedConcrete_TensileStrength = xStageFactors.Item("ReinforcedConcrete_TensileStrength", _reinforcedConcrete_TensileStrength);
        }

        /// <summary>
        /// Writes the stage by UID only; fromXML can resolve it back only through the document's
        /// ArbitraryData.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Stage", _stage.UID);

            xStageFactors.Item("Standard_YoungsModulus", _standard_YoungsModulus);
            xStageFactors.Item("Standard_PoissonsRatio", _standard_PoissonsRatio);
            xStageFactors.Item("Standard_CompressiveStrength", _standard_CompressiveStrength);
            xStageFactors.Item("Standard_CompressiveStrengthResidual", _standard_CompressiveStrengthResidual);
            xStageFactors.Item("Standard_TensileStrength", _standard_TensileStrength);
            xStageFactors.Item("Standard_TensileStrengthResidual", _standard_TensileStrengthResidual);
            xStageFactors.Item("Standard_ShearStrength", _standard_ShearStrength);
            xStageFactors.Item("Standard_Thickness", _standard_Thickness);
            xStageFactors.Item("Standard_Area", _standard_Area);
            xStageFactors.Item("Standard_MomentOfInertia", _standard_MomentOfInertia);

            xStageFactors.Item("Geosynthetic_TensileModulus", _geosynthetic_TensileModulus);
            xStageFactors.Item("Geosynthetic_TensileStrength", _geosynthetic_TensileStrength);
            xStageFactors.Item("Geosynthetic_TensileStrengthResidual", _geosynthetic_TensileStrengthResidual);

            xStageFactors.Item("ReinforcedConcrete_Thickness", _reinforcedConcrete_Thickness);
            xStageFactors.Item("ReinforcedConcrete_YoungsModulus", _reinforcedConcrete_YoungsModulus);
            xStageFactors.Item("ReinforcedConcrete_PoissonsRatio", _reinforcedConcrete_PoissonsRatio);
            xStageFactors.Item("ReinforcedConcrete_ShearStrength", _reinforcedConcrete_ShearStrength);
            xStageFactors.Item("ReinforcedConcrete_CompressiveStrength", _reinforcedConcrete_CompressiveStrength);
            xStageFactors.Item("ReinforcedConcrete_TensileStrength", _reinforcedConcrete_TensileStrength);

            return xStageFactors;
        }

        private double _standard_YoungsModulus;
        /// <summary>
        /// Youngs Modulus variation factor for every stage.
        /// This factor is applied to the Youngs Modulus in StandardLiningProperty.
        /// Resulting Youngs Modulus = Youngs Modulus * factor.
        /// </summary>
        [DisplayName("Standard : Youngs Modulus")]
        public double Standard_YoungsModulus
        {
            get { return _standard_YoungsModulus; }
            set
            {
                // The equality check avoids raising change notifications when the value has not
                // changed. Every factor setter below follows the same pattern.
                if (!value.Equals(_standard_YoungsModulus))
                {
                    _standard_YoungsModulus = value;
                    RaisePropertyChanged("Standard_YoungsModulus");
                }
            }
        }

        private double _standard_PoissonsRatio;
        /// <summary>
        /// Poisson's Ratio variation factor for every stage.
        /// This factor is applied to the Poisson's Ratio in StandardLiningProperty.
        /// Resulting Poisson's Ratio = Poisson's Ratio * factor.
        /// </summary>
        [DisplayName("Standard : Poisson's Ratio")]
        public double Standard_PoissonsRatio
        {
            get { return _standard_PoissonsRatio; }
            set
            {
                if (!value.Equals(_standard_PoissonsRatio))
                {
                    _standard_PoissonsRatio = value;
                    RaisePropertyChanged("Standard_PoissonsRatio");
                }
            }
        }

        private double _standard_CompressiveStrength;
        /// <summary>
        /// Compressive Strength variation factor for every stage.
        /// This factor is applied to the Compressive Strength in StandardLiningProperty.
        /// Resulting Compressive Strength = Compressive Strength * factor.
        /// </summary>
        [DisplayName("Standard : Compressive Strength")]
        public double Standard_CompressiveStrength
        {
            get { return _standard_CompressiveStrength; }
            set
            {
                if (!value.Equals(_standard_CompressiveStrength))
                {
                    _standard_CompressiveStrength = value;
                    RaisePropertyChanged("Standard_CompressiveStrength");
                }
            }
        }

        private double _standard_CompressiveStrengthResidual;
        /// <summary>
        /// Compressive Strength variation factor for the residual strength for every stage.
        /// This factor is applied to the Compressive Strength in StandardLiningProperty.
        /// Resulting Compressive Strength = Compressive Strength * factor.
        /// </summary>
        [DisplayName("Standard : Compressive Strength (Res)")]
        public double Standard_CompressiveStrengthResidual
        {
            get { return _standard_CompressiveStrengthResidual; }
            set
            {
                if (!value.Equals(_standard_CompressiveStrengthResidual))
                {
                    _standard_CompressiveStrengthResidual = value;
                    RaisePropertyChanged("Standard_CompressiveStrengthResidual");
                }
            }
        }

        private double _standard_TensileStrength;
        /// <summary>
        /// Tensile Strength variation factor for every stage.
        /// This factor is applied to the Tensile Strength in StandardLiningProperty.
        /// Resulting Tensile Strength = Tensile Strength * factor.
        /// </summary>
        [DisplayName("Standard : Tensile Strength")]
        public double Standard_TensileStrength
        {
            get { return _standard_TensileStrength; }
            set
            {
                if (!value.Equals(_standard_TensileStrength))
                {
                    _standard_TensileStrength = value;
                    RaisePropertyChanged("Standard_TensileStrength");
                }
            }
        }
        private double _standard_TensileStrengthResidual;
        /// <summary>
        /// Tensile Strength variation factor for the residual strength for every stage.
        /// This factor is applied to the Tensile Strength in StandardLiningProperty.
        /// Resulting Tensile Strength = Tensile Strength * factor.
        /// </summary>
        [DisplayName("Standard : Tensile Strength (Res)")]
        public double Standard_TensileStrengthResidual
        {
            get { return _standard_TensileStrengthResidual; }
            set
            {
                if (!value.Equals(_standard_TensileStrengthResidual))
                {
                    _standard_TensileStrengthResidual = value;
                    RaisePropertyChanged("Standard_TensileStrengthResidual");
                }
            }
        }

        private double _standard_Thickness;
        /// <summary>
        /// Liner thickness variation factor for every stage.
        /// This factor is applied to the thickness in StandardLiningProperty.
        /// Resulting thickness = thickness * factor.
        /// </summary>
        [DisplayName("Standard : Thickness")]
        public double Standard_Thickness
        {
            get { return _standard_Thickness; }
            set
            {
                if (!value.Equals(_standard_Thickness))
                {
                    _standard_Thickness = value;
                    RaisePropertyChanged("Standard_Thickness");
                }
            }
        }

        private double _standard_Area;
        /// <summary>
        /// Cross-section area variation factor for every stage.
        /// This factor is applied to the cross-section area in StandardLiningProperty.
        /// Resulting area = area * factor.
        /// </summary>
        [DisplayName("Standard : Area")]
        public double Standard_Area
        {
            get { return _standard_Area; }
            set
            {
                if (!value.Equals(_standard_Area))
                {
                    _standard_Area = value;
                    RaisePropertyChanged("Standard_Area");
                }
            }
        }

        private double _standard_MomentOfInertia;
        /// <summary>
        /// Moment of inertia variation factor for every stage.
        /// This factor is applied to the moment of inertia in StandardLiningProperty.
        /// Resulting moment = moment * factor.
        /// </summary>
        [DisplayName("Standard : Moment of Inertia")]
        public double Standard_MomentOfInertia
        {
            get { return _standard_MomentOfInertia; }
            set
            {
                if (!value.Equals(_standard_MomentOfInertia))
                {
                    _standard_MomentOfInertia = value;
                    RaisePropertyChanged("Standard_MomentOfInertia");
                }
            }
        }

        private double _standard_ShearStrength;
        /// <summary>
        /// Shear Strength variation factor for every stage.
        /// This factor is applied to the Shear Strength in StandardLiningProperty.
        /// Resulting Shear Strength = Shear Strength * factor.
        /// </summary>
        [DisplayName("Standard : Shear Strength")]
        public double Standard_ShearStrength
        {
            get { return _standard_ShearStrength; }
            set
            {
                if (!value.Equals(_standard_ShearStrength))
                {
                    _standard_ShearStrength = value;
                    RaisePropertyChanged("Standard_ShearStrength");
                }
            }
        }

        private double _geosynthetic_TensileModulus;
        /// <summary>
        /// Tensile Modulus variation factor for every stage.
        /// This factor is applied to the Tensile Modulus in GeosyntheticLiningProperty.
        /// Resulting Tensile Modulus = Tensile Modulus * factor.
        /// </summary>
        [DisplayName("Geosynthetic : Tensile Modulus")]
        public double Geosynthetic_TensileModulus
        {
            get { return _geosynthetic_TensileModulus; }
            set
            {
                if (!value.Equals(_geosynthetic_TensileModulus))
                {
                    _geosynthetic_TensileModulus = value;
                    RaisePropertyChanged("Geosynthetic_TensileModulus");
                }
            }
        }

        private double _geosynthetic_TensileStrength;
        /// <summary>
        /// Tensile Strength variation factor for every stage.
        /// This factor is applied to the Tensile Strength in GeosyntheticLiningProperty.
        /// Resulting Tensile Strength = Tensile Strength * factor.
        /// </summary>
        [DisplayName("Geosynthetic : Tensile Strength")]
        public double Geosynthetic_TensileStrength
        {
            get { return _geosynthetic_TensileStrength; }
            set
            {
                if (!value.Equals(_geosynthetic_TensileStrength))
                {
                    _geosynthetic_TensileStrength = value;
                    RaisePropertyChanged("Geosynthetic_TensileStrength");
                }
            }
        }
        private double _geosynthetic_TensileStrengthResidual;
        /// <summary>
        /// Tensile Strength variation factor for the residual strength for every stage.
        /// This factor is applied to the Tensile Strength in GeosyntheticLiningProperty.
        /// Resulting Tensile Strength = Tensile Strength * factor.
        /// </summary>
        [DisplayName("Geosynthetic : Tensile Strength (Res)")]
        public double Geosynthetic_TensileStrengthResidual
        {
            get { return _geosynthetic_TensileStrengthResidual; }
            set
            {
                if (!value.Equals(_geosynthetic_TensileStrengthResidual))
                {
                    _geosynthetic_TensileStrengthResidual = value;
                    RaisePropertyChanged("Geosynthetic_TensileStrengthResidual");
                }
            }
        }

        private double _reinforcedConcrete_Thickness;
        /// <summary>
        /// Liner thickness variation factor for every stage.
        /// This factor is applied to the thickness in ReinforcedConcreteLiningProperty.
        /// Resulting thickness = thickness * factor.
        /// </summary>
        [DisplayName("ReinforcedConcrete : Thickness")]
        public double ReinforcedConcrete_Thickness
        {
            get { return _reinforcedConcrete_Thickness; }
            set
            {
                if (!value.Equals(_reinforcedConcrete_Thickness))
                {
                    _reinforcedConcrete_Thickness = value;
                    RaisePropertyChanged("ReinforcedConcrete_Thickness");
                }
            }
        }

        private double _reinforcedConcrete_YoungsModulus;
        /// <summary>
        /// Youngs Modulus variation factor for every stage.
        /// This factor is applied to the Youngs Modulus in ReinforcedConcreteLiningProperty.
        /// Resulting Youngs Modulus = Youngs Modulus * factor.
        /// </summary>
        [DisplayName("ReinforcedConcrete : Youngs Modulus")]
        public double ReinforcedConcrete_YoungsModulus
        {
            get { return _reinforcedConcrete_YoungsModulus; }
            set
            {
                if (!value.Equals(_reinforcedConcrete_YoungsModulus))
                {
                    _reinforcedConcrete_YoungsModulus = value;
                    RaisePropertyChanged("ReinforcedConcrete_YoungsModulus");
                }
            }
        }

        private double _reinforcedConcrete_PoissonsRatio;
        /// <summary>
        /// Poisson's Ratio variation factor for every stage.
        /// This factor is applied to the Poisson's Ratio in ReinforcedConcreteLiningProperty.
        /// Resulting Poisson's Ratio = Poisson's Ratio * factor.
        /// </summary>
        [DisplayName("ReinforcedConcrete : Poisson's Ratio")]
        public double ReinforcedConcrete_PoissonsRatio
        {
            get { return _reinforcedConcrete_PoissonsRatio; }
            set
            {
                if (!value.Equals(_reinforcedConcrete_PoissonsRatio))
                {
                    _reinforcedConcrete_PoissonsRatio = value;
                    RaisePropertyChanged("ReinforcedConcrete_PoissonsRatio");
                }
            }
        }

        private double _reinforcedConcrete_ShearStrength;
        /// <summary>
        /// Shear Strength variation factor for every stage.
        /// This factor is applied to the Shear Strength in ReinforcedConcreteLiningProperty.
        /// Resulting Shear Strength = Shear Strength * factor.
        /// </summary>
        [DisplayName("ReinforcedConcrete : Shear Strength")]
        public double ReinforcedConcrete_ShearStrength
        {
            get { return _reinforcedConcrete_ShearStrength; }
            set
            {
                if (!value.Equals(_reinforcedConcrete_ShearStrength))
                {
                    _reinforcedConcrete_ShearStrength = value;
                    RaisePropertyChanged("ReinforcedConcrete_ShearStrength");
                }
            }
        }

        private double _reinforcedConcrete_CompressiveStrength;
        /// <summary>
        /// Compressive Strength variation factor for every stage.
        /// This factor is applied to the Compressive Strength in ReinforcedConcreteLiningProperty.
        /// Resulting Compressive Strength = Compressive Strength * factor.
        /// </summary>
        [DisplayName("ReinforcedConcrete : Compressive Strength")]
        public double ReinforcedConcrete_CompressiveStrength
        {
            get { return _reinforcedConcrete_CompressiveStrength; }
            set
            {
                if (!value.Equals(_reinforcedConcrete_CompressiveStrength))
                {
                    _reinforcedConcrete_CompressiveStrength = value;
                    RaisePropertyChanged("ReinforcedConcrete_CompressiveStrength");
                }
            }
        }

        private double _reinforcedConcrete_TensileStrength;
        /// <summary>
        /// Tensile Strength variation factor for every stage.
        /// This factor is applied to the Tensile Strength in ReinforcedConcreteLiningProperty.
        /// Resulting Tensile Strength = Tensile Strength * factor.
        /// </summary>
        [DisplayName("ReinforcedConcrete : Tensile Strength")]
        public double ReinforcedConcrete_TensileStrength
        {
            get { return _reinforcedConcrete_TensileStrength; }
            set
            {
                if (!value.Equals(_reinforcedConcrete_TensileStrength))
                {
                    _reinforcedConcrete_TensileStrength = value;
                    RaisePropertyChanged("ReinforcedConcrete_TensileStrength");
                }
            }
        }
    }

    /// <summary>
    /// Stage factors tied to a stage offset rather than to an absolute stage. _relative_stage is
    /// kept alongside the inherited absolute stage.
    /// </summary>
    public class LinerRelativeStageFactors : LinerStageFactors, RFC_Scripting.StageFactors.IRelativeStageFactor
    {
        public LinerRelativeStageFactors()
        {
            restoreDefault();
        }

        /// <summary>
        /// Copies the relative offset after the base constructor has copied the factors, so it is
        /// not left at the default.
        /// </summary>
        public LinerRelativeStageFactors(LinerRelativeStageFactors other) : base(other)
        {
            _relative_stage = other._relative_stage;
        }

        /// <summary>
        /// Accepts only LinerRelativeStageFactors; a plain LinerStageFactors passed here is ignored
        /// entirely, including its factors. Use CopyFromAbsoluteStageFactor to convert from an
        /// absolute set.
        /// </summary>
        public override void CopyFrom(object obj)
        {
            var o = obj as LinerRelativeStageFactors;
            if (o != null)
            {
                base.CopyFrom(o);
                _relative_stage = o._relative_stage;
            }
        }

        /// <summary>
        /// Takes the factors and stage from an absolute set and replaces the offset with
        /// relativeStage. Nothing is copied if the argument is not a LinerStageFactors.
        /// </summary>
        public void CopyFromAbsoluteStageFactor(StageableValues absoluteStageFactor, int relativeStage)
        {
            var other = absoluteStageFactor as LinerStageFactors;
            if (other != null)
            {
                base.CopyFrom(other);
                _relative_stage = relativeStage;
            }
        }

        public LinerRelativeStageFactors clone()
        {
            return new LinerRelativeStageFactors(this);
        }

        /// <summary>
        /// The offset is reset before the base defaults, so a call from the base constructor and a
        /// call from this constructor end in the same state.
        /// </summary>
        public override void restoreDefault()
        {
            _relative_stage = 0;
            base.restoreDefault();
        }

        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // A missing RelativeStage element keeps the current offset, which is 0 after
            // construction.
            _relative_stage = xStageFactors.Item("RelativeStage", _relative_stage);
            base.fromXML(xStageFactors, xDoc);
        }

        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("RelativeStage", _relative_stage);
            base.toXML(xStageFactors, xDoc);

            return xStageFactors;
        }

        [DisplayName("Other : Relative Stage")]
        public int RelativeStage
        {
            get { return _relative_stage; }
            // Unlike the factor setters, this one notifies on every assignment, even when the
            // value is unchanged.
            set
            {
                _relative_stage = value;
                // The notified name matches the property name RelativeStage, so binding by
                // property name picks up this change.
                RaisePropertyChanged("RelativeStage");
            }
        }
        protected int _relative_stage;
    }
}
