/*
 * Holds one bolt's trend, plunge and length as numbers, together with its imported start and end
 * coordinates, which StartTrendPlungeLengthPoint rewrites in place after each accepted cell edit.
 */
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    public class GeometryData {
        public GeometryData(double trend, double plunge, double length, ImportedBoltGeometryData importedGeometryData) {
            Trend = trend;
            Plunge = plunge;
            Length = length;
            ImportedGeometryData = importedGeometryData;
        }
        public double Trend { get; set; }
        public double Plunge { get; set; }
        public double Length { get; set; }
        public ImportedBoltGeometryData ImportedGeometryData { get; set; }
    }
}
