/*
 * Dialog view model that holds slope limit data and checks it before it is accepted: first the Z
 * range, then the search limit type, and last an optional Validate delegate given the current and
 * previous data. Each failed built-in check shows a message box and stops the chain.
 */
using System;
using System.Windows;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA
{
    public class SlopeLimitSurfaceViewModel : DialogViewModelBase
    {
        public SlopeLimitData sld { get; protected set; }
        /// <summary>
        /// Only passed through to Validate; nothing in this class sets it.
        /// </summary>
        public SlopeLimitData prevData;
        /// <summary>
        /// Optional; when null only the two built-in checks run, and when it returns false no
        /// message is shown here.
        /// </summary>
        public Func<SlopeLimitData, SlopeLimitData, bool> Validate;
        private bool _editMode;
        public bool editMode
        {
            get { return _editMode; }
            set { _editMode = value; NotifyPropertyChanged(nameof(editMode)); }
        }

        public SlopeLimitSurfaceViewModel(SlopeLimitData data, bool edit_mode) : base()
        {
            sld = data;
            editMode = edit_mode;
        }

        public bool CheckSlopeLimitProperties()
        {
            if (!CheckZValues())
            {
                MessageBox.Show("Min Z value must be less than Max Z value.");
                return false;
            }

            if (!ValidateSearchType())
            {
                MessageBox.Show("Non-projection cannot have completely inside search limit type, because there is no volume. Please select convert to plan projection if you would like to use completely inside search limit.");
                return false;
            }
            if (Validate != null)
            {
                if (!Validate(sld, prevData))
                {
                    return false;
                }
            }
            return true;
        }
        private bool CheckZValues()
        {
            // The Z range only counts when plan projection and Z limits are both on; for example
            // min 5 and max 5 fails, since min must be strictly below max.
            if (sld.plan_projection == true && sld.z_limits == true && sld.min_z >= sld.max_z) {
                return false; }
            return true;
        }
        private bool ValidateSearchType()
        {
            // Without projection and without Z limits there is no volume, so an inside search
            // limit is rejected.
            if (sld.plan_projection == false && sld.z_limits == false && sld.LimitType == SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE)
            {
                return false;
            }
            return true;
        }
        public override string DefaultTitle => "Add Slope Limit By Surface";
    }
}
