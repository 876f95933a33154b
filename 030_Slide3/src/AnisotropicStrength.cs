/*
 * Stores a two-plane strength definition for a material: a cohesion and friction angle for each
 * plane, plus the dip and dip direction of plane 1. Dip and dip direction are DynamicProperty
 * objects whose provider is re-chosen on every read, either a standard provider holding the user's
 * fixed value or block model data named in the property's metadata. _dip and _dipDirection are
 * assigned here only by restoreDefaults and, on the copy, by internal_clone. fromXML, toXML and
 * UpdateBlockModelParametersDisabled reach into their metadata, so one of those two must have run
 * first. Saving stores the fixed values plus one block model flag per angle.
 */
using BlockModel;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;
using Slide3BlockModel;
using System.ComponentModel;
using System.Linq;

namespace Slide3
{
    public class AnisotropicStrength : strength
    {
        /// <summary>
        /// Backing fields for the two strength pairs. ConvertToUnit rescales the cohesions as
        /// pressures, while unit changes leave the friction angles untouched.
        /// </summary>
        double _cohesion1;
        double _phi1;
        double _cohesion2;
        double _phi2;

        /// <summary>
        /// The DynamicProperty wrappers handed out by Dip and DipDirection; their getters swap the
        /// provider inside these objects on each read.
        /// </summary>
        DynamicProperty<double> _dip;
        DynamicProperty<double> _dipDirection;

        /// <summary>
        /// Hold the user-entered angles. toXML saves these, and Get/SetStandardDip and
        /// Get/SetStandardDipDirection read and write them, even while the block model source is
        /// active.
        /// </summary>
        StandardProvider<double> _dipStandardProvider = new StandardProvider<double>();
        StandardProvider<double> _dipDirectionStandardProvider = new StandardProvider<double>();

        public AnisotropicStrength(MaterialData m) : base(m)
        {
        }

        public override strength internal_clone(MaterialData m)
        {
            // The nested initializer on _dipStandardProvider sets Value on the provider the new
            // object already owns rather than replacing it. The clone therefore keeps a separate
            // provider instance from this one.
            AnisotropicStrength temp = new AnisotropicStrength(m)
            {
                Cohesion1 = Cohesion1,
                Cohesion2 = Cohesion2,
                Phi1 = Phi1,
                Phi2 = Phi2,
                _dipStandardProvider = { Value = this._dipStandardProvider.Value }
            };
            // The clone gets its own Dip, bound to its own material. The block model flag lives in
            // the metadata and is not carried over, so it is copied separately.
            temp.Dip = temp.CreateBlockModelProperty("Dip", Slide3BlockModelDataTypeNamesSingleton.Instance.Dip);
            temp._dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = this._dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;
            temp.DipDirection = temp.CreateBlockModelProperty("Dip Direction", Slide3BlockModelDataTypeNamesSingleton.Instance.DipDirection);

            // As with Dip, the value goes into the clone's own provider, so later edits to either
            // object's fixed dip direction do not reach the other.
            temp._dipDirectionStandardProvider.Value = this._dipDirectionStandardProvider.Value;

            temp._dipDirection.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = this._dipDirection.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

            return temp;
        }

        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            // Both cohesions start at 0.001 passed through the project's pressure conversion, and
            // both friction angles start at 35, so the two planes start out identical.
            Cohesion1 = units.convert_pressure(0.001, 4);
            Cohesion2 = units.convert_pressure(0.001, 4);
            Phi1 = 35.0;
            Phi2 = 35.0;

            // Replacing the properties also drops any earlier block model flag, since that flag
            // lives in the old property's metadata. The angles reset to 0 on the standard
            // providers.
            Dip = CreateBlockModelProperty("Dip", Slide3BlockModelDataTypeNamesSingleton.Instance.Dip);
            _dipStandardProvider.SetUnderDefaultContext(0);
            Dip.UpdatedProvider(_dipStandardProvider);

            DipDirection = CreateBlockModelProperty("Dip Direction", Slide3BlockModelDataTypeNamesSingleton.Instance.DipDirection);
            _dipDirectionStandardProvider.SetUnderDefaultContext(0);
            DipDirection.UpdatedProvider(_dipDirectionStandardProvider);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("strength_type", MaterialStrengthType.ANISOTROPIC_STRENGTH.GetEnumFileLabel());
            // Fields are written directly. For the angles, the standard provider's value is saved
            // even when block model data is in use, and the separate flag records which source was
            // active.
            xStrength.Item("Cohesion1", this._cohesion1);
            xStrength.Item("Cohesion2", this._cohesion2);
            xStrength.Item("Phi1", this._phi1);
            xStrength.Item("Phi2", this._phi2);

            xStrength.Item("Dip", this._dipStandardProvider.Value);
            xStrength.Item("UseBlockModelDip", this._dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            xStrength.Item("DipDirection", this._dipDirectionStandardProvider.Value);
            xStrength.Item("UseBlockModelDipDirection", this._dipDirection.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);

            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // The current value is passed as the fallback for a missing key. Fields are assigned
            // directly, so loading raises no property-changed notifications.
            this._cohesion1 = xStrength.Item("Cohesion1", this._cohesion1);
            this._cohesion2 = xStrength.Item("Cohesion2", this._cohesion2);
            this._phi1 = xStrength.Item("Phi1", this._phi1);
            this._phi2 = xStrength.Item("Phi2", this._phi2);

            _dipStandardProvider.Value = xStrength.Item("Dip", _dipStandardProvider.Value);
            // The flag is restored into the existing property's metadata, so _dip must already
            // exist. The getter then applies the flag on the next read of Dip.
            _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = xStrength.Item("UseBlockModelDip", _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);

            _dipDirectionStandardProvider.Value = xStrength.Item("DipDirection", _dipDirectionStandardProvider.Value);
            _dipDirection.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = xStrength.Item("UseBlockModelDipDirection", _dipDirection.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Any project that is not a SlideProject gets an empty tree back.
            SlideProject slideProj = proj as SlideProject;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (slideProj != null)
            {
                int water_node = tree.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(water_node, "Cohesion1", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(water_node, "Phi1", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(water_node, "Cohesion2", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(water_node, "Phi2", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(water_node, "Dip", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(water_node, "DipDirection", eRFCPropertyTreeFilters.NONE);
                // isTensile is kept out of every filtered view. TensileStrength is listed only while
                // tension is enabled.
                tree.AddNodeAsChild(water_node, "isTensile", new RFCPropertyNotFilter(new eRFCPropertyTreeFilters[] { eRFCPropertyTreeFilters.NONE }));
                // The node list reflects isTensile at build time. Toggling it later does not
                // change a tree that was already built.
                if (this.isTensile)
                {
                    tree.AddNodeAsChild(water_node, "TensileStrength", eRFCPropertyTreeFilters.NONE);
                }
            }
            return tree;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only the cohesions are converted; the friction angles and the dip values stay as
            // they are. Assigning through the setters raises change notifications when a value
            // actually changes.
            Cohesion1 = Units.SpecialConversions(_cohesion1, oldUnit, newUnit, Unit.UnitType.PRESSURE, sig: 3);
            Cohesion2 = Units.SpecialConversions(_cohesion2, oldUnit, newUnit, Unit.UnitType.PRESSURE, sig: 3);
        }

        /// <summary>
        /// The [0,inf) range and pressure unit are declared for display. The setter itself accepts
        /// any value.
        /// </summary>
        [DisplayName("Cohesion 1"), SearchableProperty(true, true), StatisticalProperty]
        [DisplayProperty("Cohesion 1", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion1")]
        public double Cohesion1
        {
            get
            {
                return this._cohesion1;
            }
            set
            {
                // An equal value is ignored, so no event fires. Otherwise the old and new values
                // both go to RaisePropertyChanged.
                if (this._cohesion1 != value)
                {
                    double temp = this._cohesion1;
                    this._cohesion1 = value;
                    RaisePropertyChanged("Cohesion1", temp, value);
                }
            }
        }

        /// <summary>
        /// Declared range [0,90) in angle units. Like the cohesions, the setter does not check it.
        /// </summary>
        [DisplayName("Phi 1"), SearchableProperty(true, true), StatisticalProperty]
        [DisplayProperty("Phi 1", "[0,90)", Unit.UnitType.ANGLE, "Phi1")]
        public double Phi1
        {
            get
            {
                return this._phi1;
            }
            set
            {
                if (this._phi1 != value)
                {
                    double temp = this._phi1;
                    this._phi1 = value;
                    RaisePropertyChanged("Phi1", temp, value);
                }
            }
        }

        [DisplayName("Cohesion 2"), SearchableProperty(true, true), StatisticalProperty]
        [DisplayProperty("Cohesion 2", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion2")]
        public double Cohesion2
        {
            get
            {
                return this._cohesion2;
            }
            set
            {
                if (this._cohesion2 != value)
                {
                    double temp = this._cohesion2;
                    this._cohesion2 = value;
                    RaisePropertyChanged("Cohesion2", temp, value);
                }
            }
        }

        [DisplayName("Phi 2"), SearchableProperty(true, true), StatisticalProperty]
        [DisplayProperty("Phi 2", "[0,90)", Unit.UnitType.ANGLE, "Phi2")]
        public double Phi2
        {
            get
            {
                return this._phi2;
            }
            set
            {
                if (this._phi2 != value)
                {
                    double temp = this._phi2;
                    this._phi2 = value;
                    RaisePropertyChanged("Phi2", temp, value);
                }
            }
        }

        /// <summary>
        /// True when the Slide project holds a block model strength function. It assumes the
        /// material's project is a SlideProject.
        /// </summary>
        public bool BlockModelExists => (this.material.StagedProject as SlideProject).TempBlockModelStrengthFunction != null;
        /// <summary>
        /// Work on the fixed dip regardless of which source Dip currently uses.
        /// </summary>
        public double GetStandardDip() { return _dipStandardProvider.Value; }
        public void SetStandardDip(double val) { _dipStandardProvider.Value = val; }
        [SearchableProperty(true, true), StatisticalProperty, BlockModelProperty]
        [DisplayProperty("Dip of Plane 1", @"[-90,90]", Unit.UnitType.ANGLE, "Dip")]
        public DynamicProperty<double> Dip
        {
            get
            {
                // Reading Dip has a side effect: the provider is rebound from the metadata flag
                // each time, so a flag change takes effect on the next read. Code that uses _dip
                // directly skips this rebinding.
                if (_dip.metaData.UseBlockData())
                {
                    _dip.UpdatedProvider(_dip.metaData.BuildBlockModelDataProviderFromMeta());
                }
                else
                {
                    _dip.UpdatedProvider(_dipStandardProvider);
                }
                return this._dip;
            }
            set
            {
                if (_dip != value)
                {
                    DynamicProperty<double> temp = _dip;
                    _dip = value;
                    RaisePropertyChanged("Dip", temp, value);
                }
            }
        }

        public double GetStandardDipDirection() { return _dipDirectionStandardProvider.Value; }
        public void SetStandardDipDirection(double val) { _dipDirectionStandardProvider.Value = val; }
        /// <summary>
        /// Declared range [-360,360], wider than Dip's [-90,90].
        /// </summary>
        [DisplayName("Dip Direction"), SearchableProperty(true, true), StatisticalProperty, BlockModelProperty]
        [DisplayProperty("Dip Direction of Plane 1", @"[-360,360]", Unit.UnitType.ANGLE, "DipDirection")]
        public DynamicProperty<double> DipDirection
        {
            get
            {
                // Same rebinding on every read as Dip, driven by this property's own metadata
                // flag.
                if (_dipDirection.metaData.UseBlockData())
                {
                    _dipDirection.UpdatedProvider(_dipDirection.metaData.BuildBlockModelDataProviderFromMeta());
                }
                else
                {
                    _dipDirection.UpdatedProvider(_dipDirectionStandardProvider);
                }
                return this._dipDirection;
            }
            set
            {
                if (_dipDirection != value)
                {
                    DynamicProperty<double> temp = _dipDirection;
                    _dipDirection = value;
                    RaisePropertyChanged("DipDirection", temp, value);
                }
            }
        }

        public override string Formula
        {
            get
            {
                // The displayed formula shows the plane 1 expression only.
                return @"\tau_{1} = c_{1} + \sigma'_{n}\tan\left({\phi_{1}}\right)";
            }
        }

        public override void UpdateBlockModelParametersDisabled()
        {
            // A missing "Dip" entry in the stats map counts as not in use. For example, with the
            // project's Dip parameter enabled but "Dip" marked in use, disabled is false || true,
            // which is true.
            bool static_value_is_used = this.GetStatsMap().ContainsKey("Dip") ? this.GetStatsMap()["Dip"].isInUse : false;
            // The block model option is disabled when the project does not enable this parameter
            // or when the fixed value is in use. Going through the Dip getter also rebinds its
            // provider.
            this.Dip.metaData.OfType<BlockModelParamExistsMeta>().First().disabled = (this.material.StagedProject as SlideProject).IsBlockModelParameterEnabled(Slide3BlockModelDataTypeNamesSingleton.Instance.Dip, false) == false || static_value_is_used;
            this.Dip.metaData.OfType<BlockModelParamExistsMeta>().First().disabledTooltip = GetDisabledBlockModelTooltip(this.material.StagedProject as SlideProject, Slide3BlockModelDataTypeNamesSingleton.Instance.Dip);

            // The same rule is applied independently to DipDirection, with its own stats entry and
            // project parameter.
            static_value_is_used = this.GetStatsMap().ContainsKey("DipDirection") ? this.GetStatsMap()["DipDirection"].isInUse : false;
            this.DipDirection.metaData.OfType<BlockModelParamExistsMeta>().First().disabled = (this.material.StagedProject as SlideProject).IsBlockModelParameterEnabled(Slide3BlockModelDataTypeNamesSingleton.Instance.DipDirection, false) == false || static_value_is_used;
            this.DipDirection.metaData.OfType<BlockModelParamExistsMeta>().First().disabledTooltip = GetDisabledBlockModelTooltip(this.material.StagedProject as SlideProject, Slide3BlockModelDataTypeNamesSingleton.Instance.DipDirection);
        }
    }
}
