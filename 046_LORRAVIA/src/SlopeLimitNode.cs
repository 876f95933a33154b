/*
 * Defines the geometry nodes and property data for slope limits. SlopeLimitGeometryNode sets the
 * role, a dash pattern and a line weight. Its construct_surface turns the clean entity's
 * boundaries into one path drawn just above the graph's bounding box, with line type taken from
 * the first SlopeLimitData's limit type and colour from the first applied property. The subclasses
 * change node type, file label and role, and can copy pattern and line weight from an existing
 * node. SlopeLimitData keeps the limit type, box, Z range, projection flags and a rotation matrix,
 * and reads and writes them as XML.
 */
using System;
using EntityOperators.Map;
using System.ComponentModel;
using RFCCollections;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.StageFactors;

namespace LORRAVIA {
	[Serializable()]
	public class SlopeLimitGeometryNode : GeometryNode {

		public const string FILE_LABEL = "SlopeLimitGeometryNode";

		/// <summary>
		/// construct_surface assigns this line type name to the boundary path of Outside limits.
		/// </summary>
		public const String SlopeLimitOutsidePatternName = "SlopeLimitOutsidePattern";
		public static readonly float[] SlopeLimitOutsidePattern = new float[] { 0.5f, -0.5f };

		/// <summary>
		/// construct_surface assigns this line type name to the boundary path of Intersecting
		/// limits.
		/// </summary>
		public const String SlopeLimitIntersectingPatternName = "SlopeLimitIntersectingPattern";
		public static readonly float[] SlopeLimitIntersectingPattern = new float[] { 0.5f, -0.25f, 0f, -0.25f };

		/// <summary>
		/// Initialize sets DASH and weight 2. Subclass constructors can then overwrite both from an
		/// existing node.
		/// </summary>
		protected StipplePattern _pattern;
		protected float _lineWeight;	

		public SlopeLimitGeometryNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater)
			: base(uid, name, dummy, surface, graph, false, true) {
			Initialize();
		}

		public SlopeLimitGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
			: base(uid, name, origEnt, cleanEnt, label, graph, false, true, null, null) {
			Initialize();
		}

		/// <summary>
		/// Both constructors call this after base construction. Subclass constructors run later and
		/// can still overwrite FileLabel, Role and style.
		/// </summary>
		private void Initialize() {
			FileLabel = FILE_LABEL;
			Role = CAD3DGraph.SLOPELIMIT_ROLE;
			_pattern = StipplePattern.DASH;
			_lineWeight = 2f;
		}


		/// <summary>
		/// Returns the property applied at the first stage, cast with as, so it is null if that
		/// property is not SlopeLimitData. The project must have at least one stage.
		/// </summary>
		public SlopeLimitData current_property {
			get {
				return AppliedProperties[GeomGraph.StagedProject.Stages[0]] as SlopeLimitData;
			}
		}
		
		/// <summary>
		/// The getter always returns true. Assigning any value only raises a change notification
		/// named DummyProperty.
		/// </summary>
		public bool dummyPropertyChangeRaiser{
			get {
				return true;
			}

			set {
				RaisePropertyChanged("DummyProperty");
			}
		}

		/// <summary>
		/// Returns null when the entity has no vertices or when meshing or boundary extraction
		/// throws. Otherwise it returns a single LinearPath.
		/// </summary>
		public static Entity construct_surface(SlopeLimitGeometryNode node, bool use_global_offset_entity) {
			// Every output vertex sits at this height, one unit above the graph's maximum Z,
			// whatever its source Z was.
			double max_z = node.GeomGraph.BoxMax.Z+1; //add an extra offset to make sure the topography is drawn over the clip planes

			//Create an array of all the points in the surface in 3D
			List<Point2D> points = new List<Point2D>();
			// With use_global_offset_entity, the entity returned by ApplyGlobalOffset is used in
			// place of the clean entity.
			Entity surface = use_global_offset_entity ? node.GeomGraph.ApplyGlobalOffset(node.CleanEntity, true) : node.CleanEntity;

			//Get all the points based on entity types
			if (surface.Vertices == null && surface is Solid) {
				var solid = surface as Solid;
				if (solid.Portions != null) {
					for (var i=0; i < solid.Portions.Count; i++) {
						foreach (var surfacePoint in solid.Portions[i].Vertices) {
							points.Add(new Point2D(surfacePoint.X, surfacePoint.Y));
						}
					}
				}
			}
			else {
				foreach (var surfacePoint in surface.Vertices) {
					points.Add(new Point2D(surfacePoint.X, surfacePoint.Y));
				}
			}

			if (points.Count == 0) {
				return null;
			}

			List<LinearPath> bounds;
			try {
				var mesh = Geometer.ConvertToMesh(surface);
				bounds = Geometer.getBoundingLinearPaths(mesh);
			} catch (Exception ex) {
				var error = ex.Message;
				return null;
			}

			//Create an array of all the points in XYZ where Z is set to max_z
			List<Point3D> xyzPoints = new List<Point3D>();
			// The vertices of all boundaries are appended in order into one list, so several
			// boundaries become one continuous path.
			foreach (var bound in bounds) {
				foreach (var point in bound.Vertices) {
					xyzPoints.Add(new Point3D(point.X, point.Y, max_z));
				}
			}

			//Create the new surface
			LinearPath boundSlope = new LinearPath(xyzPoints);

			// Inside Slope Limited - Defined with Green
			// Outside Slope Limited - Defined with Red
			// Intersecting Violated - Defined with Grey Dashes

			// Determine which type of slope limit to draw and the corresponding line types
			var slopeLPath = node.AppliedProperties.GetFirstOfType<SlopeLimitData>();
			// Only the first SlopeLimitData decides the line type. Inside, or no SlopeLimitData at
			// all, keeps the path's default line type.
			if (slopeLPath != null) {
				switch(slopeLPath.LimitType) {
					case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE:
						// Nothing to change
					break;
					case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE:
						boundSlope.LineTypeName = SlopeLimitOutsidePatternName;
					break;
					case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING:
						boundSlope.LineTypeName = SlopeLimitIntersectingPatternName;
					break;
				}
			}
	
			// Colour comes from the first applied PropertyData, which need not be the
			// SlopeLimitData used above. With no properties, the path keeps its default colour.
			if (node.AppliedProperties.Count > 0) {
				boundSlope.Color = ColourManagement.ConvertColour(node.AppliedProperties.GetFirstOfType<PropertyData>().Colour);
			}
			
			// Both are taken from the entity itself, so the values assigned above are drawn.
			boundSlope.LineTypeMethod = colorMethodType.byEntity;
			boundSlope.ColorMethod = colorMethodType.byEntity;

			return boundSlope;
		}

		/// <summary>
		/// Pattern and LineWeight are plain accessors that raise no change notification.
		/// </summary>
		public StipplePattern Pattern {
			get {return _pattern; }
			set { _pattern = value; }
		}

		public float LineWeight {
			get { return _lineWeight; }
			set { _lineWeight = value; }
		}
	}
	//END OF SlopeLimitGeometryNode CLASS

	[Serializable()]
	public class SlopeLimitAreaNode : SlopeLimitGeometryNode {
		public const string FILE_LABEL = "SlopeLimitAreaNode";

		/// <summary>
		/// Appends to the NodeType set by the base, whereas the other subclasses replace it. A
		/// non-null parent is recorded as ParentOperation after growParents(1). Pattern and line
		/// weight are copied from node when one is given.
		/// </summary>
		public SlopeLimitAreaNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph, bool initializeLater, SlopeLimitAreaNode node) 	//SlopeLimitAreaNode
			: base(uid, name, origEnt, cleanEnt, null, parent, graph, initializeLater) 
		{
			NodeType += "SlopeLimitArea";
			FileLabel = FILE_LABEL;
			Role = CAD3DGraph.SLOPELIMITAREA_ROLE;
			if (parent != null) {
				growParents(1);
				ParentOperation = parent;
			}
			if (node != null) {
				_pattern = node.Pattern;
				_lineWeight = node.LineWeight;
			}
		}
	}
	//END OF SlopeLimitAreaNode

	[Serializable()]
	public class SlopeLimitAutoAreaNode : SlopeLimitAreaNode {
		/// <summary>
		/// Adds nothing to SlopeLimitAreaNode beyond being a distinct type.
		/// </summary>
		public SlopeLimitAutoAreaNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph, bool initializeLater, SlopeLimitAreaNode node)
			: base(uid, name, origEnt, cleanEnt, parent, graph, initializeLater, node) { }
	}
	//END OF SlopeLimitAutoAreaNode

	[Serializable()]
	public class SlopeLimitEntityNode : SlopeLimitGeometryNode {
		public const string FILE_LABEL = "SlopeLimitEntityNode";

		/// <summary>
		/// Replaces NodeType rather than appending to it, and passes false for initializeLater.
		/// </summary>
		public SlopeLimitEntityNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater, SlopeLimitEntityNode node)
			: base(uid, name, dummy, surface, parent, graph, false) {
			NodeType = "SlopeLimitEntity";
			FileLabel = FILE_LABEL;
			Role = CAD3DGraph.SLOPELIMITENTITY_ROLE;
			if (node != null) {
				_pattern = node.Pattern;
				_lineWeight = node.LineWeight;
			}
		}
	}
	//END OF SlopeLimitEntityNode

	[Serializable()]
	public class SlopeLimitNonProjectionSurfaceNode : SlopeLimitGeometryNode {
		public const string FILE_LABEL = "SlopeLimitNonProjectionSurfaceNode";

		/// <summary>
		/// Same shape as SlopeLimitEntityNode, but with the non-projection surface role and labels.
		/// </summary>
		public SlopeLimitNonProjectionSurfaceNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater, SlopeLimitNonProjectionSurfaceNode node)
			: base(uid, name, dummy, surface, parent, graph, false) {
			NodeType = "SlopeLimitNonProjectionSurface";
			FileLabel = FILE_LABEL;
			Role = CAD3DGraph.SLOPELIMITNPSURFACE_ROLE;
			if (node != null) {
				_pattern = node.Pattern;
				_lineWeight = node.LineWeight;
			}
		}
	}
	//END OF SlopeLimitNonProjectionSurfaceNode

	[Serializable()]
	public class SlopeLimitZLimitSurfaceNode : SlopeLimitGeometryNode {
		public const string FILE_LABEL = "SlopeLimitZLimitSurfaceNode";

		/// <summary>
		/// Same shape as SlopeLimitEntityNode, but with the Z-limit surface role and labels.
		/// </summary>
		public SlopeLimitZLimitSurfaceNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater, SlopeLimitZLimitSurfaceNode node)
			: base(uid, name, dummy, surface, parent, graph, false) {
			NodeType = "SlopeLimitZLimitSurface";
			FileLabel = FILE_LABEL;
			Role = CAD3DGraph.SLOPELIMITZSURFACE_ROLE;
			if (node != null) {
				_pattern = node.Pattern;
				_lineWeight = node.LineWeight;
			}
		}
	}
	//END OF SlopeLimitZLimitSurfaceNode

	[Serializable()]
	public class SlopeLimitData : PropertyData {
		public const string SLOPE_LIMIT_STRING = "Slope Limit";

		private SlopeLimitType _limitType;

		/// <summary>
		/// SlopeLimitOperationNode reads plan_projection and z_limits to choose which child node it
		/// builds.
		/// </summary>
		public bool plan_projection { get; set; } = true;
		public Point3D box_min = new Point3D();
		public Point3D box_max = new Point3D();
		/// <summary>
		/// Until set, the Z range runs from 0 to 20.
		/// </summary>
		private double _max_z = 20;
		private double _min_z;
		/// <summary>
		/// copyProperties replaces this with a clone of the source's rotation, and fromXML always
		/// replaces it.
		/// </summary>
		public Transformation Rotation = new Transformation();

		/// <summary>
		/// Uses a black colour, the Inside limit type, and Slope Limit as the name.
		/// </summary>
		public SlopeLimitData()
			:base("",System.Windows.Media.Color.FromArgb(255,0,0,0),SLOPE_LIMIT_STRING,null)
		{
			FileLabel = GetName();
			LimitType = SlopeLimitType.SLOPE_LIMIT_INSIDE;
			Name = GetName();
		}

		/// <summary>
		/// Z range, box, flags and rotation keep their field defaults.
		/// </summary>
		public SlopeLimitData(String name, System.Windows.Media.Color color, SlopeLimitType limit_type)
			: base(name,color,SLOPE_LIMIT_STRING,null) {
			FileLabel = GetName();
			LimitType = limit_type;
		}

		public SlopeLimitData(String name, System.Windows.Media.Color color, SlopeLimitType limit_type, double minZ, double maxZ, bool planProjection, bool zLimits)
			: base(name, color, SLOPE_LIMIT_STRING, null) {
			FileLabel = GetName();
			LimitType = limit_type;
			min_z = minZ;
			max_z = maxZ;
			plan_projection = planProjection;
			z_limits = zLimits;
		}

		/// <summary>
		/// Copy constructor carries over name, colour, type, limit type, box, Z range, flags and
		/// rotation.
		/// </summary>
		public SlopeLimitData(SlopeLimitData w)
			: base(w.Name,w.Colour,w.PropertyType,null)
		{
			FileLabel = GetName();
			copyProperties(w);
		}

		public enum SlopeLimitType {
			[DescriptionWithFileLabel("Completely Inside","CompletelyInside")]
			SLOPE_LIMIT_INSIDE = 0,
			[DescriptionWithFileLabel("Completely Outside","CompletelyOutside")]
			SLOPE_LIMIT_OUTSIDE = 1,
			[DescriptionWithFileLabel("Intersects","Intersects")]
			SLOPE_LIMIT_INTERSECTING = 2
		};

		// Identification of coloured display symbol
		public override string GetContextIndependentIconPath() {
			return "/ScientificComputing;component/Icons/geometry/polygon.ico";
		}

		[DisplayName("Slope Limit Type")]
		[SearchablePropertyAttribute(true, true)]
		public SlopeLimitType LimitType {
			get {
				return _limitType; 
			}
			// Raises the notification on every assignment, even when the value is unchanged.
			set {
				_limitType = value;
				RaisePropertyChanged("LimitType");
			}
		}

		/// <summary>
		/// Input that is not a SlopeLimitData leaves this object unchanged. Name and colour are not
		/// copied here; the copy constructor takes them through the base constructor. Rotation is
		/// cloned so the two objects do not share a matrix, and a null source rotation keeps this
		/// object's own.
		/// </summary>
		public override void copyProperties(PropertyData other) {
			if (!(other is SlopeLimitData)){
				return;
			}
			var o = other as SlopeLimitData;

			LimitType = o.LimitType;
			box_min = o.box_min;
			box_max = o.box_max;
			min_z = o.min_z;
			max_z = o.max_z;
			plan_projection = o.plan_projection;
			z_limits = o.z_limits;
			if (o.Rotation != null) {
				Rotation = (Transformation)o.Rotation.Clone();
			}
		}

		/// <summary>
		/// Returns a new instance built by the copy constructor.
		/// </summary>
		public override object Clone() {
			return new SlopeLimitData(this);
		}

		public override void fromXML(XObjectElement xUDSData, XDocumentWithMetadata xDoc) {
			base.fromXML(xUDSData, xDoc);

			// LimitType is stored as an EnumViewConverter file label rather than a number. The
			// current value's label is passed as the second argument.
			String limitType = xUDSData.Item("LimitType", EnumViewConverter.GetEnumFileLabel(LimitType));
			LimitType = (SlopeLimitType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SlopeLimitType), limitType);

			box_min = xUDSData.Item("box_min", box_min);
			box_max = xUDSData.Item("box_max", box_max);
			min_z = xUDSData.Item("min_z", min_z);
			max_z = xUDSData.Item("max_z", max_z);
			plan_projection = xUDSData.Item("plan_projection", plan_projection);
			z_limits = xUDSData.Item("z_limits", z_limits);

			Rotation = new Transformation();
			// Files at or below version 2.006 get an identity rotation. Their three angle items
			// are read, but the results are discarded.
			if (xDoc.getVersionMetadata("SLIDE_FILE_VERSION") <= 2.006) {
				var defaultRotation = 0.0;
				xUDSData.Item("angle_x", defaultRotation);
				xUDSData.Item("angle_y", defaultRotation);
				xUDSData.Item("angle_z", defaultRotation);
				Rotation.Identity();
			}
			else {
				// Otherwise each matrix entry is read under m followed by its row and column, for
				// example m03 for row 0, column 3, matching toXML.
				for (int i = 0; i < Rotation.Matrix.GetLength(0); i++) {
					for (int j = 0; j < Rotation.Matrix.GetLength(1); j++) {
						var itemName = "m" + i + j;
						Rotation.Matrix[i, j] = xUDSData.Item(itemName, Rotation.Matrix[i, j]);
					}
				}
			}
		}

		public override XObjectElement toXML(XObjectElement xUDSData, XDocumentWithMetadata xDoc) {
			// Items are added to the element passed in, and that same element is returned.
			base.toXML(xUDSData, xDoc);
			xUDSData.Item("LimitType", EnumViewConverter.GetEnumFileLabel(LimitType));
			xUDSData.Item("box_min", box_min);
			xUDSData.Item("box_max", box_max);
			xUDSData.Item("min_z", min_z);
			xUDSData.Item("max_z", max_z);
			xUDSData.Item("plan_projection", plan_projection);
			xUDSData.Item("z_limits", z_limits);

			// A null rotation or matrix writes no m items.
			if (Rotation != null && Rotation.Matrix != null) {
				for (int i = 0; i < Rotation.Matrix.GetLength(0); i++) {
					for (int j = 0; j < Rotation.Matrix.GetLength(1); j++) {
						var itemName = "m" + i + j;
						xUDSData.Item(itemName, Rotation.Matrix[i, j]);
					}
				}
			}

			return xUDSData;
		}

		public static System.Windows.Media.Color getDefaultColor() {
			return System.Windows.Media.Color.FromArgb(255, 25, 25, 25);
		}

		/// <summary>
		/// Inside maps to green, Outside to red, and any other type, Intersecting included, to
		/// grey.
		/// </summary>
		public static System.Windows.Media.Color getSlopeLimitColor(SlopeLimitType limit_type) {
			if (limit_type == SlopeLimitType.SLOPE_LIMIT_INSIDE) {
				return System.Windows.Media.Color.FromArgb(255, 0, 255, 0);
			} else if (limit_type ==  SlopeLimitType.SLOPE_LIMIT_OUTSIDE) {
				return System.Windows.Media.Color.FromArgb(255, 255, 0, 0);
			} else {
				return System.Windows.Media.Color.FromArgb(255, 120, 120, 120);
			}
		}

		/// <summary>
		/// Returns the constant used for FileLabel and the default Name.
		/// </summary>
		public string GetName() {
			return SLOPE_LIMIT_STRING;
		}

		/// <summary>
		/// min_z and max_z are set independently, and nothing here keeps them in order. Both raise
		/// a notification on every assignment.
		/// </summary>
		public double max_z {
			get { return _max_z; }
			set { _max_z = value; RaisePropertyChanged("max_z"); }
		}

		public double min_z {
			get { return _min_z; }
			set { _min_z = value; RaisePropertyChanged("min_z"); }
		}

		/// <summary>
		/// z_limits is an auto-property with no change notification, unlike min_z and max_z.
		/// </summary>
		public bool z_limits { get; set; }
	}

	/// <summary>
	/// Holds left and right elevations with a material ID. Every setter raises a notification
	/// carrying the old and new values, even when they are equal.
	/// </summary>
	[Serializable]
	public class SlopeWizard_MaterialPlane : PropertyChangedRaiser {
		private double _elevation_left;
		private double _elevation_right;
		private String _materialID;

		public SlopeWizard_MaterialPlane() {
			restoreDefaults();
		}

		/// <summary>
		/// Sets right before left, so listeners see elevation_right change first.
		/// </summary>
		public SlopeWizard_MaterialPlane(double left, double right, String material) {
			this.elevation_right = right;
			this.elevation_left = left;
			this.MaterialID = material;
		}

		/// <summary>
		/// Sets both elevations to zero and the material ID to empty, raising a notification for
		/// each.
		/// </summary>
		public void restoreDefaults() {
			elevation_left = 0;
			elevation_right = 0;
			MaterialID = "";
		}

		public double elevation_left {
			get { return _elevation_left; }
			set {
				var old = _elevation_left;
				_elevation_left = value;
				RaisePropertyChanged("elevation_left", old, value);
			}
		}

		public double elevation_right {
			get { return _elevation_right; }
			set {
				var old = _elevation_right;
				_elevation_right = value;
				RaisePropertyChanged("elevation_right", old, value);
			}
		}

		public string MaterialID {
			get { return _materialID; }
			set {
				var old = _materialID;
				_materialID = value;
				RaisePropertyChanged("MaterialID", old, value);
			}
		}
	}
}
