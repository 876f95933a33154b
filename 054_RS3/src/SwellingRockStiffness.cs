/*
 * Stores the elastic stiffness inputs of a swelling rock model: a bedding plane direction, elastic
 * moduli tangential and normal to that plane, Poisson's ratios within and out of the bedding
 * planes, and a shear modulus. The bedding plane is a nested PlanarDirection object, so clone and
 * copyFrom take a Clone() of it, toXML and fromXML save it as a child element, and buildTree
 * attaches its own subtree. The other five values are plain numbers; the three moduli are tagged
 * as pressures for unit conversion, and the two ratios are unitless.
 */
#nullable disable
using LORRAVIA;

namespace RS3
{
    public class SwellingRockStiffness : MaterialStiffness
    {
        /// <summary>
        /// This model keeps no separate unloading data, so there is nothing to copy.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
        }

        /// <summary>
        /// Never null after construction or restoreDefaults, because toXML, fromXML, clone and
        /// buildTree all call into it without a check.
        /// </summary>
        private LORRAVIA.PlanarDirection _beddingPlaneDef;
        private double _elasticModTangential;
        private double _elasticModNormal;
        private double _poissonsRatioOutBedding;
        private double _poissonsRatioInBedding;
        private double _shearModulus;

        /// <summary>
        /// The setter installs a new PlanarDirection and raises a change event, so that fromXML can
        /// later fill this instance in place.
        /// </summary>
        public SwellingRockStiffness(MaterialData m):base(m)
        {
            BeddingPlaneDef = new LORRAVIA.PlanarDirection();
        }

        /// <summary>
        /// Base properties are copied first. The plane is cloned rather than shared, so editing the
        /// copy's bedding plane leaves this one untouched. The numeric values go through the
        /// setters.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            SwellingRockStiffness swell = new SwellingRockStiffness(m);
            swell.copyBasePropertiesForClone(this);
            swell.BeddingPlaneDef = BeddingPlaneDef.Clone();
            swell.ElasticModTangential = ElasticModTangential;
            swell.ElasticModNormal = ElasticModNormal;
            swell.PoissonsRatioOutBedding = PoissonsRatioOutBedding;
            swell.PoissonsRatioInBedding = PoissonsRatioInBedding;
            swell.ShearModulus = ShearModulus;

            return swell;
        }

        /// <summary>
        /// The argument must be a SwellingRockStiffness, or the `as` cast yields null and the first
        /// member access throws. The bedding plane ends up as a Clone() of the source's plane.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            base.copyFrom(temp);
            SwellingRockStiffness source = temp as SwellingRockStiffness;
            BeddingPlaneDef = source.BeddingPlaneDef;
            BeddingPlaneDef = source.BeddingPlaneDef.Clone();
            ElasticModTangential = source.ElasticModTangential;
            ElasticModNormal = source.ElasticModNormal;
            PoissonsRatioOutBedding = source.PoissonsRatioOutBedding;
            PoissonsRatioInBedding = source.PoissonsRatioInBedding;
            ShearModulus = source.ShearModulus;
        }

        /// <summary>
        /// The plane is replaced with a new default instance, and every field is written directly,
        /// so no change events fire.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            _beddingPlaneDef = new PlanarDirection();
            _elasticModTangential = units.convert_pressure(120000, 0);
            _elasticModNormal = units.convert_pressure(120000, 0);
            _poissonsRatioOutBedding = 0.2;
            _poissonsRatioInBedding = 0.2;
            _shearModulus = units.convert_pressure(50000, 0);
        }

        /// <summary>
        /// The plane is written into its own "BeddingDef" child element, which is then added; the
        /// numeric values are stored as items keyed by nameof.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStiffness, xDoc);
            XObjectElement xBedDef = new XObjectElement("BeddingDef", typeof(LORRAVIA.PlanarDirection));
            _beddingPlaneDef.toXML(xBedDef, xDoc);
            xStiffness.Add(xBedDef);
            xStiffness.Item(nameof(ElasticModTangential), _elasticModTangential);
            xStiffness.Item(nameof(ElasticModNormal), _elasticModNormal);
            xStiffness.Item(nameof(PoissonsRatioOutBedding), _poissonsRatioOutBedding);
            xStiffness.Item(nameof(PoissonsRatioInBedding), _poissonsRatioInBedding);
            xStiffness.Item(nameof(ShearModulus), _shearModulus);
            return xStiffness;
        }

        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);
            // Fills the existing plane in place from the "BeddingDef" child, the same key that
            // toXML writes.
            _beddingPlaneDef.fromXML(xStiffness.ObjectElement("BeddingDef"), xDoc);
            _elasticModTangential = xStiffness.Item(nameof(ElasticModTangential), _elasticModTangential);
            _elasticModNormal = xStiffness.Item(nameof(ElasticModNormal), _elasticModNormal);
            _poissonsRatioOutBedding = xStiffness.Item(nameof(PoissonsRatioOutBedding), _poissonsRatioOutBedding);
            _poissonsRatioInBedding = xStiffness.Item(nameof(PoissonsRatioInBedding), _poissonsRatioInBedding);
            _shearModulus = xStiffness.Item(nameof(ShearModulus), _shearModulus);
        }

        /// <summary>
        /// Only the two elastic moduli and the shear modulus carry a PRESSURE unit. The Poisson's
        /// ratios are unitless and stay unchanged.
        /// </summary>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            _elasticModTangential = LORRAVIA.Units.SpecialConversions(_elasticModTangential, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
            _elasticModNormal = LORRAVIA.Units.SpecialConversions(_elasticModNormal, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
            _shearModulus = LORRAVIA.Units.SpecialConversions(_shearModulus, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        [DisplayProperty("Bedding Definition", "BeddingPlaneDef")]
        public LORRAVIA.PlanarDirection BeddingPlaneDef
        {
            get => _beddingPlaneDef;
            set
            {
                // Raises an event only when a different PlanarDirection is assigned, passing both
                // the old and the new object.
                if (_beddingPlaneDef != value)
                {
                    LORRAVIA.PlanarDirection old = _beddingPlaneDef;
                    _beddingPlaneDef = value;
                    RaisePropertyChanged(nameof(BeddingPlaneDef), old, value);
                }
            }
        }

        [DisplayProperty("Elastic Modulus Tangential to Bedding Plane", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE)]
        public double ElasticModTangential
        {
            get => _elasticModTangential;
            set
            {
                if (_elasticModTangential != value)
                {
                    double old = _elasticModTangential;
                    _elasticModTangential = value;
                    RaisePropertyChanged(nameof(ElasticModTangential), old, value);
                }
            }
        }

        [DisplayProperty("Elastic Modulus Normal to Bedding Plane", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE)]
        public double ElasticModNormal
        {
            get => _elasticModNormal;
            set
            {
                if (_elasticModNormal != value)
                {
                    double old = _elasticModNormal;
                    _elasticModNormal = value;
                    RaisePropertyChanged(nameof(ElasticModNormal), old, value);
                }
            }
        }

        [DisplayProperty("Poisson's Ratio out of Bedding Planes", "(0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS)]
        public double PoissonsRatioOutBedding
        {
            get => _poissonsRatioOutBedding;
            set
            {
                if (_poissonsRatioOutBedding != value)
                {
                    double old = _poissonsRatioOutBedding;
                    _poissonsRatioOutBedding = value;
                    RaisePropertyChanged(nameof(PoissonsRatioOutBedding), old, value);
                }
            }
        }

        [DisplayProperty("Poisson's Ratio within Bedding Planes", "(0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS)]
        public double PoissonsRatioInBedding
        {
            get => _poissonsRatioInBedding;
            set
            {
                if (_poissonsRatioInBedding != value)
                {
                    double old = _poissonsRatioInBedding;
                    _poissonsRatioInBedding = value;
                    RaisePropertyChanged(nameof(PoissonsRatioInBedding), old, value);
                }
            }
        }

        [DisplayProperty("Shear Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE)]
        public double ShearModulus
        {
            get => _shearModulus;
            set
            {
                if (_shearModulus != value)
                {
                    double old = _shearModulus;
                    _shearModulus = value;
                    RaisePropertyChanged(nameof(ShearModulus), old, value);
                }
            }
        }

        /// <summary>
        /// The bedding node is added under a display label rather than a property name. Its
        /// returned index is used to hang the plane's own property subtree beneath it, and then the
        /// five numeric properties follow as root nodes.
        /// </summary>
        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            LORRAVIA.RFCPropertyTree treeRoot = new LORRAVIA.RFCPropertyTree(this);
            int BeddingIndex = treeRoot.AddNodeToRoot("Bedding Definition");
            treeRoot.AddSubTreeAsChild(BeddingIndex, BeddingPlaneDef.buildTree(proj));
            treeRoot.AddNodeToRoot(nameof(ElasticModTangential));
            treeRoot.AddNodeToRoot(nameof(ElasticModNormal));
            treeRoot.AddNodeToRoot(nameof(PoissonsRatioOutBedding));
            treeRoot.AddNodeToRoot(nameof(PoissonsRatioInBedding));
            treeRoot.AddNodeToRoot(nameof(ShearModulus));
            return treeRoot;
        }
    }
}
