/*
 * Drop-down that lists one StageViewModel per stage of the active project and keeps its selection
 * in step with the project's current stage in both directions. When ActiveProjectViewContext
 * changes, it moves its listeners from the old context and stage list to the new ones, rebuilds
 * the view models and selects again. Stage list changes are mirrored item by item for single adds
 * and removes, and by a full rebuild otherwise. Picking an item sets the context's CurrentStage,
 * and a CurrentStage change moves the selection back.
 */
using LORRAVIA.AppActions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LORRAVIA
{
  public class StagePicker : ComboBox
  {
    /// <summary>
    /// Created on the first use of StageListViewModel and then reused, so ItemsSource keeps the
    /// same read-only wrapper over _stageListViewModel.
    /// </summary>
    private ReadOnlyObservableCollection<StageViewModel> _roStageListViewModel;
    /// <summary>
    /// Maps each project Stage to its view model. It is used to select the item for the current
    /// stage and to find the view model to detach on removal, and it must stay in step with
    /// _stageListViewModel.
    /// </summary>
    private Dictionary<Stage, StageViewModel> _stageToViewModel = new Dictionary<Stage, StageViewModel>();
    private ObservableCollection<StageViewModel> _stageListViewModel = new ObservableCollection<StageViewModel>();

    public static readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register("ActiveProjectViewContext", typeof(StagedProjectViewContext), typeof(StagePicker), new FrameworkPropertyMetadata(OnActiveProjectViewChanged));
 
    public StagePicker()
    {
      // Items show the stage name together with the reference-stage marker.
      this.DisplayMemberPath = "NameWithReferenceIndicator";
      this.SelectionChanged += this.HandleSelectionChanged;
    }

    public StagedProjectViewContext ActiveProjectViewContext
    {
      get { return this.GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
      set { this.SetValue(ActiveProjectViewContextProperty, value); }
    }

    private static void OnActiveProjectViewChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
      var @this = dependencyObject as StagePicker;

      if (args.OldValue != null)
      {
        (args.OldValue as StagedProjectViewContext).StagedProject.PreviewStageCollectionChange -= @this.OnPreviewStageListChange;
        (args.OldValue as StagedProjectViewContext).StagedProject.Stages.CollectionChanged -= @this.OnStageListChanged;
        (args.OldValue as StagedProjectViewContext).PropertyChangedExtended -= @this.OnCurrentStageChanged;
      }

      if (args.NewValue != null)
      {
        (args.NewValue as StagedProjectViewContext).PropertyChangedExtended += @this.OnCurrentStageChanged;
        (args.NewValue as StagedProjectViewContext).StagedProject.Stages.CollectionChanged += @this.OnStageListChanged;
        (args.NewValue as StagedProjectViewContext).StagedProject.PreviewStageCollectionChange += @this.OnPreviewStageListChange;
      }

      // The items are rebuilt before selecting, because selection looks the current stage up in
      // the freshly filled map.
      @this.updateItemsSourceWithProperties();
      @this.updateSelectedItemWithProperties();
    }

    /// <summary>
    /// Handles the event the selected stage has changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void HandleSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
      // Only a single newly selected item is acted on; a selection cleared to nothing changes no
      // stage.
      if (args.AddedItems.Count == 1)
      {
        var viewModel = args.AddedItems[0] as StageViewModel;
        // The stage must still belong to the project, so an item left over from a removed stage
        // can't become current.
        if ((this.ActiveProjectViewContext != null) && (viewModel != null) && (this.ActiveProjectViewContext.StagedProject.Stages.Contains(viewModel.Stage)))
        {
          this.ActiveProjectViewContext.CurrentStage = viewModel.Stage;
        }
      }
    }

    public void OnCurrentStageChanged(object sender, PropertyChangedExtendedEventArgs args)
    {
      if (args.PropertyName == "CurrentStage")
      {
        this.updateSelectedItemWithProperties();
      }
    }

    public void OnPreviewStageListChange(object sender, NotifyCollectionChangedEventArgs args)
    {

    }

    public void OnStageListChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        this.updateItemsSourceWithProperties(args);
    }

    public IReadOnlyDictionary<Stage, StageViewModel> StageToViewModel
    {
      get { return this._stageToViewModel; }
    }

    public ReadOnlyObservableCollection<StageViewModel> StageListViewModel
    {
      get
      {
        if(this._roStageListViewModel == null)
        {
          this._roStageListViewModel = new ReadOnlyObservableCollection<StageViewModel>(this._stageListViewModel);
        }
        return this._roStageListViewModel;
      }
    }

    // resets or creates the view models from scratch based on what stages are currently in the project
    private void resetViewModel()
    {
      // Every old view model is detached first, so the stages and the context stop calling
      // handlers on objects no longer listed.
      foreach (var item in this._stageListViewModel)
      {
        item.detach();
      }
      this._stageListViewModel.Clear();
      this._stageToViewModel.Clear();

      // With no context the list stays empty.
      if (this.ActiveProjectViewContext == null)
      {
        return;
      }

      foreach (var stage in this.ActiveProjectViewContext.StagedProject.Stages)
      {
        var viewModel = new StageViewModel(stage, this.ActiveProjectViewContext);
        // Dictionary.Add throws if the same Stage occurs twice in the project.
        this._stageToViewModel.Add(stage, viewModel);
        this._stageListViewModel.Add(viewModel);
      }
    }

    // Sychronizes the itemsource of this dropdown with the project's stages
    private void updateItemsSourceWithProperties(NotifyCollectionChangedEventArgs args = null)
    {
      // if not yet, set it to the stage list for convenience
      if (this.ItemsSource == null)
      {
        // ItemsSource is assigned once; later changes reach the combo box through the wrapped
        // observable collection.
        this.ItemsSource = this.StageListViewModel;
      }

      // if there are no arguments than just reset everything
      if (args == null)
      {
        this.resetViewModel();
        return;
      }

      // if there are some arguments, then try to update the items source incrementally instead of resetting it
      switch (args.Action)
      {
        case NotifyCollectionChangedAction.Add:
          // Only the first added item is mirrored, at the same index as in the project list: a
          // stage added at index 2 gets its view model at index 2.
          var newStage = (Stage)args.NewItems[0];
          var newViewModel = new StageViewModel(newStage, this.ActiveProjectViewContext);
          this._stageToViewModel.Add(newStage, newViewModel);
          this._stageListViewModel.Insert(args.NewStartingIndex, newViewModel);
          break;
        case NotifyCollectionChangedAction.Remove:
          var removedStage = (Stage)args.OldItems[0];
          // The view model is detached before it is dropped, so the removed stage and the context
          // release it.
          this._stageToViewModel[removedStage].detach();
          this._stageListViewModel.RemoveAt(args.OldStartingIndex);
          this._stageToViewModel.Remove(removedStage);
          break;
        default:
          // Replace, Move, Reset and any other action rebuild the whole list.
          this.resetViewModel();
          break;
      }
    }

    // Sychronizes the selected item of this dropdown with the project's current stage

    private void updateSelectedItemWithProperties()
    {
      if (this.ActiveProjectViewContext != null)
      {
        StageViewModel viewModel;
        if (this._stageToViewModel.TryGetValue(this.ActiveProjectViewContext.CurrentStage, out viewModel))
        {
          // If the current stage has no view model, the previous selection is left as it is.
          this.SelectedItem = viewModel;
        }

        if (this.SelectedItem != null && this.SelectedItem is StageViewModel)
        {
          // The tooltip repeats the selected name, marker included.
          this.ToolTip = (this.SelectedItem as StageViewModel).NameWithReferenceIndicator;
        }
      }
      else
      {
        // Clearing the context also clears the selection.
        this.SelectedItem = null;
      }
    }
  }
}
