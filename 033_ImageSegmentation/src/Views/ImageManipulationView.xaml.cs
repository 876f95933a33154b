/*
 * Window hosting five zoom/pan viewports in three layouts: single, side by side and over/under.
 * Its backgrounds follow the theme resources. On load it shows side by side and wires the layout
 * buttons, which swap visibility and reset every viewport. It also links the left/right and
 * over/under decorator pairs so zoom and position mirror across each pair. The _isSyncing flag
 * serves both as the sync checkbox state and as a re-entry guard: a handler clears it while
 * copying to the partner, so the partner's own change event returns early instead of echoing back.
 */
using DevExpress.Xpf.Core;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ImageSegmentation.Views
{
	public partial class ImageManipulationView : ThemedWindow
	{
		/// <summary>
		/// Held together so a layout switch can reset all viewports, hidden ones included.
		/// </summary>
		private readonly ZoomPanViewportUserControl[] _viewports;
		/// <summary>
		/// True while the sync checkbox is on, except briefly while a value is being copied to a
		/// partner.
		/// </summary>
		private bool _isSyncing;

		public ImageManipulationView()
		{
			InitializeComponent();

			_viewports = new[]
			{
				SingleZoomPanViewport,
				LeftZoomPanViewport, RightZoomPanViewport,
				OverZoomPanViewport, UnderZoomPanViewport
			};
            
            var back = Application.Current.Resources["ProgramThemeColor"] as SolidColorBrush;
            if (back != null) this.Background = back;

            // Makes sure the key exists before its value is chosen below.
            if (!Application.Current.Resources.Contains("DataGridBackground"))
            {
                Application.Current.Resources.Add("DataGridBackground", null);
            }

            var docBack = Application.Current.Resources["ProgramThemeColor"];
            // Dark theme names reuse the theme colour for grid backgrounds; anything else gets
            // white.
            if (docBack != null && ((string)Application.Current.Resources["ProgramThemeName"]).Contains("Dark"))
                Application.Current.Resources["DataGridBackground"] = (SolidColorBrush)docBack;

            else
            {
                var white = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                Application.Current.Resources["DataGridBackground"] = white;
            }

            Loaded += OnLoaded;
        }

        void OnLoaded(object _sender, RoutedEventArgs _e)
        {
            
            // Side by side is the starting layout.
            SideBySideViewControl.Visibility = Visibility.Visible;
            SingleViewControl.Visibility = Visibility.Hidden;
            OverUnderViewControl.Visibility = Visibility.Hidden;
            SyncViewportsButton.Visibility = Visibility.Visible;

            // Layout is updated first so the visible viewports are measured, because Reset derives
            // its zoom from the child's DesiredSize.
            UpdateLayout();
            _resetViewports();

            SingleViewButton.Click += (sender, args) => {
                SingleViewControl.Visibility = Visibility.Visible;
                SideBySideViewControl.Visibility = Visibility.Hidden;
                OverUnderViewControl.Visibility = Visibility.Hidden;
                SyncViewportsButton.Visibility = Visibility.Visible;
                // The single view has no partner viewport, so syncing is disabled there.
                SyncViewportsButton.IsEnabled = false;

                UpdateLayout();
                _resetViewports();
            };
            SideBySideViewButton.Click += (sender, args) => {
                SideBySideViewControl.Visibility = Visibility.Visible;
                SingleViewControl.Visibility = Visibility.Hidden;
                OverUnderViewControl.Visibility = Visibility.Hidden;
                SyncViewportsButton.Visibility = Visibility.Visible;
                SyncViewportsButton.IsEnabled = true;

                UpdateLayout();
                _resetViewports();
            };
            OverUnderViewButton.Click += (sender, args) => {
                OverUnderViewControl.Visibility = Visibility.Visible;
                SingleViewControl.Visibility = Visibility.Hidden;
                SideBySideViewControl.Visibility = Visibility.Hidden;
                SyncViewportsButton.Visibility = Visibility.Visible;
                SyncViewportsButton.IsEnabled = true;

                UpdateLayout();
                _resetViewports();
            };

            _resetViewports();

            // Each pair is linked in both directions so either side can drive the other.
            _linkViewports(LeftZoomPanViewport.ZoomPanCanvasDecorator, RightZoomPanViewport.ZoomPanCanvasDecorator);
            _linkViewports(RightZoomPanViewport.ZoomPanCanvasDecorator, LeftZoomPanViewport.ZoomPanCanvasDecorator);
            _linkViewports(OverZoomPanViewport.ZoomPanCanvasDecorator, UnderZoomPanViewport.ZoomPanCanvasDecorator);
            _linkViewports(UnderZoomPanViewport.ZoomPanCanvasDecorator, OverZoomPanViewport.ZoomPanCanvasDecorator);
        }

        private void _linkViewports(ZoomPanCanvasDecorator zoomPan, ZoomPanCanvasDecorator other)
		{
            // Trace: the left zoom changes while syncing. The flag is cleared, the right zoom is
            // set, the right viewport's handler returns at the check above, and then the flag is
            // restored.
            zoomPan.ZoomChanged += (sender, args) => {
                if (!_isSyncing)
                    return;

                _isSyncing = false;
                other.Zoom = zoomPan.Zoom;
                _isSyncing = true;
            };
            zoomPan.PositionChanged += (sender, args) => {
                if (!_isSyncing)
                    return;

                _isSyncing = false;
                other.Position = zoomPan.Position;
                _isSyncing = true;
            };
        }

		private void _resetViewports()
		{
			// The flag is saved and cleared so resets don't propagate across pairs, and the
			// checkbox state survives the reset.
			var saved = _isSyncing;
			_isSyncing = false;

			foreach (var viewport in _viewports)
				viewport.ZoomPanCanvasDecorator.Reset();

			_isSyncing = saved;
		}

		/// <summary>
		/// Before load this only records the checkbox state. After load it copies left to right and
		/// over to under once, with syncing off to avoid echoes, so each pair starts aligned.
		/// </summary>
		private void _onSyncViewportsChecked(object sender, RoutedEventArgs e)
		{
			_isSyncing = true;

			if (!IsLoaded)
				return;

			_isSyncing = false;

			RightZoomPanViewport.ZoomPanCanvasDecorator.Zoom = LeftZoomPanViewport.ZoomPanCanvasDecorator.Zoom;
			RightZoomPanViewport.ZoomPanCanvasDecorator.Position = LeftZoomPanViewport.ZoomPanCanvasDecorator.Position;

			UnderZoomPanViewport.ZoomPanCanvasDecorator.Zoom = OverZoomPanViewport.ZoomPanCanvasDecorator.Zoom;
			UnderZoomPanViewport.ZoomPanCanvasDecorator.Position = OverZoomPanViewport.ZoomPanCanvasDecorator.Position;

			_isSyncing = true;
		}

		private void _onSyncViewportsUnchecked(object sender, RoutedEventArgs e)
		{
			// Stops propagation; the viewports keep their current zoom and position.
			_isSyncing = false;
		}
	}
}
