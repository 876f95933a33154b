using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORRAVIA.Unit;
using static LORRAVIA.Unit.UnitConversionConstants;

namespace UnitParsingConverter
{
    /// <summary>
    /// Reads text such as "25 kpa" or "3.5 ft", and converts the number into an output unit of the
    /// expected quantity. Symbols come from UnitSymbols, looked up exactly as typed (the table is
    /// lower case except "L"); SI units also take an SI prefix ("kpa", "Mpa", "mm", "kn/m3"). Text
    /// with no unit is taken to be in the output unit already, and an empty output unit is the SI
    /// unit of the quantity. Failures come back in the result's
    /// error, never as an exception.
    /// </summary>
    public class UnitConverter
    {
        /// <summary>
        /// Size of each unit in the SI unit of its quantity (g, m, m2, m3, N, Pa, N/m3, N/m, Pa/m,
        /// m4, m/day, m3/day, m/s, degree, 1/Pa, g/m), built from UnitConversionConstants.
        /// </summary>
        private static readonly Dictionary<Units, double> FactorToSI = new Dictionary<Units, double>()
        {
            [Units.Unitless] = 1.0,

            [Units.Gram] = 1.0,
            [Units.MetricTon] = 1000.0 / LORRAVIA_ton_per_kg,
            [Units.Pound] = LORRAVIA_kg_per_lbf * 1000.0,
            [Units.Ton] = 2000.0 * LORRAVIA_kg_per_lbf * 1000.0,
            [Units.LongTon] = 2240.0 * LORRAVIA_kg_per_lbf * 1000.0,
            [Units.Slug] = LORRAVIA_kg_per_lbf * LORRAVIA_little_g_ft_ss * 1000.0,

            [Units.Metre] = 1.0,
            [Units.Foot] = LORRAVIA_M_per_FT,
            [Units.Inch] = 1.0 / LORRAVIA_IN_per_M,
            [Units.Yard] = 3.0 * LORRAVIA_M_per_FT,

            [Units.SquareMetre] = 1.0,
            [Units.SquareFoot] = 1.0 / LORRAVIA_FT2_per_M2,
            [Units.SquareInch] = 1.0 / LORRAVIA_IN2_per_M2,
            [Units.SquareYard] = 9.0 / LORRAVIA_FT2_per_M2,

            [Units.CubicMetre] = 1.0,
            [Units.CubicFoot] = 1.0 / LORRAVIA_FT3_per_M3,
            [Units.CubicInch] = 1.0 / (LORRAVIA_IN_per_M * LORRAVIA_IN_per_M * LORRAVIA_IN_per_M),
            [Units.CubicYard] = 27.0 / LORRAVIA_FT3_per_M3,
            [Units.Litre] = 0.001,

            [Units.Newton] = 1.0,
            [Units.Kip] = 1e6 / LORRAVIA_kips_per_MN,
            [Units.PoundForce] = 1e6 / LORRAVIA_lbs_per_MN,
            [Units.ForcePounds] = 1e6 / LORRAVIA_lbs_per_MN,
            [Units.ForceTonnes] = 1e6 / LORRAVIA_tonnes_per_MN,
            [Units.ForceTons] = 1e6 / LORRAVIA_tons_per_MN,

            [Units.Pascal] = 1.0,
            [Units.PoundPerSquareInch] = 1e6 / LORRAVIA_lbs_per_MN * LORRAVIA_IN2_per_M2,
            [Units.PoundPerSquareFoot] = 1e6 / LORRAVIA_lbs_per_MN * LORRAVIA_FT2_per_M2,
            [Units.KipPerSquareInch] = 1e6 / LORRAVIA_kips_per_MN * LORRAVIA_IN2_per_M2,
            [Units.KilopoundPerSquareFoot] = 1e6 / LORRAVIA_kips_per_MN * LORRAVIA_FT2_per_M2,
            [Units.TonnesPerSquareMeter] = 1e6 / LORRAVIA_tonnes_per_MN,
            [Units.TonsPerSquareFoot] = 1e6 / LORRAVIA_tons_per_MN * LORRAVIA_FT2_per_M2,

            [Units.NewtonPerCubicMetre] = 1.0,
            [Units.TonnesPerCubicMetre] = 1e6 / LORRAVIA_tonnes_per_MN,
            [Units.TonsPerCubicFoot] = 1e6 / LORRAVIA_tons_per_MN * LORRAVIA_FT3_per_M3,
            [Units.KipsPerCubicFoot] = 1e6 / LORRAVIA_kips_per_MN * LORRAVIA_FT3_per_M3,
            [Units.PoundsPerCubicFoot] = 1e6 / LORRAVIA_lbs_per_MN * LORRAVIA_FT3_per_M3,

            [Units.NewtonPerMetre] = 1.0,
            [Units.TonnesPerMetre] = 1e6 / LORRAVIA_tonnes_per_MN,
            [Units.TonsPerFoot] = 1e6 / LORRAVIA_tons_per_MN * LORRAVIA_FT_per_M,
            [Units.KipsPerFoot] = 1e6 / LORRAVIA_kips_per_MN * LORRAVIA_FT_per_M,
            [Units.PoundsPerFoot] = 1e6 / LORRAVIA_lbs_per_MN * LORRAVIA_FT_per_M,

            [Units.PascalPerMetre] = 1.0,
            [Units.TonnesPerSquareMetrePerMetre] = 1e6 / LORRAVIA_tonnes_per_MN,
            [Units.TonsPerSquareFootPerFoot] = 1e6 / LORRAVIA_tons_per_MN * LORRAVIA_FT3_per_M3,
            [Units.KsfPerFoot] = 1e6 / LORRAVIA_kips_per_MN * LORRAVIA_FT3_per_M3,
            [Units.PsfPerFoot] = 1e6 / LORRAVIA_lbs_per_MN * LORRAVIA_FT3_per_M3,

            [Units.MetreFourth] = 1.0,
            [Units.FeetFourth] = 1.0 / LORRAVIA_FT4_per_M4,

            [Units.MetrePerDay] = 1.0,
            [Units.FeetPerDay] = LORRAVIA_M_per_FT,
            [Units.CubicMetrePerDay] = 1.0,
            [Units.CubicFootPerDay] = 1.0 / LORRAVIA_FT3_per_M3,
            [Units.MetrePerSecond] = 1.0,
            [Units.FeetPerSecond] = LORRAVIA_M_per_FT,

            [Units.Degree] = 1.0,
            [Units.Revolution] = 360.0,

            [Units.InversePascal] = 1.0,
            [Units.OnePerTonnesPerSquareMetre] = LORRAVIA_tonnes_per_MN / 1e6,
            [Units.OnePerTonPerSquareFoot] = LORRAVIA_tons_per_MN / 1e6 / LORRAVIA_FT2_per_M2,
            [Units.InverseKsf] = LORRAVIA_kips_per_MN / 1e6 / LORRAVIA_FT2_per_M2,
            [Units.InversePsf] = LORRAVIA_lbs_per_MN / 1e6 / LORRAVIA_FT2_per_M2,

            [Units.GramPerMetre] = 1.0,
            [Units.WeightPoundsPerFoot] = LORRAVIA_kg_per_lbf * 1000.0 * LORRAVIA_FT_per_M,
        };

        /// <summary>
        /// The SI units that take a prefix, with the power the prefix is raised to: "km2" is a
        /// square kilometre, 10^6 m2, while "kn/m3" is 10^3 N/m3.
        /// </summary>
        private static readonly Dictionary<Units, int> PrefixPower = new Dictionary<Units, int>()
        {
            [Units.Gram] = 1,
            [Units.Metre] = 1,
            [Units.SquareMetre] = 2,
            [Units.CubicMetre] = 3,
            [Units.MetreFourth] = 4,
            [Units.Litre] = 1,
            [Units.Newton] = 1,
            [Units.Pascal] = 1,
            [Units.NewtonPerCubicMetre] = 1,
            [Units.NewtonPerMetre] = 1,
            [Units.PascalPerMetre] = 1,
            [Units.MetrePerDay] = 1,
            [Units.CubicMetrePerDay] = 3,
            [Units.MetrePerSecond] = 1,
            [Units.GramPerMetre] = 1,
        };

        /// <summary>
        /// Symbol and scale of each SI prefix; "da" is tried before "d".
        /// </summary>
        private static readonly (SIPrefixes prefix, string symbol, double scale)[] Prefixes =
        {
            (SIPrefixes.Yotta, "Y", 1e24), (SIPrefixes.Zetta, "Z", 1e21), (SIPrefixes.Exa, "E", 1e18),
            (SIPrefixes.Peta, "P", 1e15), (SIPrefixes.Tera, "T", 1e12), (SIPrefixes.Giga, "G", 1e9),
            (SIPrefixes.Mega, "M", 1e6), (SIPrefixes.Kilo, "k", 1e3), (SIPrefixes.Hecto, "h", 1e2),
            (SIPrefixes.Deca, "da", 1e1), (SIPrefixes.Deci, "d", 1e-1), (SIPrefixes.Centi, "c", 1e-2),
            (SIPrefixes.Milli, "m", 1e-3), (SIPrefixes.Micro, "µ", 1e-6), (SIPrefixes.Micro, "u", 1e-6),
            (SIPrefixes.Nano, "n", 1e-9), (SIPrefixes.Pico, "p", 1e-12), (SIPrefixes.Femto, "f", 1e-15),
            (SIPrefixes.Atto, "a", 1e-18), (SIPrefixes.Zepto, "z", 1e-21), (SIPrefixes.Yocto, "y", 1e-24),
        };

        private readonly Dictionary<UnitType, Dictionary<string, Units>> _symbols;

        /// <summary>
        /// Uses UnitSymbols.AllUnitSymbols.
        /// </summary>
        public UnitConverter() : this(null) { }

        /// <summary>
        /// Uses the given symbol table, or UnitSymbols.AllUnitSymbols when it is null.
        /// </summary>
        public UnitConverter(Dictionary<UnitType, Dictionary<string, Units>> symbols)
        {
            _symbols = symbols ?? UnitSymbols.AllUnitSymbols;
        }

        /// <summary>
        /// Converts input, a number optionally followed by a unit symbol, into outputUnit, both of
        /// the expectedUnitType quantity. decimals of 0 to 15 rounds the result to that many
        /// decimal places; -1 leaves it as computed. On failure value is 0 and error tells why:
        /// NumericParsingError for no leading number, InvalidUnit for a symbol this quantity does
        /// not know, InvalidUnitConversion for a symbol of another quantity.
        /// </summary>
        public ConversionResult Convert(string input, string outputUnit, UnitType expectedUnitType, int decimals = -1)
        {
            var result = new ConversionResult();

            if (!splitNumber(input, out double number, out string inputUnit))
            {
                result.error = new ErrorInfo(ErrorTypes.NumericParsingError, $"\"{input}\" does not start with a number");
                return result;
            }

            ErrorInfo error = resolve(outputUnit ?? "", expectedUnitType, out double outputScale);
            if (error.Type != ErrorTypes.None)
            {
                result.error = error;
                return result;
            }

            double value = number;
            if (inputUnit.Length > 0)
            {
                error = resolve(inputUnit, expectedUnitType, out double inputScale);
                if (error.Type != ErrorTypes.None)
                {
                    result.error = error;
                    return result;
                }
                value = number * inputScale / outputScale;
            }

            if (decimals >= 0 && decimals <= 15)
            {
                value = Math.Round(value, decimals);
            }
            result.value = value;
            return result;
        }

        /// <summary>
        /// The longest leading part that reads as a number is the number; the rest, trimmed, is
        /// the unit symbol.
        /// </summary>
        private static bool splitNumber(string input, out double number, out string unit)
        {
            number = 0.0;
            unit = "";
            string text = input?.Trim() ?? "";
            for (int length = text.Length; length > 0; length--)
            {
                if (double.TryParse(text.Substring(0, length), NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                {
                    unit = text.Substring(length).Trim();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the size of a symbol of the quantity, in its SI unit. An empty symbol is the SI
        /// unit itself.
        /// </summary>
        private ErrorInfo resolve(string symbol, UnitType unitType, out double scale)
        {
            scale = 1.0;
            if (symbol.Length == 0 && unitType != UnitType.VOLUME_PER_VOLUME)
            {
                return new ErrorInfo();
            }
            if (_symbols.TryGetValue(unitType, out var table) && tryScale(table, symbol, out scale))
            {
                return new ErrorInfo();
            }

            scale = 1.0;
            if (_symbols.Any(kv => kv.Key != unitType && tryScale(kv.Value, symbol, out _)))
            {
                return new ErrorInfo(ErrorTypes.InvalidUnitConversion, $"\"{symbol}\" is not a unit of {unitType}");
            }
            return new ErrorInfo(ErrorTypes.InvalidUnit, $"\"{symbol}\" is not a known unit");
        }

        /// <summary>
        /// The symbol as typed first, then an SI prefix followed by the symbol of an SI unit.
        /// </summary>
        private static bool tryScale(Dictionary<string, Units> table, string symbol, out double scale)
        {
            if (table.TryGetValue(symbol, out Units unit) && FactorToSI.TryGetValue(unit, out scale))
            {
                return true;
            }

            foreach (var p in Prefixes)
            {
                if (symbol.Length > p.symbol.Length && symbol.StartsWith(p.symbol, StringComparison.Ordinal)
                    && table.TryGetValue(symbol.Substring(p.symbol.Length), out unit)
                    && PrefixPower.TryGetValue(unit, out int power))
                {
                    scale = FactorToSI[unit] * Math.Pow(p.scale, power);
                    return true;
                }
            }
            scale = 1.0;
            return false;
        }
    }
}
