using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A Gardner hydraulic model.
    /// </summary>
    public class GardnerModel : HydraulicModel
    {
        #region fields
        //fields
        private double _gardnerA;
        private double _gardnerN;
        #endregion
        #region constructors
        //constructors

        /// <summary>
        /// Constructor 1. Creates a Gardner hydraulic model with specified material.
        /// </summary>
        /// <param name="m">Material</param>
        public GardnerModel(MaterialData m) : base("Gardner", m)
        {
            //none
        }
        #endregion

        #region methods
        //methods

        /// <summary>
        /// Clone this hydraulic model.
        /// </summary>
        /// <returns>GardnerModel</returns>
        public override HydraulicModel clone()
        {
            return new GardnerModel(material)
            {
                UseAirEntryPressure = UseAirEntryPressure,
                AirEntryPressure = AirEntryPressure,

                _gardnerA = _gardnerA,
                _gardnerN = _gardnerN
            };
        }

        /// <summary>
        /// Copy fields from a GardnerModel temp.
        /// </summary>
        /// <param name="temp">GardnerModel</param>
        public override void copyFrom(HydraulicModel temp)
        {
            if (temp is GardnerModel)
            {
                GardnerModel gm = temp as GardnerModel;

                material = gm.material;

                UseAirEntryPressure = gm.UseAirEntryPressure;
                AirEntryPressure = gm.AirEntryPressure;

                GardnerA = gm.GardnerA;
                GardnerN = gm.GardnerN;
            }
        }

        /// <summary>
        /// Restore the fields to the global default variables.
        /// </summary>
        /// <param name="units">Project units</param>
        public override void restoreDefaults(Units units)
        {
            UseAirEntryPressure = true;
            AirEntryPressure = units.convert_pressure(0.0, 1);
            // Written to the fields, so no change event is raised; a defaults to 0.1 and n to 3.0
            // with no unit conversion.
            _gardnerA = 100.0/1000.0;
            _gardnerN = 3.0;
        }

        /// <summary>
        /// Produces an XML representation of this hydraulic model.
        /// </summary>
        /// <returns>XObjectElement</returns>
        public override XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.toXML(xGWModel, xDoc);

            xGWModel.Item("GardnerA", _gardnerA);
            xGWModel.Item("GardnerN", _gardnerN);

            return xGWModel;
        }

        /// <summary>
        /// Reads the XML representation of this hydraulic model.
        /// </summary>
        /// <param name="xGWModel">XObjectElement</param>
        public override void fromXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xGWModel, xDoc);
            _gardnerA = xGWModel.Item("GardnerA", _gardnerA);
            _gardnerN = xGWModel.Item("GardnerN", _gardnerN);
        }

        /// <summary>
        /// Convert Units
        /// </summary>
        /// <param name="oldUnit">The units being converted from</param>
        /// <param name="newUnit">The units being converted to</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Gardner a and n are both dimensionless, so only base values are converted.
            base.ConvertToUnit(oldUnit, newUnit);
        }
        #endregion

        #region properties
        //properties
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        public override bool UseAirEntryPressure
        {
            get => base.UseAirEntryPressure;
            set => base.UseAirEntryPressure = value;
        }

        public override double AirEntryPressure
        {
            get => base.AirEntryPressure;
            set => base.AirEntryPressure = value;
        }

        [DisplayProperty("a", "(-inf,inf)", Unit.UnitType.UNITLESS, nameof(GardnerA))]
        public double GardnerA
        {
            get => _gardnerA;
            set
            {
                if (_gardnerA != value)
                {
                    double prev = _gardnerA;
                    _gardnerA = value;
                    RaisePropertyChanged(nameof(GardnerA), prev, value);
                }
            }
        }

        /// <summary>
        /// GardnerA at a given stage.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double GardnerAAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _gardnerA;
            }

            // Stage values scale the base: a of 0.1 with a factor of 2 gives 0.2.
            return _gardnerA * material.StageFactors[s].GW_GardnerA;
        }

        [DisplayProperty("n", "(-inf,inf)", Unit.UnitType.UNITLESS, nameof(GardnerN))]
        public double GardnerN
        {
            get => _gardnerN;
            set
            {
                if (_gardnerN != value)
                {
                    double prev = _gardnerN;
                    _gardnerN = value;
                    RaisePropertyChanged(nameof(GardnerN), prev, value);
                }
            }
        }

        /// <summary>
        /// GardnerN at a given stage.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double GardnerNAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _gardnerN;
            }

            return _gardnerN * material.StageFactors[s].GW_GardnerN;
        }
        #endregion

        /// <summary>
        /// Creates the hydraulic property tree for this model.
        /// </summary>
        /// <param name="proj">The staged project.</param>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree result = new RFCPropertyTree(this);
            // Parameter nodes are added only when a project is supplied.
            if (proj is not null)
            {
                int node1 = result.AddNodeToRoot("Gardner Parameters");
                result.AddNodeAsChild(node1, nameof(GardnerA));
                result.AddNodeAsChild(node1, nameof(GardnerN));
            }
            return result;
        }
    }
}
