/*
 * Binds the parameters of a parallel fracture set to a property grid and keeps the wrapped
 * ParallelDFNModel, its sampled values and the drawn geometry in step with each edit. Every setter
 * follows one sequence: return while the parent view model reports work in progress, return when
 * HasErrorsInExistingParameters objects, return when the value is unchanged, then write the model,
 * resample and redraw only if the new parameters pass their range check, and finally raise the
 * change notification. The string indexer builds the validation messages the grid shows for each
 * property. Grid rows are kept in groups, each remembered in its own list, so toggling a flag
 * removes and rebuilds only the rows of the groups that depend on it.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DFN3DModel;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace DFN3D
{
    /// <summary>
    /// View model for one parallel fracture set. It adds length, spacing, persistence, orientation
    /// and initial-location parameters to what StochasticDFNViewModel supplies, and maintains which
    /// of them appear as property grid rows.
    /// </summary>
    internal class ParallelDFNViewModel : StochasticDFNViewModel
    {
        /// <summary>
        /// Typed reference to the same model passed to the base constructor, so the setters can
        /// reach the parallel-set members directly.
        /// </summary>
        ParallelDFNModel _PllModel;

        /// <summary>
        /// Rows currently contributed by each group. Each list is removed from _PropertyGridItems
        /// and refilled by its Update*PropertyItems method, so a list must always hold exactly the
        /// rows of that group now in the grid; otherwise the next rebuild would leave stale rows
        /// behind.
        /// </summary>
        private List<PropertyGridItem> _DimensionItems = new List<PropertyGridItem>();
        private List<PropertyGridItem> _OrientationItems = new List<PropertyGridItem>();
        private List<PropertyGridItem> _SpacingItems = new List<PropertyGridItem>();
        private List<PropertyGridItem> _Persistence1Items = new List<PropertyGridItem>();
        private List<PropertyGridItem> _Persistence2Items = new List<PropertyGridItem>();
        private List<PropertyGridItem> _InitialLocationItems = new List<PropertyGridItem>();

        /// <summary>
        /// Closed range [0, 1] for persistence values. It is passed to the in-limits min and max
        /// helpers and to the persistence distribution error checks, so both the relative bounds
        /// and the messages stay within this interval.
        /// </summary>
        private DoubleInterval _PersistenceLimit = new DoubleInterval(0, 1);

        /// <summary>
        /// Sets up the typed model reference, then builds the initial grid rows from the model's
        /// current flags.
        /// </summary>
        public ParallelDFNViewModel(DFNSetViewModel parent, ParallelDFNModel dfn) : base(parent, dfn)
        {
            // Must be assigned before InitializePropertyGrid runs, because every
            // Update*PropertyItems method reads flags such as IsInfinitePlane through _PllModel.
            _PllModel = dfn;

            // Creates the grid rows once; later changes rebuild only the affected groups.
            InitializePropertyGrid();
        }

        #region Bound properties - Property Grid                    
        #region Stochastic Type
        /// <summary>
        /// Read-only row showing the description of the model's stochastic type; with no setter the
        /// grid cannot change it.
        /// </summary>
        [Category("General Settings")]
        [DisplayName("Model Type")]
        public string StochasticType
        {
            get { return _PllModel.StochasticType.GetDescription(); }
        }
        #endregion

        #region Dimensions
        /// <summary>
        /// Shape of each fracture. The setter redraws without resampling or a range check, because
        /// the shape enum needs no numeric validation.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("Shape")]
        public ShapeType Shape
        {
            get { return _PllModel.Shape; }
            set
            {
                // Edits are ignored while the parent reports work in progress, so the model is not
                // changed under a running operation.
                if (ParentVM.WorkInProgress()) return;

                // Any error reported for the existing parameters blocks this edit entirely; the
                // value is neither stored nor notified.
                if (HasErrorsInExistingParameters("Shape")) return;

                // The equality check avoids a redraw and a notification when the grid writes back
                // the same value.
                if (_PllModel.Shape != value)
                {
                    _PllModel.Shape = value;
                    UpdateGeometry();
                    RaisePropertyChanged("Shape", value);
                }
            }
        }
        
        /// <summary>
        /// Switches between bounded fractures and an infinite plane. Length, orientation and both
        /// persistence groups hide themselves when the plane is infinite, so all four are rebuilt
        /// here.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("Is Infinite Plane")]
        public bool IsInfinitePlane
        {
            get { return _PllModel.IsInfinitePlane; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("IsInfinitePlane")) return;

                if (_PllModel.IsInfinitePlane != value)
                {
                    // The flag is stored before the rebuilds, because each Update*PropertyItems
                    // method reads IsInfinitePlane to decide whether to add its rows.
                    _PllModel.IsInfinitePlane = value;
                    UpdateGeometry();
                    // Spacing and initial-location groups are not rebuilt because their contents
                    // do not depend on IsInfinitePlane.
                    UpdateDimensionPropertyItems();
                    UpdateOrientationPropertyItems();
                    UpdatePersistence1PropertyItems();
                    UpdatePersistence2PropertyItems();

                    RaisePropertyChanged("IsInfinitePlane", value);
                }
            }
        }

        /// <summary>
        /// Chooses between fixed lengths and sampled lengths. The Length rows switch between two
        /// plain values and two distribution blocks.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("Is Length Stochastic")]
        public bool IsDimensionStochastic
        {
            get { return _PllModel.IsDimensionStochastic; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("IsDimensionStochastic")) return;

                if (_PllModel.IsDimensionStochastic != value)
                {
                    _PllModel.IsDimensionStochastic = value;
                    // Calls RefreshGeometry, not UpdateGeometry, and does not resample; the stored
                    // lengths are left as they are.
                    RefreshGeometry();
                    // Rebuilds the Length rows so the fixed or distribution fields match the new
                    // flag.
                    UpdateDimensionPropertyItems();
                    RaisePropertyChanged("IsDimensionStochastic", value);
                }
            }
        }

        /// <summary>
        /// Fixed first length, used when lengths are not stochastic. An invalid value is still
        /// stored so the indexer can report it, but the geometry is only redrawn when it passes
        /// IsLinearMeasuremenOK, whose indexer message requires a value &gt; 0.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("Length 1")]
        public double Dimension1
        {
            get { return _PllModel.Dimension1; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension1")) return;

                if (_PllModel.Dimension1 != value)
                {
                    _PllModel.Dimension1 = value;

                    if (IsLinearMeasuremenOK(_PllModel.Dimension1))
                        UpdateGeometry();

                    RaisePropertyChanged("Dimension1", value);
                }
            }
        }

        /// <summary>
        /// Fixed second length; same store-then-validate pattern as Length 1, with the redraw
        /// skipped while the value fails the check.
        /// </summary>
        [Category("Geometry")]
        [DisplayName("Length 2")]
        public double Dimension2
        {
            get { return _PllModel.Dimension2; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension2")) return;

                if (_PllModel.Dimension2 != value)
                {
                    _PllModel.Dimension2 = value;

                    if (IsLinearMeasuremenOK(_PllModel.Dimension2))
                        UpdateGeometry();

                    RaisePropertyChanged("Dimension2", value);
                }
            }
        }

        /// <summary>
        /// Distribution family for the first length. The new type is applied through
        /// ChangeDistributionType on the distribution model.
        /// </summary>
        [Category("Length 1")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType Dimension1DistributionType
        {
            get { return _PllModel.Dimension1_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension1DistributionType")) return;

                if (_PllModel.Dimension1_DM.Distribution.Type != value)
                {
                    _PllModel.Dimension1_DM.ChangeDistributionType(value);

                    // Resampling and redrawing only happen if the mean, deviation and bounds of
                    // the new distribution pass the linear-measurement check; otherwise the old
                    // samples and geometry stay.
                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    // Rows are rebuilt even when validation failed, because
                    // AddStochasticPropertyGridItems receives the distribution type and the rows
                    // it adds can differ by type.
                    UpdateDimensionPropertyItems();
                    RaisePropertyChanged("Dimension1DistributionType", value);
                }
            }
        }

        /// <summary>
        /// Mean of the first-length distribution. A positive mean also recomputes the relative
        /// minimum before resampling.
        /// </summary>
        [Category("Length 1")]
        [DisplayName("Mean")]
        public double Dimension1Mean
        {
            get { return _PllModel.Dimension1_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension1Mean")) return;

                if (_PllModel.Dimension1_DM.Distribution.Mean != value)
                {
                    _PllModel.Dimension1_DM.Distribution.UpdateMean(value);

                    // A mean of zero or below skips the bound adjustment, leaving the relative
                    // minimum as it was; the indexer reports the invalid mean.
                    if (value > 0)
                    {
                        // Dimension1Min still returns the previous relative minimum here, so the
                        // helper combines the old bound with the new mean. The result is written
                        // straight to the distribution model, bypassing the Dimension1Min setter,
                        // so only one resample happens below.
                        double min = UnivariateParameters.GetRelMinTruncated(Dimension1Min, value);
                        _PllModel.Dimension1_DM.Distribution.UpdateRelativeMin(min);
                        // Notifies the grid of the adjusted bound, since it was changed without
                        // going through its own setter.
                        RaisePropertyChanged("Dimension1Min", min);
                    }

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension1Mean", value);
                }
            }
        }

        /// <summary>
        /// Standard deviation of the first-length distribution. A positive value resets both
        /// relative bounds to three standard deviations before resampling.
        /// </summary>
        [Category("Length 1")]
        [DisplayName("Std. Dev.")]
        public double Dimension1StdDev
        {
            get { return _PllModel.Dimension1_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension1StdDev")) return;

                if (_PllModel.Dimension1_DM.Distribution.StdDev != value)
                {
                    _PllModel.Dimension1_DM.Distribution.UpdateStdDev(value);

                    if (value > 0)
                    {
                        // Three standard deviations is passed as the candidate bound; for a
                        // standard deviation of 2 the helper receives 6 together with the current
                        // mean.
                        double min = UnivariateParameters.GetRelMinTruncated(3 * value, Dimension1Mean);
                        _PllModel.Dimension1_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("Dimension1Min", min);
                        // The maximum helper receives only three standard deviations, without the
                        // mean, unlike the minimum helper above.
                        double max = UnivariateParameters.GetRelMaxTruncated(3 * value);
                        _PllModel.Dimension1_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("Dimension1Max", max);
                    }

                    // The check runs after the bounds were reset, so it validates the deviation
                    // and the new bounds together.
                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension1StdDev", value);
                }
            }
        }

        /// <summary>
        /// Relative lower bound of the first-length distribution; the value is stored first and the
        /// sample is redrawn only if the whole parameter set passes the check.
        /// </summary>
        [Category("Length 1")]
        [DisplayName("Rel. Min")]
        public double Dimension1Min
        {
            get { return _PllModel.Dimension1_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension1Min")) return;

                if (_PllModel.Dimension1_DM.Distribution.RelMin != value)
                {
                    _PllModel.Dimension1_DM.Distribution.UpdateRelativeMin(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension1Min", value);
                }
            }
        }

        /// <summary>
        /// Relative upper bound of the first-length distribution, handled like the lower bound.
        /// </summary>
        [Category("Length 1")]
        [DisplayName("Rel. Max")]
        public double Dimension1Max
        {
            get { return _PllModel.Dimension1_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension1Max")) return;

                if (_PllModel.Dimension1_DM.Distribution.RelMax != value)
                {
                    _PllModel.Dimension1_DM.Distribution.UpdateRelativeMax(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension1Max", value);
                }
            }
        }

        /// <summary>
        /// Distribution family for the second length; mirrors Length 1 but resamples through
        /// ResampleLength2.
        /// </summary>
        [Category("Length 2")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType Dimension2DistributionType
        {
            get { return _PllModel.Dimension2_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension2DistributionType")) return;

                if (_PllModel.Dimension2_DM.Distribution.Type != value)
                {
                    _PllModel.Dimension2_DM.ChangeDistributionType(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    // Rebuilds the Length rows regardless of validation, since the
                    // distribution-specific rows depend on the chosen type.
                    UpdateDimensionPropertyItems();
                    RaisePropertyChanged("Dimension2DistributionType", value);
                }
            }
        }

        /// <summary>
        /// Mean of the second-length distribution; a positive mean recomputes the relative minimum
        /// from the current bound and the new mean before resampling.
        /// </summary>
        [Category("Length 2")]
        [DisplayName("Mean")]
        public double Dimension2Mean
        {
            get { return _PllModel.Dimension2_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension2Mean")) return;

                if (_PllModel.Dimension2_DM.Distribution.Mean != value)
                {
                    _PllModel.Dimension2_DM.Distribution.UpdateMean(value);

                    if (value > 0)
                    {
                        // Dimension2Min still holds the old bound at this point; the adjusted
                        // value is written directly so the Dimension2Min setter and its resample
                        // are not triggered.
                        double min = UnivariateParameters.GetRelMinTruncated(Dimension2Min, value);
                        _PllModel.Dimension2_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("Dimension2Min", min);
                    }

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension2Mean", value);
                }
            }
        }

        /// <summary>
        /// Standard deviation of the second-length distribution; a positive value resets both
        /// relative bounds from three standard deviations.
        /// </summary>
        [Category("Length 2")]
        [DisplayName("Std. Dev.")]
        public double Dimension2StdDev
        {
            get { return _PllModel.Dimension2_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension2StdDev")) return;

                if (_PllModel.Dimension2_DM.Distribution.StdDev != value)
                {
                    _PllModel.Dimension2_DM.Distribution.UpdateStdDev(value);

                    if (value > 0)
                    {
                        // For a deviation of 1.5 the minimum helper receives 4.5 and the current
                        // mean, and the maximum helper below receives 4.5 alone.
                        double min = UnivariateParameters.GetRelMinTruncated(3 * value, Dimension2Mean);
                        _PllModel.Dimension2_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("Dimension2Min", min);
                        double max = UnivariateParameters.GetRelMaxTruncated(3 * value);
                        _PllModel.Dimension2_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("Dimension2Max", max);
                    }

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension2StdDev", value);
                }
            }
        }

        /// <summary>
        /// Relative lower bound of the second-length distribution; stored, then resampled and
        /// redrawn only if the distribution passes the check.
        /// </summary>
        [Category("Length 2")]
        [DisplayName("Rel Min")]
        public double Dimension2Min
        {
            get { return _PllModel.Dimension2_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension2Min")) return;

                if (_PllModel.Dimension2_DM.Distribution.RelMin != value)
                {
                    _PllModel.Dimension2_DM.Distribution.UpdateRelativeMin(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension2Min", value);
                }
            }
        }

        /// <summary>
        /// Relative upper bound of the second-length distribution, handled like the lower bound.
        /// </summary>
        [Category("Length 2")]
        [DisplayName("Rel. Max")]
        public double Dimension2Max
        {
            get { return _PllModel.Dimension2_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Dimension2Max")) return;

                if (_PllModel.Dimension2_DM.Distribution.RelMax != value)
                {
                    _PllModel.Dimension2_DM.Distribution.UpdateRelativeMax(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Dimension2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Dimension2Max", value);
                }
            }
        }
        #endregion

        #region Spacing parameters
        /// <summary>
        /// Chooses between a fixed spacing and sampled spacing. Initial-location rows exist only
        /// for fixed spacing, so that group is rebuilt along with the spacing rows.
        /// </summary>
        [Category("Spacing")]
        [DisplayName("Is Spacing Stochastic")]
        public bool IsSpacingStochastic
        {
            get { return _PllModel.IsSpacingStochastic; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("IsSpacingStochastic")) return;

                if (_PllModel.IsSpacingStochastic != value)
                {
                    _PllModel.IsSpacingStochastic = value;

                    // Resampling here is gated on HasError rather than on a specific range check,
                    // so a current validation error keeps the old spacing samples and geometry.
                    if (!HasError)
                    {
                        _PllModel.ResampleSpacing();
                        UpdateGeometry();
                    }

                    UpdateSpacingPropertyItems();
                    // Called after the flag is stored, because UpdateInitialLocationPropertyItems
                    // reads IsSpacingStochastic to decide whether to show its rows.
                    UpdateInitialLocationPropertyItems();
                    RaisePropertyChanged("IsSpacingStochastic", value);
                }
            }
        }

        /// <summary>
        /// Fixed spacing between parallel fractures. An invalid value is stored so the indexer can
        /// report it, and the spacing is resampled and redrawn only when it passes
        /// IsLinearMeasuremenOK.
        /// </summary>
        [Category("Spacing")]
        [DisplayName("Spacing")]
        public double Spacing
        {
            get { return _PllModel.Spacing; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Spacing")) return;

                if (_PllModel.Spacing != value)
                {
                    _PllModel.Spacing = value;

                    if (IsLinearMeasuremenOK(_PllModel.Spacing))
                    {
                        _PllModel.ResampleSpacing();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Spacing", value);
                }
            }
        }

        /// <summary>
        /// Distribution family for spacing. Unlike the length type setters, resampling here needs
        /// both a valid distribution and no current error.
        /// </summary>
        [Category("Spacing")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType SpacingDistributionType
        {
            get { return _PllModel.Spacing_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("SpacingDistributionType")) return;

                if (_PllModel.Spacing_DM.Distribution.Type != value)
                {
                    _PllModel.Spacing_DM.ChangeDistributionType(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Spacing_DM.Distribution) && !HasError)
                    {
                        _PllModel.ResampleSpacing();
                        UpdateGeometry();
                    }

                    // Rebuilt even when no resample happened, so the rows match the new type.
                    UpdateSpacingPropertyItems();
                    RaisePropertyChanged("SpacingDistributionType", value);
                }
            }
        }

        /// <summary>
        /// Mean of the spacing distribution; a positive mean recomputes the relative minimum from
        /// the old bound and the new mean, writing it directly so only one resample follows.
        /// </summary>
        [Category("Spacing")]
        [DisplayName("Mean")]
        public double SpacingMean
        {
            get { return _PllModel.Spacing_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("SpacingMean")) return;

                if (_PllModel.Spacing_DM.Distribution.Mean != value)
                {
                    _PllModel.Spacing_DM.Distribution.UpdateMean(value);

                    if (value > 0)
                    {
                        double min = UnivariateParameters.GetRelMinTruncated(SpacingMin, value);
                        _PllModel.Spacing_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("SpacingMin", min);
                    }

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Spacing_DM.Distribution))
                    {
                        _PllModel.ResampleSpacing();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("SpacingMean", value);
                }
            }
        }

        /// <summary>
        /// Standard deviation of the spacing distribution; a positive value resets both relative
        /// bounds from three standard deviations before the check and resample.
        /// </summary>
        [Category("Spacing")]
        [DisplayName("Std. Dev.")]
        public double SpacingStdDev
        {
            get { return _PllModel.Spacing_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("SpacingStdDev")) return;

                if (_PllModel.Spacing_DM.Distribution.StdDev != value)
                {

                    _PllModel.Spacing_DM.Distribution.UpdateStdDev(value);

                    if (value > 0)
                    {
                        // With a deviation of 0.5 the minimum helper receives 1.5 plus the current
                        // mean, and the maximum helper below receives 1.5 alone.
                        double min = UnivariateParameters.GetRelMinTruncated(3 * value, SpacingMean);
                        _PllModel.Spacing_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("SpacingMin", min);
                        double max = UnivariateParameters.GetRelMaxTruncated(3 * value);
                        _PllModel.Spacing_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("SpacingMax", max);
                    }

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Spacing_DM.Distribution))
                    {
                        _PllModel.ResampleSpacing();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("SpacingStdDev", value);
                }
            }
        }

        /// <summary>
        /// Relative lower bound of the spacing distribution; stored, then resampled and redrawn
        /// only when the whole distribution passes the check.
        /// </summary>
        [Category("Spacing")]
        [DisplayName("Rel. Min")]
        public double SpacingMin
        {
            get { return _PllModel.Spacing_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("SpacingMin")) return;


                if (_PllModel.Spacing_DM.Distribution.RelMin != value)
                {
                    _PllModel.Spacing_DM.Distribution.UpdateRelativeMin(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Spacing_DM.Distribution))
                    {
                        _PllModel.ResampleSpacing();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("SpacingMin", value);
                }
            }
        }

        /// <summary>
        /// Relative upper bound of the spacing distribution, handled like the lower bound.
        /// </summary>
        [Category("Spacing")]
        [DisplayName("Rel. Max")]
        public double SpacingMax
        {
            get { return _PllModel.Spacing_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("SpacingMax")) return;


                if (_PllModel.Spacing_DM.Distribution.RelMax != value)
                {
                    _PllModel.Spacing_DM.Distribution.UpdateRelativeMax(value);

                    if (IsLinearMeasurementDistributionParametersOK(_PllModel.Spacing_DM.Distribution))
                    {
                        _PllModel.ResampleSpacing();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("SpacingMax", value);
                }
            }
        }
        #endregion

        #region Persistence 1
        /// <summary>
        /// Chooses between a fixed and a sampled first persistence. The setter redraws without
        /// resampling, then rebuilds the Persistence 1 rows.
        /// </summary>
        [Category("Persistence 1")]
        [DisplayName("Is Persistence 1 Stochastic")]
        public bool IsPersistence1Stochastic
        {
            get { return _PllModel.IsPersistence1Stochastic; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("IsPersistence1Stochastic")) return;

                if (_PllModel.IsPersistence1Stochastic != value)
                {
                    _PllModel.IsPersistence1Stochastic = value;
                    UpdateGeometry();
                    UpdatePersistence1PropertyItems();
                    RaisePropertyChanged("IsPersistence1Stochastic", value);
                }
            }
        }

        /// <summary>
        /// Fixed first persistence. An out-of-range value is stored for the indexer to report, and
        /// the redraw happens only when IsPersistenceOK accepts it, that is 0 ≤ p ≤ 1.
        /// </summary>
        [Category("Persistence 1")]
        [DisplayName("Persistence 1")]
        public double Persistence1
        {
            get { return _PllModel.Persistence1; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence1")) return;

                if (_PllModel.Persistence1 != value)
                {
                    _PllModel.Persistence1 = value;

                    if (IsPersistenceOK(_PllModel.Persistence1))
                        UpdateGeometry();

                    RaisePropertyChanged("Persistence1", value);
                }
            }
        }

        /// <summary>
        /// Distribution family for the first persistence. There is no parameter check here: the
        /// geometry is redrawn right away and the rows are rebuilt for the new type.
        /// </summary>
        [Category("Persistence 1")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType Persistence1DistributionType
        {
            get { return _PllModel.Persistence1_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence1DistributionType")) return;

                if (_PllModel.Persistence1_DM.Distribution.Type != value)
                {
                    _PllModel.Persistence1_DM.ChangeDistributionType(value);
                    UpdateGeometry();
                    UpdatePersistence1PropertyItems();
                    RaisePropertyChanged("Persistence1DistributionType", value);
                }
            }
        }

        /// <summary>
        /// Mean of the first-persistence distribution. A mean inside [0, 1] recomputes both
        /// relative bounds within _PersistenceLimit before the check.
        /// </summary>
        [Category("Persistence 1")]
        [DisplayName("Mean")]
        public double Persistence1Mean
        {
            get { return _PllModel.Persistence1_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence1Mean")) return;

                if (_PllModel.Persistence1_DM.Distribution.Mean != value)
                {
                    _PllModel.Persistence1_DM.Distribution.UpdateMean(value);

                    // Both bounds are adjusted, unlike the length and spacing mean setters which
                    // adjust only the minimum; a mean outside [0, 1] leaves both bounds unchanged.
                    if (0 <= value && value <= 1)
                    {
                        // Persistence1Min and Persistence1Max still return the old bounds here;
                        // the helpers combine each with the new mean and the [0, 1] limit. The
                        // results are written directly, bypassing the bound setters.
                        double min = UnivariateParameters.GetRelMinInLimits(Persistence1Min, value, _PersistenceLimit);
                        _PllModel.Persistence1_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("Persistence1Min", min);
                        double max = UnivariateParameters.GetRelMaxInLimits(Persistence1Max, value, _PersistenceLimit);
                        _PllModel.Persistence1_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("Persistence1Max", max);
                    }

                    // Persistence 1 edits resample through ResampleLength1, the same call the
                    // Length 1 setters use.
                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence1Mean", value);
                }
            }
        }

        /// <summary>
        /// Standard deviation of the first-persistence distribution. A positive value resets both
        /// bounds from three standard deviations, the current mean and the [0, 1] limit.
        /// </summary>
        [Category("Persistence 1")]
        [DisplayName("Std. Dev.")]
        public double Persistence1StdDev
        {
            get { return _PllModel.Persistence1_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence1StdDev")) return;

                if (_PllModel.Persistence1_DM.Distribution.StdDev != value)
                {
                    _PllModel.Persistence1_DM.Distribution.UpdateStdDev(value);

                    if (value > 0)
                    {
                        // For a deviation of 0.1 both helpers receive 0.3 with the current mean
                        // and _PersistenceLimit.
                        double min = UnivariateParameters.GetRelMinInLimits(3 * value, Persistence1Mean, _PersistenceLimit);
                        _PllModel.Persistence1_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("Persistence1Min", min);
                        double max = UnivariateParameters.GetRelMaxInLimits(3 * value, Persistence1Mean, _PersistenceLimit);
                        _PllModel.Persistence1_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("Persistence1Max", max);
                    }

                    // The check runs after the bounds are replaced, so it validates the new
                    // deviation together with the new bounds.
                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence1StdDev", value);
                }
            }
        }

        /// <summary>
        /// Relative lower bound of the first-persistence distribution; stored, then resampled and
        /// redrawn only if IsPersistenceDistributionParametersOK accepts the distribution.
        /// </summary>
        [Category("Persistence 1")]
        [DisplayName("Rel. Min")]
        public double Persistence1Min
        {
            get { return _PllModel.Persistence1_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence1Min")) return;

                if (_PllModel.Persistence1_DM.Distribution.RelMin != value)
                {
                    _PllModel.Persistence1_DM.Distribution.UpdateRelativeMin(value);

                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence1Min", value);
                }
            }
        }

        /// <summary>
        /// Relative upper bound of the first-persistence distribution, handled like the lower
        /// bound.
        /// </summary>
        [Category("Persistence 1")]
        [DisplayName("Rel. Max")]
        public double Persistence1Max
        {
            get { return _PllModel.Persistence1_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence1Max")) return;

                if (_PllModel.Persistence1_DM.Distribution.RelMax != value)
                {
                    _PllModel.Persistence1_DM.Distribution.UpdateRelativeMax(value);

                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence1_DM.Distribution))
                    {
                        _PllModel.ResampleLength1();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence1Max", value);
                }
            }
        }
        #endregion

        #region Persistence 2
        /// <summary>
        /// Chooses between a fixed and a sampled second persistence; redraws without resampling,
        /// then rebuilds the Persistence 2 rows.
        /// </summary>
        [Category("Persistence 2")]
        [DisplayName("Is Persistence 2 Stochastic")]
        public bool IsPersistence2Stochastic
        {
            get { return _PllModel.IsPersistence2Stochastic; }
            set
            {                
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("IsPersistence2Stochastic")) return;

                if (_PllModel.IsPersistence2Stochastic != value)
                {
                    _PllModel.IsPersistence2Stochastic = value;
                    UpdateGeometry();
                    UpdatePersistence2PropertyItems();
                    RaisePropertyChanged("IsPersistence2Stochastic", value);
                }
            }
        }

        /// <summary>
        /// Fixed second persistence. The value is stored even when out of range; the redraw happens
        /// only when it lies in [0, 1].
        /// </summary>
        [Category("Persistence 2")]
        [DisplayName("Persistence 2")]
        public double Persistence2
        {
            get { return _PllModel.Persistence2; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence2")) return;

                if (_PllModel.Persistence2 != value)
                {
                    _PllModel.Persistence2 = value;
                    
                    if (IsPersistenceOK(value))
                        UpdateGeometry();

                    RaisePropertyChanged("Persistence2", value);
                }
            }
        }

        /// <summary>
        /// Distribution family for the second persistence; redrawn immediately with no parameter
        /// check, then the rows are rebuilt for the new type.
        /// </summary>
        [Category("Persistence 2")]
        [DisplayName("Distribution")]
        public UnivariateDistributionType Persistence2DistributionType
        {
            get { return _PllModel.Persistence2_DM.Distribution.Type; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence2DistributionType")) return;

                if (_PllModel.Persistence2_DM.Distribution.Type != value)
                {
                    _PllModel.Persistence2_DM.ChangeDistributionType(value);
                    UpdateGeometry();
                    UpdatePersistence2PropertyItems();
                    RaisePropertyChanged("Persistence2DistributionType", value);
                }
            }
        }

        /// <summary>
        /// Mean of the second-persistence distribution; a mean inside [0, 1] recomputes both bounds
        /// within _PersistenceLimit from the old bounds and the new mean.
        /// </summary>
        [Category("Persistence 2")]
        [DisplayName("Mean")]
        public double Persistence2Mean
        {
            get { return _PllModel.Persistence2_DM.Distribution.Mean; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence2Mean")) return;

                if (_PllModel.Persistence2_DM.Distribution.Mean != value)
                {
                    _PllModel.Persistence2_DM.Distribution.UpdateMean(value);

                    if (0 <= value && value <= 1)
                    {
                        double min = UnivariateParameters.GetRelMinInLimits(Persistence2Min, value, _PersistenceLimit);
                        _PllModel.Persistence2_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("Persistence2Min", min);
                        double max = UnivariateParameters.GetRelMaxInLimits(Persistence2Max, value, _PersistenceLimit);
                        _PllModel.Persistence2_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("Persistence2Max", max);
                    }

                    // Persistence 2 edits resample through ResampleLength2, the same call the
                    // Length 2 setters use.
                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence2Mean", value);
                }
            }
        }

        /// <summary>
        /// Standard deviation of the second-persistence distribution; a positive value resets both
        /// bounds from three standard deviations, the current mean and the [0, 1] limit.
        /// </summary>
        [Category("Persistence 2")]
        [DisplayName("Std. Dev.")]
        public double Persistence2StdDev
        {
            get { return _PllModel.Persistence2_DM.Distribution.StdDev; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence2StdDev")) return;

                if (_PllModel.Persistence2_DM.Distribution.StdDev != value)
                {
                    _PllModel.Persistence2_DM.Distribution.UpdateStdDev(value);

                    if (value > 0)
                    {
                        double min = UnivariateParameters.GetRelMinInLimits(3 * value, Persistence2Mean, _PersistenceLimit);
                        _PllModel.Persistence2_DM.Distribution.UpdateRelativeMin(min);
                        RaisePropertyChanged("Persistence2Min", min);
                        double max = UnivariateParameters.GetRelMaxInLimits(3 * value, Persistence2Mean, _PersistenceLimit);
                        _PllModel.Persistence2_DM.Distribution.UpdateRelativeMax(max);
                        RaisePropertyChanged("Persistence2Max", max);
                    }

                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence2StdDev", value);
                }
            }
        }

        /// <summary>
        /// Relative lower bound of the second-persistence distribution; stored, then resampled and
        /// redrawn only if the distribution passes the persistence check.
        /// </summary>
        [Category("Persistence 2")]
        [DisplayName("Rel. Min")]
        public double Persistence2Min
        {
            get { return _PllModel.Persistence2_DM.Distribution.RelMin; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence2Min")) return;

                if (_PllModel.Persistence2_DM.Distribution.RelMin != value)
                {
                    _PllModel.Persistence2_DM.Distribution.UpdateRelativeMin(value);

                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence2Min", value);
                }
            }
        }

        /// <summary>
        /// Relative upper bound of the second-persistence distribution, handled like the lower
        /// bound.
        /// </summary>
        [Category("Persistence 2")]
        [DisplayName("Rel. Max")]
        public double Persistence2Max
        {
            get { return _PllModel.Persistence2_DM.Distribution.RelMax; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Persistence2Max")) return;


                if (_PllModel.Persistence2_DM.Distribution.RelMax != value)
                {
                    _PllModel.Persistence2_DM.Distribution.UpdateRelativeMax(value);

                    if (IsPersistenceDistributionParametersOK(_PllModel.Persistence2_DM.Distribution))
                    {
                        _PllModel.ResampleLength2();
                        UpdateGeometry();
                    }

                    RaisePropertyChanged("Persistence2Max", value);
                }
            }
        }
        #endregion

        #region Orientation
        /// <summary>
        /// Dip of the fracture set. Every accepted change resamples spacing before redrawing; the
        /// setter has no range check, and out-of-range dips are reported by the indexer.
        /// </summary>
        [Category("Orientation")]
        [DisplayName("Dip")]
        public double Dip
        {
            get { return _PllModel.DDR.Dip; }
            set
            {
                if (ParentVM.WorkInProgress()) return;


                if (HasErrorsInExistingParameters("Dip")) return;

                if (_PllModel.DDR.Dip != value)
                {
                    // Written before ResampleSpacing so the new samples are drawn with the new
                    // orientation.
                    _PllModel.DDR.Dip = value;                    
                    _PllModel.ResampleSpacing();
                    UpdateGeometry();
                    RaisePropertyChanged("Dip", value);
                }
            }
        }

        /// <summary>
        /// Dip direction of the set; like Dip, a change resamples spacing and redraws, with range
        /// messages left to the indexer.
        /// </summary>
        [Category("Orientation")]
        [DisplayName("Dip Direction")]
        public double DipDirection
        {
            get { return _PllModel.DDR.DipDirection; }
            set 
            {
                if (ParentVM.WorkInProgress()) return;


                if (HasErrorsInExistingParameters("DipDirection")) return;

                if (_PllModel.DDR.DipDirection != value) 
                {
                    _PllModel.DDR.DipDirection = value;                    
                    _PllModel.ResampleSpacing();
                    UpdateGeometry();
                    RaisePropertyChanged("DipDirection", value);
                }
            }
        }

        /// <summary>
        /// Rotation of the fracture about its normal, stored as the model's Angle. Its row appears
        /// only for bounded fractures, because UpdateOrientationPropertyItems adds nothing for an
        /// infinite plane.
        /// </summary>
        [Category("Orientation")]
        [DisplayName("Angle")]
        public double RotationAboutNormal
        {
            get { return _PllModel.DDR.Angle; }
            set
            {
                if (ParentVM.WorkInProgress()) return;


                if (HasErrorsInExistingParameters("RotationAboutNormal")) return;

                if (_PllModel.DDR.Angle != value)
                {
                    // Spacing is resampled after the angle changes, in the same way as for Dip and
                    // Dip Direction.
                    _PllModel.DDR.Angle = value;                    
                    _PllModel.ResampleSpacing();
                    UpdateGeometry();
                    RaisePropertyChanged("RotationAboutNormal", value);
                }
            }
        }
        #endregion

        #region Initial Location
        /// <summary>
        /// Chooses between a random and a user-given seed location, stored as
        /// IsInitialLocationStochastic. The X, Y and Z rows are shown only when the location is not
        /// random.
        /// </summary>
        [Category("Initial Seed")]
        [DisplayName("Random Location")]
        public bool IsRandomLocation
        {
            get { return _PllModel.IsInitialLocationStochastic; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("IsRandomLocation")) return;

                if (_PllModel.IsInitialLocationStochastic != value)
                {
                    _PllModel.IsInitialLocationStochastic = value;
                    UpdateGeometry();
                    // The rows are rebuilt after the flag is stored, because
                    // UpdateInitialLocationPropertyItems reads IsRandomLocation.
                    UpdateInitialLocationPropertyItems();
                    RaisePropertyChanged("IsRandomLocation", value);
                }
            }
        }

        /// <summary>
        /// X coordinate of the initial seed location; any accepted change redraws with no range
        /// check, since coordinates are unrestricted here.
        /// </summary>
        [Category("Initial Seed")]
        [DisplayName("X")]
        public double X
        {
            get { return _PllModel.InitialLocation.X; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("X")) return;

                if (_PllModel.InitialLocation.X != value) 
                {
                    _PllModel.InitialLocation.X = value;
                    UpdateGeometry();
                    RaisePropertyChanged("X", value);
                }
            }
        }

        /// <summary>
        /// Y coordinate of the initial seed location; handled the same way as X.
        /// </summary>
        [Category("Initial Seed")]
        [DisplayName("Y")]
        public double Y
        {
            get { return _PllModel.InitialLocation.Y; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Y")) return;

                if (_PllModel.InitialLocation.Y != value)
                {
                    _PllModel.InitialLocation.Y = value;                    
                    UpdateGeometry();
                    RaisePropertyChanged("Y", value);
                }
            }
        }

        /// <summary>
        /// Z coordinate of the initial seed location; handled the same way as X.
        /// </summary>
        [Category("Initial Seed")]
        [DisplayName("Z")]
        public double Z
        {
            get { return _PllModel.InitialLocation.Z; }
            set
            {
                if (ParentVM.WorkInProgress()) return;

                if (HasErrorsInExistingParameters("Z")) return;

                if (_PllModel.InitialLocation.Z != value)
                {
                    _PllModel.InitialLocation.Z = value;                    
                    UpdateGeometry();
                    RaisePropertyChanged("Z", value);
                }
            }
        }
        #endregion
        #endregion

        #region private functions and implementation

        /// <summary>
        /// Accepts a fixed persistence in the closed range [0, 1]; 0 and 1 are both valid, 1.01 or
        /// -0.01 fail.
        /// </summary>
        private bool IsPersistenceOK(double p)
        {
            return (0 <= p && p <= 1);
        }

        /// <summary>
        /// Accepts a persistence distribution when the mean is in [0, 1], the standard deviation is
        /// not negative, Min does not exceed Max and Min is not negative. For example mean 0.5,
        /// deviation 0.1, Min 0.2, Max 0.8 passes; mean 1.2 fails. It reads Min and Max from the
        /// distribution model, not RelMin and RelMax.
        /// </summary>
        private bool IsPersistenceDistributionParametersOK(IUnivariateDistributionModel dm)
        {
            return (0 <= dm.Mean && dm.Mean <= 1 && dm.StdDev >= 0 && dm.Min <= dm.Max && dm.Min >= 0);
        }

        /// <summary>
        /// Returns the validation message for one property, or an empty string when it has no
        /// error. Each check adds its own line, so several problems produce several lines in one
        /// message.
        /// </summary>
        public override string this[string property]
        {
            get
            {
                // Starts empty so a property with no failing check returns an empty string.
                string msg = "";

                string cap = "";
                // The caption comes from the property's DisplayName attribute; "Error" is skipped,
                // and a property without the attribute leaves the caption empty.
                if (property != "Error")
                {
                    var attr = typeof(ParallelDFNViewModel)?.GetProperty(property)?
                                   .GetCustomAttributes(typeof(DisplayNameAttribute), true)?.FirstOrDefault() as DisplayNameAttribute;
                    cap = attr != null ? attr.DisplayName : string.Empty;
                }

                // Checks run only when IsProperty matches the requested property against the given
                // name. With the caption "Dip", a failing value gives "Dip should be within [0,
                // 90] degrees.".
                if (DFNViewModel.IsProperty(property, nameof(Dip)))
                {
                    if (!IsDipOK(Dip))
                        msg += (string.IsNullOrEmpty(cap) ? nameof(Dip) : cap) + " should be within [0, 90] degrees." + Environment.NewLine;
                }
                // Without a caption the message falls back to "Dip Direction" and states the range
                // [-360, 360] degrees.
                if (DFNViewModel.IsProperty(property, nameof(DipDirection)))
                {
                    if (!IsDipDirOK(DipDirection))
                        msg += (string.IsNullOrEmpty(cap) ? "Dip Direction" : cap) + " should be within [-360, 360] degrees." + Environment.NewLine;
                }
                // Fixed lengths are checked only for bounded, non-stochastic fractures, and fixed
                // spacing only when spacing is not stochastic. Any match adds one line; for
                // Spacing with the caption "Spacing" the line reads "Spacing should be > 0".
                if ((DFNViewModel.IsProperty(property, nameof(Dimension1)) && !IsInfinitePlane && !IsDimensionStochastic && !IsLinearMeasuremenOK(Dimension1)) ||
                   (DFNViewModel.IsProperty(property, nameof(Dimension2)) && !IsInfinitePlane && !IsDimensionStochastic && !IsLinearMeasuremenOK(Dimension2)) ||
                   (DFNViewModel.IsProperty(property, nameof(Spacing)) && !IsSpacingStochastic && !IsLinearMeasuremenOK(Spacing)))
                    msg += (string.IsNullOrEmpty(cap) ? $"Linear measurements" : cap) + " should be > 0" + Environment.NewLine;

                // Fixed persistences are checked only when their own stochastic flag is off; the
                // message gives the range [0, 1].
                if ((DFNViewModel.IsProperty(property, nameof(Persistence1)) && !IsPersistence1Stochastic && !IsPersistenceOK(Persistence1)) ||
                    (DFNViewModel.IsProperty(property, nameof(Persistence2)) && !IsPersistence2Stochastic && !IsPersistenceOK(Persistence2)))
                    msg += (string.IsNullOrEmpty(cap) ? $"Persistence" : cap) + " should be between [0, 1]" + Environment.NewLine;

                // Length distributions are checked only for bounded fractures with stochastic
                // lengths, matching the cases in which their rows are shown.
                if (!IsInfinitePlane && IsDimensionStochastic)
                {
                    msg += GetLinearMeasurementDistributionErrorMsg(property, cap, nameof(Dimension1),
                                        new UnivariateParameters(Dimension1Mean, Dimension1StdDev, Dimension1Min, Dimension1Max));
                    msg += GetLinearMeasurementDistributionErrorMsg(property, cap, nameof(Dimension2),
                                        new UnivariateParameters(Dimension2Mean, Dimension2StdDev, Dimension2Min, Dimension2Max));
                }

                // The helper receives the property name and the name of each distribution, so it
                // decides itself whether the requested property belongs to that distribution
                // before adding a message.
                msg += IsSpacingStochastic ? GetLinearMeasurementDistributionErrorMsg(property, cap, nameof(Spacing),
                                               new UnivariateParameters(SpacingMean, SpacingStdDev, SpacingMin, SpacingMax)) : "";

                // Persistence distributions are also checked with the linear-measurement helper,
                // but with _PersistenceLimit added so their bounds are judged against [0, 1].
                // These checks are not gated on IsInfinitePlane.
                msg += IsPersistence1Stochastic ? GetLinearMeasurementDistributionErrorMsg(property, cap, nameof(Persistence1),
                                                new UnivariateParameters(Persistence1Mean, Persistence1StdDev, Persistence1Min, Persistence1Max), _PersistenceLimit) : "";
                msg += IsPersistence2Stochastic ? GetLinearMeasurementDistributionErrorMsg(property, cap, nameof(Persistence2),
                                                new UnivariateParameters(Persistence2Mean, Persistence2StdDev, Persistence2Min, Persistence2Max), _PersistenceLimit) : "";

                // A property with a non-empty message is recorded in PropertyInError; requests for
                // "Error" never set it.
                if (!string.IsNullOrEmpty(msg) && property != "Error")
                    PropertyInError = property;

                return msg;
            }
        }

        /// <summary>
        /// Rebuilds the Length group. Old rows are removed first, so an infinite plane leaves the
        /// group empty; otherwise it shows Shape, the stochastic flag, and then either the two
        /// fixed lengths or a distribution block for each length.
        /// </summary>
        private void UpdateDimensionPropertyItems()
        {
            _PropertyGridItems.RemoveRange(_DimensionItems);
            _DimensionItems.Clear();

            if (IsInfinitePlane) return;

            // Shape is added through EnumProperty rather than PropertyName, unlike the other rows
            // in this file.
            _DimensionItems.Add(new PropertyGridItem() { EnumProperty = nameof(Shape) });           
            _DimensionItems.Add(new PropertyGridItem() { PropertyName = nameof(IsDimensionStochastic) });

            if (!IsDimensionStochastic)
            {                
                _DimensionItems.Add(new PropertyGridItem() { PropertyName = nameof(Dimension1) });
                _DimensionItems.Add(new PropertyGridItem() { PropertyName = nameof(Dimension2) });
            }
            else
            {
                // Each distribution block is built from the current distribution type, so changing
                // a type requires this method to run again.
                AddStochasticPropertyGridItems(_DimensionItems, Dimension1DistributionType, nameof(Dimension1DistributionType),
                                               nameof(Dimension1Mean), nameof(Dimension1StdDev), nameof(Dimension1Min), nameof(Dimension1Max));

                AddStochasticPropertyGridItems(_DimensionItems, Dimension2DistributionType, nameof(Dimension2DistributionType),
                                               nameof(Dimension2Mean), nameof(Dimension2StdDev), nameof(Dimension2Min), nameof(Dimension2Max));
            }

            _PropertyGridItems.AddRange(_DimensionItems);
        }

        /// <summary>
        /// Rebuilds the orientation group, which holds only the Angle row and is emptied for an
        /// infinite plane; Dip and Dip Direction are fixed rows added in InitializePropertyGrid and
        /// are never removed here.
        /// </summary>
        private void UpdateOrientationPropertyItems()
        {
            _PropertyGridItems.RemoveRange(_OrientationItems);
            _OrientationItems.Clear();

            if (IsInfinitePlane) return;

            _OrientationItems.Add(new PropertyGridItem() { PropertyName = nameof(RotationAboutNormal) });

            _PropertyGridItems.AddRange(_OrientationItems);
        }

        /// <summary>
        /// Rebuilds the spacing group with either the fixed spacing row or the spacing distribution
        /// block. It has no infinite-plane check, so spacing rows are always present.
        /// </summary>
        private void UpdateSpacingPropertyItems()
        {
            _PropertyGridItems.RemoveRange(_SpacingItems);
            _SpacingItems.Clear();

            if (!IsSpacingStochastic)
            {
                _SpacingItems.Add(new PropertyGridItem() { PropertyName = nameof(Spacing) });                
            }
            else
            {
                AddStochasticPropertyGridItems(_SpacingItems, SpacingDistributionType, nameof(SpacingDistributionType),
                                               nameof(SpacingMean), nameof(SpacingStdDev), nameof(SpacingMin), nameof(SpacingMax));
            }

            _PropertyGridItems.AddRange(_SpacingItems);
        }

        /// <summary>
        /// Rebuilds the Persistence 1 group: empty for an infinite plane, otherwise the stochastic
        /// flag followed by either the fixed value or the distribution block.
        /// </summary>
        private void UpdatePersistence1PropertyItems()
        {
            _PropertyGridItems.RemoveRange(_Persistence1Items);
            _Persistence1Items.Clear();

            if (IsInfinitePlane) return;

            _Persistence1Items.Add(new PropertyGridItem() { PropertyName = nameof(IsPersistence1Stochastic) });

            if (!IsPersistence1Stochastic)
            {
                _Persistence1Items.Add(new PropertyGridItem() { PropertyName = nameof(Persistence1) });
            }
            else
            {
                AddStochasticPropertyGridItems(_Persistence1Items, Persistence1DistributionType, nameof(Persistence1DistributionType),
                                               nameof(Persistence1Mean), nameof(Persistence1StdDev), nameof(Persistence1Min), nameof(Persistence1Max));
            }

            _PropertyGridItems.AddRange(_Persistence1Items);
        }

        /// <summary>
        /// Rebuilds the Persistence 2 group with the same rules as Persistence 1.
        /// </summary>
        private void UpdatePersistence2PropertyItems()
        {
            _PropertyGridItems.RemoveRange(_Persistence2Items);
            _Persistence2Items.Clear();

            if (IsInfinitePlane) return;

            _Persistence2Items.Add(new PropertyGridItem() { PropertyName = nameof(IsPersistence2Stochastic) });

            if (!IsPersistence2Stochastic)
            {
                _Persistence2Items.Add(new PropertyGridItem() { PropertyName = nameof(Persistence2) });
            }
            else
            {                
                AddStochasticPropertyGridItems(_Persistence2Items, Persistence2DistributionType, nameof(Persistence2DistributionType),
                                               nameof(Persistence2Mean), nameof(Persistence2StdDev), nameof(Persistence2Min), nameof(Persistence2Max));
            }

            _PropertyGridItems.AddRange(_Persistence2Items);
        }
        
        /// <summary>
        /// Rebuilds the initial-location group. Stochastic spacing leaves it empty; fixed spacing
        /// shows the random-location flag, and X, Y and Z are added only when the location is not
        /// random.
        /// </summary>
        private void UpdateInitialLocationPropertyItems()
        {
            _PropertyGridItems.RemoveRange(_InitialLocationItems);
            _InitialLocationItems.Clear();

            if (!IsSpacingStochastic)
            {
                _InitialLocationItems.Add(new PropertyGridItem() { PropertyName = nameof(IsRandomLocation) });
                if (!IsRandomLocation)
                {
                    _InitialLocationItems.Add(new PropertyGridItem() { PropertyName = nameof(X) });
                    _InitialLocationItems.Add(new PropertyGridItem() { PropertyName = nameof(Y) });
                    _InitialLocationItems.Add(new PropertyGridItem() { PropertyName = nameof(Z) });
                }
            }

            _PropertyGridItems.AddRange(_InitialLocationItems);
        }

        /// <summary>
        /// Builds the first set of rows. StochasticType, IsInfinitePlane, IsSpacingStochastic, Dip
        /// and Dip Direction are added as plain rows outside any group list, so no later rebuild
        /// removes them; the groups are filled from the model's current flags.
        /// </summary>
        private void InitializePropertyGrid()
        {
            _PropertyGridItems.Add(new PropertyGridItem() { PropertyName = nameof(StochasticType) });
            _PropertyGridItems.Add(new PropertyGridItem() { PropertyName = nameof(IsInfinitePlane) });
            // Must run after IsInfinitePlane has been added and _PllModel assigned, because it
            // reads the model's flags to choose its rows.
            UpdateDimensionPropertyItems();
            _PropertyGridItems.Add(new PropertyGridItem() { PropertyName = nameof(IsSpacingStochastic) });
            UpdateSpacingPropertyItems();
            UpdatePersistence1PropertyItems();
            UpdatePersistence2PropertyItems();
            _PropertyGridItems.Add(new PropertyGridItem() { PropertyName = nameof(Dip) });
            _PropertyGridItems.Add(new PropertyGridItem() { PropertyName = nameof(DipDirection) });
            UpdateOrientationPropertyItems();
            // Added last because it depends on both IsSpacingStochastic and IsRandomLocation.
            UpdateInitialLocationPropertyItems();
        }
        #endregion
    }
}
