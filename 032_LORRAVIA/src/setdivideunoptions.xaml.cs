/*
 * Lets the user pick a quality preset (Default, Low or High) for dividing and undividing all
 * geometry, kept in step with a GeomProcArgs settings object in both directions. Picking a preset
 * calls PSet.Configure. Editing any tracked setting afterwards re-derives the preset by matching
 * five values, falling back to Custom. The Custom entry appears in the dropdown only while it is
 * the current value. A lock flag stops change events raised by Configure itself from re-deriving
 * the quality part-way through the update.
 */
using CM2Util;
using static CM2Util.VolumeSkin;
using LORRAVIA;
using LORRAVIA.GenericViewModel;
using LORRAVIA.IO.CSV;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for setdivideunoptions.xaml
    /// </summary>
    [URLAttribute("geology\\geometry\\divide_un-divide_all_geometry.htm")]
    public partial class DivideAllOptions : ModelessGeometryWindow
    {
        /// <summary>
        /// True only while PSet.Configure runs, so SettingsPropertyChanged ignores the events it
        /// raises.
        /// </summary>
        private bool _lockQualityOptions = false;
        private PartitionSettings.Quality _divideAllQuality;
        private bool _isAdvancedOptionsExpanded = false;        

        public DivideAllOptions(PartitionSettings.Quality initial)
        {
            DataContext = this;

            DivideAllQualityOptions = new ObservableCollection<string>
            {
                EnumViewConverter.GetEnumDescription(PartitionSettings.Quality.Default),
                EnumViewConverter.GetEnumDescription(PartitionSettings.Quality.Low),
                EnumViewConverter.GetEnumDescription(PartitionSettings.Quality.High)
            };

            //Initialized
            DivideAllQuality = PartitionSettings.Quality.Default;
            // When initial is Default, the setter below changes nothing and PSet keeps the
            // settings it was built with here.
            PSet = new GeomProcArgs(DivideAllQuality, null, null, null, false);
            // Now that PSet exists, the requested quality is applied through the setter.
            DivideAllQuality = initial;

            //Attach to settings changed: custom string changed, not value
            PSet.PropertyChanged += SettingsPropertyChanged;
            // Attaching to the nested settings as well means a change in any of them reaches
            // SettingsPropertyChanged.
            PSet.RSet.PropertyChanged += SettingsPropertyChanged;
            PSet.TSet.PropertyChanged += SettingsPropertyChanged;
            PSet.ISet.PropertyChanged += SettingsPropertyChanged;
            

            InitializeComponent();
        }


        //Divide and Undivide All Settings Property
        public GeomProcArgs PSet { get; set; }

        //String representation of Custom enum property
        string CustomQualityString
        {
            get { return EnumViewConverter.GetEnumDescription(PartitionSettings.Quality.Custom); }
        }

        public ObservableCollection<string> DivideAllQualityOptions { get; set; }

        public PartitionSettings.Quality DivideAllQuality
        {
            get { return _divideAllQuality; }
            set
            {
                // An equal value skips everything, including Configure and the dropdown update.
                if (_divideAllQuality != value)
                {
                    _divideAllQuality = value;

                    _lockQualityOptions = true;
                    PSet.Configure(value);
                    _lockQualityOptions = false;

                    NotifyPropertyChanged("DivideAllQuality");

                    //Enum item value Custom
                    if (_divideAllQuality == PartitionSettings.Quality.Custom)
                    {
                        //If custom string not present, add
                        if (!DivideAllQualityOptions.Contains(CustomQualityString)) { DivideAllQualityOptions.Add(CustomQualityString); }
                    }
                    else
                    {
                        //If custom string present, remove
                        if (DivideAllQualityOptions.Contains(CustomQualityString)) { DivideAllQualityOptions.Remove(CustomQualityString); }
                    }

                }
            }
        }

        /// <summary>
        /// ShowMergeTolerance depends on this flag, so its notification is raised here too.
        /// </summary>
        public bool IsAdvancedOptionsExpanded
        {
            get { return _isAdvancedOptionsExpanded; }
            set
            {
                if (_isAdvancedOptionsExpanded != value)
                {
                    _isAdvancedOptionsExpanded = value;
                    NotifyPropertyChanged("IsAdvancedOptionsExpanded");
                    NotifyPropertyChanged("ShowMergeTolerance");
                }
            }
        }

        //Note: VisibilityVisibleIfTrue converter not working in this context
        public bool ShowMergeTolerance
        {
            // True only when the advanced section is expanded and the tolerance option is Custom.
            get { return IsAdvancedOptionsExpanded && PSet.ISet.ToleranceOption == IntersectSettings.ToleranceOptions.Custom; }
        }

        private void SettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            //Special case of expanding GUI
            if (args.PropertyName == "ToleranceOption") { NotifyPropertyChanged("ShowMergeTolerance"); }


            // Only these six property names re-derive the quality; while locked, only the
            // ToleranceOption refresh above still runs.
            if(_lockQualityOptions == false)
            {
                if(args.PropertyName == "DiscardUnresolved" ||
                    args.PropertyName == "Strict" ||
                    args.PropertyName == "FP" ||
                    args.PropertyName == "VolumeCollapseTolerance" ||
                    args.PropertyName == "ToleranceOption" ||
                    args.PropertyName == "Tol"
                    )
                {
                    // If the derived quality equals the current one, the setter does nothing.
                    // Otherwise the dropdown switches, for example to Custom after a hand edit.
                    DivideAllQuality = GetQualityDefaultFromSettings();
                }
            }
            
        }


        /// <summary>
        /// A false check returns without calling the base handler, so the window stays open.
        /// </summary>
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            
            //Check for adv. option input oor
            if (CheckValidityOfCurrentControls() == true)
            {                                
                base.okayButtonHandler(sender, args);
            }
        }

        /// <summary>
        /// Each preset requires all five values to match exactly, and all three need
        /// VolumeCollapseTolerance of exactly 1.0 with a Low tolerance option. For example,
        /// DiscardUnresolved true, Strict false and FP Low gives Low, while the same settings with
        /// FP High give Custom.
        /// </summary>
        private PartitionSettings.Quality GetQualityDefaultFromSettings()
        {
            //Fast
            if (PSet.ISet.DiscardUnresolved == false && 
                PSet.TSet.Strict == false && 
                PSet.RSet.FP == RemeshSettings.FeaturePreservation.Medium && 
                PSet.VolumeCollapseTolerance == 1.0 &&
                PSet.ISet.ToleranceOption == IntersectSettings.ToleranceOptions.Low)
            {
                return PartitionSettings.Quality.Default;
            }

            //Balanced
            if (PSet.ISet.DiscardUnresolved == true &&
                PSet.TSet.Strict == false &&
                PSet.RSet.FP == RemeshSettings.FeaturePreservation.Low &&
                PSet.VolumeCollapseTolerance == 1.0 &&
                PSet.ISet.ToleranceOption == IntersectSettings.ToleranceOptions.Low)
            {
                return PartitionSettings.Quality.Low;
            }

            //High
            if (PSet.ISet.DiscardUnresolved == false &&
                PSet.TSet.Strict == true &&
                PSet.RSet.FP == RemeshSettings.FeaturePreservation.High &&
                PSet.VolumeCollapseTolerance == 1.0 &&
                PSet.ISet.ToleranceOption == IntersectSettings.ToleranceOptions.Low)
            {
                return PartitionSettings.Quality.High;
            }

            //If it doesn't match the default settings, return as custom
            return PartitionSettings.Quality.Custom;
        }

    }    
}
