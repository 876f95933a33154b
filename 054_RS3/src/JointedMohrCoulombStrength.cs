/*
 * Splits one jointed Mohr-Coulomb material into separate materials: an unjointed Mohr-Coulomb base
 * material plus one material per joint, each with its own slip model and stage factors.
 * ConstructJoints drives the split: it calls GetBaseMaterial once and GetJointMaterial for each
 * joint. It also records the base ID and a list of anisotropic points that tie each joint material
 * to its dip and dip direction. The rest keeps the jointed material editable through its property
 * tree, cloning, conversion from an unjointed Mohr-Coulomb strength, and XML storage of the base
 * plasticity flag, which is separate from IsPlastic.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// The inherited peak, residual and unsaturated Mohr-Coulomb values describe the intact
    /// material between joints; they feed the base material, while each joint's strength comes from
    /// Joints instead.
    /// </summary>
    public class JointedMohrCoulombStrength : MohrCoulombStrength, IMultiYieldGeneralSurfaceStrength
    {
        /// <summary>
        /// Returns the base material at index 0 and joint i's material at index i + 1, so three
        /// joints give a list of four. Each call builds new MaterialData objects and replaces
        /// multiYieldGeneralSurfaceJoints and BaseMaterialID, so both always describe the latest
        /// list.
        /// </summary>
        public List<MaterialData> ConstructJoints(RS3Project proj)
        {
            //create base material and add that first to the returned list
            List<MaterialData> ret = new List<MaterialData>();
            MaterialData baseMat = GetBaseMaterial();
            ret.Add(baseMat);
            // Kept so the base material can be picked out of the returned list by its ID.
            BaseMaterialID = baseMat.ID;

            //create jointmats and add to return list
            multiYieldGeneralSurfaceJoints = new List<GeneralizedAnisotropicPoint>();
            // The loop runs to material.JointsCount while GetJointMaterial checks Joints.Length;
            // the count must not exceed that length, because an out-of-range index returns null
            // and jointMat.ID would then throw.
            for (int i = 0; i < material.JointsCount; i++)
            {
                MaterialData jointMat = GetJointMaterial(i);
                ret.Add(jointMat);

                //already set the already set direction
                PlanarDirection d = Joints[i].slipCriterion.GetSelectedJointOrientation();
                double dipdir = d.DipDirection;
                double dip = d.Dip;

                // Each point ties one joint material to its plane; A1, A2, B1 and B2 are always
                // zero, so only the material ID, dip and dip direction differ between joints.
                GeneralizedAnisotropicPoint anisoPoint = new GeneralizedAnisotropicPoint();
                anisoPoint.MaterialID = jointMat.ID;
                anisoPoint.A1 = 0;
                anisoPoint.A2 = 0;
                anisoPoint.B1 = 0;
                anisoPoint.B2 = 0;
                anisoPoint.SetDip(dip);
                anisoPoint.SetDipDirection(dipdir);
                multiYieldGeneralSurfaceJoints.Add(anisoPoint);
            }

            return ret;
        }

        public eAnisotropyDefinition anisotropyDefinition { get; private set; }
        public string BaseMaterialID { get; private set; }
        public List<GeneralizedAnisotropicPoint> multiYieldGeneralSurfaceJoints { get; private set; }
       
        /// <summary>
        /// IsJointed is set here and again in internal_clone and SetFromUnjointed, so each of these
        /// paths leaves the instance marked as jointed.
        /// </summary>
        public JointedMohrCoulombStrength(MaterialData m) : base(m)
        {
            IsJointed = true;
        }

        /// <summary>
        /// Always true, so whatever the base class gates on DisableBMParameters is switched off for
        /// every jointed material.
        /// </summary>
        protected override bool DisableBMParameters
        {
            get
            {
                return true;
            }
        }
      
        /// <summary>
        /// When proj is not an RS3Project the tree is returned with no nodes added. The residual
        /// group appears only for a plastic base whose stiffness is not Duncan-Chang hyperbolic,
        /// and UseSSR appears inside it only while strength reduction is on and CanSSR allows it.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project rs3proj = proj as RS3Project;
            var tree = new RFCPropertyTree(this);
            if (rs3proj != null)
            {
                tree.AddNodeToRoot("IsPlasticForBase");

                int hPeak = tree.AddNodeToRoot("Peak Strength");
                tree.AddNodeAsChild(hPeak, "Cohesion");
                tree.AddNodeAsChild(hPeak, "FrictionAngle");
                tree.AddNodeAsChild(hPeak, "TensileStrength");

                if (this.IsPlasticForBase && material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                {
                    int hResidual = tree.AddNodeToRoot("Residual Strength");
                    tree.AddNodeAsChild(hResidual, "CohesionResidual");
                    tree.AddNodeAsChild(hResidual, "FrictionAngleResidual");
                    tree.AddNodeAsChild(hResidual, "TensileStrengthResidual");
                    tree.AddNodeAsChild(hResidual, "DilationAngle");
                    if (rs3proj.SSRSetting.SRF_is_on && this.CanSSR())
                        tree.AddNodeAsChild(hResidual, "UseSSR");
                }

                if (rs3proj.GWSetting.Method != GWMethod.GW_STEADYSTATE || material.Hydraulic.Phreatic.Type != PhreaticCondition.WaterType.USER_DEFINED_VALUE)
                {
                    //Can't have a water table with PhreaticCondition.WaterType.USER_DEFINED_VALUE because it's calculated on the fly based
                    //on the values in the BGWpTable, which isn't available to users.  (PhreaticType.FROM_FILE and
                    //PhreaticType.SATURATED_CONDITIONS are also available.)  So only allow unsaturated behavior
                    //properties if there are other ways of obtaining saturation.
                    if (!IsJointed)
                    {
                        // Reached only when IsJointed is false; the constructor sets it true, so
                        // an instance left that way shows no unsaturated strength group here.
                        int h = tree.AddNodeToRoot("Unsaturated Strength");
                        tree.AddNodeAsChild(h, "UnsaturatedShearStrengthPhiB");
                        tree.AddNodeAsChild(h, "UnsaturatedShearStrengthAirEntry");
                    }
                }

                tree.AddNodeToRoot("Joints", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.PROPERTY_TABLE));
                // The unsaturated soil subtree is added whatever the groundwater settings are;
                // those checks above gate only the phi-b and air-entry pair.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }

        /// <summary>
        /// Builds a copy bound to m. Defaults are restored first with m's project units, then this
        /// instance's values overwrite them, so restoreDefaults must stay before the assignments;
        /// any field not assigned below keeps its default rather than this instance's value.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            JointedMohrCoulombStrength temp = new JointedMohrCoulombStrength(m);
            temp.restoreDefaults(m.StagedProject.GetUnits());
            temp.TensileStrengthValue = this.TensileStrengthValue;
            temp.FrictionAngleValue = this.FrictionAngleValue;
            temp.CohesionValue = this.CohesionValue;
            temp.IsJointed = true;           

            temp._dilationAngle = this._dilationAngle;
            temp.FrictionAngleResidualValue = FrictionAngleResidualValue;
            temp.CohesionResidualValue = CohesionResidualValue;
            temp.TensileStrengthResidualValue = TensileStrengthResidualValue;            
            temp.UnsaturatedShearStrengthPhiB = UnsaturatedShearStrengthPhiB;
            temp.UnsaturatedShearStrengthAirEntry = UnsaturatedShearStrengthAirEntry;                       
            temp.MCUnsaturatedBehavior = MCUnsaturatedBehavior;
            temp.UnsaturatedShearStrength = UnsaturatedShearStrength;
            temp.SingleEffectiveStress = SingleEffectiveStress;
            temp.UseMaxNegPWPUnsaturatedShearStrength = UseMaxNegPWPUnsaturatedShearStrength;
            temp.MaxNegPWPUnsaturatedShearStrength = MaxNegPWPUnsaturatedShearStrength;
            temp.EnableMaxNegPWPUnsaturatedShearStrength = EnableMaxNegPWPUnsaturatedShearStrength;
            temp.UseCutOff = UseCutOff;
            temp.CutOff = CutOff;
            temp.EnableCutOff = EnableCutOff;
            temp.Alpha = Alpha;
            temp.AirEntrySuction = AirEntrySuction;
            temp.CriticalSuction = CriticalSuction;
            temp.MaterialParameter = MaterialParameter;
            temp.TabularValue = TabularValue;
            // Copied through the field, so no change event fires for IsPlasticForBase on the new
            // instance.
            temp._isPlasticForBase = this._isPlasticForBase;
                          
            // The unsaturated soil settings are copied by calling clone on the object the new
            // instance already holds, instead of sharing this instance's reference.
            temp.UnsaturatedSoil.clone(UnsaturatedSoil);
            return temp;
        }

        /// <summary>
        /// Turns this instance into the jointed form of an existing unjointed Mohr-Coulomb
        /// strength. The source's IsPlastic becomes IsPlasticForBase because IsPlastic here is
        /// always true. Members not assigned below, such as Joints and UnsaturatedSoil, are left
        /// unchanged.
        /// </summary>
        public void SetFromUnjointed(MohrCoulombStrength m)
        {
            IsJointed = true;
            TensileStrengthValue = m.TensileStrengthValue;
            FrictionAngleValue = m.FrictionAngleValue;
            CohesionValue = m.CohesionValue;
            IsPlasticForBase = m.IsPlastic;
            _dilationAngle = m.DilationAngle;
            FrictionAngleResidualValue = m.FrictionAngleResidualValue;
            CohesionResidualValue = m.CohesionResidualValue;
            TensileStrengthResidualValue = m.TensileStrengthResidualValue;            
            UnsaturatedShearStrengthPhiB = m.UnsaturatedShearStrengthPhiB;
            UnsaturatedShearStrengthAirEntry = m.UnsaturatedShearStrengthAirEntry;           
            MCUnsaturatedBehavior = m.MCUnsaturatedBehavior;
            UnsaturatedShearStrength = m.UnsaturatedShearStrength;
            SingleEffectiveStress = m.SingleEffectiveStress;
            UseMaxNegPWPUnsaturatedShearStrength = m.UseMaxNegPWPUnsaturatedShearStrength;
            MaxNegPWPUnsaturatedShearStrength = m.MaxNegPWPUnsaturatedShearStrength;
            EnableMaxNegPWPUnsaturatedShearStrength = m.EnableMaxNegPWPUnsaturatedShearStrength;
            UseCutOff = m.UseCutOff;
            CutOff = m.CutOff;
            EnableCutOff = m.EnableCutOff;
            Alpha = m.Alpha;
            AirEntrySuction = m.AirEntrySuction;
            CriticalSuction = m.CriticalSuction;
            MaterialParameter = m.MaterialParameter;
            TabularValue = m.TabularValue;
        }

        int _baseMatID;
        /// <summary>
        /// An integer ID kept apart from the string BaseMaterialID that ConstructJoints sets; the
        /// setter raises a change event with old and new values only when the value differs.
        /// </summary>
        public int BaseMatID
        {
            get
            {
                return _baseMatID;
            }
            set
            {
                if (_baseMatID != value)
                {
                    int oldBaseMatID = _baseMatID;
                    _baseMatID = value;
                    RaisePropertyChanged("BaseMatID", oldBaseMatID, value);
                }
            }
        }

        /// <summary>
        /// Fixed at true for the jointed material as a whole; whether the base material yields is
        /// chosen by IsPlasticForBase.
        /// </summary>
        public override bool IsPlastic
        {
            get
            {
                return true;
            }
        }

        public bool IsImplicitSSRMaterial { get; set; }

        bool _isPlasticForBase;
        /// <summary>
        /// Chosen through an eIsPlasticMaterial combo. buildTree shows the residual group only when
        /// this is true, and GetBaseMaterial passes it on as the base strength's IsPlastic. The
        /// setter raises a change event only on an actual change.
        /// </summary>
        [DisplayProperty("Material Type", "IsPlasticForBase")]
        [ComboProperty(typeof(eIsPlasticMaterial))]
        [ResettingProperty]
        public virtual bool IsPlasticForBase
        {
            get
            {
                return _isPlasticForBase;
            }
            set
            {
                if (_isPlasticForBase != value)
                {
                    bool oldVal = _isPlasticForBase;
                    _isPlasticForBase = value;
                    this.RaisePropertyChanged("IsPlasticForBase", oldVal, value);
                }
            }
        }
       
        /// <summary>
        /// Writes the inherited Mohr-Coulomb items first, then IsPlasticForBase, the only extra
        /// item this class adds; fromXML reads it back under the same key.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("IsPlasticForBase", _isPlasticForBase);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Reads into the field directly, so loading raises no property-changed event; the key
            // must match the one written in toXML.
            _isPlasticForBase = xStrength.Item("IsPlasticForBase", this._isPlasticForBase);
        }

        /// <summary>
        /// Builds the unjointed base material from a full property copy of this material, switched
        /// to Mohr-Coulomb and given a new Mohr-Coulomb strength filled from this instance's
        /// values. A material named Rock yields Rock_BaseMat.
        /// </summary>
        public MaterialData GetBaseMaterial()
        {
            MaterialData baseMat = new MaterialData(base.material.StagedProject);
            // Copying everything first means any property not overridden below keeps the jointed
            // material's value.
            baseMat.copyProperties(base.material); //copy everything
            baseMat.StrengthType = MaterialStrengthType.MOHR_COULOMB;
            MohrCoulombStrength baseMohrStrength = new MohrCoulombStrength(base.material);
            baseMohrStrength.IsPlastic = IsPlasticForBase;
            baseMohrStrength.TensileStrengthValue = TensileStrengthValue;
            baseMohrStrength.FrictionAngleValue = FrictionAngleValue;
            baseMohrStrength.CohesionValue = CohesionValue;
            baseMohrStrength.IsJointed = true;                       
            baseMohrStrength.DilationAngle = this._dilationAngle;
            baseMohrStrength.FrictionAngleResidualValue = FrictionAngleResidualValue;
            baseMohrStrength.CohesionResidualValue = CohesionResidualValue;
            baseMohrStrength.TensileStrengthResidualValue = TensileStrengthResidualValue;
            baseMohrStrength.UnsaturatedShearStrengthPhiB = UnsaturatedShearStrengthPhiB;
            baseMohrStrength.UnsaturatedShearStrengthAirEntry = UnsaturatedShearStrengthAirEntry;
            baseMohrStrength.MCUnsaturatedBehavior = MCUnsaturatedBehavior;
            baseMohrStrength.UnsaturatedShearStrength = UnsaturatedShearStrength;
            baseMohrStrength.SingleEffectiveStress = SingleEffectiveStress;
            baseMohrStrength.UseMaxNegPWPUnsaturatedShearStrength = UseMaxNegPWPUnsaturatedShearStrength;
            baseMohrStrength.MaxNegPWPUnsaturatedShearStrength = MaxNegPWPUnsaturatedShearStrength;
            baseMohrStrength.EnableMaxNegPWPUnsaturatedShearStrength = EnableMaxNegPWPUnsaturatedShearStrength;
            baseMohrStrength.UseCutOff = UseCutOff;
            baseMohrStrength.CutOff = CutOff;
            baseMohrStrength.EnableCutOff = EnableCutOff;
            baseMohrStrength.Alpha = Alpha;
            baseMohrStrength.AirEntrySuction = AirEntrySuction;
            baseMohrStrength.CriticalSuction = CriticalSuction;
            baseMohrStrength.MaterialParameter = MaterialParameter;
            baseMohrStrength.TabularValue = TabularValue;
            // Stored under MOHR_COULOMB to match the StrengthType set above.
            baseMat.Strengths[MaterialStrengthType.MOHR_COULOMB] = baseMohrStrength;
            baseMat.ApplyStageFactors = material.ApplyStageFactors;
            baseMat.StageFactors = material.StageFactors;
            baseMat.Name = material.Name + "_BaseMat";
            // Every joint material also takes UseSSR from this instance, so the base and all joint
            // materials share one strength-reduction flag.
            baseMat.UseSSR = UseSSR;
            return baseMat;
        }

        /// <summary>
        /// Builds a standalone material for one joint, or returns null for an index outside Joints.
        /// The strength model follows SlipCriterionType: Mohr-Coulomb, Barton-Bandis, or, for any
        /// other type, the simple hyperbolic model. Joint 2 of a material named Rock becomes
        /// Rock_JointMat_2.
        /// </summary>
        public MaterialData GetJointMaterial(int jointIndex)
        {
            if (jointIndex < 0 || jointIndex >= Joints.Length)
            {
                return null;
            }

            MaterialJoint joint = Joints[jointIndex];
            MaterialData ret = new MaterialData(material.StagedProject);
            ret.Name = material.Name + "_JointMat_" + jointIndex;
            bool hasResidualStrengths = false;
            // Each branch casts slipCriterion with as and assumes it matches SlipCriterionType; a
            // mismatched object gives null, and the first field read then throws.
            if (joint.SlipCriterionType == JointSlipCriterionType.MOHR_COULOMB)
            {
                MohrCoulombSlipCriterion mohrSlipCriterion = joint.slipCriterion as MohrCoulombSlipCriterion;
                MohrCoulombStrength mohrStrength = new MohrCoulombStrength(ret);
                mohrStrength.IsPlastic = true;
                mohrStrength.CohesionValue = mohrSlipCriterion.peakCohe;
                mohrStrength.FrictionAngleValue = mohrSlipCriterion.peakFric;
                mohrStrength.DilationAngle = mohrSlipCriterion.DilationAngle;
                mohrStrength.TensileStrengthValue = mohrSlipCriterion.tensileStrength;
                // Without residual values the residual fields repeat the peak ones: with peakCohe
                // 10 and resid false, CohesionResidualValue is also 10, so there is no drop from
                // peak to residual.
                hasResidualStrengths = mohrSlipCriterion.resid;
                mohrStrength.CohesionResidualValue = mohrSlipCriterion.resid ? mohrSlipCriterion.residCohe : mohrSlipCriterion.peakCohe;
                mohrStrength.FrictionAngleResidualValue = mohrSlipCriterion.resid ? mohrSlipCriterion.residFric : mohrSlipCriterion.peakFric;
                mohrStrength.TensileStrengthResidualValue = mohrSlipCriterion.resid ? mohrSlipCriterion.residTensile : mohrSlipCriterion.tensileStrength;
                mohrStrength.UseSSR = UseSSR;
                // A joint material carries no unsaturated behaviour; every unsaturated setting is
                // reset to none, zero, false or the fixed type choices below rather than copied
                // from this instance.
                mohrStrength.UnsaturatedShearStrengthPhiB = 0.0;
                mohrStrength.UnsaturatedShearStrengthAirEntry = 0.0;
                mohrStrength.MCUnsaturatedBehavior = MohrCoulombStrength.MCUnsaturatedBehaviorType.NONE;
                mohrStrength.UnsaturatedShearStrength = MohrCoulombStrength.UnsaturatedShearStrengthType.FREDLUND;
                mohrStrength.SingleEffectiveStress = SingleEffectiveStressType.BISHOP;
                mohrStrength.UseMaxNegPWPUnsaturatedShearStrength = false;
                mohrStrength.MaxNegPWPUnsaturatedShearStrength = 0.0;
                mohrStrength.EnableMaxNegPWPUnsaturatedShearStrength = mohrStrength.UseMaxNegPWPUnsaturatedShearStrength;
                mohrStrength.UseCutOff = false;
                mohrStrength.CutOff = 0.0;
                mohrStrength.EnableCutOff = false;
                mohrStrength.Alpha = 0.0;
                mohrStrength.AirEntrySuction = 0.0;
                mohrStrength.CriticalSuction = 0.0;
                mohrStrength.MaterialParameter = 0.0;
                mohrStrength.TabularValue = SingleEffectiveStressTabularDataType.SUCTION;

                ret.StrengthType = MaterialStrengthType.MOHR_COULOMB;
                ret.Strengths[MaterialStrengthType.MOHR_COULOMB] = mohrStrength;
            }
            else if (joint.SlipCriterionType == JointSlipCriterionType.BARTON_BANDIS)
            {
                BartonBandisSlipCriterion bbSlipCriterion = joint.slipCriterion as BartonBandisSlipCriterion;
                BartonBandisStrength bbStrength = new BartonBandisStrength(ret);
                bbStrength.IsPlastic = true;
                // Barton-Bandis takes its friction from the criterion's residual friction and has
                // no resid flag, so hasResidualStrengths stays false for these joints.
                bbStrength.PhiR = bbSlipCriterion.residFric;
                bbStrength.JRC = bbSlipCriterion.JRC;
                bbStrength.JCS = bbSlipCriterion.JCS;
                bbStrength.DilationAngle = bbSlipCriterion.DilationAngle;
                bbStrength.ResidualStrength = bbSlipCriterion.residStrength;
                bbStrength.UseSSR = UseSSR;
                ret.StrengthType = MaterialStrengthType.BARTON_BANDIS;
                ret.Strengths[MaterialStrengthType.BARTON_BANDIS] = bbStrength;
            }
            else
            {
                // Reached for every slip type other than Mohr-Coulomb and Barton-Bandis;
                // hasResidualStrengths stays false here too.
                HyperbolicSimpleSlipCriterion hSlipCriterion = joint.slipCriterion as HyperbolicSimpleSlipCriterion;
                HyperbolicStrength hStrength = new HyperbolicStrength(ret);
                hStrength.IsPlastic = true;
                hStrength.Cohesion = hSlipCriterion.peakAdhesion;
                hStrength.FrictionAngle = hSlipCriterion.peakFric;
                hStrength.DilationRatio = hSlipCriterion.dilationRatio;
                hStrength.CohesionResidual = hSlipCriterion.residAdhesion;
                hStrength.FrictionAngleResidual = hSlipCriterion.residFric;
                hStrength.UseSSR = UseSSR;
                ret.StrengthType = MaterialStrengthType.HYPERBOLIC;
                ret.Strengths[MaterialStrengthType.HYPERBOLIC] = hStrength;
            }

            // Stage factors come from the joint, not from the jointed material; each stage, in
            // order, gets a new MaterialStageFactors filled for all three slip models, whichever
            // one the joint uses.
            ret.ApplyStageFactors = joint.UseStageFactors;
            foreach (KeyValuePair<Stage, MaterialJointStageFactors> kv in joint.StageFactors.OrderedStageValues())
            {
                MaterialJointStageFactors stageFactors = kv.Value;
                MaterialStageFactors jointMatStageFactors = new MaterialStageFactors(new PhreaticCondition());
                jointMatStageFactors.MohrCoulomb_Cohesion = stageFactors.MohrCoulomb_CohesionPeak;
                jointMatStageFactors.MohrCoulomb_FrictionAngle = stageFactors.MohrCoulomb_FrictionAnglePeak;
                jointMatStageFactors.MohrCoulomb_TensileStrength = stageFactors.MohrCoulomb_TensileStrength;
                // hasResidualStrengths is true only for a Mohr-Coulomb joint with resid set, so
                // all other joints reuse the peak factors in the residual slots, just as their
                // residual strengths fell back to peak.
                jointMatStageFactors.MohrCoulomb_CohesionResidual = hasResidualStrengths ? stageFactors.MohrCoulomb_CohesionResidual : stageFactors.MohrCoulomb_CohesionPeak;
                jointMatStageFactors.MohrCoulomb_FrictionAngleResidual = hasResidualStrengths ? stageFactors.MohrCoulomb_FrictionAngleResidual : stageFactors.MohrCoulomb_FrictionAnglePeak;
                jointMatStageFactors.MohrCoulomb_TensileStrengthResidual = hasResidualStrengths ? stageFactors.MohrCoulomb_TensileStrengthResidual : stageFactors.MohrCoulomb_TensileStrength;
                // The joint's single DilationAngle factor feeds both the Mohr-Coulomb and the
                // Barton-Bandis dilation slots.
                jointMatStageFactors.MohrCoulomb_DilationAngle = stageFactors.DilationAngle;
                jointMatStageFactors.BartonBandis_FrictionAngle = stageFactors.BartonBandis_FrictionAngle;
                jointMatStageFactors.BartonBandis_JCS = stageFactors.BartonBandis_JCS;
                jointMatStageFactors.BartonBandis_JRC = stageFactors.BartonBandis_JRC;
                jointMatStageFactors.BartonBandis_DilationAngle = stageFactors.DilationAngle;
                jointMatStageFactors.Hyperbolic_AdhesionPeak = stageFactors.SimpleHyperbolic_AdhesionPeak;
                jointMatStageFactors.Hyperbolic_AdhesionResidual = stageFactors.SimpleHyperbolic_AdhesionResidual;
                jointMatStageFactors.Hyperbolic_FrictionAnglePeak = stageFactors.SimpleHyperbolic_FrictionAnglePeak;
                jointMatStageFactors.Hyperbolic_FrictionAngleResidual = stageFactors.SimpleHyperbolic_FrictionAngleResidual;
                jointMatStageFactors.Hyperbolic_DilationRatio = stageFactors.SimpleHyperbolic_DilationRatio;
                // The stage is stored on the factors as well as passed as the key to Add.
                jointMatStageFactors.Stage = kv.Key;
                ret.StageFactors.Add(kv.Key, jointMatStageFactors);
            }

            return ret;
        }
    }
}
