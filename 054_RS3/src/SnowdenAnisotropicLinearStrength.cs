/*
 * Describes a Snowden anisotropic linear strength built from two BeddingStrengthFunction
 * instances, one for bedding and one for the rock mass, together with the A1, A2, B1 and B2
 * parameters and a plane or surface definition inherited from AnisotropicLinearBase.
 * ConstructJoints turns this description into two MaterialData entries and one
 * GeneralizedAnisotropicPoint derived from the plane normal. Cloning, persistence, unit conversion
 * and the IsPlastic flag each handle the base class first and then both functions, so the two
 * functions stay in step with the owning strength. buildTree exposes the editable values only when
 * the project is an RS3Project.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using LORRAVIA;
using devDept.Geometry;

namespace RS3
{
    public class SnowdenAnisotropicLinearStrength : AnisotropicLinearBase, IMultiYieldGeneralSurfaceStrength
    {
        /// <summary>
        /// Both functions are created in the constructor and again in restoreDefaults, so
        /// persistence and unit conversion can call into them directly.
        /// </summary>
        BeddingStrengthFunction _beddingStrengthFunc;
        BeddingStrengthFunction _rockMassFunc;

        public SnowdenAnisotropicLinearStrength(MaterialData m) : base(m)
        {
            _beddingStrengthFunc = new BeddingStrengthFunction(material);
            _rockMassFunc = new BeddingStrengthFunction(material);
        }

        /// <summary>
        /// Builds the materials for this strength. The first is a bedding material that carries the
        /// owning material's properties plus the bedding function. The second is a rock-mass
        /// material that carries only the rock-mass function. The rock mass becomes BaseMaterialID,
        /// and multiYieldGeneralSurfaceJoints is rebuilt as one point tied to the bedding material.
        /// </summary>
        public System.Collections.Generic.List<MaterialData> ConstructJoints(RS3Project proj)
        {
            //This function is here to handle old versions of the project that were always dip/dipdir
            if (AnisotropyDefinition == eSurfaceDefinition.PLANE_DEFINITION)
            {
                // The surface definition is mapped onto anisotropyDefinition; any other value
                // leaves anisotropyDefinition as it was.
                anisotropyDefinition = eAnisotropyDefinition.DIP_DIPDIR;
            }
            else if (AnisotropyDefinition == eSurfaceDefinition.SURFACE)
            {
                anisotropyDefinition = eAnisotropyDefinition.SURFACE;
            }

            var result = new List<MaterialData>();
            MaterialData bedding = MaterialData.getBaseMaterialForAnisotropicStrength(proj);
            // Properties are copied before the strength type and function are set, so those two
            // assignments override whatever was copied from the owning material.
            bedding.copyProperties(material);
            bedding.StrengthType = MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_BASE;
            bedding.Strengths[MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_BASE] = BeddingStrengthFunc;
            bedding.UseSSR = UseSSR;
            result.Add(bedding);

            MaterialData rockMass = MaterialData.getBaseMaterialForAnisotropicStrength(proj);
            // The rock-mass material is not given copyProperties, so apart from its function and
            // SSR flag it keeps the base material values from
            // getBaseMaterialForAnisotropicStrength.
            rockMass.StrengthType = MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_JOINT;
            rockMass.Strengths[MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_JOINT] = RockMassFunc;
            rockMass.UseSSR = UseSSR;
            // After this call, BaseMaterialID identifies the rock-mass material rather than the
            // bedding one.
            BaseMaterialID = rockMass.ID;
            result.Add(rockMass);

            // A new list replaces any earlier one on every call, so repeated calls never
            // accumulate points.
            multiYieldGeneralSurfaceJoints = new List<GeneralizedAnisotropicPoint>();

            // The plane normal is wrapped in a LinearDirection only to obtain its trend and plunge
            // in radians.
            Vector3D tempVec = PlaneDefinition.getNormal();
            LinearDirection tempDir = new LinearDirection();
            tempDir.Vector = tempVec;
            Vector2D TrendPlungeDir = tempDir.toTrendPlunge();

            // The trend-plunge angles come back in radians and are converted to degrees. As in
            // AnisotropicLinearStrength, plungeDeg holds the normal's trend (the dip direction) and
            // trendDeg its plunge plus 90° (the dip); for example, a plunge of 0 rad becomes 90°.
            double plungeDeg = TrendPlungeDir.X * 180.0 / Math.PI;//Consistency with Anisotropic_Strength;
            double trendDeg = TrendPlungeDir.Y * 180.0 / Math.PI + 90;//Consistency with Anisotropic_Strength;
            

            GeneralizedAnisotropicPoint tempPoint = new GeneralizedAnisotropicPoint();

            // The point links the selected surface, the bedding material's ID and the four A/B
            // parameters.
            tempPoint.SurfaceID = SelectedSurfID;
            tempPoint.MaterialID = bedding.ID;
            tempPoint.A1 = A1Parameter;
            tempPoint.A2 = A2Parameter;
            tempPoint.B1 = B1Parameter;
            tempPoint.B2 = B2Parameter;
            tempPoint.SetDip(trendDeg);
            tempPoint.SetDipDirection(plungeDeg);

            multiYieldGeneralSurfaceJoints.Add(tempPoint);//This overrides any other previous joints regardless

            return result;
        }
        /// <summary>
        /// Set only by ConstructJoints; until the first call it holds the enum's default value.
        /// </summary>
        public eAnisotropyDefinition anisotropyDefinition { get; private set; }
        /// <summary>
        /// Builds a copy bound to m. Both functions are cloned against m and the plane definition
        /// is cloned, so later edits to the copy do not reach this instance; the copy's unsaturated
        /// soil data is filled from this one.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            var t = new SnowdenAnisotropicLinearStrength(m);
            t.BeddingStrengthFunc = BeddingStrengthFunc.clone(m) as BeddingStrengthFunction;
            t.RockMassFunc = RockMassFunc.clone(m) as BeddingStrengthFunction;
            t.A1Parameter = A1Parameter;
            t.A2Parameter = A2Parameter;
            t.B1Parameter = B1Parameter;
            t.B2Parameter = B2Parameter;
            t.AnisotropyDefinition = AnisotropyDefinition;
            t.PlaneDefinition = PlaneDefinition.Clone();
            t.SelectedSurfID = SelectedSurfID;

            t.UnsaturatedSoil.clone(UnsaturatedSoil);

            return t;
        }

        /// <summary>
        /// Base defaults run first, then both functions are replaced by fresh ones built from the
        /// material. The fields are assigned directly, so no BeddingStrengthFunc or RockMassFunc
        /// change notification is raised.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);

            _beddingStrengthFunc = new BeddingStrengthFunction(material);
            _rockMassFunc = new BeddingStrengthFunction(material);
            UnsaturatedSoil.restoreDefaults(units);
        }
   
        #region Persistence

        /// <summary>
        /// After the base data, each function is written under its own child element; fromXML looks
        /// them up by these exact element names.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            var strucNode = new XObjectElement("BeddingStrengthFunction", typeof(BeddingStrengthFunction));
            BeddingStrengthFunc.toXML(strucNode, xDoc);
            xStrength.Add(strucNode);

            var rockNode = new XObjectElement("RockMassFunction", typeof(BeddingStrengthFunction));
            RockMassFunc.toXML(rockNode, xDoc);
            xStrength.Add(rockNode);

            return xStrength;
        }

        /// <summary>
        /// Loads into the existing function instances instead of creating new ones, so both must be
        /// non-null before this runs; the constructor creates them.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            BeddingStrengthFunc.fromXML(xStrength.ObjectElement("BeddingStrengthFunction"), xDoc);
            RockMassFunc.fromXML(xStrength.ObjectElement("RockMassFunction"), xDoc);
        }
        
        #endregion Persistence
        /// <summary>
        /// Base values are converted first, then both functions convert their own values.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            _beddingStrengthFunc.ConvertToUnit(oldUnit, newUnit);
            _rockMassFunc.ConvertToUnit(oldUnit, newUnit);
        }
        public string BaseMaterialID { get; private set; }
        public bool IsImplicitSSRMaterial { get; set; }

        /// <summary>
        /// Self Explanatory
        /// </summary>
        public override bool IsPlastic
        {
            get
            {
                return base.IsPlastic;
            }
            // Setting the flag pushes the same value to both functions so all three agree; the
            // getter returns only the base value.
            set
            {
                base.IsPlastic = value;
                BeddingStrengthFunc.IsPlastic = value;
                RockMassFunc.IsPlastic = value;
            }
        }
        #region Bedding Strength

        [DisplayProperty("Strength Functions", "BeddingStrengthFunc")]
        [DisplayReadonlyStringValueProperty("N/A")]
        [SubDialogProperty]
        public BeddingStrengthFunction BeddingStrengthFunc
        {
            get { return _beddingStrengthFunc; }
            // Compares by reference: assigning the same instance raises nothing, while a different
            // instance raises BeddingStrengthFunc with the old and new objects.
            set
            {
                if (_beddingStrengthFunc != value)
                {
                    BeddingStrengthFunction prev = _beddingStrengthFunc;
                    _beddingStrengthFunc = value;
                    RaisePropertyChanged("BeddingStrengthFunc", prev, value);
                }
            }
        }

        #endregion
        #region Rockmass Strength
        /// <summary>
        /// Null until ConstructJoints runs, after which it holds exactly one point.
        /// </summary>
        public List<GeneralizedAnisotropicPoint> multiYieldGeneralSurfaceJoints
        {
            get;private set;
        }


        /// <summary>
        /// Follows the same reference-compare-then-notify rule as BeddingStrengthFunc; buildTree
        /// does not add this property.
        /// </summary>
        public BeddingStrengthFunction RockMassFunc
        {
            get { return _rockMassFunc; }
            set
            {
                if (_rockMassFunc != value)
                {
                    BeddingStrengthFunction prev = _rockMassFunc;
                    _rockMassFunc = value;
                    RaisePropertyChanged("RockMassFunc", prev, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// When proj is not an RS3Project, the result is a tree holding only the root. Otherwise it
        /// lists the plastic flag, the bedding function with a DIALOG not-filter, the A/B
        /// parameters and the definition choice.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs3Project = proj as RS3Project;
            var result = new RFCPropertyTree(this);
            if (rs3Project != null)
            {
                result.AddNodeToRoot("IsPlastic");
                result.AddNodeToRoot("BeddingStrengthFunc", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.DIALOG));
                result.AddNodeToRoot("A1Parameter");
                result.AddNodeToRoot("A2Parameter");
                result.AddNodeToRoot("B1Parameter");
                result.AddNodeToRoot("B2Parameter");
                result.AddNodeToRoot("AnisotropyDefinition");

                // A plane definition contributes its own subtree; any other definition shows the
                // AnisoSurfs selection instead.
                if (AnisotropyDefinition == eSurfaceDefinition.PLANE_DEFINITION)
                {
                    result.AddSubTreeToRoot(PlaneDefinition.buildTree(proj));
                }
                else
                {
                    result.AddNodeToRoot("AnisoSurfs");
                }

                // UseSSR appears only when the project's SRF setting is on and CanSSR returns
                // true.
                if (rs3Project.SSRSetting.SRF_is_on && CanSSR())
                    result.AddNodeToRoot("UseSSR");

                result.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return result;
        }
    }
}
