/*
 * Backs a modeless dialog for entering a torus primitive, turning its editor fields into typed
 * properties and notifying listeners through DataChanged when a field changes. The owner sets the
 * properties to fill the dialog, listens to DataChanged, and reads the properties back. Center is
 * shifted by GlobalOffset, which is subtracted on read and added on write. The major and minor
 * radius fields are validated for zero, and a zero field is tinted instead of being announced.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA {

    public partial class PrimitiveTorusWindow : ModelessGeometryWindow {
        /// <summary>
        /// Raised only through the handlers below, each of which first checks that someone has
        /// subscribed.
        /// </summary>
        public EventHandler DataChanged;
        /// <summary>
        /// editMode only renames the window and relabels the confirm button. The handlers are
        /// attached after InitializeComponent, when the editor controls exist. The roles list
        /// becomes the combo box's item source.
        /// </summary>
        public PrimitiveTorusWindow(Window parent, Vector3D offset, List<string> roles, bool editMode=false) : base(parent, offset) {
            InitializeComponent();

            if (editMode) {
                Title = "Edit Torus";
                okayButton.Content = "OK";
            }

            centerX.EditValueChanged += OnDoubleChanged;
            centerY.EditValueChanged += OnDoubleChanged;
            centerZ.EditValueChanged += OnDoubleChanged;
            majorRadius.EditValueChanged += OnMajorRadiusChanged;
            minorRadius.EditValueChanged += OnMinorRadiusChanged;
            subdivisions.EditValueChanged += OnIntChanged;
            stacks.EditValueChanged += OnIntChanged;

            var theRoles = roles;
            roleComboBox.ItemsSource = theRoles;
        }


        public Vector3D Center {
            get {
                Vector3D center = new Vector3D(0, 0, 0);
                try {
                    // A failure reading any of the three fields leaves the result at the origin.
                    // Example: with GlobalOffset.Y = -20 and the Y field showing -15, Center.Y is
                    // 5.
                    center = new Vector3D((double)centerX.Value - GlobalOffset.X, (double)centerY.Value - GlobalOffset.Y, (double)centerZ.Value - GlobalOffset.Z);
                } catch (Exception e) { }
                return center;
            }
            set {
                centerX.Value = (decimal)(value.X + GlobalOffset.X);
                centerY.Value = (decimal)(value.Y + GlobalOffset.Y);
                centerZ.Value = (decimal)(value.Z + GlobalOffset.Z);
            }
        }
        public double MajorRadius {
            get {
                double r = 0;
                try {
                    r = (double)majorRadius.Value;
                } catch(Exception e) {
                    r = 0.0;
                }
                return r;
            }
            set {
                majorRadius.Value = (decimal)value;
            }
        }
        public double MinorRadius {
            get {
                double r = 0;
                try {
                    r = (double)minorRadius.Value;
                } catch (Exception e) {
                    r = 0;
                }
                return r;
            }
            set {
                minorRadius.Value = (decimal)value;
            }
        }
        public int Subdivisions {
            get {
                int n = 1;
                try {
                    // Casting the decimal truncates it toward zero, so 7.9 becomes 7. A failed
                    // read gives 1.
                    n = (int)(subdivisions.Value);
                } catch (Exception e) {
                    n = 1;
                }
                return n;
            }
            set {
                subdivisions.Value = (decimal)value;
            }
        }
        public int Stacks {
            get {
                int n = 1;
                try {
                    n = (int)(stacks.Value);
                } catch (Exception e) {
                    n = 1;
                }
                return n;
            }
            set {
                stacks.Value = (decimal)value;
            }
        }
        public string ComboRole {
            // Reads the item shown in the closed combo box and gives null if it is not a string.
            // The setter selects through SelectedItem instead.
            get { return roleComboBox.SelectionBoxItem as string; }
            set { roleComboBox.SelectedItem = value; }
        }

        /// <summary>
        /// Center, subdivision and stack edits are forwarded with no value check.
        /// </summary>
        public void OnDoubleChanged(object sender, RoutedEventArgs args) {
            if(DataChanged != null) {
                DataChanged(this, new EventArgs());
            }
        }
        public void OnIntChanged(object sender, RoutedEventArgs args) {
            if (DataChanged != null) {
                DataChanged(this, new EventArgs());
            }
        }

        public void OnMajorRadiusChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args) {
            decimal value = args.NewValue == null ? 0.00M : (decimal)args.NewValue;

            if (DataChanged != null) {
                // Equality on decimal ignores scale, so any zero value matches, while negative
                // radii pass as nonzero. A zero major radius is tinted reddish and DataChanged is
                // not raised.
                if (value.Equals(0.00M)) {
                    majorRadius.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                } else {
                    // Restores the usual field colour from the application resources, if that
                    // resource is a SolidColorBrush, before announcing the change.
                    SolidColorBrush brush = System.Windows.Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
                    if (brush != null) {
                        majorRadius.Background = brush;
                    }

                    DataChanged(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Same zero rule as OnMajorRadiusChanged, applied to the minor radius field.
        /// </summary>
        public void OnMinorRadiusChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args) {
            // A null value from the editor is read as zero.
            decimal value = args.NewValue == null ? 0.00M : (decimal)args.NewValue;

            if (DataChanged != null) {
                if (value.Equals(0.00M)) {
                    minorRadius.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                } else {
                    SolidColorBrush brush = System.Windows.Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
                    if (brush != null) {
                        minorRadius.Background = brush;
                    }

                    DataChanged(this, new EventArgs());
                }
            }
        }
    }
}
