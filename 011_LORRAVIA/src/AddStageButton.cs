/*
 * Button that appends a new stage to the bound staged project through the undo/redo manager, and
 * enables itself only while the project's active operation is idle. Changing StagedProject moves a
 * listener from the old Project to the new one. A click builds an AddStageAction and runs it
 * through UndoRedo.Do.
 */
using LORRAVIA.AppActions;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
  public class AddStageButton : DevExpress.Xpf.Core.SimpleButton
  {
    public static readonly DependencyProperty StagedProjectProperty = DependencyProperty.Register("StagedProject", typeof(IStagedProject), typeof(AddStageButton), new PropertyMetadata(OnStagedProjectChanged));
    public static readonly DependencyProperty UndoRedoProperty = DependencyProperty.Register("UndoRedo", typeof(AppActionManager), typeof(AddStageButton));

    public IStagedProject StagedProject
    {
      get { return this.GetValue(StagedProjectProperty) as IStagedProject; }
      set { this.SetValue(StagedProjectProperty, value); }
    }

    /// <summary>
    /// Only values that are Project are subscribed or unsubscribed, so another IStagedProject
    /// implementation never changes IsEnabled.
    /// </summary>
    public static void OnStagedProjectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      var @this = dependencyObject as AddStageButton;

      if (e.OldValue is Project)
      {
        (e.OldValue as Project).PropertyChangedExtended -= @this.OnProjectActiveOperationChanged;
      }

      if (e.NewValue is Project)
      {
        (e.NewValue as Project).PropertyChangedExtended += @this.OnProjectActiveOperationChanged;
      }
    }


    public AppActionManager UndoRedo
    {
      get { return this.GetValue(UndoRedoProperty) as AppActionManager; }
      set { this.SetValue(UndoRedoProperty, value); }
    }

    public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args)
    {
      if (args.PropertyName == "ActiveOperation")
      {
        var activeOperation = args.NewValue as string;
        // Any other operation name disables the button, so a stage can't be added in the middle of
        // an operation.
        this.IsEnabled = (activeOperation == "Idle");
      }
    }

    protected override void OnClick()
    {
      base.OnClick();
      // The default name counts from one past the current total: with 3 stages the new one is
      // called "Stage 4".
      var action = new AddStageAction(this.StagedProject, new Stage("Stage " + (this.StagedProject.NumStages + 1).ToString()));

      // Do returns false when the action fails, and the user is then told with a message box.
      if (!this.UndoRedo.Do(action))
      {
        MessageBox.Show("Failed to add stage\n\n");
      }
    }
  }
}
