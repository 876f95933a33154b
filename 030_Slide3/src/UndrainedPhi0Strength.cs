/*
 * Undrained strength model whose shear strength is a cohesion that is either constant or varies
 * linearly with elevation from a top or a datum, with an optional cutoff. The cohesion scalar
 * lives in _cohesionStandardProvider. Each read of the Cohesion DynamicProperty re-points it to
 * either that provider or a block-model data provider, as its metadata decides. CohesionDepth and
 * CohesionDatum are two views of the same scalar. restoreDefaults or internal_clone must create
 * the Cohesion property before Cohesion, toXML, fromXML or UpdateBlockModelParametersDisabled
 * touch its metadata. cohesionType decides both the Formula text and which fields buildTree lists.
 */
using BlockModel;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;
using Slide3BlockModel;
using System;
using System.Linq;

namespace Slide3
{
    public class UndrainedPhi0Strength : strength
    {
        private MaterialData.CohesionType _cohesionType = MaterialData.CohesionType.CONSTANT;
        private double _cutoff = 0;
        private bool _isCutoff = false;
        private double _datum;
        /// <summary>
        /// Stays null until restoreDefaults or a clone assigns NewCohesionProperty. Its metadata
        /// entries are later fetched by type with OfType().First(), which throws if an entry is
        /// missing.
        /// </summary>
        private DynamicProperty<double> _cohesion;
        private double _cohesionChange;

        /// <summary>
        /// Holds the single cohesion scalar shared by Cohesion, CohesionDepth and CohesionDatum,
        /// and the value saved under Cohesion in XML.
        /// </summary>
        private StandardProvider<double> _cohesionStandardProvider = new StandardProvider<double>();

        public UndrainedPhi0Strength(MaterialData m) : base(m) { }

        [System.ComponentModel.DisplayName("Cohesion Type")]
        [SearchableProperty()]
        [ComboProperty(typeof(MaterialData.CohesionTypeLimited))]
        [ResettingProperty()]
        [DisplayProperty("Cohesion Type", "cohesionType")]
        public MaterialData.CohesionType cohesionType
        {
            get { return _cohesionType; }
            set
            {
                if (_cohesionType != value)
                {
                    MaterialData.CohesionType oldV = _cohesionType;
                    _cohesionType = value;
                    RaisePropertyChanged("cohesionType", oldV, value);
                    // Formula text depends on the cohesion type, so a second notification without
                    // values tells listeners to re-read it.
                    RaisePropertyChanged("Formula");
                }
            }
        }

        [SearchableProperty()]
        [DisplayProperty("Cutoff", "[0,inf)", Unit.UnitType.PRESSURE, "Cutoff")]
        public double Cutoff
        {
            get { return _cutoff; }
            set
            {
                if (_cutoff != value)
                {
                    double oldV = _cutoff;
                    _cutoff = value;
                    RaisePropertyChanged("Cutoff", oldV, value);
                }
            }
        }

        [DisplayProperty("Use Cutoff", "IsCutoff")]
        [ResettingProperty()]
        public bool IsCutoff
        {
            get { return _isCutoff; }
            set
            {
                // Toggling this changes whether buildTree lists Cutoff under the DEPTH and DATUM
                // types.
                if (_isCutoff != value)
                {
                    bool oldV = _isCutoff;
                    _isCutoff = value;
                    RaisePropertyChanged("IsCutoff", oldV, value);
                }

            }
        }

        [SearchableProperty()]
        [DisplayProperty("Datum", "(-inf,inf)", Unit.UnitType.LENGTH, "Datum")]
        public double Datum
        {
            get { return _datum; }
            set
            {
                if (_datum != value)
                {
                    double oldV = _datum;
                    _datum = value;
                    RaisePropertyChanged("Datum", oldV, value);
                }
            }
        }

        /// <summary>
        /// These touch only the standard provider; a block-model cohesion never passes through
        /// them.
        /// </summary>
        public double GetStandardCohesion()
        {
            return _cohesionStandardProvider.Value;
        }
        public void SetStandardCohesion(double val)
        {
             _cohesionStandardProvider.Value = val;          
        }
        
        [SearchableProperty()]
        [BlockModelProperty()]
        [StatisticalProperty()]
        [DisplayProperty("Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion")]
        public DynamicProperty<double> Cohesion
        {
            get {
                // Each read re-binds the provider. When the metadata asks for block data, a new
                // block-model provider is built from that metadata; otherwise the scalar provider
                // is used. Flipping UseBlockModelParamMeta therefore takes effect on the next
                // read.
                if (BlockModel.BlockModelHelperFunctions.UseBlockData(_cohesion.metaData)) _cohesion.UpdatedProvider(BlockModel.BlockModelHelperFunctions.BuildBlockModelDataProviderFromMeta(_cohesion.metaData));
                else _cohesion.UpdatedProvider(_cohesionStandardProvider);
                return _cohesion;
            }
            set
            {
                if (_cohesion != value)
                {
                    DynamicProperty<Double> oldV = _cohesion;
                    _cohesion = value;
                    // CohesionDepth and CohesionDatum are notified too, because they display the
                    // same cohesion.
                    RaisePropertyChanged("Cohesion", oldV, value);
                    
                    RaisePropertyChanged("CohesionDepth", oldV, value);
                    RaisePropertyChanged("CohesionDatum", oldV, value);
                }
            }
        }

        [DisplayProperty("Cohesion Top", "[0,inf)", Unit.UnitType.PRESSURE, "CohesionDepth")]
        [StatisticalProperty()]
        public double CohesionDepth
        {
            // Same scalar as CohesionDatum; buildTree shows this one for the DEPTH type.
            get { return this.GetStandardCohesion(); }
            set
            {
                if (this.GetStandardCohesion() != value)
                {
                    double oldV = this.GetStandardCohesion();

                    // All three views are notified because they read one value. For example,
                    // setting 25 here makes CohesionDatum and the standard-provider Cohesion read
                    // 25 as well.
                    this.SetStandardCohesion(value);

                    RaisePropertyChanged("CohesionDepth", oldV, value);
                    RaisePropertyChanged("Cohesion", oldV, value);
                    RaisePropertyChanged("CohesionDatum", oldV, value);                    
                }
            }
        }

        [DisplayProperty("Cohesion Datum", "[0,inf)", Unit.UnitType.PRESSURE, "CohesionDatum")]
        [StatisticalProperty()]
        public double CohesionDatum
        {
            // Shares the scalar with CohesionDepth; buildTree shows this one, with Datum, for the
            // DATUM type.
            get { return this.GetStandardCohesion(); }
            set
            {
                if (this.GetStandardCohesion() != value)
                {
                    double oldV = this.GetStandardCohesion();

                    this.SetStandardCohesion(value);

                    RaisePropertyChanged("CohesionDatum", oldV, value);
                    RaisePropertyChanged("Cohesion", oldV, value);
                    RaisePropertyChanged("CohesionDepth", oldV, value);                                  
                }
            }
        }

        [System.ComponentModel.DisplayName("Cohesion Change")]
        [SearchableProperty()]
        [StatisticalProperty()]
        [DisplayProperty("Cohesion Change", "(-inf,inf)", Unit.UnitType.PRESSURE_PER_LENGTH, "CohesionChange")]
        public double CohesionChange
        {
            get { return _cohesionChange; }
            set
            {
                if (_cohesionChange != value)
                {
                    double oldV = _cohesionChange;
                    _cohesionChange = value;
                    RaisePropertyChanged("CohesionChange", oldV, value);
                }
            }
        }

        public override string Formula
        {
            get
            {
                // The strings are LaTeX; a type with no case gives an empty string.
                switch (_cohesionType)
                {
                    case MaterialData.CohesionType.CONSTANT:
                        return @"\tau = c";
                    case MaterialData.CohesionType.DEPTH:
                        return @"\tau = c_{t} + \left(y_{t} - y\right)\delta_{c}";
                    case MaterialData.CohesionType.DATUM:
                        return @"\tau = c_{d} + \left(y_{d} - y\right)\delta_{c}";
                     default:
                        return "";
                }
                
            }
        }
        /// <summary>
        /// The clone gets its own Cohesion DynamicProperty and metadata. The scalar and the
        /// block-model flag are copied separately after it.
        /// </summary>
        public override strength internal_clone(MaterialData m)
        {
            var s = new UndrainedPhi0Strength(m);

            // Setters run on the new object, so each value that differs from the clone's initial
            // state raises its change event there.
            s.cohesionType = cohesionType;
            // NewCohesionProperty is called on s, so the clone's block-model callbacks resolve
            // through the clone's own material and project.
            s.Cohesion = s.NewCohesionProperty();
            s.IsCutoff = IsCutoff;
            s.Cutoff = Cutoff;
            s.CohesionChange = CohesionChange;
            s.Datum = Datum;

            // Written straight to the provider, so no Cohesion, CohesionDepth or CohesionDatum
            // event fires for this copy.
            s._cohesionStandardProvider.Value = _cohesionStandardProvider.Value;

            // The clone's metadata exists only after the new property is assigned. Reading
            // this.Cohesion also re-binds this object's provider as a side effect of its getter.
            s.Cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = this.Cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

            return s;
        }

        private DynamicProperty<double> NewCohesionProperty()
        {
            // Each metadata entry is found elsewhere by type with First(), so every kind listed
            // here must stay present exactly as these lookups expect.
            DynamicProperty<double> p = new DynamicProperty<double>();
            // The exists-callback asks the owning project, cast to SlideProject when the callback
            // runs, whether a cohesion block-model parameter is enabled, passing its disabled
            // argument through.
            p.metaData = new System.Collections.Generic.List<MetaData>()
            {
                new DescriptionMeta(){name = "Cohesion"},
                new BlockModelProviderMeta(ResolveCohesionProvider),
                new BlockModelParamExistsMeta(){disabled = false, blockModelParamExists = disabled => (material.StagedProject as SlideProject).IsBlockModelParameterEnabled(Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion, disabled) },
                new UseBlockModelParamMeta(){useBlockModelParam = false},
            };
            return p;
        }

        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);

            // Assigning through the setter replaces any existing property and raises the Cohesion,
            // CohesionDepth and CohesionDatum changes.
            Cohesion = NewCohesionProperty();


            // Default cohesion and default cutoff both come from the same units.convert_pressure
            // call. The scalar is set with SetUnderDefaultContext rather than through Value.
            _cohesionStandardProvider.SetUnderDefaultContext(units.convert_pressure(0.001, 4));
            Cohesion.UpdatedProvider(_cohesionStandardProvider);

            IsCutoff = false;
            Cutoff = units.convert_pressure(0.001, 4);
            CohesionChange = 0;
            Datum = 0;

            // Reset last; a change here also raises Formula.
            cohesionType = MaterialData.CohesionType.CONSTANT;
        }



        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);

            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.UNDRAINED));

            xStrength.Item("cohesionType", EnumViewConverter.GetEnumFileLabel(_cohesionType));
            // Only the scalar cohesion and the block-model flag are saved; the block-model data
            // itself is not written by this method.
            xStrength.Item("Cohesion", _cohesionStandardProvider.Value);
            xStrength.Item("UseBlockModelCohesion", _cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            xStrength.Item("IsCutoff", _isCutoff);
            xStrength.Item("Cutoff", _cutoff);
            xStrength.Item("CohesionChange", _cohesionChange);
            xStrength.Item("Datum", _datum);

            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);

            string labelContents = xStrength.Item("cohesionType", EnumViewConverter.GetEnumFileLabel(_cohesionType));
            // The stored label, falling back to the current type's label, is mapped back to the
            // enum. The field is set directly, so no Formula event is raised.
            _cohesionType = (MaterialData.CohesionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(MaterialData.CohesionType), labelContents);

            _cohesionStandardProvider.Value = xStrength.Item("Cohesion", _cohesionStandardProvider.Value);
            // Needs _cohesion and its metadata to exist already, as restoreDefaults or a clone
            // creates them.
            _cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = xStrength.Item("UseBlockModelCohesion", _cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            // Fields are assigned directly, so loading raises no change events.
            _isCutoff = xStrength.Item("IsCutoff", _isCutoff);
            _cutoff = xStrength.Item("Cutoff", _cutoff);
            _cohesionChange = xStrength.Item("CohesionChange", _cohesionChange);
            _datum = xStrength.Item("Datum", _datum);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            SlideProject sl = proj as SlideProject;
            RFCPropertyTree tree = new RFCPropertyTree(this);

            if (sl != null)
            {
                int i = tree.AddNodeToRoot("Strength");
                // cohesionType and isTensile get an INFOVIEWER exclusion filter; the value fields
                // added below get none.
                tree.AddNodeAsChild(i, "cohesionType", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
                // Only fields for the chosen type appear. CONSTANT shows Cohesion. DEPTH shows
                // CohesionDepth, CohesionChange and IsCutoff. DATUM shows Datum, CohesionDatum,
                // CohesionChange and IsCutoff. Cutoff is added only when IsCutoff is true.
                switch (cohesionType)
                {
                    case MaterialData.CohesionType.CONSTANT:

                        tree.AddNodeAsChild(i, "Cohesion");

                        break;
                    case MaterialData.CohesionType.DEPTH:

                        tree.AddNodeAsChild(i, "CohesionDepth");
                        tree.AddNodeAsChild(i, "CohesionChange");
                        tree.AddNodeAsChild(i, "IsCutoff");
                        if (IsCutoff)
                        {
                            tree.AddNodeAsChild(i, "Cutoff");
                        }

                        break;
                    case MaterialData.CohesionType.DATUM:
                        tree.AddNodeAsChild(i, "Datum");
                        tree.AddNodeAsChild(i, "CohesionDatum");
                        tree.AddNodeAsChild(i, "CohesionChange");
                        tree.AddNodeAsChild(i, "IsCutoff");
                        if (IsCutoff)
                        {
                            tree.AddNodeAsChild(i, "Cutoff");
                        }
                        break;
                    default:
                        break;
                }
                // isTensile and TensileStrength are not declared in this class, and are listed for
                // every cohesion type.
                tree.AddNodeAsChild(i, "isTensile", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
                if (isTensile)
                {
                    tree.AddNodeAsChild(i, "TensileStrength");
                }

            }

            return tree;
        }


        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);

            // The scalar is converted in place through the provider, which raises none of this
            // class's events, so the notifications that follow are raised by hand.
            _cohesionStandardProvider.Value = Units.SpecialConversions(_cohesionStandardProvider.Value, oldUnit, newUnit, Unit.UnitType.PRESSURE);

            RaisePropertyChanged("Cohesion");
            RaisePropertyChanged("CohesionChange");
            RaisePropertyChanged("CohesionDatum");

            // These go through the setters, so each raises its event only when the converted value
            // differs from the old one.
            Cutoff = Units.SpecialConversions(_cutoff, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            Datum = Units.SpecialConversions(_datum, oldUnit, newUnit, Unit.UnitType.LENGTH);
            CohesionChange = Units.SpecialConversions(_cohesionChange, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT);

        }

        public override void UpdateBlockModelParametersDisabled()
        {
            {
                // Cohesion counts as in use when the stats map has a Cohesion entry flagged
                // isInUse; a missing entry means not in use.
                bool isInUse = this.GetStatsMap().ContainsKey("Cohesion") ? this.GetStatsMap()["Cohesion"].isInUse : false;
                // The block-model option is disabled when the project has no enabled cohesion
                // parameter, or when the statistics entry is in use.
                this.Cohesion.metaData.OfType<BlockModelParamExistsMeta>().First().disabled = !((material.StagedProject as SlideProject).IsBlockModelParameterEnabled(Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion, false)) || isInUse;
                this.Cohesion.metaData.OfType<BlockModelParamExistsMeta>().First().disabledTooltip = GetDisabledBlockModelTooltip(((material.StagedProject as SlideProject)), Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion);
            }
        }

        BlockModel.BlockModelDataType<double> ResolveCohesionProvider()
        {
            // The null-conditional chain yields null when the temporary strength function or its
            // block model is absent; the direct cast expects the staged project to be a
            // SlideProject.
            return((SlideProject)material.StagedProject)?.TempBlockModelStrengthFunction?.BlockModelNew?.TryGetDataType<double>(Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion);
        }
    }
}
