/*
 * Collects the parameters of a cone primitive in a modeless dialog: two axis endpoints, top and
 * bottom radii, a slice count, and a role picked from a supplied list. Typed properties convert
 * between editor values, which include the window's GlobalOffset, and model coordinates, which do
 * not. When a subscriber is attached, edits raise DataChanged. If the two endpoints coincide or
 * both radii are zero, the affected fields turn reddish and no event is raised. SaveDialogState
 * and LoadDialogState copy the raw editor values to and from a Hashtable.
 */
using devDept.Geometry;
using DevExpress.Xpf.Editors;
using LORRAVIA.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PrimitiveConeWindow.xaml
    /// </summary>
    public partial class PrimitiveConeWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Public delegate field rather than an event. The handlers below do nothing at all, not
        /// even recolouring fields, until something is assigned here.
        /// </summary>
        public EventHandler DataChanged;

        #region Constructors
        public PrimitiveConeWindow(Window parent, Vector3D offset, List<string> roles, bool editMode = false) : base(parent, offset)
        {
            // Makes this window the source for any bindings declared in the XAML.
            DataContext = this;

            InitializeComponent();

            // Edit mode changes only the title and the button caption. Every other setting comes
            // from the XAML.
            if (editMode)
            {
                Title = "Edit Cone";
                okayButton.Content = "OK";
            }

            // Subscribed after InitializeComponent so the named editors exist. All six coordinates
            // share one handler because the check compares both complete endpoints.
            axis0X.EditValueChanged += OnAxisChanged;
            axis0Y.EditValueChanged += OnAxisChanged;
            axis0Z.EditValueChanged += OnAxisChanged;
            axis1X.EditValueChanged += OnAxisChanged;
            axis1Y.EditValueChanged += OnAxisChanged;
            axis1Z.EditValueChanged += OnAxisChanged;
            topRadius.EditValueChanged += OnRadiusChanged;
            bottomRadius.EditValueChanged += OnRadiusChanged;
            slices.EditValueChanged += OnIntChanged;

            // ComboRole reads and sets its selection from these same strings.
            roleComboBox.ItemsSource = roles;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Converts editor values to model space by subtracting GlobalOffset. For example, a
        /// displayed X of 105 with an offset X of 100 gives 5. If any of the three values fails to
        /// convert, the whole point falls back to the origin.
        /// </summary>
        public Point3D Axis0
        {
            get
            {
                Point3D point = Point3D.Origin;
                try
                {
                    point = new Point3D((double)axis0X.Value - GlobalOffset.X,
                        (double)axis0Y.Value - GlobalOffset.Y, (double)axis0Z.Value - GlobalOffset.Z);
                }
                catch (Exception)
                {
                    point = Point3D.Origin;
                }
                return point;
            }
            // Adds the offset back, so reading after writing returns the same point, apart from
            // double/decimal rounding.
            set
            {
                axis0X.Value = (decimal)(value.X + GlobalOffset.X);
                axis0Y.Value = (decimal)(value.Y + GlobalOffset.Y);
                axis0Z.Value = (decimal)(value.Z + GlobalOffset.Z);
            }
        }
        /// <summary>
        /// Same conversion and origin fallback as Axis0, for the other end of the axis.
        /// </summary>
        public Point3D Axis1
        {
            get
            {
                Point3D point = Point3D.Origin;
                try
                {
                    point = new Point3D((double)axis1X.Value - GlobalOffset.X,
                        (double)axis1Y.Value - GlobalOffset.Y, (double)axis1Z.Value - GlobalOffset.Z);
                }
                catch (Exception)
                {
                    point = Point3D.Origin;
                }
                return point;
            }
            set
            {
                axis1X.Value = (decimal)(value.X + GlobalOffset.X);
                axis1Y.Value = (decimal)(value.Y + GlobalOffset.Y);
                axis1Z.Value = (decimal)(value.Z + GlobalOffset.Z);
            }
        }
        public double TopRadius
        {
            get
            {
                // A value that cannot be read counts as zero.
                double value = 0;
                try
                {
                    value = (double)topRadius.Value;
                }
                catch (Exception)
                {
                    value = 0;
                }
                return value;
            }
            set
            {
                topRadius.Value = (decimal)value;
            }
        }
        public double BottomRadius
        {
            get
            {
                double value = 0;
                try
                {
                    value = (double)bottomRadius.Value;
                }
                catch (Exception)
                {
                    value = 0;
                }
                return value;
            }
            set
            {
                bottomRadius.Value = (decimal)value;
            }
        }
        public int Slices
        {
            get
            {
                // Falls back to 1 rather than 0. The cast to int truncates a fractional entry, so
                // 3.7 becomes 3.
                int value = 1;
                try
                {
                    value = (int)slices.Value;
                }
                catch (Exception)
                {
                    value = 1;
                }
                return value;
            }
            set
            {
                slices.Value = (decimal)value;
            }
        }
        public string ComboRole
        {
            // Reads the item currently shown in the selection box. The setter selects by item, so
            // it should be given one of the role strings.
            get { return (string)roleComboBox.SelectionBoxItem; }
            set { roleComboBox.SelectedItem = value; }
        }
        #endregion

        #region Event Methods
        public void OnAxisChanged(object sender, EditValueChangedEventArgs args)
        {
            if (DataChanged != null)
            {
                // Equal endpoints give a zero-length axis. The fields are flagged and subscribers
                // are not notified until the points differ.
                if (Axis0 == Axis1)
                {
                    axis0X.Background = axis0Y.Background = axis0Z.Background = axis1X.Background =
                        axis1Y.Background = axis1Z.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xDC, 0x7D, 0x7D));
                }
                else
                {
                    // The normal background is restored only if the application resource exists as
                    // a SolidColorBrush. Otherwise the current background stays, but the event is
                    // still raised.
                    if (Application.Current.Resources["ProgramTextBoxColor"] is SolidColorBrush brush)
                    {
                        axis0X.Background = axis0Y.Background = axis0Z.Background = axis1X.Background =
                            axis1Y.Background = axis1Z.Background = brush;
                    }

                    DataChanged(this, new EventArgs());
                }
            }
        }
        public void OnIntChanged(object sender, EditValueChangedEventArgs args)
        {
            if (DataChanged != null)
            {
                DataChanged(this, new EventArgs());
            }
        }
        public void OnRadiusChanged(object sender, EditValueChangedEventArgs args)
        {
            if (DataChanged != null)
            {
                // Reads the editors directly rather than through the property fallbacks. Only the
                // case where both radii are zero is rejected, so a pointed cone with one zero
                // radius is accepted.
                if ((double)topRadius.Value == 0 && (double)bottomRadius.Value == 0)
                {
                    topRadius.Background = bottomRadius.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xDC, 0x7D, 0x7D));
                }
                else
                {
                    if (Application.Current.Resources["ProgramTextBoxColor"] is SolidColorBrush brush)
                    {
                        topRadius.Background = bottomRadius.Background = brush;
                    }

                    DataChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Axis points are stored as displayed, with GlobalOffset still included, unlike Axis0 and
        /// Axis1. A model X of 5 with offset 100 is saved as 105. Radii and slices go through their
        /// properties, so they get the same fallbacks.
        /// </summary>
        public override Hashtable SaveDialogState()
        {
            Hashtable expectedState = new Hashtable();
            Point3D pt1 = Point3D.Origin;
            try
            {
                pt1 = new Point3D((double)axis0X.Value, (double)axis0Y.Value, (double)axis0Z.Value);
            }
            catch
            {
                pt1 = Point3D.Origin;
            }

            // Add throws on a duplicate key, which cannot happen here because the table is new on
            // each call.
            expectedState.Add("Axis0", pt1);

            Point3D pt2 = Point3D.Origin;
            try
            {
                pt2 = new Point3D((double)axis1X.Value, (double)axis1Y.Value, (double)axis1Z.Value);
            }
            catch
            {
                pt2 = Point3D.Origin;
            }

            expectedState.Add("Axis1", pt2);
            expectedState.Add("TopRadius", TopRadius);
            expectedState.Add("BottomRadius", BottomRadius);
            expectedState.Add("Slices", Slices);

            return expectedState;
        }
        /// <summary>
        /// Returns false only for a null table. Missing keys leave their editors unchanged. Axis
        /// values are written straight to the editors with no offset adjustment, matching how
        /// SaveDialogState stored them.
        /// </summary>
        public override bool LoadDialogState(Hashtable state)
        {
            bool result = true;

            if (state == null)
            {
                result = false;
            }
            else
            {
                if (state.ContainsKey("Axis0"))
                {
                    // An entry that is not a Point3D is skipped silently.
                    Point3D origin = state["Axis0"] as Point3D;
                    if (origin != null)
                    {
                        axis0X.Value = (decimal)origin.X;
                        axis0Y.Value = (decimal)origin.Y;
                        axis0Z.Value = (decimal)origin.Z;
                    }
                }
                if (state.ContainsKey("Axis1"))
                {
                    Point3D dirVec = state["Axis1"] as Point3D;
                    if (dirVec != null)
                    {
                        axis1X.Value = (decimal)dirVec.X;
                        axis1Y.Value = (decimal)dirVec.Y;
                        axis1Z.Value = (decimal)dirVec.Z;
                    }
                }
                if (state.ContainsKey("TopRadius"))
                {
                    // Unboxing needs the stored object to be exactly a double here, and exactly an
                    // int for Slices. Otherwise an InvalidCastException propagates out of this
                    // method.
                    TopRadius = (double)state["TopRadius"];
                }
                if (state.ContainsKey("BottomRadius"))
                {
                    BottomRadius = (double)state["BottomRadius"];
                }
                if (state.ContainsKey("Slices"))
                {
                    Slices = (int)state["Slices"];
                }

                result = true;
            }

            return result;
        }
        #endregion
    }
}
