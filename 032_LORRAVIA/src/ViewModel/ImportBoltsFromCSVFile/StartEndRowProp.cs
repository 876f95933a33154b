/*
 * Grid row model for bolts given by start and end points: RowProp receives the start cells, bolt
 * data and stages, and this class adds the three end-coordinate cells.
 */
using System.ComponentModel;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    public class StartEndRowProp : RowProp {

        /// <summary>
        /// isGeometryDataValid comes from the caller and is not recomputed here from the end cells.
        /// </summary>
        public StartEndRowProp(int rowIdx, bool isGeometryDataValid, GeometryDataCellProp startX, GeometryDataCellProp startY, GeometryDataCellProp startZ, GeometryDataCellProp endX, GeometryDataCellProp endY,
            GeometryDataCellProp endZ, BoltData boltData, Stage installStage, Stage removalStage, ICollectionView boltCollectionView, IReadOnlyObservableCollection<Stage> stages) :
            base(rowIdx, isGeometryDataValid, startX, startY, startZ, boltData, installStage, removalStage, boltCollectionView, stages) {
            EndXCellProp = endX;
            EndYCellProp = endY;
            EndZCellProp = endZ;
        }

        public GeometryDataCellProp EndXCellProp { get; }
        public GeometryDataCellProp EndYCellProp { get; }
        public GeometryDataCellProp EndZCellProp { get; }
    }
}
