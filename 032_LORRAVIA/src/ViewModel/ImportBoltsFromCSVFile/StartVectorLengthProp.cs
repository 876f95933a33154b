/*
 * Grid row model for bolts given as start point, direction vector and length: StartLengthProp
 * keeps the length cell and RowProp the start, bolt and stage data, while this class adds the
 * three direction cells.
 */
using System.ComponentModel;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    public class StartVectorLengthProp : StartLengthProp {

        /// <summary>
        /// The direction cells are stored as given, and the length goes to StartLengthProp; they
        /// are not combined here.
        /// </summary>
        public StartVectorLengthProp(int rowIdx, bool isGeometryDataValid, GeometryDataCellProp startX, GeometryDataCellProp startY, GeometryDataCellProp startZ, GeometryDataCellProp dirX, GeometryDataCellProp dirY,
            GeometryDataCellProp dirZ, GeometryDataCellProp length, BoltData boltData, Stage installStage, Stage removalStage, ICollectionView boltCollectionView, IReadOnlyObservableCollection<Stage> stages) :
            base(rowIdx, isGeometryDataValid, startX, startY, startZ, length, boltData, installStage, removalStage, boltCollectionView, stages) {
            DirXCellProp = dirX;
            DirYCellProp = dirY;
            DirZCellProp = dirZ;
        }

        public GeometryDataCellProp DirXCellProp { get; }
        public GeometryDataCellProp DirYCellProp { get; }
        public GeometryDataCellProp DirZCellProp { get; }
    }
}
