/*
 * Drives the text unit converter with a quantity type and an output unit symbol, checking both the
 * converted value and the error type in the result. The text is a number, optionally followed by a
 * unit symbol, and lower-case symbols such as "kpa" and "kn/m3" are accepted. Failures come back
 * in result.error, and the value is 0 in the unknown-symbol case. The static GeneralConvert is
 * also checked; it scales a value between two sets of length, mass and time units by the given
 * exponents.
 */
using LORRAVIA.Unit;
using UnitParsingConverter;
using Xunit;

namespace Tests.Units
{
    public class UnitConverterTests
    {
        private readonly UnitConverter _converter = new UnitConverter();

        [Fact]
        public void Convert_FeetToMetres()
        {
            ConversionResult result = _converter.Convert("10 ft", "m", UnitType.LENGTH);

            Assert.Equal(ErrorTypes.None, result.error.Type);
            // 10 ft x 0.3048 m/ft = 3.048 m.
            Assert.Equal(3.048, result.value, 9);
        }

        [Fact]
        public void Convert_ParsesPrefixedSymbolsOnBothSides()
        {
            // 1 ksf is 1000 psf, and 1 psf is about 47.880 Pa, so the result is about 47.880 kPa,
            // compared to three decimals.
            ConversionResult result = _converter.Convert("1 ksf", "kpa", UnitType.PRESSURE, 3);

            Assert.Equal(ErrorTypes.None, result.error.Type);
            Assert.Equal(47.880, result.value, 3);
        }

        [Fact]
        public void Convert_TextWithoutUnitIsAlreadyInTheOutputUnit()
        {
            // The surrounding spaces do not stop parsing, and a bare number is taken as already in
            // kn/m3, so 12 comes back as 12.
            ConversionResult result = _converter.Convert(" 12 ", "kn/m3", UnitType.UNIT_WEIGHT);

            Assert.Equal(ErrorTypes.None, result.error.Type);
            Assert.Equal(12.0, result.value);
        }

        [Fact]
        public void Convert_UnknownSymbolIsAnInvalidUnit()
        {
            ConversionResult result = _converter.Convert("5 furlongs", "m", UnitType.LENGTH);

            Assert.Equal(ErrorTypes.InvalidUnit, result.error.Type);
            Assert.False(string.IsNullOrEmpty(result.error.Message));
            Assert.Equal(0.0, result.value);
        }

        [Fact]
        public void Convert_SymbolOfAnotherQuantityIsAnInvalidConversion()
        {
            // "m" is a known symbol, so the error is InvalidUnitConversion rather than
            // InvalidUnit: a length cannot be read as a pressure.
            ConversionResult result = _converter.Convert("5 m", "kpa", UnitType.PRESSURE);

            Assert.Equal(ErrorTypes.InvalidUnitConversion, result.error.Type);
        }

        [Fact]
        public void Convert_TextWithoutNumberIsANumericParsingError()
        {
            // A unit symbol alone has no number to convert, which is reported as
            // NumericParsingError.
            ConversionResult result = _converter.Convert("ft", "m", UnitType.LENGTH);

            Assert.Equal(ErrorTypes.NumericParsingError, result.error.Type);
        }

        [Fact]
        public void GeneralConvert_ScalesFromTheOriginalUnits()
        {
            var hoursAndFeet = System.Tuple.Create(LORRAVIA.LengthUnit.FT, LORRAVIA.MassUnit.KG, LORRAVIA.Units.TimeUnits.HOURS);
            var minutesAndMetres = System.Tuple.Create(LORRAVIA.LengthUnit.M, LORRAVIA.MassUnit.KG, LORRAVIA.Units.TimeUnits.MINUTES);
            var unscaled = System.Tuple.Create(1.0, 1.0, 1.0);

            // The exponents (0, 0, 1) apply only the time units: 2 hours = 120 minutes, and feet
            // against metres plays no part.
            Assert.Equal(120.0, LORRAVIA.Units.GeneralConvert(2, hoursAndFeet, unscaled, minutesAndMetres, unscaled, System.Tuple.Create(0, 0, 1)), 9);
            // The exponents (1, 0, 0) apply only the length units: 10 ft = 3.048 m.
            Assert.Equal(3.048, LORRAVIA.Units.GeneralConvert(10, hoursAndFeet, unscaled, minutesAndMetres, unscaled, System.Tuple.Create(1, 0, 0)), 9);
        }
    }
}
