/*
 * A WPF modeless dialog that collects a cylinder's two axis endpoints, a radius, a slice count and
 * a role. Its spin editors show coordinates shifted by GlobalOffset. Editor changes go through
 * three handlers, which raise DataChanged only when a listener is attached. Before raising it, the
 * radius and axis handlers give invalid input a reddish background and skip the event. The
 * properties convert between model coordinates and displayed values, while SaveDialogState and
 * LoadDialogState keep the displayed values in a Hashtable under fixed keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

using DevExpress.Xpf.Editors;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;

using LORRAVIA.UserInterface;

namespace LORRAVIA {
	/// <summary>
	/// Interaction logic for PrimitiveCylinder.xaml
	/// </summary>
	public partial class PrimitiveCylinderWindow : ModelessGeometryWindow {
		#region EventHandler declaration
		/// <summary>
		/// Public delegate field that the handlers test for null. With no subscriber, they also
		/// skip the background colouring.
		/// </summary>
		public EventHandler DataChanged;
		#endregion
		/// <summary>
		/// editMode only changes the title and button text. The roles list becomes the combo box's
		/// item source.
		/// </summary>
		public PrimitiveCylinderWindow(System.Windows.Window parent, Vector3D offset, List<string> roles, bool editMode = false) : base(parent, offset) {
			this.DataContext = this;

			InitializeComponent();

			if(editMode) {
				this.Title = "Edit Cylinder";
				this.okayButton.Content = "OK";
			}

			// All six axis editors share one handler, because the check for identical endpoints
			// depends on every coordinate.
			this.axis0X.EditValueChanged += OnAxisChanged;
			this.axis0Y.EditValueChanged += OnAxisChanged;
			this.axis0Z.EditValueChanged += OnAxisChanged;
			this.axis1X.EditValueChanged += OnAxisChanged;
			this.axis1Y.EditValueChanged += OnAxisChanged;
			this.axis1Z.EditValueChanged += OnAxisChanged;
			this.radius.EditValueChanged += OnRadiusChanged;
			this.slices.EditValueChanged += OnIntChanged;

			List<string> roleCombo = roles;
			roleComboBox.ItemsSource = roleCombo;
		}

		#region Properties
		/// <summary>
		/// The getter maps displayed values to model space by subtracting GlobalOffset: a displayed
		/// X of 110 with an offset X of 100 gives 10. If the conversion fails, it returns the
		/// origin. The setter adds the offset back.
		/// </summary>
		public Point3D Axis0 {
			get {
				Point3D axis0Vals = Point3D.Origin;
				try {
					axis0Vals = new Point3D((double)this.axis0X.Value - GlobalOffset.X, (double)this.axis0Y.Value - GlobalOffset.Y, (double)this.axis0Z.Value - GlobalOffset.Z);
				} catch(Exception e) {
					axis0Vals = Point3D.Origin;
				}

				return axis0Vals;
			}

			set {
				this.axis0X.Value = (decimal)(value.X + GlobalOffset.X);
				this.axis0Y.Value = (decimal)(value.Y + GlobalOffset.Y);
				this.axis0Z.Value = (decimal)(value.Z + GlobalOffset.Z);
			}
		}

		public Point3D Axis1 {
			get {
				Point3D axis1Vals = Point3D.Origin;
				try {
					axis1Vals = new Point3D((double)this.axis1X.Value - GlobalOffset.X, (double)this.axis1Y.Value - GlobalOffset.Y, (double)this.axis1Z.Value - GlobalOffset.Z);
				} catch(Exception e) {
					axis1Vals = Point3D.Origin;
				}

				return axis1Vals;
			}

			set {
				this.axis1X.Value = (decimal)(value.X + GlobalOffset.X);
				this.axis1Y.Value = (decimal)(value.Y + GlobalOffset.Y);
				this.axis1Z.Value = (decimal)(value.Z + GlobalOffset.Z);
			}
		}

		/// <summary>
		/// Falls back to 0 when the editor value can't be converted, which is the same value the
		/// radius handler treats as invalid.
		/// </summary>
		public double Radius {
			get {
				double userRad = 0;
				try {
					userRad = (double)this.radius.Value;
				} catch(Exception e) {
					userRad = 0;
				}

				return userRad;
			}

			set {
				this.radius.Value = (decimal)value;
			}
		}

		/// <summary>
		/// Falls back to 1 when the editor value can't be converted.
		/// </summary>
		public int Slices {
			get {
				int userSlices = 1;
				try {
					userSlices = (int)this.slices.Value;
				} catch(Exception e) {
					userSlices = 1;
				}

				return userSlices;
			}

			set {
				this.slices.Value = (decimal)value;
			}
		}

		/// <summary>
		/// Reads the item shown in the selection box but writes SelectedItem.
		/// </summary>
		public string ComboRole
		{
			get
			{
				return (string)roleComboBox.SelectionBoxItem;
			}

			set
			{
				roleComboBox.SelectedItem = value;
			}
		}
		#endregion

		#region OnChanged Event Handlers
		public void OnRadiusChanged(object sender, EditValueChangedEventArgs args) {
			// A null new value counts as zero, so a cleared editor is also coloured as invalid and
			// raises no event.
			decimal newVal = args.NewValue == null ? decimal.Zero : (decimal)args.NewValue;

			if(this.DataChanged != null) {
				if(newVal.Equals(decimal.Zero)) {
					this.radius.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 220, 125, 125));
				} else {
					// Restores the themed brush from the application resources. If that resource
					// is missing, the reddish background stays.
					SolidColorBrush RFCSpinEdit = Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
					if(RFCSpinEdit != null) {
						this.radius.Background = RFCSpinEdit;
					}

					DataChanged(this, new System.EventArgs());
				}
			}
		}

		public void OnIntChanged(object sender, System.EventArgs args) {
			if(this.DataChanged != null) {
				DataChanged(this, new System.EventArgs());
			}
		}

		public void OnAxisChanged(object sender, System.EventArgs args) {
			if(this.DataChanged != null) {
				// Compares the endpoints in model space. Equal endpoints would give a zero-length
				// axis, so all six editors are coloured and no event is raised.
				if(this.Axis0 == this.Axis1) {
					this.axis1Z.Background = this.axis1Y.Background = this.axis1X.Background = this.axis0Z.Background = this.axis0Y.Background = this.axis0X.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 220, 125, 125));
				} else {
					SolidColorBrush RFCSpinEdit = Application.Current.Resources["ProgramTextBoxColor"] as SolidColorBrush;
					if(RFCSpinEdit != null) {
						this.axis1Z.Background = this.axis1Y.Background = this.axis1X.Background = this.axis0Z.Background = this.axis0Y.Background = this.axis0X.Background = RFCSpinEdit;
					}
					DataChanged(this, new System.EventArgs());
				}
			}
		}
		#endregion

		/// <summary>
		/// Stores the displayed coordinates without subtracting GlobalOffset, unlike the Axis0 and
		/// Axis1 getters. Any conversion failure falls back to the origin.
		/// </summary>
		public override System.Collections.Hashtable SaveDialogState() {
			System.Collections.Hashtable state = new System.Collections.Hashtable();

			Point3D axis0Vals = Point3D.Origin;
			try {
				axis0Vals = new Point3D((double)this.axis0X.Value, (double)this.axis0Y.Value, (double)this.axis0Z.Value);
			} catch(Exception e) {
				axis0Vals = Point3D.Origin;
			}

			Point3D axis1Vals = Point3D.Origin;
			try {
				axis1Vals = new Point3D((double)this.axis1X.Value, (double)this.axis1Y.Value, (double)this.axis1Z.Value);
			} catch(Exception e) {
				axis1Vals = Point3D.Origin;
			}

			state.Add("Axis0", axis0Vals);
			state.Add("Axis1", axis1Vals);
			state.Add("Radius", this.Radius);
			state.Add("Slices", this.Slices);
			return state;
		}

		/// <summary>
		/// Writes the stored axis values straight into the editors. A state saved under the same
		/// offset therefore restores the same display.
		/// </summary>
		public override bool LoadDialogState(System.Collections.Hashtable state) {
			bool isLoaded = true;

			if(state == null) {
				isLoaded = false;
			} else {
				if(state.ContainsKey("Axis0")) {
					// Entries that are not Point3D become null and are skipped.
					Point3D axis0Value = state["Axis0"] as Point3D;
					if(axis0Value != null) {
						this.axis0X.Value = (decimal)axis0Value.X;
						this.axis0Y.Value = (decimal)axis0Value.Y;
						this.axis0Z.Value = (decimal)axis0Value.Z;
					}
				}

				if(state.ContainsKey("Axis1")) {
					Point3D axis1Value = state["Axis1"] as Point3D;
					if(axis1Value != null) {
						this.axis1X.Value = (decimal)axis1Value.X;
						this.axis1Y.Value = (decimal)axis1Value.Y;
						this.axis1Z.Value = (decimal)axis1Value.Z;
					}
				}

				if(state.ContainsKey("Radius")) {
					// Radius and Slices are unboxed directly, so an entry of another type throws
					// here.
					this.Radius = (double)state["Radius"];
				}

				if(state.ContainsKey("Slices")) {
					this.Slices = (int)state["Slices"];
				}

				// Reports success whenever the table is non-null, even if it holds none of the
				// keys.
				isLoaded = true;
			}

			return isLoaded;
		}

	}
}
