using System.Collections.Generic;
using System.ComponentModel;
using BlockModel;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;

namespace Slide3
{
    /// <summary>
    /// Base class of the strength models of a slope material. Holds the material it belongs to,
    /// the tensile strength shared by the models that allow tension, and the statistics of the
    /// model's parameters; each model writes its strength_type label so the loader knows which
    /// model to build.
    /// </summary>
    public abstract class strength : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, IRFCStatsProperty
    {
        private bool _isTensile;
        private double _tensileStrength;
        private readonly StatsDictionary _stats = new StatsDictionary();

        public strength(MaterialData m)
        {
            material = m;
        }

        public MaterialData material { get; protected set; } = null;

        public abstract strength internal_clone(MaterialData m);

        /// <summary>
        /// The models list their parameters under their own nodes; a model without parameters of
        /// its own shows only the shared tension settings.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            int i = tree.AddNodeToRoot("Strength");
            tree.AddNodeAsChild(i, "isTensile");
            if (isTensile)
                tree.AddNodeAsChild(i, "TensileStrength");
            return tree;
        }

        /// <summary>
        /// The shear strength formula, as LaTeX, shown with the model.
        /// </summary>
        public virtual string Formula
        {
            get { return ""; }
        }

        #region Tension
        /// <summary>
        /// Whether the material takes tension; the tensile strength is used only then.
        /// </summary>
        [DisplayName("Tensile Strength")]
        [DisplayProperty("Tensile Strength", "isTensile")]
        public bool isTensile
        {
            get { return _isTensile; }
            set
            {
                if (_isTensile != value)
                {
                    bool oldV = _isTensile;
                    _isTensile = value;
                    RaisePropertyChanged("isTensile", oldV, value);
                }
            }
        }

        [DisplayName("Tensile Strength")]
        [SearchableProperty()]
        [DisplayProperty("Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrength")]
        public double TensileStrength
        {
            get { return _tensileStrength; }
            set
            {
                if (_tensileStrength != value)
                {
                    double oldV = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", oldV, value);
                }
            }
        }
        #endregion Tension

        /// <summary>
        /// The statistics of the model's parameters, keyed by property name.
        /// </summary>
        public StatsDictionary GetStatsMap()
        {
            return _stats;
        }

        /// <summary>
        /// Without tension; the fields are set directly, so no change is raised.
        /// </summary>
        public virtual void restoreDefaults(Units units)
        {
            _isTensile = false;
            _tensileStrength = 0.0;
        }

        public virtual XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            xStrength.Item("isTensile", _isTensile);
            xStrength.Item("TensileStrength", _tensileStrength);
            return xStrength;
        }

        /// <summary>
        /// A missing item keeps the current value.
        /// </summary>
        public virtual void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            _isTensile = xStrength.Item("isTensile", _isTensile);
            _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
        }

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            TensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        /// <summary>
        /// Models whose parameters can come from the block model disable the block model option
        /// of a parameter the block model doesn't carry; the others have none.
        /// </summary>
        public virtual void UpdateBlockModelParametersDisabled()
        {
        }

        /// <summary>
        /// Why a parameter can't be taken from the block model: there is no block model, or the
        /// block model has no data of that type. Empty when it can.
        /// </summary>
        protected static string GetDisabledBlockModelTooltip(SlideProject project, DataTypeNameSet.DataTypeName dataType)
        {
            if (project?.TempBlockModelStrengthFunction?.BlockModelNew == null)
                return "No block model is defined";
            if (!project.IsBlockModelParameterEnabled(dataType, false))
                return "The block model has no " + dataType.Name + " data";
            return "";
        }

        /// <summary>
        /// A parameter that can read its value from the data type of the block model of the
        /// material's project; it starts without the block model flag set.
        /// </summary>
        protected DynamicProperty<double> CreateBlockModelProperty(string name, DataTypeNameSet.DataTypeName dataType)
        {
            // The lambdas read the project lazily, so the block model can be loaded or replaced
            // after the property is built. The null-conditionals make a missing block model give
            // null instead of throwing. They cast StagedProject to SlideProject on each call, so
            // they are only usable while the material belongs to a SlideProject.
            return new DynamicProperty<double> {
                    metaData =
                        new List<MetaData>
                        {
                            new DescriptionMeta() {name = name},
                            new BlockModelProviderMeta(() =>
                                (material.StagedProject as SlideProject).TempBlockModelStrengthFunction?.BlockModelNew
                                ?.TryGetDataType<double>(dataType)),
                            new BlockModelParamExistsMeta()
                            {
                                disabled = false,
                                blockModelParamExists = (bool disabled) =>
                                    (material.StagedProject as SlideProject).IsBlockModelParameterEnabled(dataType, disabled)
                            },
                            new UseBlockModelParamMeta() {useBlockModelParam = false}

                        }
                };
        }
    }
}
