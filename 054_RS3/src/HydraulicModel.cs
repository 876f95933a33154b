using System;
using Newtonsoft.Json;
using LORRAVIA;
using LORRAVIA.IO.CSV;
namespace RS3
{
    /// <summary>
    /// Contains all of the data for hydraulic boundaries in RS3
    /// </summary>
    public abstract class HydraulicModel : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
	{
        /// <summary>
        /// Gets or sets the material corresponding to this HydraulicModel
        /// </summary>
        protected MaterialData material;

        /// <summary>
        /// Returns a copy this HydraulicModel
        /// </summary>
        /// <returns></returns>
        public abstract HydraulicModel clone();

        /// <summary>
        /// Restores the default values for the properties of this HydraulicModel
        /// </summary>
        /// <param name="units">the units to use for the default values</param>
        public abstract void restoreDefaults(Units units);

        /// <summary>
		/// The name of the HydraulicModel
		/// </summary>
        private string _name;

        /// <summary>
        /// The boolean specifying whether the air entry pressure is used
        /// </summary>
        private bool _useAirEntryPressure;

        /// <summary>
        /// The air entry pressure value
        /// </summary>
        private double _airEntryPressure;

        /// <summary>
        /// Constructor that sets the name and the material for this HydraulicModel
        /// </summary>
        /// <param name="name">name for this HydraulicModel</param>
        /// <param name="m">material for this HydraulicModel</param>
        public HydraulicModel(string name, MaterialData m)
		{
			this._name = name;
            material = m;
		}
        
        /// <summary>
        /// Copies the settings from the passed HydraulicModel onto this HydraulicModel
        /// </summary>
        /// <param name="temp">the HydraulicModel to copy settings from</param>
        public virtual void copyFrom(HydraulicModel temp)
		{
		}

        /// <summary>
        /// saves the hydraulic model to the XML passed in
        /// </summary>
        /// <param name="xGWModel">XObject representation of the HydraulicModel root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        public virtual XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            // The three keys written here must match those read back in fromXML; renaming one
            // leaves older files loading only the current value as default.
            xGWModel.Item("HydraulicModelName", _name);
            xGWModel.Item("UseAirEntryPressure", _useAirEntryPressure);
            xGWModel.Item("AirEntryPressure", _airEntryPressure);
            return xGWModel;
        }

        /// <summary>
        /// populates the hydraulic model object from the passed XML
        /// This does not save XML
        /// </summary>
        /// <param name="xGWModel">XObject representation of the HydraulicModel root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        public virtual void fromXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            // Each read passes the current field as the fallback, so a missing key keeps whatever
            // value the object already held rather than resetting it.
            _name = xGWModel.Item("HydraulicModelName", _name);
            _useAirEntryPressure = xGWModel.Item("UseAirEntryPressure", _useAirEntryPressure);
            _airEntryPressure = xGWModel.Item("AirEntryPressure", _airEntryPressure);
        }

        /// <summary>
        /// Convert the values from one system of units to another
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Assigns through the property rather than the field, so listeners get a change event
            // when the converted value differs.
            AirEntryPressure = Units.SpecialConversions(_airEntryPressure, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Builds the property tree of the HydraulicModel
        /// </summary>
        /// <param name="proj">Project required for staged values</param>
        /// <returns></returns>
        public abstract RFCPropertyTree buildTree(IStagedProject proj);

        /// <summary>
        /// Indicates whether a stage specific value is being used
        /// </summary>
        /// <param name="s">Stage to test if it is staged</param>
        /// <returns></returns>
        protected bool IsStaged(Stage s)
        {
            // A stage only scales values when it is non-null, a material is attached, that
            // material has stage factors switched on, and the factor set knows the stage;
            // otherwise callers use the base value.
            return s != null && material != null && material.ApplyStageFactors && material.StageFactors.ProjectContainsStage(s);
        }

        /// <summary>
        /// The name of the HydraulicModel
        /// </summary>
        public virtual string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Whether to use the air entry pressure
        /// </summary>
        [DisplayProperty("Use Air Entry Pressure", "UseAirEntryPressure")]
        [ResettingProperty()]
        public virtual bool UseAirEntryPressure
		{
			get
			{
				return this._useAirEntryPressure;
			}
			set
			{
				// Setting the same value raises no change event.
				if (this._useAirEntryPressure != value)
				{
					bool oldValue = this._useAirEntryPressure;
					this._useAirEntryPressure = value;
                    RaisePropertyChanged("UseAirEntryPressure", oldValue, value, null);
                }
			}
		}

        /// <summary>
        /// Air entry pressure value
        /// </summary>
        [DisplayProperty("Air Entry Pressure", "(-inf,inf)", Unit.UnitType.PRESSURE, "AirEntryPressure")]
        public virtual double AirEntryPressure
        {
            get
            {
                return this._airEntryPressure;
            }
            set
            {
                // Exact double comparison: only a bit-identical value is treated as unchanged and
                // skips the event.
                if (this._airEntryPressure != value)
                {
                    double oldValue = this._airEntryPressure;
                    this._airEntryPressure = value;
                    RaisePropertyChanged("AirEntryPressure", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// The value of the air entry pressure at the given stage
        /// </summary>
        /// <param name="s">Stage to return air entry pressure value for</param>
        /// <returns></returns>
        public virtual double AirEntryPressureAtStage(Stage s)
		{
			// Unstaged or unknown stages return the unscaled value, so a null stage is allowed
			// here.
			if (!IsStaged(s))
			{
				return _airEntryPressure;
			}
			// The stage factor multiplies the base value; with a pressure of 10 and a factor of
			// 0.5 this returns 5.
			return _airEntryPressure * material.StageFactors[s].GW_AirEntryPressure;
		}

        /// <summary>
        /// Indicates if this HydraulicModel is a custom implementation
        /// </summary>
        public virtual bool IsCustom => false;
	}
}
