/*
 * Keeps one stage-bound set of beam values in three groups: common material and section values,
 * standard beam inertia and shear, and reinforced-concrete properties. A new instance starts with
 * every value at 1 and its stage at BEFORE_FIRST. Instances can be duplicated through the copy
 * constructor, CopyFrom or clone, and all three copy the stage reference along with the eighteen
 * numbers. toXML writes each value under a key equal to its property name and writes the stage as
 * its UID. fromXML reads those keys back and resolves the UID through the document's ArbitraryData
 * map, so a stage must be registered there before this object is loaded.
 */
using System;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// The _stage field comes from StageableValues, and CopyFrom fulfils ICopyableObject. Each
    /// value appears in six places (field, property, CopyFrom, clone, restoreDefault and both XML
    /// methods), so adding or renaming one means touching all of them.
    /// </summary>
    public class BeamStageFactors : StageableValues, ICopyableObject
    {
        #region Attributes

        // Common Variables
        private double _common_YoungsModulus;
        /// <summary>
        /// Common values are copied and saved alongside the standard and reinforced-concrete
        /// groups, whichever kind of beam the instance is used for.
        /// </summary>
        private double _common_PoissonsRatio;
        private double _common_Area;
        private double _common_CompressiveStrengthPeak;
        private double _common_CompressiveStrengthResidual;
        private double _common_TensileStrengthPeak;
        private double _common_TensileStrengthResidual;
        private double _common_UnitWeight;
        private double _common_PretensionForce;

        // Standard Beam Variables
        private double _standard_MomentInertiaY;
        private double _standard_MomentInertiaZ;
        private double _standard_ShearStrength;

        // Reinforced Concrete
        private double _reinforcedConcrete_Thickness;
        /// <summary>
        /// The reinforced-concrete group has its own Young's modulus and Poisson's ratio, held
        /// separately from the Common ones; changing one pair leaves the other untouched.
        /// </summary>
        private double _reinforcedConcrete_YoungsModulus;
        private double _reinforcedConcrete_PoissonsRatio;
        private double _reinforcedConcrete_ShearStrength;
        private double _reinforcedConcrete_CompressiveStrength;
        private double _reinforcedConcrete_TensileStrength;

        #endregion

        #region Accessors

        // Common Variables
        [DisplayName("Common : Young's Modulus")]
        public double Common_YoungsModulus
        {
            // Only the property setters raise change notifications. CopyFrom, clone,
            // restoreDefault and fromXML write the fields directly and raise none.
            get { return _common_YoungsModulus; }
            set
            {
                // double.Equals treats NaN as equal to NaN, so assigning NaN to a field that
                // already holds NaN raises nothing, whereas a != test would report a change every
                // time.
                if (!value.Equals(_common_YoungsModulus))
                {
                    _common_YoungsModulus = value;
                    // The event carries just the property name and is raised after the field is
                    // updated, so a listener that reads the property sees the new value.
                    RaisePropertyChanged("Common_YoungsModulus");
                }
            }
        }

        /// <summary>
        /// DisplayName supplies the label that System.ComponentModel consumers, such as property
        /// grids, show instead of the property identifier.
        /// </summary>
        [DisplayName("Common : Poisson's Ratio")]
        public double Common_PoissonsRatio
        {
            get { return _common_PoissonsRatio; }
            set
            {
                if (!value.Equals(_common_PoissonsRatio))
                {
                    _common_PoissonsRatio = value;
                    RaisePropertyChanged("Common_PoissonsRatio");
                }
            }
        }

        [DisplayName("Common : Area")]
        public double Common_Area
        {
            get { return _common_Area; }
            set
            {
                if (!value.Equals(_common_Area))
                {
                    _common_Area = value;
                    RaisePropertyChanged("Common_Area");
                }
            }
        }

        [DisplayName("Common : Compressive Strength (peak)")]
        public double Common_CompressiveStrengthPeak
        {
            get { return _common_CompressiveStrengthPeak; }
            set
            {
                if (!value.Equals(_common_CompressiveStrengthPeak))
                {
                    _common_CompressiveStrengthPeak = value;
                    RaisePropertyChanged("Common_CompressiveStrengthPeak");
                }
            }
        }

        [DisplayName("Common : Compressive Strength (residual)")]
        public double Common_CompressiveStrengthResidual
        {
            get { return _common_CompressiveStrengthResidual; }
            set
            {
                if (!value.Equals(_common_CompressiveStrengthResidual))
                {
                    _common_CompressiveStrengthResidual = value;
                    RaisePropertyChanged("Common_CompressiveStrengthResidual");
                }
            }
        }

        [DisplayName("Common : Tensile Strength (peak)")]
        public double Common_TensileStrengthPeak
        {
            get { return _common_TensileStrengthPeak; }
            set
            {
                if (!value.Equals(_common_TensileStrengthPeak))
                {
                    _common_TensileStrengthPeak = value;
                    RaisePropertyChanged("Common_TensileStrengthPeak");
                }
            }
        }

        [DisplayName("Common : Tensile Strength (residual)")]
        public double Common_TensileStrengthResidual
        {
            get { return _common_TensileStrengthResidual; }
            set
            {
                if (!value.Equals(_common_TensileStrengthResidual))
                {
                    _common_TensileStrengthResidual = value;
                    RaisePropertyChanged("Common_TensileStrengthResidual");
                }
            }
        }

        [DisplayName("Common : Unit Weight")]
        public double Common_UnitWeight
        {
            get { return _common_UnitWeight; }
            set
            {
                if (!value.Equals(_common_UnitWeight))
                {
                    _common_UnitWeight = value;
                    RaisePropertyChanged("Common_UnitWeight");
                }
            }
        }

        /// <summary>
        /// Like the other common values, this starts at 1 from restoreDefault and is saved under
        /// the key Common_PretensionForce.
        /// </summary>
        [DisplayName("Common : Pretension Force")]
        public double Common_PretensionForce
        {
            get { return _common_PretensionForce; }
            set
            {
                if (!value.Equals(_common_PretensionForce))
                {
                    _common_PretensionForce = value;
                    RaisePropertyChanged("Common_PretensionForce");
                }
            }
        }

        // Standard Beam Variables
        [DisplayName("Standard : Moment Inertia (y)")]
        public double Standard_MomentInertiaY
        {
            // The standard-beam values follow the same pattern: a direct field read here, and a
            // setter that notifies only on change.
            get { return _standard_MomentInertiaY; }
            set
            {
                if (!value.Equals(_standard_MomentInertiaY))
                {
                    _standard_MomentInertiaY = value;
                    RaisePropertyChanged("Standard_MomentInertiaY");
                }
            }
        }

        [DisplayName("Standard : Moment Inertia (z)")]
        public double Standard_MomentInertiaZ
        {
            get { return _standard_MomentInertiaZ; }
            set
            {
                if (!value.Equals(_standard_MomentInertiaZ))
                {
                    _standard_MomentInertiaZ = value;
                    RaisePropertyChanged("Standard_MomentInertiaZ");
                }
            }
        }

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

        // Reinforced Concrete
        [DisplayName("ReinforcedConcrete : Thickness (%u) : %length")]
        public double ReinforcedConcrete_Thickness
        {
            // The setter follows the same change test as the others; only the display label
            // differs within this group.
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

        /// <summary>
        /// This label carries %u and %pressure tokens in its text, while the Common and Standard
        /// labels carry none; the attribute stores the string exactly as written.
        /// </summary>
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

        #endregion

        #region Methods

        /// <summary>
        /// Constructor with no parameter for the
        /// default use.
        /// </summary>
        public BeamStageFactors() : base()
        {
            // The stage and all eighteen values are filled through restoreDefault, which writes
            // fields directly, so construction raises no change events.
            restoreDefault();
        }

        /// <summary>
        /// Explicit Constructor
        /// </summary>
        /// <param name="other"></param>
        public BeamStageFactors(BeamStageFactors other)
        {
            // This constructor does not call restoreDefault, so if other is null or of another
            // type, every number keeps its zero initial value.
            CopyFrom(other);
        }

        /// <summary>
        /// Generates a copy of this instance.
        /// Copy all the values of the attributes of the other instance of
        /// this instance.
        /// </summary>
        /// <param name="obj">Another instance of this class.</param>
        public virtual void CopyFrom(Object obj)
        {
            // The as cast yields null for a null argument or any other type, so such calls return
            // without copying and without throwing.
            BeamStageFactors other = obj as BeamStageFactors;

            if (other != null)
            {
                // Stage is a reference type (it is the target of an as cast in fromXML), so the
                // copy points at the same stage object rather than duplicating it.
                _stage = other._stage;

                // The values are doubles, so each assignment is an independent copy; later edits
                // to either instance do not affect the other.
                _common_YoungsModulus = other._common_YoungsModulus;
                _common_PoissonsRatio = other._common_PoissonsRatio;
                _common_Area = other._common_Area;
                _common_CompressiveStrengthPeak = other._common_CompressiveStrengthPeak;
                _common_CompressiveStrengthResidual = other._common_CompressiveStrengthResidual;
                _common_TensileStrengthPeak = other._common_TensileStrengthPeak;
                _common_TensileStrengthResidual = other._common_TensileStrengthResidual;
                _common_UnitWeight = other._common_UnitWeight;
                _common_PretensionForce = other._common_PretensionForce;

                _standard_MomentInertiaY = other._standard_MomentInertiaY;
                _standard_MomentInertiaZ = other._standard_MomentInertiaZ;
                _standard_ShearStrength = other._standard_ShearStrength;

                _reinforcedConcrete_Thickness = other._reinforcedConcrete_Thickness;
                _reinforcedConcrete_YoungsModulus = other._reinforcedConcrete_YoungsModulus;
                _reinforcedConcrete_PoissonsRatio = other._reinforcedConcrete_PoissonsRatio;
                _reinforcedConcrete_ShearStrength = other._reinforcedConcrete_ShearStrength;
                _reinforcedConcrete_CompressiveStrength = other._reinforcedConcrete_CompressiveStrength;
                _reinforcedConcrete_TensileStrength = other._reinforcedConcrete_TensileStrength;
            }
        }

        /// <summary>
        /// Makes a copy of this instance.
        /// </summary>
        public BeamStageFactors clone()
        {
            // new BeamStageFactors() first runs restoreDefault, and the object initializer then
            // overwrites the stage and every value. The result therefore matches this instance
            // exactly, the same as new BeamStageFactors(this) would.
            return new BeamStageFactors()
            {
                _stage = this._stage,

                _common_YoungsModulus = this._common_YoungsModulus,
                _common_PoissonsRatio = this._common_PoissonsRatio,
                _common_Area = this._common_Area,
                _common_CompressiveStrengthPeak = this._common_CompressiveStrengthPeak,
                _common_CompressiveStrengthResidual = this._common_CompressiveStrengthResidual,
                _common_TensileStrengthPeak = this._common_TensileStrengthPeak,
                _common_TensileStrengthResidual = this._common_TensileStrengthResidual,
                _common_UnitWeight = this._common_UnitWeight,
                _common_PretensionForce = this._common_PretensionForce,

                _standard_MomentInertiaY = this._standard_MomentInertiaY,
                _standard_MomentInertiaZ = this._standard_MomentInertiaZ,
               _standard_ShearStrength = this._standard_ShearStrength,

                _reinforcedConcrete_Thickness = this._reinforcedConcrete_Thickness,
                _reinforcedConcrete_YoungsModulus = this._reinforcedConcrete_YoungsModulus,
                _reinforcedConcrete_PoissonsRatio = this._reinforcedConcrete_PoissonsRatio,
                _reinforcedConcrete_ShearStrength = this._reinforcedConcrete_ShearStrength,
                _reinforcedConcrete_CompressiveStrength = this._reinforcedConcrete_CompressiveStrength,
                _reinforcedConcrete_TensileStrength = this._reinforcedConcrete_TensileStrength
            };
        }

        /// <summary>
        /// Restore this instance to its default values.
        /// </summary>
        public void restoreDefault()
        {
            // BEFORE_FIRST is also the stage fromXML falls back to when the saved stage id cannot
            // be found.
            _stage = Stage.BEFORE_FIRST;

            // Every numeric value, Poisson's ratios included, defaults to 1; a fresh instance
            // reports Common_PoissonsRatio = 1 and ReinforcedConcrete_Thickness = 1.
            _common_YoungsModulus = 1;
            _common_PoissonsRatio = 1;
            _common_Area = 1;
            _common_CompressiveStrengthPeak = 1;
            _common_CompressiveStrengthResidual = 1;
            _common_TensileStrengthPeak = 1;
            _common_TensileStrengthResidual = 1;
            _common_UnitWeight = 1;
            _common_PretensionForce = 1;

            _standard_MomentInertiaY = 1;
            _standard_MomentInertiaZ = 1;
            _standard_ShearStrength = 1;

            _reinforcedConcrete_Thickness = 1;
            _reinforcedConcrete_YoungsModulus = 1;
            _reinforcedConcrete_PoissonsRatio = 1;
            _reinforcedConcrete_ShearStrength = 1;
            _reinforcedConcrete_CompressiveStrength = 1;
            _reinforcedConcrete_TensileStrength = 1;
        }

        /// <summary>
        /// Fills the attributes of an instance of this class
        /// by retrieving the values stored in a XML element.
        /// </summary>
        /// <param name="xStageFactors">The XML element in which the values, necessary to fill the attributes of 
        /// an instance of this class, are stored.</param>
        /// <param name="xDoc">The project file in which the XML element is.</param>
        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {

            // Read arbitrary data
            string stageID = xStageFactors.Item("Stage", "");

            // The saved value is only a stage id. It resolves to an object only if ArbitraryData
            // already holds that id, otherwise the stage resets to BEFORE_FIRST.
            if (xDoc.ArbitraryData.ContainsKey(stageID))
            {
                // If the mapped object is not a Stage, the as cast gives null, so _stage becomes
                // null rather than taking the BEFORE_FIRST fallback.
                _stage = xDoc.ArbitraryData[stageID] as Stage;
            }
            else
            {
                _stage = Stage.BEFORE_FIRST;
            }

            // Each read passes the current field as the default, so a missing key leaves the value
            // unchanged. For example, an element without Standard_ShearStrength loaded into a
            // fresh instance leaves it at 1.
            _common_YoungsModulus = xStageFactors.Item("Common_YoungsModulus", _common_YoungsModulus);
            _common_PoissonsRatio = xStageFactors.Item("Common_PoissonsRatio", _common_PoissonsRatio);
            _common_Area = xStageFactors.Item("Common_Area", _common_Area);
            _common_CompressiveStrengthPeak = xStageFactors.Item("Common_CompressiveStrengthPeak", _common_CompressiveStrengthPeak);
            _common_CompressiveStrengthResidual = xStageFactors.Item("Common_CompressiveStrengthResidual", _common_CompressiveStrengthResidual);
            _common_TensileStrengthPeak = xStageFactors.Item("Common_TensileStrengthPeak", _common_TensileStrengthPeak);
            _common_TensileStrengthResidual = xStageFactors.Item("Common_TensileStrengthResidual", _common_TensileStrengthResidual);
            _common_UnitWeight = xStageFactors.Item("Common_UnitWeight", _common_UnitWeight);
            _common_PretensionForce = xStageFactors.Item("Common_PretensionForce", _common_PretensionForce);

            _standard_MomentInertiaY = xStageFactors.Item("Standard_MomentInertiaY", _standard_MomentInertiaY);
            _standard_MomentInertiaZ = xStageFactors.Item("Standard_MomentInertiaZ", _standard_MomentInertiaZ);
            _standard_ShearStrength = xStageFactors.Item("Standard_ShearStrength", _standard_ShearStrength);

            _reinforcedConcrete_Thickness = xStageFactors.Item("ReinforcedConcrete_Thickness", _reinforcedConcrete_Thickness);
            _reinforcedConcrete_YoungsModulus = xStageFactors.Item("ReinforcedConcrete_YoungsModulus", _reinforcedConcrete_YoungsModulus);
            _reinforcedConcrete_PoissonsRatio = xStageFactors.Item("ReinforcedConcrete_PoissonsRatio", _reinforcedConcrete_PoissonsRatio);
            _reinforcedConcrete_ShearStrength = xStageFactors.Item("ReinforcedConcrete_ShearStrength", _reinforcedConcrete_ShearStrength);
            _reinforcedConcrete_CompressiveStrength = xStageFactors.Item("ReinforcedConcrete_CompressiveStrength", _reinforcedConcrete_CompressiveStrength);
            _reinforcedConcrete_TensileStrength = xStageFactors.Item("ReinforcedConcrete_TensileStrength", _reinforcedConcrete_TensileStrength);
        }

        /// <summary>
        /// Store the attributes of an instance of this class
        /// into an XML element.
        /// </summary>
        /// <param name="xStageFactors">The XML element in which the attributes are stored.</param>
        /// <param name="xDoc">The project file in which the XML element is.</param>
        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // Write arbitrary data
            xStageFactors.Item("Stage", _stage.UID);

            // The key strings must match the ones fromXML reads; if either side is renamed,
            // loading falls back to whatever value the instance already holds for that key.
            xStageFactors.Item("Common_YoungsModulus", _common_YoungsModulus);
            xStageFactors.Item("Common_PoissonsRatio", _common_PoissonsRatio);
            xStageFactors.Item("Common_Area", _common_Area);
            xStageFactors.Item("Common_CompressiveStrengthPeak", _common_CompressiveStrengthPeak);
            xStageFactors.Item("Common_CompressiveStrengthResidual", _common_CompressiveStrengthResidual);
            xStageFactors.Item("Common_TensileStrengthPeak", _common_TensileStrengthPeak);
            xStageFactors.Item("Common_TensileStrengthResidual", _common_TensileStrengthResidual);
            xStageFactors.Item("Common_UnitWeight", _common_UnitWeight);
            xStageFactors.Item("Common_PretensionForce", _common_PretensionForce);

            xStageFactors.Item("Standard_MomentInertiaY", _standard_MomentInertiaY);
            xStageFactors.Item("Standard_MomentInertiaZ", _standard_MomentInertiaZ);
            xStageFactors.Item("Standard_ShearStrength", _standard_ShearStrength);

            xStageFactors.Item("ReinforcedConcrete_Thickness", _reinforcedConcrete_Thickness);
            xStageFactors.Item("ReinforcedConcrete_YoungsModulus", _reinforcedConcrete_YoungsModulus);
            xStageFactors.Item("ReinforcedConcrete_PoissonsRatio", _reinforcedConcrete_PoissonsRatio);
            xStageFactors.Item("ReinforcedConcrete_ShearStrength", _reinforcedConcrete_ShearStrength);
            xStageFactors.Item("ReinforcedConcrete_CompressiveStrength", _reinforcedConcrete_CompressiveStrength);
            xStageFactors.Item("ReinforcedConcrete_TensileStrength", _reinforcedConcrete_TensileStrength);

            // The same element passed in is returned, after the stage UID and all eighteen values
            // have been added to it.
            return xStageFactors;
        }

        #endregion
    }
}
