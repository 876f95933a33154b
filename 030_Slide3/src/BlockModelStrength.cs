using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Strength taken from the block model: each block uses the strength of the material the block
    /// model gives it. The material's own water settings are used, unless override_water_parameters
    /// is set, in which case the water settings of the block's material apply.
    /// </summary>
    public class BlockModelStrength : strength
    {
        private bool _overrideWaterParameters;

        public BlockModelStrength(MaterialData m) : base(m) { }

        public override strength internal_clone(MaterialData m)
        {
            return new BlockModelStrength(m)
            {
                isTensile = isTensile,
                TensileStrength = TensileStrength,
                override_water_parameters = override_water_parameters
            };
        }

        /// <summary>
        /// The field is set directly, so resetting raises no change.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            _overrideWaterParameters = false;
        }

        [System.ComponentModel.DisplayName("Override Water Parameters")]
        [SearchableProperty()]
        [DisplayProperty("Use water parameters of the block model materials", "override_water_parameters")]
        public bool override_water_parameters
        {
            get { return _overrideWaterParameters; }
            set
            {
                if (_overrideWaterParameters != value)
                {
                    bool oldV = _overrideWaterParameters;
                    _overrideWaterParameters = value;
                    RaisePropertyChanged("override_water_parameters", oldV, value);
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.BLOCK_MODEL));
            xStrength.Item("override_water_parameters", _overrideWaterParameters);
            return xStrength;
        }

        /// <summary>
        /// A missing item keeps the current value.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _overrideWaterParameters = xStrength.Item("override_water_parameters", _overrideWaterParameters);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (proj is SlideProject)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, "override_water_parameters");
            }
            return tree;
        }

        public override string Formula
        {
            get { return @"\tau = \tau_{block}"; }
        }
    }
}
