/*
 * Abstract base for grid rows whose geometry is a start point plus a length; derived rows add the
 * direction cells, while RowProp holds the start, bolt and stage data.
 */
using System.ComponentModel;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {

    public abstract class StartLengthProp : RowProp {

        /// <summary>
        /// Protected, so only the derived row types construct it.
        /// </summary>
        protected StartLengthProp(int rowIdx, bool isGeometryDataValid, GeometryDataCellProp startX, GeometryDataCellProp startY, GeometryDataCellProp startZ, GeometryDataCellProp length, BoltData boltData, Stage installStage,
            Stage removalStage, ICollectionView boltCollectionView, IReadOnlyObservableCollection<Stage> stages) :
            base(rowIdx, isGeometryDataValid, startX, startY, startZ, boltData, installStage, removalStage, boltCollectionView, stages) {
            LengthCellProp = length;
        }

        public GeometryDataCellProp LengthCellProp { get; }
    }
}
