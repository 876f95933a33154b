/*
 * Groups a label, an index, an InvalidParts value, one Eyeshot entity and a list of BadFeature
 * objects for one region of a mesh. Each setter raises a property-changed notification with the
 * old and new values, and only when the value differs from the stored one. Nothing here saves or
 * loads these fields.
 */
using Deswik.Duf;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Simple data class for grouping voids, could get used in more places.
    /// </summary>
    public class GeometryProblemCluster : PropertyChangedRaiser
    {
        private string _label;
        private int _clusterIndex;
        private InvalidParts _invalid;
        private devDept.Eyeshot.Entities.Entity _geometry;
        private List<BadFeature> _badFeatures;

        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    string oldValue = _label;
                    _label = value;
                    RaisePropertyChanged(nameof(Label), oldValue, value);
                }
            }
        }

        public int ClusterIndex
        {
            get { return _clusterIndex; }
            set
            {
                if (_clusterIndex != value)
                {
                    int oldValue = _clusterIndex;
                    _clusterIndex = value;
                    RaisePropertyChanged(nameof(ClusterIndex), oldValue, value);
                }
            }
        }

        public InvalidParts Invalid
        {
            get
            {
                return _invalid;
            }
            set
            {
                // Both sides are cast to object, so any equality operator declared on InvalidParts
                // is not used. A distinct but equal instance still counts as a change.
                if ((object)_invalid != (object)value)
                {
                    InvalidParts oldValue = _invalid;
                    _invalid = value;
                    RaisePropertyChanged(nameof(Invalid), oldValue, value);
                }
            }
        }

        public devDept.Eyeshot.Entities.Entity Geometry
        {
            get
            {
                return _geometry;
            }
            set
            {
                if (_geometry != value)
                {
                    devDept.Eyeshot.Entities.Entity oldValue = _geometry;
                    _geometry = value;
                    RaisePropertyChanged(nameof(Geometry), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Indicates that there are many problems in the topological region represented by this entity.
        /// </summary>
        public List<BadFeature> BadFeatures
        {
            get
            {
                return _badFeatures;
            }
            set
            {
                // This compares list references only. Adding to or removing from the current list
                // raises no notification, and only assigning a different list does.
                if (_badFeatures != value)
                {
                    List<BadFeature> oldValue = _badFeatures;
                    _badFeatures = value;
                    RaisePropertyChanged(nameof(BadFeatures), oldValue, value);
                }
            }
        }

        /// <summary>
        /// All fields start as null or zero, including BadFeatures, so callers must assign a list
        /// before adding to it.
        /// </summary>
        public GeometryProblemCluster()
        {
        }
    }
}
