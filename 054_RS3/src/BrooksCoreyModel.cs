using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A Brooks and Corey hydraulic model.
    /// </summary>
    public class BrooksCoreyModel : HydraulicModel
    {
        #region fields
        //fields
        private double _poreSizeIndex;
        private double _bubblingPressure;
        #endregion

        #region constructors
        //constructors
        /// <summary>
        /// Constructor 1. Creates a Brooks and Corey hydraulic model with specified material.
        /// </summary>
        /// <param name="m">Material</param>
        public BrooksCoreyModel(MaterialData m) : base("Brooks and Corey", m)
        {
            //none
        }
        #endregion

        #region methods
        //methods

        /// <summary>
        /// Clone this hydraulic model.
        /// </summary>
        /// <returns>BrooksCoreyModel</returns>
        public override HydraulicModel clone()
        {
            // Properties are set through the initializer after construction, so each assignment
            // raises a property change on the fresh copy.
            return new BrooksCoreyModel(material)
            {
                UseAirEntryPressure = UseAirEntryPressure,
                AirEntryPressure = AirEntryPressure,
                PoreSizeIndex = PoreSizeIndex,
                BubblingPressure = BubblingPressure,
            };
        }

        /// <summary>
        /// Copy fields from a BrooksCoreyModel temp.
        /// </summary>
        /// <param name="temp">BrooksCoreyModel</param>
        public override void copyFrom(HydraulicModel temp)
        {
            // A model of any other type is ignored silently, leaving this instance unchanged.
            if (temp is BrooksCoreyModel)
            {
                BrooksCoreyModel bc = temp as BrooksCoreyModel;

                // The material reference is shared with the source, not copied, so stage factors
                // come from the same material.
                material = bc.material;

                UseAirEntryPressure = bc.UseAirEntryPressure;
                AirEntryPressure = bc.AirEntryPressure;
                PoreSizeIndex = bc.PoreSizeIndex;
                BubblingPressure = bc.BubblingPressure;
            }
        }

        /// <summary>
        /// Restore the fields to the global default variables.
        /// </summary>
        /// <param name="units">Project units</param>
        public override void restoreDefaults(Units units)
        {
            UseAirEntryPressure = true;
            // Defaults go through the project units, so the stored value is already in project
            // units; air entry pressure defaults to 0 in any unit.
            AirEntryPressure = units.convert_pressure(0.0, 1);
            PoreSizeIndex = 1.0;
            // Bubbling pressure default of 2.0 is converted with pressure category 4, while the
            // air entry pressure uses category 1.
            BubblingPressure = units.convert_pressure(2.0, 4);
        }

        /// <summary>
        /// Produces an XML representation of this hydraulic model.
        /// </summary>
        /// <returns>XObjectElement</returns>
        public override XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.toXML(xGWModel, xDoc);

            xGWModel.Item("PoreSizeIndex", _poreSizeIndex);
            xGWModel.Item("BubblingPressure", _bubblingPressure);

            return xGWModel;
        }

        /// <summary>
        /// Reads the XML representation of this hydraulic model.
        /// </summary>
        /// <param name="xGWModel">XObjectElement</param>
        public override void fromXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xGWModel, xDoc);

            // Each saved value falls back to the current field when the element is missing, so a
            // partial file keeps prior values.
            _poreSizeIndex = xGWModel.Item("PoreSizeIndex", _poreSizeIndex);
            _bubblingPressure = xGWModel.Item("BubblingPressure", _bubblingPressure);
        }

        /// <summary>
        /// Convert Units
        /// </summary>
        /// <param name="oldUnit">The units being converted from</param>
        /// <param name="newUnit">The units being converted to</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only bubbling pressure carries a pressure unit; the pore size index is dimensionless
            // and needs no conversion.
            BubblingPressure = Units.SpecialConversions(_bubblingPressure, oldUnit, newUnit,
                Unit.UnitType.PRESSURE, 3);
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

        [DisplayProperty("Pore Size Index", "(-inf,inf)", Unit.UnitType.UNITLESS, nameof(PoreSizeIndex))]
        public double PoreSizeIndex
        {
            get=> _poreSizeIndex;
            set
            {
                if (_poreSizeIndex != value)
                {
                    double prev = _poreSizeIndex;
                    _poreSizeIndex = value;
                    RaisePropertyChanged(nameof(PoreSizeIndex), prev, value);
                }
            }
        }

        /// <summary>
        /// PoreSizeIndex at a given stage.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double PoreSizeIndexAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _poreSizeIndex;
            }

            // The stage factor is multiplicative: a base index of 1.0 with a factor of 0.5 yields
            // 0.5 at that stage.
            return _poreSizeIndex * material.StageFactors[s].GW_PoreSizeIndex;
        }

        [DisplayProperty("Bubbling Pressure", "(-inf,inf)", Unit.UnitType.PRESSURE, nameof(BubblingPressure))]
        public double BubblingPressure
        {
            get => _bubblingPressure;
            set
            {
                if (_bubblingPressure != value)
                {
                    double prev = _bubblingPressure;
                    _bubblingPressure = value;
                    RaisePropertyChanged(nameof(BubblingPressure), prev, value);
                }
            }
        }

        /// <summary>
        /// BubblingPressure at a given stage.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double BubblingPressureAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _bubblingPressure;
            }

            return _bubblingPressure * material.StageFactors[s].GW_BubblingPressure;
        }

        #endregion

        /// <summary>
        /// Creates the hydraulic property tree for this model.
        /// </summary>
        /// <param name="proj">The staged project.</param>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree result = new RFCPropertyTree(this);
            // With no project the tree holds only the root, so the parameter group appears only
            // when a project is given.
            if (proj is not null)
            {
                int node1 = result.AddNodeToRoot("Brooks Corey Parameters");
                result.AddNodeAsChild(node1, nameof(PoreSizeIndex));
                result.AddNodeAsChild(node1, nameof(BubblingPressure));
            }
            return result;
        }
    }
}
