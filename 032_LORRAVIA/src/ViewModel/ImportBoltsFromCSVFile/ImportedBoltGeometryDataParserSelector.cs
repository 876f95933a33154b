/*
 * Maps the chosen CSV geometry layout to a new parser for that layout. The layouts are start and
 * end point, start point with trend, plunge and length, and start point with vector and length.
 * Any other option gives null, so callers must check the result.
 */
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public static class ImportedBoltGeometryDataParserSelector
    {
        public static IBoltGeometryDataParsable GetBoltGeometryDataParserByGeometryDefinition(ImportBoltsFromCSVWizardVM.CSVImportOptionType geomDef) =>
            geomDef switch
            {
                ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_END_POINT => new StartEndPointDataRowParser(),
                ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_TREND_PLUNGE_LENGTH => new StartTrendPlungeLengthRowParser(),
                ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_VECTOR_LENGTH => new StartVectorLengthRowParser(),
                _ => null,
            };
    }
}
