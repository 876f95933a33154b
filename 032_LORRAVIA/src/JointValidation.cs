/*
 * Runs StagedJointValidation on the staged project and graph and turns a failure into user
 * feedback. NotRun shows the validator's message and returns false. Overlapping joints raise a
 * Yes/No warning through the workspace notifier, with scripted runs answering Yes, and only Yes
 * lets the caller continue; any other failed result returns false with no message.
 */
using System.Windows;

namespace LORRAVIA
{
  public class JointValidation
  {
    public static bool Run(IStagedProject proj, CAD3DGraph g)
    {
      var notfr = Workspace.This.Notifier;

      StagedJointValidation jv = new StagedJointValidation(proj, g);
      bool ok = jv.Run();
      if (!ok)
      {
        switch (jv.Res)
        {
          case StagedJointValidation.ValidationResult.NotRun:
            {
              MessageBox.Show(jv.Msg);
              break;
            }
          case StagedJointValidation.ValidationResult.OverlappingJoints:
            {
              string msg = $"Warning: Found overlapping joint-type geometries:\n\nYes - Ignore and continue\nNo - Stop the current process\n\n{jv.Msg}";
              string msg2 = $"Warning: Found overlapping joint-type geometries:{jv.Msg}";

              var mbox = new MessageBoxInfo(msg, "Invalid joint configuration", MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
              var res = notfr.RaiseWarningMessage(mbox, new ScriptingMessageInfo(msg2, MessageBoxResult.Yes));
              ok = res == MessageBoxResult.Yes;
              break;
            }
          default:
            break;
        }
      }

      return ok;
    }
  }
}
