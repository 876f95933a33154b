/*
 * Holds a linear anisotropic strength model with two parameter sets: set 1 (cohesion, friction,
 * dilation and residuals) for a joint direction and set 2 for the base material, plus an optional
 * tensile limit that both sets share. ConstructJoints turns this state into two Mohr-Coulomb
 * MaterialData objects and one oriented GeneralizedAnisotropicPoint that ties the joint material
 * to the selected plane or surface. BaseMaterialID, anisotropyDefinition and
 * multiYieldGeneralSurfaceJoints hold values only after ConstructJoints has run. GetJointMaterial
 * and GetBaseMaterial copy set 1 and set 2 into the Mohr-Coulomb objects. Persistence, unit
 * conversion and cloning all walk the same backing fields, and buildTree uses UseTensile,
 * IsPlastic and the anisotropy definition to pick which of them the property editor shows.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace RS3
{
    /// <summary>
    /// The joint list and base material ID this class exposes through
    /// IMultiYieldGeneralSurfaceStrength are filled only by ConstructJoints.
    /// </summary>
    public class AnisotropicLinearStrength : AnisotropicLinearBase, IMultiYieldGeneralSurfaceStrength
    {
        /// <summary>
        /// When false, both generated Mohr-Coulomb objects get double.MaxValue as their tensile
        /// strengths, and buildTree hides the tensile nodes.
        /// </summary>
        private bool _useTensile;
        /// <summary>
        /// Set-1 fields (suffix 1) feed GetJointMaterial and set-2 fields (suffix 2) feed
        /// GetBaseMaterial. The two sets never mix.
        /// </summary>
        private double _cohesion1;
        private double _cohesion2;
        private double _frictionAngle1;
        private double _frictionAngle2;
        /// <summary>
        /// Tensile limit shared by both sets. It takes effect only while _useTensile is true.
        /// </summary>
        private double _peakTensileStrength;
        private double _cohesion1Residual;                // Units: cp
        private double _cohesion2Residual;                // Units: cp
        private double _frictionAngle1Residual;           // Units: angle
        private double _frictionAngle2Residual;           // Units: angle
        private double _dilationAngle1;               // Units: angle
        private double _dilationAngle2;               // Units: angle
        /// <summary>
        /// Residual tensile limit shared by both sets. XML stores it under the key
        /// PeakTensileStrengthResidual rather than under its property name.
        /// </summary>
        private double _tensileStrengthResidual;

        /// <summary>
        /// Builds the list [base material, joint material] in that order and records the joint
        /// orientation as a side effect. Each call creates new MaterialData objects with new IDs,
        /// so BaseMaterialID and the joint entry always point at the latest pair.
        /// </summary>
        public List<MaterialData> ConstructJoints(RS3Project proj)
        {
            // Maps the surface enum onto the anisotropy enum. If AnisotropyDefinition has some
            // other value, anisotropyDefinition keeps whatever it held before.
            if (AnisotropyDefinition == eSurfaceDefinition.PLANE_DEFINITION)
            {
                anisotropyDefinition = eAnisotropyDefinition.DIP_DIPDIR;
            }
            else if(AnisotropyDefinition == eSurfaceDefinition.SURFACE)
            {
                anisotropyDefinition = eAnisotropyDefinition.SURFACE;
            }

            List<MaterialData> materials = new List<MaterialData>();
            // Only the base material copies the owning material's properties. Its strength slot is
            // then replaced by the set-2 Mohr-Coulomb object, so the copied strength settings do
            // not survive.
            MaterialData baseMaterial = MaterialData.getBaseMaterialForAnisotropicStrength(proj);
            baseMaterial.copyProperties(material);
            baseMaterial.StrengthType = MaterialStrengthType.MOHR_COULOMB;
            baseMaterial.Strengths[MaterialStrengthType.MOHR_COULOMB] = GetBaseMaterial();
            baseMaterial.UseSSR = UseSSR;
            // Lets callers find the base material among the returned materials without depending
            // on list order.
            BaseMaterialID = baseMaterial.ID;
            materials.Add(baseMaterial);

            // The joint material does not copy the owning material's properties. It carries only
            // the set-1 strength and the UseSSR flag.
            MaterialData jointMaterial = MaterialData.getBaseMaterialForAnisotropicStrength(proj);
            jointMaterial.StrengthType = MaterialStrengthType.MOHR_COULOMB;
            jointMaterial.Strengths[MaterialStrengthType.MOHR_COULOMB] = GetJointMaterial();
            jointMaterial.UseSSR = UseSSR;
            materials.Add(jointMaterial);

            // Replaced on every call, so repeated calls never pile up entries. The list always
            // holds exactly one point after this method.
            multiYieldGeneralSurfaceJoints = new List<GeneralizedAnisotropicPoint>();
            // The orientation always comes from PlaneDefinition, even when AnisotropyDefinition is
            // SURFACE.
            Vector3D normal = PlaneDefinition.getNormal();
            Vector2D values = new LinearDirection { Vector = normal }.toTrendPlunge();
            // toTrendPlunge gives radians, which are converted to degrees here. For example,
            // values.X = π/2 gives a trend of 90.
            double trend = values.X * (180 / Math.PI);
            // The plunge is shifted by 90 degrees before it is used as the dip. For example,
            // values.Y = -π/3 gives -60 + 90 = 30.
            double plunge = (values.Y * (180 / Math.PI)) + 90.0;

            GeneralizedAnisotropicPoint surface = new GeneralizedAnisotropicPoint();
            surface.SurfaceID = SelectedSurfID;
            surface.MaterialID = jointMaterial.ID;
            surface.A1 = A1Parameter;
            surface.A2 = A2Parameter;
            surface.B1 = B1Parameter;
            surface.B2 = B2Parameter;
            // The shifted plunge becomes the dip and the trend becomes the dip direction of the
            // joint point.
            surface.SetDip(plunge);
            surface.SetDipDirection(trend);
            multiYieldGeneralSurfaceJoints.Add(surface);

            return materials;
        }

        /// <summary>
        /// LaTeX for the set-1 peak shear line, used for display. The set-2 relation has the same
        /// form but is not shown.
        /// </summary>
        public override string Formula
        {
            get { return "\\tau_{1} = c_{1} + \\sigma'_{n}\\tan\\left({\\phi_{1}}\\right)"; }
        }

        /// <summary>
        /// Builds a plastic Mohr-Coulomb strength from the set-2 values for the base material.
        /// Every unsaturated and cutoff option is reset to a fixed, disabled state, so no user
        /// setting on the owning material reaches the solver through this object.
        /// </summary>
        public MaterialStrength GetBaseMaterial()
        {
            MohrCoulombStrength strength = new MohrCoulombStrength(material);
            strength.IsPlastic = true;
            strength.CohesionValue = Cohesion2;
            strength.FrictionAngleValue = FrictionAngle2;
            strength.DilationAngle = DilationAngle2;

            
            // double.MaxValue stands in for an unlimited tensile strength when tension is switched
            // off. The residual value at the next assignment follows the same rule.
            strength.TensileStrengthValue = UseTensile ? PeakTensileStrength : double.MaxValue;
            strength.CohesionResidualValue = Cohesion2Residual;
            strength.FrictionAngleResidualValue = FrictionAngle2Residual;
            strength.TensileStrengthResidualValue = UseTensile ? TensileStrengthResidual : double.MaxValue;

            strength.UseSSR = UseSSR;

            // Zeroes the unsaturated and suction-related inputs and turns off MC unsaturated
            // behaviour. The Fredlund and Bishop choices are recorded but take effect only if that
            // behaviour is enabled.
            strength.UnsaturatedShearStrengthPhiB = 0;
            strength.UnsaturatedShearStrengthAirEntry = 0;
            strength.MCUnsaturatedBehavior = MohrCoulombStrength.MCUnsaturatedBehaviorType.NONE;
            strength.UnsaturatedShearStrength = MohrCoulombStrength.UnsaturatedShearStrengthType.FREDLUND;
            strength.SingleEffectiveStress = SingleEffectiveStressType.BISHOP;
            strength.UseMaxNegPWPUnsaturatedShearStrength = false;
            strength.MaxNegPWPUnsaturatedShearStrength = 0;
            // Mirrors the Use flag set just above, so this enable flag is also false.
            strength.EnableMaxNegPWPUnsaturatedShearStrength = strength.UseMaxNegPWPUnsaturatedShearStrength;
            strength.UseCutOff = false;
            strength.CutOff = 0;
            strength.EnableCutOff = false;
            strength.Alpha = 0;
            strength.AirEntrySuction = 0;
            strength.CriticalSuction = 0;
            strength.MaterialParameter = 0;
            strength.TabularValue = SingleEffectiveStressTabularDataType.SUCTION;

            return strength;
        }

        /// <summary>
        /// Mirror of GetBaseMaterial that uses the set-1 values. Any change to the shared defaults
        /// here must be repeated there to keep the two materials consistent.
        /// </summary>
        public MaterialStrength GetJointMaterial()
        {
            MohrCoulombStrength strength = new MohrCoulombStrength(material);
            strength.IsPlastic = true;
            strength.CohesionValue = Cohesion1;
            strength.FrictionAngleValue = FrictionAngle1;
            strength.DilationAngle = DilationAngle1;
            strength.TensileStrengthValue = UseTensile ? PeakTensileStrength : double.MaxValue;
            strength.CohesionResidualValue = Cohesion1Residual;                
            strength.FrictionAngleResidualValue = FrictionAngle1Residual;      
            strength.TensileStrengthResidualValue = UseTensile ? TensileStrengthResidual : double.MaxValue;

            strength.UseSSR = UseSSR;
            
            strength.UnsaturatedShearStrengthPhiB = 0;
            strength.UnsaturatedShearStrengthAirEntry = 0;
            strength.MCUnsaturatedBehavior = MohrCoulombStrength.MCUnsaturatedBehaviorType.NONE;
            strength.UnsaturatedShearStrength = MohrCoulombStrength.UnsaturatedShearStrengthType.FREDLUND;
            strength.SingleEffectiveStress = SingleEffectiveStressType.BISHOP;
            strength.UseMaxNegPWPUnsaturatedShearStrength = false;
            strength.MaxNegPWPUnsaturatedShearStrength = 0;
            strength.EnableMaxNegPWPUnsaturatedShearStrength = strength.UseMaxNegPWPUnsaturatedShearStrength;
            strength.UseCutOff = false;
            strength.CutOff = 0;
            strength.EnableCutOff = false;
            strength.Alpha = 0;
            strength.AirEntrySuction = 0;
            strength.CriticalSuction = 0;
            strength.MaterialParameter = 0;
            strength.TabularValue = SingleEffectiveStressTabularDataType.SUCTION;

            return strength;
        }

        public AnisotropicLinearStrength(MaterialData m) : base(m) { }

        /// <summary>
        /// Written only by ConstructJoints from AnisotropyDefinition, so it can lag behind
        /// AnisotropyDefinition until the next call.
        /// </summary>
        public eAnisotropyDefinition anisotropyDefinition { get; private set; }
        /// <summary>
        /// ID of the base material from the last ConstructJoints call. It is null before any call.
        /// </summary>
        public string BaseMaterialID { get; private set; }
        public bool IsImplicitSSRMaterial { get; set; }

        /// <summary>
        /// Null until ConstructJoints runs. After that it holds a single point that links the joint
        /// material ID to the selected surface and orientation.
        /// </summary>
        public List<GeneralizedAnisotropicPoint> multiYieldGeneralSurfaceJoints { get; private set; }

        /// <summary>
        /// Runs the base reset first, then sets pressures through units.convert_pressure so they
        /// match the project's unit system, while angles are fixed in degrees. The residual values
        /// equal the peak values, tension is off, and only set 1 gets a non-zero dilation (35
        /// against 0).
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);

            UseTensile = false;
            Cohesion1 = units.convert_pressure(0.0105, 1);
            Cohesion2 = units.convert_pressure(0.0105, 1);
            FrictionAngle1 = 35;
            FrictionAngle2 = 35;
            PeakTensileStrength = units.convert_pressure(0, 1);
            Cohesion1Residual = units.convert_pressure(0.0105, 1);
            Cohesion2Residual = units.convert_pressure(0.0105, 1);
            FrictionAngle1Residual = 35;
            FrictionAngle2Residual = 35;
            DilationAngle1 = 35;
            DilationAngle2 = 0;
            TensileStrengthResidual = units.convert_pressure(0, 1);
        }

        /// <summary>
        /// Copies through the public setters, so change events fire on the new instance, not on
        /// this one. PlaneDefinition is cloned so the two objects do not share one plane.
        /// UnsaturatedSoil is copied into the new instance's own object instead of being shared.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            var strength = new AnisotropicLinearStrength(m);
            strength.A1Parameter = A1Parameter;
            strength.B1Parameter = B1Parameter;
            strength.UseTensile = UseTensile;
            strength.Cohesion1 = Cohesion1;
            strength.Cohesion2 = Cohesion2;
            strength.FrictionAngle1 = FrictionAngle1;
            strength.FrictionAngle2 = FrictionAngle2;
            strength.PeakTensileStrength = PeakTensileStrength;
            strength.Cohesion1Residual = Cohesion1Residual;
            strength.Cohesion2Residual = Cohesion2Residual;
            strength.FrictionAngle1Residual = FrictionAngle1Residual;
            strength.FrictionAngle2Residual = FrictionAngle2Residual;
            strength.DilationAngle1 = DilationAngle1;
            strength.DilationAngle2 = DilationAngle2;
            strength.TensileStrengthResidual = TensileStrengthResidual;
            strength.AnisotropyDefinition = AnisotropyDefinition;
            strength.PlaneDefinition = PlaneDefinition.Clone();
            strength.SelectedSurfID = SelectedSurfID;
            strength.UnsaturatedSoil.clone(UnsaturatedSoil);
            
            return strength;
        }

        /// <summary>
        /// Writes after the base class and reads the backing fields directly. Each key here must
        /// match its counterpart in fromXML exactly, or the value silently goes back to the field's
        /// existing value on load.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {

            base.toXML(xStrength, xDoc);

            xStrength.Item("UseTensile", _useTensile);

            xStrength.Item("Cohesion1", _cohesion1);
            xStrength.Item("Cohesion2", _cohesion2);
            xStrength.Item("FrictionAngle1", _frictionAngle1);
            xStrength.Item("FrictionAngle2", _frictionAngle2);
            xStrength.Item("PeakTensileStrength", _peakTensileStrength);

            xStrength.Item("Cohesion1Residual", _cohesion1Residual);
            xStrength.Item("Cohesion2Residual", _cohesion2Residual);
            xStrength.Item("FrictionAngle1Residual", _frictionAngle1Residual);
            xStrength.Item("FrictionAngle2Residual", _frictionAngle2Residual);
            xStrength.Item("DilationAngle1", _dilationAngle1);
            xStrength.Item("DilationAngle2", _dilationAngle2);
            // Note the key: the residual tensile value is saved as PeakTensileStrengthResidual.
            xStrength.Item("PeakTensileStrengthResidual",_tensileStrengthResidual);

            return xStrength;
        }

        /// <summary>
        /// Assigns the backing fields directly, so loading raises no property-change events. Each
        /// read passes the field's current value as its second argument.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);

            _useTensile = xStrength.Item("UseTensile", _useTensile);

            _cohesion1 = xStrength.Item("Cohesion1", _cohesion1);
            _cohesion2 = xStrength.Item("Cohesion2", _cohesion2);
            _frictionAngle1 = xStrength.Item("FrictionAngle1", _frictionAngle1);
            _frictionAngle2 = xStrength.Item("FrictionAngle2", _frictionAngle2);
            _peakTensileStrength = xStrength.Item("PeakTensileStrength", _peakTensileStrength);
            _cohesion1Residual = xStrength.Item("Cohesion1Residual", _cohesion1Residual);
            _cohesion2Residual = xStrength.Item("Cohesion2Residual", _cohesion2Residual);
            _frictionAngle1Residual = xStrength.Item("FrictionAngle1Residual", _frictionAngle1Residual);
            _frictionAngle2Residual = xStrength.Item("FrictionAngle2Residual", _frictionAngle2Residual);
            _dilationAngle1 = xStrength.Item("DilationAngle1", _dilationAngle1);
            _dilationAngle2 = xStrength.Item("DilationAngle2", _dilationAngle2);
            _tensileStrengthResidual = xStrength.Item("PeakTensileStrengthResidual", _tensileStrengthResidual);
        }

        /// <summary>
        /// Converts every stored pressure and angle from oldUnit to newUnit, passing 3 as the last
        /// argument each time. The fields are written directly, so no change events fire.
        /// UseTensile has no unit and is left unchanged.
        /// </summary>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            _cohesion1 = LORRAVIA.Units.SpecialConversions(_cohesion1, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _cohesion2 = LORRAVIA.Units.SpecialConversions(_cohesion2, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _frictionAngle1 = LORRAVIA.Units.SpecialConversions(_frictionAngle1, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _frictionAngle2 = LORRAVIA.Units.SpecialConversions(_frictionAngle2, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _peakTensileStrength = LORRAVIA.Units.SpecialConversions(_peakTensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _cohesion1Residual = LORRAVIA.Units.SpecialConversions(_cohesion1Residual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _cohesion2Residual = LORRAVIA.Units.SpecialConversions(_cohesion2Residual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _frictionAngle1Residual = LORRAVIA.Units.SpecialConversions(_frictionAngle1Residual, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _frictionAngle2Residual = LORRAVIA.Units.SpecialConversions(_frictionAngle2Residual, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _dilationAngle1 = LORRAVIA.Units.SpecialConversions(_dilationAngle1, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _dilationAngle2 = LORRAVIA.Units.SpecialConversions(_dilationAngle2, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _tensileStrengthResidual = LORRAVIA.Units.SpecialConversions(_tensileStrengthResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        #region PROPERTIES
        /// <summary>
        /// Every property below follows the same setter pattern: it stores the value and raises
        /// RaisePropertyChanged with the old and new values only when the value actually changes,
        /// so assigning an equal value is silent.
        /// </summary>
        [DisplayProperty("Use Tensile Strength", "UseTensile")]
        [ResettingProperty]
        public bool UseTensile
        {
            get { return _useTensile; }
            set
            {
                if (_useTensile != value)
                {
                    var oldValue = _useTensile;
                    _useTensile = value;
                    RaisePropertyChanged("UseTensile", oldValue, value);
                }
            }
        }

        /// <summary>
        /// The setter does not check the "[0,inf)" range. That range is attribute metadata on the
        /// property.
        /// </summary>
        [DisplayProperty("Cohesion 1", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion1")]
        public double Cohesion1
        {
            get
            {
                return _cohesion1;
            }
            set
            {
                if (_cohesion1 != value)
                {
                    var oldValue = _cohesion1;
                    _cohesion1 = value;
                    RaisePropertyChanged("Cohesion1", oldValue, value);
                }
            }
        }

        [DisplayProperty("Cohesion 2", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion2")]
        public double Cohesion2
        {
            get
            {
                return _cohesion2;
            }
            set
            {
                if (_cohesion2 != value)
                {
                    var oldValue = _cohesion2;
                    _cohesion2 = value;
                    RaisePropertyChanged("Cohesion2", oldValue, value);
                }
            }
        }

        [DisplayProperty("Friction Angle 1", "[0,90]", Unit.UnitType.ANGLE, "FrictionAngle1")]
        public double FrictionAngle1
        {
            get
            {
                return _frictionAngle1;
            }
            set
            {
                if (_frictionAngle1 != value)
                {
                    var oldValue = _frictionAngle1;
                    _frictionAngle1 = value;
                    RaisePropertyChanged("FrictionAngle1", oldValue, value);
                }
            }
        }

        [DisplayProperty("Friction Angle 2", "[0,90]", Unit.UnitType.ANGLE, "FrictionAngle2")]
        public double FrictionAngle2
        {
            get
            {
                return _frictionAngle2;
            }
            set
            {
                if (_frictionAngle2 != value)
                {
                    var oldValue = _frictionAngle2;
                    _frictionAngle2 = value;
                    RaisePropertyChanged("FrictionAngle2", oldValue, value);
                }
            }
        }

        /// <summary>
        /// buildTree lists this only while UseTensile is true. GetBaseMaterial and GetJointMaterial
        /// use it only then as well.
        /// </summary>
        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "PeakTensileStrength")]
        public double PeakTensileStrength
        {
            get
            {
                return _peakTensileStrength;
            }
            set
            {
                if (_peakTensileStrength != value)
                {
                    var oldValue = _peakTensileStrength;
                    _peakTensileStrength = value;
                    RaisePropertyChanged("PeakTensileStrength", oldValue, value);
                }
            }
        }

        [DisplayProperty("Residual Cohesion 1", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion1Residual")]
        public double Cohesion1Residual
        {
            get
            {
                return _cohesion1Residual;
            }
            set
            {
                if (_cohesion1Residual != value)
                {
                    var oldValue = _cohesion1Residual;
                    _cohesion1Residual = value;
                    RaisePropertyChanged("Cohesion1Residual", oldValue, value);
                }
            }
        }

        [DisplayProperty("Residual Cohesion 2", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion2Residual")]
        public double Cohesion2Residual
        {
            get
            {
                return _cohesion2Residual;
            }
            set
            {
                if (_cohesion2Residual != value)
                {
                    var oldValue = _cohesion2Residual;
                    _cohesion2Residual = value;
                    RaisePropertyChanged("Cohesion2Residual", oldValue, value);
                }
            }
        }

        /// <summary>
        /// The upper bound in the range string is the peak FrictionAngle1, which ties the residual
        /// friction angle to the peak value.
        /// </summary>
        [DisplayProperty("Residual Friction Angle 1", "[0,FrictionAngle1]", Unit.UnitType.ANGLE, "FrictionAngle1Residual")]
        public double FrictionAngle1Residual
        {
            get
            {
                return _frictionAngle1Residual;
            }
            set
            {
                if (_frictionAngle1Residual != value)
                {
                    var oldValue = _frictionAngle1Residual;
                    _frictionAngle1Residual = value;
                    RaisePropertyChanged("FrictionAngle1Residual", oldValue, value);
                }
            }
        }

        [DisplayProperty("Residual Friction Angle 2", "[0,FrictionAngle2]", Unit.UnitType.ANGLE, "FrictionAngle2Residual")]
        public double FrictionAngle2Residual
        {
            get
            {
                return _frictionAngle2Residual;
            }
            set
            {
                if (_frictionAngle2Residual != value)
                {
                    var oldValue = _frictionAngle2Residual;
                    _frictionAngle2Residual = value;
                    RaisePropertyChanged("FrictionAngle2Residual", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Bounded in the metadata by the residual friction angle of set 1, not by the peak angle.
        /// </summary>
        [DisplayProperty("Dilation Angle 1", "[0,FrictionAngle1Residual]", Unit.UnitType.ANGLE, "DilationAngle1")]
        public double DilationAngle1
        {
            get
            {
                return _dilationAngle1;
            }
            set
            {
                if (_dilationAngle1 != value)
                {
                    var oldValue = _dilationAngle1;
                    _dilationAngle1 = value;
                    RaisePropertyChanged("DilationAngle1", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Bounded in the metadata by FrictionAngle2Residual, which matches the set-1 pattern.
        /// </summary>
        [DisplayProperty("Dilation Angle 2", "[0,FrictionAngle2Residual]", Unit.UnitType.ANGLE, "DilationAngle2")]
        public double DilationAngle2
        {
            get
            {
                return _dilationAngle2;
            }
            set
            {
                if (_dilationAngle2 != value)
                {
                    var oldValue = _dilationAngle2;
                    _dilationAngle2 = value;
                    RaisePropertyChanged("DilationAngle2", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Shown only when both IsPlastic and UseTensile are true. It is persisted under the
        /// PeakTensileStrengthResidual key.
        /// </summary>
        [DisplayProperty("Residual Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrengthResidual")]
        public double TensileStrengthResidual
        {
            get
            {
                return _tensileStrengthResidual;
            }
            set
            {
                if (_tensileStrengthResidual != value)
                {
                    var oldValue = _tensileStrengthResidual;
                    _tensileStrengthResidual = value;
                    RaisePropertyChanged("TensileStrengthResidual", oldValue, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the editor tree from the current flags, so it has to be rebuilt after UseTensile,
        /// IsPlastic, AnisotropyDefinition or the SSR setting changes.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project project = proj as RS3Project;
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // If proj is not an RS3Project, the method returns an empty tree with no nodes.
            if (project != null)
            {
                tree.AddNodeToRoot("IsPlastic", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("A1Parameter", eRFCPropertyTreeFilters.NONE);
                // Only A1 and B1 are exposed here, although ConstructJoints also passes A2 and B2
                // to the joint point.
                tree.AddNodeToRoot("B1Parameter", eRFCPropertyTreeFilters.NONE);

                tree.AddNodeToRoot("UseTensile", eRFCPropertyTreeFilters.NONE);

                int peakStrength = tree.AddNodeToRoot("Peak Strength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakStrength, "Cohesion1", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakStrength, "Cohesion2", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakStrength, "FrictionAngle1", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakStrength, "FrictionAngle2", eRFCPropertyTreeFilters.NONE);
                // The peak tensile node appears only when tension is enabled.
                if (UseTensile)
                {
                    tree.AddNodeAsChild(peakStrength, "PeakTensileStrength", eRFCPropertyTreeFilters.NONE);
                }

                // The residual group, which also holds both dilation angles, appears only for
                // plastic behaviour.
                if (IsPlastic)
                {
                    int residualStrength = tree.AddNodeToRoot("Residual Strength", eRFCPropertyTreeFilters.NONE);

                    tree.AddNodeAsChild(residualStrength, "Cohesion1Residual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualStrength, "Cohesion2Residual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualStrength, "FrictionAngle1Residual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualStrength, "FrictionAngle2Residual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualStrength, "DilationAngle1", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualStrength, "DilationAngle2", eRFCPropertyTreeFilters.NONE);

                    if (UseTensile)
                    {
                        tree.AddNodeAsChild(residualStrength, "TensileStrengthResidual", eRFCPropertyTreeFilters.NONE);
                    }

                    // UseSSR is offered only when the project has strength reduction turned on and
                    // CanSSR allows it.
                    if (project.SSRSetting.SRF_is_on && CanSSR())
                    {
                        tree.AddNodeAsChild(residualStrength, "UseSSR", eRFCPropertyTreeFilters.NONE);
                    }
                }

                tree.AddNodeToRoot("AnisotropyDefinition", eRFCPropertyTreeFilters.NONE);
                // PLANE_DEFINITION shows the plane's own subtree. Any other value shows the
                // surface selection node instead.
                if (AnisotropyDefinition == eSurfaceDefinition.PLANE_DEFINITION)
                {
                    tree.AddSubTreeToRoot(PlaneDefinition.buildTree(proj));
                }
                else
                {
                    tree.AddNodeToRoot("AnisoSurfs", eRFCPropertyTreeFilters.NONE);
                }
                
                // The unsaturated soil subtree is always added last for RS3 projects. Note that
                // GetBaseMaterial and GetJointMaterial do not read its values.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }

            return tree;
        }
    }
}
