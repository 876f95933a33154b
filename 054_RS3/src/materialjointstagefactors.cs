/*
 * Stores, for one stage, a value for every joint slip parameter at once: a dilation angle plus the
 * Mohr-Coulomb, Barton-Bandis and simple hyperbolic values, together with the Stage they belong
 * to. Each property setter stores a changed value and raises a notification whose name is the same
 * string as that value's XML key. The parameterless constructor resets everything through
 * restoreDefault. CopyFrom, clone and fromXML write the fields directly and raise no
 * notifications. toXML saves the stage as its UID, and fromXML resolves that UID back to a Stage
 * through the document's ArbitraryData table.
 */
using LORRAVIA;
using System;
using System.ComponentModel;

namespace RS3
{
    /// <summary>
    /// Class for saving the state of joint properties.
    /// </summary>
    public class MaterialJointStageFactors : StageableValues, ICopyableObject
    {
        
        /// <summary>
        /// Backing fields, one per property below. CopyFrom, clone, restoreDefault and both XML
        /// methods read and write these fields directly rather than going through the setters.
        /// </summary>
        private double _dilationAngle;

        private double _mohrCoulomb_TensileStrength;
        private double _mohrCoulomb_CohesionPeak;
        private double _mohrCoulomb_FrictionAnglePeak;

        private double _mohrCoulomb_TensileStrengthResidual;
        private double _mohrCoulomb_CohesionResidual;
        private double _mohrCoulomb_FrictionAngleResidual;

        /// <summary>
        /// The Barton-Bandis group stores JCS, JRC and a single friction angle, with no separate
        /// peak and residual pair.
        /// </summary>
        private double _bartonBandis_JCS;
        private double _bartonBandis_JRC;
        private double _bartonBandis_FrictionAngle;

        /// <summary>
        /// The simple hyperbolic group has peak and residual adhesion and friction, plus a dilation
        /// ratio.
        /// </summary>
        private double _simpleHyperbolic_AdhesionPeak;
        private double _simpleHyperbolic_FrictionAnglePeak;

        private double _simpleHyperbolic_AdhesionResidual;
        private double _simpleHyperbolic_FrictionAngleResidual;
        private double _simpleHyperbolic_DilationRatio;

        /// <summary>
        /// The notification name here is Other_DilationAngle, the same string as its XML key,
        /// rather than the C# property name DilationAngle.
        /// </summary>
        [DisplayName("Other : Dilation Angle")]
        public double DilationAngle
        {
            get
            {
                return _dilationAngle;
            }
            set
            {
                // double.Equals treats NaN as equal to NaN, so assigning NaN over a stored NaN
                // raises nothing, where == would report a change. 0.0 and -0.0 also count as
                // equal, so switching between them raises nothing.
                if (!value.Equals(this._dilationAngle))
                {
                    _dilationAngle = value;

                    RaisePropertyChanged("Other_DilationAngle");
                }
            }
        }

        #region Mohr Coulomb properties

        /// <summary>
        /// Every setter from here on follows the DilationAngle pattern. In each one the
        /// notification name matches both the property name and the XML key used by toXML and
        /// fromXML.
        /// </summary>
        [DisplayName("MohrCoulomb : Tensile Strength (%u) : %pressure")]
        public double MohrCoulomb_TensileStrength
        {
            get
            {
                return _mohrCoulomb_TensileStrength;
            }
            set
            {
                if (!value.Equals(this._mohrCoulomb_TensileStrength))
                {
                    _mohrCoulomb_TensileStrength = value;

                    RaisePropertyChanged("MohrCoulomb_TensileStrength");
                }
            }
        }

        [DisplayName("MohrCoulomb : Peak Cohesion (%u) : %pressure")]
        public double MohrCoulomb_CohesionPeak
        {
            get
            {
                return _mohrCoulomb_CohesionPeak;
            }
            set
            {
                if (!value.Equals(this._mohrCoulomb_CohesionPeak))
                {
                    _mohrCoulomb_CohesionPeak = value;

                    RaisePropertyChanged("MohrCoulomb_CohesionPeak");
                }
            }
        }

        [DisplayName("MohrCoulomb : Peak Friction Angle (deg)")]
        public double MohrCoulomb_FrictionAnglePeak
        {
            get
            {
                return _mohrCoulomb_FrictionAnglePeak;
            }
            set
            {
                if (!value.Equals(this._mohrCoulomb_FrictionAnglePeak))
                {
                    _mohrCoulomb_FrictionAnglePeak = value;

                    RaisePropertyChanged("MohrCoulomb_FrictionAnglePeak");
                }
            }
        }

        [DisplayName("MohrCoulomb : Residual Tensile Strength (%u) : %pressure")]
        public double MohrCoulomb_TensileStrengthResidual
        {
            get
            {
                return _mohrCoulomb_TensileStrengthResidual;
            }
            set
            {
                if (!value.Equals(this._mohrCoulomb_TensileStrengthResidual))
                {
                    _mohrCoulomb_TensileStrengthResidual = value;

                    RaisePropertyChanged("MohrCoulomb_TensileStrengthResidual");
                }
            }
        }

        [DisplayName("MohrCoulomb : Residual Cohesion (%u) : %pressure")]
        public double MohrCoulomb_CohesionResidual
        {
            get
            {
                return _mohrCoulomb_CohesionResidual;
            }
            set
            {
                if (!value.Equals(this._mohrCoulomb_CohesionResidual))
                {
                    _mohrCoulomb_CohesionResidual = value;

                    RaisePropertyChanged("MohrCoulomb_CohesionResidual");
                }
            }
        }

        [DisplayName("MohrCoulomb : Residual Friction Angle (deg)")]
        public double MohrCoulomb_FrictionAngleResidual
        {
            get
            {
                return _mohrCoulomb_FrictionAngleResidual;
            }
            set
            {
                if (!value.Equals(this._mohrCoulomb_FrictionAngleResidual))
                {
                    _mohrCoulomb_FrictionAngleResidual = value;

                    RaisePropertyChanged("MohrCoulomb_FrictionAngleResidual");
                }
            }
        }

        #endregion

        #region Barton bandis properties

        /// <summary>
        /// JCS carries the same pressure placeholders in its display text as the Mohr-Coulomb
        /// strengths; JRC and the friction angle carry none.
        /// </summary>
        [DisplayName("BartonBandis : JCS (%u) : %pressure")]
        public double BartonBandis_JCS
        {
            get
            {
                return _bartonBandis_JCS;
            }
            set
            {
                if (!value.Equals(this._bartonBandis_JCS))
                {
                    _bartonBandis_JCS = value;

                    RaisePropertyChanged("BartonBandis_JCS");
                }
            }
        }

        [DisplayName("BartonBandis : JRC")]
        public double BartonBandis_JRC
        {
            get
            {
                return _bartonBandis_JRC;
            }
            set
            {
                if (!value.Equals(this._bartonBandis_JRC))
                {
                    _bartonBandis_JRC = value;

                    RaisePropertyChanged("BartonBandis_JRC");
                }
            }
        }

        [DisplayName("BartonBandis : Friction Angle (deg)")]
        public double BartonBandis_FrictionAngle
        {
            get
            {
                return _bartonBandis_FrictionAngle;
            }
            set
            {
                if (!value.Equals(this._bartonBandis_FrictionAngle))
                {
                    _bartonBandis_FrictionAngle = value;

                    RaisePropertyChanged("BartonBandis_FrictionAngle");
                }
            }
        }

        #endregion

        #region Simple hyperbolic properties

        /// <summary>
        /// The two adhesions are the pressure values of this group; the friction angles are marked
        /// in degrees.
        /// </summary>
        [DisplayName("SimpleHyperbolic : Peak Adhesion (%u) : %pressure")]
        public double SimpleHyperbolic_AdhesionPeak
        {
            get
            {
                return _simpleHyperbolic_AdhesionPeak;
            }
            set
            {
                if (!value.Equals(this._simpleHyperbolic_AdhesionPeak))
                {
                    _simpleHyperbolic_AdhesionPeak = value;

                    RaisePropertyChanged("SimpleHyperbolic_AdhesionPeak");
                }
            }
        }

        [DisplayName("SimpleHyperbolic : Peak Friction Angle (deg)")]
        public double SimpleHyperbolic_FrictionAnglePeak
        {
            get
            {
                return _simpleHyperbolic_FrictionAnglePeak;
            }
            set
            {
                if (!value.Equals(this._simpleHyperbolic_FrictionAnglePeak))
                {
                    _simpleHyperbolic_FrictionAnglePeak = value;

                    RaisePropertyChanged("SimpleHyperbolic_FrictionAnglePeak");
                }
            }
        }

        [DisplayName("SimpleHyperbolic : Residual Adhesion (%u) : %pressure")]
        public double SimpleHyperbolic_AdhesionResidual
        {
            get
            {
                return _simpleHyperbolic_AdhesionResidual;
            }
            set
            {
                if (!value.Equals(this._simpleHyperbolic_AdhesionResidual))
                {
                    _simpleHyperbolic_AdhesionResidual = value;

                    RaisePropertyChanged("SimpleHyperbolic_AdhesionResidual");
                }
            }
        }

        [DisplayName("SimpleHyperbolic : Residual Friction Angle (deg)")]
        public double SimpleHyperbolic_FrictionAngleResidual
        {
            get
            {
                return _simpleHyperbolic_FrictionAngleResidual;
            }
            set
            {
                if (!value.Equals(this._simpleHyperbolic_FrictionAngleResidual))
                {
                    _simpleHyperbolic_FrictionAngleResidual = value;

                    RaisePropertyChanged("SimpleHyperbolic_FrictionAngleResidual");
                }
            }
        }

        /// <summary>
        /// The display text gives no unit for the dilation ratio, unlike the adhesions and angles.
        /// </summary>
        [DisplayName("SimpleHyperbolic : Dilation Ratio")]
        public double SimpleHyperbolic_DilationRatio
        {
            get
            {
                return _simpleHyperbolic_DilationRatio;
            }
            set
            {
                if (!value.Equals(this._simpleHyperbolic_DilationRatio))
                {
                    _simpleHyperbolic_DilationRatio = value;

                    RaisePropertyChanged("SimpleHyperbolic_DilationRatio");
                }
            }
        }

        #endregion

        
		/// <summary>
		/// Every value starts at 1 and the stage at RS3Stage.BEFORE_FIRST.
		/// </summary>
		public MaterialJointStageFactors()
        {
            restoreDefault();
        }

        /// <summary>
        /// Runs only CopyFrom and never restoreDefault. If other is null, this class's own fields
        /// keep their C# default of 0 rather than 1.
        /// </summary>
        public MaterialJointStageFactors(MaterialJointStageFactors other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// Copies the values of another instance into this instance.
        /// </summary>
        public void CopyFrom(object obj)
        {
            // A null argument or any object that is not a MaterialJointStageFactors fails the
            // as-cast and leaves this instance unchanged.
            MaterialJointStageFactors matStageFact = obj as MaterialJointStageFactors;
            if (matStageFact != null)
            {
                // The Stage is taken as a reference, so both instances point at the same Stage
                // object. All values are written to fields and raise no notifications on this
                // instance.
                _stage = matStageFact.Stage;
                _dilationAngle = matStageFact.DilationAngle;

                _mohrCoulomb_TensileStrength = matStageFact._mohrCoulomb_TensileStrength;
                _mohrCoulomb_CohesionPeak = matStageFact._mohrCoulomb_CohesionPeak;
                _mohrCoulomb_FrictionAnglePeak = matStageFact._mohrCoulomb_FrictionAnglePeak;

                _mohrCoulomb_TensileStrengthResidual = matStageFact._mohrCoulomb_TensileStrengthResidual;
                _mohrCoulomb_CohesionResidual = matStageFact._mohrCoulomb_CohesionResidual;
                _mohrCoulomb_FrictionAngleResidual = matStageFact._mohrCoulomb_FrictionAngleResidual;

                _bartonBandis_JCS = matStageFact._bartonBandis_JCS;
                _bartonBandis_JRC = matStageFact._bartonBandis_JRC;
                _bartonBandis_FrictionAngle = matStageFact._bartonBandis_FrictionAngle;

                _simpleHyperbolic_AdhesionPeak = matStageFact._simpleHyperbolic_AdhesionPeak;
                _simpleHyperbolic_FrictionAnglePeak = matStageFact._simpleHyperbolic_FrictionAnglePeak;

                _simpleHyperbolic_AdhesionResidual = matStageFact._simpleHyperbolic_AdhesionResidual;
                _simpleHyperbolic_FrictionAngleResidual = matStageFact._simpleHyperbolic_FrictionAngleResidual;
                _simpleHyperbolic_DilationRatio = matStageFact._simpleHyperbolic_DilationRatio;
            }
        }

        public MaterialJointStageFactors clone()
        {
            // The object initializer runs the parameterless constructor first, so restoreDefault
            // sets everything to 1 and the stage to BEFORE_FIRST. Each field is then overwritten
            // with this instance's value, and the Stage reference ends up shared.
            return new MaterialJointStageFactors
            {
                _stage = this.Stage,
                _dilationAngle = _dilationAngle,

                _mohrCoulomb_TensileStrength = _mohrCoulomb_TensileStrength,
                _mohrCoulomb_CohesionPeak = _mohrCoulomb_CohesionPeak,
                _mohrCoulomb_FrictionAnglePeak = _mohrCoulomb_FrictionAnglePeak,

                _mohrCoulomb_TensileStrengthResidual = _mohrCoulomb_TensileStrengthResidual,
                _mohrCoulomb_CohesionResidual = _mohrCoulomb_CohesionResidual,
                _mohrCoulomb_FrictionAngleResidual = _mohrCoulomb_FrictionAngleResidual,

                _bartonBandis_JCS = _bartonBandis_JCS,
                _bartonBandis_JRC = _bartonBandis_JRC,
                _bartonBandis_FrictionAngle = _bartonBandis_FrictionAngle,

                _simpleHyperbolic_AdhesionPeak = _simpleHyperbolic_AdhesionPeak,
                _simpleHyperbolic_FrictionAnglePeak = _simpleHyperbolic_FrictionAnglePeak,

                _simpleHyperbolic_AdhesionResidual = _simpleHyperbolic_AdhesionResidual,
                _simpleHyperbolic_FrictionAngleResidual = _simpleHyperbolic_FrictionAngleResidual,
                _simpleHyperbolic_DilationRatio = _simpleHyperbolic_DilationRatio
            };
        }

        public void restoreDefault()
        {

            // Fields are set directly, so a reset raises no change notifications even when values
            // change. The constructor calls this method, and callers may also call it later to
            // reset an existing instance.
            _stage = RS3Stage.BEFORE_FIRST;
            // Every numeric value, the dilation angle included, is reset to 1.
            _dilationAngle = 1;

            _mohrCoulomb_TensileStrength = 1;
            _mohrCoulomb_CohesionPeak = 1;
            _mohrCoulomb_FrictionAnglePeak = 1;

            _mohrCoulomb_TensileStrengthResidual = 1;
            _mohrCoulomb_CohesionResidual = 1;
            _mohrCoulomb_FrictionAngleResidual = 1;

            _bartonBandis_JCS = 1;
            _bartonBandis_JRC = 1;
            _bartonBandis_FrictionAngle = 1;

            _simpleHyperbolic_AdhesionPeak = 1;
            _simpleHyperbolic_FrictionAnglePeak = 1;

            _simpleHyperbolic_AdhesionResidual = 1;
            _simpleHyperbolic_FrictionAngleResidual = 1;
            _simpleHyperbolic_DilationRatio = 1;
        }

        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // A missing element returns early and leaves every current value and the stage as they
            // are.
            if (xStageFactors == null)
                return;

            // The stage was saved by toXML as its UID, so the lookup works only if
            // xDoc.ArbitraryData already maps that UID to the Stage object.
            var stageUID = xStageFactors.Item("Other_MyStage", "");

            // When the UID is mapped to an object that is not a Stage, the as-cast stores null.
            // When it is not mapped at all, the stage falls back to RS3Stage.BEFORE_FIRST.
            if (xDoc.ArbitraryData.ContainsKey(stageUID))
                _stage = xDoc.ArbitraryData[stageUID] as Stage;
            else
                _stage = RS3Stage.BEFORE_FIRST;

            // Each key matches the one toXML writes and the name its property's setter raises. The
            // current field value is passed with each key.
            _dilationAngle = xStageFactors.Item("Other_DilationAngle", _dilationAngle);
            
            _mohrCoulomb_TensileStrength = xStageFactors.Item("MohrCoulomb_TensileStrength", _mohrCoulomb_TensileStrength);
            _mohrCoulomb_CohesionPeak = xStageFactors.Item("MohrCoulomb_CohesionPeak", _mohrCoulomb_CohesionPeak);
            _mohrCoulomb_FrictionAnglePeak = xStageFactors.Item("MohrCoulomb_FrictionAnglePeak", _mohrCoulomb_FrictionAnglePeak);

            _mohrCoulomb_TensileStrengthResidual = xStageFactors.Item("MohrCoulomb_TensileStrengthResidual", _mohrCoulomb_TensileStrengthResidual);
            _mohrCoulomb_CohesionResidual = xStageFactors.Item("MohrCoulomb_CohesionResidual", _mohrCoulomb_CohesionResidual);
            _mohrCoulomb_FrictionAngleResidual = xStageFactors.Item("MohrCoulomb_FrictionAngleResidual", _mohrCoulomb_FrictionAngleResidual);

            _bartonBandis_JCS = xStageFactors.Item("BartonBandis_JCS", _bartonBandis_JCS);
            _bartonBandis_JRC = xStageFactors.Item("BartonBandis_JRC", _bartonBandis_JRC);
            _bartonBandis_FrictionAngle = xStageFactors.Item("BartonBandis_FrictionAngle", _bartonBandis_FrictionAngle);

            _simpleHyperbolic_AdhesionPeak = xStageFactors.Item("SimpleHyperbolic_AdhesionPeak", _simpleHyperbolic_AdhesionPeak);
            _simpleHyperbolic_FrictionAnglePeak = xStageFactors.Item("SimpleHyperbolic_FrictionAnglePeak", _simpleHyperbolic_FrictionAnglePeak);

            _simpleHyperbolic_AdhesionResidual = xStageFactors.Item("SimpleHyperbolic_AdhesionResidual", _simpleHyperbolic_AdhesionResidual);
            _simpleHyperbolic_FrictionAngleResidual = xStageFactors.Item("SimpleHyperbolic_FrictionAngleResidual", _simpleHyperbolic_FrictionAngleResidual);
            _simpleHyperbolic_DilationRatio = xStageFactors.Item("SimpleHyperbolic_DilationRatio", _simpleHyperbolic_DilationRatio);
        }

        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // Stage is read directly for its UID, so this method needs a non-null Stage. Reading
            // the value back then depends on the UID-to-Stage map in xDoc.ArbitraryData.
            xStageFactors.Item("Other_MyStage", Stage.UID);
            xStageFactors.Item("Other_DilationAngle", _dilationAngle);
            
            // Value keys are written under the same names fromXML reads, so renaming one side
            // means renaming the other for saved files to load.
            xStageFactors.Item("MohrCoulomb_TensileStrength", _mohrCoulomb_TensileStrength);
            xStageFactors.Item("MohrCoulomb_CohesionPeak", _mohrCoulomb_CohesionPeak);
            xStageFactors.Item("MohrCoulomb_FrictionAnglePeak", _mohrCoulomb_FrictionAnglePeak);

            xStageFactors.Item("MohrCoulomb_TensileStrengthResidual", _mohrCoulomb_TensileStrengthResidual);
            xStageFactors.Item("MohrCoulomb_CohesionResidual", _mohrCoulomb_CohesionResidual);
            xStageFactors.Item("MohrCoulomb_FrictionAngleResidual", _mohrCoulomb_FrictionAngleResidual);

            xStageFactors.Item("BartonBandis_JCS", _bartonBandis_JCS);
            xStageFactors.Item("BartonBandis_JRC", _bartonBandis_JRC);
            xStageFactors.Item("BartonBandis_FrictionAngle", _bartonBandis_FrictionAngle);

            xStageFactors.Item("SimpleHyperbolic_AdhesionPeak", _simpleHyperbolic_AdhesionPeak);
            xStageFactors.Item("SimpleHyperbolic_FrictionAnglePeak", _simpleHyperbolic_FrictionAnglePeak);

            xStageFactors.Item("SimpleHyperbolic_AdhesionResidual", _simpleHyperbolic_AdhesionResidual);
            xStageFactors.Item("SimpleHyperbolic_FrictionAngleResidual", _simpleHyperbolic_FrictionAngleResidual);
            xStageFactors.Item("SimpleHyperbolic_DilationRatio", _simpleHyperbolic_DilationRatio);

            // Returns the same element it was given, now filled, so the caller can chain or attach
            // it.
            return xStageFactors;
        }
    }
}
