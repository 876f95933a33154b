/*
 * Holds the groundwater analysis options with defaults, unit conversion, copying, equality and XML
 * round-tripping, and lists which of them appear in the property tree for the chosen Method. The
 * constructor restores defaults using the given units. copyFrom, Equals, fromXML and toXML each
 * cover the same twelve values, so a new setting has to be added to all four. Six properties raise
 * PropertyChanged when their value changes, while Tolerance, TimeSteps, max_num_iterations,
 * fluid_bulk_modulus, is_add_fluid_body_force and is_scale_tolerance are plain auto-properties and
 * raise nothing.
 */
using System;

namespace LORRAVIA {
public class GroundwaterSettings : PropertyChangedRaiser, IXMLConvertible, IRFCProperty {
	/// <summary>
	/// Where a material takes its water from.
	/// </summary>
	public enum GroundwaterMethod {
		[DescriptionWithFileLabel("None", "None")]
		NONE,
		[DescriptionWithFileLabel("Water Surface", "WaterSurface")]
		WATER_SURFACE,
		[DescriptionWithFileLabel("Ru Coefficient", "RuCoefficient")]
		RU_COEFFICIENT,
		[DescriptionWithFileLabel("Grids", "Grids")]
		GRIDS,
		[DescriptionWithFileLabel("Piezometric Line", "PiezometricLine")]
		PIEZOMETRIC_LINE,
		[DescriptionWithFileLabel("Water Table Material Properties", "WTMaterialProperties")]
		WT_MATERIAL_PROPERTIES
	}

	/// <summary>
	/// Backing fields for the properties that raise PropertyChanged only when their value actually
	/// changes.
	/// </summary>
	private GWMethod method_;
	private bool PWPMethodByStage_;
	private double PoreFluidWeight_;
	private bool _isNegativePorePressureCutoff;
	private double _negativePorePressureCutoff;
	
	public GroundwaterSettings(Units units) {
		restoreDefaults( units );
	}
	
	public void restoreDefaults(Units units) {
		// Defaults to the steady-state method, so a new instance lists the iteration fields in
		// buildTree.
		Method = GWMethod.GW_STEADYSTATE;
		restoreDefaults_unitDependentValues( units );
		Tolerance     = 0.001;
		// PWPMethodByStage and is_scale_tolerance are not touched here, so they keep their
		// previous values, false on a new instance.
		TimeSteps     = 1;
		is_auto_time        = true;

		max_num_iterations     = 500;
		is_auto_time           = true;
		is_add_fluid_body_force = true;

		// The cutoff flag starts off; the cutoff value itself is set in the unit-dependent step
		// above.
		IsNegativePorePressureCutoff = false;
	}
	
	public void restoreDefaults_unitDependentValues(Units units) {
		// With null units the three unit-dependent values are left as they were, which is zero on
		// a freshly built instance.
		if( units == null ) return;
		// Each base value goes to the units object with a digit count: 5 for the unit weight, 4
		// for the bulk modulus and 3 for the cutoff.
		PoreFluidWeight  = units.convert_unit_weight( 0.00981, 5 );
		fluid_bulk_modulus       = units.convert_pressure( 2200, 4 );
		NegativePorePressureCutoff  = units.convert_pressure( 0, 3 );
	}
	
	public GroundwaterSettings( GroundwaterSettings other ) {
		// Does not call restoreDefaults: every value comes from other, which must not be null.
		copyFrom( other );
	}
	
	/// <summary>
	/// The iteration fields are listed only for the Transient and Steady State methods, and the
	/// PWP-by-stage option only for Transient.
	/// </summary>
	public RFCPropertyTree buildTree( IStagedProject proj ) {
		// Example: GW_TRANSIENT adds Method, PoreFluidWeight, PWPMethodByStage and the seven
		// iteration fields, ten nodes; GW_STEADYSTATE gives nine; any other method gives only the
		// first two.
		var node = new RFCPropertyTree( this );
		node.AddNodeToRoot( "Method", eRFCPropertyTreeFilters.NONE );
		node.AddNodeToRoot( "PoreFluidWeight", eRFCPropertyTreeFilters.NONE );

		if ( isTransient() ) {
			node.AddNodeToRoot( "PWPMethodByStage", eRFCPropertyTreeFilters.NONE );
		}
		if ( isTransient() || Method == GWMethod.GW_STEADYSTATE ) {
			node.AddNodeToRoot( "Tolerance", eRFCPropertyTreeFilters.NONE );
			node.AddNodeToRoot( "TimeSteps", eRFCPropertyTreeFilters.NONE );
			node.AddNodeToRoot( "is_auto_time", eRFCPropertyTreeFilters.NONE );
			node.AddNodeToRoot( "max_num_iterations", eRFCPropertyTreeFilters.NONE );
			node.AddNodeToRoot( "fluid_bulk_modulus", eRFCPropertyTreeFilters.NONE );
			node.AddNodeToRoot( "is_add_fluid_body_force", eRFCPropertyTreeFilters.NONE );
			node.AddNodeToRoot( "is_scale_tolerance", eRFCPropertyTreeFilters.NONE );
		}

		return node;
	}

	/// <summary>
	/// Compares field by field with exact double equality, so values that differ only after a unit
	/// round trip count as different; other must not be null. This overloads rather than overrides
	/// object.Equals.
	/// </summary>
	public bool Equals( GroundwaterSettings other ) {
		bool equal = true;

		return equal && 
			   Method.Equals( other.Method ) &&
			   PWPMethodByStage.Equals( other.PWPMethodByStage ) &&
			   Tolerance.Equals( other.Tolerance ) &&
			   TimeSteps.Equals( other.TimeSteps ) &&
			   is_auto_time.Equals( other.is_auto_time ) &&
			   max_num_iterations.Equals( other.max_num_iterations ) &&
			   fluid_bulk_modulus.Equals( other.fluid_bulk_modulus ) &&
			   is_add_fluid_body_force.Equals( other.is_add_fluid_body_force ) &&
			   is_scale_tolerance.Equals( other.is_scale_tolerance ) &&
			   PoreFluidWeight.Equals( other.PoreFluidWeight )  &&
			   IsNegativePorePressureCutoff.Equals( other.IsNegativePorePressureCutoff )  &&
			   NegativePorePressureCutoff.Equals( other.NegativePorePressureCutoff );
	}
	
	/// <summary>
	/// Only the three values that carry units are converted: the unit weight rounded to 5 places,
	/// the pressures to 3.
	/// </summary>
	public void ConvertToUnit( Units oldUnit, Units newUnit ) {
		PoreFluidWeight		= Units.SpecialConversions( PoreFluidWeight,     oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 5 );
		fluid_bulk_modulus				= Units.SpecialConversions( fluid_bulk_modulus,          oldUnit, newUnit, Unit.UnitType.PRESSURE, 3   );
		NegativePorePressureCutoff	    = Units.SpecialConversions( NegativePorePressureCutoff,     oldUnit, newUnit, Unit.UnitType.PRESSURE, 3   );
	}
	
	/// <summary>
	/// Assigning through the properties means the six change-checking setters raise PropertyChanged
	/// for values that differ, while the auto-properties change silently.
	/// </summary>
	public virtual void copyFrom( GroundwaterSettings other ) {
		Method = other.Method;
		PWPMethodByStage = other.PWPMethodByStage;
		Tolerance = other.Tolerance;
		TimeSteps = other.TimeSteps;
		is_auto_time = other.is_auto_time;
		max_num_iterations = other.max_num_iterations;
		fluid_bulk_modulus = other.fluid_bulk_modulus;
		is_add_fluid_body_force = other.is_add_fluid_body_force;
		is_scale_tolerance = other.is_scale_tolerance;
		PoreFluidWeight = other.PoreFluidWeight;
		IsNegativePorePressureCutoff = other.IsNegativePorePressureCutoff;
		NegativePorePressureCutoff = other.NegativePorePressureCutoff;
	}
	
	public void fromXML( XObjectElement xElement, XDocumentWithMetadata xDoc ) {
		// Method is stored as its integer value under the key GWMethod; the keys here must stay
		// identical to those in toXML, spellings included, for a saved value to be read back.
		Method					= (GWMethod) xElement.Item( "GWMethod", (int)Method );
		PWPMethodByStage		= xElement.Item( "PWPMethodByStage", PWPMethodByStage );
		Tolerance				= xElement.Item( "Tolerance", Tolerance );
		TimeSteps				= xElement.Item( "TimeSteps", TimeSteps );
		is_auto_time				= xElement.Item( "is_auto_time", is_auto_time );
		max_num_iterations				= xElement.Item( "max_num_iterations", max_num_iterations );
		fluid_bulk_modulus				= xElement.Item( "fluid_bulk_modulus", fluid_bulk_modulus );
		is_add_fluid_body_force				= xElement.Item( "is_add_fluid_body_force", is_add_fluid_body_force );
		is_scale_tolerance				= xElement.Item( "is_scale_tolerance", is_scale_tolerance );
		PoreFluidWeight     = xElement.Item( "PoreFluidWeight", PoreFluidWeight );
		IsNegativePorePressureCutoff     = xElement.Item( "IsNegativePorePressureCuttoff", IsNegativePorePressureCutoff );
		NegativePorePressureCutoff    = xElement.Item( "NegativePorePressureCuttoff", NegativePorePressureCutoff );
	}
	
	public XObjectElement toXML( XObjectElement xElement, XDocumentWithMetadata xDoc ) {
		// Writes the same twelve keys that fromXML reads, and returns the element it was given.
		xElement.Item( "GWMethod", (int)Method );
		xElement.Item( "PWPMethodByStage", PWPMethodByStage );
		xElement.Item( "Tolerance", Tolerance );
		xElement.Item( "TimeSteps", TimeSteps );
		xElement.Item( "is_auto_time", is_auto_time );
		xElement.Item( "max_num_iterations", max_num_iterations );
		xElement.Item( "fluid_bulk_modulus", fluid_bulk_modulus );
		xElement.Item( "is_add_fluid_body_force", is_add_fluid_body_force );
		xElement.Item( "is_scale_tolerance", is_scale_tolerance );
		xElement.Item( "PoreFluidWeight", PoreFluidWeight );
		xElement.Item( "IsNegativePorePressureCuttoff", IsNegativePorePressureCutoff );
		xElement.Item( "NegativePorePressureCuttoff", NegativePorePressureCutoff );
		return xElement;
	}



	[ComboProperty(          typeof(GWMethod))]  [DisplayProperty(     "Method","Method")]                        [ResettingProperty]
	public GWMethod Method {
		get => method_;
		set {
			if (value != method_) {
				method_ = value;
				// Method and PWPMethodByStage pass the new value with the notice; PoreFluidWeight,
				// the cutoff pair and is_auto_time pass only the name.
				RaisePropertyChanged("Method", value);
			}
		}
	}

	[DisplayProperty("Define PWP Method by Stage","PWPMethodByStage")]
	public bool PWPMethodByStage {
		get => PWPMethodByStage_;
		set {
			if( value != PWPMethodByStage_ ) {
				PWPMethodByStage_ = value;
				RaisePropertyChanged( "PWPMethodByStage", value );
			}
		}
	}

	[DisplayProperty( "Tolerance",	                "Tolerance" )]			public double Tolerance { get; set; }
	[DisplayProperty( "Time Steps",	                "TimeSteps" )]			public int TimeSteps { get; set; }
	
	[DisplayProperty(                 "Pore Fluid Unit Weight", "[0,inf)", LORRAVIA.Unit.UnitType.UNIT_WEIGHT, "PoreFluidWeight" )]	
	public double PoreFluidWeight {
		get=> PoreFluidWeight_;
		set {
			// Returning early on an equal value keeps repeated assignment, such as during
			// copyFrom, from raising a notice.
			if( value == PoreFluidWeight_ ) return;
			PoreFluidWeight_ = value;
			RaisePropertyChanged("PoreFluidWeight");
		} 
	}

	[DisplayProperty("Is Negative Pore Pressure Cutoff", "IsNegativePorePressureCutoff")]
	public bool IsNegativePorePressureCutoff {
		get => _isNegativePorePressureCutoff;
		set {
			if ( value != _isNegativePorePressureCutoff ) {
				_isNegativePorePressureCutoff = value;
				RaisePropertyChanged( "IsNegativePorePressureCutoff" );
			}
		}
	}

	[DisplayProperty( "Negative Pore Pressure Cutoff", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "NegativePorePressureCutoff" )]
	public double NegativePorePressureCutoff {
		get => _negativePorePressureCutoff;
		set {
			if ( value != _negativePorePressureCutoff ) {
				_negativePorePressureCutoff = value;
				RaisePropertyChanged( "NegativePorePressureCutoff" );
			}
		}
	}

	bool is_auto_time_;
	/// <summary>
	/// Written on one line, but follows the same change-checked pattern as the other notifying
	/// properties.
	/// </summary>
	[DisplayProperty( "Use Auto Time Step",   "is_auto_time" )]  public bool is_auto_time { get => is_auto_time_; set {  if( value != is_auto_time_ ) {  is_auto_time_ = value; RaisePropertyChanged("is_auto_time" ); }    } }
	[DisplayProperty( "Maximum Number of Iterations", "(0, inf)" )]	public int max_num_iterations { get; set; }
	[DisplayProperty( "Fluid Bulk Modulus",   "(-inf,inf)", Unit.UnitType.UNIT_WEIGHT, "fluid_bulk_modulus"  )]	
	public double fluid_bulk_modulus { get; set; }

	[DisplayProperty("Add Fluid Body Force", "is_add_fluid_body_force")]	 public bool is_add_fluid_body_force { get; set; }
	[DisplayProperty("Scale Tolerance", "is_scale_tolerance")]	 public bool is_scale_tolerance { get; set; }
	
	/// <summary>
	/// Hydraulic values can be defined for every method except the manual Phreatic Surfaces.
	/// </summary>
	public bool is_hydraulics_definable => Method != GWMethod.GW_SURFACES;
	
	/// <summary>
	/// Used by buildTree to decide whether PWPMethodByStage and the iteration fields are listed.
	/// </summary>
	public bool isTransient() { return Method == GWMethod.GW_TRANSIENT; }
}
}
