using System;
using System.Windows;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// The GarveNix program: registers its app data, runs the 3D start-up of the framework and opens
    /// the main window over a GarveNix workspace.
    /// </summary>
    public class GarveNixApp : CAD3DApp
    {
        [STAThread]
        public static void Main()
        {
            new GarveNixApp().Run();
        }

        protected override void App_Startup(object sender, StartupEventArgs e)
        {
            // Units and defaults read their unit system and paths from the app data, so it is
            // registered before anything else.
            AppDataGeneratorContainer.Instance.SetupGenerator(GarveNixAppDataGenerator.Instance);
            base.App_Startup(sender, e);

            var workspace = new GarveNixWorkspace(this);
            MainWindow = new GarveNixMainWindow(workspace);
            MainWindow.Show();
            workspace.OnStartup();
        }
    }
}
