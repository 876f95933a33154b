using devDept.Eyeshot.Entities;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// An abstract base for visually distinct ways of displaying results
    /// </summary>
    public abstract class FieldPointResultView
    {
        /// <summary>
        /// Whether this view is displayed
        /// </summary>
        public bool IsVisible 
        { 
            get
            {
                return _isVisible;
            }
            set
            {
                // The entity's visibility is only pushed to the viewport when the flag really
                // changes.
                if(_isVisible != value)
                {
                    _isVisible = value;
                    SetVisibilityOfEntityInViewport();
                }
            }
        }
        /// <summary>
        /// True if this view is displayed
        /// </summary>
        private bool _isVisible;
        
        /// <summary>
        /// The entity containing the contour of this view
        /// </summary>
        protected Entity _contourEntity;

        /// <summary>
        /// The parent FieldPointNodeViewWithResultView that creates this FieldPointResultView
        /// </summary>
        protected readonly FieldPointNodeViewWithResultView _parentView;

        /// <summary>
        /// The CAD project context of the viewer
        /// </summary>
        protected CADProjectViewContext ViewContext;
        
        public FieldPointResultView(FieldPointNodeViewWithResultView parentView, CADProjectViewContext viewContext)
        {
            this._parentView = parentView;
            this.ViewContext = viewContext;
            // These subscriptions keep this view alive as long as the parent and its options live.
            _parentView.PropertyChanged += OnParentViewPropertyChanged;
            _parentView.ViewOptionsAsBase.PropertyChanged += OnViewOptionsPropertyChanged;
        }
        
        /// <summary>
        /// Constructs the visual contour for this view
        /// </summary>
        /// <remarks>
        /// At the end of this routine, this._contourEntity must be properly initialized
        /// </remarks>
        public abstract void ConstructContours();

        /// <summary>
        /// Callback for the parent's PropertyChanged events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnParentViewPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsExplicitlyVisible")
                SetVisibilityOfEntityInViewport();
        }
        /// <summary>
        /// Callback for changing view options
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnViewOptionsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var fpCloud = _contourEntity as RFCFastPointCloud;
            if(fpCloud != null)
            {
                // This cast assumes that any result view whose contour is a point cloud sits under
                // StressGridBoxViewOptions, and it throws otherwise.
                StressGridBoxViewOptions options = (StressGridBoxViewOptions)_parentView.ViewOptionsAsBase;
                fpCloud.PointSizeMultiplier = options.PointSize;
                ViewContext.ViewportLayout.InvalidateViewport();
            }
        }


        /// <summary>
        /// Shows the contour entity in the viewport, if set to.
        /// </summary>
        protected void SetVisibilityOfEntityInViewport()
        {
            if(_contourEntity != null)
            {
                // The entity is added before visibility is set, so it is in the viewport whether
                // it is shown or hidden.
                AddContourEntityToViewport();
                // The entity is shown only when both the parent node and this result view are
                // visible.
                _contourEntity.Visible = (this._parentView.IsExplicitlyVisible) && IsVisible;
            }
        }
        /// <summary>
        /// Adds the contour entity in the viewport, if not already there
        /// </summary>
        public void AddContourEntityToViewport()
        {
            if (_contourEntity != null && !ViewContext.ViewportLayout.Entities.Contains(_contourEntity))
            {
                ViewContext.ViewportLayout.Entities.Add(_contourEntity);
                ViewContext.ViewportLayout.InvalidateViewport();
            }
        }
        /// <summary>
        /// Removes the contour entity from the viewport, if it is there
        /// </summary>
        public void RemoveContourEntityFromViewport()
        {
            if (_contourEntity != null && ViewContext.ViewportLayout.Entities.Contains(_contourEntity))
            {
                ViewContext.ViewportLayout.Entities.Remove(_contourEntity);
                ViewContext.ViewportLayout.InvalidateViewport();
            }
        }
        /// <summary>
        /// Cleanup when parent view is removed from the the viewport
        /// </summary>
        public void DisconnectFromViewportLayout()
        {
            RemoveContourEntityFromViewport();
        }
        /// <summary>
        /// Cleanup when parent view is destroyed
        /// </summary>
        public void DisconnectListeners()
        {
            _parentView.PropertyChanged -= OnParentViewPropertyChanged;
        }
    }
}
