using Color = System.Windows.Media.Color;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;
using KeyboardDevice = System.Windows.Input.KeyboardDevice;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseButtonEventHandler = System.Windows.Input.MouseButtonEventHandler;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

using System.Windows;

namespace LORRAVIA
{
    #region CAD2DViewportController

    // Base class for alterable view controllers.
    // Each controller is attached to the target view at a time.
    // Should hold a reference to the current view.
    // Attaching and detaching is meant to be done in the containing class,
    // e.g, CAD2DViewport(Control).

    /// <summary>
    /// Base class for alterable view controllers.
    /// Each controller is (meant to be) attached and 
    /// detached to the target view at a time.
    /// This is meant to be done in the containing class,
    /// e.g, CAD2DViewport(Control).
    /// </summary>
    public abstract class CAD2DViewportController
    {
        /// <summary>
        /// Set once at construction; the viewport is fixed for the controller's life.
        /// </summary>
        protected CAD2DViewport Viewport
        {
            get;
            private set;
        }
        /// <summary>
        /// The container sets this after Attach or Detach returns, so it stays false if Attach
        /// throws.
        /// </summary>
        public bool Attached
        {
            get; set;
        }

        public CAD2DViewportController(CAD2DViewport viewport)
        {
            Viewport = viewport;
            Attached = false;
        }

        /// <summary>
        /// Called by the container with the entry that owns this controller; overrides are meant to
        /// be installed through ov here.
        /// </summary>
        public abstract void Attach(CAD2DViewportControllerEntry entry, CAD2DViewportEventOverrider ov);
        /// <summary>
        /// Expected to undo what Attach set up; the container clears UIEventContainer before
        /// calling this.
        /// </summary>
        public abstract void Detach(CAD2DViewportControllerEntry entry, CAD2DViewportEventOverrider ov);
    } 

    #endregion
}
