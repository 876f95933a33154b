using System;
using System.Windows;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// The Rocfall3 program: registers its app data, runs the 3D start-up of the framework and opens
    /// the main window over a Rocfall3 workspace.
    /// </summary>
    public class Rocfall3App : CAD3DApp
    {
        [STAThread]
        public static void Main()
        {
            new Rocfall3App().Run();
        }

        protected override void App_Startup(object sender, StartupEventArgs e)
        {
            // Units and defaults read their unit system and paths from the app data, so it is
            // registered before anything else.
            AppDataGeneratorContainer.Instance.SetupGenerator(Rocfall3AppDataGenerator.Instance);
            base.App_Startup(sender, e);

            var workspace = new Rocfall3Workspace(this);
            MainWindow = new Rocfall3MainWindow(workspace);
            MainWindow.Show();
            workspace.OnStartup();
        }
    }
}
