/*
 * Splits a jointed generalized Hoek-Brown material into separate material records: one base
 * material carrying the Hoek-Brown parameters and one material per joint carrying that joint's
 * slip criterion. ConstructJoints builds the base through GetBaseMaterial and records its ID, then
 * calls GetJointMaterial for each joint index and pairs every joint material ID with the joint's
 * dip and dip direction in a GeneralizedAnisotropicPoint. The class can also copy parameters from
 * an unjointed Hoek-Brown strength, clone itself, save the base plasticity flag, and build a
 * property tree whose nodes depend on the plasticity, SSR and tension cutoff settings.
 * BaseMaterialID and multiYieldGeneralSurfaceJoints stay null until ConstructJoints has run.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;
using LORRAVIA.StageFactors;
using BlockModel;
namespace RS3 {
    public class JointedGeneralizedHoekBrownStrength : GeneralizedHoekBrownStrength, IMultiYieldGeneralSurfaceStrength {

        //assigns material IDs to base and joints
        public List<MaterialData> ConstructJoints(RS3Project proj) {
            // The returned list holds the base material at index 0, followed by one joint material
            // per joint in joint index order.
            List<MaterialData> matDataList = new List<MaterialData>();

            //create base strength material
            MaterialData baseMat = GetBaseMaterial();
            matDataList.Add(baseMat);
            // Records the base material's ID so that, after this call, callers can tell the base
            // record apart from the joint records.
            BaseMaterialID = baseMat.ID;

            // A fresh list is made on every call, so calling ConstructJoints again replaces the
            // earlier points instead of appending to them.
            multiYieldGeneralSurfaceJoints = new List<GeneralizedAnisotropicPoint>();
            //create strength material for each joint
            for (int i = 0; i < material.JointsCount; i++) {
                //add MaterialData to return list
                MaterialData jointMat = GetJointMaterial(i);
                matDataList.Add(jointMat);

                //find jointOrientation
                PlanarDirection jointOrientation = Joints[i].slipCriterion.GetSelectedJointOrientation();
                //dip direction used for anisotropy. dip&dip direction
                double dipDirection = jointOrientation.DipDirection;
                double dip = jointOrientation.Dip;

                //create new generalized anisotropic point
                GeneralizedAnisotropicPoint newGenAniPoint = new GeneralizedAnisotropicPoint();
                newGenAniPoint.MaterialID = jointMat.ID;
                //equal to base Hoek Brown parameters
                newGenAniPoint.A1 = 0;
                newGenAniPoint.A2 = 0;
                newGenAniPoint.B1 = 0;
                newGenAniPoint.B2 = 0;
                //copies dip and dip direction
                newGenAniPoint.SetDip(dip);
                newGenAniPoint.SetDipDirection(dipDirection);

                // Points are added in the same order as the joint materials, so point i matches
                // matDataList[i + 1].
                multiYieldGeneralSurfaceJoints.Add(newGenAniPoint);

            }

            return matDataList;
        }

        public eAnisotropyDefinition anisotropyDefinition { get; private set; }

        private int _baseMatID;
        public string BaseMaterialID {
            get; private set;
        }

        public List< GeneralizedAnisotropicPoint> multiYieldGeneralSurfaceJoints { get; private set; }

        /// <summary>
        /// A jointed material always starts with IsJointed set to true and the GSI calculation off,
        /// whatever MaterialData it wraps.
        /// </summary>
        public JointedGeneralizedHoekBrownStrength(MaterialData m)
            : base(m) {
            IsJointed = true;
            _usingGSI = false;
        }

        protected override bool DisableUCSBMParameter {
            get {
                return true;
            }
        }

        /// <summary>
        /// Returns an empty tree when proj is not an RS3Project. Residual nodes appear only when
        /// the base material is plastic, and UseSSR appears only when the project's SRF setting is
        /// on and CanSSR allows it.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj) {
            RS3Project project = proj as RS3Project;

            RFCPropertyTree tree = new RFCPropertyTree(this);

            if (project != null) {
                tree.AddNodeToRoot("IsPlasticForBase", eRFCPropertyTreeFilters.NONE);
                int peakNode = tree.AddNodeToRoot("Peak Strength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "IntactCompressiveStrength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "MbParameter", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "SParameter", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "AParameter", eRFCPropertyTreeFilters.NONE);
                if (IsPlasticForBase) {
                    int residualNode = tree.AddNodeToRoot("Residual Strength", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualNode, "MbParameterResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualNode, "SParameterResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualNode, "AParameterResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualNode, "DilationParameter", eRFCPropertyTreeFilters.NONE);
                    if (project.SSRSetting.SRF_is_on && CanSSR()) {
                        tree.AddNodeAsChild(residualNode, "UseSSR", eRFCPropertyTreeFilters.NONE);
                    }
                }
                tree.AddNodeToRoot("TensionCutoff", eRFCPropertyTreeFilters.NONE);
                // Only the extra tension input that fits the chosen cutoff option is shown; any
                // other option adds no extra node.
                if (TensionCutoff == GeneralizedHoekBrownStrength.TensionCutoffOption.USER_DEFINED) {
                    tree.AddNodeToRoot("TensionCutoffUD", eRFCPropertyTreeFilters.NONE);
                } else if (TensionCutoff == GeneralizedHoekBrownStrength.TensionCutoffOption.HOEK_MARTIN) {
                    tree.AddNodeToRoot("TensionCutoffMi", eRFCPropertyTreeFilters.NONE);
                }
                // The Joints node is attached with a not-filter on PROPERTY_TABLE, unlike every
                // other node, which uses NONE.
                tree.AddNodeToRoot("Joints", new RFCPropertyNotFilter(new eRFCPropertyTreeFilters[] { eRFCPropertyTreeFilters.PROPERTY_TABLE }));
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }

            return tree;
        }

        /// <summary>
        /// Copies the peak, residual, tension, SSR and base plasticity fields into a new instance
        /// built on m. The GSI parameters are cloned against this object's block model data source
        /// rather than shared.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m) {
            var tmp = new JointedGeneralizedHoekBrownStrength(m) {
                IntactCompressiveStrengthValue = this.IntactCompressiveStrengthValue,
                _mbParameter = this.MbParameter,
                _aParameter = this.AParameter,
                _sParameter = this.SParameter,

                IsJointed = true,
                _usingGSI = false,

                _dilationParameter = _dilationParameter,
                _mbParameterResidual = _mbParameterResidual,
                _aParameterResidual = _aParameterResidual,
                _sParameterResidual = _sParameterResidual,

                TensionCutoff = this.TensionCutoff,
                TensionCutoffValue = this.TensionCutoffValue,

                _gsiParameters = this._gsiParameters.clone(GetBMFunctionData, material),

                _ssrOption = _ssrOption
                ,
                _isPlasticForBase = this._isPlasticForBase
            };

            // Unsaturated settings are copied after construction because the target
            // UnsaturatedSoil object belongs to the new instance.
            tmp.UnsaturatedSoil.clone(this.UnsaturatedSoil);
            return tmp;
        }

        /// <summary>
        /// Turns an unjointed Hoek-Brown strength into this jointed one. The source's IsPlastic
        /// becomes the base plasticity, because this class reports IsPlastic as true in every case.
        /// </summary>
        public void SetFromUnjointed(GeneralizedHoekBrownStrength m) {
            IsJointed = true;
            _usingGSI = false;
            _isPlasticForBase = m.IsPlastic;

            //the IGHMaterialsProperty view won't refresh if you only use this.IntactCompressiveStrength= m.IntactCompressiveStrength
            //it only seems to work if the variable is called directly
            this.IntactCompressiveStrengthValue = m.IntactCompressiveStrengthValue;
            this._mbParameter = m.MbParameter;
            this._aParameter = m.AParameter;
            this._sParameter = m.SParameter;

            //finish the unjointed to jointed copy
            this._dilationParameter = m.DilationParameter;
            this._mbParameterResidual = m.MbParameterResidual;
            this._aParameterResidual = m.AParameterResidual;
            this._sParameterResidual = m.SParameterResidual;
            this.TensionCutoff = m.TensionCutoff;
            this.TensionCutoffValue = m.TensionCutoffValue;
            //this is used instead of RefreshGSIMI() to preserve the MBMaterialProperty
            this._gsiParameters = m.GsiParameters.clone(GetBMFunctionData, material);

            // The SSR option and unsaturated soil settings are copied last, so that every
            // parameter read from m is in place.
            this._ssrOption = m.SsrOption;
            this.UnsaturatedSoil.clone(m.UnsaturatedSoil);
        }

        /// <summary>
        /// Prefers the material's interim block model data. Otherwise it falls back to the
        /// project's block model function, and returns null when PropertyFunctions is null.
        /// </summary>
        private BlockModelFunctionData GetBMFunctionData() {
            if (material.BlockModelInterim != null) {
                return material.BlockModelInterim;
            } else {
                return (material.StagedProject as RS3Project).PropertyFunctions?.BlockModelFunction;
            }

        }

        /// <summary>
        /// Raises a change notification only when the value actually changes, and passes the old
        /// value along with the new one.
        /// </summary>
        public int BaseMatID {
            get {
                return _baseMatID;
            }
            set {
                if (_baseMatID != value) {
                    int oldVal = _baseMatID;
                    _baseMatID = value;
                    RaisePropertyChanged("BaseMatID", oldVal, value);
                }
            }
        }

        /// <summary>
        /// The jointed material as a whole always reports as plastic, while the base material's own
        /// plasticity is kept separately in IsPlasticForBase.
        /// </summary>
        public override bool IsPlastic {
            get {
                return true;
            }
        }

        /// <summary>
        /// A plain flag with no backing logic in this class.
        /// </summary>
        public bool IsImplicitSSRMaterial {
            get; set;
        }

        // IsPlastic of the base material.
        bool _isPlasticForBase;
        [ComboProperty(typeof(eIsPlasticMaterial))]
        [DisplayProperty("Material Type", "IsPlasticForBase"), ResettingProperty]
        public virtual bool IsPlasticForBase {
            get { return _isPlasticForBase; }
            set {
                if (_isPlasticForBase != value) {
                    bool oldVal = _isPlasticForBase;
                    _isPlasticForBase = value;
                    RaisePropertyChanged("IsPlasticForBase", oldVal, value);
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            base.toXML(xStrength, xDoc);
            // Only the base plasticity flag is added here; every other field is written by the
            // base class.
            xStrength.Item("IsPlasticForBase", _isPlasticForBase);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            // GSI is switched off before the base class reads the element, so the loaded state
            // starts out as non-GSI.
            _usingGSI = false;
            base.fromXML(xStrength, xDoc);
            // The current field value is passed as the fallback argument, so an element without
            // this item leaves the flag as it was.
            _isPlasticForBase = xStrength.Item("IsPlasticForBase", _isPlasticForBase);
        }

        /// <summary>
        /// Builds a standalone Hoek-Brown material record from this jointed material's base
        /// parameters. It copies the main material's properties, then replaces the strength, stage
        /// factors, name and SSR flag.
        /// </summary>
        public MaterialData GetBaseMaterial() {
            MaterialData mat = new MaterialData(material.StagedProject);
            mat.copyProperties(material);
            mat.StrengthType = MaterialStrengthType.GENERALIZED_HOEK_BROWN;
            GeneralizedHoekBrownStrength m = new GeneralizedHoekBrownStrength(material);
            //set OtherParameters default values 
            m.RefreshBMParameters();
            //use GSI setting from main material
            m.UsingGSI_MI_D_Calc = ((material.Strength as JointedGeneralizedHoekBrownStrength)?.UsingGSI_MI_D_Calc)
                                   ?? m.UsingGSI_MI_D_Calc;

            // Base plasticity comes from IsPlasticForBase, not from IsPlastic, which is always
            // true here.
            m.IsPlastic = _isPlasticForBase;
            m.IntactCompressiveStrengthValue = IntactCompressiveStrengthValue;
            m.MbParameter = MbParameter;
            m.AParameter = AParameter;
            m.SParameter = SParameter;

            //always enforce jointed as true
            m.IsJointed = true;

            m.DilationParameter = _dilationParameter;
            m.MbParameterResidual = _mbParameterResidual;
            m.AParameterResidual = _aParameterResidual;
            m.SParameterResidual = _sParameterResidual;
            m.TensionCutoff = TensionCutoff;
            m.TensionCutoffValue = TensionCutoffValue;
            m.SsrOption = _ssrOption;

            m.UnsaturatedSoil.clone(this.UnsaturatedSoil);

            // The strength is stored under the same key that StrengthType was set to above, so the
            // record's type and its strength entry agree.
            mat.Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] = m;
            mat.ApplyStageFactors = material.ApplyStageFactors;
            mat.StageFactors = material.StageFactors;
            // For example, a material named "Granite" produces a base material named
            // "Granite_BaseMat".
            mat.Name = material.Name + "_BaseMat";

            mat.UseSSR = UseSSR;

            return mat;
        }

        /// <summary>
        /// Returns null for an index outside Joints. Otherwise it builds a material whose strength
        /// model follows the joint's slip criterion type, then copies the joint's stage factors.
        /// For example, joint 2 of "Granite" is named "Granite_JointMat_2".
        /// </summary>
        public MaterialData GetJointMaterial(int jointIndex) {
            if (jointIndex < 0 || jointIndex >= Joints.Length) {
                return null;
            }
            MaterialJoint joint = Joints[jointIndex];
            MaterialData mat = new MaterialData(material.StagedProject);
            mat.Name = material.Name + "_JointMat_" + jointIndex.ToString();
            if (joint.SlipCriterionType == JointSlipCriterionType.MOHR_COULOMB) {
                MohrCoulombSlipCriterion c = joint.slipCriterion as MohrCoulombSlipCriterion;
                MohrCoulombStrength m = new MohrCoulombStrength(mat);
                // Joint materials are always plastic, whichever criterion they use.
                m.IsPlastic = true;
                m.CohesionValue = c.peakCohe;
                m.FrictionAngleValue = c.peakFric;
                m.DilationAngle = c.DilationAngle;
                m.TensileStrengthValue = c.tensileStrength;
                // When resid is false, every residual value equals its peak value. For example,
                // with peakCohe 50 and resid false, the residual cohesion is 50, so there is no
                // strength drop after yield.
                m.CohesionResidualValue = (c.resid) ? (c.residCohe) : (c.peakCohe);
                m.FrictionAngleResidualValue = (c.resid) ? (c.residFric) : (c.peakFric);
                m.TensileStrengthResidualValue = (c.resid) ? (c.residTensile) : (c.tensileStrength);
                m.UseSSR = UseSSR;

                // Every unsaturated shear strength option is turned off or zeroed for Mohr-Coulomb
                // joints, whatever the main material's unsaturated settings are.
                m.UnsaturatedShearStrengthPhiB = 0.0;
                m.UnsaturatedShearStrengthAirEntry = 0.0;
                m.MCUnsaturatedBehavior = MohrCoulombStrength.MCUnsaturatedBehaviorType.NONE;
                m.UnsaturatedShearStrength = MohrCoulombStrength.UnsaturatedShearStrengthType.FREDLUND;
                m.SingleEffectiveStress = SingleEffectiveStressType.BISHOP;
                m.UseMaxNegPWPUnsaturatedShearStrength = false;
                m.MaxNegPWPUnsaturatedShearStrength = 0.0;
                // This follows the use flag set just above, so it ends up false.
                m.EnableMaxNegPWPUnsaturatedShearStrength = m.UseMaxNegPWPUnsaturatedShearStrength;
                m.UseCutOff = false;
                m.CutOff = 0;
                m.EnableCutOff = false;
                m.Alpha = 0;
                m.AirEntrySuction = 0;
                m.CriticalSuction = 0;
                m.MaterialParameter = 0;
                m.TabularValue = SingleEffectiveStressTabularDataType.SUCTION;

                mat.StrengthType = MaterialStrengthType.MOHR_COULOMB;
                mat.Strengths[MaterialStrengthType.MOHR_COULOMB] = m;
            } else if (joint.SlipCriterionType == JointSlipCriterionType.BARTON_BANDIS) {
                BartonBandisSlipCriterion c = joint.slipCriterion as BartonBandisSlipCriterion;
                BartonBandisStrength m = new BartonBandisStrength(mat);
                m.IsPlastic = true;
                m.PhiR = c.residFric;
                m.JRC = c.JRC;
                m.JCS = c.JCS;
                m.DilationAngle = c.DilationAngle;
                m.ResidualStrength = c.residStrength;
                m.UseSSR = UseSSR;

                mat.StrengthType = MaterialStrengthType.BARTON_BANDIS;
                mat.Strengths[MaterialStrengthType.BARTON_BANDIS] = m;
            } else {
                // Any slip criterion type other than Mohr-Coulomb or Barton-Bandis is handled as
                // hyperbolic.
                HyperbolicSimpleSlipCriterion c = joint.slipCriterion as HyperbolicSimpleSlipCriterion;
                HyperbolicStrength m = new HyperbolicStrength(mat);
                m.IsPlastic = true;
                m.Cohesion = c.peakAdhesion;
                m.FrictionAngle = c.peakFric;
                m.DilationRatio = c.dilationRatio;
                m.CohesionResidual = c.residAdhesion;
                m.FrictionAngleResidual = c.residFric;
                m.UseSSR = UseSSR;

                mat.StrengthType = MaterialStrengthType.HYPERBOLIC;
                mat.Strengths[MaterialStrengthType.HYPERBOLIC] = m;
            }
            // Whether stage factors apply comes from the joint itself, not from the main material.
            mat.ApplyStageFactors = joint.UseStageFactors;
            // Stages are visited in order. Factors for all three criteria are copied whichever
            // criterion the joint uses, and the single joint dilation factor fills both the
            // Mohr-Coulomb and the Barton-Bandis dilation entries.
            foreach (var stageVal in joint.StageFactors.OrderedStageValues()) {
                MaterialJointStageFactors factor = stageVal.Value;
                MaterialStageFactors mark = new MaterialStageFactors(new PhreaticCondition());
                mark.MohrCoulomb_Cohesion = factor.MohrCoulomb_CohesionPeak;
                mark.MohrCoulomb_FrictionAngle = factor.MohrCoulomb_FrictionAnglePeak;
                mark.MohrCoulomb_TensileStrength = factor.MohrCoulomb_TensileStrength;
                mark.MohrCoulomb_CohesionResidual = factor.MohrCoulomb_CohesionResidual;
                mark.MohrCoulomb_FrictionAngleResidual = factor.MohrCoulomb_FrictionAngleResidual;
                mark.MohrCoulomb_TensileStrengthResidual = factor.MohrCoulomb_TensileStrengthResidual;
                mark.MohrCoulomb_DilationAngle = factor.DilationAngle;
                mark.BartonBandis_FrictionAngle = factor.BartonBandis_FrictionAngle;
                mark.BartonBandis_JCS = factor.BartonBandis_JCS;
                mark.BartonBandis_JRC = factor.BartonBandis_JRC;
                mark.BartonBandis_DilationAngle = factor.DilationAngle;
                mark.Hyperbolic_AdhesionPeak = factor.SimpleHyperbolic_AdhesionPeak;
                mark.Hyperbolic_AdhesionResidual = factor.SimpleHyperbolic_AdhesionResidual;
                mark.Hyperbolic_FrictionAnglePeak = factor.SimpleHyperbolic_FrictionAnglePeak;
                mark.Hyperbolic_FrictionAngleResidual = factor.SimpleHyperbolic_FrictionAngleResidual;
                mark.Hyperbolic_DilationRatio = factor.SimpleHyperbolic_DilationRatio;
                mark.Stage = stageVal.Key;
                // Each stage key is added once, so the joint material gets one factor set per
                // stage defined on the joint.
                mat.StageFactors.Add(stageVal.Key, mark);
            }
            return mat;
        }

    }

}
