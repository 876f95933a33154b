/*
 * Holds the Eurocode 7 partial factors on top of the shared factors in DesignStandard. These are
 * favourable and unfavourable factors for permanent and variable actions, factors on shearing
 * resistance and weight density, and three consequence factors. The default type is
 * EUROCODE7_D1C1, and the positional constructor takes any given type. XML reading and writing run
 * the base version first and then handle these nine values. ImportExport reads the action,
 * shearing-resistance and weight-density factors when exporting Eurocode types, and builds
 * instances through the positional constructor on import.
 */
using LORRAVIA;

namespace DesignStandards
{
    public class EurocodeDesignStandard : DesignStandard
    {
        public double PermanentUnfavourable { get; set; } = 1.0; // Permanent Actions Unfavourable
        public double PermanentFavourable { get; set; } = 1.0; // Permanent Actions Favourable
        public double VariableUnfavourable { get; set; } = 1.0; // Variable Actions Unfavourable
        public double VariableFavourable { get; set; } = 1.0; // Variable Actions Favourable
        public double CoefficientShearingResistance { get; set; } = 1.0; // Coefficient On Shearing Resistance
        public double WeightDensity { get; set; } = 1.0; // Weight Density
        public double ConsequenceFactorResistance { get; set; } = 1.0; // Consequence Factor On Resistance
        public double ConsequenceFactorMaterial { get; set; } = 1.0; // Consequence Factor On Material
        public double ConsequenceFactorLoad { get; set; } = 1.0; // Consequence Factor On Loads

        /// <summary>
        /// The base default constructor has already made a new GUID and set type None before this
        /// type replaces it.
        /// </summary>
        public EurocodeDesignStandard()
        {
            this.DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1;
        }
        /// <summary>
        /// In each pair unfavourable precedes favourable, and ImportExport.ImportDesignStandards
        /// passes its values in this order. The three consequence factors are not parameters and
        /// stay at 1.0; only the copy constructor, fromXML or a setter changes them.
        /// </summary>
        public EurocodeDesignStandard( DesignStandardType type, string name, double perm_unfav, double perm_fav, double var_unfav, double var_fav, double eff_coh, double co_shear, double undrained, double weight_density, double mat_shear, double earth, double tensile_plate, double anchor_shear, double compressive, double bond, double seismic, string guid = "" ) :
            base( name, eff_coh, undrained, mat_shear, earth, tensile_plate, anchor_shear, compressive, bond, seismic, guid )
        {
            this.DesignType = type;

            this.PermanentUnfavourable = perm_unfav;
            this.PermanentFavourable = perm_fav;
            this.VariableUnfavourable = var_unfav;
            this.VariableFavourable = var_fav;

            this.CoefficientShearingResistance = co_shear;
            this.WeightDensity = weight_density;
        }

        /// <summary>
        /// Carries all nine Eurocode fields, consequence factors included, and through the base the
        /// GUID and DesignType, so the copy shares other's identity.
        /// </summary>
        public EurocodeDesignStandard( EurocodeDesignStandard other )
            : base( other )
        {
            this.PermanentUnfavourable = other.PermanentUnfavourable;
            this.PermanentFavourable = other.PermanentFavourable;
            this.VariableUnfavourable = other.VariableUnfavourable;
            this.VariableFavourable = other.VariableFavourable;
            this.CoefficientShearingResistance = other.CoefficientShearingResistance;
            this.WeightDensity = other.WeightDensity;
            this.ConsequenceFactorResistance = other.ConsequenceFactorResistance;
            this.ConsequenceFactorMaterial = other.ConsequenceFactorMaterial;
            this.ConsequenceFactorLoad = other.ConsequenceFactorLoad;
        }

        /// <summary>
        /// DesignType is not read here and stays as the constructor left it.
        /// nameof(VariableUnfavourable) yields the same text as the literal key written by toXML,
        /// so renaming the property would change only the key read here.
        /// </summary>
        public override void fromXML( XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc )
        {
            base.fromXML( xDesignStandardData, xDoc );
            this.PermanentUnfavourable = xDesignStandardData.Item( "PermanentUnfavourable", this.PermanentUnfavourable );
            this.PermanentFavourable = xDesignStandardData.Item( "PermanentFavourable", this.PermanentFavourable );
            this.VariableUnfavourable = xDesignStandardData.Item( nameof( VariableUnfavourable ), this.VariableUnfavourable );
            this.VariableFavourable = xDesignStandardData.Item( nameof( VariableFavourable ), this.VariableFavourable );
            this.CoefficientShearingResistance = xDesignStandardData.Item( "CoefficientShearingResistance", this.CoefficientShearingResistance );
            this.WeightDensity = xDesignStandardData.Item( "WeightDensity", this.WeightDensity );
            this.ConsequenceFactorResistance = xDesignStandardData.Item( "ConsequenceFactorResistance", this.ConsequenceFactorResistance );
            this.ConsequenceFactorMaterial = xDesignStandardData.Item( "ConsequenceFactorMaterial", this.ConsequenceFactorMaterial );
            this.ConsequenceFactorLoad = xDesignStandardData.Item( "ConsequenceFactorLoad", this.ConsequenceFactorLoad );
        }

        /// <summary>
        /// These key names must match the ones fromXML reads for a value to survive a save and
        /// load. The base keys are written first into the same element.
        /// </summary>
        public override XObjectElement toXML( XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc )
        {
            base.toXML( xDesignStandardData, xDoc );

            xDesignStandardData.Item( "PermanentUnfavourable", this.PermanentUnfavourable );
            xDesignStandardData.Item( "PermanentFavourable", this.PermanentFavourable );
            xDesignStandardData.Item( "VariableUnfavourable", this.VariableUnfavourable );
            xDesignStandardData.Item( "VariableFavourable", this.VariableFavourable );
            xDesignStandardData.Item( "CoefficientShearingResistance", this.CoefficientShearingResistance );
            xDesignStandardData.Item( "WeightDensity", this.WeightDensity );
            xDesignStandardData.Item( "ConsequenceFactorResistance", this.ConsequenceFactorResistance );
            xDesignStandardData.Item( "ConsequenceFactorMaterial", this.ConsequenceFactorMaterial );
            xDesignStandardData.Item( "ConsequenceFactorLoad", this.ConsequenceFactorLoad );

            return xDesignStandardData;
        }
    }
}
