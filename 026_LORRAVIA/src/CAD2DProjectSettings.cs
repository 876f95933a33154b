/*
 * Base for project settings that holds the project's units and a GroundwaterSettings built from
 * them, and passes copy, default and unit-conversion calls down to it; the XML, defaults-file and
 * tree hooks do nothing until a subclass overrides them.
 */
using System.Collections.Generic;

namespace LORRAVIA {
public abstract class CAD2DProjectSettings : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, IPropertyListItemGroupGenerator, IHasDefaultsIO {
	protected IStagedProject _proj;
	
	protected CAD2DProjectSettings( IStagedProject proj ) {
		_proj = proj;
		// units must be set before GroundwaterSettings is built, because its constructor converts
		// the unit-dependent defaults with them.
		units = proj.GetUnits();
		GWSettings = new GroundwaterSettings( units );
	}

	public abstract IList<PropertyListItemGroup> GetPropertyListGroups( IStagedProject proj );
	
	public virtual void restore_defaults() {
		units.Unit_System = Units.UnitSystem.LORRAVIA_IMPERIAL_PSF;
		GWSettings.restoreDefaults( units );
	}
	
	public virtual string DEFAULTS_FILENAME => "ProjectSettingsDefaults.txt";
	public virtual void io_defaults( bool read, IStagedProject proj ) { }
	
	public virtual void fromXML( XObjectElement xElement, XDocumentWithMetadata xDoc ) { }
	public virtual XObjectElement toXML( XObjectElement xElement, XDocumentWithMetadata xDoc ) { return xElement; }
	public virtual RFCPropertyTree buildTree( IStagedProject a ) { return new RFCPropertyTree( this ); }
	
	public virtual void copyFrom( CAD2DProjectSettings  source ) {
		// Both copies go into the existing objects, so references held elsewhere to units or
		// GWSettings stay valid.
		units.copyFrom( source.units );
		GWSettings.copyFrom( source.GWSettings );
	}

	public virtual void ConvertToUnit( Units oldUnit, Units newUnit ) {
		GWSettings.ConvertToUnit( oldUnit, newUnit );	
	}
	
	public Units units { get; set; }
	public IReadOnlyObservableCollection<Stage> Stages => _proj.Stages;
	public GroundwaterSettings GWSettings		{get; set;}
}
}
