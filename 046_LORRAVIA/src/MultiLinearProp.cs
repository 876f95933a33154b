/*
 * Holds one point of a piecewise curve as two doubles, a distance to top and a max traction, and
 * notifies listeners whenever either value changes through its property. The same pair is copied
 * by clone, written to and read from an XML element under two fixed item names, and exposed as an
 * x/y sample point. The property setters raise change notifications, but clone and fromXML write
 * the backing fields directly.
 */
using Deswik.Serialization;

using System.ComponentModel;

using CM2Util;

namespace LORRAVIA {
    public class MultiLinearProp : PropertyChangedRaiser, ISamplePoint {
        #region Properties
        private double _distanceToTop;
        private double _maxTraction;

        [DisplayName("Distance To Top (%u)")]
        public double DistanceToTop {
            get { return _distanceToTop; }
            set {
                // Notifies only on a real change as judged by double.Equals, so repeated
                // assignment of the same value is silent; Equals also treats NaN as equal to NaN,
                // so setting NaN twice raises one event.
                if (value.Equals(_distanceToTop) == false) {
                    _distanceToTop = value;
                    RaisePropertyChanged("DistanceToTop");
                }
            }
        }

        [DisplayName("Max Traction (%u)")]
        public double MaxTraction {
            get { return _maxTraction; }
            set {
                if (value.Equals(_maxTraction) == false) {
                    _maxTraction = value;
                    RaisePropertyChanged("MaxTraction");
                }
            }
        }
        #endregion
        #region Constructors
        public MultiLinearProp() : base() {
            _distanceToTop = 0;
            _maxTraction = 0;
        }
        /// <summary>
        /// Assigns the backing fields in the initializer rather than the properties, so building
        /// the copy raises no change events; both fields are value types, so the copy shares
        /// nothing with the source.
        /// </summary>
        public MultiLinearProp clone()
            => new MultiLinearProp() {
                _distanceToTop = _distanceToTop,
                _maxTraction = _maxTraction
            };
        #endregion
        #region IO
        /// <summary>
        /// Each Item call gets the current field value along with the name; the result goes
        /// straight into the field, so loading raises no PropertyChanged events for bound views.
        /// </summary>
        public void fromXML(XObjectElement xMultiLinearProps, XDocumentWithMetadata xDoc) {
            _distanceToTop = xMultiLinearProps.Item("DistanceToTop", _distanceToTop);
            _maxTraction = xMultiLinearProps.Item("MaxTraction", _maxTraction);
        }
        /// <summary>
        /// Item names here must match those read in fromXML or a save/load round trip loses the
        /// value; the same element passed in is returned so callers can chain it.
        /// </summary>
        public XObjectElement toXML(XObjectElement xMultiLinearProps, XDocumentWithMetadata xDoc) {
            xMultiLinearProps.Item("DistanceToTop", _distanceToTop);
            xMultiLinearProps.Item("MaxTraction", _maxTraction);

            return xMultiLinearProps;
        }
        #endregion
        #region ISamplePointNetInterface
        /// <summary>
        /// X is the distance to top and Y the max traction, so any consumer of ISamplePoint sees
        /// traction as a function of distance.
        /// </summary>
        public double getX() => _distanceToTop;
        public double getY() => _maxTraction;
        #endregion
    }
}
