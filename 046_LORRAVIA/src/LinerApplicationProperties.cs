/*
 * Stores two per-application liner flags, FlipLinerOrientation and AutoRemoveInExcavated, and
 * raises a change notification through the base class whenever a setter changes one. Values come
 * from a constructor, from copyProperties, or from the property setters.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Additional properties that can be changed for individual liner applications.
    /// </summary>
    public class LinerApplicationProperties : PropertyChangedRaiser
    {
        public LinerApplicationProperties()
        {}
        public LinerApplicationProperties(bool flip, bool autorm)
        {
            _flipLinerOrientation = flip;
            _autoRemoveInExcavated = autorm;
        }

        /// <summary>
        /// Copies both flags by writing the backing fields directly, so unlike the setters it
        /// raises no change notification. The argument must be non-null.
        /// </summary>
        public void copyProperties(LinerApplicationProperties other)
        {
            _flipLinerOrientation = other.FlipLinerOrientation;
            _autoRemoveInExcavated = other.AutoRemoveInExcavated;
        }

        private bool _flipLinerOrientation;
        public bool FlipLinerOrientation
        {
            get { return _flipLinerOrientation; }
            set
            {
                // A notification is raised only on a real change, so assigning the current value
                // does nothing.
                if (_flipLinerOrientation != value)
                {
                    _flipLinerOrientation = value;
                    RaisePropertyChanged("FlipOrientation");
                }
            }
        }

        private bool _autoRemoveInExcavated;
        public bool AutoRemoveInExcavated
        {
            get { return _autoRemoveInExcavated; }
            set
            {
                if (_autoRemoveInExcavated != value)
                {
                    // The previous value is kept so the notification can carry both old and new
                    // values. The other setter sends only a name.
                    var oldval = _autoRemoveInExcavated;
                    _autoRemoveInExcavated = value;
                    RaisePropertyChanged("AutoRemoveInExcavated", oldval, value);
                }
            }
        }
    }
}
