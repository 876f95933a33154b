using System.ComponentModel;
using Newtonsoft.Json;
using LORRAVIA;
namespace RS3
{
    /// <summary>
    /// The data that determines the permeability of a material
    /// </summary>
    public class SimpleHydraulicModel : HydraulicModel
	{
	    /// <summary>
	    /// Possible soil types to choose from for the SimpleHydraulicModel
	    /// </summary>
        public enum SimpleSoilType
        {
            [Description("Clay")]
            CLAY,
            [Description("General")]
            GENERAL,
            [Description("Loam")]
            LOAM,
            [Description("Sand")]
            SAND,
            [Description("Silt")]
            SILT
        }
	    
        /// <summary>
        /// The soil type of the HydraulicMode
        /// </summary>
        private SimpleSoilType _soilType;
	    
        /// <summary>
        /// Constructor that sets the material for this HydraulicModel
        /// </summary>
        /// <param name="m">material for this HydraulicModel</param>
        public SimpleHydraulicModel(MaterialData m) : base("Simple", m)
		{

		}

        /// <summary>
        /// Returns a copy of this SimpleHydraulicModel object
        /// </summary>
        /// <returns></returns>
        public override HydraulicModel clone()
		{
			// The clone shares the same material reference; only the scalar settings are copied.
			var temp = new SimpleHydraulicModel(material);
			temp.UseAirEntryPressure = UseAirEntryPressure;
			temp.AirEntryPressure = AirEntryPressure;
            temp.SoilType = SoilType;
			return temp;
		}

        /// <summary>
        /// Copies the settings from the passed HydraulicModel onto this HydraulicModel
        /// </summary>
        /// <param name="temp">the HydraulicModel to copy settings from</param>
        public override void copyFrom(HydraulicModel temp)
		{
			// A model of another type is ignored, leaving this one unchanged.
			if (temp is SimpleHydraulicModel smTemp)
			{
                // Copies the material reference as well, so afterwards this model scales by the
                // source's stage factors.
                material = smTemp.material;
				UseAirEntryPressure = smTemp.UseAirEntryPressure;
				AirEntryPressure = smTemp.AirEntryPressure;
                SoilType = smTemp.SoilType;
            }
        }

        /// <summary>
        /// Restores the default values for the properties of this HydraulicModel
        /// </summary>
        /// <param name="units">the units to use for the default values</param>
        public override void restoreDefaults(Units units)
        {
            UseAirEntryPressure = true;
            // Default air entry pressure is 0 converted into the given units.
            AirEntryPressure = units.convert_pressure(0, 1);
            SoilType = SimpleSoilType.GENERAL;
        }

        /// <summary>
        /// saves the hydraulic model to the XML passed in
        /// </summary>
        /// <param name="xGWModel">XObject representation of the HydraulicModel root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        public override XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.toXML(xGWModel, xDoc);
            xGWModel.Item("SoilType", (int)_soilType);
            return xGWModel;
        }

        /// <summary>
        /// populates the hydraulic model object from the passed XML
        /// This does not save XML
        /// </summary>
        /// <param name="xGWModel">XObject representation of the HydraulicModel root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        public override void fromXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xGWModel, xDoc);
            // A missing key falls back to 1, which is GENERAL in SimpleSoilType, unlike the base
            // class which keeps the current value; reordering the enum changes this default and
            // saved data.
            _soilType = (SimpleSoilType)xGWModel.Item("SoilType", 1);
        }

        /// <summary>
        /// Convert the values from one system of units to another
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Soil type has no units, so only the base pressure is converted.
            base.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// Builds the property tree of the HydraulicModel
        /// </summary>
        /// <param name="proj">Project required for staged values</param>
        /// <returns></returns>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // Without a project the tree holds no soil-type node.
            if (proj != null)
            {
                var soilModel = tree.AddNodeToRoot("Simple Parameters");

                tree.AddNodeAsChild(soilModel, "SoilType");                
            }
            return tree;
        }

		/// <summary>
        /// The name of the HydraulicModel
        /// </summary>
        public override string Name { get => base.Name; set => base.Name = value; }

		/// <summary>
		/// Whether to use the air entry pressure
		/// </summary>
        public override bool UseAirEntryPressure { get => base.UseAirEntryPressure; set => base.UseAirEntryPressure = value; }

        /// <summary>
        /// Air entry pressure value
        /// </summary>
        public override double AirEntryPressure { get => base.AirEntryPressure; set => base.AirEntryPressure = value; }

        /// <summary>
        /// Through the soil type the function to use can be changed
        /// </summary>
        [DisplayProperty("Soil Type", "SoilType")]
        [ComboProperty(typeof(SimpleSoilType))]
        public SimpleSoilType SoilType
        {
            get
            {
                return _soilType;
            }
            set
            {
                if (_soilType != value)
                {
                    var oldValue = _soilType;
                    _soilType = value;
                    RaisePropertyChanged("SoilType", oldValue, value, null);
                }
            }
        }
	}
}
