/*
 * Hosts a DevExpress grid of schedule entities and their stages, and keeps it in step with an
 * EntityScheduleControlViewModel held in DataContext. Stage-related switches are dependency
 * properties, and IsStagedMode fills in the ones the host left unset. When the DataContext
 * changes, the view moves its PropertyChangedExtended handlers from the old view model to the new
 * one and pushes IsShowStageColumns across. After that, changes to the current stage, the stage
 * filter or the search text call RefreshData on the grid so its rows are rebuilt.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Editors;
using GeneralLib.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace LORRAVIA {
	/// <summary>
	/// Interaction logic for EntityScheduleControlView.xaml
	/// </summary>
	public partial class EntityScheduleControlView : UserControl{
		#region Dependency Properties
		public IEnumerable MainMenuItemLinksSource {
			get { return GetValue(MainMenuItemLinksSourceProperty) as IEnumerable; }
			set { SetValue(MainMenuItemLinksSourceProperty, value); }
		}
		public static readonly DependencyProperty MainMenuItemLinksSourceProperty =
			 DependencyProperty.Register(nameof(MainMenuItemLinksSource), typeof(IEnumerable), typeof(EntityScheduleControlView));

		public DataTemplateSelector MainMenuItemTemplateSelector {
			get { return GetValue(MainMenuItemTemplateSelectorProperty) as DataTemplateSelector; }
			set { SetValue(MainMenuItemTemplateSelectorProperty, value); }
		}
		public static readonly DependencyProperty MainMenuItemTemplateSelectorProperty =
			 DependencyProperty.Register(nameof(MainMenuItemTemplateSelector), typeof(DataTemplateSelector), typeof(EntityScheduleControlView));

		public DataTemplate AppliedPropertyTemplate {
			get { return GetValue(AppliedPropertyTemplateProperty) as DataTemplate; }
			set { SetValue(AppliedPropertyTemplateProperty, value); }
		}
		public static readonly DependencyProperty AppliedPropertyTemplateProperty =
			 DependencyProperty.Register(nameof(AppliedPropertyTemplate), typeof(DataTemplate), typeof(EntityScheduleControlView));

		public DataTemplateSelector AppliedPropertyTemplateSelector {
			get { return GetValue(AppliedPropertyTemplateSelectorProperty) as DataTemplateSelector; }
			set { SetValue(AppliedPropertyTemplateSelectorProperty, value); }
		}
		public static readonly DependencyProperty AppliedPropertyTemplateSelectorProperty =
			 DependencyProperty.Register(nameof(AppliedPropertyTemplateSelector), typeof(DataTemplateSelector), typeof(EntityScheduleControlView));

		public bool IsStagedMode {
			get { return (bool)GetValue(IsStagedModeProperty); }
			set { SetValue(IsStagedModeProperty, value); }
		}
		public static readonly DependencyProperty IsStagedModeProperty =
			 DependencyProperty.Register(nameof(IsStagedMode), typeof(bool), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(true, OnIsStagedModePropertyChanged));
		/// <summary>
		/// Sets defaults for the four stage-related properties from the new mode: staged mode gives
		/// auto-fit off and the other three on, and non-staged mode gives the reverse. Each
		/// property is changed only when ReadLocalValue shows no local value, so a value set in
		/// XAML or through SetValue always wins. SetCurrentValue leaves bindings in place. The
		/// property defaults (false, true, true, true) already match staged mode, so the default
		/// IsStagedMode of true needs no callback.
		/// </summary>
		private static void OnIsStagedModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			EntityScheduleControlView view = d as EntityScheduleControlView;
			if(view != null) {
				if(e.Property == IsStagedModeProperty) {
					if((bool)e.NewValue) {
						// For example, switching IsStagedMode to false while
						// AllowStageColumnsAutoFit has no local value turns auto-fit on.
						if(view.ReadLocalValue(AllowStageColumnsAutoFitProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(AllowStageColumnsAutoFitProperty, false);
						}
						if(view.ReadLocalValue(AllowHighlightCurrentStageProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(AllowHighlightCurrentStageProperty, true);
						}
						if(view.ReadLocalValue(AllowStagedSelectionProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(AllowStagedSelectionProperty, true);
						}
						if(view.ReadLocalValue(IsShowStageColumnsProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(IsShowStageColumnsProperty, true);
						}
					} else {
						if(view.ReadLocalValue(AllowStageColumnsAutoFitProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(AllowStageColumnsAutoFitProperty, true);
						}
						if(view.ReadLocalValue(AllowHighlightCurrentStageProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(AllowHighlightCurrentStageProperty, false);
						}
						if(view.ReadLocalValue(AllowStagedSelectionProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(AllowStagedSelectionProperty, false);
						}
						if(view.ReadLocalValue(IsShowStageColumnsProperty) == DependencyProperty.UnsetValue) {
							view.SetCurrentValue(IsShowStageColumnsProperty, false);
						}
					}
				}
			}
		}

		public Style EntityIconStyle {
			get { return GetValue(EntityIconStyleProperty) as Style; }
			set { SetValue(EntityIconStyleProperty, value); }
		}
		public static readonly DependencyProperty EntityIconStyleProperty =
			 DependencyProperty.Register(nameof(EntityIconStyle), typeof(Style), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(null));

		public ICommand NodeDeleteButtonCommand {
			get { return GetValue(NodeDeleteButtonCommandProperty) as ICommand; }
			set { SetValue(NodeDeleteButtonCommandProperty, value); }
		}
		public static readonly DependencyProperty NodeDeleteButtonCommandProperty =
			 DependencyProperty.Register(nameof(NodeDeleteButtonCommand), typeof(ICommand), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(null));

		public EntityScheduleStageHeaderTemplateSelector StageHeaderTemplateSelector {
			get { return GetValue(StageHeaderTemplateSelectorProperty) as EntityScheduleStageHeaderTemplateSelector; }
			set { SetValue(StageHeaderTemplateSelectorProperty, value); }
		}
		public static readonly DependencyProperty StageHeaderTemplateSelectorProperty =
			 DependencyProperty.Register(nameof(StageHeaderTemplateSelector), typeof(EntityScheduleStageHeaderTemplateSelector), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(null));

		public bool AllowStageColumnsAutoFit {
			get { return (bool)GetValue(AllowStageColumnsAutoFitProperty); }
			set { SetValue(AllowStageColumnsAutoFitProperty, value); }
		}
		public static readonly DependencyProperty AllowStageColumnsAutoFitProperty =
			 DependencyProperty.Register(nameof(AllowStageColumnsAutoFit), typeof(bool), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(false));

		public bool AllowHighlightCurrentStage {
			get { return (bool)GetValue(AllowHighlightCurrentStageProperty); }
			set { SetValue(AllowHighlightCurrentStageProperty, value); }
		}
		public static readonly DependencyProperty AllowHighlightCurrentStageProperty =
			 DependencyProperty.Register(nameof(AllowHighlightCurrentStage), typeof(bool), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(true));

		public bool AllowStagedSelection {
			get { return (bool)GetValue(AllowStagedSelectionProperty); }
			set { SetValue(AllowStagedSelectionProperty, value); }
		}
		public static readonly DependencyProperty AllowStagedSelectionProperty =
			 DependencyProperty.Register(nameof(AllowStagedSelection), typeof(bool), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(true));

		public PopupMenu EntityContextMenu {
			get { return GetValue(EntityContextMenuProperty) as PopupMenu; }
			set { SetValue(EntityContextMenuProperty, value); }
		}
		public static readonly DependencyProperty EntityContextMenuProperty =
			 DependencyProperty.Register(nameof(EntityContextMenu), typeof(PopupMenu), typeof(EntityScheduleControlView));

		public PopupMenu EntityStageContextMenu {
			get { return GetValue(EntityStageContextMenuProperty) as PopupMenu; }
			set { SetValue(EntityStageContextMenuProperty, value); }
		}
		public static readonly DependencyProperty EntityStageContextMenuProperty =
			 DependencyProperty.Register(nameof(EntityStageContextMenu), typeof(PopupMenu), typeof(EntityScheduleControlView));

		public bool IsShowStageColumns {
			get { return (bool)GetValue(IsShowStageColumnsProperty); }
			set { SetValue(IsShowStageColumnsProperty, value); }
		}
		public static readonly DependencyProperty IsShowStageColumnsProperty =
			 DependencyProperty.Register(nameof(IsShowStageColumns), typeof(bool), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(true, OnIsShowStageColumnsPropertyChanged));
		/// <summary>
		/// Pushes the value into the current view model. The view model is only read here, so a
		/// null DataContext just skips the copy, and OnDataContextChanged copies the value later.
		/// </summary>
		private static void OnIsShowStageColumnsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if(d is EntityScheduleControlView view) {
				if(e.Property == IsShowStageColumnsProperty) {
					// Returns when the old and new values are equal, so the view model is not
					// assigned the value it already has.
					if((bool)e.NewValue == (bool)e.OldValue) { return; }
					if(view.ViewModel != null) {
						view.ViewModel.IsShowStageColumns = (bool)e.NewValue;
					}
				}
			}
		}

		public NodeSearchTokenTemplateSelector SearchTokenTemplateSelector {
			get { return GetValue(SearchTokenTemplateSelectorProperty) as NodeSearchTokenTemplateSelector; }
			set { SetValue(SearchTokenTemplateSelectorProperty, value); }
		}
		public static readonly DependencyProperty SearchTokenTemplateSelectorProperty =
			 DependencyProperty.Register(nameof(SearchTokenTemplateSelector), typeof(NodeSearchTokenTemplateSelector), typeof(EntityScheduleControlView),
				  new FrameworkPropertyMetadata(null));
		#endregion



		/// <summary>
		/// Is null when the DataContext is null or of another type. Assigning it replaces
		/// DataContext, which raises DataContextChanged.
		/// </summary>
		protected EntityScheduleControlViewModel ViewModel {
			get => DataContext as EntityScheduleControlViewModel;
			set => DataContext = value;
		}



		public EntityScheduleControlView() {
			InitializeComponent();
		}

		//WARNING: This is done when as a result of something external (parent control) changing the viewmodel for this view.
		//DO NOT USE THIS HANDLER TO MODIFY THE VIEW MODEL INTERNALLY
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// Ignores a change to the same instance, so handlers are not detached and attached
			// twice.
			if(e.OldValue == e.NewValue) { return; }
			if(e.Property == DataContextProperty) {
				// Detaches from the old view model first, so a model that is no longer shown
				// cannot keep refreshing this grid.
				if(e.OldValue is EntityScheduleControlViewModel viewModelOld) {
					viewModelOld.PropertyChangedExtended -= OnIsDisplayOnlyEntitiesActiveInCurrentStageChanged;
					viewModelOld.PropertyChangedExtended -= OnCurrentStageChanged;
				}
				if(e.NewValue is EntityScheduleControlViewModel viewModelNew) {
					viewModelNew.PropertyChangedExtended += OnCurrentStageChanged;
					viewModelNew.PropertyChangedExtended += OnIsDisplayOnlyEntitiesActiveInCurrentStageChanged;
					// The IsShowStageColumns callback fires only on a change, so a new view model
					// would otherwise keep its own value rather than this view's current one.
					viewModelNew.IsShowStageColumns = IsShowStageColumns;
				}
			}
		}

		/// <summary>
		/// Sets the grid cell text in order. A null text starts as the inactive placeholder, then
		/// an entity shows its Name. A stage shows either the placeholder or its
		/// AppliedPropertyName, depending on IsActive. Any other value keeps its text, or the
		/// placeholder if it had none.
		/// </summary>
		private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e) {
			if(e.DisplayText == null) { 
				e.DisplayText = EntityStageViewModel.INACTIVE_FILTER_TEXT; 
			}
			if(e.Value is EntityViewModel entity) {
				e.DisplayText = entity.Name;
			}
			if(e.Value is EntityStageViewModel stage) {
				// For example, a stage with IsActive false shows INACTIVE_FILTER_TEXT even though
				// it may have an applied property name.
				if(!stage.IsActive) {
					e.DisplayText = EntityStageViewModel.INACTIVE_FILTER_TEXT;
				} else {
					e.DisplayText = stage.AppliedPropertyName;
				}
			}
		}
		/// <summary>
		/// Rebuilds the grid rows each time the search text changes, so the visible entities follow
		/// the current search.
		/// </summary>
		private void OnSearchEditorTextChanged(object sender, EventArgs e) {
			EntityScheduleGrid.RefreshData();
		}
		private void OnIsDisplayOnlyEntitiesActiveInCurrentStageChanged(object sender, PropertyChangedExtendedEventArgs e) {
			// Reacts only to the filter flag, since other view model properties do not change
			// which rows are shown.
			if(e.PropertyName == nameof(EntityScheduleControlViewModel.IsDisplayOnlyEntitiesActiveInCurrentStage)) {
				EntityScheduleGrid.RefreshData();
			}
		}

		private void OnCurrentStageChanged(object sender, PropertyChangedExtendedEventArgs e) {
			if(e.PropertyName == nameof(EntityScheduleControlViewModel.CurrentStage)) {
				// The current stage matters to the rows only while the grid is limited to entities
				// active in that stage, so the grid is left as it is otherwise.
				if(ViewModel != null && ViewModel.IsDisplayOnlyEntitiesActiveInCurrentStage) {
					EntityScheduleGrid.RefreshData();
				}
			}
		}

		private void OnGridItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e) {
			// Resizes the actions column to fit its content each time the grid gets a new items
			// source.
			EntityScheduleGridView.BestFitColumn(EntityActionsColumn);
		}
	}
}
