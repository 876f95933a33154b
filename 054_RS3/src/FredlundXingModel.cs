using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A Fredlund and Xing hydraulic model.
    /// </summary>
    public class FredlundXingModel : HydraulicModel
    {
        #region fields
        //fields
        private double _fredXingA;
        private double _fredXingB;
        private double _fredXingC;
        #endregion

        #region constructors
        //constructors

        /// <summary>
        /// Constructor 1. Creates a Fredlund and Xing hydraulic model with specified material.
        /// </summary>
        /// <param name="m">Material</param>
        public FredlundXingModel(MaterialData m) : base("Fredlund and Xing", m)
        {
            //none
        }
        #endregion

        #region methods (public, private)
        //methods (public, private)

        /// <summary>
        /// Clone this hydraulic model.
        /// </summary>
        /// <returns>FredlundXingModel</returns>
        public override HydraulicModel clone()
        {
            // Uses the property setters, so each value raises a change event on the new copy.
            return new FredlundXingModel(material)
            {
                UseAirEntryPressure = UseAirEntryPressure,
                AirEntryPressure = AirEntryPressure,
                FredXingA = FredXingA,
                FredXingB = FredXingB,
                FredXingC = FredXingC
            };
        }

        /// <summary>
        /// Copy fields from a FredlundXingModel temp.
        /// </summary>
        /// <param name="temp">FredlundXingModel</param>
        public override void copyFrom(HydraulicModel temp)
        {
            // A model of another type is ignored, leaving this instance unchanged.
            if (temp is FredlundXingModel)
            {
                FredlundXingModel fx = temp as FredlundXingModel;

                material = fx.material;

                UseAirEntryPressure = fx.UseAirEntryPressure;
                AirEntryPressure = fx.AirEntryPressure;
                FredXingA = fx.FredXingA;
                FredXingB = fx.FredXingB;
                FredXingC = fx.FredXingC;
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
            // A is a pressure and is converted from its default of 10.0 in category 4; B and C are
            // dimensionless.
            FredXingA = units.convert_pressure(10.0, 4);
            FredXingB = 4.0;
            FredXingC = 8.0;
        }

        /// <summary>
        /// Produces an XML representation of this hydraulic model.
        /// </summary>
        /// <returns>XObjectElement</returns>
        public override XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.toXML(xGWModel, xDoc);

            xGWModel.Item("FredXingA", _fredXingA);
            xGWModel.Item("FredXingB", _fredXingB);
            xGWModel.Item("FredXingC", _fredXingC);

            return xGWModel;
        }

        /// <summary>
        /// Reads the XML representation of this hydraulic model.
        /// </summary>
        /// <param name="xGWModel">XObjectElement</param>
        public override void fromXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xGWModel, xDoc);

            // A missing key keeps the current value of that parameter.
            _fredXingA = xGWModel.Item("FredXingA", _fredXingA);
            _fredXingB = xGWModel.Item("FredXingB", _fredXingB);
            _fredXingC = xGWModel.Item("FredXingC", _fredXingC);
        }

        /// <summary>
        /// Convert Units
        /// </summary>
        /// <param name="oldUnit">The units being converted from</param>
        /// <param name="newUnit">The units being converted to</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only A has pressure units; B and C stay unchanged across unit systems.
            FredXingA = Units.SpecialConversions(_fredXingA, oldUnit, newUnit,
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

        [DisplayProperty("A", "(-inf,inf)", Unit.UnitType.PRESSURE, nameof(FredXingA))]
        public double FredXingA
        {
            get => _fredXingA;
            set
            {
                if (_fredXingA != value)
                {
                    double prev = _fredXingA;
                    _fredXingA = value;
                    RaisePropertyChanged(nameof(FredXingA), prev, value);
                }
            }
        }

        /// <summary>
        /// FredXingA at a given stage.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double FredXingAAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _fredXingA;
            }

            // Stage factor scales the base value: A of 10 with a factor of 2 gives 20 at that
            // stage.
            return _fredXingA * material.StageFactors[s].GW_FredXingA;
        }

        [DisplayProperty("B", "(-inf,inf)", Unit.UnitType.UNITLESS, nameof(FredXingB))]
        public double FredXingB
        {
            get => _fredXingB;
            set
            {
                if (_fredXingB != value)
                {
                    double prev = _fredXingB;
                    _fredXingB = value;
                    RaisePropertyChanged(nameof(FredXingB), prev, value);
                }
            }
        }

        /// <summary>
        /// FredXingB at a given stage.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double FredXingBAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _fredXingB;
            }

            return _fredXingB * material.StageFactors[s].GW_FredXingB;
        }

        [DisplayProperty("C", "(-inf,inf)", Unit.UnitType.UNITLESS, nameof(FredXingC))]
        public double FredXingC
        {
            get => _fredXingC;
            set
            {
                if (_fredXingC != value)
                {
                    double prev = _fredXingC;
                    _fredXingC = value;
                    RaisePropertyChanged(nameof(FredXingC), prev, value);
                }
            }
        }

        /// <summary>
        /// FredXingC at a given stage.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double FredXingCAtStage(Stage s)
        {
            if (!IsStaged(s))
            {
                return _fredXingC;
            }

            return _fredXingC * material.StageFactors[s].GW_FredXingC;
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
                int node1 = result.AddNodeToRoot("Fredlund Xing Parameters");
                result.AddNodeAsChild(node1, nameof(FredXingA));
                result.AddNodeAsChild(node1, nameof(FredXingB));
                result.AddNodeAsChild(node1, nameof(FredXingC));
            }
            return result;
        }
    }
}
