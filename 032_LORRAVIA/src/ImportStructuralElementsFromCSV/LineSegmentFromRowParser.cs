/*
 * Turns one CSV row of a line segment import into geometry for the chosen definition type, or null
 * when the row cannot give a usable segment. Parse rejects missing rows and rows whose geometry
 * data is flagged invalid. It then dispatches to a helper that requires the matching row subtype,
 * reads the numeric values of its cells and builds the geometry through the corresponding factory.
 * The geometry is returned only if its Validate check passes, so callers get null for every kind
 * of failure.
 */
using devDept.Geometry;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
	public static class LineSegmentFromRowParser
	{
		public static LineSegmentStructuralElementGeometry Parse(
			LineSegmentRowProp row,
			LineSegmentGeometryDefinitionType geometryType)
		{
			if (row == null || !row.IsGeometryDataValid)
			{
				return null;
			}

			// A type with no case, or a row whose subtype does not match the type, also ends in
			// null; for example, a start-end row parsed as StartTrendPlungeLength fails the type
			// test in its helper.
			switch (geometryType)
			{
				case LineSegmentGeometryDefinitionType.StartEnd:
					return TryParseStartEnd(row);
				case LineSegmentGeometryDefinitionType.StartTrendPlungeLength:
					return TryParseStartTrendPlungeLength(row);
				case LineSegmentGeometryDefinitionType.StartVectorLength:
					return TryParseStartVectorLength(row);
			}

			return null;
		}

		private static LineSegmentStructuralElementGeometry TryParseStartEnd(LineSegmentRowProp row)
		{
			if (!(row is LineSegmentStartEndRowProp r))
			{
				return null;
			}

			// Cell values are read without checking each cell's IsValid; validity here rests on
			// the row-level IsGeometryDataValid test in Parse and on Validate afterwards.
			double startX = r.StartXCellProp.NumericValue;
			double startY = r.StartYCellProp.NumericValue;
			double startZ = r.StartZCellProp.NumericValue;

			double endX = r.EndXCellProp.NumericValue;
			double endY = r.EndYCellProp.NumericValue;
			double endZ = r.EndZCellProp.NumericValue;

			var geom = LineSegmentStructuralElementGeometry.FromStartEnd(startX, startY, startZ, endX, endY, endZ);

			return geom.Validate() ? geom : null;
		}

		private static LineSegmentStructuralElementGeometry TryParseStartTrendPlungeLength(LineSegmentRowProp row)
		{
			if (!(row is LineSegmentStartTrendPlungeLengthRowProp r))
			{
				return null;
			}

			double startX = r.StartXCellProp.NumericValue;
			double startY = r.StartYCellProp.NumericValue;
			double startZ = r.StartZCellProp.NumericValue;

			double trend = r.TrendCellProp.NumericValue;
			double plunge = r.PlungeCellProp.NumericValue;
			double length = r.LengthCellProp.NumericValue;

			var geom = LineSegmentStructuralElementGeometry.FromStartTrendPlungeLength(
				startX, startY, startZ, trend, plunge, length);

			return geom.Validate() ? geom : null;
		}

		private static LineSegmentStructuralElementGeometry TryParseStartVectorLength(LineSegmentRowProp row)
		{
			if (!(row is LineSegmentStartVectorLengthRowProp r))
			{
				return null;
			}

			double startX = r.StartXCellProp.NumericValue;
			double startY = r.StartYCellProp.NumericValue;
			double startZ = r.StartZCellProp.NumericValue;

			double dirX = r.DirXCellProp.NumericValue;
			double dirY = r.DirYCellProp.NumericValue;
			double dirZ = r.DirZCellProp.NumericValue;

			double length = r.LengthCellProp.NumericValue;

			var geom = LineSegmentStructuralElementGeometry.FromStartDirectionLength(
				startX, startY, startZ, dirX, dirY, dirZ, length);

			return geom.Validate() ? geom : null;
		}
	}
}
