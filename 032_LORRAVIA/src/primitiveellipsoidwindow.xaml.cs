/*
 * Drives a modeless editor for an ellipsoid primitive: spin editors for centre, three radii, three
 * rotation angles, slices and stacks feed a preview mesh kept in unrotated form. Centre edits
 * translate that mesh by the per-axis change, radius edits scale it from the previous radii, and
 * slices/stacks edits or a radius leaving zero rebuild it through EllipsoidHelperCommands. Edits
 * then raise DataChanged, and rotation edits set AnglesChanged only while that call runs; the mesh
 * itself is never rotated here. Editors hold coordinates plus GlobalOffset, while Center works
 * without it. The M key or toggle button switches the viewport manipulator between translating and
 * scaling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Eyeshot3DView;
using LORRAVIA.UserInterface;
using LORRAVIA.ViewModel;

namespace LORRAVIA
{
    /// <summary>
    /// PrimitiveEllipsoidWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PrimitiveEllipsoidWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Public delegate field rather than an event. The radius editor handlers do nothing while
        /// it is null, and the radius setters use the same null test to decide whether they must
        /// scale the mesh themselves.
        /// </summary>
        public EventHandler DataChanged;

        public PrimitiveEllipsoidWindow(Window parent, Vector3D offset, List<string> roles, bool editMode = false) : base(parent, offset)
        {
            // Set before InitializeComponent so bindings created from the XAML resolve against
            // this window.
            DataContext = this;

            InitializeComponent();

            if (editMode)
            {
                Title = "Edit Ellipsoid";
                okayButton.Content = "OK";
            }

#pragma warning disable CS0618 // Disable obsolete warning since DevEx made this "internal"
            // Handlers are attached after InitializeComponent, so values the XAML assigns while
            // the controls are built do not move, scale or rebuild the mesh.
            centerX.EditValueChanged += OnCenterSpinEditChanged;
            centerY.EditValueChanged += OnCenterSpinEditChanged;
            centerZ.EditValueChanged += OnCenterSpinEditChanged;

            radiusX.EditValueChanged += OnRadiusXSpinEditChanged;
            radiusY.EditValueChanged += OnRadiusYSpinEditChanged;
            radiusZ.EditValueChanged += OnRadiusZSpinEditChanged;

            rotateX.EditValueChanged += OnRotationSpinEditChanged;
            rotateY.EditValueChanged += OnRotationSpinEditChanged;
            rotateZ.EditValueChanged += OnRotationSpinEditChanged;

            slices.EditValueChanged += OnSlicesStacksSpinEditChanged;
            stacks.EditValueChanged += OnSlicesStacksSpinEditChanged;
#pragma warning restore CS0618

            // Hook roles
            List<string> roleNameList = roles;
            // The caller's list is used directly as the item source, not copied.
            roleComboBox.ItemsSource = roleNameList;
        }

        /// <summary>
        /// Centre in model coordinates: editor values minus GlobalOffset, so with offset X = 100 an
        /// editor showing 105 gives X = 5.
        /// </summary>
        public Point3D Center
        {
            get
            {
                Point3D point = new Point3D(0, 0, 0);
                // If reading any editor throws, the origin is returned instead.
                try
                {
                    point = new Point3D((double)centerX.Value - GlobalOffset.X,
                        (double)centerY.Value - GlobalOffset.Y,
                        (double)centerZ.Value - GlobalOffset.Z);
                }
                catch (Exception) { }
                return point;
            }

            set
            {
                // The old centre is read before the editors are written, so an unchanged centre
                // writes nothing.
                Point3D oldPoint = new Point3D((double)centerX.Value - GlobalOffset.X,
                        (double)centerY.Value - GlobalOffset.Y,
                        (double)centerZ.Value - GlobalOffset.Z);

                if (oldPoint != value)
                {
                    // Adds the offset back, so a centre X of 5 with offset X = 100 is shown as
                    // 105.
                    centerX.Value = (decimal)(value.X + GlobalOffset.X);
                    centerY.Value = (decimal)(value.Y + GlobalOffset.Y);
                    centerZ.Value = (decimal)(value.Z + GlobalOffset.Z);

                    // Writing each editor also raises OnCenterSpinEditChanged, which translates
                    // the mesh by that axis's change, so no further move is made here.
                }
            }
        }

        public int Slices
        {
            get
            {
                // Falls back to 1 when the editor value cannot be read.
                int val = 1;
                try
                {
                    val = (int)slices.Value;
                }
                catch (Exception) { val = 1; }
                return val;
            }

            set
            {
                if ((double)slices.Value != value)
                {
                    slices.Value = (decimal)value;

                    // A new slice count changes the mesh layout, so the mesh is rebuilt from the
                    // current centre and radii rather than transformed.
                    UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                }
            }
        }

        public int Stacks
        {
            get
            {
                int val = 1;
                try
                {
                    val = (int)stacks.Value;
                }
                catch (Exception) { val = 1; }
                return val;
            }

            set
            {
                if ((double)stacks.Value != value)
                {
                    stacks.Value = (decimal)value;

                    // Same rebuild as for Slices, since the stack count also changes the mesh
                    // layout.
                    UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                }
            }
        }

        public double RadiusX
        {
            get
            {
                // Falls back to 0 when the editor value cannot be read; the other radius and
                // rotation getters follow the same pattern.
                double val = 0;
                try
                {
                    val = (double)radiusX.Value;
                }
                catch (Exception) { val = 0; }
                return val;
            }

            set
            {
                double oldVal = (double)radiusX.Value;
                if (oldVal != value)
                {
                    // Captured before the editor write, because afterwards Radii already reports
                    // the new X radius.
                    double[] oldRadii = Radii;

                    radiusX.Value = (decimal)value;

                    // A mesh built with a zero or negative radius cannot be scaled back out of it.
                    // For example, going from 0 to 2 gives no usable scale ratio, so the mesh is
                    // rebuilt.
                    if (oldVal <= 0)
                    {
                        // const error -> must regen
                        UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                    }
                    // With a DataChanged handler attached, the editor's change handler has already
                    // scaled the mesh.
                    else if (DataChanged == null)
                    {
                        // Without a DataChanged handler, the editor's change handler returns
                        // early, so only this call keeps the mesh in step.
                        EllipsoidHelperCommands.ScaleUnRotatedEllipsoid(this, oldRadii);
                    }
                }
            }
        }

        public double RadiusY
        {
            get
            {
                double val = 0;
                try
                {
                    val = (double)radiusY.Value;
                }
                catch (Exception) { val = 0; }
                return val;
            }

            set
            {
                double oldVal = (double)radiusY.Value;
                if (oldVal != value)
                {
                    // Same ordering as RadiusX: the old radii must be read before the Y editor
                    // changes.
                    double[] oldRadii = Radii;

                    radiusY.Value = (decimal)value;

                    if (oldVal <= 0)
                    {
                        // const error -> must regen
                        UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                    }
                    else if (DataChanged == null)
                    {
                        EllipsoidHelperCommands.ScaleUnRotatedEllipsoid(this, oldRadii);
                    }
                }
            }
        }

        public double RadiusZ
        {
            get
            {
                double val = 0;
                try
                {
                    val = (double)radiusZ.Value;
                }
                catch (Exception) { val = 0; }
                return val;
            }

            set
            {
                double oldVal = (double)radiusZ.Value;
                if (oldVal != value)
                {
                    // Same ordering as RadiusX: the old radii must be read before the Z editor
                    // changes.
                    double[] oldRadii = Radii;

                    radiusZ.Value = (decimal)value;

                    if (oldVal <= 0)
                    {
                        // const error -> must regen
                        UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                    }
                    else if (DataChanged == null)
                    {
                        EllipsoidHelperCommands.ScaleUnRotatedEllipsoid(this, oldRadii);
                    }
                }
            }
        }

        /// <summary>
        /// A fresh array on each read, so callers may overwrite an entry (as the radius handlers
        /// do) without affecting the editors.
        /// </summary>
        public double[] Radii
        {
            get => new double[] { RadiusX, RadiusY, RadiusZ };
        }

        public double RotateX
        {
            get
            {
                double val = 0;
                try
                {
                    val = (double)rotateX.Value;
                }
                catch (Exception) { val = 0; }
                return val;
            }

            set
            {
                if ((double)rotateX.Value != value)
                {
                    double[] delta = RotateAngles;
                    // Only the editor is written; OnRotationSpinEditChanged then runs and raises
                    // DataChanged with AnglesChanged set.
                    rotateX.Value = (decimal)value;
                }
            }
        }

        public double RotateY
        {
            get
            {
                double val = 0;
                try
                {
                    val = (double)rotateY.Value;
                }
                catch (Exception) { val = 0; }
                return val;
            }

            set
            {
                if ((double)rotateY.Value != value)
                {
                    double[] delta = RotateAngles;
                    rotateY.Value = (decimal)value;
                }
            }
        }

        public double RotateZ
        {
            get
            {
                double val = 0;
                try
                {
                    val = (double)rotateZ.Value;
                }
                catch (Exception) { val = 0; }
                return val;
            }

            set
            {
                if ((double)rotateZ.Value != value)
                {
                    double[] delta = RotateAngles;
                    rotateZ.Value = (decimal)value;
                }
            }
        }
        public double[] RotateAngles
        {
            get => new double[] { RotateX, RotateY, RotateZ };
        }

        public string ComboRole
        {
            // Reads the item currently shown in the combo box, while the setter selects by item; a
            // value not in the role list selects nothing.
            get => (string)roleComboBox.SelectionBoxItem;

            set => roleComboBox.SelectedItem = value;
        }

        public void OnCenterSpinEditChanged(object sender, EditValueChangedEventArgs args)
        {
            if (!(sender is LORRAVIASpinEdit senderSpinEdit))
                return;

            // A null old or new value counts as 0. For example, old 3 and new 5.5 give dif = 2.5,
            // moving the mesh 2.5 along that editor's axis.
            double dif = (double)((args.NewValue == null ? 0M : (decimal)args.NewValue) - (args.OldValue == null ? 0M : (decimal)args.OldValue));

            // The mesh is moved in place; with no mesh yet, only the DataChanged signal below
            // happens.
            if (senderSpinEdit.Equals(centerX))
                UnrotatedEllipsoid?.Translate(dif, 0, 0);
            else if (senderSpinEdit.Equals(centerY))
                UnrotatedEllipsoid?.Translate(0, dif, 0);
            else if (senderSpinEdit.Equals(centerZ))
                UnrotatedEllipsoid?.Translate(0, 0, dif);

            // Signal any data changed flags
            DataChanged?.Invoke(this, new EventArgs());
        }

        public void OnRotationSpinEditChanged(object sender, EditValueChangedEventArgs args)
        {
            if (!(sender is LORRAVIASpinEdit senderSpinEdit))
                return;

            // We set the new rotations angles in the editors ourselves
            // so we don't need to update with them here.
            double oldVal = Convert.ToDouble(args.OldValue);
            double[] delta = RotateAngles;

            if (senderSpinEdit.Equals(rotateX))
                delta[0] = oldVal;
            else if (senderSpinEdit.Equals(rotateY))
                delta[1] = oldVal;
            else if (senderSpinEdit.Equals(rotateZ))
                delta[2] = oldVal;

            // True only for the duration of the DataChanged call, so listeners can tell a rotation
            // edit apart from the other edits.
            AnglesChanged = true;
            // Signal any data changed flags
            DataChanged?.Invoke(this, new EventArgs());
            AnglesChanged = false;
        }

        public void OnSlicesStacksSpinEditChanged(object sender, EventArgs args)
        {
            // Rebuilt rather than transformed, because slice and stack counts change the mesh
            // layout.
            UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);

            // Signal any data changed flags
            DataChanged?.Invoke(this, new EventArgs());
        }

        public void OnRadiusXSpinEditChanged(object sender, EditValueChangedEventArgs args)
        {
            double currVal = Convert.ToDouble(args.NewValue);
            double oldVal = Convert.ToDouble(args.OldValue);

            // With no DataChanged handler attached, the RadiusX setter handles the mesh update
            // itself.
            if (DataChanged != null)
            {
                // A zero radius is flagged in red and stops here: the mesh is left as it was and
                // no change is signalled.
                if (currVal.Equals(0d))
                {
                    radiusX.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                    return;
                }

                // Restores the program's normal editor background once the value is non-zero, if
                // that resource exists as a SolidColorBrush.
                if (Application.Current.Resources[@"ProgramTextBoxColor"] is SolidColorBrush brush)
                {
                    radiusX.Background = brush;
                }

                // The previous edit was zero and left the mesh untouched, so scaling from it is
                // not possible; the mesh is rebuilt instead.
                if (oldVal == 0)
                {
                    // const error -> must regen
                    UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                }
                else
                {
                    // Rebuilds the radii from before this edit: for current radii (4, 2, 2) and
                    // oldVal 2, oldRadii becomes (2, 2, 2).
                    double[] oldRadii = Radii;
                    oldRadii[0] = oldVal;
                    EllipsoidHelperCommands.ScaleUnRotatedEllipsoid(this, oldRadii);
                }

                DataChanged(this, new EventArgs());
            }
        }

        public void OnRadiusYSpinEditChanged(object sender, EditValueChangedEventArgs args)
        {
            double currVal = Convert.ToDouble(args.NewValue);
            double oldVal = Convert.ToDouble(args.OldValue);

            if (DataChanged != null)
            {
                // Same zero check as the X handler: the editor turns red and nothing else happens.
                if (currVal.Equals(0d))
                {
                    radiusY.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                    return;
                }

                if (Application.Current.Resources[@"ProgramTextBoxColor"] is SolidColorBrush brush)
                {
                    radiusY.Background = brush;
                }

                if (oldVal == 0)
                {
                    // const error -> must regen
                    UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                }
                else
                {
                    // Swaps the Y entry back to its pre-edit value, giving the helper the radii
                    // from before this change.
                    double[] oldRadii = Radii;
                    oldRadii[1] = oldVal;
                    EllipsoidHelperCommands.ScaleUnRotatedEllipsoid(this, oldRadii);
                }

                DataChanged(this, new EventArgs());
            }
        }

        public void OnRadiusZSpinEditChanged(object sender, EditValueChangedEventArgs args)
        {
            double currVal = Convert.ToDouble(args.NewValue);
            double oldVal = Convert.ToDouble(args.OldValue);

            if (DataChanged != null)
            {
                // Same zero check as the X handler: the editor turns red and nothing else happens.
                if (currVal.Equals(0d))
                {
                    radiusZ.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125));
                    return;
                }


                if (Application.Current.Resources[@"ProgramTextBoxColor"] is SolidColorBrush brush)
                {
                    radiusZ.Background = brush;
                }

                if (oldVal == 0)
                {
                    // const error -> must regen
                    UnrotatedEllipsoid = EllipsoidHelperCommands.CreateUnRotatedEllipsoid(this, Center, Radii);
                }
                else
                {
                    // Swaps the Z entry back to its pre-edit value, giving the helper the radii
                    // from before this change.
                    double[] oldRadii = Radii;
                    oldRadii[2] = oldVal;
                    EllipsoidHelperCommands.ScaleUnRotatedEllipsoid(this, oldRadii);
                }

                DataChanged(this, new EventArgs());
            }
        }

        public override Hashtable SaveDialogState()
        {
            Hashtable hashtable = new Hashtable();

            Point3D point = Point3D.Origin;
            try
            {
                // Stores raw editor values, GlobalOffset included, which matches LoadDialogState
                // writing them straight back to the editors.
                point = new Point3D((double)(double)centerX.Value,
                            (double)(double)centerY.Value,
                            (double)(double)centerZ.Value);
            }
            catch
            {
                // Any failure reading the editors stores the origin.
                point = Point3D.Origin;
            }
            hashtable.Add("Center", point);
            // Slices through RotateZ go through their getters, so unreadable editors store the
            // getters' fallback values. The role selection is not saved.
            hashtable.Add("Slices", Slices);
            hashtable.Add("Stacks", Stacks);
            hashtable.Add("RadiusX", RadiusX);
            hashtable.Add("RadiusY", RadiusY);
            hashtable.Add("RadiusZ", RadiusZ);
            hashtable.Add("RotateX", RotateX);
            hashtable.Add("RotateY", RotateY);
            hashtable.Add("RotateZ", RotateZ);

            return hashtable;
        }

        /// <summary>
        /// Returns false only for a null table; any non-null table returns true whatever keys it
        /// holds. Each key is optional, and a value of the wrong type makes its cast throw.
        /// </summary>
        public override bool LoadDialogState(Hashtable state)
        {
            bool success = true;

            if (state == null)
            {
                success = false;
            }
            else
            {
                if (state.ContainsKey("Center"))
                {
                    // Written to the editors directly without offset conversion, and each write
                    // raises OnCenterSpinEditChanged, which translates the mesh.
                    Point3D point = state["Center"] as Point3D;
                    if (point != null)
                    {
                        centerX.Value = (decimal)point.X;
                        centerY.Value = (decimal)point.Y;
                        centerZ.Value = (decimal)point.Z;
                    }
                }
                if (state.ContainsKey("Slices"))
                {
                    // Restored after the centre because this setter rebuilds the mesh from Center
                    // and Radii.
                    Slices = (int)state["Slices"];
                }
                if (state.ContainsKey("Stacks"))
                {
                    Stacks = (int)state["Stacks"];
                }
                if (state.ContainsKey("RadiusX"))
                {
                    // Goes through the setter, so the mesh is scaled or rebuilt exactly as for a
                    // programmatic radius change.
                    RadiusX = (double)state["RadiusX"];
                }
                if (state.ContainsKey("RadiusY"))
                {
                    RadiusY = (double)state["RadiusY"];
                }
                if (state.ContainsKey("RadiusZ"))
                {
                    RadiusZ = (double)state["RadiusZ"];
                }
                if (state.ContainsKey("RotateX"))
                {
                    // Only the editors change here; rotation reaches listeners through DataChanged
                    // with AnglesChanged set.
                    RotateX = (double)state["RotateX"];
                }
                if (state.ContainsKey("RotateY"))
                {
                    RotateY = (double)state["RotateY"];
                }
                if (state.ContainsKey("RotateZ"))
                {
                    RotateZ = (double)state["RotateZ"];
                }

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Preview mesh in unrotated form: translated and scaled in place by the handlers, and
        /// replaced whenever it is rebuilt.
        /// </summary>
        public Mesh UnrotatedEllipsoid { get; set; }

        /// <summary>
        /// Set only inside OnRotationSpinEditChanged, around its DataChanged call.
        /// </summary>
        public bool AnglesChanged { get; private set; }

        /// <summary>
        /// Handler for if the Toggle button is clicked
        /// </summary>
        protected void toggleButtonHandler(object sender, RoutedEventArgs args)
        {
            ToggleTranslateScale();
        }

        public void ToggleTranslateScale()
        {
            // Assumes the active document view is a CADDocumentViewModel; otherwise document is
            // null and the next line throws.
            CADDocumentViewModel document = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            EllipsoidDraggingControl dragControl = document.EllipsoidDraggingCtrl;
            LORRAVIAViewportLayout activeViewportLayout = document.CADProjectViewContext.ViewportLayout;

            // Requests the opposite of the current scaling mode, then labels the button from the
            // manipulator's state after the toggle.
            dragControl.ToggleAndUpdateHint(!activeViewportLayout.CustomObjectManipulator.CanScale);
            if (activeViewportLayout.CustomObjectManipulator.CanScale)
            {
                toggleButton.Content = "Scaling (M)";
            }
            else
            {
                toggleButton.Content = "Translating (M)";
            }
        }

        protected override void on_key_pressed(object sender, KeyEventArgs e)
        {
            // The base handling runs first; M is then marked handled so nothing else acts on it.
            base.on_key_pressed(sender, e);
            if (e.Key == Key.M)
            {
                e.Handled = true;
                ToggleTranslateScale();
            }
        }

        /// <summary>
        /// Covers key presses arriving as Windows Forms events, with the same M behaviour as
        /// on_key_pressed.
        /// </summary>
        public override void OnKeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyPressed(sender, e);
            if (e.KeyCode == System.Windows.Forms.Keys.M)
            {
                e.Handled = true;
                ToggleTranslateScale();
            }
        }
    }
}
