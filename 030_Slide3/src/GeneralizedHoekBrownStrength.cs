/*
 * Holds the generalized Hoek-Brown parameters of one material. The intact compressive strength and
 * each of GSI, mi and D pair a DynamicProperty carrying block-model metadata with a
 * StandardProvider holding the entered value, and Bind picks which provider a property gets each
 * time it is read. mb, s and a are stored fields that computeMBAS recomputes from the entered GSI,
 * mi and D on restoreDefaults, on switching to MB_S_A, and after loading in GSI mode. toXML and
 * fromXML save these values, with the GSI group in its own child element, and buildTree lists the
 * inputs that match defineType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BlockModel;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;
using Slide3BlockModel;

namespace Slide3
{
    /// <summary>
    /// Generalized Hoek-Brown strength of a rock mass: the intact compressive strength and either
    /// GSI, mi and D (from which mb, s and a follow) or mb, s and a given directly. The intact
    /// compressive strength, GSI, mi and D can each be taken from the block model.
    /// </summary>
    public class GeneralizedHoekBrownStrength : strength
    {
        /// <summary>
        /// How the rock mass constants are given.
        /// </summary>
        public enum DefineType
        {
            /// <summary>
            /// toXML writes the second label and fromXML maps it back to the value, so renaming it
            /// stops saved files from loading as this option.
            /// </summary>
            [DescriptionWithFileLabel("GSI, mi, D", "GSI-MI-D-Parameters")]
            GSI = 0,
            [DescriptionWithFileLabel("mb, s, a", "MB-S-A-Parameters")]
            MB_S_A
        }

        /// <summary>
        /// GSI, mi and D, each a value entered by the user or one read from the block model.
        /// </summary>
        public class GSIParameters
        {
            /// <summary>
            /// Used only to reach the material's project, for block model lookups and for the
            /// disabled state of the block model option.
            /// </summary>
            private readonly MaterialData _material;
            private DynamicProperty<double> _gsi;
            private DynamicProperty<double> _mi;
            private DynamicProperty<double> _d;
            /// <summary>
            /// The entered values live in these providers rather than in the DynamicProperty
            /// objects; Bind attaches a provider whenever the block model is not used.
            /// </summary>
            private readonly StandardProvider<double> _gsiStandardProvider = new StandardProvider<double>();
            private readonly StandardProvider<double> _miStandardProvider = new StandardProvider<double>();
            private readonly StandardProvider<double> _dStandardProvider = new StandardProvider<double>();

            public GSIParameters(MaterialData material)
            {
                _material = material;
                // Each parameter is tied to its own block model data type, which is both where it
                // reads values from and what decides whether its block model option is available.
                _gsi = NewBlockModelParameter(_material, "GSI", Slide3BlockModelDataTypeNamesSingleton.Instance.GSI);
                _mi = NewBlockModelParameter(_material, "mi", Slide3BlockModelDataTypeNamesSingleton.Instance.MI);
                _d = NewBlockModelParameter(_material, "D", Slide3BlockModelDataTypeNamesSingleton.Instance.D);
            }

            /// <summary>
            /// GSI 50, mi 10 and D 0, none taken from the block model.
            /// </summary>
            public void restoreDefaults()
            {
                // Only the use-block-model flags are cleared here; the DynamicProperty objects and
                // their metadata stay the same.
                SetUseBlockModel(_gsi, false);
                SetUseBlockModel(_mi, false);
                SetUseBlockModel(_d, false);
                _gsiStandardProvider.Value = 50.0;
                _miStandardProvider.Value = 10.0;
                _dStandardProvider.Value = 0.0;
            }

            /// <summary>
            /// Each read rebinds the provider, so a change to the use-block-model flag takes effect
            /// on the next read.
            /// </summary>
            public DynamicProperty<double> GSI => Bind(_gsi, _gsiStandardProvider);
            public DynamicProperty<double> IntactRockConstantMI => Bind(_mi, _miStandardProvider);
            public DynamicProperty<double> DisturbanceFactorD => Bind(_d, _dStandardProvider);

            /// <summary>
            /// These return the entered value even while the block model is used, which is what
            /// computeMBAS and toXML rely on.
            /// </summary>
            public double GSIValue { get { return _gsiStandardProvider.Value; } set { _gsiStandardProvider.Value = value; } }
            public double MIValue { get { return _miStandardProvider.Value; } set { _miStandardProvider.Value = value; } }
            public double DValue { get { return _dStandardProvider.Value; } set { _dStandardProvider.Value = value; } }

            /// <summary>
            /// Copies values and flags only, so each instance keeps its own DynamicProperty
            /// objects, whose lookups go through its own material.
            /// </summary>
            public void copyFrom(GSIParameters other)
            {
                GSIValue = other.GSIValue;
                MIValue = other.MIValue;
                DValue = other.DValue;
                SetUseBlockModel(_gsi, GetUseBlockModel(other._gsi));
                SetUseBlockModel(_mi, GetUseBlockModel(other._mi));
                SetUseBlockModel(_d, GetUseBlockModel(other._d));
            }

            /// <summary>
            /// Each value is written next to its block model flag, and both are saved whichever
            /// source is active.
            /// </summary>
            public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
            {
                x.Item("GSI", GSIValue);
                x.Item("UseBlockModelGSI", GetUseBlockModel(_gsi));
                x.Item("MI", MIValue);
                x.Item("UseBlockModelMI", GetUseBlockModel(_mi));
                x.Item("D", DValue);
                x.Item("UseBlockModelD", GetUseBlockModel(_d));
                return x;
            }

            /// <summary>
            /// Every item falls back to the current value, so a file without an item leaves that
            /// value and flag unchanged.
            /// </summary>
            public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
            {
                GSIValue = x.Item("GSI", GSIValue);
                SetUseBlockModel(_gsi, x.Item("UseBlockModelGSI", GetUseBlockModel(_gsi)));
                MIValue = x.Item("MI", MIValue);
                SetUseBlockModel(_mi, x.Item("UseBlockModelMI", GetUseBlockModel(_mi)));
                DValue = x.Item("D", DValue);
                SetUseBlockModel(_d, x.Item("UseBlockModelD", GetUseBlockModel(_d)));
            }

            /// <summary>
            /// The names are the outer class's property names, which are the keys looked up in the
            /// stats dictionary.
            /// </summary>
            public void UpdateBlockModelParametersDisabled(StatsDictionary stats)
            {
                UpdateDisabled(_material, _gsi, stats, "GSI", Slide3BlockModelDataTypeNamesSingleton.Instance.GSI);
                UpdateDisabled(_material, _mi, stats, "IntactRockConstantMI", Slide3BlockModelDataTypeNamesSingleton.Instance.MI);
                UpdateDisabled(_material, _d, stats, "DisturbanceFactorD", Slide3BlockModelDataTypeNamesSingleton.Instance.D);
            }
        }

        private DefineType _defineType = DefineType.GSI;
        private DynamicProperty<double> _intactCompressiveStrength;
        private readonly StandardProvider<double> _ucsStandardProvider = new StandardProvider<double>();
        private readonly GSIParameters _gsiParameters;
        /// <summary>
        /// Stored rather than computed on read: in GSI mode they match GSI, mi and D only after
        /// computeMBAS has run.
        /// </summary>
        private double _mb;
        private double _s;
        private double _a;

        public GeneralizedHoekBrownStrength(MaterialData m) : base(m)
        {
            _gsiParameters = new GSIParameters(m);
            // The intact compressive strength and the GSI group are built for the same material,
            // so all their block model lookups go through that material's project.
            _intactCompressiveStrength = NewBlockModelParameter(m, "Intact Compressive Strength", Slide3BlockModelDataTypeNamesSingleton.Instance.UCS);
        }

        /// <summary>
        /// The clone's parameters are rebuilt for material m and receive copied values and flags,
        /// so it shares no provider or metadata with the source; mb, s and a are copied as they
        /// are, with no recomputation.
        /// </summary>
        public override strength internal_clone(MaterialData m)
        {
            var ret = new GeneralizedHoekBrownStrength(m);
            ret.isTensile = isTensile;
            ret.TensileStrength = TensileStrength;
            ret._defineType = _defineType;
            ret._ucsStandardProvider.Value = _ucsStandardProvider.Value;
            SetUseBlockModel(ret._intactCompressiveStrength, GetUseBlockModel(_intactCompressiveStrength));
            ret._gsiParameters.copyFrom(_gsiParameters);
            ret._mb = _mb;
            ret._s = _s;
            ret._a = _a;
            return ret;
        }

        /// <summary>
        /// An intact compressive strength of 100 MPa (in the project's units), GSI 50, mi 10 and
        /// D 0, and mb, s and a computed from them.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            // Resets the base strength fields first, then this class's fields.
            base.restoreDefaults(units);
            _defineType = DefineType.GSI;
            SetUseBlockModel(_intactCompressiveStrength, false);
            // The 100 is converted into the project's pressure unit before it is stored.
            _ucsStandardProvider.Value = units.convert_pressure(100, 4);
            _gsiParameters.restoreDefaults();
            // Must come after the GSI defaults, because computeMBAS reads them.
            computeMBAS();
        }

        #region Properties
        [DisplayName("Define by")]
        [ResettingProperty]
        [ComboProperty(typeof(DefineType))]
        [DisplayProperty("Define by", "defineType")]
        public DefineType defineType
        {
            get { return _defineType; }
            set
            {
                // Setting the current value again raises no event and recomputes nothing.
                if (_defineType != value)
                {
                    // Switching to mb, s and a starts from the values GSI, mi and D give.
                    var oldV = _defineType;
                    _defineType = value;
                    // Switching back to GSI recomputes nothing here; mb, s and a keep their values
                    // until computeMBAS runs.
                    if (value == DefineType.MB_S_A)
                        computeMBAS();
                    RaisePropertyChanged("defineType", oldV, value);
                }
            }
        }

        /// <summary>
        /// The shown range is (0,inf); whatever is entered goes into the standard provider.
        /// </summary>
        [SearchableProperty(true, true), BlockModelProperty, StatisticalProperty, DisplayProperty("Intact Compressive Strength", "(0,inf)", Unit.UnitType.PRESSURE, nameof(IntactCompressiveStrength))]
        public DynamicProperty<double> IntactCompressiveStrength
        {
            get { return Bind(_intactCompressiveStrength, _ucsStandardProvider); }
        }

        public GSIParameters GsiParameters
        {
            get { return _gsiParameters; }
        }

        /// <summary>
        /// Returns the same DynamicProperty object as the GSI group, so both views share one flag
        /// and one provider.
        /// </summary>
        [SearchableProperty(true, true), BlockModelProperty, StatisticalProperty, DisplayProperty("GSI", "[0,100]", Unit.UnitType.UNITLESS, nameof(GSI))]
        public DynamicProperty<double> GSI => _gsiParameters.GSI;

        [SearchableProperty(true, true), BlockModelProperty, StatisticalProperty, DisplayProperty("mi", "(0,inf)", Unit.UnitType.UNITLESS, nameof(IntactRockConstantMI))]
        public DynamicProperty<double> IntactRockConstantMI => _gsiParameters.IntactRockConstantMI;

        [SearchableProperty(true, true), BlockModelProperty, StatisticalProperty, DisplayProperty("D", "[0,1]", Unit.UnitType.UNITLESS, nameof(DisturbanceFactorD))]
        public DynamicProperty<double> DisturbanceFactorD => _gsiParameters.DisturbanceFactorD;

        [DisplayName("mb")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("mb Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "MbParameter")]
        public double MbParameter
        {
            get { return _mb; }
            // Raises the change only when the value differs; computeMBAS sets these properties, so
            // recomputed values raise events too.
            set { if (_mb != value) { double oldV = _mb; _mb = value; RaisePropertyChanged("MbParameter", oldV, value); } }
        }

        [DisplayName("s")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("s Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "SParameter")]
        public double SParameter
        {
            get { return _s; }
            set { if (_s != value) { double oldV = _s; _s = value; RaisePropertyChanged("SParameter", oldV, value); } }
        }

        [DisplayName("a")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("a Parameter", "(0,1]", Unit.UnitType.UNITLESS, "AParameter")]
        public double AParameter
        {
            get { return _a; }
            set { if (_a != value) { double oldV = _a; _a = value; RaisePropertyChanged("AParameter", oldV, value); } }
        }
        #endregion Properties

        /// <summary>
        /// mb = mi exp((GSI - 100) / (28 - 14 D)), s = exp((GSI - 100) / (9 - 3 D)) and
        /// a = 1/2 + (exp(-GSI / 15) - exp(-20 / 3)) / 6, from the entered GSI, mi and D.
        /// GSI 50, mi 10, D 0 give mb 1.68, s 0.00387 and a 0.506.
        /// </summary>
        public void computeMBAS()
        {
            // Uses the entered values, not block model values, even when a parameter is taken from
            // the block model.
            double gsi = _gsiParameters.GSIValue;
            double mi = _gsiParameters.MIValue;
            double d = _gsiParameters.DValue;
            // GSI 50, mi 10, D 0: (50 - 100) / 28 = -1.786, and exp gives 0.1677, so mb = 1.68;
            // with D 1 the divisor is 14, giving exp(-3.571) × 10 = 0.281. Within D's shown range
            // [0,1], the divisor stays between 14 and 28.
            MbParameter = mi * Math.Exp((gsi - 100.0) / (28.0 - 14.0 * d));
            // GSI 50, D 0: exp(-50 / 9) = exp(-5.556) = 0.00387; within D in [0,1], the divisor
            // runs from 9 down to 6.
            SParameter = Math.Exp((gsi - 100.0) / (9.0 - 3.0 * d));
            // GSI 50: (0.0357 - 0.00127) / 6 = 0.00573, so a = 0.506; at GSI 100 the two
            // exponentials are equal and a = 0.5, and at GSI 0 a = 0.666.
            AParameter = 0.5 + (Math.Exp(-gsi / 15.0) - Math.Exp(-20.0 / 3.0)) / 6.0;
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // Marks the strength type in the file.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.GENERALIZED_HOEK_BROWN));
            xStrength.Item("defineType", EnumViewConverter.GetEnumFileLabel(_defineType));
            // The entered value is saved even while the block model supplies the property.
            xStrength.Item("IntactCompressiveStrength", _ucsStandardProvider.Value);
            xStrength.Item("UseBlockModelUCS", GetUseBlockModel(_intactCompressiveStrength));
            xStrength.Item("MbParameter", _mb);
            xStrength.Item("SParameter", _s);
            xStrength.Item("AParameter", _a);
            // The child is named GSIParameters, the name fromXML looks up.
            xStrength.Add(_gsiParameters.toXML(new XObjectElement("GSIParameters", typeof(GSIParameters)), xDoc));
            return xStrength;
        }

        /// <summary>
        /// A missing item keeps the current value. In GSI mode mb, s and a are computed again from
        /// the GSI, mi and D read.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // With no defineType item, the current mode's label is used, so the mode stays the
            // same.
            string defineLabel = xStrength.Item("defineType", EnumViewConverter.GetEnumFileLabel(_defineType));
            _defineType = (DefineType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(DefineType), defineLabel);
            _ucsStandardProvider.Value = xStrength.Item("IntactCompressiveStrength", _ucsStandardProvider.Value);
            SetUseBlockModel(_intactCompressiveStrength, xStrength.Item("UseBlockModelUCS", GetUseBlockModel(_intactCompressiveStrength)));
            // Fields are set directly, so no change events are raised while loading.
            _mb = xStrength.Item("MbParameter", _mb);
            _s = xStrength.Item("SParameter", _s);
            _a = xStrength.Item("AParameter", _a);
            XObjectElement xGSI = xStrength.ObjectElement("GSIParameters");
            if (xGSI != null)
                _gsiParameters.fromXML(xGSI, xDoc);
            // In MB_S_A mode the loaded mb, s and a stand; in GSI mode the loaded values are
            // replaced by values computed from GSI, mi and D.
            if (_defineType == DefineType.GSI)
                computeMBAS();
        }

        /// <summary>
        /// Only the intact compressive strength is a stress.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only the entered value is converted, as a pressure.
            _ucsStandardProvider.Value = Units.SpecialConversions(_ucsStandardProvider.Value, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            // Raised so anything bound to the property reads the converted value.
            RaisePropertyChanged(nameof(IntactCompressiveStrength));
        }

        /// <summary>
        /// GSI, mi and D are listed in GSI mode, mb, s and a otherwise; the tree is rebuilt when
        /// defineType changes.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // For any project that is not a SlideProject, no nodes are added.
            if (proj is SlideProject)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, nameof(IntactCompressiveStrength));
                tree.AddNodeAsChild(i, "defineType");
                if (_defineType == DefineType.GSI)
                {
                    tree.AddNodeAsChild(i, nameof(GSI));
                    tree.AddNodeAsChild(i, nameof(IntactRockConstantMI));
                    tree.AddNodeAsChild(i, nameof(DisturbanceFactorD));
                }
                else
                {
                    tree.AddNodeAsChild(i, "MbParameter");
                    tree.AddNodeAsChild(i, "SParameter");
                    tree.AddNodeAsChild(i, "AParameter");
                }
                tree.AddNodeAsChild(i, "isTensile");
                // The tensile strength node appears only while the tensile option is on.
                if (isTensile)
                    tree.AddNodeAsChild(i, "TensileStrength");
            }
            return tree;
        }

        public override string Formula
        {
            // The criterion in LaTeX: σ'1 from σ'3, the intact compressive strength σci, and mb, s
            // and a.
            get { return @"\sigma'_{1} = \sigma'_{3} + \sigma_{ci}\left(m_{b}\frac{\sigma'_{3}}{\sigma_{ci}} + s\right)^{a}"; }
        }

        public override void UpdateBlockModelParametersDisabled()
        {
            // Disabling works as in the GSI group, with the stats looked up under the property
            // name.
            UpdateDisabled(material, _intactCompressiveStrength, GetStatsMap(), nameof(IntactCompressiveStrength), Slide3BlockModelDataTypeNamesSingleton.Instance.UCS);
            _gsiParameters.UpdateBlockModelParametersDisabled(GetStatsMap());
        }

        #region Block model parameters
        /// <summary>
        /// A parameter that can read its value from the data type of the block model of the
        /// material's project; it starts with the entered value.
        /// </summary>
        private static DynamicProperty<double> NewBlockModelParameter(MaterialData material, string name, DataTypeNameSet.DataTypeName dataType)
        {
            // The provider and the exists check are lambdas run each time they are needed, so they
            // reflect the project's current block model; when the project is not a SlideProject or
            // has no block model, the provider lambda yields null and the exists check yields
            // false.
            return new DynamicProperty<double>
            {
                metaData = new List<MetaData>
                {
                    new DescriptionMeta() { name = name },
                    new BlockModelProviderMeta(() =>
                        (material.StagedProject as SlideProject)?.TempBlockModelStrengthFunction?.BlockModelNew?.TryGetDataType<double>(dataType)),
                    new BlockModelParamExistsMeta()
                    {
                        disabled = false,
                        blockModelParamExists = (bool disabled) =>
                            (material.StagedProject as SlideProject)?.IsBlockModelParameterEnabled(dataType, disabled) ?? false
                    },
                    new UseBlockModelParamMeta() { useBlockModelParam = false }
                }
            };
        }

        /// <summary>
        /// Gives the parameter the block model provider while it uses the block model, otherwise
        /// the entered value.
        /// </summary>
        private static DynamicProperty<double> Bind(DynamicProperty<double> parameter, StandardProvider<double> standard)
        {
            // The use-block-data check on the metadata chooses between the block model provider,
            // built fresh on each call, and the standard provider.
            if (parameter.metaData.UseBlockData())
                parameter.UpdatedProvider(parameter.metaData.BuildBlockModelDataProviderFromMeta());
            else
                parameter.UpdatedProvider(standard);
            return parameter;
        }

        private static bool GetUseBlockModel(DynamicProperty<double> parameter)
        {
            // First requires a UseBlockModelParamMeta; NewBlockModelParameter always adds one.
            return parameter.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;
        }

        private static void SetUseBlockModel(DynamicProperty<double> parameter, bool use)
        {
            parameter.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = use;
        }

        /// <summary>
        /// The block model option is disabled when the block model has no data of the type, or
        /// while the parameter varies statistically.
        /// </summary>
        private static void UpdateDisabled(MaterialData material, DynamicProperty<double> parameter, StatsDictionary stats, string name, DataTypeNameSet.DataTypeName dataType)
        {
            SlideProject project = material.StagedProject as SlideProject;
            // A parameter with no stats entry counts as not varying statistically.
            bool isInUse = stats.ContainsKey(name) ? stats[name].isInUse : false;
            var exists = parameter.metaData.OfType<BlockModelParamExistsMeta>().First();
            // Disabled when there is no SlideProject (null gives false, so the option is
            // disabled), when the project reports the data type as not enabled, or while the
            // parameter varies statistically.
            exists.disabled = !(project?.IsBlockModelParameterEnabled(dataType, false) ?? false) || isInUse;
            // The tooltip is set on every call, whether or not the option ends up disabled.
            exists.disabledTooltip = GetDisabledBlockModelTooltip(project, dataType);
        }
        #endregion Block model parameters
    }
}
