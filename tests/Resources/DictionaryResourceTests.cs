using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Tests.Resources
{
    /// <summary>
    /// The pages the code loads by pack URI from the one assembly: the window style and control
    /// styles every dialog loads (017), the view options templates (032), the styles the programs'
    /// windows find in the application (032's RFCApp) and the 2D tunnel model space page (055).
    /// WPF finds a page as the lower-cased path after "component/" in the assembly's
    /// ".g.resources", compiled to ".baml"; WPF itself does not run here, so the test reads that
    /// stream.
    /// </summary>
    public class DictionaryResourceTests
    {
        [Fact]
        public void Each_page_loaded_by_pack_uri_is_a_baml_at_the_path_it_names()
        {
            string[] uris =
            {
                // 017 ModelessWindow.OnSourceInitialized.
                "pack://application:,,,/ScientificComputing;component/View/ThemedWindowResourceDictionary.xaml",
                // 017 AutoSizeComboBox and AutoSizeTextBox (Extenders_Model.cs), ValidatedTextBox.
                "pack://application:,,,/ScientificComputing;component/View/ControlsStyling.xaml",
                "pack://application:,,,/ScientificComputing;component/view/controlsstyling.xaml",
                "/ScientificComputing;component/view/controlsstyling.xaml",
                // 032 ViewOptionsDataTemplateSelector.
                "pack://application:,,,/ScientificComputing;component/View/ViewOptionsDataTemplates.xaml",
                // 032 RFCApp.App_Startup.
                "pack://application:,,,/ScientificComputing;component/View/ApplicationResources.xaml",
                // 055 TD2DModelSpaceControl.InitializeComponent.
                "/ScientificComputing;component/td2dmodelspacecontrol.xaml",
            };

            var assembly = Assembly.Load("ScientificComputing");
            var names = new HashSet<string>();
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("ScientificComputing.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    names.Add((string)entry.Key);
                }
            }

            var missing = uris.Where(uri => !names.Contains(ResourceName(uri))).ToList();
            Assert.Empty(missing);
        }

        private static string ResourceName(string uri)
        {
            string path = uri.Substring(uri.IndexOf(";component/") + ";component/".Length).ToLowerInvariant();
            return path.Substring(0, path.Length - ".xaml".Length) + ".baml";
        }
    }
}
