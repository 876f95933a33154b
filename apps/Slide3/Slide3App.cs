using System;
using System.Windows;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The Slide3 program: registers its app data, runs the 3D start-up of the framework and opens
    /// the main window over a Slide3 workspace.
    /// </summary>
    public class Slide3App : CAD3DApp
    {
        [STAThread]
        public static void Main()
        {
            new Slide3App().Run();
        }

        protected override void App_Startup(object sender, StartupEventArgs e)
        {
            // Units and defaults read their unit system and paths from the app data, so it is
            // registered before anything else.
            AppDataGeneratorContainer.Instance.SetupGenerator(SlideAppDataGenerator.Instance);
            base.App_Startup(sender, e);

            var workspace = new Slide3Workspace(this);
            MainWindow = new Slide3MainWindow(workspace);
            MainWindow.Show();
            workspace.OnStartup();
        }
    }
}
