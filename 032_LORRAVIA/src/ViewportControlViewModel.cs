using Eyeshot3DView;

namespace LORRAVIA
{
    /// <summary>
    /// Owns a fresh CAD view context per instance; the layout is exposed through that context
    /// rather than wrapped.
    /// </summary>
    public class ViewportControlViewModel
    {
        #region Constructors

        public ViewportControlViewModel()
        {
            ViewContext = new CADViewContext();
        }
        #endregion Constructors

        /// <summary>
        /// Gets the view context.
        /// </summary>
        /// <value>The view context.</value>
        public CADViewContext ViewContext
        {
            get;
            protected set;
        }

        /// <summary>
        /// The ViewportLayoutBuilder is a bit of a hack as the ViewportLayout subcontrol is used across multiple modules.
        ///  We cannot create a View model that wraps the ViewportLayout as the ViewportLayout thinks it's a global singleton.
        /// </summary>
        public LORRAVIAViewportLayout LocalViewportLayout
        {
            // Reads through on every access, so it reflects whatever layout the context holds at
            // the time.
            get { return ViewContext.ViewportLayout; }
        }
    }
}
