/*
 * Grid row model for bolts given as start point, trend, plunge and length: StartLengthProp keeps
 * the length cell and RowProp the start, bolt and stage data, while this class adds the trend and
 * plunge cells.
 */
using System.ComponentModel;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    public class StartTrendPlungeLengthProp : StartLengthProp {

        public StartTrendPlungeLengthProp(int rowIdx, bool isGeometryDataValid, GeometryDataCellProp startX, GeometryDataCellProp startY, GeometryDataCellProp startZ, GeometryDataCellProp trend, GeometryDataCellProp plunge,
            GeometryDataCellProp length, BoltData boltData, Stage installStage, Stage removalStage, ICollectionView boltCollectionView, IReadOnlyObservableCollection<Stage> stages) :
            base(rowIdx, isGeometryDataValid, startX, startY, startZ, length, boltData, installStage, removalStage, boltCollectionView, stages) {
            TrendCellProp = trend;
            PlungeCellProp = plunge;
        }

        public GeometryDataCellProp TrendCellProp { get; }
        public GeometryDataCellProp PlungeCellProp { get; }
    }
}
