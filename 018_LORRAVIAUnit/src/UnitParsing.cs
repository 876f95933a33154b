/*
 * Holds the fixed vocabulary for the unit library. A nested table maps each measurement category
 * to the text symbols it accepts and the Units value each symbol denotes. Alongside it sit string
 * constants for those symbols, numeric conversion factors, and the enums for categories, units,
 * prefixes and error kinds. A symbol is resolved in two steps, first by UnitType to pick an inner
 * table and then by the symbol string, so the same text can mean different units in different
 * categories. Nothing here parses or converts on its own; it supplies data that other code reads.
 */
using System.Collections.Generic;

namespace LORRAVIA.Unit
{
    /// <summary>
    /// The table is built from its own string literals rather than from the constants below, so a
    /// symbol changed in one place must be changed in the other by hand. Twin categories such as
    /// LENGTH and VERY_SMALL_LENGTH, AREA and VERY_SMALL_AREA, BOND_STRENGTH_FORCE_PER_LENGTH and
    /// STIFFNESS, and JOINT_STIFFNESS_PRESSURE_PER_LENGTH and PRESSURE_PER_LENGTH have identical
    /// contents. Each twin is a separate dictionary instance, so editing one leaves the other as it
    /// was.
    /// </summary>
    public class UnitSymbols
    {
        /// <summary>
        /// Lookups use the default string comparer, so they are case-sensitive: "L" finds Litre but
        /// "l" does not. The same text can map differently by category: "tonnes" is MetricTon under
        /// MASS but ForceTonnes under FORCE. UNITLESS, ERROR, TIME, MASS_PER_TIME, ANGLE_PER_TIME,
        /// ENERGY, PERCENT, NODAL_MASS, DENSITY and ACCELERATION have no entry, so indexing the
        /// outer table with them throws KeyNotFoundException. VOLUME_PER_VOLUME maps the empty
        /// string to Unitless.
        /// </summary>
        internal static Dictionary<UnitType, Dictionary<string, Units>> AllUnitSymbols = new Dictionary<UnitType, Dictionary<string, Units>>()
        {
            [UnitType.MASS] = new Dictionary<string, Units>() {
                { "g", Units.Gram },
                { "tons", Units.Ton },
                { "tonnes", Units.MetricTon },
                { "lb", Units.Pound },
                { "sl", Units.Slug },
                { "imptn", Units.LongTon },
            },
            [UnitType.LENGTH] = new Dictionary<string, Units>() {
                { "m", Units.Metre },
                { "ft", Units.Foot },
                { "in", Units.Inch },
                { "yd", Units.Yard }
            },
            [UnitType.VERY_SMALL_LENGTH] = new Dictionary<string, Units>() {
                { "m", Units.Metre },
                { "ft", Units.Foot },
                { "in", Units.Inch },
                { "yd", Units.Yard }
            },
            [UnitType.AREA] = new Dictionary<string, Units>() {
                { "ft2", Units.SquareFoot },
                { "m2", Units.SquareMetre },
                { "in2", Units.SquareInch },
                { "yd2", Units.SquareYard }
            },
            [UnitType.VERY_SMALL_AREA] = new Dictionary<string, Units>() {
                { "ft2", Units.SquareFoot },
                { "m2", Units.SquareMetre },
                { "in2", Units.SquareInch },
                { "yd2", Units.SquareYard }
            },
            [UnitType.VOLUME] = new Dictionary<string, Units>() {
                { "m3", Units.CubicMetre },
                { "ft3", Units.CubicFoot },
                { "in3", Units.CubicInch },
                { "yd3", Units.CubicYard },
                { "L", Units.Litre },
            },
            [UnitType.FORCE] = new Dictionary<string, Units>() {
                { "n", Units.Newton },
                { "kip", Units.Kip },
                { "lbf", Units.PoundForce },
                { "tonnes", Units.ForceTonnes },
                { "tons", Units.ForceTons },
                { "lb", Units.ForcePounds },
            },
            [UnitType.PRESSURE] = new Dictionary<string, Units>() {
                { "pa", Units.Pascal },
                { "psi", Units.PoundPerSquareInch },
                { "psf", Units.PoundPerSquareFoot },
                { "ksi", Units.KipPerSquareInch },
                { "ksf", Units.KilopoundPerSquareFoot },
                { "tonnes/m2", Units.TonnesPerSquareMeter },
                { "tons/ft2", Units.TonsPerSquareFoot },
            },
            [UnitType.UNIT_WEIGHT] = new Dictionary<string, Units>() {
                { "n/m3", Units.NewtonPerCubicMetre },
                { "tonnes/m3", Units.TonnesPerCubicMetre },
                { "tn/ft3", Units.TonsPerCubicFoot },
                { "kips/ft3", Units.KipsPerCubicFoot },
                { "lbs/ft3", Units.PoundsPerCubicFoot },
            },
            [UnitType.BOND_STRENGTH_FORCE_PER_LENGTH] = new Dictionary<string, Units>() {
                { "n/m", Units.NewtonPerMetre },
                { "tonnes/m", Units.TonnesPerMetre },
                { "tons/ft", Units.TonsPerFoot },
                { "kips/ft", Units.KipsPerFoot },
                { "lbs/ft", Units.PoundsPerFoot },
            },
            [UnitType.STIFFNESS] = new Dictionary<string, Units>() {
                { "n/m", Units.NewtonPerMetre },
                { "tonnes/m", Units.TonnesPerMetre },
                { "tons/ft", Units.TonsPerFoot },
                { "kips/ft", Units.KipsPerFoot },
                { "lbs/ft", Units.PoundsPerFoot },
            },
            [UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH] = new Dictionary<string, Units>() {
                { "pa/m", Units.PascalPerMetre },
                { "tonnes/m2/m", Units.TonnesPerSquareMetrePerMetre },
                { "tons/ft2/ft", Units.TonsPerSquareFootPerFoot },
                { "ksf/ft", Units.KsfPerFoot },
                { "psf/ft", Units.PsfPerFoot },
            },
            [UnitType.PRESSURE_PER_LENGTH] = new Dictionary<string, Units>() {
                { "pa/m", Units.PascalPerMetre },
                { "tonnes/m2/m", Units.TonnesPerSquareMetrePerMetre },
                { "tons/ft2/ft", Units.TonsPerSquareFootPerFoot },
                { "ksf/ft", Units.KsfPerFoot },
                { "psf/ft", Units.PsfPerFoot },
            },
            [UnitType.MOMENT_OF_INERTIA] = new Dictionary<string, Units>() {
                { "m4", Units.MetreFourth },
                { "ft4", Units.FeetFourth },
            },
            [UnitType.LENGTH_PER_TIME] = new Dictionary<string, Units>() {
                { "m/day", Units.MetrePerDay },
                { "ft/day", Units.FeetPerDay }
            },
            [UnitType.VOLUME_PER_TIME] = new Dictionary<string, Units>() {
                { "m3/day", Units.CubicMetrePerDay },
                { "ft3/day", Units.CubicFootPerDay }
            },
            [UnitType.PERMEABILITY] = new Dictionary<string, Units>() {
                { "m/s", Units.MetrePerSecond },
                { "ft/s", Units.FeetPerSecond }
            },
            [UnitType.ANGLE] = new Dictionary<string, Units>() {
                { "°", Units.Degree },
                { "rev", Units.Revolution }
            },
            [UnitType.INVERSE_PRESSURE] = new Dictionary<string, Units>()
            {
                { "1/pa", Units.InversePascal },
                { "1/tonnes/m2", Units.OnePerTonnesPerSquareMetre },
                { "1/ton/ft2", Units.OnePerTonPerSquareFoot },
                { "1/ksf", Units.InverseKsf },
                { "1/psf", Units.InversePsf }
            },
            [UnitType.WEIGHT] = new Dictionary<string, Units>()
            {
                { "g/m", Units.GramPerMetre },
                { "lbs/ft", Units.WeightPoundsPerFoot }
            },
            [UnitType.VOLUME_PER_VOLUME] = new Dictionary<string, Units>()
            {
                { "", Units.Unitless }
            }
        };

        // length
        public const string Metre = "m";
        public const string Inch = "in";
        public const string Foot = "ft";
        public const string Yard = "yd";

        // mass
        public const string Gram = "g";
        /// <summary>
        /// MetricTon, Pound and Ton also serve as force symbols, because the FORCE table reuses
        /// "tonnes", "lb" and "tons" for ForceTonnes, ForcePounds and ForceTons.
        /// </summary>
        public const string MetricTon = "tonnes";
        public const string Pound = "lb";
        public const string Slug = "sl";
        public const string Ton = "tons";
        public const string LongTon = "imptn";

        // area
        public const string SquareMetre = "m2";
        public const string SquareFoot = "ft2";
        public const string SquareInch = "in2";
        public const string SquareYard = "yd2";

        // volume
        public const string CubicMetre = "m3";
        /// <summary>
        /// Litre is the only upper-case symbol, so with case-sensitive lookup "L" matches and "l"
        /// does not.
        /// </summary>
        public const string Litre = "L";
        public const string CubicFoot = "ft3";
        public const string CubicInch = "in3";
        public const string CubicYard = "yd3";

        // angle
        public const string Degree = "°";
        /// <summary>
        /// Degree is the non-ASCII character °, so a textual spelling such as "deg" is not a key of
        /// the ANGLE table.
        /// </summary>
        public const string Revolution = "rev";

        // force
        public const string Newton = "n";
        /// <summary>
        /// Newton is the lower-case "n", as in the FORCE table, so a case-sensitive lookup of "N"
        /// finds nothing.
        /// </summary>
        public const string PoundForce = "lbf";
        public const string Kip = "kip";

        // pressure
        public const string Pascal = "pa";
        /// <summary>
        /// Constant names here do not always match the Units member their text maps to; for
        /// example, "psi" maps to Units.PoundPerSquareInch. Pascal, like Newton, is lower-case.
        /// </summary>
        public const string PoundforcePerSquareInch = "psi";
        public const string PoundforcePerSquareFoot = "psf";
        public const string KipPerSquareInch = "ksi";
        public const string KilopoundPerSquareFoot = "ksf";
        public const string TonnesPerSquareMeter = "tonnes/m2";
        public const string TonsPerSquareFoot = "tons/ft2";

        // unit weight
        public const string NewtonPerCubicMetre = "n/m3";
        public const string TonnesPerCubicMetre = "tonnes/m3";
        /// <summary>
        /// This symbol abbreviates tons as "tn", unlike "tons" elsewhere, so "tons/ft3" is not a
        /// key of the UNIT_WEIGHT table.
        /// </summary>
        public const string TonsPerCubicFoot = "tn/ft3";
        public const string KipsPerCubicFoot = "kips/ft3";
        public const string PoundsPerCubicFoot = "lbs/ft3";

        // bond / joint strength force per length
        public const string NewtonPerMetre = "n/m";
        /// <summary>
        /// These five strings are keys of both the BOND_STRENGTH_FORCE_PER_LENGTH and STIFFNESS
        /// tables with the same Units. "lbs/ft" is also the WEIGHT key for WeightPoundsPerFoot,
        /// which has no constant of its own.
        /// </summary>
        public const string TonnesPerMetre = "tonnes/m";
        public const string TonsPerFoot = "tons/ft";
        public const string KipsPerFoot = "kips/ft";
        public const string PoundsPerFoot = "lbs/ft";

        // joint stiffness pressure per length
        public const string PascalPerMetre = "pa/m";
        /// <summary>
        /// These strings are keys of both the JOINT_STIFFNESS_PRESSURE_PER_LENGTH and
        /// PRESSURE_PER_LENGTH tables, mapped to the same Units.
        /// </summary>
        public const string TonnesPerSquareMetrePerMetre = "tonnes/m2/m";
        public const string TonsPerSquareFootPerFoot = "tons/ft2/ft";
        public const string KsfPerFoot = "ksf/ft";
        public const string PsfPerFoot = "psf/ft";

        // moment of inertia
        public const string MetreFourth = "m4";
        public const string FeetFourth = "ft4";

        // length per time
        public const string MetrePerDay = "m/day";
        public const string FeetPerDay = "ft/day";

        // permeability
        public const string MetrePerSecond = "m/s";
        public const string FeetPerSecond = "ft/s";

        // volume per time
        public const string CubicMetrePerDay = "m3/day";
        public const string CubicFootPerDay = "ft3/day";

        // inverse pressure
        public const string InversePascal = "1/pa";
        public const string OnePerTonnesPerSquareMetre = "1/tonnes/m2";
        /// <summary>
        /// This symbol uses singular "ton" while the pressure symbol is "tons/ft2". An inverse
        /// symbol therefore cannot always be formed by putting "1/" before the pressure symbol,
        /// though it works for "pa", "tonnes/m2", "ksf" and "psf".
        /// </summary>
        public const string OnePerTonPerSquareFoot = "1/ton/ft2";
        public const string InverseKsf = "1/ksf";
        public const string InversePsf = "1/psf";

        // weight
        public const string GramPerMetre = "g/m";
    }

    /// <summary>
    /// None is the zero value, so an unassigned PrefixTypes field reads None.
    /// </summary>
    internal enum PrefixTypes
    {
        None,
        SI
    }

    /// <summary>
    /// DefaultUsage is the zero value and so the default.
    /// </summary>
    internal enum PrefixUsageTypes
    {
        DefaultUsage,
        AllUnits
    }

    /// <summary>
    /// Members are numbered implicitly from 0 in declaration order, so UNITLESS is the default
    /// value. Inserting a member changes the integer of every member after it.
    /// </summary>
    public enum UnitType
    {
        UNITLESS,
        ERROR,
        UNIT_WEIGHT,
        PRESSURE,
        LENGTH,
        VERY_SMALL_LENGTH,
        FORCE,
        AREA,
        VERY_SMALL_AREA,
        BOND_STRENGTH_FORCE_PER_LENGTH,
        JOINT_STIFFNESS_PRESSURE_PER_LENGTH,
        MOMENT_OF_INERTIA,
        LENGTH_PER_TIME,
        VOLUME_PER_TIME,
        MASS,
        PERMEABILITY,
        STIFFNESS,
        VOLUME,
        ANGLE,
        PRESSURE_PER_LENGTH,
        VOLUME_PER_VOLUME,
        INVERSE_PRESSURE,
        WEIGHT,
        TIME,
        MASS_PER_TIME,
        ANGLE_PER_TIME,
        ENERGY,
        PERCENT,
        NODAL_MASS,
        DENSITY,
        ACCELERATION
    }

    /// <summary>
    /// Numbered implicitly from 0, so None is the default. None is distinct from Unitless, which is
    /// the unit the table assigns to the empty symbol under VOLUME_PER_VOLUME.
    /// </summary>
    public enum Units
    {
        None,
        Unitless,
        Pascal,
        PoundPerSquareInch,
        PoundPerSquareFoot,
        KipPerSquareInch,
        KilopoundPerSquareFoot,
        TonnesPerSquareMeter,
        TonsPerSquareFoot,
        NewtonPerCubicMetre,
        TonnesPerCubicMetre,
        TonsPerCubicFoot,
        KipsPerCubicFoot,
        PoundsPerCubicFoot,
        Metre,
        Inch,
        Foot,
        Yard,
        Newton,
        PoundForce,
        Kip,
        ForceTonnes,
        ForceTons,
        ForcePounds,
        SquareMetre,
        SquareInch,
        SquareFoot,
        SquareYard,
        NewtonPerMetre,
        TonnesPerMetre,
        TonsPerFoot,
        KipsPerFoot,
        PoundsPerFoot,
        PascalPerMetre,
        TonnesPerSquareMetrePerMetre,
        TonsPerSquareFootPerFoot,
        KsfPerFoot,
        PsfPerFoot,
        MetreFourth,
        FeetFourth,
        MetrePerDay,
        FeetPerDay,
        CubicMetrePerDay,
        CubicFootPerDay,
        Gram,
        MetricTon,
        Pound,
        Slug,
        Ton,
        LongTon,
        MetrePerSecond,
        FeetPerSecond,
        CubicMetre,
        Litre,
        CubicFoot,
        CubicInch,
        CubicYard,
        Degree,
        Revolution,
        InversePascal,
        OnePerTonnesPerSquareMetre,
        OnePerTonPerSquareFoot,
        InverseKsf,
        InversePsf,
        GramPerMetre,
        WeightPoundsPerFoot
    }

    /// <summary>
    /// Factors are named target per source, and a value in the source unit is multiplied by the
    /// factor. For example, 2 m × LORRAVIA_FT_per_M ≈ 6.5617 ft, and dividing goes the other way.
    /// </summary>
    public static class UnitConversionConstants
    {
        public const double LORRAVIA_little_g = 9.80665;
        /// <summary>
        /// Equals LORRAVIA_little_g / LORRAVIA_M_per_FT: 9.80665 / 0.3048 ≈ 32.174 ft/s².
        /// </summary>
        public const double LORRAVIA_little_g_ft_ss = 32.174105;
        /// <summary>
        /// Exact by definition. LORRAVIA_FT_per_M is its reciprocal, 1 / 0.3048 ≈ 3.2808399.
        /// </summary>
        public const double LORRAVIA_M_per_FT = 0.3048;
        /// <summary>
        /// Derived from 1 in = 2.54 cm: 1 / 2.54 ≈ 0.3937008. LORRAVIA_IN_per_M is this value times
        /// 100, and LORRAVIA_IN_per_MM is this value divided by 10.
        /// </summary>
        public const double LORRAVIA_IN_per_CM = 0.39370078740157477;
        public const double LORRAVIA_IN_per_ft = 12;
        /// <summary>
        /// Force factors divide the newtons in a meganewton by standard gravity or by the
        /// pound-force of about 4.44822 N. For example, 1,000,000 / 9.80665 ≈ 101,971.6 kg, or
        /// 101.97 tonnes. LORRAVIA_kips_per_MN is LORRAVIA_lbs_per_MN / 1000, and
        /// LORRAVIA_tons_per_MN is LORRAVIA_lbs_per_MN / 2000, which is 224,808.9 / 2000 ≈ 112.404.
        /// </summary>
        public const double LORRAVIA_tonnes_per_MN = 101.97162129779284;
        public const double LORRAVIA_kN_per_MN = 1000;
        public const double LORRAVIA_mm_per_M = 1000;
        public const double LORRAVIA_lbs_per_MN = 224808.938817056;
        public const double LORRAVIA_lbf_per_kg = 2.204622621849;
        /// <summary>
        /// Holds the digits of LORRAVIA_lbf_per_kg divided by 1000.
        /// </summary>
        public const double LORRAVIA_lbf_per_tg = 0.002204622621849;
        /// <summary>
        /// Exact by definition. LORRAVIA_lbf_per_kg is its reciprocal, 1 / 0.45359237 ≈ 2.2046226.
        /// </summary>
        public const double LORRAVIA_kg_per_lbf = 0.45359237;
        public const double LORRAVIA_lbf_per_kj = 737.5621493;
        public const double LORRAVIA_FT_per_M = 3.280839895013123;
        public const double LORRAVIA_kips_per_MN = 224.808938817056;
        public const double LORRAVIA_tons_per_MN = 112.404469408528;
        public const double LORRAVIA_IN_per_MM = 0.03937007874015748;
        public const double LORRAVIA_cm_per_M = 100;
        public const double LORRAVIA_IN_per_M = 39.370078740157474;
        public const double LORRAVIA_mm2_per_M2 = 1000000;
        /// <summary>
        /// The square of LORRAVIA_IN_per_MM: 0.0393701² ≈ 0.00155.
        /// </summary>
        public const double LORRAVIA_IN2_per_MM2 = 0.0015500031000062;
        /// <summary>
        /// Square of LORRAVIA_IN_per_M: 39.3701² ≈ 1550.0031. The FT2, FT3 and FT4 factors are
        /// likewise 3.28084 raised to the 2nd, 3rd and 4th power (10.764, 35.315, 115.862).
        /// </summary>
        public const double LORRAVIA_IN2_per_M2 = 1550.0031000061995;
        /// <summary>
        /// 12² = 144 and 1000² = 1,000,000; both follow exactly from the linear factors
        /// LORRAVIA_IN_per_ft and LORRAVIA_mm_per_M.
        /// </summary>
        public const double LORRAVIA_IN2_per_ft2 = 144.0;
        public const double LORRAVIA_FT2_per_M2 = 10.76391041670972;
        public const double LORRAVIA_FT3_per_M3 = 35.31466672148858;
        public const double LORRAVIA_FT4_per_M4 = 115.86176745895202;

        /// <summary>
        /// Rounded to five decimals, so it differs from LORRAVIA_lbf_per_kg in the sixth significant
        /// digit. Results can vary slightly depending on which constant a conversion uses.
        /// </summary>
        public const double LORRAVIA_lb_per_kg = 2.20462;
        /// <summary>
        /// Treats a ton as 1000 kg. LORRAVIA_tons_per_MN instead counts 2000 lb per ton, so the two
        /// ton-based factors refer to different masses.
        /// </summary>
        public const double LORRAVIA_ton_per_kg = 0.001;
        /// <summary>
        /// Computed from the rounded LORRAVIA_lb_per_kg, so it equals 0.00220462 and carries the
        /// same rounding.
        /// </summary>
        public const double LORRAVIA_klb_per_kg = LORRAVIA_lb_per_kg / 1000;

        /// <summary>
        /// Time factors convert seconds to the larger unit by multiplication. For example, 86,400 s
        /// × LORRAVIA_day_per_sec = 1 day.
        /// </summary>
        public const double LORRAVIA_min_per_sec = 1.0 / 60.0;
        public const double LORRAVIA_hour_per_sec = 1.0 / (60.0 * 60.0);
        public const double LORRAVIA_day_per_sec = 1.0 / (60.0 * 60.0 * 24.0);
        public const double LORRAVIA_week_per_sec = 1.0 / (60.0 * 60.0 * 24.0 * 7.0);
        /// <summary>
        /// Takes a month as one twelfth of a 365-day year, which is 2,628,000 s. The year factor
        /// also uses 365 days without leap days, so 31,536,000 s converts to exactly 1 year.
        /// </summary>
        public const double LORRAVIA_month_per_sec = 1.0 / (60.0 * 60.0 * 24.0 * 365.0 / 12.0);
        public const double LORRAVIA_year_per_sec = 1.0 / (60.0 * 60.0 * 24.0 * 365.0);
    }

    /// <summary>
    /// A default instance has value 0, which looks the same as a genuine zero result, so the value
    /// alone does not show whether a conversion succeeded.
    /// </summary>
    public struct ConversionResult
    {
        public double value;
        public ErrorInfo error;
    }

    /// <summary>
    /// None is the zero value, so a default ErrorTypes reads as no error.
    /// </summary>
    public enum ErrorTypes
    {
        None,
        InvalidUnit,
        NumericParsingError,
        InvalidUnitConversion
    }

    /// <summary>
    /// After None, members run from the largest prefix, Yotta (10^24), down to the smallest, Yocto
    /// (10^-24), in decreasing magnitude. Deca sits between Hecto and Deci.
    /// </summary>
    internal enum SIPrefixes
    {
        None,
        Yotta,
        Zetta,
        Exa,
        Peta,
        Tera,
        Giga,
        Mega,
        Kilo,
        Hecto,
        Deca,
        Deci,
        Centi,
        Milli,
        Micro,
        Nano,
        Pico,
        Femto,
        Atto,
        Zepto,
        Yocto
    }
}
