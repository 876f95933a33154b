using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The application every program of the suite starts from: it sets up the themes, registers
    /// the dialog view models with their views, keeps the start-up display flags and answers help
    /// page look-ups.
    /// </summary>
    public abstract class RFCApp : Application, IHelpPageRetriever
    {
        #region Settings names

        private const string SETTING_SHOW_DEVELOPER_MENU = "ShowDeveloperMenu";
        private const string SETTING_HARDWARE_ACCELERATION = "HardwareAcceleration";
        private const string SETTING_NEW_CONTOURING_METHOD = "UseNewContouringMethod";
        private const string SETTING_SIMPLE_TRANSPARENCY = "UseSimpleTransparency";

        #endregion

        #region Construction

        protected RFCApp()
        {
            DialogLauncher = new DialogLauncher();
            NotificationBarGroup = new LORRAVIANotificationGroup();
        }

        /// <summary>
        /// The running application, or null when it is not an RFCApp.
        /// </summary>
        public static RFCApp CurrentRFCApp
        {
            get { return Current as RFCApp; }
        }

        #endregion

        #region Startup and exit

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            App_Startup(this, e);
        }

        /// <summary>
        /// Reads the flags saved by the last run, then sets up the themes and the dialog pairs.
        /// </summary>
        protected virtual void App_Startup(object sender, StartupEventArgs e)
        {
            _showDeveloperMenu = ReadSetting(SETTING_SHOW_DEVELOPER_MENU, false);
            HardwareAccelerationEnabledOnStartup = ReadSetting(SETTING_HARDWARE_ACCELERATION, true);
            // Accelerated contouring needs hardware acceleration.
            UseNewContouringMethod = HardwareAccelerationEnabledOnStartup && ReadSetting(SETTING_NEW_CONTOURING_METHOD, false);
            _useSimpleTransparency = ReadSetting(SETTING_SIMPLE_TRANSPARENCY, false);

            // The styles and menus that windows of every program find in the application.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ScientificComputing;component/View/ApplicationResources.xaml") });
            InitializeThemes();
            RegisterDialogs();
        }

        /// <summary>
        /// A display flag changed while running takes effect on the next start, so the changed value
        /// is saved here.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (HardwareAccelerationSettingChangedAtRuntime)
            {
                WriteSetting(SETTING_HARDWARE_ACCELERATION, !HardwareAccelerationEnabledOnStartup);
            }
            if (UseNewContouringMethodSettingChangedAtRuntime)
            {
                WriteSetting(SETTING_NEW_CONTOURING_METHOD, !UseNewContouringMethod);
            }
            base.OnExit(e);
        }

        #endregion

        #region Themes & Icons

        /// <summary>
        /// Sets up the theme dictionaries with the base icons; subclasses add their own icons after
        /// calling this.
        /// </summary>
        public virtual void InitializeThemes()
        {
            UserInterface.ThemeControl.InitializeThemes();
        }

        /// <summary>
        /// Decodes an icon or image of the application, from the shared cache when it is there.
        /// </summary>
        public BitmapDecoder getBitmapDecoder(string imageFile)
        {
            return IconControl.getBitmapDecoder(imageFile);
        }

        /// <summary>
        /// Every resource of the application under the given folder, keyed by its path inside the
        /// folder, with a stream of its content as the value.
        /// </summary>
        public static IDictionary<string, object> GetResourcesInPath(string path)
        {
            var resources = new Dictionary<string, object>();
            Assembly assembly = typeof(RFCApp).Assembly;
            string prefix = path.Trim('/', '\\').Replace('\\', '/').ToLowerInvariant() + "/";

            Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources");
            if (stream == null)
            {
                return resources;
            }
            using (var reader = new ResourceReader(stream))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    string key = (entry.Key as string) ?? "";
                    if (key.StartsWith(prefix))
                    {
                        resources.Add(key.Substring(prefix.Length), entry.Value);
                    }
                }
            }
            return resources;
        }

        #endregion

        #region DevExpress Window Registration

        /// <summary>
        /// Maps each dialog view model type to the view that shows it.
        /// </summary>
        public DialogLauncher DialogLauncher { get; private set; }

        /// <summary>
        /// Registers the pairs of ViewModels and Views of the framework's own dialogs.
        /// </summary>
        protected virtual void RegisterDialogs()
        {
            DialogLauncher.RegisterView<LegendLitePanelViewModel, LegendLitePanelView>();
            DialogLauncher.RegisterView<BlockModeler.ViewModel.VoxelizeModelViewModel, BlockModeler.View.VoxelizeModelUserControl>();
            DialogLauncher.RegisterView<LORRAVIA.ImportStructuralElementsFromCSV.LineSegmentImportSummaryVM, LORRAVIA.View.ImportStructuralElementsFromCSV.LineSegmentImportSummaryView>();
            DialogLauncher.RegisterView<LORRAVIA.ImportStructuralElementsFromCSV.EditImportedLineSegmentStructuralElementViewModel, LORRAVIA.View.ImportStructuralElementsFromCSV.EditImportedLineSegmentStructuralElementView>();
        }

        #endregion

        #region Property Editors

        /// <summary>
        /// The template selector used for generating properties.
        /// </summary>
        protected abstract GeneratingPropertyTemplateSelector _generatingPropertyTemplateSelector { get; }

        /// <summary>
        /// The template name for a generating property when the coordinates update.
        /// </summary>
        protected abstract string _generatingCoordinateTemplateKey { get; }

        /// <summary>
        /// Gets a property generator for the given property.
        /// </summary>
        public abstract LORRAVIAPropertyGenerator GetPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.All, Window parent = null);

        /// <summary>
        /// Gets a property stats generator for the given property.
        /// </summary>
        public abstract LORRAVIAStatsPropertyGenerator GetStatsPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject, Window parent = null);

        /// <summary>
        /// Gets the object that manages data used to populate property forms for a specific UI
        /// framework and project type.
        /// </summary>
        public abstract LORRAVIAPropertyGeneratorContext GetPropertyGeneratorContext();

        #endregion

        #region Display flags

        /// <summary>
        /// Whether the viewports render with hardware acceleration in this run; a change made while
        /// running applies from the next start.
        /// </summary>
        public bool HardwareAccelerationEnabledOnStartup { get; protected set; } = true;

        /// <summary>
        /// Set while the chosen hardware acceleration differs from the one this run started with.
        /// </summary>
        public bool HardwareAccelerationSettingChangedAtRuntime { get; set; }

        /// <summary>
        /// Whether contours render with the hardware accelerated method in this run.
        /// </summary>
        public bool UseNewContouringMethod { get; protected set; }

        /// <summary>
        /// Set while the chosen contouring method differs from the one this run started with.
        /// </summary>
        public bool UseNewContouringMethodSettingChangedAtRuntime { get; set; }

        private bool _useSimpleTransparency;
        /// <summary>
        /// Whether the viewports draw transparency the simple way; saved as soon as it changes.
        /// </summary>
        public bool UseSimpleTransparency
        {
            get { return _useSimpleTransparency; }
            set
            {
                if (_useSimpleTransparency != value)
                {
                    _useSimpleTransparency = value;
                    WriteSetting(SETTING_SIMPLE_TRANSPARENCY, value);
                }
            }
        }

        private bool _showDeveloperMenu;
        /// <summary>
        /// Whether the developer menu is shown; saved at once, and read when the program starts.
        /// </summary>
        public bool ShowDeveloperMenu
        {
            get { return _showDeveloperMenu; }
            set
            {
                _showDeveloperMenu = value;
                WriteSetting(SETTING_SHOW_DEVELOPER_MENU, value);
            }
        }

        /// <summary>
        /// Whether property lists offer every common type, not only those of this program.
        /// </summary>
        public bool ShowAllCommonTypes { get; protected set; }

        /// <summary>
        /// The notification bar shown over the viewports.
        /// </summary>
        public LORRAVIANotificationGroup NotificationBarGroup { get; private set; }

        #endregion

        #region App strings

        /// <summary>
        /// The program's name as used in its folder and settings paths.
        /// </summary>
        protected virtual string AppName
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(RFCApp).Assembly).GetName().Name; }
        }

        /// <summary>
        /// The program's folder below the user's local application data.
        /// </summary>
        public virtual string get_app_string(eRFC_AppStrings stringToGet)
        {
            switch (stringToGet)
            {
                case eRFC_AppStrings.APP_POST_NAME:
                case eRFC_AppStrings.DEFAULTS_DIRECTORY_NAME:
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dallatix", AppName);
                    Directory.CreateDirectory(path);
                    return path;
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Help

        /// <summary>
        /// Help pages by dialog class name (the name without its namespace).
        /// </summary>
        protected Dictionary<string, string> HelpPages { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The page shown for a dialog that has no page of its own.
        /// </summary>
        protected virtual string DefaultHelpPage
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The help page of a dialog, found by its class name with or without namespace; with no
        /// name, or a name that has no page, the default page.
        /// </summary>
        public virtual string get_help_page(string dialog_class_name = null)
        {
            if (!string.IsNullOrEmpty(dialog_class_name))
            {
                string name = dialog_class_name.Substring(dialog_class_name.LastIndexOf('.') + 1);
                if (HelpPages.TryGetValue(name, out string page))
                {
                    return page;
                }
            }
            return DefaultHelpPage;
        }

        #endregion

        #region Updates

        /// <summary>
        /// Shows what the update service says about newer versions. No update service is reached
        /// from here, so this only says so.
        /// </summary>
        public virtual void LaunchUpdateWindow(Window owner)
        {
            if (owner != null)
            {
                System.Windows.MessageBox.Show(owner, "No update information is available.", "Check for Updates", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("No update information is available.", "Check for Updates", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #endregion

        #region Saved settings

        private string SettingsKeyPath
        {
            get { return @"Software\Dallatix\" + AppName; }
        }

        private bool ReadSetting(string name, bool defaultValue)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath))
                {
                    object value = key?.GetValue(name);
                    return value == null ? defaultValue : Convert.ToInt32(value) != 0;
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private void WriteSetting(string name, bool value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKeyPath))
                {
                    key?.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
