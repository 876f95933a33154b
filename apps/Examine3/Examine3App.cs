using System;
using System.Windows;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// The Examine3 program: registers its app data, runs the 3D start-up of the framework and opens
    /// the main window over an Examine3 workspace.
    /// </summary>
    public class Examine3App : CAD3DApp
    {
        [STAThread]
        public static void Main()
        {
            new Examine3App().Run();
        }

        protected override void App_Startup(object sender, StartupEventArgs e)
        {
            // Units and defaults read their unit system and paths from the app data, so it is
            // registered before anything else.
            AppDataGeneratorContainer.Instance.SetupGenerator(Examine3AppDataGenerator.Instance);
            base.App_Startup(sender, e);

            var workspace = new Examine3Workspace(this);
            MainWindow = new Examine3MainWindow(workspace);
            MainWindow.Show();
            workspace.OnStartup();
        }
    }
}
