/*
 * Holds the BS8006 partial factors on top of the shared factors kept by DesignStandard: soil,
 * external dead and external live load factors, each split into favourable and unfavourable, plus
 * an effective friction factor. Construction sets DesignType, which defaults to BS8006_1995. XML
 * reading and writing first run the base version and then handle these seven values under keys
 * equal to the property names. ImportExport builds instances through the positional constructor
 * and, when exporting a type that is not a Eurocode type, reads these fields.
 */
using LORRAVIA;

namespace DesignStandards
{
    /// <summary>
    /// Design standard according to BS8006
    /// </summary>
    public class BSDesignStandard : DesignStandard
    {
        /// <summary>
        /// Each of these factors starts at 1.0 until a constructor, fromXML or a setter replaces
        /// it.
        /// </summary>
        public double SoilUnfavourable { get; set; } = 1.0;
        public double SoilFavourable { get; set; } = 1.0;
        public double ExternalDeadUnfavourable { get; set; } = 1.0;
        public double ExternalDeadFavourable { get; set; } = 1.0;
        public double ExternalLiveUnfavourable { get; set; } = 1.0;
        public double ExternalLiveFavourable { get; set; } = 1.0;
        public double EffectiveFriction { get; set; } = 1.0;

        /// <summary>
        /// The base default constructor has already run, giving the instance a new GUID and type
        /// None; only the type is replaced here.
        /// </summary>
        public BSDesignStandard()
        {
            this.DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995;
        }
        /// <summary>
        /// Arguments are positional, and in each pair unfavourable comes before favourable.
        /// ImportExport.ImportDesignStandards passes its parsed values in exactly this order, so
        /// reordering parameters would swap factors on import. eff_friction is kept here, while the
        /// other shared factors and the guid go to the base, where an empty guid makes a new one.
        /// </summary>
        public BSDesignStandard( DesignStandardType type, string name, double soil_unfav, double soil_fav, double external_dead_unfav, double external_dead_fav, double external_live_unfav, double external_live_fav, double eff_coh, double eff_friction, double undrained, double mat_shear, double earth, double tensile_plate, double anchor_shear, double compressive, double bond, double seismic, string guid = "" ) :
            base( name, eff_coh, undrained, mat_shear, earth, tensile_plate, anchor_shear, compressive, bond, seismic, guid)
        {
            this.DesignType = type;

            this.SoilUnfavourable = soil_unfav;
            this.SoilFavourable = soil_fav;
            this.ExternalDeadUnfavourable = external_dead_unfav;
            this.ExternalDeadFavourable = external_dead_fav;
            this.ExternalLiveUnfavourable = external_live_unfav;
            this.ExternalLiveFavourable = external_live_fav;
            this.EffectiveFriction = eff_friction;
        }

        /// <summary>
        /// Through the base this carries the GUID and DesignType across unchanged, so the copy has
        /// the same identity as other rather than a new one.
        /// </summary>
        public BSDesignStandard( BSDesignStandard other )
            : base( other )
        {
            this.SoilUnfavourable = other.SoilUnfavourable;
            this.SoilFavourable = other.SoilFavourable;
            this.ExternalDeadUnfavourable = other.ExternalDeadUnfavourable;
            this.ExternalDeadFavourable = other.ExternalDeadFavourable;
            this.ExternalLiveUnfavourable = other.ExternalLiveUnfavourable;
            this.ExternalLiveFavourable = other.ExternalLiveFavourable;
            this.EffectiveFriction = other.EffectiveFriction;
        }

        /// <summary>
        /// DesignType is not read from XML here or in the base, so the instance keeps the type set
        /// by whichever constructor created it.
        /// </summary>
        public override void fromXML( XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc )
        {
            base.fromXML( xDesignStandardData, xDoc );
            this.SoilUnfavourable = xDesignStandardData.Item( "SoilUnfavourable", this.SoilUnfavourable );
            this.SoilFavourable = xDesignStandardData.Item( "SoilFavourable", this.SoilFavourable );
            this.ExternalDeadUnfavourable = xDesignStandardData.Item( "ExternalDeadUnfavourable", this.ExternalDeadUnfavourable );
            this.ExternalDeadFavourable = xDesignStandardData.Item( "ExternalDeadFavourable", this.ExternalDeadFavourable );
            this.ExternalLiveUnfavourable = xDesignStandardData.Item( "ExternalLiveUnfavourable", this.ExternalLiveUnfavourable );
            this.ExternalLiveFavourable = xDesignStandardData.Item( "ExternalLiveFavourable", this.ExternalLiveFavourable );
            this.EffectiveFriction = xDesignStandardData.Item( "EffectiveFriction", this.EffectiveFriction );
        }

        /// <summary>
        /// Writes into the element passed in and returns that same element, after the base has
        /// written the shared keys into it.
        /// </summary>
        public override XObjectElement toXML( XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc )
        {
            base.toXML( xDesignStandardData, xDoc );

            xDesignStandardData.Item( "SoilUnfavourable", this.SoilUnfavourable );
            xDesignStandardData.Item( "SoilFavourable", this.SoilFavourable );
            xDesignStandardData.Item( "ExternalDeadUnfavourable", this.ExternalDeadUnfavourable );
            xDesignStandardData.Item( "ExternalDeadFavourable", this.ExternalDeadFavourable );
            xDesignStandardData.Item( "ExternalLiveUnfavourable", this.ExternalLiveUnfavourable );
            xDesignStandardData.Item( "ExternalLiveFavourable", this.ExternalLiveFavourable );
            xDesignStandardData.Item( "EffectiveFriction", this.EffectiveFriction );

            return xDesignStandardData;
        }
    }
}
