using System;
using Newtonsoft.Json;
using LORRAVIA;
namespace RS3
{
    /// <summary>
    /// The data that determines the parameters of the VanGenuchten algorithm
    /// </summary>
    public class VanGenuchtenModel : HydraulicModel
    {
        /// <summary>
        /// The value for Van Genuchten alpha
        /// </summary>
        private double _vanGnuAlpha;

        /// <summary>
        /// The value for VanGenuchten n
        /// </summary>
        private double _vanGnuN;

        /// <summary>
        /// Whether user wants to use a custom value for van Genuchten m
        /// </summary>
        private bool _useCustomM;

        /// <summary>
        /// The value for van Genuchten m
        /// </summary>
        private double _vanGnuM;

        /// <summary>
        /// Constructor that sets the material for this HydraulicModel
        /// </summary>
        /// <param name="m">material for this HydraulicModel</param>
        public VanGenuchtenModel(MaterialData m) : base("van Genuchten", m)
        {

        }

        /// <summary>
        /// Returns a copy of this VanGenuchtenModel object
        /// </summary>
        /// <returns></returns>
        public override HydraulicModel clone()
        {
            // The clone shares the same material reference; only the scalar settings are copied.
            var temp = new VanGenuchtenModel(material);
            temp.UseAirEntryPressure = UseAirEntryPressure;
            temp.AirEntryPressure = AirEntryPressure;
            temp.VanGnuAlpha = VanGnuAlpha;
            temp.VanGnuN = VanGnuN;
            temp.UseCustomM = UseCustomM;
            temp.VanGnuM = VanGnuM;
            return temp;
        }

        /// <summary>
        /// Copies the settings from the passed HydraulicModel onto this HydraulicModel
        /// </summary>
        /// <param name="temp">the HydraulicModel to copy settings from</param>
        public override void copyFrom(HydraulicModel temp)
        {
            // A model of another type is ignored, leaving this one unchanged.
            if (temp is VanGenuchtenModel vgTemp)
            {
                // Copies the material reference too, so stage scaling then follows the source's
                // material.
                material = vgTemp.material;
                UseAirEntryPressure = vgTemp.UseAirEntryPressure;
                AirEntryPressure = vgTemp.AirEntryPressure;
                VanGnuAlpha = vgTemp.VanGnuAlpha;
                VanGnuN = vgTemp.VanGnuN;
                UseCustomM = vgTemp.UseCustomM;
                VanGnuM = vgTemp.VanGnuM;
            }
        }

        /// <summary>
        /// Restores the default values for the properties of this HydraulicModel
        /// </summary>
        /// <param name="units">the units to use for the default values</param>
        public override void restoreDefaults(Units units)
        {
            UseAirEntryPressure = true;
            AirEntryPressure = units.convert_pressure(0, 1);
            // Alpha is stored per length, so its default 14.5 goes through the one-over-length
            // conversion for the given units.
            VanGnuAlpha = units.convert_one_over_length(14.5, 4);
            VanGnuN = 2.68;
            UseCustomM = false;
            // Default m equals 1 - 1/n for the default n: 1 - 1/2.68 ≈ 0.6268656.
            VanGnuM = 0.6268656;
        }

        /// <summary>
        /// saves the hydraulic model to the XML passed in
        /// </summary>
        /// <param name="xGWModel">XObject representation of the HydraulicModel root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        public override XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.toXML(xGWModel, xDoc);
            xGWModel.Item("VanGnuAlpha", _vanGnuAlpha);
            xGWModel.Item("VanGnuN", _vanGnuN);
            xGWModel.Item("UseCustomM", _useCustomM);
            xGWModel.Item("VanGnuM", _vanGnuM);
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
            _vanGnuAlpha = xGWModel.Item("VanGnuAlpha", _vanGnuAlpha);
            _vanGnuN = xGWModel.Item("VanGnuN", _vanGnuN);
            _useCustomM = xGWModel.Item("UseCustomM", _useCustomM);
            _vanGnuM = xGWModel.Item("VanGnuM", _vanGnuM);
        }

        /// <summary>
        /// Convert the values from one system of units to another
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Alpha is converted through its reciprocal, 1/alpha, and inverted back; an alpha of 0
            // gives infinity in the reciprocal.
            VanGnuAlpha = 1 / Units.SpecialConversions(1 / _vanGnuAlpha, oldUnit, newUnit, Unit.UnitType.PERMEABILITY, 3);
            // m is unitless, so a unit change leaves its value as it is.
        }

        /// <summary>
        /// The name of the HydraulicModel
        /// </summary>
        public override string Name { get => base.Name; set => base.Name = value; }

        /// <summary>
        /// Whether to use the Air Entry Presure
        /// </summary>
        public override bool UseAirEntryPressure { get => base.UseAirEntryPressure; set => base.UseAirEntryPressure = value; }

        /// <summary>
        /// Air entry pressure value
        /// </summary>
        public override double AirEntryPressure { get => base.AirEntryPressure; set => base.AirEntryPressure = value; }

        /// <summary>
        /// Value of van Genuchten alpha
        /// </summary>
        [DisplayProperty("Alpha", "VanGnuAlpha")]
        public double VanGnuAlpha
        {
            get
            {
                return _vanGnuAlpha;
            }
            set
            {
                if (_vanGnuAlpha != value)
                {
                    var oldValue = _vanGnuAlpha;
                    _vanGnuAlpha = value;
                    RaisePropertyChanged("VanGnuAlpha", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// The value of the van Genuchten alpha at the given stage
        /// </summary>
        /// <param name="s">Stage to return van Genuchten alpha value for</param>
        /// <returns></returns>
        public double VanGnuAlphaAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _vanGnuAlpha;
            }
            // Each van Genuchten parameter has its own stage factor; with alpha 14.5 and a factor
            // of 2 the staged alpha is 29.
            return _vanGnuAlpha * material.StageFactors[s].GW_VanGnuAlpha;
        }

        /// <summary>
        /// Value of van Genuchten n 
        /// </summary>
        [DisplayProperty("n", "(-inf,inf)", Unit.UnitType.UNITLESS, "VanGnuN")]
        public double VanGnuN
        {
            get
            {
                return _vanGnuN;
            }
            set
            {
                if (_vanGnuN != value)
                {
                    var oldValue = _vanGnuN;
                    _vanGnuN = value;
                    RaisePropertyChanged("VanGnuN", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// The value of the van Genuchten n parameter at a given stage
        /// </summary>
        /// <param name="s">Stage to return van Genuchten n value for</param>
        /// <returns></returns>
        public double VanGnuNAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _vanGnuN;
            }
            return _vanGnuN * material.StageFactors[s].GW_VanGnuN;
        }

        /// <summary>
        /// Whether the user wants to use a custom value for m
        /// </summary>
        [DisplayProperty("Use Custom m", "UseCustomM")]
        [ResettingProperty()]
        public bool UseCustomM
        {
            get
            {
                return _useCustomM;
            }
            set
            {
                if (_useCustomM != value)
                {
                    var oldValue = _useCustomM;
                    _useCustomM = value;
                    RaisePropertyChanged("UseCustomM", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Value of van Genuchten m
        /// </summary>
        [DisplayProperty("m", "(-inf,inf)", Unit.UnitType.UNITLESS, "VanGnuM")]
        public double VanGnuM
        {
            get
            {
                return _vanGnuM;
            }
            set
            {
                if (_vanGnuM != value)
                {
                    var oldValue = _vanGnuM;
                    _vanGnuM = value;
                    RaisePropertyChanged("VanGnuM", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// The value of the van Genuchten m parameter at a given stage
        /// </summary>
        /// <param name="s">Stage to return van Genuchten m value for</param>
        /// <returns></returns>
        public double VanGnuMAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _vanGnuM;
            }
            return _vanGnuM * material.StageFactors[s].GW_VanGnuM;
        }

        /// <summary>
        /// Builds the property tree of the HydraulicModel
        /// </summary>
        /// <param name="proj">Project required for staged values</param>
        /// <returns></returns>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // Without a project the tree holds no van Genuchten parameter nodes.
            if (proj != null)
            {
                var GWModel = tree.AddNodeToRoot("Van Genuchten Parameters");

                tree.AddNodeAsChild(GWModel, "VanGnuAlpha");
                tree.AddNodeAsChild(GWModel, "VanGnuN");

                // UseCustomM is a resetting property, so changing it rebuilds the tree and shows
                // or hides the m node.
                tree.AddNodeAsChild(GWModel, "UseCustomM");

                // m is only editable when a custom value is chosen; otherwise its node is left
                // out.
                if (UseCustomM)
                {
                    tree.AddNodeAsChild(GWModel, "VanGnuM");
                }
            }
            return tree;
        }
    }
}
