/*
 * Lets the user build or edit a sphere mesh through spin edits for center, radius, slices and
 * stacks, plus method, shape, recursion and winding settings. Center and radius changes move the
 * existing Sphere mesh by translating or scaling it. Slice, stack and generation-setting changes
 * replace the mesh through SphereHelperCommands.CreateSphere. The spin edits hold coordinates that
 * include GlobalOffset, which Center subtracts. Most changes raise DataChanged, and whether it has
 * subscribers also decides which path scales the mesh for a radius change. Dialog state
 * round-trips through a Hashtable, and the M key toggles the viewport manipulator between
 * translating and scaling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Serialization;
using System.Xml.Linq;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Labels;
using Geom = devDept.Geometry;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows.Input.StylusPlugIns;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PrimitiveSphereWindow.xaml
    /// </summary>

    public partial class PrimitiveSphereWindow : ModelessGeometryWindow
    {
        /////////////////////// Member Variables ///////////////////////

        private SphereCreationMethods _method = SphereCreationMethods.UV_SPHERE;
        /// <summary>
        /// Generation settings start as UV_SPHERE, ICOSAHEDRON, recursion 4 and counter-clockwise.
        /// Their setters rebuild the mesh only when the value actually changes.
        /// </summary>
        private SphereShapes _shape = SphereShapes.ICOSAHEDRON;
        private int _recursion = 4;
        private bool _clockwise = false;
        /// <summary>
        /// This is a public delegate field rather than an event. The handlers check it for null
        /// before calling, and the radius code uses its presence to choose whether the setter or
        /// the spin handler does the scaling.
        /// </summary>
        public EventHandler DataChanged;

        /////////////////////// Lifetime ///////////////////////

        public PrimitiveSphereWindow(Window parent, Geom.Vector3D offset, List<string> roles, bool editMode = false)
            : base(parent, offset)
        {

            // Bindings in the markup resolve against this window's own properties, such as Method
            // and Shape.
            this.DataContext = this;
            this.InitializeComponent();
            if (editMode)
            {
                this.Title = "Edit Sphere";
                this.okayButton.Content = "OK";
            }

            // The three center spins share one handler, which translates the mesh along the axis
            // of whichever spin sent the change.
            this.centerX.EditValueChanged += OnCenterSpinEditChanged;

            this.centerY.EditValueChanged += OnCenterSpinEditChanged;

            this.centerZ.EditValueChanged += OnCenterSpinEditChanged;

            this.radius.EditValueChanged += OnRadiusSpinEditChanged;

            this.slices.EditValueChanged += OnSlicesStacksSpinEditChanged;

            this.stacks.EditValueChanged += OnSlicesStacksSpinEditChanged;

            // The caller's list is used directly as the combo's items, so the available roles are
            // exactly the strings passed in.
            var roleList = roles;
            this.roleComboBox.ItemsSource = roleList;
        }

        /////////////////////// Callbacks ///////////////////////

        public Geom.Point3D Center
        {
            get
            {
                // If any spin value cannot be read, the catch leaves the origin. Otherwise the
                // result is spin value minus GlobalOffset; for example, a spin showing 105 with
                // GlobalOffset.X 100 gives X = 5.
                Geom.Point3D C = new Geom.Point3D(0, 0, 0);
                try
                {
                    C = new Geom.Point3D(
                            (double)this.centerX.Value - this.GlobalOffset.X,
                            (double)this.centerY.Value - this.GlobalOffset.Y,
                            (double)this.centerZ.Value - this.GlobalOffset.Z
                        );
                }
                catch (Exception) { }

                return C;
            }
            set
            {
                // C is the current center in the same offset-free coordinates that the getter
                // uses.
                Geom.Point3D C =
                    new Geom.Point3D(
                            (double)this.centerX.Value - this.GlobalOffset.X,
                            (double)this.centerY.Value - this.GlobalOffset.Y,
                            (double)this.centerZ.Value - this.GlobalOffset.Z
                        );

                if (C != value)
                {
                    // The handlers are detached while the spins are written, so that three
                    // per-axis translations are not applied on top of the single translation
                    // below.
                    this.centerX.EditValueChanged -= OnCenterSpinEditChanged;
                    this.centerY.EditValueChanged -= OnCenterSpinEditChanged;
                    this.centerZ.EditValueChanged -= OnCenterSpinEditChanged;
                    this.centerX.Value = (decimal)(value.X + this.GlobalOffset.X);
                    this.centerY.Value = (decimal)(value.Y + this.GlobalOffset.Y);
                    this.centerZ.Value = (decimal)(value.Z + this.GlobalOffset.Z);
                    this.centerX.EditValueChanged += OnCenterSpinEditChanged;
                    this.centerY.EditValueChanged += OnCenterSpinEditChanged;
                    this.centerZ.EditValueChanged += OnCenterSpinEditChanged;

                    // P is read back from the spins after the decimal round-trip, so the mesh
                    // moves by what the spins actually hold rather than by the raw value.
                    Geom.Point3D P =
                    new Geom.Point3D(
                        (double)this.centerX.Value - this.GlobalOffset.X,
                        (double)this.centerY.Value - this.GlobalOffset.Y,
                        (double)this.centerZ.Value - this.GlobalOffset.Z
                    );

                    // The spin edits are written with OnCenterSpinEditChanged detached, so the
                    // mesh is translated only here.
                    this.Sphere?.Translate
                    (
                        P.X - C.X,
                        P.Y - C.Y,
                        P.Z - C.Z
                    );

                    // Only the center setter raises DataChanged from here; writing the spins did
                    // not, because their handlers were detached.
                    this.OnDataChanged(this, new EventArgs());
                }
            }
        }

        public double Radius
        {
            get
            {
                // An unreadable spin value yields a radius of 0, which the setter and the spin
                // handler treat as "no sphere to scale".
                double r = 0;
                try
                {
                    r = (double)this.radius.Value;
                }
                catch (Exception)
                {
                    r = 0;
                }

                return r;
            }
            set
            {
                double oldRadius = (double)this.radius.Value;
                if (oldRadius != value)
                {
                    this.radius.Value = (decimal)value;

                    // A previous radius of zero or less cannot give a scale factor, so a new
                    // sphere is built at the current center instead, and the method returns
                    // without raising DataChanged.
                    if (oldRadius <= 0)
                    {
                        this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, value);
                        return;
                    }

                    // Scaling here happens only when DataChanged has no subscribers, because
                    // OnRadiusSpinEditChanged scales only when it has some. For example, going
                    // from radius 2 to 3 scales by 1.5 about Center.
                    if (this.DataChanged == null)
                        this.Sphere?.Scale(this.Center, value / oldRadius);
                }
            }
        }

        public int Slices
        {
            get
            {
                // Returns 1 if the spin value cannot be read; Stacks follows the same rule.
                int s = 1;
                try
                {
                    s = (int)this.slices.Value;
                }
                catch (Exception)
                {
                    s = 1;
                }

                return s;
            }
            set
            {
                // The int is compared with the spin's value converted to double. On any difference
                // the spin is written and the whole mesh is rebuilt, because a new slice count
                // changes the mesh's vertex layout.
                if ((double)this.slices.Value != value)
                {
                    this.slices.Value = value;

                    this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);
                }
            }
        }

        public int Stacks
        {
            get
            {
                int s = 1;
                try
                {
                    s = (int)this.stacks.Value;
                }
                catch (Exception)
                {
                    s = 1;
                }

                return s;
            }
            set
            {
                if ((double)this.stacks.Value != value)
                {
                    this.stacks.Value = value;

                    this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);
                }
            }
        }

        public SphereCreationMethods Method
        {
            get { return this._method; }
            set
            {
                if (this._method != value)
                {
                    // The field is assigned before the rebuild, and CreateSphere receives this
                    // window along with the current Center and Radius.
                    this._method = value;
                    this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);

                    this.NotifyPropertyChanged("Method");
                    this.OnDataChanged(this, new EventArgs());
                }
            }
        }

        public SphereShapes Shape
        {
            get { return this._shape; }
            set
            {
                if (this._shape != value)
                {
                    this._shape = value;
                    this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);

                    // Shape, like Method, both notifies bindings and raises DataChanged after
                    // rebuilding.
                    this.NotifyPropertyChanged("Shape");
                    this.OnDataChanged(this, new EventArgs());
                }
            }
        }

        public int Recursion
        {
            get { return this._recursion; }
            set
            {
                if (this._recursion != value)
                {
                    // Unlike Method and Shape, Recursion raises no property-change notification,
                    // only DataChanged; Clockwise does the same.
                    this._recursion = value;
                    this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);

                    this.OnDataChanged(this, new EventArgs());
                }
            }
        }

        public bool Clockwise
        {
            get { return this._clockwise; }
            set
            {
                if (this._clockwise != value)
                {
                    this._clockwise = value;
                    this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);

                    this.OnDataChanged(this, new EventArgs());
                }
            }
        }


        public String ComboRole
        {
            get
            {
                // Returns what the combo box currently displays, cast to string.
                return (string)this.roleComboBox.SelectionBoxItem;
            }
            set
            {
                this.roleComboBox.SelectedItem = value;
            }
        }

        public void OnCenterSpinEditChanged(object sender,
            DevExpress.Xpf.Editors.EditValueChangedEventArgs args)
        {
            // Events from senders that are not LORRAVIASpinEdit are ignored, so no translation
            // happens for them.
            if ((sender as UserInterface.LORRAVIASpinEdit) == null)
                return;

            // The change is NewValue minus OldValue, both as decimal; a cleared field gives null,
            // which is handled like zero.
            double change = (double)((args.NewValue == null ? 0M : (decimal)args.NewValue) - (args.OldValue == null ? 0M : (decimal)args.OldValue));

            // Only the axis of the sending spin moves. For example, centerY going from 10 to 12.5
            // translates the mesh by (0, 2.5, 0).
            if (sender.Equals(this.centerX))
            {
                this.Sphere?.Translate(change, 0, 0);
            }
            else if (sender.Equals(this.centerY))
            {
                this.Sphere?.Translate(0, change, 0);
            }
            else if (sender.Equals(this.centerZ))
            {
                this.Sphere?.Translate(0, 0, change);
            }

            if (this.DataChanged != null)
                this.DataChanged(this, new EventArgs());
        }

        public void OnSlicesStacksSpinEditChanged(object sender,
            DevExpress.Xpf.Editors.EditValueChangedEventArgs args)
        {
            // Any slice or stack change rebuilds the whole mesh from the current Center and Radius
            // instead of transforming it.
            this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);

            if (this.DataChanged != null)
                this.DataChanged(this, new EventArgs());
        }

        public void OnRadiusSpinEditChanged(object sender,
            DevExpress.Xpf.Editors.EditValueChangedEventArgs args)
        {
            double newradius = Convert.ToDouble(args.NewValue);
            double oldradius = Convert.ToDouble(args.OldValue);

            // The handler does anything only while DataChanged has subscribers; otherwise the
            // Radius setter is the path that scales.
            if (this.DataChanged != null)
            {
                // A zero radius turns the field red and returns early, leaving the mesh unchanged
                // and raising no event.
                if (newradius.Equals(0))
                {
                    this.radius.Background = new SolidColorBrush(Color.FromArgb(255, 220, 125, 125)); // red
                    return;
                }
                else
                {
                    // A non-zero radius restores the application's "ProgramTextBoxColor" brush
                    // when that resource exists and is a SolidColorBrush.
                    SolidColorBrush sBrush =
                        System.Windows.Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
                    if (sBrush != null)
                    {
                        this.radius.Background = sBrush;
                    }
                }

                // Coming from zero there is no ratio to scale by, so a new sphere is built.
                // Otherwise the mesh is scaled about Center by the ratio; for example, going from
                // 4 to 2 gives a factor of 0.5.
                if (oldradius == 0)
                {
                    this.Sphere = LORRAVIA.ViewModel.SphereHelperCommands.CreateSphere(this, this.Center, this.Radius);
                }
                else
                {
                    this.Sphere?.Scale(this.Center, newradius / oldradius);
                }

                this.DataChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Forwards sender and arguments unchanged, and does nothing when there are no subscribers.
        /// </summary>
        public void OnDataChanged(object sender, EventArgs args)
        {
            if (this.DataChanged != null)
                this.DataChanged(sender, args);
        }

        // Save the state of the dialog to a hash table
        public override System.Collections.Hashtable SaveDialogState()
        {
            System.Collections.Hashtable state = new System.Collections.Hashtable();

            // Unlike the Center property, the saved center is the raw spin value, including
            // GlobalOffset. If any spin cannot be read, the origin is saved.
            Geom.Point3D center = Geom.Point3D.Origin; 
            try
            {
                center = new Geom.Point3D(
                    (double)this.centerX.Value,
                    (double)this.centerY.Value,
                    (double)this.centerZ.Value);
            }
            catch
            {
                center = Geom.Point3D.Origin;
            }

            state.Add("Center", center);

            state.Add("Radius", this.Radius);

            state.Add("Slices", this.Slices);

            state.Add("Stacks", this.Stacks);

            // Enums are stored as ints; LoadDialogState unboxes them straight back to the enum
            // types.
            state.Add("Method", (int)this.Method);

            state.Add("Shape", (int)this.Shape);

            state.Add("Recursion", this.Recursion);

            state.Add("Clockwise", this.Clockwise);

            state.Add("ComboRole", this.ComboRole);

            return state;
        }

        // Load the state of the dialog from a hash table
        public override bool LoadDialogState(System.Collections.Hashtable state)
        {
            // A null table returns false. Otherwise the result is true even if no keys are
            // present, because each key is optional.
            bool result = true;
            if (state == null)
            {
                result = false;
            }
            else
            {
                if (state.ContainsKey("Center"))
                {
                    // The center is written straight into the spins, matching the raw,
                    // offset-including values that SaveDialogState stores.
                    Geom.Point3D center = state["Center"] as Geom.Point3D;
                    if (center != null)
                    {
                        this.centerX.Value = (decimal)center.X;
                        this.centerY.Value = (decimal)center.Y;
                        this.centerZ.Value = (decimal)center.Z;
                    }
                }

                // Each stored value must have the type SaveDialogState put there, because these
                // casts unbox directly. The center is loaded first, so the rebuilds triggered by
                // the setters below use the restored center.
                if (state.ContainsKey("Radius"))
                    this.Radius = (double)state["Radius"];

                if (state.ContainsKey("Slices"))
                    this.Slices = (int)state["Slices"];

                if (state.ContainsKey("Stacks"))
                    this.Stacks = (int)state["Stacks"];

                if (state.ContainsKey("Method"))
                    this.Method = (SphereCreationMethods)state["Method"];

                if (state.ContainsKey("Shape"))
                    this.Shape = (SphereShapes)state["Shape"];

                if (state.ContainsKey("Recursion"))
                    this.Recursion = (int)state["Recursion"];

                if (state.ContainsKey("Clockwise"))
                    this.Clockwise = (bool)state["Clockwise"];

                if (state.ContainsKey("ComboRole"))
                    this.ComboRole = state["ComboRole"] as string;

                result = true;
            }

            return result;
        }

        /// <summary>
        /// The mesh that the window edits. Every use goes through ?., so a null Sphere simply skips
        /// translating and scaling.
        /// </summary>
        public devDept.Eyeshot.Entities.Mesh Sphere { get; set; }

        protected void toggleButtonHandler(object sender, RoutedEventArgs args)
        {
            ToggleTranslateScale();
        }

        public void ToggleTranslateScale()
        {
            // The manipulator's current CanScale is negated and passed on. The button label is
            // then set from the resulting state, so it shows the mode now in effect.
            var docView = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
            docView.SphereDraggingCtrl.ToggleAndUpdateHint(
                       !docView.CADProjectViewContext.ViewportLayout.CustomObjectManipulator.CanScale);
            if (docView.CADProjectViewContext.ViewportLayout.CustomObjectManipulator.CanScale)
                toggleButton.Content = "Scaling (M)";
            else
                toggleButton.Content = "Translating (M)";
        }

        protected override void on_key_pressed(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The base handling runs first; M is then marked handled so that it only toggles the
            // manipulator mode.
            base.on_key_pressed(sender, e);

            if (e.Key == System.Windows.Input.Key.M)
            {
                e.Handled = true;
                ToggleTranslateScale();
            }
        }

        /// <summary>
        /// Gives the same M toggle for key events that arrive as Windows Forms events rather than
        /// WPF ones.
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
