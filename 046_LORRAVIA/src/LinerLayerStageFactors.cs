using System.ComponentModel;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Per-stage multipliers for each liner material property. Every factor defaults to 1.0, which
    /// leaves the base property unchanged. The "pascals"/"meters" notes on the fields describe the
    /// base property the factor applies to, not the factor itself.
    /// </summary>
    public class LinerLayerStageFactors : StageableValues
    {
        #region member variables
        private double _standard_YoungsModulus;
        //+ pascals	- Standard: Youngs Modulus (E) - the Young's Modulusof the liner material, may be zero if this layer is composed of geosynthetics
        private double _standard_PoissonsRatio;
        //+ pascals	- Standard: Poisson's Ratio (v) - the Poisson's Ratio of the liner material, may be zero if this layer is composed of geosynthetics
        private double _standard_CompressiveStrength;
        //+ pascals	- Standard: Compressive Strength (Uc) - the compressive strength of the liner material, may be zero if this layer is composed of geosynthetics
        private double _standard_CompressiveStrengthResidual;
        //+ pascals	- Standard: Compressive Strength (Uc)(Res) - any reduction or change in the compressive strength of the liner material due to consolidation settlement
        private double _standard_TensileStrength;
        //+ pascals	- Standard: Tensile Strength (Ut) - the tensile strength of the liner material, may be zero if this layer is composed of geosynthetics
        private double _standard_TensileStrengthResidual;
        //+ pascals	- Standard: Tensile Strength (Ut)(Res) - any reduction or change in the tensile strength of the liner material due to consolidation settlement
        private double _standard_Thickness;
        //+ meters	- Standard: Thickness (t) - the thickness of material, used to combine concrete and steel liners
        private double _standard_Area;
        //+ meters2	- Standard: Area (A) - the area of a concrete or steel material, may be zero if concrete or steel not used
        private double _standard_MomentOfInertia;
        //+ meters4	- Standard: Moment of Inertia (I) - the moment of inertia of a concrete or steel material, may be zero if concrete or steel not used
        private double _standard_ShearStrength;
        //+ pascals	- Standard: Shear Strength (Sus) - the shear strength of a concrete material, may be zero if a concrete material is not used

        private double _geosynthetic_TensileModulus;
        //stiffness	- Geosynthetic: Tensile Modulus - the tensile modulus of the geosynthetic fabrics, may be zero if this layer is not composed of geosynthetics
        private double _geosynthetic_TensileStrength;
        //+ pascals	- Geosynthetic: Tensile Strength (Ut) - the tensile strength of the geosynthetic fabrics, may be zero if this layer is not composed of geosynthetics
        private double _geosynthetic_TensileStrengthResidual;
        //+ pascals	- Geosynthetic: Tensile Strength (Ut)(Res) - any reduction or change in the tensile strength of the geosynthetic fabrics due to consolidation settlement
        private double _reinforcedConcrete_Thickness;
        // -	ReinforcedConcrete: Thickness - NOT USED
        private double _reinforcedConcrete_YoungsModulus;
        // -	ReinforcedConcrete: Youngs Modulus - NOT USED
        private double _reinforcedConcrete_PoissonsRatio;
        // -	ReinforcedConcrete: Poisson's Ratio - NOT USED
        private double _reinforcedConcrete_ShearStrength;
        //+ pascals	- ReinforcedConcrete: Shear Strength - NOT USED
        private double _reinforcedConcrete_CompressiveStrength;
        //+ pascals	- ReinforcedConcrete: Compressive Strength - NOT USED
        private double _reinforcedConcrete_TensileStrength;
        //+ pascals	- ReinforcedConcrete: Tensile Strength - NOT USED
        #endregion

        //pascals	- Standard: Youngs Modulus (E) - the Young's Modulusof the liner material, may be zero if this layer is composed of geosynthetics
        [DisplayName("Standard : Youngs Modulus (%u) : %pressure")]
        public double Standard_YoungsModulus
        {
            get { return _standard_YoungsModulus; }
            set
            {
                // Each setter raises PropertyChanged only on a real change. A NaN value never
                // raises it again, because NaN.Equals(NaN) is true.
                if (!value.Equals(_standard_YoungsModulus))
                {
                    _standard_YoungsModulus = value;
                    // The name string must match the property name exactly for bindings to update.
                    // The same rule holds in every setter below.
                    RaisePropertyChanged("Standard_YoungsModulus");
                }
            }
        }

        //- -	Standard: Poisson's Ratio (v) - the Poisson's Ratio of the liner material, may be zero if this layer is composed of geosynthetics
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
        //pascals	- Standard: Compressive Strength (Uc) - the compressive strength of the liner material, may be zero if this layer is composed of geosynthetics
        [DisplayName("Standard : Compressive Strength (%u) : %pressure")]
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
        //pascals	- Standard: Compressive Strength (Uc)(Res) - any reduction or change in the compressive strength of the liner material due to consolidation settlement
        [DisplayName("Standard : Compressive Strength (Res)(%u) : %pressure")]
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
        //pascals	- Standard: Tensile Strength (Ut) - the tensile strength of the liner material, may be zero if this layer is composed of geosynthetics
        [DisplayName("Standard : Tensile Strength (%u) : %pressure")]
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
        //pascals	- Standard: Tensile Strength (Ut)(Res) - any reduction or change in the tensile strength of the liner material due to consolidation settlement
        [DisplayName("Standard : Tensile Strength (Res)(%u) : %pressure")]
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
        //meters	- Standard: Thickness (t) - the thickness of material, used to combine concrete and steel liners
        [DisplayName("Standard : Thickness (%u) : %length")]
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
        //meters2	- Standard: Area (A) - the area of a concrete or steel material, may be zero if concrete or steel not used
        [DisplayName("Standard : Area (%u2) : %length")]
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
        //meters4	- Standard: Moment of Inertia (I) - the moment of inertia of a concrete or steel material, may be zero if concrete or steel not used
        [DisplayName("Standard : Moment of Inertia (%u4) : %length")]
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
        //pascals	- Standard: Shear Strength (Sus) - the shear strength of a concrete material, may be zero if a concrete material is not used
        [DisplayName("Standard : Shear Strength (%u) : %pressure")]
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
        //stiffness	- Geosynthetic: Tensile Modulus - the tensile modulus of the geosynthetic fabrics, may be zero if this layer is not composed of geosynthetics
        [DisplayName("Geosynthetic : Tensile Modulus : %stiffness")]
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
        //pascals	- Geosynthetic: Tensile Strength (Ut) - the tensile strength of the geosynthetic fabrics, may be zero if this layer is not composed of geosynthetics
        [DisplayName("Geosynthetic : Tensile Strength (%u) : %pressure")]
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
        //pascals	- Geosynthetic: Tensile Strength (Ut)(Res) - any reduction or change in the tensile strength of the geosynthetic fabrics due to consolidation settlement
        [DisplayName("Geosynthetic : Tensile Strength (Res)(%u) : %pressure")]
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
        // -	ReinforcedConcrete: Thickness - NOT USED
        [DisplayName("ReinforcedConcrete : Thickness (%u) : %length")]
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
        // -	ReinforcedConcrete: Youngs Modulus - NOT USED
        [DisplayName("ReinforcedConcrete : Youngs Modulus (%u) : %pressure")]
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
        // -	ReinforcedConcrete: Poisson's Ratio - NOT USED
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
        //pascals	- ReinforcedConcrete: Shear Strength - NOT USED
        [DisplayName("ReinforcedConcrete : Shear Strength (%u) : %pressure")]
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
        //pascals	- ReinforcedConcrete: Compressive Strength - NOT USED
        [DisplayName("ReinforcedConcrete : Compressive Strength (%u) : %pressure")]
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
        //pascals	- ReinforcedConcrete: Tensile Strength - NOT USED
        [DisplayName("ReinforcedConcrete : Tensile Strength (%u) : %pressure")]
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

        /// <summary>
        /// Starts at the neutral stage with every factor at 1.0.
        /// </summary>
        public LinerLayerStageFactors()
        {
            restoreDefault();
        }
        // copy constructor
        public LinerLayerStageFactors(LinerLayerStageFactors other)
        {
            // Fields are copied directly, so no PropertyChanged is raised while copying. The stage
            // reference is shared, not duplicated.
            this._stage = other._stage;
            this._standard_YoungsModulus = other._standard_YoungsModulus;
            this._standard_PoissonsRatio = other._standard_PoissonsRatio;
            this._standard_CompressiveStrength = other._standard_CompressiveStrength;
            this._standard_CompressiveStrengthResidual = other._standard_CompressiveStrengthResidual;
            this._standard_TensileStrength = other._standard_TensileStrength;
            this._standard_TensileStrengthResidual = other._standard_TensileStrengthResidual;
            this._standard_ShearStrength = other._standard_ShearStrength;
            this._standard_Thickness = other._standard_Thickness;
            this._standard_Area = other._standard_Area;
            this._standard_MomentOfInertia = other._standard_MomentOfInertia;
            this._geosynthetic_TensileModulus = other._geosynthetic_TensileModulus;
            this._geosynthetic_TensileStrength = other._geosynthetic_TensileStrength;
            this._geosynthetic_TensileStrengthResidual = other._geosynthetic_TensileStrengthResidual;
            this._reinforcedConcrete_Thickness = other._reinforcedConcrete_Thickness;
            this._reinforcedConcrete_YoungsModulus = other._reinforcedConcrete_YoungsModulus;
            this._reinforcedConcrete_PoissonsRatio = other._reinforcedConcrete_PoissonsRatio;
            this._reinforcedConcrete_ShearStrength = other._reinforcedConcrete_ShearStrength;
            this._reinforcedConcrete_CompressiveStrength = other._reinforcedConcrete_CompressiveStrength;
            this._reinforcedConcrete_TensileStrength = other._reinforcedConcrete_TensileStrength;
        }

        /// <summary>
        /// Field for field the same as the copy constructor. A new field must be added to the
        /// constructor, this initializer, restoreDefault, fromXML and toXML together.
        /// </summary>
        public LinerLayerStageFactors clone()
        {
            // The parameterless constructor runs restoreDefault first, then every field is
            // overwritten here.
            return new LinerLayerStageFactors
            {
                _stage = this._stage,
                _standard_YoungsModulus = this._standard_YoungsModulus,
                _standard_PoissonsRatio = this._standard_PoissonsRatio,
                _standard_CompressiveStrength = this._standard_CompressiveStrength,
                _standard_CompressiveStrengthResidual = this._standard_CompressiveStrengthResidual,
                _standard_TensileStrength = this._standard_TensileStrength,
                _standard_TensileStrengthResidual = this._standard_TensileStrengthResidual,
                _standard_ShearStrength = this._standard_ShearStrength,
                _standard_Thickness = this._standard_Thickness,
                _standard_Area = this._standard_Area,
                _standard_MomentOfInertia = this._standard_MomentOfInertia,
                _geosynthetic_TensileModulus = this._geosynthetic_TensileModulus,
                _geosynthetic_TensileStrength = this._geosynthetic_TensileStrength,
                _geosynthetic_TensileStrengthResidual = this._geosynthetic_TensileStrengthResidual,
                _reinforcedConcrete_Thickness = this._reinforcedConcrete_Thickness,
                _reinforcedConcrete_YoungsModulus = this._reinforcedConcrete_YoungsModulus,
                _reinforcedConcrete_PoissonsRatio = this._reinforcedConcrete_PoissonsRatio,
                _reinforcedConcrete_ShearStrength = this._reinforcedConcrete_ShearStrength,
                _reinforcedConcrete_CompressiveStrength = this._reinforcedConcrete_CompressiveStrength,
                _reinforcedConcrete_TensileStrength = this._reinforcedConcrete_TensileStrength,
            };
        }

        /// <summary>
        /// Sets the fields directly, so bound views are not notified of the reset.
        /// </summary>
        public void restoreDefault()
        {
            _stage = Stage.BEFORE_FIRST;
            _standard_YoungsModulus = 1.0;
            _standard_PoissonsRatio = 1.0;
            _standard_CompressiveStrength = 1.0;
            _standard_CompressiveStrengthResidual = 1.0;
            _standard_TensileStrength = 1.0;
            _standard_TensileStrengthResidual = 1.0;
            _standard_ShearStrength = 1.0;
            _standard_Thickness = 1.0;
            _standard_Area = 1.0;
            _standard_MomentOfInertia = 1.0;

            _geosynthetic_TensileModulus = 1.0;
            _geosynthetic_TensileStrength = 1.0;
            _geosynthetic_TensileStrengthResidual = 1.0;

            _reinforcedConcrete_Thickness = 1.0;
            _reinforcedConcrete_PoissonsRatio = 1.0;
            _reinforcedConcrete_YoungsModulus = 1.0;
            _reinforcedConcrete_ShearStrength = 1.0;
            _reinforcedConcrete_CompressiveStrength = 1.0;
            _reinforcedConcrete_TensileStrength = 1.0;
        }

        /// <summary>
        /// The stage is stored as a UID key into the document's shared data. An unknown or missing
        /// key falls back to BEFORE_FIRST. A key that maps to a non-Stage object leaves the stage
        /// null.
        /// </summary>
        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            string stageFromXml = xStageFactors.Item("Stage", "");  // get the UID from the layer xml using the stage key
            if (xDoc.ArbitraryData.ContainsKey(stageFromXml))
                this._stage = xDoc.ArbitraryData[stageFromXml] as Stage;  // handle a null
            else
                this._stage = Stage.BEFORE_FIRST;

            // Each current value is the default, so a tag missing from the file keeps the value
            // this object already held rather than resetting it to 1.0.
            this._standard_YoungsModulus = xStageFactors.Item("Standard_YoungsModulus", this._standard_YoungsModulus);
            this._standard_PoissonsRatio = xStageFactors.Item("Standard_PoissonsRatio", this._standard_PoissonsRatio);
            this._standard_CompressiveStrength = xStageFactors.Item("Standard_CompressiveStrength", this._standard_CompressiveStrength);
            this._standard_CompressiveStrengthResidual = xStageFactors.Item("Standard_CompressiveStrengthResidual", this._standard_CompressiveStrengthResidual);
            this._standard_TensileStrength = xStageFactors.Item("Standard_TensileStrength", this._standard_TensileStrength);
            this._standard_TensileStrengthResidual = xStageFactors.Item("Standard_TensileStrengthResidual", this._standard_TensileStrengthResidual);
            this._standard_ShearStrength = xStageFactors.Item("Standard_ShearStrength", this._standard_ShearStrength);
            this._standard_Thickness = xStageFactors.Item("Standard_Thickness", this._standard_Thickness);
            this._standard_Area = xStageFactors.Item("Standard_Area", this._standard_Area);
            this._standard_MomentOfInertia = xStageFactors.Item("Standard_MomentOfInertia", this._standard_MomentOfInertia);

            this._geosynthetic_TensileModulus = xStageFactors.Item("Geosynthetic_TensileModulus", this._geosynthetic_TensileModulus);
            this._geosynthetic_TensileStrength = xStageFactors.Item("Geosynthetic_TensileStrength", this._geosynthetic_TensileStrength);
            this._geosynthetic_TensileStrengthResidual = xStageFactors.Item("Geosynthetic_TensileStrengthResidual", this._geosynthetic_TensileStrengthResidual);

            this._reinforcedConcrete_Thickness = xStageFactors.Item("ReinforcedConcrete_Thickness", this._reinforcedConcrete_Thickness);
            this._reinforcedConcrete_YoungsModulus = xStageFactors.Item("ReinforcedConcrete_YoungsModulus", this._reinforcedConcrete_YoungsModulus);
            this._reinforcedConcrete_PoissonsRatio = xStageFactors.Item("ReinforcedConcrete_PoissonsRatio", this._reinforcedConcrete_PoissonsRatio);
            this._reinforcedConcrete_ShearStrength = xStageFactors.Item("ReinforcedConcrete_ShearStrength", this._reinforcedConcrete_ShearStrength);
            this._reinforcedConcrete_CompressiveStrength = xStageFactors.Item("ReinforcedConcrete_CompressiveStrength", this._reinforcedConcrete_CompressiveStrength);
            this._reinforcedConcrete_TensileStrength = xStageFactors.Item("ReinforcedConcrete_TensileStrength", this._reinforcedConcrete_TensileStrength);
        }

        /// <summary>
        /// Writes the stage UID rather than the stage object, so fromXML needs the same UID present
        /// in xDoc.ArbitraryData. The tag names must stay equal to those read in fromXML.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Stage", this._stage.UID);
            xStageFactors.Item("Standard_YoungsModulus", this._standard_YoungsModulus);
            xStageFactors.Item("Standard_PoissonsRatio", this._standard_PoissonsRatio);
            xStageFactors.Item("Standard_CompressiveStrength", this._standard_CompressiveStrength);
            xStageFactors.Item("Standard_CompressiveStrengthResidual", this._standard_CompressiveStrengthResidual);
            xStageFactors.Item("Standard_TensileStrength", this._standard_TensileStrength);
            xStageFactors.Item("Standard_TensileStrengthResidual", this._standard_TensileStrengthResidual);
            xStageFactors.Item("Standard_ShearStrength", this._standard_ShearStrength);
            xStageFactors.Item("Standard_Thickness", this._standard_Thickness);
            xStageFactors.Item("Standard_Area", this._standard_Area);
            xStageFactors.Item("Standard_MomentOfInertia", this._standard_MomentOfInertia);

            xStageFactors.Item("Geosynthetic_TensileModulus", this._geosynthetic_TensileModulus);
            xStageFactors.Item("Geosynthetic_TensileStrength", this._geosynthetic_TensileStrength);
            xStageFactors.Item("Geosynthetic_TensileStrengthResidual", this._geosynthetic_TensileStrengthResidual);

            xStageFactors.Item("ReinforcedConcrete_Thickness", this._reinforcedConcrete_Thickness);
            xStageFactors.Item("ReinforcedConcrete_YoungsModulus", this._reinforcedConcrete_YoungsModulus);
            xStageFactors.Item("ReinforcedConcrete_PoissonsRatio", this._reinforcedConcrete_PoissonsRatio);
            xStageFactors.Item("ReinforcedConcrete_ShearStrength", this._reinforcedConcrete_ShearStrength);
            xStageFactors.Item("ReinforcedConcrete_CompressiveStrength", this._reinforcedConcrete_CompressiveStrength);
            xStageFactors.Item("ReinforcedConcrete_TensileStrength", this._reinforcedConcrete_TensileStrength);
            return xStageFactors;
        }

    }
}
