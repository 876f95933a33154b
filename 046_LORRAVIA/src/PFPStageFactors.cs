/*
 * Holds one stage's set of named double factors in four groups: Common, Linear, CAndPhi and
 * MultiLinear. Each factor is a property that raises PropertyChanged only when its value really
 * changes. A new instance starts with every factor at 1 and the stage at BEFORE_FIRST. Values move
 * between instances through CopyFrom, which the copy constructor and clone both use, and to and
 * from XML, where the stage is written as its UID and resolved on load through the document's
 * ArbitraryData table. Adding a factor means touching the field, the property, CopyFrom,
 * restoreDefault, fromXML and toXML together, or copies, defaults or saved files silently drop it.
 */
using System.ComponentModel;


namespace LORRAVIA {
    public class PFPStageFactors : StageableValues, ICopyableObject {
        #region Private Properties
        /// <summary>
        /// Common group: the five factors the item names prefix with "Common_"; each defaults to 1
        /// in restoreDefault.
        /// </summary>
        private double _common_ShearStiffness;
        private double _common_NormalStiffness;
        private double _common_BaseStiffness;
        private double _common_BaseResistance;
        private double _common_Force;

        /// <summary>
        /// Linear group: factors for the traction at top and at bottom.
        /// </summary>
        private double _linear_MaxTractionTop;
        private double _linear_MaxTractionBottom;

        /// <summary>
        /// CAndPhi group: six factors; the residual pairs are kept as separate fields from cohesion
        /// and friction angle.
        /// </summary>
        private double _cAndPhi_ExposedPerimeter;
        private double _cAndPhi_Cohesion;
        private double _cAndPhi_CohesionResidual;
        private double _cAndPhi_FrictionAngle;
        private double _cAndPhi_FrictionAngleResidual;
        private double _cAndPhi_ShearResistanceCutoff;

        /// <summary>
        /// MultiLinear group has a single factor.
        /// </summary>
        private double _multiLinear_MultiLinear;
        #endregion

        #region Public Properties
        /// <summary>
        /// Every factor property below follows this pattern: compare with double.Equals, store,
        /// then raise PropertyChanged with a name string that must match the property name exactly,
        /// or bindings will not refresh.
        /// </summary>
        [DisplayName("Common : Shear Stiffness")]
        public double Common_ShearStiffness {
            get { return _common_ShearStiffness; }
            set {
                if (value.Equals(_common_ShearStiffness) == false) {
                    _common_ShearStiffness = value;
                    RaisePropertyChanged("Common_ShearStiffness");
                }
            }
        }
        [DisplayName("Common : Normal Stiffness")]
        public double Common_NormalStiffness {
            get { return _common_NormalStiffness; }
            set {
                if (value.Equals(_common_NormalStiffness) == false) {
                    _common_NormalStiffness = value;
                    RaisePropertyChanged("Common_NormalStiffness");
                }
            }
        }
        [DisplayName("Common : Base Stiffness")]
        public double Common_BaseStiffness {
            get { return _common_BaseStiffness; }
            set {
                if (value.Equals(_common_BaseStiffness) == false) {
                    _common_BaseStiffness = value;
                    RaisePropertyChanged("Common_BaseStiffness");
                }
            }
        }
        [DisplayName("Common : Base Resistance")]
        public double Common_BaseResistance {
            get { return _common_BaseResistance; }
            set {
                if (value.Equals(_common_BaseResistance) == false) {
                    _common_BaseResistance = value;
                    RaisePropertyChanged("Common_BaseResistance");
                }
            }
        }
        [DisplayName("Common : Force")]
        public double Common_Force {
            get { return _common_Force; }
            set {
                if (value.Equals(_common_Force) == false) {
                    _common_Force = value;
                    RaisePropertyChanged("Common_Force");
                }
            }
        }

        /// <summary>
        /// The string passed to RaisePropertyChanged is typed by hand, so renaming a property
        /// requires editing it as well.
        /// </summary>
        [DisplayName("Linear : Max Traction (top)")]
        public double Linear_MaxTractionTop {
            get { return _linear_MaxTractionTop; }
            set {
                if (value.Equals(_linear_MaxTractionTop) == false) {
                    _linear_MaxTractionTop = value;
                    RaisePropertyChanged("Linear_MaxTractionTop");
                }
            }
        }
        [DisplayName("Linear : Max Traction (bottom)")]
        public double Linear_MaxTractionBottom {
            get { return _linear_MaxTractionBottom; }
            set {
                if (value.Equals(_linear_MaxTractionBottom) == false) {
                    _linear_MaxTractionBottom = value;
                    RaisePropertyChanged("Linear_MaxTractionBottom");
                }
            }
        }

        /// <summary>
        /// Only assignments through these setters notify listeners; CopyFrom, restoreDefault and
        /// fromXML write the fields directly and raise no events.
        /// </summary>
        [DisplayName("CAndPhi : Exposed Perimeter")]
        public double CAndPhi_ExposedPerimeter {
            get { return _cAndPhi_ExposedPerimeter; }
            set {
                if (value.Equals(_cAndPhi_ExposedPerimeter) == false) {
                    _cAndPhi_ExposedPerimeter = value;
                    RaisePropertyChanged("CAndPhi_ExposedPerimeter");
                }
            }
        }
        [DisplayName("CAndPhi : Cohesion")]
        public double CAndPhi_Cohesion {
            get { return _cAndPhi_Cohesion; }
            set {
                if (value.Equals(_cAndPhi_Cohesion) == false) {
                    _cAndPhi_Cohesion = value;
                    RaisePropertyChanged("CAndPhi_Cohesion");
                }
            }
        }
        [DisplayName("CAndPhi : Cohesion (res)")]
        public double CAndPhi_CohesionResidual {
            get { return _cAndPhi_CohesionResidual; }
            set {
                if (value.Equals(_cAndPhi_CohesionResidual) == false) {
                    _cAndPhi_CohesionResidual = value;
                    RaisePropertyChanged("CAndPhi_CohesionResidual");
                }
            }
        }
        [DisplayName("CAndPhi : Friction Angle")]
        public double CAndPhi_FrictionAngle {
            get { return _cAndPhi_FrictionAngle; }
            set {
                if (value.Equals(_cAndPhi_FrictionAngle) == false) {
                    _cAndPhi_FrictionAngle = value;
                    RaisePropertyChanged("CAndPhi_FrictionAngle");
                }
            }
        }
        [DisplayName("CAndPhi : Friction Angle (res)")]
        public double CAndPhi_FrictionAngleResidual {
            get { return _cAndPhi_FrictionAngleResidual; }
            set {
                if (value.Equals(_cAndPhi_FrictionAngleResidual) == false) {
                    _cAndPhi_FrictionAngleResidual = value;
                    RaisePropertyChanged("CAndPhi_FrictionAngleResidual");
                }
            }
        }
        [DisplayName("CAndPhi : Shear Resistance Cutoff")]
        public double CAndPhi_ShearResistanceCutoff {
            get { return _cAndPhi_ShearResistanceCutoff; }
            set {
                if (value.Equals(_cAndPhi_ShearResistanceCutoff) == false) {
                    _cAndPhi_ShearResistanceCutoff = value;
                    RaisePropertyChanged("CAndPhi_ShearResistanceCutoff");
                }
            }
        }

        /// <summary>
        /// This is the last factor; it follows the same notify-on-change pattern as the others.
        /// </summary>
        [DisplayName("MultiLinear : Multi Linear")]
        public double MultiLinear_MultiLinear {
            get { return _multiLinear_MultiLinear; }
            set {
                if (value.Equals(_multiLinear_MultiLinear) == false) {
                    _multiLinear_MultiLinear = value;
                    RaisePropertyChanged("MultiLinear_MultiLinear");
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Running restoreDefault here is what gives a new instance its stage of BEFORE_FIRST and
        /// its factors of 1, instead of the field defaults of 0.
        /// </summary>
        public PFPStageFactors() {
            restoreDefault();
        }
        /// <summary>
        /// Does not run restoreDefault first, so if other is null, CopyFrom copies nothing and
        /// every factor stays at 0 rather than 1.
        /// </summary>
        public PFPStageFactors(PFPStageFactors other) => CopyFrom(other);
        #endregion

        #region Copy
        public void CopyFrom(object obj) {
            // The type pattern skips any argument that is not a PFPStageFactors, including null,
            // without error, leaving this instance unchanged.
            if (obj is PFPStageFactors other) {
                // The Stage object is shared, not duplicated; both instances then refer to the
                // same stage.
                _stage = other._stage;

                // Fields are written directly, so a bound view of this instance receives no change
                // notification for a copy.
                _common_ShearStiffness = other._common_ShearStiffness;
                _common_NormalStiffness = other._common_NormalStiffness;
                _common_BaseStiffness = other._common_BaseStiffness;
                _common_BaseResistance = other._common_BaseResistance;
                _common_Force = other._common_Force;

                _linear_MaxTractionTop = other._linear_MaxTractionTop;
                _linear_MaxTractionBottom = other._linear_MaxTractionBottom;

                _cAndPhi_ExposedPerimeter = other._cAndPhi_ExposedPerimeter;
                _cAndPhi_Cohesion = other._cAndPhi_Cohesion;
                _cAndPhi_CohesionResidual = other._cAndPhi_CohesionResidual;
                _cAndPhi_FrictionAngle = other._cAndPhi_FrictionAngle;
                _cAndPhi_FrictionAngleResidual = other._cAndPhi_FrictionAngleResidual;
                _cAndPhi_ShearResistanceCutoff = other._cAndPhi_ShearResistanceCutoff;

                _multiLinear_MultiLinear = other._multiLinear_MultiLinear;
            }
        }

        /// <summary>
        /// Goes through the default constructor, which sets defaults, and then overwrites every
        /// field, so the result matches this instance exactly, stage reference included.
        /// </summary>
        public PFPStageFactors clone() {
            PFPStageFactors copy = new PFPStageFactors();
            copy.CopyFrom(this);
            return copy;
        }
        #endregion

        #region Default
        /// <summary>
        /// Resets the stage and all fourteen factors directly, so no PropertyChanged events fire; a
        /// listening view must be refreshed separately.
        /// </summary>
        public void restoreDefault() {
            _stage = Stage.BEFORE_FIRST;

            _common_ShearStiffness = 1;
            _common_NormalStiffness = 1;
            _common_BaseStiffness = 1;
            _common_BaseResistance = 1;
            _common_Force = 1;

            _linear_MaxTractionTop = 1;
            _linear_MaxTractionBottom = 1;

            _cAndPhi_ExposedPerimeter = 1;
            _cAndPhi_Cohesion = 1;
            _cAndPhi_CohesionResidual = 1;
            _cAndPhi_FrictionAngle = 1;
            _cAndPhi_FrictionAngleResidual = 1;
            _cAndPhi_ShearResistanceCutoff = 1;

            _multiLinear_MultiLinear = 1;
        }
        #endregion

        #region IO
        /// <summary>
        /// Stage objects have to be present in xDoc.ArbitraryData under their UID before this runs;
        /// an absent item or an unknown UID falls back to BEFORE_FIRST rather than failing.
        /// </summary>
        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc) {
            string uid = xStageFactors.Item("Stage", "");
            if (xDoc.ArbitraryData.ContainsKey(uid)) {
                _stage = xDoc.ArbitraryData[uid] as Stage;
            } else {
                _stage = Stage.BEFORE_FIRST;
            }

            // Each read gets the current field value along with the name and writes the result
            // straight into the field, so no change events fire while loading.
            _common_ShearStiffness = xStageFactors.Item("Common_ShearStiffness", _common_ShearStiffness);
            _common_NormalStiffness = xStageFactors.Item("Common_NormalStiffness", _common_NormalStiffness);
            _common_BaseStiffness = xStageFactors.Item("Common_BaseStiffness", _common_BaseStiffness);

            _common_BaseResistance = xStageFactors.Item("Common_BaseResistance", _common_BaseResistance);
            _common_Force = xStageFactors.Item("Common_Force", _common_Force);

            _linear_MaxTractionTop = xStageFactors.Item("Linear_MaxTractionTop", _linear_MaxTractionTop);
            _linear_MaxTractionBottom = xStageFactors.Item("Linear_MaxTractionBottom", _linear_MaxTractionBottom);

            // Item names match the strings written by toXML one for one; a mismatch would lose
            // that factor on reload.
            _cAndPhi_ExposedPerimeter = xStageFactors.Item("CAndPhi_ExposedPerimeter", _cAndPhi_ExposedPerimeter);
            _cAndPhi_Cohesion = xStageFactors.Item("CAndPhi_Cohesion", _cAndPhi_Cohesion);
            _cAndPhi_CohesionResidual = xStageFactors.Item("CAndPhi_CohesionResidual", _cAndPhi_CohesionResidual);
            _cAndPhi_FrictionAngle = xStageFactors.Item("CAndPhi_FrictionAngle", _cAndPhi_FrictionAngle);
            _cAndPhi_FrictionAngleResidual = xStageFactors.Item("CAndPhi_FrictionAngleResidual", _cAndPhi_FrictionAngleResidual);
            _cAndPhi_ShearResistanceCutoff = xStageFactors.Item("CAndPhi_ShearResistanceCutoff", _cAndPhi_ShearResistanceCutoff);

            // This last read completes the set; it matches the last item written by toXML.
            _multiLinear_MultiLinear = xStageFactors.Item("MultiLinear_MultiLinear", _multiLinear_MultiLinear);
        }
        /// <summary>
        /// The stage is saved by its UID only, which fromXML maps back to a Stage object through
        /// ArbitraryData.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc) {
            xStageFactors.Item("Stage", _stage.UID);

            xStageFactors.Item("Common_ShearStiffness", _common_ShearStiffness);
            xStageFactors.Item("Common_NormalStiffness", _common_NormalStiffness);
            xStageFactors.Item("Common_BaseStiffness", _common_BaseStiffness);

            xStageFactors.Item("Common_BaseResistance", _common_BaseResistance);
            xStageFactors.Item("Common_Force", _common_Force);

            xStageFactors.Item("Linear_MaxTractionTop", _linear_MaxTractionTop);
            xStageFactors.Item("Linear_MaxTractionBottom", _linear_MaxTractionBottom);

            xStageFactors.Item("CAndPhi_ExposedPerimeter", _cAndPhi_ExposedPerimeter);
            xStageFactors.Item("CAndPhi_Cohesion", _cAndPhi_Cohesion);
            xStageFactors.Item("CAndPhi_CohesionResidual", _cAndPhi_CohesionResidual);
            xStageFactors.Item("CAndPhi_FrictionAngle", _cAndPhi_FrictionAngle);
            xStageFactors.Item("CAndPhi_FrictionAngleResidual", _cAndPhi_FrictionAngleResidual);
            xStageFactors.Item("CAndPhi_ShearResistanceCutoff", _cAndPhi_ShearResistanceCutoff);

            // The element passed in is filled and then returned, so callers can chain it.
            xStageFactors.Item("MultiLinear_MultiLinear", _multiLinear_MultiLinear);

            return xStageFactors;
        }
        #endregion
    }
}
