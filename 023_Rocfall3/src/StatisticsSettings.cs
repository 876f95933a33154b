/*
 * Exposes the engine's sampling and seed options as editable project settings. Every property
 * reads and writes straight into the EngineConditionWrapper given to the constructor, and enums
 * are cast to and from its int fields. A change notification is raised only when the stored value
 * actually changes. buildTree picks which rows to show. fromXML, toXML and copy_settings move the
 * same four values, and fromXML and copy_settings write them back through the setters.
 */
using LORRAVIA;
using RF3Engine;

namespace Rocfall3
{
    /// <summary>
    /// Project settings for number and types of simulations
    /// </summary>
    public class StatisticsSettings : LORRAVIA.PropertyChangedRaiser, LORRAVIA.IXMLConvertible, IRFCProperty, ICopyableSettings
    {
        //////////////////////////////////////////////////////////////////////////
        //
        // Enums declaration

        public enum SamplingMethod
        {
            /// <summary>
            /// The setter stores each member's int value in the engine field. Reordering these
            /// members would change how stored values are read back.
            /// </summary>
            [DescriptionWithFileLabel("Monte-Carlo", "MonteCarlo")]
            MONTE_CARLO,
            [DescriptionWithFileLabel("Latin-Hypercube", "LatinHypercube")]
            LATIN_HYPERCUBE
        }

        public enum SeedMode
        {
            [DescriptionWithFileLabel("Random", "Random")]
            Random,
            [DescriptionWithFileLabel("Pseudo", "Pseudo")]
            Pseudo
        }

        public enum RandomNumberMethod
        {
            [DescriptionWithFileLabel("Default Seed", "DefaultSeed")]
            DEFAULT_SEED,
            [DescriptionWithFileLabel("Custom Seed", "CustomSeed")]
            CUSTOM_SEED
        }


        ////////////////////////////////////////////////////
        //
        // Constructor & RFC Implementations

        public StatisticsSettings(EngineConditionWrapper engineConditionsModel)
        {
            // This object keeps no copies of its own. Every value lives in the wrapper, so writes
            // here change the engine conditions directly.
            _engineConditionsModel = engineConditionsModel;
        }

        public virtual LORRAVIA.RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("sampling_method");
            tree.AddNodeToRoot("random_method");
            tree.AddNodeToRoot("use_custom_seed");
            // The custom seed row appears only while use_custom_seed is true.
            if (use_custom_seed) tree.AddNodeToRoot("custom_seed");

            return tree;
        }

        public void fromXML(XObjectElement xStatsSettings, XDocumentWithMetadata xDoc)
        {
            // A missing element leaves all four current values as they are.
            if (xStatsSettings == null)
                return;

            sampling_method = xStatsSettings.Item("sampling_method", sampling_method);
            random_method = xStatsSettings.Item("random_method", random_method);
            custom_seed = xStatsSettings.Item("custom_seed", custom_seed);
            use_custom_seed = xStatsSettings.Item("use_custom_seed", use_custom_seed);
        }

        public XObjectElement toXML(XObjectElement xStatsSettings, XDocumentWithMetadata xDoc)
        {
            xStatsSettings.Item("sampling_method", sampling_method);
            xStatsSettings.Item("random_method", random_method);
            xStatsSettings.Item("custom_seed", custom_seed);
            xStatsSettings.Item("use_custom_seed", use_custom_seed);

            return xStatsSettings;
        }
        public void copy_settings(object otherObj)
        {

            // Assigning through the properties means each value that differs raises its own
            // notification.
            StatisticsSettings other = otherObj as StatisticsSettings;
            sampling_method = other.sampling_method;
            random_method = other.random_method;
            custom_seed = other.custom_seed;
            use_custom_seed = other.use_custom_seed;
        }


        ////////////////////////////////////////
        //
        // Hooks into the FCEngine Project Object

        [DisplayProperty("Sampling Method", "sampling_method")]
        [ComboProperty(typeof(SamplingMethod))]
        public SamplingMethod sampling_method
        {
            get => (SamplingMethod)_engineConditionsModel.sample_method;
            set
            {
                // The enum is compared as an int against the engine field. Setting the value it
                // already holds does nothing and raises no event.
                if ((int)value != _engineConditionsModel.sample_method)
                {
                    _engineConditionsModel.sample_method = (int)value;
                    RaisePropertyChanged(nameof(sampling_method));
                }
            }
        }

        [DisplayProperty("Pseudo-random Numbers", "random_method")]
        [ComboProperty(typeof(SeedMode))]
        [ResettingProperty]
        public SeedMode random_method
        {
            get => (SeedMode)_engineConditionsModel.seed_mode;
            set
            {
                if ((int)value != _engineConditionsModel.seed_mode)
                {
                    _engineConditionsModel.seed_mode = (int)value;
                    RaisePropertyChanged(nameof(random_method));
                }
            }
        }

        [DisplayProperty("Use Custom Seed", "use_custom_seed")]
        [ResettingProperty]
        public bool use_custom_seed
        {
            get => _engineConditionsModel.b_use_specific_seed;
            set
            {
                if (value != _engineConditionsModel.b_use_specific_seed)
                {
                    _engineConditionsModel.b_use_specific_seed = value;
                    RaisePropertyChanged(nameof(use_custom_seed));
                }
            }
        }

        [DisplayProperty("Custom Seed", "custom_seed")]
        public int custom_seed
        {
            // The seed is kept as is in specific_seed. The setter does no range check, so any int
            // is accepted.
            get => _engineConditionsModel.specific_seed;
            set
            {
                if (value != _engineConditionsModel.specific_seed)
                {
                    _engineConditionsModel.specific_seed = value;
                    RaisePropertyChanged(nameof(custom_seed));
                }
            }
        }

        ////////////////////////////////////////////////
        //
        // Internal reference to the FCEngine Project Object

        private readonly EngineConditionWrapper _engineConditionsModel;
    }
}
