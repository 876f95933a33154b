/*
 * Holds remesh settings and units for XAML binding, and reads two numeric inputs straight from
 * text boxes with clamping. AutoResolution maps the settings' boolean flag to an Auto or Custom
 * choice, and IsResolutionCustom follows it. Both are announced whenever RSet is assigned through
 * its property or AutoResolution actually changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;

namespace LORRAVIA
{
    public partial class RemeshOptions : UserControl, INotifyPropertyChanged
    {
        // variables for deciding if user sets delayed relative resolution value
        private bool _suppress_event;

        /// <summary>
        /// Registered without metadata. Bindings set the dependency property without calling the
        /// RSet setter, so only assignments made through RSet raise the derived notifications.
        /// </summary>
        public static readonly DependencyProperty SettingsDataProperty =
           DependencyProperty.Register("RSet", typeof(CM2Util.RemeshSettings),
           typeof(RemeshOptions), null);

        public static readonly DependencyProperty UnitDataProperty =
           DependencyProperty.Register("Unit", typeof(Units),
           typeof(RemeshOptions), null);


        public RemeshOptions()
        {
            this.InitializeComponent();
            this._suppress_event = false;
        }


        public double RelativeResolution
        {
            get
            {
                // TryParse overwrites rr with 0 on failure, so "abc" and "0.5" both give 1 while
                // "3" gives 3; parsing follows the current culture.
                double rr = 1;
                double.TryParse(this.RelativeResolutionTextBox.Text, out rr);
                return (rr < 1) ? 1 : rr;
            }
        }

        public string RelativeResolutionText
        {
            get { return this.RelativeResolutionTextBox.Text; }
        }

        public double PatchAngleTol
        {
            get
            {
                // Unparsable or negative text gives 0.
                double patch_angle_tol = 0;
                double.TryParse(this.PatchAngleToleranceTextBox.Text, out patch_angle_tol);
                return (patch_angle_tol < 0) ? 0 : patch_angle_tol;
            }
        }

        public string PatchAngleTolText
        {
            get { return this.PatchAngleToleranceTextBox.Text; }
        }



        public CM2Util.RemeshSettings GetRemeshSettings()
        {
            // Builds a new settings object from RSet instead of returning the bound instance.
            return new CM2Util.RemeshSettings(this.RSet);
        }

        public void Configure(CM2Util.RemeshSettings settings, Units units)
        {
            this.Configure(settings);
            this.Configure(units);
        }

        public void Configure(CM2Util.RemeshSettings settings)
        {
            // Nothing is assigned while _suppress_event is true, for null, or for the instance
            // already held.
            if (this._suppress_event || settings == null || settings == this.RSet) { return; }
            this.RSet = settings;
        }

        public void Configure(Units unit)
        {
            if (this._suppress_event || unit == null || unit == this.Unit) { return; }

            this.Unit = unit;
        }

        public CM2Util.RemeshSettings RSet
        {
            get { return this.GetValue(SettingsDataProperty) as CM2Util.RemeshSettings; }
            set { this.SetValue(SettingsDataProperty, value); NotifyPropertyChanged("AutoResolution"); NotifyPropertyChanged("IsResolutionCustom"); }
        }

        public Units Unit
        {
            get { return this.GetValue(UnitDataProperty) as Units; }
            set { this.SetValue(UnitDataProperty, value); NotifyPropertyChanged("Unit"); }
        }

        public CM2Util.RemeshSettings.Resolution AutoResolution
        {
            get
            {
                if (this.RSet != null)
                {
                    return this.RSet.AutoResolution ? CM2Util.RemeshSettings.Resolution.Auto : CM2Util.RemeshSettings.Resolution.Custom;
                }
                else { return CM2Util.RemeshSettings.Resolution.Auto; }
            }
            set 
            {
                var auto_res = (value == CM2Util.RemeshSettings.Resolution.Auto);
                // RSet must be non-null here. The flag is written into the bound settings object
                // itself, and both notifications fire only when the value actually changes.
                if (auto_res != this.RSet.AutoResolution)
                {
                    this.RSet.AutoResolution = auto_res;
                    NotifyPropertyChanged("AutoResolution");
                    NotifyPropertyChanged("IsResolutionCustom");
                }
            }
        }

        public bool IsResolutionCustom
        {
            get { return (this.AutoResolution == CM2Util.RemeshSettings.Resolution.Custom); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
