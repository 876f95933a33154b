using Scenes;

namespace LORRAVIA
{
    /// <summary>
    /// The notifications of the notification bar over the viewports. Which of them show is kept
    /// with a scene.
    /// </summary>
    public class LORRAVIANotificationGroup : PropertyChangedRaiser, IHasSceneSettings
    {
        /// <summary>
        /// One notification of the bar; it shows until it is hidden.
        /// </summary>
        public class Notification : PropertyChangedRaiser
        {
            public Notification(string message)
            {
                Message = message;
            }

            public string Message { get; private set; }

            private bool _isVisible;
            public bool IsVisible
            {
                get { return _isVisible; }
                set { _set_field_and_notify_if_changed(ref _isVisible, value); }
            }

            public void Show()
            {
                IsVisible = true;
            }

            public void Hide()
            {
                IsVisible = false;
            }
        }

        /// <summary>
        /// Suggests cleaning the geometry history once it has grown large.
        /// </summary>
        public Notification LargeGeometryHistoryNotification { get; } =
            new Notification("The geometry history is large. Cleaning the history can make the program faster.");

        /// <summary>
        /// Whether the large geometry history notification shows, as kept with a scene.
        /// </summary>
        [Scene(true)]
        public bool ShowLargeGeometryHistoryNotification
        {
            get { return LargeGeometryHistoryNotification.IsVisible; }
            set { LargeGeometryHistoryNotification.IsVisible = value; }
        }

        public ISceneSettingsApplier Applier => new ReflectionSceneAttributeHelper<LORRAVIANotificationGroup>(this, false);
    }
}
