// Stand-in for DevExpress.Xpf.Docking.FloatGroup (outside library not served by any registry):
// a group of panels floating over the DockLayoutManager at FloatLocation with FloatSize.
using System.Windows;

namespace DevExpress.Xpf.Docking
{
    public class FloatGroup : LayoutGroup
    {
        private Window _window;
        private Point _floatLocation;
        private Size _floatSize = new Size(400, 300);

        /// <summary>Where the floating window sits, relative to the window of the manager.</summary>
        public Point FloatLocation
        {
            get { return _floatLocation; }
            set { _floatLocation = value; Place(); }
        }

        public Size FloatSize
        {
            get { return _floatSize; }
            set { _floatSize = value; Place(); }
        }

        /// <summary>Shows the group in a window of its own over the owner window.</summary>
        internal void Show(Window owner)
        {
            _window = new Window { Owner = owner, ShowInTaskbar = false, Content = this };
            _window.Closed += (s, e) => _window = null;
            Place();
            _window.Show();
        }

        private void Place()
        {
            if (_window == null)
                return;
            var origin = _window.Owner != null ? new Point(_window.Owner.Left, _window.Owner.Top) : new Point();
            _window.Left = origin.X + _floatLocation.X;
            _window.Top = origin.Y + _floatLocation.Y;
            _window.Width = _floatSize.Width;
            _window.Height = _floatSize.Height;
        }
    }
}
