/*
 * Exposes intersection settings and a unit to XAML through two dependency properties, and derives
 * from the settings the current tolerance option and whether it is custom. Setting a new settings
 * object, or changing the option, raises change notifications for both derived properties.
 * GetIntersectSettings returns a new object built from the bound settings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for IntersectOptions.xaml
    /// </summary>
    public partial class IntersectOptions : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The option and the custom flag read ISet, so both are raised when it is set, by the
        /// window's binding as well as by Configure.
        /// </summary>
        public static readonly DependencyProperty SettingsDataProperty =
           DependencyProperty.Register("ISet", typeof(CM2Util.IntersectSettings),
           typeof(IntersectOptions), new PropertyMetadata((d, e) =>
           {
               ((IntersectOptions)d).NotifyPropertyChanged("LocalToleranceOption");
               ((IntersectOptions)d).NotifyPropertyChanged("IsToleranceCustom");
           }));

        /// <summary>
        /// Registered without metadata, so setting Unit raises no change event by itself;
        /// Configure(Units) raises the "Unit" notification explicitly.
        /// </summary>
        public static readonly DependencyProperty UnitDataProperty =
           DependencyProperty.Register("Unit", typeof(Units),
           typeof(IntersectOptions), null);

        public IntersectOptions()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds a new settings object from ISet, so the caller does not receive the instance the
        /// control is bound to.
        /// </summary>
        public CM2Util.IntersectSettings GetIntersectSettings()
        {
            return new CM2Util.IntersectSettings(this.ISet);
        }

        public void Configure(CM2Util.IntersectSettings settings, Units unit)
        {
            this.Configure(settings);
            this.Configure(unit);
        }

        public void Configure(CM2Util.IntersectSettings settings)
        {
            // Null and the same instance are ignored; a new instance passes through ISet, whose
            // change callback already raises both derived properties.
            if (settings == null || settings == this.ISet) { return; }

            this.ISet = settings;
            NotifyPropertyChanged("IsToleranceCustom");
        }

        public void Configure(Units unit)
        {
            if (unit == null || unit == this.Unit) { return; }

            this.Unit = unit;
            NotifyPropertyChanged("Unit");
        }

        public CM2Util.IntersectSettings ISet
        {
            get { return this.GetValue(SettingsDataProperty) as CM2Util.IntersectSettings; }
            set { this.SetValue(SettingsDataProperty, value); }
        }

        public Units Unit
        {
            get { return this.GetValue(UnitDataProperty) as Units; }
            set { this.SetValue(UnitDataProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsToleranceCustom
        {
            get
            {
                if (this.ISet == null) { return false; }
                return this.ISet.ToleranceOption == CM2Util.IntersectSettings.ToleranceOptions.Custom;
            }
        }

        public CM2Util.IntersectSettings.ToleranceOptions LocalToleranceOption
        {
            get
            {
                // With no settings, the control reports High and not custom.
                if (this.ISet == null) { return CM2Util.IntersectSettings.ToleranceOptions.High; }
                return this.ISet.ToleranceOption;
            }
            set
            {
                // ISet must be non-null here. The option is written into the bound settings object
                // itself, so holders of that instance see the change, and notifications fire only
                // on a real change.
                if (this.ISet.ToleranceOption != value)
                {
                    this.ISet.ToleranceOption = value;
                    NotifyPropertyChanged("LocalToleranceOption");
                    NotifyPropertyChanged("IsToleranceCustom");
                }
            }
        }
    }
}
