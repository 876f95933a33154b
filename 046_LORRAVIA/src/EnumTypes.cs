/*
 * Enumerations naming the modelling choices used across LORRAVIA: interface and liner kinds,
 * sphere building, line stipple, simplification and element sizing, surface interpolation, staging
 * sequences, stress history, annotations, direction inputs, geometric tests and node search
 * operators. Many members carry a DescriptionAttribute or a DescriptionWithFileLabelAttribute, and
 * the second pairs a description string with a further label. The enums hold no logic. Each
 * member's numeric value, whether explicit or implied by its position, is what any cast or stored
 * integer refers to, so reordering members, or adding one anywhere but the end, changes the
 * meaning of existing numbers.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.ComponentModel;

namespace LORRAVIA
{
	/// <summary>
	/// Type of linear structure interfaces
	/// </summary>
	public enum InterfaceType
	{
		[Description("None")]
		NONE = 0,
		[Description("Mohr-Coulomb")]
		MOHR_COULOMB = 1,
		[Description("Barton-Bandis")]
		BARTON_BANDIS = 2,		
		[Description("Geosynthetic Hyperbolic")]
		GEOSYNTHETIC_HYPERBOLIC = 3,
		[Description("Material Dependent")]
		MATERIAL_DEPENDENT = 4,		

		/// <summary>
		/// This is not a real choice. The members above are valued 0 to 4, so this one takes 5, the
		/// count of interface types, and it has no Description. A new type must go above it to keep
		/// that count right.
		/// </summary>
		InterfaceTypeSize
	}

	public enum LinerLayerType
	{
		
		[Description("Standard")]
		STANDARD = 0,
		[Description("Geosynthetic")]
		GEOSYNTHETIC = 1,
		[Description("Reinforced Concrete")]
		REINFORCED_CONCRETE = 2,

		/// <summary>
		/// Evaluates to 3, the number of layer kinds above it, and has no Description. A new kind
		/// must be placed before it or the count goes wrong.
		/// </summary>
		NumberLinerLayerTypes
	}

	public enum LinerBCType
	{
		[Description("None")]
		None = 0,
		[Description("Closed Edge")]
		ClosedEdge = 1,		

		/// <summary>
		/// Evaluates to 2, the count of the boundary condition types above it, and has no
		/// Description.
		/// </summary>
		LinerBCTypeSize
	}
    
	/// <summary>
	/// Unlike the enums above, this one has no trailing count member, so its only values are 0 and
	/// 1.
	/// </summary>
	public enum LiningConnectionType
	{
		[Description("First Liner At Install")]
		FIRST_LINER_AT_INSTALL = 0,

		[Description("All Liners")]
		ALL_LINERS = 1
	}

	public enum SphereCreationMethods
	{
		[Description("UV sphere")]
		UV_SPHERE = 0,
		[Description("Icosphere")]
		ICOSPHERE = 1
	}
	public enum SphereShapes
	{
		[Description("Tetrahedron")]
		TETRAHEDRON = 0,
		[Description("Ocahedron")]
		OCTAHEDRON = 1,
		[Description("Icosahedron")]
		ICOSAHEDRON = 2
	}

	public enum SkinResistanceType
	{	
		[Description("Linear")]
		LINEAR = 0,
		[Description("C and phi")]
		CANDPHI = 1,
		[Description("Multi-Linear")]
		MULTILINEAR = 2
	}

	/// <summary>
	/// Member values are not positions: NONE is 0, DOTTED is 257 and SOLID is 65535. Code that maps
	/// between this enum and a list index must therefore use the numeric value. A new member
	/// without a value would take 7240, one more than DASH_DOT.
	/// </summary>
	public enum StipplePattern
	{
		[Description("None")]
		NONE = 0,
		[Description("Solid")]
		SOLID = 65535,
		[Description("Dotted")]
		DOTTED = 257,
		[Description("Dashed")]
		DASH = 255,
		[Description("Dot Dash")]
		DASH_DOT = 7239,
	};

	/// <summary>
	/// Here both strings of DescriptionWithFileLabel equal the member name. In later enums they can
	/// differ, for example "Random Sampling" with "RandomSampling".
	/// </summary>
	public enum SimplificationScheme
	{
		[DescriptionWithFileLabel("Accurate", "Accurate")]
		Accurate = 0,
		[DescriptionWithFileLabel("Fast", "Fast")]
		Fast = 1
	}

	public enum SimplificationTargetCountSource
	{
		[DescriptionWithFileLabel("Relative", "Relative")]
		Relative = 0,
		[DescriptionWithFileLabel("Absolute", "Absolute")]
		Absolute = 1
	}

	/// <summary>
	/// Fine is 1, Coarse is 2 and Custom is 3 here. In SurfaceResolutionType below, Coarse is 0 and
	/// Fine is 2, so a level cannot be carried across to a resolution by integer cast.
	/// </summary>
	public enum SimplificationLevel
	{
		[DescriptionWithFileLabel("None", "None")]
		None = 0,
		[DescriptionWithFileLabel("Fine", "Fine")]
		Fine = 1,
		[DescriptionWithFileLabel("Coarse", "Coarse")]
		Coarse = 2,
		[DescriptionWithFileLabel("Custom", "Custom")]
		Custom = 3
	}

	/// <summary>
	/// Has the same two choices, labels and values (0 and 1) as SimplificationTargetCountSource,
	/// but it is a separate type, so one converts to the other only by an explicit cast.
	/// </summary>
	public enum eElementSize
	{
		[DescriptionWithFileLabelAttribute("Relative", "Relative")]
		RELATIVE = 0,
		[DescriptionWithFileLabelAttribute("Absolute", "Absolute")]
		ABSOLUTE = 1
	}

	public enum ePCSimplificationMethod
	{
		[DescriptionWithFileLabelAttribute("Random Sampling", "RandomSampling")]
		RandomSampling = 0,
		[DescriptionWithFileLabelAttribute("Grid Based Simplification", "GridBasedSimplification")]
		GridBasedSimplification = 1
	}

	/// <summary>
	/// Shares member names with SurfaceInterpolationSlideMethod below but not their values.
	/// ThinPlateSpline is 1 here and 0 there, and InverseDistance is 0 here and 1 there, so an
	/// integer cast between the two enums selects a different method.
	/// </summary>
	public enum SurfaceInterpolationMethod
	{
		[DescriptionWithFileLabelAttribute("Inverse Distance", "InverseDistance")]
		InverseDistance = 0,

		[DescriptionWithFileLabelAttribute("Thin-Plate Spline", "ThinPlateSpline")]
		ThinPlateSpline = 1,

		[DescriptionWithFileLabelAttribute("Chugh", "Chugh")]
		Chugh = 2,

		[DescriptionWithFileLabelAttribute("Local Thin-Plate Spline", "LocalThinPlateSpline")]
		LocalThinPlateSpline = 3,

		/// <summary>
		/// The member name and its second label differ: TINTriangulation carries
		/// "LinearTriangulation" here, while the same-named member of
		/// SurfaceInterpolationSlideMethod carries "TinTriangulation".
		/// </summary>
		[DescriptionWithFileLabelAttribute("Linear/Triangulation", "LinearTriangulation")]
		TINTriangulation = 4,

		[DescriptionWithFileLabelAttribute("Gaussian", "Gaussian")]
		Gaussian = 5,

		[DescriptionWithFileLabelAttribute("Multi Quadratic", "MultiQuadratic")]
		MultiQuadratic = 6,

		[DescriptionWithFileLabelAttribute("Polyharmonic Spline", "PolyharmonicSpline")]
		PolyharmonicSpline = 7,
		
		[DescriptionWithFileLabelAttribute("Compactly Supported", "CompactlySupported")]
		CompactlySupported = 8
	}

	/// <summary>
	/// Values run from 0 to 12. Kriging, Hybrid, ModifiedChugh and LinearByElevation have no
	/// counterpart in SurfaceInterpolationMethod.
	/// </summary>
	public enum SurfaceInterpolationSlideMethod
	{
		[DescriptionWithFileLabelAttribute("Thin-Plate Spline", "ThinPlateSpline")]
		ThinPlateSpline = 0,

		[DescriptionWithFileLabelAttribute("Inverse Distance", "InverseDistance")]
		InverseDistance = 1,

		[DescriptionWithFileLabelAttribute("Kriging", "Kriging")]
		Kriging = 2,

		[DescriptionWithFileLabelAttribute("Hybrid", "Hybrid")]
		Hybrid = 3,
		//Hybrid is a mixture of kriging and I.D.

		[DescriptionWithFileLabelAttribute("Local Thin-Plate Spline", "LocalThinPlateSpline")]
		LocalThinPlateSpline = 4,

		[DescriptionWithFileLabelAttribute("Gaussian", "Gaussian")]
		Gaussian = 5,

		[DescriptionWithFileLabelAttribute("Polyharmonic Spline", "PolyharmonicSpline")]
		PolyharmonicSpline = 6,

		[DescriptionWithFileLabelAttribute("Compactly Supported", "CompactlySupported")]
		CompactlySupported = 7,

		/// <summary>
		/// MultiQuadratic carries "HardyMultiQuadratic" as its second label here, whereas
		/// SurfaceInterpolationMethod.MultiQuadratic carries "MultiQuadratic".
		/// </summary>
		[DescriptionWithFileLabelAttribute("Hardy's Multi-Quadratic", "HardyMultiQuadratic")]
		MultiQuadratic = 8,

		[DescriptionWithFileLabelAttribute("Modified Chugh", "ModifiedChugh")]
		ModifiedChugh = 9,

		[DescriptionWithFileLabelAttribute("Chugh", "Chugh")]
		Chugh = 10,

		[DescriptionWithFileLabelAttribute("Tin Triangulation", "TinTriangulation")]
		TINTriangulation = 11,

		[DescriptionWithFileLabelAttribute("Linear By Elevation", "LinearByElevation")]
		LinearByElevation = 12
	}

	/// <summary>
	/// Only the first member has an explicit value and the rest follow on from it, so
	/// SINGLE_BACKFILL is 1 and SUPER_CUSTOM is 4.
	/// </summary>
	public enum SequenceType
	{
		[Description("Sequential")]
		SEQUENTIAL = 0,
		[Description("Single Backfill")]
		SINGLE_BACKFILL,
		[Description("Multiple Backfill")]
		MULTIPLE_BACKFILL,
		[Description("Custom Sequence")]
		CUSTOM_SEQUENCE,
		[Description("Super Custom Tweaking (Temporary Name)")]
		SUPER_CUSTOM,
	}

	/// <summary>
	/// There are no attributes, so neither member has description text. BY_INTERVAL_SIZE is 0 and
	/// BY_NUM_SECTIONS is 1.
	/// </summary>
	public enum TunnelSectionOption
	{
		BY_INTERVAL_SIZE,
		BY_NUM_SECTIONS
	}

	public enum SurfaceResolutionType
	{
		[DescriptionWithFileLabelAttribute("Coarse", "Coarse")]
		Coarse = 0,
		[DescriptionWithFileLabelAttribute("Standard", "Standard")]
		Standard = 1,
		[DescriptionWithFileLabelAttribute("Fine", "Fine")]
		Fine = 2,
		[DescriptionWithFileLabelAttribute("Custom", "Custom")]
		Custom = 3,
	}

	public enum eIsPlasticMaterial
	{
		[Description("Elastic")]
		ELASTIC = 0,
		[Description("Plastic")]
		PLASTIC = 1
	}

	public enum TypeDecoratorKind
	{
		NONE, //This is what we get if queried of an untagged type (the default text)
		/// <summary>
		/// NOT_STAGED is 1 and STAGED is 2. NONE, at 0, is also default(TypeDecoratorKind).
		/// </summary>
		NOT_STAGED,
		STAGED
	}

	/// <summary>
	/// Explicit values run from 0 to 3, and NotOnLine, at 0, is also the enum's default.
	/// </summary>
	public enum PointOnLine
	{
		NotOnLine = 0,
		OnLineSegment = 1,
		OnLineEnding = 2,
		OnInfinityLine = 3
	}

	public enum eStressHistoryType
	{
		[DescriptionWithFileLabelAttribute("Overconsolidation Ratio (OCR)", "OverconsolidationRatio")]
		OVERCONSOLIDATION_RATIO = 0,

		[DescriptionWithFileLabelAttribute("Preconsolidation Pressure (Pc)", "PreconsolidationPressure")]
		PRECONSOLIDATION_PRESSURE = 1
	}

	public enum eStressHistoryTypeMethod
	{
		[DescriptionWithFileLabelAttribute("Constant", "Constant")]
		CONSTANT = 0,

		[DescriptionWithFileLabelAttribute("Depth", "Depth")]
		DEPTH = 1,

		[DescriptionWithFileLabelAttribute("Elevation", "Elevation")]
		ELEVATION = 2
	}

	/// <summary>
	/// The values 0, 1 and 2 follow the order X, Y, Z, and each label equals its member name.
	/// </summary>
	public enum eStressGridLineAxis
	{
		[DescriptionWithFileLabelAttribute("X", "X")]
		X = 0,

		[DescriptionWithFileLabelAttribute("Y", "Y")]
		Y = 1,

		[DescriptionWithFileLabelAttribute("Z", "Z")]
		Z = 2
	}


	public enum MicroPileForceDirection
	{
		[DescriptionWithFileLabelAttribute("Parallel to Surface", "ParallelToSurface")]
		PARALLEL = 0,

		[DescriptionWithFileLabelAttribute("Perpendicular to Pile", "PerpendicularToPile")]
		PERPENDICULAR = 1
	}

	/// <summary>
	/// Every member without an explicit value is one more than the member before it. So
	/// ANNOTATION_LABEL is 13, ANNOTATION_DIM_RATIO is 14 and ANNOTATION_PROPERTYTABLE is 19.
	/// </summary>
	public enum eAnnotationType
	{
		//These orders are important matters! We are passing these around as if they were ints 

		[DescriptionWithFileLabelAttribute("Arrow", "AnnotationArrow")]
		ANNOTATION_ARROW = 0,
		[DescriptionWithFileLabelAttribute("Text Box", "AnnotationTextBox")]
		ANNOTATION_TEXT_BOX,
		[DescriptionWithFileLabelAttribute("Axes", "AnnotationAxes")]
		ANNOTATION_AXES,
		[DescriptionWithFileLabelAttribute("Image", "AnnotationImage")]
		ANNOTATION_IMAGE,
		[DescriptionWithFileLabelAttribute("Polyline", "AnnotationPolyline")]
		ANNOTATION_POLYLINE,
		[DescriptionWithFileLabelAttribute("Polygon", "AnnotationPolygon")]
		ANNOTATION_POLYGON,
		[DescriptionWithFileLabelAttribute("Dimension Length", "AnnotationDimensionLength")]
		ANNOTATION_DIM_LENGTH,
		[DescriptionWithFileLabelAttribute("Dimension X", "AnnotationDimensionX")]
		ANNOTATION_DIM_X,
		[DescriptionWithFileLabelAttribute("Dimension Y", "AnnotationDimensionY")]
		ANNOTATION_DIM_Y,
		[DescriptionWithFileLabelAttribute("Dimension Z", "AnnotationDimensionZ")]
		ANNOTATION_DIM_Z,
		[DescriptionWithFileLabelAttribute("Dimension Angle", "AnnotationDimensionAngle")]
		ANNOTATION_DIM_ANGLE,
		[DescriptionWithFileLabelAttribute("Smart Dimension", "AnnotationSmartDimension")]
		ANNOTATION_DIM_SMART,
		[DescriptionWithFileLabelAttribute("Legend", "AnnotationLegend")]
		ANNOTATION_LEGEND,
		[DescriptionWithFileLabelAttribute("Label", "AnnotationLabel")]
		ANNOTATION_LABEL,
		// The 2D annotations' members (from 026's copy of this enum), after the 3D ones so that
		// their values stay as they are.
		[DescriptionWithFileLabelAttribute("Dimension Ratio", "AnnotationDimensionRatio")]
		ANNOTATION_DIM_RATIO,
		[DescriptionWithFileLabelAttribute("Line", "AnnotationLine")]
		ANNOTATION_LINE,
		[DescriptionWithFileLabelAttribute("Measure", "AnnotationMeasure")]
		ANNOTATION_MEASURE,
		[DescriptionWithFileLabelAttribute("Rectangle", "AnnotationRectangle")]
		ANNOTATION_RECTANGLE,
		[DescriptionWithFileLabelAttribute("Circle", "AnnotationCircle")]
		ANNOTATION_CIRCLE,
		[DescriptionWithFileLabelAttribute("Property Table", "AnnotationPropertyTable")]
		ANNOTATION_PROPERTYTABLE,

	}

	/// <summary>
	/// The second label is shared by pairs of members: GEOLOGY_SURFACE and GEOLOGY_VOLUME both
	/// carry "Geology", and the two excavation members both carry "Excavation". That label alone
	/// does not tell them apart, though the descriptions do.
	/// </summary>
	public enum UsageEnum
	{
		[DescriptionWithFileLabelAttribute("Geology: Surface", "Geology")]
		GEOLOGY_SURFACE = 0,
		[DescriptionWithFileLabelAttribute("Geology: Volume", "Geology")]
		GEOLOGY_VOLUME,
		[DescriptionWithFileLabelAttribute("Excavation: Surface", "Excavation")]
		EXCAVATION_SURFACE,
		[DescriptionWithFileLabelAttribute("Excavation: Volume", "Excavation")]
		EXCAVATION_VOLUME,
		[DescriptionWithFileLabelAttribute("Other Surfaces", "Other")]
		OTHER,
		[DescriptionWithFileLabelAttribute("Unassigned", "Unassigned")]
		UNASSIGNED
	}


	public enum SurfaceReconstructionnMode
	{
		[DescriptionWithFileLabelAttribute("Interpolation", "Interpolation")]
		Interpolation = 0,
		[DescriptionWithFileLabelAttribute("Approximation", "Approximation")]
		Approximation = 1,
	}

	public enum PWPPointSetType
	{
		[DescriptionWithFileLabelAttribute("Pore Pressure", "PorePressure")]
		PorePressure = 0,

		[DescriptionWithFileLabelAttribute("Pressure Head", "PressureHead")]
		PressureHead = 1,

		[DescriptionWithFileLabelAttribute("Total Head", "TotalHead")]
		TotalHead = 2
	};

	public enum RegionCutMode
	{
		RESWEEP_REGIONS = 0,
		CUT_EXISTING_TUNNEL = 1
	}

	/// <summary>
	/// The values are VECTOR 0, TREND_PLUNGE 1 and DIP_DIRECTION_AND_DIP 2. In LinearDirectionType,
	/// 2 is LINEAR_DIRECTION_NORMAL, so a combined value of 2 cast to that enum names a different
	/// direction.
	/// </summary>
	public enum LinearPlanarDirectionCombinedType
	{
		//Update LinearPlanarDirectionCombinedModel when enum added to update combo box
		[DescriptionWithFileLabelAttribute("Vector", "Vector")]
		LINEAR_DIRECTION_VECTOR = 0,
		[DescriptionWithFileLabelAttribute("Trend/Plunge", "TrendPlunge")]
		LINEAR_DIRECTION_TREND_PLUNGE,
		[DescriptionWithFileLabelAttribute("Dip/Dip Direction", "DipDipDirection")]

		DIP_DIRECTION_AND_DIP		
	}

	public enum LinearDirectionType
	{
		[DescriptionWithFileLabelAttribute("Vector", "Vector")]
		LINEAR_DIRECTION_VECTOR = 0,
		[DescriptionWithFileLabelAttribute("Trend/Plunge", "TrendPlunge")]
		LINEAR_DIRECTION_TREND_PLUNGE = 1,
		[DescriptionWithFileLabelAttribute("Normal", "Normal")]
		LINEAR_DIRECTION_NORMAL = 2,
		[DescriptionWithFileLabelAttribute("Local +x", "LocalX")]
		LINEAR_DIRECTION_LOCAL_X = 3,
		[DescriptionWithFileLabelAttribute("Local +y", "LocalY")]
		LINEAR_DIRECTION_LOCAL_Y = 4,
		[DescriptionWithFileLabelAttribute("Local +z", "LocalZ")]
		LINEAR_DIRECTION_LOCAL_Z = 5
	}

	/// <summary>
	/// DIP_DIRECTION_AND_DIP is 0 here but 2 in LinearPlanarDirectionCombinedType, so converting
	/// from the combined enum must match members rather than cast their values.
	/// </summary>
	public enum PlanarDirectionType
	{
		[DescriptionWithFileLabelAttribute("Dip/Dip Direction", "DipDipDirection")]
		DIP_DIRECTION_AND_DIP = 0,
		[DescriptionWithFileLabelAttribute("Normal Vector", "NormalVector")]
		NORMAL_VECTOR = 1		
	}

	/// <summary>
	/// The implicit values run from NONE at 0 to COPLANAR at 4, and NONE is also the default.
	/// </summary>
	public enum LineSegmentPlaneIntersectionType
	{
		NONE,		// line segment does not cross plane
		INTERIOR,	//line segment crosses plane, ijntersection in interior of segment
		FIRST_VERTEX,	//line segement intersects at first vertex of line
		LAST_VERTEX,	//line segement intersects at last vertex of line
		COPLANAR		//line segement is contained in plane
	}

	/// <summary>
	/// The values start at 1, so default(PropertySearchSpaceMode), which is 0, names no member.
	/// </summary>
	public enum PropertySearchSpaceMode
	{
		Attributed = 1,
		CustomExcludeFirst = 2,
		CustomOrElseAttributed = 3
	}

	public enum NodeSearchTermKind
	{
		KeywordSearch,
		PropertySearch,
		StagedPropertySearch
	}

	/// <summary>
	/// Values run from Equal at 1 to EndsWith at 10, so 0, the default, names no operator. Each
	/// description is the symbol or phrase itself, for example "≠" for NotEqual.
	/// </summary>
	public enum PropertyComparisonOperator
	{
		[Description("=")]
		Equal = 1,
		[Description("≠")]
		NotEqual,
		[Description("≤")]
		LessThanOrEqual,
		[Description("≥")]
		GreaterThanOrEqual,
		[Description("<")]
		LessThan,
		[Description(">")]
		GreaterThan,
		[Description("contains")]
		Contains,
		[Description("does not contain")]
		NotContains,
		[Description("starts with")]
		StartsWith,
		[Description("ends with")]
		EndsWith
	}
}
