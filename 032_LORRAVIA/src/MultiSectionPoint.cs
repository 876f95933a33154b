/*
 * A plain X/Y point for importing and exporting multi-section paths: the attributes tie X and Y to
 * file columns, the export file name is fixed, and buildTree lists the same two properties in a
 * property tree.
 */
using LORRAVIA.IO.CSV;
using System.Xml.Linq;
using LORRAVIA;

namespace LORRAVIA
{
	public class MultiSectionPoint : IExportablePoint
	{
		private double _x;
		private double _y;

		[ImportExportProperty(null, "X")]
		public double X { get { return _x; } set { if(_x != value) { _x = value; } } }
		[ImportExportProperty(null, "Y")]
		public double Y { get { return _y; } set { if (_y != value) { _y = value; } } }

		public MultiSectionPoint() {
			 X = 0;
			 Y = 0;
		}
		/// <summary>
		/// Z of the source point is dropped.
		/// </summary>
		public MultiSectionPoint(devDept.Geometry.Point3D pt) {
			X = pt.X;
			Y = pt.Y;
		}

		public string GetExportFileName()
		{
			return "multi_section_points";
		}
		public RFCPropertyTree buildTree()
		{
			RFCPropertyTree tree_root = new RFCPropertyTree("MultiSectionPoint");

			tree_root.AddNodeToRoot("X", eRFCPropertyTreeFilters.NONE);
			tree_root.AddNodeToRoot("Y", eRFCPropertyTreeFilters.NONE);

			return tree_root;
		}
	}
}
