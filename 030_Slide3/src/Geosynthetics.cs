/*
 * Defines three model objects for a slope project: a reinforcement pattern with its editable
 * settings, the individual layers that pattern can hold, and the grid settings for a search box.
 * GeosyntheticPattern exposes its numeric settings through display attributes. Its buildTree picks
 * which of those settings appear based on DefinitionMethod, and it reads and writes them as XML.
 * GeosyntheticLayer stores one layer as a start and end line at a shared elevation, and GetPoints
 * extends that line sideways and downward into a four-corner outline. GridSearchData holds a box
 * between two corner points with a node count per axis, and it maps coordinates to node indices
 * along those axes.
 */
using LORRAVIA;
using LORRAVIA.IO.CSV;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace Slide3
{
	/// <summary>
	/// Each instance gets a fresh GUID, so two patterns built from the same data still have
	/// distinct IDs unless fromXML overwrites one.
	/// </summary>
	public class GeosyntheticPattern : PropertyChangedRaiser, IRFCProperty, IXMLConvertible
	{
		private string _name = "Default";

		public string ID { get; private set; }

		[DisplayProperty("Vertical Spacing", "(0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "VerticalSpacing")]
		public double VerticalSpacing { get; set; } = 10;

		[DisplayProperty("Length", "(0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "Length")]
		public double Length { get; set; } = 5;

		[DisplayProperty("Width", "[0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "Width")]
		public double Width { get; set; } = 1;

		[DisplayProperty("Num Layers", "[1,50)", LORRAVIA.Unit.UnitType.UNITLESS, "NumLayers")]
		public int NumLayers { get; set; } = 1;

		/// <summary>
		/// Filled from outside; only its Count is read here, through NumImportedNodes and
		/// buildTree.
		/// </summary>
		public List<GeosyntheticLayer> imported_layers { get; set; } = new List<GeosyntheticLayer>();

		public GeosyntheticPattern(bool isDefault)
		{
			this.isDefault = isDefault;
			ID = System.Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Copies settings but not identity: the copy gets a new ID and is never marked default.
		/// </summary>
		public GeosyntheticPattern(GeosyntheticPattern other)
		{
			isDefault = false;
			ID = System.Guid.NewGuid().ToString();
			CopyFrom(other);
		}

		public bool isDefault { get; set; }
		public eDefinePattern DefinitionMethod { get; set; }

		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				RaisePropertyChanged("Name");
			}
		}

		[DisplayProperty("X-Offset", "[0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "XOffset")]
		public double XOffset { get; set; }

		[DisplayProperty("Y-Offset", "[0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "YOffset")]
		public double YOffset { get; set; }

		public string ImportedFilePath { get; set; } = "";

		/// <summary>
		/// The string node names must match the last argument of a DisplayProperty attribute on
		/// this class. TWO_POINTS and ONE_POINT_WIDTH build the same tree except that
		/// ONE_POINT_WIDTH also lists Width.
		/// </summary>
		public RFCPropertyTree buildTree(IStagedProject proj)
		{
			var t = new RFCPropertyTree(this);
			switch (DefinitionMethod)
			{
			case eDefinePattern.TWO_POINTS:
			{
				int std = t.AddNodeToRoot("Layout", eRFCPropertyTreeFilters.NONE);
				t.AddNodeAsChild(std, "NumLayers");
				t.AddNodeAsChild(std, "VerticalSpacing");
				t.AddNodeAsChild(std, "XOffset");
				t.AddNodeAsChild(std, "YOffset");

				int lg = t.AddNodeToRoot("Layer Geometry");
				t.AddNodeAsChild(lg, "Length");

				break;
			}
			case eDefinePattern.ONE_POINT_WIDTH:
			{
				int std = t.AddNodeToRoot("Layout", eRFCPropertyTreeFilters.NONE);
				t.AddNodeAsChild(std, "NumLayers");
				t.AddNodeAsChild(std, "VerticalSpacing");
				t.AddNodeAsChild(std, "XOffset");
				t.AddNodeAsChild(std, "YOffset");

				int lg = t.AddNodeToRoot("Layer Geometry");
				t.AddNodeAsChild(lg, "Length");
				t.AddNodeAsChild(lg, "Width");

				break;
			}
			case eDefinePattern.IMPORT_TABLE:
			{
				int std = t.AddNodeToRoot("Layout", eRFCPropertyTreeFilters.NONE);
				// With no imported layers, dummyRow is shown instead, so the Layout group still
				// has a row and it reads 0.
				if (imported_layers.Count >= 1)
				{
					t.AddNodeAsChild(std, "NumImportedNodes");
				}
				else
				{
					t.AddNodeAsChild(std, "dummyRow");
				}
				break;
			}
			}
			return t;
		}

		/// <summary>
		/// Read-only view of the imported layer count; the empty setter means edits from the
		/// property grid are discarded.
		/// </summary>
		[SubDialogProperty]
		[DisplayProperty("Number of Geosynthetics", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "NumImportedNodes")]
		[ReadOnly(true)]
		public double NumImportedNodes
		{
			get => imported_layers.Count;
			set
			{ }
		}

		[DisplayProperty("Number of Geosynthetics", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "dummyRow")]
		public double dummyRow
		{
			get => 0;
		}

		/// <summary>
		/// A null argument is ignored. ID, isDefault and imported_layers are not copied, so the
		/// target keeps its own values for these.
		/// </summary>
		public void CopyFrom(GeosyntheticPattern other)
		{
			if (other == null)
			{
				return;
			}
			DefinitionMethod = other.DefinitionMethod;
			Name = other.Name;
			VerticalSpacing = other.VerticalSpacing;
			Length = other.Length;
			Width = other.Width;
			NumLayers = other.NumLayers;
			XOffset = other.XOffset;
			YOffset = other.YOffset;
			ImportedFilePath = other.ImportedFilePath;
		}

		/// <summary>
		/// Restores the same numbers as the property initialisers. DefinitionMethod,
		/// ImportedFilePath, isDefault and imported_layers are left as they are.
		/// </summary>
		public void Clear()
		{
			Name = "Default";
			VerticalSpacing = 10;
			Length = 5;
			Width = 1;
			NumLayers = 1;
			XOffset = 0;
			YOffset = 0;
		}

		/// <summary>
		/// Element order mirrors toXML, and the same early exit for IMPORT_TABLE applies. Each Item
		/// read is passed the field's current value.
		/// </summary>
		public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
		{
			if (xElement == null)
			{
				return;
			}
			// A null or empty ID read from the file leaves the GUID from construction in place.
			string readID = xElement.Item("ID", ID);
			if (!string.IsNullOrEmpty(readID))
			{
				ID = readID;
			}
			string read = xElement.Item("DefinitionMethod", EnumViewConverter.GetEnumFileLabel(DefinitionMethod));
			DefinitionMethod = (eDefinePattern)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eDefinePattern), read);

			// For an imported table, only ID and DefinitionMethod are read; Name, spacing,
			// geometry and NumLayers keep their in-memory values.
			if (DefinitionMethod == eDefinePattern.IMPORT_TABLE)
			{
				return;
			}

			Name = xElement.Item("Name", Name);
			VerticalSpacing = xElement.Item("VerticalSpacing", VerticalSpacing);

			Length = xElement.Item("Length", Length);
			Width = xElement.Item("Width", Width);
			XOffset = xElement.Item("XOffset", XOffset);
			YOffset = xElement.Item("YOffset", YOffset);
			isDefault = xElement.Item("isDefault", isDefault);

			NumLayers = xElement.Item("NumLayers", NumLayers);
		}

		public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
		{
			xElement.Item("ID", ID);
			xElement.Item("DefinitionMethod", EnumViewConverter.GetEnumFileLabel(DefinitionMethod));
			// Matches fromXML: an imported-table pattern writes only its ID and definition method.
			if (DefinitionMethod == eDefinePattern.IMPORT_TABLE)
			{
				return xElement;
			}

			xElement.Item("Name", Name);
			xElement.Item("VerticalSpacing", VerticalSpacing);

			xElement.Item("Length", Length);
			xElement.Item("Width", Width);
			xElement.Item("XOffset", XOffset);
			xElement.Item("YOffset", YOffset);
			xElement.Item("isDefault", isDefault);

			xElement.Item("NumLayers", NumLayers);
			return xElement;
		}
	}

	/// <summary>
	/// One reinforcement line. Point 1 and point 2 form the front edge, and points 3 and 4 are the
	/// far edge that GetPoints computes, or that the caller sets for imported tables.
	/// </summary>
	public class GeosyntheticLayer : IExportablePoint
	{
		public const string linePt1XHeader = "Start-X";
		public const string linePt1YHeader = "Start-Y";
		public const string linePt2XHeader = "End-X";
		public const string linePt2YHeader = "End-Y";
		public const string elevationHeader = "Elevation";
		public const string lengthHeader = "Length";

		private devDept.Geometry.Point3D _linePoint1;
		private devDept.Geometry.Point3D _linePoint2;
		private devDept.Geometry.Point3D _linePoint3;
		private devDept.Geometry.Point3D _linePoint4;

		/// <summary>
		/// Read and written by the import/export column mechanism under the header "Length".
		/// </summary>
		[ImportExportProperty("Length", "ImportedLength")]
		public double ImportedLength { get; set; } = 5;

		/// <summary>
		/// Points 3 and 4 stay null here and in the two point constructors until GetPoints or the
		/// setters fill them.
		/// </summary>
		public GeosyntheticLayer()
		{
			_linePoint1 = new devDept.Geometry.Point3D(0, 0, 0);
			_linePoint2 = new devDept.Geometry.Point3D(0, 0, 0);
		}

		public GeosyntheticLayer(devDept.Geometry.Point3D linePoint1, devDept.Geometry.Point3D linePoint2)
		{
			_linePoint1 = linePoint1;
			_linePoint2 = linePoint2;
		}

		public GeosyntheticLayer(double linePoint1X, double linePoint1Y, double elevation, double linePoint2X, double linePoint2Y)
		{
			_linePoint1 = new devDept.Geometry.Point3D(linePoint1X, linePoint1Y, elevation);
			_linePoint2 = new devDept.Geometry.Point3D(linePoint2X, linePoint2Y, elevation);
		}

		/// <summary>
		/// Deep copy: each point is rebuilt from its coordinates, so moving a point on the copy
		/// does not move the source.
		/// </summary>
		public GeosyntheticLayer(GeosyntheticLayer other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			_linePoint1 = new devDept.Geometry.Point3D(other._linePoint1.X, other._linePoint1.Y, other._linePoint1.Z);
			_linePoint2 = new devDept.Geometry.Point3D(other._linePoint2.X, other._linePoint2.Y, other._linePoint2.Z);
			_linePoint3 = other._linePoint3 == null ? null : new devDept.Geometry.Point3D(other._linePoint3.X, other._linePoint3.Y, other._linePoint3.Z);
			_linePoint4 = other._linePoint4 == null ? null : new devDept.Geometry.Point3D(other._linePoint4.X, other._linePoint4.Y, other._linePoint4.Z);
			ImportedLength = other.ImportedLength;
		}

		[ImportExportProperty(linePt1XHeader, "linePoint1X")]
		public double linePoint1X { get => _linePoint1.X; set => _linePoint1.X = value; }

		[ImportExportProperty(linePt1YHeader, "linePoint1Y")]
		public double linePoint1Y { get => _linePoint1.Y; set => _linePoint1.Y = value; }

		[ImportExportProperty(linePt2XHeader, "linePoint2X")]
		public double linePoint2X { get => _linePoint2.X; set => _linePoint2.X = value; }

		[ImportExportProperty(linePt2YHeader, "linePoint2Y")]
		public double linePoint2Y { get => _linePoint2.Y; set => _linePoint2.Y = value; }

		/// <summary>
		/// Elevation lives only in point 1's Z. Setting it does not change point 2's Z, but
		/// GetPoints uses this one value for both front points.
		/// </summary>
		[ImportExportProperty(elevationHeader, "Elevation")]
		public double Elevation { get => _linePoint1.Z; set => _linePoint1.Z = value; }

		[Browsable(false)]
		public devDept.Geometry.Point3D linePoint1 { get => _linePoint1; set => _linePoint1 = value; }

		[Browsable(false)]
		public devDept.Geometry.Point3D linePoint2 { get => _linePoint2; set => _linePoint2 = value; }

		[Browsable(false)]
		public devDept.Geometry.Point3D linePoint3 { get => _linePoint3; set => _linePoint3 = value; }

		[Browsable(false)]
		public devDept.Geometry.Point3D linePoint4 { get => _linePoint4; set => _linePoint4 = value; }

		/// <summary>
		/// Returns the outline in the order p1, p2, p3, p4 so consecutive points trace the edges.
		/// For patterns other than IMPORT_TABLE, it overwrites linePoint3 and linePoint4 with
		/// offset points. For ONE_POINT_WIDTH, it also overwrites point 2. The length argument is
		/// used, not ImportedLength.
		/// </summary>
		public List<devDept.Geometry.Point3D> GetPoints(eDefinePattern pattern, double length, double width, int dip, double xOffset, double yOffset)
		{
			// Dip in degrees splits length into a horizontal run and a vertical drop. Example:
			// length 5, dip 30 gives tan_x ≈ 4.33 and tan_z = 2.5.
			double radians = dip * System.Math.PI / 180.0;
			double tan_x = length * System.Math.Cos(radians);
			double tan_z = length * System.Math.Sin(radians);
			// In width mode the end point is derived from the start: same X, and Y plus width.
			// Point 1 at (2,0) with width 1 makes point 2 (2,1).
			if (pattern == eDefinePattern.ONE_POINT_WIDTH)
			{
				linePoint2X = linePoint1X;
				linePoint2Y = linePoint1Y + width;
			}
			// (dy, -dx) is the front-edge direction turned a quarter turn clockwise. For p1 (0,0)
			// to p2 (0,1), the result is (1,0) after normalising, so the layer extends toward +X.
			var perp_unit_vector = new devDept.Geometry.Vector2D(linePoint2Y - linePoint1Y, -(linePoint2X - linePoint1X));
			perp_unit_vector.Normalize();

			var list = new List<devDept.Geometry.Point3D>();

			list.Add(new devDept.Geometry.Point3D(linePoint1X + xOffset, linePoint1Y + yOffset, Elevation));
			list.Add(new devDept.Geometry.Point3D(linePoint2X + xOffset, linePoint2Y + yOffset, Elevation));
			// Imported layers supply their own far corners, which are returned as stored with no
			// offset or dip applied.
			if (pattern == eDefinePattern.IMPORT_TABLE)
			{
				list.Add(linePoint3);
				list.Add(linePoint4);
			}
			else
			{
				// Far corners sit tan_x along the perpendicular and tan_z below the front
				// elevation. Continuing the example with dip 0 and length 5 gives p3 (5,1) and p4
				// (5,0). The stored points include the offsets, unlike linePoint1 and linePoint2.
				linePoint3 = new devDept.Geometry.Point3D(linePoint2X + perp_unit_vector.X * tan_x + xOffset, linePoint2Y + perp_unit_vector.Y * tan_x + yOffset,
				Elevation - tan_z);
				list.Add(linePoint3);
				linePoint4 = new devDept.Geometry.Point3D(linePoint1X + perp_unit_vector.X * tan_x + xOffset, linePoint1Y + perp_unit_vector.Y * tan_x + yOffset,
				Elevation - tan_z);
				list.Add(linePoint4);
			}

			return list;
		}

		/// <summary>
		/// Root node names must match property names; elevationHeader works because its text equals
		/// the Elevation property name.
		/// </summary>
		public RFCPropertyTree buildTree()
		{
			var t = new RFCPropertyTree("GeosyntheticLayer");
			t.AddNodeToRoot("linePoint1X");
			t.AddNodeToRoot("linePoint1Y");
			t.AddNodeToRoot("linePoint2X");
			t.AddNodeToRoot("linePoint2Y");
			t.AddNodeToRoot(elevationHeader);
			t.AddNodeToRoot("ImportedLength");
			return t;
		}

		public string GetExportFileName()
		{
			return "Geosynthetic_List";
		}
	}

	/// <summary>
	/// Grid-search settings stored as PropertyData under the type label "Grid Search". The box runs
	/// from GridP1 to GridP2, with GridNX, GridNY and GridNZ nodes along each axis, and one axis
	/// position is selected for a sweep plane.
	/// </summary>
	public class GridSearchData : PropertyData
	{
		#region Public Constructors

		public GridSearchData() : base("", Color.FromArgb(255, 0, 0, 0), "Grid Search", null)
		{
			FileLabel = GetName();
			Name = GetName();
			RestoreDefault();
		}

		public GridSearchData(string name, Color color) : base(name, color, "Grid Search", null)
		{
			FileLabel = GetName();
			RestoreDefault();
		}

		/// <summary>
		/// Defaults are applied first, then the grid values are copied from w. The axis positions
		/// and SweepPlaneAxis are not copied, so they keep their field initial values.
		/// </summary>
		public GridSearchData(GridSearchData w) : base(w.Name, w.Colour, w.PropertyType, null)
		{
			FileLabel = GetName();
			RestoreDefault();
			copyProperties(w);
		}

		#endregion Public Constructors

		#region Private Fields

		private int _grid_nx;
		private int _grid_ny;
		private int _grid_nz;
		private int _grid_radius_increment;
		private devDept.Geometry.Point3D _grid_p1 = new devDept.Geometry.Point3D();
		private devDept.Geometry.Point3D _grid_p2 = new devDept.Geometry.Point3D();
		private double _xAxisPos, _yAxisPos, _zAxisPos;
		private devDept.Geometry.Vector3D _sweepPlaneAxis = devDept.Geometry.Vector3D.AxisX;

		#endregion Private Fields

		#region Public Methods

		/// <summary>
		/// Defaults give a 10×10×10 node grid over the box from (0,0,0) to (10,10,10).
		/// </summary>
		public void RestoreDefault()
		{
			GridNX = 10;
			GridNY = 10;
			GridNZ = 10;
			GridRadiusIncrement = 10;
			GridP1 = new devDept.Geometry.Point3D(0, 0, 0);
			GridP2 = new devDept.Geometry.Point3D(10, 10, 10);
		}

		/// <summary>
		/// Mutates GridP1's coordinates in place rather than assigning a new point, so no grid_p1
		/// change notification is raised.
		/// </summary>
		public void CheckAndFixGridSettings(SlideProject proj)
		{
			// 2.220446049250313e-16 is 2^-52, the double machine epsilon, so only corners equal to
			// within rounding count as flat.
			if (System.Math.Abs(GridP1.X - GridP2.X) < 2.220446049250313e-16)
				GridNX = 1;
			if (System.Math.Abs(GridP1.Y - GridP2.Y) < 2.220446049250313e-16)
				GridNY = 1;
			if (System.Math.Abs(GridP1.Z - GridP2.Z) < 2.220446049250313e-16)
				GridNZ = 1;

			// A single node along an axis is placed at GridP2's coordinate, leaving that dimension
			// with no extent.
			if (GridNX == 1)
				GridP1.X = GridP2.X;
			if (GridNY == 1)
				GridP1.Y = GridP2.Y;
			if (GridNZ == 1)
				GridP1.Z = GridP2.Z;
			// Wedge surfaces search in one Z layer only, whatever GridNZ was before.
			if (proj.SurfOptions.surfaceType == SurfaceOptions.SurfaceType.WEDGE)
			{
				GridNZ = 1;
				GridP1.Z = GridP2.Z;
			}
		}

		/// <summary>
		/// Anything other than a GridSearchData is ignored. Corners are cloned, so later in-place
		/// edits, as in CheckAndFixGridSettings, do not reach the source.
		/// </summary>
		public override void copyProperties(PropertyData other)
		{
			if (!(other is GridSearchData))
				return;
			var that = other as GridSearchData;
			GridNX = that.GridNX;
			GridNY = that.GridNY;
			GridNZ = that.GridNZ;
			GridRadiusIncrement = that.GridRadiusIncrement;
			GridP1 = that.GridP1.Clone() as devDept.Geometry.Point3D;
			GridP2 = that.GridP2.Clone() as devDept.Geometry.Point3D;
		}

		public override object Clone()
		{
			return new GridSearchData(this);
		}

		/// <summary>
		/// The base fields are read first. Each grid value passes its current value to Item under
		/// the same keys that toXML writes.
		/// </summary>
		public override void fromXML(XObjectElement xUDSData, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xUDSData, xDoc);

			GridNX = xUDSData.Item("grid_nx", GridNX);
			GridNY = xUDSData.Item("grid_ny", GridNY);
			GridNZ = xUDSData.Item("grid_nz", GridNZ);
			GridRadiusIncrement = xUDSData.Item("grid_radius_increment", GridRadiusIncrement);
			GridP1 = xUDSData.Item("grid_p1", GridP1);
			GridP2 = xUDSData.Item("grid_p2", GridP2);
		}

		public override XObjectElement toXML(XObjectElement xUDSData, XDocumentWithMetadata xDoc)
		{
			base.toXML(xUDSData, xDoc);

			xUDSData.Item("grid_nx", GridNX);
			xUDSData.Item("grid_ny", GridNY);
			xUDSData.Item("grid_nz", GridNZ);
			xUDSData.Item("grid_radius_increment", GridRadiusIncrement);
			xUDSData.Item("grid_p1", GridP1);
			xUDSData.Item("grid_p2", GridP2);
			return xUDSData;
		}

		/// <summary>
		/// This setter and the ones below it raise a notification with the new and old values, and
		/// only when the value actually changes.
		/// </summary>
		public int GridNX
		{
			get { return _grid_nx; }

			set
			{
				int oldValue = _grid_nx;
				if (oldValue != value)
				{
					_grid_nx = value;
					RaisePropertyChanged("grid_nx", value, oldValue);
				}
			}
		}

		public int GridNY
		{
			get { return _grid_ny; }

			set
			{
				int oldValue = _grid_ny;
				if (oldValue != value)
				{
					_grid_ny = value;
					RaisePropertyChanged("grid_ny", value, oldValue);
				}
			}
		}

		public int GridNZ
		{
			get { return _grid_nz; }

			set
			{
				int oldValue = _grid_nz;
				if (oldValue != value)
				{
					_grid_nz = value;
					RaisePropertyChanged("grid_nz", value, oldValue);
				}
			}
		}

		public int GridRadiusIncrement
		{
			get { return _grid_radius_increment; }

			set
			{
				int oldValue = _grid_radius_increment;
				if (oldValue != value)
				{
					_grid_radius_increment = value;
					RaisePropertyChanged("grid_radius_increment", value, oldValue);
				}
			}
		}

		public devDept.Geometry.Point3D GridP1
		{
			get { return _grid_p1; }

			set
			{
				var oldValue = _grid_p1;
				if (oldValue != value)
				{
					_grid_p1 = value;
					RaisePropertyChanged("grid_p1", value, oldValue);
				}
			}
		}

		public devDept.Geometry.Point3D GridP2
		{
			get { return _grid_p2; }

			set
			{
				var oldValue = _grid_p2;
				if (oldValue != value)
				{
					_grid_p2 = value;
					RaisePropertyChanged("grid_p2", value, oldValue);
				}
			}
		}

		/// <summary>
		/// Constant label used for both FileLabel and, in the parameterless constructor, Name.
		/// </summary>
		public string GetName()
		{
			return "Grid Search";
		}

		public devDept.Geometry.Vector3D SweepPlaneAxis
		{
			get
			{
				return _sweepPlaneAxis;
			}
			set
			{
				_sweepPlaneAxis = value;
				RaisePropertyChanged("SweepPlaneAxis");
			}
		}

		public double XAxisPos
		{
			get
			{
				return _xAxisPos;
			}
			set
			{
				var oldValue = _xAxisPos;
				if (oldValue != value)
				{
					_xAxisPos = value;
					RaisePropertyChanged("XAxisPos", value, oldValue);
				}
			}
		}

		public double YAxisPos
		{
			get
			{
				return _yAxisPos;
			}
			set
			{
				var oldValue = _yAxisPos;
				if (oldValue != value)
				{
					_yAxisPos = value;
					RaisePropertyChanged("YAxisPos", value, oldValue);
				}
			}
		}

		public double ZAxisPos
		{
			get
			{
				return _zAxisPos;
			}
			set
			{
				var oldValue = _zAxisPos;
				if (oldValue != value)
				{
					_zAxisPos = value;
					RaisePropertyChanged("ZAxisPos", value, oldValue);
				}
			}
		}

		/// <summary>
		/// Reads the stored position that matches the current sweep axis. Any other vector yields
		/// 0.
		/// </summary>
		public double AxisPos
		{
			get
			{
				if (_sweepPlaneAxis == devDept.Geometry.Vector3D.AxisX)
					return _xAxisPos;
				else if (_sweepPlaneAxis == devDept.Geometry.Vector3D.AxisY)
					return _yAxisPos;
				else if (_sweepPlaneAxis == devDept.Geometry.Vector3D.AxisZ)
					return _zAxisPos;

				return 0;
			}

			// Writes the backing field directly, so only "AxisPos" is raised, not XAxisPos,
			// YAxisPos or ZAxisPos. For an unrecognised axis, nothing is stored but the
			// notification still fires.
			set
			{
				if (_sweepPlaneAxis == devDept.Geometry.Vector3D.AxisX)
					_xAxisPos = value;
				else if (_sweepPlaneAxis == devDept.Geometry.Vector3D.AxisY)
					_yAxisPos = value;
				else if (_sweepPlaneAxis == devDept.Geometry.Vector3D.AxisZ)
					_zAxisPos = value;
				RaisePropertyChanged("AxisPos");
			}
		}

		/// <summary>
		/// Places each axis position at the lower corner coordinate, so the sweep starts from the
		/// minimum side.
		/// </summary>
		public void InitSearchPlaneOptions()
		{
			XAxisPos = System.Math.Min(GridP1.X, GridP2.X);
			YAxisPos = System.Math.Min(GridP1.Y, GridP2.Y);
			ZAxisPos = System.Math.Min(GridP1.Z, GridP2.Z);
			int x = GridNX;
			int y = GridNY;
			// The sweep moves along the axis with fewer nodes. With GridNX 10 and GridNY 5, it
			// chooses AxisY; a tie chooses AxisX.
			SweepPlaneAxis = x > y ? devDept.Geometry.Vector3D.AxisY : devDept.Geometry.Vector3D.AxisX;
		}

		internal int getXBoxIndex(double x)
		{
			return GetIndex(x, GridP1.X, GridP2.X, GridNX);
		}

		/// <summary>
		/// This and the Y and Z variants below all pass AxisPos, which holds the position for the
		/// currently selected sweep axis.
		/// </summary>
		public int GetXBoxIndex()
		{
			return getXBoxIndex(AxisPos);
		}

		internal int getYBoxIndex(double y)
		{
			return GetIndex(y, GridP1.Y, GridP2.Y, GridNY);
		}

		public int GetYBoxIndex()
		{
			return getYBoxIndex(AxisPos);
		}

		internal int getZBoxIndex(double z)
		{
			return GetIndex(z, GridP1.Z, GridP2.Z, GridNZ);
		}

		public int GetZBoxIndex()
		{
			return getZBoxIndex(AxisPos);
		}

		/// <summary>
		/// Nodes are spaced evenly with both ends included, and the result is clamped to the range
		/// 0 through |size|-1. Example: corners 0 and 10 with size 11 give a step of 1, so input
		/// 3.7 maps to 3, -2 maps to 0, and 15 maps to 10.
		/// </summary>
		public static int GetIndex(double input, double v0, double v1, int size)
		{
			double min = v0 < v1 ? v0 : v1;
			double max = v0 > v1 ? v0 : v1;
			int abs_size = System.Math.Abs(size);
			// A single node, or a count of zero, always maps to 0; this also avoids dividing by
			// size - 1 = 0.
			if (abs_size <= 1)
				return 0;
			// Dividing by (n - 1) makes the step the gap between neighbouring nodes rather than
			// the width of n cells.
			double incr = (max - min) / (abs_size - 1);
			int index = (int)System.Math.Floor((input - min) / incr);

			// Floor of a negative offset is negative, so inputs below the minimum corner fall into
			// this branch.
			if (index < 0)
				return 0;
			else if (index >= abs_size)
				return abs_size - 1;
			return index;
		}

		#endregion Public Methods
	}
}
