using devDept.Eyeshot.Entities;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A View model surrounding representation of a CADModel.BadFeature
    /// </summary>
    public class BadFeatureViewModel : PropertyChangedRaiser, IGeometryProblemViewModel
    {
        private bool _isVisible = true;

        /// <summary>
        /// The original geometry import this view model is associated with
        /// </summary>
        public GeometryImportEntityViewModel ParentGeometry { get; set; }

        private BadFeature _featureData;
        /// <summary>
        /// The feature data to represent
        /// </summary>
        public BadFeature FeatureData
        {
            get { return _featureData; }
            set
            {
                if (_featureData != value)
                {
                    var oldValue = _featureData;
                    // The handler is moved from the old data to the new one, so only the current
                    // feature drives geometry updates.
                    if (_featureData != null)
                        _featureData.PropertyChangedExtended -= OnFeatureDataGeometryChanged;
                    _featureData = value;
                    if (_featureData != null)
                        _featureData.PropertyChangedExtended += OnFeatureDataGeometryChanged;
                    RaisePropertyChanged("FeatureData", oldValue, value);
                    // Update our geometry accordingly
                    if (_featureData == null || _featureData.Geometry == null)
                    {
                        ViewedGeometry = null;
                    }
                    else
                    {
                        // The displayed entity is a clone, so toggling its visibility or selection
                        // never changes the feature's own geometry.
                        ViewedGeometry = (Entity)_featureData.Geometry.Clone();
                        // EntityData points back to this view model, so a picked entity can be
                        // traced to its feature.
                        ViewedGeometry.EntityData = this;
                        ViewedGeometry.Visible = _isVisible;
                        ViewedGeometry.Selected = _isSelected;
                        // Regen(0) rebuilds the clone before display.
                        ViewedGeometry.Regen(0);
                    }
                }
            }
        }

        /// <summary>
        /// Called when our feature data is changed and updates accordingly
        /// </summary>
        /// <param name="sender">The underlying feature data that has changed</param>
        /// <param name="args">Arguments from the property that has changed</param>
        private void OnFeatureDataGeometryChanged(Object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "Geometry")
            {
                if (_featureData.Geometry == null)
                {
                    ViewedGeometry = null;
                }
                else
                {
                    // A fresh clone replaces the old one and takes its visibility and selection
                    // from the flags stored here.
                    ViewedGeometry = (Entity)_featureData.Geometry.Clone();
                    ViewedGeometry.EntityData = this;
                    ViewedGeometry.Visible = _isVisible;
                    ViewedGeometry.Selected = _isSelected;
                    ViewedGeometry.Regen(0);
                }
            }
        }

        /// <summary>
        /// The label for this entity
        /// </summary>
        public string Label
        {
            get => _featureData?.Label;
        }

        private bool _isSelected = false;

        /// <summary>
        /// Whether or not we are visible.
        /// </summary>
        public bool IsVisible
        {
            get => this._isVisible;
            set
            {
                if (this._isVisible != value)
                {
                    forceIsVisible(value);
                }
            }
        }

        public void forceIsVisible(bool value)
        {
            this._isVisible = value;
            // The old value is passed as the inverse of the new one, which is only accurate when
            // the value actually changed. Forcing the same value reports a change that did not
            // happen.
            this.RaisePropertyChanged("IsVisible", !this._isVisible, this._isVisible);
            // Ensure our geometry matches up
            if (this.ViewedGeometry != null && this.ViewedGeometry.Visible != this._isVisible)
            {
                this.ViewedGeometry.Visible = this._isVisible;
            }
        }

        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected != value)
                {
                    forceIsSelected(value);
                }
            }
        }

        public void forceIsSelected(bool value)
        {
            this._isSelected = value;
            this.RaisePropertyChanged("IsSelected", !this._isSelected, this._isSelected);
            // Ensure our geometry matches up
            if (this.ViewedGeometry != null && this.ViewedGeometry.Selected != this._isSelected)
            {
                this.ViewedGeometry.Selected = this._isSelected;
            }
        }

        private Entity _viewedGeometry = null;
        /// <summary>
        /// The geometry we're currently viewing
        /// </summary>
        public Entity ViewedGeometry {
            get => _viewedGeometry;
            private set
            {
                if (_viewedGeometry != value)
                {
                    var oldValue = _viewedGeometry;
                    _viewedGeometry = value;
                    RaisePropertyChanged("ViewedGeometry", oldValue, value);
                }
            }
        }

        /// <summary>
        /// A single feature has no children, so this is always null rather than an empty
        /// collection.
        /// </summary>
        public ObservableCollection<IGeometryProblemViewModel> ProblemChildren { get => null; }
    }
}
