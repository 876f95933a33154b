/*
 * Button that moves the bound view context's current stage index one step back or forward, or to
 * the first or last stage, according to its Type.
 */
using LORRAVIA;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
  public class ChangeActiveStageButton : DevExpress.Xpf.Core.SimpleButton
  {
    public static readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register("ActiveProjectViewContext", typeof(StagedProjectViewContext), typeof(ChangeActiveStageButton));

    public enum ChangeActiveStageButtonTypes { INCREASE_ONE, DECREASE_ONE, FIRST, LAST }

    public ChangeActiveStageButton()
    {
    }

    protected override void OnClick()
    {
      base.OnClick();
      var stagedProject = this.ActiveProjectViewContext.StagedProject;
      var currentIndex = this.ActiveProjectViewContext.CurrentStageIndex;
      switch (this.Type)
      {
        case ChangeActiveStageButtonTypes.DECREASE_ONE:
          // Stops at the first stage: at index 0 a decrease does nothing.
          if (currentIndex > 0)
          {
            this.ActiveProjectViewContext.CurrentStageIndex = currentIndex - 1;
          }
          break;
        case ChangeActiveStageButtonTypes.INCREASE_ONE:
          // Stops at the last stage: with 5 stages and index 4, the test 5 < 5 fails and the index
          // stays 4.
          if (currentIndex + 1 < stagedProject.NumStages)
          {
            this.ActiveProjectViewContext.CurrentStageIndex = currentIndex + 1;
          }
          break;
        case ChangeActiveStageButtonTypes.FIRST:
          this.ActiveProjectViewContext.CurrentStageIndex = 0;
          break;
        case ChangeActiveStageButtonTypes.LAST:
          this.ActiveProjectViewContext.CurrentStageIndex = stagedProject.NumStages - 1;
          break;
      }
    }

    public StagedProjectViewContext ActiveProjectViewContext
    {
      get { return this.GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
      set { this.SetValue(ActiveProjectViewContextProperty, value); }
    }

    /// <summary>
    /// A plain property, not a dependency property, so XAML can set it as a value but cannot bind
    /// it.
    /// </summary>
    public ChangeActiveStageButtonTypes Type { get; set; }
  }
}
