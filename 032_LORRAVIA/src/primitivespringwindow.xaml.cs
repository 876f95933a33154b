/*
 * Backs a modeless dialog for entering a spring primitive by exposing its editor fields as typed
 * properties and raising DataChanged when a field is edited. The owner can fill the fields through
 * the property setters, subscribe to DataChanged to react to each edit, and read the values back
 * through the getters. Center is shifted by the base window's GlobalOffset in both directions, so
 * the fields show offset coordinates while the property holds unshifted ones. Radius, wire radius
 * and turns are checked for zero: a zero field is tinted and its edit is not announced.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA {
    public partial class PrimitiveSpringWindow : ModelessGeometryWindow {
        /// <summary>
        /// Raised after an edit. Every handler below checks for subscribers first, so with no
        /// subscriber even the zero tinting is skipped.
        /// </summary>
        public EventHandler DataChanged;

        /// <summary>
        /// editMode only changes the window title and the confirm button's label. The handlers are
        /// attached after InitializeComponent, once the editor controls exist. The roles list is
        /// used directly as the combo box's item source.
        /// </summary>
        public PrimitiveSpringWindow(Window parent, Vector3D offset, List<string> roles, bool editMode=false) : base(parent, offset) {
            InitializeComponent();

            if (editMode) {
                Title = "Edit Spring";
                okayButton.Content = "OK";
            }

            centerX.EditValueChanged += OnDoubleChanged;
            centerY.EditValueChanged += OnDoubleChanged;
            centerZ.EditValueChanged += OnDoubleChanged;
            radius.EditValueChanged += OnRadiusChanged;
            wireRadius.EditValueChanged += OnWireRadiusChanged;
            sides.EditValueChanged += OnIntChanged;
            rings.EditValueChanged += OnIntChanged;
            pitch.EditValueChanged += OnDoubleChanged;
            turns.EditValueChanged += OnTurnsChanged;

            var theRoles = roles;
            roleComboBox.ItemsSource = theRoles;
        }

        public Vector3D Center {
            get {
                Vector3D center = new Vector3D(0, 0, 0);
                try {
                    // All three fields are read in one expression, so a failure on any of them
                    // leaves the whole result at the origin instead of a partly filled vector.
                    // Example: with GlobalOffset.X = 100 and the X field showing 105, Center.X is
                    // 5.
                    center = new Vector3D((double)centerX.Value - GlobalOffset.X, (double)centerY.Value - GlobalOffset.Y, (double)centerZ.Value - GlobalOffset.Z);
                } catch (Exception e) { }
                return center;
            }
            set {
                // Adds the offset back, the inverse of the getter, so a point written here reads
                // back the same apart from decimal rounding.
                centerX.Value = (decimal)(value.X + GlobalOffset.X);
                centerY.Value = (decimal)(value.Y + GlobalOffset.Y);
                centerZ.Value = (decimal)(value.Z + GlobalOffset.Z);
            }
        }
        public double Radius {
            get {
                double r = 0;
                try {
                    // Any exception while reading or converting the field makes the getter return
                    // 0.
                    r = (double)radius.Value;
                } catch (Exception e) {
                    r = 0;
                }
                return r;
            }
            set {
                radius.Value = (decimal)value;
            }
        }
        public double WireRadius {
            get {
                double r = 0;
                try {
                    r = (double)wireRadius.Value;
                } catch (Exception e) {
                    r = 0;
                }
                return r;
            }
            set {
                wireRadius.Value = (decimal)value;
            }
        }
        public int Sides {
            get {
                int n = 1;
                try { 
                    // The decimal is truncated toward zero, so 3.7 gives 3. A failed read gives 1,
                    // not 0.
                    n = (int)(sides.Value);
                } catch (Exception e) {
                    n = 1;
                }
                return n;
            }
            set {
                sides.Value = (decimal)value;
            }
        }
        public int Rings {
            get {
                int n = 1;
                try {
                    n = (int)(rings.Value);
                } catch (Exception e) {
                    n = 1;
                }
                return n;
            }
            set {
                rings.Value = (decimal)value;
            }
        }
        public double Pitch {
            get {
                double r = 0;
                try {
                    r = (double)pitch.Value;
                } catch (Exception e) {
                    r = 0;
                }
                return r;
            }
            set {
                pitch.Value = (decimal)value;
            }
        }
        public double Turns {
            get {
                double r = 0;
                try {
                    r = (double)turns.Value;
                } catch (Exception e) {
                    r = 0;
                }
                return r;
            }
            set {
                turns.Value = (decimal)value;
            }
        }
        public string ComboRole {
            // Reads SelectionBoxItem, the item the closed combo box displays, and gives null if
            // that item is not a string.
            get { return roleComboBox.SelectionBoxItem as string; }
            set { roleComboBox.SelectedItem = value; }
        }

        /// <summary>
        /// Center and pitch edits are forwarded as they are, with no zero check.
        /// </summary>
        public void OnDoubleChanged(object sender, EventArgs args) {
            if (DataChanged != null) {
                DataChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Sides and rings edits use the same plain forwarding.
        /// </summary>
        public void OnIntChanged(object sender, EventArgs args) {
            if (DataChanged != null) {
                DataChanged(this, new EventArgs());
            }
        }

        public void OnRadiusChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args) {
            // A cleared field gives a null NewValue, which is handled like zero.
            decimal value = args.NewValue == null ? 0M : (decimal)args.NewValue;

            if(DataChanged != null) {
                // Decimal equality ignores scale, so 0 and 0.00 both match, while negative values
                // count as nonzero and pass through. A zero radius gets a reddish background, and
                // DataChanged is not raised, so listeners are not told of it.
                if (value.Equals(0.00M)) {
                    radius.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                } else {
                    // Restores the normal field colour from the application resources. If that
                    // resource is missing or not a SolidColorBrush, the red tint stays, but the
                    // event is still raised.
                    SolidColorBrush brush = System.Windows.Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
                    if (brush != null) {
                        radius.Background = brush;
                    }

                    DataChanged(this, new EventArgs());
                }
            }
        }
        public void OnWireRadiusChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args) {
            // Same rule as OnRadiusChanged, applied to the wire radius field.
            decimal value = args.NewValue == null ? 0M : (decimal)args.NewValue;

            if (DataChanged != null) {
                if (value.Equals(0.00M)) {
                    wireRadius.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                } else {
                    SolidColorBrush brush = System.Windows.Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
                    if (brush != null) {
                        wireRadius.Background = brush;
                    }

                    DataChanged(this, new EventArgs());
                }
            }
        }
        public void OnTurnsChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args) {
            // Same rule for turns: a zero count is flagged and not announced, while fractional
            // counts such as 2.5 pass through.
            decimal value = args.NewValue == null ? 0M : (decimal)args.NewValue;

            if (DataChanged != null) {
                if (value.Equals(0.00M)) {
                    turns.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                } else {
                    SolidColorBrush brush = System.Windows.Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
                    if (brush != null) {
                        turns.Background = brush;
                    }

                    DataChanged(this, new EventArgs());
                }
            }
        }
    }
}
