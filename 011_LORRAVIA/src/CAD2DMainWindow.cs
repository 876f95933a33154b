/*
 * Abstract main window for 2D CAD views; subclasses supply the dock layout manager and document
 * group, and it can store the current docking layout as the workspace default.
 */
using DevExpress.Xpf.Docking;
using System.Windows;
using System.IO;

namespace LORRAVIA {
  public abstract class CAD2DMainWindow : LORRAVIA.MainWindow {

  public void SaveDefaultLayoutAndRestore()
  {
    // Without a layout manager nothing is saved or restored.
    if (this.dockLayoutManager != null)
    {
        MemoryStream memStream = new MemoryStream();
        this.dockLayoutManager.SaveLayoutToStream(memStream);
        Workspace.This.defaultLayout = memStream;
        Workspace.This.RestoreDefaultLayout(this.dockLayoutManager);
    }
  }

  public abstract DockLayoutManager dockLayoutManager { get; }

  public abstract DevExpress.Xpf.Docking.DocumentGroup documentHost { get; }
  }
}
