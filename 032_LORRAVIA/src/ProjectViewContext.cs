namespace LORRAVIA
{
    /// <summary>
    /// What one document view shows of its project, and in which view mode (tab).
    /// </summary>
    public abstract class ProjectViewContext : PropertyChangedRaiser
    {
        private ViewModeModel _currentViewMode;
        /// <summary>
        /// The view mode the document shows. A change is previewed, raised with the old and new
        /// modes, and then followed up.
        /// </summary>
        public ViewModeModel CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                if (_currentViewMode != value)
                {
                    var old = _currentViewMode;
                    PreviewViewModeChanged(old, value);
                    _currentViewMode = value;
                    RaisePropertyChanged(nameof(CurrentViewMode), old, value);
                    AfterViewModeChanged(old, value);
                    RaisePostProcessEntitiesAndLabels();
                }
            }
        }

        /// <summary>
        /// Called before the view mode changes.
        /// </summary>
        protected virtual void PreviewViewModeChanged(ViewModeModel oldMode, ViewModeModel newMode)
        {
        }

        /// <summary>
        /// Called after the view mode has changed and the change has been raised.
        /// </summary>
        protected virtual void AfterViewModeChanged(ViewModeModel oldMode, ViewModeModel newMode)
        {
        }

        /// <summary>
        /// Called once what the view shows has changed, so its entities and labels can be finished.
        /// </summary>
        protected abstract void RaisePostProcessEntitiesAndLabels();
    }
}
