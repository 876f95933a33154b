/*
 * Decorator that gives its child a scale-then-translate render transform and drives it through
 * Zoom and Position, raising ZoomChanged or PositionChanged on each effective change. The mouse
 * wheel zooms by 0.2 about the cursor, and a button drag pans while the child holds mouse capture.
 * SetZoomRelative clamps zoom to 0.5–5.0 and shifts Position so the anchor point stays fixed on
 * screen. Every operation is a no-op until a child has been assigned.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ImageSegmentation
{
	public class ZoomPanCanvasDecorator : System.Windows.Controls.Decorator 
	{
		private UIElement _child;
		private Point _beginPosition;
		private Point _mouseStartPosition;

        public event EventHandler PositionChanged;
        public event EventHandler ZoomChanged;

        public override UIElement Child
		{
			get => _child; 

			set
			{
				// Only a new, non-null child gets the transforms and handlers.
				if (value != null && value != Child)
				{
					_child = value;
					initializeChild(_child);
				}
				base.Child = value;
			}
		}

		private void initializeChild(UIElement element)
		{
			if (element == null)
				return;

			// Scale followed by translate maps a child point p to p*Zoom + Position, which is the
			// formula SetZoomRelative relies on.
			var group = new TransformGroup();
			var scaleTransform = new ScaleTransform();
			group.Children.Add(scaleTransform);
			var translateTransform = new TranslateTransform();
			group.Children.Add(translateTransform);
			element.RenderTransform = group;
			// A top-left origin keeps scaling consistent with that formula.
			element.RenderTransformOrigin = new Point(0, 0);

			// Handlers are attached to the decorator itself, so presses anywhere in its area
			// count.
			MouseWheel += child_MouseWheel;
			MouseDown += child_MouseLeftButtonDown;
			MouseUp += child_MouseLeftButtonUp;
			MouseMove += child_MouseMove;
		}

        private void _reset()
        {
            if (_child == null)
                return;

            Zoom = 1.0;
            Position = new Point(0, 0);
        }

        public void ZoomInCenter(double amount)
        {
            if (_child == null)
                return;

            // The centre is taken as half the child's desired size in child coordinates, which is the
            // point SetZoomRelative keeps fixed on screen.
            var relative = new Point(_child.DesiredSize.Width / 2, _child.DesiredSize.Height / 2);
            SetZoomRelative(Zoom + amount, relative);
        }

        public void ZoomOutCenter(double amount)
		{
            if (_child == null)
                return;

            var relative = new Point(_child.DesiredSize.Width / 2, _child.DesiredSize.Height / 2);
            SetZoomRelative(Zoom - amount, relative);
		}

		public void Reset()
		{
            _reset();

            // Example: width 400 gives maxDiameter 500 and an amount of 1 - 400/500 = 0.2, so zoom
            // goes from 1.0 to 0.8 about the centre.
            var maxDiameter = Child.DesiredSize.Width + 100;
            var zoom = ( 1 - (Child.DesiredSize.Width / maxDiameter));
            ZoomOutCenter(zoom);
        }

        public double Zoom
		{
			get => _zoom;

			set
			{
                if (_child == null)
                    return;

                // Changes under 0.01 are ignored and raise no event.
                const double epsilon = 0.01;
				if (Math.Abs(_zoom - value) < epsilon)
				{
					return;
				}

				_zoom = value;
				var transform = _getScaleTransform(_child);
				transform.ScaleX = _zoom;
				transform.ScaleY = _zoom;

                ZoomChanged?.Invoke(this,EventArgs.Empty);
			}
		}

		public Point Position
		{
			get => _position;

			set
			{
                if (_child == null)
                    return;

                // Exact equality; any real move updates the transform and fires PositionChanged.
                if (_position == value)
				{
					return;
				}

				_position = value;
				var transform = _getTranslateTransform(_child);
				transform.X = _position.X;
				transform.Y = _position.Y;

                PositionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void SetZoomRelative(double zoom, Point relative)
		{
            if (_child == null)
                return;

            var minZoom = 0.5;
			var maxZoom = 5.0;
			zoom = Math.Min(Math.Max(zoom, minZoom), maxZoom);
			var rPoint = relative;
			// Example: relative (100,50), Zoom 1 and Position (0,0) give a screen point of
			// (100,50). At zoom 1.2, Position becomes (-20,-10), so the anchor stays at (100,50).
			// Zoom is read back after setting, so a clamped or ignored change stays consistent.
			var transformMousePosition = new Point(rPoint.X * Zoom + Position.X, rPoint.Y * Zoom + Position.Y);

			Zoom = zoom;

			Position = new Point(transformMousePosition.X - rPoint.X * Zoom, transformMousePosition.Y - rPoint.Y * Zoom);
		}

		public void child_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (_child == null)
				return;

			// Only the sign of Delta matters; each notch moves zoom by a fixed 0.2.
			if (e.Delta > 0)
			{   
				SetZoomRelative(Zoom + 0.2, e.GetPosition(_child));
			}
			else
			{
                SetZoomRelative(Zoom - 0.2, e.GetPosition(_child));
			}
		}

        public bool IsPanning = false;

        public void child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A drag starts on the middle button, or on the left button only while IsPanning is
			// set.
			if (_child == null || (e.MiddleButton != MouseButtonState.Pressed && ( (!IsPanning) || e.LeftButton != MouseButtonState.Pressed)))
            {
				return;
            }

            // Decorator coordinates are used because child coordinates move with the transform
            // during the drag.
            _mouseStartPosition = e.GetPosition(this);
            _beginPosition = Position;

            Cursor = Cursors.Hand;
			_child.CaptureMouse();
		}

		public void child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
            if (_child == null)
                return;

            // Any button release ends the drag.
            _child.ReleaseMouseCapture();
            Cursor = Cursors.Arrow;
		}

		public void child_MouseMove(object sender, MouseEventArgs e)
		{
			if (_child == null)
				return;

            if (!_child.IsMouseCaptured)
            {
                return;
            }

            // The offset from the press point is added to the position recorded at the press.
            var vector = e.GetPosition(this) - _mouseStartPosition;
            Position = _beginPosition + vector;
        }

		private static TranslateTransform _getTranslateTransform(UIElement element)
		{
			// Relies on the group built in initializeChild; callers reach this only after _child
			// is set.
			return (TranslateTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is TranslateTransform);
		}

		private static ScaleTransform _getScaleTransform(UIElement element)
		{
			return (ScaleTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is ScaleTransform);
		}

		private double _zoom = 1.0;
		private Point _position;
	}
}
