using System;
using System.Windows;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// The RS3 program: registers its app data, runs the 3D start-up of the framework and opens
    /// the main window over an RS3 workspace.
    /// </summary>
    public class RS3App : CAD3DApp
    {
        [STAThread]
        public static void Main()
        {
            new RS3App().Run();
        }

        protected override void App_Startup(object sender, StartupEventArgs e)
        {
            // Units and defaults read their unit system and paths from the app data, so it is
            // registered before anything else.
            AppDataGeneratorContainer.Instance.SetupGenerator(RS3AppDataGenerator.Instance);
            base.App_Startup(sender, e);

            var workspace = new RS3Workspace(this);
            MainWindow = new RS3MainWindow(workspace);
            MainWindow.Show();
            workspace.OnStartup();
        }
    }
}
