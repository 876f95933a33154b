using System.ComponentModel;
using System.Linq;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Represents the Cohesive Non-Intact shear strength properties as defined in the materials dialog for shear strength
    /// </summary>
    /// <seealso cref="strength" />
    public class CNIStrength : strength
    {
        //Property Variables
        private double _ucs;
        private double _strengthMagnitudeCoefficient;
        private double _curvatureCoefficient;
        private double _directTensileStrength;

        /// <summary>
        /// Constructor which takes in a material data
        /// </summary>
        public CNIStrength(MaterialData m) : base(m)
        { }

        /// <summary>
        /// Method that returns a copies of the object, to be called for internal use primarily within software
        /// To be called from root strength (base) class
        /// </summary>
        /// <returns>A copy of this strength object as cast to the base class</returns>
        public override strength internal_clone(MaterialData m)
        {
            // CNI has no collections, so copying the four scalars is enough for an independent
            // copy.
            CNIStrength result = new CNIStrength(m)
            {
                UCS = UCS,
                StrengthMagnitudeCoefficient = StrengthMagnitudeCoefficient,
                DirectTensileStrength = DirectTensileStrength,
                CurvatureCoefficient = CurvatureCoefficient,
            };

            return result;
        }

        /// <summary>
        /// Method used to copy properties from the parameter strength to this current object
        /// </summary>
        /// <param name="temp"></param>
        public void copyFrom(CNIStrength temp)
        {
            // Unlike the SHANSEP copyFrom, the base tensile settings are not copied here.
            UCS = temp.UCS;
            StrengthMagnitudeCoefficient = temp.StrengthMagnitudeCoefficient;
            DirectTensileStrength = temp.DirectTensileStrength;
            CurvatureCoefficient = temp.CurvatureCoefficient;
        }

        /// <summary>
        /// Method that restores the object to its constructed state, essentially defaults
        /// </summary>
        /// <param name="units">project units to set object to</param>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            // Defaults are written straight to the fields, so restoring them raises no
            // property-changed events.
            _ucs = 2500;
            _strengthMagnitudeCoefficient = 0.9;
            _directTensileStrength = 350;
            _curvatureCoefficient = 0.75;
        }

        /// <summary>
        /// Serialization method
        /// </summary>
        /// <param name="xStrength"></param>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // The strength_type label selects CNIStrength when the file is loaded, so it must
            // remain CNI.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.CNI));
            xStrength.Item("UCS", _ucs);
            xStrength.Item("StrengthMagnitudeCoefficient", _strengthMagnitudeCoefficient);
            xStrength.Item("DirectTensileStrength", _directTensileStrength);
            xStrength.Item("CurvatureCoefficient", _curvatureCoefficient);
            return xStrength;
        }

        /// <summary>
        /// Method used for deserialization
        /// </summary>
        /// <param name="xStrength"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Each current value doubles as the fallback when a tag is absent from the file.
            _ucs = xStrength.Item("UCS", _ucs);
            _strengthMagnitudeCoefficient = xStrength.Item("StrengthMagnitudeCoefficient", _strengthMagnitudeCoefficient);
            _directTensileStrength = xStrength.Item("DirectTensileStrength", _directTensileStrength);
            _curvatureCoefficient = xStrength.Item("CurvatureCoefficient", _curvatureCoefficient);
        }

        /// <summary>
        /// Method for buildling property tree 
        /// </summary>
        /// <param name="proj">project the constructed property collection is requested for</param>
        /// <returns>the completed tree for user viewing</returns>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            SlideProject project = proj as SlideProject;
            RFCPropertyTree result = new RFCPropertyTree(this);
            // If the project is not a SlideProject, the result is an empty tree with no Strength
            // node.
            if (project != null)
            {
                int n;
                n = result.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.NONE);
                // These names must match the property names exactly, because the tree resolves
                // nodes by property name.
                result.AddNodeAsChild(n, "UCS");
                result.AddNodeAsChild(n, "StrengthMagnitudeCoefficient");
                result.AddNodeAsChild(n, "DirectTensileStrength");
                result.AddNodeAsChild(n, "CurvatureCoefficient");
            }
            return result;
        }

        /// <summary>
        /// Implementation of unit converter to convert from one unit system to another.  Will only handle mathematical
        /// unit conversion and will not handle things like updating text fields so those need explicit recreation
        /// </summary>
        /// <param name="oldUnit">old unit system</param>
        /// <param name="newUnit">new unit system</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only the two stress quantities are converted. The coefficients a and n are unitless.
            DirectTensileStrength = Units.SpecialConversions(_directTensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            UCS = Units.SpecialConversions(_ucs, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Property for UCS
        /// </summary>
        [DisplayName("UCS"), SearchableProperty(true, true), StatisticalProperty, DisplayProperty("UCS", "(0,inf)", Unit.UnitType.PRESSURE, "UCS")]
        public double UCS
        {
            get
            {
                return _ucs;
            }
            set
            {
                if (_ucs != value)
                {
                    double oldValue = _ucs;
                    _ucs = value;
                    base.RaisePropertyChanged("UCS", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for Strength Magnitude Coefficient
        /// </summary>
        [DisplayName("Strength magnitude coefficient a"), SearchableProperty(true, true), StatisticalProperty, DisplayProperty("Strength magnitude coefficient a", "[0,inf)", Unit.UnitType.UNITLESS, "StrengthMagnitudeCoefficient")]
        public double StrengthMagnitudeCoefficient
        {
            get
            {
                return _strengthMagnitudeCoefficient;
            }
            set
            {
                if (_strengthMagnitudeCoefficient != value)
                {
                    double oldValue = _strengthMagnitudeCoefficient;
                    _strengthMagnitudeCoefficient = value;
                    base.RaisePropertyChanged("StrengthMagnitudeCoefficient", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for Curvature Coefficient
        /// </summary>
        [DisplayName("Curvature coefficient n"), SearchableProperty(true, true), StatisticalProperty, DisplayProperty("Curvature coefficient n", "[0,inf)", Unit.UnitType.UNITLESS, "CurvatureCoefficient")]
        public double CurvatureCoefficient
        {
            get
            {
                return _curvatureCoefficient;
            }
            set
            {
                if (_curvatureCoefficient != value)
                {
                    double oldValue = _curvatureCoefficient;
                    _curvatureCoefficient = value;
                    base.RaisePropertyChanged("CurvatureCoefficient", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for Direct Tensile Strength
        /// </summary>
        [DisplayName("Direct tensile strength"), SearchableProperty(true, true), StatisticalProperty, DisplayProperty("Direct tensile strength", "[0,inf)", Unit.UnitType.PRESSURE, "DirectTensileStrength")]
        public double DirectTensileStrength
        {
            get
            {
                return _directTensileStrength;
            }
            set
            {
                if (_directTensileStrength != value)
                {
                    double oldValue = _directTensileStrength;
                    _directTensileStrength = value;
                    base.RaisePropertyChanged("DirectTensileStrength", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for what the formula is to calculate the strength
        /// </summary>
        public override string Formula => "\\tau = \\sigma * a\\left(\\sigma_{n}/\\sigma_{c}-T_{o}/\\sigma_{c}\\right)^{n}";
    }
}
