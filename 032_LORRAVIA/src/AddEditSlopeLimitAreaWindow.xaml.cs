using System.Windows;
using LORRAVIA.UserInterface;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Creates an area that can affect Factor of Safety/Shear Strength Reduction FoS and/or the critical failure surface.
    /// Options include where to restrict failures from occuring, the intercept/normal to a failure surface
    /// to force a failure surface between limits, and a location described by a vector to hone in faster on the critical surface.
    /// </summary>
    public partial class AddEditSlopeLimitAreaWindow : ModelessWindow, ISlopeLimitWindow
    {
        // bool to indicate whether window is for editing a SlopeLimit or for adding a new one
        public bool editMode = false;

        // # of existng Slope Limit objects
        private int num_existing_slope_limits;

        // bool to indicate the window is initalizing and shouldn't redo things like changing default colours
        private bool isInitializing;

        /// <summary>
        /// A function which performs validation checks of slope limits using information found in a Shear Strength Reduction project.
        /// Should be registered from the parent/owner window of the AddEditSlopeLimitAreaWindow
        /// </summary>
        public System.Func < SlopeLimitData, SlopeLimitData, bool > ValidateSlopeLimit;

        /// <summary>
        /// returns a single Slope Limit if there is one, otherwise null for general query
        /// </summary>
        /// <returns></returns>
        public SlopeLimitData GetSlopeLimitData()
        {
            // Only the first entry is returned; in edit mode the list holds exactly one item, and
            // after an add it holds the new one.
            var limits = SlopeLimitsData;
            if (limits == null || limits.Count == 0) return null;
            return limits.ElementAt(0);
        }

        /// <summary>
        /// This list represents the final list of Slope Limit after the user hits okay
        /// </summary>
        public List<SlopeLimitData> SlopeLimitsData { get; protected set; }

        public SlopeLimitData.SlopeLimitType SlopeLimitsType { get; set; }

        /// <summary>
        /// List of types the user may choose from
        /// </summary>
        public List<SlopeLimitData.SlopeLimitType> slopeLimitsTypeOptions { get; set; }

        /// <summary>
        /// Sets up the add mode; a null type list falls back to inside, outside and intersecting.
        /// </summary>
        public void InitializeWindow(Window parent, int num_slope_limits, List<SlopeLimitData.SlopeLimitType> predefinedTypes, System.Func < SlopeLimitData, SlopeLimitData, bool > Validate = null)
        {
            if (predefinedTypes == null)
                slopeLimitsTypeOptions = new List<SlopeLimitData.SlopeLimitType>
                {
                    SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE,
                    SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE,
                    SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING
                };
            else
                slopeLimitsTypeOptions = predefinedTypes;

            DataContext = this;
            // Set before InitializeComponent so the type combo's first SelectionChanged does not
            // overwrite the default colour.
            isInitializing = true;
            InitializeComponent();
            editMode = false;
            num_existing_slope_limits = num_slope_limits;
            SlopeLimitsData = new List<SlopeLimitData>();
            SlopeLimitsType = SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE;
            ColorPicker.Color = SlopeLimitData.getSlopeLimitColor(SlopeLimitsType);
            // Default name counts from one past the existing limits, so with 2 existing it is
            // "Search Limit 3".
            SlopeLimitNameTextBox.Text = "Search Limit " + (num_existing_slope_limits + 1).ToString();
            ValidateSlopeLimit = Validate;
            isInitializing = false;
        }
        #region constructors and initialization
        /// <summary>
        /// Generate a window which accepts new SlopeLimitData. i.e. not editing, or duplicating
        /// </summary>
        /// <param name="parent"></param>
        public AddEditSlopeLimitAreaWindow(Window parent, int num_slope_limits, List<SlopeLimitData.SlopeLimitType> predefinedTypes, System.Func < SlopeLimitData, SlopeLimitData, bool > Validate = null) : base(parent, true)
        {
            InitializeWindow(parent, num_slope_limits, predefinedTypes, Validate);
        }

        /// <summary>
        /// Sets up the edit mode on a copy of the given limit, so the original changes only on OK.
        /// </summary>
        public void InitializeWindow(Window parent, SlopeLimitData property, List<SlopeLimitData.SlopeLimitType> predefinedTypes, System.Func < SlopeLimitData, SlopeLimitData, bool > Validate = null)
        {
            if (predefinedTypes == null)
                slopeLimitsTypeOptions = new List<SlopeLimitData.SlopeLimitType>
                {
                    SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE,
                    SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE,
                    SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING
                };
            else
                slopeLimitsTypeOptions = predefinedTypes;

            DataContext = this;
            isInitializing = true;
            SlopeLimitData mat = new SlopeLimitData(property);
            // Type is set before InitializeComponent so the combo binding starts on the edited
            // type.
            SlopeLimitsType = mat.LimitType;

            InitializeComponent();
            editMode = true;
            // The XAML title is for adding, so edit mode replaces it.
            Title = "Edit Search Limit";

            SlopeLimitsData = new List<SlopeLimitData>();
            SlopeLimitsData.Add(mat);
            ColorPicker.Color = mat.Colour;
            SlopeLimitNameTextBox.Text = property.Name;
            ValidateSlopeLimit = Validate;
            isInitializing = false;
        }
        /// <summary>
        /// Generate a window which accepts edited existing SlopeLimitData
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="property"></param>
        public AddEditSlopeLimitAreaWindow(Window parent, SlopeLimitData property, List<SlopeLimitData.SlopeLimitType> predefinedTypes) : base(parent, true)
        {
            InitializeWindow(parent, property, predefinedTypes);
        }
        #endregion constructors and initialization

        #region event handlers
        private void SlopeLimitTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
            {
                return;
            }
            // Changing the type resets the colour to that type's default, replacing any colour the
            // user picked.
            ColorPicker.Color = SlopeLimitData.getSlopeLimitColor(SlopeLimitsType);
        }
        private void customOkayButtonHandler(object sender, RoutedEventArgs e)
        {
            if (!ValidateParameters())
                return;
            if (editMode)
            {
                // Edits are applied to a temporary copy first, so a rejected validation leaves the
                // stored limit unchanged.
                var tempSlopeLimit = new SlopeLimitData();
                tempSlopeLimit.copyFrom(SlopeLimitsData.First());
                tempSlopeLimit.Name = SlopeLimitNameTextBox.Text;
                tempSlopeLimit.Colour = ColorPicker.Color;
                tempSlopeLimit.LimitType = SlopeLimitsType;
                // The validator gets the edited copy and the stored original; adding passes null
                // as the original.
                if (ValidateSlopeLimit != null && !ValidateSlopeLimit(tempSlopeLimit, SlopeLimitsData.First()))
                {
                    return;
                }
                // Copying into the existing object keeps its identity for callers holding the
                // reference.
                SlopeLimitsData[0].copyFrom(tempSlopeLimit);
            }
            else
            {
                var slopeLimit = new SlopeLimitData(SlopeLimitNameTextBox.Text, ColorPicker.Color, SlopeLimitsType);
                if (ValidateSlopeLimit != null && !ValidateSlopeLimit(slopeLimit, null))
                {
                    return;
                }
                // The new limit is stored only after it passes validation.
                SlopeLimitsData.Add(slopeLimit);
            }

            Okay();
        }
        #endregion event handlers
    }
}
