/*
 * Lets the user pick a tunnel shape and edit its browsable number and on/off properties as text
 * rows. OK writes every row back into the chosen shape object, then passes the result of its Clone
 * to the profile model. A row that will not parse, or a non-empty message from the model, is shown
 * in ErrorText and keeps the window open; otherwise DialogResult becomes true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using TunnelProfilerModel;

namespace TunnelProfiler
{
    /// <summary>
    /// Picks one of the parametric tunnel shapes and its dimensions. OK builds the shape's outline
    /// (and top heading) with a TunnelProfileModel; parameters the shape cannot be built from keep
    /// the window open with the reason shown.
    /// </summary>
    public partial class TunnelProfileWindow : Window
    {
        /// <summary>
        /// The window keeps one model for its whole life: getProfile returns this same instance,
        /// and each successful OK rebuilds it through useParameters.
        /// </summary>
        private readonly TunnelProfileModel _Profile = new TunnelProfileModel();

        private List<ParameterRow> _Rows = new List<ParameterRow>();

        public TunnelProfileWindow(Window owner)
        {
            Owner = owner;
            InitializeComponent();

            ShapeComboBox.ItemsSource = new List<ProfileProperties>
            {
                new HorseshoeProp(),
                new CurvedHorseshoeProp(),
                new CircularHorseshoeProp(),
                new ThreeCurveProp(),
                new FiveCurveProp(),
                new SquareCavernProp(),
                new ShoulderCavernProp(),
            };
            ShapeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The profile built from the chosen shape; its curves are null unless the window closed
        /// with OK.
        /// </summary>
        public TunnelProfileModel getProfile()
        {
            return _Profile;
        }

        private void ShapeChanged(object sender, SelectionChangedEventArgs e)
        {
            ErrorText.Text = "";
            var props = ShapeComboBox.SelectedItem as ProfileProperties;
            // Rows are read from the selected object's current values, so returning to a shape
            // shows what OK last wrote into it, not its defaults.
            _Rows = props == null ? new List<ParameterRow>() : ParameterRow.RowsOf(props);
            ParameterList.ItemsSource = _Rows;
        }

        private void OKButtonHandler(object sender, RoutedEventArgs e)
        {
            var props = ShapeComboBox.SelectedItem as ProfileProperties;
            if (props == null)
                return;

            // Rows are applied in order and the first one that fails ends the loop; rows before it
            // are already written into the shape's properties.
            foreach (var row in _Rows)
            {
                if (!row.TryApply(props))
                {
                    ErrorText.Text = "\"" + row.Label + "\" is not a valid number.";
                    return;
                }
            }

            // The model gets the result of Clone, not the combo box item that the rows write into;
            // any non-empty errMsg means the parameters were refused and the window stays open.
            _Profile.useParameters(props.Clone() as ProfileProperties, out string errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                ErrorText.Text = errMsg;
                return;
            }

            DialogResult = true;
        }

        /// <summary>
        /// One editable dimension of a shape: a browsable number or switch of its properties, shown
        /// under its display name.
        /// </summary>
        private class ParameterRow
        {
            private readonly PropertyDescriptor _Descriptor;

            private ParameterRow(PropertyDescriptor descriptor, object props)
            {
                _Descriptor = descriptor;
                // A property with no category, or in the default "Misc" category, shows only its
                // display name; a property named "Radius" in category "Arch" shows as "Arch:
                // Radius".
                Label = string.IsNullOrEmpty(descriptor.Category) || descriptor.Category == "Misc"
                    ? descriptor.DisplayName
                    : descriptor.Category + ": " + descriptor.DisplayName;
                Value = Convert.ToString(descriptor.GetValue(props), CultureInfo.CurrentCulture);
            }

            public string Label { get; }
            public string Value { get; set; }

            public static List<ParameterRow> RowsOf(ProfileProperties props)
            {
                return TypeDescriptor.GetProperties(props)
                    .Cast<PropertyDescriptor>()
                    .Where(d => d.IsBrowsable && !d.IsReadOnly
                        && (d.PropertyType == typeof(double) || d.PropertyType == typeof(int) || d.PropertyType == typeof(bool)))
                    .Select(d => new ParameterRow(d, props))
                    .ToList();
            }

            public bool TryApply(object props)
            {
                try
                {
                    // Convert.ChangeType parses the text into the property's type, in the same
                    // culture the value was shown in. "abc" for a double gives FormatException and
                    // "3000000000" for an int gives OverflowException, and both are reported as
                    // false. Exceptions of other kinds are not caught here.
                    _Descriptor.SetValue(props, Convert.ChangeType(Value, _Descriptor.PropertyType, CultureInfo.CurrentCulture));
                    return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return false;
                }
            }
        }
    }
}
