/*
 * Stores the size, location and index of one viewport, together with either a saved camera or a
 * predefined view type. The constructor used decides which of the two is filled: the camera one
 * leaves UseView false, while the view-type one leaves SavedCamera null.
 */
using System;
using System.Drawing;
using devDept.Eyeshot;

namespace Eyeshot3DView
{
    public class ViewportSetting
    {
        protected Size _size;
        protected Point _location;
        protected int _index;
        protected devDept.Eyeshot.Camera _saved_camera;
        protected bool _use_view;
        /// <summary>
        /// Left is the fallback whenever no view is given or UseView is false, so SavedView is only
        /// meaningful while UseView is true.
        /// </summary>
        protected viewType _saved_view = viewType.Left;

        public ViewportSetting(Size size, Point location, int index, devDept.Eyeshot.Camera view)
        {
            _size = new Size(size.Width, size.Height);
            _location = new Point(location.X, location.Y);
            _index = index;
            _saved_camera = view;
        }

        public ViewportSetting(Size size, Point location, int index, bool use_view, viewType view)
        {
            _size = new Size(size.Width, size.Height);
            _location = new Point(location.X, location.Y);
            _index = index;
            _use_view = use_view;
            // When use_view is false the view argument is dropped and SavedView stays Left.
            if (_use_view)
                _saved_view = view;
        }

        public Size Size { get { return _size; } }
        public Point Location { get { return _location; } }
        public int Index { get { return _index; } }
        public devDept.Eyeshot.Camera SavedCamera { get { return _saved_camera; } }
        public bool UseView { get { return _use_view; } }
        public viewType SavedView { get { return _saved_view; } }
    }
}
