/*
 * Reads a block model CSV in batches on tasks. For each row it turns the x, y and z world
 * coordinates into a block index through the coordinate system, then hands each mapped column's
 * text or number to that column's data type builder at this index. Results collect in the
 * builders, not in the returned block lists. Problems are reported afterwards through
 * GetIndexError and GetDataTypesWithInvalidNumericData. The Assign methods separately register
 * per-column setters and validators with the base reader, while AssignColumnToMaterial only
 * records a column number.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BlockModel
{
    using Vec3 = System.ValueTuple<double, double, double>;

    /// <summary>
    /// Reads a Block model Csv file, parses it into BlockModel object on Async Tasks
    /// </summary>
    public class BlockModelCSVParser : AsyncColumnAssignedCSVReader<MaterialBlock, double>
    {
        //New API initializes column indices this way...
        readonly int xInd;
        readonly int yInd;
        readonly int zInd;
        readonly IEnumerable<DataTypeBuilderToColumnIndex> dataMapper;
        readonly IBlockModelCoordinateSystem coords;
        /// <summary>
        /// Set by any batch when a row's coordinates don't parse or a mapped column lies past the
        /// row's end; it is never cleared.
        /// </summary>
        bool _indexError = false;
        /// <summary>
        /// Stays -1 until AssignColumnToMaterial is called; nothing in this class reads it.
        /// </summary>
        public int ColumnMaterial { get; private set; } = -1;

        /// <summary>
        /// Names of double-valued data types that met non-empty text which failed to parse; each
        /// name is stored once.
        /// </summary>
        readonly HashSet<string> _dataTypeWithInvalidNumericData = new HashSet<string>();

        /// <summary>
        /// Pairs a column number with the builder that receives that column's values.
        /// </summary>
        public class DataTypeBuilderToColumnIndex
        {
            public DataTypeBuilderToColumnIndex(int colIndex, BlockModelDataType.BlockModelDataTypeCreator creator)
            {
                this.colIndex = colIndex;
                this.creator = creator;
            }
            public int colIndex { get; }
            public BlockModelDataType.BlockModelDataTypeCreator creator { get; }
        }

        /// <summary>
        /// With only a path, coords and dataMapper stay null, so createTask returns null for every
        /// batch.
        /// </summary>
        public BlockModelCSVParser(string path, int batch_size = 100) : base(path,
            6, batch_size) { //NUMBER_OF_ASSIGNED_COLUMNS == 6
        }


        /// <summary>
        /// coords turns parsed world positions into block indices, and dataMapper lists the columns
        /// to store; every batch task uses both.
        /// </summary>
        public BlockModelCSVParser(string path, int xInd, int yInd, int zInd, IEnumerable<DataTypeBuilderToColumnIndex> dataMapper, IBlockModelCoordinateSystem coords, int batch_size = 100)
            : base(path, 6, batch_size)
        { 
            this.xInd = xInd;
            this.yInd = yInd;
            this.zInd = zInd;
            this.dataMapper = dataMapper;

            this.coords = coords;
        }

        /// <summary>
        /// Returns the set itself, not a copy, so batches still running can add to it.
        /// </summary>
        public IEnumerable<string> GetDataTypesWithInvalidNumericData()
        {
            return _dataTypeWithInvalidNumericData;
        }


        public bool GetIndexError()
        {
            return _indexError;
        }

        public IEnumerable<DataTypeBuilderToColumnIndex> GetDataMapper()
        {
            return dataMapper;
        }


        protected override Task<List<MaterialBlock>> createTask(IList<string> txts, int cap = 0)
        {
            // Gives null rather than a task for an empty batch, bad delimiters or a parser built
            // without coordinates and data mapper, so callers must check for null.
            if (txts == null || !txts.Any() || coords == null || dataMapper == null || !validateDelimiters()) { return null; }
            // The task is created unstarted, so it does nothing until something calls Start on it.
            return new Task<List<MaterialBlock>>(() =>
            {
                var mat_blocks = new List<MaterialBlock>();
                // Empty lines are skipped, and a row whose x, y or z column fails ValidIndex is
                // dropped without setting _indexError.
                foreach (var row in txts.Where(row => !string.IsNullOrEmpty(row)))
                {
                    var cols = row.Split(Delimiters);
                    if (cols.ValidIndex(xInd) && cols.ValidIndex(yInd) && cols.ValidIndex(zInd))
                    {
                        //retrieve world coord

                        Vec3 pos;
                        // The three values are parsed with the current culture's number format; if
                        // any one fails, the row is dropped and _indexError is set.
                        if (Double.TryParse(cols[xInd], out pos.Item1) && Double.TryParse(cols[yInd], out pos.Item2) && Double.TryParse(cols[zInd], out pos.Item3)) {
                            //NOTE: Block model corner is bottom left corner in negative direction, so have to account for offset

                            var location = coords.WorldToIndex(pos);

                            // Data goes straight into the shared data type builders; the returned
                            // block list stays empty. The batch tasks run side by side and the
                            // builders are plain dictionaries, so one task writes at a time.
                            lock (dataMapper)
                            foreach(var map in dataMapper){
                                // Each mapped column is checked on its own, so a short row still
                                // supplies its earlier columns while flagging the missing ones.
                                if(cols.ValidIndex(map.colIndex)){
                                    var data = cols[map.colIndex];
                                    // Text columns store the raw cell, empty cells included;
                                    // creators that are neither string nor double receive nothing.
                                    if(map.creator is BlockModelDataType<string>.BlockModelDataTypeCreatorGeneric){
                                        map.creator.AddData(data,location);
                                    } else if(map.creator is BlockModelDataType<double>.BlockModelDataTypeCreatorGeneric) {
                                        // Double columns store only parsable cells: an empty cell
                                        // is skipped silently, and a non-empty unparsable cell is
                                        // skipped but its data type name is recorded.
                                        if(Double.TryParse(data,out var val)){
                                            map.creator.AddData(val,location);
                                        }
                                        else if(!string.IsNullOrEmpty(data) && !_dataTypeWithInvalidNumericData.Contains(map.creator.DataName.Name)){
                                            _dataTypeWithInvalidNumericData.Add(map.creator.DataName.Name);
                                        }
                                    }
                                } else {
                                    _indexError = true;
                                }
                            }



                        } else { _indexError = true; }
                    }
                }
                // Always empty; the parsed data lives in the builders.
                return mat_blocks;
            });
        }

        public void AssignColumnToX(int col)
        {
            // Mandatory columns carry both IMustBeDouble and IMustNotBeEmpty for the base reader's
            // validation, and the lambda writes the parsed value into the block.
            var cl = new MandatoryDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Location.Item1 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToY(int col)
        {
            var cl = new MandatoryDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
           {
               mb.Location.Item2 = d;
           });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToZ(int col)
        {
            var cl = new MandatoryDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Location.Item3 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToSizeX(int col)
        {
            var cl = new MandatoryDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item1 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToSizeY(int col)
        {
            var cl = new MandatoryDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item2 = d;
            });
            assignColumnToUpdateMethod(cl);

        }

        public void AssignColumnToSizeZ(int col)
        {
            var cl = new MandatoryDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item3 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        /// <summary>
        /// Optional columns carry only IMustBeDouble, without IMustNotBeEmpty.
        /// </summary>
        public void AssignColumnToDip(int col)
        {
            var cl = new OptionalDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item1 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToDipDir(int col)
        {
            var cl = new OptionalDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
           {
               mb.Size.Item2 = d;
           });
            assignColumnToUpdateMethod(cl);

        }

        public void AssignColumnToUCS(int col)
        {
            var cl = new OptionalDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item3 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToGSI(int col)
        {
            var cl = new OptionalDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item1 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToMi(int col)
        {
            var cl = new OptionalDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item2 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToD(int col)
        {
            var cl = new OptionalDoubleAssignedColumn(col, (MaterialBlock mb, double d) =>
            {
                mb.Size.Item3 = d;
            });
            assignColumnToUpdateMethod(cl);
        }

        public void AssignColumnToMaterial(int col)
        {
            // Only remembers the column; no setter or validator is registered with the base
            // reader.
            ColumnMaterial = col;
        }


        //these are the block model column validators
        protected class MandatoryDoubleAssignedColumn : AssignedColumn, IMustBeDouble, IMustNotBeEmpty
        {
            /// <summary>
            /// The validation rules come from the marker interfaces; the class adds nothing beyond
            /// the base constructor.
            /// </summary>
            public MandatoryDoubleAssignedColumn(int col_num, updateValue update) : base(col_num, update) { }
        }

        protected class OptionalDoubleAssignedColumn : AssignedColumn,IMustBeDouble {
            public OptionalDoubleAssignedColumn(int col_num, updateValue update) : base(col_num, update) { }
        }
    }
}
