/*
 * A modeless test window whose viewport shows rulers and a polyline drawn from three sample
 * points. The constructor connects a view-model container to the viewport, then adds the rulers
 * and polyline view models before loading the XAML. When the points collection reports that it is
 * finalized, the preview polyline is rebuilt from the current points.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ViewportTestDialog.xaml
    /// </summary>
    public partial class ViewportTestDialog : ModelessWindow
    {

        public DelayedObservablePropertyCollection<LORRAVIA2DPoint> Points { get; set; }

        LORRAVIA2DPolyline _previewPolyline;
        public CAD2DViewModelContainer ViewModelContainer;
        public CAD2DViewport Viewport { get; set; }
        public ViewportTestDialog() 
        {
            // Viewport and Points have setters that raise no change event, so they are assigned
            // before InitializeComponent for XAML bindings to see them.
            DataContext = this;
            ViewModelContainer = new CAD2DViewModelContainer();
            this.Viewport = new CAD2DViewport();
            this.Viewport.AttachViewModelContainer(ViewModelContainer); 
            var rulers = new ViewportRulersViewModel();
            ViewModelContainer.AddViewModel(rulers);

            Points = new DelayedObservablePropertyCollection<LORRAVIA2DPoint>() { 
                new LORRAVIA2DPoint(0, 0),
                new LORRAVIA2DPoint(5, 5),
                new LORRAVIA2DPoint(0, 5)
            };

            Points.CollectionFinalized += OnPointsCollectionFinalized;
            _previewPolyline = new LORRAVIA2DPolyline(Points);
            ViewModelContainer.AddViewModel(new Polyline2DViewModel(_previewPolyline));


            InitializeComponent();
        }

        private void OnPointsCollectionFinalized(object sender)
        {
            _previewPolyline.SetNewPolyline(Points);
        }
    }
}
