/*
 * Hosts a triangulation simplifier control in a modeless geometry window. The constructor stores
 * geometry settings built from the caller's ones, loads the XAML, and binds the window's resize
 * mode to the simplifier's ShowMinimal flag. It then hands the simplifier a long-action handler,
 * those settings and an optional entity list. Closing is refused while the simplifier reports it
 * is busy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SimplifyTriangulationWindow.xaml
    /// </summary>
    public partial class SimplifyTriangulationWindow : ModelessGeometryWindow
    {
        public SimplifyTriangulationWindow(Window parent, ILongActionHandler longActionHandler, devDept.Geometry.Vector3D offset, GeometrySettings geomSettings,List<GeometryImportEntityViewModel> entities) : base (parent,offset)
        {
            DataContext = this;
            // This is set before InitializeComponent, so XAML bindings against DataContext = this
            // find a value from the start.
            GeomSettings = new GeometrySettings(geomSettings);
            InitializeComponent();

            // While the simplifier's ShowMinimal is true, the converter turns it into NoResize and
            // the window cannot be resized.
            var bind = new Binding("ShowMinimal");
            bind.Source = triangulation_simplifier;
            bind.Converter = new ResizeModeFromShowMinimalConverter();
            SetBinding(ResizeModeProperty, bind);

            triangulation_simplifier.ShowPreviewButton = true;
            triangulation_simplifier.LongActionHandler = longActionHandler;
            triangulation_simplifier.GeomSettings = GeomSettings;
            // A null entity list leaves the simplifier's entities untouched.
            if ( entities != null )
                triangulation_simplifier.setEntitiesViewModel(entities);
        }


        public GeometrySettings GeomSettings 
        {
            get { return (GeometrySettings)GetValue(GeomSettingsProperty); }
            set { SetValue(GeomSettingsProperty, value); }
        }

        static public readonly DependencyProperty GeomSettingsProperty =
            DependencyProperty.Register("GeomSettings", typeof(GeometrySettings), typeof(SimplifyTriangulationWindow), new PropertyMetadata(OnGeomSettingsChanged));

        public static void OnGeomSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            
        }

        protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
        {
            // This window will get closed through smoothing methods, cancel closing if they are busy. 
            if ( triangulation_simplifier != null && triangulation_simplifier.IsBusy )
            {
                // Cancelling keeps the window open, and closing only succeeds once IsBusy is false
                // again.
                e.Cancel = true;
                return;
            }

            base.OnClosing(e);
        }
    }
}
