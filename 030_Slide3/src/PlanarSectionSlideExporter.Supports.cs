/*
 * Writes the supports part of a Slide2 export file. It first builds an "anchor types:" section,
 * with one line of space-separated "key: value" tokens for each bolt in the project's bolt
 * library. Four sections follow that list per-soil strength values for the anchors whose pullout
 * strength depends on the material. Every section numbers anchors by their position in the same
 * list, so "anchorN" names the same bolt throughout. Unit conversion runs through
 * Units.SpecialConversions, from the project's units to the units returned by GetSlide2Units. Each
 * section is bracketed by a matching AddOneIndent/RemoveOneIndent pair on the shared writer and
 * ends with a blank line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LORRAVIA;
using static LORRAVIA.PersistanceHelpers;
using static LORRAVIA.StreamIOHelpers;
using static LORRAVIA.UserDefSupport;
using CSVModel;
using System.Security.RightsManagement;
using static Slide3.Support.TailingsAnchorSupportSpacing;
using System.Linq.Expressions;
using DevExpress.Data;
using Slide2Interface;

namespace Slide3
{
    /// <summary>
    /// Exporter that adds the supports block to the planar section output. It draws on project
    /// state reached through inherited members: _project supplies the bolt library, units and
    /// design standard setting, and _lstMaterialsToExport supplies the materials used to number
    /// soils.
    /// </summary>
    public class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Emits the supports block in five sections, in a fixed order, and returns true once the
        /// last one is written. The writer's indent level must balance across the method. Every
        /// AddOneIndent here has a matching RemoveOneIndent, so the writer leaves at the indent
        /// level it came in with, and the caller can go on writing at that level.
        /// </summary>
        bool WriteSupports(SimpleFileWriter fileWriter)
        {
            // Write the bolt types
            fileWriter.WriteLine("anchor types:");
            // Anchor lines are indented under the "anchor types:" header until the RemoveOneIndent
            // after the loop.
            fileWriter.AddOneIndent();
            // The library is copied once into a list that all five loops share, so every pass sees
            // the same bolts in the same order. Cast<SlideBoltData> throws InvalidCastException if
            // any library entry is not a SlideBoltData.
            List<SlideBoltData> slideBolts = new List<SlideBoltData>(_project.BoltPropsLibrary.Cast<SlideBoltData>());
            // Target units for every SpecialConversions call in this method. They are fetched once
            // rather than per value.
            Units sourceUnits = GetSlide2Units();
            // One-based anchor number used in the "anchorN" labels. It is reset to 1 before each
            // later section.
            int cnt = 1;

            // Each bolt produces exactly one WriteLine, built up token by token in boltInfo. Every
            // token ends with a space, so the finished line carries a trailing space.
            foreach (SlideBoltData bolt in slideBolts)
            {
                // The "type" is one based corresponds to an enum BoltTypes in Slide2...
                //
                // None 0
                // End-Anchored 1
                // Grouted Tieback 2
                // Soil Nail 3
                // Geosynthetic 4
                // Grouted Tieback With Friction 5
                // Micro Pile Soil Benefit 6
                // RSPile 7
                // Launched Soil Nail 8
                // Slide User-Defined 9
                // Helical Anchor 11
                
                string boltInfo = "";
                // Stays 0 for the cases that set no type: FIXED, SOIL_CLIP_ANCHOR, UNUSED and
                // unlisted values.
                int type = 0;
                // Each case that writes a bolt starts with the same "anchorN = type: T fa: F"
                // header before its own fields, so a new case should keep that prefix.
                switch (bolt.BoltType)
                {
                    // FIXED adds no tokens here. The partial-factor tokens after the switch are
                    // still appended for it, and the anchor number still advances.
                    case BoltType.FIXED:
                        break;
                    
                    // End-anchored bolts carry only orientation, the constant "sp: 1" and a
                    // tensile capacity.
                    case BoltType.END_ANCHORED:
                        // Type numbers follow the list in the comment above, not the order of the
                        // BoltType enum.
                        type = 1;

                        // Header shared by every bolt case. For example, the second bolt in the
                        // library, if end-anchored, starts "anchor2 = type: 1 ".
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        // The flag is inverted: an active application writes 0 and a passive one
                        // writes 1.
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // The cast relies on BoltTypeProps matching BoltType. A mismatch throws
                        // InvalidCastException and stops the whole export.
                        EndAnchoredBolt end_anchor = (EndAnchoredBolt)(bolt.BoltTypeProps);

                        // The helper returns a complete token, trailing space included, so no
                        // separator is added here.
                        boltInfo += ForceOrientationToEngineFlag(end_anchor.ForceOrientation);

                        boltInfo += "sp: 1 ";
                        // Capacity is converted as a STRENGTH value. The other cases below follow
                        // the same pattern, each with the unit type that fits its quantity.
                        boltInfo += "cap: " + Units.SpecialConversions(end_anchor.AnchorCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        break;

                    // Geotextile writes the longest record: pullout interface, shear model,
                    // connection strength, friction-factor inputs and manufacturer reduction
                    // factors.
                    case BoltType.GEOTEXTILE:
                        type = 4;

                        // Same header layout as the other types, with type 4.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Geotextile properties come from a cast of BoltTypeProps. The
                        // partial-factor test after the switch reads them through GetGeoTextile
                        // instead.
                        GeoTextile geo_textile = (GeoTextile)(bolt.BoltTypeProps);

                        boltInfo += ForceOrientationToEngineFlag(geo_textile.ForceOrientation);
                        // Tensile strength is written as "ts" rather than "cap", with the STRENGTH
                        // conversion.
                        boltInfo += "ts: " + Units.SpecialConversions(geo_textile.TensileStrengthMax, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        // Written as a fixed value, not read from the bolt.
                        boltInfo += "fo_ang: 30 ";
                        boltInfo += "anch: 1 ";
                        boltInfo += "po_type: " + (geo_textile.MaterialDependent ? 1 : 0) + " ";     // 0 - use adhesion and friction angle inputs, 1 - used material define strength
                        // Adhesion is converted as a PRESSURE. The friction angle on the next line
                        // is written as stored, with no conversion.
                        boltInfo += "po_adh: " + Units.SpecialConversions(geo_textile.Adhesion, _project.Units, sourceUnits, Unit.UnitType.PRESSURE, 3) + " ";
                        boltInfo += "po_fric: " + geo_textile.FrictionAngle + " ";
                        boltInfo += "cov_perc: " + geo_textile.StripCoverage + " ";

                        // NONE writes "ss_mod: 2" and STANDARD writes "ss_mod: 1". Any other model
                        // leaves the key out of the line entirely.
                        switch (geo_textile.ShearStrengthModel)
                        {
                            case BoltShearStrengthModel.NONE:
                                boltInfo += "ss_mod: 2 ";
                                break;

                            case BoltShearStrengthModel.STANDARD:
                                boltInfo += "ss_mod: 1 ";
                                break;

                            default:
                                break;
                        }

                        // Constant token. It also appears in the tieback-with-friction and helical
                        // cases.
                        boltInfo += "gg_ue: 1 ";
                        // Depth dependence is 0 only for CONSTANT input; any other input mode
                        // writes 1. The constant strength on the next line is written in either
                        // case.
                        boltInfo += "conn_strength_depth_dep: " + (geo_textile.ConnectionStrengthInput == GeosyntheticConnectionStrengthInput.CONSTANT ? "0" : "1") + " ";
                        // Connection and long-term strengths are converted as LINE_LOAD, not as
                        // STRENGTH like the tensile value.
                        boltInfo += "conn_strength: " + Units.SpecialConversions(geo_textile.ConstantConnectionStrength, _project.Units, sourceUnits, Unit.UnitType.LINE_LOAD, 3) + " ";
                        // Elevations and depths in this record use the LENGTH conversion, so they
                        // follow the project's length unit.
                        boltInfo += "gg_ref_height: " + Units.SpecialConversions(geo_textile.ReferenceElevation, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        // Unit weight has its own conversion type, UNIT_WEIGHT.
                        boltInfo += "gg_unit_weight: " + Units.SpecialConversions(geo_textile.MaterialUnitWeight, _project.Units, sourceUnits, Unit.UnitType.UNIT_WEIGHT, 3) + " ";

                        // TOPSIDE AND BOTTOM
                        switch (geo_textile.ShearStrengthInputType)
                        {
                            // The three input types map to 0, 1 and 2. The same enum also decides
                            // which of the later per-soil sections this anchor appears in.
                            case GeosyntheticShearStrengthInputType.ADHESION_AND_FRICTION_ANGLE:
                                boltInfo += "ss_input: 0 ";
                                break;

                            case GeosyntheticShearStrengthInputType.DEFINED_RESISTANCE:
                                boltInfo += "ss_input: 1 ";
                                break;

                            case GeosyntheticShearStrengthInputType.ADHERENT_SOIL_FRICTION_FACTOR:
                                boltInfo += "ss_input: 2 ";
                                break;
                        }

                        // Both the coefficient and the friction factor are written on every
                        // geotextile line, whichever input type is active.
                        boltInfo += "coeff_interaction: " + geo_textile.CoefficientOfInteraction + " ";
                        boltInfo += "friction_factor: " + geo_textile.FrictionFactor + " ";

                        // OTHER STUFF
                        boltInfo += "gg_override: " + geo_textile.IgnoreOtherPartialFactors + " ";
                        // Free text goes through this helper rather than being written raw, since
                        // tokens on the line are split by spaces.
                        boltInfo += "gg_common_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(geo_textile.CommonType) + " ";
                        boltInfo += "gg_short_description: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(geo_textile.ShortCommonType) + " ";
                        // The reduction factors from here down are written as stored, without unit
                        // conversion.
                        boltInfo += "gg_creep: " + geo_textile.Creep + " ";
                        boltInfo += "gg_installation: " + geo_textile.Installation + " ";
                        boltInfo += "gg_deterioration: " + geo_textile.Deterioration + " ";
                        boltInfo += "gg_factor_of_safety: " + geo_textile.FactorOfSafety + " ";
                        boltInfo += "gg_long_term_strength: " + Units.SpecialConversions(geo_textile.LongTermStrength, _project.Units, sourceUnits, Unit.UnitType.LINE_LOAD, 3) + " ";
                        boltInfo += "gg_allowable_strength: " + Units.SpecialConversions(geo_textile.AllowableStrength, _project.Units, sourceUnits, Unit.UnitType.LINE_LOAD, 3) + " ";
                        boltInfo += "gg_chem: " + geo_textile.Chem + " ";
                        boltInfo += "gg_connections: " + geo_textile.Connections + " ";
                        boltInfo += "gg_extrap: " + geo_textile.Extrap + " ";
                        boltInfo += "gg_weather: " + geo_textile.Weather + " ";
                        // The enum is cast to int so its numeric value is written, not its name.
                        boltInfo += "gg_ff_type: " + (int)geo_textile.FrictionFactorFunctionType + " ";
                        boltInfo += "gg_ff_top: "+ geo_textile.FrictionFactorAtTop + " ";
                        boltInfo += "gg_ff_depth: "+ geo_textile.FrictionFactorAtReferenceDepth + " ";
                        // Reference elevation and depth for the friction factor are both LENGTH
                        // conversions.
                        boltInfo += "gg_ff_ref_elev: " + Units.SpecialConversions(geo_textile.FrictionFactorReferenceElevation, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        boltInfo += "gg_ff_ref_depth: " + Units.SpecialConversions(geo_textile.FrictionFactorReferenceDepth, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";

                        break;

                    // Grouted tieback adds plate capacity, bond strength and bond length to the
                    // end-anchored fields.
                    case BoltType.GROUTED_TIEBACK:
                        type = 2;

                        // Header with type 2.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Cast of BoltTypeProps to GroutedTieback; it throws if the props belong
                        // to another type.
                        GroutedTieback grouted_tieback = (GroutedTieback)(bolt.BoltTypeProps);

                        boltInfo += ForceOrientationToEngineFlag(grouted_tieback.ForceOrientation);
                        boltInfo += "sp: 1 ";
                        // TensileCapacity is written twice, as "cap" here and as
                        // "gt_tensile_capacity" below. The same holds for the plate capacity.
                        boltInfo += "cap: " + Units.SpecialConversions(grouted_tieback.TensileCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "pc: " + Units.SpecialConversions(grouted_tieback.PlateCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "bst: " + (grouted_tieback.MaterialDependent ? 1 : 0) + " ";     // 0 - use adhesion and friction angle inputs, 1 - used material define strength
                        // Bond strength is a force per length, so it uses LINE_LOAD.
                        boltInfo += "bs: " + Units.SpecialConversions(grouted_tieback.BondStrength, _project.Units, sourceUnits, Unit.UnitType.LINE_LOAD, 3) + " ";
                        // "bl:" reads differently depending on this flag. With the flag set it
                        // holds the percentage, unconverted. Otherwise it holds the bond length,
                        // converted to the target length units.
                        boltInfo += "bt: " + (grouted_tieback.UsePercentOfLength ? 1 : 0) + " ";         // 0 - set anchor length, 1 - use percent of slip surface depth
                        // Example: with UsePercentOfLength set and PercentOfLength 40, "bt: 1 bl:
                        // 40" is written. With the flag clear, BondLength is written converted to
                        // the target units.
                        boltInfo += "bl: " + (grouted_tieback.UsePercentOfLength ? grouted_tieback.PercentOfLength : Units.SpecialConversions(grouted_tieback.BondLength, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3)) + " ";
                        // Each optional capacity is written as a 0/1 flag followed by its value.
                        // The value is written even when the flag is 0.
                        boltInfo += "shear_cap_flag: " + (grouted_tieback.UseShearCapacity ? 1 : 0) + " ";
                        boltInfo += "shear_cap: " + Units.SpecialConversions(grouted_tieback.ShearCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "comp_cap_flag: " + (grouted_tieback.UseCompressionCapacity ? 1 : 0) + " ";
                        boltInfo += "comp_cap: " + Units.SpecialConversions(grouted_tieback.CompressionCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        // The "gt_" prefix keeps these names apart from the soil nail's "sn_" and
                        // the friction tieback's "fa_" keys.
                        boltInfo += "gt_common_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback.CommonType) + " ";
                        boltInfo += "gt_short_description: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback.ShortCommonType) + " ";
                        boltInfo += "gt_nut_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback.NutCapacityType) + " ";
                        boltInfo += "gt_plate_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback.PlateCapacityType) + " ";
                        boltInfo += "gt_tensile_capacity: " + Units.SpecialConversions(grouted_tieback.TensileCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "gt_plate_capacity: " + Units.SpecialConversions(grouted_tieback.PlateCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        break;

                    // Soil nail writes the grouted tieback fields without "bt" and "bl", and with
                    // "sn_" prefixes.
                    case BoltType.SOIL_NAIL:
                        type = 3;

                        // Header with type 3.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Cast to SoilNail; it throws on a props mismatch.
                        SoilNail soil_nail = (SoilNail)(bolt.BoltTypeProps);

                        boltInfo += ForceOrientationToEngineFlag(soil_nail.ForceOrientation);
                        boltInfo += "sp: 1 ";
                        // As in the tieback case, tensile and plate capacities are written twice:
                        // once with the short keys here and once with the prefixed keys below.
                        boltInfo += "cap: " + Units.SpecialConversions(soil_nail.TensileCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "pc: " + Units.SpecialConversions(soil_nail.PlateCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "bst: " + (soil_nail.MaterialDependent ? 1 : 0) + " ";     // 0 - use adhesion and friction angle inputs, 1 - used material define strength
                        boltInfo += "bs: " + Units.SpecialConversions(soil_nail.BondStrength, _project.Units, sourceUnits, Unit.UnitType.LINE_LOAD, 3) + " ";
                        // Shear and compression each pair a 0/1 flag with a converted value.
                        boltInfo += "shear_cap_flag: " + (soil_nail.UseShearCapacity ? 1 : 0) + " ";
                        boltInfo += "shear_cap: " + Units.SpecialConversions(soil_nail.ShearCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "comp_cap_flag: " + (soil_nail.UseCompressionCapacity ? 1 : 0) + " ";
                        boltInfo += "comp_cap: " + Units.SpecialConversions(soil_nail.CompressionCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        // Descriptive strings go through the same underscore helper as the
                        // geotextile and tieback strings.
                        boltInfo += "sn_common_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(soil_nail.CommonType) + " ";
                        boltInfo += "sn_short_description: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(soil_nail.ShortCommonType) + " ";
                        boltInfo += "sn_nut_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(soil_nail.NutCapacityType) + " ";
                        boltInfo += "sn_plate_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(soil_nail.PlateCapacityType) + " ";
                        boltInfo += "sn_tensile_capacity: " + Units.SpecialConversions(soil_nail.TensileCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "sn_plate_capacity: " + Units.SpecialConversions(soil_nail.PlateCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        break;

                    // This case combines the tieback capacities and bond length with a
                    // geotextile-style adhesion/friction interface and grout diameter.
                    case BoltType.GROUTED_TIEBACK_WITH_FRICTION:
                        type = 5;

                        // Header with type 5.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Cast to GroutedTiebackWithFriction; it throws on a props mismatch.
                        GroutedTiebackWithFriction grouted_tieback_with_friction = (GroutedTiebackWithFriction)(bolt.BoltTypeProps);

                        boltInfo += ForceOrientationToEngineFlag(grouted_tieback_with_friction.ForceOrientation);
                        boltInfo += "sp: 1 ";
                        // The short capacity keys again, repeated later under the "fa_" prefix.
                        boltInfo += "cap: " + Units.SpecialConversions(grouted_tieback_with_friction.TensileCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "pc: " + Units.SpecialConversions(grouted_tieback_with_friction.PlateCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        // Same bond-length rule as the plain grouted tieback: a percentage when
                        // the flag is set, the converted length otherwise.
                        boltInfo += "bt: " + (grouted_tieback_with_friction.UsePercentOfLength ? 1 : 0) + " ";         // 0 - set anchor length, 1 - use percent of slip surface depth
                        // Example: with UsePercentOfLength clear and BondLength 3 in project
                        // units, "bt: 0" is followed by 3 converted as a LENGTH.
                        boltInfo += "bl: " + (grouted_tieback_with_friction.UsePercentOfLength ? grouted_tieback_with_friction.PercentOfLength : Units.SpecialConversions(grouted_tieback_with_friction.BondLength, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3)) + " ";

                        // interface
                        boltInfo += "po_type: " + (grouted_tieback_with_friction.MaterialDependent ? 1 : 0) + " ";     // 0 - use adhesion and friction angle inputs, 1 - used material define strength
                        // Adhesion is converted as a PRESSURE. The friction angle on the next line
                        // is written unconverted.
                        boltInfo += "po_adh: " + Units.SpecialConversions(grouted_tieback_with_friction.Adhesion, _project.Units, sourceUnits, Unit.UnitType.PRESSURE, 3) + " ";
                        boltInfo += "po_fric: " + grouted_tieback_with_friction.FrictionAngle + " ";
                        // Grout diameter uses the LENGTH conversion.
                        boltInfo += "g_diam: " + Units.SpecialConversions(grouted_tieback_with_friction.GroutDiameter, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";

                        // Same shear-model mapping as the geotextile case. Models other than NONE
                        // and STANDARD add no "ss_mod" token.
                        switch (grouted_tieback_with_friction.ShearStrengthModel)
                        {
                            case BoltShearStrengthModel.NONE:
                                boltInfo += "ss_mod: 2 ";
                                break;

                            case BoltShearStrengthModel.STANDARD:
                                boltInfo += "ss_mod: 1 ";
                                break;

                            default:
                                break;
                        }

                        // shear capacity
                        boltInfo += "shear_cap_flag: " + (grouted_tieback_with_friction.UseShearCapacity ? 1 : 0) + " ";
                        // The shear flag and value are written together, the value regardless of
                        // the flag.
                        boltInfo += "shear_cap: " + Units.SpecialConversions(grouted_tieback_with_friction.ShearCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        // The compression flag and value follow the same pattern.
                        boltInfo += "comp_cap_flag: " + (grouted_tieback_with_friction.UseCompressionCapacity ? 1 : 0) + " ";
                        boltInfo += "comp_cap: " + Units.SpecialConversions(grouted_tieback_with_friction.CompressionCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        // Same constant token as in the geotextile and helical cases.
                        boltInfo += "gg_ue: 1 ";

                        // These descriptive fields share the "fa_" prefix.
                        boltInfo += "fa_common_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback_with_friction.CommonType) + " ";
                        boltInfo += "fa_short_description: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback_with_friction.ShortCommonType) + " ";
                        boltInfo += "fa_nut_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback_with_friction.NutCapacityType) + " ";
                        boltInfo += "fa_plate_type: " + ChangeEmptyStringOrReplaceSpacesWithUnderscores(grouted_tieback_with_friction.PlateCapacityType) + " ";
                        boltInfo += "fa_tensile_capacity: " + Units.SpecialConversions(grouted_tieback_with_friction.TensileCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "fa_plate_capacity: " + Units.SpecialConversions(grouted_tieback_with_friction.PlateCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        break;

                    // Micro pile writes no force-orientation token. Its direction comes from its
                    // own enum below.
                    case BoltType.MICRO_PILE:
                        type = 6;

                        // Header with type 6.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Cast to MicroPile; it throws on a props mismatch.
                        MicroPile micro_pile = (MicroPile)(bolt.BoltTypeProps);

                        boltInfo += "sp: 1 ";
                        // Pile shear strength uses the STRENGTH conversion.
                        boltInfo += "mpss: " + Units.SpecialConversions(micro_pile.PileShearStrength, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        // Only the two listed directions write a token. Any other value leaves
                        // "mpforcedirection" out.
                        switch (micro_pile.ForceDirection)
                        {
                            case MicroPileForceDirection.SLIP_SURFACE_ENTRY:
                                boltInfo += "mpforcedirection: 0 ";
                                break;

                            case MicroPileForceDirection.BOLT_AXIS:
                                boltInfo += "mpforcedirection: 1 ";
                                break;
                        }

                        break;

                    // The braces scope the local functions and variables, so both branches can
                    // declare user_defined.
                    case BoltType.SLIDE_USER_DEFINED:
                    {
                        // Type 9 is written in both the legacy and the current format.
                        type = 9;

                        // The installed Slide2 version picks the format. Versions at or below
                        // UserDefinedLegacyVersion get names only; newer ones get the full
                        // capacity curves.
                        GetSlide2InstalledVersion(out double version);
                        // Legacy branch: each failure type is written as a name token, with no
                        // curve data.
                        if (version <= UserDefinedLegacyVersion)
                        {
                            // Header with type 9 in the legacy format.
                            boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                            boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                            // Local function that appends to the enclosing boltInfo. It writes a
                            // name only for failure types that count toward capacity, are defined
                            // as a FUNCTION, and have at least one point, so this branch can write
                            // from zero to five names.
                            void WriteFTName(SlideFailureType p)
                            {
                                if (p.ConsiderCapacityType && p.DefType == SlideFailureType.eDefinitionType.FUNCTION && p.functionPoints.Count > 0)
                                {
                                    // The name is the bolt name plus the failure-type string. A
                                    // space in the bolt name is replaced by an underscore so it
                                    // stays one token.
                                    boltInfo += "name: " + bolt.Name.Replace(" ", "_") + "_" + SlideUserDefinedBolt.eFailureTypeToString(p.FailureType) + " ";
                                }
                            }

                            // Cast to SlideUserDefinedBolt; it throws on a props mismatch.
                            SlideUserDefinedBolt user_defined = (SlideUserDefinedBolt)(bolt.BoltTypeProps);

                            // Legacy flag helper with the "udfo_ang" key. The current branch uses
                            // UserDefinedForceOrientationToEngineFlag and "udn_ang".
                            boltInfo += UserDefinedForceOrientationToEngineFlagDeprecated(user_defined.ForceOrientation);
                            boltInfo += "udfo_ang: 30 ";

                            // Failure types are written in a fixed order: tensile, pullout,
                            // stripping, shear, compression.
                            WriteFTName(((SlideUserDefinedBolt)bolt.BoltTypeProps).Tensile);
                            WriteFTName(((SlideUserDefinedBolt)bolt.BoltTypeProps).Pullout);
                            WriteFTName(((SlideUserDefinedBolt)bolt.BoltTypeProps).Stripping);
                            WriteFTName(((SlideUserDefinedBolt)bolt.BoltTypeProps).Shear);
                            WriteFTName(((SlideUserDefinedBolt)bolt.BoltTypeProps).Compression);
                        }
                        else
                        {
                            // Current format: after the header, the line carries the bolt ID and
                            // all five failure types in full.
                            boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                            boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";
                            // bolt_id appears only in this branch.
                            boltInfo += "bolt_id: " + bolt.ID + " ";

                            // Writes one failure type's definition in full, whatever its flags. An
                            // empty point list writes "num_points: 0" and no point tokens.
                            void FailureTypeSaving(SlideFailureType ya)
                            {
                                boltInfo += "failure_type: " + SlideUserDefinedBolt.eFailureTypeToString(ya.FailureType) + " ";
                                boltInfo += "consider_capacity_type: " + (ya.ConsiderCapacityType ? "1" : "0") + " ";
                                // DefType is written by its numeric enum value.
                                boltInfo += "def_type: " + (int)ya.DefType + " ";
                                boltInfo += "constant_value: " + ya.ConstantValue + " ";
                                boltInfo += "num_points: " + ya.functionPoints.Count + " ";
                                int ctr = 0;
                                // Points are numbered from 0 in list order. Example: two points
                                // give "point: 0 …" then "point: 1 …". Distance and capacity are
                                // written without unit conversion.
                                foreach (UserDefSupportPoints point in ya.functionPoints)
                                {
                                    boltInfo += "point: " + ctr + " distance: " + point.Distance + " capacity: " + point.Capacity + " ";
                                    ctr++;
                                }
                            }

                            // Cast to SlideUserDefinedBolt again, after the local function is
                            // declared.
                            SlideUserDefinedBolt user_defined = (SlideUserDefinedBolt)(bolt.BoltTypeProps);

                            // The current-format orientation helper.
                            boltInfo += UserDefinedForceOrientationToEngineFlag(user_defined.ForceOrientation);
                            boltInfo += "udn_ang: 30 ";

                            // Same fixed order as the legacy branch: tensile, pullout, stripping,
                            // shear, compression.
                            FailureTypeSaving(((SlideUserDefinedBolt)bolt.BoltTypeProps).Tensile);
                            FailureTypeSaving(((SlideUserDefinedBolt)bolt.BoltTypeProps).Pullout);
                            FailureTypeSaving(((SlideUserDefinedBolt)bolt.BoltTypeProps).Stripping);
                            FailureTypeSaving(((SlideUserDefinedBolt)bolt.BoltTypeProps).Shear);
                            FailureTypeSaving(((SlideUserDefinedBolt)bolt.BoltTypeProps).Compression);
                        }
                        // The break sits inside the case's braces, after both branches.
                        break;
                    }

                    // Launched soil nail is described by bar and tube geometry, yield stresses and
                    // bond strength. It writes no capacity or orientation token.
                    case BoltType.LAUNCHED_SOIL_NAIL:
                        type = 8;

                        // Header with type 8.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Cast to LaunchedSoilNailBolt; it throws on a props mismatch.
                        LaunchedSoilNailBolt launched_soil_nail = (LaunchedSoilNailBolt)(bolt.BoltTypeProps);

                        boltInfo += "sp: 1 ";
                        // Diameters are LENGTH conversions.
                        boltInfo += "bar_diam: " + Units.SpecialConversions(launched_soil_nail.InnerBarDiameter, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        boltInfo += "out_tube_diam: " + Units.SpecialConversions(launched_soil_nail.OuterTubeOutsideDiameter, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        boltInfo += "in_tube_diam: " + Units.SpecialConversions(launched_soil_nail.OuterTubeInsideDiameter, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        // Yield stresses are PRESSURE conversions.
                        boltInfo += "bar_yield: " + Units.SpecialConversions(launched_soil_nail.InnerBarYieldStress, _project.Units, sourceUnits, Unit.UnitType.PRESSURE, 3) + " ";
                        boltInfo += "tube_yield: " + Units.SpecialConversions(launched_soil_nail.OuterTubeYieldStress, _project.Units, sourceUnits, Unit.UnitType.PRESSURE, 3) + " ";
                        boltInfo += "bs: " + Units.SpecialConversions(launched_soil_nail.BondStrength, _project.Units, sourceUnits, Unit.UnitType.LINE_LOAD, 3) + " ";
                        // The enum is written as its numeric value.
                        boltInfo += "resistance_type: " + (int)(launched_soil_nail.ResistanceType) + " ";

                        break;

                    // Adds no tokens; the partial-factor tokens after the switch are still
                    // appended.
                    case BoltType.SOIL_CLIP_ANCHOR:

                        break;

                    // UNUSED is handled the same way as SOIL_CLIP_ANCHOR.
                    case BoltType.UNUSED:
                        break;

                    // Helical anchor writes capacities first, then shaft and helix geometry.
                    case BoltType.HELICAL_ANCHOR:

                        // Type 11.
                        type = 11;

                        // Header with type 11.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Cast to HelicalAnchorBolt; it throws on a props mismatch.
                        HelicalAnchorBolt helical_anchor = (HelicalAnchorBolt)(bolt.BoltTypeProps);

                        boltInfo += "cap: " + Units.SpecialConversions(helical_anchor.TensileCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "sp: 1 ";
                        // The head assembly capacity is written under the plate capacity key "pc".
                        boltInfo += "pc: " + Units.SpecialConversions(helical_anchor.HeadAssemblyCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "po_type: " + (helical_anchor.MaterialDependent ? 1 : 0) + " ";     // 0 - use adhesion and friction angle inputs, 1 - used material define strength
                        // The shear and compression flag/value pairs match the tieback cases.
                        boltInfo += "shear_cap_flag: " + (helical_anchor.UseShearCapacity ? 1 : 0) + " ";
                        boltInfo += "shear_cap: " + Units.SpecialConversions(helical_anchor.ShearCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";
                        boltInfo += "comp_cap_flag: " + (helical_anchor.UseCompressionCapacity ? 1 : 0) + " ";
                        boltInfo += "comp_cap: " + Units.SpecialConversions(helical_anchor.CompressionCapacity, _project.Units, sourceUnits, Unit.UnitType.STRENGTH, 3) + " ";

                        // Constant token, as in the geotextile case.
                        boltInfo += "gg_ue: 1 ";

                        // Unlike the other cases, orientation comes after the capacities here.
                        boltInfo += ForceOrientationToEngineFlag(helical_anchor.ForceOrientation);
                        // The shaft type is written as its enum number, and it decides what the
                        // next token holds.
                        boltInfo += "ha_shafttype: " + (int)helical_anchor.ShaftType + " ";
                        // A ROUND shaft writes its diameter; any other shaft type writes
                        // ShaftWidth. Either is converted as a LENGTH.
                        boltInfo += "ha_shaftdim: " + Units.SpecialConversions((((helical_anchor.ShaftType) == (HelicalAnchorBolt.eShaftType.ROUND)) ? helical_anchor.ShaftDiameter : helical_anchor.ShaftWidth), _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        // Count of helices, written as stored.
                        boltInfo += "ha_num_plates: " + helical_anchor.NumberOfHelices + " ";
                        // Helix diameter and spacing are LENGTH conversions.
                        boltInfo += "ha_averagediameter: " + Units.SpecialConversions(helical_anchor.HelixDiameter, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        boltInfo += "ha_spacing: " + Units.SpecialConversions(helical_anchor.HelixSpacing, _project.Units, sourceUnits, Unit.UnitType.LENGTH, 3) + " ";
                        break;

                    // RS Pile settings are read through GetRSPileBolt rather than by casting
                    // BoltTypeProps.
                    case BoltType.RS_PILE:

                        // Type 7.
                        type = 7;

                        // Header with type 7.
                        boltInfo += "anchor" + cnt + " = " + "type: " + type + " ";
                        boltInfo += "fa: " + (bolt.ActiveApplication ? 0 : 1) + " ";

                        // Maximum soil displacement is written without unit conversion.
                        boltInfo += "soil_disp: " + bolt.GetRSPileBolt.MaximumSoilDisplacement + " ";
                        // Inverted flag: UseMaximumSoilDisplacement set writes 0, clear writes 1.
                        boltInfo += "soil_type_disp: " + (bolt.GetRSPileBolt.UseMaximumSoilDisplacement ? "0" : "1") + " ";
                        // Also inverted: ApplyBatter set writes 0.
                        boltInfo += "use_battered_config: " + (bolt.GetRSPileBolt.ApplyBatter ? "0" : "1") + " ";
                        // ValuesLocation is written as its enum number.
                        boltInfo += "include_slope_batter_settings: " + (int)bolt.GetRSPileBolt.ValuesLocation + " ";
                        // The file name is appended directly, not passed through the underscore
                        // helper.
                        boltInfo += "rspile_filename: " + bolt.GetRSPileBolt.RSPileFileName + " ";
                        break;

                    default:
                        break;
                }

                // Every bolt except user-defined ones gets the partial-factor tokens. Bolts whose
                // case wrote nothing still get them.
                if (bolt.BoltType != BoltType.SLIDE_USER_DEFINED)
                {
                    // The design standard flag is project-wide, so it is the same for every bolt
                    // on the list.
                    bool ds_flag = _project.DesignStandardSetting.DesignStandardInUse;
                    boltInfo += "ds_flag: " + $"{(ds_flag ? 1 : 0)}" + " ";

                    // Only geotextiles can set this. The && short-circuits, so GetGeoTextile is
                    // read only for them. The flag is set by a non-blank CommonType other than
                    // "None", or by custom manufacturer factors.
                    bool ct_flag = (bolt.BoltType == BoltType.GEOTEXTILE && (!string.IsNullOrWhiteSpace(bolt.GetGeoTextile.CommonType) && bolt.GetGeoTextile.CommonType != "None" ||
                                                                              bolt.GetGeoTextile.DefineCustomManufacturerFactors));
                    boltInfo += "ct_flag: " + $"{(ct_flag ? 1 : 0)}" + " ";

                    // if both are true, use ManufacturerType else use DesignStandard. Default is None.
                    int applied_factor = 0;
                    // The manufacturer factor takes priority. Example: a geotextile with
                    // CommonType "None", no custom factors and a design standard in use gives
                    // ct_flag 0, ds_flag 1, and writes the DesignStandard value.
                    if (ct_flag)
                    {
                        applied_factor = (int)PartialFactorType.ManufacturerType;
                    }
                    else if (ds_flag)
                    {
                        applied_factor = (int)PartialFactorType.DesignStandard;
                    }
                    
                    // The factor is written as the numeric value of PartialFactorType.
                    boltInfo += "applied_factor: " + applied_factor.ToString() + " ";
                }

                // The counter advances for every bolt, written or not. This keeps anchorN equal to
                // the bolt's position in the list, which the later sections count the same way.
                ++cnt;
                
                // Writes the assembled line at the current indent.
                fileWriter.WriteLine(boltInfo);
            }

            // Closes the indent opened for the anchor lines. The blank line that follows separates
            // the sections.
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            // Write the properties of the different materials
            fileWriter.WriteLine("bond strengths:");
            fileWriter.AddOneIndent();

            // Restarts numbering so "anchorN" here names the same bolt as in "anchor types".
            cnt = 1;

            // Lists per-soil bond strengths for anchors that pass the check with argument true.
            foreach (var anchor in slideBolts)
            {
                // An anchor that fails the check writes nothing, but the counter still advances
                // below.
                if (anchor.IsMaterialDependentPulloutStrength(true))
                {
                    // Each qualifying anchor gets its own indented sub-block of soil lines.
                    fileWriter.WriteLine("anchor" + cnt + ":");
                    fileWriter.AddOneIndent();

                    foreach (AnchorPulloutStrength materialStrength in anchor.anchor_pullout_strengths)
                    {
                        // Soils are labelled by their one-based place in _lstMaterialsToExport,
                        // not by soilID.
                        int ndx = GetOneBasedPropertyIndexFromLst(materialStrength.soilID, _lstMaterialsToExport);

                        // Bond strength is written as stored, with no unit conversion.
                        fileWriter.WriteLine("soil" + ndx + " = " + materialStrength.bond_strength);
                    }

                    fileWriter.RemoveOneIndent();
                }

                // Advances for every anchor, listed or not.
                ++cnt;
            }

            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            // Adhesion and friction angle pairs, for anchors that pass the check with argument
            // false.
            fileWriter.WriteLine("pullout strengths:");
            fileWriter.AddOneIndent();

            // Restarts numbering to match the first section.
            cnt = 1;

            foreach (var anchor in slideBolts)
            {
                if (anchor.IsMaterialDependentPulloutStrength(false))
                {
                    // Non-geotextile anchors always qualify here. Geotextiles qualify only with
                    // the adhesion/friction input.
                    if (anchor.BoltType != BoltType.GEOTEXTILE || (anchor.BoltType == BoltType.GEOTEXTILE && anchor.GetGeoTextile.ShearStrengthInputType == GeosyntheticShearStrengthInputType.ADHESION_AND_FRICTION_ANGLE))
                    { 
                        fileWriter.WriteLine("anchor" + cnt + ":");
                        fileWriter.AddOneIndent();

                        foreach (AnchorPulloutStrength materialStrength in anchor.anchor_pullout_strengths)
                        {
                            int ndx = GetOneBasedPropertyIndexFromLst(materialStrength.soilID, _lstMaterialsToExport);

                            // Each soil line holds two space-separated values: adhesion, then
                            // friction angle.
                            fileWriter.WriteLine("soil" + ndx + " = " + materialStrength.adhesion + " " + materialStrength.friction_angle);
                        }

                        fileWriter.RemoveOneIndent();
                    }
                }

                // Advances for every anchor, listed or not.
                ++cnt;
            }

            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            // Holds geotextiles that use defined-resistance input. A geotextile lands in at most
            // one of this section, the previous one and the next, according to its input type.
            fileWriter.WriteLine("coefficient interaction:");
            fileWriter.AddOneIndent();

            // Restarts numbering to match the first section.
            cnt = 1;

            foreach (var anchor in slideBolts)
            {
                if (anchor.IsMaterialDependentPulloutStrength(false))
                {
                    // Only geotextiles with DEFINED_RESISTANCE input are listed here.
                    if (anchor.BoltType == BoltType.GEOTEXTILE && anchor.GetGeoTextile.ShearStrengthInputType == GeosyntheticShearStrengthInputType.DEFINED_RESISTANCE)
                    {
                        fileWriter.WriteLine("anchor" + cnt + ":");
                        fileWriter.AddOneIndent();

                        foreach (AnchorPulloutStrength materialStrength in anchor.anchor_pullout_strengths)
                        {
                            int ndx = GetOneBasedPropertyIndexFromLst(materialStrength.soilID, _lstMaterialsToExport);

                            // One coefficient per exported soil, written as stored.
                            fileWriter.WriteLine("soil" + ndx + " = " + materialStrength.coefficient_of_interaction);
                        }

                        fileWriter.RemoveOneIndent();
                    }
                }

                // Advances for every anchor, listed or not.
                ++cnt;
            }

            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            // Holds geotextiles that use the adherent-soil friction factor input.
            fileWriter.WriteLine("friction factor:");
            fileWriter.AddOneIndent();

            // Restarts numbering to match the first section.
            cnt = 1;

            foreach (var anchor in slideBolts)
            {
                if (anchor.IsMaterialDependentPulloutStrength(false))
                {
                    // Only geotextiles with ADHERENT_SOIL_FRICTION_FACTOR input are listed here.
                    if (anchor.BoltType == BoltType.GEOTEXTILE && anchor.GetGeoTextile.ShearStrengthInputType == GeosyntheticShearStrengthInputType.ADHERENT_SOIL_FRICTION_FACTOR)
                    {
                        fileWriter.WriteLine("anchor" + cnt + ":");
                        fileWriter.AddOneIndent();

                        foreach (AnchorPulloutStrength materialStrength in anchor.anchor_pullout_strengths)
                        {
                            int ndx = GetOneBasedPropertyIndexFromLst(materialStrength.soilID, _lstMaterialsToExport);

                            // One friction factor per exported soil, written as stored.
                            fileWriter.WriteLine("soil" + ndx + " = " + materialStrength.friction_factor);
                        }

                        fileWriter.RemoveOneIndent();
                    }
                }

                // Advances for every anchor, listed or not.
                ++cnt;
            }

            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            // Nothing shown here returns false; every path through the method ends at this line.
            return true;
        }
    }

}
