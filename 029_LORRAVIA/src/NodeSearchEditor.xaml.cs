/*
 * A search editor control whose NodeSearchEditorViewModel lives in DataContext. Each time the view
 * model reports a change to Text, it raises its own TextChanged event. A listener such as
 * EntityScheduleControlView.OnSearchEditorTextChanged, which refreshes its grid, can subscribe to
 * that event without knowing about the view model. It also offers helpers that move keyboard focus
 * from an inner element through the GeneralLib extensions.
 */
using DevExpress.Xpf.Editors;
using GeneralLib.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Bars;

namespace LORRAVIA {
	/// <summary>
	/// Interaction logic for NodeSearchEditor.xaml
	/// </summary>
	public partial class NodeSearchEditor : UserControl {
		#region DependencyProperties

		public NodeSearchTokenTemplateSelector SearchTokenTemplateSelector {
			get { return GetValue(SearchTokenTemplateSelectorProperty) as NodeSearchTokenTemplateSelector; }
			set { SetValue(SearchTokenTemplateSelectorProperty, value); }
		}
		public static readonly DependencyProperty SearchTokenTemplateSelectorProperty =
			 DependencyProperty.Register(nameof(SearchTokenTemplateSelector), typeof(NodeSearchTokenTemplateSelector), typeof(NodeSearchEditor),
				  new FrameworkPropertyMetadata(null));

		#endregion

		#region Events

		public event EventHandler TextChanged;
		protected void OnTextChanged(EventArgs e) {
			this.TextChanged?.Invoke(this, e);
		}
		#endregion
		protected NodeSearchEditorViewModel ViewModel {
			get => DataContext as NodeSearchEditorViewModel;
			set => DataContext = value;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// Ignores a change to the same instance. It then moves the Text handler from the old
			// view model to the new one, so only the shown model raises TextChanged.
			if(e.OldValue == e.NewValue) { return; }
			if(e.Property == DataContextProperty) {
				if(e.OldValue is NodeSearchEditorViewModel viewModelOld) {
					viewModelOld.PropertyChangedExtended -= OnViewModelTextChanged;
				}
				if(e.NewValue is NodeSearchEditorViewModel viewModelNew) {
					viewModelNew.PropertyChangedExtended += OnViewModelTextChanged;
				}
			}
		}
		private void OnViewModelTextChanged(object sender, PropertyChangedExtendedEventArgs e) {
			// nameof is resolved at compile time, so this comparison works even when ViewModel is
			// null.
			if(e.PropertyName == nameof(ViewModel.Text)) {
				// Passes the view model's change arguments on as the event arguments of
				// TextChanged.
				OnTextChanged(e);
			}
		}

		readonly string PART_PROPERTY_PATH_COMPONENT_VALUE_EDIT_NAME = "PART_ComponentValueEdit";
		readonly string PART_PROPERTY_OPERATOR_EDIT_NAME = "PART_PropertyOperatorEdit";
		readonly string PART_STAGE_SEARCH_MODE_EDIT_NAME = "PART_StageSearchModeEdit";
		readonly string PART_STAGE_FROM_EDIT_NAME = "PART_StageFromEdit";
		readonly string PART_STAGE_TO_EDIT_NAME = "PART_StageToEdit";
		public NodeSearchEditor() {
			InitializeComponent();
		}

		public void OnBackspaceHandleTokenDeletion(TextEdit edit) {
		}

		/// <summary>
		/// Delegates to the MoveFocusPrev extension on the element, so focus leaves the given inner
		/// element backwards.
		/// </summary>
		public void MoveFocusPrev<T>(T innerElement) where T : UIElement {
			innerElement.MoveFocusPrev();
		}
		public void MoveFocusNext<T>(T innerElement) where T : UIElement {
			innerElement.MoveFocusNext();
		}
	}
}
