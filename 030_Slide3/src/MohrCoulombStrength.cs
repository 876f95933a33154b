/*
 * Models a Mohr-Coulomb material strength, made of cohesion and friction angle, in which each
 * parameter is either a fixed standard value or read from block-model data. Each parameter pairs a
 * DynamicProperty, whose metadata holds the block-model flags, with a StandardProvider that holds
 * the fixed value. The property getters rebind the provider on every read, so the flag decides the
 * data source at that moment. restoreDefaults or internal_clone assigns _cohesion and _phi through
 * the setters, and toXML, fromXML and the getters dereference them; cloning, XML and unit
 * conversion work only on the standard values and flags.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;
using System.Windows;
using BlockModel;
using Slide3BlockModel;

namespace Slide3
{
    public class MohrCoulombStrength : strength
    {
        /// <summary>
        /// Its metaData is expected to hold a UseBlockModelParamMeta and a
        /// BlockModelParamExistsMeta, which the code fetches with First(), and First() throws if an
        /// entry is missing.
        /// </summary>
        private DynamicProperty<double> _cohesion;
        private DynamicProperty<double> _phi;
        /// <summary>
        /// These fixed values are used while block-model data is off, and only they are saved to
        /// XML and unit-converted.
        /// </summary>
        private StandardProvider<double> _cohesionStandardProvider = new StandardProvider<double>();
        private StandardProvider<double> _phiStandardProvider = new StandardProvider<double>();

        public MohrCoulombStrength(MaterialData m) : base(m)
        {
        }

        public override strength internal_clone(MaterialData m)
        {
            // The nested initializers set Value on the clone's own field-initialized providers, so
            // the standard values are copied and the provider objects are not shared with the
            // source.
            var newMcs = new MohrCoulombStrength(m)
            {
                _phiStandardProvider = {Value = _phiStandardProvider.Value},
                _cohesionStandardProvider = {Value = _cohesionStandardProvider.Value}
            };
            // No provider is bound here, because the getters attach one on their next read.
            newMcs.Cohesion = newMcs.CreateBlockModelProperty("Cohesion", Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion);
            newMcs.Phi = newMcs.CreateBlockModelProperty("Phi", Slide3BlockModelDataTypeNamesSingleton.Instance.Phi);
            // The clone has its own properties bound to its own material, and the block-model flag
            // is copied onto them.
            newMcs.Phi.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam =
                Phi.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;
            newMcs.Cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam =
                 Cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;
            return newMcs;
        }

        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            // Assigning through the setter replaces the property and raises a change notification
            // that carries the old and new objects.
            Cohesion = CreateBlockModelProperty("Cohesion", Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion);

            // The default cohesion is 0.001 passed through convert_pressure with 4, so it is
            // expressed in the project's pressure units.
            _cohesionStandardProvider.SetUnderDefaultContext(units.convert_pressure(0.001, 4));
            Cohesion.UpdatedProvider(_cohesionStandardProvider);
            Phi = CreateBlockModelProperty("Phi", Slide3BlockModelDataTypeNamesSingleton.Instance.Phi);

            // The default friction angle of 35 is set with no unit conversion.
            _phiStandardProvider.SetUnderDefaultContext(35);
            Phi.UpdatedProvider(_phiStandardProvider);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);

            // Only the strength type label, the standard values and the use-block-model flags are
            // written, and no block-model data is written.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.MOHR_COULOMB));
            xStrength.Item("Phi", _phiStandardProvider.Value);
            xStrength.Item("UseBlockModelPhi", _phi.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            xStrength.Item("Cohesion", _cohesionStandardProvider.Value);
            xStrength.Item("UseBlockModelCohesion", _cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);

            // Each read passes the current value as its fallback, so a missing tag leaves that
            // value unchanged.
            _phiStandardProvider.Value = xStrength.Item("Phi", _phiStandardProvider.Value);
            _phi.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = xStrength.Item("UseBlockModelPhi",
                _phi.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            const string friction_angleTag = "FrictionAngle";
            // If a FrictionAngle element is present, it overrides the Phi value read just above.
            if (xStrength.ObjectElement(friction_angleTag) != null)
            {
                _phiStandardProvider.Value = xStrength.Item(friction_angleTag, _phiStandardProvider.Value);
            }
            _cohesionStandardProvider.Value = xStrength.Item("Cohesion", _cohesionStandardProvider.Value);
            _cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = xStrength.Item("UseBlockModelCohesion",
                _cohesion.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
        }

        /*
         * conversions
        */
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only cohesion is converted, as a pressure, and Phi is an angle and stays as it is.
            _cohesionStandardProvider.Value = Units.SpecialConversions(_cohesionStandardProvider.Value, oldUnit, newUnit,
                Unit.UnitType.PRESSURE, 3);
            RaisePropertyChanged(nameof(Cohesion));
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // If proj is not a SlideProject, the tree gets no Strength node.
            var slideProj = proj as SlideProject;
            RFCPropertyTree tree = new RFCPropertyTree(this);

            if (slideProj != null)
            {
                // The Strength node, Cohesion and Phi appear under every filter.
                int strengthNode = tree.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(strengthNode, nameof(Cohesion), eRFCPropertyTreeFilters.All);
                tree.AddNodeAsChild(strengthNode, nameof(Phi), eRFCPropertyTreeFilters.All);

                // isTensile is kept out of every filtered view, because it is a switch and not a
                // numeric parameter.
                tree.AddNodeAsChild(strengthNode, "isTensile",
                    new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));

                // The TensileStrength node shows isTensile as it stands when the tree is built.
                if (isTensile)
                {
                    tree.AddNodeAsChild(strengthNode, nameof(TensileStrength), eRFCPropertyTreeFilters.All);
                }
            }

            return tree;
        }

        /// <summary>
        /// This reads only the fixed value, whatever the block-model flag says; Cohesion may still
        /// take its values from block data.
        /// </summary>
        public double GetStandardCohesion()
        {
            return _cohesionStandardProvider.Value;
        }

        public void SetStandardCohesion(double val)
        {
            _cohesionStandardProvider.Value = val;
        }

        [SearchableProperty(true, true), BlockModelProperty, StatisticalProperty, DisplayProperty("Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, nameof(Cohesion))]
        public DynamicProperty<double> Cohesion
        {
            get
            {
                // Rebinding on every read makes a flag change take effect at the next access. For
                // example, flag true builds a fresh provider from the metadata, and flag false
                // binds _cohesionStandardProvider.
                if (_cohesion.metaData.UseBlockData())
                {
                    _cohesion.UpdatedProvider(_cohesion.metaData.BuildBlockModelDataProviderFromMeta());
                }
                else
                {
                    _cohesion.UpdatedProvider(_cohesionStandardProvider);
                }
                return _cohesion;
            }
            set
            {
                // Assigning the same object again raises no notification.
                if (_cohesion != value)
                {
                    var old = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged(nameof(Cohesion), old, value);
                }
            }
        }

        public double GetStandardPhi()
        {
            return _phiStandardProvider.Value;
        }

        public void SetStandardPhi(double val)
        {
            _phiStandardProvider.Value = val;
        }

        /// <summary>
        /// Phi works like Cohesion, but it is an angle with a display range of [0,90).
        /// </summary>
        [SearchableProperty(true, true), BlockModelProperty, StatisticalProperty, DisplayProperty("Phi", "[0,90)", Unit.UnitType.ANGLE, nameof(Phi))]
        public DynamicProperty<double> Phi
        {
            get
            {
                if (_phi.metaData.UseBlockData())
                {
                    _phi.UpdatedProvider(_phi.metaData.BuildBlockModelDataProviderFromMeta());
                }
                else
                {
                    _phi.UpdatedProvider(_phiStandardProvider);
                }
                return _phi;
            }
            set
            {
                if (_phi != value)
                {
                    var old = _phi;
                    _phi = value;
                    RaisePropertyChanged(nameof(Phi), old, value);
                }
            }
        }

        /// <summary>
        /// Shear strength is cohesion plus effective normal stress times tan(phi). For example,
        /// c'=10 and sigma'n=100 at phi'=35 degrees give tan 35 of about 0.700, so tau is about
        /// 80.0.
        /// </summary>
        public override string Formula => "\\tau = c' + \\sigma'_{n} \\tan{\\phi'}";

        public override void UpdateBlockModelParametersDisabled()
        {
            // A parameter counts as in use only when the stats map has an entry for it that is
            // marked in use, and an absent key counts as not in use.
            bool isInUse = GetStatsMap().ContainsKey(nameof(Cohesion)) ? GetStatsMap()[nameof(Cohesion)].isInUse : false;
            // The block-model option is disabled when the project has not enabled block-model
            // cohesion, or when cohesion is in use in the stats map.
            Cohesion.metaData.OfType<BlockModelParamExistsMeta>().First().disabled
                = !(material.StagedProject as SlideProject).IsBlockModelParameterEnabled(
                    Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion, false) || isInUse;
            Cohesion.metaData.OfType<BlockModelParamExistsMeta>().First().disabledTooltip =
                GetDisabledBlockModelTooltip(material.StagedProject as SlideProject,
                    Slide3BlockModelDataTypeNamesSingleton.Instance.Cohesion);

            isInUse = GetStatsMap().ContainsKey(nameof(Phi)) ? GetStatsMap()[nameof(Phi)].isInUse : false;
            // Phi gets the same disable rule and tooltip, based on its own stats entry and
            // block-model data type.
            Phi.metaData.OfType<BlockModelParamExistsMeta>().First().disabled
                = !(material.StagedProject as SlideProject).IsBlockModelParameterEnabled(
                    Slide3BlockModelDataTypeNamesSingleton.Instance.Phi, false) || isInUse;
            Phi.metaData.OfType<BlockModelParamExistsMeta>().First().disabledTooltip = GetDisabledBlockModelTooltip(
                material.StagedProject as SlideProject, Slide3BlockModelDataTypeNamesSingleton.Instance.Phi);
        }
    }
}
