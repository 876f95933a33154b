/*
 * Keeps a named set of partial factors shared by every design standard, with a DesignType that
 * decides its standard family and whether its factors may be edited. Constructors either generate
 * a GUID or take one, and the copy constructor carries every field across unchanged. fromXML and
 * toXML move the shared values to and from an XML element under keys equal to the property names,
 * and the subclasses call them before handling their own fields. The virtual partial-factor
 * methods give this class an empty row list and an export list built from its shared factors.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace DesignStandards
{
    public class DesignStandard : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// Neither toXML nor fromXML touches this value, so it comes only from constructors or the
        /// setter.
        /// </summary>
        public DesignStandardType DesignType { get; set; }
        public string Name { get; set; } = "";
        public string GUID { get; set; } = "";

        public double MaterialShearStrength { get; set; } = 1.0;
        public double EarthResistance { get; set; } = 1.0;
        public double TensilePlateStrength { get; set; } = 1.0;
        public double AnchorageShearStrength { get; set; } = 1.0;
        public double CompressiveStrength { get; set; } = 1.0;
        public double BondStrength { get; set; } = 1.0;
        public double SeismicCoefficient { get; set; } = 1.0;

        public double EffectiveCohesion { get; set; } = 1.0;
        public double UndrainedStrength { get; set; } = 1.0;

        /// <summary>
        /// True for user-defined types and any other type not listed; false for the four Eurocode 7
        /// design approaches, None and the two BS8006 editions. For example, USER_DEFINED_BS8006
        /// gives true and EUROCODE7_D2 gives false.
        /// </summary>
        public virtual bool editable
        {
            get
            {
                return DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1
                    && DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C2
                    && DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D2
                    && DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D3
                    && DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_NONE
                    && DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995
                    && DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010;
            }
        }
        /// <summary>
        /// Defined by exclusion, so any type other than None and the three BS8006 types counts,
        /// user-defined non-BS types included. Together with IsBS8006 this splits the types into
        /// three groups: None is neither, the three BS8006 types are IsBS8006 only, and every other
        /// type is IsEurocode only. ImportExport uses these two flags to choose which subclass
        /// fields to export.
        /// </summary>
        public bool IsEurocode
        {
            get
            {
                return ( DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_NONE )
                    && ( DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995 )
                    && ( DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010 )
                    && ( DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006 );
            }
        }
        public bool IsBS8006
        {
            get
            {
                return ( DesignType == DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995 ) ||
                    ( DesignType == DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010 ) ||
                    ( DesignType == DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006 );
            }
        }

        /// <summary>
        /// Follows editable: EUROCODE7_D1C1 gives "View Partial Factors", while USER_DEFINED_BS8006
        /// gives "Edit Partial Factors".
        /// </summary>
        public string EditViewLabel
        {
            get
            {
                return editable ? "Edit Partial Factors" : "View Partial Factors";
            }
        }

        /// <summary>
        /// Only the empty string makes a new GUID; any other value, null included, is stored as
        /// given. Every constructor except the copy constructor chains here, so each starts with
        /// type None until a subclass replaces it.
        /// </summary>
        public DesignStandard( string guid )
        {
            DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_NONE;
            GUID = ( guid == string.Empty ) ? Guid.NewGuid().ToString() : guid;
        }
        // Default constructor
        public DesignStandard()
            : this( "" )
        {
        }
        public DesignStandard( string name, string guid = "" )
            : this( guid )
        {
            Name = name;
        }

        /// <summary>
        /// Shared factors are assigned after the chained constructor has set the GUID and type
        /// None. The subclasses route their shared factors through this constructor and set
        /// DesignType afterwards.
        /// </summary>
        public DesignStandard( string name, double eff_coh, double undrained, double mat_shear, double earth, double tensile_plate, double anchor_shear, double compressive, double bond, double seismic, string guid = "" )
            : this( guid )
        {
            Name = name;
            EffectiveCohesion = eff_coh;
            UndrainedStrength = undrained;
            MaterialShearStrength = mat_shear;
            EarthResistance = earth;
            TensilePlateStrength = tensile_plate;
            AnchorageShearStrength = anchor_shear;
            CompressiveStrength = compressive;
            BondStrength = bond;
            SeismicCoefficient = seismic;
        }

        /// <summary>
        /// This constructor does not chain to the guid constructor, so no new GUID is made, and the
        /// copy keeps other's GUID and DesignType. It dereferences other, so a null argument
        /// throws.
        /// </summary>
        public DesignStandard( DesignStandard other )
        {
            Name = other.Name;
            GUID = other.GUID;

            DesignType = other.DesignType;

            EffectiveCohesion = other.EffectiveCohesion;
            UndrainedStrength = other.UndrainedStrength;

            MaterialShearStrength = other.MaterialShearStrength;
            EarthResistance = other.EarthResistance;
            TensilePlateStrength = other.TensilePlateStrength;
            AnchorageShearStrength = other.AnchorageShearStrength;
            CompressiveStrength = other.CompressiveStrength;
            BondStrength = other.BondStrength;
            SeismicCoefficient = other.SeismicCoefficient;
        }

        /// <summary>
        /// Reads the same keys toXML writes, and the stored GUID replaces the one generated at
        /// construction. The subclass overrides call this first and then read their own keys.
        /// </summary>
        public virtual void fromXML( XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc )
        {
            Name = xDesignStandardData.Item( "Name", Name );
            GUID = xDesignStandardData.Item( "GUID", GUID );
            EffectiveCohesion = xDesignStandardData.Item( "EffectiveCohesion", EffectiveCohesion );
            UndrainedStrength = xDesignStandardData.Item( "UndrainedStrength", UndrainedStrength );
            MaterialShearStrength = xDesignStandardData.Item( "MaterialShearStrength", MaterialShearStrength );
            EarthResistance = xDesignStandardData.Item( "EarthResistance", EarthResistance );
            TensilePlateStrength = xDesignStandardData.Item( "TensilePlateStrength", TensilePlateStrength );
            AnchorageShearStrength = xDesignStandardData.Item( "AnchorageShearStrength", AnchorageShearStrength );
            CompressiveStrength = xDesignStandardData.Item( "CompressiveStrength", CompressiveStrength );
            BondStrength = xDesignStandardData.Item( "BondStrength", BondStrength );
            SeismicCoefficient = xDesignStandardData.Item( "SeismicCoefficient", SeismicCoefficient );
        }

        /// <summary>
        /// Returns the element it was given, so the subclass overrides can append their keys to the
        /// same element.
        /// </summary>
        public virtual XObjectElement toXML( XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc )
        {
            xDesignStandardData.Item( "Name", Name );
            xDesignStandardData.Item( "GUID", GUID );
            xDesignStandardData.Item( "EffectiveCohesion", EffectiveCohesion );
            xDesignStandardData.Item( "UndrainedStrength", UndrainedStrength );
            xDesignStandardData.Item( "MaterialShearStrength", MaterialShearStrength );
            xDesignStandardData.Item( "EarthResistance", EarthResistance );
            xDesignStandardData.Item( "TensilePlateStrength", TensilePlateStrength );
            xDesignStandardData.Item( "AnchorageShearStrength", AnchorageShearStrength );
            xDesignStandardData.Item( "CompressiveStrength", CompressiveStrength );
            xDesignStandardData.Item( "BondStrength", BondStrength );
            xDesignStandardData.Item( "SeismicCoefficient", SeismicCoefficient );

            return xDesignStandardData;
        }

        /// <summary>
        /// Copies the current shared factors into a new standard with a fresh GUID. The AASHTO
        /// and AS4678 standards return a user-defined copy of their own type.
        /// </summary>
        public virtual DesignStandard CreateNewUserDefined()
        {
            // The empty guid makes the chained constructor generate a new one. The result keeps
            // type None whatever this standard's type is, because this constructor never sets
            // DesignType.
            return new DesignStandard( Name, EffectiveCohesion, UndrainedStrength, MaterialShearStrength, EarthResistance, TensilePlateStrength,
                AnchorageShearStrength, CompressiveStrength, BondStrength, SeismicCoefficient, "" );
        }

        /// <summary>
        /// The rows of the partial-factor table. The base standard (None) has no rows; the AASHTO
        /// and AS4678 standards list theirs.
        /// </summary>
        public virtual List<PartialFactor> GetPartialFactors()
        {
            // A new list is built on each call.
            return new List<PartialFactor>();
        }

        /// <summary>
        /// Reads the factors back from the rows of GetPartialFactors by position. The base
        /// standard has no rows, so nothing is read.
        /// </summary>
        public virtual void SetPartialFactors( List<PartialFactor> factors )
        {
        }

        /// <summary>
        /// The 18-slot export layout (load factors, material factors, reinforcement, seismic);
        /// the base standard fills the shared factors and 1 for the slots it has no factor for.
        /// </summary>
        public virtual List<double> GetPartialFactorValuesForExport()
        {
            // Index map: 0 to 3 are 1, 4 EffectiveCohesion, 5 is 1, 6 UndrainedStrength, 7 is 1, 8
            // MaterialShearStrength, 9 EarthResistance, 10 TensilePlateStrength, 11
            // AnchorageShearStrength, 12 CompressiveStrength, 13 BondStrength, 14
            // SeismicCoefficient, and 15 to 17 are 1.
            return new List<double>
            {
                1, 1, 1, 1,
                EffectiveCohesion, 1, UndrainedStrength, 1, MaterialShearStrength, EarthResistance,
                TensilePlateStrength, AnchorageShearStrength, CompressiveStrength, BondStrength, SeismicCoefficient,
                1, 1, 1
            };
        }
    }
}
