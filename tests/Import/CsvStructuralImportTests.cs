/*
 * Builds bolt and line-segment rows directly from typed cells and a one-stage collection, with no
 * CSV file, and checks what each later step makes of them. The bolt facts pick a parser for each
 * geometry definition and compare start and end points, and they expect a row of another
 * definition to be refused. The segment facts expect null for coincident or invalid rows. The
 * edit-step facts type text into point rows and follow the errors, the recomputed ends and the
 * invalid-row count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using LORRAVIA;
using LORRAVIA.Bolts;
using LORRAVIA.ImportStructuralElementsFromCSV;
using LORRAVIA.Model;
using LORRAVIA.ViewModel;
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;
using Xunit;
using BoltCell = LORRAVIA.ViewModel.ImportBoltsFromCSVFile.GeometryDataCellProp;
using SegmentCell = LORRAVIA.ImportStructuralElementsFromCSV.GeometryDataCellProp;

namespace Tests.Import
{
    /// <summary>
    /// The CSV import of bolts and of line-segment structural elements: the wizard's property and
    /// staging step (a WPF view model) makes one row per CSV line, the row parsers turn rows into
    /// geometry, and the edit step's point rows check what is typed into them.
    /// </summary>
    public class CsvStructuralImportTests
    {
        /// <summary>
        /// Every row built here is given this one stage, together with Stage.AFTER_LAST and the
        /// whole collection.
        /// </summary>
        private readonly TreeObservableCollectionManager<Stage> _stages = new TreeObservableCollectionManager<Stage> { new Stage("Stage 1") };

        /// <summary>
        /// A bolt cell holds its column name, its text and its number, flagged true; the text is
        /// the number written in the current culture so the two agree, e.g. 1.5 is written "1,5"
        /// where the decimal mark is a comma.
        /// </summary>
        private static BoltCell Bolt(string column, double value) => new BoltCell(column, value.ToString(CultureInfo.CurrentCulture), value, true);

        /// <summary>
        /// The segment cell type shares the name GeometryDataCellProp with the bolt cell type in
        /// another namespace, which is why both are reached through the aliases above.
        /// </summary>
        private static SegmentCell Segment(string column, double value) => new SegmentCell(column, value.ToString(CultureInfo.CurrentCulture), value, true);

        /// <summary>
        /// Builds a start/end segment row with index 0; geometryValid is passed as the row's
        /// validity flag, and the slot that takes the bolt library in bolt rows gets null.
        /// </summary>
        private LineSegmentStartEndRowProp SegmentRow(bool geometryValid, double sx, double sy, double sz, double ex, double ey, double ez)
        {
            return new LineSegmentStartEndRowProp(0, geometryValid,
                Segment("Start X", sx), Segment("Start Y", sy), Segment("Start Z", sz),
                Segment("End X", ex), Segment("End Y", ey), Segment("End Z", ez),
                null, _stages[0], Stage.AFTER_LAST, null, _stages);
        }

        [Fact]
        public void BoltRows_EachGeometryDefinitionGivesTheBoltsStartAndEnd()
        {
            var library = new EmptyBoltLibrary();
            // Each row's cells carry the column names of its own geometry definition, and the
            // first argument differs per row: 0, 1 and 2.
            RowProp startEnd = new StartEndRowProp(0, true, Bolt("Start X", 1), Bolt("Start Y", 2), Bolt("Start Z", 3),
                Bolt("End X", 4), Bolt("End Y", 5), Bolt("End Z", 6), null, _stages[0], Stage.AFTER_LAST, library, _stages);
            RowProp trendPlunge = new StartTrendPlungeLengthProp(1, true, Bolt("Start X", 0), Bolt("Start Y", 0), Bolt("Start Z", 0),
                Bolt("Trend", 90), Bolt("Plunge", 0), Bolt("Length", 2), null, _stages[0], Stage.AFTER_LAST, library, _stages);
            RowProp vector = new StartVectorLengthProp(2, true, Bolt("Start X", 1), Bolt("Start Y", 1), Bolt("Start Z", 1),
                Bolt("Direction X", 0), Bolt("Direction Y", 0), Bolt("Direction Z", -5), Bolt("Length", 3), null, _stages[0], Stage.AFTER_LAST, library, _stages);

            // The preview of the property step picks the parser by the wizard's geometry definition.
            ImportedBoltGeometryData Parse(ImportBoltsFromCSVWizardVM.CSVImportOptionType type, RowProp row) =>
                ImportedBoltGeometryDataParserSelector.GetBoltGeometryDataParserByGeometryDefinition(type).ParseFromDataRow(row);

            ImportedBoltGeometryData a = Parse(ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_END_POINT, startEnd);
            ImportedBoltGeometryData b = Parse(ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_TREND_PLUNGE_LENGTH, trendPlunge);
            ImportedBoltGeometryData c = Parse(ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_VECTOR_LENGTH, vector);

            // Start/end rows pass their six cells straight through. A plunge of 0 keeps the
            // trend/plunge bolt level, so its end sits 2 along X from the origin, and (0, 0, -5)
            // becomes (0, 0, -1), so 3 along it from (1, 1, 1) reaches (1, 1, -2).
            Assert.Equal(new[] { 1.0, 2, 3, 4, 5, 6 }, new[] { a.StartX, a.StartY, a.StartZ, a.EndX, a.EndY, a.EndZ });
            // Trend 90 points east; the length is measured along it.
            Assert.Equal(new[] { 2.0, 0, 0 }, new[] { b.EndX, b.EndY, b.EndZ }, new Tolerance(1e-9));
            // The direction is made unit length first.
            Assert.Equal(new[] { 1.0, 1, -2 }, new[] { c.EndX, c.EndY, c.EndZ }, new Tolerance(1e-9));
        }

        [Fact]
        public void BoltRow_OfAnotherGeometryDefinitionIsRefused()
        {
            RowProp trendPlunge = new StartTrendPlungeLengthProp(0, true, Bolt("Start X", 0), Bolt("Start Y", 0), Bolt("Start Z", 0),
                Bolt("Trend", 90), Bolt("Plunge", 0), Bolt("Length", 2), null, _stages[0], Stage.AFTER_LAST, new EmptyBoltLibrary(), _stages);

            // A trend/plunge/length row also carries six cells, so the start/end parser has to
            // refuse it for some reason other than its number of cells.
            Assert.Throws<ArgumentException>(() => new StartEndPointDataRowParser().ParseFromDataRow(trendPlunge));
        }

        [Fact]
        public void StructuralElementRows_GoodRowGivesASegmentAndBadRowsNone()
        {
            // From (0, 0, 0) to (0, 0, 5) the segment is 5 long.
            LineSegmentStructuralElementGeometry good = LineSegmentFromRowParser.Parse(SegmentRow(true, 0, 0, 0, 0, 0, 5), LineSegmentGeometryDefinitionType.StartEnd);
            // A row whose start and end coincide, and one the step marked invalid (a cell that is not
            // a number).
            LineSegmentStructuralElementGeometry coincident = LineSegmentFromRowParser.Parse(SegmentRow(true, 1, 1, 1, 1, 1, 1), LineSegmentGeometryDefinitionType.StartEnd);
            // This row has the same coordinates as the good row but its validity flag is false, so
            // its null comes from the flag alone.
            LineSegmentStructuralElementGeometry unreadable = LineSegmentFromRowParser.Parse(SegmentRow(false, 0, 0, 0, 0, 0, 5), LineSegmentGeometryDefinitionType.StartEnd);

            Assert.Equal(5, good.Length, 9);
            // Start and end both at (1, 1, 1) give zero length, and the parser returns null
            // instead of a segment.
            Assert.Null(coincident);
            Assert.Null(unreadable);
        }

        [Fact]
        public void StructuralElementRow_TrendPlungeLengthGivesTheEndPoint()
        {
            var row = new LineSegmentStartTrendPlungeLengthRowProp(0, true, Segment("Start X", 1), Segment("Start Y", 2), Segment("Start Z", 3),
                Segment("Trend", 90), Segment("Plunge", 30), Segment("Length", 2), null, _stages[0], Stage.AFTER_LAST, null, _stages);

            // Plunge 30 is taken downward: with trend 90 the horizontal reach is 2 cos 30 = sqrt 3
            // along X and the drop is 2 sin 30 = 1, so from (1, 2, 3) the end is (1 + sqrt 3, 2,
            // 2).
            LineSegmentStructuralElementGeometry segment = LineSegmentFromRowParser.Parse(row, LineSegmentGeometryDefinitionType.StartTrendPlungeLength);

            // East, 30 degrees down.
            Assert.Equal(new[] { 1 + Math.Sqrt(3), 2, 2 }, new[] { segment.EndX, segment.EndY, segment.EndZ }, new Tolerance(1e-9));
        }

        [Fact]
        public void ImportedBoltEdit_OutOfRangeTrendIsRefusedAndAValidOneMovesTheEnd()
        {
            // A bolt of length 2 pointing north, as the edit step lists it.
            var point = new StartTrendPlungeLengthPoint(0, 0, 0, 0, 0, 2, new ImportedBoltGeometryData(0, 0, 0, 0, 2, 0));

            // A trend of 400 fails the [0, 360] range check: the point turns invalid, one error
            // message is listed under Trend, and the stored geometry keeps its end at Y = 2.
            point.Trend = "400";
            Assert.False(point.IsValid);
            Assert.Equal(new[] { "Trend is out of range. The expected range is [0, 360]" }, point.GetErrors("Trend").Cast<string>());
            Assert.Equal(2, point.GeometryData.ImportedGeometryData.EndY, 9);

            // Trend 90 with the same start and length 2 swings the end from (0, 2, 0) to (2, 0, 0)
            // and clears the error.
            point.Trend = "90";
            Assert.True(point.IsValid);
            ImportedBoltGeometryData moved = point.GeometryData.ImportedGeometryData;
            Assert.Equal(new[] { 2.0, 0, 0 }, new[] { moved.EndX, moved.EndY, moved.EndZ }, new Tolerance(1e-9));
        }

        [Fact]
        public void ImportedBoltEdit_StartTypedWhileTrendIsBadIsKeptOnceTrendIsFixed()
        {
            var point = new StartTrendPlungeLengthPoint(0, 0, 0, 0, 0, 2, new ImportedBoltGeometryData(0, 0, 0, 0, 2, 0));

            // StartX is typed while Trend still holds 400; when Trend becomes 90 the end is
            // recomputed from the new start (1, 0, 0), giving 1 + 2 = 3 along X, so the earlier
            // StartX entry was kept.
            point.Trend = "400";
            point.StartX = "1";
            point.Trend = "90";

            Assert.True(point.IsValid);
            ImportedBoltGeometryData moved = point.GeometryData.ImportedGeometryData;
            Assert.Equal(new[] { 1.0, 0, 0, 3, 0, 0 }, new[] { moved.StartX, moved.StartY, moved.StartZ, moved.EndX, moved.EndY, moved.EndZ }, new Tolerance(1e-9));
        }

        [Fact]
        public void ImportedBolt_ComparedWithNullIsNotEqual()
        {
            var bolt = new ImportedBoltGeometryData(0, 0, 0, 0, 2, 0);

            // Null is checked on both sides of the operators: on the right of != and on the left
            // of ==.
            Assert.True(bolt != null);
            Assert.False(null == bolt);
        }

        [Fact]
        public void ImportedBoltEditPreview_BuiltWithAnInvalidRowHidesItOnAValidBolt()
        {
            // One bolt runs from (1, 2, 3) to (1, 2, 5), and the second entry is null; the preview
            // entity is built from both in one call.
            var entries = new[] { new ImportedBoltGeometryData(1, 2, 3, 1, 2, 5), null };

            var entity = PreviewBoltsCollectionEntityCreator.CreatePreviewedBoltsCollectionEntityFromBoltsGeometryData(entries, System.Drawing.Color.Red);

            Assert.Equal(new[] { 1.0, 2, 3 }, new[] { entity.Vertices[3].X, entity.Vertices[3].Y, entity.Vertices[3].Z });
            Assert.Equal(PreviewedBoltsCollectionEntity.InvalidColor, entity.VertexColors[2]);
        }

        [Fact]
        public void EditedSegments_DeletingTheInvalidRowLeavesNoInvalidRows()
        {
            var geometries = new ObservableCollection<LineSegmentStructuralElementGeometry>
            {
                LineSegmentStructuralElementGeometry.FromStartTrendPlungeLength(0, 0, 0, 0, 0, 1),
                LineSegmentStructuralElementGeometry.FromStartTrendPlungeLength(1, 0, 0, 0, 0, 1),
            };
            var manager = new LineSegmentPointCollectionManager(geometries, new devDept.Geometry.Vector3D(0, 0, 0), new Dictionary<string, Tuple<string, int, bool>>());
            manager.SubscribeAll();
            // Typing "north", which is not a number, into the second row's Trend is enough for the
            // manager to report an invalid row.
            manager.DataGridViewModel.points[1].Trend = "north";
            Assert.True(manager.HasInvalidRows);

            // The edit step's OK stays refused while the manager counts an invalid row.
            manager.DataGridViewModel.DeletePointsFromData(new HashSet<int> { 1 });

            // Index 1 held the only invalid row, so removing it leaves none, while row 0 stays.
            Assert.False(manager.HasInvalidRows);
        }

        [Fact]
        public void EditedSegment_TrendTypedWhileStartXIsBadIsKeptOnceStartXIsFixed()
        {
            // A segment of length 2 pointing north.
            var point = new LineSegmentStartTrendPlungeLengthPoint(LineSegmentStructuralElementGeometry.FromStartTrendPlungeLength(0, 0, 0, 0, 0, 2), new devDept.Geometry.Vector3D(0, 0, 0));

            // StartX "x" makes the row invalid and Trend 90 is typed while it is; once StartX
            // becomes 1 the row is valid again, Trend still reads "90", and length 2 from (1, 0,
            // 0) with Z kept at 0 puts the end at X = 3.
            point.StartX = "x";
            point.Trend = "90";
            point.StartX = "1";

            Assert.True(point.IsValid);
            Assert.Equal("90", point.Trend);
            Assert.Equal(new[] { 3.0, 0, 0 }, new[] { point.Geometry.EndX, point.Geometry.EndY, point.Geometry.EndZ }, new Tolerance(1e-9));
        }

        /// <summary>
        /// Lets the array asserts compare each pair of doubles within an absolute bound, so
        /// computed ends such as 1 + sqrt 3 match to within 1e-9 without needing identical bits.
        /// </summary>
        private sealed class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double _tolerance;

            public Tolerance(double tolerance)
            {
                _tolerance = tolerance;
            }

            public bool Equals(double x, double y) => Math.Abs(x - y) <= _tolerance;

            /// <summary>
            /// Every value hashes to 0, so two values within the bound, such as 2 and 2 + 1e-12,
            /// never have different hash codes.
            /// </summary>
            public int GetHashCode(double obj) => 0;
        }

        /// <summary>
        /// The project's bolt property library as the rows see it (the real one is a WPF collection
        /// view): empty, so the rows' bolt property is invalid, which the parsers do not look at.
        /// </summary>
        private sealed class EmptyBoltLibrary : ICollectionView
        {
            /// <summary>
            /// The view offers no filtering, grouping or sorting, and the matching description
            /// collections are null.
            /// </summary>
            public bool CanFilter => false;
            public bool CanGroup => false;
            public bool CanSort => false;
            public CultureInfo Culture { get; set; }
            /// <summary>
            /// With nothing in the view there is no current item: the position is -1, before-first
            /// is true and after-last is false.
            /// </summary>
            public object CurrentItem => null;
            public int CurrentPosition => -1;
            public Predicate<object> Filter { get; set; }
            public ObservableCollection<GroupDescription> GroupDescriptions => null;
            public ReadOnlyObservableCollection<object> Groups => null;
            public bool IsCurrentAfterLast => false;
            public bool IsCurrentBeforeFirst => true;
            public bool IsEmpty => true;
            public SortDescriptionCollection SortDescriptions => null;
            /// <summary>
            /// Both the source and the enumerator are empty arrays, which agrees with IsEmpty and
            /// with Contains returning false.
            /// </summary>
            public IEnumerable SourceCollection => Array.Empty<object>();
            /// <summary>
            /// The events drop every subscriber, as nothing in this view ever changes.
            /// </summary>
            public event EventHandler CurrentChanged { add { } remove { } }
            public event CurrentChangingEventHandler CurrentChanging { add { } remove { } }
            public event NotifyCollectionChangedEventHandler CollectionChanged { add { } remove { } }
            public bool Contains(object item) => false;
            public IDisposable DeferRefresh() => null;
            public IEnumerator GetEnumerator() => Array.Empty<object>().GetEnumerator();
            /// <summary>
            /// Every move of the current position returns false, since there is no item to move to.
            /// </summary>
            public bool MoveCurrentTo(object item) => false;
            public bool MoveCurrentToFirst() => false;
            public bool MoveCurrentToLast() => false;
            public bool MoveCurrentToNext() => false;
            public bool MoveCurrentToPosition(int position) => false;
            public bool MoveCurrentToPrevious() => false;
            public void Refresh() { }
        }
    }
}
