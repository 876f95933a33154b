/*
 * Shows a material picker whose view model is built from a map of material IDs to name and colour
 * pairs. On OK, the view model's selected IDs are copied into SelectedMaterialIDs before the base
 * OK handler closes the dialog. Every view-model property change is re-raised as a single
 * "MaterialSelectionChanged" notification, whatever its name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CADModelSpace3D;
using DFN3DModel;
using LORRAVIA;
using Tooler;

namespace DFN3D
{
	/// <summary>
	/// Interaction logic for MaterialSelectionDialog.xaml
	/// </summary>
	public partial class MaterialSelectionDialog : ToolWindow
	{
		#region Public properties

		/// <summary>
		/// Starts empty and stays empty after Cancel, because only OkayButtonHandler assigns it.
		/// </summary>
		public IList<string> SelectedMaterialIDs { get; set; } = new List<string>();

		#endregion Public properties

		#region Public ctor

		public MaterialSelectionDialog(Window parent,
			IDictionary<string, Tuple<string, Color>> MaterialID2Name)
			: base(parent)
		{
			_VM = new MaterialSelectionViewModel(MaterialID2Name);
			this.DataContext = _VM;
			if (_VM != null)
			{
				_VM.PropertyChanged += _VM_PropertyChanged;
			}
			InitializeComponent();
		}


		#endregion Public ctor

		#region Protected methods

		protected override void OnClosed(EventArgs e)
		{
			if (_VM != null)
			{
				_VM.PropertyChanged -= _VM_PropertyChanged;
			}
			base.OnClosed(e);
		}

		#endregion Protected methods

		#region Private methods

		private void _VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			NotifyPropertyChanged("MaterialSelectionChanged");
		}

		private void OkayButtonHandler(object sender, RoutedEventArgs e)
		{
			SelectedMaterialIDs = _VM.GetSelectedMaterialIDs();
			base.OKButtonHandler(sender, e);
		}

		private void CustomCancelButtonHandler(object sender, RoutedEventArgs e)
		{
			base.CancelButtonHandler(sender, e);
		}

		/// <summary>
		/// Subscribed in the constructor and unsubscribed in OnClosed.
		/// </summary>
		private MaterialSelectionViewModel _VM { get; set; }

		#endregion Private methods

	}
}
