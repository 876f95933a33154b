/*
 * A ponded water load defined by a total head and the id of a water node it follows. A fixed
 * marker string in place of an id means a constant head, and isDerived compares the id against
 * that marker. Copy, clone, default reset and XML round trips carry both values. The id always
 * goes through its notifying setter, while those paths write the head field directly, so only
 * outside assignments to TotalHead raise a "TotalHead" change.
 */
using System.Windows.Media;
using System.Collections.Generic;
namespace LORRAVIA
{
    public class PondedWaterLoad : Load
    {
        #region Constructors
        public PondedWaterLoad()
        {
            // The default-constructed id is "none", not the constant marker, so isDerived returns
            // true until restoreDefaults or a copy sets the marker.
            this.attached_to_water_node_id = "none";
            this.TotalHead = 1;
        }

        public PondedWaterLoad(PondedWaterLoad other)
        {
            // Fields start as null and 0, and if other is null copyFrom changes nothing, so they
            // stay that way.
            this.copyFrom(other);
        }
        #endregion

        #region Properties
        public string attached_to_water_node_id {
            get{ return _attached_to_water_node_id; }
            set
            { 
                if (_attached_to_water_node_id != value )
                {
                    string oldValue = _attached_to_water_node_id;
                    _attached_to_water_node_id = value;
                    RaisePropertyChanged("attached_to_water_node_id", oldValue, value);
                }
            }
        }
        #endregion

        #region Public Functions
        public override Load clone()
        {
            var retData = new PondedWaterLoad();
            retData._totalHead = _totalHead;
            retData.attached_to_water_node_id = _attached_to_water_node_id;

            return retData;
        }

        public override void copyFrom(Load temp)
        {
            // Null or a load of another type leaves this instance unchanged without an error.
            if (temp != null && temp is PondedWaterLoad)
            {
                PondedWaterLoad pOther = temp as PondedWaterLoad;
                this._totalHead = pOther.TotalHead;
                this.attached_to_water_node_id = pOther.attached_to_water_node_id;
            }
        }

        /// <summary>
        /// Check whether this Ponded Water Load is attached to a water node instead of using a constant head.
        /// </summary>
        /// <returns>Is this Ponded Water Load attached to a water node?</returns>
        public bool isDerived()
        {
            // Any id other than the marker counts as derived, including "none" and null.
            return (attached_to_water_node_id != "<RS-PondedLoadCondition-Constant>");
        }

        public override void restoreDefaults(Units units)
        {
            // The head comes from the unit conversion, and the marker makes the reset load a
            // constant-head one.
            this._totalHead = units.convert_length(0, 0);
            this.attached_to_water_node_id = "<RS-PondedLoadCondition-Constant>";
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }

        public override XObjectElement toXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            xLoad.Item("TotalHead", this._totalHead);
            xLoad.Item("attached_to_water_node_id", this.attached_to_water_node_id);
            return xLoad;
        }

        public override void fromXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // Both values are read by the keys toXML writes; the id goes through its setter, so a
            // changed id raises a notification.
            this._totalHead = xLoad.Item("TotalHead", this._totalHead);
            this.attached_to_water_node_id = xLoad.Item("attached_to_water_node_id", this.attached_to_water_node_id);
        }
        #endregion

        #region Properties
        public double TotalHead
        {
            get { return _totalHead; }
            set 
            {
                if (_totalHead != value)
                {
                    double oldValue = _totalHead;
                    _totalHead = value;
                    RaisePropertyChanged("TotalHead", oldValue, value);
                }
            }
        }
        #endregion

        #region // Private Variables //
        private string _attached_to_water_node_id;
        private double _totalHead;
        /// <summary>
        /// A read-only list view over a one-entry array holding a single opaque colour.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<Color> DEFAULT_PONDED_WATER_COLOURS
        {
            get { return _DEFAULT_PONDED_WATER_COLOURS; }
        }
        private static Color[] _DEFAULT_PONDED_WATER_COLOURS = new Color[]{
            Color.FromArgb(255, 0, 0, 200)            
        };
        #endregion
    }
}
