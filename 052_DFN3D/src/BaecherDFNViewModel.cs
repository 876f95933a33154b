/*
 * Exposes the parameters of a Baecher-type stochastic fracture set to a DevExpress property grid,
 * and keeps the underlying BaecherDFNModel, its sampled fractures and the visible grid rows in
 * step with each edit. Every editable property follows one setter path: drop the edit while the
 * parent reports work in progress or existing parameters are in error, write the value only when
 * it differs, resample the affected distribution if its parameters pass a check, rebuild the
 * geometry, then raise a change notification. Changing a frequency, distribution or orientation
 * type also swaps which rows the grid shows. It does this by removing and re-adding per-group item
 * lists in the inherited _PropertyGridItems collection. The string indexer builds the validation
 * text the grid shows and records which property produced it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Security;
using System.Windows.Markup;

using DevExpress.Xpf.PropertyGrid;

using LORRAVIA;
using DFN3DModel;

namespace DFN3D
{
    /// <summary>
    /// View model for one Baecher fracture set. The grid row list, the error helpers,
    /// UpdateGeometry and RaisePropertyChanged are used here without being declared, so they come
    /// from the base types.
    /// </summary>
    class BaecherDFNViewModel : StochasticDFNViewModel
    {
        #region Fields
        /// <summary>
        /// Typed reference to the same model passed to the base constructor. Every getter and
        /// setter in this class goes through it, so it must be assigned before any property is
        /// read.
        /// </summary>
        private BaecherDFNModel _BaecherDFN;

        /// <summary>
        /// Grid rows currently contributed by both length distributions. The list is rebuilt as one
        /// group whenever either length's distribution type changes.
        /// </summary>
        private List<PropertyGridItem> _DimensionItems = new List<PropertyGridItem>();
        /// <summary>
        /// Rows currently added for the dip distribution. The list is kept so that exactly those
        /// rows can be removed from the grid again when the dip type or the orientation mode
        /// changes.
        /// </summary>
        private List<PropertyGridItem> _DipItems = new List<PropertyGridItem>();
        /// <summary>
        /// Rows currently added for the dip-direction distribution. They are removed and re-added
        /// on the same triggers as the dip rows.
        /// </summary>
        private List<PropertyGridItem> _DipDirItems = new List<PropertyGridItem>();
        /// <summary>
        /// Rows currently added for the angle distribution. They are refreshed through the same
        /// base helper as the dip and dip-direction rows.
        /// </summary>
        private List<PropertyGridItem> _AngleItems = new List<PropertyGridItem>();

        /// <summary>
        /// Holds at most one row: the density or intensity parameter that matches the current
        /// frequency type.
        /// </summary>
        private List<PropertyGridItem> _FreqItems = new List<PropertyGridItem>();

        /// <summary>
        /// The four Fisher orientation rows. InitializePropertyGrid replaces this empty list, and
        /// the same instances are then removed from and re-added to the grid as the orientation
        /// mode switches.
        /// </summary>
        private List<PropertyGridItem> _FisherItems = new List<PropertyGridItem>();
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// The base constructor runs first, then the model is stored, then the grid rows are built.
        /// </summary>
        public BaecherDFNViewModel(DFNSetViewModel parent, BaecherDFNModel dfn)
            : base(parent, dfn)
        {
            // This must happen before InitializePropertyGrid, which reads FractureFreqType, the
            // distribution types and OrientationDistType through this field.
            _BaecherDFN = dfn;

            // Builds the initial row layout from the model's current types, so the grid opens
            // showing only the parameters those types use.
            InitializePropertyGrid();
        }
        #endregion

        #region Properties
        #region Category General Settings

        #region Property Model Type
        /// <summary>
        /// This is a read-only row: there is no setter, so the grid shows the model type but cannot
        /// change it.
        /// </summary>
        [System.ComponentModel.Category("General Settings")]
        [System.ComponentModel.DisplayName("Model Type")]
        public StochasticDFNType StochasticType
        {
            get { return _BaecherDFN.StochasticType; }
        }
        #endregion Property Model Type

        #endregion Category General Settings

        #region Category Geometry
        #region Property Shape
        [System.ComponentModel.Category("Geometry")]
        [System.ComponentModel.DisplayName("Shape")]
        public ShapeType Shape
        {
            get { return _BaecherDFN.Shape; }
            // This is the first instance of the setter pattern used by every editable property
            // below; each guard returns silently, so a refused edit leaves the model unchanged and
            // raises no notification.
            set
            {
                // While the parent view model reports work in progress, any edit is ignored rather
                // than queued.
                if (ParentVM.WorkInProgress()) return;
                // The edit is refused when HasErrorsInExistingParameters reports errors; the
                // property's own name is passed to that check.
                if (HasErrorsInExistingParameters("Shape")) return;
                // Comparing first means re-posting the same value triggers no regeneration and no
                // notification.
                if (_BaecherDFN.Shape != value)
                {
                    _BaecherDFN.Shape = value;
                    // A shape change needs no resampling: only the geometry is rebuilt from the
                    // existing samples.
                    UpdateGeometry();
                    RaisePropertyChanged("Shape", value);
                }
            }
        }
        #endregion Property Shape
        #endregion Category Geometry

        #region Category Fracture Frequency
        #region Property Frequency Type
        [System.ComponentModel.Category("Fracture Frequency")]
        [System.ComponentModel.DisplayName("Frequency Type")]
        public FractureFrequencyType FractureFreqType
        {
            get { return _BaecherDFN.FractureFreqType; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("FractureFreqType")) return;
                // Switching the frequency type only changes which parameter row is visible. No
                // resampling or geometry rebuild happens here.
                if (_BaecherDFN.FractureFreqType != value)
                {
                    _BaecherDFN.FractureFreqType = value;
                    // The rows are swapped before the notification, so the grid sees the new row
                    // set when it re-reads.
                    UpdateFrequencyPropertyItems();
                    RaisePropertyChanged("FractureFreqType", value);
                }
            }
        }
        #endregion Property Frequency Type

        #region Property P30 Fracture Density
        [System.ComponentModel.Category("Fracture Frequency")]
        [System.ComponentModel.DisplayName("Density (P30)")]
        public double P30FractureDensity
        {
            get { return _BaecherDFN.P30FractureDensity; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("P30FractureDensity")) return;
                if (_BaecherDFN.P30FractureDensity != value)
                {
                    // A negative value is still stored, so the indexer can read it back and report
                    // it. Resampling and geometry are skipped until a value of 0 or more is
                    // entered; for example, -0.5 is stored but no fractures are regenerated.
                    _BaecherDFN.P30FractureDensity = value;
                    if (value >= 0.0)
                    {
                        // Resampling runs before UpdateGeometry, so the rebuilt geometry uses the
                        // new samples.
                        _BaecherDFN.ResampleDistributions();
                        UpdateGeometry();
                    }
                    // The notification is raised even for a rejected negative value, so the grid
                    // re-reads the property and queries the indexer for its message.
                    RaisePropertyChanged("P30FractureDensity", value);
                }
            }
        }
        #endregion Property P30 Fracture Density

        #region Property P32 Fracture Intensity
        [System.ComponentModel.Category("Fracture Frequency")]
        [System.ComponentModel.DisplayName("Intensity (P32)")]
        public double P32FractureIntensity
        {
            get { return _BaecherDFN.P32FractureIntensity; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("P32FractureIntensity")) return;
                if (_BaecherDFN.P32FractureIntensity != value)
                {
                    // This mirrors the P30 setter: the value is always stored, and regeneration
                    // happens only when it is not negative.
                    _BaecherDFN.P32FractureIntensity = value;
                    if (value >= 0.0)
                    {
                        _BaecherDFN.ResampleDistributions();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("P32FractureIntensity", value);
                }
            }
        }
        #endregion Property P32 Fracture Intensity
        #endregion Category Fracture Frequency

        #region Category Length 1
        #region Property Type
        [System.ComponentModel.Category("Length 1")]
        [System.ComponentModel.DisplayName("L1 Distribution")]
        public UnivariateDistributionType Dimension1DistributionType
        {
            get { return _BaecherDFN.Dimension1_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension1DistributionType")) return;
                // The comparison is made on the current distribution's type, so selecting the
                // already active type does nothing.
                if (_BaecherDFN.Dimension1_DM.Distribution.Type != value)
                {
                    // The type is changed on the model holder, not on the distribution. The check
                    // below reads Distribution again afterwards, so it sees whatever state
                    // ChangeDistributionType leaves.
                    _BaecherDFN.Dimension1_DM.ChangeDistributionType(value);
                    // The base check decides whether the length parameters can be sampled. When it
                    // fails, the model keeps the new type but the old fractures stay in place.
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension1_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength1();
                        UpdateGeometry();
                    }
                    // The rows are refreshed whether or not the check passed, because a different
                    // type can need a different set of parameter rows.
                    UpdateDimensionPropertyItems();
                    RaisePropertyChanged("Dimension1DistributionType", value);
                }
            }
        }
        #endregion Property Type

        #region Property Mean
        [System.ComponentModel.Category("Length 1")]
        [System.ComponentModel.DisplayName("L1 Mean")]
        public double Dimension1Mean
        {
            get { return _BaecherDFN.Dimension1_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension1Mean")) return;
                if (_BaecherDFN.Dimension1_DM.Distribution.Mean != value)
                {
                    // The mean is updated in place on the current distribution. Only Length 1 is
                    // resampled, and only when the base check accepts the full parameter set.
                    _BaecherDFN.Dimension1_DM.Distribution.UpdateMean(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension1_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength1();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension1Mean", value);
                }
            }
        }
        #endregion Property Mean

        #region Property Std Dev
        [System.ComponentModel.Category("Length 1")]
        [System.ComponentModel.DisplayName("L1 Std. Dev.")]
        public double Dimension1StdDev
        {
            get { return _BaecherDFN.Dimension1_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension1StdDev")) return;
                if (_BaecherDFN.Dimension1_DM.Distribution.StdDev != value)
                {
                    // This follows the same path as the mean: store, check, then resample Length 1
                    // and rebuild geometry only if the parameters pass.
                    _BaecherDFN.Dimension1_DM.Distribution.UpdateStdDev(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension1_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength1();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension1StdDev", value);
                }
            }
        }
        #endregion Property Std Dev

        #region Property Relative Min
        [System.ComponentModel.Category("Length 1")]
        [System.ComponentModel.DisplayName("L1 Rel. Min")]
        public double Dimension1Min
        {
            get { return _BaecherDFN.Dimension1_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension1Min")) return;
                if (_BaecherDFN.Dimension1_DM.Distribution.RelMin != value)
                {
                    // The relative minimum is stored even if it ends up above the relative
                    // maximum. In that case the check is expected to fail and no resampling takes
                    // place.
                    _BaecherDFN.Dimension1_DM.Distribution.UpdateRelativeMin(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension1_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength1();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension1Min", value);
                    // A change is also raised for the paired maximum, so the grid re-reads that
                    // row as well and re-queries its error text, since a min/max pair is judged
                    // together.
                    RaisePropertyChanged("Dimension1Max", value);
                }
            }
        }
        #endregion Property Relative Min

        #region Property Relative Max
        [System.ComponentModel.Category("Length 1")]
        [System.ComponentModel.DisplayName("L1 Rel Max")]
        public double Dimension1Max
        {
            get { return _BaecherDFN.Dimension1_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension1Max")) return;
                if (_BaecherDFN.Dimension1_DM.Distribution.RelMax != value)
                {
                    // This mirrors the minimum setter, with the partner notification going to
                    // Dimension1Min.
                    _BaecherDFN.Dimension1_DM.Distribution.UpdateRelativeMax(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension1_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength1();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension1Max", value);
                    RaisePropertyChanged("Dimension1Min", value);
                }
            }
        }
        #endregion Property Relative Max
        #endregion Category Length 1

        #region Category Length 2
        #region Property Type
        [System.ComponentModel.Category("Length 2")]
        [System.ComponentModel.DisplayName("L2 Distribution")]
        public UnivariateDistributionType Dimension2DistributionType
        {
            get { return _BaecherDFN.Dimension2_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension2DistributionType")) return;
                // The Length 2 setters mirror Length 1 but call ResampleLength2, so the first
                // length's samples are left untouched.
                if (_BaecherDFN.Dimension2_DM.Distribution.Type != value)
                {
                    _BaecherDFN.Dimension2_DM.ChangeDistributionType(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension2_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength2();
                        UpdateGeometry();
                    }
                    // Both length groups' rows are rebuilt together, even though only the Length 2
                    // type changed.
                    UpdateDimensionPropertyItems();
                    RaisePropertyChanged("Dimension2DistributionType", value);
                }
            }
        }
        #endregion Property Type

        #region Property Mean
        [System.ComponentModel.Category("Length 2")]
        [System.ComponentModel.DisplayName("L2 Mean")]
        public double Dimension2Mean
        {
            get { return _BaecherDFN.Dimension2_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension2Mean")) return;
                if (_BaecherDFN.Dimension2_DM.Distribution.Mean != value)
                {
                    // Only Length 2 is resampled, and only when the updated parameters pass the
                    // base check.
                    _BaecherDFN.Dimension2_DM.Distribution.UpdateMean(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension2_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength2();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension2Mean", value);
                }
            }
        }
        #endregion Property Mean

        #region Property Std Dev
        [System.ComponentModel.Category("Length 2")]
        [System.ComponentModel.DisplayName("L2 Std. Dev.")]
        public double Dimension2StdDev
        {
            get { return _BaecherDFN.Dimension2_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension2StdDev")) return;
                if (_BaecherDFN.Dimension2_DM.Distribution.StdDev != value)
                {
                    _BaecherDFN.Dimension2_DM.Distribution.UpdateStdDev(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension2_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength2();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension2StdDev", value);
                }
            }
        }
        #endregion Property Std Dev

        #region Property Relative Min
        [System.ComponentModel.Category("Length 2")]
        [System.ComponentModel.DisplayName("L2 Rel. Min")]
        public double Dimension2Min
        {
            get { return _BaecherDFN.Dimension2_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension2Min")) return;
                if (_BaecherDFN.Dimension2_DM.Distribution.RelMin != value)
                {
                    // The paired notification to Dimension2Max keeps both bounds' rows refreshed
                    // after either one changes.
                    _BaecherDFN.Dimension2_DM.Distribution.UpdateRelativeMin(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension2_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength2();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension2Min", value);
                    RaisePropertyChanged("Dimension2Max", value);
                }
            }
        }
        #endregion Property Relative Min

        #region Property Relative Max
        [System.ComponentModel.Category("Length 2")]
        [System.ComponentModel.DisplayName("L2 Rel. Max")]
        public double Dimension2Max
        {
            get { return _BaecherDFN.Dimension2_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("Dimension2Max")) return;
                if (_BaecherDFN.Dimension2_DM.Distribution.RelMax != value)
                {
                    _BaecherDFN.Dimension2_DM.Distribution.UpdateRelativeMax(value);
                    if (IsLinearMeasurementDistributionParametersOK(_BaecherDFN.Dimension2_DM.Distribution))
                    {
                        _BaecherDFN.ResampleLength2();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("Dimension2Max", value);
                    RaisePropertyChanged("Dimension2Min", value);
                }
            }
        }
        #endregion Property Relative Max
        #endregion Category Length 2

        #region Category Orientation
        #region Property Orientation Distribution Type
        [System.ComponentModel.Category("Orientation")]
        [System.ComponentModel.DisplayName("Distribution Type")]
        public OrientationDistributionType OrientationDistType
        {
            get { return _BaecherDFN.OrientationDistType; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("OrientationDistType")) return;
                // The orientation mode decides whether the Fisher rows or the dip, dip-direction
                // and angle rows are shown.
                if (_BaecherDFN.OrientationDistType != value)
                {
                    _BaecherDFN.OrientationDistType = value;
                    // The rows are swapped before the geometry rebuild. No resampling is requested
                    // in this setter; the model is left to use the samples matching its new mode.
                    UpdateOrientationPropertyItems();
                    UpdateGeometry();
                    RaisePropertyChanged("OrientationDistType", value);
                }
            }
        }
        #endregion Property Orientation Distribution Type

        #region Property Mean Dip
        [System.ComponentModel.Category("Orientation")]
        [System.ComponentModel.DisplayName("Mean Dip")]
        public double MeanDip
        {
            get { return _BaecherDFN.MeanDip; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("MeanDip")) return;
                if (_BaecherDFN.MeanDip != value)
                {
                    // Unlike the distribution setters, no parameter check gates this resample. Any
                    // new mean dip immediately regenerates the Fisher orientations and the
                    // geometry.
                    _BaecherDFN.MeanDip = value;
                    _BaecherDFN.ResampleFisherDipDipDir();
                    UpdateGeometry();
                    RaisePropertyChanged("MeanDip", value);
                }
            }
        }
        #endregion Property Mean Dip

        #region Property Mean Dip Dir
        [System.ComponentModel.Category("Orientation")]
        [System.ComponentModel.DisplayName("Mean Dip Dir.")]
        public double MeanDipDir
        {
            get { return _BaecherDFN.MeanDipDir; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("MeanDipDir")) return;
                if (_BaecherDFN.MeanDipDir != value)
                {
                    // The same unconditional path as the mean dip: store, resample the Fisher dip
                    // and dip direction, then rebuild.
                    _BaecherDFN.MeanDipDir = value;
                    _BaecherDFN.ResampleFisherDipDipDir();
                    UpdateGeometry();
                    RaisePropertyChanged("MeanDipDir", value);
                }
            }
        }
        #endregion Property Mean Dip Dir

        #region Property Use Std. Dev
        [System.ComponentModel.Category("Orientation")]
        [System.ComponentModel.DisplayName("Use Std. Dev.")]
        public bool UseStdDev
        {
            get { return _BaecherDFN.UseStdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("UseStdDev")) return;
                if (_BaecherDFN.UseStdDev != value)
                {
                    // Toggling the flag changes only how the model treats its Fisher parameters.
                    // The orientations are then resampled so the geometry reflects the new
                    // interpretation.
                    _BaecherDFN.UseStdDev = value;
                    _BaecherDFN.ResampleFisherDipDipDir();
                    UpdateGeometry();
                    RaisePropertyChanged("UseStdDev", value);
                }
            }
        }
        #endregion Property Use Std. Dev

        #region Property Fisher K / Std. Dev
        [System.ComponentModel.Category("Orientation")]
        [System.ComponentModel.DisplayName("Fisher K/Std. Dev.")]
        public double FisherK
        {
            get { return _BaecherDFN.FisherK; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("FisherK")) return;
                if (_BaecherDFN.FisherK != value)
                {
                    // The value is labelled for both meanings in the grid, and the setter stores
                    // it as FisherK regardless of UseStdDev before resampling.
                    _BaecherDFN.FisherK = value;
                    _BaecherDFN.ResampleFisherDipDipDir();
                    UpdateGeometry();
                    RaisePropertyChanged("FisherK", value);
                }
            }
        }
        #endregion Property Fisher K / Std. Dev
        #endregion Category Orientation

        #region Category Inclination Dip
        #region Property Distribution Type
        [System.ComponentModel.Category("Inclination: Dip")]
        [System.ComponentModel.DisplayName("Dip Distribution")]
        public UnivariateDistributionType DipDistributionType
        {
            get { return _BaecherDFN.Dip_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipDistributionType")) return;
                if (_BaecherDFN.Dip_DM.Distribution.Type != value)
                {
                    _BaecherDFN.Dip_DM.ChangeDistributionType(value);
                    // The orientation groups use the local check below instead of the base
                    // linear-measurement check.
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Dip_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDip();
                        UpdateGeometry();
                    }
                    // After a type change the dip rows are refreshed through the base helper,
                    // regardless of whether resampling happened.
                    UpdateDipPropertyItems();
                    RaisePropertyChanged("DipDistributionType", value);
                }
            }
        }
        #endregion Property Distribution Type

        #region Property Mean
        [System.ComponentModel.Category("Inclination: Dip")]
        [System.ComponentModel.DisplayName("Dip Mean")]
        public double DipMean
        {
            get { return _BaecherDFN.Dip_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipMean")) return;
                if (_BaecherDFN.Dip_DM.Distribution.Mean != value)
                {
                    // Only the dip samples are regenerated, and only when the standard deviation
                    // is non-negative and the bounds are ordered.
                    _BaecherDFN.Dip_DM.Distribution.UpdateMean(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Dip_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDip();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipMean", value);
                }
            }
        }
        #endregion Property Mean

        #region Property Std Dev
        [System.ComponentModel.Category("Inclination: Dip")]
        [System.ComponentModel.DisplayName("Dip Std. Dev")]
        public double DipStdDev
        {
            get { return _BaecherDFN.Dip_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipStdDev")) return;
                if (_BaecherDFN.Dip_DM.Distribution.StdDev != value)
                {
                    _BaecherDFN.Dip_DM.Distribution.UpdateStdDev(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Dip_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDip();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipStdDev", value);
                }
            }
        }
        #endregion Property Std Dev

        #region Property Relative Min
        [System.ComponentModel.Category("Inclination: Dip")]
        [System.ComponentModel.DisplayName("Dip Rel. Min")]
        public double DipMin
        {
            get { return _BaecherDFN.Dip_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipMin")) return;
                if (_BaecherDFN.Dip_DM.Distribution.RelMin != value)
                {
                    // The minimum is stored first, so the check sees the new lower bound against
                    // the existing upper bound.
                    _BaecherDFN.Dip_DM.Distribution.UpdateRelativeMin(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Dip_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDip();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipMin", value);
                    // A change is also raised for DipMax, so the grid re-reads that row together
                    // with this one.
                    RaisePropertyChanged("DipMax", value);
                }
            }
        }
        #endregion Property Relative Min

        #region Property Relative Max
        [System.ComponentModel.Category("Inclination: Dip")]
        [System.ComponentModel.DisplayName("Dip Rel. Max")]
        public double DipMax
        {
            get { return _BaecherDFN.Dip_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipMax")) return;
                if (_BaecherDFN.Dip_DM.Distribution.RelMax != value)
                {
                    _BaecherDFN.Dip_DM.Distribution.UpdateRelativeMax(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Dip_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDip();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipMax", value);
                    RaisePropertyChanged("DipMin", value);
                }
            }
        }
        #endregion Property Relative Max
        #endregion Category Inclination Dip

        #region Category Inclination Dip Direction
        #region Property Distribution Type
        [System.ComponentModel.Category("Inclination: Dip Direction")]
        [System.ComponentModel.DisplayName("Dip Dir. Distribution")]
        public UnivariateDistributionType DipDirDistributionType
        {
            get { return _BaecherDFN.DipDir_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipDirDistributionType")) return;
                if (_BaecherDFN.DipDir_DM.Distribution.Type != value)
                {
                    // This follows the dip type setter but resamples dip direction and refreshes
                    // only the dip-direction rows.
                    _BaecherDFN.DipDir_DM.ChangeDistributionType(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.DipDir_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDipDirection();
                        UpdateGeometry();
                    }
                    UpdateDipDirPropertyItems();
                    RaisePropertyChanged("DipDirDistributionType", value);
                }
            }
        }
        #endregion Property Distribution Type

        #region Property Mean
        [System.ComponentModel.Category("Inclination: Dip Direction")]
        [System.ComponentModel.DisplayName("Dip Dir. Mean")]
        public double DipDirMean
        {
            get { return _BaecherDFN.DipDir_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipDirMean")) return;
                if (_BaecherDFN.DipDir_DM.Distribution.Mean != value)
                {
                    // Only the dip-direction samples are regenerated here, under the same
                    // orientation check.
                    _BaecherDFN.DipDir_DM.Distribution.UpdateMean(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.DipDir_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDipDirection();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipDirMean", value);
                }
            }
        }
        #endregion Property Mean

        #region Property Std Dev
        [System.ComponentModel.Category("Inclination: Dip Direction")]
        [System.ComponentModel.DisplayName("Dip Dir. Std. Dev.")]
        public double DipDirStdDev
        {
            get { return _BaecherDFN.DipDir_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipDirStdDev")) return;
                if (_BaecherDFN.DipDir_DM.Distribution.StdDev != value)
                {
                    _BaecherDFN.DipDir_DM.Distribution.UpdateStdDev(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.DipDir_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDipDirection();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipDirStdDev", value);
                }
            }
        }
        #endregion Property Std Dev

        #region Property Relative Min
        [System.ComponentModel.Category("Inclination: Dip Direction")]
        [System.ComponentModel.DisplayName("Dip Dir. Rel. Min")]
        public double DipDirMin
        {
            get { return _BaecherDFN.DipDir_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipDirMin")) return;
                if (_BaecherDFN.DipDir_DM.Distribution.RelMin != value)
                {
                    // As with the dip bounds, the new minimum is checked against the current
                    // maximum before resampling.
                    _BaecherDFN.DipDir_DM.Distribution.UpdateRelativeMin(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.DipDir_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDipDirection();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipDirMin", value);
                    RaisePropertyChanged("DipDirMax", value);
                }
            }
        }
        #endregion Property Relative Min

        #region Property Relative Max
        [System.ComponentModel.Category("Inclination: Dip Direction")]
        [System.ComponentModel.DisplayName("Dip Dir. Rel. Max")]
        public double DipDirMax
        {
            get { return _BaecherDFN.DipDir_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("DipDirMax")) return;
                if (_BaecherDFN.DipDir_DM.Distribution.RelMax != value)
                {
                    _BaecherDFN.DipDir_DM.Distribution.UpdateRelativeMax(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.DipDir_DM.Distribution))
                    {
                        _BaecherDFN.ResampleDipDirection();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("DipDirMax", value);
                    RaisePropertyChanged("DipDirMin", value);
                }
            }
        }
        #endregion Property Relative Max
        #endregion Category Inclination Dip Direction

        #region Category Inclination Angle
        #region Property Distribution Type
        [System.ComponentModel.Category("Inclination: Angle about normal")]
        [System.ComponentModel.DisplayName("Angle Distribution")]
        public UnivariateDistributionType AngleDistributionType
        {
            get { return _BaecherDFN.Angle_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("AngleDistributionType")) return;
                if (_BaecherDFN.Angle_DM.Distribution.Type != value)
                {
                    // This follows the dip type setter but targets the angle distribution and its
                    // rows.
                    _BaecherDFN.Angle_DM.ChangeDistributionType(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Angle_DM.Distribution))
                    {
                        _BaecherDFN.ResampleAngle();
                        UpdateGeometry();
                    }
                    UpdateAnglePropertyItems();
                    RaisePropertyChanged("AngleDistributionType", value);
                }
            }
        }
        #endregion Property Distribution Type

        #region Property Mean
        [System.ComponentModel.Category("Inclination: Angle about normal")]
        [System.ComponentModel.DisplayName("Angle Mean")]
        public double AngleMean
        {
            get { return _BaecherDFN.Angle_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("AngleMean")) return;
                if (_BaecherDFN.Angle_DM.Distribution.Mean != value)
                {
                    // Only the angle samples are regenerated, under the same orientation check
                    // used for dip and dip direction.
                    _BaecherDFN.Angle_DM.Distribution.UpdateMean(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Angle_DM.Distribution))
                    {
                        _BaecherDFN.ResampleAngle();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("AngleMean", value);
                }
            }
        }
        #endregion Property Mean

        #region Property Std Dev
        [System.ComponentModel.Category("Inclination: Angle about normal")]
        [System.ComponentModel.DisplayName("Angle Std. Dev.")]
        public double AngleStdDev
        {
            get { return _BaecherDFN.Angle_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("AngleStdDev")) return;
                if (_BaecherDFN.Angle_DM.Distribution.StdDev != value)
                {
                    _BaecherDFN.Angle_DM.Distribution.UpdateStdDev(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Angle_DM.Distribution))
                    {
                        _BaecherDFN.ResampleAngle();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("AngleStdDev", value);
                }
            }
        }
        #endregion Property Std Dev

        #region Property Relative Min
        [System.ComponentModel.Category("Inclination: Angle about normal")]
        [System.ComponentModel.DisplayName("Angle Rel. Min")]
        public double AngleMin
        {
            get { return _BaecherDFN.Angle_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("AngleMin")) return;
                if (_BaecherDFN.Angle_DM.Distribution.RelMin != value)
                {
                    // The partner AngleMax is notified below, so both bound rows refresh after the
                    // change.
                    _BaecherDFN.Angle_DM.Distribution.UpdateRelativeMin(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Angle_DM.Distribution))
                    {
                        _BaecherDFN.ResampleAngle();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("AngleMin", value);
                    RaisePropertyChanged("AngleMax", value);
                }
            }
        }
        #endregion Property Relative Min

        #region Property Relative Max
        [System.ComponentModel.Category("Inclination: Angle about normal")]
        [System.ComponentModel.DisplayName("Angle Rel. Max")]
        public double AngleMax
        {
            get { return _BaecherDFN.Angle_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;
                if (HasErrorsInExistingParameters("AngleMax")) return;
                if (_BaecherDFN.Angle_DM.Distribution.RelMax != value)
                {
                    _BaecherDFN.Angle_DM.Distribution.UpdateRelativeMax(value);
                    if (IsOrientationDistributionParametersOK(_BaecherDFN.Angle_DM.Distribution))
                    {
                        _BaecherDFN.ResampleAngle();
                        UpdateGeometry();
                    }
                    RaisePropertyChanged("AngleMax", value);
                    RaisePropertyChanged("AngleMin", value);
                }
            }
        }
        #endregion Property Relative Max
        #endregion Category Inclination Angle

        #endregion Properties

        #region Error Methods
        /// <summary>
        /// The grid queries this indexer with a property name to get its error text. The result
        /// concatenates every applicable message, each ending in a newline, and an empty string
        /// means no error.
        /// </summary>
        public override string this[string property]
        {
            get
            {
                string result = "";
                // This stays empty when no display name is found, and the checks then fall back to
                // their built-in labels.
                string displayName = "";
                // No property is looked up for "Error", so checks made under that name use the
                // fallback labels.
                if (property != "Error")
                {
                    System.Reflection.PropertyInfo propertyInfo = typeof(BaecherDFNViewModel).GetProperty(property);
                    // An unknown name gives a null PropertyInfo, which the null-conditional
                    // operators turn into an empty display name instead of an exception.
                    object[] attrs = propertyInfo?.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true);
                    System.ComponentModel.DisplayNameAttribute displayNameAttr = attrs?.FirstOrDefault() as System.ComponentModel.DisplayNameAttribute;
                    displayName = displayNameAttr != null ? displayNameAttr.DisplayName : String.Empty;
                }

                // Each check is gated by DFNViewModel.IsProperty against the parameter's name. For
                // example, querying "P30FractureDensity" with a value of -1 yields "Density (P30)
                // should be greater than or equal to 0." followed by a newline.
                if (DFNViewModel.IsProperty(property, "P30FractureDensity"))
                {
                    if (P30FractureDensity < 0.0) result += (String.IsNullOrEmpty(displayName) ? "Fracture Density" : displayName) + " should be greater than or equal to 0." + System.Environment.NewLine;
                }
                if (DFNViewModel.IsProperty(property, "P32FractureIntensity"))
                {
                    if (P32FractureIntensity < 0.0) result += (String.IsNullOrEmpty(displayName) ? "Fracture Intensity" : displayName) + " should be greater than or equal to 0." + System.Environment.NewLine;
                }
                // The prefix passed here identifies the group, and the current mean, standard
                // deviation and relative bounds are passed together. Either bound's row can
                // therefore be judged against the other.
                result += GetLinearMeasurementDistributionErrorMsg(property, displayName, "Dimension1", new UnivariateParameters(Dimension1Mean, Dimension1StdDev, Dimension1Min, Dimension1Max));
                result += GetLinearMeasurementDistributionErrorMsg(property, displayName, "Dimension2", new UnivariateParameters(Dimension2Mean, Dimension2StdDev, Dimension2Min, Dimension2Max));

                // The three orientation groups are checked with the general distribution helper,
                // each given its own prefix and current parameter values.
                result += GetDistributionErrorMsg(property, displayName, "Dip", new UnivariateParameters(DipMean, DipStdDev, DipMin, DipMax), true);
                result += GetDistributionErrorMsg(property, displayName, "DipDir", new UnivariateParameters(DipDirMean, DipDirStdDev, DipDirMin, DipDirMax), true);
                result += GetDistributionErrorMsg(property, displayName, "Angle", new UnivariateParameters(AngleMean, AngleStdDev, AngleMin, AngleMax), true);

                // The offending property is recorded only for a specific property name with a
                // non-empty message. A clean result does not reset the recorded property.
                if (!String.IsNullOrEmpty(result) && property != "Error") PropertyInError = property;
                return result;
            }
        }

        /// <summary>
        /// This returns true when the spread is non-negative and the minimum does not exceed the
        /// maximum. For example, StdDev 2, Min 5 and Max 3 gives false, and the caller then skips
        /// resampling. It reads Min and Max rather than RelMin and RelMax.
        /// </summary>
        private bool IsOrientationDistributionParametersOK(IUnivariateDistributionModel dm)
        {
            return (dm.StdDev >= 0.0 && dm.Min <= dm.Max);
        }
        #endregion Error Methods

        #region Misc Methods
        /// <summary>
        /// The current dimension rows are removed from the grid and the list is emptied before
        /// rebuilding, so rows from the previous types never remain alongside the new ones.
        /// </summary>
        private void UpdateDimensionPropertyItems()
        {
            _PropertyGridItems.RemoveRange(_DimensionItems);
            _DimensionItems.Clear();

            // The base helper adds rows into the list according to the current distribution type,
            // given the type row and parameter row names for each length.
            AddStochasticPropertyGridItems(_DimensionItems, Dimension1DistributionType, "Dimension1DistributionType", "Dimension1Mean", "Dimension1StdDev", "Dimension1Min", "Dimension1Max");
            AddStochasticPropertyGridItems(_DimensionItems, Dimension2DistributionType, "Dimension2DistributionType", "Dimension2Mean", "Dimension2StdDev", "Dimension2Min", "Dimension2Max");

            // The rebuilt group is added back to the grid in one call.
            _PropertyGridItems.AddRange(_DimensionItems);
        }

        private void UpdateDipPropertyItems()
        {
            // This delegates to the base helper, which manages both this list and the grid for the
            // dip group.
            UpdateStochasticPropertyGridItems(_DipItems, DipDistributionType, "DipDistributionType", "DipMean", "DipStdDev", "DipMin", "DipMax");
        }

        private void UpdateDipDirPropertyItems()
        {
            UpdateStochasticPropertyGridItems(_DipDirItems, DipDirDistributionType, "DipDirDistributionType", "DipDirMean", "DipDirStdDev", "DipDirMin", "DipDirMax");
        }

        private void UpdateAnglePropertyItems()
        {
            UpdateStochasticPropertyGridItems(_AngleItems, AngleDistributionType, "AngleDistributionType", "AngleMean", "AngleStdDev", "AngleMin", "AngleMax");
        }

        private void UpdateFrequencyPropertyItems()
        {
            _PropertyGridItems.RemoveRange(_FreqItems);
            _FreqItems.Clear();

            // Only the parameter for the current frequency type gets a row. Any other enum value
            // leaves the group empty, so no frequency parameter is shown.
            if (FractureFreqType == FractureFrequencyType.P30_FractureDensity) _FreqItems.Add(new PropertyGridItem { PropertyName = "P30FractureDensity" });
            else if (FractureFreqType == FractureFrequencyType.P32_FractureIntensity) _FreqItems.Add(new PropertyGridItem { PropertyName = "P32FractureIntensity" });

            _PropertyGridItems.AddRange(_FreqItems);
        }

        private void UpdateOrientationPropertyItems()
        {
            // In dip/dip-direction mode the Fisher rows are removed and the three distribution
            // groups are refreshed. Any mode other than the two handled here leaves the rows
            // unchanged.
            if (OrientationDistType == OrientationDistributionType.DIPDIPDIR)
            {
                _PropertyGridItems.RemoveRange(_FisherItems);
                UpdateDipPropertyItems();
                UpdateDipDirPropertyItems();
                UpdateAnglePropertyItems();
            }
            else if (OrientationDistType == OrientationDistributionType.FISHER)
            {
                // In Fisher mode the dip and dip-direction rows are removed. The Fisher rows are
                // then removed before being added, so they appear only once even if they were
                // already in the grid.
                _PropertyGridItems.RemoveRange(_DipItems);
                _PropertyGridItems.RemoveRange(_DipDirItems);
                _PropertyGridItems.RemoveRange(_FisherItems);
                _PropertyGridItems.AddRange(_FisherItems);
            }
        }

        private void InitializePropertyGrid()
        {
            // The fixed rows come first, followed by the frequency and dimension groups, then the
            // orientation selector and its dependent rows.
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "StochasticType" });
            // Enum-typed settings are registered through EnumProperty, while plain values use
            // PropertyName.
            _PropertyGridItems.Add(new PropertyGridItem { EnumProperty = "Shape" });
            _PropertyGridItems.Add(new PropertyGridItem { EnumProperty = "FractureFreqType" });

            // The dependent groups are built from the model's current types, which is why
            // _BaecherDFN must already be set.
            UpdateFrequencyPropertyItems();
            UpdateDimensionPropertyItems();

            _PropertyGridItems.Add(new PropertyGridItem { EnumProperty = "OrientationDistType" });

            // This replaces the field's initial empty list with the Fisher rows, so later removals
            // refer to these exact instances.
            _FisherItems = new List<PropertyGridItem>
                {
                    new PropertyGridItem { PropertyName = "MeanDip" },
                    new PropertyGridItem { PropertyName = "MeanDipDir" },
                    new PropertyGridItem { PropertyName = "UseStdDev" },
                    new PropertyGridItem { PropertyName = "FisherK" },
                };
            // The Fisher rows are added unconditionally. The following call removes them again if
            // the model starts in dip/dip-direction mode, and adds the dip, dip-direction and
            // angle rows instead.
            _PropertyGridItems.AddRange(_FisherItems);
            UpdateOrientationPropertyItems();
        }
        #endregion Misc Methods
    }
}
