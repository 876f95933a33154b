/*
 * Hosts the `entity_repairer` control in a modeless geometry window and connects it to the
 * caller's settings, long-action handler and mesh entities. The constructor stores a new settings
 * object built from the caller's one and wires the window's handlers. After `InitializeComponent`
 * it binds the window's `ResizeMode` to the control's `showMinimal` value and hands the control
 * its inputs. Once the control reports its view model loaded, re-centering is queued on the
 * dispatcher. Closing is refused while the control reports itself busy.
 */
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for GeometryRepairWindow.xaml
    /// </summary>
    public partial class GeometryRepairWindow : ModelessGeometryWindow
    {
        public static readonly DependencyProperty GeomSettingsProperty = DependencyProperty.Register(
            "GeomSettings",                         // Property name
            typeof(GeometrySettings),               // Property type
            typeof(GeometryRepairWindow),           // Owner
            new PropertyMetadata(OnGeomSettingsChanged));  // change callback

        public GeometrySettings GeomSettings
        {
            get => (GeometrySettings)GetValue(GeomSettingsProperty);
            set => SetValue(GeomSettingsProperty, value);
        }

        public static void OnGeomSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }


        public GeometryRepairWindow(Window parent,
                                    ILongActionHandler longActionHandler,
                                    devDept.Geometry.Vector3D offset,
                                    GeometrySettings geomSettings,
                                    List<GeometryImportEntityViewModel> entities) : base(parent, offset)
        {
            // With the window as its own `DataContext`, XAML bindings resolve against window
            // properties such as `GeomSettings`.
            DataContext = this;

            // Stores a new `GeometrySettings` built from the caller's instance, not the caller's
            // instance itself.
            GeomSettings = new GeometrySettings(geomSettings);

            Loaded += OnGeometryRepairWindowLoaded;

            // The named `entity_repairer` field is only assigned inside `InitializeComponent`, so
            // every use of it below must come after this call.
            InitializeComponent();

            // The property path is resolved on `entity_repairer`, and the converter turns its
            // `showMinimal` value into a `ResizeMode`.
            var binding = new System.Windows.Data.Binding("showMinimal")
            {
                Source = entity_repairer,
                Converter = new ResizeModeFromShowMinimalConverter()
            };

            this.SetBinding(ResizeModeProperty, binding);

            entity_repairer.LongActionHandler = longActionHandler;
            entity_repairer.ViewModelLoaded += OnEntityRepairerViewModelLoaded;
            // The repairer gets the same object this window exposes through `GeomSettings`, not
            // another copy.
            entity_repairer.GeomSettings = GeomSettings;
            entity_repairer.Reporter = new ValidationReporter();

            entity_repairer.Reporter.PropertyChangedExtended += OnReporterPropertyChanged;

            // A null list leaves `EntitiesToRepair` at whatever the control holds by default.
            if (entities != null)
            {
                // keep only the view models holding a mesh entity
                entity_repairer.EntitiesToRepair = new List<GeometryImportEntityViewModel>(
                    entities.Where((gievm) => gievm.ent is Mesh)
                );
            }
        }

        private void OnGeometryRepairWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Runs once the window is loaded, so the height cap is taken from the working area at
            // that time.
            var wa = GetWorkingArea(true);
            MaxHeight = wa.Height;
        }


        private void OnReporterPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
        }

        public void OnEntityRepairerViewModelLoaded(object sender, System.EventArgs args)
        {
            // Posting at `Loaded` priority lets pending layout work run first, so centering uses
            // the window's size after the new content is measured.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Action(() => { CenterWindowInWorkingArea(); }));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The null check also covers a close requested before the control exists; cancelling
            // while busy keeps the window open until the repairer finishes.
            if (entity_repairer != null && entity_repairer.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            base.OnClosing(e);
        }

    }
}
