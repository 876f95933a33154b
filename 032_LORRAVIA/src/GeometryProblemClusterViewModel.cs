using devDept.Eyeshot.Entities;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A View model surrounding representation of a CADModel.GeometryProblemCluster
    /// </summary>
    public class GeometryProblemClusterViewModel : PropertyChangedRaiser, IGeometryProblemViewModel
    {
        private bool _isVisible = true;

        private GeometryProblemCluster _clusterData;
        /// <summary>
        /// The cluster data to represent
        /// </summary>
        public GeometryProblemCluster ClusterData
        {
            get { return _clusterData; }
            set
            {
                if (_clusterData != value)
                {
                    var oldValue = _clusterData;
                    // The handler is moved to the new cluster so an old cluster no longer updates
                    // this view.
                    if (_clusterData != null)
                        _clusterData.PropertyChangedExtended -= OnClusterDataGeometryChanged;
                    _clusterData = value;
                    if (_clusterData != null)
                        _clusterData.PropertyChangedExtended += OnClusterDataGeometryChanged;
                    RaisePropertyChanged("ClusterData", oldValue, value);
                    // Update our geometry accordingly
                    if (_clusterData == null || _clusterData.Geometry == null)
                    {
                        ViewedGeometry = null;
                    }
                    else
                    {
                        rebuildViewedGeometry();
                    }
                }
            }
        }

        /// <summary>
        /// Shows a new clone of the cluster's geometry, which must be non-null. The new entity
        /// takes its visibility and selection from the flags stored here.
        /// </summary>
        private void rebuildViewedGeometry()
        {
            // A clone is shown so that visibility and selection state never touch the cluster's
            // own geometry.
            ViewedGeometry = (Entity)_clusterData.Geometry.Clone();
            // EntityData points back here so viewport picks can find this cluster view model.
            ViewedGeometry.EntityData = this;
            ViewedGeometry.Visible = _isVisible;
            ViewedGeometry.Selected = _isSelected;
            ViewedGeometry.Regen(0);
        }

        /// <summary>
        /// Called when our cluster data is changed and updates accordingly
        /// </summary>
        /// <param name="sender">The underlying cluster data that has changed</param>
        /// <param name="args">Arguments from the property that has changed</param>
        private void OnClusterDataGeometryChanged(Object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "Geometry")
            {
                if (_clusterData.Geometry == null)
                {
                    ViewedGeometry = null;
                }
                else
                {
                    // The clone is rebuilt on every geometry change.
                    rebuildViewedGeometry();
                }
            }
        }

        /// <summary>
        /// The label for this entity
        /// </summary>
        public string Label
        {
            get => _clusterData?.Label;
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
            // The reported old value is the inverse of the new one, which is wrong when forcing
            // the same value.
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

        private ObservableCollection<IGeometryProblemViewModel> _problemChildren;
        /// <summary>
        /// Child problems live in a replaceable collection; assigning a new one raises the change
        /// notification with both the old and new collections.
        /// </summary>
        public ObservableCollection<IGeometryProblemViewModel> ProblemChildren { 
            get => _problemChildren;
            set
            {
                if (_problemChildren != value)
                {
                    var oldValue = _problemChildren;
                    _problemChildren = value;
                    RaisePropertyChanged("ProblemChildren", oldValue, value);
                }
            }
        }
    }
}
