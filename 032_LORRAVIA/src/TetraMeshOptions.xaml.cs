/*
 * A user control that maps tetrahedral mesh settings to and from its input controls. Setting the
 * TSet dependency property fires a callback that pushes the settings into the controls through
 * Configure, and GetTetraSettings reads them back into a new TetraSettings. Each property getter
 * parses its control, falls back to a default on unparsable text and clamps to a range. The
 * setters clamp before writing and do nothing when the control is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CM2Util;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for TetraMeshOptions.xaml
    /// </summary>
    public partial class TetraMeshOptions : UserControl
    {
        /// <summary>
        /// Registered under the name "TSet"; the callback copies every new non-null value into the
        /// controls.
        /// </summary>
        public static readonly DependencyProperty SettingsDataProperty =
            DependencyProperty.Register("TSet", typeof(TetraSettings), typeof(TetraMeshOptions),
            new PropertyMetadata(new PropertyChangedCallback(OnSettingsDataChanged)));

        public bool TetraStrictConstraint
        {
            get
            {
                // An indeterminate (null) check state counts as false.
                return StrictConstraintCheckBox.IsChecked != null && (bool)StrictConstraintCheckBox.IsChecked;
            }
            set
            {
                StrictConstraintCheckBox.IsChecked = value;
            }
        }

        public int TetraSubdomainsForcing
        {
            get
            {
                // Combo index 0 maps to holes, 1 to solids and 2 to none; a missing combo or any
                // other index gives holes. The setter uses the value as the index unchanged.
                switch (SubdomainsForcingComboBox?.SelectedIndex)
                {
                    case 2:
                        return (int)TetraSettings.SubDomainForceConstr.none;
                    case 1:
                        return (int)TetraSettings.SubDomainForceConstr.solids;
                    case 0:
                    default:
                        return (int)TetraSettings.SubDomainForceConstr.holes;
                }
            }
            set
            {
                if (SubdomainsForcingComboBox != null)
                {
                    SubdomainsForcingComboBox.SelectedIndex = value;
                }
            }
        }

        public uint OptimLevel
        {
            get
            {
                uint uiLevel = 3;
                // Bad text gives 3, e.g. "abc" gives 3 and "25" gives 10. Negative text such as
                // "-1" fails to parse as uint and also gives 3.
                if (!uint.TryParse(OptimLevelTextBox.Text, out uiLevel)) { uiLevel = 3; }

                if (uiLevel < 0)
                {
                    return 0;
                }
                else if (uiLevel > 10)
                {
                    return 10;
                }
                else
                {
                    return uiLevel;
                }
            }
            set
            {
                if (OptimLevelTextBox != null)
                {
                    uint val = value < 0 ? 0 : (value > 10) ? 10 : value;
                    OptimLevelTextBox.Text = val.ToString();
                }
            }
        }

        public double MaxGradation
        {
            get
            {
                double dval = 0.5;
                // Parses with the current culture; e.g. "-2" gives 0.0 and unparsable text gives
                // 0.5. There is no upper bound.
                if (!Double.TryParse(MaxGradationTextBox.Text, out dval)) { dval = 0.5; }

                return dval < 0.0 ? 0.0 : dval;
            }
            set
            {
                if (MaxGradationTextBox != null)
                {
                    double val = value < 0.0 ? 0.0 : value;
                    MaxGradationTextBox.Text = val.ToString();
                }
            }
        }

        public double ShapeQualityWeight
        {
            get
            {
                double dval = 0.6;
                // Limited to 0 to 1, e.g. "1.5" gives 1.0 and bad text gives 0.6.
                if (!Double.TryParse(ShapeQualityWeightTextBox.Text, out dval)) { dval = 0.6; }

                if (dval < 0.0)
                {
                    return 0.0;
                }
                else if (dval > 1.0)
                {
                    return 1.0;
                }
                else
                {
                    return dval;
                }
            }
            set
            {
                if (ShapeQualityWeightTextBox != null)
                {
                    double val = value < 0.0 ? 0.0 : (value > 1.0) ? 1.0 : value;
                    ShapeQualityWeightTextBox.Text = val.ToString();
                }
            }
        }

        public TetraSettings GetTetraSettings()
        {
            // Builds the result from the property getters, so defaults and clamping apply to every
            // field.
            return new TetraSettings(null)
            {
                Strict = TetraStrictConstraint,
                SubDomainForcing = TetraSubdomainsForcing,
                OptimLevel = OptimLevel,
                MaxGradation = MaxGradation,
                ShapeQualityWeight = ShapeQualityWeight
            };
        }

        public void Configure(TetraSettings settings)
        {
            // A null argument leaves the controls unchanged.
            if (settings == null) { return; }
            TetraStrictConstraint = settings.Strict;
            TetraSubdomainsForcing = settings.SubDomainForcing;
            OptimLevel = settings.OptimLevel;
            MaxGradation = settings.MaxGradation;
            ShapeQualityWeight = settings.ShapeQualityWeight;
        }

        public TetraSettings TSet
        {
            get
            {
                // Returns null if the stored value is not a TetraSettings.
                return (GetValue(SettingsDataProperty)) as TetraSettings;
            }
            set
            {
                SetValue(SettingsDataProperty, value);
            }
        }

        public TetraMeshOptions()
        {
            InitializeComponent();
        }

        public static void OnSettingsDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // Only a non-null TetraSettings is applied, so setting TSet to null leaves the
            // controls showing their previous values.
            if ((d as TetraMeshOptions) is TetraMeshOptions tmops)
            { 
                if ((args.NewValue as TetraSettings) is TetraSettings tset)
                {
                    tmops.Configure(tset);
                }
            }
        }
    }
}
