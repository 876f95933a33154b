/*
 * Base view model for stochastic DFNs that decides when and how the model's geometry is rebuilt,
 * and that validates distribution inputs. Calls to UpdateGeometry or RefreshGeometry mark work as
 * pending, and the model is touched only when the matching Do flag is true, which DoPendingUpdate
 * arranges before it clears every flag. A run either calls the model directly or, in background
 * mode, marks the parent set busy and raises a DOBACKGROUNDWORK notification carrying one of the
 * two work units made in Initialize. The remaining helpers build error messages and property-grid
 * rows for univariate distribution parameters.
 */
using DFN3D;
using DFN3DModel;
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace DFN3D
{
    internal interface IStochasticDFNVM
    {
        LORRAVIA.RelayCommand RegenerateCmd { get; }
    }

    abstract class StochasticDFNViewModel : DFNViewModel, IStochasticDFNVM
    {
        protected LORRAVIA.RelayCommand _RegenerateCmd;

        private StochasticDFNModel _DFNModel;

        private BackgroundWorkUnit _UpdateGeometry;
        private BackgroundWorkUnit _RefreshGeometry;

        // feature flag, taken from the parent view model in the constructor
        protected bool DoWorkInBackground { get; private set; } = true;

        /// <summary>
        /// Explicit public constructor to facilitate the initialization of properties
        /// that depend on values being propagated from the parent View Model.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="dfn"></param>
        public StochasticDFNViewModel(DFNSetViewModel parent, StochasticDFNModel dfn)
            : base(parent, dfn)
        {
            _DFNModel = dfn;
            // Read from _parentVM, which this class does not assign itself. DoPendingUpdate may
            // override the value for one call and then restores it.
            DoWorkInBackground = _parentVM.DoWorkInBackground;
            Initialize();
        }

        /// <summary>
        /// Makes the work units that run this DFN's update and regeneration in the background;
        /// the set view model hears when each one is done or cancelled.
        /// </summary>
        private void Initialize()
        {
            _UpdateGeometry = new BackgroundWorkUnit(bwk => _DFNModel.UpdateGeometry(),
                _parentVM.NotifyWorkComplete, _parentVM.NotifyWorkCancel, "Updating DFN ...");
            _RefreshGeometry = new BackgroundWorkUnit(bwk => _DFNModel.RefreshGeometry(),
                _parentVM.NotifyWorkComplete, _parentVM.NotifyWorkCancel, "Regenerating DFN ...");
        }

        #region COMMANDS
        /// <summary>
        /// Regenerate the DFN geometry by re-sampling from the parameter distributions
        /// and the parameter values.
        /// </summary>
        public LORRAVIA.RelayCommand RegenerateCmd
        {
            get
            {
                if (_RegenerateCmd == null)
                {
                    _RegenerateCmd = new LORRAVIA.RelayCommand(
                        p => OnRegenerateCmd(p),
                        p => CanRegenerateCmd(p));
                }
                return _RegenerateCmd;
            }
        }

        protected virtual bool CanRegenerateCmd(object parameter)
        {
            return true;
        }

        protected virtual void OnRegenerateCmd(object parameter)
        {
            // Does nothing while the parent set reports work in progress. Otherwise, unless
            // DoRefreshGeometry has been set, RefreshGeometry only records a pending refresh for
            // DoPendingUpdate.
            if (ParentVM.WorkInProgress())
                return;

            RefreshGeometry();
            RaisePropertyChanged("RegenerateCmd");
        }
        #endregion COMMANDS

        //////////////////////////////////////////////////////////////////////////
        /// UpdateGeometry ///////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        internal bool HasPendingUpdate { get; private set; }
        internal bool HasPendingRefresh { get; private set; }

        /// <summary>
        /// Runs whatever was recorded as pending, and a refresh wins over an update. A refresh is
        /// also forced when the model's extents no longer span the parent's bounding box. For
        /// example, with only HasPendingUpdate set and matching extents, UpdateGeometry runs; with
        /// both pending flags set, only RefreshGeometry runs. Passing no_background_work as true
        /// runs the model call on the calling thread.
        /// </summary>
        internal void DoPendingUpdate(bool no_background_work, BackgroundWorkUnit bwk)
        {
            //
            // this is the only place where the work flow can be changed on the fly
            //
            var pvs = DoWorkInBackground;
            DoWorkInBackground = !no_background_work; // do background work is allowed
            //
            var bb_lower = new devDept.Geometry.Point3D(_parentVM.Xmin, _parentVM.Ymin, _parentVM.Zmin);
            var bb_upper = new devDept.Geometry.Point3D(_parentVM.Xmax, _parentVM.Ymax, _parentVM.Zmax);
            bool SizeMismatch = !_DFNModel.DoExtentsSpan(bb_lower, bb_upper);
            if (HasPendingRefresh || SizeMismatch)
            {
                DoRefreshGeometry = true;
                RefreshGeometry(bwk);
            }
            else if (HasPendingUpdate)
            {
                DoUpdateGeometry = true;
                UpdateGeometry(bwk);
            }
            //
            DoUpdateGeometry = false;
            DoRefreshGeometry = false;
            HasPendingUpdate = false;
            HasPendingRefresh = false;
            // Restores the mode saved at entry, so the override lasts for this call only.
            DoWorkInBackground = pvs; // back to saved work flow
        }
        protected bool DoUpdateGeometry { get; set; }
        /// <summary>
        /// Always marks an update pending first, and touches the model only when DoUpdateGeometry
        /// is true. In background mode it marks the parent set busy and raises _UpdateGeometry
        /// under the DOBACKGROUNDWORK description. The DOBACKGROUNDWORK case in
        /// View3DViewModel.OnVMPropertyChanged opens a progress window and starts that unit.
        /// Otherwise the model updates synchronously.
        /// </summary>
        protected void UpdateGeometry(BackgroundWorkUnit bwk = null)
        {
            HasPendingUpdate = true;
            if (!DoUpdateGeometry)
                return;

            if (DoWorkInBackground)
            {
                ParentVM.IsWork.InProgress = true;
                RaisePropertyChanged(View3DViewModel.ActionType.DOBACKGROUNDWORK.GetDescription(), _UpdateGeometry);
            }
            else
                _DFNModel.UpdateGeometry();
        }

        //////////////////////////////////////////////////////////////////////////
        /// RefreshGeometry //////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        protected bool DoRefreshGeometry { get; set; }
        /// <summary>
        /// Same pattern as UpdateGeometry, but it uses the _RefreshGeometry unit, which calls the
        /// model's RefreshGeometry.
        /// </summary>
        protected void RefreshGeometry(BackgroundWorkUnit bwk = null)
        {
            HasPendingRefresh = true;
            if (!DoRefreshGeometry)
                return;

            if (DoWorkInBackground)
            {
                ParentVM.IsWork.InProgress = true;
                RaisePropertyChanged(View3DViewModel.ActionType.DOBACKGROUNDWORK.GetDescription(), _RefreshGeometry);
            }
            else
                _DFNModel.RefreshGeometry();
        }

        #region Distribution Parameters Input Errors
        protected bool IsLinearMeasuremenOK(double len)
        {
            return len > 0;
        }
        protected bool IsDipOK(double dip)
        {
            return (0 <= dip) && (dip <= 90);
        }
        protected bool IsDipDirOK(double dipdir)
        {
            return (-360 <= dipdir) && (dipdir <= 360);
        }
        /// <summary>
        /// All four conditions must hold, so a Min of exactly 0 fails while a StdDev of 0 passes.
        /// </summary>
        protected bool IsLinearMeasurementDistributionParametersOK(IUnivariateDistributionModel dm)
        {
            return (dm.Mean > 0) && (dm.StdDev >= 0) && (dm.Min <= dm.Max) && (dm.Min > 0);
        }

        /// <summary>
        /// Builds newline-terminated messages and returns an empty string when nothing is reported.
        /// Without a limit the Mean must be positive; with a limit it must lie inside the interval.
        /// The Mean message is added only when property matches base_name plus Mean. The Mean
        /// result is passed on, so the Min messages stay off while Mean is invalid.
        /// </summary>
        protected string GetLinearMeasurementDistributionErrorMsg(string property, string property_name, string base_name, UnivariateParameters p, DoubleInterval limit = null)
        {
            string error = "";

            var IsMeanOK = limit == null ? (p.Mean > 0) : limit.IsInInterval(p.Mean);
            if (IsProperty(property, base_name + "Mean") && !IsMeanOK)
            {
                var err_domain = (limit == null) ? " should be >= 0" : " should be between " + limit.IntervalInfo();
                error += (string.IsNullOrEmpty(property_name) ? "Linear measurements " : property_name) + err_domain + Environment.NewLine;
            }

            error += GetDistributionErrorMsg(property, property_name, base_name, p, IsMeanOK, limit);
            return error;
        }

        /// <summary>
        /// Each check runs only when IsProperty matches property against base_name plus the suffix
        /// StdDev, Min or Max. An empty property_name falls back to a generic label.
        /// </summary>
        protected string GetDistributionErrorMsg(string property, string property_name, string base_name, UnivariateParameters p, bool IsMeanOK = true, DoubleInterval limit = null)
        {
            string error = "";

            if (IsProperty(property, base_name + "StdDev"))
            {
                if (p.StdDev < 0)
                    error += (string.IsNullOrEmpty(property_name) ? "Std. Dev." : property_name) + " should be >= 0" + Environment.NewLine;
            }

            // This flag is true when RelMin is negative or reaches Mean. With a limit, it is also
            // true when Mean - RelMin falls outside the limit. The Min messages below are added
            // only while this flag and IsMeanOK are both true. For example, Mean 5 and RelMin 6
            // with no limit set the flag, and both Min lines are appended.
            var IsMinOK = limit == null ?
                    (p.RelMin < 0) || (p.RelMin >= p.Mean) :
                    (p.RelMin < 0) || (p.RelMin > p.Mean) || (!limit.IsInInterval(p.Mean - p.RelMin));

            if (IsProperty(property, base_name + "Min") && IsMeanOK && IsMinOK)
            {
                error += (limit == null) ?
                    ((string.IsNullOrEmpty(property_name) ? "Rel. Min value" : property_name) + " should be >= 0" + Environment.NewLine) :
                    "";
                error += (limit == null) ?
                    (string.IsNullOrEmpty(property_name) ? "Rel. Min value" : property_name) + " should be < Mean" + Environment.NewLine :
                    ("Mean - " + (string.IsNullOrEmpty(property_name) ? "Rel. Min value" : property_name) + " should be between " + limit.IntervalInfo() + Environment.NewLine);
            }

            if (IsProperty(property, base_name + "Max"))
            {
                // For example, Mean 10 and RelMax 5 with a limit spanning 0 to 12 give 15, which
                // is outside, so the Mean + message is added. Without a limit, only a negative
                // RelMax is reported.
                var IsMaxOK = limit == null ? (p.RelMax >= 0) : limit.IsInInterval(p.Mean + p.RelMax);
                if (!IsMaxOK)
                    error += (limit == null) ?
                        ((string.IsNullOrEmpty(property_name) ? "Rel. Max value" : property_name) + " should be >= 0" + Environment.NewLine) :
                        ("Mean + " + (string.IsNullOrEmpty(property_name) ? "Rel. Max value" : property_name) + " should be between " + limit.IntervalInfo() + Environment.NewLine);
            }

            return error;
        }
        #endregion Distribution Parameters Input Errors

        #region Distributions Property Grid Item Support
        /// <summary>
        /// The rows depend on the distribution type. Distribution and mean are always added,
        /// standard deviation only for NORMAL and LOGNORMAL, and min and max for every type except
        /// NONE. So NORMAL gives five rows, NONE gives two and any other type four.
        /// </summary>
        protected void AddStochasticPropertyGridItems(IList<PropertyGridItem> items, UnivariateDistributionType dtype, string dist_name, string mean_name, string stddev_name, string min_name, string max_name)
        {
            items.Add(new PropertyGridItem { EnumProperty = dist_name }); //distribution
            items.Add(new PropertyGridItem { PropertyName = mean_name }); //mean

            if ((dtype == UnivariateDistributionType.NORMAL) ||
                (dtype == UnivariateDistributionType.LOGNORMAL))
                items.Add(new PropertyGridItem { PropertyName = stddev_name }); //standard deviation

            if (dtype != UnivariateDistributionType.NONE)
            {
                items.Add(new PropertyGridItem { PropertyName = min_name }); //min
                items.Add(new PropertyGridItem { PropertyName = max_name }); //max
            }
        }

        /// <summary>
        /// This distribution's previous rows are removed from the shared _PropertyGridItems before
        /// the caller's list is cleared, because the removal uses the old contents. The same list
        /// object is then refilled and added back.
        /// </summary>
        protected void UpdateStochasticPropertyGridItems(IList<PropertyGridItem> items, UnivariateDistributionType dtype, string dist_name, string mean_name, string stddev_name, string min_name, string max_name)
        {
            _PropertyGridItems.RemoveRange(items);
            items.Clear();

            AddStochasticPropertyGridItems(items, dtype, dist_name, mean_name, stddev_name, min_name, max_name);
            _PropertyGridItems.AddRange(items); // this triggers an update
        }
        #endregion Distributions Property Grid Item Support
    }
}
