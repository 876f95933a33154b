/*
 * Popup that holds a selected and a hover stage view model as dependency properties. A new
 * SelectedItem makes its stage the active project's current stage, provided that stage belongs to
 * the project. The popup closes when the mouse leaves it, unless the mouse is over its placement
 * target. The CLR setters also raise PropertyChanged.
 */
using LORRAVIA.AppActions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LORRAVIA
{
  public class StagePopup : Popup
  {
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(StageViewModel), typeof(StagePopup), new UIPropertyMetadata(null, OnSelectedItemPropertyChanged));
    public static readonly DependencyProperty HoverItemProperty = DependencyProperty.Register("HoverItem", typeof(StageViewModel), typeof(StagePopup), new UIPropertyMetadata(null, OnHoverItemPropertyChanged));

    public static readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register("ActiveProjectViewContext", typeof(StagedProjectViewContext), typeof(StagePopup));
    /// <summary>
    /// Raised only by the CLR setters. Bindings and direct SetValue calls change the dependency
    /// properties without passing through those setters, so they raise no PropertyChanged.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    public StagePopup()
    {
    }
    public StageViewModel SelectedItem
    {
      get
      {
        return this.GetValue(SelectedItemProperty) as StageViewModel;
      }
      set
      {
        this.SetValue(SelectedItemProperty, value);
        this.NotifyPropertyChange("SelectedItem");
      }
    }
    public StageViewModel HoverItem
    {
      get
      {
        return this.GetValue(HoverItemProperty) as StageViewModel;
      }
      set
      {
        this.SetValue(HoverItemProperty, value);
        this.NotifyPropertyChange("HoverItem");
      }
    }

    public StagedProjectViewContext ActiveProjectViewContext
    {
      get { return this.GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
      set { this.SetValue(ActiveProjectViewContextProperty, value); }
    }

    private void NotifyPropertyChange(string property)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(property));
      }
    }

    private static void OnSelectedItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var viewModel = e.NewValue as StageViewModel;
      var @this = sender as StagePopup;

      // A null view model, or one whose stage is no longer in the project, leaves CurrentStage
      // unchanged.
      if ((@this.ActiveProjectViewContext != null) && (viewModel != null) && (@this.ActiveProjectViewContext.StagedProject.Stages.Contains(viewModel.Stage)))
      {
        @this.ActiveProjectViewContext.CurrentStage = viewModel.Stage;
      }
    }

    private static void OnHoverItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var viewModel = e.NewValue;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      // Moving from the popup onto its placement target keeps it open; leaving to anywhere else
      // closes it.
      IsOpen = this.PlacementTarget.IsMouseOver;
    }
  }
}
