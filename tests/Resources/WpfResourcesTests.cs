using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Tests.Resources
{
    /// <summary>
    /// The WPF resources of the product (ScientificComputing.g.resources) that a program loads by
    /// pack URI at its start and at File > New, and the pages the code loads by pack URI. WPF finds
    /// a resource under its path below component/, lower-cased, and a XAML page under its .baml
    /// name; WPF itself does not run here, so the tests read that stream.
    /// </summary>
    public class WpfResourcesTests
    {
        /// <summary>
        /// Paths below pack://application:,,,/ScientificComputing;component/. Start: 017 ThemeControl's cursors (CAD3DApp.InitializeThemes). File > New: 041
        /// SystemDefeinedTextures' textures, LORRAVIAViewportLayout's cursors, BaseViewport's
        /// toolbar icons (four buttons, three states, default theme) and 032 CADDocumentViewModel's
        /// selected-face texture.
        /// </summary>
        private static readonly string[] Loaded =
        {
            "Cursors/pickbox.cur", "Cursors/nullcursor.cur", "Cursors/assign_material.cur",
            "Images/lines_construction.png", "Images/dots_excavation.png", "Images/yellow_black.png",
            "Icons/crossing.cur", "Icons/circle.cur",
            "Icons/eyeshot/pan.ico", "Icons/eyeshot/pan-hover.ico", "Icons/eyeshot/pan-selected.ico",
            "Icons/eyeshot/rotate.ico", "Icons/eyeshot/rotate-hover.ico", "Icons/eyeshot/rotate-selected.ico",
            "Icons/eyeshot/zoom.ico", "Icons/eyeshot/zoom-hover.ico", "Icons/eyeshot/zoom-selected.ico",
            "Icons/eyeshot/zoomwindow.ico", "Icons/eyeshot/zoomwindow-hover.ico", "Icons/eyeshot/zoomwindow-selected.ico",
            "Icons/face_select_texture.png",
        };

        /// <summary>The first bytes of a file of each kind: the ICO and CUR headers, the PNG signature.</summary>
        private static readonly Dictionary<string, byte[]> Signature = new Dictionary<string, byte[]>
        {
            { ".ico", new byte[] { 0, 0, 1, 0 } },
            { ".cur", new byte[] { 0, 0, 2, 0 } },
            { ".png", new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' } },
        };

        /// <summary>Each resource of the product by its name, with its first four bytes.</summary>
        private static Dictionary<string, byte[]> ReadResources()
        {
            var resources = new Dictionary<string, byte[]>();
            var assembly = Assembly.Load("ScientificComputing");
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("ScientificComputing.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    var head = new byte[4];
                    ((Stream)entry.Value).Read(head, 0, 4);
                    resources[(string)entry.Key] = head;
                }
            }
            return resources;
        }

        [Fact]
        public void StartAndFileNew_FindEveryResourceTheyLoad()
        {
            var resources = ReadResources();

            var names = Loaded.Select(p => p.ToLowerInvariant());
            Assert.Empty(names.Where(n => !resources.ContainsKey(n)));
            foreach (var name in names.Where(n => Signature.ContainsKey(Path.GetExtension(n))))
                Assert.Equal(Signature[Path.GetExtension(name)], resources[name]);
        }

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
                // The model-space controls' DockViews templates (048-050, 055, 056 merge them).
                "/ScientificComputing;component/CADModelSpace/DockViewTemplates.xaml",
                "/ScientificComputing;component/CADModelSpace2D/DockView2DTemplates.xaml",
            };

            var resources = ReadResources();

            var missing = uris.Where(uri => !resources.ContainsKey(ResourceName(uri))).ToList();
            Assert.Empty(missing);
        }

        private static string ResourceName(string uri)
        {
            string path = uri.Substring(uri.IndexOf(";component/") + ";component/".Length).ToLowerInvariant();
            return path.Substring(0, path.Length - ".xaml".Length) + ".baml";
        }
    }
}
